using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public partial class RFC2822Header
	{
		/// <summary>
		/// The header text cut into lines, each keeping its line ending, so a folded field keeps
		/// its folds for UnfoldedValue; the blank line that ends the header is a line too.
		/// </summary>
		private string[] Lines
		{
			get
			{
				ArrayList lines = new ArrayList();
				int start = 0;
				int end;
				while ( ( end = text.IndexOf( '\n', start ) ) != -1 )
				{
					lines.Add( text.Substring( start, end - start + 1 ) );
					start = end + 1;
				}
				if ( start < text.Length )
					lines.Add( text.Substring( start ) );
				return (string[])lines.ToArray( typeof( string ) );
			}
		}
	}
}
