using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using EvbeDex.ZallaLio.GroupFileAccess;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Local directory based mailbox
	/// </summary>
	[Serializable()]
	public class Mailbox
	{
		#region Constructors (1) 

		/// <summary>
		/// Opens/creates a new mailbox at the specified path.
		/// </summary>
		/// <param name="rootDirectory">Directory containing mailbox files.</param>
		/// <param name="name">User friendly name of mailbox.</param>
		public Mailbox(string rootDirectory,string name)
		{
			this.rootDirectory = rootDirectory;
			this.name = name;

			if(!Directory.Exists(rootDirectory))
				Directory.CreateDirectory(rootDirectory);

			Deserialize();
		}

		#endregion Constructors 

		#region Properties (22) 

		/// <summary>
		/// Get/Set timeout before message cache is freed when MessageCache is requested
		/// </summary>
		public static int MessageCacheTimeout
		{
			// Stored in milliseconds but exposed in minutes: setting 5 stores 300000, reading it
			// back gives 5. Negative input is stored as 0.
			get{ return messageCacheTimeout / 60000; }
			set
			{
				if(value < 0)
					messageCacheTimeout = 0;
				else
					messageCacheTimeout = value * 60000;
			}
		}

		/// <summary>
		/// Get if no session is accessing the mailbox.
		/// </summary>
		public bool IsAccessed
		{
			get
			{
				if(accessState == MailboxAccessType.None)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Get if mailbox has changed and needs to be serialized.
		/// </summary>
		public bool IsDirty
		{
			get{ return isDirty;}
		}

		/// <summary>
		/// Set/Get uid validity value (used by IMAP).
		/// </summary>
		public uint UidValidityValue
		{
			get{ return uidValidityValue;}
			set{ uidValidityValue = value;}
		}

		/// <summary>
		/// Set/Get uid value (used by IMAP).
		/// </summary>
		public uint LastUid
		{
			get{ return lastUid;}
			set{ lastUid = value;}
		}
		
		/// <summary>
		/// Get the next possible generated uid in the mailbox.
		/// </summary>
		public uint NextUid
		{
			get{ return lastUid+1;}
		}

		/// <summary>
		/// Get the size of the mailbox in bytes.
		/// </summary>
		public long Size
		{
			get{ return size;}
		}
		
		/// <summary>
		/// Get/Set path to mailbox root directory.
		/// </summary>
		public string RootDirectory
		{
			get{ return rootDirectory;}
			set{ rootDirectory = value;}
		}
		
		/// <summary>
		/// Get list of messages in mailbox.
		/// </summary>
		public ArrayList MessageArr
		{
			get
			{
				lastMessageAccess = System.Environment.TickCount;
				return messageArr;
			}
		}

		/// <summary>
		/// Get hashtable of messages. key = uid, value = message object.
		/// </summary>
		public Hashtable MessageHash
		{
			get{ return messageHash;}
		}
		
		/// <summary>
		/// Get the path to the serialized mailbox configuration file
		/// </summary>
		private string ConfigFilePath
		{
			get
			{
				// The path is built once from rootDirectory, so a later change to RootDirectory
				// does not move the config file.
				if(configFilePath.Length == 0)
					configFilePath = Path.Combine(rootDirectory,CFGFILENAME);
				return configFilePath;
			}
		}

		/// <summary>
		/// Get if the mailbox contains messages with the recent flag set (used by IMAP).
		/// </summary>
		public bool IsMarked
		{
			get{ return GetRecentCount() > 0;}
		}

		/// <summary>
		/// Set/Get if the mailbox cannot be selected (used by IMAP).
		/// </summary>
		public bool NoSelect
		{
			get{ return noSelect;}
			set{ noSelect = value;}
		}

		/// <summary>
		/// Delegate used to notify folder object to update size information for overquota event.
		/// </summary>
		public MailboxSizeUpdateDelegate				sizeUpdateEvent = null;

		/// <summary>
		/// Variable holding path to mailbox root directory.
		/// </summary>
		private	string				rootDirectory = "";
		/// <summary>
		/// Variable holding path to mailbox configuration file
		/// </summary>
		private	string				configFilePath = "";
		/// <summary>
		/// Variable holding user friendly name of mailbox.
		/// </summary>
		private	string				name = "";
		/// <summary>
		/// Variable holding uid validity value (used by IMAP).
		/// </summary>
		private	uint				uidValidityValue = 0;
		/// <summary>
		/// Variable holding size of the mailbox in bytes.
		/// </summary>
		private long				size = 0;
		/// <summary>
		/// Variable holding uid value (used by IMAP).
		/// </summary>
		private	uint				lastUid = 0;
		/// <summary>
		/// Variable holding if mailbox has changed and needs to be serialized.
		/// </summary>
		private	bool				isDirty = true;
		/// <summary>
		/// Variable holding if the mailbox cannot be selected (used by IMAP).
		/// </summary>
		private bool				noSelect = false;
		/// <summary>
		/// Variable holding count of number of sessions connected.
		/// </summary>
		private int					connectedSessions = 0;
		/// <summary>
		/// Variable holding mailbox accessed status flag.
		/// </summary>
		private MailboxAccessType	accessState = MailboxAccessType.None;

		/// <summary>
		/// Variable holding hashtable of mailbox messages. key = uid, value = message object.
		/// </summary>
		private Hashtable			messageHash = new Hashtable();
		/// <summary>
		/// Variable holding list of mailbox messages.
		/// </summary>
		private ArrayList			messageArr = new ArrayList();
		/// <summary>
		/// Variable holding hashtable of group files. key = filename, value = group file object.
		/// </summary>
		private Hashtable			groupFileHT = new Hashtable();

		private const string CFGFILENAME = "mailbox.cfg";

		/// <summary>
		/// Files opened longer than this are not cached
		/// </summary>
		private static int			messageCacheTimeout = 300000;

		/// <summary>
		/// Constant ID value for mailbox.cfg used to determine serialization version.
		/// </summary>
		private	long	ID = 1098820046022180099L;
		/// <summary>
		/// Old Constant ID value for mailbox.cfg used to determine serialization version.
		/// </summary>
		private	long	IDOld = 1144920696791929707L;
		/// <summary>
		/// Variable holding synchronization object used to prevent other mailboxes from serializing when using group files.
		/// </summary>
		private object serialLockObj = new object();

		/// <summary>
		/// Variable holding time in millisecond of last message access.
		/// </summary>
		private long			lastMessageAccess = System.Environment.TickCount;
		/// <summary>
		/// Variable holding if messages were accessed since last memory cleanup.
		/// </summary>
		private bool			messagesAccessed = false;

		#endregion Properties 

		#region Methods (80) 

		// Public Methods (76) 

		/// <summary>
		/// Adds a new message sharing the same physical data as the message to copy.
		/// </summary>
		/// <param name="messageToCopy">Message that will be used as reference.</param>
		public void AddMessageCopy(MailMessage messageToCopy)
		{
			uint newUid = GetUid();
			MessageFlags flags = messageToCopy.Flags;
			GroupFile newGF = GetGroupFile(messageToCopy.InternalDate);
			if(newGF == null)
				return;
			// The copy references the source message's stored data in the day's group file under a
			// new uid instead of duplicating the message text. The flags are copied into a new
			// object so later changes do not affect the original.
			newGF.Add(messageToCopy._groupFile,messageToCopy.Uid,newUid);
			MailMessage newMessage = new MailMessage(newGF,newUid,messageToCopy.InternalDate,messageToCopy.Size,new MessageFlags(flags.isSeen,flags.isAnswered,flags.isFlagged,flags.isDeleted,flags.isDraft,flags.isRecent));
			AddMessage(newMessage);
		}

		/// <summary>
		/// Adds a message to the mailbox.
		/// </summary>
		/// <param name="newMessage">Message to add to mailbox.</param>
		public void AddMessage(MailMessage newMessage)
		{
			lock(messageArr.SyncRoot){
				messageArr.Add(newMessage);
				messageHash.Add(newMessage.GetHashKey(),newMessage);
			}
			// Size is adjusted outside the list lock.
			size += newMessage.Size;
			if(sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);
			
			// Only the new record is appended to the config file rather than rewriting the whole
			// index.
			SerializeNewMessage(newMessage);
		}
		
		/// <summary>
		/// Adds a message to the mailbox.
		/// </summary>
		/// <param name="messageText">Text of the message.</param>
		/// <param name="flags">Flags for the message.</param>
		public void AddMessage(ref string messageText,MessageFlags flags)
		{
			uint uid = GetUid();
			DateTime now = DateTime.Now;
			GroupFile gFile = GetGroupFile(now);
			
			gFile.AddFromText(ref messageText,uid);
			MailMessage message = new MailMessage(gFile,uid,now,(int)gFile.GetHeaderItem(uid).Size,flags);
			AddMessage(message);
		}
		
		/// <summary>
		/// Adds a message to the mailbox.
		/// </summary>
		/// <param name="messagePath">File path of the message source.</param>
		/// <param name="flags">Flags for the message.</param>
		/// <param name="size">Size of the message.</param>
		public bool AddMessage(string messagePath,MessageFlags flags,int size)
		{
			uint uid = GetUid();
			DateTime now = DateTime.Now;
			GroupFile gFile = GetGroupFile(now);

			if(!gFile.Add(messagePath,uid,false))
				return false;
			MailMessage message = new MailMessage(gFile,uid,now,size,flags);
			AddMessage(message);
			return true;
		}
		
		/// <summary>
		/// Adds a message to the mailbox.
		/// </summary>
		/// <param name="messagePath">File path of the message source.</param>
		/// <param name="flags">Flags for the message.</param>
		/// <param name="size">Size of the message.</param>
		public bool AddMessage(string messagePath,MessageFlags flags,int size,ref string headerText)
		{
			uint uid = GetUid();
			DateTime now = DateTime.Now;
			GroupFile gFile = GetGroupFile(now);

			if(!gFile.Add(messagePath,uid,false,ref headerText))
				return false;
			MailMessage message = new MailMessage(gFile,uid,now,(int)gFile.GetHeaderItem(uid).Size,flags);
			AddMessage(message);
			return true;
		}
		
		/// <summary>
		/// Removes all messages and group files from mailbox.
		/// </summary>
		public void ClearMessages(){
			lock(messageArr.SyncRoot){
				messageArr.Clear();
				messageHash.Clear();
			}
			lock(groupFileHT.SyncRoot){
				groupFileHT.Clear();
			}

			size = 0;
			// The index is saved empty before the .grp files are deleted, and a failed delete is
			// ignored.
			SaveState();
			try
			{
				string[] fPaths = System.IO.Directory.GetFiles(rootDirectory, "*.grp");
				foreach(string fPath in fPaths)
					File.Delete(fPath);
			}
			catch
			{

			}
			if(sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);		
		}

		/// <summary>
		/// Removes all messages that are marked as deleted.
		/// </summary>
		public void Expunge()
		{
			Expunge(new ArrayList());
		}

		private GroupFile GetGroupFile(DateTime date)
		{
			string gfHashKey = GroupFile.GetHashKey(date);
			GroupFile gFile = null;
			lock(groupFileHT.SyncRoot)
			{
				if(groupFileHT.Contains(gfHashKey))
					gFile = (GroupFile)groupFileHT[gfHashKey];
				else
				{
					gFile = new GroupFile(rootDirectory,date);
					groupFileHT.Add(gFile.GetHashKey(),gFile);
				}
			}

			return gFile;
		}
		/// <summary>
		/// Removes all messages that are marked as deleted.
		/// </summary>
		/// <param name="expungedIndices">List of indices that were removed.</param>
		public void Expunge(ArrayList expungedIndices)
		{
			Hashtable dateHT = new Hashtable();
			ArrayList dayMessages;
			uint[] dayUids;
			MailMessage m;
			GroupFile gf;
			int i=-1;
			long mailboxSize = 0;
			lock(messageArr.SyncRoot)
			{
				// Each removal resets i to -1 so the scan restarts from the front and the running
				// size is restarted as well. This keeps indices valid after RemoveAt, at quadratic
				// cost. The indices recorded are 1-based positions at the moment of removal, so
				// later entries already account for earlier removals, as IMAP EXPUNGE responses
				// require.
				while(++i<messageArr.Count)
				{
					m = (MailMessage)messageArr[i];
					if(m.Flags.isDeleted)
					{
						expungedIndices.Add(i+1);
						messageArr.RemoveAt(i);
						messageHash.Remove(m.GetHashKey());
						// Only the dates of removed messages are collected, so only the group
						// files for those days are rewritten.
						if(!dateHT.Contains(m.InternalDate.Date))
							dateHT.Add(m.InternalDate.Date,new ArrayList());
						i=-1;
						mailboxSize = 0;
					}
					else
						mailboxSize += m.Size;
				}

				// Find out groupfile that need rewrote.
				for(int j=0;j < messageArr.Count;j++)
				{
					m = (MailMessage)messageArr[j];
					if(dateHT.Contains(m.InternalDate.Date))
					{
						dayMessages = (ArrayList)dateHT[m.InternalDate.Date];
						dayMessages.Add(m);
					}
				}
				foreach(DateTime date in dateHT.Keys)
				{
					dayMessages = (ArrayList)dateHT[date];
					gf = GetGroupFile(date);
					if(gf != null)
					{
						try
						{
							dayUids = new uint[dayMessages.Count];
							for(int j=0;j < dayMessages.Count;j++)
								dayUids[j] = ((MailMessage)dayMessages[j]).Uid;
							// Rewrite is given the uids of the surviving messages for that day. A
							// day whose messages were all removed gets an empty array.
							gf.Rewrite(dayUids);
							// Update messages with new group file object.
							for(int j=0;j < dayMessages.Count;j++)
							{
								m = (MailMessage)dayMessages[j];
								m.SetGroupFile(gf);
							}
						}
						catch
						{
							// Possible Group File is corrupted.
						}
					}
				}
			}
			size = mailboxSize;
			if(sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);	
			
			SaveState();
		}

		/// <summary>
		/// Removes messages beginning with the oldest until the mailbox is the specified size.
		/// </summary>
		/// <param name="sizeInMB">Size of the mailbox in megabytes.</param>
		public void Trim(int sizeInMB)
		{
			long numBytes = (long)sizeInMB * 1024 * 1024;
			Hashtable dateHT = new Hashtable();
			ArrayList dayMessages;
			uint[] dayUids;
			MailMessage m;
			GroupFile gf;
			int i=-1;
			long mailboxSize = 0;
			long mailboxSizeOld = 0;

			// Nothing is removed while the mailbox is already below the quota.
			if(this.Size < numBytes)
				return;
			
			// The list is sorted so that the highest indices hold the messages to keep. The
			// backward scan below sums sizes from the end until the quota is reached.
			messageArr.Sort();
			
			lock(messageArr.SyncRoot)
			{
				// Example: a quota of 1 MB is 1048576 bytes. Messages are summed from the end
				// while the total stays under that; the message that reaches or crosses it and
				// every earlier one are removed. The loop leaves i at the index of the first
				// message to remove, or -1 if everything fits.
				for(i=messageArr.Count-1;i>=0;i--)
				{
					m = (MailMessage)messageArr[i];
					mailboxSize += m.Size;
					if(mailboxSize < numBytes)
						mailboxSizeOld = mailboxSize;
					else
						break;
				}
				
				for(int j=i;j >= 0;j--)
				{
					m = (MailMessage)messageArr[j];
					messageArr.RemoveAt(j);
					messageHash.Remove(m.GetHashKey());
					if(!dateHT.Contains(m.InternalDate.Date))
						dateHT.Add(m.InternalDate.Date,new ArrayList());
				}

				// Find out groupfiles that need rewrote.
				for(int j=0;j < messageArr.Count;j++)
				{
					m = (MailMessage)messageArr[j];
					if(dateHT.Contains(m.InternalDate.Date))
					{
						dayMessages = (ArrayList)dateHT[m.InternalDate.Date];
						dayMessages.Add(m);
					}
				}
				foreach(DateTime date in dateHT.Keys)
				{
					dayMessages = (ArrayList)dateHT[date];
					gf = GetGroupFile(date);
					if(gf != null)
					{
						try
						{
							dayUids = new uint[dayMessages.Count];
							for(int j=0;j < dayMessages.Count;j++)
								dayUids[j] = ((MailMessage)dayMessages[j]).Uid;
							gf.Rewrite(dayUids);
							// Update messages with new group file object.
							for(int j=0;j < dayMessages.Count;j++)
							{
								m = (MailMessage)dayMessages[j];
								m.SetGroupFile(gf);
							}
						}
						catch
						{
							// Possible Group File is corrupted.
						}
					}
				}
			}
			// The new size is the sum kept before the crossing message, not a recount of the list.
			size = mailboxSizeOld;
			if(sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);	
			
			SaveState();
		}

		/// <summary>
		/// Request access to the mailbox.
		/// </summary>
		/// <param name="exclusiveAccess">If true, will request exclusive access(read/write).</param>
		/// <returns></returns>
		public MailboxAccessReplyType RequestAccess(bool exclusiveAccess)
		{
			// An exclusive request is refused whenever anyone holds access, whether shared or
			// exclusive.
			if(exclusiveAccess && accessState != MailboxAccessType.None)
				return MailboxAccessReplyType.Accessed;
			
			switch(accessState)
			{
				case MailboxAccessType.Exclusive:
					return MailboxAccessReplyType.Locked;
				case MailboxAccessType.Shared:
					if(exclusiveAccess)
						return MailboxAccessReplyType.Accessed;
					connectedSessions++;
					return MailboxAccessReplyType.OK;
				case MailboxAccessType.None:
					if(exclusiveAccess)
						accessState = MailboxAccessType.Exclusive;
					else
						accessState = MailboxAccessType.Shared;
					connectedSessions = 1;
					return MailboxAccessReplyType.OK;
			}

			return MailboxAccessReplyType.OK;
		}

		/// <summary>
		/// Release mailbox access.
		/// </summary>
		public void ReleaseAccess()
		{
			switch(accessState)
			{
				case MailboxAccessType.Exclusive:
					connectedSessions = 0;
					accessState = MailboxAccessType.None;
					break;
				case MailboxAccessType.Shared:
					// Releasing one shared session decrements the count, and the mailbox becomes
					// free only when the last session leaves.
					connectedSessions--;
					if(connectedSessions == 0)
						accessState = MailboxAccessType.None;
					break;
				case MailboxAccessType.None:
					break;
			}
		}

		/// <summary>
		/// Adds a message to the mailbox.
		/// </summary>
		/// <param name="flagsStr">String containing message flags separated by a space.</param>
		/// <param name="internalDate">Received date/time of the message.</param>
		/// <param name="messageText">Message to add.</param>
		public void AppendMessage(string flagsStr,DateTime internalDate,string messageText)
		{
			// Get flags
			string[] flags = flagsStr.ToUpper().Split(' ');
			uint uid = GetUid();
			MessageFlags mFlags = new MessageFlags();
			GroupFile gFile = GetGroupFile(internalDate);
			
			gFile.AddFromText(ref messageText,uid);
			foreach(string flag in flags)
			{
				// string.IsInterned returns the interned instance or null. Flag names matching the
				// literal cases are interned because the literals themselves are, so unknown or
				// empty tokens fall through without matching. \RECENT is never set from here.
				switch(string.IsInterned(flag))
				{
					case("\\ANSWERED"):
						mFlags.isAnswered = true;
						break;
					case("\\DELETED"):
						mFlags.isDeleted = true;
						break;
					case("\\DRAFT"):
						mFlags.isDraft = true;
						break;
					case("\\FLAGGED"):
						mFlags.isFlagged = true;
						break;
					case("\\SEEN"):
						mFlags.isSeen = true;
						break;
				}
			}
			MailMessage message = new MailMessage(gFile,uid,internalDate,(int)gFile.GetHeaderItem(uid).Size,mFlags);
			AddMessage(message);
		}
		
		/// <summary>
		/// Get message at position.
		/// </summary>
		/// <param name="position">Position of the message.</param>
		/// <returns></returns>
		public MailMessage GetMessage(int position)
		{
			MailMessage m=null;
			lock(messageArr.SyncRoot)
			{
				if(position > 0 && position <= messageArr.Count)
					m = (MailMessage)messageArr[position-1];
			}
			this.lastMessageAccess = System.Environment.TickCount;
			this.messagesAccessed = true;
			return m;	
		}

		/// <summary>
		/// Free used memory if set timeout has passed.
		/// </summary>
		public void FreeMemory()
		{
			// Both values are TickCount snapshots in milliseconds. The timeout field is stored in
			// milliseconds, so the property value 5 corresponds to 300000.
			if(messagesAccessed && System.Environment.TickCount > lastMessageAccess + messageCacheTimeout)
			{
				lock(messageArr.SyncRoot)
					foreach(MimeReader mr in messageArr)
						mr.FreeMemory();

				messagesAccessed = false;
				this.lastMessageAccess = System.Environment.TickCount;
			}
		}
		/// <summary>
		/// Get message with specified uid.
		/// </summary>
		/// <param name="uidValidityValue"></param>
		/// <param name="uid"></param>
		/// <returns></returns>
		public MailMessage GetMessage(uint uidValidityValue,uint uid)
		{
			// uint.MaxValue means "use the mailbox's own value". The parameter is otherwise not
			// used in the lookup, which goes by uid alone.
			if(uidValidityValue == uint.MaxValue)
				uidValidityValue = this.uidValidityValue;
			string hashKey = MailMessage.GetHashKey(uid);
			MailMessage m = null;

			this.lastMessageAccess = System.Environment.TickCount;
			this.messagesAccessed = true;
			lock(messageArr.SyncRoot)
			{
				if(messageHash.Contains(hashKey))
					m = (MailMessage)messageHash[hashKey];
			}
			return m;	
		}
		/// <summary>
		/// Get number of messages with the recent flag set.
		/// </summary>
		/// <returns>Count of messages.</returns>
		public int GetRecentCount()
		{
			int count = 0;
			lock(messageArr.SyncRoot)
			{
				foreach(MailMessage m in messageArr)
					if(m.Flags.isRecent)
						count++;
			}
			return count;
		}
		/// <summary>
		/// Get number of messages that don't have the seen flag set.
		/// </summary>
		/// <returns></returns>
		public int GetUnseenCount()
		{
			int count = 0;
			lock(messageArr.SyncRoot)
			{
				foreach(MailMessage m in messageArr)
					if(!m.Flags.isSeen)
						count++;
			}
			return count;
		}
		/// <summary>
		/// Get position of first unseen message.
		/// </summary>
		/// <returns></returns>
		public int GetFirstUnseenPosition()
		{
			MailMessage m = null;
			lock(messageArr.SyncRoot)
			{
				for(int i=0;i < messageArr.Count;i++)
				{
					m = (MailMessage)messageArr[i];
					if(!m.Flags.isSeen)
						return i+1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Get the next generated uid for the mailbox.
		/// </summary>
		/// <returns></returns>
		public uint GetUid()
		{
			return ++lastUid;
		}
		
		/// <summary>
		/// Get the protocol message set by message sequence number or uid.
		/// </summary>
		/// <param name="messageSetStr">Message set str.</param>
		/// <param name="byUid">Indicate if the search is by uid or sequence number.</param>
		/// <returns></returns>
		public MessageID[] GetMessageSet(string messageSetStr,bool byUid)
		{
			ArrayList messageIDAL = new ArrayList();
			string[] msgSets = messageSetStr.Split(',');
			string msgSetPart1;
			string msgSetPart2;
			int colonIndex;
			uint startsAt;
			uint endsAt;
			MailMessage m = null;
			// Sequence numbers are clamped to the message count, since positions run 1..Count.
			uint messageCount = (uint)messageArr.Count;
			MessageID mID;
			ArrayList messageArrTemp;
			
			lock(messageArr.SyncRoot)
				messageArrTemp = (ArrayList)messageArr.Clone();
			if(messageArrTemp.Count == 0)
				return new MessageID[0];

			foreach(string curMsgSetStr in msgSets)
			{
				colonIndex = curMsgSetStr.IndexOf(":");
				if(colonIndex != -1)
				{
					msgSetPart1 = curMsgSetStr.Substring(0,colonIndex);
					msgSetPart2 = curMsgSetStr.Substring(colonIndex+1,curMsgSetStr.Length - colonIndex - 1);
				}
				else
					msgSetPart1 = msgSetPart2 = curMsgSetStr;

				// "*" is the highest message wherever it stands, and a range may be given high to low,
				// so "*:5" is "5:*" and "3:1" is "1:3". This assumes the list is sorted by uid.
				if(msgSetPart1 == "*" || (msgSetPart2 != "*" && Convert.ToUInt32(msgSetPart1) > Convert.ToUInt32(msgSetPart2)))
				{
					string swap = msgSetPart1;
					msgSetPart1 = msgSetPart2;
					msgSetPart2 = swap;
				}
				if(msgSetPart1 == "*")
					startsAt = HighMessage.Uid;
				else
				{
					try
					{
						startsAt = Convert.ToUInt32(msgSetPart1);
						// In uid mode the start moves up to the first existing uid at or above it,
						// and the end moves down to the last uid at or below it, so ranges over
						// gaps still resolve to real messages.
						if(byUid)
						{
							if(startsAt < LowMessage.Uid)
								startsAt = LowMessage.Uid;
							
							m = null;
							foreach(MailMessage m2 in messageArrTemp)
							{
								if(m2.Uid >= startsAt)
								{
									m = m2;
									break;
								}
							}
						}
						else
						{
							if(startsAt < 1)
								startsAt = 1;
							m = GetMessage((int)startsAt);
						}
						
						// A range with no matching message adds nothing.
						if(m == null)
							continue;
						startsAt = m.Uid;
					}
					catch(Exception)
					{
						throw new Exception("Bad message id data");
					}
				}

				if(msgSetPart2 == "*")
					endsAt = HighMessage.Uid;
				else
				{
					endsAt = Convert.ToUInt32(msgSetPart2);
					try
					{
						if(byUid)
						{
							if(endsAt > HighMessage.Uid)
								endsAt = HighMessage.Uid;
							m = null;
							foreach(MailMessage m2 in messageArrTemp)
							{
								if(m2.Uid <= endsAt)
									m = m2;
								else
									break;
							}
						}
						else
						{
							if(endsAt > messageCount)
								endsAt = messageCount;
							m = GetMessage((int)endsAt);
						}
						if(m == null)
							continue;
						endsAt = m.Uid;
					}
					catch
					{
						throw new Exception("Bad message id data");
					}
				}
				// Results carry both the uid and the 1-based position in the snapshot, and
				// duplicates from overlapping ranges are dropped.
				for(int k=0;k < messageArrTemp.Count;k++)
				{
					m = (MailMessage)messageArrTemp[k];
					if(m.Uid >= startsAt && m.Uid <= endsAt)
					{
						mID = new MessageID(m.Uid,k+1);
						if(!messageIDAL.Contains(mID))
							messageIDAL.Add(mID);
					}
				}
			}

			return (MessageID[])messageIDAL.ToArray(typeof(MessageID));
		}

		/// <summary>
		/// Rebuild the mailbox from serialized mailbox directory.
		/// </summary>
		public void Rebuild()
		{
			MailMessage m;
			string[] emlFiles = Directory.GetFiles(rootDirectory, "*.eml");
			string[] files = Directory.GetFiles(rootDirectory, "*.grp");
			string hashKey;
			ArrayList newMessages = new ArrayList();
			Hashtable newMessageHT = new Hashtable();
			GroupFile gF;
			ArrayList groupFiles = new ArrayList();
			Hashtable gFilesHT = new Hashtable();
			DateTime gfDate;
			FileInfo fi;
			GroupFileItem[] gFileItems;
			long newSize = 0;
			bool uidTaken;

			lock(serialLockObj)
			{
				foreach(string file in files)
				{
					try
					{
						gF = new GroupFile(file);
						hashKey = gF.GetHashKey();
						if(gFilesHT.Contains(hashKey))
							gF = (GroupFile)gFilesHT[hashKey];
						else
						{
							gFilesHT.Add(hashKey,gF);
							groupFiles.Add(gF);
						}
						gFileItems = gF.Items;
						for(int i=0;i < gFileItems.Length;i++)
						{
							if(gFileItems[i]==null)
								break;
							lastUid = Math.Max(lastUid,gFileItems[i].uid);
							hashKey = MailMessage.GetHashKey(gFileItems[i].uid);
							uidTaken = false;
							// A uid already taken by an earlier group file is replaced with a
							// fresh one above lastUid, and the group file item is renumbered to
							// match. Note that the message object below still uses the item's uid.
							while(newMessageHT.Contains(hashKey))
							{
								uidTaken=true;
								hashKey = MailMessage.GetHashKey(++lastUid);
							}
							if(uidTaken)
								gF.ChangeUid(i,lastUid);
							m = new MailMessage(gF,gFileItems[i].uid,gF.Date,(int)gFileItems[i].Size,new MessageFlags(true,false,false,false,false,false));
							
							newMessages.Add(m);
							newMessageHT.Add(m.GetHashKey(),m);
							newSize += m.Size;
						}
					}
					catch(Exception e)
					{
						string s = e.Message + "a";
					}
				}
				
				foreach(string file in emlFiles)
				{
					try
					{
						fi = new FileInfo(file);
						gfDate = fi.LastWriteTime;
						hashKey = GroupFile.GetHashKey(gfDate);
						if(gFilesHT.Contains(hashKey))
							gF = (GroupFile)gFilesHT[hashKey];
						else
						{
							gF = new GroupFile(fi.DirectoryName,gfDate);
							gFilesHT.Add(hashKey,gF);
							groupFiles.Add(gF);
						}
						// Loose .eml files are merged into the group file for their last-write day
						// and given new uids; the source file is deleted only after it has been
						// added.
						gF.Add(file,++lastUid,true);
				
						m = new MailMessage(gF,lastUid,gfDate,(int)fi.Length,new MessageFlags(true,false,false,false,false,false));
				
						newMessages.Add(m);
						newMessageHT.Add(m.GetHashKey(),m);
						newSize += m.Size;
				
						File.Delete(file);
					}
					catch(Exception e)
					{
						string s = e.Message;
					}
				}

				try
				{
					// The rebuilt collections replace the live ones in a single step at the end,
					// so a failure midway through the scan leaves the previous state untouched.
					newMessages.Sort();
					size = newSize;
					messageArr = newMessages;
					messageHash = newMessageHT;
					groupFileHT = gFilesHT;
					SaveState();
				}
				catch(Exception e)
				{
					string s = e.Message;
				}
			}
		}

		/// <summary>
		/// Rebuild the mailbox from serialized mailbox directory.
		/// </summary>
		public void Rebuild_Old()
		{
			MailMessage m;
			string[] emlFiles = Directory.GetFiles(rootDirectory, "*.eml");
			string[] files = Directory.GetFiles(rootDirectory, "*.grp");
			string hashKey;
			ArrayList newMessages = new ArrayList();
			Hashtable newMessageHT = new Hashtable();
			GroupFile gF;
			ArrayList groupFiles = new ArrayList();
			Hashtable gFilesHT = new Hashtable();
			DateTime gfDate;
			FileInfo fi;
			GroupFileItem[] gFileItems;
			long newSize = 0;

			lock(serialLockObj)
			{
				foreach(string file in files)
				{
					try
					{
						gF = new GroupFile(file);
						hashKey = gF.GetHashKey();
						if(gFilesHT.Contains(hashKey))
							gF = (GroupFile)gFilesHT[hashKey];
						else
						{
							gFilesHT.Add(hashKey,gF);
							groupFiles.Add(gF);
						}
						gFileItems = gF.Items;
						for(int i=0;i < gFileItems.Length;i++)
						{
							if(gFileItems[i]==null)
								break;
							lastUid = Math.Max(lastUid,gFileItems[i].uid);
							m = new MailMessage(gF,gFileItems[i].uid,gF.Date,(int)gFileItems[i].Size,new MessageFlags(true,false,false,false,false,false));
							
							newMessages.Add(m);
							newMessageHT.Add(m.GetHashKey(),m);
							newSize += m.Size;
						}
					}
					catch(Exception e)
					{
						string s = e.Message;
					}
				}
				
				foreach(string file in emlFiles)
				{
					try
					{
						fi = new FileInfo(file);
						gfDate = fi.LastWriteTime;
						hashKey = GroupFile.GetHashKey(gfDate);
						if(gFilesHT.Contains(hashKey))
							gF = (GroupFile)gFilesHT[hashKey];
						else
						{
							gF = new GroupFile(fi.DirectoryName,gfDate);
							gFilesHT.Add(hashKey,gF);
							groupFiles.Add(gF);
						}
						gF.Add(file,++lastUid,true);
				
						m = new MailMessage(gF,lastUid,gfDate,(int)fi.Length,new MessageFlags(true,false,false,false,false,false));
				
						newMessages.Add(m);
						newMessageHT.Add(m.GetHashKey(),m);
						newSize += m.Size;
				
						File.Delete(file);
					}
					catch(Exception e)
					{
						string s = e.Message;
					}
				}

				try
				{
					newMessages.Sort();
					size = newSize;
					messageArr = newMessages;
					messageHash = newMessageHT;
					groupFileHT = gFilesHT;
					SaveState();
				}
				catch(Exception e)
				{
					string s = e.Message;
				}
			}
		}

		/// <summary>
		/// Serialize the mailbox (saves the mailbox).
		/// </summary>
		public void SaveState()
		{
			Serialize();
		}
		#endregion Methods 
		
		#region Methods (7)
		
		#region Private (4)

		/// <summary>
		/// Get the top message from the message list.
		/// </summary>
		private MailMessage HighMessage
		{
			get {
				MailMessage m = null;
				lock(messageArr.SyncRoot)
				{
					if(messageArr.Count > 0)
						m = (MailMessage)messageArr[messageArr.Count-1];
				}
				return m;
			}
		}
		
		/// <summary>
		/// Get the bottom message from the message list.
		/// </summary>
		private MailMessage LowMessage
		{
			get {
				MailMessage m = null;
				lock(messageArr.SyncRoot)
				{
					if(messageArr.Count > 0)
						m = (MailMessage)messageArr[0];
				}
				return m;
			}
		}

		/// <summary>
		/// Gets the file name for a message by using the UID value.
		/// </summary>
		private string GetMessageFileName(uint uid)
		{
			return string.Format("message_{0}_{1}.eml",uidValidityValue,uid);
		}
		
		/// <summary>
		/// Serialize the mailbox configuration to disk
		/// </summary>
		private void Serialize()
		{
			Stream s = null;
			BinaryWriter bW = null;
			DateTime d = DateTime.Now;
			try
			{
				ArrayList messageArrLocal;
				lock(messageArr.SyncRoot)
					messageArrLocal = (ArrayList)messageArr.Clone();

				lock(serialLockObj)
				{
					// Open the file using a FileStream.
					s = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.None));
					bW = new BinaryWriter(s,Encoding.Default);
					bW.Write(ID);
					bW.Write(uidValidityValue);
					bW.Write(lastUid);
					bW.Write(noSelect);
					bW.Write(size);
					bW.Write(messageArrLocal.Count);
					for(int i=0;i < messageArrLocal.Count;i++)
					{
						MailMessage m = (MailMessage)messageArrLocal[i];
						bW.Write(m.Uid);
						bW.Write(m.Size);
						bW.Write(m.InternalDate.ToFileTime());
						bW.Write(m.Flags.FullValue);
					}
				}
			}
			catch(Exception e)
			{
				string s1 = e.Message;
			}
			finally
			{
				if(bW != null)
					bW.Close();
				if(s != null)
					s.Close();
			}
		}
		
		/// <summary>
		/// Serialize only the latest sent message to disk mailbox configuration.
		/// </summary>
		/// <param name="message"></param>
		private void SerializeNewMessage(MailMessage message)
		{
			Stream s = null;
			BinaryWriter bW = null;
			try
			{
				lock(serialLockObj)
				{
					s = new FileStream(ConfigFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
					bW = new BinaryWriter(s,Encoding.Default);
					bW.Write(ID);
					bW.Write(uidValidityValue);
					bW.Write(lastUid);
					bW.Write(noSelect);
					bW.Write(size);

					// The header is rewritten in place with the current lastUid and size, then the
					// new record is appended at the end. The stored message count is not updated
					// here, which is why readers stop at end of stream instead of trusting the
					// count.
					bW.Seek(0,SeekOrigin.End);

					bW.Write(message.Uid);
					bW.Write(message.Size);
					bW.Write(message.InternalDate.ToFileTime());
					bW.Write(message.Flags.FullValue);
				}
			}
			catch
			{
				if(bW != null)
				{
					bW.Close();
					bW = null;
					s = null;
				}
				else if(s != null)
				{
					s.Close();
					s = null;
				}
				Serialize();
			}
			finally
			{
				if(bW != null)
					bW.Close();
				if(s != null)
					s.Close();
			}
		}
		
		/// <summary>
		/// Deserialize the mailbox configuration from disk
		/// </summary>
		private void Deserialize()
		{
			DateTime t = DateTime.Now;
			long id = 0;
			Stream s = null;
			BinaryReader bR = null;
			bool isOld = false;

			MailMessage m;
			long mailboxSize = 0;
			try
			{
				MessageFlags flags;
				int length;
				uint uid;
				string messageFilePath;
				DateTime internalDate;
				
				lock(serialLockObj)
				{
					s = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read));
					{
						bR = new BinaryReader(s,Encoding.Default);
						id = bR.ReadInt64();
						// An id matching neither known value means the file predates this binary
						// layout and was written with BinaryFormatter. It is converted by loading
						// it the old way and saving it in the new layout, and the rewritten file
						// is then reopened for reading past its id, its records loaded afresh.
						if(id != ID && id != IDOld)
						{
							bR.Close();
							Deserialize_old();
							SaveState();
							isOld = true;
							messageArr.Clear();
							messageHash.Clear();
							s = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read));
							bR = new BinaryReader(s,Encoding.Default);
							bR.ReadInt64();
						}
						else if(id == IDOld)
						{
							isOld = true;
						}
						
						uidValidityValue = bR.ReadUInt32();
						lastUid = bR.ReadUInt32();
						noSelect = bR.ReadBoolean();
						size = bR.ReadInt64();
						int messageCount = bR.ReadInt32();

						lock(messageArr.SyncRoot)
						{
							// Records are read until end of stream rather than by the stored
							// messageCount, so records appended by SerializeNewMessage after the
							// header count was written are still loaded.
							while(bR.PeekChar() != -1)
							{
								uid = bR.ReadUInt32();
								length = bR.ReadInt32();
								internalDate = DateTime.FromFileTime(bR.ReadInt64());
								flags = new MessageFlags();
								flags.FullValue = bR.ReadUInt32();

								GroupFile gf;
								string gfHK = GroupFile.GetHashKey(internalDate);
								if(groupFileHT.Contains(gfHK))
									gf = (GroupFile)groupFileHT[gfHK];
								else
								{
									gf = new GroupFile(rootDirectory,internalDate);
									groupFileHT.Add(gf.GetHashKey(),gf);
								}
								
								// For the old layouts each message was a separate .eml file. It is
								// moved into the day's group file and then deleted; a record whose
								// file is missing is skipped entirely, so it is not added to the
								// list.
								if(isOld)
								{
									// Serialized old way, convert to new format.
									messageFilePath = Path.Combine(rootDirectory,GetMessageFileName(uid));
									if(File.Exists(messageFilePath))
									{
										gf.Add(messageFilePath,uid,true);
										File.Delete(messageFilePath);
									}
									else
										continue;
								}
								
								m = new MailMessage(gf,uid,internalDate,length,flags);
								messageArr.Add(m);
								messageHash.Add(m.GetHashKey(),m);
								if(length > 0)
									mailboxSize += length;
								if(uid > lastUid)
									lastUid = uid;
							}
						}
						// After conversion, only the leading id is overwritten with the current ID
						// so the next open no longer treats the file as old. The rest of the file
						// keeps the layout it already had.
						if(isOld)
						{
							bR.Close();
							BinaryWriter bW = new BinaryWriter(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Write, FileShare.Read));
							using(bW)
							{
								bW.BaseStream.Seek(0,SeekOrigin.Begin);
								bW.Write(ID);
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				string s1 = e.Message;
				s1 += "a";
				if(bR != null)
				{
					bR.Close();
					bR = null;
				}
				if(s != null)
				{
					s.Close();
					s = null;
				}
				// Any read failure, including a missing or truncated config file, falls back to
				// rebuilding the index from the .grp and .eml files on disk.
				Rebuild();
				mailboxSize = size;
			}
			finally{
				if(bR != null)
					bR.Close();
				if(s != null)
					s.Close();
			}
			// Size is always recomputed from the loaded records, or taken from the Rebuild,
			// overriding the stored header value.
			size = mailboxSize;
			if(sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);	
		}
		
		private void Deserialize_old()
		{
			IFormatter formatter = new BinaryFormatter();
			// The binder limits what the legacy BinaryFormatter stream may produce to the handful
			// of primitive types and MessageFlags the old layout used; any other type aborts the
			// load.
			formatter.Binder = new LegacyConfigBinder();
			Stream s = null;
			MailMessage m;
			MessageFlags flags;
			int length;
			uint uid;
			string messageFilePath;
			DateTime internalDate;
			long mailboxSize = 0;
			try
			{
				lock(serialLockObj)
				{
					s = new BufferedStream(new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read));
					
					uidValidityValue = (uint)formatter.Deserialize(s);
					lastUid = (uint)formatter.Deserialize(s);
					noSelect = (bool)formatter.Deserialize(s);
					size = (long)formatter.Deserialize(s);
					int messageCount = (int)formatter.Deserialize(s);

					lock(messageArr.SyncRoot)
					{
						for(int j=0;j < messageCount;j++)
						{
							uid = (uint)formatter.Deserialize(s);
							length = (int)formatter.Deserialize(s);
							internalDate = (DateTime)formatter.Deserialize(s);
							flags = (MessageFlags)formatter.Deserialize(s);
							messageFilePath = Path.Combine(rootDirectory,GetMessageFileName(uid));
							m = new MailMessage(null,uid,internalDate,length,flags);
							messageArr.Add(m);
							messageHash.Add(m.GetHashKey(),m);
							mailboxSize += length;
						}
					}
				}
				
			}
			catch
			{
				if(s != null)
				{
					s.Close();
					s = null;
				}
				// On any failure the mailbox is reset to an empty state, so a corrupt legacy file
				// yields an empty mailbox rather than an exception.
				uidValidityValue = 10;
				lastUid = 1;
				noSelect = false;
				size = 0;
				messageArr.Clear();
				messageHash.Clear();
			}
			finally{
				if(s != null)
					s.Close();
			}
			size = mailboxSize;
			if(sizeUpdateEvent != null)
				sizeUpdateEvent(name, size);	
		}

		/// <summary>
		/// Restricts the legacy configuration format to the types it is known to contain.
		/// </summary>
		private sealed class LegacyConfigBinder : SerializationBinder
		{
			/// <summary>
			/// Only the type name is compared; the assembly name is ignored, so types written by a
			/// different assembly version still bind.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if(typeName == typeof(MessageFlags).FullName)
					return typeof(MessageFlags);
				switch(typeName)
				{
					case "System.UInt32":
					case "System.Int32":
					case "System.Boolean":
					case "System.Int64":
					case "System.DateTime":
						return Type.GetType(typeName);
				}
				throw new SerializationException("Unexpected type in mailbox configuration");
			}
		}

		#endregion Methods (4) 


		#region Static (3) 

		/// <summary>
		/// Create and return a new mailbox.
		/// </summary>
		/// <param name="rootPath">Mailbox path.</param>
		/// <param name="name">User friendly name of mailbox.</param>
		/// <returns></returns>
		public static Mailbox Get(string rootPath,string name)
		{
			Mailbox mailbox = null;
			if(!Directory.Exists(rootPath))
				throw new Exception(string.Format("Mailbox root path '{0}' does not exist",rootPath));

			try
			{
				mailbox = new Mailbox(rootPath,name);
			}
			catch{}
			return mailbox;
		}
		
		/// <summary>
		/// Create and return a new mailbox.
		/// </summary>
		/// <param name="rootPath">Path to mailbox root directory.</param>
		/// <param name="name">User friendly name of mailbox.</param>
		/// <param name="mailbox">If mailbox did not exist, a new one is created.</param>
		/// <returns></returns>
		public static bool Create(string rootPath,string name,out Mailbox mailbox)
		{
			if(File.Exists(Path.Combine(rootPath,CFGFILENAME)))
			{
				mailbox = Get(rootPath,name);
				// Recreating an existing mailbox bumps uidValidity and resets lastUid to its highest
				// message, which tells IMAP clients their cached uids are no longer valid while new
				// uids stay above the messages it keeps, and makes it selectable again.
				mailbox.uidValidityValue++;
				mailbox.lastUid = (mailbox.HighMessage == null) ? 0 : mailbox.HighMessage.Uid;
				mailbox.noSelect = false;
			}
			else
				mailbox = new Mailbox(rootPath,name);
			mailbox.SaveState();
			return true;
		}
		
		/// <summary>
		/// Deserialize mailbox configuration file.
		/// </summary>
		/// <param name="path">Root mailbox directory.</param>
		public static FolderInfo Deserialize(string path)
		{
			FolderInfo folderInfo = new FolderInfo();
			try
			{
				using(BinaryReader bR = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
				{
					long id = bR.ReadInt64();
					folderInfo.uidValidityValue = bR.ReadUInt32();
					folderInfo.lastUid = bR.ReadUInt32();
					folderInfo.noSelect = bR.ReadBoolean();
					folderInfo.size = bR.ReadInt64();
					int messageCount = bR.ReadInt32();
					MailMessageInfo message = new MailMessageInfo();
					ArrayList messageInfoAL = new ArrayList();
					MessageFlags flags;
					
					// A single MailMessageInfo is filled per record and then replaced with a fresh
					// one, so every stored entry is a distinct object.
					while(bR.PeekChar() != -1)
					{
						message.uid = bR.ReadUInt32();
						message.size = bR.ReadInt32();
						message.internalDate = DateTime.FromFileTime(bR.ReadInt64());
						flags = new MessageFlags();
						flags.FullValue = bR.ReadUInt32();
						message.flags.isAnswered = flags.isAnswered;
						message.flags.isDeleted = flags.isDeleted;
						message.flags.isDraft = flags.isDraft;
						message.flags.isFlagged = flags.isFlagged;
						message.flags.isRecent = flags.isRecent;
						message.flags.isSeen = flags.isSeen;
						messageInfoAL.Add(message);
						message = new MailMessageInfo();
					}
					folderInfo.messages = (MailMessageInfo[])messageInfoAL.ToArray(typeof(MailMessageInfo));
				}
			}
			catch{
				return null;
			}
			return folderInfo;
		}
		
		/// <summary>
		/// Serialize FolderInfo mailbox configuration file.
		/// </summary>
		/// <param name="path">Root mailbox directory.</param>
		/// <param name="folderInfo">FolderInfo object to serialize.</param>
		public static void Serialize(string path,FolderInfo folderInfo)
		{
			string cfgFilename = Path.Combine(path,CFGFILENAME);
			Stream s = null;
			BinaryWriter bW = null;
			DateTime d = DateTime.Now;
			// Messages are sorted before writing because positions in the mailbox follow file
			// order once loaded.
			Array.Sort(folderInfo.messages);
			try
			{
				if(File.Exists(cfgFilename))
					File.Delete(cfgFilename);
				
				// Open the file using a FileStream.
				s = new BufferedStream(new FileStream(cfgFilename, FileMode.Create, FileAccess.Write, FileShare.None));
				bW = new BinaryWriter(s,Encoding.Default);
				// The static writers choose the header id themselves: this one writes the older
				// id, which on load triggers the .eml-to-group-file conversion, while SerializeV2
				// writes the current id.
				bW.Write(1144920696791929707);
				bW.Write(folderInfo.uidValidityValue);
				bW.Write(folderInfo.lastUid);
				bW.Write(folderInfo.noSelect);
				bW.Write(folderInfo.size);
				bW.Write(folderInfo.messages.Length);
				for(int i=0;i < folderInfo.messages.Length;i++)
				{
					MailMessageInfo m = folderInfo.messages[i];
					bW.Write(m.uid);
					bW.Write(m.size);
					bW.Write(m.internalDate.ToFileTime());
					bW.Write(m.flags.FullValue);
				}
			}
			catch
			{
				
			}
			finally
			{
				if(bW != null)
					bW.Close();
				if(s != null)
					s.Close();
			}
		}
		
		/// <summary>
		/// Serialize FolderInfo mailbox configuration file.
		/// </summary>
		/// <param name="path">Root mailbox directory.</param>
		/// <param name="folderInfo">FolderInfo object to serialize.</param>
		public static void SerializeV2(string path,FolderInfo folderInfo)
		{
			string cfgFilename = Path.Combine(path,CFGFILENAME);
			Stream s = null;
			BinaryWriter bW = null;
			DateTime d = DateTime.Now;
			Array.Sort(folderInfo.messages);
			try
			{
				if(File.Exists(cfgFilename))
					File.Delete(cfgFilename);
				
				// Open the file using a FileStream.
				s = new BufferedStream(new FileStream(cfgFilename, FileMode.Create, FileAccess.Write, FileShare.None));
				bW = new BinaryWriter(s,Encoding.Default);
				bW.Write(1098820046022180099);
				bW.Write(folderInfo.uidValidityValue);
				bW.Write(folderInfo.lastUid);
				bW.Write(folderInfo.noSelect);
				bW.Write(folderInfo.size);
				bW.Write(folderInfo.messages.Length);
				for(int i=0;i < folderInfo.messages.Length;i++)
				{
					MailMessageInfo m = folderInfo.messages[i];
					bW.Write(m.uid);
					bW.Write(m.size);
					bW.Write(m.internalDate.ToFileTime());
					bW.Write(m.flags.FullValue);
				}
			}
			catch{

			}
			finally
			{
				if(bW != null)
					bW.Close();
				if(s != null)
					s.Close();
			}
		}

		#endregion Static 

		#endregion Methods 
	}
}
