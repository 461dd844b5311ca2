using System;

namespace EvbeDex.ZallaLio.Remoting
{
    /// <summary>
    /// Contains information about a mailbox's size and number of folders
    /// </summary>
    [Serializable]
    public class MailboxInformation
    {
        /// <summary>
        /// Gets and sets the user's storage size
        /// </summary>
        public long SizeInBytes
        {
            get { return _SizeInBytes; }
            set { _SizeInBytes = value; }
        }
        protected long _SizeInBytes = 0;

        /// <summary>
        /// Size is a long, so mailboxes larger than 2 GB fit.
        /// </summary>
        public MailboxInformation()
        {}
    }
}
