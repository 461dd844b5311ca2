using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
    /// Container for spam settings data.
	/// </summary>
	[Serializable]
	public class SpamSettingsData
	{
        #region Spam Check Settings

        /// <summary>
		/// Timeout for external lookups.
		/// </summary>
		public int timeOut = 2;

		/// <summary>
		/// Whether to perform an in-addr lookup when checking for spam.
		/// </summary>
		public bool spamCheckReverseDnsEnabled = true;

		/// <summary>
		/// Weight applied to the in-addr lookup.
		/// </summary>
		public int spamCheckReverseDnsWeight = 10;

		/// <summary>
		/// Whether to weight the message against the baysian filtering for spam.
		/// </summary>
		public bool spamCheckBayesianFilteringEnabled = true;

		/// <summary>
		/// Weight applied to the bayesian filtering.
		/// </summary>
		public int spamCheckBayesianFilteringWeight = 10;

		/// <summary>
        /// Whether to verify the sender email address when checking message spam, use with caution!
		/// </summary>
		[Obsolete("Verify Sender is no longer a supported option due to its ineffectiveness", true)]
		public bool spamCheckVerifySenderEnabled = false;

		/// <summary>
		/// Whether domains are allowed to check override the spam check settings.
		/// </summary>
		public bool spamCheckAllowDomainOverride = true;

		/// <summary>
		/// Whether users are allowed to check override the spam check settings.
		/// </summary>
		public bool spamCheckAllowUserOverride = true;

		/// <summary>
		/// The weight attributed to spam checks and the low spam level.
		/// </summary>
		public int spamLevelLowWeight = 10;

		/// <summary>
        /// The weight attributed to spam checks and the medium spam level.
		/// </summary>
		public int spamLevelMedWeight = 20;

		/// <summary>
        /// The weight attributed to spam checks and the high spam level.
		/// </summary>
		public int spamLevelHighWeight = 30;

		/// <summary>
        /// Action to use with the low spam level.
		/// </summary>
		public ContentFilterAction2 spamLevelLowAction = new ContentFilterAction2("None", "");

		/// <summary>
        /// Action to use with the medium spam level.
		/// </summary>
		public ContentFilterAction2 spamLevelMedAction = new ContentFilterAction2("None", "");

		/// <summary>
        /// Action to use with the high spam level.
		/// </summary>
		public ContentFilterAction2 spamLevelHighAction = new ContentFilterAction2("None", "");
        
        /// <summary>
        /// Max MB to store before archiving.
        /// </summary>
        public int spamMaxMBForBayesianStats = 10;

        /// <summary>
        /// How many pieces of newly checked spam to cache before updating the database.
        /// </summary>
        public int spamProcessBayesianStatsThreshold = 3000;

        /// <summary>
        /// SPF Settings
        /// </summary>
        public SPF_SettingsData spfSettings = new SPF_SettingsData();

        /// <summary>
		/// List of IP4R lookups to perform when spam checking.
		/// </summary>
		public SpamIp4rLookupData[] ip4rLookups = new SpamIp4rLookupData[0];

        /// <summary>
        /// Skip the Bayesian and Reverse DNS checks when these messages go through the SMTP
        /// service and relay.
        /// </summary>
        public bool skipIntraDomainSpamCheck = true;

        #endregion

        /// <summary>
        /// Defaults: low, medium and high levels at weights 10, 20 and 30, each with action None.
        /// Weights add up per check, so a message failing reverse DNS and Bayesian filtering at 10
        /// each reaches 20, the medium level.
        /// </summary>
        public SpamSettingsData()
        {}
	}
}
