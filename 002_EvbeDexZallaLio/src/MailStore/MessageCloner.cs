using System;
using System.IO;
using System.Text;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Makes a copy of a file and allows you to modify header and or prepend text to the body or append text.
	/// </summary>
	public class MessageCloner
	{
		string filePath;
		public RFC2822Header header = null;
		bool prependTextToBody = false;
		string prependBodyText = "";
		bool appendTextToBody = false;
		string appendBodyText = "";

		public MessageCloner( string filePath )
		{
			this.filePath = filePath;

			// The header is read once here, so edits made to header before Write are what gets
			// written.
			LoadHeader();
		}

		public void PrependBodyText( string text )
		{
			prependTextToBody = true;
			prependBodyText = text;
		}	
	
		public void AppendBodyText( string text )
		{
			appendTextToBody = true;
			appendBodyText = text;
		}

		public void Write( string newFilePath )
		{

			using( StreamReader sr = new StreamReader( filePath, System.Text.Encoding.Default ) )
			{
				// Skips the original header up to the first blank line; the replacement header
				// written below takes its place.
				String input = sr.ReadLine();

				while( input != null && input.Trim() != "" )
					input = sr.ReadLine();

				using( StreamWriter sw = new StreamWriter( newFilePath, false, System.Text.Encoding.Default ) )
				{

					// The header text ends each line with CRLF but adds no blank line itself, so
					// the separator depends on RFC2822Header.ToString.
					sw.Write( header.ToString() );

					// write out to a new file with prepended or appended text
					if( prependTextToBody )
						sw.Write( prependBodyText + "\r\n" );

					// This read drops the blank line that ended the header, so only the body lines
					// after it are copied.
					input = sr.ReadLine();
					while( input != null )
					{
						sw.WriteLine( input );
						input = sr.ReadLine();
					}

					if( appendTextToBody )
						sw.Write( appendBodyText + "\r\n" );
				
				}
			}
		}

		/// <summary>
		/// Loads the header from a file on disk
		/// </summary>
		void LoadHeader()
		{
			using( StreamReader sr = new StreamReader( filePath, System.Text.Encoding.Default ) )
			{
				String input = sr.ReadLine();
				StringBuilder headerBuilder = new StringBuilder();

				// Stops at the first blank or whitespace-only line, the header/body boundary; a
				// file with no blank line is taken as all header.
				while( input != null && input.Trim() != "" )
				{
					headerBuilder.AppendFormat( "{0}\r\n", input );
					input = sr.ReadLine();
				}

				header = new RFC2822Header( headerBuilder.ToString() );
			}
		}
	}
}
