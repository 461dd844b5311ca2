using System.Net;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Remote contract for service control, statistics and licensing. Only GetStats and
	/// GetConnectionInfoByIP take a session string.
	/// </summary>
	public interface IServers
	{
		#region SmarterMail Server Service Methods

		#region Main

		/// <summary>
		/// Starts a thread to run a particular task
		/// </summary>
		/// <param name="processname">Name of task to run</param>
		/// <param name="options">Options to run with task</param>
		/// <returns>Returns ticket to track progress</returns>
		string StartTickettedProcess(string processname, string options);

		/// <summary>
		/// Polls a process started with StartTickettedProcess. Set includeResultBody to false for
		/// cheap progress checks.
		/// </summary>
		TicketResult GetTicketResults(string ticket, bool includeResultBody);

		/// <summary>
		/// Stops the process that owns the given ticket.
		/// </summary>
		void AbortTickettedProcess(string ticket);

		/// <summary>
		/// Reports whether the SMTP service is running.
		/// </summary>
		bool IsSMTPRunning();


		/// <summary>
		/// Reports whether the outgoing spool is running.
		/// </summary>
		bool IsSpoolRunning();

		/// <summary>
		/// Reports whether the POP service is running.
		/// </summary>
		bool IsPOPRunning();

		/// <summary>
		/// Reports whether the IMAP service is running.
		/// </summary>
		bool IsIMAPRunning();

		/// <summary>
		/// Starts the SMTP service.
		/// </summary>
		void StartSMTPServer();

		/// <summary>
		/// Stops the SMTP service.
		/// </summary>
		void StopSMTPServer();

		/// <summary>
		/// Starts the POP service.
		/// </summary>
		void StartPOPServer();

		/// <summary>
		/// Stops the POP service.
		/// </summary>
		void StopPOPServer();

		/// <summary>
		/// Starts the IMAP service.
		/// </summary>
		void StartIMAPServer();

		/// <summary>
		/// Stops the IMAP service.
		/// </summary>
		void StopIMAPServer();

		/// <summary>
		/// Starts the outgoing spool.
		/// </summary>
		void StartSpool();

		/// <summary>
		/// Stops the outgoing spool.
		/// </summary>
		void StopSpool();

		/// <summary>
		/// Get server statistic information
		/// </summary>
		ServerStatInfoGroup GetStats(string sessionStr);

		/// <summary>
		/// Retrieves the current connections made to the server
		/// </summary>
		ServerConnection[] GetConnectionInfoByIP(string sessionStr, ServerType serverType);

		/// <summary>
		/// Gets a list of local IP addresses
		/// </summary>
		IPAddress[] GetIpList();

		/// <summary>
		/// Retrieves the current license info
		/// </summary>
		LicenseData GetLicenseInfo();
		/// <summary>
		/// Sets the license key that controls the server limitations
		/// </summary>
		void SetLicenseKey(string licenseKey);

		/// <summary>
		/// Sets the activation key
		/// </summary>
		void SetActivationKey(string activationKey);
		#endregion

		#endregion
	}
}
