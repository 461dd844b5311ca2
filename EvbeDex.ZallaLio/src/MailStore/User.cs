/*
 * Holds one mail user's account data and mail settings, reads and writes them as an XML config
 * file in the user's mailbox directory, and reads or replaces the user's address book through
 * DataManager. Load resets the fields to their defaults, then streams the file with XmlTextReader.
 * Each recognised non-empty section element goes to a loader that consumes nodes until that
 * section's end tag, and a missing file just leaves the defaults. Save writes every section to a
 * temp file and hands the temp, backup and final paths to DataManager.CommitTempFile, so the live
 * file changes only after a complete write. Config reads and writes share one lock, and
 * address-book access uses another.
 */
using System;
using System.Collections;
using System.Xml;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// One instance per user and mailbox directory. The constructor only records the name and path,
	/// so callers must call Load before the settings reflect the file. Changes made through the
	/// setters persist only when Save runs, which the Guid getter and Create do themselves.
	/// </summary>
	public class User
	{
		/// <summary>
		/// Key handed to CryptographyHelper both by EncodeToBase64 in Save_UserConfig and by
		/// DecodeFromBase64 in LoadSection_UserConfig; if decoding throws, the password reads as
		/// empty.
		/// </summary>
		private const string PASSWORDKEY = "CHANGE_ME_KEY_16";

		/// <summary>
		/// Defaults that Clear restores before each Load and that Save_UserConfig compares against.
		/// An optional element is written only when its value differs from its default, so a value
		/// equal to the default is omitted and reloads as that same default.
		/// </summary>
		public const int DEFAULT_maxMailboxSize = 100;
		public const bool DEFAULT_lockPassword = false;

		public const string DEFAULT_fullName = "";
		public const string DEFAULT_userName = "";
		public const string DEFAULT_password = "";
		public const string DEFAULT_encryptedPassword = "";
		public const string DEFAULT_guid = "";
		public const string DEFAULT_mailboxPath = "";

		/// <summary>
		/// Per-instance lock held by Load and Save; two User objects for the same mailbox do not
		/// share it.
		/// </summary>
		private object userLockObj = new object();

		private SecurityFlags securityFlags = new SecurityFlags();

		private string fullName = DEFAULT_fullName;
		private string userName = DEFAULT_userName;
		private string password = DEFAULT_password;
		private string guid = DEFAULT_guid;
		private bool lockPassword = DEFAULT_lockPassword;
		/// <summary>
		/// Last encoded form of the password that was read or written. Save_UserConfig recomputes
		/// it from password on every save, so setting Password is enough to change what gets
		/// stored.
		/// </summary>
		private string encryptedPassword = DEFAULT_encryptedPassword;

		private string mailboxPath = DEFAULT_mailboxPath;
        /// <summary>
        /// Public field, so writes bypass any property; it is saved only when it differs from 100.
        /// </summary>
        public int maxMailboxSize = DEFAULT_maxMailboxSize;
		/// <summary>
		/// Forward addresses as strings. Save_ForwardList writes them trimmed, and
		/// LoadSection_ForwardList appends each non-blank address it reads.
		/// </summary>
		private ArrayList forwardList = new ArrayList();
		private MailSettings settings = new MailSettings();

		/// <summary>
		/// Set true only at the end of Load, after the file has been read or found missing; an
		/// exception while parsing leaves it unchanged.
		/// </summary>
		private bool isLoaded = false;

		/// <summary>
		/// Guards reading and saving the address book dataset, separately from userLockObj, so
		/// address book access does not wait on config file I/O.
		/// </summary>
		private object addressBookLockObj = new object();

		public string UserConfigFile
		{
			get { return System.IO.Path.Combine(mailboxPath, "userConfig.xml"); }
		}

		/// <summary>
		/// Save writes UserConfigTempFile first, then passes the temp path, this backup path and
		/// UserConfigFile to DataManager.CommitTempFile.
		/// </summary>
		public string UserConfigBackupFile
		{
			get { return System.IO.Path.Combine(mailboxPath, "userConfig_bak.xml"); }
		}

		public string UserConfigTempFile
		{
			get { return System.IO.Path.Combine(mailboxPath, "userConfig_temp.xml"); }
		}

		public bool IsLoaded
		{
			get { return isLoaded; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public bool LockPassword
		{
			get { return lockPassword; }
			set { lockPassword = value; }
		}

		public SecurityFlags Security
		{
			get { return securityFlags; }
			set { securityFlags = value; }
		}

		public string UserName
		{
			get { return userName; }
		}

		public bool EnableAnimations
		{
			// With no settings object, the getter reports true and the setter does nothing.
			get { return settings == null || settings.enableAnimations; }
			set { if (settings != null) settings.enableAnimations = value; }
		}

		public string FullName
		{
			get { return fullName; }
			set { fullName = value; }
		}

		public string MailboxPath
		{
			get { return mailboxPath; }
		}

		public MailSettings Settings
		{
			get { return settings; }
		}

		public string Guid
		{
			get
			{
				// The first read while empty assigns a 32-character hex GUID ("n" format, no
				// hyphens) and saves at once, so the identifier stays stable. Save_UserConfig
				// reads the guid field directly, so this Save does not re-enter the getter.
				if (guid.Length == 0)
				{
					guid = System.Guid.NewGuid().ToString("n");
					Save();
				}

				return guid;
			}
		}

		public ArrayList ForwardList
		{
			// Returns a shallow copy, so adding to or removing from the result does not change the
			// user's list; the setter, by contrast, keeps the caller's own list object.
			get { return (ArrayList) forwardList.Clone(); }
			set { forwardList = value; }
		}
		
		
		public ArrayList AddressBook
		{
			get
			{
				// Builds Contact objects from the rows DataManager returns for this mailbox, all
				// under addressBookLockObj so the setter cannot save part way through.
				ArrayList retList = new ArrayList();
				Contact c;
				lock (addressBookLockObj)
				{
					DataSets.AddressBookDataSet ds = DataManager.GetAddressBookDataSet(MailboxPath);
					
					bool idChanged = false;
					foreach (DataSets.AddressBookDataSet.ContactRow row in ds.Contact.Rows)
					{
						c = new Contact();
						
						// Rows lacking an id get a new hyphenated GUID. The dataset is saved back
						// once after the loop, and only when at least one id was filled in, so a
						// plain read normally writes nothing.
						if (row.IsidNull() || row.id.Length == 0)
						{
							row.id = System.Guid.NewGuid().ToString();
							idChanged = true;
						}
						c.id = row.id;
						
						if (!row.IsbirthDateNull()) c.birthDate = row.birthDate;
						if (!row.IsbusCityNull()) c.busCity = row.busCity;
						if (!row.IsbusCountryNull()) c.busCountry = row.busCountry;
						if (!row.IsbusPhoneNull()) c.busPhone = row.busPhone;
						if (!row.IsbusStateNull()) c.busState = row.busState;
						if (!row.IsbusStreetNull()) c.busStreet = row.busStreet;
						if (!row.IsbusZipNull()) c.busZip = row.busZip;
						if (!row.IscompanyNull()) c.company = row.company;
						if (!row.IsemailNull()) c.email = row.email;
						// Name precedence runs firstName, then lastName appended with a space and
						// trimmed, then a non-empty fullName that replaces both. For example,
						// firstName "Ann", lastName "Lee" and a null fullName give "Ann Lee",
						// while a fullName of "A. Lee" wins over both.
						if (!row.IsfirstNameNull()) c.fullName = row.firstName;
						if (!row.IslastNameNull()) c.fullName = (c.fullName + " " + row.lastName).Trim();
						if (!row.IsfullNameNull() && row.fullName.Length > 0) c.fullName = row.fullName;
						if (!row.IshomeCityNull()) c.homeCity = row.homeCity;
						if (!row.IshomeCountryNull()) c.homeCountry = row.homeCountry;
						if (!row.IshomePhoneNull()) c.homePhone = row.homePhone;
						if (!row.IshomeStateNull()) c.homeState = row.homeState;
						if (!row.IshomeStreetNull()) c.homeStreet = row.homeStreet;
						if (!row.IshomeZipNull()) c.homeZip = row.homeZip;
						if (!row.IsimNull()) c.im = row.im;
						if (!row.IsjobTitleNull()) c.jobTitle = row.jobTitle;
						if (!row.IsmobilePhoneNull()) c.mobilePhone = row.mobilePhone;
						if (!row.IswebPageNull()) c.webPage = row.webPage;
						if (!row.IsfavoriteRatingNull()) c.favoriteRating = row.favoriteRating;

						retList.Add(c);
					}
					
					if (idChanged) DataManager.Save(ds, MailboxPath);
				}

				return retList;
			}
			set
			{
				// Replaces the whole address book: a new empty dataset is filled from value and
				// saved, so any contact not in value is removed. Only the save itself runs under
				// addressBookLockObj.
				DataSets.AddressBookDataSet ds = new DataSets.AddressBookDataSet();
				DataSets.AddressBookDataSet.ContactRow newRow;
				foreach (Contact c in value)
				{
					newRow = ds.Contact.NewContactRow();
					// Missing ids are generated and written back onto the caller's Contact, so the
					// caller holds the stored id; c.id must not be null here.
					if (c.id.Length == 0) c.id = System.Guid.NewGuid().ToString();
					newRow.id = c.id;
					newRow.birthDate = c.birthDate;
					newRow.busCity = c.busCity;
					newRow.busCountry = c.busCountry;
					newRow.busPhone = c.busPhone;
					newRow.busState = c.busState;
					newRow.busStreet = c.busStreet;
					newRow.busZip = c.busZip;
					newRow.company = c.company;
					newRow.email = c.email;
					// First and last names are stored empty, so on the next read the getter's
					// precedence ends with fullName alone.
					newRow.firstName = "";
					newRow.fullName = c.fullName;
					newRow.homeCity = c.homeCity;
					newRow.homeCountry = c.homeCountry;
					newRow.homePhone = c.homePhone;
					newRow.homeState = c.homeState;
					newRow.homeStreet = c.homeStreet;
					newRow.homeZip = c.homeZip;
					newRow.im = c.im;
					newRow.jobTitle = c.jobTitle;
					newRow.lastName = "";
					newRow.mobilePhone = c.mobilePhone;
					newRow.webPage = c.webPage;
					newRow.favoriteRating = c.favoriteRating;

					ds.Contact.AddContactRow(newRow);
				}
				lock (addressBookLockObj)
				{
					DataManager.Save(ds, MailboxPath);
				}
			}
		}

		private string ConfigFilePath
		{
			get { return this.mailboxPath + @"userConfig.xml"; }
		}

		/// <summary>
		/// Sets only the user name and directory; settings stay at their field initialisers until
		/// Load. The userName element in the file can later replace the name given here.
		/// </summary>
		public User(string directory, string userName)
		{
			this.userName = userName;
			this.mailboxPath = directory;
			this.isLoaded = false;
		}

		/// <summary>
		/// Restores the defaults for password, name, security flags, guid, mailbox limit and mail
		/// settings before Load reads the file; userName and mailboxPath are kept.
		/// </summary>
		private void Clear()
		{
			securityFlags = new SecurityFlags();
			fullName = DEFAULT_fullName;
			password = DEFAULT_password;
			guid = DEFAULT_guid;
			lockPassword = DEFAULT_lockPassword;
			encryptedPassword = DEFAULT_encryptedPassword;
			maxMailboxSize = DEFAULT_maxMailboxSize;

			settings.Clear();
		}

		public override string ToString()
		{
			return this.fullName;
		}

		/// <summary>
		/// Upper-cases the user name, so names differing only in letter case give the same key; the
		/// static overload gives the same key from a bare name.
		/// </summary>
		public string GetHashKey()
		{
			return this.userName.ToUpper();
		}

		/// <summary>
		/// Loads the user settings.
		/// </summary>
		public void Load()
		{
			XmlTextReader reader = null;

			// Fields are reset first, so any section absent from the file ends at its default
			// instead of keeping an earlier value.
			Clear();

			lock (userLockObj)
			{
				// A missing config file counts as a user with defaults. Other exceptions, such as
				// malformed XML or unparsable numbers from the section loaders, propagate out of
				// Load after finally closes the reader.
				try
				{
					reader = new XmlTextReader(this.UserConfigFile);
					// A null resolver stops the reader from fetching external DTDs or entities
					// that the file references.
					reader.XmlResolver = null;
					while (reader.Read())
					{
						// Only non-empty elements are dispatched, so a self-closing section such
						// as <ForwardList/> is skipped. The UserDataSet root written by Save
						// matches no case, so reading simply continues into its children.
						if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
						{
							switch (reader.Name.ToLower())
							{
								case "userconfig":			this.LoadSection_UserConfig(reader); break;
								case "usersettings":		this.LoadSection_UserSettings(reader); break;
								case "forwardlist":			this.LoadSection_ForwardList(reader); break;
								case "autoresponders":		this.LoadSection_AutoResponders(reader); break;
								case "customvariables":		this.LoadSection_CustomVariables(reader); break;
								// Errors here are swallowed and leave the earlier groups in place.
								// This assignment also replaces any group that an earlier legacy
								// ContentFilters section converted, so the order of sections in
								// the file matters.
								case "contentfiltergroups":
									try { settings.contentFilterGroups = ContentFilterGroup.LoadGroupsFromXml(reader); }
									catch { }
									break;
								case "whitelist":			this.LoadSection_WhiteList(reader); break;
								// Legacy single-filter section, converted into one extra content
								// filter group appended to the groups loaded so far.
								case "contentfilters":		this.LoadSection_OldContentFilters(reader); break;
								case "autocleanoptions":	this.Load_AutoCleanOptions(reader); break;
							}
						}
					}
				}
				catch (System.IO.FileNotFoundException) { }
				finally
				{
					if (reader != null) reader.Close();
				}
			}

			this.isLoaded = true;
		}

		/// <summary>
		/// Collects one AutoCleanSetting per AutoCleanOption element and reads the OverrideActive
		/// text, both matched case-insensitively. bool.Parse throws on text other than true or
		/// false, which ends Load with an exception.
		/// </summary>
		private void Load_AutoCleanOptions(XmlTextReader reader)
		{
			ArrayList autoCleanList = new ArrayList();
			string section = "";
			// All section loaders share this pattern. A start element records its name in section,
			// and the next Text node is taken as that element's value. The loop stops at the
			// section's own end tag, so the caller's Read loop resumes after it. Indentation
			// arrives as Whitespace nodes and is ignored.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "autocleanoptions") break;
				else if (reader.NodeType == XmlNodeType.Element)
				{
					section = reader.Name;
					switch (section.ToLower())
					{
						case "autocleanoption":		autoCleanList.Add(AutoCleanSetting.LoadFromXml(reader, "autocleanoption")); break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (section.ToLower())
					{
						case "overrideactive":		settings.autoCleanOverrideActive = bool.Parse(reader.Value); break;
					}
				}
			}
			
			// Always replaces autoCleanUserSettings, with an empty array when the section lists no
			// options.
			settings.autoCleanUserSettings = (AutoCleanSetting[]) autoCleanList.ToArray(typeof(AutoCleanSetting));
		}

		/// <summary>
		/// Reads the fields of one old-style filter; if a field appears more than once, its last
		/// value wins.
		/// </summary>
		private void LoadSection_OldContentFilters(XmlTextReader reader)
		{
			string section = "";
			string searchString = "";
			int threshold = 0;
			string field = "";
			string type = "";
			string action = "";
			string actionArgument = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "contentfilters") break;
				else if (reader.NodeType == XmlNodeType.Element) section = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (section.ToLower())
					{
						case "searchstring":		searchString = reader.Value.Trim(); break;
						case "threshold":			threshold = System.Convert.ToInt32(reader.Value);break;
						case "field":				field = reader.Value; break;
						case "type":				type = reader.Value.ToLower(); break;
						case "action":				action = reader.Value; break;
						case "actionargument":		actionArgument = reader.Value; break;
					}
				}
			}


			// Negated match types have no conversion, so the section adds no group at all.
			if (type == "doesntcontain" || type == "doesntequal") return;

			bool convertOk = true;
			// The new group id is one past the highest existing id, starting at 1: existing ids 1
			// and 4 give 5, and no groups give 1.
			int groupId = 1;
			ArrayList groupList = new ArrayList();
			ContentFilterGroup newGroup;
			foreach (ContentFilterGroup g in settings.contentFilterGroups)
			{
				if (g.id >= groupId) groupId = g.id + 1;
				groupList.Add(g);
			}

			// The group name joins the lower-cased type and the trimmed search text, e.g.
			// "contains: invoice".
			newGroup = new ContentFilterGroup(groupId, type + ": " + searchString);
			// Each old field name maps to one ContentFilter2 with "contains" matching; an unknown
			// field marks the conversion failed and the group is dropped.
			switch (field.ToLower())
			{
				case "subject":
					newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInSubject", "contains") };
					break;
				case "fromaddress":
					newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInFrom", "contains") };
					break;
				case "bodytext":
					newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInBody", "contains") };
					break;
				case "toaddress":
					newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInTo", "contains") };
					break;
				case "sender":
					newGroup.filters = new ContentFilter2[] { new ContentFilter2("FromAddress", "contains") };
					break;
				case "headertext":
					newGroup.filters = new ContentFilter2[] { new ContentFilter2("WordsInHeaders", "contains") };
					break;
				case "sendingserverip":
					newGroup.filters = new ContentFilter2[] { new ContentFilter2("SendingServerIP", "contains") };
					break;
				default: convertOk = false; break;
			}

			// The search text becomes the filter's only argument; an empty search string leaves
			// the filter's own arguments.
			if (convertOk && newGroup.filters.Length == 1 && searchString.Length != 0) newGroup.filters[0].searchArguments = new string[] { searchString };

			// Forward and MoveToFolder carry actionArgument, while Delete and Bounce get an empty
			// argument; any other action text also drops the group.
			switch (action.ToLower())
			{
				case "deletemessage":
					newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.Delete.ToString(), "") };
					break;
				case "forwardmessage":
					newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.Forward.ToString(), actionArgument) };
					break;
				case "bouncemessagetosender":
					newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.Bounce.ToString(), "") };
					break;
				case "movetofolder":
					newGroup.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, ContentFilterActionType2.MoveToFolder.ToString(), actionArgument) };
					break;
				default: convertOk = false; break;
			}

			// Example: type "contains", field "Subject", search "invoice", action "MoveToFolder"
			// and argument "Archive" add group "contains: invoice" with a WordsInSubject filter
			// for "invoice" and a MoveToFolder action with "Archive".
			if (convertOk) groupList.Add(newGroup);
			// The array is rebuilt even when conversion failed; it then holds just the groups that
			// were already there.
			settings.contentFilterGroups = (ContentFilterGroup[]) groupList.ToArray(typeof(ContentFilterGroup));
		}

		private void LoadSection_UserConfig(XmlTextReader reader)
		{
			string section = "";
			string firstName = "";
			string lastName = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "userconfig") break;
				else if (reader.NodeType == XmlNodeType.Element) section = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (section.ToLower())
					{
						case "fullname":			this.fullName = reader.Value; break;
						case "firstname":			firstName = reader.Value; break;
						case "lastname":			lastName = reader.Value; break;
						case "username":			this.userName = reader.Value; break;
						case "password":
							// The file stores the encoded password. If decoding throws, the plain
							// password becomes empty while encryptedPassword keeps the file text
							// until the next Save recomputes it.
							this.encryptedPassword = reader.Value;
							try { this.password = EvbeDex.Common.CryptographyHelper.DecodeFromBase64(0, User.PASSWORDKEY, this.encryptedPassword); }
							catch { this.password = DEFAULT_password; }
							break;
						case "securitylevel":
							// Comma-separated tokens, trimmed and matched case-insensitively, can
							// only set flags, never clear them, because Clear already reset both.
							// "sysAdmin, domainAdmin" sets both flags, and unknown tokens are
							// ignored.
							foreach (string level in reader.Value.Split(','))
							{
								switch (level.Trim().ToUpper())
								{
									case "SYSADMIN":			this.securityFlags.isSystemAdmin = true; break;
									case "DOMAINADMIN":			this.securityFlags.isDomainAdmin = true; break;
								}
							}
							break;
						// Convert.ToInt32 and Convert.ToBoolean throw on malformed text, which
						// aborts Load.
						case "maxmailboxsize":		this.maxMailboxSize = System.Convert.ToInt32(reader.Value); break;
						case "lockpassword":		this.lockPassword = System.Convert.ToBoolean(reader.Value); break;
						case "guid":				this.guid = reader.Value; break;
						// enableAnimations can also come from UserSettings; whichever element the
						// reader meets later wins.
						case "enableanimations":	this.settings.enableAnimations = System.Convert.ToBoolean(reader.Value); break;
					}
				}
			}

			// Falls back to the separate name parts: "Ann" and "Lee" give "Ann Lee", and a single
			// part stands alone after Trim.
			if (this.fullName.Length == 0) this.fullName = string.Format("{0} {1}", firstName, lastName).Trim();
		}

		private void LoadSection_UserSettings(XmlTextReader reader)
		{
			string section = "";
			// Records that an explicit deleteOption was read, so the legacy flags cannot override
			// it.
			bool deleteOptionLoaded = false;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "usersettings") break;
				else if (reader.NodeType == XmlNodeType.Element)
				{
					section = reader.Name;
					switch (section.ToLower())
					{
						// Spam actions are read by ContentFilterAction2.LoadFromXml from the
						// element itself, which is passed the element name in lower case.
						case "spamlevellowaction":		settings.spamLevelLowAction = ContentFilterAction2.LoadFromXml(reader, "spamlevellowaction"); break;
						case "spamlevelmedaction":		settings.spamLevelMedAction = ContentFilterAction2.LoadFromXml(reader, "spamlevelmedaction"); break;
						case "spamlevelhighaction":		settings.spamLevelHighAction = ContentFilterAction2.LoadFromXml(reader, "spamlevelhighaction"); break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (section.ToLower())
					{
						case "allowforeigncharactersets":	this.settings.allowForeignCharacterSets = System.Convert.ToBoolean(reader.Value); break;
						// autoExpunge - deprecated
						case "autoexpunge":
							// An explicit deleteOption always wins, wherever it appears. Of the
							// legacy flags, autoExpunge true sets AutoPurge and blocks a later
							// hideDeletedItems. hideDeletedItems true sets MarkDeletedAndHide
							// without blocking, so a later autoExpunge still turns it into
							// AutoPurge.
							if (!deleteOptionLoaded && System.Convert.ToBoolean(reader.Value))
							{
								settings.deleteOption = DeleteOptions.AutoPurge;
								deleteOptionLoaded = true;
							}
							break;
						case "composemethod":		this.settings.composeMethod = reader.Value; break;
						case "composerows":			this.settings.composeRows = System.Convert.ToInt32(reader.Value); break;
						case "deletemailonforward":	this.settings.deleteMailOnForward = System.Convert.ToBoolean(reader.Value); break;
						case "spamforwardoption":	this.settings.spamForwardOption = reader.Value; break;
						case "deleteoption":
							deleteOptionLoaded = true;
							// Unrecognised text falls back to MoveToDeletedFolder, the value Save
							// omits.
							switch (reader.Value.ToLower())
							{
								case "autopurge":				settings.deleteOption = DeleteOptions.AutoPurge; break;
								case "markdeleted":				settings.deleteOption = DeleteOptions.MarkDeleted; break;
								case "markdeletedandhide":		settings.deleteOption = DeleteOptions.MarkDeletedAndHide; break;
								default:						settings.deleteOption = DeleteOptions.MoveToDeletedFolder; break;
							}
							break;
						case "dictionarylanguage":	this.settings.dictionaryLanguage = reader.Value; break;
						case "embedreplies":		this.settings.embedReplies = System.Convert.ToBoolean(reader.Value); break;
						case "enableanimations":	this.settings.enableAnimations = System.Convert.ToBoolean(reader.Value); break;
						case "foldersortby":		this.settings.folderSortBy = reader.Value; break;
						case "foldersortdescending":	this.settings.folderSortDescending = System.Convert.ToBoolean(reader.Value); break;
						case "forwardas":			this.settings.forwardAs = reader.Value; break;
						case "headerdisplay":
							// Unknown text maps to Basic; sortBy below falls back to InternalDate
							// in the same way.
							switch (reader.Value.ToUpper())
							{
								case "BASIC":				settings.headerDisplay = HeaderDisplayOptions.Basic; break;
								case "FULL":				settings.headerDisplay = HeaderDisplayOptions.Full; break;
								default:					settings.headerDisplay = HeaderDisplayOptions.Basic; break;
							}
							break;
						case "textencoding":		this.settings.textEncoding = System.Convert.ToInt32(reader.Value); break;
						case "hidedeleteditems":
							if (!deleteOptionLoaded && System.Convert.ToBoolean(reader.Value)) settings.deleteOption = DeleteOptions.MarkDeletedAndHide;
							break;
						case "isenabled":			this.settings.isEnabled = System.Convert.ToBoolean(reader.Value); break;
						case "messagespagerefreshrate":	this.settings.messagesPageRefreshRate = System.Convert.ToInt32(reader.Value); break;
						case "messagesperpage":		this.settings.messagesPerPage = System.Convert.ToInt32(reader.Value); break;
						case "replyindicator":		this.settings.replyMessageIndicator = reader.Value; break;
						case "replytoaddress":		this.settings.replyToAddress = reader.Value; break;
						case "savecopyassent":		this.settings.saveCopyAsSent = System.Convert.ToBoolean(reader.Value); break;
						case "signature":			this.settings.signature = reader.Value; break;
						case "sortby":
							switch (reader.Value.ToUpper())
							{
								case "DATE":				settings.sortBy = MessageSortingOptions.Date; break;
								case "INTERNALDATE":		settings.sortBy = MessageSortingOptions.InternalDate; break;
								case "FROM":				settings.sortBy = MessageSortingOptions.From; break;
								case "SIZE":				settings.sortBy = MessageSortingOptions.Size; break;
								case "SUBJECT":				settings.sortBy = MessageSortingOptions.Subject; break;
								default:					settings.sortBy = MessageSortingOptions.InternalDate; break;
							}
							break;
							
						case "sortdescending":		this.settings.sortDescending = System.Convert.ToBoolean(reader.Value); break;
						case "useautoresponse":		this.settings.useAutoResponse = System.Convert.ToBoolean(reader.Value); break;
						case "viewmessageas":		this.settings.viewMessagesAs = reader.Value; break;
						case "spamcheckoverrideactive":	this.settings.spamCheckOverrideActive = Boolean.Parse(reader.Value); break;
					}
				}
			}
		}

		private void LoadSection_ForwardList(XmlTextReader reader)
		{
			string section = "";
			while (reader.Read())
			{
				// Addresses are appended to the existing forwardList rather than replacing it.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "forwardlist") break;
				else if (reader.NodeType == XmlNodeType.Element) section = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (section.ToLower())
					{
						// address
						case "address":		if (reader.Value.Trim().Length > 0) this.forwardList.Add(reader.Value.Trim()); break;
					}
				}
			}
		}

		private void LoadSection_AutoResponders(XmlTextReader reader)
		{
			// A fresh AutoResponder replaces settings.autoResponder when the section ends, so
			// fields absent from the file take the new object's initial values, not earlier ones.
			// Unknown restriction text becomes OncePerDayPerSender.
			AutoResponder ar = new AutoResponder();

			string section = "";
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "autoresponders") break;
				else if (reader.NodeType == XmlNodeType.Element) section = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (section.ToLower())
					{
						case "body":				ar.body = reader.Value; break;
						case "name":				ar.name = reader.Value; break;
						case "restriction":
							switch (reader.Value.ToUpper())
							{
								case "ONCEPERDAYPERSENDER":		ar.restriction = AutoResponseRestrictionOptions.OncePerDayPerSender; break;
								case "NONE":					ar.restriction = AutoResponseRestrictionOptions.None; break;
								default:						ar.restriction = AutoResponseRestrictionOptions.OncePerDayPerSender; break;
							}
							break;
						case "subject":				ar.subject = reader.Value; break;
					}
				}
			}

			settings.autoResponder = ar;
		}

		private void LoadSection_CustomVariables(XmlTextReader reader)
		{
			ArrayList varList = new ArrayList();
			string section = "";
			string name = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "customvariables") break;
				else if (reader.NodeType == XmlNodeType.Element)
				{
					section = reader.Name;
					// The name comes from the element's attribute and the value from its text. An
					// element with no text node adds no variable, so an empty value is not
					// restored.
					if (section.ToLower() == "customvariable") name = reader.GetAttribute("name");
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					if (section.ToLower() == "customvariable") varList.Add(new CustomVariable(name, reader.Value));
				}
			}

			settings.customVars = (CustomVariable[]) varList.ToArray(typeof(CustomVariable));
		}

		private void LoadSection_WhiteList(XmlTextReader reader)
		{
			// Address, domain and ip entries are all trimmed, blanks dropped, and mixed into one
			// list for emailWhitelist.SetList.
			ArrayList wList = new ArrayList();
			string section = "";

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "whitelist") break;
				else if (reader.NodeType == XmlNodeType.Element) section = reader.Name;
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (section.ToLower())
					{
						case "address":				if (reader.Value.Trim().Length > 0) wList.Add(reader.Value.Trim()); break;
						case "domain":				if (reader.Value.Trim().Length > 0) wList.Add(reader.Value.Trim()); break;
						case "ip":					if (reader.Value.Trim().Length > 0) wList.Add(reader.Value.Trim()); break;
					}
				}
			}

			settings.emailWhitelist.SetList(wList);
		}

		public void Save()
		{
			XmlTextWriter writer = null;

			lock (userLockObj)
			{
				try
				{
					// The temp path is written first, and the live config is replaced only through
					// CommitTempFile after a complete, closed write; a failure mid-write never
					// reaches the commit.
					writer = new XmlTextWriter(this.UserConfigTempFile, System.Text.Encoding.UTF8);
					writer.Formatting = Formatting.Indented;
					
					writer.WriteStartDocument();
					// Load ignores this root name and dispatches only on section names.
					writer.WriteStartElement("UserDataSet");

					this.Save_UserConfig(writer);
					this.Save_UserSettings(writer);
					this.Save_ForwardList(writer);
					this.Save_AutoResponders(writer);
					this.Save_CustomVariables(writer);
					ContentFilterGroup.SaveGroupsToXml(writer, settings.contentFilterGroups);
					this.Save_WhiteList(writer);

					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
					// Setting writer to null after Close keeps the finally block from closing it a
					// second time.
					writer = null;
					
					// Argument order is temp file, backup file, final file.
					DataManager.CommitTempFile(this.UserConfigTempFile, this.UserConfigBackupFile, this.UserConfigFile);
				}
				finally
				{
					// A writer is still open here only when an exception cut the write short;
					// CommitTempFile is then not called.
					if (writer != null) writer.Close();
				}
			}
		}

		private void Save_UserConfig(XmlTextWriter writer)
		{
			// The password is re-encoded from the plain value on every save; if encoding throws,
			// an empty password element is written.
			try { this.encryptedPassword = EvbeDex.Common.CryptographyHelper.EncodeToBase64(0, User.PASSWORDKEY, this.password); }
			catch { this.encryptedPassword = DEFAULT_encryptedPassword; }

			writer.WriteStartElement("UserConfig");

			// userName, password and securityLevel are always written; the remaining elements are
			// written only when they differ from their defaults.
			writer.WriteElementString("userName", this.userName);
			writer.WriteElementString("password", this.encryptedPassword);
			writer.WriteElementString("securityLevel", GetSecurityLevelStr(this.securityFlags));
			
			if (this.fullName != DEFAULT_fullName) writer.WriteElementString("fullName", this.fullName);
			if (this.maxMailboxSize != DEFAULT_maxMailboxSize) writer.WriteElementString("maxMailboxSize", this.maxMailboxSize.ToString());
			if (this.lockPassword != DEFAULT_lockPassword) writer.WriteElementString("lockPassword", this.lockPassword.ToString());
			if (this.guid != DEFAULT_guid) writer.WriteElementString("guid", this.guid);

			writer.WriteEndElement();
		}

		private void Save_UserSettings(XmlTextWriter writer)
		{
			writer.WriteStartElement("UserSettings");

			// Each element is written only when its value differs from the literal or MailSettings
			// constant it is compared with. An omitted element takes whatever settings.Clear()
			// restores on the next Load, so these comparisons must match those reset values for a
			// setting to survive a save and reload.
			if (settings.allowForeignCharacterSets) writer.WriteElementString("allowForeignCharacterSets", this.settings.allowForeignCharacterSets.ToString());
			if (settings.composeMethod != "html") writer.WriteElementString("composeMethod", this.settings.composeMethod);
			if (settings.composeRows != MailSettings.DEFAULT_composeRows) writer.WriteElementString("composeRows", this.settings.composeRows.ToString());
			if (settings.deleteMailOnForward) writer.WriteElementString("deleteMailOnForward", this.settings.deleteMailOnForward.ToString());
			if (settings.spamForwardOption != "none") writer.WriteElementString("spamForwardOption", this.settings.spamForwardOption.ToString());
			if (settings.deleteOption != DeleteOptions.MoveToDeletedFolder) writer.WriteElementString("deleteOption", settings.deleteOption.ToString());
			if (settings.dictionaryLanguage != "") writer.WriteElementString("dictionaryLanguage", settings.dictionaryLanguage);
			if (!settings.embedReplies) writer.WriteElementString("embedReplies", this.settings.embedReplies.ToString());
			if (!settings.enableAnimations) writer.WriteElementString("enableAnimations", this.settings.enableAnimations.ToString());
			if (settings.folderSortBy != "name") writer.WriteElementString("folderSortBy", settings.folderSortBy);
			if (settings.folderSortDescending) writer.WriteElementString("folderSortDescending", this.settings.folderSortDescending.ToString());
			if (settings.forwardAs != "normal") writer.WriteElementString("forwardAs", settings.forwardAs);
			if (settings.headerDisplay != MailSettings.DEFAULT_headerDisplay) writer.WriteElementString("headerDisplay", settings.headerDisplay.ToString());
			if (!settings.isEnabled) writer.WriteElementString("isEnabled", this.settings.isEnabled.ToString());
			if (settings.messagesPageRefreshRate != MailSettings.DEFAULT_messagesPageRefreshRate) writer.WriteElementString("messagesPageRefreshRate", this.settings.messagesPageRefreshRate.ToString());
			if (settings.messagesPerPage != MailSettings.DEFAULT_messagesPerPage) writer.WriteElementString("messagesPerPage", this.settings.messagesPerPage.ToString());
			if (settings.replyMessageIndicator != ">") writer.WriteElementString("replyIndicator", settings.replyMessageIndicator);
			if (settings.replyToAddress != "") writer.WriteElementString("replyToAddress", settings.replyToAddress);
			if (!settings.saveCopyAsSent) writer.WriteElementString("saveCopyAsSent", this.settings.saveCopyAsSent.ToString());
			if (settings.signature != "") writer.WriteElementString("signature", this.settings.signature);
			if (settings.sortBy != MessageSortingOptions.InternalDate) writer.WriteElementString("sortBy", settings.sortBy.ToString());
			if (settings.sortDescending) writer.WriteElementString("sortDescending", settings.sortDescending.ToString());
			if (settings.textEncoding != MailSettings.DEFAULT_textEncoding) writer.WriteElementString("textEncoding", this.settings.textEncoding.ToString());
			if (settings.useAutoResponse) writer.WriteElementString("useAutoResponse", this.settings.useAutoResponse.ToString());
			if (settings.viewMessagesAs != "html") writer.WriteElementString("viewMessageAs", this.settings.viewMessagesAs);
			// Written unconditionally, unlike the elements around it.
			writer.WriteElementString("spamCheckOverrideActive", this.settings.spamCheckOverrideActive.ToString());
			
			// Spam actions are written as nested elements, which LoadSection_UserSettings reads
			// back through ContentFilterAction2.LoadFromXml.
			settings.spamLevelLowAction.SaveToXml(writer, "spamLevelLowAction");
			settings.spamLevelMedAction.SaveToXml(writer, "spamLevelMedAction");
			settings.spamLevelHighAction.SaveToXml(writer, "spamLevelHighAction");
				
			writer.WriteEndElement();

			// AutoCleanOptions is written as a sibling after UserSettings, not inside it, which
			// matches Load's top-level dispatch to Load_AutoCleanOptions.
			writer.WriteStartElement("AutoCleanOptions");
			writer.WriteElementString("OverrideActive", settings.autoCleanOverrideActive.ToString());
			foreach (AutoCleanSetting acs in settings.autoCleanUserSettings)
			{
				acs.SaveToXml(writer, "AutoCleanOption");
			}
			writer.WriteEndElement();
			
		}

		private void Save_ForwardList(XmlTextWriter writer)
		{
			// An empty list omits the section; whitespace-only entries are skipped and the rest
			// are written trimmed.
			if (this.forwardList.Count > 0)
			{
				writer.WriteStartElement("ForwardList");

				foreach (string f in this.forwardList)
					if (f.Trim().Length > 0) writer.WriteElementString("address", f.Trim());

				writer.WriteEndElement();
			}
		}

		private void Save_AutoResponders(XmlTextWriter writer)
		{
			// The section is always written and always contains restriction, so every Load after a
			// Save replaces the autoresponder.
			writer.WriteStartElement("AutoResponders");

			if (settings.autoResponder.name.Length > 0) writer.WriteElementString("name", settings.autoResponder.name);
			if (settings.autoResponder.subject.Length > 0) writer.WriteElementString("subject", settings.autoResponder.subject);
			if (settings.autoResponder.body.Length > 0) writer.WriteElementString("body", settings.autoResponder.body);
			writer.WriteElementString("restriction", settings.autoResponder.restriction.ToString());

			writer.WriteEndElement();
		}

		private void Save_CustomVariables(XmlTextWriter writer)
		{
			if (settings.customVars.Length > 0)
			{
				writer.WriteStartElement("CustomVariables");

				foreach (CustomVariable cv in settings.customVars)
				{
					writer.WriteStartElement("CustomVariable");
					
					// The name goes in an attribute and the value in the element text, the shape
					// LoadSection_CustomVariables reads.
					writer.WriteAttributeString("name", cv.name);
					writer.WriteString(cv.val);

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
		}
		
		private void Save_WhiteList(XmlTextWriter writer)
		{
			// Writes EmailAddresses as address elements and Domains as domain elements, skipping
			// blanks; the section is omitted when both lists are empty.
			string[] domains = settings.emailWhitelist.Domains;
			string[] addresses = settings.emailWhitelist.EmailAddresses;
			if (domains.Length > 0 || addresses.Length > 0)
			{
				writer.WriteStartElement("WhiteList");

				foreach (string a in addresses)
					if (a.Trim().Length > 0) writer.WriteElementString("address", a.Trim());

				foreach (string d in domains)
					if (d.Trim().Length > 0) writer.WriteElementString("domain", d.Trim());

				writer.WriteEndElement();
			}
		}
		
		public static string GetHashKey(string userName)
		{
			return userName.ToUpper();
		}

		public static bool Create(string directory, string userName, string fullName, string password, SecurityFlags securityFlags, bool lockPassword, int maxMailboxSize, out User user)
		{
			user = null;

			try
			{
				// Creates the mailbox directory if it is missing, so Save has somewhere to write.
				if (!System.IO.Directory.Exists(directory))
					System.IO.Directory.CreateDirectory(directory);

				user = new User(directory, userName);
				user.userName = userName;
				user.fullName = fullName;
				user.password = password;
				user.securityFlags = securityFlags;
				user.lockPassword = lockPassword;
				user.maxMailboxSize = maxMailboxSize;

				// Writes the first config file; Create never calls Load, so the returned user's
				// IsLoaded stays false.
				user.Save();
			}
			catch
			{
				// Any exception becomes false. If the exception came from Save, user still refers
				// to the constructed instance.
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Both flags give "sysAdmin,domainAdmin", system admin alone gives "sysAdmin", and neither
		/// gives an empty string. LoadSection_UserConfig splits this on the comma and matches
		/// case-insensitively.
		/// </summary>
		private static string GetSecurityLevelStr(SecurityFlags securityFlags)
		{
			string level = "";

			if (securityFlags.isSystemAdmin) level = "sysAdmin";
			if (securityFlags.isDomainAdmin) level = (level.Length > 0 ? level + "," : "") + "domainAdmin";

			return level;
		}
    }
}
