/*
 * Carries an update kind together with an untyped list of UIDs.
 */
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	public class MailboxUpdateArgs
	{
        public MailboxUpdateType updateType;
        public ArrayList uids;

		public MailboxUpdateArgs()
		{}
	}
}
