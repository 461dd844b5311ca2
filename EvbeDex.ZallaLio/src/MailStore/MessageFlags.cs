using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// The flags associated with a message
	/// </summary>
	[Serializable]
	public class MessageFlags
	{
		/// <summary>
		/// Is the message seen?
		/// </summary>
		public bool isSeen		= false;
		/// <summary>
		/// Is the message answered?
		/// </summary>
		public bool isAnswered	= false;
		/// <summary>
		/// Is the message flagged?
		/// </summary>
		public bool isFlagged	= false;
		/// <summary>
		/// Is the message deleted?
		/// </summary>
		public bool isDeleted	= false;
		/// <summary>
		/// Is the message a draft?
		/// </summary>
		public bool isDraft		= false;
		/// <summary>
		/// Is the message recent?
		/// </summary>
		public bool isRecent	= false;

		/// <summary>
		/// The flags byte value
		/// </summary>
		public UInt32 FullValue
		{
			// Each flag owns one bit, so Seen plus Deleted gives 0x01 + 0x08 = 0x09; bits above
			// 0x20 are never produced.
			get
			{
				UInt32 returnVal = 0;
				if( isSeen )		returnVal += 0x01;
				if( isAnswered )	returnVal += 0x02;
				if( isFlagged )		returnVal += 0x04;
				if( isDeleted )		returnVal += 0x08;
				if( isDraft )		returnVal += 0x10;
				if( isRecent )		returnVal += 0x20;

				return returnVal;
			}
			// Bits above 0x20 in the assigned value are ignored, so a round trip through this
			// setter drops them.
			set
			{
				isSeen 		= ( value & 0x01 ) != 0;
				isAnswered	= ( value & 0x02 ) != 0;
				isFlagged	= ( value & 0x04 ) != 0;
				isDeleted	= ( value & 0x08 ) != 0;
				isDraft		= ( value & 0x10 ) != 0;
				isRecent	= ( value & 0x20 ) != 0;
			}
		}

		public MessageFlags()
		{
		}

		/// <param name="isSeen">Is the message seen?</param>
		/// <param name="isAnswered">Is the message answered?</param>
		/// <param name="isFlagged">Is the message flagged?</param>
		/// <param name="isDeleted">is the message deleted?</param>
		/// <param name="isDraft">Is the message a draft?</param>
		/// <param name="isRecent">Is the message recent?</param>
		public MessageFlags( bool isSeen, bool isAnswered, bool isFlagged, bool isDeleted, bool isDraft, bool isRecent )
		{
			this.isSeen		= isSeen;
			this.isAnswered	= isAnswered;
			this.isFlagged	= isFlagged;
			this.isDeleted	= isDeleted;
			this.isDraft	= isDraft;
			this.isRecent	= isRecent;
		}

		/// <summary>
		/// Recent is not included in this text, although it is part of FullValue.
		/// </summary>
		public override string ToString()
		{
			return String.Format( "isSeen = {0}\r\nisAnswered = {1}\r\nisFlagged = {2}\r\nisDeleted = {3}\r\nisDraft = {4}", isSeen, isAnswered, isFlagged, isDeleted, isDraft );
		}
	}
}
