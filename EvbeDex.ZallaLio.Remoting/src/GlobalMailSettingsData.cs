using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for global mail settings
	/// </summary>
	/// <example>
	/// Use the local IServerAPI:
	/// <code>
	/// using EvbeDex.SmarterMail.Remoting;
	///
	/// // Create the api reference
	/// IServerAPI srvApi = new IServerAPI();
	/// GlobalMailSettingsData globalMailSettings;
	/// 
	/// // Grab the settings
	/// globalMailSettings = srvApi.GetGlobalMailSettings();
	/// if(globalMailSettings != null)
	/// {
	/// 	// Report the name of the main SmarterMail folder
	/// 	GlobalMailSetting mailSetting = globalMailSettings.GetSetting(MailSettings.RootMailDirectoryGloballySpecified);
	/// 	Console.WriteLine("Domains folder is " + mailSetting.value);
	/// }
	/// </code>
	/// Use a RemoteServerAPI:
	/// <code>
	/// using EvbeDex.SmarterMail.Remoting;
	///
	/// // Create the api reference
	/// RemoteServerAPI srvApi = new RemoteServerAPI();
	/// GlobalMailSettingsData globalMailSettings;
	/// 
	/// // Authenticate first
	/// if(srvApi.Authenticate("adminname", "adminpassword") == (int)srvApi.Status.Ok)
	/// {
	///		// Grab the settings
	///		globalMailSettings = srvApi.GetGlobalMailSettings();
	///		if(globalMailSettings != null)
	///		{
	/// 		// Report the name of the main SmarterMail folder
	/// 		GlobalMailSetting mailSetting = globalMailSettings.GetSetting(MailSettings.RootMailDirectoryGloballySpecified);
	/// 		Console.WriteLine("Domains folder is " + mailSetting.value);
	///		}
	///
	///		// Always remember to close the API
	///		srvApi.Close();
	/// }
	/// </code>
	/// </example>
	[Serializable]
	public class GlobalMailSettingsData
	{
		//Strings
		public string rootMailPath = "c:\\SmarterMail\\Domains";
		/// <summary>
		/// Empty DNS entries are the field defaults, so a reader must treat "" as a value that was
		/// never set.
		/// </summary>
		public string dns1 = "";
		public string dns2 = "";

		//Bools
		public bool relay = true;
		public bool sideBarHelpEnabled = true;

		//Enums
		public AutoResponseRestrictionLevel arRestrictionLevel = AutoResponseRestrictionLevel.Enabled;
		public ContentFilterBounceRestrictionLevel cfBounceRestrictionLevel = ContentFilterBounceRestrictionLevel.Enabled;
		public RelayOptionType relayOption = RelayOptionType.LocalUsers;
		/// <summary>
		/// The four relay retry waits replace the single obsolete retry interval; each holds its
		/// own wait, 15, 30, 60 and 90 by default.
		/// </summary>
		public int relayRetryWait1 = 15;
		public int relayRetryWait2 = 30;
		public int relayRetryWait3 = 60;
		public int relayRetryWait4 = 90;

		//Strings
		public string spoolPath = "";
		public string logPath = "";
		public string hostName = "";

		//Server Settings
		public int maxSmtpThreads = 0;
		public int maxPopThreads = 0;
		public int maxImapThreads = 0;
		public int maxMessageSizeInMB = 30;
		public int smtpSessionIdleTimeout = 0;
		public int smtpCommandIdleTimeout = 0;
		public int smtpMaxBadCommands = 0;
		public int smtpMaxHopCount = 20;
		public bool smtpEnableVrfy = false;
		public bool smtpEnableExpn = false;
		public string smtpHelloMessage = "";

		public int popSessionIdleTimeout = 0;
		public int popCommandIdleTimeout = 0;
		public int popMaxBadCommands = 0;
		public string popHelloMessage = "";

		public string postMasterMailbox = "";

		public int imapSessionIdleTimeout = 0;
		public int imapCommandIdleTimeout = 0;
		public int imapMaxBadCommands = 0;
		public string imapHelloMessage = "";

		public int maxRelayThreads = 0;
		/// <summary>
		/// The relay interval default of 15000 sits far above the other timing defaults here, which
		/// are in the tens.
		/// </summary>
		public int relayInterval = 15000;
		public int deliveryCommandTimeout = 60;
		/// <summary>
		/// Minus one is the default for the gateway retry field, a value none of the other counters
		/// here use.
		/// </summary>
		public int relayToGatewayOnRetry = -1;
		public string relayGateway = "";

		/// <summary>
		/// Every log level starts at the same 1000, so changing one default does not change the
		/// others.
		/// </summary>
		public int logLevel = 1000;
		public int smtpLogLevel = 1000;
		public int imapLogLevel = 1000;
		public int popLogLevel = 1000;
		public int deliveryLogLevel = 1000;
		public bool logFlushEveryLine = true;

		public int spamCheckTimeout = 2;
		public DoubleBounceOptionType doubleBounceOption = DoubleBounceOptionType.Delete;
		/// <summary>
		/// Marked obsolete with error set to true, so any code that still reads or writes this
		/// field fails to compile.
		/// </summary>
		[Obsolete("Replaced with relayRetryWait1-4", true)]
		public int timeBetweenRetriesInMinutes = 30;

		public int mailboxCacheTimeout = 10;
		public int messageCacheTimeout = 5;
		public string virusQuarentineDirectory = "";
		public VirusActionOption virusAction = VirusActionOption.InformSender;
		public VirusScannerType virusScanner = VirusScannerType.None;
		public bool runExecutableOnSpoolMessages = false;
		public string spoolExecutableCmdLine = "";
		public int spoolExecutableTimeOut = 5;
		public bool spoolExecutableVisible = false;
		public int logCleaningInterval = 0;
		public bool autoSpamNotificationEnabled = false;
		public int autoSpamNotificationCountThreshold = 0;
		public int autoSpamNotificationMonitorTimeInMinutes = 0;
		public string autoSpamNotificationAddress = "";

		public bool enableAsSmarthost = false;
		public bool smtpAuthBypassRelay = true;
		public bool allowSystemResponsesToCatchallMessages = false;

		public bool skipIntraDomainSpamFiltering = true;

		/// <summary>
		/// Starts as an empty array rather than null, so callers can enumerate it without a null
		/// check.
		/// </summary>
		public string[] smtpAuthBypassList = new string[0];

		//The following settings are the default settings for new domains
		public bool defaultSmtpAuthenticationRequired = false;
		/// <summary>
		/// Settings from here on are the defaults given to newly created domains, and most of them
		/// mirror fields in DomainSettingsData.
		/// </summary>
		public int defaultImapPort = 143;
		public string defaultIp = "";
		public int defaultSmtpPort = 25;
		public int defaultAltSmtpPort = 0;
		public int defaultPopPort = 110;
		public int defaultMaxRecipients = 0;
		public int defaultMaxMessageSize = 0;
		public int defaultMaxMailboxSize = 0;
		public int defaultMaxDomainUsers = 0;
		public int defaultMaxDomainSize = 0;
		public int defaultMaxAliases = 0;
		public int defaultMaxDomainAliases = 0;
		public int defaultMaxLists = 0;
		public int defaultMaxIMUsers = 0;
		public bool defaultShowDomainAliasMenu = true;
		public bool defaultShowSpamMenu = true;
		public bool defaultShowContentFilteringMenu = true;
		public bool defaultShowStatsMenu = true;
		public bool defaultShowListMenu = false;
		public bool defaultShowIMMenu = false;
		/// <summary>
		/// These two fields repeat SkinSettingsData, so both copies need the same defaults.
		/// </summary>
		public string defaultSkin = "Default";
		public bool allowSkinSettingForDomains = false;

		#region Spam Settings

		//Reverse DNS
		public bool spamCheckReverseDnsEnabled = true;
		public int spamCheckReverseDnsWeight = 4;

		//Spam Checking
		public bool spamCheckBayesianFilteringEnabled = true;
		public int spamCheckBayesianFilteringWeight = 4;
		public SPF_SettingsData spfSettings = new SPF_SettingsData();
		/// <summary>
		/// Marked obsolete with error set to true; any reference to it is a compile error.
		/// </summary>
		[Obsolete("Verify Sender is no longer a supported option due to its ineffectiveness", true)]
		public bool spamCheckVerifySenderEnabled = false;
		public bool spamCheckAllowDomainOverride = true;
		public bool spamCheckAllowUserOverride = true;

		//Spam Level Settings
		public int spamLevelLowWeight = 10;
		public int spamLevelMedWeight = 20;
		public int spamLevelHighWeight = 30;
		/// <summary>
		/// Each spam level holds its own action instance, so changing one level's action leaves the
		/// others as they were.
		/// </summary>
		public ContentFilterAction2 spamLevelLowAction = new ContentFilterAction2("None", "");
		public ContentFilterAction2 spamLevelMedAction = new ContentFilterAction2("None", "");
		public ContentFilterAction2 spamLevelHighAction = new ContentFilterAction2("None", "");

		//Bayesian Spam Filtering
		public int spamMaxMBForBayesianStats = 10;
		public int spamProcessBayesianStatsThreshold = 3000;

		#endregion

		public bool autoCleanAllowDomainOverride = true;
		/// <summary>
		/// An empty array by default, never null, so an instance built with defaults can be
		/// enumerated at once.
		/// </summary>
		public AutoCleanSetting[] autoCleanGlobalSettings = new AutoCleanSetting[] { };
	}
}
