using System;
using System.Globalization;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class RFC2822Formatter
	{	
		private static string gmtOffsetStr = "";
		static RFC2822Formatter() 
		{
			// The offset is taken once, at type load, from the local zone's offset at that moment;
			// a daylight-saving change after that is not reflected.
			TimeSpan gmtOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			// For a +1:00 offset this gives "+0100", for -5:30 "-0530".
			gmtOffsetStr = string.Format("{0}{1:d2}{2:d2}", (gmtOffset < TimeSpan.Zero) ? "-" : "+", Math.Abs(gmtOffset.Hours), Math.Abs(gmtOffset.Minutes));			
		}

		public static string FormatDate(DateTime date) 
		{
			//ddd, dd MMM yyyy HH:mm:ss zzz			
			return string.Format("{0} {1}", date.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture), gmtOffsetStr);			
		}
	}
}
