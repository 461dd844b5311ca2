/*
 * Keeps one account's folder tree on disk: a root directory with one subdirectory per folder, a
 * binary root.cfg listing each folder's name and size plus the subscribed names, and a cache of
 * opened Mailbox objects keyed by upper-cased folder name. The constructor loads root.cfg through
 * Deserialize, which falls back to the older BinaryFormatter layout when the header does not
 * match, and to Rebuild, a directory rescan, when reading fails. Folder operations change
 * subMailboxPaths, subscribedList or the cache and then call Save, which rewrites root.cfg in
 * full. Each opened Mailbox reports size changes back through UpdateMailboxSize, which stores the
 * size, saves and passes the new total on. A separate list of ConnectedSession entries records
 * which sessions hold the mailbox, and check-ins and pings expire stale ones.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EvbeDex.ZallaLio.Utilities;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Provides logical control over mailfolders
    /// </summary>
    [Serializable] 
    public class MailboxManager
    {
        #region ConnectedSession class

        /// <summary>
        /// Liveness record for one session holding the mailbox. A session can only expire after
        /// Pinged has been called with no CheckIn since, and then only once pingTimeOut minutes
        /// have passed since that ping; a CheckIn cancels the outstanding ping.
        /// </summary>
        private class ConnectedSession
        {
            private string sessionID = "";
            private DateTime sessionStart;
            private bool pingSuccess = true;
            /// <summary>
            /// In minutes; both constructors set it, the one without a timeout argument to 15.
            /// </summary>
            private int pingTimeOut = 15; //minutes
            private DateTime lastPingTime;
            private DateTime lastCheckIn;

            public DateTime LastCheckIn
            {
                get { return lastCheckIn; }
            }

            public string SessionID
            {
                get { return sessionID; }
            }

            public bool IsExpired
            {
                get
                {
                    // Example with the default 15 minutes: pinged at 10:00 with no check-in since,
                    // the session is still live at 10:15 and expired just after; with a check-in
                    // at 10:05 pingSuccess is true again and it is not expired at all.
                    if (pingSuccess == false && DateTime.Now > (lastPingTime + (new TimeSpan(0, pingTimeOut, 0))))
                        return true;
                    else
                        return false;
                }
            }
            
            /// <summary>
            /// Starts the expiry clock: records the ping time and marks the ping as unanswered
            /// until CheckIn is called.
            /// </summary>
            public void Pinged()
            {
                lastPingTime = DateTime.Now;
                pingSuccess = false;
            }

            /// <summary>
            /// Answers any outstanding ping and records the time that IsAccessed compares with its
            /// ten-minute staleness limit.
            /// </summary>
            public void CheckIn()
            {
                pingSuccess = true;
                lastCheckIn = DateTime.Now;
            }

            /// <summary>
            /// Starts with no outstanding ping, so a new session cannot be expired until it has
            /// been pinged.
            /// </summary>
            public ConnectedSession(string sessionID)
            {
                this.sessionID = sessionID;
                sessionStart = DateTime.Now;
                lastPingTime = DateTime.Now;
                lastCheckIn = DateTime.Now;
                pingSuccess = true;
                pingTimeOut = 15;
            }

            /// <summary>
            /// Same as the other constructor but with a caller-chosen timeout in minutes.
            /// </summary>
            public ConnectedSession(string sessionID, int pingTimeOut)
            {
                this.sessionID = sessionID;
                sessionStart = DateTime.Now;
                lastPingTime = DateTime.Now;
                lastCheckIn = DateTime.Now;
                pingSuccess = true;
                this.pingTimeOut = pingTimeOut;
            }
        }

        #endregion

        #region LegacyConfigBinder class

        /// <summary>
        /// Restricts the types that may be read from an old-format config file.
        /// </summary>
        private sealed class LegacyConfigBinder : SerializationBinder
        {
            /// <summary>
            /// Maps by full type name only, ignoring the assembly name: MailboxInfo, int and string
            /// are allowed, and any other type makes deserialization throw SerializationException,
            /// which DeserializeOld catches and answers with a Rebuild.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(MailboxInfo).FullName)
                    return typeof(MailboxInfo);
                if (typeName == typeof(int).FullName)
                    return typeof(int);
                if (typeName == typeof(string).FullName)
                    return typeof(string);
                throw new SerializationException("Unexpected type in mailbox configuration: " + typeName);
            }
        }

        #endregion

        /// <summary>
        /// Raised by IsAccessed when at least one session was pinged during the read, and by
        /// PingSessions whenever a handler is attached.
        /// </summary>
        public event SessionPingDelegate sessionPingEvent = null;

		/// <summary>
        /// Re-create the file list and sub-mailbox list from the file system
        /// </summary>
        public void Rebuild()
        {
            // Starts from an empty folder list and an empty cache, so afterwards only folders
            // whose directories exist on disk are registered. subscribedList is not cleared, so
            // subscriptions survive a rebuild.
            ArrayList directoryList=new ArrayList();
            string subFolderName;
            // The Inbox directory is created before the scan, so it is always found and
            // registered, including for a brand-new mailbox whose root is empty.
            string inboxPath=System.IO.Path.Combine(path,"Inbox");

            subMailboxPaths.Clear();
            lock(mailboxArr.SyncRoot)
            {
                mailboxArr.Clear();
                mailboxHash.Clear();
            }
            size=0;
            if(!Directory.Exists(inboxPath))
                Directory.CreateDirectory(inboxPath);

			// FillDirectoryList returns every directory below the root at any depth, so nested
			// folders are registered too.
			FillDirectoryList(directoryList,path);
			foreach(string dir in directoryList)
            {
                // Turns an absolute directory into a name relative to the root. For example, with
                // path "C:\m" and dir "C:\m\Work\Old", this gives "\Work\Old", and the next line
                // strips the leading separator to give "Work\Old". Names always use '\'.
                subFolderName=dir.Substring(path.Length,dir.Length-path.Length).Replace(System.IO.Path.DirectorySeparatorChar,'\\');
                subFolderName=(subFolderName.StartsWith("\\") ? subFolderName.Substring(1) : subFolderName);
                // Each folder's contents are recomputed from disk so the size stored with its name
                // is current. These Mailbox objects are not put into the cache; GetMailbox opens
                // its own instances later.
                Mailbox mb=new Mailbox(dir,subFolderName);
                mb.Rebuild();
                subMailboxPaths.Add(new MailboxInfo(subFolderName,mb.Size));
            }
            // Writes the rescanned list to root.cfg, so the next load reads the file instead of
            // scanning again.
            Save();
        }

        public DateTime CreationDate
        {
            get { return creationDate; }
        }

        /// <summary>
        /// Depth-first: each directory is added just before all of its descendants, so for a root
        /// holding Work and Work\Old the list is Work, then Work\Old.
        /// </summary>
        private void FillDirectoryList(ArrayList directoryList,string rootDirectory)
        {
            foreach(string dir in Directory.GetDirectories(rootDirectory))
            {
                directoryList.Add(dir);
                FillDirectoryList(directoryList,dir);
            }
        }


        public bool IsAccessed
        {
            get
            {
                ConnectedSession cs;
                bool pingMailbox = false;
                int connectionCount=0;
                lock(connectedSessionList.SyncRoot)
                {
                    // Walks backwards so RemoveAt does not shift entries that are still to be
                    // visited.
                    for(int m=(connectedSessionList.Count-1); m>=0; m--)
                    {
                        cs=(ConnectedSession)connectedSessionList[m];
                        if(cs.IsExpired)
                            connectedSessionList.RemoveAt(m);
                    }
                    // Taken after pruning and before pinging, so a session that is stale but not
                    // yet expired still counts as a connection.
                    connectionCount=connectedSessionList.Count;
                    foreach (ConnectedSession ses in connectedSessionList)
                    {
                        // Each read while a session stays stale pings it again, so its timeout
                        // counts from the latest such read. Example: last check-in at 9:00; a read
                        // at 9:11 pings it; with no check-in and no other read in between, the
                        // next read after 9:26 removes it in the pruning loop above.
                        if (DateTime.Now > (ses.LastCheckIn + new TimeSpan(0, 10, 0)))
                        {
                            ses.Pinged();
                            pingMailbox = true;
                        }
                    }
                }
                // Raised once per read however many sessions were pinged, and only after the
                // session lock has been released.
                if (pingMailbox && this.sessionPingEvent != null)
                    this.sessionPingEvent(this, new SessionPingEventArgs());
                // True while at least one session remains after pruning.
                return(connectionCount>0);
            }
        }

        /// <summary>
        /// Registers the session once: an ID already in the list is not added again, so a single
        /// ReleaseAccess removes it. The reply is OK in both cases.
        /// </summary>
        public MailboxAccessReplyType RequestAccess(string sessionID,bool exclusiveAccess)
        {
            bool success=true;
            lock(connectedSessionList.SyncRoot)
            {
                foreach(ConnectedSession mboxAccess in connectedSessionList)
                {
                    if(mboxAccess.SessionID==sessionID)
                    {
                        success=false;
                        break;
                    }
                }
                if(success)
                    connectedSessionList.Add(new ConnectedSession(sessionID));
            }
            return(MailboxAccessReplyType.OK);
        }

        /// <summary>
        /// Removes the first entry with this ID; an unknown ID changes nothing.
        /// </summary>
        public void ReleaseAccess(string sessionID)
        {
            lock(connectedSessionList.SyncRoot)
            {
                for(int m=0; m<connectedSessionList.Count; m++)
                {
                    if(sessionID==((ConnectedSession)connectedSessionList[m]).SessionID)
                    {
                        connectedSessionList.RemoveAt(m);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Raises the ping event without changing any session's state, unlike IsAccessed, which
        /// marks stale sessions as pinged first.
        /// </summary>
        public void PingSessions()
        {
            if (this.sessionPingEvent != null)
                this.sessionPingEvent(this, new SessionPingEventArgs());
        }

		/// <summary>
		/// Keep a session open to this mailbox. 
		/// </summary>
        public void SessionCheckIn(string sessionID)
        {
           // Only updates a session already in the list; an unknown ID, including one already
           // pruned as expired, is ignored and has to go through RequestAccess again to count.
           lock(connectedSessionList.SyncRoot)
            {
                foreach(ConnectedSession mboxAccess in connectedSessionList)
                {
                    if(sessionID==mboxAccess.SessionID)
                    {
                        mboxAccess.CheckIn();
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Recomputed on every read from the stored per-folder sizes, not from the files on disk.
        /// </summary>
        public long Size
        {
            get
            {
                UpdateSize();
                return(size);
            }
        }

        /// <summary>
        /// Sums the size of every registered folder; folders of 1200 and 3000 give 4200, and an
        /// empty list gives 0.
        /// </summary>
        private void UpdateSize()
        {
            long mboxSize=0;
            lock(subMailboxPaths.SyncRoot)
            {
                foreach(MailboxInfo minfo in subMailboxPaths)
                    mboxSize+=minfo.size;
            }
            size=mboxSize;
        }

    	#region Properties

        /// <summary>
        /// Get the current password for this mailbox.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }

        }

        /// <summary>
        /// Get the logical address for this mailbox (full email address)
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value;}
        }

        /// <summary>
        /// Get the physical path for this mailbox.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Gets the list of subscribed mailboxes
        /// </summary>
        public ArrayList SubscribedList
        {
            // ArrayList.Clone is shallow: callers get their own list to add to or remove from,
            // holding the same strings.
            get { return (ArrayList)this.subscribedList.Clone(); }
        }

        /// <summary>
        /// Gets a listing of mailbox names in this mailbox.
        /// </summary>
        public ArrayList MailboxNames
        {
            // Shallow copy: the list is new but the MailboxInfo entries are the same objects the
            // manager holds, so changing a returned entry's name or size changes the manager's
            // record.
            get { return (ArrayList)this.subMailboxPaths.Clone(); }
        }

        /// <summary>
        /// Gets the full path to the config file used to save configuration information about this mailbox.
        /// </summary>
        private string ConfigFilePath
        {
            get
            {
                // Worked out once on first use and cached, so a later change to Path does not move
                // the config file.
                if (this.configFilePath.Length == 0)
                    this.configFilePath = System.IO.Path.Combine(path, @"root.cfg");
                return(this.configFilePath);
            }
        }
    
    	#endregion
    	
        #region Class members

        /// <summary>
        /// Allows the mailbox manager to report size updates to a 3rd party
        /// </summary>
        public MailboxManagerSizeUpdateDelegate sizeUpdateEvent = null;

        private string address = "";
        private string name = "";
        private string password = "";
        private string path = "";
        private string configFilePath = "";
        /// <summary>
        /// Subscribed folder names, kept with the capitalization they were given.
        /// </summary>
        private ArrayList subscribedList = new ArrayList();
        /// <summary>
        /// ConnectedSession entries; every use in the session methods takes this list's SyncRoot.
        /// </summary>
        private ArrayList connectedSessionList = new ArrayList();
        private long size = 0;
        /// <summary>
        /// The folder registry: GetMailbox finds a folder only if an entry with its name is here,
        /// whatever exists on disk. Names use '\' between levels.
        /// </summary>
        private ArrayList subMailboxPaths = new ArrayList(); // contains MailboxInfo
        /// <summary>
        /// Cache of opened Mailbox objects keyed by GetMailboxHashKey; mailboxArr holds the same
        /// instances as a list, and the two are changed together under mailboxArr.SyncRoot.
        /// </summary>
        private Hashtable mailboxHash = new Hashtable();
        private ArrayList mailboxArr = new ArrayList();
        /// <summary>
        /// Filled on first read of the Inbox property.
        /// </summary>
        private Mailbox inbox = null;
        private DateTime creationDate = DateTime.Now;

        /// <summary>
        /// Serializes reads and writes of root.cfg within this instance; NonSerialized keeps it out
        /// of the class's own serialized form.
        /// </summary>
        [NonSerialized]
        private object serialLockObj = new object();

        #endregion

        #region Constructors

        /// <summary>
		/// Create a new MailboxManager with the given logical address / path.  A directory will automatically be created
		/// if it does not already exist.
		/// </summary>
        /// <param name="logicalAddress">Email address of the mailbox this manager manages</param>
        /// <param name="path">Root of the mailbox</param>
        public MailboxManager(string logicalAddress,string path)
        {
            // Stored trimmed and lower-case, which is also what ToString returns.
            this.address=logicalAddress.Trim().ToLower();
            this.name=Common.Parser.StripUserName(this.address);
            this.path=path;
            if(!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // For a new mailbox root.cfg does not exist yet, so opening it throws, the catch in
            // Deserialize runs Rebuild, and the mailbox starts with an Inbox and a freshly written
            // root.cfg.
            this.Deserialize();
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Reads a root.cfg in the current layout for callers without a manager. Unlike the
        /// instance loader it does not compare the header, remove duplicates, add an inbox entry or
        /// turn '/' into '\', and any read error propagates to the caller.
        /// </summary>
        public static void Deserialize(string path, out MailboxInfo[] subMailboxPaths, out string[] subscribedMailboxes)
        {
            string configFilePath;
            
            Stream stm = null;
            BinaryReader br = null;
            
            try
            {
                ArrayList subMailboxPathsList = new ArrayList();
                ArrayList subscribedMailboxesList = new ArrayList();
                
			    int count;
                
                configFilePath = System.IO.Path.Combine(path, @"root.cfg");
                // FileShare.Read lets other readers open the file at the same time but keeps
                // writers out.
                stm = new FileStream(configFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                br = new BinaryReader(stm);
                // The eight-byte header is read only to move past it.
                br.ReadInt64();

                count = br.ReadInt32();
                for (int m = 0; m < count; m++)
                {
                    MailboxInfo mboxInfo = new MailboxInfo("", 0);
                    mboxInfo.name = br.ReadString();
                    mboxInfo.size = br.ReadInt64();
                    subMailboxPathsList.Add(mboxInfo);
                }

                count = br.ReadInt32();
                for (int m = 0; m < count; m++)
                    subscribedMailboxesList.Add(br.ReadString());
                
                subMailboxPaths = (MailboxInfo[])subMailboxPathsList.ToArray(typeof(MailboxInfo));
                subscribedMailboxes = (string[])subscribedMailboxesList.ToArray(typeof(string));
            }
            finally
            {
                if (br != null)
                    br.Close();
                if (stm != null)
                    stm.Close();
		    }
		}
        /// <summary>
        /// Writes a complete root.cfg from arrays in the layout the loaders expect, turning '/'
        /// into '\' in every name. Exceptions are caught and dropped, so the caller gets no sign of
        /// a failed write.
        /// </summary>
        public static void Serialize(string path, MailboxInfo[] subMailboxPaths, string[] subscribedList)
        {
            // Marks the current layout; the same value appears in both writers and in the instance
            // loader, and a file that starts with anything else is read by DeserializeOld.
            const long MAGIC = 1144920696791929707;
            string configFilePath;

            Stream outStream=null;
            BinaryWriter ow = null;
            try
            {
                configFilePath = System.IO.Path.Combine(path, @"root.cfg");
                try
                {
                    // A missing file or a failed delete is ignored; FileMode.Create below creates
                    // or truncates the file anyway.
                    File.Delete(configFilePath);
                }
                catch { }
                outStream = new BufferedStream( new FileStream(configFilePath,FileMode.Create,FileAccess.Write,FileShare.None));
                // BinaryWriter prefixes each string with its length and writes it as UTF-8, which
                // is what BinaryReader.ReadString reads back.
                ow = new BinaryWriter(outStream, System.Text.Encoding.UTF8);
                ow.Write(MAGIC);

                ow.Write(subMailboxPaths.Length);
                for (int m = 0; m < subMailboxPaths.Length; m++)
                {
                    ow.Write(subMailboxPaths[m].name.Replace("/", "\\"));
                    ow.Write(subMailboxPaths[m].size);
                }

                ow.Write(subscribedList.Length);
                for (int m = 0; m < subscribedList.Length; m++)
                    ow.Write(subscribedList[m].Replace("/", "\\"));
            }
            catch { }
            finally
            {
                if (ow != null)
                    ow.Close();
                if (outStream != null)
                    outStream.Close();
		    }
		}

        /// <summary>
        /// Layout: an Int64 header, an Int32 folder count, each folder's name and Int64 size, then
        /// an Int32 subscription count and the names. Example: folders Inbox (1200) and Work (0)
        /// with Work subscribed give header, 2, "Inbox", 1200, "Work", 0, 1, "Work". Names are
        /// written as stored and exceptions are swallowed.
        /// </summary>
        private void Serialize()
        {
            Stream outStream=null;
            BinaryWriter ow=null;

            try
            {
                const long MAGIC = 1144920696791929707;
                lock(serialLockObj)
                {
                    // FileMode.Create truncates an existing file, and FileShare.None keeps other
                    // opens out until the writer is closed.
                    outStream=new BufferedStream( new FileStream(ConfigFilePath,FileMode.Create,FileAccess.Write,FileShare.None));
                    ow=new BinaryWriter(outStream, System.Text.Encoding.UTF8);
                    ow.Write(MAGIC);

                    // Read under the list's own lock, the same lock UpdateMailboxSize takes while
                    // changing sizes.
                    lock(subMailboxPaths.SyncRoot)
                    {
                        ow.Write(subMailboxPaths.Count);
                        for (int m = 0; m < subMailboxPaths.Count; m++)
                        {
                            ow.Write(((MailboxInfo)subMailboxPaths[m]).name);
                            ow.Write(((MailboxInfo)subMailboxPaths[m]).size);
                        }
                    }

                    ow.Write(subscribedList.Count);
                    for (int m = 0; m < subscribedList.Count; m++)
                        ow.Write((string)subscribedList[m]);

                }
            }
            catch { }
            finally
            {
                if (ow != null)
                    ow.Close();
                if(outStream!=null)
                    outStream.Close();
		    }
        }
        /// <summary>
        /// Loads root.cfg into the manager's lists, adding to them; they are empty when the
        /// constructor calls it. Names are compared case-insensitively after trimming, the first
        /// spelling of each is kept, and '/' becomes '\'.
        /// </summary>
        private void Deserialize()
        {
            string key;
            Hashtable hash=new Hashtable();
            const long MAGIC = 1144920696791929707;
            long magic=0;
            Stream stm = null;
            int count=0;
            BinaryReader br=null;
            bool foundInbox=false;
            try
            {
                // "Mailboxes loading" is decremented in the finally block, so it balances on every
                // path, including the old-format return and the rebuild after a failure.
                PerfCounterHelper.IncrementCounter("Mailboxes loading");
                PerfCounterHelper.IncrementCounter("Mailbox loads / sec");
                lock(serialLockObj)
                {
                    stm = new BufferedStream(new FileStream(ConfigFilePath,FileMode.Open, FileAccess.Read)); 
                    br=new BinaryReader(stm);
                    magic=br.ReadInt64();
                    // A different header means the older layout; DeserializeOld reopens the file
                    // from the start, and the return still runs the finally block below.
                    if(magic!=MAGIC)
                    {
                        DeserializeOld();
                        return;
                    }
                    count=br.ReadInt32();
                    for(int m=0;m<count;m++)
                    {
                        MailboxInfo mboxInfo=new MailboxInfo("",0);
                        mboxInfo.name=br.ReadString().Replace("/","\\");
                        mboxInfo.size=br.ReadInt64();
                        // Example: entries "Work", "work " and "Inbox" yield "Work" and "Inbox";
                        // the second Work is dropped as a duplicate, and "Inbox" sets foundInbox.
                        key=mboxInfo.name.Trim().ToLower();
                        if(!hash.Contains(key))
                        {
                            hash.Add(key,"");
                            this.subMailboxPaths.Add(mboxInfo);
                            if(mboxInfo.name.Trim().ToLower()=="inbox")
                                foundInbox=true;
                        }
                    }
                    // A file listing only Work ends up with Work and a zero-size "inbox" entry.
                    if(!foundInbox)
                        this.subMailboxPaths.Add(new MailboxInfo("inbox",0));
                    // Subscriptions are de-duplicated among themselves only, so a subscription may
                    // share its name with a folder.
                    hash.Clear();
                    count=br.ReadInt32();
                    for(int m=0;m<count;m++)
                    {
                        string name=br.ReadString().Replace("/","\\");
                        key=(name.Trim().ToLower());
                        if(!hash.Contains(key))
                        {
                            hash.Add(key,"");
                            // keep the capitalization if its a subscribed item,
                            // it looks better from web and for service thingies (outlook)
                            subscribedList.Add(name); 
                        }
                    }
                }
            }
            catch
            {
                // Reached on a missing, truncated or unreadable file. Streams are closed and set
                // to null so the finally block does not close them again. Subscriptions read
                // before the failure stay in subscribedList.
                if(br!=null)
                {
                    br.Close();
                    br=null;
                }
                if(stm!=null)
                {
                    stm.Close();
                    stm=null;
                }
                // The lock statement has already released serialLockObj by the time this catch
                // runs, so the Save inside Rebuild does not wait on it.
                this.Rebuild();
            }
            finally
            {
                if(br!=null)
                {
                    br.Close();
                    br=null;
                }
                if(stm!=null)
                    stm.Close();
                PerfCounterHelper.DecrementCounter("Mailboxes loading");
            }
        }

        /// <summary>
        /// Reads the older layout, a sequence of BinaryFormatter objects: an int count, that many
        /// MailboxInfo objects, another int count and that many strings. It neither removes
        /// duplicates nor adds an inbox entry, and a successful load is not rewritten; the file
        /// takes the current layout at the next Save.
        /// </summary>
        private void DeserializeOld()
        {
            IFormatter formatter=new BinaryFormatter();
            // The binder limits the formatter to the three types this layout contains.
            formatter.Binder=new LegacyConfigBinder();
            Stream stm=null;
            int count=0;
            // Runs while Deserialize still holds serialLockObj; Monitor locks are re-entrant, so
            // the Save inside Rebuild on the same thread does not block.
            try
            {
                stm=new BufferedStream( new FileStream(ConfigFilePath,FileMode.Open, FileAccess.Read));
                count=(int)formatter.Deserialize(stm);
                for(int m=0;m<count;m++)
                    this.subMailboxPaths.Add((MailboxInfo)formatter.Deserialize(stm));
                count=(int)formatter.Deserialize(stm);
                for(int m=0;m<count;m++)
                    this.subscribedList.Add((string)formatter.Deserialize(stm));
            }
            catch
            {
                if(stm!=null)
                {
                    stm.Close();
                    stm=null;
                }
                // Rebuild clears subMailboxPaths first, so entries read before the failure are
                // discarded, while subscriptions read so far are kept.
                this.Rebuild();
            }
            finally
            {
                if(stm!=null)
                    stm.Close();
            }

        }
        
        public override string ToString()
        {
            return address;
        }

        public string GetHashKey()
        {
            return address.Trim().ToUpper();
        }

        public Mailbox Inbox
        {
            get
            {
                // Found case-insensitively, so the "inbox" entry Deserialize may add matches
                // "Inbox". With no entry the folder is created and looked up again; if creation
                // fails the property returns null and the next read tries again.
                if (inbox == null)
                {
                    inbox = GetMailbox("Inbox");
                    if (inbox == null)
                        CreateMailbox("Inbox");
                    inbox = GetMailbox("Inbox");
                }
                return inbox;
            }
        }

        /// <summary>
        /// Target of each cached Mailbox's sizeUpdateEvent, and also called by GetMailbox right
        /// after opening a folder. Matches the entry case-insensitively; an unknown folder changes
        /// no entry but still leads to the save and the report.
        /// </summary>
        private void UpdateMailboxSize(string folderName, long size)
        {
            folderName = folderName.Trim().ToLower();
            
            lock (subMailboxPaths.SyncRoot)
            {
                foreach (MailboxInfo mboxInfo in subMailboxPaths)
                {
                    if (mboxInfo.name.ToLower() == folderName)
                    {
                        mboxInfo.size = size;
                        break;
                    }
                }
            }
            // Each size change rewrites root.cfg in full.
            Save();
            // Reports this manager's name field with the recomputed total of all folders, not the
            // size of the one folder.
            if (sizeUpdateEvent != null)
                sizeUpdateEvent(name, Size);
        }

        /// <summary>
        /// Passes the request to every cached Mailbox; the cache itself is kept.
        /// </summary>
        public void FreeMemory()
        {
            lock (mailboxArr.SyncRoot)
            {
                foreach (Mailbox msource in mailboxArr)
                    msource.FreeMemory();
            }
        }

        
        /// <summary>
        /// Trimmed and upper-cased, so "work " and "WORK" share one cache entry.
        /// </summary>
        private string GetMailboxHashKey(string subFolderName)
        {
            return subFolderName.Trim().ToUpper();
        }

        /// <summary>
        /// Registers a folder and opens it under path\name\ without calling Mailbox.Create, so
        /// unlike CreateMailbox it can take up a directory that already exists. Invalid or
        /// duplicate names return without any sign to the caller.
        /// </summary>
        public void AttachMailbox(string subFolderName)
        {
            // These checks run before '/' is turned into '\', so callers separate levels with '/':
            // "Work/Old" passes and is stored as "Work\Old", while "Work\Old" is rejected.
            if (subFolderName.IndexOfAny(@"\:*?<>|""".ToCharArray()) != -1)
                return;
            if (subFolderName.IndexOf("..") != -1 || subFolderName.StartsWith(".") || subFolderName.StartsWith("/"))
                return;
            Mailbox msource = null;
            subFolderName = subFolderName.Replace("/", "\\");

            foreach (MailboxInfo mboxInfoCompare in subMailboxPaths)
            {
                if (subFolderName.ToUpper() == mboxInfoCompare.name.ToUpper())
                    return;
            }

            // mailbox does not exist
            msource = new Mailbox(System.IO.Path.Combine(path , String.Format("{0}\\", subFolderName)), subFolderName);

            // Register callback for updating size.
            msource.sizeUpdateEvent += new MailboxSizeUpdateDelegate(UpdateMailboxSize);
            
            // The entry takes the size the Mailbox reports at once; the folder is then subscribed,
            // saved and cached.
            subMailboxPaths.Add(new MailboxInfo(subFolderName,msource.Size));
            subscribedList.Add(subFolderName);
            Save();
            lock (mailboxArr.SyncRoot)
            {
                mailboxArr.Add(msource);
                mailboxHash.Add(GetMailboxHashKey(subFolderName), msource);
            }
        }
        /// <summary>
        /// Looks up by registered name, case-insensitively, with '/' accepted as separator; an
        /// unregistered name returns null even if its directory exists. A cache hit returns the
        /// shared instance; otherwise a Mailbox is opened, wired to UpdateMailboxSize, its size
        /// recorded, which saves root.cfg, and then cached.
        /// </summary>
        public Mailbox GetMailbox(string subFolderName)
        {
            bool mboxExists = false;
            Mailbox msource = null;
            // Example: "work/old" becomes "WORK\OLD" and matches an entry "Work\Old".
            subFolderName = subFolderName.ToUpper().Replace("/","\\");
            foreach(MailboxInfo mboxInfoCompare in subMailboxPaths)
            {
                if(subFolderName==mboxInfoCompare.name.ToUpper())
                {
                    // The folder's directory is opened under its registered name, since the
                    // file system may tell case apart.
                    subFolderName=mboxInfoCompare.name;
                    mboxExists=true;
                    break;
                }
            }
            if(!mboxExists)
                return(null);

            string mailboxHashKey = GetMailboxHashKey(subFolderName);
            if (mailboxHash.Contains(mailboxHashKey))
                msource = (Mailbox)mailboxHash[mailboxHashKey];
            else
            {
                msource = new Mailbox(System.IO.Path.Combine(path , String.Format("{0}\\", subFolderName)), subFolderName);

                // Register callback for updating size.
                msource.sizeUpdateEvent += new MailboxSizeUpdateDelegate(UpdateMailboxSize);

                UpdateMailboxSize(subFolderName, msource.Size);

                // A session that loaded the folder meanwhile has cached it first; that one is used.
                lock (mailboxArr.SyncRoot)
                {
                    if (mailboxHash.Contains(mailboxHashKey))
                        msource = (Mailbox)mailboxHash[mailboxHashKey];
                    else
                    {
                        mailboxArr.Add(msource);
                        mailboxHash.Add(mailboxHashKey, msource);
                    }
                }
            }
            return(msource);
        }

        /// <summary>
        /// Creates the folder on disk through Mailbox.Create, registers it with size 0, subscribes,
        /// caches and saves. Returns false for a name with \ : * ? &lt; &gt; | or a double quote, a
        /// name containing "..", starting with "." or "/", a name already registered in any
        /// capitalization, or when Mailbox.Create fails.
        /// </summary>
        public bool CreateMailbox(string mailboxName)
        {
            if (mailboxName.IndexOfAny(@"\:*?<>|""".ToCharArray()) != -1)
                return false;
			if(mailboxName.IndexOf("..") != -1 || mailboxName.StartsWith(".") || mailboxName.StartsWith("/"))
				return false;

            Mailbox msource=null;
            // Stored names use '\': "Lists/Dev" becomes "Lists\Dev".
            mailboxName=mailboxName.Replace("/","\\");
            foreach(MailboxInfo mboxInfoCompare in subMailboxPaths)
            {
                if(mailboxName.ToUpper()==mboxInfoCompare.name.ToUpper())
                    return(false);
            }
            // mailbox does not exist
            if (!Mailbox.Create(System.IO.Path.Combine(path,mailboxName),mailboxName,out msource))
                return(false);

            // Register callback for updating size.
            msource.sizeUpdateEvent += new MailboxSizeUpdateDelegate(UpdateMailboxSize);

            subMailboxPaths.Add(new MailboxInfo(mailboxName,0));
            subscribedList.Add(mailboxName);
            lock(mailboxArr.SyncRoot)
            {
                mailboxArr.Add(msource);
                mailboxHash.Add(GetMailboxHashKey(mailboxName), msource);
            }
            Save();
            return(true);
        }

        /// <summary>
        /// Empties a folder and, when it has no subfolders, unregisters it; the directory itself
        /// stays on disk. Names are compared upper-cased with '\' separators, so "work/old" matches
        /// "Work\Old", and the Inbox can never be deleted.
        /// </summary>
        public bool DeleteMailbox(string mailboxName, out string rejectionInfo)
        {
            rejectionInfo = "";
            mailboxName = mailboxName.Replace("/", "\\").ToUpper();
            
            if (mailboxName == "INBOX")
            {
                rejectionInfo = "can't delete inbox";
                return false;
            }
            
            bool namePresent = false;
            bool subFolders = false;
            int index = 0;
            // Also notes whether any registered name starts with this name plus '\': "Work" has
            // subfolders when "Work\Old" exists, but not because of "Workshop".
            for (int m = 0; m < subMailboxPaths.Count; m++)
            {
                string existingMailboxName = ((MailboxInfo)subMailboxPaths[m]).name.ToUpper();
                if (existingMailboxName == mailboxName)
                {
                    index = m;
                    namePresent = true;
                }
                else if (existingMailboxName.StartsWith(mailboxName + "\\"))
                    subFolders = true;
            }
            if (!namePresent)
            {
                rejectionInfo = "mailbox does not exist";
                return false;
            }
            Mailbox mbox = GetMailbox(mailboxName);
            if (mbox == null)
            {
                rejectionInfo = "mailbox does not exist";
                return false;
            }
            // A folder already emptied and kept for its children cannot be deleted again while
            // those children exist.
            if (mbox.NoSelect && subFolders != false)
            {
                rejectionInfo = "mailbox is not selectable and has inferior hierarchical names";
                return false;
            }
            try
            {
                string[] fileArray = new string[] { };
                if (Directory.Exists(mbox.RootDirectory))
                    fileArray = Directory.GetFiles(mbox.RootDirectory, "*.eml");
                // The folder is marked NoSelect and emptied; its .eml files, listed before the
                // clear, are deleted afterwards.
                mbox.NoSelect = true;
                mbox.ClearMessages();
                mbox.SaveState();

                foreach (string file in fileArray)
                    File.Delete(file);

                    // With subfolders the entry stays as a non-selectable parent so the hierarchy
                    // keeps its names; without them it leaves the registry, the subscriptions and
                    // the cache. Example: with Work and Work\Old, deleting Work empties it but
                    // keeps both entries.
                    if (!subFolders)
                    {
                        subMailboxPaths.RemoveAt(index);
                        lock (subscribedList.SyncRoot)
                        {
                            for (int m = 0; m < subscribedList.Count; m++)
                            {
                                if (((string)subscribedList[m]).ToLower() == mailboxName.ToLower())
                                {
                                    subscribedList.RemoveAt(m);
                                    break;
                                }
                            }
                        }
                        string key = GetMailboxHashKey(mailboxName);
                        if (mailboxHash.Contains(key))
                        {
                            lock (mailboxArr.SyncRoot)
                            {
                                mailboxHash.Remove(key);
                                for (int m = 0; m < mailboxArr.Count; m++)
                                {
                                    if (mailboxArr[m] == mbox)
                                    {
                                        mailboxArr.RemoveAt(m);
                                        break;
                                    }
                                }
                            }
                        }
                    }
            }
            catch
            {
                // Any failure while clearing or unregistering reports "Unknown error" and returns
                // before Save, so root.cfg is not rewritten.
                rejectionInfo = "Unknown error";
                return false;
            }
            Save();
            return true;
        }
        /// <summary>
        /// Checks the new name, then takes one of three paths: a change of capitalization only,
        /// moving the Inbox's messages into a new folder, or moving a folder and all its subfolders
        /// to new names.
        /// </summary>
        public bool RenameMailbox(string existingMailboxName, string newMailboxName, out string rejectionInfo)
        {
            existingMailboxName = existingMailboxName.Replace("/", "\\");
            newMailboxName = newMailboxName.Replace("/", "\\");
            rejectionInfo="";

            string existingMboxNameUpper = existingMailboxName.ToUpper();
            string newMboxNameUpper=newMailboxName.ToUpper();
            // Runs after '/' became '\', so '\' is allowed and acts as level separator; a leading
            // '\' is refused below.
            if(newMailboxName.IndexOfAny(@"/:*?<>|""".ToCharArray()) != -1)
            {
                rejectionInfo = "the new mailbox name cannot contain any of the following: \\/:*?<>|\"";
                return false;
            }
            if (newMailboxName.IndexOf("..") != -1 || newMailboxName.StartsWith(".") || newMailboxName.StartsWith("\\"))
            {
                rejectionInfo = "the new mailbox name is not valid";
                return false;
            }
            
            // Case-only rename: entries whose name equals the old name exactly get the new
            // spelling, e.g. "work" to "Work"; directories and cached Mailbox objects stay as they
            // are.
            if (newMboxNameUpper == existingMboxNameUpper)
            {
                foreach (MailboxInfo mboxInfo in subMailboxPaths)
                {
                    if (mboxInfo.name == existingMailboxName)
                        mboxInfo.name = newMailboxName;
                }
                Save();
                return true;
            }

            ArrayList srcMailboxes = new ArrayList();
            ArrayList destMailboxes = new ArrayList();
            ArrayList subMailboxDirectoryList = new ArrayList();

            // The Inbox itself is not renamed: a folder with the new name is created and every
            // Inbox message moves into it, leaving an empty Inbox registered.
            if (existingMailboxName.ToUpper() == "INBOX")
            {
                if (!CreateMailbox(newMailboxName))
                {
                    rejectionInfo = "failed to rename Inbox";
                    return false;
                }

                Mailbox destMailbox = GetMailbox(newMailboxName);
                TransferMessages(Inbox, destMailbox);
            }
            else
            {
                // Preset so that the early returns in the loops below report this text; cleared on
                // success.
                rejectionInfo = "failed to rename mailbox";

                foreach(MailboxInfo mboxInfo in subMailboxPaths)
                {
                    if (mboxInfo.name.ToUpper() == newMboxNameUpper)
                    {
                        rejectionInfo = "mailbox already exists";
                        return false;
                    }
                }
                // First pass opens each source, the folder itself and its subfolders, and creates
                // its destination. The new name is the new prefix plus the rest of the old name:
                // renaming Work to Jobs turns "Work\Old" into "Jobs\Old".
                foreach(MailboxInfo mboxInfo in subMailboxPaths)
                {
                    // The folder itself and its subfolders ("Work\Old"), not "Workshop".
                    if (mboxInfo.name.ToUpper() != existingMboxNameUpper && !mboxInfo.name.ToUpper().StartsWith(existingMboxNameUpper + "\\"))
                        continue;

                    Mailbox srcMailbox = GetMailbox(mboxInfo.name);
                    if (srcMailbox == null)
                        return false;

                    srcMailboxes.Add(srcMailbox);
                    string newName=(newMailboxName + mboxInfo.name.Substring(existingMboxNameUpper.Length));
                    Mailbox destMailbox = null;
                    if (!Mailbox.Create(System.IO.Path.Combine(path,newName),newName,out destMailbox))
                        return(false);
                    destMailboxes.Add(destMailbox);
                }
                // Second pass renames the registry entries with the same prefix rule, leaving the
                // list order unchanged.
                for (int m = 0; m < subMailboxPaths.Count; m++)
                {
                    MailboxInfo mboxInfo=(MailboxInfo)subMailboxPaths[m];
                    if (mboxInfo.name.ToUpper() != existingMboxNameUpper && !mboxInfo.name.ToUpper().StartsWith(existingMboxNameUpper + "\\"))
                    {
                        continue;
                    }
                    mboxInfo.name = (newMailboxName + mboxInfo.name.Substring(existingMboxNameUpper.Length));
                }

                // Messages move pairwise, each source into the destination built for it in the
                // first pass. The cache is then emptied because its keys carry the old names;
                // later GetMailbox calls open the folders under the new ones.
                TransferMessages(srcMailboxes, destMailboxes);
                lock (mailboxArr.SyncRoot)
                {
                    mailboxArr.Clear();
                    mailboxHash.Clear();
                }
                rejectionInfo = "";
            }
            Save();
            return true;
        }

        /// <summary>
        /// Pairs the lists by index; RenameMailbox builds them together, and differing lengths
        /// throw.
        /// </summary>
        private void TransferMessages(ArrayList srcMailboxList, ArrayList destMailboxList)
        {
            if (srcMailboxList.Count != destMailboxList.Count)
                throw new Exception("srcMailboxList and destMailboxList have different lengths");

            for (int n = 0; n < srcMailboxList.Count; n++)
            {
                TransferMessages((Mailbox)srcMailboxList[n], (Mailbox)destMailboxList[n]);
            }
        }

        /// <summary>
        /// Copies every message into the destination, flags the source copy as deleted, then calls
        /// Expunge on the source and saves the destination's state. A null mailbox throws.
        /// </summary>
        private void TransferMessages(Mailbox srcMailbox, Mailbox destMailbox)
        {
            if (srcMailbox == null || destMailbox == null)
                throw new Exception("a source or destination mailbox was null");

            MailMessage msg;
            ArrayList srcMsgs = srcMailbox.MessageArr;
            for (int n = 0; n < srcMsgs.Count; n++)
            {
                msg = (MailMessage)srcMsgs[n];
                destMailbox.AddMessageCopy(msg);
                msg.Flags.isDeleted = true;
            }
            srcMailbox.Expunge(new ArrayList());
            destMailbox.SaveState();
        }
        /// <summary>
        /// Subscribing an already subscribed name succeeds without changes.
        /// </summary>
        public bool Subscribe(string mailboxName, out string rejectionInfo)
        {
            mailboxName = mailboxName.Replace("/", "\\");
            string mailboxNameUpper = mailboxName.ToUpper();
            Mailbox mbox = null;
            rejectionInfo = "";
            // Stored names get the same '/' to '\' change and upper-casing, so "work/old" finds
            // "Work\Old".
            foreach (string sMailbox in subscribedList)
            {
                if (sMailbox.Replace("/", "\\").ToUpper() == mailboxNameUpper)
                    return true;
            }
            // Only registered folders can be subscribed, and GetMailbox may open and cache the
            // folder on the way. The name is stored with the caller's capitalization and '\'
            // separators.
            mbox = GetMailbox(mailboxName);
            if (mbox == null)
            {
                rejectionInfo = "mailbox does not exist";
                return false;
            }
            subscribedList.Add(mailboxName);
            Save();
            return true;
        }

        /// <summary>
        /// Removes the first subscription matching case-insensitively, with '/' read as '\'. The
        /// folder need not exist, and root.cfg is saved only when something was removed.
        /// </summary>
        public bool Unsubscribe(string mailboxName, out string rejectionInfo)
        {
            string mailboxNameUpper = mailboxName.Replace("/", "\\").ToUpper();
            Mailbox mbox = null;
            bool success = false;
            rejectionInfo = "";
            for (int m = 0; m < subscribedList.Count; m++)
            {
                if (((string)subscribedList[m]).Replace("/", "\\").ToUpper() == mailboxNameUpper)
                {
                    subscribedList.RemoveAt(m);
                    success = true;
                    break;
                }
            }
            if (!success)
            {
                rejectionInfo = "mailbox was not subscribed to";
                return false;
            }

            Save();
            return(success);
        }

        /// <summary>
        /// The AddMessage overloads differ only in which of flags, createMailbox and headerText the
        /// caller supplies; missing ones default to the flags given here, false and an empty
        /// string.
        /// </summary>
        public bool AddMessage(string messagePath,string subFolderName, int size)
        {
            string headerText = "";
            return AddMessageToMailbox(messagePath,subFolderName,new MessageFlags(false, false, false, false, false, true), size,false, ref headerText);
        }
        public bool AddMessage(string messagePath,string subFolderName, int size, bool createMailbox)
        {
            string headerText = "";
            return AddMessageToMailbox(messagePath,subFolderName,new MessageFlags(false, false, false, false, false, true), size, createMailbox, ref headerText);
        }
        public bool AddMessage(string messagePath,string subFolderName, int size, ref string headerText)
        {
            return AddMessageToMailbox(messagePath,subFolderName,new MessageFlags(false, false, false, false, false, true), size,false, ref headerText);
        }
        public bool AddMessage(string messagePath,string subFolderName, int size, bool createMailbox, ref string headerText)
        {
            return AddMessageToMailbox(messagePath,subFolderName,new MessageFlags(false, false, false, false, false, true), size, createMailbox, ref headerText);
        }
        public bool AddMessage(string messagePath,string subFolderName, MessageFlags flags, int size, bool createMailbox)
        {
            string headerText = "";
            return AddMessageToMailbox(messagePath, subFolderName, flags, size, createMailbox, ref headerText);
        }

        /// <summary>
        /// Adds the message to the mailbox specified.
        /// A name containing '\' is treated as a layered mailbox and its missing levels are created.
        /// </summary>
        private bool AddMessageToMailbox(string messagePath, string subFolderName, MessageFlags flags, int size, bool createMailbox, ref string headerText)
        {
            // Falls back when the folder is not registered: a nested name creates each missing
            // level whatever createMailbox says; a plain name is created only when createMailbox
            // is true; otherwise, or when creation fails, the message goes to the Inbox.
            Mailbox msource = GetMailbox(subFolderName);
            if (msource == null)
            {
                if (subFolderName.IndexOf('\\') > -1)
                {
                    bool sucessful = true;
                    // Example: "Lists\Dev" checks "Lists" and then "Lists\Dev", creating each
                    // level that is missing.
                    string[] mailboxes = subFolderName.Split('\\');
                    string mailboxChecked = "";
                    foreach (string innerMailboxName in mailboxes)
                    {
                        mailboxChecked = mailboxChecked + innerMailboxName + "\\";
                        string mailboxName = mailboxChecked.Trim('\\');
                        if (this.GetMailbox(mailboxName) == null)
                        {
                            // CreateMailbox rejects '\', so the level is passed with '/'
                            // separators and turned back into '\' there.
                            if (!this.CreateMailbox(mailboxName.Replace("\\", "/")))
                            {
                                sucessful = false;
                                // If any level cannot be created the message goes to the Inbox;
                                // levels created before the failure stay.
                                msource = this.Inbox;
                                break;
                            }
                        }
                    }

                    if (sucessful)
                        msource = GetMailbox(subFolderName);
                }
                else if (createMailbox && CreateMailbox(subFolderName))
                    msource = GetMailbox(subFolderName);
                else
                    msource = Inbox;
            }

            // An empty headerText selects the Mailbox overload without a header argument;
            // otherwise it goes by reference to the overload that takes it.
            if (headerText.Length > 0)
                return msource.AddMessage(messagePath, flags, size, ref headerText);
            else
                return msource.AddMessage(messagePath, flags, size);
        }

        /// <summary>
        /// Adds a message given as text rather than a file path. There is no level-by-level
        /// creation here: an unregistered name is created only when createMailbox is true, else the
        /// Inbox is used.
        /// </summary>
        public void AddMessage(ref string messageText,string subFolderName, bool createMailbox)
        {
            Mailbox msource=GetMailbox(subFolderName);
            if (msource == null)
            {
                if (createMailbox && CreateMailbox(subFolderName))
                    msource = GetMailbox(subFolderName);
                else
                    msource = Inbox;
            }
            msource.AddMessage(ref messageText,new MessageFlags(false,false,false,false,false,true));
        }

        /// <summary>
        /// Rewrites root.cfg from the current folder and subscription lists; the session list is
        /// not stored.
        /// </summary>
        public void Save()
        {
            this.Serialize();
        }
        #endregion

        /// <summary>
        /// Static form of the address key, so callers can build it without a manager; same trimming
        /// and upper-casing as the instance method.
        /// </summary>
        public static string GetHashKey(string emailAddress)
        {
            return emailAddress.Trim().ToUpper();
        }
    }


    public class NameInUseException: Exception
    {
        /// <summary>
        /// The same fixed text for every instance.
        /// </summary>
        public override string Message
        {
            get
            {
                return "The name is already in use";
            }
        }
        public NameInUseException(){}
    }
}
