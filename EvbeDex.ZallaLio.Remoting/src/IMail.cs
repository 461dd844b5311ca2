using System;
using System.Collections;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Remote contract for mailbox, domain and settings administration. Almost every call takes a
	/// session string as its first argument, which is obtained through InitializeSession and Login.
	/// The exceptions are the session methods themselves and GetSkinSettings.
	/// </summary>
	public interface IMail
	{
		#region Mail User Methods
		/// <summary>
		/// Add a new user to the system. The type of user will be determined by certain settings in the UserData.
		/// Use this method to add regular mailboxes
		/// </summary>
        void AddUser(string sessionStr, string domainName, UserData userData);

		/// <summary>
		/// Get user information for a specific email address on the system.
		/// </summary>
        UserData GetUser(string sessionStr, string emailAddress);

		/// <summary>
		/// Modify an existing user
		/// </summary>
        void UpdateUser(string sessionStr, string email, UserData userData);

		/// <summary>
		/// Delete a specific user
		/// </summary>
        void DeleteUser(string sessionStr, string domainName, string userName);

		/// <summary>
		/// Gets the primary domain admin for a specific domain
		/// </summary>
        UserData GetPrimaryDomainAdmin(string sessionStr, string domainName);

		/// <summary>
		/// Sets the primary domain admin for a specific domain
		/// </summary>
        void SetPrimaryDomainAdmin(string sessionStr, string domainName, string adminUserName);

		/// <summary>
		/// Set a users password for a specific email address
		/// </summary>
        void SetPassword(string sessionStr, string email, string oldPassword, string newPassword);

		/// <summary>
		/// Sets the security options for a specific user
		/// </summary>
        void SetSecurityLevel(string sessionStr, string email, SecurityFlagsData securityFlagsData);
		#endregion

		#region Mail Info Methods
		/// <summary>
		/// Get the default path, or UNC, used for a new domain.
		/// </summary>
        string GetDefaultDomainPath(string sessionStr, string domainName);

		#endregion

		#region Mail Domain Info Methods
		/// <summary>
		/// Adds a new domain to the system
		/// </summary>
        void AddDomain(string sessionStr, DomainData domainData);

        /// <summary>
        /// Summary counters shown to the system administrator, read in a single call.
        /// </summary>
        SystemAdminQuickStats GetSystemAdminQuickStats(string sessionStr);

		/// <summary>
		/// Returns a domainInfo object containing info about the specified domain
		/// </summary>
        DomainData GetDomain(string sessionStr, string name);

		/// <summary>
		/// Deletes a domain from the system
		/// </summary>
        void DeleteDomain(string sessionStr, string name, bool deleteFiles);

		/// <summary>
		/// Renames a domain on the system
		/// </summary>
        void RenameDomain(string sessionStr, string oldName, string newName);

		/// <summary>
		/// Update domain settings when they are changed
		/// </summary>
        void UpdateDomain(string sessionStr, string domainName, DomainData data);

		/// <summary>
		/// Unload and reload a specific domain
		/// </summary>
        void ReloadDomain(string sessionStr, string name);

		/// <summary>
		/// Wake up a domain
		/// </summary>
        void LoadDomain(string sessionStr, string name);

		/// <summary>
		/// Retrieve a all aliases for a specified domain.
		/// </summary>
        DomainAliasData[] GetDomainAliases(string sessionStr, string domainName);

        /// <summary>
        /// With no domain argument this overload returns the aliases of every domain rather than of
        /// one.
        /// </summary>
        DomainAliasData[] GetDomainAliases(string sessionStr);

		/// <summary>
		/// Create a new domain alias
		/// </summary>
        void AddDomainAlias(string sessionStr, string aliasName, string domainName, bool checkMx);

		/// <summary>
		/// Delete a domain alias
		/// </summary>
        void DeleteDomainAlias(string sessionStr, string aliasName);

		/// <summary>
		/// Retrieve a list of all domains
		/// </summary>
        DomainData[] ListDomains(string sessionStr);

        /// <summary>
        /// Returns only the domains that match searchStr instead of the whole list.
        /// </summary>
        DomainData[] ListDomains(string sessionStr, string searchStr);
		#endregion

		#region Mail User Info Methods
		/// <summary>
		/// Gets a listing of all defined users for the specified domain
		/// </summary>
        UserData[] ListUsers(string sessionStr, string domainName);

        /// <summary>
        /// Returns only the users of the domain that match searchStr.
        /// </summary>
        UserData[] ListUsers(string sessionStr, string domainName, string searchStr);
		#endregion

		#region Folder Management

		/// <summary>
				/// Gets a listing of folders
				/// </summary>
        Folder[] ListFolders(string sessionStr, string emailAddress);

		/// <summary>
		/// Adds a new folder
		/// </summary>
        void AddFolder(string sessionStr, string emailAddress, string folderName);

		/// <summary>
		/// Deletes a folder
		/// </summary>
        void DeleteFolder(string sessionStr, string emailAddress, string folderName);

		/// <summary>
		/// Renames a folder
		/// </summary>
        void RenameFolder(string sessionStr, string emailAddress, string folderName, string newFolderName);
		#endregion

		#region Message Management

		/// <summary>
		/// Lists all messages in a folder ordered by date descending.
		/// </summary>
        MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName);

		/// <summary>
		/// Lists all messages in a folder using a particular sort
		/// </summary>
        MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, MessageSortType sortBy, bool sortAscending);

		/// <summary>
		/// Page through the message listing
		/// </summary>
        MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, int startIndex, int count, MessageSortType sortBy, bool sortAscending);

		/// <summary>
		/// Start the message listing at a particular UID and allow looking back
		/// </summary>
        CenteredMessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, uint startingUID, int back, int forward, MessageSortType sortBy, bool sortAscending);

		/// <summary>
		/// Gets a message info structure for a particular uid in a given folder
		/// </summary>
        MessageInfo GetMessageInfo(string sessionStr, string emailAddress, string folderName, uint uid);

		/// <summary>
		/// Gets a message info for recent messages in a folder
		/// </summary>
        MessageInfo[] GetRecentMessageListing(string sessionStr, string emailAddress, string folderName);

		/// <summary>
		/// Deletes messages marked for deletion
		/// </summary>
        void ExpungeMessages(string sessionStr, string emailAddress, string folderName);

		/// <summary>
		/// Updates a users's Bayesian Statistics based on his ham and spam folders
		/// </summary>
        void UpdateBayesianStatistics(string sessionStr);

		/// <summary>
		/// Reports a message as ham
		/// </summary>
        void ReportHam(string sessionStr, string emailAddress, string folderName, uint uid);

		/// <summary>
		/// Reports a message as spam
		/// </summary>
        void ReportSpam(string sessionStr, string emailAddress, string folderName, uint uid);

		/// <summary>
		/// Move messages to deleted items
		/// </summary>
        void MoveMessagesToDeletedItems(string sessionStr, string email, string folder);

		/// <summary>
		/// Store message flags in a specific folder in a user's mailbox
		/// </summary>
        void StoreMessageFlags(string sessionStr, string emailAddress, string folderName, uint uid, MessageFlagsUpdateData messageFlags);

		/// <summary>
		/// Gets the fully parsed message for the given folder in the mailbox.
		/// </summary>
        MessageData GetMessage(string sessionStr, string emailAddress, string folderName, uint messageUid);

		/// <summary>
		/// Gets the original text of a message for the given folder in the mailbox.
		/// </summary>
        string GetFullMessageText(string sessionStr, string emailAddress, string folderName, uint messageUid);

		/// <summary>
		/// Copies a mail message from one mailbox to another.
		/// </summary>
        void CopyMessage(string sessionStr, string email, string destFolder, string folder, uint uid);

		/// <summary>
		/// Gets a given part of a mail message for the given folder and mailbox.
		/// </summary>
		/// <param name="sessionStr">Current session string</param>
		/// <param name="emailAddress">Email address of mailbox to get message part from</param>
		/// <param name="folderName">Folder of message part</param>
		/// <param name="messageUid">UID of message</param>
		/// <param name="partID">ID of message part</param>
		/// <returns>Returns the raw message part from the message</returns>
        MessagePartData GetMessagePart(string sessionStr, string emailAddress, string folderName, uint messageUid, int partID);
		#endregion

		#region Send Messages

		/// <summary>
		/// Send a message directly from the server
		/// </summary>
        void SendMessage(string sessionStr, string emailAddress, string[] recipientsArr, string messageText);

		/// <summary>
		/// Store a message in a draft folder for later use
		/// </summary>
        void SaveDraftMessage(string sessionStr, string emailAddress, string messageText);
		#endregion

		#region Mailbox Related Methods

		/// <summary>
		/// Gets the forwarding list for a mailbox
		/// </summary>
        MailboxForwardList GetForwardList(string sessionStr, string emailAddress);

		/// <summary>
		/// Sets the forwarding list for a mailbox
		/// </summary>
        void SetForwardList(string sessionStr, string emailAddress, MailboxForwardList forwardListData);
		#endregion

		#region Alias Related Methods

		/// <summary>
		/// Adds a new alias
		/// </summary>
        void AddAlias(string sessionStr, string domainName, AliasData aliasData);

		/// <summary>
		/// Deletes an existing alias
		/// </summary>
        void DeleteAlias(string sessionStr, string domainName, string forwardName);

		/// <summary>
		/// Retrieves information on a particular alias
		/// </summary>
        AliasData GetAlias(string sessionStr, string domainName, string forwardName);

		/// <summary>
		/// Updates an existing alias
		/// </summary>
        void UpdateAlias(string sessionStr, string domainName, AliasData aliasData);

		/// <summary>
		/// Retrieves a list of user alias forwarding names
		/// </summary>
        ArrayList GetAliasList(string sessionStr, string domainName);
		#endregion

		#region Mail Settings Methods

        /// <summary>
        /// Reads the mail settings of one mailbox. The matching setter replaces them as a single
        /// object.
        /// </summary>
        UserMailSettingsData GetUsersMailSettings(string sessionStr, string emailAddress);

        /// <summary>
        /// Saves the whole settings object at once. Read it with GetUsersMailSettings first so that
        /// fields you do not change keep their values.
        /// </summary>
        void SetUsersMailSettings(string sessionStr, string emailAddress, UserMailSettingsData settings);

        /// <summary>
        /// Reads the content filter groups of one mailbox.
        /// </summary>
        ContentFilterGroup[] GetUserContentFilters(string sessionStr, string emailAddress);

        /// <summary>
        /// Saves the given groups as the mailbox's complete filter set.
        /// </summary>
        void SetUserContentFilters(string sessionStr, string emailAddress, ContentFilterGroup[] filterGroups);

        /// <summary>
        /// Reads the automatic reply settings of the mailbox.
        /// </summary>
        UserAutoResponseData GetUsersAutoResponseSettings(string sessionStr, string email);

        /// <summary>
        /// Saves the automatic reply settings of the mailbox.
        /// </summary>
        void SetUsersAutoResponseSettings(string sessionStr, string email, UserAutoResponseData responseData);

        /// <summary>
        /// Stores one named custom variable on the mailbox. The companion getter returns all of
        /// them at once.
        /// </summary>
        void SetUserCustomVariable(string sessionStr, string emailAddress, string name, string val);

        /// <summary>
        /// Returns every custom variable stored on the mailbox.
        /// </summary>
        CustomVariableData[] GetUserCustomVariables(string sessionStr, string emailAddress);

        /// <summary>
        /// Returns the whole address book of the mailbox.
        /// </summary>
        ContactData[] GetAddressBook(string sessionStr, string emailAddress);

        /// <summary>
        /// Returns only the contacts marked as favorites.
        /// </summary>
        ContactData[] GetAddressBookFavorites(string sessionStr, string emailAddress);

        /// <summary>
        /// Saves the given contacts as the complete address book.
        /// </summary>
        void SetAddressBook(string sessionStr, string emailAddress, ContactData[] addressBook);

        /// <summary>
        /// Searches one folder of the mailbox with the given search arguments and returns the
        /// messages that match.
        /// </summary>
        MessageInfo[] SearchMailbox(string sessionStr, string emailAddress, string folderName, string[] searchArguments);

		/// <summary>
		/// Gets a folders info given a full path (the same as one of the folders in the Folders parameter from the ListFolders method)
		/// </summary>
		FolderInfo GetFolderInfo(string sessionStr, string emailAddress, string folderName);
		#endregion

		#region Mailbox Stat Methods


		/// <summary>
		/// Retrieves a sorted list of domains according to the specified params.
		/// </summary>
        ArrayList SystemStatSearchByDomain(string sessionStr, System.DateTime dateStart, System.DateTime dateEnd);

		/// <summary>
		/// Retrieves the stats for a particular domain.
		/// </summary>
        StatisticData DomainStatSearch(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd);

		/// <summary>
		/// Retrieves a sorted list of domain accounts by UserType.
		/// </summary>
        ArrayList DomainStatSearchByUserType(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd);

		/// <summary>
		/// Retrieves a sorted list of domain users according to the specified params.
		/// </summary>
        ArrayList DomainStatSearchByUser(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd);

		/// <summary>
		/// Retrieves a sorted list of domain aliases according to the specified params
		/// </summary>
        ArrayList DomainStatSearchByAlias(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd);

		/// <summary>
		/// Retrieves a sorted list of lists according to the specified params
		/// </summary>
        ArrayList DomainStatSearchByList(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd);

		/// <summary>
		/// Retrieves a list of 'other' current domain users
		/// </summary>
        ArrayList DomainStatSearchByOther(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd);

		/// <summary>
		/// Retrieves the mail stats for a particular user
		/// </summary>
        StatisticData UserStatSearch(string sessionStr, string emailAddress, System.DateTime dateStart, System.DateTime dateEnd);
		#endregion

		#region Global Mail Settings Methods

		/// <summary>
		/// Gets the global mail settings
		/// </summary>
        GlobalMailSettingsData GetGlobalMailSettings(string sessionStr);

		/// <summary>
		/// Sets the global mail settings
		/// </summary>
        void SetGlobalMailSettings(string sessionStr, GlobalMailSettingsData globalSettings);
		#endregion

		#region Domain Related Settings Methods
		/// <summary>
		/// Retrieves the domain settings
		/// </summary>
        DomainSettingsData GetDomainSettings(string sessionStr, string domainName);

		/// <summary>
		/// Sets the domain settings
		/// </summary>
        void SetDomainSettings(string sessionStr, string domainName, DomainSettingsData settings);

		/// <summary>
		/// Gets the domain content filters
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="domainName">Domain name</param>
		/// <returns>Returns a groups of filters for a particular domain</returns>
        ContentFilterGroup[] GetDomainContentFilters(string sessionStr, string domainName);

		/// <summary>
		/// Sets the domain content filters
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="domainName">Domain name</param>
		/// <param name="filterGroups">Groups of filters for this domain</param>
        void SetDomainContentFilters(string sessionStr, string domainName, ContentFilterGroup[] filterGroups);
		#endregion

		#region Spam and Virus Methods

        /// <summary>
        /// Lists the spam checks the server offers, which the global spam settings can then turn on
        /// or off.
        /// </summary>
        SpamCheckData[] GetAvailableSpamChecks(string sessionStr);

        /// <summary>
        /// Reads the server-wide spam settings.
        /// </summary>
        SpamSettingsData GetGlobalSpamSettings(string sessionStr);

        /// <summary>
        /// Saves the server-wide spam settings as a single object.
        /// </summary>
        void SetGlobalSpamSettings(string sessionStr, SpamSettingsData spamSettingsData);
		#endregion

		#region Smarthost Settings Methods

        /// <summary>
        /// Servers used as smart hosts for outgoing delivery.
        /// </summary>
        string[] GetSmarthostServers(string sessionStr);

        /// <summary>
        /// Saves the given array as the complete smart host list.
        /// </summary>
        void SetSmarthostServers(string sessionStr, string[] servers);
		#endregion

		#region Domain Forwarding Methods



        /// <summary>
        /// Reads the domain forwarding configuration. With includeDomains true, the domain lists
        /// inside each forwarding block come back as well.
        /// </summary>
        DomainForwardingData GetDomainForwarding(string sessionStr, bool includeDomains);

        /// <summary>
        /// Saves the domain forwarding configuration as a single object.
        /// </summary>
        void SetDomainForwarding(string sessionStr, DomainForwardingData domainForwarding);

        /// <summary>
        /// Each forwarding block has an integer ID and sends the mail for its domains to a single
        /// target address.
        /// </summary>
        DomainForwardingBlockData GetDomainForwardingBlock(string sessionStr, int blockID);

        /// <summary>
        /// Overwrites the target address and the domain list of an existing block.
        /// </summary>
        void SetDomainForwardingBlock(string sessionStr, int blockID, string targetAddress, string[] domains);

        /// <summary>
        /// Creates a new block. The server assigns its ID.
        /// </summary>
        void AddDomainForwardingBlock(string sessionStr, string targetAddress, string[] domains);

        /// <summary>
        /// Removes a forwarding block by its ID.
        /// </summary>
        void DeleteDomainForwardingBlock(string sessionStr, int blockID);
		#endregion

		#region Custom Domain Variable Methods

        /// <summary>
        /// Stores one named custom variable on the domain.
        /// </summary>
        void SetDomainCustomVariable(string sessionStr, string domainName, string name, string val);

        /// <summary>
        /// Returns every custom variable stored on the domain.
        /// </summary>
        CustomVariableData[] GetDomainCustomVariables(string sessionStr, string domainName);
		#endregion

		#region Ip Access Methods

        /// <summary>
        /// Saves the complete allow and deny list of IP addresses for the given listener.
        /// </summary>
        void SetIpAccess(string sessionStr, IPAccessData[] ipAccessDataArr, ServerType serverType);

        /// <summary>
        /// Reads the allow and deny list for the given listener.
        /// </summary>
        IPAccessData[] GetIpAccess(string sessionStr, ServerType serverType);

        /// <summary>
        /// Settings for automatic temporary blocking of IP addresses on one listener.
        /// </summary>
        void SetTemporaryIPBlocking(string sessionStr, ServerType serverType, TemporaryIPBlockingData tbd);

        /// <summary>
        /// Reads the temporary blocking settings for one listener.
        /// </summary>
        TemporaryIPBlockingData GetTemporaryIPBlocking(string sessionStr, ServerType serverType);

        /// <summary>
        /// Lifts a temporary block on one IP address for the given listener only.
        /// </summary>
        void UnblockIP(string sessionStr, string IP, ServerType serverType);

        /// <summary>
        /// Lists the IP addresses currently under a temporary block on one listener.
        /// </summary>
        IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr, ServerType serverType);
		#endregion

		#region Bad Sender Methods

        /// <summary>
        /// Settings for automatic temporary blocking of senders.
        /// </summary>
        void SetTemporaryBadSenderBlocking(string sessionStr, TemporarySenderBlockingData tsb);

        /// <summary>
        /// Reads the temporary sender blocking settings.
        /// </summary>
        TemporarySenderBlockingData GetTemporaryBadSenderBlocking(string sessionStr);

        /// <summary>
        /// Lists the senders currently under a temporary block.
        /// </summary>
        SenderBlockInfo[] GetCurrentlyBlockedSenders(string sessionStr);

        /// <summary>
        /// Lifts the temporary block on one sender.
        /// </summary>
        void UnblockSender(string sessionStr, string sender);

		#endregion

		#region Session manage methods
        /// <summary>
        /// First step of a session. The string returned here is what Login expects as
        /// initializationStr.
        /// </summary>
        string InitializeSession();

        /// <summary>
        /// Returns the credential data used for the session handshake.
        /// </summary>
        Credential GetCredentials();

        /// <summary>
        /// The names and passwords travel as byte arrays, not strings, here and in Login.
        /// </summary>
        bool ChangeCredentials(string encryptedKey, byte[] currentName, byte[] currentPassword, byte[] newName, byte[] newPassword);

        /// <summary>
        /// Completes the login started by InitializeSession and returns the account that signed in.
        /// </summary>
        UserData Login(string initializationStr, byte[] emailAddress, byte[] password);

        /// <summary>
        /// Reports whether the given key is currently valid.
        /// </summary>
        bool IsKeyValid(string key);

        /// <summary>
        /// Lets the caller check a session before it makes other calls.
        /// </summary>
        bool IsSessionValid(string sessionStr);

        #endregion

		#region SMTP Blacklist Methods

		/// <summary>
		/// Get the SMTP 'kill' list for incoming on the server.
		/// </summary>
        SmtpKillItem[] GetSmtpKillItems(string sessionStr);

        /// <summary>
        /// Saves the given items as the complete SMTP kill list.
        /// </summary>
        void SetSmtpKillItems(string sessionStr, SmtpKillItem[] items);
		#endregion

		#region Global Update Methods

		/// <summary>
		/// Get all fields in the global settings that can be updated domain-wide
		/// </summary>
        GlobalUpdateField[] ListGlobalUpdateFields(string sessionStr);

		/// <summary>
		/// Update all domain settings to include the specified item with the given value
		/// </summary>
		void UpdateAllDomainSettings(string sessionStr, GlobalUpdate[] updateItems);

		/// <summary>
		/// Gets the status of the most recent global update.  It still may be ongoing.
		/// </summary>
        GlobalUpdateStatus GetGlobalUpdateStatus(string sessionStr);

		#endregion

        /// <summary>
        /// Takes no session string, so the skin can be read before anyone signs in.
        /// </summary>
        SkinSettingsData GetSkinSettings(string domainName);

		#region Mail List Methods

		/// <summary>
		/// Gets all subscribers on a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to get subscribers for</param>
		/// <returns>Returns all subscribers</returns>
        string[] GetMailListSubscribers(string sessionStr, string listAddress);

		/// <summary>
		/// Sets the list of subscribers for a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to set subscribers for</param>
		/// <param name="subscribers">New array of subscribers for a list</param>
		void SetMailListSubscribers(string sessionStr, string listAddress, string[] subscribers);

		/// <summary>
		/// Adds a list of subscribers to a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to add subscribers to</param>
		/// <param name="subscribers">Subscribers to be added</param>
		void AddMailListSubscribers(string sessionStr, string listAddress, string[] subscribers);

		/// <summary>
		/// Removes a list of subscribers from a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to remove subscribers from</param>
		/// <param name="subscribers">Subscribers to be removed</param>
		void RemoveMailListSubscribers(string sessionStr, string listAddress, string[] subscribers);

		/// <summary>
		/// Gets all digest subscribers on a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to get digest subscribers for</param>
		/// <returns>Returns all subscribers</returns>
        string[] GetMailListDigestSubscribers(string sessionStr, string listAddress);

		/// <summary>
		/// Sets the digest list of subscribers for a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to set digest subscribers for</param>
		/// <param name="subscribers">New array of digest subscribers for a list</param>
		void SetMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers);

		/// <summary>
		/// Adds a list of digest subscribers to a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to add digest subscribers to</param>
		/// <param name="subscribers">Digest subscribers to be added</param>
		void AddMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers);

		/// <summary>
		/// Removes a list of digest subscribers from a list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to remove digest subscribers from</param>
		/// <param name="subscribers">Digest subscribers to be removed</param>
		void RemoveMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers);

		/// <summary>
		/// Creates a new mailing list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="domainName">Domain name to create new list on</param>
		/// <param name="listName">List name to create</param>
		/// <param name="moderator">Moderator allowed to post and change settings</param>
		/// <param name="description">Mail list description</param>
        void AddMailList(string sessionStr, string domainName, string listName, string moderator, string description);

		/// <summary>
		/// Deletes a mail list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list to delete</param>
		void DeleteMailList(string sessionStr, string listAddress);

		/// <summary>
		/// Gets the main setttings for a mailing list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list email address to get settings for</param>
		/// <returns>Returns the MailListSettings for a mail list</returns>
        MailListBaseSettings GetMailListMainSettings(string sessionStr, string listAddress);

		/// <summary>
		/// Sets the main settings for a mailing list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list to set settings for</param>
		/// <param name="settings">MailListSettings to set for mail list</param>
		void SetMailListMainSettings(string sessionStr, string listAddress, MailListBaseSettings settings);

		/// <summary>
		/// Gets a mail lists digest settings
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">List to get settings for</param>
		/// <returns>Returns digest settings for a mail list</returns>
        MailListDigestSettings GetMailListDigestSettings(string sessionStr, string listAddress);

		/// <summary>
		/// Sets a mail lists digest settings
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list to set settings</param>
		/// <param name="settings">Settings to set for mail list</param>
		void SetMailListDigestSettings(string sessionStr, string listAddress, MailListDigestSettings settings);

		/// <summary>
		/// Gets all mail lists for a particular domain
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="domainName">Domain to get mail lists for</param>
		/// <returns>Mail lists listed by email address and name</returns>
        MailListListingItem[] GetMailListNames(string sessionStr, string domainName);

		/// <summary>
		/// Sets a file for a given mail list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
        /// <param name="listAddress">Mail list to set file for</param>
		/// <param name="fileType">Type of file to set</param>
		/// <param name="text">Text to set into file</param>
        void SetMailListFile(string sessionStr, string listAddress, MailListFileType fileType, string text);

		/// <summary>
		/// Gets a file for a given mail list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
        /// <param name="listAddress">Mail list to get file for</param>
		/// <param name="fileType">Type of file to get</param>
		/// <returns>Returns the file for the given list</returns>
        string GetMailListFile(string sessionStr, string listAddress, MailListFileType fileType);

		/// <summary>
		/// Gets the poster list for a mail list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list to get poster list for</param>
		/// <returns>Returns the list of posters</returns>
        string[] GetMailListPosterList(string sessionStr, string listAddress);

		/// <summary>
		/// Sets a mail list poster list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list to set poster list for</param>
		/// <param name="posterList">Poster list to set</param>
		void SetMailListPosterList(string sessionStr, string listAddress, string[] posterList);

		/// <summary>
		/// Gets the kill list for a mail list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list to get kill list for</param>
		/// <returns>Returns the kill list</returns>
        string[] GetMailListKillList(string sessionStr, string listAddress);

		/// <summary>
		/// Sets a mail list kill list
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="listAddress">Mail list to set kill list for</param>
		/// <param name="killList">Kill list to set</param>
		void SetMailListKillList(string sessionStr, string listAddress, string[] killList);
		#endregion

		/// <summary>
		/// Saves the given entries as the complete forwarding black list.
		/// </summary>
		void SetForwardBlackList(string sessionStr, string[] forwardBlackList);

		/// <summary>
		/// Reads the forwarding black list.
		/// </summary>
		string[] GetForwardBlackList(string sessionStr);

		#region Mailbox Manager Methods

        /// <summary>
        /// Reads the information kept for one mailbox.
        /// </summary>
        MailboxInformation GetMailboxInformation(string sessionStr, string email);

		/// <summary>
		/// Performs mailbox folder cleanup
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="email">Mailbox to cleanup folders in</param>
		/// <param name="folderName">Folder to cleanup</param>
		void ClearFolder(string sessionStr, string email, string folderName);

		/// <summary>
		/// Performs reattach on particular mailbox folders
		/// </summary>
		/// <param name="sessionStr">Session string</param>
		/// <param name="email">Mailbox to find folders in</param>
		void AttachMailboxFolders(string sessionStr, string email);
		#endregion

		/// <summary>
		/// Asks the server process to run a garbage collection.
		/// </summary>
		void ForceGarbageCollection(string sessionStr);

		/// <summary>
		/// Asks the server to clear its cache.
		/// </summary>
		void CleanCache(string sessionStr);

		/// <summary>
		/// Asks the server to release memory it holds.
		/// </summary>
		void FreeMemory(string sessionStr);
	}
}
