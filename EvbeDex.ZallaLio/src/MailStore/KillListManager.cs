/*
 * Decides whether a sender address is blocked, either by permanent KillListItem rules or by a
 * temporary block earned through repeated bad SMTP sessions. ReportBadSender counts bad sessions
 * per sender in senderWatchHash within a watch window. Once the count reaches MaxBadSmtpSessions,
 * it moves the sender into temporarySenderBlockHash for TempBlockPeriod. IsBlocked checks the
 * rules first and then that table. Both tables are locked on their SyncRoot, and expired entries
 * are dropped on lookup or swept after more than 1000 new entries. Temporary blocking stays off
 * until all three limits are set positive.
 */
using System;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for KillListManager.
	/// </summary>
	public class KillListManager
	{
        private ArrayList killList;
        /// <summary>
        /// Trimmed sender address to TemporaryBlock. An entry blocks only while its timeOut is in
        /// the future.
        /// </summary>
        private Hashtable temporarySenderBlockHash;
        /// <summary>
        /// Sender address to BadSenderWatch, holding the count of bad sessions in the current watch
        /// window.
        /// </summary>
        private Hashtable senderWatchHash;
        private TimeSpan watchTimePeriod;
        private int maxBadSmtpSessions;
        private TimeSpan tempBlockPeriod;
        /// <summary>
        /// Each counts the new entries added to its table since the last sweep. A sweep runs when
        /// the counter passes 1000, that is on the 1001st addition, and resets it to 0.
        /// </summary>
        private int cleanTempBlockHashCounter;
        private int cleanWatchHashCounter;

        public KillListManager()
        {
            this.killList = new ArrayList();
            this.temporarySenderBlockHash = new Hashtable();
            this.senderWatchHash = new Hashtable();
        }

        public ArrayList TemporaryBlockList
        {
            get
            {
                // A copy of the keys is taken under the lock, so callers can enumerate it freely.
                // It can still include expired blocks that have not been removed yet.
                ArrayList retVal = new ArrayList();
                lock (temporarySenderBlockHash.SyncRoot)
                {
                    foreach (string sender in temporarySenderBlockHash.Keys)
                        retVal.Add(sender);
                }
                
                return retVal;
            }
        }

        public bool IsEnabled
        {
            // With the zero defaults this is false, and ReportBadSender returns at once.
            get { return maxBadSmtpSessions > 0 && watchTimePeriod.TotalMinutes > 0 && tempBlockPeriod.TotalMinutes > 0; }
        }

        public TimeSpan WatchTimePeriod
        {
            get { return watchTimePeriod; }
            set { watchTimePeriod = value; }
        }

        public TimeSpan TempBlockPeriod
        {
            get { return tempBlockPeriod; }
            set { tempBlockPeriod = value; }
        }

        public int MaxBadSmtpSessions
        {
            get { return maxBadSmtpSessions; }
            set { maxBadSmtpSessions = value; }
        }

        /// <summary>
        /// Both GetHashKey forms trim the address, so a block added under one spelling is found
        /// from a padded one.
        /// </summary>
        private class TemporaryBlock
        {
            public string senderAddress = "Empty";
            public DateTime timeOut = DateTime.MinValue;

            public override string ToString()
            {
                return string.Format("{0} will be blocked until {1}.", senderAddress, timeOut.ToShortTimeString());
            }

            public string GetHashKey()
            {
                return senderAddress.Trim();
            }

            public static string GetHashKey(string senderAddress)
            {
                return senderAddress.Trim();
            }
        }

        /// <summary>
        /// Unlike TemporaryBlock, the key is not trimmed here. ReportBadSender trims the address
        /// before it reaches this class.
        /// </summary>
        private class BadSenderWatch
        {
            public string senderAddress;
            public DateTime timeOut = DateTime.MinValue;
            public int badSmtpSessions = 0;

            public override string ToString()
            {
                return string.Format("{0} has had {1} bad smtp sessions.  The counter will timeout at {2}.", senderAddress, badSmtpSessions, timeOut.ToShortTimeString());
            }

            public string GetHashKey()
            {
                return senderAddress;
            }

            public static string GetHashKey(string senderAddress)
            {
                return senderAddress;
            }
        }

        public void SetTempBlocking(TimeSpan watchTimePeriod, TimeSpan blockPeriod, int maxBadSmtpSessions)
        {
            this.watchTimePeriod = watchTimePeriod;
            this.tempBlockPeriod = blockPeriod;
            this.maxBadSmtpSessions = maxBadSmtpSessions;
        }

        public void Add(KillListItem item)
        {
            killList.Add(item);
        }

        public void RemoveTemporarySenderBlock(string sender)
        {
            string hashKey = TemporaryBlock.GetHashKey(sender);

            if (temporarySenderBlockHash.Contains(hashKey))
                temporarySenderBlockHash.Remove(hashKey);
        }

        // Counts bad sessions of a sender; once the configured number is reached
        // within the watch period, the sender is blocked for the block period
        public void ReportBadSender(string senderAddress)
        {
            // Reports are ignored when blocking is disabled, when the trimmed address is empty,
            // and while the sender is blocked, so an active block is neither counted again nor
            // extended.
            if (!IsEnabled)
                return;
            
            senderAddress = senderAddress.Trim();
            if (senderAddress.Length == 0)
                return;

            string hashKey = TemporaryBlock.GetHashKey(senderAddress);

            if (IsTemporarilyBlocked(senderAddress, hashKey))
                return;

            ReportBadSender(senderAddress, hashKey);
        }

        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Blocking sender's with {0} bad smtp sessions in {1} minutes for {2} minutes\r\n\r\n", maxBadSmtpSessions, watchTimePeriod.TotalMinutes, tempBlockPeriod.TotalMinutes);

            sb.Append("\t#### TEMPORARY BLOCKS ####\r\n");
            if (temporarySenderBlockHash.Values.Count == 0)
                sb.Append("No temporary blocks\r\n");
            else
            {
                foreach (TemporaryBlock tb in temporarySenderBlockHash.Values)
                    sb.AppendFormat("{0}\r\n", tb.ToString());
            }

            sb.Append("\r\n\t##### BAD SENDER WATCH #####\r\n");
            if (senderWatchHash.Values.Count == 0)
                sb.Append("No bad senders being watched\r\n");
            else
            {
                foreach (BadSenderWatch bsw in senderWatchHash.Values)
                    sb.AppendFormat("{0}\r\n", bsw.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// An expired block found here is removed at once, so lookups also clean the table as they
        /// go.
        /// </summary>
        private bool IsTemporarilyBlocked(string senderAddress, string hashKey)
        {
            bool retVal = false;

            lock(temporarySenderBlockHash.SyncRoot)
            {
                if(temporarySenderBlockHash.Contains(hashKey))
                {
                    TemporaryBlock tb = (TemporaryBlock)temporarySenderBlockHash[hashKey];
                    if(tb.timeOut > DateTime.Now)
                        retVal = true;
                    else
                        temporarySenderBlockHash.Remove(hashKey);
                }
            }

            return retVal;
        }

        /// <summary>
        /// With MaxBadSmtpSessions 3 and a 10-minute watch period, the first report creates a watch
        /// with count 1 ending in 10 minutes. The second report raises it to 2, and the third to 3,
        /// which removes the watch and blocks the sender. A report after the window ends restarts
        /// the count at 1 with a new window.
        /// </summary>
        private void ReportBadSender(string senderAddress, string hashKey)
        {
            BadSenderWatch bsw;
            bool tempBlock = false;
            bool clean = false;
            lock(senderWatchHash.SyncRoot)
            {
                if(senderWatchHash.Contains(hashKey))
                {
                    bsw = (BadSenderWatch)senderWatchHash[hashKey];
                    if(bsw.timeOut > DateTime.Now)
                    {
                        if(++bsw.badSmtpSessions >= maxBadSmtpSessions)
                        {
                            tempBlock = true;
                            // Not sure if this is necessary
                            senderWatchHash.Remove(hashKey);
                        }
                    }
                    else
                    {
                        bsw.badSmtpSessions = 1;
                        bsw.timeOut = DateTime.Now.Add(watchTimePeriod);
                    }
                }
                else
                {
                    bsw = new BadSenderWatch();
                    bsw.senderAddress = senderAddress;
                    bsw.badSmtpSessions = 1;
                    bsw.timeOut = DateTime.Now.Add(watchTimePeriod);

                    senderWatchHash.Add(bsw.GetHashKey(), bsw);

                    if(++cleanWatchHashCounter > 1000)
                    {
                        clean = true;
                        cleanWatchHashCounter = 0;
                    }
                }
            }
            
            // The block and the sweep run after the watch lock is released, so this method does
            // not hold it while the other table's lock is taken.
            if(tempBlock)
                AddTemporarySenderBlock(senderAddress, tempBlockPeriod);

            if(clean)
                CleanWatchHash();
        }

        private void AddTemporarySenderBlock(string senderAddress, TimeSpan blockPeriod)
        {
            // The timeout is fixed as now plus blockPeriod. If the sender already has an entry,
            // that entry is left as it is and the counter does not advance.
            DateTime tempBlockTimeout = DateTime.Now.Add(blockPeriod);
            // add time out
			TemporaryBlock tb = new TemporaryBlock();
            tb.senderAddress = senderAddress;
            tb.timeOut = tempBlockTimeout;
            string hashKey = tb.GetHashKey();
            bool add = false;

            lock(temporarySenderBlockHash.SyncRoot)
            {
                if(!temporarySenderBlockHash.Contains(hashKey))
                {
                    temporarySenderBlockHash.Add(hashKey, tb);
                    add = true;
                }
            }
            
            if(add)
            {
                // Clean out-of-date blocks
                if(++cleanTempBlockHashCounter > 1000)
                {
                    CleanTemporaryHash();
                    cleanTempBlockHashCounter = 0;
                }
            }
        }

        /// <summary>
        /// Expired watches are collected first and removed in a second loop, because a Hashtable
        /// cannot be changed while its values are being enumerated.
        /// </summary>
        private void CleanWatchHash()
        {
            ArrayList badSenders = new ArrayList();
            DateTime now = DateTime.Now;

            lock(senderWatchHash.SyncRoot)
            {
                foreach(BadSenderWatch bsw in senderWatchHash.Values)
                    if(bsw.timeOut < now)
                        badSenders.Add(bsw);

                foreach(BadSenderWatch bsw in badSenders)
                    senderWatchHash.Remove(bsw.GetHashKey());
            }
        }

        /// <summary>
        /// Uses the same two-pass removal for blocks whose timeOut has passed.
        /// </summary>
        private void CleanTemporaryHash()
        {
            DateTime now = DateTime.Now;
            ArrayList oldBlocks = new ArrayList();
            lock(temporarySenderBlockHash.SyncRoot)
            {
                foreach(TemporaryBlock tb in temporarySenderBlockHash.Values)
                    if(tb.timeOut < now)
                        oldBlocks.Add(tb);

                foreach(TemporaryBlock tb in oldBlocks)
                    temporarySenderBlockHash.Remove(tb.GetHashKey());
            }
        }

        public bool IsBlocked(string address)
        {
            // The address is trimmed and uppercased and each rule's text is uppercased, so
            // matching ignores case. For example, a BeginsWith rule "ABC" matches " abcdef". The
            // first matching rule returns true, and a comparison type outside the three cases
            // never matches.
            string addy = address.Trim().ToUpper();
            foreach(KillListItem ki in killList)
            {
                bool matched = false;
                switch(ki.ComparisonType)
                {
                    case KillListComparisonType.BeginsWith:
                        if(addy.StartsWith(ki.CompareStr.ToUpper()))
                            matched = true;
                        break;
                    case KillListComparisonType.EndsWith:
                        if(addy.EndsWith(ki.CompareStr.ToUpper()))
                            matched = true;
                        break;
                    case KillListComparisonType.Equals:
                        if(addy == ki.CompareStr.ToUpper())
                            matched = true;
                        break;
                }

                if(matched)
                    return true;
            }

            // The temporary table is consulted only when no rule matches, and this lookup may also
            // remove an expired entry for the address.
            if(IsTemporarilyBlocked(address.Trim(), TemporaryBlock.GetHashKey(address)))
                return true;                

            return false;
        }
	}
}
