using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DNS = DnsLookup.DNS;
using reg = EvbeDex.Licensing;
using EvbeDex.ZallaLio.MailStore.DataSets;
using Utils = EvbeDex.ZallaLio.MailStore.Utilities;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for Domain.
	/// </summary>
	public class Domain
	{
		public string name;
		public string directory;

		#region Private Vars
		private Hashtable usersHash = new Hashtable();
		private ArrayList usersArr = new ArrayList();

		private Hashtable aliasHash = new Hashtable();
		private ArrayList aliasArr = new ArrayList();

		private Hashtable listHash = new Hashtable();
		private ArrayList listArr = new ArrayList();

		private Hashtable statsHash = new Hashtable();

		private StatData trafficStats = new StatData();

		/// <summary>
		/// Indicates if all users for this domain have been loaded into memory
		/// </summary>
		public bool allUsersLoaded = false;

		/// <summary>
		/// Indicates if all aliases for this domain have been loaded into memory
		/// </summary>
		public bool allAliasesLoaded = false;
		#endregion

		public DomainSettings settings = new DomainSettings();

		private long size = 0;
		private ArrayList mailboxManagerInfoList = new ArrayList();

		private object usersLock = new object();
		private object domainSettingsLockObj = new object();
		private object addressesLockObj = new object();
		private object configFileLockObj = new object();

		#region Public Functions
		/// <summary>
		/// Returns a clone of the user list
		/// </summary>
		public ArrayList UsersArr
		{
			get
			{
				// If all of the users are not loaded, load them
				if(allUsersLoaded == false)
					LoadAllUsers();
				return (ArrayList)usersArr.Clone();
			}
		}

		/// <summary>
		/// Returns the current user count
		/// </summary>
		[Browsable(false)]
		public int UserCount
		{
			get { return usersArr.Count; }
		}

		/// <summary>
		/// Returns a clone of the alias list
		/// </summary>
		public ArrayList AliasArr
		{
			get
			{
				// If all of the aliases are not loaded, load them
				if(allAliasesLoaded == false)
					LoadAllAliases();
				return (ArrayList)aliasArr.Clone();
			}
		}

		/// <summary>
		/// Returns the current alias count
		/// </summary>
		[Browsable(false)]
		public int AliasCount
		{
			get { return aliasArr.Count; }
		}

		/// <summary>
		/// Returns a clone of the mailing list list
		/// </summary>
		public ArrayList MailingListArr
		{
			get
			{
				return (ArrayList)listArr.Clone();
			}
		}

		/// <summary>
		/// Returns the current mailing list count
		/// </summary>
		[Browsable(false)]
		public int MailingListCount
		{
			get
			{
				return listArr.Count;
			}
		}

		/// <summary>
		/// The data directory of this domain
		/// </summary>
		public string Path
		{
			get
			{
				return directory;
			}
			set
			{
				directory = value;
			}
		}

		/// <summary>
		/// The combined size of this domain's mailboxes as tracked by the mailbox manager.
		/// Returns -1 if the size information could not be loaded
		/// </summary>
		public long Size
		{
			get
			{
				return size;
			}
		}

		/// <summary>
		/// Utility: Returns the main domain administrator's email address
		/// </summary>
		public string MainDomainAdminEmail
		{
			get
			{
				string tempString = this.settings.mainDomainAdmin.Trim();
				return (( tempString.Length == 0 ) ? "" : string.Format("{0}@{1}", tempString, this.name));
			}
		}

        /// <summary>
        /// Utility: Returns the catch all email address
        /// </summary>
        public string CatchAllAddress
        {
            get
            {
                string tempString = this.settings.catchAll.Trim();
                if (tempString.Length > 0)
                    tempString = string.Format("{0}@{1}", tempString, this.name);

                return tempString;
            }
        }
        #endregion

        public void UpdateMailboxManagerSize( string mailboxAddress, long mailboxSize )
        {
                // Check to ensure the mailbox exists
                if (this.UserExists(mailboxAddress) == false )
                {
                        return;
                }

                // Trim/lowercase
                mailboxAddress = mailboxAddress.Trim().ToLower();

                // Start from scratch
                long tempSize = 0;
                bool userNotFound = true;

                // The total is rebuilt from every cached entry on each call, so entries added
                // elsewhere are always counted. userNotFound stays true only when no
                // entry matched, which is what triggers the append below.
                lock (mailboxManagerInfoList.SyncRoot)
                {
                        // Get our mailbox sizes from the list
                        foreach (MailboxManagerInfo info in mailboxManagerInfoList)
                        {
                                // See if we've found the mailbox that needs to be updated
                                if ( info.Name == mailboxAddress)
                                {
                                        info.Size = mailboxSize;
                                        // Every entry with this name is updated and the loop keeps
                                        // going, because each entry's size is still needed for the
                                        // running total.
                                        userNotFound = false;
                                }

                                // Keep track of the total size
                                tempSize += info.Size;
                        }

                        // If mailbox wasn't in the list, create one for it
                        if (userNotFound == true)
                        {
                                this.mailboxManagerInfoList.Add(new MailboxManagerInfo(mailboxAddress, mailboxSize));
                                tempSize += mailboxSize;
                        }
                }
                // Move the variable to the class
                size = tempSize;
                // Save the config
                this.SaveConfig();
        }

        #region Private Functions

        /// <summary>
        /// Returns the local part of "user@domain". Input with no '@', or with more than one, is
        /// returned whole and trimmed, so "a@b@c" stays "a@b@c".
        /// </summary>
        private string StripUserName(string emailAddress)
        {
            string[] arrTemp = emailAddress.Split('@');
            return (arrTemp.Length == 2 ? arrTemp[0] : emailAddress).Trim();
        }

        /// <summary>
        /// Save the mailbox manager info to disk.
        /// Config file will be overwritten in entirety
        /// </summary>
        private void SaveConfig()
        {
            // The binary layout is: an Int64 signature, an Int32 entry count, then count pairs of
            // (length-prefixed string name, Int64 size). LoadConfig reads the same fields in the
            // same order, so both methods must change together.
            string strFilePath = System.IO.Path.Combine(this.directory, "domain.cfg");
            Stream fileStream = null;
            BinaryWriter writer = null;

            try
            {
                // Holding the list lock for the whole write means no entry can be added or removed
                // while the count and the entries are being written, which keeps the count in line
                // with the entries that follow it.
                lock (this.mailboxManagerInfoList.SyncRoot)
                {
                    // FileMode.Create truncates any existing file. Because every exception is
                    // swallowed, a failure partway through can leave a short or empty file;
                    // LoadConfig treats that case as size -1.
                    fileStream = new BufferedStream(new FileStream(strFilePath, FileMode.Create, FileAccess.Write, FileShare.None));
                    writer = new BinaryWriter(fileStream);

                    //write file info
                    writer.Write(1144920696791929707L);
                    //store our number of mailBoxInfoList
                    writer.Write(this.mailboxManagerInfoList.Count);

                    // store the users and the sizes of their mailboxes in the file
                    for (int i = 0; i < this.mailboxManagerInfoList.Count; i++)
                    {
                        writer.Write(((MailboxManagerInfo)this.mailboxManagerInfoList[i]).Name);
                        writer.Write(((MailboxManagerInfo)this.mailboxManagerInfoList[i]).Size);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// Read the mailbox manager info from disk
        /// </summary>
        private void LoadConfig()
        {
            Stream fileStream = null;
            int infoCount = 0;
            BinaryReader reader = null;
            string filepath = System.IO.Path.Combine(this.directory, "domain.cfg");

            // current mailbox info
            string mailToLogin;
            long mailToLoginSize;

            // The summary of the size of the mailboxes combined.
            long tempSize = 0;

            // Users already taken from the file
            Hashtable loadedUserHash = new Hashtable();

            try
            {
                lock (this.mailboxManagerInfoList.SyncRoot)
                {
                    fileStream = new BufferedStream(new FileStream(filepath, FileMode.Open, FileAccess.Read));
                    reader = new BinaryReader(fileStream);

                    //check file signature
                    reader.ReadInt64();
                    //read the number of mailboxes stored
                    infoCount = reader.ReadInt32();

                    // An empty file sets -1 here, but the assignment after the loop overwrites it
                    // with 0. Only an exception leaves Size at -1.
                    if (infoCount == 0)
                        size = -1;

                    for (int i = 0; i < infoCount; i++)
                    {
                        // RETREIVE THE USERS EMAIL, AND STRIP IT IF IT IS EXTENDED TO A DOMAIN
                        mailToLogin = StripUserName(reader.ReadString());

                        // Retrieve the users current known size
                        mailToLoginSize = reader.ReadInt64();

                        // See if the user in the MailboxSize files is a user
                        // If the User does not exist anymore, skip the file
                        // or duplicate users
                        // This prevents possible exploits where invalid users are injected into the size mailbox manager config file
                        if (this.UserExists(mailToLogin) && (loadedUserHash.Contains(mailToLogin) == false))
                        {
                                // Add the users to the table of successful messages, this 'users' mailbox size will be cached
                                loadedUserHash.Add(mailToLogin, mailToLogin);

                                // Add the users to the cached message size manager
                                this.mailboxManagerInfoList.Add(new MailboxManagerInfo(mailToLogin, mailToLoginSize));

                                // Keep track of the total summary sizes of the users login for the domain size
                                tempSize += mailToLoginSize;
                        }
                    }
                    // Set the domain size to our temp variable
                    size = tempSize;
                }
            }
            catch
            {
                // A missing file, a truncated file or a read error all land here. Entries already
                // added to the list stay in it, while Size reports -1.
                this.size = -1;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                if (fileStream != null)
                    fileStream.Close();
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor with directory as a param
        /// </summary>
        public Domain(string name, string rootDirectory, AddressesDataSet addressesDS)
		{
			this.name = name;
			this.directory = rootDirectory;

			// Users are loaded lazily. UsersArr and LoadAllUsers flip this flag once every user
			// has been loaded.
			allUsersLoaded = false;

			LoadSettings();

			string address;
			User tempUser;
			Alias tempAlias;
			List tempList;

			foreach (AddressesDataSet.AddressRow addressRow in addressesDS.Address.Rows)
			{
				try
				{
					// The type is compared in upper case, so "mailbox", "Mailbox" and "MAILBOX"
					// all match. Rows of any other type are ignored.
					switch (addressRow.type.ToUpper())
					{
						case "MAILBOX":
							address = this.GetUserDirectory(addressRow.name);
							tempUser = new User(address, addressRow.name);
							// Hashtable.Add throws on a duplicate key. The catch below then skips
							// that row, so the first row for a name wins, and the array only
							// receives entries that made it into the hash.
							this.usersHash.Add(tempUser.GetHashKey(), tempUser);
							this.usersArr.Add(tempUser);
							break;
						case "ALIAS":
							address = this.GetAliasDirectory(addressRow.name);
							tempAlias = new Alias(addressRow.name, address);
							this.aliasHash.Add(tempAlias.GetHashKey(), tempAlias);
							this.aliasArr.Add(tempAlias);
							break;
						case "LIST":
							address = this.GetListDirectory(addressRow.name);
							tempList = new List(address, addressRow.name);
							this.listHash.Add(tempList.GetHashKey(), tempList);
							this.listArr.Add(tempList);
							break;
					}
				}
				catch {}
			}

			this.LoadConfig();
		}
		#endregion

		#region ToString
		/// <summary>
		/// ToString shows the label and the data rolled up into a string
		/// </summary>
		public override string ToString()
		{
			return name;
		}
		#endregion

        #region Stats

        /// <summary>
        /// Logs message traffic for stat purposes
        /// </summary>
        /// <param name="address"></param>
        /// <param name="messageSize"></param>
        /// <param name="incoming"></param>
        /// <param name="count"></param>
        public void LogMessageTraffic(string address, int messageSize, bool incoming, int count)
        {
            StatData data;
            // Stats are keyed by the lower-cased local part, so "Bob@x" and "bob" add to the same
            // counters.
            string statsKey = StripUserName( address ).ToLower();

            // log domain traffic stats
            lock (trafficStats)
            {
                if (incoming)
                {
                    trafficStats.bytesReceived += messageSize;
                    trafficStats.messagesReceived ++;
                }
                else
                {
                    trafficStats.bytesSent += messageSize;
                    trafficStats.messagesSent ++;
                }
            }

            // get a reference to the correct stat data
            lock (statsHash.SyncRoot)
            {
                if (statsHash.Contains(statsKey))
                    data = (StatData)statsHash[statsKey];
                else
                {
                    data = new StatData();
                    statsHash[statsKey] = data;
                }
            }

            // log the data
            lock (data)
            {
                if (incoming)
                {
                    data.bytesReceived += messageSize;
                    data.messagesReceived ++;
                }
                else
                {
                    data.bytesSent += messageSize;
                    data.messagesSent ++;
                }
            }
        }

        /// <summary>
        /// Writes domain stats to disk as needed
        /// </summary>
        public void WriteStats()
        {
            // write domain stats
            if (!trafficStats.IsEmpty)
            {
                try
                {
                    lock (trafficStats)
                    {
                        StatWriter statWriter = new StatWriter(directory);
                        // The message count is cast to int when written, so counts above
                        // int.MaxValue wrap around.
                        statWriter.MessagesReceived(trafficStats.bytesReceived, (int)trafficStats.messagesReceived);
                        statWriter.MessagesSent(trafficStats.bytesSent, (int)trafficStats.messagesSent);
                        // The reset happens only after both writes succeed. If either write
                        // throws, the counters stay and are written again next time.
                        trafficStats.Reset();
                    }
                }
                catch {}

                lock (statsHash.SyncRoot)
                {
                    foreach (string key in statsHash.Keys)
                    {
                        try
                        {
                            string address = StripUserName( key );
                            StatData data = (StatData)statsHash[key];

                            // write the data to disk
                            if (!data.IsEmpty)
                            {
                                // The per-address directory is Stats\<local part> under the domain
                                // directory.
                                string statsDir = System.IO.Path.Combine(this.Path, String.Format(@"Stats\{0}", address));

                                // lock the data and assemble our corresponding stat data
                                lock (data)
                                {
                                    // write to disk
                                    StatWriter statWriter = new StatWriter(statsDir);
                                    statWriter.MessagesReceived(data.bytesReceived, (int)data.messagesReceived);
                                    statWriter.MessagesSent(data.bytesSent, (int)data.messagesSent);

                                    // reset the totals
                                    data.Reset();
                                }
                            }
                        }
                        catch {}
                    }
                }
            }
        }

        #endregion

		#region Key
		/// <summary>
		/// Returns the hash key for the instance of this object
		/// </summary>
		/// <returns>string</returns>
		public string GetHashKey()
		{
			// Domain keys are upper-cased, so lookups ignore case. The instance and static
			// overloads must produce the same key.
			return name.ToUpper();
		}

		/// <summary>
		/// Returns the hash key for the given domain name
		/// </summary>
		/// <returns>string</returns>
		public static string GetHashKey(string domainName)
		{
			return domainName.ToUpper();
		}
		#endregion

		#region AddUser
		/// <summary>
		/// Adds a new user to the domain.
		/// </summary>
		/// <param name="userName">the name of the new user</param>
		/// <returns>true of operation succeeds, false of it does not</returns>
		public bool AddUser(string userName, string fullName, string password,  SecurityFlags securityFlags, bool lockPassword, int maxMailboxSize)
		{
			User tempUser = null;
			DataRow[] rows;

			string userDir = this.GetUserDirectory(userName);
			AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);

			try
			{
				lock (addressesLockObj)
				{
					// Single quotes are doubled to escape them for the DataTable filter syntax.
					// This comparison is the only duplicate check across all address types.
					rows = addressesDS.Address.Select(string.Format("name = '{0}'", userName.Replace("'", "''")));

					if (rows.Length > 0)
					{
						// User already exists
						return false;
					}

					// The on-disk user is created before the row is saved. If the save that
					// follows throws, the user directory remains even though false is returned.
					if (!User.Create(userDir, userName, fullName, password, securityFlags, lockPassword, maxMailboxSize, out tempUser))
					{
						return false;
					}

					AddressesDataSet.AddressRow newRow = addressesDS.Address.NewAddressRow();
					newRow.name = userName;
					newRow.type = "mailbox";
					addressesDS.Address.AddAddressRow(newRow);

					DataManager.Save(addressesDS, this.directory);
					// The in-memory caches are updated only after the address file is saved, so
					// they never hold a user the file does not.
					this.usersArr.Add(tempUser);
					this.usersHash.Add(tempUser.GetHashKey(), tempUser);
				}
			}
			catch(System.Exception)
			{
				return false;
			}

			return true;
		}
        #endregion

		#region DeleteUser
		/// <summary>
		/// Deletes user a user, and all user info
		/// </summary>
		/// <param name="userName"></param>
		public void DeleteUser(string userName)
		{
			User tempUser = null;
			DataRow[] rows = null;
			string userDir = "";

			// Checks the cache first. GetUser also loads the user as a side effect.
			if (!GetUser(userName, out tempUser))
			{
				// User doesn't exist
				return;
			}

			lock (addressesLockObj)
			{
				AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);
				// Only mailbox rows are removed; an alias or list with the same name is left in
				// place.
				rows = addressesDS.Address.Select(string.Format("name = '{0}' and type = 'mailbox'", userName.Replace("'", "''")));

				// Remove the hash
				usersHash.Remove(User.GetHashKey(userName));

				// Remove the temp user
				for(int i = 0; i < usersArr.Count; i++)
					if(userName.ToUpper() == ((User)usersArr[i]).UserName.ToUpper())
					 {
						usersArr.RemoveAt(i);
						break;
					 }

				foreach (DataRow currentRow in rows)
				{
					AddressesDataSet.AddressRow addressRow = (AddressesDataSet.AddressRow)currentRow;
					addressesDS.Address.RemoveAddressRow(addressRow);
				}

				DataManager.Save(addressesDS, this.directory);

				userDir = GetUserDirectory(userName);

				// If the directory exists then delete it
				if(Directory.Exists(userDir))
					Directory.Delete(userDir, true);
			}

			// ** Delete the user from the mailbox manager **
			// Remove the user from the domain's mailbox size
			long tempSize = 0;
			// Mailbox manager entries are stored trimmed and in lower case, so the user name is
			// normalised the same way before comparing.
			string mailboxName = userName.Trim().ToLower();
			int userIndex = -1;

			// The total is recomputed without the removed entry. It is assigned only when an entry
			// was actually found, so a user with no cached size leaves Size unchanged. If several
			// entries share the name, only the last one is removed, and the total excludes all of
			// them.
			lock (this.mailboxManagerInfoList.SyncRoot)
			{
				// Get our mailbox sizes from the list
				for (int i = 0; i < this.mailboxManagerInfoList.Count; i++)
				{
					MailboxManagerInfo userMBInfo = (MailboxManagerInfo)this.mailboxManagerInfoList[i];

					// Check to see if we've found the mailbox
					if (userMBInfo.Name == mailboxName)
					{
						// Keep track of it for deletion
						userIndex = i;
					}
					else
						// Keep track of the total size
						tempSize += userMBInfo.Size;
				}

				// If a user was found and marked for deletion, delete him
				if (userIndex != -1)
				{
					this.mailboxManagerInfoList.RemoveAt(userIndex);
					this.size = tempSize;
				}
			}
		}
		#endregion

        #region GetUser
        /// <summary>
        /// Gets a user with the key.
        /// </summary>
        /// <param name="userName">the key of the user to fetch</param>
        /// <param name="user">the user if found</param>
        /// <returns>true of found, false of not</returns>
        public bool GetUser(string userName, out User user)
		{
			string hash = User.GetHashKey(userName);
			user = null;

			if(!usersHash.Contains(hash))
				return false;
			

			user = (User)usersHash[hash];

			// Users are loaded on first access. The first lookup pays the disk read.
			if(!user.IsLoaded)
				user.Load();

			return true;
		}
		#endregion

		#region LoadAllUsers
		/// <summary>
		/// Loads all users on a domain
		/// </summary>
		private void LoadAllUsers()
		{
			User tempUser = null;

			lock (usersArr.SyncRoot)
			{
				for (int i = 0; i < usersArr.Count; i++)
				{
					tempUser = (User)usersArr[i];
					if (!tempUser.IsLoaded)
						tempUser.Load();
				}
			}

			// The flag is set outside the lock, and any user added later by AddUser is not covered
			// by it.
			allUsersLoaded = true;
		}
		#endregion

		#region ListUsers
		/// <summary>
		/// Returns a list of Users in a domain
		/// </summary>
		/// <param name="searchStr">An SQL style wildcard string</param>
		/// <returns>An array of matching users</returns>
		public ArrayList ListUsers(string searchStr)
		{
			ArrayList users = new ArrayList();

			// Only prefix matching is supported: "bo" becomes "bo%". An empty string therefore
			// matches every mailbox.
			if (!searchStr.EndsWith("%"))
				searchStr = searchStr + "%";

			lock (addressesLockObj)
			{
				AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);

				// Matching rows that have no cached User (for example, rows that failed to load in
				// the constructor) are left out of the result.
				DataRow[] rows = addressesDS.Address.Select(string.Format("name like '{0}' and type = 'mailbox'", searchStr.Replace("'", "''")));

				foreach (DataRow currentRow in rows)
				{
					AddressesDataSet.AddressRow rAddress = (AddressesDataSet.AddressRow)currentRow;
					string userName = rAddress.name;
					string hash = User.GetHashKey(userName);
					if (usersHash.Contains(hash))
						users.Add(usersHash[hash]);
				}
			}

			return users;
		}
		#endregion

		#region WhiteList

		private void Save_WhiteList(XmlTextWriter writer)
		{
			string[] domains = settings.emailWhitelist.Domains;
			string[] addresses = settings.emailWhitelist.EmailAddresses;

			// The WhiteList element is written only when there is at least one address or domain,
			// and blank entries are dropped. Addresses are written before domains.
			if (domains.Length > 0 ||
				addresses.Length > 0)
			{
				writer.WriteStartElement("WhiteList");

				foreach (string theAddress in addresses)
					if (theAddress.Trim().Length > 0)
						writer.WriteElementString("address", theAddress.Trim());
				foreach (string theDomain in domains)
					if (theDomain.Trim().Length > 0)
						writer.WriteElementString("domain", theDomain.Trim());

				writer.WriteEndElement();
			}
		}

		#endregion



		#region SaveSettings
		/// <summary>
		/// Writes to domainConfig_temp.xml and then commits it over domainConfig.xml, keeping a
		/// _bak copy, so a crash during the write leaves the old file intact. Exceptions are thrown
		/// to the caller.
		/// </summary>
		public void SaveSettings()
		{
			string s_settingsFile = System.IO.Path.Combine( directory, "domainConfig.xml" );
			string s_tempSettingsFile = System.IO.Path.Combine( directory, "domainConfig_temp.xml" );
			string s_backupSettingsFile = System.IO.Path.Combine( directory, "domainConfig_bak.xml" );

			XmlTextWriter writer = null;
			lock (this.domainSettingsLockObj)
			{
				try
				{
					writer = new XmlTextWriter(s_tempSettingsFile, System.Text.Encoding.UTF8);
					writer.Formatting = Formatting.Indented;

					writer.WriteStartDocument();
					writer.WriteStartElement("DomainConfigDataSet");

					writer.WriteStartElement("DomainConfig");
					string checkName;
					writer.WriteElementString("altSmtpPort", settings.altSmtpPort.ToString());
					writer.WriteElementString("bypassforwardblacklist", settings.bypassForwardBlackList.ToString());
					writer.WriteElementString("catchAll", settings.catchAll);
					writer.WriteElementString("imapPort", settings.imapPort.ToString());
					writer.WriteElementString("isEnabled", settings.isEnabled.ToString());
					writer.WriteElementString("isSmtpAuthenticationRequired", settings.isSmtpAuthRequired.ToString());
					writer.WriteElementString("listCommandAddress", settings.listCommandAddress);
					writer.WriteElementString("mainDomainAdmin", settings.mainDomainAdmin);
					writer.WriteElementString("maxAliases", settings.maxAliases.ToString());
					writer.WriteElementString("maxDomainAliases", settings.maxDomainAliases.ToString());
					writer.WriteElementString("maxIMUsers", settings.maxIMUsers.ToString());
					writer.WriteElementString("maxLists", settings.maxLists.ToString());
					writer.WriteElementString("maxMailboxSize", settings.maxMailboxSize.ToString());
					writer.WriteElementString("maxMessages", settings.maxMessages.ToString());
					writer.WriteElementString("maxMessageSize", settings.maxMessageSize.ToString());
					writer.WriteElementString("maxRecipients", settings.maxRecipients.ToString());
					writer.WriteElementString("maxSize", settings.maxSize.ToString());
					writer.WriteElementString("maxUsers", settings.maxUsers.ToString());
					writer.WriteElementString("popPort", settings.popPort.ToString());
					writer.WriteElementString("serverIP", settings.serverIP);
					writer.WriteElementString("showContentFilteringMenu", settings.showContentFilteringMenu.ToString());
					writer.WriteElementString("showDomainAliasMenu", settings.showDomainAliasMenu.ToString());
					writer.WriteElementString("showIMMenu", settings.showIMMenu.ToString());
					writer.WriteElementString("showListMenu", settings.showListMenu.ToString());
					writer.WriteElementString("showSpamMenu", settings.showSpamMenu.ToString());
					writer.WriteElementString("showStatMenu", settings.showStatMenu.ToString());
					writer.WriteElementString("smtpPort", settings.smtpPort.ToString());
					writer.WriteEndElement();

					Save_WhiteList(writer);
					ContentFilterGroup.SaveGroupsToXml(writer, settings.contentFilterGroups);

					writer.WriteStartElement("AutoCleanOptions");
					writer.WriteElementString("AllowUserOverride", settings.autoCleanAllowUserOverride.ToString());
					writer.WriteElementString("OverrideActive", settings.autoCleanOverrideActive.ToString());
					foreach (AutoCleanSetting autoClean in settings.autoCleanDomainSettings)
						autoClean.SaveToXml(writer, "AutoCleanOption");
					writer.WriteEndElement();

					writer.WriteStartElement("SpamOptions");
					writer.WriteElementString("OverrideActive", settings.spamCheckOverrideActive.ToString());
					writer.WriteElementString("SpamLevelLowWeight", settings.spamLevelLowWeight.ToString());
					writer.WriteElementString("SpamLevelMedWeight", settings.spamLevelMedWeight.ToString());
					writer.WriteElementString("SpamLevelHighWeight", settings.spamLevelHighWeight.ToString());
					settings.spamLevelLowAction.SaveToXml(writer, "spamLevelLowAction");
					settings.spamLevelMedAction.SaveToXml(writer, "spamLevelMedAction");
					settings.spamLevelHighAction.SaveToXml(writer, "spamLevelHighAction");
					writer.WriteEndElement();

					// SpamWeights is written only while the override is active. After a reload
					// with the override off, the stored SPF and custom weights keep their
					// defaults.
					if (settings.spamCheckOverrideActive)
					{
						writer.WriteStartElement("SpamWeights");

						//bayesian
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "Bayesian Filtering");
						writer.WriteElementString("weight", settings.spamCheckBayesianFilteringWeight.ToString());
						writer.WriteEndElement();

						//reverse dns
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "Reverse DNS Lookup");
						writer.WriteElementString("weight", settings.spamCheckReverseDNSWeight.ToString());
						writer.WriteEndElement();

						// SPF pass is stored as a non-positive weight. For example, a pass weight
						// of 5 is saved as -5. This changes the in-memory setting as well as the
						// file.
						if(settings.spfSettings.wtPass > 0)
							settings.spfSettings.wtPass *= -1;

						//spf
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_Pass");
						writer.WriteElementString("weight", settings.spfSettings.wtPass.ToString());
						writer.WriteEndElement();
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_Fail");
						writer.WriteElementString("weight", settings.spfSettings.wtFail.ToString());
						writer.WriteEndElement();
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_SoftFail");
						writer.WriteElementString("weight", settings.spfSettings.wtSoftFail.ToString());
						writer.WriteEndElement();
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_Neutral");
						writer.WriteElementString("weight", settings.spfSettings.wtNeutral.ToString());
						writer.WriteEndElement();
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_None");
						writer.WriteElementString("weight", settings.spfSettings.wtNone.ToString());
						writer.WriteEndElement();
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_NoRecord");
						writer.WriteElementString("weight", settings.spfSettings.wtNoRecord.ToString());
						writer.WriteEndElement();
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_TempError");
						writer.WriteElementString("weight", settings.spfSettings.wtTempError.ToString());
						writer.WriteEndElement();
						writer.WriteStartElement("SpamWeight");
						writer.WriteElementString("name", "_SPF_PermError");
						writer.WriteElementString("weight", settings.spfSettings.wtPermError.ToString());
						writer.WriteEndElement();

						//custom
						foreach (SpamFilter spamFilter in settings.spamFilters)
						{
							checkName = spamFilter.check.name.ToLower().Trim();
							// Built-in checks are written above, so they are skipped here to avoid
							// writing them twice. The single "_SPF" entry stands in for all of the
							// _SPF_* weights.
							if (checkName != "bayesian filtering" &&
								checkName != "_spf" &&
								checkName != "reverse dns lookup")
							{
								writer.WriteStartElement("SpamWeight");
								writer.WriteElementString("name", spamFilter.check.name);
								writer.WriteElementString("weight", spamFilter.Weight.ToString());
								writer.WriteEndElement();
							}
						}
						writer.WriteEndElement();
					}

					// Each variable gets its own CustomVariables element, because
					// Load_CustomVariables reads exactly one name/val pair per element.
					foreach (CustomVariable cv in settings.customVars)
					{
						writer.WriteStartElement("CustomVariables");
						writer.WriteElementString("name", cv.name);
						writer.WriteElementString("val", cv.val);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();

					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
					writer = null;

					// The writer is closed and nulled first, so the temp file is complete and no
					// longer open when it is moved into place.
					DataManager.CommitTempFile(s_tempSettingsFile, s_backupSettingsFile, s_settingsFile);
				}
				finally
				{
					if ( writer != null )
						writer.Close();
				}
			}
		}
		#endregion


		#region Clear
		/// <summary>
		/// Also does the default load
		/// </summary>
		public void Clear()
		{
			settings.isSmtpAuthRequired = false;
			settings.isEnabled = true;
			settings.maxMailboxSize = DomainSettings.defaultSettings.maxMailboxSize;
			settings.maxMessageSize = DomainSettings.defaultSettings.maxMessageSize;
			settings.maxMessages	= DomainSettings.defaultSettings.maxMessages;
			settings.maxRecipients	= DomainSettings.defaultSettings.maxRecipients;
			settings.maxSize		= DomainSettings.defaultSettings.maxSize;
			settings.maxDomainAliases = DomainSettings.defaultSettings.maxDomainAliases;
			settings.maxUsers		= DomainSettings.defaultSettings.maxUsers;
			settings.maxAliases		= DomainSettings.defaultSettings.maxAliases;
			settings.maxLists		= DomainSettings.defaultSettings.maxLists;
			settings.serverIP		= DomainSettings.defaultSettings.serverIP;
			settings.smtpPort		= DomainSettings.defaultSettings.smtpPort;
			settings.altSmtpPort	= DomainSettings.defaultSettings.altSmtpPort;
			settings.popPort		= DomainSettings.defaultSettings.popPort;
			settings.imapPort		= DomainSettings.defaultSettings.imapPort;

			settings.mainDomainAdmin	= DomainSettings.defaultSettings.mainDomainAdmin;
			settings.catchAll			= DomainSettings.defaultSettings.catchAll;
			settings.listCommandAddress = DomainSettings.defaultSettings.listCommandAddress;
			// A blank default command address falls back to "stserv".
			if(settings.listCommandAddress.Trim().Length == 0)
				settings.listCommandAddress = "stserv";

			// Visitble menus
			settings.showDomainAliasMenu	= DomainSettings.defaultSettings.showDomainAliasMenu;
			settings.showListMenu			= DomainSettings.defaultSettings.showListMenu;
			settings.showIMMenu				= DomainSettings.defaultSettings.showIMMenu;
			settings.maxIMUsers				= DomainSettings.defaultSettings.maxIMUsers;
			settings.showSpamMenu			= DomainSettings.defaultSettings.showSpamMenu;
			settings.showStatMenu			= DomainSettings.defaultSettings.showStatMenu;
			settings.showContentFilteringMenu = DomainSettings.defaultSettings.showContentFilteringMenu;


			settings.spamCheckOverrideActive = false;
			settings.spamLevelLowWeight = 10;
			settings.spamLevelMedWeight = 20;
			settings.spamLevelHighWeight = 30;

			settings.spamCheckBayesianFilteringWeight = 10;
			settings.spamCheckReverseDNSWeight = 10;

			settings.spamLevelLowAction = new ContentFilterAction2(false, "None", "");
			settings.spamLevelMedAction = new ContentFilterAction2(false, "None", "");
			settings.spamLevelHighAction = new ContentFilterAction2(false, "None", "");

			settings.autoCleanAllowUserOverride = true;
			settings.autoCleanOverrideActive = false;
			settings.autoCleanDomainSettings = new AutoCleanSetting[0];

			settings.contentFilterGroups = new ContentFilterGroup[0];

			settings.spamFilters = new SpamFilter[0];

			settings.customVars = new CustomVariable[0];
		}
		#endregion

		#region Load
		public void LoadSettings()
		{
			string s_settingsFile = System.IO.Path.Combine( directory, "domainConfig.xml" );

			XmlTextReader reader = null;
			lock (this.domainSettingsLockObj)
			{
				// The settings are cleared before parsing. Sections that append (custom variables,
				// spam filters) therefore start from empty instead of adding to the old values.
				Clear();
				try
				{
					reader = new XmlTextReader(s_settingsFile);

					while (reader.Read())
						if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
							switch (reader.Name.ToLower())
							{
								case "domainconfig": Load_DomainConfig(reader); break;
								case "ipaccesslist": Load_IPAccessList(reader); break;
								case "contentfiltergroups":
									try { settings.contentFilterGroups = ContentFilterGroup.LoadGroupsFromXml(reader); }
									catch { }
									break;
								case "spamoptions": Load_SpamOptions(reader); break;
								case "spamweights": Load_SpamWeights(reader); break;
								case "customvariables": Load_CustomVariables(reader); break;
								case "contentfilters": Load_OldContentFilters(reader); break;
								case "whitelist": LoadSection_WhiteList(reader); break;
								case "autocleanoptions": Load_AutoCleanOptions(reader); break;
							}
				}
				catch(System.IO.FileNotFoundException) {}
				finally
				{
					if ( reader != null )
						reader.Close();
				}

			} // end lock
		}
		/// <summary>
		/// Reads until &lt;/DomainConfig&gt;. Each text node is matched to the last element name
		/// seen; int.Parse and Boolean.Parse throw on malformed values.
		/// </summary>
		private void Load_DomainConfig(XmlTextReader reader)
		{
			string tagName = "";
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "domainconfig")
					return;

				if (reader.NodeType == XmlNodeType.Element)
					tagName = reader.Name;

				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (tagName.ToLower())
					{
						case "altsmtpport":
							settings.altSmtpPort = int.Parse(reader.Value);
							break;
						case "bypassforwardblacklist":
							settings.bypassForwardBlackList = Boolean.Parse(reader.Value);
							break;
						case "catchall":
							settings.catchAll = reader.Value;
							break;
						case "imapport":
							settings.imapPort = int.Parse(reader.Value);
							break;
						case "isenabled":
							settings.isEnabled = Boolean.Parse(reader.Value);
							break;
						case "issmtpauthenticationrequired":
							settings.isSmtpAuthRequired = Boolean.Parse(reader.Value);
							break;
						case "listcommandaddress":
							settings.listCommandAddress = reader.Value;
							break;
						case "maindomainadmin":
							settings.mainDomainAdmin = reader.Value;
							break;
						case "maxaliases":
							settings.maxAliases = int.Parse(reader.Value);
							break;
						case "maxdomainaliases":
							settings.maxDomainAliases = int.Parse(reader.Value);
							break;
						case "maximusers":
							settings.maxIMUsers = int.Parse(reader.Value);
							break;
						case "maxlists":
							settings.maxLists = int.Parse(reader.Value);
							break;
						case "maxmailboxsize":
							settings.maxMailboxSize = int.Parse(reader.Value);
							break;
						case "maxmessages":
							settings.maxMessages = int.Parse(reader.Value);
							break;
						case "maxmessagesize":
							settings.maxMessageSize = int.Parse(reader.Value);
							break;
						case "maxrecipients":
							settings.maxRecipients = int.Parse(reader.Value);
							break;
						case "maxsize":
							settings.maxSize = int.Parse(reader.Value);
							break;
						case "maxusers":
							settings.maxUsers = int.Parse(reader.Value);
							break;
						case "popport":
							settings.popPort = int.Parse(reader.Value);
							break;
						case "serverip":
							settings.serverIP = reader.Value;
							break;
						case "showcontentfilteringmenu":
							settings.showContentFilteringMenu = Boolean.Parse(reader.Value);
							break; 
						case "showdomainaliasmenu":
							settings.showDomainAliasMenu = Boolean.Parse(reader.Value);
							break;
						case "showimmenu":
							settings.showIMMenu = Boolean.Parse(reader.Value);
							break;
						case "showlistmenu":
							settings.showListMenu = Boolean.Parse(reader.Value);
							break;
						case "showspammenu":
							settings.showSpamMenu = Boolean.Parse(reader.Value);
							break;
						case "showstatmenu":
							settings.showStatMenu = Boolean.Parse(reader.Value);
							break;
						case "smtpport":
							settings.smtpPort = int.Parse(reader.Value);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Reads the section only to move the reader past it; the values it collects are discarded.
		/// </summary>
		private void Load_IPAccessList(XmlTextReader reader)
		{
			string tagName = "";
			string address = "";
			string type = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "ipaccesslist")
					break;

				if (reader.NodeType == XmlNodeType.Element)
					tagName = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (tagName.ToLower())
					{
						case "address":
							address = reader.Value;
							break;
						case "type":
							type = reader.Value.ToUpper();
							break;
					}
				}
			}
		}

		private void Load_SpamOptions(XmlTextReader reader)
		{
			string tagName = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "spamoptions")
				{
					return;
				}

				if (reader.NodeType == XmlNodeType.Element)
				{
					tagName = reader.Name;

					// ********** Spam Level Actions ********** 
					switch (tagName.ToLower())
					{
						case "spamlevellowaction":
							// Each action reader is given the lower-cased tag name, which it reads
							// up to.
							this.settings.spamLevelLowAction = ContentFilterAction2.LoadFromXml(reader, "spamlevellowaction");
							break;
						case "spamlevelmedaction":
							this.settings.spamLevelMedAction = ContentFilterAction2.LoadFromXml(reader, "spamlevelmedaction");
							break;
						case "spamlevelhighaction":
							this.settings.spamLevelHighAction = ContentFilterAction2.LoadFromXml(reader, "spamlevelhighaction");
							break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Text)
					switch (tagName.ToLower())
					{
						case "overrideactive":
							this.settings.spamCheckOverrideActive = Boolean.Parse(reader.Value);
							break;
						case "spamlevellowweight":
							this.settings.spamLevelLowWeight = Int32.Parse(reader.Value);
							break;
						case "spamlevelmedweight":
							this.settings.spamLevelMedWeight = Int32.Parse(reader.Value);
							break;
						case "spamlevelhighweight":
							this.settings.spamLevelHighWeight = Int32.Parse(reader.Value);
							break;
					}
			}
		}


		/// <summary>
		/// Reads a SpamWeights section. Built-in and custom checks are appended to spamFilters, and
		/// SPF results go into spfSettings.
		/// </summary>
		private void Load_SpamWeights(XmlTextReader reader)
		{
			string tagName = "";
			string checkName = "";
			int weight = 0;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "spamweights")
					break;

				if (reader.NodeType == XmlNodeType.Element)
				{
					tagName = reader.Name;
					if (tagName.ToLower() == "spamweight")
					{
						if (this.Load_SpamWeight(reader, out checkName, out weight))
						{
							switch (checkName.ToLower())
							{
								case "bayesian filtering":
									settings.spamCheckBayesianFilteringWeight = weight;

									ArrayList filters = new ArrayList(settings.spamFilters);
									filters.Add(new SpamFilter(new SpamCheck(checkName, ""), weight));
									settings.spamFilters = (SpamFilter[])filters.ToArray(typeof(SpamFilter));
									break;
								case "reverse dns lookup":
									settings.spamCheckReverseDNSWeight = weight;

									filters = new ArrayList(settings.spamFilters); 
									filters.Add(new SpamFilter(new SpamCheck(checkName, ""), weight));
									settings.spamFilters = (SpamFilter[])filters.ToArray(typeof(SpamFilter));
									break;
								case "_spf_pass":
									// This sign flip is overwritten on the next line. The value
									// stored is the file's weight as written, which SaveSettings
									// saves as non-positive.
									if(settings.spfSettings.wtPass > 0)
										settings.spfSettings.wtPass *= -1;
									settings.spfSettings.wtPass = weight;
									break;
								case "_spf_fail":
									settings.spfSettings.wtFail = weight;
									break;
								case "_spf_softfail":
									settings.spfSettings.wtSoftFail = weight;
									break;
								case "_spf_neutral":
									settings.spfSettings.wtNeutral = weight;
									break;
								case "_spf_none":
									settings.spfSettings.wtNone = weight;
									break;
								case "_spf_norecord":
									settings.spfSettings.wtNoRecord = weight;
									break;
								case "_spf_temperror":
									settings.spfSettings.wtTempError = weight;
									break;
								case "_spf_permerror":
									settings.spfSettings.wtPermError = weight;
									break;
								default:
									bool found = false;

									foreach (SpamFilter spamFilter in settings.spamFilters)
										if (spamFilter.check.name.ToLower().Trim() == checkName.Trim().ToLower())
										{
											// An existing filter of the same name (compared
											// trimmed and case-insensitively) is updated in place
											// instead of being added a second time.
											spamFilter.check.weight = weight;
											found = true;
											break;
										}

									if (!found)
									{
										filters = new ArrayList(settings.spamFilters);
										filters.Add(new SpamFilter(new SpamCheck(checkName, ""), weight));
										settings.spamFilters = (SpamFilter[])filters.ToArray(typeof(SpamFilter));
									}
									break;
							}
						}
					}
				}
			}

			// Pass is subtracted because it is saved as non-positive. For example, pass=-5 and
			// fail=10 give 10+5=15. All zero means SPF was off; any other total adds the _SPF
			// filter back.
			int totalWeight = settings.spfSettings.wtFail + settings.spfSettings.wtSoftFail + settings.spfSettings.wtNeutral + 
				settings.spfSettings.wtNone + settings.spfSettings.wtNoRecord + settings.spfSettings.wtTempError + settings.spfSettings.wtPermError - settings.spfSettings.wtPass;

			if(totalWeight != 0)
			{
				// Create new spf filter to check because user had it turned off
				// totalWeight only matches after subtracting the negative result from pass in the totalWeight calculation
				ArrayList filters = new ArrayList(settings.spamFilters);
				filters.Add(new SpamFilter(new SpamCheck("_SPF", "Verifies the sender is sending the message from a trusted server"), 0));
				settings.spamFilters = (SpamFilter[])filters.ToArray(typeof(SpamFilter));
			}
		}

		/// <summary>
		/// Reads one SpamWeight element up to its end tag. It returns false for a blank name, so
		/// nameless weights are skipped; a non-numeric weight throws.
		/// </summary>
		private bool Load_SpamWeight(XmlTextReader reader, out string name, out int weight)
		{
			string tagName = "";
			name = "";
			weight = 0;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "spamweight")
					break;

				if (reader.NodeType == XmlNodeType.Element)
					tagName = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
					switch (tagName.ToLower())
					{
						case "name":
							name = reader.Value.Trim();
							break;
						case "weight":
							weight = Int32.Parse(reader.Value);
							break;
					}
			}

			return name.Length > 0;
		}

		private void Load_AutoCleanOptions(XmlTextReader reader)
		{
			ArrayList domainSettingsList = new ArrayList();
			string tagName = "";
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "autocleanoptions")
					break;

				if (reader.NodeType == XmlNodeType.Element)
				{
					tagName = reader.Name;

					switch (tagName.ToLower())
					{
						case "autocleanoption":
							domainSettingsList.Add(AutoCleanSetting.LoadFromXml(reader, "autocleanoption"));
							break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Text)
					switch (tagName.ToLower())
					{
						case "allowuseroverride":
							settings.autoCleanAllowUserOverride = Boolean.Parse(reader.Value);
							break;
						case "overrideactive":
							settings.autoCleanOverrideActive = Boolean.Parse(reader.Value);
							break;
					}
			}

			// The auto-clean list is replaced as a whole, in the order the options appear in the
			// file.
			settings.autoCleanDomainSettings = (AutoCleanSetting[])domainSettingsList.ToArray(typeof(AutoCleanSetting));
		}

		/// <summary>
		/// Reads exactly one name/val pair. Missing fields stay blank, and a blank variable is
		/// still added.
		/// </summary>
		private void Load_CustomVariables(XmlTextReader reader)
		{
			string tagName = "";
			string cvName = "";
			string cvVal = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "customvariables")
					break;

				if (reader.NodeType == XmlNodeType.Element)
					tagName = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
					switch (tagName.ToLower())
					{
						case "name":
							cvName = reader.Value;
							break;
						case "val":
							cvVal = reader.Value;
							break;
					}
			}

			ArrayList variables = new ArrayList(settings.customVars);
			variables.Add(new CustomVariable(cvName, cvVal));
			settings.customVars = (CustomVariable[])variables.ToArray(typeof(CustomVariable));
		}

		/// <summary>
		/// Addresses, domains and IPs go into a single list. SetList then decides how they are
		/// stored.
		/// </summary>
		private void LoadSection_WhiteList(XmlTextReader reader)
		{
			ArrayList whitelist = new ArrayList();
			string tagName = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "whitelist")
					break;

				if (reader.NodeType == XmlNodeType.Element)
					tagName = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (tagName.ToLower())
					{
						case "address":
							if (reader.Value.Trim().Length > 0)
								whitelist.Add(reader.Value.Trim());
							break;
						case "domain":
							if (reader.Value.Trim().Length > 0)
								whitelist.Add(reader.Value.Trim());
							break;
						case "ip":
							if (reader.Value.Trim().Length > 0)
								whitelist.Add(reader.Value.Trim());
							break;
					}
				}
			}

			settings.emailWhitelist.SetList(whitelist);
		}

		/// <summary>
		/// Converts a content filter in the older format into a new ContentFilterGroup. Negative
		/// match types cannot be expressed in the new format and are dropped.
		/// </summary>
		private void Load_OldContentFilters(XmlTextReader reader)
		{
			string tagname = "";
			string searchString = "";
			int threshhold = 0;
			string matchTemplate = "";
			string matchType = "";
			string action = "";
			string actionargument = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.ToLower() == "contentfilters")
					break;

				if (reader.NodeType == XmlNodeType.Element)
					tagname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (tagname.ToLower())
					{
						case "searchstring":
							searchString = reader.Value.Trim();
							break;
						case "threshold":
							threshhold = System.Convert.ToInt32(reader.Value);
							break;
						case "field":
							matchTemplate = reader.Value;
							break;
						case "type":
							matchType = reader.Value.ToLower();
							break;
						case "action":
							action = reader.Value;
							break;
						case "actionargument":
							actionargument = reader.Value;
							break;
					}
				}
			}

			if (matchType == "doesntcontain" || matchType == "doesntequal")
				return;


			bool newValid = true;
			int newId = 1;
			ArrayList newContentFilters = new ArrayList();
			// The new id is one above the highest existing id. For example, existing ids 1 and 4
			// give 5; with no groups it is 1.
			foreach (ContentFilterGroup group in settings.contentFilterGroups)
			{
				if (group.id >= newId)
					newId = group.id + 1;

				newContentFilters.Add(group);
			}

			ContentFilterGroup newGroup = new ContentFilterGroup(newId, matchType + ": " + searchString);
			//template
			switch (matchTemplate.ToLower())
			{
				case "subject": newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInSubject", "contains") }; break;
				case "fromaddress": newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInFrom", "contains") }; break;
				case "bodytext": newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInBody", "contains") }; break;
				case "toaddress": newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInTo", "contains") }; break;
				case "sender": newGroup.filters = new ContentFilter2[] { new ContentFilter2("FromAddress", "contains") }; break;
				case "headertext": newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInHeaders", "contains") }; break;
				case "sendingserverip": newGroup.filters = new ContentFilter2[] { new ContentFilter2("SendingServerIP", "contains") }; break;
				default: newValid = false; break;
			}
			// The search string is attached only when the template was recognised and is not
			// blank.
			if (newValid && newGroup.filters.Length == 1 && searchString.Length != 0)
				newGroup.filters[0].searchArguments = new string[] { searchString };
			
			//action
			switch (action.ToLower())
			{
				case "deletemessage": newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.Delete.ToString(), "") }; break;
				case "forwardmessage": newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.Forward.ToString(), actionargument) }; break;
				case "bouncemessagetosender": newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.Bounce.ToString(), "") }; break;
				case "movetofolder": newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.MoveToFolder.ToString(), actionargument) }; break;
				default: newValid = false; break;
			}
			
			// An unrecognised field or action discards the converted group, but the existing
			// groups are still reassigned.
			if (newValid)
				newContentFilters.Add(newGroup);

			settings.contentFilterGroups = (ContentFilterGroup[])newContentFilters.ToArray(typeof(ContentFilterGroup));
		}
		#endregion



		#region AddAlias
		/// <summary>
		/// Adds a new alias to the domain
		/// </summary>
		/// <param name="name">The name of the alias</param>
		/// <param name="aliasList"></param>
		/// <returns>true of operation succeeds, false of it does not</returns>
		public bool AddAlias(string name, ArrayList aliasList)
		{
			Alias tempAlias = null;

			try
			{
				lock (addressesLockObj)
				{
					DataRow[] rows;
					AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);
					// Names are unique across mailboxes, aliases and lists, so any existing row
					// blocks the alias.
					rows = addressesDS.Address.Select(string.Format("name = '{0}'", name.Replace("'", "''")));

					if (rows.Length > 0)
						// User already exists
						return false;


					if (!Alias.Create(GetAliasDirectory(name), name, aliasList, out tempAlias))
						return false;


					AddressesDataSet.AddressRow newRow = addressesDS.Address.NewAddressRow();
					newRow.name = name;
					newRow.type = "alias";
					addressesDS.Address.AddAddressRow(newRow);

					DataManager.Save(addressesDS, this.directory);
					aliasArr.Add(tempAlias);
					aliasHash.Add(tempAlias.GetHashKey(), tempAlias);
				}
			}
			catch
			{
				return false;
			}

			return true;
		}
		#endregion

		#region UpdateAlias
		/// <summary>
		/// Updates the alias, overriding the previous
		/// </summary>
		/// <param name="name"></param>
		/// <param name="updatedAliasList"></param>
		public void UpdateAlias(string name, ArrayList updatedAliasList)
		{
			Alias tempAlias = null;
			
			// check cached items
			foreach(Alias theAlias in aliasArr)
				if(theAlias.Name.ToUpper() == name.ToUpper())
					tempAlias = theAlias;

			// alias does not exist, so exception
			if(tempAlias == null)
				throw new Exception("Alias '" + name + "' does not exist");

			// do the save
			tempAlias.AliasList = updatedAliasList;
			tempAlias.Save();
		}
		#endregion

		#region DeleteAlias
		/// <summary>
		/// Delete the alias and all references in the domain to it including domain
		/// file references.
		/// </summary>
		/// <param name="name"></param>
		public void DeleteAlias(string name)
		{
			Alias tempAlias = null;
			DataRow[] rows = null;
			string aliasDir = "";

			if (!GetAlias(name, out tempAlias))
				// Alias doesn't exist
				return;


			lock (addressesLockObj)
			{
				AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);
				rows = addressesDS.Address.Select(string.Format("name = '{0}' and type = 'alias'", name.Replace("'", "''")));

				// Remove the hash
				aliasHash.Remove(Alias.GetHashKey(name));

				// Remove the temp user
				for(int i = 0; i < aliasArr.Count; i++)
					if(name.ToUpper() == ((Alias)aliasArr[i]).Name.ToUpper())
					 {
						aliasArr.RemoveAt(i);
						break;
					 }


				foreach (DataRow currentRow in rows)
				{
					AddressesDataSet.AddressRow addressRow = (AddressesDataSet.AddressRow)currentRow;
					addressesDS.Address.RemoveAddressRow(addressRow);
				}

				DataManager.Save(addressesDS, this.directory);


				aliasDir = GetAliasDirectory(name);

				// If the directory exists then delete it
				if(Directory.Exists(aliasDir))
					Directory.Delete(aliasDir, true);
			}
		}
		#endregion

		#region GetAlias
		/// <summary>
		/// Gets an alias with the key.
		/// </summary>
		/// <param name="name">the key of the alias to fetch</param>
		/// <param name="alias">the alias if found</param>
		/// <returns>true of operation succeeds, false of it does not</returns>
		public bool GetAlias(string name, out Alias alias)
		{
			string hash = Alias.GetHashKey(name);
			alias = null;

			if(!aliasHash.Contains(hash))
				return false;

			alias = (Alias)aliasHash[hash];

			if(!alias.IsLoaded)
				alias.Load();

			return true;
		}
		#endregion

		#region LoadAllAliases
		/// <summary>
		/// Loads all aliases on a domain
		/// </summary>
		private void LoadAllAliases()
		{
			Alias tempAlias = null;

			lock (aliasArr.SyncRoot)
			{
				for (int i = 0; i < aliasArr.Count; i++)
				{
					tempAlias = (Alias)aliasArr[i];
					if (!tempAlias.IsLoaded)
						tempAlias.Load();
				}
			}

			allAliasesLoaded = true;
		}
		#endregion

		#region ListAlias
		/// <summary>
		/// Returns a list of Aliases in a domain
		/// </summary>
		/// <param name="searchStr">An SQL style wildcard string</param>
		/// <returns>An array of matching aliases</returns>
		public ArrayList ListAlias(string searchStr)
		{
			ArrayList aliases = new ArrayList();

			if (!searchStr.EndsWith("%"))
				searchStr = searchStr + "%";

			lock (addressesLockObj)
			{
				AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);
				DataRow[] rows;

				rows = addressesDS.Address.Select(string.Format("name like '{0}' and type = 'alias'", searchStr.Replace("'", "''")));

				foreach (DataRow currentRow in rows)
				{
					AddressesDataSet.AddressRow rAddress = (AddressesDataSet.AddressRow)currentRow;
					string aliasName = rAddress.name;
					// Uses the User hash key to look up aliases. This relies on User.GetHashKey
					// and Alias.GetHashKey producing the same key for the same name.
					string hash = User.GetHashKey(aliasName);
					if (aliasHash.Contains(hash))
						aliases.Add(aliasHash[hash]);
				}
			}

			return aliases;
		}
		#endregion


		#region AddList
		/// <summary>
		/// Adds a new mailing list to the system
		/// </summary>
		/// <param name="name">Name of the new list, also used as the list's login</param>
		/// <param name="moderator">The list's moderator.  Will default to the billing account</param>
		/// <param name="description">descript that should be used as the list description</param>
		/// <returns>returns true is the list is created correctly, false if it is not</returns>
		public bool AddList(string name, string moderator, string description)
		{
			List tempList = null;

			try
			{
				lock (addressesLockObj)
				{
					DataRow[] rows;
					AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);
					rows = addressesDS.Address.Select(string.Format("name = '{0}'", name.Replace("'", "''")));

					if (rows.Length > 0)
						// User already exists
						return false;


					// The domain name is passed so the list can build its full address.
					if (!List.Create(GetListDirectory(name), name, this.name, moderator, description, out tempList))
						return false;


					AddressesDataSet.AddressRow newRow = addressesDS.Address.NewAddressRow();
					newRow.name = name;
					newRow.type = "list";
					addressesDS.Address.AddAddressRow(newRow);

					DataManager.Save(addressesDS, this.directory);
					listArr.Add(tempList);
					listHash.Add(tempList.GetHashKey(), tempList);
				}
			}
			catch
			{
				return false;
			}

			return true;
		}
		#endregion

		#region DeleteList
		/// <summary>
		/// Deletes the list and all references in the domain to it including domain
		/// file references.
		/// </summary>
		/// <param name="name"></param>
		public void DeleteList(string name)
		{
			List tempList = null;
			DataRow[] rows = null;
			string listName = name.ToUpper();
			string listDir = "";

			if (!GetList(name, out tempList))
				// List doesn't exist
				return;


			lock (addressesLockObj)
			{
				AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);
				rows = addressesDS.Address.Select(string.Format("name = '{0}' and type = 'list'", name.Replace("'", "''")));

				// Remove the hash
				listHash.Remove(List.GetHashKey(name));

				// Remove the temp user
				for(int i = 0; i < listArr.Count; i++)
					if(listName == ((List)listArr[i]).name.ToUpper())
					 {
						listArr.RemoveAt(i);
						break;
					 }

				foreach (DataRow currentRow in rows)
				{
					AddressesDataSet.AddressRow addressRow = (AddressesDataSet.AddressRow)currentRow;
					addressesDS.Address.RemoveAddressRow(addressRow);
				}

				DataManager.Save(addressesDS, this.directory);

				// Delete the list directory and a files contained therein
				listDir = GetListDirectory(name);
				if(Directory.Exists(listDir))
					Directory.Delete(listDir, true);
			}
		}
		#endregion

		#region GetList
		/// <summary>
		/// Gets a mailing list, based on the list's name
		/// </summary>
		/// <param name="name">the name of the list as a key</param>
		/// <param name="list">the List object</param>
		/// <returns>returns true of the list is found, returns false of it is not</returns>
		public bool GetList(string name, out List list)
		{
			string hash = List.GetHashKey(name);
			list = null;

			if(!listHash.Contains(hash))
				return false;

			// Unlike GetUser and GetAlias, the list is returned without being loaded.
			list = (List)listHash[hash];
			return true;
		}
		#endregion

		#region ListMailingLists
		/// <summary>
		/// Returns a list of MailingLists in a domain based on the string key provided.
		/// </summary>
		/// <param name="searchStr">SQL Style Wildcard String</param>
		/// <returns>array of lists</returns>
		public List[] ListMailingLists(string searchStr)
		{
			ArrayList lists = new ArrayList();

			if (!searchStr.EndsWith("%"))
				searchStr = searchStr + "%";

			lock (addressesLockObj)
			{
				AddressesDataSet addressesDS = DataManager.GetAddressesDataSet(this.directory);
				DataRow[] rows;

				rows = addressesDS.Address.Select(string.Format("name like '{0}' and type = 'list'", searchStr.Replace("'", "''")));

				foreach (DataRow currentRow in rows)
				{
					AddressesDataSet.AddressRow rAddress = (AddressesDataSet.AddressRow)currentRow;
					string listName = rAddress.name;
					string hash = List.GetHashKey(listName);
					if (listHash.Contains(hash))
						lists.Add(listHash[hash]);
				}
			}

			return (List[])lists.ToArray(typeof(List));
		}
		#endregion

        #region Directory Resovlers
		/// <summary>
		/// Provides the full path to the user's directory
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public string GetUserDirectory(string userName)
		{
			// The trailing backslash makes every path end with a separator. Windows-style
			// separators are assumed.
			return System.IO.Path.Combine(directory, string.Format(@"Users\{0}\", userName));
		}

		/// <summary>
		/// Provides the full path to the alia's directory
		/// </summary>
		/// <param name="aliasName"></param>
		/// <returns></returns>
		public string GetAliasDirectory(string aliasName)
		{
			return System.IO.Path.Combine(directory, string.Format(@"Alias\{0}\", aliasName));
		}

		/// <summary>
		/// Provides the full path to the mailing list's directory
		/// </summary>
		/// <param name="listName"></param>
		/// <returns></returns>
		public string GetListDirectory(string listName)
		{
			return System.IO.Path.Combine(directory, string.Format(@"Lists\{0}\", listName));
		}

		/// <summary>
		/// Returns true is the user exists in the system
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		private bool UserExists(string userName)
		{
			return (this.usersHash.Contains(User.GetHashKey(userName)));
		}
		#endregion

		#region Create Domain
		/// <summary>
		/// Creates a new ZallaLio Domain associated with the directory provided.
		/// This method will update the billing file with the new information provided.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="directory"></param>
		/// <param name="newDomain"></param>
		/// <returns></returns>
		public static bool Create(string name, string directory, out Domain newDomain)
		{
			newDomain = null;

			try
			{
				if (!System.IO.Directory.Exists(directory))
					System.IO.Directory.CreateDirectory(directory);

				AddressesDataSet addressesDS = new AddressesDataSet();
				addressesDS.WriteXml(System.IO.Path.Combine(directory, @"accountList.xml"));

				// The constructor runs LoadSettings, so an existing domainConfig.xml in the
				// directory is read first; the limits below then override those values.
				newDomain = new Domain(name, directory, addressesDS);

				newDomain.settings.maxMailboxSize = 100;
				newDomain.settings.maxMessageSize = 10;
				newDomain.settings.maxRecipients = 100;
				newDomain.settings.maxAliases = 100;
				newDomain.settings.maxUsers = 500;

				newDomain.SaveSettings();
			}
			catch {
				return false;
			}

			// return the reference to the newDomain
			return true;
		}
		#endregion

    }
}
