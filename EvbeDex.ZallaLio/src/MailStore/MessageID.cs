using System;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Used to track messages
	/// </summary>
	[Serializable]
	public class MessageID
	{
		/// <summary>
		/// UInt32.MaxValue and -1 are only defaults; every shown constructor overwrites both
		/// fields.
		/// </summary>
		private UInt32 uid = UInt32.MaxValue;
		private Int32 position = -1;

		public MessageID( UInt32 uid, Int32 position )
		{
			this.uid = uid;
			this.position = position;
		}

		/// <summary>
		/// Message UID
		/// </summary>
		public UInt32 Uid
		{
			get{ return uid; }
		}

		/// <summary>
		/// Position of the message in the group file
		/// </summary>
		public Int32 Position
		{
			get { return position; }
		}

		/// <summary>
		/// Position is written first, then the UID, e.g. "position: 3, uid: 42".
		/// </summary>
		public override string ToString()
		{
			return String.Format( "position: {0}, uid: {1}", position, uid );
		}

		/// <summary>
		/// Two ids are equal when their uid and position are, so a message set holds each once.
		/// </summary>
		public override bool Equals( object obj )
		{
			MessageID other = obj as MessageID;
			return other != null && other.uid == this.uid && other.position == this.position;
		}

		public override int GetHashCode()
		{
			return (int)this.uid ^ this.position;
		}

		/// <summary>
		/// The empty message constant
		/// </summary>
		public static MessageID Empty = new MessageID( UInt32.MaxValue, Int32.MaxValue );
	}
}
