/*
 * Keeps the mail server's in-memory registry of domains, domain aliases, list command addresses
 * and cached mailbox managers, all built from the domains data set and saved back through
 * DataManager when they change. One shared instance, made lazily by Get(), loads every domain and
 * alias and starts a background thread. Lookups go through GetDomain, which tries the exact name,
 * then the name without a leading "mail.", then a domain alias. The user, alias, list and mailbox
 * lookups all resolve their domain through it. The background thread writes domain statistics,
 * retrains the Bayesian filter when enough samples exist, and cleans mailboxes until KillThreads
 * clears isRunning.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Data;
using System.Xml.XPath;
using System.Collections;
using System.Diagnostics;

using EvbeDex.Common;  

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Holds one shared registry. Each Hashtable or ArrayList is guarded by its own SyncRoot, and
	/// domainsDS by locks on itself or on domainLock.
	/// </summary>
	public class Mailman 
	{
        #region Singleton

        /// <summary>
        /// The one shared instance, created by Get() under loadMailboxLockObj.
        /// </summary>
        private static Mailman mailman = null;
        public static object loadMailboxLockObj = new Object();

        /// <summary>
        /// Order matters here: defaults are copied and loadLog is created before any domain loads,
        /// so LoadDomain can log failures. Aliases are read only after all domains are in memory.
        /// </summary>
        private Mailman()
        {
            DomainAlias domainAlias = null;
            domainsDS = DataManager.GetDomainsData();
            settings = new GlobalSettings();
            // Copies the global defaults into the static domain defaults before the domains are
            // built.
            CopyDomainDefaults(ref DomainSettings.defaultSettings);

            loadLog = new EvbeDex.ZallaLio.MailStore.Log(Path.Combine(settings.logPath, "load.log"), -1000);
            Mailbox.MessageCacheTimeout = settings.messageCacheTimeout;

            foreach(DataSets.DomainsDataSet.DomainRow domainRow in domainsDS.Domain)
                LoadDomain(domainRow);

            // Each alias is loaded in its own try, so one bad row is logged and the rest still
            // load.
            foreach(DataSets.DomainsDataSet.AliasRow aliasRow in domainsDS.Alias) 
            {
                try 
                {
                    domainAlias = new DomainAlias(aliasRow.name, aliasRow.domain);
                    lock(domainAliasHash.SyncRoot)
                        domainAliasHash.Add(domainAlias.name.ToUpper(), domainAlias);

                    lock(domainAliasList.SyncRoot)
                        this.domainAliasList.Add(domainAlias);
                } 
                catch(Exception ex) 
                {
                    if(loadLog != null) 
                        loadLog.Add(string.Format("[{0} {1}] - failed to load domain {2}.\r\n{3}\r\n{4}",
                            DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), aliasRow.domain, ex.Message, ex.StackTrace),
                            LogLevels.Exception);
                }
            }

            if(!Directory.Exists(settings.spoolPath))
                Directory.CreateDirectory(settings.spoolPath);

            TimeSpan timeZoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // Formats the local UTC offset as two-digit hours and minutes, for example "0530" for
            // an offset of five hours thirty.
            gmtOffsetStr = string.Format("{0:d2}{1:d2}", timeZoneOffset.Hours, timeZoneOffset.Minutes);

            // The statistics thread starts as soon as the instance exists and runs until
            // KillThreads clears isRunning.
            statWriterThread = new Thread(new ThreadStart(StatsHandler));
            statWriterThread.Start();

            // Check for the Bayesian filter file
            try
            {
                // When the live statistics file is missing, it is restored from the first of
                // Copy1, Copy2 or the default file that exists. That is the newest-first order
                // kept by bfu_updateCompletionEvent. Any file error is ignored.
                if(!File.Exists(DataManager.BayesianStatFilePath))
                {
                    if(File.Exists(DataManager.BayesianStatFilePathCopy1))
                        File.Copy(DataManager.BayesianStatFilePathCopy1, DataManager.BayesianStatFilePath);
                    else if(File.Exists(DataManager.BayesianStatFilePathCopy2))
                        File.Copy(DataManager.BayesianStatFilePathCopy2, DataManager.BayesianStatFilePath);
                    else if(File.Exists(DataManager.BayesianStatFilePathDefault))
                        File.Copy(DataManager.BayesianStatFilePathDefault, DataManager.BayesianStatFilePath);
                }
            }
            catch{}
        }

        #endregion

		#region Private Performance Counters

		public System.Diagnostics.PerformanceCounter pcCurrentCPU = null;
		public bool TriedToSetPcCurrentCPU = false;
		
		#endregion

		/// <summary>
		/// The bayesianUpdate counters and flags are public shared state, reset to -1 and false
		/// after each completed filter update.
		/// </summary>
		public bool bayesianUpdate_SpamType1Full = false;
		public bool bayesianUpdate_SpamType2Full = false;
		public bool bayesianUpdate_HamType1Full = false;
		public bool bayesianUpdate_HamType2Full = false;
		public bool bayesianUpdate_HamType3Full = false;

		public int bayesianUpdate_SpamType2Hour = -1;
		public int bayesianUpdate_SpamType2ProcessCount = 0;
		public int bayesianUpdate_HamType3Hour = -1;
		public int bayesianUpdate_SpamType1Count = -1;
		public int bayesianUpdate_SpamType2Count = -1;
		public int bayesianUpdate_HamType1Count = -1;
		public int bayesianUpdate_HamType2Count = -1;
		public int bayesianUpdate_HamType3Count = -1;

        private MailStore.Bayesian_Filtering.BayesianFilter bayesianFilter = null;
        /// <summary>
        /// Builds the filter from bayes.dat under the mail root on first use. If construction
        /// throws, null is returned and the next access tries again. If only Load throws, the built
        /// filter is kept and returned.
        /// </summary>
        public MailStore.Bayesian_Filtering.BayesianFilter BayesianFilter
        {
            get
            {
                if(bayesianFilter == null)
                {
                    try
                    {
                        string dataPath = Path.Combine(DataManager.mailRootPath, "bayes.dat");
                        bayesianFilter = new MailStore.Bayesian_Filtering.BayesianFilter(dataPath);
                        bayesianFilter.Load();
                    }
                    catch{}
                }
                return bayesianFilter;
            }
        }

		public int UserCount
		{
			get { return userCount; }
		}

		/// <summary>
		/// Returns a shallow copy, so callers can loop over the domains while other threads add or
		/// remove them.
		/// </summary>
		public ArrayList DomainsArr
		{
			get { return (ArrayList)domainsArr.Clone(); }
		}

		/// <summary>
		/// A limit of -1 means unlimited. For example, maxDomains 5 with 5 loaded domains is within
		/// the limit, and 6 domains is not. All three conditions must hold.
		/// </summary>
		public bool IsActivated
		{
			get
			{
				bool domainsWithinLimit = false;
				bool usersWithinLimit = false;

				if(mailman.settings.maxDomains == -1 || mailman.settings.maxDomains >= mailman.domainsArr.Count)
					domainsWithinLimit = true;

				if(mailman.settings.maxUsers == -1 || mailman.settings.maxUsers >= userCount)
					usersWithinLimit = true;

				return mailman.settings.isActivated && domainsWithinLimit && usersWithinLimit;
			}
		}

		/// <summary>
		/// The load log records domain and alias load failures, each as a dated line with the
		/// message and stack trace.
		/// </summary>
		public Log loadLog = null;
		public GlobalSettings settings = null;
		public MailboxCleaner mailboxCleaner = new MailboxCleaner();

		private Thread statWriterThread;
		/// <summary>
		/// Counts down on each mailbox lookup. When it drops below zero, the cache is cleaned and
		/// the counter is reset to 1000.
		/// </summary>
		private int cacheCounter = 10;
		private string gmtOffsetStr = "";
		private string hostName = Dns.GetHostName();
		private long lastCacheCleaning = Environment.TickCount;
		private DataSets.DomainsDataSet domainsDS = null;
		private Hashtable domainsHash = new Hashtable();
		private ArrayList domainsArr = new ArrayList();
		private Hashtable domainAliasHash = new Hashtable();
		private ArrayList domainAliasList = new ArrayList();
		private Hashtable ipStrHT = new Hashtable();
		private int lastIPCount = 0;
		private int userCount = 0;
		private object domainLock = new object();
		private Hashtable mailboxManagerHash = new Hashtable();
		private Hashtable listCommandAddressHash = new Hashtable();
		/// <summary>
		/// A batch of 1000 precomputed spool names, handed out one at a time by
		/// GetUniqueSpoolFileName.
		/// </summary>
		private string[] uniqueSpoolFileNames = new string[1000];
        /// <summary>
        /// Starting past the end of the array forces the first call to fill the batch.
        /// </summary>
        private int uniqueSpoolFileNameIndex = Int32.MaxValue;
		private long lastUniqueSpoolFileNameTickCount = Environment.TickCount;
		private object uniqueFileNameLockObj = new object();
		private bool isRunning = true;
		/// <summary>
		/// A snapshot of domainsArr used by the statistics thread. It is rebuilt when
		/// domainsArrChanged is set, so the thread writes statistics without holding the list lock.
		/// </summary>
		private Domain[] domainsClone = new Domain[0];
		private bool domainsArrChanged = false;
		private DateTime lastBayesianUpdate = DateTime.Now;
		private int lastBayesianUpdateHour = DateTime.Now.Hour;
		private Thread bayesianFilterThread = null;

		/// <summary>
		/// Removes cached managers that are not accessed and are older than mailboxCacheTimeout
		/// minutes. For example, with a 30 minute timeout, an idle manager created at 10:00 is
		/// removed at 10:31. Every other manager stays cached but has FreeMemory called on it.
		/// </summary>
		private void CleanCache()
		{
			ArrayList removeList;

			lock(mailboxManagerHash.SyncRoot)
			{
				// a cache entry cannot be cleaned if it is accessed or it has
				// been created in the past x time.
						
				removeList = new ArrayList();

				foreach(MailboxManager mm in mailboxManagerHash.Values)
				{
					if(!mm.IsAccessed && mm.CreationDate + new TimeSpan(0, settings.mailboxCacheTimeout, 0) < DateTime.Now)
						removeList.Add(mm);
					else
						mm.FreeMemory();
				}

				// Removal happens in a second loop because a Hashtable cannot change while its
				// Values are being enumerated.
				foreach(MailboxManager mm in removeList)
					mailboxManagerHash.Remove(mm.GetHashKey());

				EvbeDex.ZallaLio.Utilities.PerfCounterHelper.SetCounter("Mailboxes in cache", mailboxManagerHash.Count);
			}
		}

        /// <summary>
        /// Releases the memory of every cached manager but keeps all of them in the cache.
        /// </summary>
        public void ManualFreeMemory()
        {
            ArrayList mailboxManagers;

            lock(mailboxManagerHash.SyncRoot)
            {
                mailboxManagers = new ArrayList(mailboxManagerHash.Values);
                foreach(MailboxManager mm in mailboxManagers)
                    mm.FreeMemory();
            }
        }


        /// <summary>
        /// Empties the whole cache, whether or not a manager is in use. It loops over a copy of the
        /// values so that entries can be removed during the loop.
        /// </summary>
        public void ManualCleanCache()
        {
            ArrayList mailboxManagers;

            lock(mailboxManagerHash.SyncRoot)
            {
                mailboxManagers = new ArrayList(mailboxManagerHash.Values);
                foreach(MailboxManager mm in mailboxManagers)
                {
                    mm.FreeMemory();
                    mailboxManagerHash.Remove(mm.GetHashKey());
                }

                EvbeDex.ZallaLio.Utilities.PerfCounterHelper.SetCounter("Mailboxes in cache", mailboxManagerHash.Count);
            }
        }

		/// <summary>
		/// Names are the prefix counter followed by a three-digit index. For example, if the
		/// counter was 5000, the next refill makes "5001000" through "5001999". Each refill raises
		/// the prefix by one, so names from different batches never repeat within the process.
		/// </summary>
		public string GetUniqueSpoolFileName()
		{
			string result = "";

			lock(uniqueFileNameLockObj)
			{
				if(uniqueSpoolFileNameIndex >= uniqueSpoolFileNames.Length)
				{
					lastUniqueSpoolFileNameTickCount++;
					for(int c = 0; c < uniqueSpoolFileNames.Length; c++)
						uniqueSpoolFileNames[c] = string.Format("{0}{1:d3}", lastUniqueSpoolFileNameTickCount, c);
					uniqueSpoolFileNameIndex = 0;
				}

				result = uniqueSpoolFileNames[uniqueSpoolFileNameIndex++];
			}
			return result;
		}
		
		/// <summary>
		/// Keys are "command@domain" in lower case. An empty new command name is ignored, and an
		/// unchanged address does nothing. Otherwise the old key is dropped and the new one is
		/// added once.
		/// </summary>
		public void UpdateListCommandAddressHash(string domainName, string commandName, string oldCommandName)
		{
			if(commandName.Trim().Length == 0)
				return;

			string oldFullCmdAddress = string.Format("{0}@{1}", oldCommandName, domainName).ToLower();
			string newFullCmdAddress = string.Format("{0}@{1}", commandName, domainName).ToLower();

			if(oldFullCmdAddress == newFullCmdAddress)
				return;

			lock(listCommandAddressHash.SyncRoot)
			{
				if(listCommandAddressHash.Contains(oldFullCmdAddress))
					listCommandAddressHash.Remove(oldFullCmdAddress);

				if(!listCommandAddressHash.Contains(newFullCmdAddress))
					listCommandAddressHash.Add(newFullCmdAddress, newFullCmdAddress);
			}
		}

		public void RemoveListCommandAddress(string domainName, string commandName)
		{
			string fullCmdAddress = string.Format("{0}@{1}", commandName, domainName).ToLower();

			lock(listCommandAddressHash.SyncRoot)
			{
				if(listCommandAddressHash.Contains(fullCmdAddress))
					listCommandAddressHash.Remove(fullCmdAddress);
			}
		}

		/// <summary>
		/// Matches only exact lower-case keys. Unlike Exists, it does not trim the input.
		/// </summary>
		public bool IsCommandAddress(string emailAddress)
			=> listCommandAddressHash.Contains(emailAddress.ToLower());

		/// <summary>
		/// StripDomain returns the whole string when there is no '@', so a bare local domain name
		/// also counts as local.
		/// </summary>
		public bool IsLocalAddress(string email)
		{
			string domainName = StripDomain(email);
			Domain domain = null;
            
			if(GetDomain(domainName, out domain))
				return true;
			else if(IsLocalPostmasterAddress(email))
				return true;
			
			return false; 
		}

		/// <summary>
		/// Accepts a bare "postmaster", or "postmaster@" followed by a four-part dotted literal,
		/// with or without square brackets, that equals one of the server's local IPs. The dot
		/// count is checked before the brackets are removed, and a bracket does not change it.
		/// </summary>
		public bool IsLocalPostmasterAddress(string email)
		{
			string lowerEmail = email.ToLower();

			if(lowerEmail == "postmaster")
				return true;
			else
			{
				try 
				{
					if(lowerEmail.StartsWith("postmaster@"))
					{
						string domainPart = StripDomain(lowerEmail);
						if(domainPart.Split('.').Length == 4)
						{
							//Begins with [ and ends with ]
							if(domainPart.StartsWith("[") && domainPart.EndsWith("]"))
								domainPart = domainPart.Substring(1, domainPart.Length-2);

							// Trim leading and ending spaces
							domainPart = domainPart.Trim();
						
							foreach(IPAddress ipa in settings.LocalIpList)
							{
								if(domainPart == ipa.ToString())
									return true;
							}
						}
					}
				} 
				catch{}
			}

			return false;
		}

		public bool IsAlias(string email)
		{
			if(GetAlias(email, out Alias alias))
				return true;

			return false;
		}

		/// <summary>
		/// This creates and caches a mailbox manager as a side effect, through GetMailboxManager.
		/// </summary>
		public bool IsMailbox(string email)
		{
			MailboxManager mm = null;

			if(GetMailboxManager(email, out mm))
				return true;

			return false;
		}
		
		public bool IsList(string email)
		{
			List list = null;

			if(GetList(email, out list))
				return true;

			return false;
		}

		/// <summary>
		/// The whole address is upper-cased and passed to GetUser, GetAlias and GetList, which
		/// split it at '@'. Any user, alias, list, bare postmaster or list command address counts
		/// as existing.
		/// </summary>
		public bool Exists(string email)
		{
			string localName = StripEmail(email).ToUpper();
			User user = null;
			Alias alias = null;
			List addressList = null;

			if(localName == "POSTMASTER")
				return true;
			else if(GetUser(localName, out user))
				return true;
			else if(GetAlias(localName, out alias))
				return true;
			else if(GetList(localName, out addressList))
				return true;
			else if(listCommandAddressHash.Contains(email.Trim().ToLower()))
				return true;

			return false;
		}

		/// <summary>
		/// Anyone allows every sender, and Noone allows none. LocalHosts needs the sender's domain
		/// to be loaded and enabled. LocalUsers also rejects a disabled user and then needs the
		/// address to exist. Any other option value falls through to true.
		/// </summary>
		public bool IsRelayAllowed(string reversePath)
		{
			Domain domain = null;
			User user = null;

			switch(settings.relayOption)
			{
				case RelayOption.Anyone:
					return true;
				case RelayOption.LocalHosts:
					if(GetDomain(StripDomain(reversePath), out domain))
						return domain.settings.isEnabled;
					return false;
				case RelayOption.LocalUsers:
					if(GetDomain(StripDomain(reversePath), out domain))
					{
						if(!domain.settings.isEnabled)
							return false;
						else if(domain.GetUser(Parser.StripUserName(reversePath), out user))
							if(!user.Settings.isEnabled)
								return false;
					}
					else 
						return false;
					return Exists(reversePath);
				case RelayOption.Noone:
					return false;
			}

			return true;
		}

		/// <summary>
		/// A manager is handed out only when RequestAccess answers OK. For any other reply, the out
		/// value is set back to null, so callers never hold a manager they were refused.
		/// </summary>
		public MailboxAccessReplyType RequestMailbox(string logicalAddress, string sessionID, bool exclusiveAccess, out MailboxManager mailboxManager)
		{
			mailboxManager = null;

			if(!this.GetMailboxManager(logicalAddress, out mailboxManager))
				return MailboxAccessReplyType.NotFound;

			MailboxAccessReplyType reply = mailboxManager.RequestAccess(sessionID, exclusiveAccess);

			if(reply != MailboxAccessReplyType.OK)
				mailboxManager = null;

			return reply;
		}

		/// <summary>
		/// The arguments come domain first, but the address is built as user@domain.
		/// </summary>
		public bool GetMailboxManager(string domainName, string userName, out MailboxManager mm)
			=> GetMailboxManager(string.Format("{0}@{1}", userName, domainName), out mm);

		/// <summary>
		/// Only checks whether the key is present and adds nothing. GetMailboxManager and
		/// CreateMailbox add entries to the cache themselves.
		/// </summary>
		private void AddMailboxManagerToCache(MailboxManager mm)
		{
			lock(mailboxManagerHash.SyncRoot)
			{
				if(mailboxManagerHash.Contains(mm.GetHashKey()))
					return;
			}
		}

		private void RemoveMailboxManagerFromCache(string address)
		{
			lock(mailboxManagerHash.SyncRoot)
			{
				mailboxManagerHash.Remove(MailboxManager.GetHashKey(address));
			}
		}

		public bool GetMailboxManager(string logicalAddress, out MailboxManager mm)
		{
			string hashKey;
			User user = null;
			List list = null;
			Domain dom = null;
			string[] parts = logicalAddress.Split('@');

			EvbeDex.ZallaLio.Utilities.PerfCounterHelper.IncrementCounter("Mailbox requests / sec");

			mm = null;

			if(parts.Length != 2 || !GetDomain(parts[1], out dom))
				return false;

			logicalAddress = string.Format("{0}@{1}", parts[0], dom.name);
			hashKey = MailboxManager.GetHashKey(logicalAddress);
			
			lock(mailboxManagerHash.SyncRoot)
			{
				if(mailboxManagerHash.Contains(hashKey))
				{
					mm = (MailboxManager)mailboxManagerHash[hashKey];
					EvbeDex.ZallaLio.Utilities.PerfCounterHelper.IncrementCounter("Mailbox cache hits / sec");
				}
				else if(dom.GetUser(parts[0], out user))
				{
					mm = new MailboxManager(logicalAddress, user.MailboxPath);

					if(mm != null) 
					{  
						// A size of -1 means the domain's size has not been computed yet. A
						// manager is then opened for every user's mailbox to collect its size, and
						// a user that fails is skipped.
						if(dom.Size == -1)
						{
							foreach(User userInDom in dom.UsersArr)
							{
								try 
								{
									string userInDomLogicalPath = string.Format("{0}@{1}", userInDom.UserName, dom.name);
									MailboxManager userMM = new MailboxManager(userInDomLogicalPath, userInDom.MailboxPath);
									dom.UpdateMailboxManagerSize(userInDom.UserName, userMM.Size);
								} 
								catch{}
							}
						}

						mailboxManagerHash.Add(mm.GetHashKey(), mm);
						// Only user mailboxes subscribe to size updates; list managers get just
						// the one size update below.
						mm.sizeUpdateEvent += new MailboxManagerSizeUpdateDelegate(dom.UpdateMailboxManagerSize);
						dom.UpdateMailboxManagerSize(Parser.StripUserName(mm.Address), mm.Size);
					}
					EvbeDex.ZallaLio.Utilities.PerfCounterHelper.IncrementCounter("Mailbox cache misses / sec");
				}
				else if(dom.GetList(parts[0], out list))
				{
					mm = new MailboxManager(logicalAddress, list.directory);
					if(mm != null) 
					{  
						if(dom.Size == -1)
						{
							foreach(User userInDom in dom.UsersArr)
							{
								try
								{
									string userInDomLogicalPath = string.Format("{0}@{1}", userInDom.UserName, dom.name);
									MailboxManager userMM = new MailboxManager(userInDomLogicalPath, userInDom.MailboxPath);
									dom.UpdateMailboxManagerSize(userInDom.UserName, userMM.Size);
								} 
								catch{}
							}
						}

						mailboxManagerHash.Add(mm.GetHashKey(), mm);
						dom.UpdateMailboxManagerSize(Parser.StripUserName(mm.Address), mm.Size);
					}
					EvbeDex.ZallaLio.Utilities.PerfCounterHelper.IncrementCounter("Mailbox cache misses / sec");
				}
			}

			// The counter starts at 10, so the first cleaning runs on the twelfth lookup. After
			// that it runs once every 1001 lookups, or after more than 900000 ms (15 minutes)
			// since the last cleaning. Cleaning runs outside the lock held above.
			if(cacheCounter-- < 0 || (Environment.TickCount - lastCacheCleaning > 900000))
			{
				cacheCounter = 1000; // wait a thousand before attempting to clean the cache
				lastCacheCleaning = Environment.TickCount;
				CleanCache();
			}

			if(mm == null)
				return false;

			return true;
		}

		/// <summary>
		/// With relay on, any sender is accepted. Otherwise the sender's domain must resolve
		/// through GetDomain, which includes "mail." and alias forms.
		/// </summary>
		public bool ValidateSender(string senderAddress)
		{
			Domain domain = null;

			if(settings.relay)
				return true;
			else if(GetDomain(StripDomain(senderAddress), out domain))			        
				return true;
			
			return false;
		}

		/// <summary>
		/// A recipient is accepted if relay is on, if the address is a user, if it is an alias in
		/// its domain, or if the domain's catch-all alias exists. Lists are not checked here.
		/// </summary>
		public bool ValidateRecipient(string recipientAddress, bool isSenderLocal)
		{
			User user = null;
			Domain domain = null;
			Alias alias = null;
			
			recipientAddress = StripEmail(recipientAddress);
			string[] parts = recipientAddress.Split('@');

			if(settings.relay)
				return true;
			else if(GetUser(recipientAddress, out user))
				return true;
			else if(parts.Length == 2 && GetDomain(parts[1], out domain))
			{
				if(domain.GetAlias(parts[0], out alias))
					return true;

				if(domain.GetAlias(domain.settings.catchAll, out alias))
					return true;
			}		
			return false;
		}

		/// <summary>
		/// Uses the user's own mailbox path. Both this overload and the next need the domain and
		/// the user to exist already.
		/// </summary>
		public bool CreateMailbox(string domainName, string userName, string password)
		{
			Domain domain;

			if(!GetDomain(domainName, out domain))
				return false;

			User user;

			if(!domain.GetUser(userName, out user))
				return false;

			return CreateMailbox(domainName, userName, password, user.MailboxPath, domain, user);
		}

		public bool CreateMailbox(string domainName, string userName, string password, string rootDirectory)
		{
			Domain domain;

			if(!GetDomain(domainName, out domain))
				return false;

			User user;

			if(!domain.GetUser(userName, out user))
				return false;

			return CreateMailbox(domainName, userName, password, rootDirectory, domain, user);
		}

		/// <summary>
		/// Creates the directory if needed, then rebuilds and saves the mailbox and caches its
		/// manager. Any exception returns false, including Hashtable.Add meeting a key already
		/// cached for this address.
		/// </summary>
		public bool CreateMailbox(string domainName, string userName, string password, string rootDirectory, Domain domain, User user)
		{
			string logicalAddress = string.Format("{0}@{1}", userName, domainName);
			MailboxManager mm = null;

			try 
			{
				if(!Directory.Exists(rootDirectory))
					Directory.CreateDirectory(rootDirectory);

				mm = new MailboxManager(logicalAddress, rootDirectory);
				mm.Rebuild();
				mm.Save();

				lock(mailboxManagerHash.SyncRoot)
				{
					mailboxManagerHash.Add(mm.GetHashKey(), mm);
				}
			}
			catch 
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The duplicate check goes through GetDomain, so a name already reachable through "mail."
		/// or an alias also throws. A blank path or "Default" becomes Domains\name\ under the root
		/// mail path. The row is saved before the domain is added to the in-memory tables.
		/// </summary>
		public bool AddDomain(string name, string rootPath)
		{
			Domain domain = null;
			if(GetDomain(name, out domain))
				throw new Exception(string.Format("The domain {0} already exists.", name));

			if(rootPath == "Default" || rootPath.Trim().Length == 0)
				rootPath = Path.Combine(settings.rootMailPath, string.Format(@"Domains\{0}\", name));

			try 
			{
				if(!Directory.Exists(rootPath))
					Directory.CreateDirectory(rootPath);

                lock(domainsDS)
				{
					if(!Domain.Create(name, rootPath, out domain))
						return false;

					DataSets.DomainsDataSet.DomainRow domainRow = domainsDS.Domain.NewDomainRow();
					domainRow.directory = rootPath;
					domainRow.name = name;
					domainsDS.Domain.AddDomainRow(domainRow);
                    DataManager.Save(domainsDS);
				}
							
				lock(domainsArr.SyncRoot)
				{
					domainsArr.Add(domain);
					domainsHash.Add(domain.GetHashKey(), domain);
				}
			}
			catch
			{
				return false;
			}

			domainsArrChanged = true;
			return true;
		}
	
		/// <summary>
		/// Changes are found by comparing without regard to case. For example, renaming "x.org" to
		/// "X.ORG" with the same path does nothing.
		/// </summary>
		public void UpdateDomain(string domainName, string name, string path)
		{
			Domain domain = null;
			Domain testDomain = null;
			bool nameChanged = false;
			bool pathChanged = false;

			if(!GetDomain(domainName, out domain))
				throw new Exception(string.Format("The domain {0} does not exist.", domainName));

			if(domainName.ToUpper() != name.ToUpper())
				nameChanged = true;

			path = path.Trim();
			// The trailing backslash is made to match the current path, so "D:\Mail\a" and
			// "D:\Mail\a\" count as the same path.
			if(domain.Path.EndsWith(@"\") && !path.EndsWith(@"\"))
				path += @"\";
			else if(!domain.Path.EndsWith(@"\") && path.EndsWith(@"\"))
				path = path.Substring(0, path.Length - 1);

			if(domain.Path.ToUpper() != path.ToUpper())
				pathChanged = true;

			if(!pathChanged && !nameChanged)
				return;

			if(nameChanged)
			{
				if(GetDomain(name, out testDomain))
					throw new Exception(string.Format("The domain {0} already exists.", name));
			}
			
			if(pathChanged && !Directory.Exists(path))
				Directory.CreateDirectory(path);

			// The new row is filled in before it joins the table, because LoadDomain reads its
			// name and directory.
			DataSets.DomainsDataSet.DomainRow domainRow = domainsDS.Domain.NewDomainRow();
			domainRow.directory = path;
			domainRow.name = name;

			lock(domainsHash.SyncRoot)
			{
				domainsHash.Remove(domain.GetHashKey());
			}

			lock(domainsArr.SyncRoot)
			{
				domainsArr.Remove(domain);
			}
			
			// The domain's users are subtracted here, and LoadDomain adds the reloaded domain's
			// users back.
			userCount -= domain.UserCount;

			CopyDomainDefaults(ref DomainSettings.defaultSettings);

			LoadDomain(domainRow);

			lock(domainsDS)
			{
				domainsDS.Domain.AddDomainRow(domainRow);
				// Finds the old row by the old name, with quotes escaped for the filter syntax.
				DataRow[] rows = domainsDS.Domain.Select(string.Format("name = '{0}'", EscapeFilterValue(domainName)));
				
				if(rows.Length > 0)
					domainsDS.Domain.RemoveDomainRow((DataSets.DomainsDataSet.DomainRow)rows[0]);
				
				DataManager.Save(domainsDS);
			}
		}

		/// <summary>
		/// Builds a fresh Domain from the same name and path, with addresses and settings read
		/// again. It replaces the old one both in the hash and at the same position in the list.
		/// userCount is not changed here.
		/// </summary>
		public void ReloadDomain(string domainName)
		{
			Domain domain = null;

			if(!GetDomain(domainName, out domain))
				throw new Exception("Domain does not exist.");
			
			DataSets.DomainsDataSet.DomainRow domainRow = domainsDS.Domain.NewDomainRow();
			domainRow.directory = domain.Path;
			domainRow.name = domain.name;

			DataSets.AddressesDataSet addrsDS = DataManager.GetAddressesDataSet(domain.Path);
			Domain newDomain = new Domain(domainRow.name, domainRow.directory, addrsDS);
			newDomain.LoadSettings();

			int index;

			lock(domainsHash.SyncRoot)
				domainsHash[newDomain.GetHashKey()] = newDomain;

			lock(domainsArr.SyncRoot)
			{
				for(index = 0; index < domainsArr.Count; index++)
					if(((Domain)domainsArr[index]) == domain)
					{
						domainsArr[index] = newDomain;
						break;
					}
			}

			domainsArrChanged = true;
		}

		/// <summary>
		/// Copies every default domain limit, menu flag and port from the global settings into the
		/// given settings object.
		/// </summary>
		private void CopyDomainDefaults(ref DomainSettings domainSettings)
		{
			domainSettings.imapPort = settings.defaultImapPort;
			domainSettings.maxAliases = settings.defaultMaxAliases;
			domainSettings.maxLists = settings.defaultMaxLists;
			domainSettings.maxDomainAliases = settings.defaultMaxDomainAliases;
			domainSettings.maxSize = settings.defaultMaxDomainSize;
			domainSettings.maxMailboxSize = settings.defaultMaxMailboxSize;
			domainSettings.maxMessageSize = settings.defaultMaxMessageSize;
			domainSettings.maxRecipients = settings.defaultMaxRecipients;
			domainSettings.maxUsers = settings.defaultMaxUsers;
			domainSettings.popPort = settings.defaultPopPort;
			domainSettings.showContentFilteringMenu = settings.defaultShowContentFilteringMenu;
			domainSettings.showDomainAliasMenu = settings.defaultShowDomainAliasMenu;
			domainSettings.showSpamMenu = settings.defaultShowSpamMenu;
			domainSettings.showStatMenu = settings.defaultShowStatsMenu;
			domainSettings.showListMenu = settings.defaultShowListMenu;
			domainSettings.smtpPort = settings.defaultSmtpPort;
			domainSettings.altSmtpPort = settings.defaultAltSmtpPort;
		}
		
		/// <summary>
		/// Removes the domain from memory only. Its data set row, files and aliases stay, and
		/// userCount is not changed.
		/// </summary>
		public void UnloadDomain(string domainName)
		{
			Domain domain = null;

			if(!GetDomain(domainName, out domain))
				throw new Exception(string.Format("A domain named '{0}' does not exist.", domainName));

			lock(domainsHash.SyncRoot)
			{
				domainsHash.Remove(domain.GetHashKey());
			}

			lock(domainsArr.SyncRoot)
			{
				domainsArr.Remove(domain);
			}

			domainsArrChanged = true;
		}

		/// <summary>
		/// Refuses a domain that is already loaded; the exception is caught and logged, not
		/// rethrown. The domains data set is read again from storage, so rows added since startup
		/// can be found. A domain loads only if exactly one row matches its name.
		/// </summary>
		public void LoadDomain(string domainName)
		{
			Domain domain = null;
            
			try 
			{
				if(GetDomain(domainName, out domain))
					throw new Exception("domain is already loaded");

				domainsDS.Clear(); 
				domainsDS = DataManager.GetDomainsData();

				DataRow[] rows = domainsDS.Domain.Select(string.Format("name = '{0}'", EscapeFilterValue(domainName)));
				if(rows.Length == 1)
					LoadDomain((DataSets.DomainsDataSet.DomainRow)rows[0]);
			} 
			catch(Exception ex) 
			{
				if(loadLog != null) 
					loadLog.Add(string.Format("[{0} {1}] - failed to load domain {2}.\r\n{3}\r\n{4}",
						DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), domainName, ex.Message, ex.StackTrace),
						LogLevels.Exception);
			}
		}

		/// <summary>
		/// The hash entry is set with the indexer, so a domain with the same key replaces the old
		/// one. The list adds the domain only if Contains does not find it. The domain's list
		/// command address is registered, and its users are added to userCount. Failures are
		/// logged, not thrown.
		/// </summary>
		private void LoadDomain(DataSets.DomainsDataSet.DomainRow domainRow)
		{
			try 
			{
				DataSets.AddressesDataSet addrsDataSet = DataManager.GetAddressesDataSet(domainRow.directory);
				Domain domain = new Domain(domainRow.name, domainRow.directory, addrsDataSet);

				lock(domainsHash.SyncRoot)
				{
					domainsHash[domain.GetHashKey()] = domain;
				}

				lock(domainsArr.SyncRoot)
				{
					if(!domainsArr.Contains(domain))
						domainsArr.Add(domain);
				}
		
				UpdateListCommandAddressHash(domain.name, domain.settings.listCommandAddress, "");

				userCount += domain.UserCount;
				domainsArrChanged = true;
			} 
			catch(Exception ex)
			{
				if(loadLog != null) loadLog.Add(string.Format("[{0} {1}] - failed to load domain {2}.\r\n{3}\r\n{4}",
											DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), domainRow.name, ex.Message, ex.StackTrace),
											LogLevels.Exception);
			}
		}
	
		public void DeleteDomain(string name, bool deleteFiles)
		{
			Domain domain = null;
			// Only the domain of that name is deleted, not one that an alias or "mail." leads to.
			if(GetDomain(name, out domain) && domain.GetHashKey() != Domain.GetHashKey(name))
				domain = null;

			// delete all aliases for the domain
			try 
			{
				// Aliases are removed without saving, because the Save below also writes the alias
				// changes.
				DeleteDomainAliasByDomain(name, false);
			} 
			catch(Exception) 
			{}

			// delete the domain
			lock(domainLock)
			{
				DataRow[] rows = domainsDS.Domain.Select(string.Format("name = '{0}'", EscapeFilterValue(name)));

				foreach(DataRow row in rows)
				{
					DataSets.DomainsDataSet.DomainRow domainRow = (DataSets.DomainsDataSet.DomainRow)row;
					domainsDS.Domain.RemoveDomainRow(domainRow);
				}

				DataManager.Save(domainsDS);
			}

			if(domain != null)
			{
				lock(domainsHash.SyncRoot)
				{
					domainsHash.Remove(Domain.GetHashKey(name));
				}

				lock(domainsArr.SyncRoot)
				{
					domainsArr.Remove(domain);
				}

				userCount -= domain.UserCount;

				// Deletes the domain's directory and everything in it.
				if(deleteFiles)
					Directory.Delete(domain.directory, true);
			}

			domainsArrChanged = true;
		}

		/// <summary>
		/// Tries three lookups in order: the exact hash key, then the name without a leading
		/// "mail." (for example "mail.example.org" becomes "example.org"), then the domain an alias
		/// points to. The lock is released before the alias lookup, which takes its own lock.
		/// </summary>
		public bool GetDomain(string domainName, out Domain domain)
		{
			string hashKey = Domain.GetHashKey(domainName);
			domain = null;
			
			lock(domainsHash.SyncRoot)
			{
				if(domainsHash.Contains(hashKey)) 
				{
					domain = ((Domain)domainsHash[hashKey]);
					return true;
				}
				
				if(domainName.ToLower().StartsWith("mail."))
				{
					hashKey = Domain.GetHashKey(domainName.Substring(5));
					if(domainsHash.Contains(hashKey)) 
					{
						domain = ((Domain)domainsHash[hashKey]);
						return true;
					}
				}
			}
			
			domainName = GetDomainNameFromAlias(domainName);
			hashKey = Domain.GetHashKey(domainName);

			lock(domainsHash.SyncRoot)
			{
				if(domainsHash.Contains(hashKey)) 
				{
					domain = ((Domain)domainsHash[hashKey]);
					return true;
				}
			}
		
			return false;
		}

		/// <summary>
		/// The search string goes into a LIKE filter. Quotes are escaped, but wildcards still work.
		/// Only rows whose domain is loaded in memory are returned.
		/// </summary>
		public ArrayList ListDomains(string searchStr)
		{
			ArrayList retVal = new ArrayList();

			foreach(DataRow row in this.domainsDS.Domain.Select(string.Format("name like '{0}'", EscapeFilterValue(searchStr))))
			{
				string name = ((DataSets.DomainsDataSet.DomainRow)row).name;
				string hashKey = Domain.GetHashKey(name);

				if(domainsHash.Contains(hashKey))
					retVal.Add(domainsHash[hashKey]);
			}
		
			return retVal;
		}

		/// <summary>
		/// Doubles single quotes for DataTable.Select filters. For example, "o'hare.org" becomes
		/// "o''hare.org".
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			if(value == null)
				return "";

			return value.Replace("'", "''");
		}

		#region Domain Alias Methods
		
		/// <summary>
		/// Compares names without regard to case and returns a new array, so callers can use it
		/// without holding the lock.
		/// </summary>
		public DomainAlias[] GetDomainAliases(string domainName)
		{
			DomainAlias da;
			ArrayList retArr = new ArrayList();

			lock(domainAliasList.SyncRoot)
			{
				for(int c = 0; c < domainAliasList.Count; c++)
				{
					da = (DomainAlias)domainAliasList[c];
					if(domainName.ToUpper() == da.domainName.ToUpper()) 
						retArr.Add(da);
				}
			}

			return (DomainAlias[])retArr.ToArray(typeof(DomainAlias));
		}
		
		public DomainAlias[] GetDomainAliases()
		{
			DomainAlias da;
			ArrayList retArr = new ArrayList();

			lock(domainAliasList.SyncRoot)
			{
				for(int c = 0; c < domainAliasList.Count; c++)
				{
					da = (DomainAlias)domainAliasList[c];
					retArr.Add(da);
				}
			}

			return (DomainAlias[])retArr.ToArray(typeof(DomainAlias));
		}
		
		/// <summary>
		/// Fails if the alias is already known, if the target domain is not loaded, or if the alias
		/// name already resolves as a domain, including through "mail." or another alias. The row
		/// is saved before the in-memory list and hash change.
		/// </summary>
		public bool AddDomainAlias(string name, string domainName)
		{
			DomainAlias alias = new DomainAlias(name, domainName);

			Domain domain = null;
			Domain aliasDomain = null;

			string hkey = DomainAlias.GetHashKey(name);
			
			if(domainAliasHash.Contains(hkey))
				return false;

			if(!this.GetDomain(domainName, out domain))
				return false;

			if(this.GetDomain(name, out aliasDomain))
				return false;

			try 
			{
				lock(domainsDS)
				{
					DataSets.DomainsDataSet.AliasRow aliasRow = domainsDS.Alias.NewAliasRow();
					aliasRow.name = name;
					aliasRow.domain = domainName;
					domainsDS.Alias.AddAliasRow(aliasRow);
	                DataManager.Save(domainsDS);
				}
				
				lock(domainAliasList.SyncRoot)
				{
					this.domainAliasList.Add(alias);
				}

				lock(domainAliasHash.SyncRoot)
				{
					domainAliasHash.Add(alias.GetHashKey(), alias);
				}
			} 
			catch 
			{
				return false;
			}

			return true;		
		}

		/// <summary>
		/// Candidates are stored in lower case so they can be compared with the lower-cased list
		/// entries. For each candidate, only the first matching list entry, scanning from the end,
		/// is removed. The caller chooses whether to save: DeleteDomain passes false and saves once
		/// itself.
		/// </summary>
		public void DeleteDomainAliasByDomain(string domainName, bool saveToDisk)
		{
			ArrayList removeCandidates = new ArrayList();
            		
			lock(domainLock)
			{
				DataRow[] rows = domainsDS.Alias.Select(string.Format("domain = '{0}'", EscapeFilterValue(domainName)));
			
				foreach(DataRow row in rows)
				{
					DataSets.DomainsDataSet.AliasRow aliasRow = (DataSets.DomainsDataSet.AliasRow)row;
					removeCandidates.Add(new DomainAlias(aliasRow.name.ToLower(), aliasRow.domain.ToLower()));
					domainsDS.Alias.RemoveAliasRow(aliasRow);
				}
				
				if(saveToDisk)
					DataManager.Save(domainsDS);
			}
					
			// remove the aliases from the domain

			lock(domainAliasList.SyncRoot)
			{
				foreach(DomainAlias candidate in removeCandidates)
				{
					for(int c = domainAliasList.Count - 1; c >= 0; c--)
					{
						DomainAlias da = (DomainAlias)domainAliasList[c];
						if(da.domainName.ToLower() == candidate.domainName && da.name.ToLower() == candidate.name)
						{
							domainAliasList.RemoveAt(c);
							break;
						}
					}
				}
			}

			lock(domainAliasHash.SyncRoot)
			{
				foreach(DomainAlias candidate in removeCandidates)
					domainAliasHash.Remove(candidate.GetHashKey());
			}
		}

		/// <summary>
		/// Does nothing if the name is not in the alias hash. Otherwise it removes the rows, saves,
		/// and then removes the alias from the hash and the list.
		/// </summary>
		public void DeleteDomainAlias(string name)
		{
			string hkey = DomainAlias.GetHashKey(name);
			DomainAlias alias = null;
            
			lock(domainAliasHash.SyncRoot)
			{
				alias = (DomainAlias)domainAliasHash[hkey];
			}

			if(alias == null)
				return;

			lock(domainLock)
			{
				DataRow[] rows = domainsDS.Alias.Select(string.Format("name = '{0}'", EscapeFilterValue(name)));
			
				foreach(DataRow row in rows)
				{
					DataSets.DomainsDataSet.AliasRow aliasRow = (DataSets.DomainsDataSet.AliasRow)row;
					domainsDS.Alias.RemoveAliasRow(aliasRow);
				}

				DataManager.Save(domainsDS);
			}

			lock(domainAliasHash.SyncRoot)
			{
				domainAliasHash.Remove(hkey);
			}

			lock(domainAliasList.SyncRoot)
			{
				domainAliasList.Remove(alias);
			}

		}
		
		/// <summary>
		/// Looks the alias up by its hash key and returns the target domain's name, or "" when the
		/// alias is unknown.
		/// </summary>
		public string GetDomainNameFromAlias(string aliasName)
		{
			string hkey = DomainAlias.GetHashKey(aliasName);
			DomainAlias alias = null;

			lock(domainAliasHash.SyncRoot)
			{
				if(domainAliasHash.Contains(hkey))
				{
					alias = (DomainAlias)domainAliasHash[hkey];
					return alias.domainName;
				}
			}

			return "";
		}

		#endregion

		/// <summary>
		/// Exists also matches aliases, lists, postmaster and command addresses, so a user name
		/// that collides with any of them throws NameInUseException. The mailbox is created right
		/// after the domain accepts the user, and the result of CreateMailbox is not checked.
		/// </summary>
		public bool AddUser(string domainName, string userName, string password, string fullName, SecurityFlags securityFlags, bool lockPassword, int maxMailboxSize)
		{
			Domain domain = null;
			
			if(Exists(string.Format("{0}@{1}", userName, domainName)))
				throw new NameInUseException();

			if(!this.GetDomain(domainName, out domain))
				return false;

			if(!domain.AddUser(userName, fullName, password, securityFlags, lockPassword, maxMailboxSize))
				return false;
			
			CreateMailbox(domainName, userName, password);
			userCount++;
			
			return true;
		}
		
		/// <summary>
		/// Also drops the cached manager, so a later lookup does not return a manager for the
		/// deleted user.
		/// </summary>
		public void DeleteUser(string domainName, string userName)
		{
			Domain dom = null;
			User user = null;

			if(!this.GetDomain(domainName, out dom))
				return;

			if(!dom.GetUser(userName, out user))
				return;

			dom.DeleteUser(userName);
			userCount--;
			RemoveMailboxManagerFromCache(string.Format("{0}@{1}", userName, domainName));
		}
		
		/// <summary>
		/// The address must contain exactly one '@'; the parts are passed on as domain, then user.
		/// </summary>
		public bool GetUser(string logicalPath, out User user)
		{
            string[] parts = logicalPath.Split('@');

			user = null;
			if(parts.Length != 2)
				return false;

            return GetUser(parts[1], parts[0], out user);
		}
		
		public bool GetUser(string domainName, string userName, out User user)
		{
			Domain domain = null;

			user = null;

			if(!this.GetDomain(domainName, out domain))
				return false;

			if(!domain.GetUser(userName, out user))
				return false;

            return true;
		}

		public bool AddAlias(string domainName, string aliasName, ArrayList aliasList)
		{
			Domain domain = null;
			
			if(Exists(string.Format("{0}@{1}", aliasName, domainName)))
				throw new NameInUseException();

			if(!this.GetDomain(domainName, out domain))
				return false;
			
			if(!domain.AddAlias(aliasName, aliasList))
				return false;

			return true;
		}

		public bool GetAlias(string domainName, string aliasName, out Alias alias)
		{
			Domain domain = null;
			alias = null;

			if(!this.GetDomain(domainName, out domain))
				return false;

			if(!domain.GetAlias(aliasName, out alias))
				return false;

			return true;
		}

		public bool GetAlias(string emailAddress, out Alias alias)
		{
			string[] parts = emailAddress.Split('@');
			
			if(parts.Length != 2)
			{
				alias = null;
				return false;
			}

			return GetAlias(parts[1], parts[0], out alias);
		}

		public void UpdateAlias(string domainName, string aliasName, ArrayList aliasList)
		{
			Domain domain = null;

			if(!this.GetDomain(domainName, out domain))
				throw new Exception("Domain '" + domainName + "' does not exist.");

			domain.UpdateAlias(aliasName, aliasList);
		}
		
		public bool AddList(string domainName, string name, string moderator, string description)
		{
			Domain domain = null;
			
			if(Exists(string.Format("{0}@{1}", name, domainName)))
				throw new NameInUseException();

			if(!this.GetDomain(domainName, out domain))
				return false;
			
			domain.AddList(name, moderator, description);

			return true;
		}

		public bool GetList(string domainName, string listName, out List list)
		{
			Domain domain = null;
			list = null;

			if(!this.GetDomain(domainName, out domain))
				return false;

			if(!domain.GetList(listName, out list))
				return false;
            
			return true;
		}

		public bool GetList(string emailAddress, out List list)
		{
			string[] parts = emailAddress.Split('@');
			
			if(parts.Length != 2)
			{
				list = null;
				return false;
			}

			return GetList(parts[1], parts[0], out list);
		}
		
		public bool Login(string logicalAddress, string password)
		{
			User user = null;
            
			string[] parts = logicalAddress.Split('@');

			if(parts.Length != 2)
				return false;

			if(!Login(logicalAddress, password, out user))
				return false;

			return true;
		}

		/// <summary>
		/// Succeeds only when the domain resolves, the user exists, and the stored password is
		/// exactly equal to the given string. On a wrong password the out user is cleared.
		/// </summary>
		public bool Login(string userName, string password, out User user)
		{
			string[] parts = userName.Split('@');
			Domain domain;

			user = null;

			if(parts.Length != 2) 
				return false;
			else if(!GetDomain(parts[1], out domain))
				return false;
			else if(!domain.GetUser(parts[0], out user))
				return false;
			else if(user.Password != password) 
			{
				user = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Loops over a copy of the domain list and returns the first domain whose serverIP matches
		/// after trimming, or null if none does.
		/// </summary>
		public Domain GetDomainByIP(string localIP)
		{
			localIP = localIP.Trim();

			ArrayList localDomains = this.DomainsArr;
			foreach(Domain dom in localDomains)
			{
				if(dom.settings.serverIP.Trim() == localIP)
					return dom;
			}

			return null;
		}

		/// <summary>
		/// Checks whether the trimmed string is in ipStrHT, a hash table filled from
		/// settings.LocalIPStrArr.
		/// </summary>
		public bool IsLocalIP(string ipStr)
		{
			ipStr = ipStr.Trim();
			string[] ips = settings.LocalIPStrArr;
			bool retVal = false;

			lock(ipStrHT.SyncRoot)
			{
				if(ips.Length != lastIPCount)
				{
					ipStrHT.Clear();
					for(int c = 0; c < ips.Length; c++)
						if(!ipStrHT.Contains(ips[c]))
							ipStrHT.Add(ips[c], 0);
				}
			
				retVal = ipStrHT.Contains(ipStr);
			}

			return retVal;
		}

		public bool IsLocalIP(IPAddress ip)
			=> IsLocalIP(ip.ToString());

		/// <summary>
		/// Runs on statStriterThread's loop until isRunning is false. Each pass writes statistics
		/// for every domain with a 10 ms pause between them, waits about 10 seconds, checks the
		/// Bayesian update once per clock hour, and runs the mailbox cleaner. Every step catches
		/// its own exceptions, so the thread keeps running.
		/// </summary>
		private void StatsHandler()
		{
			ArrayList localDomains;
			bool needToUpdateDomainsClone = true;
            
			while(isRunning)
			{
				try 
				{
					if(needToUpdateDomainsClone || domainsArrChanged)
					{
						lock(domainsArr.SyncRoot)
						{
							localDomains = (ArrayList)domainsArr.Clone();
							domainsClone = (Domain[])localDomains.ToArray(typeof(Domain));
							localDomains.Clear();
						}
						domainsArrChanged = false;
						needToUpdateDomainsClone = false;
					}
                
					for(int c = 0; c < domainsClone.Length; c++)
					{
						try 
						{
							domainsClone[c].WriteStats();
							Thread.Sleep(10);
						} 
						catch{}

						if(!isRunning) 
							break;
					}

					// Sleep for 10 seconds
					for(int c = 0; c < 40; c++)
						if(isRunning)
							Thread.Sleep(250);

					try 
					{
						if(lastBayesianUpdateHour != DateTime.Now.Hour)
							UpdateBayesianFiltering();
					}
					catch
					{}

					try 
					{
						mailboxCleaner.Clean();
					}
					catch 
					{}
				} 
				catch{}
			}
		}

		/// <summary>
		/// Retraining needs at least 6 hours since the last update, ham and spam sample counts each
		/// at or above the threshold, and type-1 spam at half the threshold or more (integer
		/// division). For example, a threshold of 101 needs at least 101 ham, 101 spam and 50
		/// type-1 spam files. The hour is recorded every time, so this check runs once per hour.
		/// </summary>
		private void UpdateBayesianFiltering()
		{
			TimeSpan ts = (DateTime.Now - lastBayesianUpdate);
			bool doUpdate = false;

			if(ts.TotalHours >= 6)
			{
				int hamCount = 0;
				int spamCount = 0;
				int spamType1Count = 0;
				string[] fileArr;

				if(Directory.Exists(DataManager.BayesianType1HamPath))
				{
					fileArr = Directory.GetFiles(DataManager.BayesianType1HamPath);
					hamCount += fileArr.Length;
				}

				if(Directory.Exists(DataManager.BayesianType2HamPath))
				{
					fileArr = Directory.GetFiles(DataManager.BayesianType2HamPath);
					hamCount += fileArr.Length;
				}

				if(Directory.Exists(DataManager.BayesianType3HamPath))
				{
					fileArr = Directory.GetFiles(DataManager.BayesianType3HamPath);
					hamCount += fileArr.Length;
				}

				if(Directory.Exists(DataManager.BayesianType1SpamPath))
				{
					fileArr = Directory.GetFiles(DataManager.BayesianType1SpamPath);
					spamType1Count = fileArr.Length;
					spamCount += fileArr.Length;
				}

				if(Directory.Exists(DataManager.BayesianType2SpamPath))
				{
					fileArr = Directory.GetFiles(DataManager.BayesianType2SpamPath);
					spamCount += fileArr.Length;
				}					

				if(hamCount >= settings.spamProcessBayesianStatsThreshold && spamCount >= settings.spamProcessBayesianStatsThreshold && spamType1Count >= settings.spamProcessBayesianStatsThreshold / 2)
					doUpdate = true;
			}

			if(doUpdate)
			{
				// The update time is recorded before the updater starts, so the next update waits
				// another 6 hours even if this one does not finish.
				lastBayesianUpdate = DateTime.Now;
				if(bayesianFilterThread == null || !this.bayesianFilterThread.IsAlive)
				{
					MailStore.Bayesian_Filtering.BayesianFilterUpdater bfu = new MailStore.Bayesian_Filtering.BayesianFilterUpdater(this.BayesianFilter, new string[] {DataManager.BayesianType1SpamPath, DataManager.BayesianType2SpamPath},
						new string[] {DataManager.BayesianType1HamPath, DataManager.BayesianType2HamPath, DataManager.BayesianType3HamPath},DataManager.BayesianStatFileTempPath, 3000);
					bfu.updateCompletionEvent += new MailStore.Bayesian_Filtering.UpdateCompletionDelegate(bfu_updateCompletionEvent);
					
					bfu.DoUpdate(false);
				}
			}

			lastBayesianUpdateHour = DateTime.Now.Hour;
		}

		/// <summary>
		/// Rotates the statistics files: Copy2 is deleted, Copy1 becomes Copy2, the live file
		/// becomes Copy1, and the new temp file becomes live. The filter then reloads, the sample
		/// folders are emptied, and the counters are reset. The constructor's restore order relies
		/// on this rotation.
		/// </summary>
		private void bfu_updateCompletionEvent()
		{
			// Get the new data back
			if(File.Exists(DataManager.BayesianStatFileTempPath))
			{
				if(File.Exists(DataManager.BayesianStatFilePathCopy2))
					File.Delete(DataManager.BayesianStatFilePathCopy2);

				if(File.Exists(DataManager.BayesianStatFilePathCopy1))
					File.Move(DataManager.BayesianStatFilePathCopy1, DataManager.BayesianStatFilePathCopy2);

				if(File.Exists(DataManager.BayesianStatFilePath))
					File.Move(DataManager.BayesianStatFilePath, DataManager.BayesianStatFilePathCopy1);
				
				File.Move(DataManager.BayesianStatFileTempPath, DataManager.BayesianStatFilePath);
				BayesianFilter.Reload();
				this.CleanStatFolders();
				this.bayesianUpdate_HamType1Count = this.bayesianUpdate_HamType2Count = this.bayesianUpdate_HamType3Count = 
					this.bayesianUpdate_SpamType1Count = this.bayesianUpdate_SpamType2Count = -1;
				mailman.bayesianUpdate_HamType1Full = mailman.bayesianUpdate_HamType2Full = mailman.bayesianUpdate_HamType3Full = 
					mailman.bayesianUpdate_SpamType1Full = mailman.bayesianUpdate_SpamType2Full = false;
			}
		}

		/// <summary>
		/// Setting the last update 7 hours back passes the 6-hour test, and an hour of -1 never
		/// equals the current hour. The next statistics pass therefore checks the sample counts,
		/// though the file thresholds must still be met.
		/// </summary>
		public void UpdateStats()
		{
			// Force an update
			this.lastBayesianUpdate = DateTime.Now - new TimeSpan(7, 0, 0);
			this.lastBayesianUpdateHour = -1;
		}

		/// <summary>
		/// Deletes every file in the five sample folders. Each delete is caught separately, so a
		/// locked file does not stop the others.
		/// </summary>
		private void CleanStatFolders()
		{
			string[] fileArr = new string[0];
			
			// Spam Type 1
			if(Directory.Exists(DataManager.BayesianType1SpamPath))
			{
				fileArr = Directory.GetFiles(DataManager.BayesianType1SpamPath);
				foreach(string file in fileArr)
				{
					try {File.Delete(file);} catch{}
				}
			}

			// Spam Type 2
			if(Directory.Exists(DataManager.BayesianType2SpamPath))
			{
				fileArr = Directory.GetFiles(DataManager.BayesianType2SpamPath);
				foreach(string file in fileArr)
				{
					try {File.Delete(file);} catch{}
				}
			}

			// Ham Type 1
			if(Directory.Exists(DataManager.BayesianType1HamPath))
			{
				fileArr = Directory.GetFiles(DataManager.BayesianType1HamPath);
				foreach(string file in fileArr)
				{
					try {File.Delete(file);} catch{}
				}
			}

			// Ham Type 2
			if(Directory.Exists(DataManager.BayesianType2HamPath))
			{
				fileArr = Directory.GetFiles(DataManager.BayesianType2HamPath);
				foreach(string file in fileArr)
				{
					try {File.Delete(file);} catch{}
				}
			}

			// Ham Type 3
			if(Directory.Exists(DataManager.BayesianType3HamPath))
			{
				fileArr = Directory.GetFiles(DataManager.BayesianType3HamPath);
				foreach(string file in fileArr)
				{
					try {File.Delete(file);} catch{}
				}
			}
		}

		/// <summary>
		/// Only clears the loop flag for the statistics thread; it does not wait for the thread to
		/// finish.
		/// </summary>
		public void KillThreads()
			=> isRunning = false;
        
		/// <summary>
		/// Runs two collect-and-finalize passes, so objects freed by finalizers in the first pass
		/// are reclaimed in the second.
		/// </summary>
		public void ForceGarbageCollection()
		{
			try 
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				GC.WaitForPendingFinalizers();
			} 
			catch(Exception ex)
			{
				string s = ex.Message;
			}
		}

		/// <summary>
		/// Resolves an address with exactly one '@' to its user's mailbox path. It returns false,
		/// with an empty path, when the domain or the user is not found.
		/// </summary>
		private bool GetMailboxPathFromLogicalAddress(string logicalAddress, out string mailboxPath)
		{
			string[] parts = logicalAddress.Split('@');
			Domain dom = null;
			User user = null;

			mailboxPath = "";

			if(parts.Length != 2)
				return false;

			if(!GetDomain(parts[1], out dom))
				return false;

            if(!dom.GetUser(parts[0], out user))
				return false;
			
			mailboxPath = user.MailboxPath;
			return true;
		}

		private string StripEmail(string emailLine)
		{
			int startIndex = emailLine.IndexOf('<');

			if(startIndex != -1)
				emailLine = emailLine.Substring(startIndex + 1).Replace(">", "");

			return emailLine.Trim();
		}

		private string StripDomain(string email)
		{
			int atIndex = email.LastIndexOf('@');
			if(atIndex != -1)
				return email.Substring(atIndex + 1);
			else
				return email;
		}
		#region Singleton

		/// <summary>
		/// Creates the instance on first call under loadMailboxLockObj. If the constructor throws,
		/// the message is dropped, null is returned, and the next call tries again.
		/// </summary>
		public static Mailman Get()
		{
			string errmsg = "";

            lock(loadMailboxLockObj)
			{
				try 
				{
					if(mailman == null)
						mailman = new Mailman();
				}
				catch(Exception ex)
				{
					errmsg = ex.Message;
				}
			}

			return mailman;
		}

		#endregion
		
	}
}
