using System;
using System.Net;
using System.Collections;
using EvbeDex.Common;

namespace EvbeDex.ZallaLio.MailStore
{
	#region Smarthost Class
	public class Smarthost
	{
		private Hashtable ipHT = new Hashtable();
		private IPRange[] ipRanges = new IPRange[0];

		public bool Enabled
		{
			get
			{
				if (ipRanges.Length > 0 || ipHT.Count > 0)
					return true;
				else
					return false;
			}
		}

		public void AddAddress(string address)
		{
			// Entries are trimmed and lower-cased so that duplicate host names and ranges compare
			// equal.
			address = address.Trim().ToLower();

			//Check for IPRange or single IP called by a hostname
			if (address.IndexOf("-") != -1)
			{
				string[] ips = address.Split('-');

				if (ips.Length == 2 && Parser.VerifyIP(ips[0]) && Parser.VerifyIP(ips[1]))
				{
					try
					{
						lock (ipRanges)
						{
							ArrayList list = new ArrayList(ipRanges);
							list.Add(new IPRange(ips[0], ips[1]));
							// The array is replaced rather than grown in place, and Accept reads
							// whichever array is current.
							ipRanges = (IPRange[])list.ToArray(typeof(IPRange));
						}
					}
					catch
					{
					}
				}
			}
			// A dashed entry also goes through resolution, since host names may contain hyphens. A
			// range string that is not a valid IP or host yields no addresses.
			try
			{
				string[] ips = this.ResolveAddressToIP(address);

				lock (ipHT.SyncRoot)
				{
					foreach (string ip in ips)
						if (!ipHT.Contains(ip))
							ipHT.Add(ip, 0);
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Exact addresses are checked before ranges. The input is trimmed but not lower-cased, so
		/// it must match the stored form.
		/// </summary>
		public bool Accept(string ip)
		{
			ip = ip.Trim();

			lock (ipHT.SyncRoot)
			{
				if (ipHT.Contains(ip))
					return true;
			}

			lock (ipRanges)
			{
				for (int i = 0; i < ipRanges.Length; i++)
					if (ipRanges[i].CheckIP(ip))
						return true;
			}

			return false;
		}
		public void Clear()
		{
			lock (ipHT)
			{
				ipHT.Clear();
			}

			lock (ipRanges)
			{
				ipRanges = new IPRange[0];
			}
		}

		/// <summary>
		/// A literal IP is stored as-is. A host name is stored as every address DNS returns at the
		/// time it is added. Resolution failures give an empty array, so nothing is added.
		/// </summary>
		private string[] ResolveAddressToIP(string address)
		{
			//See if it is already an IP, in which case
			//we are all done, no c class net checking.
			if (Parser.VerifyIP(address))
				return new string[] { address };

			string[] ips = new string[0];

			try
			{
				IPHostEntry hostEntry = Dns.Resolve(address);
				ips = new string[hostEntry.AddressList.Length];

				for (int i = 0; i < hostEntry.AddressList.Length; i++)
					ips[i] = hostEntry.AddressList[i].ToString();
			}
			catch
			{
			}

			return ips;
		}
	}
	#endregion

	#region Spam Class
	public class Spam
	{
		public static Mailman mailman = Mailman.Get();

		public static void GetSpamThresholds(Domain domain, out int spamLevelHighWeight, out int spamLevelMedWeight, out int spamLevelLowWeight)
		{
			if (mailman.settings.spamCheckAllowDomainOverride && domain != null && domain.settings.spamCheckOverrideActive)
			{
				spamLevelHighWeight = domain.settings.spamLevelHighWeight;
				spamLevelMedWeight = domain.settings.spamLevelMedWeight;
				spamLevelLowWeight = domain.settings.spamLevelLowWeight;
			}
			else
			{
				spamLevelHighWeight = mailman.settings.spamLevelHighWeight;
				spamLevelMedWeight = mailman.settings.spamLevelMedWeight;
				spamLevelLowWeight = mailman.settings.spamLevelLowWeight;
			}
		}

		public static ContentFilterAction2 GetSpamAction(User user, Domain domain, int spamWeight, ref bool ranDomainFilter, ref bool ranGlobalFilter, ref string spamLevel)
		{
			int spamLevelHighWeight = int.MaxValue;
			int spamLevelMedWeight = int.MaxValue;
			int spamLevelLowWeight = int.MaxValue;
			ContentFilterAction2 contentFilterAction = null;

			spamLevel = "none";

			if (mailman.settings.spamCheckAllowDomainOverride && domain != null && domain.settings.spamCheckOverrideActive)
			{
				spamLevelHighWeight = domain.settings.spamLevelHighWeight;
				spamLevelMedWeight = domain.settings.spamLevelMedWeight;
				spamLevelLowWeight = domain.settings.spamLevelLowWeight;
			}
			else
			{
				spamLevelHighWeight = mailman.settings.spamLevelHighWeight;
				spamLevelMedWeight = mailman.settings.spamLevelMedWeight;
				spamLevelLowWeight = mailman.settings.spamLevelLowWeight;
			}

			// The user override picks only the actions. The thresholds used are still the domain's
			// or the global ones chosen above.
			if (user != null && mailman.settings.spamCheckAllowUserOverride && user.Settings.spamCheckOverrideActive)
			{
				// Thresholds are tested from highest to lowest, so the most severe level the
				// weight reaches is the one chosen. A weight below the low threshold leaves the
				// action null and the level "none".
				if (spamWeight >= spamLevelHighWeight)
				{
					spamLevel = "high";
					contentFilterAction = user.Settings.spamLevelHighAction;
				}
				else if (spamWeight >= spamLevelMedWeight)
				{
					spamLevel = "medium";
					contentFilterAction = user.Settings.spamLevelMedAction;
				}
				else if (spamWeight >= spamLevelLowWeight)
				{
					spamLevel = "low";
					contentFilterAction = user.Settings.spamLevelLowAction;
				}
			}
			// Check if any domain spam filter actions can be used before global.
			// The weighting shouldn't change because it is a weighting problem with all spam filters.
			else if (domain != null && mailman.settings.spamCheckAllowDomainOverride && domain.settings.spamCheckOverrideActive)
			{
				// A domain action is applied at most once per pair of flags the caller passes in.
				// The flag is cleared again below when no usable action was found.
				if (!ranDomainFilter)
				{
					ranDomainFilter = true;
                    					
					if (spamWeight >= spamLevelHighWeight)
					{
						spamLevel = "high";
						contentFilterAction = domain.settings.spamLevelHighAction;
					}
					else if (spamWeight >= spamLevelMedWeight)
					{
						spamLevel = "medium";
						contentFilterAction = domain.settings.spamLevelMedAction;
					}
					else if (spamWeight >= spamLevelLowWeight)
					{
						spamLevel = "low";
						contentFilterAction = domain.settings.spamLevelLowAction;
					}

					// Clearing the flag when there is no real action lets a later call try the
					// domain filter again.
					if (contentFilterAction == null || contentFilterAction.type == ContentFilterActionType.None)
						ranDomainFilter = false;
				}
			}
			else if (!ranGlobalFilter)
			{
				ranGlobalFilter = true;

				if (spamWeight >= spamLevelHighWeight)
				{
					spamLevel = "high";
					contentFilterAction = mailman.settings.spamLevelHighAction;
				}
				else if (spamWeight >= spamLevelMedWeight)
				{
					spamLevel = "medium";
					contentFilterAction = mailman.settings.spamLevelMedAction;
				}
				else if (spamWeight >= spamLevelLowWeight)
				{
					spamLevel = "low";
					contentFilterAction = mailman.settings.spamLevelLowAction;
				}

				// The same applies to the global filter: it is marked as run only when it produced
				// an action other than None.
				if (contentFilterAction == null || contentFilterAction.type == ContentFilterActionType.None)
					ranGlobalFilter = false;
			}

			return contentFilterAction;
		}
	}
	#endregion

	#region Spam Check classes

	//-----------------------------------------------------------------
	// SpamCheck
	//
	// SpamCheck - a class for keeping track of different spam filtering methods
	//-----------------------------------------------------------------

	public class SpamCheck : IComparable
	{
		public bool enabled = false;
		public int weight = 10;
		public string name = "";
		public string description = "";

		public SpamCheck(string name, string description)
		{
			this.name = name;
			this.description = description;
		}

		public override string ToString()
		{
			return this.name;
		}
		public int CompareTo(object obj)
		{
			return this.ToString().CompareTo(obj.ToString());
		}
	}

	public class SpamFilter
	{
		private int weight = 0;

		public SpamCheck check = null;

		public int Weight
		{
			get
			{
				return weight;
			}
			set
			{
				if (check != null)
					check.weight = value;
				weight = value;
			}
		}

		/// <summary>
		/// The filter's weight is pushed onto the shared SpamCheck, so check must not be null here.
		/// </summary>
		public SpamFilter(SpamCheck check, int weight)
		{
			this.check = check;
			this.weight = weight;
			this.check.weight = weight;
		}

		/// <summary>
		/// Names are compared trimmed and upper-cased. Only the first matching filter counts for
		/// each failed check, and a failed name listed twice is counted twice.
		/// </summary>
		public static int GetSpamWeight(SpamFilter[] checks, string[] failedChecks)
		{
			int weight = 0;
			string failedCheck = "";

			for (int i = 0; i < failedChecks.Length; i++)
			{
				failedCheck = failedChecks[i].Trim().ToUpper();
				for (int j = 0; j < checks.Length; j++)
					if (checks[j].check.name.Trim().ToUpper() == failedCheck)
					{
						weight = weight + checks[j].weight;
						break;
					}
			}

			return weight;
		}
	}

	// Ip4r Lookup
	public class Ip4rLookup : SpamCheck
	{
		public string lookupDomain = "";
		public Ip4rLookup(string name, string lookupDomain, string description)
			: base(name, description)
		{ this.lookupDomain = lookupDomain; }
	}
	#endregion

	#region Spool Manager
	public class SpoolManager
	{
		private static Mailman mailman = Mailman.Get();
		private static int _subspools = 0;
		private static int _tracker = 0;

		private static string _path
		{
			get
			{
				return mailman.settings.spoolPath;
			}
		}
		public string Path
		{
			get
			{
				return mailman.settings.spoolPath;
			}
		}
		public static int SubSpools
		{
			get
			{
				return _subspools;
			}
			set
			{
				_subspools = value;
			}
		}

		//Method for getting all headers of a specific directory
		// [+ folder spool] (both)
		public string[] HeaderFiles()
		{
			ArrayList list = new ArrayList();
			string[] headers = System.IO.Directory.GetFiles(_path, "*.hdr");
			foreach (string s in headers)
				list.Add(s);

			string[] dirs = System.IO.Directory.GetDirectories(_path, "SubSpool*");
			int maxDirHeaders = -1;
			string[] dirFiles;
			ArrayList dirContents = new ArrayList();

			foreach (string s in dirs)
			{
				dirFiles = System.IO.Directory.GetFiles(s, "*.hdr");
				if (dirFiles.Length > maxDirHeaders)
					maxDirHeaders = dirFiles.Length;
				dirContents.Add(dirFiles);
			}

			// Subspool headers are interleaved round-robin: the first file of each directory, then
			// the second of each, and so on. Directories with fewer files are skipped once they
			// run out. The root spool's headers come first.
			for (int i = 0; i < maxDirHeaders; i++)
			{
				foreach (string[] names in dirContents)
				{
					if (i >= names.Length)
						continue;
					list.Add(names[i]);
				}
			}


			return (string[])list.ToArray(typeof(string));
		}
		//Method for getting all message files of a specific directory
		// [+ folder spool] (both)
		public string[] EmailFiles()
		{
			ArrayList list = new ArrayList();
			string[] emails = System.IO.Directory.GetFiles(_path, "*.eml");
			foreach (string s in emails)
				list.Add(s);

			string[] dirs = System.IO.Directory.GetDirectories(_path, "SubSpool*");

			foreach (string s in dirs)
			{
				emails = System.IO.Directory.GetFiles(s, "*.eml");
				foreach (string dirStr in emails)
					list.Add(dirStr);
			}

			return (string[])list.ToArray(typeof(string));
		}

		// get next path
		public string NextPath
		{
			get
			{
				if (_subspools == 0)
					return _path;

				// The tracker is incremented before the modulo, so with 3 subspools the paths
				// cycle SubSpool1, SubSpool2, SubSpool0, SubSpool1, and so on. With zero subspools
				// the root spool path is always used.
				_tracker = ++_tracker % _subspools;

				string returnPath = string.Format("{0}SubSpool{1}\\", _path, _tracker);

				if (System.IO.Directory.Exists(returnPath))
					return returnPath;

				// The subspool directory is created on first use, so the spool root must already
				// exist.
				System.IO.Directory.CreateDirectory(returnPath);
				return returnPath;
			}
		}
	}
	#endregion

	#region Stat Data

	//-----------------------------------------------------------------
	// EvbeDex.ZallaLio.MailStore.StatData
	//
	// This class is for associating a period of statistical logging
	// with high level data (such as bytes received and sent).
	//-----------------------------------------------------------------
	public class StatData
	{
		public long bytesReceived = 0;
		public long bytesSent = 0;
		public long messagesReceived = 0;
		public long messagesSent = 0;

		public override string ToString()
		{
			return string.Format("bytes in: {0}\r\nbytes out: {1}\r\nmessages in: {2}\r\nmessages out: {3}", bytesReceived, bytesSent, messagesReceived, messagesSent);
		}

		public bool IsEmpty
		{
			get
			{
				return bytesReceived == 0 && bytesSent == 0 && messagesReceived == 0 && messagesSent == 0;
			}
		}
		public void Reset()
		{
			bytesReceived = bytesSent = messagesReceived = messagesSent = 0;
		}

		/// <summary>
		/// This returns a new object and leaves both operands unchanged.
		/// </summary>
		public static StatData operator +(StatData lhs, StatData rhs)
		{
			StatData statData = new StatData();

			statData.bytesReceived = lhs.bytesReceived + rhs.bytesReceived;
			statData.bytesSent = lhs.bytesSent + rhs.bytesSent;
			statData.messagesReceived = lhs.messagesReceived + rhs.messagesReceived;
			statData.messagesSent = lhs.messagesSent + rhs.messagesSent;

			return statData;
		}
	}
	#endregion

	#region Stat Header

	//-----------------------------------------------------------------
	// EvbeDex.ZallaLio.MailStore.StatHeader & StatItem
	//
	// These classes are used for keeping track of the statistical
	// logging data blocks. Numerical throughput totals for each 
	// statistical data point are grouped into data blocks containing
	// the totals for one month. The maximum number of days in a month
	// is assumed to be 31, and there are 24 hours in a day, so each 
	// data block (for a given statistical data point) is inclusively
	// bounded by month integer division. There is very little space
	// penalty for doing this over smaller grouping structures and it
	// makes data retrieval faster and easier.
	// 
	// The header class tells where these data blocks are so that 
	// data retrieval and saving operations can take place.
	//-----------------------------------------------------------------
	public class StatItem
	{
		private StatisticDataType type;
		private int offset = 0;

		public StatisticDataType Type { get { return type; } }
		public int Offset { get { return offset; } }

		public StatItem(StatisticDataType type, int offset)
		{
			this.type = type;
			this.offset = offset;
		}
	}



	public class StatHeader
	{
		/// <summary>
		/// Data blocks start right after this fixed area (2 + 100 * 6 bytes), whether or not all
		/// slots are used.
		/// </summary>
		public const int headerSize = 602;
		private ArrayList items = new ArrayList();
		/// <summary>
		/// Each block holds one Int64 per hour of a 31-day month: 31 * 24 * 8 = 5952 bytes. The
		/// array is indexed by the numeric StatisticDataType, and index 0 has no block, which is
		/// why Load rejects item type 0.
		/// </summary>
		private static int[] blockSizes = new int[] { 0, 5952, 5952, 5952, 5952 };

		public ArrayList Items
		{
			get
			{
				return items;
			}
		}

		public void AddItem(StatisticDataType statType)
		{
			int offset = GetNextBlockStart();
			items.Add(new StatItem(statType, offset));
		}

		/// <summary>
		/// Returns -1 when the type has no block. If a type appears more than once, the last
		/// matching item wins.
		/// </summary>
		public int GetBlockStart(StatisticDataType statType)
		{
			int blockStart = -1;

			// Look through header
			foreach (StatItem item in items)
				// If the type matches the requested block return the offset
				if (statType == item.Type)
					blockStart = item.Offset;

			return blockStart;
		}
		/// <summary>
		/// Blocks are laid out back to back in the order items were added, so the next block starts
		/// at the end of the last one. With two items it is 602 + 5952 + 5952 = 12506.
		/// </summary>
		public int GetNextBlockStart()
		{
			// headerSize = size of the header section when empty
			int nextBlock = headerSize;

			if (items.Count > 0)
			{
				StatItem statItem = (StatItem)items[items.Count - 1];
				nextBlock = statItem.Offset + GetBlockSize(statItem.Type);
			}

			return nextBlock;
		}

		public void Load(string filePath)
		{
			System.IO.FileStream fs = null;
			System.IO.BinaryReader br = null;

			try
			{
				fs = System.IO.File.Open(filePath, System.IO.FileMode.Open);
				br = new System.IO.BinaryReader(fs);
				Load(br);
			}
			finally
			{
				//Clean up file streams
				if (br != null)
					br.Close();
				else if (fs != null)
					fs.Close();
			}
		}
		public void Load(System.IO.BinaryReader binReader)
		{
			int itemType = -1;
			int itemOffset = 0;
			int numItems = 0;

			binReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

			// Clear item list
			items.Clear();

			// The count is an Int16 and each item is an Int16 type plus an Int32 offset, which
			// matches what Write produces.
			numItems = binReader.ReadInt16();
			// Load header structure from binary
			for (int i = 0; i < numItems; i++)
			{
				itemType = binReader.ReadInt16();
				itemOffset = binReader.ReadInt32();

				if (itemType == 0)
					throw new Exception("Bad stat file header. Item type does not exist.");

				items.Add(new StatItem((StatisticDataType)itemType, itemOffset));
			}
		}
		/// <summary>
		/// Only the used slots are written. The rest of the reserved header area is left as it
		/// already is in the stream.
		/// </summary>
		public void Write(System.IO.BinaryWriter binWriter)
		{
			binWriter.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

			binWriter.Write((short)items.Count);
			foreach (StatItem item in items)
			{
				binWriter.Write((short)item.Type);
				binWriter.Write(item.Offset);
			}
		}

		//
		// Static Methods
		//
		public static int GetBlockSize(StatisticDataType statType)
		{
			return blockSizes[(int)statType];
		}
	}
	#endregion

	#region Stat Reader
	public class StatReader
	{
		private int year;
		private int month;
		private StatHeader header;
		private string filePath;
		private string directory;

		/// <summary>
		/// Each reader is bound to one month file, named as four-digit year plus two-digit month,
		/// for example 200403.stat. The header is loaded here, so a missing file throws from the
		/// constructor.
		/// </summary>
		public StatReader(string directory, int year, int month)
		{
			DateTime now = DateTime.Now;

			// Throw exception if date is out of bounds (bad year, or current year greater than now)
			if (year <= 2001 || year > now.Year || month < 1 || month > 12)
				throw new Exception("Year or month fields are out of bounds. 2001 <= year <= current year. 1 <= month <= 12.");

			this.year = year;
			this.month = month;
			this.directory = directory.EndsWith("\\") ? directory : directory + "\\";

			// Build filename - structure is year (four digits) concat month (two digits).stat
			this.filePath = string.Format("{0}{1}{2:00}.stat", this.directory, year, month);

			this.header = new StatHeader();
			this.header.Load(filePath);
		}

		public override string ToString()
		{
			//Sent out canned format for now
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			System.IO.FileStream fs = null;
			System.IO.BinaryReader br = null;

			//If file does not exist just say so
			if (!System.IO.File.Exists(filePath))
				return "File does not exist";

			try
			{
				//Open file to read
				fs = System.IO.File.Open(filePath, System.IO.FileMode.Open);
				br = new System.IO.BinaryReader(fs);

				//Print Header Portion of File
				sb.Append("***** HEADER *****\r\n\r\n");
				sb.AppendFormat( "{0} items\r\n", br.ReadInt16() );
				// All 100 header slots are dumped, including unused ones, so the reader ends up at
				// 602. The seek below makes that explicit.
				for( int i = 0; i < 100; i++ )
				{
					if( i % 10 == 0 )
						sb.Append("\r\n");
					sb.AppendFormat("[{0,-2},{1,-7}]  ", br.ReadInt16(), br.ReadInt32() );
				}
				sb.Append("\r\n\r\n");

				//Print each statistic
				br.BaseStream.Seek(StatHeader.headerSize, System.IO.SeekOrigin.Begin);

				// The blocks are printed by reading straight through from 602, which matches the
				// file layout only when the blocks are stored contiguously in header order.
				foreach (StatItem item in header.Items)
				{
					sb.AppendFormat("***** {0} *****\r\n\r\n", item.Type.ToString());
					for (int j = 1; j <= 31; j++)
					{
						for (int k = 0; k < 24; k++)
							sb.AppendFormat(" {0,-7}", br.ReadInt64());
						sb.Append("\r\n");
					}
					sb.Append("\r\n");
				}
			}
			finally
			{
				//Clean up file streams
				if (br != null)
					br.Close();
				else if (fs != null)
					fs.Close();
			}
			return sb.ToString();
		}

		// dateStart and dateEnd are inclusive datetimes that this method searches between
		public StatData Read(DateTime dateStart, DateTime dateEnd)
		{
			if (dateStart > dateEnd)
				throw new Exception("The dateStart parameter must be earlier then the dateEnd parameter.");
			// The offsets cover a single month file, so both dates must fall inside this reader's
			// year and month.
			if (dateStart.Year != year || dateStart.Month != month || dateEnd.Year != year || dateEnd.Month != month)
				throw new Exception("A date parameter is outside the search range.");

			return Read(dateStart.Day, dateStart.Hour, dateEnd.Day, dateEnd.Hour);
		}
		public StatData Read(int dayStart, int hourStart, int dayEnd, int hourEnd)
		{
			StatData statData = new StatData();
			StatData oneHour;
			System.IO.BinaryReader binCmdReader = null;
			int day, hour, filePosition;
			System.IO.FileStream fs = null;

			if (dayStart > dayEnd || (dayStart == dayEnd && hourStart > hourEnd))
				throw new Exception("The start day/hour parameters must be earlier then the end day/hour parameters.");

			day = dayStart;
			hour = hourStart;

			try
			{
				fs = new System.IO.FileStream(this.filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				binCmdReader = new System.IO.BinaryReader(fs);

				// Both ends are inclusive and the hour wraps into the next day. Day 2 hour 22
				// through day 3 hour 1 reads four hours.
				while (day < dayEnd || (day == dayEnd && hour <= hourEnd))
				{
					oneHour = new StatData();

					// Get bytes received data and add to object
					filePosition = GetFilePosition(day, hour, StatisticDataType.BytesReceived);
					// A type with no block in the header contributes zero instead of failing.
					if (filePosition != -1)
					{
						binCmdReader.BaseStream.Seek(filePosition, System.IO.SeekOrigin.Begin);
						oneHour.bytesReceived = binCmdReader.ReadInt64();
					}

					// Get bytes sent data and add to object
					filePosition = GetFilePosition(day, hour, StatisticDataType.BytesSent);
					if (filePosition != -1)
					{
						binCmdReader.BaseStream.Seek(filePosition, System.IO.SeekOrigin.Begin);
						oneHour.bytesSent = binCmdReader.ReadInt64();
					}

					// Get messages received data and add to object
					filePosition = GetFilePosition(day, hour, StatisticDataType.MessagesReceived);
					if (filePosition != -1)
					{
						binCmdReader.BaseStream.Seek(filePosition, System.IO.SeekOrigin.Begin);
						oneHour.messagesReceived = binCmdReader.ReadInt64();
					}

					// Get messages sent data and add to object
					filePosition = GetFilePosition(day, hour, StatisticDataType.MessagesSent);
					if (filePosition != -1)
					{
						binCmdReader.BaseStream.Seek(filePosition, System.IO.SeekOrigin.Begin);
						oneHour.messagesSent = binCmdReader.ReadInt64();
					}

					statData += oneHour;

					if (++hour > 23)
					{
						hour = 0;
						day++;
					}
				}
			}
			finally
			{
				if (binCmdReader != null)
					binCmdReader.Close();
				else if (fs != null)
					fs.Close();
			}

			return statData;
		}

		/// <summary>
		/// Worked example: day 3, hour 5 is (3 - 1) * 192 + 5 * 8 = 424 bytes past the block start.
		/// Day is 1-based and hour is 0-23.
		/// </summary>
		private int GetFilePosition(int day, int hour, StatisticDataType statData)
		{
			// hourOffset: 8 bytes used for each hour
			// dayOffset: 8 bytes for each hour, 24 hours in each day

			int filePosition = header.GetBlockStart(statData);
			if (filePosition == -1)
				return -1;

			int hourOffset = hour * 8;
			int dayOffset = (day - 1) * (8 * 24);

			// File position = block start + (current day offset + current hour offset)
			return filePosition + dayOffset + hourOffset;
		}

		/// <summary>
		/// Files that are missing or unreadable are skipped by the empty catch blocks, so those
		/// months add zero to the total rather than throwing.
		/// </summary>
		public static StatData ReadRange(string directory, DateTime dateStart, DateTime dateEnd)
		{
			StatData startStats = new StatData();
			StatData databaseStats = new StatData();

			if (dateStart > dateEnd)
				throw new Exception("dateStart parameter must be earlier then dateEnd parameter.");

			// If date range is within one month - just read that month
			if (dateStart.Year == dateEnd.Year && dateStart.Month == dateEnd.Month)
			{
				try
				{
					StatReader reader = new StatReader(directory, dateStart.Year, dateStart.Month);
					startStats = reader.Read(dateStart, dateEnd);
				}
				catch
				{
				}

				return startStats;
			}

			// Start with the first month of the range
			DateTime monthStart = dateStart;

			// Date range is spanning multiple months
			for (;;)
			{
				startStats = new StatData();

				// This holds only on the first pass. After AddMonths, monthStart no longer equals
				// dateStart.
				if (monthStart == dateStart)
				{
					// Fill in totals for first month
					try
					{
						StatReader reader = new StatReader(directory, dateStart.Year, dateStart.Month);
						DateTime monthEnd = GetMonthEnd(dateStart);
						startStats = reader.Read(dateStart, monthEnd);
					}
					catch
					{
					}

					databaseStats += startStats;
				}
				// Check if it's a full month
				else if (monthStart.Year < dateEnd.Year || (monthStart.Year == dateEnd.Year && monthStart.Month < dateEnd.Month))
				{
					// Read in each month completely
					try
					{
						StatReader reader = new StatReader(directory, monthStart.Year, monthStart.Month);
						DateTime dayStart = GetMonthStart(monthStart);
						DateTime dayEnd = GetMonthEnd(monthStart);
						startStats = reader.Read(dayStart, dayEnd);
					}
					catch
					{
					}

					databaseStats += startStats;
				}
				// Must be final month
				else
				{
					// Fill in rest of stats, from current monthStart till dateEnd
					try
					{
						StatReader reader = new StatReader(directory, dateEnd.Year, dateEnd.Month);
						DateTime dayStart = GetMonthStart(dateEnd);
						startStats = reader.Read(dayStart, dateEnd);
					}
					catch
					{
					}

					databaseStats += startStats;

					break;
				}

				// Set month+1
				monthStart = monthStart.AddMonths(1);
			}

			return databaseStats;
		}

		/// <summary>
		/// Only the hour of the end time matters to Read, so 23:59:59 covers the final hour, hour
		/// 23.
		/// </summary>
		private static DateTime GetMonthEnd(DateTime date)
		{
			return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month), 23, 59, 59);
		}
		private static DateTime GetMonthStart(DateTime date)
		{
			return new DateTime(date.Year, date.Month, 1);
		}
	}
	#endregion
}
