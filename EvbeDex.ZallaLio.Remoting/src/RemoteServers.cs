using System;
using System.Net;

using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Server control methods
	/// </summary>
	public class RemoteServers
	{
		private static bool IsConnected
		{
			get
			{
				if(servers == null)
				{
					Connect();

					if ( servers == null )
						return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Returns true if the SMTP sever is running
		/// </summary>
		public static bool IsSMTPRunning
		{
			get
			{
				// Any remoting failure, including an unreachable server, reads as "not running"
				// rather than throwing.
				bool isRunning = false;
				try
				{
					// No IsConnected check here, so a null proxy throws NullReferenceException,
					// which the catch turns into false.
					isRunning = servers.IsSMTPRunning();
				}
				catch
				{
				}
				return isRunning;
			}
		}
		/// <summary>
		/// Returns true if the Spool sever is running
		/// </summary>
		public static bool IsSpoolRunning
		{
			get
			{
				bool isRunning = false;
				try
				{
					isRunning = servers.IsSpoolRunning();
				}
				catch
				{
				}
				return isRunning;
			}
		}
		/// <summary>
		/// Returns true if the POP sever is running
		/// </summary>
		public static bool IsPOPRunning
		{
			get
			{
				bool isRunning = false;
				try
				{
					isRunning = servers.IsPOPRunning();
				}
				catch
				{
				}
				return isRunning;
			}
		}
		/// <summary>
		/// Returns true if the IMAP sever is running
		/// </summary>
		public static bool IsIMAPRunning
		{
			get
			{
				bool isRunning = false;
				try
				{
					isRunning = servers.IsIMAPRunning();
				}
				catch
				{
				}
				return isRunning;
			}
		}

		/// <summary>
		/// Shared by all callers of this static class; each Connect overload replaces it for every
		/// later call.
		/// </summary>
		static private IServers servers = null;

		/// <summary>
		/// Runs once before first use, so without a later Connect call every method targets this
		/// machine's first resolved address.
		/// </summary>
		static RemoteServers()
		{
			try
			{
				// use the first address of the local host, falling back to 127.0.0.1
				String ipAddress = "127.0.0.1";
				String strHostName = System.Net.Dns.GetHostName();
				// GetHostByName is obsolete but still resolves the local host name; if it throws,
				// servers stays null until IsConnected or Connect sets it.
				IPHostEntry iphostentryLocal = System.Net.Dns.GetHostByName(strHostName);
				IPAddress[] arrIP = iphostentryLocal.AddressList;
				// make sure we have at least one address
				if(arrIP.Length > 0)
					ipAddress = arrIP[0].ToString();

				// Port 17001 and the object name "Servers" must match what the server registers;
				// the spool uses the same port with "Spool".
				servers = (IServers)Activator.GetObject(typeof(IServers), "tcp://" + ipAddress + ":17001/Servers");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Connects to a remote SmarterMail web server
		/// </summary>
		/// <param name="webServerAddress">Server IP address</param>
		public static void Connect(string webServerAddress)
		{
			try
			{
				// Activator.GetObject does not contact the server, so an unreachable address does
				// not land in the catch; it fails on the first remote call instead.
				servers = (IServers)Activator.GetObject(typeof(IServers), "tcp://" + webServerAddress + ":17001/Servers");
			}
			catch
			{
				servers = (IServers)Activator.GetObject(typeof(IServers), "tcp://127.0.0.1:17001/Servers");
			}
		}

		/// <summary>
		/// Connect to the local SmarterMail server
		/// </summary>
		public static void Connect()
		{
			// Unlike the static constructor, this always targets the loopback address, not the
			// first host address.
			servers = (IServers)Activator.GetObject(typeof(IServers), "tcp://127.0.0.1:17001/Servers");
		}

		/// <summary>
		/// Processes all ticketted processes
		/// </summary>
		/// <param name="processname">Type name of the object</param>
		/// <param name="options">Options to use</param>
		/// <returns>Operations ticket</returns>
		public static string StartTickettedProcess(string processname, string options)
		{
			// The ticket methods skip the IsConnected check, so with no proxy they throw
			// NullReferenceException rather than the "Not connected" exception.
			return servers.StartTickettedProcess(processname, options);
		}

		/// <summary>
		/// Gets the current results for a ticketted process result
		/// </summary>
		/// <param name="ticket">Operation ticket to get results for</param>
		/// <param name="includeResultBody">True to load the body of the result false otherwise</param>
		/// <returns>Results of the operation</returns>
		public static TicketResult GetTicketResults(string ticket, bool includeResultBody)
		{
			return servers.GetTicketResults(ticket, includeResultBody);
		}

		/// <summary>
		/// Aborts a ooperation
		/// </summary>
		/// <param name="ticket">Ticket of operation to abort</param>
		public static void AbortTickettedProcess(string ticket)
		{
			servers.AbortTickettedProcess(ticket);
		}

		/// <summary>
		/// Gets information about the current license status
		/// </summary>
		/// <returns>Licensing data</returns>
		public static LicenseData GetLicenseInfo()
		{
			// Throws only when even the loopback reconnect left servers null; remote failures from
			// the call itself still propagate to the caller.
			if(!IsConnected) throw new Exception("Not connected to remote server.");

			return servers.GetLicenseInfo();
		}

		/// <summary>
		/// Updates the license key
		/// </summary>
		/// <param name="licenseKey"></param>
		public static void SetLicenseKey(string licenseKey)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");

			servers.SetLicenseKey(licenseKey);
		}

		/// <summary>
		/// Updates the activation key
		/// </summary>
		/// <param name="activationKey"></param>
		public static void SetActivationKey(string activationKey)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");

			servers.SetActivationKey(activationKey);
		}

		/// <summary>
		/// Starts the SMTP server
		/// </summary>
		public static void StartSMTPServer()
		{
			// The connection check throws, but any failure from the start call itself is
			// swallowed, so callers must poll IsSMTPRunning to learn the outcome.
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StartSMTPServer();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stops the SMTP server
		/// </summary>
		public static void StopSMTPServer()
		{
			// Same pattern as StartSMTPServer: a failed stop is silent.
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StopSMTPServer();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Starts the spool
		/// </summary>
		public static void StartSpool()
		{
			// Start and stop failures for the spool, IMAP and POP are swallowed in the same way;
			// only the not-connected case surfaces.
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StartSpool();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stops the spool
		/// </summary>
		public static void StopSpool()
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StopSpool();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Starts the IMAP server
		/// </summary>
		public static void StartIMAPServer()
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StartIMAPServer();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stops the IMAP server
		/// </summary>
		public static void StopIMAPServer()
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StopIMAPServer();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Starts the POP server
		/// </summary>
		public static void StartPOPServer()
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StartPOPServer();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stops the POP server
		/// </summary>
		public static void StopPOPServer()
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			try
			{
				servers.StopPOPServer();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the list of IP address's that the system is bound to
		/// </summary>
		/// <returns></returns>
		public static IPAddress[] GetIpList()
		{
			// Returns the addresses the remote server reports, which need not match the address
			// this client connected to.
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return servers.GetIpList();
		}

		/// <summary>
		/// Return SMTP/POP/IMAP statistics
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <returns>SMTP/POP/IMAP stats</returns>
		public static ServerStatInfoGroup GetStats(string sessionStr)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return servers.GetStats(sessionStr);
		}

		/// <summary>
		/// Return list of connections
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="serverType">Server type to get connection info from</param>
		/// <returns>List of connections for server type</returns>
		public static ServerConnection[] GetConnectionInfoByIP(string sessionStr, ServerType serverType)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return servers.GetConnectionInfoByIP(sessionStr, serverType);
		}
	}
}
