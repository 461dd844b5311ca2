/*
 * Converts one mail user. It writes the user's config XML into the destination folder, copies each
 * mail folder's messages into a per-folder store with a message index, and serializes the list of
 * folders. Last, it turns the .vcf files from the source contacts folder into addressBook.xml. A
 * folder named contacts in any letter case is not copied as mail; its presence triggers the
 * contact conversion instead. Failures go to errorEvent under the user name: a failing message or
 * contact is skipped while the rest continue.
 */
using System;
using System.Text; 
using System.IO;
using System.Security;
using System.Collections; 
using EvbeDex.SMConverterLib;
using MailEnableHook; 
using EvbeDex.ZallaLio.MailStore; 
using EvbeDex.ZallaLio.GroupFileAccess; 


namespace EvbeDex.SMConverterWizard_ME
{

	public class UserConverter
	{
		protected User user;
		protected string destPath;
		protected string srcPath;
		
		public UserConverter(User user, string srcPath, string destPath)
		{
			this.user = user;
			this.destPath = destPath;
			this.srcPath = srcPath; 
		}


		public event ErrorDelegate errorEvent = null;

		/// <summary>
		/// An exception from WriteUserConfig, from reading the folder list or from serialization
		/// stops the whole user with one error, and contacts are then not converted.
		/// </summary>
		public void Convert()
		{

			try
			{
				WriteUserConfig(); 

				
				//convert folders
				bool hasContacts = false; 
				MailFolder[] folders = user.GetFolders();
				ArrayList mailboxInfos = new ArrayList();
				foreach (MailFolder folder in folders)
				{
					
					// Trimming and lowercasing make " Contacts " match as well.
					if (folder.name.Trim().ToLower() == "contacts")
						hasContacts = true; 
					else
						mailboxInfos.Add(ConvertFolder(folder));
				}
				
				MailboxInfo[] mailboxInfoArray = (MailboxInfo[])mailboxInfos.ToArray(typeof(MailboxInfo));
				// ids are the folder names in the same order as mailboxInfoArray.
				string[] ids = new string[mailboxInfoArray.Length];
				for (int j = 0; j < mailboxInfoArray.Length; j++)
					ids[j] = mailboxInfoArray[j].name;

				MailboxManager.Serialize(destPath, mailboxInfoArray, ids); 


				if (hasContacts)
					ConvertContacts();

			}
			catch (Exception exc)
			{
				if (errorEvent != null)
					errorEvent(user.username, exc.Message, exc.StackTrace); 
			}

			
		}

