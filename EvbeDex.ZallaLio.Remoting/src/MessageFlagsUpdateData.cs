using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Container for message flags update data.
	/// </summary>
	[Serializable]
	public class MessageFlagsUpdateData
	{
		/// <summary>
		/// Determines how the IsSeen flag should be updated.
		/// </summary>
		public MessageFlagUpdateType IsSeen 
		{ 
            get { return isSeen; } 
			set { isSeen = value; } 
		}

		/// <summary>
		/// Determines how the IsAnswered flag should be updated.
		/// </summary>
		public MessageFlagUpdateType IsAnswered 
		{ 
			get { return isAnswered; } 
			set { isAnswered = value; } 
		}

		/// <summary>
		/// Determines how the IsFlagged flag should be updated.
		/// </summary>
		public MessageFlagUpdateType IsFlagged 
		{ 
			get { return isFlagged; } 
			set { isFlagged = value; } 
		}

		/// <summary>
		/// Determines how the IsDeleted flag should be updated.
		/// </summary>
		public MessageFlagUpdateType IsDeleted 
		{ 
			get { return isDeleted; } 
			set { isDeleted = value; } 
		}

		/// <summary>
		/// Determines how the IsDraft flag should be updated.
		/// </summary>
		public MessageFlagUpdateType IsDraft 
		{ 
			get { return isDraft; } 
			set { isDraft = value; } 
		}

		private MessageFlagUpdateType isSeen = MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isAnswered = MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isFlagged = MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isDeleted = MessageFlagUpdateType.Leave;
		private MessageFlagUpdateType isDraft = MessageFlagUpdateType.Leave;
        
        /// <summary>
        /// Every flag starts as Leave, so a fresh instance changes nothing until a flag is set to
        /// another update type.
        /// </summary>
        public MessageFlagsUpdateData()
        {}
	}
}
