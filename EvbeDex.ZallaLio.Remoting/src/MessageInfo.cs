using System;
using EvbeDex.Common;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Contains information about a message.
	/// </summary>
	[Serializable]
	public class MessageInfo
	{
		/// <summary>
		/// Initializes a new instance of the MessageInfo object.
		/// </summary>
        /// <param name="uid">The uid value of the message.</param>
        /// <param name="uidValidityValue">The validity value of the uid.</param>
		public MessageInfo( uint uid, uint uidValidityValue )
		{
			this.uid = uid;
			this.uidValidityValue = uidValidityValue;
		}
        
		/// <summary>
        /// The unique identifier for the message, use in conjunction with the
        /// the UidValidityValue.
		/// </summary>
		public uint Uid 
		{ 
			get { return uid; } 
		}

		/// <summary>
		/// Value that will change if the message is deleted, used to 
		/// verify that the uid refers to the correct message.
		/// </summary>
		public uint UidValidityValue 
		{ 
			get { return uidValidityValue; } 
		}

		/// <summary>
		/// Returns the message's subject.
		/// </summary>
		public string Subject 
		{ 
			get { return subject; } 
			set { subject = value; } 
		}

		/// <summary>
		/// Returns the message from's address.
		/// </summary>
		public string From 
		{ 
			get { return from; } 
			set { from = value; } 
		}

		/// <summary>
		/// returns the message's list of recipient addresses.
		/// </summary>
		public string[] Recipients 
		{ 
			// Returns a copy, so changing the returned array does not change this message; the
			// setter stores the array as given.
			get { return (string[])recipients.Clone(); } 
			set { recipients = value; } 
		}

		/// <summary>
		/// Returns the message's date sent.
		/// </summary>
		public DateTime DateSent 
		{ 
			get { return dateSent; } 
			set { dateSent = value; } 
		}

		/// <summary>
		/// Returns the message size in bytes.
		/// </summary>
		public int Size 
		{ 
			get { return size; } 
			set { size = value; } 
		}

		/// <summary>
		/// Returns friendly string representing the message size.
		/// </summary>
		public string SizeFriendlyString
		{
			get
			{
				// Anything under 1024 bytes, including 0, shows as "1 k".
				if(size < 1024)
					return "1 k";

				// Integer division rounds down, e.g. 2560 bytes shows "2 k", and n0 adds group
				// separators.
				return string.Format("{0:n0} k", size / 1024); 
			}
		}

		/// <summary>
		/// Returns the internal date in which IMAP associates with the message.
		/// </summary>
		public DateTime InternalDate 
		{ 
			get { return internalDate; } 
			set { internalDate = value; } 
		}

		/// <summary>
		/// Returns the message flags object.
		/// </summary>
		public MessageFlags MessageFlags 
		{ 
			get { return messageFlags; } 
			set { messageFlags = value; }
		}

		/// <summary>
		/// Returns additional information on the message.
		/// </summary>
		public string ExtraInfo 
		{ 
			get { return extraInfo; } 
			set { extraInfo = value; }
		}

		/// <summary>
		/// Whether the message has attachments or not.
		/// </summary>
		public bool HasAttachments
		{
			get { return _HasAttachments; }
			set { _HasAttachments = value; }
		}

		protected string subject = "";
		protected string from = "";
		protected string[] recipients = new string[0];
		protected DateTime dateSent = DateTime.MinValue;
		/// <summary>
		/// 0xFFFFFFFF marks a message with no assigned uid, the same value Empty uses.
		/// </summary>
		protected uint uid = 0xFFFFFFFF;
		protected uint uidValidityValue = 0xFFFFFFFF;
		protected int size = 0;
		protected DateTime internalDate = DateTime.MinValue;
		protected MessageFlags messageFlags = new MessageFlags();
		protected string extraInfo = "";
		protected bool _HasAttachments = false;

        public override string ToString()
        {
            return string.Format("uid = {0}\r\ninternal date = {1}\r\nfrom = {2}\r\ndate = {3}\r\nsubject = {4}", this.uid, this.internalDate.ToShortDateString(), this.from, this.dateSent.ToShortDateString(), this.subject);
        }

        public override bool Equals(object obj)
        {
            // The cast throws InvalidCastException for an object that is not a MessageInfo,
            // instead of returning false.
            MessageInfo rhs = (MessageInfo) obj;
            if(rhs == null)
                return false;

            //This assumes this guarantees uniqueness
            if(rhs.uid == this.uid && rhs.uidValidityValue == this.uidValidityValue && 
                rhs.subject == this.subject && rhs.from == this.from && rhs.dateSent == this.dateSent && 
                rhs.internalDate == this.internalDate && rhs.extraInfo == this.extraInfo)
                return true;
            else return false;
        }

        /// <summary>
        /// Hashes a subset of the fields Equals compares, so equal messages always hash alike;
        /// internal date is cut to short date and time text.
        /// </summary>
        public override int GetHashCode()
        {
            //Note all values passed in constructor must be hashed but only one must change to have a different hash result
            return string.Concat(this.uid.ToString(), this.uidValidityValue.ToString(), this.from, this.subject, 
                this.internalDate.ToShortDateString(), this.internalDate.ToShortTimeString()).GetHashCode();
        }

        /// <summary>
        /// Sentinel with both uid values at 0xFFFFFFFF; a shared mutable field, so changing it
        /// affects every user.
        /// </summary>
        public static MessageInfo Empty = new MessageInfo(0xFFFFFFFF, 0xFFFFFFFF);  

        /// <summary>
        /// Compares the all fields of the first MessageInfo object to the same fields in the 
        /// second MessageInfo object.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns>True if == otherwise false</returns>
        public static bool operator == (MessageInfo lhs, MessageInfo rhs)
        {
            // Covers both sides null and the same instance.
            if( (object)rhs == (object)lhs )
                return true;

            if( (object)rhs == null || (object)lhs == null )
                return false;

            // Compares the same fields as Equals; size, recipients, flags and attachments are not
            // part of equality.
            if(lhs.UidValidityValue == rhs.UidValidityValue && 
                lhs.Uid == rhs.Uid && rhs.subject == lhs.subject &&  
                rhs.from == lhs.from && rhs.dateSent == lhs.dateSent && 
                rhs.internalDate == lhs.internalDate && rhs.extraInfo == lhs.extraInfo)
                return true;
            else return false;
        }

        /// <summary>
        /// Compares the all fields of the first MessageInfo object to the same fields in the 
        /// second MessageInfo object.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns>True if != otherwise false</returns>
        public static bool operator != (MessageInfo lhs, MessageInfo rhs)
        {
            return !(lhs == rhs);
        }
	}

    /// <summary>
    /// Compares a message info's date sent.
    /// </summary>
	[Serializable]
	public class MessageInfoSortDate : MessageInfo, IComparable
	{
		public MessageInfoSortDate( uint uid, uint uidValidityValue) : base( uid, uidValidityValue)
		{}

		/// <summary>
		/// Each sort subclass orders only by its own field; obj must be a MessageInfo or the cast
		/// throws.
		/// </summary>
		public int CompareTo(object obj)
		{
			DateTime objDate = ((MessageInfo)obj).DateSent;
			if (this.DateSent == objDate)
				return 0;
			else if (this.DateSent < objDate)
				return -1;
			else
				return 1;
		}
	}

    /// <summary>
    /// Compares a message info's internal date, as specified by IMAP RFC.
    /// </summary>
	[Serializable]
	public class MessageInfoSortInternalDate : MessageInfo, IComparable
	{
		public MessageInfoSortInternalDate( uint uid, uint uidValidityValue ) : base( uid, uidValidityValue )
		{}

		public int CompareTo(object obj)
		{
			DateTime objDate = ((MessageInfo)obj).InternalDate;
			if (this.InternalDate == objDate)
				return 0;
			else if (this.InternalDate < objDate)
				return -1;
			else
				return 1;
		}
	}

    /// <summary>
    /// Compares a message info's message size.
    /// </summary>
	[Serializable]
	public class MessageInfoSortSize : MessageInfo, IComparable
	{
		public MessageInfoSortSize( uint uid, uint uidValidityValue ) : base( uid, uidValidityValue )
		{}
        
		public int CompareTo(object obj)
		{
			int objSize = ((MessageInfo)obj).Size;
			if (this.Size == objSize)
				return 0;
			else if (this.Size < objSize)
				return -1;
			else
				return 1;
		}
	}

    /// <summary>
    /// Compares a message info's subject.
    /// </summary>
	[Serializable]
	public class MessageInfoSortSubject : MessageInfo, IComparable
	{
		public MessageInfoSortSubject( uint uid, uint uidValidityValue ) : base( uid, uidValidityValue )
		{}

		public int CompareTo(object obj)
		{
			// Plain culture-sensitive string comparison; a null subject on this side throws.
			string objSubject = ((MessageInfo)obj).Subject;
			return (this.Subject.CompareTo(objSubject));
		}
	}

    /// <summary>
    /// Compares a message info's from.
    /// </summary>
	[Serializable]
	public class MessageInfoSortFrom : MessageInfo, IComparable
	{
		public MessageInfoSortFrom( uint uid, uint uidValidityValue ) : base( uid, uidValidityValue )
		{}
        
		public int CompareTo(object obj)
		{
			// Compares the friendly form of the from addresses that Parser.GetFriendlyEmail
			// returns.
			string objFrom = Parser.GetFriendlyEmail(((MessageInfo)obj).From);
			string thisFrom = Parser.GetFriendlyEmail(this.From);

			return (thisFrom.CompareTo(objFrom));
		}
	}

    /// <summary>
    /// Compares a message info's recipients.
    /// </summary>
	[Serializable]
	public class MessageInfoSortTo : MessageInfo, IComparable
	{
		public MessageInfoSortTo( uint uid, uint uidValidityValue ) : base( uid, uidValidityValue )
		{}

		public int CompareTo(object obj)
		{
			// Only the first recipient counts; a message with no recipients sorts by "".
			MessageInfo objMessageInfo = (MessageInfo) obj;

			string objTo = (objMessageInfo.Recipients.Length > 0) ? objMessageInfo.Recipients[0] : "";
			string thisTo = (this.Recipients.Length > 0) ? this.Recipients[0] : "";

			string to = Parser.GetFriendlyEmail(objTo);
			string me = Parser.GetFriendlyEmail(thisTo);

			return (me.CompareTo(to));
		}
	}
}