		public MailboxInfo ConvertFolder(MailFolder folder)
		{
			System.IO.FileInfo[] messageFiles = null;
			string destFolderPath = Path.Combine(destPath, folder.name);
			string srcFolderPath = folder.path;

			// The destination folder is created even when the source folder is missing, so such a
			// folder still appears, empty.
			if (!Directory.Exists(destFolderPath))
				Directory.CreateDirectory(destFolderPath);

			if (Directory.Exists(srcFolderPath))
			{
				DirectoryInfo d = new DirectoryInfo(srcFolderPath);
                // Only files matching *.MAI are taken, in the order GetFiles returns them.
                messageFiles = d.GetFiles("*.MAI");
			}
			else
				messageFiles = new FileInfo[0];

			FolderInfo folderInfo = new FolderInfo();
			folderInfo.noSelect = false;
			folderInfo.uidValidityValue = 1;

			ArrayList messages = new ArrayList();
			// UIDs start at 1 and follow file order. uidMax also advances when a message fails,
			// leaving a gap: with three files where the second fails, the stored UIDs are 1 and 3
			// and lastUid is 4.
			uint uidMax = 1;


			MailMessageInfo mailMessageInfo;

			long folderSize = 0;

			GroupFile groupFile = null;
			DateTime lastDate = DateTime.MinValue;
			foreach (FileInfo messageFile in messageFiles)
			{

				try
				{
					mailMessageInfo = new MailMessageInfo();
					mailMessageInfo.flags = new MessageFlags(true, false, false, false, false, true);
					mailMessageInfo.internalDate = messageFile.CreationTime;
					mailMessageInfo.size = (int)messageFile.Length;
					mailMessageInfo.uid = uidMax;

					// A new GroupFile starts whenever a message's creation day differs from the
					// previous message's day. Creation days Mon, Mon, Tue, Mon therefore give
					// three GroupFile instances.
					if (mailMessageInfo.internalDate.Date != lastDate)
					{
						groupFile = new GroupFile(destFolderPath, mailMessageInfo.internalDate); 
						lastDate = mailMessageInfo.internalDate.Date; 
					}
					groupFile.Add(messageFile.FullName, mailMessageInfo.uid, false); 
				
					messages.Add(mailMessageInfo);

					folderSize += mailMessageInfo.size;
				}
				catch (Exception exc)
				{
					if (errorEvent != null)
						errorEvent(user.username, exc.Message, exc.StackTrace);
				}

				uidMax++;
			}

			folderInfo.messages = (MailMessageInfo[])messages.ToArray(typeof(MailMessageInfo));
			// lastUid is one past the highest UID handed out: n files give UIDs 1..n and lastUid
			// n+1.
			folderInfo.lastUid = uidMax;

            folderInfo.size = folderSize;

			//serialize the folder info
			EvbeDex.ZallaLio.MailStore.Mailbox.SerializeV2(destFolderPath, folderInfo);

			// The reported size counts only messages that were processed without error.
			return new MailboxInfo(folder.name, folderSize);

		}


		private void WriteUserConfig()
		{
			string forwardEmail = "";
			string domainAlias = "";
			bool discardForwarded = false; 
			int quotaKB = 0; 
			try
			{
				// The integer division turns 51200 into 50 and 500 into 0. A negative or
				// unconvertible limit becomes 0.
				quotaKB = System.Convert.ToInt32(user.mailboxSizeLimitInKBYTES); 
				if (quotaKB < 0)
					quotaKB = 0;
				if (quotaKB > 0)
					quotaKB /= 1024;
			}
			catch {}

			//Forward settings
			if (user.forwardType == User.ForwardType.Redirect)
				discardForwarded = true;

			if (user.forwardType != User.ForwardType.None)
			{
				if (user.forwardList.Length > 0)
					forwardEmail = user.forwardList[0];
			}

			SmarterMailXmlWriter.WriteUserConfigXml(
                destPath,
                user.username,
                user.password,
                "",
                "",
                domainAlias,
                discardForwarded,
                forwardEmail,
                user.autoResponderEnabled,
                user.autoResponderSubject,
                user.autoResponderBody,
                quotaKB);

		}

		public void ConvertContacts()
		{
			// The file is overwritten on each run. On failure it is deleted, so no half-written
			// address book remains.
			string contactFile = Path.Combine(destPath, "addressBook.xml");
			try
			{
				VCard[] contacts = GetUserContacts();

				using (StreamWriter sw = new StreamWriter(contactFile, false))
				{

					StringBuilder sb = new StringBuilder(); 
					WriteAddressBookStart(sw); 

					foreach (VCard contact in contacts)
					{
						// The buffer is reset for each contact, and GetContactXml empties it on
						// failure, so a contact that fails writes nothing.
						sb.Length = 0; 
						GetContactXml(contact, sb);
						if (sb.Length > 0) sw.Write(sb.ToString()); 
					}


					WriteAddressBookClose(sw); 
				}


		
			}
			catch (Exception exc)
			{
				if (errorEvent != null)
					errorEvent(user.username, exc.Message, exc.StackTrace); 

				if (File.Exists(contactFile)) File.Delete(contactFile); 
			}
		}

