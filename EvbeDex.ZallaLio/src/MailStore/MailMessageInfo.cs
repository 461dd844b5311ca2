/*
 * Per-message metadata record whose CompareTo orders instances by uid, so sorting an array of them
 * yields ascending UID order.
 */
using System;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	public class MailMessageInfo : System.IComparable
	{
        public uint uid = 0;
        public int size = 0;
        public DateTime internalDate = DateTime.Now;
        public MessageFlags flags = new MessageFlags(true, false, false, false, false, false);

		public MailMessageInfo()
		{}

        #region IComparable Members

        /// <summary>
        /// Casts its argument directly, so comparing against null or another type throws rather
        /// than returning a value.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (uid > ((MailMessageInfo)obj).uid)
                return 1;
            else if (uid < ((MailMessageInfo)obj).uid)
                return -1;
            else
                return 0;
        }

        #endregion
    }
}
