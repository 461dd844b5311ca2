/*
 * Exposes a remote mail service as static methods that check for a shared remoting proxy and then
 * pass their arguments on to the IMail type. The static constructor registers a TCP client channel
 * at most once per AppDomain. The two Connect overloads build the proxy for a given host or for
 * loopback, both on port 17001 with the object URI Mail. The first wrapper call made while the
 * proxy is null goes through IsConnected, which builds a loopback proxy, so a caller that wants
 * another host calls Connect(address), which replaces whatever proxy is current. Beyond
 * forwarding, SendMessage checks its sender and recipients, SearchMailbox turns a search type into
 * a key and text pair, and one GetCurrentlyBlockedIPs overload answers locally without the
 * service.
 */
using System;
using System.Net;
using System.Collections;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Static facade over the remote IMail service. Every method first makes sure a proxy exists,
	/// then forwards its arguments unchanged. Session strings, validation and permissions are
	/// handled by the service, not here. Exceptions from the service pass through to the caller
	/// unchanged.
	/// </summary>
	public class RemoteMail
	{
		/// <summary>
		/// Loopback default, kept when host name resolution fails or returns no addresses.
		/// </summary>
		private static string localIP = "127.0.0.1";
		/// <summary>
		/// Connects lazily to the loopback endpoint on the first wrapper call, or after the proxy
		/// has been cleared. Every public call goes through this check, so an explicit
		/// Connect(address) made earlier is kept and not replaced.
		/// </summary>
		private static bool IsConnected
		{
			get
			{
				// Activator.GetObject only builds a remoting proxy and does not contact the
				// service. Reachability is therefore tested by the first real call, which throws a
				// remoting or socket exception rather than the "Not connected" message.
				if(mail == null)
				{
					Connect();
					// The field is read again after Connect. If it is still null, the getter
					// reports false, and each wrapper turns that into its fixed exception instead
					// of calling through a null reference.
					if(mail == null)
						return false;
				}
				// Once the field holds a proxy, true is returned with no further test. The same
				// proxy is reused for every later call, even after a forwarded call has failed,
				// because nothing here clears the field.
				return true;
			}
		}

		/// <summary>
		/// A single static proxy is shared by every caller in the AppDomain. Connect overwrites it
		/// without any locking, so concurrent calls may briefly see different endpoints.
		/// </summary>
		private static IMail mail = null;

		static RemoteMail()
		{
			// RemoteServers or RemoteSpool may have brought in the tcp channel already.
			if(ChannelServices.GetChannel("tcp") == null)
				ChannelServices.RegisterChannel(new TcpClientChannel());

			// Host lookup failures are swallowed on purpose, so that type initialisation cannot
			// fail. If it did, every later use of RemoteMail in the AppDomain would throw
			// TypeInitializationException. localIP then keeps its loopback default.
			try
			{
				// Both steps, fetching this machine's name and then resolving it, must succeed
				// before localIP can change.
				String strHostName = Dns.GetHostName();
				// If the host has several addresses, the first one in the resolver's order is
				// taken. It may be IPv4 or IPv6, depending on the resolver.
				IPHostEntry ipHostInfo  = Dns.GetHostByName(strHostName);
				IPAddress[] aryLocalAddr = ipHostInfo.AddressList;
				if(aryLocalAddr.Length > 0)
					localIP = aryLocalAddr[0].ToString ();
			}
			catch
			{}
		}


		public static void Connect(string webServerAddress)
		{
			try
			{
				// If Activator.GetObject throws for this URL, the catch swaps in a loopback proxy,
				// so a bad address is not reported to the caller. Only a failure of the loopback
				// attempt itself would escape.
				mail = (IMail) Activator.GetObject(typeof(EvbeDex.ZallaLio.Remoting.IMail), "tcp://" + webServerAddress + ":17001/Mail");
			}
			catch
			{
				// This fallback URL is the same one Connect() builds, so after a failed attempt
				// the facade behaves as if no address had been given.
				mail = (IMail) Activator.GetObject(typeof(EvbeDex.ZallaLio.Remoting.IMail), "tcp://127.0.0.1:17001/Mail");
			}
		}

		/// <summary>
		/// Targets loopback on port 17001 and has no catch, so an exception from
		/// Activator.GetObject reaches the caller. When this runs lazily from IsConnected, that
		/// caller is the wrapper method that triggered the connect.
		/// </summary>
		public static void Connect()
		{
			mail = (IMail) Activator.GetObject(typeof(EvbeDex.ZallaLio.Remoting.IMail), "tcp://127.0.0.1:17001/Mail");
		}

		public static void AddUser(string sessionStr, string domainName, UserData userData)
		{
			// This same guard opens every forwarding method. It throws a plain Exception with a
			// fixed message, so callers cannot catch a narrower type for "not connected".
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddUser(sessionStr, domainName, userData);
		}

		public static SystemAdminQuickStats GetSystemAdminQuickStats(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetSystemAdminQuickStats(sessionStr);
		}

		public static void UpdateUser(string sessionStr, string email, UserData userData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Here the user is found by a single email string, unlike AddUser and DeleteUser,
			// which take a domain name plus user data or a separate user name.
			mail.UpdateUser(sessionStr, email, userData);
		}

		public static MessageInfo GetMessageInfo(string sessionStr, string emailAddress, string folder, UInt32 uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// uid is an unsigned 32-bit value, so negative numbers cannot be passed and a caller
			// holding an int must convert it. Values from 0 to 4294967295 all reach the service
			// unchecked.
			return mail.GetMessageInfo(sessionStr, emailAddress, folder, uid);
		}

		public static FolderInfo GetFolderInfo(string sessionStr, string emailAddress, string folder)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetFolderInfo(sessionStr, emailAddress, folder);
		}

		public static void DeleteUser(string sessionStr, string domainName, string userName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The domain and the user name arrive as two separate strings; this wrapper does no
			// joining or splitting of them into an address.
			mail.DeleteUser(sessionStr, domainName, userName);
		}

		public static UserData GetUser(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetUser(sessionStr, email);
		}

		public static UserData GetPrimaryDomainAdmin(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Returns a full UserData for the primary administrator, whereas SetPrimaryDomainAdmin
			// below takes only the administrator's user name.
			return mail.GetPrimaryDomainAdmin(sessionStr, domainName);
		}

		public static void SetPrimaryDomainAdmin(string sessionStr, string domainName, string adminUserName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetPrimaryDomainAdmin(sessionStr, domainName, adminUserName);
		}

		public static void SetPassword(string sessionStr, string email, string oldPassword, string newPassword)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Old and new passwords travel as strings here, unlike Login and ChangeCredentials,
			// which take byte arrays. Neither password is compared or checked in this wrapper.
			mail.SetPassword(sessionStr, email, oldPassword, newPassword);
		}

		public static void SetSecurityLevel(string sessionStr, string email, SecurityFlagsData securityFlagsData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetSecurityLevel(sessionStr, email, securityFlagsData);
		}


		public static string GetDefaultDomainPath(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The path comes back as a string from the service; this wrapper neither checks nor
			// normalises it.
			return mail.GetDefaultDomainPath(sessionStr, domainName);
		}
		
		public static void AddDomain(string sessionStr, DomainData domainData)
		{			
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// No domain name is passed separately. The domain is described only by domainData,
			// unlike UpdateDomain, which takes both a name and the data.
			mail.AddDomain(sessionStr, domainData);
		}



		/// <summary>
		/// When deleteFiles is true, the service is also asked to remove the domain's files. This
		/// is passed through without confirmation.
		/// </summary>
		public static void DeleteDomain(string sessionStr, string name, bool deleteFiles)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteDomain(sessionStr, name, deleteFiles);
		}

		public static DomainData GetDomain(string sessionStr, string name)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetDomain(sessionStr, name);
		}
		
		public static void RenameDomain(string sessionStr, string oldName, string newName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// oldName comes before newName. Both are strings, so swapping them compiles and asks
			// for the rename in the opposite direction.
			mail.RenameDomain(sessionStr, oldName, newName);
		}
		
		public static void UpdateDomain(string sessionStr, string domainName, DomainData data)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.UpdateDomain(sessionStr, domainName, data);
		}

		public static void ReloadDomain(string sessionStr, string name)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// ReloadDomain and LoadDomain take the same two strings and differ only in the service
			// method they call.
			mail.ReloadDomain(sessionStr, name);
		}

        public static void LoadDomain(string sessionStr, string name)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            mail.LoadDomain(sessionStr, name);
        }

        public static DomainAliasData[] GetDomainAliases(string sessionStr, string domainName)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            // This overload limits the aliases to domainName, while the overload below sends only
            // the session.
            return mail.GetDomainAliases(sessionStr, domainName);
        }

        public static DomainAliasData[] GetDomainAliases(string sessionStr)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            // Without a domain name, the service's single-argument GetDomainAliases is called; no
            // filtering happens on this side.
            return mail.GetDomainAliases(sessionStr);
        }

        /// <summary>
        /// checkMx is forwarded to the service, which decides whether the alias's MX records are
        /// checked before it is added.
        /// </summary>
        public static void AddDomainAlias(string sessionStr, string aliasName, string domainName, bool checkMx)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

            mail.AddDomainAlias(sessionStr, aliasName, domainName, checkMx);
		}

		public static void DeleteDomainAlias(string sessionStr, string aliasName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Only the alias name is sent, with no domain name, so at this level an alias is
			// identified by that one string.
			mail.DeleteDomainAlias(sessionStr, aliasName);
		}

		public static DomainData[] ListDomains(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListDomains(sessionStr);
		}

		public static DomainData[] ListDomains(string sessionStr, string searchStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// searchStr is forwarded as given. An empty or null search string is not redirected to
			// the overload without a search.
			return mail.ListDomains(sessionStr, searchStr);
		}

		public static UserData[] ListUsers(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListUsers(sessionStr, domainName);
		}
		
		public static UserData[] ListUsers(string sessionStr, string domainName, string searchStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// As with ListDomains, the search string reaches the service unchanged, including when
			// it is null or empty.
			return mail.ListUsers(sessionStr, domainName, searchStr);
		}

		/// <summary>
		/// Email and password travel as byte arrays, while the session comes from an initialisation
		/// string. That string is presumably the one returned by InitializeSession, but the pairing
		/// is enforced only by the service.
		/// </summary>
		public static UserData Login(string initializationStr, byte[] email, byte[] password)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.Login(initializationStr, email, password);
		}

		public static Folder[] ListFolders(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ListFolders(sessionStr, email);
		}

		public static void AddFolder(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddFolder(sessionStr, email, folderName);
		}

		public static void DeleteFolder(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteFolder(sessionStr, email, folderName);
		}

		public static void RenameFolder(string sessionStr, string email, string folderName, string newFolderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// folderName is the current name and newFolderName the new one. Both are strings, so
			// the compiler cannot catch a swapped order.
			mail.RenameFolder(sessionStr, email, folderName, newFolderName);
		}

		public static MessageInfo[] GetRecentMessageList(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Forwards to the service's GetRecentMessageListing. The wrapper name differs from the
			// interface name.
			return mail.GetRecentMessageListing(sessionStr, email, folderName);
		}

		public static MessageListing GetMessageList(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The four GetMessageList overloads map to GetMessageListing overloads with the same
			// argument order. Only the UID-centred form returns a CenteredMessageListing.
			return mail.GetMessageListing(sessionStr, email, folderName);
		}

		public static MessageListing GetMessageList(string sessionStr, string email, string folderName, MessageSortType sortBy, bool sortAscending)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Adds a sort field and direction to the plain listing; passing sortAscending as false
			// asks for descending order.
			return mail.GetMessageListing(sessionStr, email, folderName, sortBy, sortAscending);
		}

		public static MessageListing GetMessageList(string sessionStr, string email, string folderName, int startIndex, int count, MessageSortType sortBy, bool sortAscending)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// startIndex and count pick a page of the sorted listing: startIndex 50 with count 25
			// asks for 25 entries beginning at position 50. Neither value is range-checked here,
			// so zero or negative numbers reach the service.
			return mail.GetMessageListing(sessionStr, email, folderName, startIndex, count, sortBy, sortAscending);
		}

		/// <summary>
		/// Asks for a window of messages around startingUID, with back entries before it and
		/// forward entries after it, in the chosen sort order.
		/// </summary>
		public static CenteredMessageListing GetMessageList(string sessionStr, string emailAddress, string folderName, UInt32 startingUID, int back, int forward, MessageSortType sortBy, bool sortAscending)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// For example, back 10 and forward 10 asks for up to ten entries on each side of
			// startingUID. back and forward are signed and unchecked, while startingUID is
			// unsigned.
			return mail.GetMessageListing(sessionStr, emailAddress, folderName, startingUID, back, forward, sortBy, sortAscending);
		}

		public static void ExpungeMessages(string sessionStr, string email, string folderName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Names a folder but no UIDs, so which messages are expunged is decided by the
			// service.
			mail.ExpungeMessages(sessionStr, email, folderName);
		}

		public static void UpdateBayesianStatistics(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Takes only a session string and names no mailbox or message, unlike ReportSpam and
			// ReportAsNotSpam, which each name one message by folder and UID.
			mail.UpdateBayesianStatistics(sessionStr);
		}

		public static void ReportAsNotSpam(string sessionStr, string emailAddress, string folderName, UInt32 uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// "Not spam" is forwarded as the service's ReportHam.
			mail.ReportHam(sessionStr, emailAddress, folderName, uid);
		}

		public static void ReportSpam(string sessionStr, string emailAddress, string folderName, UInt32 uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.ReportSpam(sessionStr, emailAddress, folderName, uid);
		}

		public static void MoveMessagesToDeletedItems(string sessionStr, string email, string folder)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// No UID is passed, so this call identifies messages only by mailbox and folder.
			mail.MoveMessagesToDeletedItems(sessionStr, email, folder);
		}

		public static void StoreMessageFlags(string sessionStr, string email, string folderName, UInt32 uid, MessageFlagsUpdateData messageFlags)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// One UID per call, so flagging several messages takes one remote round trip for each.
			mail.StoreMessageFlags(sessionStr, email, folderName, uid, messageFlags);
		}

		public static MessageData GetMessage(string sessionStr, string email, string folderName, UInt32 uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMessage(sessionStr, email, folderName, uid);
		}

		public static string GetFullMessageText(string sessionStr, string emailAddress, string folderName, UInt32 messageUid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Returns the message as one string, unlike GetMessage, which returns a MessageData
			// object for the same UID.
			return mail.GetFullMessageText(sessionStr, emailAddress, folderName, messageUid);
		}

		public static MailboxInformation GetMailboxInformation(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetMailboxInformation(sessionStr, email);
		}

		/// <summary>
		/// The destination folder comes before the source folder and UID. Swapping them copies in
		/// the wrong direction without any compile error, because both are strings.
		/// </summary>
		public static void CopyMessage(string sessionStr, string email, string destFolder, string folder, UInt32 uid)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.CopyMessage(sessionStr, email, destFolder, folder, uid);
		}

		public static MessagePartData GetMessagePart(string sessionStr, string email, string folderName, UInt32 uid, int partID)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// partID is a signed int and is not range-checked here, so a value such as -1 is
			// forwarded as it is.
			return mail.GetMessagePart(sessionStr, email, folderName, uid, partID);
		}
	
		public static void SendMessage(string sessionStr, string email, string[] recipientsArr, string messageText)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Recipients and sender are checked only after the connection check, so an unreachable
			// service is reported first. A null recipient array or null sender throws
			// NullReferenceException here rather than this message. A sender made only of
			// whitespace counts as empty.
			if(recipientsArr.Length == 0 || email.Trim().Length == 0)
					throw new Exception("The from address and recipient list cannot be empty.");

			// Only the array length and the trimmed sender are tested, so an array holding one
			// empty string has Length 1 and passes. sessionStr and messageText are not checked at
			// all.
			mail.SendMessage(sessionStr, email, recipientsArr, messageText);
		}

		public static void SaveDraftMessage(string sessionStr, string emailAddress, string messageText)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Unlike SendMessage, no sender or recipient check is made; only the connection guard
			// runs before the draft is forwarded.
			mail.SaveDraftMessage(sessionStr, emailAddress, messageText);
		}

		public static MailboxForwardList GetForwardList(string sessionStr, string emailAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetForwardList(sessionStr, emailAddress);
		}

		public static void SetForwardList(string sessionStr, string emailAddress, MailboxForwardList forwardList)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The whole MailboxForwardList is sent at once; this class has no call for adding or
			// removing a single forward.
			mail.SetForwardList(sessionStr, emailAddress, forwardList);
		}

		public static AliasData GetAlias(string sessionStr, string domainName, string forwardName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// GetAlias and DeleteAlias pick an alias by forwardName, while AddAlias and
			// UpdateAlias send a full AliasData.
			return mail.GetAlias(sessionStr, domainName, forwardName);
		}

		public static void AddAlias(string sessionStr, string domainName, AliasData aliasData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddAlias(sessionStr, domainName, aliasData);
		}

		public static void DeleteAlias(string sessionStr, string domainName, string forwardName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteAlias(sessionStr, domainName, forwardName);
		}

		public static void UpdateAlias(string sessionStr, string domainName, AliasData aliasData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.UpdateAlias(sessionStr, domainName, aliasData);
		}

		/// <summary>
		/// Returns the untyped ArrayList from the service's GetAliasList, so callers must cast the
		/// elements themselves.
		/// </summary>
		public static ArrayList ListAliass(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetAliasList(sessionStr, domainName);
		}

		public static UserMailSettingsData GetUsersMailSettings(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// Settings are exchanged as one UserMailSettingsData object in each direction; this
			// class has no per-field setter.
			return mail.GetUsersMailSettings(sessionStr, email);
		}

		public static void SetUsersMailSettings(string sessionStr, string email, UserMailSettingsData settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetUsersMailSettings(sessionStr, email, settings);
		}

		public static ContentFilterGroup[] GetUserContentFilters(string sessionStr, string emailAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// Content filters travel as a whole array of groups, both here and in
			// SetUserContentFilters.
			return mail.GetUserContentFilters(sessionStr, emailAddress);
		}

		public static void SetUserContentFilters(string sessionStr, string emailAddress, ContentFilterGroup[] filterGroups)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetUserContentFilters(sessionStr, emailAddress, filterGroups);
		}

		public static UserAutoResponseData GetUsersAutoResponseSettings(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetUsersAutoResponseSettings(sessionStr, email);
		}

		public static void SetUsersAutoResponseSettings(string sessionStr, string email, UserAutoResponseData responseData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetUsersAutoResponseSettings(sessionStr, email, responseData);
		}

		public static CustomVariableData[] GetUserCustomVariables(string sessionStr, string emailAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// The getter returns every custom variable as an array, while SetUserCustomVariable
			// below writes one name and value per call.
			return mail.GetUserCustomVariables(sessionStr, emailAddress);
		}

		public static void SetUserCustomVariable(string sessionStr, string emailAddress, string name, string val)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// name and val are forwarded as strings; empty or null values are not filtered here.
			mail.SetUserCustomVariable(sessionStr, emailAddress, name, val);
		}

		public static ContactData[] GetAddressBook(string sessionStr, string email)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetAddressBook(sessionStr, email);
		}

        public static ContactData[] GetAddressBookFavorites(string sessionStr, string email)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            // Favorites come back as ContactData like the full address book. SetAddressBook below
            // takes a single array, and there is no separate setter for favorites.
            return mail.GetAddressBookFavorites(sessionStr, email);
        }

		public static void SetAddressBook(string sessionStr, string email, ContactData[] addressBook)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetAddressBook(sessionStr, email, addressBook);
		}

		public static GlobalUpdateField[] ListGlobalUpdateFields(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.ListGlobalUpdateFields(sessionStr);
		}

		public static void UpdateAllDomainSettings(string sessionStr, GlobalUpdate[] updateItems)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// All updateItems go to the service in one call; the status is read separately through
			// GetGlobalUpdateStatus.
			mail.UpdateAllDomainSettings(sessionStr, updateItems);
		}

		public static GlobalUpdateStatus GetGlobalUpdateStatus(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetGlobalUpdateStatus(sessionStr);
		}

		public static void AddMailList(string sessionStr, string domainName, string listName, string moderator, string description)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// The list is created from domainName and listName, but most later list calls address
			// it by one listAddress string. GetMailListNames takes a domain name instead.
			mail.AddMailList(sessionStr, domainName, listName, moderator, description);
		}

		public static void DeleteMailList(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.DeleteMailList(sessionStr, listAddress);
		}

		public static MailListBaseSettings GetMailListMainSettings(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// Main and digest settings are separate objects, each with its own getter and setter
			// pair.
			return mail.GetMailListMainSettings(sessionStr, listAddress);
		}

		public static void SetMailListMainSettings(string sessionStr, string listAddress, MailListBaseSettings settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetMailListMainSettings(sessionStr, listAddress, settings);
		}

		public static MailListDigestSettings GetMailListDigestSettings(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetMailListDigestSettings(sessionStr, listAddress);
		}

		public static void SetMailListDigestSettings(string sessionStr, string listAddress, MailListDigestSettings settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetMailListDigestSettings(sessionStr, listAddress, settings);
		}

		public static MailListListingItem[] GetMailListNames(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetMailListNames(sessionStr, domainName);
		}

		public static string[] GetMailListSubscribers(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetMailListSubscribers(sessionStr, listAddress);
		}

		/// <summary>
		/// The Set… list methods pass the whole list to the service, while Add… and Remove… pass
		/// only the changes. The exact replace semantics belong to the service.
		/// </summary>
		public static void SetMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetMailListSubscribers(sessionStr, listAddress, subscribers);
		}

		public static void AddMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.AddMailListSubscribers(sessionStr, listAddress, subscribers);
		}

		public static void RemoveMailListSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.RemoveMailListSubscribers(sessionStr, listAddress, subscribers);
		}

		public static string[] GetMailListDigestSubscribers(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// The digest subscriber calls mirror the regular subscriber calls one for one, with
			// the same arguments.
			return mail.GetMailListDigestSubscribers(sessionStr, listAddress);
		}

		public static void SetMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetMailListDigestSubscribers(sessionStr, listAddress, subscribers);
		}

		public static void AddMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.AddMailListDigestSubscribers(sessionStr, listAddress, subscribers);
		}

		public static void RemoveMailListDigestSubscribers(string sessionStr, string listAddress, string[] subscribers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.RemoveMailListDigestSubscribers(sessionStr, listAddress, subscribers);
		}

		public static void SetMailListFile(string sessionStr, string listAddress, MailListFileType fileType, string text)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// fileType chooses which list file the text belongs to. The text itself is sent as one
			// string and is not checked.
			mail.SetMailListFile(sessionStr, listAddress, fileType, text);
		}

		public static string GetMailListFile(string sessionStr, string listAddress, MailListFileType fileType)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetMailListFile(sessionStr, listAddress, fileType);
		}

		public static string[] GetMailListPosterList(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// Poster and kill lists have only whole-list getters and setters, with no add or
			// remove calls like the subscriber lists.
			return mail.GetMailListPosterList(sessionStr, listAddress);
		}

		public static void SetMailListPosterList(string sessionStr, string listAddress, string[] posterList)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetMailListPosterList(sessionStr, listAddress, posterList);
		}

		public static string[] GetMailListKillList(string sessionStr, string listAddress)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetMailListKillList(sessionStr, listAddress);
		}

		public static void SetMailListKillList(string sessionStr, string listAddress, string[] killList)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetMailListKillList(sessionStr, listAddress, killList);
		}

		public static string[] GetForwardBlackList(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// Takes only a session, so the blacklist is requested without naming any domain or
			// list.
			return mail.GetForwardBlackList(sessionStr);
		}

		public static void SetForwardBlackList(string sessionStr, string[] forwardBlackList)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			mail.SetForwardBlackList(sessionStr, forwardBlackList);
		}

		public static MessageInfo[] SearchMailbox(string sessionStr, string email, string folderName, MailboxSearchType type, string searchStr)
		{
			// The pair is allocated before the connection check, so an unreachable service still
			// throws before any search term is built.
			string[] searchArr = new string[2];
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Each case builds a two-element search pair: an IMAP-style search key in slot 0 and
			// the caller's text, unchanged, in slot 1. For example,
			// MailboxSearchType.GreaterThanSize with "50000" becomes { "LARGER", "50000" }. The
			// service receives the pair as given, so the date and size strings must already be in
			// a form it accepts.
			switch(type)
			{
				case MailboxSearchType.From:
					searchArr[0] = "FROM";
					searchArr[1] = searchStr;
					break;
				// Both date directions send the caller's text unchanged. Because the parameter is
				// a string rather than a DateTime, no date formatting happens in this method.
				case MailboxSearchType.GreaterThanDate:
					searchArr[0] = "SENTSINCE";
					searchArr[1] = searchStr;
					break;
				// The size value stays text, so this method never parses it; "50000" and "50k" are
				// both forwarded as given.
				case MailboxSearchType.GreaterThanSize:
					searchArr[0] = "LARGER";
					searchArr[1] = searchStr;
					break;
				case MailboxSearchType.LessThanDate:
					searchArr[0] = "SENTBEFORE";
					searchArr[1] = searchStr;
					break;
				case MailboxSearchType.LessThanSize:
					searchArr[0] = "SMALLER";
					searchArr[1] = searchStr;
					break;
				// OnDate uses SENTON, the single-day key alongside SENTSINCE for GreaterThanDate
				// and SENTBEFORE for LessThanDate.
				case MailboxSearchType.OnDate:
					searchArr[0] = "SENTON";
					searchArr[1] = searchStr;
					break;
				// Subject and Body searches put the caller's text in slot 1 with no quoting,
				// trimming or case change.
				case MailboxSearchType.Subject:
					searchArr[0] = "SUBJECT";
					searchArr[1] = searchStr;
					break;
				case MailboxSearchType.Body:
					searchArr[0] = "BODY";
					searchArr[1] = searchStr;
					break;
				// An unrecognised search type returns an empty array and never calls the service,
				// so callers cannot tell it apart from a search with no matches.
				default:
					return new MessageInfo[0];
			}

			// Reaching this line means a known type filled both slots, since the default case has
			// already returned.
			return mail.SearchMailbox(sessionStr, email, folderName, searchArr);
		}

		/// <summary>
		/// The statistics searches forward both dates unchanged. Any range checking, and whether
		/// the end date is inclusive, is decided by the service.
		/// </summary>
		public static ArrayList SystemStatSearchByDomain(string sessionStr, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.SystemStatSearchByDomain(sessionStr, dateStart, dateEnd);
		}

		/// <summary>
		/// Returns one StatisticData for the domain, while the By… variants return untyped
		/// ArrayLists whose element types come from the service.
		/// </summary>
		public static StatisticData DomainStatSearch(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.DomainStatSearch(sessionStr, domainName, dateStart, dateEnd);
		}

		public static ArrayList DomainStatSearchByUser(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.DomainStatSearchByUser(sessionStr, domainName, dateStart, dateEnd);
		}

		public static ArrayList DomainStatSearchByAlias(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.DomainStatSearchByAlias(sessionStr, domainName, dateStart, dateEnd);
		}


		public static ArrayList DomainStatSearchByList(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.DomainStatSearchByList(sessionStr, domainName, dateStart, dateEnd);
		}


		public static ArrayList DomainStatSearchByUserType(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.DomainStatSearchByUserType(sessionStr, domainName, dateStart, dateEnd);
		}

		public static ArrayList DomainStatSearchByOther(string sessionStr, string domainName, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.DomainStatSearchByOther(sessionStr, domainName, dateStart, dateEnd);
		}


		public static StatisticData StatSearch(string sessionStr, string email, DateTime dateStart, DateTime dateEnd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Per-user statistics map to the service's UserStatSearch.
			return mail.UserStatSearch(sessionStr, email, dateStart, dateEnd);
		}


		public static GlobalMailSettingsData GetGlobalMailSettings(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetGlobalMailSettings(sessionStr);
		}

		public static void SetGlobalMailSettings(string sessionStr, GlobalMailSettingsData globalSettings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The whole GlobalMailSettingsData is sent in one call, matching the object returned
			// by the getter above.
			mail.SetGlobalMailSettings(sessionStr, globalSettings);
		}

		public static TemporarySenderBlockingData GetTemporaryBadSenderBlocking(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetTemporaryBadSenderBlocking(sessionStr);
		}

		public static void SetTemporaryBadSenderBlocking(string sessionStr, TemporarySenderBlockingData tsb)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetTemporaryBadSenderBlocking(sessionStr, tsb);
		}

		public static SenderBlockInfo[] GetCurrentlyBlockedSenders(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetCurrentlyBlockedSenders(sessionStr);
		}

		public static void UnblockSender(string sessionStr, string sender)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The sender is sent as a plain string; no parsing, and no lookup against
			// GetCurrentlyBlockedSenders, happens here.
			mail.UnblockSender(sessionStr, sender);
		}

		public static IPAccessData[] GetIpAccess(string sessionStr, ServerType serverType)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// serverType picks which server's IP access list is read; the matching setter takes it
			// as its last argument.
			return mail.GetIpAccess(sessionStr, serverType);
		}

		/// <summary>
		/// The serverType argument picks which server's access list is replaced. It comes last here
		/// but second in SetTemporaryIPBlocking.
		/// </summary>
		public static void SetIpAccess(string sessionStr, IPAccessData[] ipAccessDataArr, ServerType serverType)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetIpAccess(sessionStr, ipAccessDataArr, serverType);
		}

		public static void SetTemporaryIPBlocking(string sessionStr, ServerType serverType, TemporaryIPBlockingData tbd)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetTemporaryIPBlocking(sessionStr, serverType, tbd);
		}

		public static TemporaryIPBlockingData GetTemporaryIPBlocking(string sessionStr, ServerType serverType)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetTemporaryIPBlocking(sessionStr, serverType);
		}

		public static void UnblockIP(string sessionStr, string IP, ServerType serverType)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The IP travels as a string and is not parsed, so malformed text reaches the service;
			// serverType goes with it as the last argument.
			mail.UnblockIP(sessionStr, IP, serverType);
		}

		public static IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr, ServerType serverType)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// This overload passes serverType to the service. The overload without it further down
			// does not call the service at all.
			return mail.GetCurrentlyBlockedIPs(sessionStr, serverType);
		}

		public static SpamCheckData[] GetAvailableSpamChecks(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetAvailableSpamChecks(sessionStr);
		}

		public static SpamSettingsData GetGlobalSpamSettings(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetGlobalSpamSettings(sessionStr);
		}

		public static void SetGlobalSpamSettings(string sessionStr, SpamSettingsData spamSettingsData)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetGlobalSpamSettings(sessionStr, spamSettingsData);
		}

		public static string[] GetSmarthostServers(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetSmarthostServers(sessionStr);
		}

		public static void SetSmarthostServers(string sessionStr, string[] servers)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Server names are sent as strings in one array, with no host or port parsing in this
			// method.
			mail.SetSmarthostServers(sessionStr, servers);
		}

		public static DomainForwardingData GetDomainForwarding(string sessionStr, bool includeDomains)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// includeDomains is forwarded as a flag; what it adds to the result is decided by the
			// service.
			return mail.GetDomainForwarding(sessionStr, includeDomains);
		}

		public static void SetDomainForwarding(string sessionStr, DomainForwardingData domainForwarding)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetDomainForwarding(sessionStr, domainForwarding);
		}

		/// <summary>
		/// blockID selects an existing forwarding block. AddDomainForwardingBlock takes no ID, so
		/// any new ID is assigned by the service.
		/// </summary>
		public static DomainForwardingBlockData GetDomainForwardingBlock(string sessionStr, int blockID)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetDomainForwardingBlock(sessionStr, blockID);
		}

		public static void SetDomainForwardingBlock(string sessionStr, int blockID, string targetAddress, string[] domains)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// blockID chooses the block to change, and targetAddress and domains are sent with it
			// unchanged in the same call.
			mail.SetDomainForwardingBlock(sessionStr, blockID, targetAddress, domains);
		}

		public static void AddDomainForwardingBlock(string sessionStr, string targetAddress, string[] domains)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.AddDomainForwardingBlock(sessionStr, targetAddress, domains);
		}

		public static void DeleteDomainForwardingBlock(string sessionStr, int blockID)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.DeleteDomainForwardingBlock(sessionStr, blockID);
		}

		/// <summary>
		/// Takes no session string, so it can be called before login.
		/// </summary>
		public static SkinSettingsData GetSkinSettings(string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetSkinSettings(domainName);
		}

		public static DomainSettingsData GetDomainSettings(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Domain settings are exchanged as one DomainSettingsData object, like the per-user
			// mail settings.
			return mail.GetDomainSettings(sessionStr, domainName);
		}

		public static void SetDomainSettings(string sessionStr, string domainName, DomainSettingsData settings)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetDomainSettings(sessionStr, domainName, settings);
		}

		public static ContentFilterGroup[] GetDomainContentFilters(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetDomainContentFilters(sessionStr, domainName);
		}

		public static void SetDomainContentFilters(string sessionStr, string domainName, ContentFilterGroup[] filterGroups)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			mail.SetDomainContentFilters(sessionStr, domainName, filterGroups);
		}

		public static void SetDomainCustomVariable(string sessionStr, string domainName, string name, string val)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// Mirrors SetUserCustomVariable at domain level: one name and value per call, with the
			// whole set read back through GetDomainCustomVariables.
			mail.SetDomainCustomVariable(sessionStr, domainName, name, val);
		}

		public static CustomVariableData[] GetDomainCustomVariables(string sessionStr, string domainName)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetDomainCustomVariables(sessionStr, domainName);
		}

		/// <summary>
		/// Needs no existing session. The returned string is what later calls are made with.
		/// </summary>
		public static string InitializeSession()
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.InitializeSession();
		}

		/// <summary>
		/// Takes no session string.
		/// </summary>
		public static Credential GetCredentials()
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.GetCredentials();
		}

		/// <summary>
		/// Credentials are passed as byte arrays together with a key string. The result reports
		/// whether the service accepted the change, rather than throwing on rejection.
		/// </summary>
		public static bool ChangeCredentials(string encryptedKey, byte[] currentName, byte[] currentPassword, byte[] newName, byte[] newPassword)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			return mail.ChangeCredentials(encryptedKey, currentName, currentPassword, newName, newPassword);
		}

		public static bool IsKeyValid(string key)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// The service's answer is returned as it is. An unreachable service surfaces as an
			// exception, not as false.
			return mail.IsKeyValid(key);
		}

		public static bool IsSessionValid(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");

			// As with IsKeyValid, false comes only from the service, while a missing proxy or a
			// failed call throws instead.
			return mail.IsSessionValid(sessionStr);
		}

		public static SmtpKillItem[] GetSmtpKillItems(string sessionStr)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			return mail.GetSmtpKillItems(sessionStr);
		}

		public static void SetSmtpKillItems(string sessionStr, SmtpKillItem[] items)
		{
			if(!IsConnected)
				throw new Exception("Not connected to remote server.");
			
			// The whole SmtpKillItem array is sent in one call, matching what GetSmtpKillItems
			// returns.
			mail.SetSmtpKillItems(sessionStr, items);
		}

        public static IpBlockInfo[] GetCurrentlyBlockedIPs(string sessionStr)
        {
            // Returns a new empty array on each call, without the connection guard or any remote
            // call, so the result has zero entries whether or not the service is reachable.
            return new IpBlockInfo[0];
        }

        /// <summary>
        /// Forwards the folder clear to the service without confirmation. ExpungeMessages and
        /// MoveMessagesToDeletedItems are separate operations.
        /// </summary>
        public static void ClearFolder(string sessionStr, string email, string folderName)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            mail.ClearFolder(sessionStr, email, folderName);
        }

        public static void AttachMailboxFolders(string sessionStr, string email)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            // Names a mailbox but no folder; only the session and email reach the service.
            mail.AttachMailboxFolders(sessionStr, email);
        }

        /// <summary>
        /// The maintenance calls below act on the service process, not on this client, and each one
        /// needs a session string.
        /// </summary>
        public static void ForceGarbageCollection(string sessionStr)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            mail.ForceGarbageCollection(sessionStr);
        }

        public static void CleanCache(string sessionStr)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            mail.CleanCache(sessionStr);
        }

        public static void FreeMemory(string sessionStr)
        {
            if (!IsConnected)
                throw new Exception("Not connected to remote server.");

            mail.FreeMemory(sessionStr);
        }
	}
}
