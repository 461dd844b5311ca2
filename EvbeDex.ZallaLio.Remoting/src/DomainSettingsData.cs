/*
 * Carries one domain's limits, feature flags, ports, spam scoring and filtering lists as public
 * fields, so the whole set serializes as a single object. Every field has an initializer, so a
 * freshly built instance already holds usable defaults: zero limits, enabled domain, SMTP on 25,
 * POP on 110, IMAP on 143, and empty arrays instead of null. These port and menu defaults match
 * the default* fields of GlobalMailSettingsData.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for Domain Settings
	/// </summary>
	[Serializable]
	public class DomainSettingsData
	{
		//ints
		public int maxMailboxSize = 0;
		public int maxMessages = 0;
		public int maxMessageSize = 0;
		public int maxRecipients = 0;
		public int maxSize = 0;
		public int maxUsers = 0;
		public int maxAliases = 0;
		public int maxDomainAliases = 0;
		public int maxLists = 0;
		public int maxIMUsers = 0;

		//Bools
		public bool isEnabled = true;
		public bool requireSmtpAuthentication = false;
		public bool showDomainAliasMenu = true;
		public bool showSpamMenu = true;
		public bool showContentFilteringMenu = true;
		public bool showStatsMenu = true;
		public bool showListMenu = false;
		public bool showIMMenu = false;
		public bool bypassForwardBlackList = false;

		public string catchAll = "";
		public string serverIP = "";
		public int smtpPort = 25;
		public int altSmtpPort = 0;
		public int popPort = 110;
		public int imapPort = 143;

		#region Spam Settings

		public bool spamCheckOverrideActive = false;
		/// <summary>
		/// Thresholds rise 10, 20, 30 from low to high, and each level has its own action field
		/// below.
		/// </summary>
		public int spamLevelLowWeight = 10;
		public int spamLevelMedWeight = 20;
		public int spamLevelHighWeight = 30;
		public int spamCheckBayesianFilteringWeight = 4;
		public int spamCheckReverseDNSWeight = 4;
		public SPF_SettingsData spfSettings = new SPF_SettingsData();
		/// <summary>
		/// Each action starts as the string pair ("None", "") passed to ContentFilterAction2, so no
		/// level acts until one is assigned.
		/// </summary>
		public ContentFilterAction2 spamLevelLowAction = new ContentFilterAction2("None", "");
		public ContentFilterAction2 spamLevelMedAction = new ContentFilterAction2("None", "");
		public ContentFilterAction2 spamLevelHighAction = new ContentFilterAction2("None", "");

		#endregion

		public bool autoCleanAllowUserOverride = true;
		public bool autoCleanOverrideActive = false;
		public AutoCleanSetting[] autoCleanDomainSettings = new AutoCleanSetting[] { };

		public string listCommandAddress = string.Empty;

		/// <summary>
		/// All lists start as empty arrays, not null, so a new instance can be looped over at once.
		/// </summary>
		public CustomVariableData[] customVars = new CustomVariableData[0];
		public ContentFilterRule[] contentFilterRules = new ContentFilterRule[0];
		public IPAccessData[] ipAccessList = new IPAccessData[0];
		public SpamCheckData[] spamChecks = new SpamCheckData[0];
		public string[] whitelistAddresses = new string[0];
		public string[] whitelistDomains = new string[0];
	}
}
