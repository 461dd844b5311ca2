/*
 * Queries WMI on the local machine for the DNS server search order of every IP-enabled network
 * adapter. The servers are merged into one list in adapter order with duplicates dropped. Any
 * failure stops the query, and whatever was collected up to that point is returned.
 */
using System;
using System.Collections;
using System.Management;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Windows Management Instrumentation Class containing functions that give information about a local Windows computer
	/// </summary>
	public class WMI
	{
		public static string[] GetDns()
		{
			ArrayList retVal = new ArrayList();
			try
			{
				ObjectQuery objectQuery = new ObjectQuery("select dnsserversearchorder from win32_networkadapterconfiguration where ipenabled = 'true'");

				ManagementScope scope = new ManagementScope("\\\\" + System.Environment.MachineName + "\\root\\cimv2");
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objectQuery); 
				System.Management.ManagementObjectCollection adapters = searcher.Get();
				// Adapters with no DNS servers report null and are skipped, and a server listed on
				// two adapters is kept once.
				foreach(ManagementObject adapter in adapters)
					if (adapter["dnsserversearchorder"]!=null)
						foreach(string server in (string[])adapter["dnsserversearchorder"])
							if (!retVal.Contains(server))
								retVal.Add(server);
			}
			catch {}

			// The result is never null: if the query throws or no adapter reports servers, an
			// empty array is returned.
			return (string[])retVal.ToArray(typeof(string));
		}
	}
}
