using System;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// An email message
	/// </summary>
	public class MailMessage : MimeReader, IComparable
	{
		/// <summary>
		/// The group file object
		/// </summary>
		public GroupFile _groupFile = null;
		/// <summary>
		/// Held again here as well as passed to the base, so ordering and hash keys need no base
		/// member.
		/// </summary>
		uint uid;
		DateTime internalDate;
		MessageFlags flags;

		/// <summary>
		/// Constructor
		/// </summary>
		public MailMessage( GroupFile groupFile, uint uid, DateTime internalDate, int size, MessageFlags flags ) : base( groupFile, uid, size )
		{
			this.uid = uid;
			this.internalDate = internalDate;
			this.flags = flags;
			_groupFile = groupFile;
		}

		/// <summary>
		/// Updates the underlying groupfile object with a new one. Used when a mailbox
		/// is being moved so that the need to refetch the message is prevented.
		/// </summary>
		/// <param name="newGroupFile">The new GroupFile object</param>
		public override void SetGroupFile( GroupFile newGroupFile )
		{
			// The local field is set before the base call so both copies name the same group file.
			_groupFile = newGroupFile;
			base.SetGroupFile(newGroupFile);
		}

		/// <summary>
		/// UID
		/// </summary>
		public uint Uid
		{
			get{ return uid; }
		}

		/// <summary>
		/// Flags for the message
		/// </summary>
		public MessageFlags Flags
		{
			get{ return flags; }
			set{ flags = value; }
		}

		public DateTime InternalDate
		{
			get{ return internalDate; } 
			set{ internalDate = value; }
		}

		/// <summary>
		/// Orders by UID alone, so sorting a list of messages gives ascending UID order; the
		/// argument must be a MailMessage or the cast throws.
		/// </summary>
		public int CompareTo(object obj)
		{
			if( uid > ( ( ( MailMessage )obj ).uid ) )
				return 1;
			else if( uid < ( ( ( MailMessage )obj ).uid ) )
				return -1;

			return 0;
		}

		/// <summary>
		/// Returns the hash key for a mail message
		/// </summary>
		/// <returns></returns>
		public string GetHashKey()
		{
			// The key is the decimal UID text, matching the static overload so either can look up
			// the same entry.
			return uid.ToString();
		}

		/// <summary>
		/// Returns the hash key for a mail message
		/// </summary>
		public static string GetHashKey( uint uid )
		{
			return uid.ToString();
		}

		/// <summary>
		/// Returns the recipients array from the recipients line
		/// </summary>
		public static string[] GetRecipients( string recipientsLine )
		{
			// Splitting on every comma means a display name containing a comma yields extra
			// entries; an empty line yields one empty string.
			string[] recipientsArray = recipientsLine.Split( ',' );
			string[] recipients = new string[recipientsArray.Length];
			for( int i = 0; i < recipients.Length; i++ )
				recipients[i] = StripAddress( recipientsArray[i] );
			return recipients;
		}	
	
		static string StripAddress( string address )
		{
			int pos = address.IndexOf( "<" );
			if( pos != -1 )
			{
				address = address.Substring( pos + 1 );
				pos = address.IndexOf( ">" );
				if( pos != -1 )
					address = address.Substring( 0, pos );
			}
			return address.Trim().ToLower();
		}
	}
}
