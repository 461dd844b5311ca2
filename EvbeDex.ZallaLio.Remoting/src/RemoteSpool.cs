using System;
using System.Net;

using EvbeDex.ZallaLio.Remoting;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Spool control methods
	/// </summary>
	public class RemoteSpool
	{
		/// <summary>
		/// Holds the first local host address found at startup, but Connect never reads it, so
		/// setting it does not change the connection target.
		/// </summary>
		static string localIP = "127.0.0.1";
		/// <summary>
		/// Shared proxy for all callers; Connect replaces it for every later call.
		/// </summary>
		static ISpool spool = null;

		/// <summary>
		/// A null proxy triggers a loopback reconnect; true only means a proxy object exists, not
		/// that the server responded.
		/// </summary>
		private static bool IsConnected
		{
			get
			{
				if(spool == null)
				{
					Connect();

					if ( spool == null )
						return false;
				}
				return true;
			}
		}

		static RemoteSpool()
		{
			try
			{
				// use the first address of the local host
				String strHostName = System.Net.Dns.GetHostName();
				IPHostEntry iphostentryLocal = System.Net.Dns.GetHostByName(strHostName);
				IPAddress[] arrIP = iphostentryLocal.AddressList;
				// make sure we have at least one address
				if(arrIP.Length > 0)
					localIP = arrIP[0].ToString();
			}
			catch
			{
			}
			// Runs outside the try, so if GetObject throws here, the type initializer fails and
			// every later use of RemoteSpool throws TypeInitializationException.
			Connect();
		}

		/// <summary>
		/// Connect to the local SmarterMail server
		/// </summary>
		public static void Connect()
		{
			// Port 17001 with object name "Spool" must match the server's registration.
			spool = (ISpool)Activator.GetObject(typeof(ISpool), "tcp://127.0.0.1:17001/Spool");
		}

		/// <summary>
		/// Connects to a remote SmarterMail web server
		/// </summary>
		/// <param name="webServerAddress">Server IP address</param>
		public static void Connect(string webServerAddress)
		{
			try
			{
				// GetObject only builds a proxy, so a bad but well-formed address is not caught
				// here and fails on the first spool call.
				spool = (ISpool)Activator.GetObject(typeof(ISpool), "tcp://" + webServerAddress + ":17001/Spool");
			}
			catch
			{
				// The fallback is reached only when GetObject throws, for instance on a malformed
				// URL, and it quietly targets the local server.
				spool = (ISpool)Activator.GetObject(typeof(ISpool), "tcp://127.0.0.1:17001/Spool");
			}
		}

		/// <summary>
		/// Returns the number of messages in the spoool
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="reload">True to reload, false otherwise</param>
		/// <returns>Message count</returns>
		public static int GetSpoolMessageCount(string sessionStr, bool reload)
		{
			// Every spool method throws this same exception only when the proxy is still null
			// after a loopback reconnect; errors from the remote call propagate unchanged.
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return spool.GetSpoolMessageCount(sessionStr, reload);
		}

		/// <summary>
		/// Returns the message object for a specific spool message
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="fileName">Filename</param>
		/// <param name="spoolName">Spool message's spool name</param>
		/// <returns>Spooled message data</returns>
		public static MessageData GetSpoolMessage(string sessionStr, string fileName, string spoolName)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return spool.GetSpoolMessage(sessionStr, fileName, spoolName);
		}

		/// <summary>
		/// Returns the info for every spool message
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <returns>Spooled message info list</returns>
		public static SpoolListData GetSpoolMessages(string sessionStr)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return spool.GetSpoolMessages(sessionStr);
		}

		/// <summary>
		/// Returns the info for the number of spool messages specified
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="count">Number of messages to retrieve</param>
		/// <returns>Spooled message info list</returns>
		public static SpoolListData GetSpoolMessages(string sessionStr, int count)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return spool.GetSpoolMessages(sessionStr, count);
		}

		/// <summary>
		/// Removes a message from the spool
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="fileName">Filename</param>
		/// <param name="spoolName">Name of the spool</param>
		public static void RemoveMessage(string sessionStr, string fileName, string spoolName)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			spool.RemoveMessage(sessionStr, fileName, spoolName);
		}

		/// <summary>
		/// Removes all messages in the spool
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		public static void RemoveAllMessages(string sessionStr)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			// Acts on the whole remote spool in a single call, with no confirmation at this layer.
			spool.RemoveAllMessages(sessionStr);
		}

		/// <summary>
		/// Remove the message's lock and reset the retry on all messages so it gets immediately retried
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		public static void ResetAllMessages(string sessionStr)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			spool.ResetAllMessages(sessionStr);
		}

		/// <summary>
		/// Push a message to the front of the spool
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="fileName">Filename</param>
		/// <param name="spoolName">Name of spool</param>
		public static void PushMessageDelivery(string sessionStr, string fileName, string spoolName)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			spool.PushMessageDelivery(sessionStr, fileName, spoolName);
		}

		/// <summary>
		/// Returns a list of the message's recipients
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="fileName">Filename</param>
		/// <param name="spoolName">Name of message's spool</param>
		/// <returns>List of message's recipients</returns>
		public static SpoolMessageRecipient[] ListRecipients(string sessionStr, string fileName, string spoolName)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			return spool.ListRecipients(sessionStr, fileName, spoolName);
		}

		/// <summary>
		/// Send all messages in the list_digest to the specified listAddress
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="listAddress">List address</param>
		public static void SendMailListDigest(string sessionStr, string listAddress)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			spool.SendMailListDigest(sessionStr, listAddress);
		}

		/// <summary>
		/// Return true if the spool is running, false otherwise
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <returns>True if the spool is running, false otherwise</returns>
		public static bool IsRunning(string sessionStr)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			// Unlike RemoteServers.IsSpoolRunning, remote failures here throw instead of reading
			// as false.
			return spool.IsRunning(sessionStr);
		}

		/// <summary>
		/// Reloads the spool
		/// </summary>
		/// <param name="sessionStr">Session to authenticate with</param>
		/// <param name="count">Number of messages to retrieve</param>
		public static void Reload(string sessionStr, int count)
		{
			if(!IsConnected) throw new Exception("Not connected to remote server.");
			spool.Reload(sessionStr, count);
		}
	}
}
