/*
 * Tests one message flag, optionally negated. Backslashes are removed from the flag name and it is
 * uppercased, so \Seen and seen both select the seen flag. Each of the six system flags maps to
 * one of the message's Flags booleans, and not inverts the result.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for FlagKey.
	/// </summary>
	public class FlagKey : SearchKey
	{
		string flag = "";
		bool not = false;

		public FlagKey(string flag, bool not)
		{
			this.flag = flag;
			this.not = not;
		}

		public override bool Match(MailMessage message)
		{
			switch (flag.Replace("\\", "").ToUpper())
			{
				case "ANSWERED":
					if (not)
						return (!message.Flags.isAnswered);
					else
						return (message.Flags.isAnswered);
				case "DELETED":
					if (not)
						return (!message.Flags.isDeleted);
					else
						return (message.Flags.isDeleted);
				case "DRAFT":
					if (not)
						return (!message.Flags.isDraft);
					else
						return (message.Flags.isDraft);
				case "FLAGGED":
					if (not)
						return (!message.Flags.isFlagged);
					else
						return (message.Flags.isFlagged);
				case "RECENT":
					if (not)
						return (!message.Flags.isRecent);
					else
						return (message.Flags.isRecent);
				case "SEEN":
					if (not)
						return (!message.Flags.isSeen);
					else
						return (message.Flags.isSeen);
			}

			// No keywords are stored, so an unknown keyword is never set.
			return not;
		}
	}
}
