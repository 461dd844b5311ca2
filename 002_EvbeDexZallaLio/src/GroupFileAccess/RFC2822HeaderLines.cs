using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public partial class RFC2822Header
	{
		/// <summary>
		/// The header text split into its lines, blank ones included.
		/// </summary>
		private string[] Lines
		{
			get { return text.Replace( "\r\n", "\n" ).Split( '\n' ); }
		}
	}
}
