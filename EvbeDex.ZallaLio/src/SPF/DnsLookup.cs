/*
 * Static DNS helpers for the SPF checks: A and PTR lookups use System.Net.Dns and MX lookups use
 * DnsLookupLib, and each turns any failure into an empty result rather than throwing. The server
 * list lives in DnsLookupLib's static field, which SPFChecker also writes.
 */
using System.Net;
using EvbeDex.ZallaLio.DnsLookupLib;

namespace EvbeDex.ZallaLio.SPF
{
	public class DnsLookup
	{		
		#region Properties
		public static string[] DnsServers 
		{
			get {
                if (DnsLookupLib.DnsLookup.dnsServers == null) DnsLookupLib.DnsLookup.dnsServers = new string[0];
                return DnsLookupLib.DnsLookup.dnsServers;
			}
            // A copy is stored, so later changes to the caller's array do not reach the lookups.
            set { DnsLookupLib.DnsLookup.dnsServers = (string[])value.Clone(); }
		}
		#endregion

		#region Lookup Methods
		public static string[] GetARecords(string domain) 
		{
			string[] retVal = new string[0];
			try 
			{
				IPHostEntry entry = Dns.GetHostByName(domain);
				retVal = new string[entry.AddressList.Length];
				for (int cnt = 0; cnt < retVal.Length; cnt++) retVal[cnt] = entry.AddressList[cnt].ToString();
			} 
			catch  {}
			return retVal;
		}

		public static string[] GetMxRecords(string domain) 
		{
			string[] retVal = new string[0];
			try 
			{
				DnsLookupLib.DnsLookup lookup = new DnsLookupLib.DnsLookup();
                DnsAnswer answer = lookup.QueryDnsServer(domain, QueryType.MX);
                MxRecord[] recs = answer.GetMxRecords();
				retVal = new string[recs.Length];				
				for (int cnt = 0; cnt < recs.Length; cnt++) retVal[cnt] = recs[cnt].exchange;
			} 
			catch 
			{
				// A failure after the array was sized still returns an empty array, never partial
				// results.
				if (retVal.Length > 0) retVal = new string[0];
			}
			return retVal;
		}
		
		public static string GetPtrRecord(string ip) 
		{
			string retVal = "";
			try 
			{
				IPHostEntry entry = Dns.GetHostByAddress(IPAddress.Parse(ip));
				// A host name that merely echoes the IP counts as no name.
				if (entry.HostName != ip) retVal = entry.HostName;
			} 
			catch {}
			return retVal;
		}
		#endregion
	}
}
