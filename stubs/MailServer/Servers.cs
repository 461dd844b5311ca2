/*
 * Answers IServers calls from the shared Program.running table: the is-running queries read a
 * service's flag and start and stop set it, logging each call; key setters throw, as do the last
 * six members.
 */
using System;
using System.Net;
using EvbeDex.ZallaLio.Remoting;

namespace MailServer
{
	/// <summary>
	/// Stand-in IServers: start, stop and is-running keep each service's state; the licence is
	/// never activated and every key is refused.
	/// </summary>
	public class Servers : MarshalByRefObject, IServers
	{
		public override object InitializeLifetimeService() { return null; }

		private bool IsRunning(string service)
		{
			Program.Log("Is" + service + "Running: " + Program.running[service]);
			return (bool)Program.running[service];
		}

		private void SetRunning(string service, bool run)
		{
			Program.running[service] = run;
			Program.Log((run ? "Start " : "Stop ") + service);
		}

		public bool IsSMTPRunning() { return IsRunning("SMTP"); }
		public bool IsSpoolRunning() { return IsRunning("Spool"); }
		public bool IsPOPRunning() { return IsRunning("POP"); }
		public bool IsIMAPRunning() { return IsRunning("IMAP"); }
		public void StartSMTPServer() { SetRunning("SMTP", true); }
		public void StopSMTPServer() { SetRunning("SMTP", false); }
		public void StartPOPServer() { SetRunning("POP", true); }
		public void StopPOPServer() { SetRunning("POP", false); }
		public void StartIMAPServer() { SetRunning("IMAP", true); }
		public void StopIMAPServer() { SetRunning("IMAP", false); }
		public void StartSpool() { SetRunning("Spool", true); }
		public void StopSpool() { SetRunning("Spool", false); }

		public LicenseData GetLicenseInfo()
		{
			Program.Log("GetLicenseInfo: not activated");
			return new LicenseData();
		}

		public void SetLicenseKey(string licenseKey)
		{
			Program.Log("SetLicenseKey: refused");
			throw new Exception("The license key was refused.");
		}

		public void SetActivationKey(string activationKey)
		{
			Program.Log("SetActivationKey: refused");
			throw new Exception("The activation key was refused.");
		}

		public string StartTickettedProcess(string processname, string options) { throw new NotSupportedException(); }
		public TicketResult GetTicketResults(string ticket, bool includeResultBody) { throw new NotSupportedException(); }
		public void AbortTickettedProcess(string ticket) { throw new NotSupportedException(); }
		public ServerStatInfoGroup GetStats(string sessionStr) { throw new NotSupportedException(); }
		public ServerConnection[] GetConnectionInfoByIP(string sessionStr, ServerType serverType) { throw new NotSupportedException(); }
		public IPAddress[] GetIpList() { throw new NotSupportedException(); }
	}
}
