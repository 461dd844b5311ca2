/*
 * Compares the message's internal date with a given date. The three flags are alternatives, and
 * meeting any one is enough. before and after compare the full date and time strictly, while on
 * compares calendar days only.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for InternalDateKey.
	/// </summary>
	public class InternalDateKey : SearchKey
	{
		bool before = false;
		bool on = false;
		bool after = false;
		DateTime date = DateTime.MinValue;
		
		public InternalDateKey(DateTime date, bool before, bool on, bool after)
		{
			this.before = before;
			this.on = on;
			this.after = after;
			this.date = date;
		}

		public override bool Match(MailMessage message)
		{
			if (before && message.InternalDate < date)
				return true;
			else if (on && message.InternalDate.Date == date.Date)
				return true;
			else if (after && message.InternalDate > date)
				return true;

			return false;
		}
	}
}
