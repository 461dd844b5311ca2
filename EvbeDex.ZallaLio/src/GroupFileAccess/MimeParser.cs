/*
 * Builds a tree of MIME parts from a message read line by line through a MessageLineFeeder. Parse
 * starts at the reader's current position and calls ReadPart for the root. ReadPart reads a header
 * and then either recurses into a message/rfc822 body, recurses into each part of a multipart
 * body, or skips to the next boundary line. The boundary stack, the last line read, the part
 * counter and the flags set by GoToNextBoundary are shared across the recursion, and Parse does
 * not reset them.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	/// <summary>
	/// parses a raw mime message, MessageLineFeeder will work well for this task
	/// </summary>
	public class MimeParser
	{
		MimePart mainPart = null;
		MessageLineFeeder mlf = null;
		string currentLine = "";
		ArrayList boundaryList = new ArrayList();
		
		bool	closingBoundary = false;
		int		boundaryIndex = 0;
		bool	eof = false;
		int		partID = 0;

		public MimeParser()
		{
		}


		public MimePart Parse( MessageLineFeeder mlf )
		{
			this.mlf = mlf;
			mainPart = new MimePart();
			ReadPart( mainPart, 0, "text", "plain" );
			return mainPart;
		}


		// recursive
		private void ReadPart( MimePart part, int depth, string defaultContentType, string defaultContentSubtype )
		{
			part.HeaderStartFilePosition = mlf.FilePosition;
			part.LineStart = mlf.LineNumber;

			part.Header = ReadHeader( defaultContentType, defaultContentSubtype );
			part.BodyStartFilePosition = mlf.FilePosition;
			part.BodyLineStart = mlf.LineNumber;

			part.PartID = partID++;
			switch ( part.Header.ContentType.ToLower() )
			{
				case "message":
					if ( part.Header.ContentSubtype.ToLower() == "rfc822" )
					{
						MimePart subPart = new MimePart();
						part.Parts.Add( subPart );
						ReadPart( subPart, depth + 1, "text", "plain" );
					}
					else
						GoToNextBoundary();
					break;

				case "multipart":
				{
					// This part's boundary goes at index boundaryIndexCount; a later match at a
					// lower index belongs to an enclosing multipart.
					int boundaryIndexCount = boundaryList.Count;
					bool digest = part.Header.ContentSubtype.ToLower() == "digest";
					string subPartDefaultType = "text";
					string subPartDefaultSubtype = "plain";
					string boundary = GetBoundary( part.Header[ "content-type" ] );
					boundaryList.Add( boundary );

					if ( digest )
					{
						subPartDefaultType = "message";						
						subPartDefaultSubtype = "rfc822";
					}

					GoToNextBoundary(); // skip to the start of the first part contained in this one
						
					// Reading subparts stops at the end of input, at a closing boundary, or at a
					// boundary of an outer multipart.
					while ( true )
					{
						MimePart subPart = new MimePart();
						part.Parts.Add( subPart );
						ReadPart( subPart, depth + 1, subPartDefaultType, subPartDefaultSubtype );

						if ( eof )// if message is unterminated, stop
							break;
						if ( closingBoundary )
							break;
						if ( boundaryIndex < boundaryIndexCount )
							break;
					}
					// After its own closing boundary, the epilogue runs to the parent's next boundary,
					// where this part ends.
					if ( closingBoundary && boundaryIndex == boundaryIndexCount )
						GoToNextBoundary();
				}
					break;
					
				default:
					GoToNextBoundary();
					break;
			}

			// Unless input ran out, the boundary line that stopped the scan is excluded: one line,
			// and currentLine.Length + 2 bytes. With FilePosition 1000, a header start of 200 and
			// a 7-byte boundary line, Size is 1000 - 200 - 7 - 2 = 791.
			if ( eof )
			{
				part.BodyLineCount = mlf.LineNumber - part.BodyLineStart;
				part.LineCount = mlf.LineNumber - part.LineStart;
				part.Size = mlf.FilePosition - part.HeaderStartFilePosition;
			}
			else
			{
				part.BodyLineCount = mlf.LineNumber - part.BodyLineStart - 1;
				part.LineCount = mlf.LineNumber - part.LineStart - 1;
				part.Size = mlf.FilePosition - part.HeaderStartFilePosition - currentLine.Length - 2;
			}
		}


		private string GetBoundary( MimeHeaderField contentTypeField )
		{
			string boundary = "no boundary";
			if ( contentTypeField != null )
				boundary = RFC2822Helper.DeQuote( contentTypeField[ "boundary" ] );

			return boundary;
		}

		/// <summary>
		/// Collects lines up to and including the first blank one; the header also ends when
		/// ReadLine returns false.
		/// </summary>
		private MimeHeader ReadHeader( string defaultContentType, string defaultContentSubtype )
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			while ( mlf.ReadLine( out currentLine ) )
			{
				sb.Append( currentLine );
				if ( currentLine.Trim().Length == 0 )
					break;
			}

			string headerText = sb.ToString();
			return new MimeHeader( ref headerText, defaultContentType, defaultContentSubtype );
		}


		// advances the stream to the start of the nearest boundary
		private void GoToNextBoundary()
		{
			string boundary = "";
			closingBoundary = false;

			// Only lines beginning with "--" are tested, against the boundaries innermost first.
			// With outer "abc" and inner "abc1", the line "--abc1" contains both and is taken as
			// the inner one. A match that also contains the boundary followed by "--" is a closing
			// boundary.
			while ( mlf.ReadLine( out currentLine ) )
				if ( currentLine.StartsWith( "--" ) )
					for ( int i = boundaryList.Count - 1; i >= 0; i-- )
					{
						boundary = (string)boundaryList[ i ];
						if ( currentLine.IndexOf( boundary ) != -1 )
						{
							boundaryIndex = i;

							if ( currentLine.IndexOf( boundary + "--" ) != -1 )
								closingBoundary = true;
							return;
						}
					}
			// Reached when ReadLine returns false, which also happens for a line at or over the
			// reader's 2 MB limit.
			eof = true;
		}
	}
}
