using System;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Smaller representation of the mailbox class is used for the mailbox manager to do comparison work
    /// as we cant have a strong reference to the mailbox object.
    /// </summary>
    public class MailboxManagerInfo
    {
        private string name = "";
        /// <summary>
        /// Name of the mailbox (all lower and trimmed)
        /// </summary>
        public string Name { get { return name; } }
        private long size = 0;
        /// <summary>
        /// Size of the mailbox
        /// </summary>
        public long Size
        {
            get { return size; }
            set { size = value; }
        }
        
        /// <summary>
        /// Constructor with needed values
        /// </summary>
        /// <param name="name">Name of the mailbox</param>
        /// <param name="size">Size of the mailbox</param>
        public MailboxManagerInfo(string name, long size){
            // Name is normalised so comparisons by name ignore case and surrounding spaces.
            this.name = name.Trim().ToLower();
            this.size = size;
        }

        /// <summary>
        /// Name of the mailbox
        /// </summary>
        /// <returns>Name of the mailbox</returns>
        public override string ToString()
        {
            return name;
        }
    }
}
