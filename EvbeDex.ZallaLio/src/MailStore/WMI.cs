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
		/// <summary>
		/// Returns each DNS server of the IP-enabled adapters once, in first-seen order. Any WMI
		/// error is swallowed, so the result may be partial or empty but is never null.
		/// </summary>
		public static string[] GetDns()
		{
			ArrayList retVal = new ArrayList();
			try
			{
				ObjectQuery objectQuery = new ObjectQuery("select dnsserversearchorder from win32_networkadapterconfiguration where ipenabled = 'true'");

				ManagementScope ms = new ManagementScope("\\\\" + System.Environment.MachineName + "\\root\\cimv2");
				ManagementObjectSearcher ob = new ManagementObjectSearcher(ms, objectQuery); 
				System.Management.ManagementObjectCollection oc = ob.Get();
				foreach(ManagementObject ma in oc)
					if (ma["dnsserversearchorder"]!=null)
						foreach(string server in (string[])ma["dnsserversearchorder"])
							if (!retVal.Contains(server))
								retVal.Add(server);
			}
			catch {}

			return (string[])retVal.ToArray(typeof(string));
		}
	}
}
