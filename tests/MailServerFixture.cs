/*
 * Runs MailServer.exe in a child process for the xunit collection named mailserver, giving it a
 * spool folder named after the current process id. When the collection ends, it kills the process
 * and deletes that folder. The constructor blocks until the process prints a line starting with
 * "listening on", so tests can connect at once; every printed line is kept in Output.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the mail server stand-in (stubs/MailServer) on tcp://127.0.0.1:17001/ with an empty spool
	/// folder, and stops it afterwards. Output holds the lines it printed, one per call served.
	/// </summary>
	public class MailServerFixture : IDisposable
	{
		public string SpoolFolder = Path.Combine(Path.GetTempPath(), "mailserver-spool-" + Process.GetCurrentProcess().Id);
		/// <summary>
		/// Synchronized because OutputDataReceived adds lines on another thread while tests read
		/// the list.
		/// </summary>
		public ArrayList Output = ArrayList.Synchronized(new ArrayList());
		private Process process;

		public MailServerFixture()
		{
			Directory.CreateDirectory(this.SpoolFolder);
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(DnsServerFixture.Folder, "MailServer.exe") + "\" \"" + this.SpoolFolder + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			ManualResetEvent listening = new ManualResetEvent(false);
			this.process = new Process();
			this.process.StartInfo = info;
			this.process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
			{
				// Null data marks the end of the output stream.
				if (e.Data == null) return;
				this.Output.Add(e.Data);
				if (e.Data.StartsWith("listening on")) listening.Set();
			};
			this.process.Start();
			this.process.BeginOutputReadLine();
			// Waits up to 20 seconds; on timeout the error stream is read to the end so the
			// exception explains the failure.
			if (!listening.WaitOne(20000))
				throw new Exception("The mail server stand-in did not start: " + this.process.StandardError.ReadToEnd());
		}

		public void Dispose()
		{
			// Kill only if still running, then wait for exit before the spool folder is deleted.
			if (!this.process.HasExited)
				this.process.Kill();
			this.process.WaitForExit();
			Directory.Delete(this.SpoolFolder, true);
		}
	}

	[CollectionDefinition("mailserver")]
	public class MailServerCollection : ICollectionFixture<MailServerFixture>
	{
	}
}
