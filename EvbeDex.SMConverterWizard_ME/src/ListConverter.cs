/*
 * Builds a SmarterMail list folder from one MailEnable list. Convert creates destPath if needed,
 * then writes list.xml (owner address, posting and reply options, default digest settings) and
 * creates Inbox and Digest mailbox folders. It then writes subscribers.txt, header.txt and
 * footer.txt. All steps share one try block, so the first exception skips the remaining steps and
 * is reported once through errorEvent under the list name.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MailEnableHook;
using EvbeDex.ZallaLio.MailStore;

namespace EvbeDex.SMConverterWizard_ME
{
	/// <summary>
	/// Summary description for ListConverter.
	/// </summary>
	public class ListConverter
	{
		private ErrorDelegate errorHandlers = null;
		private MailEnableHook.List list;
		private string destPath;
		private string domainName;

		public ListConverter(MailEnableHook.List list, string destPath, string domainName)
		{
			this.list = list;
			this.destPath = destPath;
			this.domainName = domainName;
		}

		#region Public properties
		public event ErrorDelegate errorEvent
		{
			add
			{
				lock(this)
				{
					this.errorHandlers += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.errorHandlers -= value;
				}
			}
		}
		#endregion

		public void Convert()
		{
			try
			{
				if (!Directory.Exists(destPath))
					Directory.CreateDirectory(destPath);

				WriteListXml();
				CreateUser();
				WriteSubscribers();
				WriteHeaderFile();
				WriteFooterFile();
			}
			catch (Exception ex)
			{
				if (errorHandlers != null)
				{
					errorHandlers(list.listName, ex.Message, ex.StackTrace);
				}
			}
		}
		/// <summary>
		/// Each mailbox folder gets its own serialized, empty FolderInfo; the root index then
		/// records both mailboxes by their lowercase names.
		/// </summary>
		private void CreateUser()
		{
			this.CreateMailbox("Inbox");
			this.CreateMailbox("Digest");
			MailboxManager.Serialize(destPath, new MailboxInfo[] {new MailboxInfo("inbox", 0), new MailboxInfo("digest", 0)}, new string[] {"inbox", "digest"});
		}
		private void CreateMailbox(string mBoxName)
		{
			string mBoxPath = Path.Combine(destPath, mBoxName);
			if (!Directory.Exists(mBoxPath))
			{
				Directory.CreateDirectory(mBoxPath);
			}
			EvbeDex.ZallaLio.MailStore.Mailbox.Serialize(mBoxPath, new FolderInfo());
		}
		private void WriteListXml()
		{
			// Write list.xml file
			string listXmlPath = Path.Combine(destPath, @"list.xml");
			string ownerMail = string.Format("{0}@{1}", list.ownerAndModerator, domainName);
			EvbeDex.SMConverterLib.ListXmlWriter listXmlWriter = new EvbeDex.SMConverterLib.ListXmlWriter(listXmlPath, list.listName, ownerMail);
			WriteBaseSettings(listXmlWriter);
			WriteDigestSettings(listXmlWriter);
			listXmlWriter.Close();
		}

		private void WriteBaseSettings(EvbeDex.SMConverterLib.ListXmlWriter listXmlWriter)
		{
			ListBaseSettings baseSettings = new ListBaseSettings();
			baseSettings.enableDigest = false;
			baseSettings.replyToList = (list.replyOption == List.ReplyOptions.Default);
			
			// Only Moderated and Normal set a permission; any other option, such as Password,
			// keeps whatever ListBaseSettings starts with. requirePassword below is true only for
			// Password, while the password itself is copied for every option.
			switch(list.postingOption)
			{
				case List.PostingOptions.Moderated:
					baseSettings.postingPermissions = PostPermissionType.Moderator;
					break;
				case List.PostingOptions.Normal:
					baseSettings.postingPermissions = PostPermissionType.Anyone;
					break;
			}
			
			baseSettings.requirePassword = (list.postingOption == List.PostingOptions.Password);
			baseSettings.password = list.passwordToPost;

			listXmlWriter.WriteListOptions(baseSettings);
		}

		private void WriteDigestSettings(EvbeDex.SMConverterLib.ListXmlWriter listXmlWriter)
		{
			// Digest options come from a freshly constructed settings object, and enableDigest was
			// already set false in the base settings.
			ListDigestSettings digestSettings = new ListDigestSettings();
			listXmlWriter.WriteDigestOptions(digestSettings);
		}

		private void WriteHeaderFile()
		{
			// Write header file
			using (StreamWriter sw = new StreamWriter(Path.Combine(destPath, @"header.txt"), false))
			{
				sw.Write(list.header);
			}
		}
		private void WriteFooterFile()
		{
			// Write footer file
			using (StreamWriter sw = new StreamWriter(Path.Combine(destPath, @"footer.txt"), false))
			{
				sw.Write(list.footer);
			}
		}
		private void WriteSubscribers()
		{
			// Matches one address: a dotted local part or a quoted string, then @ and either a
			// bracketed dotted IPv4 literal or lowercase labels ending in a part of two or more
			// letters.
			string emailRegex = @"(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-z\-0-9]+\.)+[a-z]{2,}))";
			

			// Write subscribers file
			using (StreamWriter sw = new StreamWriter(Path.Combine(destPath, @"subscribers.txt"), false))
			{
				foreach (string memberIn in list.members)
				{
					// Replace single quotes with space.  An email address with a single quote seem to mess up the next email address.
					string member = memberIn.ToLower().Replace('\'', ' ');

					// Use regex expression to remove anything other than email addresses (in case there is trash in the field being converted)
					foreach (Match match in Regex.Matches(member, emailRegex))
					{
						sw.WriteLine(match.Value.Trim());
					}
				}
			}
		}
	}
}
