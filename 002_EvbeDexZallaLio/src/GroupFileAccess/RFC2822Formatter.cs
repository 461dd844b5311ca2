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
			// For a +1:00 offset this gives "0100". Negative offsets give "-5-30" style text for
			// -5:30, and no '+' sign is ever written.
			gmtOffsetStr = string.Format("{0:d2}{1:d2}", gmtOffset.Hours, gmtOffset.Minutes);			
		}

		public static string FormatDate(DateTime date) 
		{
			//ddd, dd MMM yyyy HH:mm:ss zzz			
			return string.Format("{0} {1}", date.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture), gmtOffsetStr);			
		}
	}
}
