using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts Debian's dnsmasq on 127.0.0.2:53 with the records in data/dns.conf, and stops it afterwards.
	/// </summary>
	public class DnsServerFixture : IDisposable
	{
		public const string Address = "127.0.0.2";
		/// <summary>
		/// The folder of the tests and their data (the runner's own folder may differ).
		/// </summary>
		public static readonly string Folder = Path.GetDirectoryName(typeof(DnsServerFixture).Assembly.Location);
		private Process process;

		public DnsServerFixture()
		{
			string conf = Path.Combine(Folder, "data", "dns.conf");
			ProcessStartInfo info = new ProcessStartInfo("dnsmasq", "--keep-in-foreground --no-resolv --no-hosts --no-poll --bind-interfaces --user=root --pid-file=" +
				" --listen-address=" + Address + " --port=53 --conf-file=" + conf);
			info.UseShellExecute = false;
			this.process = Process.Start(info);
			Thread.Sleep(500);
		}

		public void Dispose()
		{
			if (!this.process.HasExited)
				this.process.Kill();
			this.process.WaitForExit();
		}
	}

	[CollectionDefinition("dns")]
	public class DnsCollection : ICollectionFixture<DnsServerFixture>
	{
	}
}
