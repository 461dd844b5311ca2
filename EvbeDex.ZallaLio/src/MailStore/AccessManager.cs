/*
 * Decides whether a connecting IP address may use the service, and keeps related address lists.
 * AccessManager holds a white list, a permanent black list, and a temporary black list that is fed
 * by counting connections per address. Check consults these lists in that order, and each
 * single-address table or range list is guarded by a lock on its own SyncRoot. Single addresses
 * live in Hashtables keyed by the address string itself, while ranges live in ArrayLists that are
 * scanned with IPRange.CheckIP. SmtpAuthBypassManager reuses the same address-or-range scheme for
 * one list, and Alias keeps a named address list that it loads from and saves to a data set at a
 * path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using EvbeDex.Security;
using EvbeDex.ZallaLio.MailStore.DataSets;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Used to store IP Accewss Information
	/// </summary>
	public class IPAccess
	{
		public IPAccess(string ip, IPAccessType type)
		{
			this.ip = ip;
			this.type = type;
		}

		/// <summary>
		/// IP address
		/// </summary>
		public string ip;

		/// <summary>
		/// Type of access: Black List, White List
		/// </summary>
		public IPAccessType type;
	}

	/// <summary>
	/// Summary description for AccessManager.
	/// </summary>
	public class AccessManager
	{

		/// <summary>
		/// White Listing Class
		/// </summary>
		private class WhiteList
		{
			public override string ToString()
			{
				return String.Format("{0}", ip);
			}

			/// <summary>
			/// The key is the address text unchanged, so two spellings of one address, such as with
			/// and without leading zeros in an octet, are separate entries.
			/// </summary>
			public string GetHashKey()
			{
				return ip;
			}

			public static string GetHashKey(string ip)
			{
				return ip;
			}

			/// <summary>
			/// Stays at this placeholder until the adding method assigns the caller's string.
			/// </summary>
			public string ip = "Unassigned";
		}

		/// <summary>
		/// Permanent black listing
		/// </summary>
		private class Block
		{
			public override string ToString()
			{
				return String.Format("{0}", ip);
			}

			/// <summary>
			/// Get a hash key for this IP address for storing in a hashtable
			/// </summary>
			public string GetHashKey()
			{
				// TemporaryBlock inherits this key, which is why RemoveTemporaryIPBlock can build
				// its lookup key through Block.
				return ip;
			}

			/// <summary>
			/// Get a hash key for this IP address for use when looking for it in a hashtable
			/// </summary>
			public static string GetHashKey(string ip)
			{
				return ip;
			}

			public string ip = "Unassigned";
		}

		/// <summary>
		/// Temporary black listing
		/// </summary>
		private class TemporaryBlock : Block
		{
			/// <summary>
			/// Shows only the local short time, so a block lasting past midnight or longer than a
			/// day is printed without its date.
			/// </summary>
			public override string ToString()
			{
				return String.Format("{0} will be blocked until {1}.",
					ip,
					timeOut.ToShortTimeString());
			}

			/// <summary>
			/// End of the block in local time, compared with DateTime.Now; the entry counts as
			/// active while this is later than the current time.
			/// </summary>
			public DateTime timeOut = DateTime.MinValue;
		}

		/// <summary>
		/// IP's being watched
		/// </summary>
		private class ConnectionWatch
		{
			public override string ToString()
			{
				return String.Format("{0} has connected {1} time(s). The counter will timeout at {2}.", 
					ip, 
					connections.ToString(),
					timeOut.ToShortTimeString());
			}

			/// <summary>
			/// Get a hash key for this IP address for storing in a hashtable
			/// </summary>
			public string GetHashKey()
			{
				return ip;
			}

			/// <summary>
			/// Get a hash key for this IP address for use when looking for it in a hashtable
			/// </summary>
			public static string GetHashKey(string ip)
			{
				return ip;
			}

			/// <summary>
			/// End of the current counting window; once it has passed, WatchIP restarts the count
			/// at one, so windows are fixed from the first counted connection rather than sliding.
			/// </summary>
			public DateTime timeOut = DateTime.MinValue;

			/// <summary>
			/// Number of connections for this IP
			/// </summary>
			public int connections = 0;

			public string ip = "Unassigned";
		}


		#region Variable Declaration
		/// <summary>
		/// Black-listed ranges, scanned in order on every check.
		/// </summary>
		private ArrayList blockedIPRangeArr = new ArrayList();
		/// <summary>
		/// Black-listed single addresses, keyed by the address string and holding Block values.
		/// </summary>
		private Hashtable blockedIPHash = new Hashtable();
		private ArrayList whiteListedIPRangeArr = new ArrayList();
		private Hashtable whiteListedIPHash = new Hashtable();
		/// <summary>
		/// Temporary blocks keyed by address; entries stay after expiry until CheckTemporaryBlock
		/// meets them or CleanTemporaryHash runs.
		/// </summary>
		private Hashtable temporaryBlockedIPHash = new Hashtable();
		/// <summary>
		/// Per-address connection counters that decide when a temporary block starts.
		/// </summary>
		private Hashtable ipConnectionWatchHash = new Hashtable();
		/// <summary>
		/// Length of a counting window; when it is zero or negative, Check skips temporary blocking
		/// and connection counting entirely.
		/// </summary>
		private TimeSpan connectionCounterTimeOut;
		private int connectionCounterThreshold;
		private TimeSpan tempBlockPeriod;
		/// <summary>
		/// Count the new entries added to the temporary and watch tables since their last purge; a
		/// purge runs when a count passes 1000, that is, on the 1001st insertion.
		/// </summary>
		int cleanTempBlockHashCounter;
		int cleanWatchHashCounter;
		#endregion

		
		#region Public Members
		/// <summary>
		/// Get the list of temporarily blocked IP addresses
		/// </summary>
		public ArrayList TemporaryBlockList
		{
			get
			{
				// Builds a new list of the keys under the lock, so callers can enumerate it
				// freely; blocks that have expired but not been purged are included.
				ArrayList retList = new ArrayList();

				lock (temporaryBlockedIPHash.SyncRoot)
				{
					foreach (string s in temporaryBlockedIPHash.Keys)
						retList.Add(s);
				}
				return retList;
			}
		}

		public TimeSpan IpWatchPeriod
		{
			get
			{
				// Same field as the first argument of SetTempBlocking.
				return connectionCounterTimeOut;
			}
			set
			{
				connectionCounterTimeOut = value;
			}
		}

		public TimeSpan TempBlockPeriod
		{
			get
			{
				return tempBlockPeriod;
			}
			set
			{
				tempBlockPeriod = value;
			}
		}

		public int ConnectionCounterThreshold
		{
			get
			{
				return connectionCounterThreshold;
			}
			set
			{
				connectionCounterThreshold = value;
			}
		}
		#endregion

		public void SetTempBlocking(TimeSpan ipWatchPeriod, TimeSpan blockPeriod, int connectionThreshold)
		{
			// A zero ipWatchPeriod turns temporary blocking off, because Check tests its
			// TotalSeconds before counting.
			this.connectionCounterTimeOut = ipWatchPeriod;
			this.tempBlockPeriod = blockPeriod;
			this.connectionCounterThreshold = connectionThreshold;
		}

		#region Temporary Black Listing
		private void AddTemporaryIPBlock(string ip, TimeSpan blockPeriod)
		{
			// Called from WatchIP once an address reaches the threshold. If the address already
			// has an entry, that entry and its end time are kept unchanged, even if it has
			// expired.
			DateTime blockTill = DateTime.Now.Add(blockPeriod);

			TemporaryBlock tempBlock = new TemporaryBlock();
			tempBlock.ip = ip;
			tempBlock.timeOut = blockTill;
			string key = tempBlock.GetHashKey();

			lock (temporaryBlockedIPHash.SyncRoot)
			{
				if (!temporaryBlockedIPHash.Contains(key))
				{
					temporaryBlockedIPHash.Add(key, tempBlock);
					if (++cleanTempBlockHashCounter > 1000)
					{
						// CleanTemporaryHash runs while this lock is still held, and it depends on
						// that because it takes no lock of its own.
						CleanTemporaryHash();
						cleanTempBlockHashCounter = 0;
					}
				}
			}
		}

		public void RemoveTemporaryIPBlock(string ip)
		{
			// Only the temporary block is dropped; the address is blocked again once its count
			// reaches the threshold. Removing an address that has no block does nothing.
			string key = Block.GetHashKey(ip);

			lock (temporaryBlockedIPHash.SyncRoot)
				if (temporaryBlockedIPHash.Contains(key))
					temporaryBlockedIPHash.Remove(key);
		}

		private void CleanTemporaryHash()
		{
			// Expired entries are collected first and removed afterwards, because removing from a
			// Hashtable while enumerating it makes the enumerator throw. Callers must hold the
			// temporary table's lock.
			ArrayList removeArr = new ArrayList();

			foreach (TemporaryBlock blk in temporaryBlockedIPHash.Values)
			{
				if (blk.timeOut < DateTime.Now)
					removeArr.Add(blk);
			}

			foreach (TemporaryBlock blk in removeArr)
				temporaryBlockedIPHash.Remove(blk.GetHashKey());
		}
		#endregion

		#region Permanent Black Listing
		/// <summary>
		/// Add a ip to the black list
		/// </summary>
		/// <param name="ip">IP address or range; use the formate xxx.xxx.xxx.xxx-xxx.xxx.xxx.xxx to add a range</param>
		public bool AddToBlackList(string ip)
		{
			Block blk = new Block();

			// Any hyphen makes the input a range. It must split into exactly two parts, otherwise
			// the method returns false, and the IPRange constructor throws when either part is not
			// four numeric octets. A single address is stored as given, without format checks, and
			// returns false when it is already listed.
			if (ip.IndexOf("-") != -1)
			{
				string[] ipArr = ip.Split('-');
				if (ipArr.Length != 2)
					return false;
				else
					return AddToBlackList(new IPRange(ipArr[0], ipArr[1]));
			}
			else
			{
				blk.ip = ip;
				string key = blk.GetHashKey();

				lock (blockedIPHash.SyncRoot)
				{
					if (blockedIPHash.Contains(key))
						return false;
						
					blockedIPHash.Add(key, blk);
				}
				return true;
			}
		}

		/// <summary>
		/// Add a range of ip addresses to the black list
		/// </summary>
		public bool AddToBlackList(IPRange ipRange)
		{
			// IPRange defines no equality operator, so this compares references: a second IPRange
			// built from the same bounds is not treated as a duplicate and is added.
			bool doAdd = true;

			lock (blockedIPRangeArr.SyncRoot)
			{
				foreach (IPRange ipRg in blockedIPRangeArr)
				{
					if (ipRg == ipRange)
					{
						doAdd = false;
						break;
					}
				}

				if (doAdd)
					blockedIPRangeArr.Add(ipRange);
			}

			return doAdd;
		}
		#endregion

		#region Permanent White Listing
		/// <summary>
		/// Add a ip to the white list
		/// </summary>
		/// <param name="ip">IP address or range; use the formate xxx.xxx.xxx.xxx-xxx.xxx.xxx.xxx to add a range</param>
		public bool AddToWhiteList(string ip)
		{
			WhiteList wl = new WhiteList();

			// Parses the same way as AddToBlackList, except that a single address that is already
			// listed still returns true.
			if (ip.IndexOf("-") != -1)
			{
				string[] ipArr = ip.Split('-');
				if (ipArr.Length != 2)
					return false;
				else
					return AddToWhiteList(new IPRange(ipArr[0], ipArr[1]));
			}
			else
			{
				wl.ip = ip;
				string key = wl.GetHashKey();

				lock (whiteListedIPHash.SyncRoot)
				{
					if (!whiteListedIPHash.Contains(key))
						whiteListedIPHash.Add(key, wl);
				}
				return true;
			}
		}

		/// <summary>
		/// Add a range of ip addresses to the white list
		/// </summary>
		public bool AddToWhiteList(IPRange ipRange)
		{
			// As with the black list, only the same IPRange instance counts as a duplicate.
			bool doAdd = true;

			lock (whiteListedIPRangeArr.SyncRoot)
			{
				foreach (IPRange ipRg in whiteListedIPRangeArr)
				{
					if (ipRg == ipRange)
					{
						doAdd = false;
						break;
					}
				}

				if (doAdd)
					whiteListedIPRangeArr.Add(ipRange);
			}

			return doAdd;
		}
		#endregion

		/// <summary>
		/// Check an IP to see if it is allowed to access this service
		/// (Checks White List, Black List, and Temporary Black List)
		/// </summary>
		public bool Check(string ip)
		{
			// A white-listed address is allowed even if it is also black-listed, and a
			// black-listed one is refused without being counted. Every other call counts as one
			// connection when the watch period is positive: with a threshold of 3, the first two
			// calls return true, and the third returns false and starts a temporary block.
			string hashKey = GetIPHashKey(ip);

			if (CheckWhiteList(ip, hashKey))
				return true;
			else if (CheckBlackList(ip, hashKey))
				return false;
			else if (connectionCounterTimeOut.TotalSeconds > 0 && !CheckTemporaryBlock(ip, hashKey))
				return false;

			return true;
		}

		/// <summary>
		/// Check the white list to see if this ip is allowed or not
		/// </summary>
		public bool CheckWhiteList(string ip)
		{
			// Consults only the white list and never counts a connection, unlike Check.
			return CheckWhiteList(ip, GetIPHashKey(ip));
		}

		private bool CheckWhiteList(string ip, string hashKey)
		{
			// Ranges are scanned before the exact-address table; a match in either allows the
			// address.
			lock (whiteListedIPRangeArr.SyncRoot)
			{
				foreach (IPRange range in whiteListedIPRangeArr)
				{
					if (range.CheckIP(ip))
						return true;
				}
			}

			lock (whiteListedIPHash.SyncRoot)
			{
				if (whiteListedIPHash.Contains(hashKey))
					return true;
			}

			return false;
		}

		private bool CheckBlackList(string ip, string hashKey)
		{
			// Mirrors CheckWhiteList against the black-list range list and table.
			lock (blockedIPRangeArr.SyncRoot)
			{
				foreach (IPRange range in blockedIPRangeArr)
				{
					if (range.CheckIP(ip))
						return true;
				}
			}
			lock (blockedIPHash.SyncRoot)
			{
				if (blockedIPHash.Contains(hashKey))
					return true;
			}

			return false;
		}

		private bool CheckTemporaryBlock(string ip, string hashKey)
		{
			// Returns true when the address may proceed. An active block refuses it without
			// counting it; an expired block is removed here, and counting then continues as for
			// any other connection.
			TemporaryBlock tempBlock;

			lock (temporaryBlockedIPHash.SyncRoot)
			{
				if (temporaryBlockedIPHash.Contains(hashKey))
				{
					// Already in temporary block hash, so let's check it
					tempBlock = (TemporaryBlock)temporaryBlockedIPHash[hashKey];
					if (tempBlock.timeOut > DateTime.Now)
						return false;
					else
						// Time out has expired, so remove it and continue to process request
						temporaryBlockedIPHash.Remove(hashKey);
				}
			}

			// Add/Update watch hash
			if (!WatchIP(ip, hashKey))
				return false;

			return true;
		}

		private bool WatchIP(string ip, string hashKey)
		{
			// The decision is made under the watch table's lock, while the temporary block and the
			// purge happen after that lock is released, so this method never holds two locks at
			// once. The watch entry is removed when a block starts, so counting restarts from one
			// after the block ends. A new entry is never compared with the threshold, so a
			// threshold of 1 or less blocks on the second connection rather than the first.
			ConnectionWatch watch;
			bool doTempBlock = false;
			bool doCleanWatchHash = false;

			lock (ipConnectionWatchHash.SyncRoot)
			{
				if (ipConnectionWatchHash.Contains(hashKey))
				{
					watch = (ConnectionWatch)ipConnectionWatchHash[hashKey];

					if (watch.timeOut > DateTime.Now)
					{
						if (++watch.connections >= connectionCounterThreshold)
						{
							doTempBlock = true;
							ipConnectionWatchHash.Remove(hashKey);
						}
					}
					else
					{
						// Watch period is up, let's start over
						watch.connections = 1;
						watch.timeOut = DateTime.Now.Add(connectionCounterTimeOut);
					}
				}
				else
				{
					watch = new ConnectionWatch();
					watch.ip = ip;
					watch.connections = 1;
					watch.timeOut = DateTime.Now.Add(connectionCounterTimeOut);
					ipConnectionWatchHash.Add(watch.GetHashKey(), watch);

					if (++cleanWatchHashCounter > 1000)
					{
						doCleanWatchHash = true;
						cleanWatchHashCounter = 0;
					}
				}
			}

			if (doTempBlock)
			{
				AddTemporaryIPBlock(ip, tempBlockPeriod);
				return false;
			}

			if (doCleanWatchHash)
				CleanWatchHash();

			return true;
		}

		private void CleanWatchHash()
		{
			// Unlike CleanTemporaryHash, this takes its own lock, because WatchIP calls it only
			// after releasing that lock.
			ArrayList removeArr = new ArrayList();

			lock (ipConnectionWatchHash.SyncRoot)
			{
				foreach (ConnectionWatch watch in ipConnectionWatchHash.Values)
				{
					if (watch.timeOut < DateTime.Now)
						removeArr.Add(watch);
				}

				foreach (ConnectionWatch watch in removeArr)
					ipConnectionWatchHash.Remove(watch.GetHashKey());
			}
		}

		/// <summary>
		/// Display all list's
		/// </summary>
		public string Dump()
		{
			StringBuilder builder = new StringBuilder();

			// TimeSpan.Minutes is only the minutes component, so a 90-minute period prints as 30
			// and a two-hour period prints as 0.
			builder.AppendFormat("Blocking ip's that connect {0} times in {1} minutes for {2} minutes\r\n\r\n",
				connectionCounterThreshold,
				connectionCounterTimeOut.Minutes,
				tempBlockPeriod.Minutes);

			builder.Append("\t##### WHITE LIST #####\r\n");
			if (whiteListedIPHash.Values.Count == 0 && whiteListedIPRangeArr.Count == 0)
				builder.Append("No white listed ip's\r\n");
			else
			{
				foreach (IPRange ipRg in whiteListedIPRangeArr)
					builder.AppendFormat("{0}\r\n", ipRg.ToString());

				foreach (WhiteList wl in whiteListedIPHash.Values)
					builder.Append(wl.ToString() + "\r\n");
			}

			builder.Append("\r\n\t##### PERMANENT BLOCKS #####\r\n");
			if (blockedIPHash.Values.Count == 0 && blockedIPRangeArr.Count == 0)
				builder.Append("No Permanent Blocks\r\n");
			else
			{
				foreach (IPRange ipRg in blockedIPRangeArr)
					builder.AppendFormat("{0}\r\n", ipRg.ToString());

				foreach (Block blk in blockedIPHash.Values)
					builder.Append(blk.ToString() + "\r\n");
			}

			builder.Append("\r\n\t##### TEMPORARY BLOCKS #####\r\n");
			if (temporaryBlockedIPHash.Values.Count == 0)
				builder.Append("No temporary blocks\r\n");
			else
			{
				lock (temporaryBlockedIPHash.SyncRoot)
					foreach (TemporaryBlock blk in temporaryBlockedIPHash.Values)
						builder.Append(blk.ToString() + "\r\n");
			}

			builder.Append("\r\n\t##### IP CONNECTION WATCH #####\r\n");
			if (ipConnectionWatchHash.Values.Count == 0)
				builder.Append("No ip connections being watched\r\n");
			else
			{
				lock (ipConnectionWatchHash.SyncRoot)
					foreach (ConnectionWatch watch in ipConnectionWatchHash.Values)
						builder.Append(watch.ToString() + "\r\n");
			}

			return builder.ToString();
		}

		private string GetIPHashKey(string ip)
		{
			// Returns the address unchanged so lookups match the keys made by the nested classes'
			// GetHashKey; changing one without the other would make every lookup miss.
			return ip;
		}

	}


	/// <summary>
	/// Used for SmtpAuthBypassing
	/// </summary>
	public class SmtpAuthBypassManager
	{
		private class Bypass
		{
			public override string ToString()
			{
				return String.Format("{0}", ip);
			}

			/// <summary>
			/// Get a hash key for this IP address for storing in a hashtable
			/// </summary>
			public string GetHashKey()
			{
				return ip;
			}

			/// <summary>
			/// Get a hash key for this IP address for use when looking for it in a hashtable
			/// </summary>
			public static string GetHashKey(string ip)
			{
				return ip;
			}

			public string ip = "Unassigned";
		}

		#region Variable Declaration

		private ArrayList bypassIPRangeArr = new ArrayList();

		private Hashtable bypassIPHash = new Hashtable();
		#endregion 

		public SmtpAuthBypassManager()
		{
		}

		/// <summary>
		/// Add a ip to the Smtp AUTH bypass list
		/// </summary>
		/// <param name="ip">IP address or range; use the formate xxx.xxx.xxx.xxx-xxx.xxx.xxx.xxx to add a range</param>
		public bool Add(string ip)
		{
			Bypass bp = new Bypass();

			// Parses like AccessManager.AddToBlackList: a hyphen means a two-part range, whose
			// malformed parts make IPRange throw, and a single address that is already present
			// returns false.
			if (ip.IndexOf("-") != -1)
			{
				string[] ipArr = ip.Split('-');
				if (ipArr.Length != 2)
					return false;
				else
					return Add(new IPRange(ipArr[0], ipArr[1]));
			}
			else
			{
				bp.ip = ip;
				string key = bp.GetHashKey();

				lock (bypassIPHash.SyncRoot)
				{
					if (bypassIPHash.Contains(key))
						return false;
						
					bypassIPHash.Add(key, bp);
				}
				return true;
			}
		}

		/// <summary>
		/// Add a range of ip addresses to the bypass list
		/// </summary>
		public bool Add(IPRange ipRange)
		{
			bool doAdd = true;

			// Duplicates are detected by reference, so only the same IPRange instance is rejected.
			lock (bypassIPRangeArr.SyncRoot)
			{
				foreach (IPRange ipRg in bypassIPRangeArr)
				{
					if (ipRg == ipRange)
					{
						doAdd = false;
						break;
					}
				}

				if (doAdd)
					bypassIPRangeArr.Add(ipRange);
			}

			return doAdd;
		}

		/// <summary>
		/// Check an IP to see if it is allowed to access this service
		/// </summary>
		public bool Check(string ip)
		{
			string hashKey = Bypass.GetHashKey(ip);

			// A plain membership test over ranges and then exact addresses; unlike
			// AccessManager.Check, it keeps no connection count.
			lock (bypassIPRangeArr.SyncRoot)
			{
				foreach (IPRange range in bypassIPRangeArr)
				{
					if (range.CheckIP(ip))
						return true;
				}
			}

			lock (bypassIPHash.SyncRoot)
			{
				if (bypassIPHash.Contains(hashKey))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a string dump of all smtp auth bypasses
		/// </summary>
		private string Dump()
		{
			StringBuilder builder = new StringBuilder();

			if (bypassIPHash.Values.Count == 0 && bypassIPRangeArr.Count == 0)
				builder.Append("No white listed ip's\r\n");
			else
			{
				foreach (IPRange ipRg in bypassIPRangeArr)
					builder.AppendFormat("{0}\r\n", ipRg.ToString());

				foreach (Bypass bypass in bypassIPHash.Values)
					builder.Append(bypass.ToString() + "\r\n");
			}

			return builder.ToString();
		}
	}

	/// <summary>
	/// IP Range information
	/// </summary>
	public class IPRange
	{
		/// <summary>
		/// Octets of the lower bound as parsed integers; the string forms are kept only for
		/// ToString.
		/// </summary>
		private int[] ipLowArr = new int[4];
		private string ipLow = "";
		private int[] ipHighArr = new int[4];
		private string ipHigh = "";

		/// <summary>
		/// Create an IPRange
		/// </summary>
		/// <param name="ipLow">Lowest ip in range</param>
		/// <param name="ipHigh">Highest ip in range</param>
		public IPRange(string ipLow, string ipHigh)
		{
			// Each bound must split on dots into exactly four parts that Convert.ToInt32 accepts,
			// otherwise a plain Exception is thrown. Octet values are not checked against 0 to
			// 255, and the bounds are not reordered, so a lower bound above the upper bound means
			// CheckIP never matches.
			this.ipLow = ipLow;
			this.ipHigh = ipHigh;

			string[] ipLowSplit = ipLow.Split('.');
			string[] ipHighSplit = ipHigh.Split('.');

			if (ipLowSplit.Length != 4 || ipHighSplit.Length != 4)
				throw new Exception("Invalid ip address");

			try
			{
				for (int i = 0; i < 4; i++)
				{
					ipLowArr[i] = Convert.ToInt32(ipLowSplit[i]);
					ipHighArr[i] = Convert.ToInt32(ipHighSplit[i]);
				}
			}
			catch
			{
				throw new Exception("Invalid ip address");
			}
		}

		/// <summary>
		/// String representation of this IP range
		/// </summary>
		public override string ToString()
		{
			return ipLow + " to " + ipHigh;
		}

		/// <summary>
		/// Check to see if a given ip address is within this range
		/// </summary>
		public bool CheckIP(string ip)
		{
			// Unlike the constructor, malformed input returns false instead of throwing.
			string[] ipSplit = ip.Split('.');

			int[] ipArr = new int[4];

			if (ipSplit.Length != 4)
				return false;

			try
			{
				for (int i = 0; i < 4; i++)
					ipArr[i] = Convert.ToInt32(ipSplit[i]);
			}
			catch
			{
				return false;
			}

			return CheckIP(ipArr);
		}

		/// <summary>
		/// Check to see if a given ip address is within this range
		/// </summary>
		public bool CheckIP(int[] ipCheckArr)
		{
			if (ipCheckArr.Length != 4)
				return false;

			// Both bounds and the candidate are packed as base-1000 numbers: octets 10, 0, 1, 5
			// give ((10*1000+0)*1000+1)*1000+5 = 10000001005. Octets from 0 to 255 stay below
			// 1000, so this order matches address order. A long is needed because the value
			// exceeds int. Both bounds are inclusive.
			long ipLowLong = ipLowArr[0];
			long ipHighLong = ipHighArr[0];
			long ipCheckLong = ipCheckArr[0];

			for (int i = 1; i < 4; i++)
			{
				ipLowLong *= 1000;
				ipLowLong += ipLowArr[i];

				ipHighLong *= 1000;
				ipHighLong += ipHighArr[i];

				ipCheckLong *= 1000;
				ipCheckLong += ipCheckArr[i];
			}

			if (ipCheckLong >= ipLowLong && ipCheckLong <= ipHighLong)
				return true;
			
			return false;
		}
	}

	/// <summary>
	/// Alias information (only valid for MailAlias)
	/// </summary>
	public class Alias
	{
		#region Filename Constants
		private string name = "";
		#endregion

		#region Variable Declaration
		/// <summary>
		/// Location used for both reading and saving this alias's data set.
		/// </summary>
		private string aliasPath = "";

		/// <summary>
		/// In-memory address list; Load appends to it and Save writes it back.
		/// </summary>
		private ArrayList aliasList = new ArrayList();

		private bool isLoaded = false;
		#endregion

		#region Public Members
		/// <summary>
		/// Is this alias loaded yet
		/// </summary>
		public bool IsLoaded
		{
			get
			{
				return isLoaded;
			}
		}

		/// <summary>
		/// Name of alias
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Alias address list
		/// </summary>
		public ArrayList AliasList
		{
			get
			{
				// Reading returns a shallow copy, so changing the copy leaves the alias unchanged.
				return (ArrayList)aliasList.Clone();
			}
			set
			{
				// Stores the given list itself, so later changes the caller makes to it are seen
				// by Save.
				aliasList = value;
			}
		}
		#endregion

		/// <summary>
		/// Serializes Save calls on this instance only; Load and the list accessors do not take
		/// this lock.
		/// </summary>
		private object aliasLockObj = new object();

		/// <summary>
		/// Create an alias
		/// </summary>
		public Alias(string name, string aliasPath)
		{
			this.name = name;
			this.aliasPath = aliasPath;
			isLoaded = false;
		}

		/// <summary>
		/// Load the alias entry
		/// </summary>
		public void Load()
		{
			if (!isLoaded)
			{
				// The data set is read only on the first call, and later calls do nothing. Rows
				// are appended to whatever the list already holds, so a list set through AliasList
				// before the first Load ends up holding both.
				AliasDataSet aliasDs = DataManager.GetAliasDataSet(aliasPath);

				foreach (AliasDataSet.AddressRow row in aliasDs.Address.Rows)
					aliasList.Add(row.address);
			}
			isLoaded = true;
		}

		public string GetHashKey()
		{
			// Upper-cases the name so alias lookups ignore case; the static overload must produce
			// the same key for a stored alias to be found.
			return name.ToUpper();
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Save the alias info
		/// </summary>
		public void Save()
		{
			lock (aliasLockObj)
			{
				// Replaces the whole stored content: one AliasConfig row with the current name and
				// one Address row for each list entry. It writes only what is in memory, so
				// calling it on an existing alias before Load writes just the in-memory list in
				// place of the stored addresses.
				AliasDataSet aliasDs = DataManager.GetAliasDataSet(aliasPath);

				aliasDs.AliasConfig.Clear();
				AliasDataSet.AliasConfigRow acRow = aliasDs.AliasConfig.NewAliasConfigRow();
				acRow.name = name;
				aliasDs.AliasConfig.AddAliasConfigRow(acRow);

				aliasDs.Address.Clear();
				foreach (string alias in aliasList)
				{
					AliasDataSet.AddressRow row = aliasDs.Address.NewAddressRow();
					row.address = alias;
					aliasDs.Address.AddAddressRow(row);
				}

				DataManager.Save(aliasDs, aliasPath);
			}
		}

		/// <summary>
		/// Get the alias hash key
		/// </summary>
		public static string GetHashKey(string name)
		{
			return name.ToUpper();
		}

		/// <summary>
		/// Create an alias
		/// </summary>
		public static bool Create(string directory, string name, ArrayList aliasList, out Alias alias)
		{
			// Builds the data set in memory, saves it to directory and returns an Alias pointing
			// there that is not yet loaded, so its list stays empty until Load reads the saved
			// rows. Any exception, including one from creating the directory, returns false with
			// alias left null.
			alias = null;
			try
			{
				if (!System.IO.Directory.Exists(directory))
					System.IO.Directory.CreateDirectory(directory);

				AliasDataSet aliasDs = new AliasDataSet();
				AliasDataSet.AliasConfigRow acRow = aliasDs.AliasConfig.NewAliasConfigRow();
				acRow.name = name;
				aliasDs.AliasConfig.AddAliasConfigRow(acRow);

				foreach (string curAlias in aliasList)
				{
					AliasDataSet.AddressRow row = aliasDs.Address.NewAddressRow();
					row.address = curAlias;
					aliasDs.Address.AddAddressRow(row);
				}

				DataManager.Save(aliasDs, directory);
				alias = new Alias(name, directory);
			}
			catch
			{
				return false;
			}
		
			return true;
		}
	}
}
