/*
 * Works like the internal-date key but uses the message's Date header, which is parsed on every
 * Match. A missing or unparseable header is caught and counts as no match, whatever the flags.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for RFC822DateKey.
	/// </summary>
	public class RFC822DateKey : SearchKey
	{
		bool before = false;
		bool on = false;
		bool after = false;
		DateTime date = DateTime.MinValue;

		public RFC822DateKey(DateTime date, bool before, bool on, bool after)
		{
			this.before = before;
			this.on = on;
			this.after = after;
			this.date = date;
		}

		public override bool Match(MailMessage message)
		{
			try
			{
				DateTime msgDate = DateTime.Parse(message.Header["date"]);
				if (before && msgDate < date)
					return true;
				if (on && msgDate.Date == date.Date)
					return true;
				if (after && msgDate > date)
					return true;
			}
			catch{}

			return false;
		}
	}
}
