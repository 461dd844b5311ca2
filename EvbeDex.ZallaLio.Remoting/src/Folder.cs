using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Contains information about a mailbox folder.
	/// </summary>
	[Serializable]
	public class Folder : IComparable
	{
		/// <summary>
		/// Creates an instance of Folder with the specified values.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="uidValidityValue"></param>
		/// <param name="size"></param>
		public Folder( string name, uint uidValidityValue, long size )
		{
			this.name = name;
			this.uidValidityValue = uidValidityValue;
			this.size = size;
		}

		/// <summary>
		/// Value that will change if the folder is deleted and readded with the same name, used 
		/// to verify that name refers to the correct folder.
		/// </summary>
		public uint UidValidityValue 
		{ 
			// Read-only, set only by the constructor.
			get { return uidValidityValue; } 
		}

		/// <summary>
		/// Gets or sets the name of the folder
		/// </summary>
		public string Name 
		{ 
			get { return name; } 
			set { name = value; } 
		}

		/// <summary>
		/// Returns the size of the folder in bytes.
		/// </summary>
		public long Size 
		{ 
			get { return size; } 
		}

		/// <summary>
		/// Returns friendly string representing the folder size.
		/// </summary>
		public string SizeFriendlyString
		{
			get 
			{
				// Under 1024 bytes shows "0 k", unlike MessageInfo, which shows "1 k".
				if(size < 1024)
					return "0 k";

				// Rounds down, e.g. 5000 bytes gives "4 k".
				return System.Convert.ToString(size / 1024) + " k";
			}
		}

		/// <summary>
		/// Returns whether the folder is subscribed to or not.
		/// </summary>
		public bool IsSubscribed 
		{ 
			get { return isSubscribed; } 
			set { isSubscribed = value; } 
		}

		/// <summary>
		/// Returns whether the folder is marked or not.
		/// </summary>
		public bool IsMarked 
		{ 
			get { return isMarked; } 
			set { isMarked = value; } 
		}

		/// <summary>
		/// Returns whether the folder has the no select flag set or not.
		/// </summary>
		public bool NoSelect 
		{ 
			get { return noSelect; } 
			set { noSelect = value; } 
		}

		/// <summary>
		/// Returns the number of new messages in the folder.
		/// </summary>
		public int Recent 
		{ 
			get { return recent; } 
			set { recent = value; } 
		}

		/// <summary>
		/// Returns the number of unread messages in the folder.
		/// </summary>
		public int UnRead 
		{ 
			get { return unRead; } 
			set { unRead = value; } 
		}

		/// <summary>
		/// Returns the total number of messages in the folder.
		/// </summary>
		public int TotalMessages 
		{ 
			get { return totalMessages; } 
			set { totalMessages = value; } 
		}

		/// <summary>
		/// Used to sort folders, sorts so inbox is first and sent items and deleted items are last,
		/// right before those so subfolders are under.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// Sort order: same top-level folder sorts by full name so subfolders follow their
			// parent; inbox goes first, deleted items goes last, everything else by lower-cased
			// name.
			try
			{
				Folder comparable = (Folder)obj;
				string source = this.name.ToLower();
				string dest = comparable.Name.ToLower();

				//Strip out extra data
				string sourceRoot = source;
				// Top-level name is the part before the first backslash, e.g. "inbox\work" gives
				// "inbox".
				if(sourceRoot.IndexOf("\\") != -1)
					sourceRoot = sourceRoot.Substring(0, sourceRoot.IndexOf("\\"));

				//Strip out extra data
				string destRoot = dest;
				if(destRoot.IndexOf("\\") != -1)
					destRoot = destRoot.Substring(0, destRoot.IndexOf("\\"));

				//if the root folders are the same do normal sort
				if(sourceRoot == destRoot)
					return source.CompareTo(dest);

				//Inbox is always first
				if(sourceRoot == "inbox" && destRoot != "inbox")
					return -1;
				else if(sourceRoot != "inbox" && destRoot == "inbox")
					return 1;

				//Deleted items is always last
				if(sourceRoot == "deleted items" && destRoot != "deleted items")
					return 1;
				else if(sourceRoot != "deleted items" && destRoot == "deleted items")
					return -1;
                
				return source.CompareTo(dest);
			}
			catch
			{
				// Any failure, such as a null name or a non-Folder object, makes the folders
				// compare equal.
				return 0;
			}
		}

		/// <summary>
		/// Converts a folder name to a friendly name by removing the levels and replacing it with a set of spaces.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="indentstring"></param>
		/// <returns></returns>
		public static string GetFriendlyFolderName(string name, string indentstring)
		{
			string friendlyFolderName = name;
			string outString = "";
			try
			{
				// Keeps the text after the last backslash and adds one indent per level, e.g.
				// "a\b\c" with "  " gives "    c".
				while(friendlyFolderName.IndexOf(@"\") != -1)
				{
					friendlyFolderName = friendlyFolderName.Substring(friendlyFolderName.IndexOf(@"\") + 1);
					outString += indentstring;
				}
			}
			catch{}

			return outString + friendlyFolderName;
		}

		private uint uidValidityValue = 0xFFFFFFFF;
		private string name = "";
		private long size = 0;
		private bool isSubscribed = false;
		private bool isMarked = false;
		private bool noSelect = false;
		private int recent = 0;
		private int unRead = 0;
		private int totalMessages = 0;

		public override string ToString()
		{
			return this.name;
		}

		public override bool Equals(object obj)
		{
			Folder rhs = (Folder) obj;
			if(rhs == null)
				return false;

			// Equals covers UnRead and TotalMessages, which operator == leaves out, so the two can
			// disagree.
			if(rhs.IsMarked == isMarked && rhs.IsSubscribed == isSubscribed && rhs.Name == name && 
				rhs.NoSelect == noSelect && rhs.Recent == recent && rhs.Size == size && rhs.TotalMessages == totalMessages && 
				rhs.UidValidityValue == uidValidityValue && rhs.UnRead == unRead)
				return true;
			else return false;
		}

		/// <summary>
		/// Hashes only fields that Equals compares, so folders equal by Equals hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			//Note all values passed in constructor must be hashed but only one must change to have a different hash result
			return string.Concat(name, uidValidityValue.ToString(), totalMessages.ToString(), size.ToString(), 
				recent.ToString(), unRead.ToString()).GetHashCode();
		}

		public static Folder Empty = new Folder("**/Empty/**", 0xFFFFFFFF, 0);

		/// <summary>
		/// Compares the all fields of the first Folder object to the same fields in the 
		/// second Folder object.
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns>True if == otherwise false</returns>
		public static bool operator == (Folder lhs, Folder rhs)
		{
			if( (object)rhs == (object)lhs )
				return true;

			if( (object)rhs == null || (object)lhs == null )
				return false;

			if(lhs.IsMarked == rhs.IsMarked && lhs.IsSubscribed == rhs.IsSubscribed && lhs.Name == rhs.Name && 
				lhs.NoSelect == rhs.NoSelect && lhs.Recent == rhs.Recent && lhs.Size == rhs.Size && 
				lhs.uidValidityValue == rhs.UidValidityValue)
				return true;
			else return false;
		}

		/// <summary>
		/// Compares the all fields of the first Folder object to the same fields in the 
		/// second Folder object.
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns>True if != otherwise false</returns>
		public static bool operator !=(Folder lhs, Folder rhs)
		{
            return !(lhs == rhs);
		}
	}
}
