/*
 * Decides whether an IP may send mail for a domain by evaluating that domain's SPF TXT record.
 * SPFChecker.DoCheck fetches the record, walks its space-separated terms in order and passes each
 * mechanism to a reused Mechanism, which parses it, queries DNS through DnsLookup and reports
 * Match, NotMatch or Exception; the first match sets the result from its qualifier. include terms
 * and a redirect modifier run nested SPFChecker instances bound by the static limits, with the
 * running call count handed down and copied back.
 */
using System;
using System.Net;
using EvbeDex.ZallaLio.DnsLookupLib;

namespace EvbeDex.ZallaLio.SPF 
{		
	/// <summary>
	/// One instance is reused for successive terms; Match resets type, result and prefix first, and
	/// the outcome is read from the public result, prefix and exceptionText fields.
	/// </summary>
	public class Mechanism 
	{
		#region Public Fields
		public MechanismType type = MechanismType.Unknown;
		public string exceptionText = "";
		#endregion

		#region Private Fields
		private string text = "";
		private string ip = "";
		private string sender = "";
		private string domain = "";
		private IPAddress ipAddress = null;
		/// <summary>
		/// Parsed from ip on first use by a prefix-length comparison and then cached.
		/// </summary>
		private IPAddress IpAddress 
		{
			get 
			{
				if (ipAddress == null) ipAddress = IPAddress.Parse(ip);
				return ipAddress;
			}
		}
		public MechanismResult result = MechanismResult.NotMatch;
		public MechanismPrefix prefix = MechanismPrefix.Pass;
		#endregion

