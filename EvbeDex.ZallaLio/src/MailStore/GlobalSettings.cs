/*
 * Holds the mail server's global configuration in public fields, persisted as mailConfig.xml in
 * the mail root, with domain forwarding kept in a separate domainForwarding.xml. The constructor
 * assigns a default to every field and then calls Load. Under mailConfigLockObj, Load resets a few
 * fields, streams the XML through one handler per section, and then builds the per-protocol access
 * managers, the kill list manager and the lookup arrays from what it read. Save writes every
 * section to a temporary file, commits it, and calls Load again so the derived objects match what
 * was written. The remaining members lazily compute the spam check list, the local IP addresses
 * and the resolved DNS server addresses, and cache them in private fields.
 */
using System;
using System.Collections;
using System.Xml;
using System.Net;
using System.Reflection;
using System.IO;
using EvbeDex.Common;
using EvbeDex.Common.DNS;
using EvbeDex.Licensing;
using EvbeDex.ZallaLio.SPF;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Callers read and write the public fields directly. Objects derived from lists (the three
	/// access managers, the auth bypass manager and the kill list manager) are built as new
	/// instances on each Load and swapped in by a single assignment. A thread still holding an old
	/// reference keeps using a complete old object rather than one that is half filled.
	/// </summary>
	public class GlobalSettings
	{
		/// <summary>
		/// Load and Save lock on this object around reading or writing mailConfig.xml and
		/// rebuilding the derived objects. Field assignments and the property getters in this class
		/// do not take it.
		/// </summary>
		public object mailConfigLockObj;
		public object domainForwardingLockObj;
		/// <summary>
		/// Each access manager is replaced on every Load by a new instance built from the matching
		/// IP access list and temp-block settings. Edits to the lists take effect only after the
		/// next Load or Save.
		/// </summary>
		public AccessManager popAccessManager;
		public AccessManager imapAccessManager;
		public AccessManager smtpAccessManager;
		/// <summary>
		/// Raw IPAccess entries as read from the file. Save writes these lists back, and Load's
		/// processing step turns them into the access managers. Clear empties all three before each
		/// read, because the loader appends to them.
		/// </summary>
		public ArrayList smtpIPAccessList;
		public ArrayList popIPAccessList;
		public ArrayList imapIPAccessList;
		public SmtpAuthBypassManager smtpAuthBypassManager;
		public KillListManager killListManager;
		/// <summary>
		/// Array form of the kill list, which Save writes back. killListManager holds the same
		/// items for matching and is rebuilt alongside it.
		/// </summary>
		public KillListItem[] killList;
		/// <summary>
		/// Starts as null. Load always replaces it with an array, possibly empty, before Save
		/// iterates it.
		/// </summary>
		public string[] smtpAuthBypassList;
		public BlackList forwardBlackList;
		public Smarthost smarthost;
		/// <summary>
		/// String copy of the addresses handed to smarthost, kept so Save can write them back one
		/// section per address.
		/// </summary>
		public string[] smarthostServers;
		public DomainForwarding domainForwarding;
		public RelayOption relayOption;
		public ContentFilterBounceRestrictionLevel cfBounceRestrictionLevel;
		public AutoResponseRestrictionLevel arRestrictionLevel;
		/// <summary>
		/// Null until Load runs. Load always assigns an array, and both the SpamChecks getter and
		/// Save iterate it.
		/// </summary>
		public Ip4rLookup[] spamIp4rLookups;
		public bool		runSmtp;
		public bool		runImap;
		public bool		runPop;
		public bool		runSpool;
		public bool		relay;
		public bool		isActivated;
		public string	rootMailPath;
		public string	spoolPath;
		public string	logPath;
		public int		maxSmtpThreads;
		public int		maxPopThreads;
		public string	hostName;
		public string	dns1;
		public string	dns2;
		public int		smtpSessionIdleTimeout;
		public int		smtpCommandIdleTimeout;
		public int		smtpMaxBadCommands;
		public int		smtpMaxHopCount;
		public bool		smtpEnableVrfy;
		public bool		smtpEnableExpn;
		public string	smtpHelloMessage;
		public int		popSessionIdleTimeout;
		public int		popCommandIdleTimeout;
		public int		popMaxBadCommands;
		public string	popHelloMessage;
		public int		imapSessionIdleTimeout;
		public int		imapCommandIdleTimeout;
		public int		imapMaxBadCommands;
		public string	imapHelloMessage;
		public int		maxRelayThreads;
		public int		relayInterval;
		public int		deliveryCommandTimeout;
		public int		relayToGatewayOnRetry;
		public string	postMasterMailbox;
		public string	sysAdminUserName;
		public string	sysAdminPassword;
		public string	sysAdminPasswordEncrypted;
		public string	relayGateway;
		/// <summary>
		/// Temp-block periods are passed to TimeSpan as minutes. Blocking is switched on for a
		/// protocol only when both its watch period and its block period are above zero. The
		/// connection threshold is passed as is.
		/// </summary>
		public int		smtpTempBlockConnectionThreshold;
		public int		smtpTempBlockPeriod;
		public int		smtpTempBlockWatchPeriod;
		public int		imapTempBlockConnectionThreshold;
		public int		imapTempBlockPeriod;
		public int		imapTempBlockWatchPeriod;
		public int		popTempBlockConnectionThreshold;
		public int		popTempBlockPeriod;
		public int		popTempBlockWatchPeriod;
		/// <summary>
		/// Kill list temp blocking needs all three of these to be above zero, which is stricter
		/// than the protocol access managers.
		/// </summary>
		public int		badSenderTempWatchPeriod;
		public int		badSenderTempBlockPeriod;
		public int		badSenderMaxBadSessions;
		public bool		enableAsSmarthost;
		public bool		smtpAuthBypassRelay;
		public int		maxMessageSizeInMB;
		/// <summary>
		/// Derived from maxMessageSizeInMB at the end of Load_MailConfig. It is neither read from
		/// nor written to the file.
		/// </summary>
		public int		maxMessageSizeInBytes;
		public DnsLookupOption dnsLookupType;
		/// <summary>
		/// Raw activation text. Assigning through the Activation property also recomputes
		/// isActivated, maxDomains and maxUsers.
		/// </summary>
		private string activation;
		public string licenseKey;
		/// <summary>
		/// maxDomains and maxUsers are set only by the Activation setter. They stay 0 until a
		/// recognised free key or a matching activation is loaded.
		/// </summary>
		public int		maxDomains;
		public int		maxUsers;
		public int		spamCheckTimeout;
		public int		relayRetryWait1;
		public int		relayRetryWait2;
		public int		relayRetryWait3;
		public int		relayRetryWait4;
		public DoubleBounceOption doubleBounceOption;
		public int		mailboxCacheTimeout;
		public int		messageCacheTimeout;
		/// <summary>
		/// Exposed through the LogLevel property, and read from and written to the "logLevel"
		/// element like the public log levels.
		/// </summary>
		private int		logLevel;
		public int		smtpLogLevel;
		public int		popLogLevel;
		public int		imapLogLevel;
		public int		deliveryLogLevel;
		/// <summary>
		/// Caches filled by the ResolvedDns1 and ResolvedDns2 properties. An empty string means
		/// "not resolved yet" and makes the getter try again.
		/// </summary>
		private string	resolvedDns1;
		private string	resolvedDns2;
		/// <summary>
		/// Lazily built by the SpamChecks getter. Load sets it back to null so the next read
		/// reflects the new settings.
		/// </summary>
		private SpamCheck[] spamChecks;
		/// <summary>
		/// Key handed to CryptographyHelper both when decoding the admin password in
		/// Load_MailConfig and when encoding it in Save. Changing it makes existing files fail to
		/// decode.
		/// </summary>
		private string	passwordKey;
		/// <summary>
		/// True until the file says otherwise or Save runs. While it is true and the file has no
		/// entries, Load adds the default lookups and the default kill list item.
		/// </summary>
		private bool	firstStartUp;
		/// <summary>
		/// Cached address list and the clock hour it was loaded in, used by LocalIpList to refresh
		/// at most once per hour change.
		/// </summary>
		private IPAddress[] ipArr;
		private int		hourOfLastIPLoad;
		/// <summary>
		/// String form of ipArr, rebuilt by LocalIPStrArr.
		/// </summary>
		private string[] localIPStrArr;
		public string virusQuarentineDirectory;
		public VirusActionOption virusAction;
		public VirusScannerType virusScanner;
		public bool		runExecutableOnSpoolMessages;
		public string	spoolExecutableCmdLine;
		public int		spoolExecutableTimeOut;
		public bool		spoolExecutableVisible;
		public int		logCleaningInterval;
		public bool		sideBarHelpEnabled;

		public bool autoSpamNotificationEnabled;
		public int autoSpamNotificationCountThreshold;
		public int autoSpamNotificationMonitorTimeInMinutes;
		public string autoSpamNotificationAddress;

		public bool		allowSystemResponsesToCatchallMessages;

		public bool		skipIntraDomainSpamFiltering;
		public bool		defaultSmtpAuthenticationRequired;
		public int		defaultImapPort;
		public int		defaultSmtpPort;
		public int		defaultAltSmtpPort;
		public int		defaultPopPort;
		public int		defaultMaxRecipients;
		public int		defaultMaxMessageSize;
		public int		defaultMaxMailboxSize;
		public int		defaultMaxUsers;
		public int		defaultMaxDomainSize;
		public int		defaultMaxDomainAliases;
		public int		defaultMaxAliases;
		public int		defaultMaxLists;
		public int		defaultMaxIMUsers;
		public bool		defaultShowSpamMenu;
		public bool		defaultShowContentFilteringMenu;
		public bool		defaultShowStatsMenu;
		public bool		defaultShowDomainAliasMenu;
		public bool		defaultShowListMenu;
		public bool		defaultShowIMMenu;
		public int		spamMaxMBForBayesianStats;
		public int		spamProcessBayesianStatsThreshold;
		public bool		spamCheckReverseDnsEnabled;
		public int		spamCheckReverseDnsWeight;
		public bool		spamCheckBayesianFilteringEnabled;
		public int		spamCheckBayesianFilteringWeight;
		/// <summary>
		/// Created here rather than in the constructor so the constructor body can set its enabled
		/// flag. Load_SpamChecks later fills its weights.
		/// </summary>
		public SPF_Settings spfSettings = new SPF_Settings();
		/// <summary>
		/// Because the Obsolete attribute's error flag is true, any code that reads or writes this
		/// field fails to compile. It is not loaded or saved.
		/// </summary>
		[Obsolete ("Verify Sender is no longer a supported option due to its ineffectiveness", true)]
		public bool		spamCheckVerifySenderEnabled = false;
		public bool		spamCheckAllowDomainOverride;
		public bool		spamCheckAllowUserOverride;
		public int		spamLevelLowWeight;
		public int		spamLevelMedWeight;
		public int		spamLevelHighWeight;
		public ContentFilterAction2 spamLevelLowAction;
		public ContentFilterAction2 spamLevelMedAction;
		public ContentFilterAction2 spamLevelHighAction;
		public bool		autoCleanAllowDomainOverride;
		/// <summary>
		/// Empty rather than null so Save's foreach works when the file has no AutoCleanOptions
		/// section.
		/// </summary>
		public AutoCleanSetting[] autoCleanGlobalSettings = new AutoCleanSetting[0];
		public EmailWhitelist emailWhitelist;
		public string defaultSkin;
		public bool		allowSkinSettingForDomains;

		//Default Constructor
		//Loads all the defaults and everything that has to be loaded
		public GlobalSettings()
		{
			//initial lock objects
			mailConfigLockObj = new Object();
			// The constructor gives every field a value before calling Load. Load only overwrites
			// fields whose elements appear in the file, so anything missing from mailConfig.xml
			// keeps these defaults, apart from the few that Clear resets.
			domainForwardingLockObj = new object();

			//Set defaults - give all strings a default to stop NullReferenceExceptions
			activation			= "";
			allowSkinSettingForDomains = false;
			arRestrictionLevel	= AutoResponseRestrictionLevel.Enabled;
			autoCleanAllowDomainOverride = true;
			badSenderMaxBadSessions = 0;
			badSenderTempBlockPeriod = 0;
			badSenderTempWatchPeriod = 0;
			cfBounceRestrictionLevel = ContentFilterBounceRestrictionLevel.Enabled;
			autoSpamNotificationAddress = "";
			autoSpamNotificationCountThreshold = 0;
			autoSpamNotificationEnabled = false;
			autoSpamNotificationMonitorTimeInMinutes = 0;
			allowSystemResponsesToCatchallMessages = false;
			defaultAltSmtpPort = 0;
			defaultImapPort = 143;
			defaultMaxAliases = 1000;
			defaultMaxDomainAliases = 2;
			defaultMaxDomainSize = 512000;
			defaultMaxUsers = 100;
			defaultMaxIMUsers = 0;
			defaultMaxLists = 0;
			defaultMaxMailboxSize = 102400;
			defaultMaxMessageSize = 10000;
			defaultMaxRecipients = 200;
			defaultPopPort = 110;
			defaultShowContentFilteringMenu = true;
			defaultShowDomainAliasMenu = true;
			defaultShowIMMenu = false;
			defaultShowListMenu = false;
			defaultShowSpamMenu = true;
			defaultShowStatsMenu = true;
			defaultSkin = "Default";
			defaultSmtpAuthenticationRequired = false;
			defaultSmtpPort = 25;
			deliveryCommandTimeout = 60;
			deliveryLogLevel = 1000;
			dns1				= "";
			dns2				= "";
			dnsLookupType		= DnsLookupOption.Dart;
			domainForwarding	= new DomainForwarding();
			spamIp4rLookups = null;
			doubleBounceOption	= DoubleBounceOption.Delete;
			emailWhitelist		= new EmailWhitelist();
			enableAsSmarthost	= false;
			// Only a "firstStartUp" element containing False, which Save writes, turns this off.
			// On a fresh install Load therefore seeds the default block-list lookups and kill list
			// item.
			firstStartUp		= true;
			forwardBlackList	= new BlackList();
			// Clear assigns the same value again on every Load, so a file without a hostName
			// element always falls back to the local DNS name.
			hostName			= LocalEnvironment.DnsName;
			// -1 matches no real hour, so the first LocalIpList read always loads addresses.
			hourOfLastIPLoad	= -1;
			imapAccessManager	= new AccessManager();
			imapCommandIdleTimeout = 120;
			imapHelloMessage	= "";
			imapIPAccessList = new ArrayList();
			imapLogLevel		= 1000;
			imapMaxBadCommands	= 8;
			imapSessionIdleTimeout = 300;
			imapTempBlockConnectionThreshold = 0;
			imapTempBlockPeriod = 0;
			imapTempBlockWatchPeriod = 0;
			// Empty arrays instead of null let LocalIpList and LocalIPStrArr compare Length
			// without a null check.
			ipArr				= new IPAddress[0];
			isActivated			= false;
			localIPStrArr		= new string[0];
			killListManager		= new KillListManager();
			killList			= new KillListItem[0];
			licenseKey			= "";
			logCleaningInterval = 0;
			logLevel			= 1000;
			logPath				= @"c:\ZallaLio\Logs\";
			mailboxCacheTimeout	= 10;
			maxDomains			= 0;
			maxMessageSizeInMB	= 30;
			// 30 * 1,048,576 = 31,457,280 bytes, consistent with maxMessageSizeInMB above.
			// Load_MailConfig recomputes the value the same way from whatever the file says.
			maxMessageSizeInBytes = 30*(1024*1024);
			maxPopThreads		= 500;
			maxRelayThreads		= 50;
			maxSmtpThreads		= 1000;
			maxUsers			= 0;
			messageCacheTimeout	= 5;
			popAccessManager	= new AccessManager();
			popCommandIdleTimeout = 120;
			popHelloMessage		= "";
			popIPAccessList		= new ArrayList();
			popLogLevel			= 1000;
			popMaxBadCommands	= 8;
			popSessionIdleTimeout = 300;
			popTempBlockConnectionThreshold = 0;
			popTempBlockPeriod	= 0;
			popTempBlockWatchPeriod = 0;
			postMasterMailbox	= "";
			relay				= false;
			relayGateway		= "";
			relayInterval		= 15000;
			relayOption			= RelayOption.LocalUsers;
			relayRetryWait1		= 15;
			relayRetryWait2		= 30;
			relayRetryWait3		= 60;
			relayRetryWait4		= 90;
			// -1 is the value used when the file has no relayToGatewayOnRetry element.
			relayToGatewayOnRetry = -1;
			rootMailPath		= @"c:\ZallaLio\";
			runExecutableOnSpoolMessages = false;
			runImap				= true;
			runPop				= true;
			runSmtp				= true;
			runSpool			= true;
			sideBarHelpEnabled	= true;
			skipIntraDomainSpamFiltering = true;
			smtpAccessManager	= new AccessManager();
			smtpAuthBypassList = null;
			smtpAuthBypassManager = new SmtpAuthBypassManager();
			smtpAuthBypassRelay	= true;
			smtpCommandIdleTimeout = 120;
			smtpEnableExpn		= false;
			smtpEnableVrfy		= false;
			smtpHelloMessage	= "";
			smtpIPAccessList = new ArrayList();
			smtpLogLevel		= 1000;
			smtpMaxBadCommands	= 8;
			smtpMaxHopCount		= 20;
			smtpSessionIdleTimeout = 300;
			smtpTempBlockConnectionThreshold = 0;
			smtpTempBlockPeriod = 0;
			smtpTempBlockWatchPeriod = 0;
			spamCheckTimeout	= 2;
			spamCheckAllowDomainOverride = true;
			spamCheckAllowUserOverride = true;
			spamCheckBayesianFilteringEnabled = true;
			spamCheckBayesianFilteringWeight = 10;
			spamCheckReverseDnsEnabled = false;
			spamCheckReverseDnsWeight = 10;
			spfSettings.enabled = false;
			spoolExecutableTimeOut = 5;
			spoolExecutableCmdLine = "";
			spoolExecutableVisible = false;
			spoolPath			= @"c:\ZallaLio\Spool\";
			// Each spam level defaults to an action built with a false first argument,
			// PrefixSubject and a subject prefix naming the level. Load_SpamChecks replaces it
			// when the file has a matching action element.
			spamLevelLowAction = new ContentFilterAction2(false, ContentFilterActionType2.PrefixSubject, "SPAM-LOW: ");
			spamLevelLowWeight	= 10;
			spamLevelMedAction = new ContentFilterAction2(false, ContentFilterActionType2.PrefixSubject, "SPAM-MED: ");
			spamLevelMedWeight	= 20;
			spamLevelHighAction = new ContentFilterAction2(false, ContentFilterActionType2.PrefixSubject, "SPAM-HIGH: ");
			spamLevelHighWeight	= 30;
			spamMaxMBForBayesianStats = 10;
			spamProcessBayesianStatsThreshold = 3000;
			smarthost		= new Smarthost();
			smarthostServers = new string[0];
			// Null makes the first SpamChecks read build the list.
			spamChecks		= null;
			sysAdminUserName = "admin";
			sysAdminPassword = "admin";
			sysAdminPasswordEncrypted = "";
			// Clear sets this to Delete before the file is read. A file without a virusAction
			// element therefore ends with Delete, not this value.
			virusAction			= VirusActionOption.InformSender;
			virusQuarentineDirectory = "";
			virusScanner		= VirusScannerType.None;
			passwordKey			= "PASSWORD_KEY_PLACEHOLDER";
			resolvedDns1		= "";
			// Load runs last so file values override every default above. It throws out of the
			// constructor if the file exists but fails to parse.
			resolvedDns2		= "";

			//Load everything
			Load();
		}

		//should just clear all variables that were changed from /mailconfig/mailconfig
		public void Clear()
		{
			// Called by Load inside the lock before the file is read. Fields that are not reset
			// here keep their current values whenever the file omits them, which matters when Save
			// calls Load again.
			hostName			= LocalEnvironment.DnsName;
			relayOption			= RelayOption.LocalUsers;
			doubleBounceOption	= DoubleBounceOption.Delete;
			virusAction			= VirusActionOption.Delete;
			virusScanner		= VirusScannerType.None;

			// Load_IPAccessList appends to these lists. Without emptying them, each Load after the
			// first, including the one inside Save, would duplicate every entry.
			smtpIPAccessList.Clear();
			popIPAccessList.Clear();
			imapIPAccessList.Clear();
		}

		public void Load()
		{
			// DataManager.mailRootPath, not the rootMailPath field, decides where the file is
			// read. The two paths can differ.
			string path = Path.Combine(DataManager.mailRootPath, "mailConfig.xml");
			XmlTextReader reader = null;
			// The repeated sections are gathered into these temporaries and moved into the fields
			// only after the whole file has been read.
			ArrayList tempKillList = new ArrayList();
			ArrayList tempForwardBlackList = new ArrayList();
			ArrayList tempSmtpAuthBypassList = new ArrayList();
			ArrayList tempSpamIp4rLookupsList = new ArrayList();
			ArrayList tempSmarthostServerList = new ArrayList();
			Smarthost tempSmarthost = new Smarthost();
			KillListManager tempKillListManager = new KillListManager();
			lock(mailConfigLockObj)
			{

				Clear();	//Clears all variables that were set in "mailconfig" |NOT| Constructor or "domainDefaults" section.

				//Read the mailconfig.xml

				try
				{
					reader = new XmlTextReader(path);
					// With no resolver, the reader does not fetch external DTDs or entities that
					// the file references.
					reader.XmlResolver = null;
					while(reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							// An empty element has no end tag. Passing it to SkipSection would
							// consume the rest of the document, so empty top-level elements are
							// simply ignored.
							if (reader.IsEmptyElement == false)
							{
								// Each handler reads up to its own closing tag, so this switch
								// only sees the root and its direct children. For example, the
								// WhiteList entries inside an IP access list never reach the
								// "whitelist" case here. A continue inside the switch moves on to
								// the next Read and bypasses SkipSection.
								switch (reader.Name.ToLower())
								{
									// The root element is not skipped, so the loop goes on into
									// its children.
									case "mailconfigdataset":
										continue;
									case "mailconfig":
										Load_MailConfig(reader);
										continue;
									case "domaindefaults":
										Load_DomainDefaults(reader);
										continue;
									// The section name is passed so the handler stops at the right
									// closing tag. The same handler serves all three protocols.
									case "smtpipaccesslist":
										//Load IP Access List
										Load_IPAccessList(reader, reader.Name.ToLower(), smtpIPAccessList);
										continue;
									case "popipaccesslist":
										//Load IP Access List
										Load_IPAccessList(reader, reader.Name.ToLower(), popIPAccessList);
										continue;
									case "imapipaccesslist":
										//Load IP Access List
										Load_IPAccessList(reader, reader.Name.ToLower(), imapIPAccessList);
										continue;
									// Save writes one SmtpAuthBypassList element per address, so
									// this case runs once per address. The same holds for
									// KillList, ForwardBlackList, SpamIp4rLookups and
									// SmarthostServers below.
									case "smtpauthbypasslist":
										//Load SmtpAuthBypassList
										Load_SmtpAuthBypassList(reader, tempSmtpAuthBypassList);
										continue;
									// Both section names go to the same handler, and it stops at
									// either closing tag. Save writes only SpamOptions.
									case "spamchecks":
										//Load SpamChecks
										Load_SpamChecks(reader);
										continue;
									case "spamoptions":
										//Load SpamChecks
										Load_SpamChecks(reader);
										continue;
									case "killlist":
										//Load KillList/Verification
										Load_KillList(reader, tempKillList);
										continue;
									case "forwardblacklist":
										//Load ForwardBlackList
										Load_ForwardBlackList(reader, tempForwardBlackList);
										continue;
									case "spamip4rlookups":
										//Load SpamIp4rLookups
										Load_SpamIp4rLookups(reader, tempSpamIp4rLookupsList);
										continue;
									case "smarthostservers":
										//Load SmarthostServers
										Load_SmarthostServers(reader, tempSmarthost, tempSmarthostServerList);
										continue;
									case "autocleanoptions":
										//Load AutoCleanOptions
										Load_AutoCleanOptions(reader);
										continue;
									case "whitelist":
										//Load the e-mail WhiteList that Save_WhiteList writes
										LoadSection_WhiteList(reader);
										continue;

								}
								// Any other non-empty element is skipped as a whole so that its
								// children are not mistaken for top-level sections.
								SkipSection(reader, reader.Name.ToLower());
							}
						}
					}
				}
				catch (FileNotFoundException)
				{ }  //Don't do anything, we made defaults; just create the XML
				finally
				{
					// Only a missing file is caught above. Any other exception, such as a
					// bool.Parse or int.Parse failure on bad text, leaves Load after this close.
					// Fields read up to that point stay set, and the processing step below is
					// skipped.
					if (reader != null)
						reader.Close();
				}

				#region Process Variables
				AccessManager tempAccessManager = null;

				// SMTP IP Access Lists
				tempAccessManager = null;
				// A fresh manager is filled completely before it is assigned below. Example:
				// smtpTempBlockWatchPeriod 10 and smtpTempBlockPeriod 60 give spans of 10 and 60
				// minutes. If either value is 0, no temp blocking is configured.
				tempAccessManager = new AccessManager();
				if (smtpTempBlockWatchPeriod > 0 && smtpTempBlockPeriod > 0)
					tempAccessManager.SetTempBlocking(new TimeSpan(0, smtpTempBlockWatchPeriod, 0), new TimeSpan(0, smtpTempBlockPeriod, 0), smtpTempBlockConnectionThreshold);
				foreach (IPAccess accessItem in smtpIPAccessList)
				{
					// Every entry whose type is not WhiteList goes to the blacklist.
					if (accessItem.type == IPAccessType.WhiteList)
						tempAccessManager.AddToWhiteList(accessItem.ip);
					else
						tempAccessManager.AddToBlackList(accessItem.ip);
				}
				smtpAccessManager = tempAccessManager;

				// POP IP Access List
				tempAccessManager = null;
				tempAccessManager = new AccessManager();
				if (popTempBlockWatchPeriod > 0 && popTempBlockPeriod > 0)
					tempAccessManager.SetTempBlocking(new TimeSpan(0, popTempBlockWatchPeriod, 0), new TimeSpan(0, popTempBlockPeriod, 0), popTempBlockConnectionThreshold);
				foreach (IPAccess accessItem in popIPAccessList)
				{
					if (accessItem.type == IPAccessType.WhiteList)
						tempAccessManager.AddToWhiteList(accessItem.ip);
					else
						tempAccessManager.AddToBlackList(accessItem.ip);
				}
				popAccessManager = tempAccessManager;

				// IMAP IP Access List
				tempAccessManager = null;
				tempAccessManager = new AccessManager();
				if (imapTempBlockWatchPeriod > 0 && imapTempBlockPeriod > 0)
					tempAccessManager.SetTempBlocking(new TimeSpan(0, imapTempBlockWatchPeriod, 0), new TimeSpan(0, imapTempBlockPeriod, 0), imapTempBlockConnectionThreshold);
				foreach (IPAccess accessItem in imapIPAccessList)
				{
					if (accessItem.type == IPAccessType.WhiteList)
						tempAccessManager.AddToWhiteList(accessItem.ip);
					else
						tempAccessManager.AddToBlackList(accessItem.ip);
				}
				imapAccessManager = tempAccessManager;

				// Smtp Auth Bypass List
				smtpAuthBypassList = (string[])tempSmtpAuthBypassList.ToArray(typeof(string));

				// Smtp Auth Bypass List
				SmtpAuthBypassManager authBypassManager = new SmtpAuthBypassManager();
				// Iterates the array just built from the temporary list. The list is empty rather
				// than null when the file has no bypass sections.
				foreach (string byPassIpItem in smtpAuthBypassList)
					authBypassManager.Add(byPassIpItem);
				smtpAuthBypassManager = authBypassManager;

				// Smarthost Servers
				smarthost = tempSmarthost;
				smarthostServers = (string[])tempSmarthostServerList.ToArray(typeof(string));

				// Set first start up default Ip4r Lookup
				if(firstStartUp && tempSpamIp4rLookupsList.Count == 0)
				{
					// Three default DNS block-list lookups, each enabled with weight 10, the same
					// weight Load_SpamIp4rLookups assumes when a section gives none.
					Ip4rLookup tempLookup = new Ip4rLookup("ORDB", "relays.ordb.org", "");
					tempLookup.weight = 10;
					tempLookup.enabled = true;
					tempSpamIp4rLookupsList.Add(tempLookup);

					tempLookup = new Ip4rLookup("SpamCop", "bl.spamcop.net", "");
					tempLookup.weight = 10;
					tempLookup.enabled = true;
					tempSpamIp4rLookupsList.Add(tempLookup);

					tempLookup = new Ip4rLookup("SpamHaus SBL+XBL", "sbl-xbl.spamhaus.org", "");
					tempLookup.weight = 10;
					tempLookup.enabled = true;
					tempSpamIp4rLookupsList.Add(tempLookup);
				}

				// Spam Ip4r Lookups
				spamIp4rLookups = (Ip4rLookup[])tempSpamIp4rLookupsList.ToArray(typeof(Ip4rLookup));

				// Kill List Manager
				if (badSenderTempWatchPeriod > 0 && badSenderTempBlockPeriod > 0 && badSenderMaxBadSessions > 0)
					tempKillListManager.SetTempBlocking(new TimeSpan(0, badSenderTempWatchPeriod, 0), new TimeSpan(0, badSenderTempBlockPeriod, 0), badSenderMaxBadSessions);
				foreach (KillListItem item in tempKillList)
					tempKillListManager.Add(item);

				// Forward Black List
				// The existing forwardBlackList object is updated in place with Set rather than
				// replaced, unlike the access managers.
				forwardBlackList.Set((string[])tempForwardBlackList.ToArray(typeof(string)));

				// Set first start up default kill list item
				if(firstStartUp && tempKillList.Count == 0)
				{
					// The default item is added to both the list and the manager, because the
					// manager was already filled from the list in the loop above.
					KillListItem item = new KillListItem("postmaster", KillListComparisonType.Equals);
					tempKillList.Add(item);
					tempKillListManager.Add(item);
				}
				killList = (KillListItem[])tempKillList.ToArray(typeof(KillListItem));
				killListManager = tempKillListManager;

				// Invalidates the cached spam check list, which the SpamChecks getter builds again
				// from the new settings and lookups.
				spamChecks = null;
				#endregion

			}  //end monitor
			// This runs outside mailConfigLockObj and reads a separate file. A missing file yields
			// an empty DomainForwarding; a file that can't be read throws, as mailConfig.xml does.
			LoadDomainForwarding();
		}

		/// <summary>
		/// Replaces the domainForwarding reference as a whole rather than updating the old object.
		/// Any exception other than a missing file propagates to the caller of Load.
		/// </summary>
		private void LoadDomainForwarding()
		{
			try
			{
				string path = Path.Combine(DataManager.mailRootPath, "domainForwarding.xml");
				domainForwarding = DomainForwardingXml.Load(path);
			}
			catch (FileNotFoundException)
			{
				domainForwarding = new DomainForwarding();
			}
		}

		/// <summary>
		/// Writes the whole current domainForwarding object directly to its file without taking
		/// mailConfigLockObj. Unlike Save, it neither goes through a temporary file nor reloads.
		/// </summary>
		public void SaveDomainForwarding()
		{
			string path = Path.Combine(DataManager.mailRootPath, "domainForwarding.xml");
			DomainForwardingXml.Save(path, domainForwarding);
		}

		//Skips whole section until end TAG </TAG>|</MYTAG>
		private void SkipSection(XmlTextReader reader, string tag)
		{
			// Names are compared in lower case. The skip stops at the first closing tag with that
			// name, even one belonging to a nested element of the same name. If no such tag
			// appears, it reads to the end of the document, which also ends Load's outer loop.
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == tag)
					return;
			}
		}

		//Section for loading the /mailconfig/mailconfig section
		private void Load_MailConfig(XmlTextReader reader)
		{
			// License key and activation text are held until the section ends, so Activation can
			// be assigned once, after licenseKey.
			string s_activation = "";
			string s_license = "";
			string s_elementname = "";
			// Every handler uses the same scheme: remember the name of the last element opened,
			// then apply the next Text node to it. With XmlTextReader's default handling,
			// indentation arrives as Whitespace nodes, not Text, so it is ignored. An element with
			// no text produces no Text node and leaves its field unchanged.
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "mailconfig")
					break;

				if (reader.NodeType == XmlNodeType.Element)
					s_elementname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					// A continue inside this switch resumes the while loop. Element names that are
					// not listed are ignored.
					switch (s_elementname.ToLower())
					{
						case "activation":
							s_activation = reader.Value;
							continue;
						case "allowskinsettingfordomains":
							// bool.Parse accepts True and False in any case and throws on other
							// text. That exception ends Load.
							allowSkinSettingForDomains = bool.Parse(reader.Value);
							continue;
						case "autoresponserestrictionlevel":
							// Enum.Parse here ignores case but throws on a name the enum does not
							// define.
							arRestrictionLevel = (AutoResponseRestrictionLevel)Enum.Parse(typeof(AutoResponseRestrictionLevel), reader.Value, true);
							continue;
						case "autospamnotificationaddress":
							autoSpamNotificationAddress = reader.Value;
							continue;
						case "autospamnotificationcountthreshold":
							autoSpamNotificationCountThreshold = int.Parse(reader.Value);
							continue;
						case "autospamnotificationenabled":
							autoSpamNotificationEnabled = bool.Parse(reader.Value);
							continue;
						case "allowsystemresponsestocatchallmessages":
							allowSystemResponsesToCatchallMessages = bool.Parse(reader.Value);
							continue;
						case "autospamnotificationmonitortimeinminutes":
							autoSpamNotificationMonitorTimeInMinutes = int.Parse(reader.Value);
							continue;
						case "badsendermaxbadsessions":
							badSenderMaxBadSessions = int.Parse(reader.Value);
							continue;
						case "badsendertempblockperiod":
							badSenderTempBlockPeriod = int.Parse(reader.Value);
							continue;
						case "badsendertempwatchperiod":
							badSenderTempWatchPeriod = int.Parse(reader.Value);
							continue;
						case "contentfilterbouncerestrictionlevel":
							cfBounceRestrictionLevel = (ContentFilterBounceRestrictionLevel)Enum.Parse(typeof(ContentFilterBounceRestrictionLevel), reader.Value, true);
							continue;
						case "defaultskin":
							defaultSkin = reader.Value;
							continue;
						case "deliverycommandtimeout":
							deliveryCommandTimeout = int.Parse(reader.Value);
							continue;
						case "deliveryloglevel":
							deliveryLogLevel = int.Parse(reader.Value);
							continue;
						case "dns1":
							dns1 = reader.Value;
							continue;
						case "dns2":
							dns2 = reader.Value;
							continue;
						case "dnslookuptype":
							// An empty value or any unknown value falls through to Dart. Only
							// "evbedex" and "microsoft", without regard to case, select other
							// lookups.
							if (reader.Value.Length == 0 || reader.Value.ToLower() == "dart")
								dnsLookupType = DnsLookupOption.Dart;

							// This if/else chain alone decides the final value. Example: "EvbeDex"
							// lowercases to "evbedex" and selects EvbeDex, while "bind" ends as
							// Dart.
							if (reader.Value.ToLower() == "evbedex")
								dnsLookupType = DnsLookupOption.EvbeDex;
							else if (reader.Value.ToLower() == "microsoft")
								dnsLookupType = DnsLookupOption.Microsoft;
							else
								dnsLookupType = DnsLookupOption.Dart;
							continue;
						case "doublebounceoption":
							doubleBounceOption = (DoubleBounceOption)Enum.Parse(typeof(DoubleBounceOption), reader.Value, true);
							continue;
						case "enableassmarthost":
							enableAsSmarthost = bool.Parse(reader.Value);
							continue;
						case "firststartup":
							// Save writes False here, which turns off the first-start defaults in
							// Load's processing step.
							firstStartUp = bool.Parse(reader.Value);
							continue;
						case "hostname":
							hostName = reader.Value;
							continue;
						case "imapcommandidletimeout":
							imapCommandIdleTimeout = int.Parse(reader.Value);
							continue;
						case "imaphellomessage":
							imapHelloMessage = reader.Value;
							continue;
						case "imaploglevel":
							imapLogLevel = int.Parse(reader.Value);
							continue;
						case "imapmaxbadcommands":
							imapMaxBadCommands = int.Parse(reader.Value);
							continue;
						case "imapsessionidletimeout":
							imapSessionIdleTimeout = int.Parse(reader.Value);
							continue;
						case "imaptemporaryblockconnectionthreshold":
							imapTempBlockConnectionThreshold = int.Parse(reader.Value);
							continue;
						case "imaptemporaryblockperiod":
							imapTempBlockPeriod = int.Parse(reader.Value);
							continue;
						case "imaptemporaryblockwatchperiod":
							imapTempBlockWatchPeriod = int.Parse(reader.Value);
							continue;
						case "licensekey":
							s_license = reader.Value;
							continue;
						case "logcleaninginterval":
							logCleaningInterval = int.Parse(reader.Value);
							continue;
						case "loglevel":
							logLevel = int.Parse(reader.Value);
							continue;
						case "logpath":
							logPath = reader.Value;
							continue;
						case "mailboxcachetimeout":
							mailboxCacheTimeout = int.Parse(reader.Value);
							continue;
						case "maxrelaythreads":
							maxRelayThreads = int.Parse(reader.Value);
							continue;
						case "maxmessagesizeinmb":
							maxMessageSizeInMB = int.Parse(reader.Value);
							continue;
						case "messagecachetimeout":
							messageCacheTimeout = int.Parse(reader.Value);
							continue;
						case "popcommandidletimeout":
							popCommandIdleTimeout = int.Parse(reader.Value);
							continue;
						case "pophellomessage":
							popHelloMessage = reader.Value;
							continue;
						case "poploglevel":
							popLogLevel = int.Parse(reader.Value);
							continue;
						case "popmaxbadcommands":
							popMaxBadCommands = int.Parse(reader.Value);
							continue;
						case "popsessionidletimeout":
							popSessionIdleTimeout = int.Parse(reader.Value);
							continue;
						case "poptemporaryblockconnectionthreshold":
							popTempBlockConnectionThreshold = int.Parse(reader.Value);
							continue;
						case "poptemporaryblockperiod":
							popTempBlockPeriod = int.Parse(reader.Value);
							continue;
						case "poptemporaryblockwatchperiod":
							popTempBlockWatchPeriod = int.Parse(reader.Value);
							continue;
						case "popthreads":
							maxPopThreads = int.Parse(reader.Value);
							continue;
						case "postmastermailbox":
							postMasterMailbox = reader.Value;
							continue;
						case "relay":
							relay = bool.Parse(reader.Value);
							continue;
						case "relaygateway":
							relayGateway = reader.Value;
							continue;
						case "relayinterval":
							relayInterval = int.Parse(reader.Value);
							continue;
						case "relayoption":
							relayOption = (RelayOption)Enum.Parse(typeof(RelayOption), reader.Value, true);
							continue;
						case "relayretrywait1":
							relayRetryWait1 = int.Parse(reader.Value);
							continue;
						case "relayretrywait2":
							relayRetryWait2 = int.Parse(reader.Value);
							continue;
						case "relayretrywait3":
							relayRetryWait3 = int.Parse(reader.Value);
							continue;
						case "relayretrywait4":
							relayRetryWait4 = int.Parse(reader.Value);
							continue;
						case "relaytogatewayonretry":
							relayToGatewayOnRetry = int.Parse(reader.Value);
							continue;
						case "rootmailpath":
							rootMailPath = reader.Value;
							continue;
						case "runexecutableonspoolmessages":
							runExecutableOnSpoolMessages = bool.Parse(reader.Value);
							continue;
						case "runimap":
							runImap = bool.Parse(reader.Value);
							continue;
						case "runpop":
							runPop = bool.Parse(reader.Value);
							continue;
						case "runsmtp":
							runSmtp = bool.Parse(reader.Value);
							continue;
						case "runspool":
							runSpool = bool.Parse(reader.Value);
							continue;
						case "sidebarhelpenabled":
							sideBarHelpEnabled = bool.Parse(reader.Value);
							continue;
						case "skipintradomainspamfiltering":
							skipIntraDomainSpamFiltering = bool.Parse(reader.Value);
							continue;
						case "smtpauthbypassrelay":
							smtpAuthBypassRelay = bool.Parse(reader.Value);
							continue;
						case "smtpcommandidletimeout":
							smtpCommandIdleTimeout = int.Parse(reader.Value);
							continue;
						case "smtpenableexpn":
							smtpEnableExpn = bool.Parse(reader.Value);
							continue;
						case "smtpenablevrfy":
							smtpEnableVrfy = bool.Parse(reader.Value);
							continue;
						case "smtphellomessage":
							smtpHelloMessage = reader.Value;
							continue;
						case "smtploglevel":
							smtpLogLevel = int.Parse(reader.Value);
							continue;
						case "smtpmaxhopcount":
							smtpMaxHopCount = int.Parse(reader.Value);
							continue;
						case "smtpmaxbadcommands":
							smtpMaxBadCommands = int.Parse(reader.Value);
							continue;
						case "smtpsessionidletimeout":
							smtpSessionIdleTimeout = int.Parse(reader.Value);
							continue;
						case "smtptemporaryblockconnectionthreshold":
							smtpTempBlockConnectionThreshold = int.Parse(reader.Value);
							continue;
						case "smtptemporaryblockperiod":
							smtpTempBlockPeriod = int.Parse(reader.Value);
							continue;
						case "smtptemporaryblockwatchperiod":
							smtpTempBlockWatchPeriod = int.Parse(reader.Value);
							continue;
						case "smtpthreads":
							maxSmtpThreads = int.Parse(reader.Value);
							continue;
						case "spamchecktimeout":
							spamCheckTimeout = int.Parse(reader.Value);
							continue;
						case "spoolexecutablecmdline":
							spoolExecutableCmdLine = reader.Value;
							continue;
						case "spoolexecutabletimeout":
							spoolExecutableTimeOut = int.Parse(reader.Value);
							continue;
						case "spoolexecutablevisible":
							spoolExecutableVisible = bool.Parse(reader.Value);
							continue;
						case "spoolpath":
							spoolPath = reader.Value;
							continue;
						case "spoolsubspoolcount":
							// Assigns a static member, so the value is shared with SpoolManager
							// across the process rather than stored on this instance. Save reads
							// it back from the same place.
							SpoolManager.SubSpools = int.Parse(reader.Value);
							continue;
						case "sysadminpassword":
							// Only non-empty text replaces the admin credentials. Deleting the
							// element leaves the constructor's default password in place, which is
							// what the reset note that Save writes into the file relies on.
							if (reader.Value.Length > 0)
							{
								//Set the encrypted password
								sysAdminPasswordEncrypted = reader.Value;
								try
								{	//Try to set the real decrypted password
									// On a decode failure the password becomes empty while the
									// encrypted text is kept. A later Save encrypts the current
									// sysAdminPassword, so the stored value then changes.
									sysAdminPassword = CryptographyHelper.DecodeFromBase64(0, passwordKey, sysAdminPasswordEncrypted);
								}
								catch
								{
									sysAdminPassword = "";
								}
							}
							continue;
						case "sysadminusername":
							sysAdminUserName = reader.Value;
							continue;
						case "virusaction":
							virusAction = (VirusActionOption)Enum.Parse(typeof(VirusActionOption), reader.Value, true);
							continue;
						case "virusquarentinedirectory":
							virusQuarentineDirectory = reader.Value;
							continue;
						case "virusscanner":
							virusScanner = (VirusScannerType)Enum.Parse(typeof(VirusScannerType), reader.Value, true);
							continue;
					}
				}
			} //End while Read
			// licenseKey must be assigned before Activation, because the Activation setter
			// compares the license inside the activation text against licenseKey.
			licenseKey = s_license;
			Activation = s_activation;
			// Example: 25 MB gives 25 * 1024 * 1024 = 26,214,400 bytes. Values of 2048 or more
			// exceed int's range in this unchecked product.
			maxMessageSizeInBytes = maxMessageSizeInMB*1024*1024;
		} //End Load_MailConfig

		//Section for loading the /mailconfig/DomainDefaults section
		private void Load_DomainDefaults(XmlTextReader reader)
		{
			// Two element names differ from their fields: "defaultmaxdomainusers" sets
			// defaultMaxUsers and "defaultshowstatmenu" sets defaultShowStatsMenu. Save writes the
			// same names, so renaming either side breaks the round trip.
			string s_elementname = "";
			while(reader.Read())
			{
				// Returning here has the same effect as the break used by the other handlers,
				// because nothing follows the loop.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "domaindefaults")
					return;

				if (reader.NodeType == XmlNodeType.Element)
					s_elementname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "defaultaltsmtpport":
							defaultAltSmtpPort = int.Parse(reader.Value);
							continue;
						case "defaultimapport":
							defaultImapPort = int.Parse(reader.Value);
							continue;
						case "defaultmaxaliases":
							defaultMaxAliases = int.Parse(reader.Value);
							continue;
						case "defaultmaxdomainaliases":
							defaultMaxDomainAliases = int.Parse(reader.Value);
							continue;
						case "defaultmaxdomainsize":
							defaultMaxDomainSize = int.Parse(reader.Value);
							continue;
						case "defaultmaxdomainusers":
							defaultMaxUsers = int.Parse(reader.Value);
							continue;
						case "defaultmaximusers":
							defaultMaxIMUsers = int.Parse(reader.Value);
							continue;
						case "defaultmaxlists":
							defaultMaxLists = int.Parse(reader.Value);
							continue;
						case "defaultmaxmailboxsize":
							defaultMaxMailboxSize = int.Parse(reader.Value);
							continue;
						case "defaultmaxmessagesize":
							defaultMaxMessageSize = int.Parse(reader.Value);
							continue;
						case "defaultmaxrecipients":
							defaultMaxRecipients = int.Parse(reader.Value);
							continue;
						case "defaultpopport":
							defaultPopPort = int.Parse(reader.Value);
							continue;
						case "defaultshowcontentfilteringmenu":
							defaultShowContentFilteringMenu = bool.Parse(reader.Value);
							continue;
						case "defaultshowdomainaliasmenu":
							defaultShowDomainAliasMenu = bool.Parse(reader.Value);
							continue;
						case "defaultshowimmenu":
							defaultShowIMMenu = bool.Parse(reader.Value);
							continue;
						case "defaultshowlistmenu":
							defaultShowListMenu = bool.Parse(reader.Value);
							continue;
						case "defaultshowspammenu":
							defaultShowSpamMenu = bool.Parse(reader.Value);
							continue;
						case "defaultshowstatmenu":
							defaultShowStatsMenu = bool.Parse(reader.Value);
							continue;
						case "defaultsmtpauthenticationrequired":
							defaultSmtpAuthenticationRequired = bool.Parse(reader.Value);
							continue;
						case "defaultsmtpport":
							defaultSmtpPort = int.Parse(reader.Value);
							continue;
					}
				}
			}//End while Read
		}

		//Section for loading the /mailconfig/*IPAccessList sections
		private void Load_IPAccessList(XmlTextReader reader, string tag, ArrayList accessList)
		{
			// Two layouts are accepted. The first, which Save writes, has many WhiteList or
			// BlackList child elements, each holding one address. The second has a single address
			// element plus a type element, applied once at the end.
			string s_elementname = "";
			string addr = "";
			string tempType = "";
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == tag.ToLower())
					break;
				if (reader.NodeType == XmlNodeType.Element)
					s_elementname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						// A break here leaves only the switch, not the read loop.
						case "address":
							addr = reader.Value;
							break;
						case "type":
							tempType = reader.Value.ToUpper();
							break;
						// Child-element entries are added as they are read, so one section can
						// hold any number of them.
						case "whitelist":
							accessList.Add(new IPAccess(reader.Value, IPAccessType.WhiteList));
							break;
						case "blacklist":
							accessList.Add(new IPAccess(reader.Value, IPAccessType.BlackList));
							break;
					}
				}
			}
			// The address/type pair produces at most one entry, and only when the type text
			// uppercases to WHITELIST or BLACKLIST. Example: an address with type "blacklist"
			// becomes a BlackList entry, while type "deny" adds nothing.
			if (addr.Length > 0)
				if (tempType == "WHITELIST")
					accessList.Add(new IPAccess(addr, IPAccessType.WhiteList));
				else if (tempType == "BLACKLIST")
					accessList.Add(new IPAccess(addr, IPAccessType.BlackList));
		}

		//Section for loading the /mailconfig/SmtpAuthBypassList section
		private void Load_SmtpAuthBypassList(XmlTextReader reader, ArrayList tempSmtpAuthBypassList)
		{
			// Each section holds one address. If several appear, the last one wins. The value is
			// added even when the section has no address, in which case it is an empty string.
			string s_elementname = "";
			string address = "";
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "smtpauthbypasslist")
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
					s_elementname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "address":
							address = reader.Value;
							continue;
					}
				}
			} //End while Read
			tempSmtpAuthBypassList.Add(address);
		}

		//Section for loading the /mailconfig/SpamChecks section
		private void Load_SpamChecks(XmlTextReader reader)
		{
			// A single pass reads scalar options from Text nodes and delegates the three level
			// actions to ContentFilterAction2 when their start elements are seen.
			string s_elementname = "";
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					if (reader.Name.ToLower() == "spamchecks" || reader.Name.ToLower() == "spamoptions")
						return;
				if (reader.NodeType == XmlNodeType.Element)
				{
					s_elementname = reader.Name;

					//Have to load content filter actions here to maintain xml reader position
					switch(s_elementname.ToLower())
					{
						// The reader itself is handed over, so the action loader reads that
						// element's content from the current position.
						case "spamlevellowaction":
							spamLevelLowAction = ContentFilterAction2.LoadFromXml(reader, "spamlevellowaction");
							break;
						case "spamlevelmedaction":
							spamLevelMedAction = ContentFilterAction2.LoadFromXml(reader, "spamlevelmedaction");
							break;
						case "spamlevelhighaction":
							spamLevelHighAction = ContentFilterAction2.LoadFromXml(reader, "spamlevelhighaction");
							break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						// Three spellings are accepted. Save writes "ReverseDNSEnabled", which
						// lowercases to the third.
						case "reversedns":
						case "enablereversedns":
						case "reversednsenabled":
							spamCheckReverseDnsEnabled = bool.Parse(reader.Value);
							continue;
						case "reversednsweight":
							spamCheckReverseDnsWeight = int.Parse(reader.Value);
							continue;
						case "bayesianfilteringenabled":
							spamCheckBayesianFilteringEnabled = bool.Parse(reader.Value);
							continue;
						case "bayesianfilteringweight":
							spamCheckBayesianFilteringWeight = int.Parse(reader.Value);
							continue;
						case "allowdomainoverride":
							spamCheckAllowDomainOverride = bool.Parse(reader.Value);
							continue;
						case "allowuseroverride":
							spamCheckAllowUserOverride = bool.Parse(reader.Value);
							continue;
						case "spamlevellowweight":
							spamLevelLowWeight = int.Parse(reader.Value);
							continue;
						case "spamlevelmedweight":
							spamLevelMedWeight = int.Parse(reader.Value);
							continue;
						case "spamlevelhighweight":
							spamLevelHighWeight = int.Parse(reader.Value);
							continue;
						case "spammaxmbforbayesianstats":
							spamMaxMBForBayesianStats = int.Parse(reader.Value);
							continue;
						case "spamprocessbayesianstatsthreshold":
							spamProcessBayesianStatsThreshold = int.Parse(reader.Value);
							continue;
						case "spfenabled":
							spfSettings.enabled = bool.Parse(reader.Value);
							continue;
						case "spffailweight":
							spfSettings.wtFail = int.Parse(reader.Value);
							continue;
						case "spfsoftfailweight":
							spfSettings.wtSoftFail = int.Parse(reader.Value);
							continue;
						case "spfneutralweight":
							spfSettings.wtNeutral = int.Parse(reader.Value);
							continue;
						case "spfnoneweight":
							spfSettings.wtNone = int.Parse(reader.Value);
							continue;
						case "spfnorecordweight":
							spfSettings.wtNoRecord = int.Parse(reader.Value);
							continue;
						case "spfpassweight":
							spfSettings.wtPass = int.Parse(reader.Value);
							// The pass weight is always stored as zero or negative. Example: 5
							// becomes -5, while -5 and 0 stay as they are. Save applies the same
							// rule before writing.
							if (spfSettings.wtPass > 0)
								spfSettings.wtPass = spfSettings.wtPass * -1;
							continue;
						case "spfpermerrorweight":
							spfSettings.wtPermError = int.Parse(reader.Value);
							continue;
						case "spftemperrorweight":
							spfSettings.wtTempError = int.Parse(reader.Value);
							continue;
					}
				}
			} //End while Read
		}

		/// <summary>
		/// Reads one kill list item per section, passing the comparison type text as read. If an
		/// element is missing, its string is empty and the item is still added.
		/// </summary>
		private void Load_KillList(XmlTextReader reader, ArrayList newKillList)
		{
			string s_elementname = "";
			string comparisonType = "";
			string compareStr = "";
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "killlist")
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					s_elementname = reader.Name;
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "comparisontype":
							comparisonType = reader.Value;
							continue;
						case "comparestr":
							compareStr = reader.Value;
							continue;
					}
				}
			} //End while Read
			newKillList.Add(new KillListItem(compareStr, comparisonType));
		}

		/// <summary>
		/// Reads one domain per section and adds it even when empty. Load passes the collected list
		/// to forwardBlackList.Set.
		/// </summary>
		private void Load_ForwardBlackList(XmlTextReader reader, ArrayList newForwardBlackList)
		{
			string s_elementname = "";
			string tempDomain = "";
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "forwardblacklist")
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					s_elementname = reader.Name;
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "domainname":
							tempDomain = reader.Value;
							continue;
					}
				}
			} //End while Read
			newForwardBlackList.Add(tempDomain);
		}

		//Section for loading the /mailconfig/SpamIP4rLookupSettings/Items section
		private void Load_SpamIp4rLookups(XmlTextReader reader, ArrayList tempList)
		{
			string s_elementname = "";
			// Each section starts from an enabled lookup with weight 10, so a section without
			// weight or enabled elements gets those values.
			Ip4rLookup tempSpamIp4rLookup = new Ip4rLookup("", "", "");
			tempSpamIp4rLookup.enabled = true;
			tempSpamIp4rLookup.weight = 10;
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "spamip4rlookups")
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element)
					s_elementname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "name":
							tempSpamIp4rLookup.name = reader.Value;
							continue;
						case "domainlookup":
							tempSpamIp4rLookup.lookupDomain = reader.Value;
							continue;
						case "description":
							tempSpamIp4rLookup.description = reader.Value;
							continue;
						case "weight":
							tempSpamIp4rLookup.weight = int.Parse(reader.Value);
							continue;
						case "enabled":
							tempSpamIp4rLookup.enabled = bool.Parse(reader.Value);
							continue;
					}
				}
			} //End while Read
			// A section without a name is dropped.
			if (tempSpamIp4rLookup.name.Length > 0)
				tempList.Add(tempSpamIp4rLookup);
		}

		//Section for loading the /mailconfig/Smarthost/Servers/Server section
		private void Load_SmarthostServers(XmlTextReader reader, Smarthost tempSmarthost, ArrayList tempSmarthostServerList)
		{
			// Reads one address per section and adds it both to the smarthost being built and to
			// the string list Save writes back. Empty addresses are added too.
			string s_elementname = "";
			string address = "";
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "smarthostservers")
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element)
					s_elementname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "address":
							address = reader.Value;
							continue;
					}
				}
			} //End while Read
			tempSmarthost.AddAddress(address);
			tempSmarthostServerList.Add(address);
		}

		//Section for loading the /mailconfig/EmailWhitelist/Whitelist section
		private void LoadSection_WhiteList(XmlTextReader reader)
		{
			// The address, domain and ip elements all go, trimmed, into one list. Blank values are
			// skipped, and SetList replaces the whitelist contents with the result.
			ArrayList whiteListArr = new ArrayList();
			string s_elementname = "";
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "whitelist")
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element)
					s_elementname = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "address":
							if (reader.Value.Trim().Length > 0)
								whiteListArr.Add(reader.Value.Trim());
							continue;
						case "domain":
							if (reader.Value.Trim().Length > 0)
								whiteListArr.Add(reader.Value.Trim());
							continue;
						case "ip":
							if (reader.Value.Trim().Length > 0)
								whiteListArr.Add(reader.Value.Trim());
							continue;
					}
				}
			} //End while Read
			emailWhitelist.SetList(whiteListArr);
		}

		//Set the activation with the license object and see if activation matches
		public string Activation
		{
			// Assigning recomputes activation state from licenseKey and the activation text, so
			// licenseKey must already hold its new value. Reading just returns the stored text.
			get{ return activation;}
			set
			{
				activation = value;
				try
				{
					// These two keys bypass activation and give a fixed limit of 1 domain and 10
					// users.
					if (licenseKey == "FREE-LICENSE-KEY-PLACEHOLDER-1" || licenseKey == "FREE-LICENSE-KEY-PLACEHOLDER-2")
					{ 
						maxDomains = 1;
						maxUsers = 10;
						isActivated = true;
						return;
					}

					License l = new License(activation);
					bool versionMatch = true;
					try
					{
						string versioning = Assembly.GetExecutingAssembly().GetName(false).Version.ToString();
						versionMatch = versioning.Split('.')[0] == l.MasterVersion;
					}
					catch
					{ versionMatch = true; } //we can't find the version, so can't check for mismatch

					// All four must hold for activation: same key, the ZALLALIO product, this
					// machine's name (compared without case) and a matching major version.
					// Otherwise the limits keep their previous values and only isActivated turns
					// false.
					if (l.LicenseKey != licenseKey || l.MasterProductName.ToUpper(System.Globalization.CultureInfo.InvariantCulture) != "ZALLALIO" || l.MachineName.ToUpper(System.Globalization.CultureInfo.InvariantCulture) != Environment.MachineName.ToUpper(System.Globalization.CultureInfo.InvariantCulture) || !versionMatch)
						isActivated = false;
					else
					{
						maxDomains = l.SiteLicenses;
						maxUsers = l.UserLicenses;
						isActivated = true;
					}
				}
				catch
				{
					isActivated = false;
				}			
			}
		}

		//Get encapsulation for spam checking
		public SpamCheck[] SpamChecks
		{
			// Built on first read after each Load and then returned from the cache. The order is
			// reverse DNS, Bayesian filtering, SPF, then every Ip4rLookup. Only checks whose flag
			// is on are included, so each fixed entry is created already enabled.
			get
			{
				if (spamChecks == null)
				{
					ArrayList tempSpamChecks = new ArrayList();

					SpamCheck spamCheckItem;
					// * Reverse DNS Lookups *
					if (spamCheckReverseDnsEnabled)
					{
						spamCheckItem = new SpamCheck("Reverse Dns Lookup", "Checks to make sure that a reverse DNS entry exists for the senders IP address.");
						spamCheckItem.enabled = spamCheckReverseDnsEnabled;
						spamCheckItem.weight = spamCheckReverseDnsWeight;
						tempSpamChecks.Add(spamCheckItem);
					}

					// * Bayesian Filtering *
					if (spamCheckBayesianFilteringEnabled)
					{
						spamCheckItem = new SpamCheck("Bayesian Filtering", "Checks to make sure that a reverse DNS entry exists for the senders IP address.");
						spamCheckItem.enabled = spamCheckBayesianFilteringEnabled;
						spamCheckItem.weight = spamCheckBayesianFilteringWeight;
						tempSpamChecks.Add(spamCheckItem);
					}

					//* SPF *
					if (spfSettings.enabled)
					{
						// The SPF entry carries weight 0. Per-result SPF weights live in
						// spfSettings.
						spamCheckItem = new SpamCheck("_SPF", "Verifies the sender is sending the message from a trusted server");
						spamCheckItem.enabled = true;
						spamCheckItem.weight = 0;
						tempSpamChecks.Add(spamCheckItem);
					}

					// Ip4rLookup entries go into the same array, and ToArray with
					// typeof(SpamCheck) requires each of them to be a SpamCheck. Disabled lookups
					// are included with their own enabled flag.
					foreach(Ip4rLookup lookup in spamIp4rLookups)
						tempSpamChecks.Add(lookup);

					spamChecks = (SpamCheck[])tempSpamChecks.ToArray(typeof(SpamCheck));
				}
				return spamChecks;
			}
		}

		//Log level setter so properties are saved in XXXConfig classes
		public int LogLevel
		{
			// Backs the private logLevel field, which Load_MailConfig reads from and Save writes
			// to the "logLevel" element.
			get{ return logLevel;}
			set{ logLevel = value;}
		}


		//Get IP list for My IP Addresses box from the registry and DNS
		public IPAddress[] LocalIpList
		{
			// Reloads when the cache is empty or the clock hour differs from the last load.
			// Example: a load at 09:59 followed by a read at 10:00 reloads, but a read at 09:05 on
			// a later day does not. A clone is returned so callers cannot change the cache.
			get
			{
				if (ipArr.Length == 0 || hourOfLastIPLoad != DateTime.Now.Hour)
				{
					hourOfLastIPLoad = DateTime.Now.Hour;
					ipArr = GetIPs();
				}

				return (IPAddress[])ipArr.Clone();
			}
		}

		//Get local IP list to string array
		public string[] LocalIPStrArr
		{
			get
			{
				// The string cache is rebuilt only when the address count changes. A new address
				// list of the same length keeps the earlier strings.
				IPAddress[] addrArray = LocalIpList;

				if (localIPStrArr.Length != addrArray.Length)
				{
					string[] ipStrArr = new string[addrArray.Length];

					for (int i=0; i < ipStrArr.Length; i++)
						ipStrArr[i] = addrArray[i].ToString();

					localIPStrArr = ipStrArr;
				}

				return (string[])localIPStrArr.Clone();
			}
		}

		//Get list of IP addresses from DNS and registry
		private IPAddress[] GetIPs()
		{
			// Loopback comes first, then the DNS addresses, then the registry addresses.
			// ArrayList.Contains uses IPAddress equality, so an address found by both sources
			// appears once. Because loopback is always present, the result is never empty.
			ArrayList ips = new ArrayList();	

			IPAddress[] arrDNS = GetIPsFromDns();
			IPAddress[] arrReg = GetIPsFromRegistry();

			ips.Add(IPAddress.Parse("127.0.0.1"));

			for (int i=0; i < arrDNS.Length; i++)
				if (!ips.Contains(arrDNS[i]))
					ips.Add(arrDNS[i]);

			for (int i=0; i < arrReg.Length; i++)
				if (!ips.Contains(arrReg[i]))
					ips.Add(arrReg[i]);

			return (IPAddress[])ips.ToArray(typeof(IPAddress));
		}

		/// <summary>
		/// Resolves this host's own name. Any failure yields an empty array, so the result falls
		/// back to loopback and registry addresses.
		/// </summary>
		private IPAddress[] GetIPsFromDns()
		{
			IPAddress[] retVal = new IPAddress[0];

			try 
			{
				string sHostName = Dns.GetHostName();
				IPHostEntry hostEntry = Dns.GetHostByName(sHostName);
				
				retVal = hostEntry.AddressList;
			} 
			catch
			{
			}

			return retVal;
		}

		private IPAddress[] GetIPsFromRegistry()
		{
			ArrayList IPList = new ArrayList();
			try 
			{
				string networkCardsPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkCards";
				string	tcpIpParmsPath = @"SYSTEM\CurrentControlSet\Services\";

				Microsoft.Win32.RegistryKey LocalMachine = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey root = LocalMachine.OpenSubKey(networkCardsPath);
				// Without the NetworkCards key, the registry contributes no addresses.
				if (root == null) return new IPAddress[0];

				string[] serviceId_Names = root.GetSubKeyNames();
				root.Close();

				foreach(string serviceIdItem in serviceId_Names)
				{
					string nwCardPath = networkCardsPath + @"\" + serviceIdItem;

					Microsoft.Win32.RegistryKey nwCard = LocalMachine.OpenSubKey(nwCardPath);
					// A missing card key returns an empty array, discarding addresses already
					// found for earlier cards.
					if (nwCard == null) return new IPAddress[0];

					string serviceName = (string)nwCard.GetValue("ServiceName");
					string cardDesc	   = (string)nwCard.GetValue("Description");

					string tcpIpParmsCardPath = tcpIpParmsPath + serviceName + @"\Parameters\Tcpip";

					Microsoft.Win32.RegistryKey tcpIpParmsCard = LocalMachine.OpenSubKey(tcpIpParmsCardPath);
					if (tcpIpParmsCard != null) 
					{
						string[] IpAddrs = (string[])tcpIpParmsCard.GetValue("IPAddress");

						foreach (string addrItem in IpAddrs)
						{
							string address = addrItem.Trim();

							if (address != "0.0.0.0" && address != "127.0.0.1")
								IPList.Add(IPAddress.Parse(address));
						}

						tcpIpParmsCard.Close();
					}

				}	

				LocalMachine.Close();
			} 
			catch
			{
			}

			// Reached after an exception too, so an unparsable address or a missing value returns
			// the addresses gathered before it.
			return (IPAddress[])IPList.ToArray(typeof(IPAddress));
		}

		//Set and Get encapsulation for dns1, resolvedDns1, and dns1Lookup
		public string ResolvedDns1
		{
			// The getter resolves lazily, trying dns1, then dns2, then the first server WMI
			// reports. That WMI step also overwrites resolvedDns2 with the second reported server.
			// The setter stores the new dns1 and always re-resolves through the same chain.
			get
			{
				if (resolvedDns1.Length == 0)
				{
					if (dns1.Length > 0)
						resolvedDns1 = ResolveDns(dns1);
					if (resolvedDns1.Length == 0) //resolve backup
						resolvedDns1 = ResolveDns(dns2);
					if (resolvedDns1.Length == 0)
					{
						string[] addrArray = WMI.GetDns();
						if (addrArray.Length > 0)
							resolvedDns1 = ResolveDns(addrArray[0]);
						if (addrArray.Length > 1)
							resolvedDns2 = ResolveDns(addrArray[1]);
					}
				}
				return resolvedDns1;
			}
			set
			{
				dns1 = value;
				resolvedDns1 = ResolveDns(dns1);
				if (resolvedDns1.Length == 0) //resolve backup
					resolvedDns1 = ResolveDns(dns2);
				if (resolvedDns1.Length == 0)
				{
					string[] addrArray = WMI.GetDns();
					if (addrArray.Length > 0)
						resolvedDns1 = ResolveDns(addrArray[0]);
					if (addrArray.Length > 1)
						resolvedDns2 = ResolveDns(addrArray[1]);
				}
			}
		}

		//Set and Get encapsulation for dns2, resolvedDns2, and dns2Lookup
		public string ResolvedDns2
		{
			// The getter and setter follow ResolvedDns1's pattern: dns2 first, then the second
			// server WMI reports. The first WMI server is never used here.
			get
			{
				if (resolvedDns2.Length == 0)
				{
					resolvedDns2 = ResolveDns(dns2);
					if (resolvedDns2.Length == 0)
					{
						string[] addrArray = WMI.GetDns();
						if (addrArray.Length > 1)
							resolvedDns2 = ResolveDns(addrArray[1]);
					}
				}
				return resolvedDns2;
			}
			set
			{
				dns2 = value;
				resolvedDns2 = ResolveDns(dns2);
				if (resolvedDns2.Length == 0)
				{
					string[] addrArray = WMI.GetDns();
					if (addrArray.Length > 1)
						resolvedDns2 = ResolveDns(addrArray[1]);
				}
			}
		}

		/// <summary>
		/// Returns the first resolved address as text. An empty name, a failed lookup or an empty
		/// address list all give "", which the properties treat as unresolved.
		/// </summary>
		private string ResolveDns(string dns)
		{
			if (dns.Length == 0)
				return "";

			try 
			{
				IPHostEntry entry = Dns.Resolve(dns);
				if (entry.AddressList.Length > 0)
					return entry.AddressList[0].ToString();
			}
			catch
			{}

			return "";
		}

		//Save the /mailconfig/**ALL** sections
		public void Save()
		{
			// Set before writing so the new file records False and later Loads stop seeding the
			// first-start defaults. It stays false even if the write below throws.
			firstStartUp = false;	//No Longer the first start up
			string path = Path.Combine(DataManager.mailRootPath, "mailConfig.xml");
			// The XML goes to the temporary path first. DataManager.CommitTempFile, given the
			// temporary, backup and final paths, then puts it in place.
			string tempPath = Path.Combine(DataManager.mailRootPath, "mailConfig_temp.xml");
			string backupPath = Path.Combine(DataManager.mailRootPath, "mailConfig_bak.xml");
			XmlTextWriter writer = null;

			lock(mailConfigLockObj)
			{
				try
				{
					#region Save Variables In Xml
					//Encrypt the sysadmin variable
					try
					{
						// If encoding fails, the previous encrypted text is written.
						sysAdminPasswordEncrypted = CryptographyHelper.EncodeToBase64(0, passwordKey, sysAdminPassword);
					}
					catch
					{ }

					writer = new XmlTextWriter(tempPath, System.Text.Encoding.UTF8);
					writer.Formatting = Formatting.Indented;
					writer.WriteStartDocument();
					writer.WriteStartElement("MailConfigDataSet");
					writer.WriteStartElement("MailConfig");

					writer.WriteComment(" ** Licensing ************************************ ");
					// Element names are written in mixed case, and Load_MailConfig matches them in
					// lower case. For example, "imapCommandIdleTimeOut" and "popThreads" must keep
					// matching the lowercase case labels there.
					writer.WriteElementString("licenseKey", licenseKey);
					writer.WriteElementString("activation", activation);

					writer.WriteComment(" ** System Admin ********************************* ");
					writer.WriteComment(" ** To reset admin password, delete these items ** ");
					writer.WriteComment(" ** and then restart the ZallaLio Service.   ** ");
					writer.WriteComment(" ************************************************* ");
					writer.WriteElementString("sysAdminUserName", sysAdminUserName);
					writer.WriteElementString("sysAdminPassword", sysAdminPasswordEncrypted);
					writer.WriteComment(" ************************************************* ");

					writer.WriteElementString("allowSkinSettingForDomains", allowSkinSettingForDomains.ToString());
					writer.WriteElementString("allowSystemResponsesToCatchallMessages", allowSystemResponsesToCatchallMessages.ToString());
					writer.WriteElementString("autoResponseRestrictionLevel", arRestrictionLevel.ToString());
					writer.WriteElementString("autoSpamNotificationAddress", autoSpamNotificationAddress);
					writer.WriteElementString("autoSpamNotificationCountThreshold", autoSpamNotificationCountThreshold.ToString());
					writer.WriteElementString("autoSpamNotificationEnabled", autoSpamNotificationEnabled.ToString());
					writer.WriteElementString("autoSpamNotificationMonitorTimeInMinutes", autoSpamNotificationMonitorTimeInMinutes.ToString());
					writer.WriteElementString("badSenderMaxBadSessions", badSenderMaxBadSessions.ToString());
					writer.WriteElementString("badSenderTempBlockPeriod", badSenderTempBlockPeriod.ToString());
					writer.WriteElementString("badSenderTempWatchPeriod", badSenderTempWatchPeriod.ToString());
					writer.WriteElementString("contentFilterBounceRestrictionLevel", cfBounceRestrictionLevel.ToString());
					writer.WriteElementString("defaultSkin", defaultSkin);
					writer.WriteElementString("deliveryCommandTimeout", deliveryCommandTimeout.ToString());
					writer.WriteElementString("deliveryLogLevel", deliveryLogLevel.ToString());
					writer.WriteElementString("dns1", dns1);
					writer.WriteElementString("dns2", dns2);
					writer.WriteElementString("dnsLookupType", dnsLookupType.ToString());
					writer.WriteElementString("doubleBounceOption", doubleBounceOption.ToString());
					writer.WriteElementString("enableAsSmarthost", enableAsSmarthost.ToString());
					writer.WriteElementString("firstStartUp", firstStartUp.ToString());
					writer.WriteElementString("hostName", hostName);
					writer.WriteElementString("imapCommandIdleTimeOut", imapCommandIdleTimeout.ToString());
					writer.WriteElementString("imapHelloMessage", imapHelloMessage);
					writer.WriteElementString("imapLogLevel", imapLogLevel.ToString());
					writer.WriteElementString("imapMaxBadCommands", imapMaxBadCommands.ToString());
					writer.WriteElementString("imapSessionIdleTimeOut", imapSessionIdleTimeout.ToString());
					writer.WriteElementString("imapTemporaryBlockConnectionThreshold", imapTempBlockConnectionThreshold.ToString());
					writer.WriteElementString("imapTemporaryBlockPeriod", imapTempBlockPeriod.ToString());
					writer.WriteElementString("imapTemporaryBlockWatchPeriod", imapTempBlockWatchPeriod.ToString());
					writer.WriteElementString("logCleaningInterval", logCleaningInterval.ToString());
					writer.WriteElementString("logLevel", logLevel.ToString());
					writer.WriteElementString("logPath", logPath);
					writer.WriteElementString("mailboxCacheTimeout", mailboxCacheTimeout.ToString());
					writer.WriteElementString("maxMessageSizeInMB", maxMessageSizeInMB.ToString());
					writer.WriteElementString("maxRelayThreads", maxRelayThreads.ToString());
					writer.WriteElementString("messageCacheTimeout", messageCacheTimeout.ToString());
					writer.WriteElementString("popCommandIdleTimeOut", popCommandIdleTimeout.ToString());
					writer.WriteElementString("popHelloMessage", popHelloMessage);
					writer.WriteElementString("popLogLevel", popLogLevel.ToString());
					writer.WriteElementString("popMaxBadCommands", popMaxBadCommands.ToString());
					writer.WriteElementString("popSessionIdleTimeOut", popSessionIdleTimeout.ToString());
					writer.WriteElementString("popTemporaryBlockConnectionThreshold", popTempBlockConnectionThreshold.ToString());
					writer.WriteElementString("popTemporaryBlockPeriod", popTempBlockPeriod.ToString());
					writer.WriteElementString("popTemporaryBlockWatchPeriod", popTempBlockWatchPeriod.ToString());
					writer.WriteElementString("popThreads", maxPopThreads.ToString());
					writer.WriteElementString("postMasterMailbox", postMasterMailbox);
					writer.WriteElementString("relay", relay.ToString());
					writer.WriteElementString("relayGateway", relayGateway);
					writer.WriteElementString("relayInterval", relayInterval.ToString());
					writer.WriteElementString("relayOption", relayOption.ToString());
					writer.WriteElementString("relayRetryWait1", relayRetryWait1.ToString());
					writer.WriteElementString("relayRetryWait2", relayRetryWait2.ToString());
					writer.WriteElementString("relayRetryWait3", relayRetryWait3.ToString());
					writer.WriteElementString("relayRetryWait4", relayRetryWait4.ToString());
					writer.WriteElementString("relayToGatewayOnRetry", relayToGatewayOnRetry.ToString());
					writer.WriteElementString("rootMailPath", rootMailPath);
					writer.WriteElementString("runExecutableOnSpoolMessages", runExecutableOnSpoolMessages.ToString());
					writer.WriteElementString("runImap", runImap.ToString());
					writer.WriteElementString("runPop", runPop.ToString());
					writer.WriteElementString("runSmtp", runSmtp.ToString());
					writer.WriteElementString("runSpool", runSpool.ToString());
					writer.WriteElementString("sideBarHelpEnabled", sideBarHelpEnabled.ToString());
					writer.WriteElementString("skipIntraDomainSpamFiltering", skipIntraDomainSpamFiltering.ToString());
					writer.WriteElementString("smtpAuthBypassRelay", smtpAuthBypassRelay.ToString());
					writer.WriteElementString("smtpCommandIdleTimeOut", smtpCommandIdleTimeout.ToString());
					writer.WriteElementString("smtpEnableExpn", smtpEnableExpn.ToString());
					writer.WriteElementString("smtpEnableVrfy", smtpEnableVrfy.ToString());
					writer.WriteElementString("smtpHelloMessage", smtpHelloMessage);
					writer.WriteElementString("smtpLogLevel", smtpLogLevel.ToString());
					writer.WriteElementString("smtpMaxBadCommands", smtpMaxBadCommands.ToString());
					writer.WriteElementString("smtpMaxHopCount", smtpMaxHopCount.ToString());
					writer.WriteElementString("smtpSessionIdleTimeOut", smtpSessionIdleTimeout.ToString());
					writer.WriteElementString("smtpTemporaryBlockConnectionThreshold", smtpTempBlockConnectionThreshold.ToString());
					writer.WriteElementString("smtpTemporaryBlockPeriod", smtpTempBlockPeriod.ToString());
					writer.WriteElementString("smtpTemporaryBlockWatchPeriod", smtpTempBlockWatchPeriod.ToString());
					writer.WriteElementString("smtpThreads", maxSmtpThreads.ToString());
					writer.WriteElementString("spamCheckTimeout", spamCheckTimeout.ToString());
					writer.WriteElementString("spoolExecutableCmdLine", spoolExecutableCmdLine);
					writer.WriteElementString("spoolExecutableTimeOut", spoolExecutableTimeOut.ToString());
					writer.WriteElementString("spoolExecutableVisible", spoolExecutableVisible.ToString());
					writer.WriteElementString("spoolPath", spoolPath);
					// Read from SpoolManager's static member, the same place Load_MailConfig
					// assigns it.
					writer.WriteElementString("spoolSubSpoolCount", SpoolManager.SubSpools.ToString());
					writer.WriteElementString("virusAction", virusAction.ToString());
					writer.WriteElementString("virusQuarentineDirectory", virusQuarentineDirectory);
					writer.WriteElementString("virusScanner", virusScanner.ToString());
					writer.WriteEndElement();

					writer.WriteStartElement("DomainDefaults");
					writer.WriteElementString("defaultAltSmtpPort", defaultAltSmtpPort.ToString());
					writer.WriteElementString("defaultImapPort", defaultImapPort.ToString());
					writer.WriteElementString("defaultMaxAliases", defaultMaxAliases.ToString());
					writer.WriteElementString("defaultMaxDomainAliases", defaultMaxDomainAliases.ToString());
					writer.WriteElementString("defaultMaxDomainSize", defaultMaxDomainSize.ToString());
					writer.WriteElementString("defaultMaxDomainUsers", defaultMaxUsers.ToString());
					writer.WriteElementString("defaultMaxIMUsers", defaultMaxIMUsers.ToString());
					writer.WriteElementString("defaultMaxLists", defaultMaxLists.ToString());
					writer.WriteElementString("defaultMaxMailboxSize", defaultMaxMailboxSize.ToString());
					writer.WriteElementString("defaultMaxMessageSize", defaultMaxMessageSize.ToString());
					writer.WriteElementString("defaultMaxRecipients", defaultMaxRecipients.ToString());
					writer.WriteElementString("defaultPopPort", defaultPopPort.ToString());
					writer.WriteElementString("defaultShowContentFilteringMenu", defaultShowContentFilteringMenu.ToString());
					writer.WriteElementString("defaultShowDomainAliasMenu", defaultShowDomainAliasMenu.ToString());
					writer.WriteElementString("defaultShowIMMenu", defaultShowIMMenu.ToString());
					writer.WriteElementString("defaultShowListMenu", defaultShowListMenu.ToString());
					writer.WriteElementString("defaultShowSpamMenu", defaultShowSpamMenu.ToString());
					writer.WriteElementString("defaultShowStatMenu", defaultShowStatsMenu.ToString());
					writer.WriteElementString("defaultSmtpAuthenticationRequired", defaultSmtpAuthenticationRequired.ToString());
					writer.WriteElementString("defaultSmtpPort", defaultSmtpPort.ToString());
					writer.WriteEndElement();

					#region WhiteList and Blacklists items
					// Each protocol is written as one section with a WhiteList or BlackList child
					// per entry, the layout Load_IPAccessList reads first.
					writer.WriteStartElement("SmtpIPAccessList");
					foreach(IPAccess accessItem in smtpIPAccessList)
					{
						if (accessItem.type == IPAccessType.WhiteList)
							writer.WriteElementString("WhiteList", accessItem.ip);
						else
							writer.WriteElementString("BlackList", accessItem.ip);
					}
					writer.WriteEndElement(); //End SmtpIPAccessList
					writer.WriteStartElement("PopIPAccessList");
					foreach(IPAccess accessItem in popIPAccessList)
					{
						if (accessItem.type == IPAccessType.WhiteList)
							writer.WriteElementString("WhiteList", accessItem.ip);
						else
							writer.WriteElementString("BlackList", accessItem.ip);
					}
					writer.WriteEndElement(); //End PopIPAccessList
					writer.WriteStartElement("ImapIPAccessList");
					foreach(IPAccess accessItem in imapIPAccessList)
					{
						if (accessItem.type == IPAccessType.WhiteList)
							writer.WriteElementString("WhiteList", accessItem.ip);
						else
							writer.WriteElementString("BlackList", accessItem.ip);
					}
					writer.WriteEndElement(); //End ImapIPAccessList

					// One wrapper element per item, matching the Load handlers that read a single
					// item per section.
					foreach (string item in smtpAuthBypassList)
					{
						writer.WriteStartElement("SmtpAuthBypassList");
						writer.WriteElementString("address", item);
						writer.WriteEndElement();
					}

					foreach (KillListItem item in killList)
					{
						writer.WriteStartElement("KillList");
						writer.WriteElementString("comparisonType", item.ComparisonType.ToString());
						writer.WriteElementString("compareStr", item.CompareStr);
						writer.WriteEndElement();
					}

					foreach (string item in forwardBlackList.Items)
					{
						writer.WriteStartElement("ForwardBlackList");
						writer.WriteElementString("domainName", item);
						writer.WriteEndElement();
					}

					foreach (string item in smarthostServers)
					{
						writer.WriteStartElement("SmarthostServers");
						writer.WriteElementString("address", item);
						writer.WriteEndElement();
					}
					#endregion

					writer.WriteStartElement("SpamOptions");
					writer.WriteElementString("AllowDomainOverride", spamCheckAllowDomainOverride.ToString());
					writer.WriteElementString("AllowUserOverride", spamCheckAllowUserOverride.ToString());
					writer.WriteElementString("BayesianFilteringEnabled", spamCheckBayesianFilteringEnabled.ToString());
					writer.WriteElementString("BayesianFilteringWeight", spamCheckBayesianFilteringWeight.ToString());
					writer.WriteElementString("ReverseDNSEnabled", spamCheckReverseDnsEnabled.ToString());
					writer.WriteElementString("ReverseDNSWeight", spamCheckReverseDnsWeight.ToString());
					writer.WriteElementString("SpamLevelLowWeight", spamLevelLowWeight.ToString());
					writer.WriteElementString("SpamLevelMedWeight", spamLevelMedWeight.ToString());
					writer.WriteElementString("SpamLevelHighWeight", spamLevelHighWeight.ToString());
					writer.WriteElementString("SpamMaxMBForBayesianStats", spamMaxMBForBayesianStats.ToString());
					writer.WriteElementString("SpamProcessBayesianStatsThreshold", spamProcessBayesianStatsThreshold.ToString());
					writer.WriteElementString("SpfEnabled", spfSettings.enabled.ToString());
					writer.WriteElementString("SpfFailWeight", spfSettings.wtFail.ToString());
					writer.WriteElementString("SpfSoftFailWeight", spfSettings.wtSoftFail.ToString());
					writer.WriteElementString("SpfNeutralWeight", spfSettings.wtNeutral.ToString());
					writer.WriteElementString("SpfNoneWeight", spfSettings.wtNone.ToString());
					writer.WriteElementString("SpfNoRecordWeight", spfSettings.wtNoRecord.ToString());
					// Also changes the live field, keeping memory and file consistent with
					// Load_SpamChecks' negative-only rule.
					if (spfSettings.wtPass > 0)
						spfSettings.wtPass = spfSettings.wtPass * -1;
					writer.WriteElementString("SpfPassWeight", spfSettings.wtPass.ToString());
					writer.WriteElementString("SpfPermErrorWeight", spfSettings.wtPermError.ToString());
					writer.WriteElementString("SpfTempErrorWeight", spfSettings.wtTempError.ToString());
					spamLevelLowAction.SaveToXml(writer, "spamLevelLowAction");
					spamLevelMedAction.SaveToXml(writer, "spamLevelMedAction");
					spamLevelHighAction.SaveToXml(writer, "spamLevelHighAction");
					writer.WriteEndElement();

					writer.WriteStartElement("AutoCleanOptions");
					writer.WriteElementString("AllowDomainOverride", autoCleanAllowDomainOverride.ToString());
					foreach (AutoCleanSetting cleanSetting in autoCleanGlobalSettings)
						cleanSetting.SaveToXml(writer, "AutoCleanOption");
					writer.WriteEndElement();

					//Sort the Ip4RLookups before we save so that it is done on a config page save and not for each lookup.
					Array.Sort(spamIp4rLookups);
					foreach(Ip4rLookup lookup in spamIp4rLookups)
					{
						writer.WriteStartElement("SpamIp4rLookups");
						writer.WriteElementString("name", lookup.name);
						writer.WriteElementString("domainLookup", lookup.lookupDomain);
						writer.WriteElementString("description", lookup.description);
						writer.WriteElementString("weight", lookup.weight.ToString());
						writer.WriteElementString("enabled", lookup.enabled.ToString());
						writer.WriteEndElement();
					}

					Save_WhiteList(writer);

					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
					// Null after a successful close, so the finally block does not close the
					// writer a second time.
					writer = null;
					#endregion
				}
				finally 
				{
					if (writer != null)
						writer.Close();
				}
					
				// Runs inside the lock only when writing succeeded. An exception above skips it
				// and leaves the previous mailConfig.xml in place.
				DataManager.CommitTempFile(tempPath, backupPath, path);
			}
			// Runs after the lock is released. Load takes the lock again, re-reads the committed
			// file and rebuilds the access managers, lookups and kill list.
			Load(); //Refresh the properties so that things take effect immediately.
		}

		/// <summary>
		/// Each AutoCleanOption start element is handed, with the reader, to
		/// AutoCleanSetting.LoadFromXml. The section's own AllowDomainOverride text sets the flag.
		/// </summary>
		private void Load_AutoCleanOptions(XmlTextReader reader)
		{
			ArrayList tempAutoCleanList = new ArrayList();
			string s_elementname = "";

			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "autocleanoptions")
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element)
				{
					s_elementname = reader.Name;
					switch (s_elementname.ToLower())
					{
						case "autocleanoption":
							tempAutoCleanList.Add(AutoCleanSetting.LoadFromXml(reader, "autocleanoption"));
							break;
					}

				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (s_elementname.ToLower())
					{
						case "allowdomainoverride":
							autoCleanAllowDomainOverride = bool.Parse(reader.Value);
							continue;
					}
				}
			}

			// Replaces the whole array. When the file has no AutoCleanOptions section, the
			// previous array stays as it is.
			autoCleanGlobalSettings = (AutoCleanSetting[])tempAutoCleanList.ToArray(typeof(AutoCleanSetting));
		}

		/// <summary>
		/// Writes e-mail addresses first, then domains, trimmed, with blank entries skipped. When
		/// both lists are empty, no WhiteList section is written, and a later Load then leaves
		/// emailWhitelist untouched.
		/// </summary>
		private void Save_WhiteList(XmlTextWriter writer)
		{
			string[] whiteListDomains = emailWhitelist.Domains;
			string[] whiteListEmails = emailWhitelist.EmailAddresses;
			if (whiteListDomains.Length > 0 || whiteListEmails.Length > 0)
			{
				writer.WriteStartElement("WhiteList");

				foreach (string email in whiteListEmails)
					if (email.Trim().Length > 0)
						writer.WriteElementString("address", email.Trim());
				foreach (string domain in whiteListDomains)
					if (domain.Trim().Length > 0)
						writer.WriteElementString("domain", domain.Trim());

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// A string that Parser.VerifyIP accepts is returned unchanged as a single-element array.
		/// Otherwise every address from DNS is returned as text, and a failed lookup gives an empty
		/// array.
		/// </summary>
		private string[] ResolveAddressToIP(string address)
		{
			if (Parser.VerifyIP(address))
				return new string[]{ address };

			string[] currAddrs = new string[0];
			try 
			{
				IPHostEntry entry = Dns.Resolve(address);
				currAddrs = new string[entry.AddressList.Length];
				for (int i=0; i < entry.AddressList.Length; i++)
				{
					currAddrs[i] = entry.AddressList[i].ToString();
				}
			} 
			catch
			{}

			return currAddrs;
		}

		/// <summary>
		/// Matches the uppercased text. Anything other than DELETE, including INFORMSENDER and
		/// unknown values, yields InformSender.
		/// </summary>
		private VirusActionOption GetVirusAction(string virusAction)
		{
			switch (virusAction.ToUpper())
			{
				case "DELETE":
					return VirusActionOption.Delete;
				case "INFORMSENDER":
					return VirusActionOption.InformSender;
				default:
					return VirusActionOption.InformSender;
			}
		}

		/// <summary>
		/// Matches the uppercased text. Unknown values yield None, like NONE itself.
		/// </summary>
		private VirusScannerType GetVirusScanner(string virusScanner)
		{
			switch (virusScanner.ToUpper())
			{
				case "NONE":
					return VirusScannerType.None;
				case "TRENDMICRO":
					return VirusScannerType.TrendMicro;
				default:
					return VirusScannerType.None;
			}
		}
	}
}
