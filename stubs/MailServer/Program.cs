// Stand-in for the mail server's remoting service, which this project does not rebuild. It
// serves Mail, Servers and Spool on tcp://127.0.0.1:17001/ so that the remoting facades
// (RemoteMail, RemoteServers, RemoteSpool) and the wizard's auto-enable step have a server to
// talk to. Only the members the project's jobs call do work; the rest throw
// NotSupportedException. It prints one line per call it serves.
// Start: mono MailServer.exe [spool folder]
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace MailServer
{
	/// <summary>
	/// Registers the three services and runs until the process is killed.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Running state of each service (SMTP, POP, IMAP, Spool); all start running.
		/// </summary>
		public static Hashtable running = new Hashtable();

		public static void Main(string[] args)
		{
			string spoolFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "Spool");
			Directory.CreateDirectory(spoolFolder);
			foreach (string service in new string[] { "SMTP", "POP", "IMAP", "Spool" })
				running[service] = true;

			Hashtable props = new Hashtable();
			props["port"] = 17001;
			props["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new TcpServerChannel(props, null), false);
			RemotingServices.Marshal(new Mail(), "Mail");
			RemotingServices.Marshal(new Servers(), "Servers");
			RemotingServices.Marshal(new Spool(spoolFolder), "Spool");
			Log("listening on tcp://127.0.0.1:17001/ (Mail, Servers, Spool), spool folder " + spoolFolder);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Prints one line for a call served.
		/// </summary>
		public static void Log(string line)
		{
			Console.WriteLine(line);
		}
	}
}
