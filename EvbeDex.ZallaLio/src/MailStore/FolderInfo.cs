/*
 * Plain data holder pairing a folder's UID values, no-select flag and size with its message
 * entries.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	public class FolderInfo
	{
        public uint uidValidityValue = 0;
        public uint lastUid = 0;
        public bool noSelect = false;
        public long size = 0;
        public MailMessageInfo[] messages = new MailMessageInfo[0];

		public FolderInfo()
		{}
	}
}
