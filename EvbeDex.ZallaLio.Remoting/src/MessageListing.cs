using System;
namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// This class is a container for message info items for easy transport from the server.  It is
    /// used so that remoting formatters will fully serialize the underlying message info items.
	/// </summary>
	[Serializable]
	public class MessageListing
	{
		/// <summary>
		/// Gets the underlying message info item array.
		/// </summary>
		public MessageInfo[] MessageInfoList 
        { 
            get { return messageInfoList; } 
        }

		/// <summary>
		/// Gets the total number of messages in the mailbox
		/// </summary>
		public int MailboxMessageCount 
        { 
            get { return mailboxMessageCount; }     
        }

		/// <summary>
		/// Set to an empty array by the parameterless constructor; the other constructor stores
		/// whatever array it is given, null included.
		/// </summary>
		private MessageInfo[] messageInfoList = null;
		private int mailboxMessageCount = 0;
        
        /// <summary>
		/// Creates an instance of MessageListing using the specified message info item array
		/// </summary>
		/// <param name="messageInfoList"></param>
        /// <param name="mailboxMessageCount">The total number of messages in the mailbox</param>
		public MessageListing(MessageInfo[] messageInfoList, int mailboxMessageCount) 
        {
            this.messageInfoList = messageInfoList;
            // The total count of the mailbox, which can exceed the number of entries in the list
            // when only part of it is sent.
            this.mailboxMessageCount = mailboxMessageCount;
		}
        
        /// <summary>
		/// Creates an instance of MessageListing with an empty message info item array
		/// </summary>
		public MessageListing()
        {
            // Gives an empty array instead of null so callers can read Length directly.
            this.messageInfoList = new MessageInfo[0];
        }
    }
}
