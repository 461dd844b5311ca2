using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
    /// Contains information about a folder.
	/// </summary>
	[Serializable]
	public class FolderInfo
	{
		/// <summary>
		/// Creates an instance of FolderInfo with the specified values.
		/// </summary>
		/// <param name="name">Name of the folder</param>
		/// <param name="deletedMessages">Number of deleted messages</param>
		/// <param name="totalMessages">Total number of messages</param>
		public FolderInfo(string name, int deletedMessages, int totalMessages) 
		{ 
			// Counts are stored as given; UnreadCount is not set here and stays 0.
			_Name = name; 
			_DeletedMessages = deletedMessages;
			_TotalMessages = totalMessages;
		}
        
        /// <summary>
        /// For serializability
        /// </summary>
        public FolderInfo() 
        { }

        /// <summary>
        /// Gets and set the name of the folder
        /// </summary>
        public string Name 
		{ 
			get { return _Name; } 
			set { _Name = value; } 
		}

		/// <summary>
		/// Gets and sets the number of deleted messages in the folder.
		/// </summary>
		public int DeletedMessages
		{
			get { return _DeletedMessages; }
			set { _DeletedMessages = value; }
		}

		/// <summary>
		/// Gets and sets the total number of messages in the folder.
		/// </summary>
		public int TotalMessages
		{
			get { return _TotalMessages; }
			set { _TotalMessages = value; }
		}

        /// <summary>
        /// Number of unread messages; set separately from the constructor.
        /// </summary>
        public int UnreadCount
        {
            get { return _UnreadCount; }
            set { _UnreadCount = value; }
        }

        protected string _Name = string.Empty;
        protected int _DeletedMessages = 0;
        protected int _TotalMessages = 0;
        protected int _UnreadCount = 0;
	}
}
