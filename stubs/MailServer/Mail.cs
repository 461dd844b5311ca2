/*
 * Keeps one lock-guarded table of loaded domain names, keyed by the lower-cased name so that
 * "A.test" and "a.test" count as one domain, and logs each load, reload and refusal through
 * Program.Log. LoadDomain and ReloadDomain are the only members with a body; every other IMail
 * member here throws NotSupportedException instead of doing the server's work.
 */
using System;
using System.Collections;
using EvbeDex.ZallaLio.Remoting;

namespace MailServer
{
	/// <summary>
	/// Stand-in IMail: keeps the names of the loaded domains; LoadDomain refuses a loaded domain
	/// and ReloadDomain one that is not loaded.
	/// </summary>
	public class Mail : MarshalByRefObject, IMail
	{
		private Hashtable domains = new Hashtable();

		public override object InitializeLifetimeService() { return null; }

		public void LoadDomain(string sessionStr, string name)
		{
			lock (this.domains)
			{
				if (this.domains.ContainsKey(name.ToLower()))
				{
					Program.Log("LoadDomain " + name + ": refused, already loaded");
					throw new Exception("domain is already loaded");
				}
				this.domains[name.ToLower()] = name;
			}
			Program.Log("LoadDomain " + name + ": loaded");
		}

		public void ReloadDomain(string sessionStr, string name)
		{
			lock (this.domains)
			{
				if (!this.domains.ContainsKey(name.ToLower()))
				{
					Program.Log("ReloadDomain " + name + ": refused, not loaded");
					throw new Exception("Domain does not exist.");
				}
				this.domains[name.ToLower()] = name;
			}
			Program.Log("ReloadDomain " + name + ": reloaded");
		}

