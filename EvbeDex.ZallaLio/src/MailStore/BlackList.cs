using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// A list of blacklisted items with fast lookup
    /// </summary>
    public class BlackList
    {
        /// <summary>
        /// Raw list of items used to build our hash table
        /// </summary>
        public string[] Items
        {
            // Returns a copy so callers cannot change the stored list behind the hash table.
            get { return (string[]) items.Clone(); }
        }

        private string[] items = new string[0];
        private Hashtable itemsHT = new Hashtable();

        /// <summary>
        /// Default Constructor
        /// </summary>
        public BlackList() { }

        /// <summary>
        /// Constructor to build from a string array containing the blacklisted items
        /// </summary>
        /// <param name="items">Array of blacklisted items</param>
        public BlackList(string[] items)
		{
            Set(items);
		}

        /// <summary>
        /// Sets the blacklist from a string array containing the blacklisted items
        /// </summary>
        /// <param name="items">Array of blacklisted items</param>
        public void Set(string[] items)
        {
            // The caller's array is normalised in place, trimmed and lowercased, before being
            // copied.
            for (int i = 0; i < items.Length; i++)
                items[i] = items[i].Trim().ToLower();
            this.items = (string[]) items.Clone();

            // Rebuild happens under the lock so IsBlackListed never sees a half-built table;
            // duplicates are added once.
            lock (itemsHT.SyncRoot)
            {
                itemsHT.Clear();
                foreach (string item in this.items)
                    if (!itemsHT.Contains(item))
                        itemsHT.Add(item, 0);
            }
        }

        /// <summary>
        /// Checks if the given item is on the blacklist
        /// </summary>
        /// <param name="testItem">Item to be tested</param>
        /// <returns>True if the given item is blacklisted</returns>
        public bool IsBlackListed(string testItem)
        {
            // testItem is not normalised here, so callers must pass it trimmed and lowercase to
            // match.
            lock (itemsHT.SyncRoot)
            {
                return itemsHT.Contains(testItem);
            }
        }
    }
}
