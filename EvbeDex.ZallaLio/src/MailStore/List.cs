/*
 * Represents one mailing list kept in a directory on disk. Its settings, poster list and kill list
 * are read from a stored data set when the object is built, and written back by Save. Regular and
 * digest subscribers live in two plain text files with one address per line. Those files are read
 * and rewritten on each call and are never cached. Each file has its own per-instance lock, so
 * threads that share one List object take turns on a file. Adding or setting members in one file
 * also removes them from the other, which keeps an address in at most one of the two files.
 */
using System;
using EvbeDex.ZallaLio.MailStore.DataSets;
using System.Collections;
using System.IO;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
	public class List
	{
		#region method calls

		#region constructors

		/// <summary>
		/// Passes empty moderator and description, which Load then replaces if the stored data has
		/// a list info row.
		/// </summary>
		public List(string directory, string name) : this(directory, name, "", "") { }
		
		/// <summary>
		/// The name is trimmed and the moderator is lower-cased before Load runs, and Load may
		/// overwrite moderator and description from the stored row, so the values stored on disk
		/// win.
		/// </summary>
		public List(string directory, string name, string moderator, string description)
		{
			this.name = name.Trim();
			this.directory = directory;
			this.moderator = moderator.Trim().ToLower();
			this.description = description;
			this.Load();
		}

		#endregion
		#region public
		
		/// <summary>
		/// No trim is needed here because the constructor already trimmed name, so this gives the
		/// same key as the static GetHashKey for the same list name.
		/// </summary>
		public string GetHashKey()
		{
			return name.ToUpper();
		}

		// Determines if the list should be sent to the subscribers by size or time,
		// and provides the correct corresponding response.
		public bool CheckDigestTrigger(long digestSize)
		{
			// The value read into lastSendDate is not used by any of the branches below.
			DateTime lastSendDate = DateTime.Now;

			try
			{
				lastSendDate = digestSettings.lastSendDate;
			}
			catch{}

			// A next send date more than two years ahead is recomputed first. This covers
			// DateTime.MaxValue, which UpdateNextSendDate sets for Manual and SizeExceeds. For
			// those two types the recompute sets MaxValue again, and they return before the date
			// is used.
			if (digestSettings.nextSendDate.Year > DateTime.Now.Year + 2)
				UpdateNextSendDate();
			
			switch (digestSettings.sendTriggerType)
			{
				case DigestSendTriggerType.Manual:
					return false;
				case DigestSendTriggerType.SizeExceeds:
					// The byte count becomes whole kilobytes by integer division, so
					// sendTriggerSize is in KB. Example: with a size of 100 and a digest of 150000
					// bytes, 150000 / 1024 = 146 and 100 < 146, so the digest is sent.
					return digestSettings.sendTriggerSize < (int)(digestSize / 1024);
				default:
					// Daily, Weekly, Biweekly, Monthly, UserDefined and any other type land here.
					// They fire once the scheduled time has passed.
					return DateTime.Compare(digestSettings.nextSendDate, DateTime.Now) < 0;
			}
		}

		/// <summary>
		/// Schedules the next send from the current time, not from the previous send date. It
		/// changes only the in-memory settings, and Save must be called to keep the change.
		/// </summary>
		public void UpdateNextSendDate()
		{
			switch(digestSettings.sendTriggerType)
			{
				case DigestSendTriggerType.Biweekly:
					digestSettings.nextSendDate = DateTime.Now.AddDays(14);
					break;
				case DigestSendTriggerType.Daily:
					digestSettings.nextSendDate = DateTime.Now.AddDays(1);
					break;
				case DigestSendTriggerType.Monthly:
					digestSettings.nextSendDate = DateTime.Now.AddMonths(1);
					break;
				case DigestSendTriggerType.UserDefined:
					// For UserDefined, sendTriggerSize holds a day count rather than kilobytes.
					// For example, 3 schedules the send three days from now.
					digestSettings.nextSendDate = DateTime.Now.AddDays(digestSettings.sendTriggerSize);
					break;
				case DigestSendTriggerType.Weekly:
					digestSettings.nextSendDate = DateTime.Now.AddDays(7);
					break;
				default:
					// Manual, SizeExceeds and any unknown type get no date schedule.
					digestSettings.nextSendDate = DateTime.MaxValue;
					break;
			}
		}

		/// <summary>
		/// The checks run in a fixed order. The moderator is tested before the kill list, so the
		/// moderator can post even when listed there. Killed addresses are refused before the
		/// open-posting check. The poster list can grant access under Subscribers or Moderator
		/// permission, but only when enablePosterList is set. Under Moderator permission everyone
		/// else is refused, and under Subscribers permission membership of either subscriber file
		/// is required.
		/// </summary>
		public bool CanPost(string address)
		{
			if (address.Trim().ToLower() == moderator.Trim().ToLower())
				return true;

			if(this.IsKilled(address))
				return false;

			if (settings.postingPermissions == PostPermissionType.Anyone)
				return true;

			if (settings.enablePosterList && this.IsPoster(address))
				return true;

			if (settings.postingPermissions == PostPermissionType.Moderator)
				return false;

			if (this.IsSubscriber(address))
				return true;

			return false;
		}

		/// <summary>
		/// Entries are trimmed and lower-cased at compare time because the stored kill list is
		/// loaded as it is, with no normalization.
		/// </summary>
		private bool IsKilled(string address)
		{
			string addr = address.Trim().ToLower();

			lock (killList.SyncRoot)
			{
				for(int i = 0; i < killList.Length; i++)
					if (addr == killList[i].Trim().ToLower())
						return true;
			}

			return false;
		}

		
		/// <summary>
		/// Works like IsKilled but against the poster list, normalizing the entries while it
		/// compares.
		/// </summary>
		private bool IsPoster(string address)
		{
			string addr = address.Trim().ToLower();

			lock (posterList.SyncRoot)
			{
				for (int i = 0; i < posterList.Length; i++)
					if (addr == posterList[i].Trim().ToLower())
						return true;
			}
			
			return false;
		}

		/// <summary>
		/// Each file line is compared exactly against the normalized address. A match depends on
		/// the writers in this class storing addresses trimmed and lower-cased. Any read failure,
		/// including a missing file, is reported as not subscribed.
		/// </summary>
		public bool IsRegularSubscriber(string address)
		{
			string addr = address.Trim().ToLower();
			string tmpEmail;
			bool ret = false;

			try
			{
				lock (subscriberFileLockObj)
				{
					using(StreamReader fin = new StreamReader(subscribedFilePath, Encoding.Default))
					{
						tmpEmail = fin.ReadLine();
						while(tmpEmail != null)
						{
							if(tmpEmail == addr)
							{
								ret = true;
								break;
							}
							tmpEmail = fin.ReadLine();
						}
					}
				}
			}
			catch
			{
				return false;
			}

			return ret;
		}

		/// <summary>
		/// Works like IsRegularSubscriber, but reads the digest subscriber file under its own lock.
		/// </summary>
		public bool IsDigestSubscriber(string address)
		{
			string addr = address.Trim().ToLower();
			string tmpEmail;
			bool ret = false;

			try
			{
				lock (digestSubscriberFileLockObj)
				{
					using(StreamReader fin = new StreamReader(digestSubscribedFilePath, Encoding.Default))
					{
						tmpEmail = fin.ReadLine();

						while(tmpEmail != null)
						{
							if(tmpEmail == addr)
							{
								ret = true;
								break;
							}
							tmpEmail = fin.ReadLine();
						}
					}
				}
			}
			catch
			{
				return false;
			}
			
			return ret;
		}

		public bool IsSubscriber(string address)
		{
			// May open both files. The digest file is read only when the address is not found
			// among regular subscribers.
			return IsRegularSubscriber(address) || IsDigestSubscriber(address);
		}

		/// <summary>
		/// Overwrites the whole file with the given text instead of appending. GetFilePath throws
		/// for an unsupported file type before any file is touched.
		/// </summary>
		public void SetFileText(ListFileType listFileType, string text)
		{
			using(StreamWriter sw = new StreamWriter(this.GetFilePath(listFileType), false, Encoding.Default))
				sw.Write(text);
		}

		public string GetFileText(ListFileType listFileType)
		{
			string text = "";
			string filePath = GetFilePath(listFileType);
			// A template file that has not been written yet reads as an empty string, not as an
			// error.
			if (!File.Exists(filePath))
				return "";
			
			using(StreamReader sr = new StreamReader(filePath, Encoding.Default))
				text = sr.ReadToEnd();

			return text;
		}

		/// <summary>
		/// Maps each template type to a fixed file name inside the list directory. Any other enum
		/// value throws.
		/// </summary>
		public string GetFilePath(ListFileType listFileType)
		{
			switch (listFileType)
			{
				case ListFileType.DigestFooter:
					return Path.Combine(directory, "digestFooter.txt");
				case ListFileType.DigestHeader:
					return Path.Combine(directory, "digestHeader.txt");
				case ListFileType.DigestSeparator:
					return Path.Combine(directory, "digestSeparator.txt");
				case ListFileType.Footer:
					return Path.Combine(directory, "footer.txt");
				case ListFileType.Header:
					return Path.Combine(directory, "header.txt");
				case ListFileType.HelpResponse:
					return Path.Combine(directory, "helpResponse.txt");
				case ListFileType.SubscribeResponse:
					return Path.Combine(directory, "subscribeResponse.txt");
				default:
					throw new Exception(string.Format("Invalid mailing list file type: {0}.", listFileType.ToString()));
			}
		}

		/// <summary>
		/// Streams the subscriber file to the callback in batches. The batch size is at least 10.
		/// Example: countPerFeed 3 and 25 lines give calls with 10, 10 and then 5 addresses. Full
		/// batches reuse the same array, which is overwritten after the callback returns. The
		/// callback is called at least once, with an empty array when the file is missing or empty.
		/// All calls happen while the subscriber file lock is held.
		/// </summary>
		public void FeedSubscribers(ListSubcriberFeederDelegate feedFunction, int countPerFeed)
		{
			int count = 0;
			string tmpEmail = "";
			string[] list = new string[countPerFeed < 10 ? 10 : countPerFeed];

			if (!File.Exists(subscribedFilePath))
			{
				feedFunction(new string[] { });
				return;
			}

			lock (subscriberFileLockObj)
			{
				using(StreamReader fin = new StreamReader(subscribedFilePath, Encoding.Default))
				{
					tmpEmail = fin.ReadLine();
					while(tmpEmail != null)
					{
						// The full batch is sent only when the next line arrives. So a file of
						// exactly 20 lines gives two calls of 10 and no trailing empty call.
						if (count >= list.Length)
						{
							feedFunction(list);
							count = 0;
						}

						list[count++] = tmpEmail;
						tmpEmail = fin.ReadLine();
					}

					// The last batch is copied into an array of the exact size, so the callback
					// never sees stale entries left from an earlier batch.
					string[] lastList = new string[count];
					for (int i = 0; i < lastList.Length; i++)
						lastList[i] = list[i];

					feedFunction(lastList);
				}
			}
		}

		/// <summary>
		/// Returns the lines exactly as stored, in file order, or an empty array when the file does
		/// not exist.
		/// </summary>
		public string[] GetSubscribers()
		{
			string tmpEmail;
			ArrayList subscriberList = new ArrayList();

			if (!File.Exists(subscribedFilePath))
				return new string[] { };

			lock (subscriberFileLockObj)
			{
				using(StreamReader fin = new StreamReader(subscribedFilePath, Encoding.Default))
				{
					tmpEmail = fin.ReadLine();
					while(tmpEmail != null)
					{
						subscriberList.Add(tmpEmail);
						tmpEmail = fin.ReadLine();
					}
				}
			}
			return (string[])subscriberList.ToArray(typeof(string));
		}

		/// <summary>
		/// Replaces the whole regular subscriber file. Empty entries are skipped and the rest are
		/// trimmed and lower-cased as they are written. The same addresses are then taken out of
		/// the digest file. RemoveDigestSubscribers normalizes the caller's array in place.
		/// </summary>
		public void SetSubscribers(string[] subscribers)
		{
			lock (subscriberFileLockObj)
			{
				// Opening the writer with append false truncates the file, so anyone not in the
				// array is dropped.
				using(StreamWriter sw = new StreamWriter(subscribedFilePath, false, Encoding.Default))
					for (int i = 0; i < subscribers.Length; i++)
						if(subscribers[i].Length != 0)
							sw.WriteLine(subscribers[i].Trim().ToLower());
			}

			this.RemoveDigestSubscribers(subscribers);
		}

		/// <summary>
		/// When the file does not exist yet, the call becomes a full SetSubscribers, which also
		/// handles the digest removal. The early return keeps that removal from running twice.
		/// </summary>
		public void AddSubscribers(string[] newSubscribers)
		{
			string tmpEmail = "";
			
			if(!File.Exists(subscribedFilePath))
			{
				this.SetSubscribers(newSubscribers);
				return;
			}

			lock (subscriberFileLockObj)
			{
				// The caller's array is normalized in place so it can be compared exactly with the
				// stored lines.
				for(int i = 0; i < newSubscribers.Length; i++)
					newSubscribers[i] = newSubscribers[i].Trim().ToLower();

				using(StreamReader fin = new StreamReader(subscribedFilePath, Encoding.Default))
				{
					tmpEmail = fin.ReadLine();

					while(tmpEmail != null)
					{
						for(int i = 0; i < newSubscribers.Length; i++)
						{
							// Addresses already in the file are blanked instead of being removed
							// from the array. The append loop then skips them because their length
							// is zero.
							if(tmpEmail == newSubscribers[i])
								newSubscribers[i] = "";
						}
						tmpEmail = fin.ReadLine();
					}
				}

				using(StreamWriter sw = new StreamWriter(subscribedFilePath, true, Encoding.Default))
					for(int i = 0; i < newSubscribers.Length; i++)
						if(newSubscribers[i].Length != 0)
							sw.WriteLine(newSubscribers[i]);
			}
			
			// Runs after the lock is released, because the digest file has its own lock. Entries
			// blanked above are empty strings by now, so only the newly appended addresses are
			// looked for in the digest file.
			this.RemoveDigestSubscribers(newSubscribers);
		}

		/// <summary>
		/// Uses two passes over the file under one lock. The first pass collects the requested
		/// addresses that are actually present. If none are present, the method returns without
		/// rewriting the file. The second pass keeps every line that is not in that set, and the
		/// file is then rewritten. The caller's array is normalized in place.
		/// </summary>
		public void RemoveSubscribers(string[] subscribers)
		{
			ArrayList newList = new ArrayList();
			ArrayList removeList = new ArrayList();
			string[] remList;
			string tmpEmail = "";
			bool shouldAdd = false;

			if(!File.Exists(subscribedFilePath))
				return;

			lock (subscriberFileLockObj)
			{
				for(int i = 0; i < subscribers.Length; i++)
					subscribers[i] = subscribers[i].Trim().ToLower();

				using(StreamReader sr = new StreamReader(subscribedFilePath, Encoding.Default))
				{
					tmpEmail = sr.ReadLine();

					while (tmpEmail != null)
					{
						for(int i = 0; i < subscribers.Length; i++)
						{
							if(tmpEmail == subscribers[i])
							{
								removeList.Add(subscribers[i]);
								break;
							}
						}

						tmpEmail = sr.ReadLine();
					}

					if (removeList.Count == 0)
						return;

					remList = (string[])removeList.ToArray(typeof(string));

					// The reader is rewound to read the file again from the start for the
					// filtering pass.
					sr.BaseStream.Seek(0, SeekOrigin.Begin);
					tmpEmail = sr.ReadLine();
					while(tmpEmail != null)
					{
						shouldAdd = true;
						for (int i = 0; i < remList.Length; i++)
							if (tmpEmail == remList[i])
							{
								shouldAdd = false;
								break;
							}

						if (shouldAdd)
							newList.Add(tmpEmail);

						tmpEmail = sr.ReadLine();
					}
				}
				// The writer is opened only after the reader's using block has closed the file,
				// because both use the same path. The lock is still held, so no other caller using
				// this object sees the file part-way through.
				using(StreamWriter sw = new StreamWriter(subscribedFilePath, false, Encoding.Default))
					for (int i = 0; i < newList.Count; i++)
					{
						tmpEmail = (string)newList[i];
						if(tmpEmail.Length != 0)
							sw.WriteLine(tmpEmail);
					}
			}
		}

		/// <summary>
		/// Works like FeedSubscribers, but reads the digest file under its own lock. It has the
		/// same minimum batch of 10, the same reused array for full batches and the same final
		/// exact-size or empty call.
		/// </summary>
		public void FeedDigestSubscribers(ListSubcriberFeederDelegate feedFunction, int countPerFeed)
		{
			int count = 0;
			string tmpEmail = "";
			string[] list = new string[countPerFeed < 10 ? 10 : countPerFeed];

			if (!File.Exists(digestSubscribedFilePath))
			{
				feedFunction(new string[] { });
				return;
			}

			lock (digestSubscriberFileLockObj)
			{
				using(StreamReader fin = new StreamReader(digestSubscribedFilePath, Encoding.Default))
				{
					tmpEmail = fin.ReadLine();
					while(tmpEmail != null)
					{
						if (count >= list.Length)
						{
							feedFunction(list);
							count = 0;
						}

						list[count++] = tmpEmail;
						tmpEmail = fin.ReadLine();
					}

					string[] lastList = new string[count];
					for (int i = 0; i < lastList.Length; i++)
						lastList[i] = list[i];

					feedFunction(lastList);
				}
			}
		}

		/// <summary>
		/// Returns the digest file lines as stored, or an empty array when the file does not exist.
		/// </summary>
		public string[] GetDigestSubscribers()
		{
			string tmpEmail;
			ArrayList subscriberList = new ArrayList();

			if (!File.Exists(digestSubscribedFilePath))
				return new string[] { };

			lock (digestSubscriberFileLockObj)
			{
				using(StreamReader fin = new StreamReader(digestSubscribedFilePath, Encoding.Default))
				{
					tmpEmail = fin.ReadLine();
					while(tmpEmail != null)
					{
						subscriberList.Add(tmpEmail);
						tmpEmail = fin.ReadLine();
					}
				}
			}
			return (string[])subscriberList.ToArray(typeof(string));
		}

		/// <summary>
		/// Mirrors SetSubscribers for the digest file. It then removes the same addresses from the
		/// regular file, so each address ends up in only one of the two files.
		/// </summary>
		public void SetDigestSubscribers(string[] subscribers)
		{
			lock (digestSubscriberFileLockObj)
			{
				using(StreamWriter sw = new StreamWriter(digestSubscribedFilePath, false, Encoding.Default))
					for (int i = 0; i < subscribers.Length; i++)
						if(subscribers[i].Length != 0)
							sw.WriteLine(subscribers[i].Trim().ToLower());
			}

			this.RemoveSubscribers(subscribers);
		}

		/// <summary>
		/// Mirrors AddSubscribers. A missing digest file goes through SetDigestSubscribers, and
		/// otherwise duplicates are blanked before the new entries are appended.
		/// </summary>
		public void AddDigestSubscribers(string[] newDigestSubscribers)
		{
			string tmpEmail = "";
			
			if(!File.Exists(digestSubscribedFilePath))
			{
				this.SetDigestSubscribers(newDigestSubscribers);
				return;
			}

			lock (digestSubscriberFileLockObj)
			{
				for(int i = 0; i < newDigestSubscribers.Length; i++)
					newDigestSubscribers[i] = newDigestSubscribers[i].Trim().ToLower();

				using(StreamReader fin = new StreamReader(digestSubscribedFilePath, Encoding.Default))
				{
					tmpEmail = fin.ReadLine();

					while(tmpEmail != null)
					{
						for(int i = 0; i < newDigestSubscribers.Length; i++)
						{
							if(tmpEmail == newDigestSubscribers[i])
								newDigestSubscribers[i] = "";
						}
						tmpEmail = fin.ReadLine();
					}
				}

				using(StreamWriter sw = new StreamWriter(digestSubscribedFilePath, true, Encoding.Default))
					for(int i = 0; i < newDigestSubscribers.Length; i++)
						if(newDigestSubscribers[i].Length != 0)
							sw.WriteLine(newDigestSubscribers[i]);
			}
			
			// Only addresses newly appended to the digest file are still non-empty here, so only
			// those are removed from the regular subscriber file.
			this.RemoveSubscribers(newDigestSubscribers);
		}

		/// <summary>
		/// Mirrors RemoveSubscribers on the digest file. It makes a collect pass, returns early
		/// when nothing matches, then makes a filter pass and rewrites the file.
		/// </summary>
		public void RemoveDigestSubscribers(string[] subscribers)
		{
			ArrayList newList = new ArrayList();
			ArrayList removeList = new ArrayList();
			string[] remList;
			string tmpEmail = "";
			bool shouldAdd = false;

			if(!File.Exists(digestSubscribedFilePath))
				return;

			lock (digestSubscriberFileLockObj)
			{
				for(int i = 0; i < subscribers.Length; i++)
					subscribers[i] = subscribers[i].Trim().ToLower();

				using(StreamReader sr = new StreamReader(digestSubscribedFilePath, Encoding.Default))
				{
					tmpEmail = sr.ReadLine();

					while (tmpEmail != null)
					{
						for(int i = 0; i < subscribers.Length; i++)
						{
							if(tmpEmail == subscribers[i])
							{
								removeList.Add(subscribers[i]);
								break;
							}
						}

						tmpEmail = sr.ReadLine();
					}

					if (removeList.Count == 0)
						return;

					remList = (string[])removeList.ToArray(typeof(string));

					sr.BaseStream.Seek(0, SeekOrigin.Begin);
					tmpEmail = sr.ReadLine();
					while(tmpEmail != null)
					{
						shouldAdd = true;
						for (int i = 0; i < remList.Length; i++)
							if (tmpEmail == remList[i])
							{
								shouldAdd = false;
								break;
							}

						if (shouldAdd)
							newList.Add(tmpEmail);

						tmpEmail = sr.ReadLine();
					}
				}
				using(StreamWriter sw = new StreamWriter(digestSubscribedFilePath, false, Encoding.Default))
					for (int i = 0; i < newList.Count; i++)
					{
						tmpEmail = (string)newList[i];
						if(tmpEmail.Length != 0)
							sw.WriteLine(tmpEmail);
					}
			}
		}

		#endregion
		#region private

		/// <summary>
		/// Runs once from the constructor. The two subscriber file paths are fixed names inside the
		/// list directory and must be set before any subscriber method runs.
		/// </summary>
		private void Load()
		{
			subscribedFilePath = Path.Combine(directory, "subscribers.txt");
			digestSubscribedFilePath = Path.Combine(directory, "digestSubscribers.txt");

			lock (dataSetLockObj)
			{
				ListDataSet listDS = DataManager.GetListDataSet(directory);
				
				// Only the first list info row is used. Without one, the constructor's moderator
				// and description stay in place.
				if (listDS.ListInfo.Rows.Count > 0)
				{
					ListDataSet.ListInfoRow listInfoRow = (ListDataSet.ListInfoRow)listDS.ListInfo.Rows[0];
					description = listInfoRow.description;
					moderator = listInfoRow.moderator;
				}

				LoadBaseSettings(listDS);
				LoadDigestSettings(listDS);
				LoadPosterList(listDS);
				LoadKillList(listDS);
			}
		}

		private void LoadKillList(ListDataSet listDS)
		{
			ArrayList addresses = new ArrayList();
			foreach (ListDataSet.KillListRow killRow in listDS.KillList.Rows)
				addresses.Add(killRow.address);

			killList = (string[])addresses.ToArray(typeof(string));			
		}

		private void LoadPosterList(ListDataSet listDS)
		{
			ArrayList addresses = new ArrayList();
			foreach (ListDataSet.PostListRow postRow in listDS.PostList.Rows)
				addresses.Add(postRow.address);

			posterList = (string[])addresses.ToArray(typeof(string));
		}

		/// <summary>
		/// Without an options row, settings keep whatever values ListBaseSettings starts with.
		/// </summary>
		private void LoadBaseSettings(ListDataSet listDS)
		{
			if (listDS.ListOptions.Rows.Count > 0)
			{
				ListDataSet.ListOptionsRow optionsRow = (ListDataSet.ListOptionsRow)listDS.ListOptions.Rows[0];

				settings.allowUnsubscribeViaSubject = optionsRow.allowUnsubscribeViaSubject;
				settings.disableListCommand = optionsRow.disableListCommand;
				settings.disableSubscriptions = optionsRow.disableSubscriptions;
				settings.enableDigest = optionsRow.enableDigest;
				settings.enablePosterList = optionsRow.enablePosterList;
				settings.maxMessageSize = optionsRow.maxMessageSize;
				settings.password = optionsRow.password;
				settings.postingPermissions = GetPostPermissionType(optionsRow.postingPermissions);
				
				int numRecipients = optionsRow.recipientsPerMessage;

				// Clamps recipientsPerMessage to 1..5000, and any value below 1 becomes 10.
				// Examples: 0 gives 10, 8000 gives 5000 and 200 stays 200.
				if (numRecipients < 1)
					settings.recipientsPerMessage = 10;
				else if (numRecipients > 5000)
					settings.recipientsPerMessage = 5000;
				else
					settings.recipientsPerMessage = numRecipients;

				settings.prependSubject = optionsRow.prependSubject;
				settings.replyToList = optionsRow.replyToList;
				settings.requirePassword = optionsRow.requirePassword;
				settings.subject = optionsRow.subject;
				settings.useHeader = optionsRow.useHeader;
				settings.useTrailer = optionsRow.useTrailer;
			}
		}

		private void LoadDigestSettings(ListDataSet listDS)
		{
			if (listDS.DigestOptions.Rows.Count > 0)
			{
				ListDataSet.DigestOptionsRow optionsRow = (ListDataSet.DigestOptionsRow)listDS.DigestOptions.Rows[0];

				try
				{
					// A date that is missing or fails to parse leaves the earlier value in place
					// instead of stopping the load. The same holds for the next send date below.
					digestSettings.lastSendDate = DateTime.Parse(optionsRow.lastSendDate);
				}
				catch
				{
				}

				try
				{
					digestSettings.nextSendDate = DateTime.Parse(optionsRow.nextSendDate);
				}
				catch
				{
				}

				digestSettings.sendTriggerSize = optionsRow.sendTriggerSize;
				// The stored trigger and permission strings are matched without regard to case.
				// Unknown trigger text becomes Weekly.
				digestSettings.sendTriggerType = GetTriggerType(optionsRow.sendTriggerType);
				digestSettings.stripNonTextAttachments = optionsRow.stripNonTextAttachments;
				digestSettings.subject = optionsRow.subject;
				digestSettings.useHeader = optionsRow.useHeader;
				digestSettings.useSeparator = optionsRow.useSeparator;
				digestSettings.useTrailer = optionsRow.useTrailer;
				digestSettings.mailbox = optionsRow.mailbox;
			}
		}

		/// <summary>
		/// Builds a new data set each time with one info row and one options row of each kind, plus
		/// every poster and kill entry. Saving it replaces the stored data as a whole instead of
		/// merging with it.
		/// </summary>
		public void Save()
		{
			lock (dataSetLockObj)
			{
				ListDataSet listDS = new ListDataSet();

				//information
				ListDataSet.ListInfoRow listInfoRow = listDS.ListInfo.NewListInfoRow();
				listInfoRow.moderator = moderator;
				listInfoRow.description = description;
				listDS.ListInfo.Rows.Add(listInfoRow);

				//options
				ListDataSet.ListOptionsRow optionsRow = listDS.ListOptions.NewListOptionsRow();
				FillBaseSettingsRow(optionsRow);
				listDS.ListOptions.Rows.Add(optionsRow);

				//digest options
				ListDataSet.DigestOptionsRow digestOptionsRow = listDS.DigestOptions.NewDigestOptionsRow();
				FillDigestSettingsRow(digestOptionsRow);
				listDS.DigestOptions.Rows.Add(digestOptionsRow);

				//poster List
				for (int i = 0; i < posterList.Length; i++)
				{
					ListDataSet.PostListRow postRow = listDS.PostList.NewPostListRow();
					postRow.address = posterList[i];
					listDS.PostList.Rows.Add(postRow);
				}

				//kill List
				for (int i = 0; i < killList.Length; i++)
				{
					ListDataSet.KillListRow killRow = listDS.KillList.NewKillListRow();
					killRow.address = killList[i];
					listDS.KillList.Rows.Add(killRow);
				}
			
				DataManager.Save(listDS, directory);
			}
		}

		/// <summary>
		/// Applies the same recipient clamp as LoadBaseSettings. It also writes the clamped value
		/// back into settings, so saving changes the in-memory object as well.
		/// </summary>
		private void FillBaseSettingsRow(ListDataSet.ListOptionsRow baseSettingsRow)
		{
			baseSettingsRow.allowUnsubscribeViaSubject = settings.allowUnsubscribeViaSubject;
			baseSettingsRow.disableListCommand = settings.disableListCommand;
			baseSettingsRow.disableSubscriptions = settings.disableSubscriptions;
			baseSettingsRow.enableDigest = settings.enableDigest;
			baseSettingsRow.enablePosterList = settings.enablePosterList;
			baseSettingsRow.maxMessageSize = settings.maxMessageSize;
			baseSettingsRow.password = settings.password;
			baseSettingsRow.postingPermissions = settings.postingPermissions.ToString();

			if (settings.recipientsPerMessage < 1)
				settings.recipientsPerMessage = 10;
			else if (settings.recipientsPerMessage > 5000)
				settings.recipientsPerMessage = 5000;

			baseSettingsRow.recipientsPerMessage = settings.recipientsPerMessage;
			baseSettingsRow.prependSubject = settings.prependSubject;
			baseSettingsRow.replyToList = settings.replyToList;
			baseSettingsRow.requirePassword = settings.requirePassword;
			baseSettingsRow.subject = settings.subject;
			baseSettingsRow.useHeader = settings.useHeader;
			baseSettingsRow.useTrailer = settings.useTrailer;
		}

		private void FillDigestSettingsRow(ListDataSet.DigestOptionsRow digestSettingsRow)
		{
			// Dates are stored as short date plus short time text in the current culture, and
			// LoadDigestSettings parses them back with DateTime.Parse. Seconds and finer parts are
			// lost, so a saved value comes back to the minute.
			digestSettingsRow.lastSendDate = string.Format("{0} {1}",
				digestSettings.lastSendDate.ToShortDateString(),
				digestSettings.lastSendDate.ToShortTimeString());
			digestSettingsRow.nextSendDate = string.Format("{0} {1}",
				digestSettings.nextSendDate.ToShortDateString(),
				digestSettings.nextSendDate.ToShortTimeString());
			digestSettingsRow.sendTriggerSize = digestSettings.sendTriggerSize;
			digestSettingsRow.sendTriggerType = digestSettings.sendTriggerType.ToString();
			digestSettingsRow.stripNonTextAttachments = digestSettings.stripNonTextAttachments;
			digestSettingsRow.subject = digestSettings.subject;
			digestSettingsRow.useHeader = digestSettings.useHeader;
			digestSettingsRow.useSeparator = digestSettings.useSeparator;
			digestSettingsRow.useTrailer = digestSettings.useTrailer;
			digestSettingsRow.mailbox = digestSettings.mailbox;
		}

		/// <summary>
		/// Turns stored text back into the enum. It is case-insensitive, so the enum names written
		/// by FillDigestSettingsRow read back as the same values, and unknown text becomes Weekly.
		/// </summary>
		private DigestSendTriggerType GetTriggerType(string triggerStr)
		{
			switch (triggerStr.ToLower())
			{
				case "biweekly":
					return DigestSendTriggerType.Biweekly;
				case "daily":
					return DigestSendTriggerType.Daily;
				case "manual":
					return DigestSendTriggerType.Manual;
				case "monthly":
					return DigestSendTriggerType.Monthly;
				case "sizeexceeds":
					return DigestSendTriggerType.SizeExceeds;
				case "userdefined":
					return DigestSendTriggerType.UserDefined;
				default:
					return DigestSendTriggerType.Weekly;
			}
		}

		/// <summary>
		/// Unknown or unexpected text maps to Moderator, the most limited of the three permission
		/// types.
		/// </summary>
		private PostPermissionType GetPostPermissionType(string permissionStr)
		{
			switch (permissionStr.ToLower())
			{
				case "anyone":
					return PostPermissionType.Anyone;
				case "subscribers":
					return PostPermissionType.Subscribers;
				case "moderator":
					return PostPermissionType.Moderator;
				default:
					return PostPermissionType.Moderator;
			}
		}

		private string StripDomain(string email)
		{
			int atSign = email.IndexOf('@');

			if (atSign != -1)
				return email.Substring(atSign + 1);
			else
				return email;
		}

		#endregion
		#region static

		/// <summary>
		/// Trims and upper-cases the name, so " Sales " and "sales" give the same key, SALES.
		/// </summary>
		public static string GetHashKey(string listName)
		{
			return listName.Trim().ToUpper();
		}

		/// <summary>
		/// Creates a new mailing list.
		/// </summary>
		/// <param name="directory">The mailing list's path.</param>
		/// <param name="name">The name of the list (without the domain).</param>
		/// <param name="domainName">The name of the domain of the mailing list.</param>
		/// <param name="moderator">The moderator of the mailing list.</param>
		/// <param name="description">The description of the mailing list.</param>
		/// <param name="list">The new instance of the list.</param>
		/// <returns>True if the list was successfully created.</returns>
		public static bool Create(string directory, string name, string domainName, string moderator, string description, out List list)
		{
			list = null;

			// Used only as the mailbox store's address.
			string fullAddress = name + "@" + domainName;

			try
			{
				if(!Directory.Exists(directory))
					Directory.CreateDirectory(directory);

				ListDataSet listDataSet = new ListDataSet();
				// Saves an empty data set first, so the constructor's Load has stored data to read
				// from this directory.
				DataManager.Save(listDataSet, directory);

				MailboxManager manager = new MailboxManager(fullAddress, directory);
				manager.Rebuild();
				// The list's mailbox store gets Inbox and Digest folders before the list object is
				// built.
				manager.CreateMailbox("Inbox");
				manager.CreateMailbox("Digest");
				manager.Save();

				// The constructor loads the empty data set, then keeps the moderator and
				// description passed in here, because there is no info row yet to replace them.
				list = new List(directory, name, moderator, description);

				list.Save();				
			}
			catch
			{
				// Any exception gives false. The out list stays null if the failure happens before
				// the constructor runs, but it is already assigned if only the final Save throws.
				return false;
			}

			return true;
		}

		#endregion

		#endregion
		#region members

		public string name = "";
		public string directory = "";
		public string description = "";
		public string moderator = "";
		/// <summary>
		/// settings and digestSettings are filled by Load and are written back only when Save is
		/// called.
		/// </summary>
		public ListBaseSettings settings = new ListBaseSettings();
		public ListDigestSettings digestSettings = new ListDigestSettings();
		/// <summary>
		/// The poster and kill arrays are replaced as a whole on load. IsPoster and IsKilled lock
		/// on the array instance they read.
		/// </summary>
		public string[] posterList = new string[] { };
		public string[] killList = new string[] { };

		/// <summary>
		/// Set by Load. Every subscriber method depends on these paths.
		/// </summary>
		private string subscribedFilePath = "";
		private string digestSubscribedFilePath = "";
		/// <summary>
		/// All three locks are per instance, so they only make threads take turns when those
		/// threads share the same List object.
		/// </summary>
		private object dataSetLockObj = new object();
		private object subscriberFileLockObj = new object();
		private object digestSubscriberFileLockObj = new object();

		#endregion
	}
}