		public void AddUser(string sessionStr, string domainName, UserData userData) { throw new NotSupportedException(); }
		public UserData GetUser(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public void UpdateUser(string sessionStr, string email, UserData userData) { throw new NotSupportedException(); }
		public void DeleteUser(string sessionStr, string domainName, string userName) { throw new NotSupportedException(); }
		public UserData GetPrimaryDomainAdmin(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public void SetPrimaryDomainAdmin(string sessionStr, string domainName, string adminUserName) { throw new NotSupportedException(); }
		public void SetPassword(string sessionStr, string email, string oldPassword, string newPassword) { throw new NotSupportedException(); }
		public void SetSecurityLevel(string sessionStr, string email, SecurityFlagsData securityFlagsData) { throw new NotSupportedException(); }
		public string GetDefaultDomainPath(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public void AddDomain(string sessionStr, DomainData domainData) { throw new NotSupportedException(); }
		public SystemAdminQuickStats GetSystemAdminQuickStats(string sessionStr) { throw new NotSupportedException(); }
		public DomainData GetDomain(string sessionStr, string name) { throw new NotSupportedException(); }
		public void DeleteDomain(string sessionStr, string name, bool deleteFiles) { throw new NotSupportedException(); }
		public void RenameDomain(string sessionStr, string oldName, string newName) { throw new NotSupportedException(); }
		public void UpdateDomain(string sessionStr, string domainName, DomainData data) { throw new NotSupportedException(); }
		public DomainAliasData[] GetDomainAliases(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public DomainAliasData[] GetDomainAliases(string sessionStr) { throw new NotSupportedException(); }
		public void AddDomainAlias(string sessionStr, string aliasName, string domainName, bool checkMx) { throw new NotSupportedException(); }
		public void DeleteDomainAlias(string sessionStr, string aliasName) { throw new NotSupportedException(); }
		public DomainData[] ListDomains(string sessionStr) { throw new NotSupportedException(); }
		public DomainData[] ListDomains(string sessionStr, string searchStr) { throw new NotSupportedException(); }
		public UserData[] ListUsers(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public UserData[] ListUsers(string sessionStr, string domainName, string searchStr) { throw new NotSupportedException(); }
		public Folder[] ListFolders(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public void AddFolder(string sessionStr, string emailAddress, string folderName) { throw new NotSupportedException(); }
		public void DeleteFolder(string sessionStr, string emailAddress, string folderName) { throw new NotSupportedException(); }
		public void RenameFolder(string sessionStr, string emailAddress, string folderName, string newFolderName) { throw new NotSupportedException(); }
		public MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName) { throw new NotSupportedException(); }
		public MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, MessageSortType sortBy, bool sortAscending) { throw new NotSupportedException(); }
		public MessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, int startIndex, int count, MessageSortType sortBy, bool sortAscending) { throw new NotSupportedException(); }
		public CenteredMessageListing GetMessageListing(string sessionStr, string emailAddress, string folderName, uint startingUID, int back, int forward, MessageSortType sortBy, bool sortAscending) { throw new NotSupportedException(); }
		public MessageInfo GetMessageInfo(string sessionStr, string emailAddress, string folderName, uint uid) { throw new NotSupportedException(); }
		public MessageInfo[] GetRecentMessageListing(string sessionStr, string emailAddress, string folderName) { throw new NotSupportedException(); }
		public void ExpungeMessages(string sessionStr, string emailAddress, string folderName) { throw new NotSupportedException(); }
		public void UpdateBayesianStatistics(string sessionStr) { throw new NotSupportedException(); }
		public void ReportHam(string sessionStr, string emailAddress, string folderName, uint uid) { throw new NotSupportedException(); }
		public void ReportSpam(string sessionStr, string emailAddress, string folderName, uint uid) { throw new NotSupportedException(); }
		public void MoveMessagesToDeletedItems(string sessionStr, string email, string folder) { throw new NotSupportedException(); }
		public void StoreMessageFlags(string sessionStr, string emailAddress, string folderName, uint uid, MessageFlagsUpdateData messageFlags) { throw new NotSupportedException(); }
		public MessageData GetMessage(string sessionStr, string emailAddress, string folderName, uint messageUid) { throw new NotSupportedException(); }
		public string GetFullMessageText(string sessionStr, string emailAddress, string folderName, uint messageUid) { throw new NotSupportedException(); }
		public void CopyMessage(string sessionStr, string email, string destFolder, string folder, uint uid) { throw new NotSupportedException(); }
		public MessagePartData GetMessagePart(string sessionStr, string emailAddress, string folderName, uint messageUid, int partID) { throw new NotSupportedException(); }
		public void SendMessage(string sessionStr, string emailAddress, string[] recipientsArr, string messageText) { throw new NotSupportedException(); }
		public void SaveDraftMessage(string sessionStr, string emailAddress, string messageText) { throw new NotSupportedException(); }
		public MailboxForwardList GetForwardList(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public void SetForwardList(string sessionStr, string emailAddress, MailboxForwardList forwardListData) { throw new NotSupportedException(); }
		public void AddAlias(string sessionStr, string domainName, AliasData aliasData) { throw new NotSupportedException(); }
		public void DeleteAlias(string sessionStr, string domainName, string forwardName) { throw new NotSupportedException(); }
		public AliasData GetAlias(string sessionStr, string domainName, string forwardName) { throw new NotSupportedException(); }
		public void UpdateAlias(string sessionStr, string domainName, AliasData aliasData) { throw new NotSupportedException(); }
		public ArrayList GetAliasList(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public UserMailSettingsData GetUsersMailSettings(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public void SetUsersMailSettings(string sessionStr, string emailAddress, UserMailSettingsData settings) { throw new NotSupportedException(); }
		public ContentFilterGroup[] GetUserContentFilters(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public void SetUserContentFilters(string sessionStr, string emailAddress, ContentFilterGroup[] filterGroups) { throw new NotSupportedException(); }
		public UserAutoResponseData GetUsersAutoResponseSettings(string sessionStr, string email) { throw new NotSupportedException(); }
		public void SetUsersAutoResponseSettings(string sessionStr, string email, UserAutoResponseData responseData) { throw new NotSupportedException(); }
		public void SetUserCustomVariable(string sessionStr, string emailAddress, string name, string val) { throw new NotSupportedException(); }
		public CustomVariableData[] GetUserCustomVariables(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public ContactData[] GetAddressBook(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public ContactData[] GetAddressBookFavorites(string sessionStr, string emailAddress) { throw new NotSupportedException(); }
		public void SetAddressBook(string sessionStr, string emailAddress, ContactData[] addressBook) { throw new NotSupportedException(); }
		public MessageInfo[] SearchMailbox(string sessionStr, string emailAddress, string folderName, string[] searchArguments) { throw new NotSupportedException(); }
		public FolderInfo GetFolderInfo(string sessionStr, string emailAddress, string folderName) { throw new NotSupportedException(); }
		public ArrayList SystemStatSearchByDomain(string sessionStr, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public StatisticData DomainStatSearch(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public ArrayList DomainStatSearchByUserType(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public ArrayList DomainStatSearchByUser(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public ArrayList DomainStatSearchByAlias(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public ArrayList DomainStatSearchByList(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public ArrayList DomainStatSearchByOther(string sessionStr, string domainName, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public StatisticData UserStatSearch(string sessionStr, string emailAddress, System.DateTime dateStart, System.DateTime dateEnd) { throw new NotSupportedException(); }
		public GlobalMailSettingsData GetGlobalMailSettings(string sessionStr) { throw new NotSupportedException(); }
		public void SetGlobalMailSettings(string sessionStr, GlobalMailSettingsData globalSettings) { throw new NotSupportedException(); }
		public DomainSettingsData GetDomainSettings(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public void SetDomainSettings(string sessionStr, string domainName, DomainSettingsData settings) { throw new NotSupportedException(); }
		public ContentFilterGroup[] GetDomainContentFilters(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public void SetDomainContentFilters(string sessionStr, string domainName, ContentFilterGroup[] filterGroups) { throw new NotSupportedException(); }
		public SpamCheckData[] GetAvailableSpamChecks(string sessionStr) { throw new NotSupportedException(); }
		public SpamSettingsData GetGlobalSpamSettings(string sessionStr) { throw new NotSupportedException(); }
		public void SetGlobalSpamSettings(string sessionStr, SpamSettingsData spamSettingsData) { throw new NotSupportedException(); }
		public string[] GetSmarthostServers(string sessionStr) { throw new NotSupportedException(); }
		public void SetSmarthostServers(string sessionStr, string[] servers) { throw new NotSupportedException(); }
		public DomainForwardingData GetDomainForwarding(string sessionStr, bool includeDomains) { throw new NotSupportedException(); }
		public void SetDomainForwarding(string sessionStr, DomainForwardingData domainForwarding) { throw new NotSupportedException(); }
		public DomainForwardingBlockData GetDomainForwardingBlock(string sessionStr, int blockID) { throw new NotSupportedException(); }
		public void SetDomainForwardingBlock(string sessionStr, int blockID, string targetAddress, string[] domains) { throw new NotSupportedException(); }
		public void AddDomainForwardingBlock(string sessionStr, string targetAddress, string[] domains) { throw new NotSupportedException(); }
		public void DeleteDomainForwardingBlock(string sessionStr, int blockID) { throw new NotSupportedException(); }
		public void SetDomainCustomVariable(string sessionStr, string domainName, string name, string val) { throw new NotSupportedException(); }
		public CustomVariableData[] GetDomainCustomVariables(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public void SetIpAccess(string sessionStr, IPAccessData[] ipAccessDataArr, ServerType serverType) { throw new NotSupportedException(); }
		public IPAccessData[] GetIpAccess(string sessionStr, ServerType serverType) { throw new NotSupportedException(); }
		public void SetTemporaryIPBlocking(string sessionStr, ServerType serverType, TemporaryIPBlockingData tbd) { throw new NotSupportedException(); }
		public TemporaryIPBlockingData GetTemporaryIPBlocking(string sessionStr, ServerType serverType) { throw new NotSupportedException(); }
		public void UnblockIP(string sessionStr, string IP, ServerType serverType) { throw new NotSupportedException(); }
		public IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr, ServerType serverType) { throw new NotSupportedException(); }
		public void SetTemporaryBadSenderBlocking(string sessionStr, TemporarySenderBlockingData tsb) { throw new NotSupportedException(); }
		public TemporarySenderBlockingData GetTemporaryBadSenderBlocking(string sessionStr) { throw new NotSupportedException(); }
		public SenderBlockInfo[] GetCurrentlyBlockedSenders(string sessionStr) { throw new NotSupportedException(); }
		public void UnblockSender(string sessionStr, string sender) { throw new NotSupportedException(); }
		public string InitializeSession() { throw new NotSupportedException(); }
		public Credential GetCredentials() { throw new NotSupportedException(); }
		public bool ChangeCredentials(string encryptedKey, byte[] currentName, byte[] currentPassword, byte[] newName, byte[] newPassword) { throw new NotSupportedException(); }
		public UserData Login(string initializationStr, byte[] emailAddress, byte[] password) { throw new NotSupportedException(); }
		public bool IsKeyValid(string key) { throw new NotSupportedException(); }
		public bool IsSessionValid(string sessionStr) { throw new NotSupportedException(); }
		public SmtpKillItem[] GetSmtpKillItems(string sessionStr) { throw new NotSupportedException(); }
		public void SetSmtpKillItems(string sessionStr, SmtpKillItem[] items) { throw new NotSupportedException(); }
		public GlobalUpdateField[] ListGlobalUpdateFields(string sessionStr) { throw new NotSupportedException(); }
		public void UpdateAllDomainSettings(string sessionStr, GlobalUpdate[] updateItems) { throw new NotSupportedException(); }
		public GlobalUpdateStatus GetGlobalUpdateStatus(string sessionStr) { throw new NotSupportedException(); }
		public SkinSettingsData GetSkinSettings(string domainName) { throw new NotSupportedException(); }
		public string[] GetMailListSubscribers(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public void SetMailListSubscribers(string sessionStr, string listAddress, string[] subscribers) { throw new NotSupportedException(); }
		public void AddMailListSubscribers(string sessionStr, string listAddress, string[] subscribers) { throw new NotSupportedException(); }
		public void RemoveMailListSubscribers(string sessionStr, string listAddress, string[] subscribers) { throw new NotSupportedException(); }
		public string[] GetMailListDigestSubscribers(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public void SetMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers) { throw new NotSupportedException(); }
		public void AddMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers) { throw new NotSupportedException(); }
		public void RemoveMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers) { throw new NotSupportedException(); }
		public void AddMailList(string sessionStr, string domainName, string listName, string moderator, string description) { throw new NotSupportedException(); }
		public void DeleteMailList(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public MailListBaseSettings GetMailListMainSettings(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public void SetMailListMainSettings(string sessionStr, string listAddress, MailListBaseSettings settings) { throw new NotSupportedException(); }
		public MailListDigestSettings GetMailListDigestSettings(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public void SetMailListDigestSettings(string sessionStr, string listAddress, MailListDigestSettings settings) { throw new NotSupportedException(); }
		public MailListListingItem[] GetMailListNames(string sessionStr, string domainName) { throw new NotSupportedException(); }
		public void SetMailListFile(string sessionStr, string listAddress, MailListFileType fileType, string text) { throw new NotSupportedException(); }
		public string GetMailListFile(string sessionStr, string listAddress, MailListFileType fileType) { throw new NotSupportedException(); }
		public string[] GetMailListPosterList(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public void SetMailListPosterList(string sessionStr, string listAddress, string[] posterList) { throw new NotSupportedException(); }
		public string[] GetMailListKillList(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public void SetMailListKillList(string sessionStr, string listAddress, string[] killList) { throw new NotSupportedException(); }
		public void SetForwardBlackList(string sessionStr, string[] forwardBlackList) { throw new NotSupportedException(); }
		public string[] GetForwardBlackList(string sessionStr) { throw new NotSupportedException(); }
		public MailboxInformation GetMailboxInformation(string sessionStr, string email) { throw new NotSupportedException(); }
		public void ClearFolder(string sessionStr, string email, string folderName) { throw new NotSupportedException(); }
		public void AttachMailboxFolders(string sessionStr, string email) { throw new NotSupportedException(); }
		public void ForceGarbageCollection(string sessionStr) { throw new NotSupportedException(); }
		public void CleanCache(string sessionStr) { throw new NotSupportedException(); }
		public void FreeMemory(string sessionStr) { throw new NotSupportedException(); }
	}
}