		#region Parsing		
		/// <summary>
		/// Strips an optional qualifier into prefix, sets type and fills the ref arguments only
		/// where the term supplies a domain, IP or prefix length. Returns false for unknown terms,
		/// for include without exactly one colon and for ip4 or ip6 with nothing after the name.
		/// </summary>
		public bool Parse(string text, ref string matchIP, ref string matchDomain, ref int cidr) 
		{
			if (text.Length == 0) return false;
			switch (text[0]) 
			{
				case '+' : prefix = MechanismPrefix.Pass; text = text.Substring(1); break;
				case '-' : prefix = MechanismPrefix.Fail; text = text.Substring(1); break;
				case '~' : prefix = MechanismPrefix.SoftFail; text = text.Substring(1); break;
				case '?' : prefix = MechanismPrefix.Neutral; text = text.Substring(1); break;
			}
			
			if (text.StartsWith("all")) 
			{
				type = MechanismType.All;
				return true;
			} 
			else if (text.StartsWith("include")) 
			{
				type = MechanismType.Include;
				string[] parts = text.Split(':');
				if (parts.Length != 2) return false;
				matchDomain = parts[1];
				return true;
			} 
			else if (text == "a" || text.StartsWith("a:") || text.StartsWith("a/")) 
			{
				type = MechanismType.A;
				// For "a:example.com/24" this sets matchDomain to "example.com" and cidr to 24;
				// bare "a" keeps the caller's values.
				if (text.Length > 1) GetDomainSpecAndCIDR(text, ref matchDomain, ref cidr);
				return true;
			} 
			else if (text.StartsWith("mx")) 
			{
				type = MechanismType.Mx;
				if (text.Length > 2) GetDomainSpecAndCIDR(text, ref matchDomain, ref cidr);
				return true;
			} 
			else if (text.StartsWith("ptr")) 
			{
				type = MechanismType.Ptr;
				int colonIndex = text.IndexOf(":");
				if (colonIndex != -1) matchDomain = text.Substring(colonIndex + 1);
				return true;
			} 
			else if (text.StartsWith("ip4")) 
			{
				type = MechanismType.Ip4;
				if (text.Length > 3) GetIPAndCIDR(text, ref matchIP, ref cidr);
				else return false;
				return true;
			} 
			else if (text.StartsWith("ip6")) 
			{
				type = MechanismType.Ip6;
				if (text.Length > 3) GetIPAndCIDR(text, ref matchIP, ref cidr);
				else return false;
				return true;
			} 
			else if (text.StartsWith("exists")) 
			{
				type = MechanismType.Exists;
				// Substring(7) skips the seven characters of "exists:".
				matchDomain = text.Substring(7);
				return true;
			}
			return false;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// matchDomain starts as the checked domain, so a, mx and ptr terms without a domain test
		/// that domain. Parsing happens outside the try block, so an exception there, such as a
		/// non-numeric prefix length, leaves this method; exceptions while matching become
		/// Exception with the message in exceptionText.
		/// </summary>
		public MechanismResult Match(string ip, string sender, string domain, string mechStr) 
		{			
			Reset();
			this.text = mechStr;
			this.ip = ip;
			this.sender = sender;
			this.domain = domain;
			this.exceptionText = "";
			
			string matchIP = "";
			string matchDomain = domain;
			// -1 means no prefix length was written; ip4 and ip6 then use 32 or 128, and a and mx
			// pass -1 on, both of which MatchIp treats as an exact comparison.
			int cidr = -1;

			if (!Parse(mechStr, ref matchIP, ref matchDomain, ref cidr)) 
			{
				result = MechanismResult.Exception;
				exceptionText = String.Format("Failed to parse mechanism: '{0}'", mechStr);
				return result;
			}

			try 
			{		
				switch(type) 
				{
					case MechanismType.All : 
						result = MatchAll(); break;
					case MechanismType.Include : 
						result = MatchInclude(matchDomain); break;
					case MechanismType.A : 
						result = MatchA(matchDomain, cidr); break;
					case MechanismType.Mx : 
						result = MatchMx(matchDomain, cidr); break;
					case MechanismType.Ptr :
						result = MatchPtr(matchDomain); break;
					case MechanismType.Ip4 : 
						result = MatchIp4(matchIP, cidr == -1 ? 32 : cidr); break;
					case MechanismType.Ip6 : 
						result = MatchIp6(matchIP, cidr == -1 ? 128 : cidr); break;
					case MechanismType.Exists : 
						result = MatchExists(matchDomain); break;
					default :
						exceptionText = "Unknown Mechanism";
						result = MechanismResult.Exception;
						break;
				}
			} 
			catch(Exception e) 
			{
				exceptionText = e.Message;
				result = MechanismResult.Exception;
			}
			return result;		
		}

		private void Reset() 
		{
			type = MechanismType.Unknown;
			result = MechanismResult.NotMatch;
			// Resetting prefix to Pass matters because Parse leaves it untouched for a term
			// without a qualifier.
			prefix = MechanismPrefix.Pass;
		}

		public MechanismResult MatchAll() 
		{
			return MechanismResult.Match;
		}

		public MechanismResult MatchInclude(string matchDomain) 
		{
			return MechanismResult.NotMatch;
		}

		/// <summary>
		/// Compares each A record of the domain with the checked IP under the IPv4 width; a failed
		/// lookup yields no addresses and so NotMatch.
		/// </summary>
		public MechanismResult MatchA(string matchDomain, int cidr) 
		{						
			string[] addresses = DnsLookup.GetARecords(matchDomain);
			foreach(string address in addresses) 
			{
				if (MatchIp(address, cidr, 32)) return MechanismResult.Match;
			}
			return MechanismResult.NotMatch;
		}

		/// <summary>
		/// Resolves each MX host name to its A records and tests them as MatchA does, stopping at
		/// the first hit.
		/// </summary>
		public MechanismResult MatchMx(string matchDomain, int cidr) 
		{
			string[] mxRecs = DnsLookup.GetMxRecords(matchDomain);
			foreach(string mx in mxRecs) 
			{				
				string[] addresses = DnsLookup.GetARecords(mx);
				foreach(string address in addresses) 
				{
					if (MatchIp(address, cidr, 32)) return MechanismResult.Match;
				}
			}
			return MechanismResult.NotMatch;
		}

		/// <summary>
		/// Uses the reverse name of the checked IP only if that name resolves forward to the same
		/// IP, then compares it in lower case with matchDomain.
		/// </summary>
		public MechanismResult MatchPtr(string matchDomain)
		{
			string hostname = DnsLookup.GetPtrRecord(ip);
			if (hostname.Length == 0) return MechanismResult.NotMatch;
			if (!ValidateHostname(hostname, ip)) return MechanismResult.NotMatch;
			// The name must be the domain or end in "." and the domain, so "evilexample.com" does
			// not match "example.com".
			if (hostname.ToLower() == matchDomain || hostname.ToLower().EndsWith("." + matchDomain)) return MechanismResult.Match;
			return MechanismResult.NotMatch;
		}

		public MechanismResult MatchIp4(string matchIPStr, int cidr) 
		{
			if (MatchIp(matchIPStr, cidr, 32)) return MechanismResult.Match;			
			return MechanismResult.NotMatch;			
		}

		public MechanismResult MatchIp6(string matchIPStr, int cidr) 
		{
			if (MatchIp(matchIPStr, cidr, 128)) return MechanismResult.Match;			
			return MechanismResult.NotMatch;
		}

		public MechanismResult MatchExists(string matchDomain) 
		{
			string[] ips = DnsLookup.GetARecords(matchDomain);
			if (ips.Length > 0) return MechanismResult.Match;
			return MechanismResult.NotMatch;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Compares text, so a match requires the same written form as the resolver returns.
		/// </summary>
		private bool ValidateHostname(string hostName, string ip) 
		{
			string[] ips = DnsLookup.GetARecords(hostName);
			foreach(string address in ips) 
			{
				if (address == ip) return true;
			}
			return false;
		}

		/// <summary>
		/// Finds the first '/' and first ':'. For "mx:example.com/24" the slash is at 14, so cidr
		/// is 24 and the domain is the 11 characters from 3; "mx/24" sets only cidr.
		/// </summary>
		private void GetDomainSpecAndCIDR(string text, ref string matchDomain, ref int cidr) 
		{
			int slashInd = text.IndexOf('/');
			int colonInd = text.IndexOf(':');
			if (slashInd != -1) 
			{
				string cidrStr = text.Substring(slashInd + 1);
				cidr = int.Parse(cidrStr);
			}
			if (colonInd != -1) 
			{
				int domainStart = colonInd + 1;
				if (slashInd == -1) 
				{
					matchDomain = text.Substring(domainStart);					
				} 
				else if (slashInd > domainStart)
				{
					int matchDomainLength = slashInd - domainStart;
					matchDomain = text.Substring(domainStart, matchDomainLength);
				}				
			}
		}

		/// <summary>
		/// Using the first colon lets IPv6 literals keep their own colons: "ip6:2001:db8::/32"
		/// yields IP "2001:db8::" and cidr 32.
		/// </summary>
		private void GetIPAndCIDR(string text, ref string matchIP, ref int cidr) 
		{
			int slashInd = text.IndexOf('/');
			int colonInd = text.IndexOf(':');
			if (slashInd != -1) 
			{
				string cidrStr = text.Substring(slashInd + 1);
				cidr = int.Parse(cidrStr);
			}
			if (colonInd != -1) 
			{
				int ipStart = colonInd + 1;
				if (slashInd == -1) 
				{
					matchIP = text.Substring(ipStart);					
				} 
				else if (slashInd > ipStart) 
				{
					int matchIPLength = slashInd - ipStart;
					matchIP = text.Substring(ipStart, matchIPLength);
				}				
			}
		}

		/// <summary>
		/// A prefix length of 0 or less, or of the full width or more, falls back to string
		/// equality with the checked IP. Otherwise whole bytes are compared while 8 or more bits
		/// remain and the rest under a left-aligned mask: for /20 the first two bytes must be equal
		/// and the third is compared under 0xF0. Addresses of different families never match.
		/// </summary>
		private bool MatchIp(string matchIPStr, int cidr, int maxCIDR)
		{
			if (cidr <= 0 || cidr >= maxCIDR) return matchIPStr == ip;
			
			IPAddress ipToMatch = IPAddress.Parse(matchIPStr);
			byte[] matchIPBytes = ipToMatch.GetAddressBytes();				
			byte[] ipBytes = IpAddress.GetAddressBytes();
			if (matchIPBytes.Length != ipBytes.Length) return false;
			for (int cnt = 0; cidr > 0 && cnt < ipBytes.Length; cnt++) 
			{
				if (cidr >= 8) 
				{
					if (ipBytes[cnt] != matchIPBytes[cnt]) return false;
					cidr -= 8;
					continue;
				} 
				else 
				{
					if (cidr == 0) return true;
					byte mask = 0xFF;					
					mask <<= (8 - cidr);
					if ((ipBytes[cnt] & mask) != (matchIPBytes[cnt] & mask)) return false;
					return true;
				}
			}
			return true;
		}

		#endregion
	}

	public class SPF_Settings 
	{
		public bool enabled = true;
		public int wtPass = 0;
		public int wtFail = 30;
		public int wtSoftFail = 10;
		public int wtNeutral = 0;
		public int wtNone = 0;
		public int wtNoRecord = 0;
		public int wtTempError = 0;
		public int wtPermError = 0;
	}

	/// <summary>
	/// Holds the redirect and exp values from one record; DoCheck rejects a second occurrence of
	/// either with PermError.
	/// </summary>
	public class Modifier 
	{
		public string redirect = "";		
		public string exp = "";
	}

	public class SPFCheckResult {
		public SPFCheckResultType type = SPFCheckResultType.None;
		public string explanation = "";
	}
	
	public class SPFChecker 
	{
		#region Public Static Fields
		/// <summary>
		/// Setting this also copies the list into DnsLookupLib, and GetSPFRecord later narrows that
		/// shared list to its first entry.
		/// </summary>
		public static string[] DnsServers 
		{
			get { return dnsServers; }
			set 
			{ 
				dnsServers = value;
                DnsLookupLib.DnsLookup.dnsServers = (string[])value.Clone();
			}
		}
		/// <summary>
		/// These limits are shared by each checker and its nested checks; the call count is handed
		/// to each child check and taken back from it.
		/// </summary>
		public static int maxCalls = 100;
		public static int maxRecursiveCalls = 10;
		#endregion

		#region Private Static Fields
		/// <summary>
		/// While this is empty GetSPFRecord finds nothing, so a well-formed domain ends as None.
		/// </summary>
		private static string[] dnsServers = new string[0];
		#endregion

		#region Public Instance Fields
		public string ip = "";
		public string sender = "";
		public string domain = "";
		public SPFCheckResultType result = SPFCheckResultType.Neutral;
		public string failReason = "";
		public string failExplanation = "";
		#endregion

		#region Private Instance Fields
		/// <summary>
		/// callCount counts checks, includes and redirects across the whole nested run;
		/// recursiveCount is the include or redirect depth.
		/// </summary>
		private int callCount = 0;
		private int recursiveCount = 0;
		private Modifier modifier = new Modifier();
		#endregion

		#region Constructors
		/// <summary>
		/// Stores the values as given; nested include and redirect checks are built with this
		/// constructor.
		/// </summary>
		public SPFChecker(string ip, string sender, string domain) 
		{
			this.ip = ip;
			this.sender = sender;
			this.domain = domain;
		}

		public SPFChecker(string ip, string sender, string domain, int callCount, int recursiveCount) 
		{
			this.ip = ip;
			this.sender = sender.Trim().ToLower();
			this.domain = domain.Trim().ToLower();
			this.callCount = callCount;
			this.recursiveCount = recursiveCount;
			this.sender = this.sender.Replace("/", "@").Replace("%", "@").Trim().ToLower();
			// A sender without a local part becomes postmaster of its domain.
			if (this.sender.StartsWith("@")) this.sender = "postmaster" + this.sender;
			else if (this.sender.IndexOf('@') == -1) this.sender = "postmaster@" + this.sender;
		}
		#endregion

		#region Public Instance Methods
		/// <summary>
		/// Leaves its outcome in result, failReason and failExplanation. result starts as Neutral,
		/// so a record in which nothing matches and no redirect runs ends Neutral; a domain failing
		/// IsFQDN ends Fail and a domain without a record ends None.
		/// </summary>
		public void DoCheck() 
		{
			callCount++;
			
			if (!IsFQDN(domain)) 
			{
				this.result = SPFCheckResultType.Fail;
				this.failReason = "Malformed Domain";
				return;
			}

			string spfRecord = GetSPFRecord(domain);
			if (spfRecord.Length == 0) 
			{
				this.result = SPFCheckResultType.None;
				return;
			}
			// Splitting on single spaces gives empty pieces for repeated spaces; those and the
			// version tag are skipped.
			string[] items = spfRecord.Split(' ');

			// An include term replaces this instance with the one HandleIncludeMechanism returns,
			// and later terms reuse that one.
			Mechanism mech = new Mechanism();
			for (int cnt = 0; cnt < items.Length; cnt++) 
			{
				string spfItem = items[cnt].ToLower().Trim();
				if (spfItem == "v=spf1" || spfItem.Length == 0) 
				{
					continue;
				}
				// An exception from a term, such as a non-numeric prefix length, is swallowed and
				// the loop moves on to the next term.
				try 
				{
					if (IsMechanism(spfItem)) 
					{
						if (IsIncludeMechanism(spfItem)) mech = HandleIncludeMechanism(ip, sender, domain, spfItem);
						else mech.Match(ip, sender, domain, spfItem);

						// The first matching mechanism ends the check, so later terms and any
						// redirect are ignored; only Fail sets failReason.
						if (mech.result == MechanismResult.Match) 
						{
							switch (mech.prefix) 
							{
								case MechanismPrefix.Pass :
									result = SPFCheckResultType.Pass;
									break;
								case MechanismPrefix.Fail :
									result = SPFCheckResultType.Fail;
									failReason = "Not Permitted";
									failExplanation = "";
									break;
								case MechanismPrefix.SoftFail :
									result = SPFCheckResultType.SoftFail;
									break;
								case MechanismPrefix.Neutral :
									result = SPFCheckResultType.Neutral;
									break;
								default :
									break;
							}
							return;
						} 
						else if (mech.result == MechanismResult.Exception) 
						{
							result = SPFCheckResultType.PermError;							
							return;
						}
					} 
					else 
					{
						// Other terms are read as name=value; unknown names and terms without
						// exactly one '=' are ignored.
						string[] modSpec = spfItem.Split('=');
						if (modSpec.Length == 2) 
						{
							switch (modSpec[0]) 
							{
								case "redirect" :
									if (modifier.redirect.Length > 0) 
									{
										result = SPFCheckResultType.PermError;
										return;
									}
									modifier.redirect = modSpec[1];									
									break;
								case "exp" :
									if (modifier.exp.Length > 0) 
									{
										result = SPFCheckResultType.PermError;
										return;
									}
									modifier.exp = modSpec[1];									
									break;
							}
						}
					}
				} 
				catch {}
			}

			// 6.1.  redirect Modifier
			// 
			// When the check_host() function evaluates a record and no mechanism
			// matches, the result of the check_host() calculation is the result of
			// the "redirect" modifier.

			if (modifier.redirect.Length > 0 && recursiveCount < maxRecursiveCalls && ++callCount < maxCalls) 
			{
				// Reached only when the depth is below maxRecursiveCalls and the incremented call
				// count stays below maxCalls; the count is not incremented when the depth test
				// fails. The nested result replaces this one, and the call count is copied back so
				// the total keeps growing.
				SPFChecker checker = new SPFChecker(ip, sender, modifier.redirect);
				checker.recursiveCount = recursiveCount + 1;
				checker.callCount = this.callCount;
				checker.DoCheck();
				this.callCount = checker.callCount;
				result = checker.result;
				failReason = checker.failReason;
				failExplanation = checker.failExplanation;
				return;
			}				
		}	
		#endregion

		#region Private Methods
		private bool IsIncludeMechanism(string spfItem) 					
		{
			if (spfItem.Length == 0) return false;
			switch (spfItem[0]) 
			{
				case '+' : case '-' : case '~' : case '?' : spfItem = spfItem.Substring(1); break;
			}
			return spfItem.StartsWith("include");
		}

		/// <summary>
		/// Returns a new Mechanism carrying the include term's prefix, with the nested check mapped
		/// to a result: Pass is Match; Fail, SoftFail and Neutral are NotMatch; TempError,
		/// PermError and None are Exception, which DoCheck turns into PermError.
		/// </summary>
		private Mechanism HandleIncludeMechanism(string ip, string sender, string domain, string spfItem) 
		{
			int matchCIDR = 0;
			string matchIP = "";
			string matchDomain = "";
			SPFCheckResultType subCheckResult = SPFCheckResultType.Neutral;
			Mechanism m = new Mechanism();
			if (!m.Parse(spfItem, ref matchIP, ref matchDomain, ref matchCIDR)) 
			{
				m.result = MechanismResult.Exception;
				m.exceptionText = string.Format("Parse of '{0}' failed", spfItem);
				return m;
			}

			// The limit test runs first: with maxCalls 100, the include that would raise callCount
			// from 99 to 100 is refused, and when the depth limit is hit the count is not raised.
			if (recursiveCount >= maxRecursiveCalls || ++callCount >= maxCalls) 
			{
				m.result = MechanismResult.Exception;
				m.exceptionText = string.Format("Too many check_host calls.  Recursive calls = {0}, total calls = {1}", recursiveCount, callCount);
				return m;
			}
			SPFChecker checker = new SPFChecker(ip, sender, matchDomain);						
			checker.recursiveCount = recursiveCount + 1;
			checker.callCount = this.callCount;
			checker.DoCheck();
			this.callCount = checker.callCount;
			subCheckResult = checker.result;
			switch (subCheckResult) 
			{
				case SPFCheckResultType.Pass : 
					m.result = MechanismResult.Match; 
					break; 
				case SPFCheckResultType.Fail :
				case SPFCheckResultType.SoftFail :
				case SPFCheckResultType.Neutral : 
					m.result = MechanismResult.NotMatch;
					break;
				case SPFCheckResultType.TempError :
					m.result = MechanismResult.Exception;
					m.exceptionText = "TempError";
					break;
				case SPFCheckResultType.PermError :
					m.result = MechanismResult.Exception;
					m.exceptionText = "PermError";
					break;
				case SPFCheckResultType.None :
					m.result = MechanismResult.Exception;
					m.exceptionText = "None";
					break;
			}
			return m;
		}

		/// <summary>
		/// Any term starting with a qualifier counts, even "+foo"; Mechanism.Parse then rejects it,
		/// which ends the check as PermError.
		/// </summary>
		private bool IsMechanism(string spfItem) 
		{
			if (spfItem.Length == 0) return false;
			switch (spfItem[0]) 
			{
				case '+' : case '-' : case '~' : case '?' : return true;
			}
			if (spfItem.StartsWith("all") 
				|| spfItem.StartsWith("include") 
				|| spfItem == "a"  || spfItem.StartsWith("a:") || spfItem.StartsWith("a/")
				|| spfItem.StartsWith("mx")
				|| spfItem.StartsWith("ptr")
				|| spfItem.StartsWith("ip4")
				|| spfItem.StartsWith("ip6")
				|| spfItem.StartsWith("exists")) return true;
			return false;
		}

		private MechanismResult ProcessMechanism(string spfItem) 
		{
			return MechanismResult.NotMatch;
		}

		/// <summary>
		/// Only the first two labels are checked: "example.com" passes, while "com", ".com" and
		/// "example." fail.
		/// </summary>
		private bool IsFQDN(string domain) 
		{
			string[] tokens = domain.Split('.');
			if (tokens.Length < 2) return false;
			if (tokens[0].Length == 0 || tokens[1].Length == 0) return false;
			return true;
		}

		/// <summary>
		/// Queries TXT records through DnsLookupLib using only the first configured server and
		/// returns an empty string when no server is set, the query fails or no record starts with
		/// the SPF version tag.
		/// </summary>
		public static string GetSPFRecord(string domain) 
		{			            
            if (dnsServers.Length == 0) return "";
			string spfRecord = "";
			try 
			{
                DnsLookupLib.DnsLookup.dnsServers = new string[] { dnsServers[0] };
                DnsLookupLib.DnsLookup query = new DnsLookupLib.DnsLookup();
                DnsAnswer response = query.QueryDnsServer(domain, DnsLookupLib.QueryType.TXT);
				// When several TXT records start with "v=spf1 ", the last one wins; the trailing
				// space rules out prefixes such as "v=spf10". A record's strings are joined.
				foreach (TxtRecord txtRecord in response.GetTxtRecords()) if (string.Join("", txtRecord.textArr).ToLower().StartsWith("v=spf1 ")) spfRecord = string.Join("", txtRecord.textArr);
			} 
			catch {}
            return spfRecord;
		}
		#endregion
	}
}
