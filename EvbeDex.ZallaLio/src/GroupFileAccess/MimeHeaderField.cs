/*
 * Parses one MIME header field into a primary value and a list of attribute=value parameters, and
 * splits a whole header block into such fields. Parsing is lazy: Parameters, PrimaryValue and the
 * string indexer call Parse the first time, which they detect by a null parameter list or the
 * "****" marker. Parse works on the unfolded value.
 */
using System;
using System.Collections;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class MimeHeaderField : RFC2822HeaderField
	{
		MimeHeaderFieldParameterCollection parameters = null;
		string primaryValue = "****";


		public MimeHeaderField( string rawText ) : base( rawText )
		{
		}


		public MimeHeaderField( string name, string valueStr ) : base( name, valueStr )
		{
		}


		public MimeHeaderFieldParameterCollection Parameters
		{
			get
			{
				if ( parameters == null )
					Parse();

				return parameters;
			}
		}


		public string PrimaryValue
		{
			get
			{
				if ( primaryValue == "****" )
					Parse();
				
				return primaryValue;
			}
		}


		/// <summary>
		/// Matches the attribute without regard to case and returns the dequoted value of the first
		/// match, or an empty string when none matches.
		/// </summary>
		private string GetParameter( string parameterName )
		{
			if ( parameters == null )
				Parse();

			string testParameterName = parameterName.Trim().ToUpper();
			foreach ( MimeHeaderFieldParameter parameter in parameters )
				if ( parameter.Attribute.ToUpper() == testParameterName )
					return RFC2822Helper.DeQuote( parameter.Value );
			
			return "";
		}


		public string this[ string parameterName ]
		{
            get => GetParameter(parameterName);
		}
		
		
		
		/// <summary>
		/// Walks the value once, skipping quoted strings and comments. The text before the first
		/// unquoted ';' becomes the primary value: for "multipart/mixed; boundary=abc" the ';' at
		/// index 15 gives primary "multipart/mixed" and the parameter boundary=abc. A parameter
		/// without '=' is dropped. Any exception ends the scan and keeps what was gathered so far;
		/// when no ';' or quote was reached, the whole text is the primary value.
		/// </summary>
		private void Parse()
		{			
			int		i = -1;
			int		start = 0;
			int		end = 0;
			string	text = UnfoldedValue;
			string	attribute = "";
			string	parameterValue = "";
			string	parameterText = "";
			bool	primaryValueFound = false;

			parameters = new MimeHeaderFieldParameterCollection();

			try
			{
				while ( ( ++i ) < text.Length - 1 )
				{
					switch ( text[ i ] )
					{
						case ';' :
							if ( ! primaryValueFound )
							{
								primaryValue = text.Substring( 0, i );
								primaryValueFound = true;
							}

							start = i + 1;
							end = GetParameterEndIndex( text, i );
						 
							// The parameter ends just before the next unquoted semicolon, so a
							// quoted ";" stays inside its value. The scan goes on from there.
							parameterText = text.Substring( start, end - start + 1 );
							i = end;

							// get attribute and parameter value
							int equalSignIndex = parameterText.IndexOf( '=' );
							if ( equalSignIndex != -1 )
							{
								attribute = parameterText.Substring( 0, equalSignIndex ).Trim();
								parameterValue = parameterText.Substring( equalSignIndex + 1 ).Trim();
								parameters.Add( new MimeHeaderFieldParameter( attribute, parameterValue ) );
							}
							break;
	
						case '"' :
							start = i;
							i = RFC2822Helper.GetQuotedStringEndIndex( text, i );
							// A quoted primary value is kept without its quotes.
							primaryValue = RFC2822Helper.DeQuote( text.Substring( start, i - start + 1 ) );
							primaryValueFound = true;
							break;
	
						case '(' :
							i = RFC2822Helper.GetCommentEndIndex( text, i );
							break;
					}
				}
			}
			catch
			{
			}

			if ( ! primaryValueFound )
				primaryValue = text;
		}


		/// <summary>
		/// Returns the index just before the next unquoted ';', or the last index of the text when
		/// none follows, so the caller's next step lands on that ';' and starts the following
		/// parameter.
		/// </summary>
		private int GetParameterEndIndex( string text, int startIndex )
		{
			int i = startIndex;
			bool semiColonFound = false;

			while ( ++i < text.Length )
			{
				switch ( text[ i ] )
				{
					case '"' :
						i = RFC2822Helper.GetQuotedStringEndIndex( text, i );
						break;

					case ';' :
						semiColonFound = true;
						break;
				}

				if ( semiColonFound )
					break;
			}

			return i - 1;
		}

		
		/// <summary>
		/// Splits a header block into fields. CRLF is mapped to CR first, so a bare CR also ends a
		/// line. A line starting with space or tab is trimmed and joined to the pending field with
		/// one space; any other line first emits the pending field if it has a colon. For the lines
		/// "A: 1", " b" and "C: 2" this gives A = "1 b" and C = "2".
		/// </summary>
		public static ArrayList ParseHeader( string header )
		{
			const string CRLF = "\r\n";
			const char CHAR_CR = '\r';

			ArrayList result = new ArrayList();
			string fieldName = "";
			string fieldValue = "";
			string rawField = "";
			
			if ( header.EndsWith( CRLF ) )
				header = header.Substring( 0, header.Length - CRLF.Length );

			string[] lines = header.Replace( CRLF, CHAR_CR.ToString() ).Split( CHAR_CR );
			for ( int lineIndex = 0; lineIndex < lines.Length; lineIndex++ )
			{
				string wholeLine = lines[ lineIndex ];

				// if line begins with space or tab then it's a continuation of previous line
				if ( wholeLine.StartsWith( " " ) || wholeLine.StartsWith( "\t" ) )
                    rawField += " " + wholeLine.Trim();
                else
                {
					int colonIndex = rawField.IndexOf( ":" );
					if ( colonIndex != -1 )
					{
						fieldName = rawField.Substring( 0, colonIndex );
						fieldValue = rawField.Substring( colonIndex + 1 ).Trim();
						result.Add( new MimeHeaderField( fieldName, fieldValue ) );
					}
					
					rawField = wholeLine;
				}

				// The last line never meets a following line, so its pending field is emitted
				// here.
				if ( lineIndex == lines.Length - 1 )
				{
					int colonIndex = rawField.IndexOf( ":" );
					if ( colonIndex != -1 )
					{
						fieldName = rawField.Substring( 0, colonIndex );
						fieldValue = rawField.Substring( colonIndex + 1 ).Trim();
						result.Add( new MimeHeaderField( fieldName, fieldValue ) );
					}
				}
			}
			
			return result;
		}
	}
}
