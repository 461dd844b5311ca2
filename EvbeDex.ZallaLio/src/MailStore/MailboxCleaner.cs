/*
 * Queues mailbox folders for trimming and trims them in batches. Add appends an item under a lock
 * on the list. Clean copies and empties the queue under the same lock, then trims each distinct
 * address-and-folder pair outside the lock, so items added meanwhile wait for the next Clean.
 * CleanMailbox borrows the mailbox through the shared Mailman and releases access in a finally
 * block. GetAutoCleanSetting picks a folder's cleaning rule from the global, domain or user lists.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for MailboxCleaner.
	/// </summary>
	public class MailboxCleaner
	{
		/// <summary>
		/// One queued request. GetHashKey joins the address and folder with a space so that
		/// duplicates within a batch can be detected.
		/// </summary>
		private class MailboxCleanItem
		{
			public string emailAddress = "";
			public string folder = "";
			public AutoCleanSetting cleanSetting = null;

			public MailboxCleanItem(string emailAddress, string folder, AutoCleanSetting cleanSetting)
			{
				this.emailAddress = emailAddress;
				this.folder = folder;
				this.cleanSetting = cleanSetting;
			}

			public string GetHashKey()
			{
				return string.Format("{0} {1}", emailAddress, folder);
			}
		}

		/// <summary>
		/// Fetched on first use through the Mailman property and kept in a static field shared by
		/// every cleaner.
		/// </summary>
		private static Mailman mailman = null;
		private ArrayList mailboxList = new ArrayList();

		private static Mailman Mailman
		{
			get
			{
				if (mailman == null)
					mailman = Mailman.Get();
				return mailman;
			}
		}

		/// <summary>
		/// Adds a mailbox to the processing list
		/// </summary>
		/// <param name="emailAddress"></param>
		/// <param name="folder"></param>
		/// <param name="cleanSetting"></param>
		public void Add(string emailAddress, string folder, AutoCleanSetting cleanSetting)
		{
			lock(mailboxList.SyncRoot)		
			{
				mailboxList.Add(new MailboxCleanItem(emailAddress, folder, cleanSetting));
			}
		}

		/// <summary>
		/// Cleans the mailboxes
		/// </summary>
		public void Clean()
		{
			ArrayList clonedList = null;
			Hashtable cleanedMailboxes = new Hashtable();

			string hashKey = "";
			lock(mailboxList.SyncRoot)		
			{
				clonedList = (ArrayList)(mailboxList.Clone());
				mailboxList.Clear();
			}

			// Trim all the mailboxes in the list
			foreach (MailboxCleanItem item in clonedList)
			{
				hashKey = item.GetHashKey();

				// For duplicate requests only the first item's setting is used. A failure in one
				// mailbox is swallowed so the rest of the batch still runs.
				if (!cleanedMailboxes.Contains(hashKey))
				{
					cleanedMailboxes.Add(hashKey, 0);

					try
					{
						CleanMailbox(item.emailAddress, item.folder, item.cleanSetting);
					}
					catch {}
				}
			}
		}

		private void CleanMailbox(string emailAddress, string folder, AutoCleanSetting cleanSetting)
		{
			MailboxManager manager = null;
			Mailbox mailbox = null;
			// The same threadInfo string is passed both when requesting access and when releasing
			// it.
			string threadInfo = "**CleanMailbox** " + emailAddress;
			try
			{
				// If access is not granted, or the folder is not found, nothing is trimmed; the
				// finally block still releases any manager that was obtained.
				if (Mailman.RequestMailbox(emailAddress, threadInfo, false, out manager) != MailboxAccessReplyType.OK)
					return;

				mailbox = manager.GetMailbox(folder);
				
				if (mailbox == null)
				 return;

				mailbox.Trim(cleanSetting.ProcessGoalMB);
			}
			finally
			{
				if (manager != null)
					manager.ReleaseAccess(threadInfo);
			}
		}

		/// <summary>
		/// Gets the auto cleaning settings for a folder, taking into account company, global and user settings
		/// </summary>
		/// <param name="domain"></param>
		/// <param name="user"></param>
		/// <param name="folder"></param>
		/// <param name="autoCleanSetting"></param>
		/// <returns></returns>
		public static bool GetAutoCleanSetting(Domain domain, User user, string folder, out AutoCleanSetting autoCleanSetting)
		{ 
			autoCleanSetting = null;
			folder = folder.Trim().ToLower();
			// Starts from the global list. The user list, or failing that the domain list,
			// replaces it only when domain override is allowed and that override is active. For
			// example, with override allowed, the user's override off and the domain's on, the
			// domain list is used.
			AutoCleanSetting[] settingList = Mailman.settings.autoCleanGlobalSettings;

			if (Mailman.settings.autoCleanAllowDomainOverride)
			{
				if (user.Settings.autoCleanOverrideActive)
					settingList = user.Settings.autoCleanUserSettings;
				else if (domain.settings.autoCleanOverrideActive)
					settingList = domain.settings.autoCleanDomainSettings;
			}

			foreach (AutoCleanSetting item in settingList)
			{
				// The first enabled entry whose name equals the trimmed folder, ignoring case,
				// wins. If there is none, the method returns false and the setting is null.
				if (item.Enabled && item.FolderName.ToLower() == folder)
				{
					autoCleanSetting = item;
					return true;
				}
			}

			return false;
		}
	}
}
