
/*
 * Holds one user's mail preferences as public fields, with a DEFAULT_ constant for each simple
 * setting. The constructor fills every field from those constants and gives the spam level
 * actions, auto-clean settings, filters, filter groups, custom variables, auto responder and
 * whitelist their starting objects. Clear puts an existing instance back to nearly the same state
 * so it can be reused without a new allocation of the whole object. Nothing here validates values,
 * so whatever a caller assigns later is kept as given.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Holds a user's mail preferences. The constructor and Clear both set every field to its
	/// DEFAULT_ value or to an empty collection.
	/// </summary>
	public class MailSettings
	{
		public const string DEFAULT_replyMessageIndicator = ">";
		public const string DEFAULT_signature = "";
		public const MailStore.HeaderDisplayOptions DEFAULT_headerDisplay = HeaderDisplayOptions.Basic;
		public const MailStore.MessageSortingOptions DEFAULT_sortBy = MailStore.MessageSortingOptions.InternalDate;
		public const int DEFAULT_messagesPerPage = 20;
		public const bool DEFAULT_embedReplies = true;
		public const bool DEFAULT_saveCopyAsSent = true;
		public const bool DEFAULT_deleteMailOnForward = false;
		public const string DEFAULT_spamForwardOption = "none";
		public const bool DEFAULT_useAutoResponse = false;
		public const int DEFAULT_messagesPageRefreshRate = 0;
		/// <summary>
		/// Code page number used as the default text encoding.
		/// </summary>
		public const int DEFAULT_textEncoding = 28591;
		public const bool DEFAULT_allowForeignCharacterSets = false;
		public const DeleteOptions DEFAULT_deleteOption = DeleteOptions.MoveToDeletedFolder;
		public const int DEFAULT_composeRows = 11;
		public const string DEFAULT_replyToAddress = "";
		/// <summary>
		/// The view, forward, compose and folder sort options are plain strings, so nothing here
		/// checks that a value assigned later is one of the expected words.
		/// </summary>
		public const string DEFAULT_viewMessagesAs = "html";
		public const string DEFAULT_forwardAs = "normal";
		public const string DEFAULT_composeMethod = "html";
		public const string DEFAULT_dictionaryLanguage = "";
		public const string DEFAULT_folderSortBy = "name";
		public const bool DEFAULT_folderSortDescending = false;
		public const bool DEFAULT_sortDescending = false;
		public const bool DEFAULT_isEnabled = true;
		public const bool DEFAULT_enableAnimations = true;

		public MailSettings()
		{
			replyMessageIndicator = DEFAULT_replyMessageIndicator;
			signature = DEFAULT_signature;
			headerDisplay = DEFAULT_headerDisplay;
			sortBy = DEFAULT_sortBy;
			messagesPerPage = DEFAULT_messagesPerPage;
			embedReplies = DEFAULT_embedReplies;
			saveCopyAsSent = DEFAULT_saveCopyAsSent;
			deleteMailOnForward = DEFAULT_deleteMailOnForward;
			spamForwardOption = DEFAULT_spamForwardOption;
			useAutoResponse = DEFAULT_useAutoResponse;
			messagesPageRefreshRate = DEFAULT_messagesPageRefreshRate;
			textEncoding = DEFAULT_textEncoding;
			allowForeignCharacterSets = DEFAULT_allowForeignCharacterSets;
			deleteOption = DEFAULT_deleteOption;
			composeRows = DEFAULT_composeRows;
			replyToAddress = DEFAULT_replyToAddress;
			viewMessagesAs = DEFAULT_viewMessagesAs;
			forwardAs = DEFAULT_forwardAs;
			composeMethod = DEFAULT_composeMethod;
			dictionaryLanguage = DEFAULT_dictionaryLanguage;
			folderSortBy = DEFAULT_folderSortBy;
			folderSortDescending = DEFAULT_folderSortDescending;
			sortDescending = DEFAULT_sortDescending;
			isEnabled = DEFAULT_isEnabled;
			enableAnimations = DEFAULT_enableAnimations;
			spamCheckOverrideActive = false;
			// Each spam level gets its own ContentFilterAction2 instance, so changing one level's
			// action later does not change the other two.
			spamLevelLowAction = new ContentFilterAction2(false, "None", "");
			spamLevelMedAction = new ContentFilterAction2(false, "None", "");
			spamLevelHighAction = new ContentFilterAction2(false, "None", "");
			autoCleanOverrideActive = false;
			// Collections start as zero-length arrays rather than null, so loops over them need no
			// null check.
			this.autoCleanUserSettings = new AutoCleanSetting[0];
			autoResponder = new AutoResponder();
			contentFilters = new ContentFilter[0];
			contentFilterGroups = new ContentFilterGroup[0];
			customVars = new CustomVariable[0];
			// Clear depends on this object existing, because it empties the list in place instead
			// of creating a new whitelist.
			emailWhitelist = new EmailWhitelist();
		}

		/// <summary>
		/// Fields are public and unchecked, so for example a messagesPerPage of 0 or a negative
		/// number is stored as given.
		/// </summary>
		public string replyMessageIndicator;
		public string signature;
		public HeaderDisplayOptions headerDisplay;
		public MessageSortingOptions sortBy;
		public int messagesPerPage;
		public bool embedReplies;
		public bool saveCopyAsSent;
		public bool deleteMailOnForward;
		public string spamForwardOption;
		public bool useAutoResponse;
		public int messagesPageRefreshRate;
		public bool allowForeignCharacterSets;
		public DeleteOptions deleteOption;		
		public int composeRows;				
		public string replyToAddress;
		public string viewMessagesAs;
		public string forwardAs;
		public string composeMethod;
		public string dictionaryLanguage;
		public string folderSortBy;
		public bool folderSortDescending;
		public bool sortDescending;
		public bool isEnabled;		
		public bool enableAnimations;
		public int textEncoding;
		public bool spamCheckOverrideActive;
		public ContentFilterAction2 spamLevelLowAction;
		public ContentFilterAction2 spamLevelMedAction;
		public ContentFilterAction2 spamLevelHighAction;
		public bool autoCleanOverrideActive;
		public AutoCleanSetting[] autoCleanUserSettings;
		public AutoResponder autoResponder;
		public ContentFilter[] contentFilters;
		public ContentFilterGroup[] contentFilterGroups;
		public CustomVariable[] customVars;
		public EmailWhitelist emailWhitelist;

		/// <summary>
		/// Each assignment stands alone, so the order here, which differs from the constructor's,
		/// does not matter.
		/// </summary>
		public void Clear()
		{
			replyMessageIndicator = DEFAULT_replyMessageIndicator;
			signature = DEFAULT_signature;
			headerDisplay = DEFAULT_headerDisplay;
			textEncoding = DEFAULT_textEncoding;
			sortBy = DEFAULT_sortBy;
			messagesPerPage = DEFAULT_messagesPerPage;
			embedReplies = DEFAULT_embedReplies;
			saveCopyAsSent = DEFAULT_saveCopyAsSent;
			deleteMailOnForward = DEFAULT_deleteMailOnForward;
			spamForwardOption = DEFAULT_spamForwardOption;
			useAutoResponse = DEFAULT_useAutoResponse;
			messagesPageRefreshRate = DEFAULT_messagesPageRefreshRate;
			allowForeignCharacterSets = DEFAULT_allowForeignCharacterSets;
			deleteOption = DEFAULT_deleteOption;
			composeRows = DEFAULT_composeRows;
			replyToAddress = DEFAULT_replyToAddress;
			viewMessagesAs = DEFAULT_viewMessagesAs;
			forwardAs = DEFAULT_forwardAs;
			composeMethod = DEFAULT_composeMethod;
			dictionaryLanguage = DEFAULT_dictionaryLanguage;
			folderSortBy = DEFAULT_folderSortBy;
			folderSortDescending = DEFAULT_folderSortDescending;
			sortDescending = DEFAULT_sortDescending;
			// Unlike the constructor, Clear leaves enableAnimations unchanged.
			isEnabled = DEFAULT_isEnabled;			
			spamCheckOverrideActive = false;
			// The three spam level actions start disabled, with action "None".
			spamLevelLowAction = new ContentFilterAction2(false, "None", "");
			spamLevelMedAction = new ContentFilterAction2(false, "None", "");
			spamLevelHighAction = new ContentFilterAction2(false, "None", "");
			autoCleanOverrideActive = false;
			// The arrays are replaced rather than emptied, so a caller still holding a reference
			// to the old array keeps seeing its old contents.
			autoCleanUserSettings = new AutoCleanSetting[0];
			// A new AutoResponder brings back its own defaults: the OncePerDayPerSender
			// restriction and empty name, subject and body.
			autoResponder = new AutoResponder();
			contentFilters = new ContentFilter[0];
			contentFilterGroups = new ContentFilterGroup[0];
			customVars = new CustomVariable[0];
			// Clear keeps the same EmailWhitelist object and only empties its list, so it needs
			// the object to be non-null. Every other collection is replaced with a new one.
			emailWhitelist.SetList(new string[0]);
		}
	}
}
