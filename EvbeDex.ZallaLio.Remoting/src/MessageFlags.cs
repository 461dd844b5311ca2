using System;


namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Container for message flags.
	/// </summary>
	[Serializable]
	public class MessageFlags
	{
		/// <summary>
		/// Whether the message has been seen.
		/// </summary>
		public bool IsSeen 
		{ 
			get { return isSeen; } 
			set { isSeen = value; } 
		}

		/// <summary>
		/// Whether the message has been answered.
		/// </summary>
		public bool IsAnswered 
		{ 
			get { return isAnswered; } 
			set { isAnswered = value; } 
		}

		/// <summary>
		/// Whether the message has been flagged.
		/// </summary>
		public bool IsFlagged 
		{ 
			get { return isFlagged; } 
			set { isFlagged = value; } 
		}

		/// <summary>
		/// Whether the message has been marked for deletion.
		/// </summary>
		public bool IsDeleted 
		{ 
			get { return isDeleted; } 
			set { isDeleted = value; } 
		}

		/// <summary>
		/// Whether the message is a draft.
		/// </summary>
		public bool IsDraft 
		{ 
			get { return isDraft; } 
			set { isDraft = value; } 
		}

		private bool isSeen = false;
		private bool isAnswered = false;
		private bool isFlagged = false;
		private bool isDeleted = false;
		private bool isDraft = false;
        
        /// <summary>
        /// All flags start false, the state of a new unseen message.
        /// </summary>
        public MessageFlags()
        {}
	}
}