		private void GetContactXml(VCard contact, StringBuilder sb)
		{
			try 
			{
				// A fresh GUID is made for each contact, so ids differ between runs.
				string contactId = Guid.NewGuid().ToString(); 

				sb.AppendFormat(
					"  <Contact>\r\n    <id>{0}</id>\r\n", 
					contactId); 

				if (contact.Name.GivenNames.Length > 0)
					sb.AppendFormat("    <firstName>{0}</firstName>\r\n", SecurityElement.Escape(contact.Name.GivenNames[0].Text)); 

				if (contact.Name.FamilyNames.Length > 0)
					sb.AppendFormat(
					"    <lastName>{0}</lastName>\r\n", 
					SecurityElement.Escape(contact.Name.FamilyNames[0].Text));

				sb.AppendFormat(
					"    <fullName>{0}</fullName>\r\n",
					SecurityElement.Escape(contact.FormattedName.Text)); 

				if (contact.Organization.Parts.Length > 0)
				{
					sb.AppendFormat(
						"    <company>{0}</company>\r\n", 
						SecurityElement.Escape(contact.Organization.Parts[0].Text));

					// Organization parts after the first are joined with a trailing space each:
					// parts [Co, Sales, Manager] give company "Co" and jobTitle "Sales Manager ".
					if (contact.Organization.Parts.Length > 1)
					{
						sb.Append("    <jobTitle>");
						for (int i = 1; i < contact.Organization.Parts.Length; i++)
							sb.AppendFormat("{0} ",	SecurityElement.Escape(contact.Organization.Parts[i].Text));
						sb.AppendFormat("</jobTitle>\r\n");
					}
				}

				//ME can have multiple phone numbers - each one assigned to
				//home, work, or cell is written
				foreach (VCardPhoneNumber phoneNumber in contact.PhoneNumbers)
				{
					// Only the first matching type counts, in the order home, work, cell. Numbers
					// with none of these types are dropped, and several home numbers give several
					// homePhone elements.
					if (phoneNumber.Type.home)
						sb.AppendFormat(
							"    <homePhone>{0}</homePhone>\r\n",
							SecurityElement.Escape(phoneNumber.Number)); 
					else if (phoneNumber.Type.work)
						sb.AppendFormat(
							"    <busPhone>{0}</busPhone>\r\n",
							SecurityElement.Escape(phoneNumber.Number));
					else if (phoneNumber.Type.cell)
						sb.AppendFormat(
							"    <mobilePhone>{0}</mobilePhone>\r\n", 
							SecurityElement.Escape(phoneNumber.Number));
				}

				// Only the first email address is kept.
				if (contact.EmailAddresses.Length > 0)
					sb.AppendFormat("    <email>{0}</email>\r\n", SecurityElement.Escape(contact.EmailAddresses[0].Address)); 

				sb.Append("    <favoriteRating>-1</favoriteRating>\r\n"); 
				sb.Append("  </Contact>\r\n");
			}
			catch (Exception exc)
			{
				if (errorEvent != null)
					errorEvent(user.username, exc.Message, exc.StackTrace); 

				sb.Length = 0;
			}

		}

		private void WriteAddressBookStart(StreamWriter sw)
		{
			sw.Write("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n<AddressBookDataSet xmlns=\"http://tempuri.org/AddressBookDataSet.xsd\">\r\n");
		}

		private void WriteAddressBookClose(StreamWriter sw)
		{
			sw.Write("</AddressBookDataSet>"); 
		}
	
		/// <summary>
		/// Returns an empty array when there is no contacts folder. An exception while parsing any
		/// one .vcf file aborts the whole contact conversion.
		/// </summary>
		private VCard[] GetUserContacts()
		{
			string contactsPath = Path.Combine(srcPath, "contacts");
			if (!Directory.Exists(contactsPath))
				return new VCard[]{};

			ArrayList contacts = new ArrayList(); 
			string[] contactFiles = Directory.GetFiles(contactsPath, "*.vcf");
			foreach (string contactFile in contactFiles)
			{
				contacts.Add(new VCard(contactFile));
			}

			return (VCard[])contacts.ToArray(typeof(VCard));
		}
	}
}
