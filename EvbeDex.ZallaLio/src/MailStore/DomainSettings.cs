using System.Management;
using System.Data.SqlClient;
using EvbeDex.Licensing;
using EvbeDex.ZallaLio.SPF;
namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Used for all domain settings.
	/// </summary>
	public class DomainSettings
	{
		#region Static Variables

		/// <summary>
		/// One shared instance, not a copy per use; all its fields are public and writable, so a
		/// change made through this reference is seen by every caller that reads it.
		/// </summary>
		public static DomainSettings defaultSettings = new DomainSettings();

		#endregion

		#region Member Variables

        public bool isEnabled;									// Domain is enabled
        public int maxMailboxSize;				// Max number of bytes for personal mailboxes
        public int maxMessages;					// Max number of messages across all personal mailboxes
        public int maxSize;						// Max number of bytes across all personal mailboxes
        public int maxMessageSize;				// Max size of a message
        public int maxRecipients;				// Max number of recipients for mailings
        public int maxDomainAliases;			// Max number of domain aliases
        public bool showSpamMenu;				// Whether or not to show the spam menu
        public bool showContentFilteringMenu;	// Whether or not to show the content filtering menu
        public bool showStatMenu;				// Whether or not to show the stats menu
        public bool showDomainAliasMenu;		// Whether or not to show the domain alias menu
        public bool showListMenu;				// Whether or not to show the list menu
        public bool showIMMenu;					// Whether or not to show the IM menu
        public int maxIMUsers;					// Max number of IM users
        public string serverIP;					// Server's IP address
        public int smtpPort;					// Default 25
        public int altSmtpPort;					// Default 0 (alt disabled)
        public int popPort;						// Default 110
        public int imapPort;					// Default 143
        public string mainDomainAdmin;			// Main domain admin
        public string catchAll;					// Catch All address
        public string listCommandAddress;		// List command alias
        public EmailWhitelist emailWhitelist;	// Email white list
        public ContentFilter[] contentFilters;	// Individual Content Filters
		public ContentFilterGroup[] contentFilterGroups;	// Content filter groups
        public SpamFilter[] spamFilters;		// Spam filters
        public EvbeDex.ZallaLio.CustomVariable[] customVars;	// Custom variables
        public bool bypassForwardBlackList;		// Bypass SMTP forward blacklist
        public bool spamCheckOverrideActive;	// Per-Domain Spam Check Override is on
        public int spamLevelLowWeight; // Low Spam Level
        public int spamLevelMedWeight; // Medium Spam Level
        public int spamLevelHighWeight;	// High Spam Level
		public int spamCheckBayesianFilteringWeight;
		public int spamCheckReverseDNSWeight;
		public SPF_Settings spfSettings;
		public EvbeDex.ZallaLio.MailStore.ContentFilterAction2 spamLevelLowAction;
		public EvbeDex.ZallaLio.MailStore.ContentFilterAction2 spamLevelMedAction;
		public EvbeDex.ZallaLio.MailStore.ContentFilterAction2 spamLevelHighAction;
		public bool autoCleanAllowUserOverride;	// User overridability setting
		public bool autoCleanOverrideActive;	// Per-Domain Spam Dump Override is on
		public AutoCleanSetting[] autoCleanDomainSettings;	// Auto-cleaning settings
		public bool isSmtpAuthRequired;			// Require SMTP Authentication
		public int maxUsers;					// Max number of users
		public int maxAliases;					// Max number of aliases
		public int maxLists;					// Max number of lists

		#endregion

		#region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
		public DomainSettings()
		{
			isEnabled = true;
			// int.MaxValue acts as "no limit" for the size, message, user and alias caps;
			// maxLists, maxIMUsers and maxDomainAliases instead start at fixed finite values.
			maxMailboxSize = int.MaxValue;
			maxMessages = int.MaxValue;
			maxSize = int.MaxValue;
			maxMessageSize = int.MaxValue;
			maxRecipients = 100;
			maxDomainAliases = 10;
			showSpamMenu = true;
			showContentFilteringMenu = true;
			showStatMenu = true;
			showDomainAliasMenu = true;
			// List and IM menus start hidden, matching maxLists = 0 and maxIMUsers = 0 set below.
			showListMenu = false;
			showIMMenu = false;
			maxIMUsers = 0;
			serverIP = "";
			smtpPort = 25;
			// Zero leaves the alternate SMTP port turned off.
			altSmtpPort = 0;
			popPort = 110;
			imapPort = 143;
			mainDomainAdmin = "";
			catchAll = "";
			// This is the default list command alias; all other address fields start as empty
			// strings rather than null.
			listCommandAddress = "stserv";
			bypassForwardBlackList = false;
			spamCheckOverrideActive = false;
			// The three spam level weights rise in steps of 10 (10, 20, 30); the reverse DNS and
			// Bayesian check weights also start at 10 each.
			spamLevelLowWeight = 10;
			spamLevelMedWeight = 20;
			spamLevelHighWeight = 30;
			// Each level gets its own ContentFilterAction2 object, so changing the action for one
			// level does not change the other two.
			spamLevelLowAction = new ContentFilterAction2(false, "None", "");
			spamLevelMedAction = new ContentFilterAction2(false, "None", "");
			spamLevelHighAction = new ContentFilterAction2(false, "None", "");
			spamCheckReverseDNSWeight = 10;
			spamCheckBayesianFilteringWeight = 10;
			autoCleanAllowUserOverride = true;
			autoCleanOverrideActive = false;
			// Empty arrays rather than null, so callers can take Length or loop over these
			// collections on a new instance without a null check.
			autoCleanDomainSettings = new AutoCleanSetting[0];
			spfSettings = new SPF_Settings();
			isSmtpAuthRequired = false;
			emailWhitelist = new EmailWhitelist();
			contentFilters = new ContentFilter[0];
			contentFilterGroups = new ContentFilterGroup[0];
            spamFilters = new SpamFilter[0];
			customVars = new CustomVariable[0];
			maxUsers = int.MaxValue;
			maxAliases = int.MaxValue;
			maxLists = 0;
		}
		#endregion
	}
}
