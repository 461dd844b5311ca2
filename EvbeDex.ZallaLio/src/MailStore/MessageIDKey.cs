/*
 * Stores a UID list and a flag for matching by UID, but Match returns false for every message and
 * reads neither field.
 */
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for MessageIDKey.
	/// </summary>
	public class MessageIDKey : SearchKey
	{
		/**************
		 * Properties *
		 **************/
		private ArrayList uidList;
		private bool byUid = false;

		/***************
		 * Constructor *
		 ***************/
		public MessageIDKey(ArrayList uidList, bool byUid)
		{
			this.uidList = uidList;
			this.byUid = byUid;
		}

		/*****************
		 * Public Method *
		 *****************/

		public override bool Match(MailMessage message)
		{
			return false;
		}
	}
}
