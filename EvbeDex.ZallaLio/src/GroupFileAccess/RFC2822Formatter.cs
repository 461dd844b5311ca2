using System;
using System.Globalization;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class RFC2822Formatter
	{	
		/// <summary>
		/// The local zone's offset at the given date, or +0000 for a UTC date.
		/// </summary>
		private static string GetGmtOffsetStr(DateTime date) 
		{
			TimeSpan gmtOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(date);
			// For a +1:00 offset this gives "+0100", for -5:30 "-0530".
			return string.Format("{0}{1:d2}{2:d2}", (gmtOffset < TimeSpan.Zero) ? "-" : "+", Math.Abs(gmtOffset.Hours), Math.Abs(gmtOffset.Minutes));			
		}

		public static string FormatDate(DateTime date) 
		{
			//ddd, dd MMM yyyy HH:mm:ss zzz			
			return string.Format("{0} {1}", date.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture), GetGmtOffsetStr(date));			
		}
	}
}
