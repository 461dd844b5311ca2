/*
 * Stores one header field as a trimmed name and value, and offers the value unfolded.
 * UnfoldedValue splits the value on CRLF or CR, keeps the first line as it is and adds each later
 * line trimmed, after one space. The value "a" followed by a line break and "  b" unfolds to "a
 * b".
 */
using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	/// <summary>
	/// Stores an rfc2822 header field
	/// </summary>
	public class RFC2822HeaderField
	{
		protected string name;
		protected string valueStr;
		

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}


		public string Value
		{
			get
			{
				return valueStr;
			}
			set
			{
				valueStr = value;
			}
		}


		public string UnfoldedValue
		{
			get
			{
				string result = "";
				string[] rawLines = valueStr.Replace( "\r\n", "\r" ).Split( new char[]{'\r'} );
				result = rawLines[ 0 ];
				for ( int i = 1; i < rawLines.Length; i++ )
					result += String.Format( " {0}", rawLines[ i ].Trim() );

				return result;
			}
		}


		public override string ToString()
		{
			return String.Format( "{0}: {1}", name, valueStr );
		}
		

		public string ToUnfoldedString()
		{
			return String.Format( "{0}: {1}", name, UnfoldedValue );
		}


        /// <summary>
        /// Splits at the first colon, so later colons stay in the value; text with no colon throws.
        /// </summary>
        public RFC2822HeaderField( string rawText )
		{
			int colonIndex = rawText.IndexOf( ":" );
			if ( colonIndex == -1 )
				throw new Exception( "rawText does not contain a valid rfc2822 header field" );

			name = rawText.Substring( 0, colonIndex ).Trim();
			valueStr = rawText.Substring( colonIndex + 1 ).Trim();
		}


		public RFC2822HeaderField( string name, string valueStr )
		{
			// Every colon is removed from the name, not just a trailing one.
			this.name = name.Replace( ":", "" ).Trim();
			this.valueStr = valueStr.Trim();
		}
	}
}
