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

			using( StreamReader sr = new StreamReader( filePath, System.Text.Encoding.GetEncoding(28591) ) )
			{
				// Skips the original header up to the first blank line; the replacement header
				// written below takes its place.
				String input = sr.ReadLine();

				while( input != null && input.Trim() != "" )
					input = sr.ReadLine();

				using( StreamWriter sw = new StreamWriter( newFilePath, false, System.Text.Encoding.GetEncoding(28591) ) )
				{
					sw.NewLine = "\r\n";

					// The header text ends with the blank line that separates it from the body.
					sw.Write( header.ToString() );

					// write out to a new file with prepended or appended text
					if( prependTextToBody )
						sw.Write( prependBodyText + "\r\n" );

					// The blank line that ended the header was read above, so this reads the first
					// body line.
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
			using( StreamReader sr = new StreamReader( filePath, System.Text.Encoding.GetEncoding(28591) ) )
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

				headerBuilder.Append( "\r\n" );
				header = new RFC2822Header( headerBuilder.ToString() );
			}
		}
	}
}
