/*
 * Drives the remoting client classes against the MailServer.exe process that MailServerFixture
 * starts. Sharing the mailserver collection means the process starts once and these tests do not
 * run in parallel with the other tests in that collection. The tests cover loading and reloading a
 * domain, stopping and starting SMTP, and counting, listing and removing spool files placed in the
 * fixture's folder. They also check null comparisons and HTML encoding on the data types, and that
 * all three classes can connect from a fresh AppDomain.
 */
using System;
using System.Collections;
using System.IO;
using EvbeDex.ZallaLio.Remoting;
using Xunit;

namespace Tests.Remoting
{
	[Collection("mailserver")]
	public class RemotingTests
	{
		private const string Password = "REMOTING_PASSWORD";
		private MailServerFixture server;

		public RemotingTests(MailServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void RemoteMail_LoadDomainOnce_ThenReloadDomain()
		{
			RemoteMail.Connect();
			// Reloading a domain never loaded is refused, and loading it a second time is refused
			// with a message containing "already loaded".
			Assert.Throws<Exception>(delegate() { RemoteMail.ReloadDomain(Password, "r1.test"); });
			RemoteMail.LoadDomain(Password, "r1.test");
			Exception refused = Assert.Throws<Exception>(delegate() { RemoteMail.LoadDomain(Password, "r1.test"); });
			Assert.Contains("already loaded", refused.Message);
			RemoteMail.ReloadDomain(Password, "r1.test");
			// The stand-in's output arrives asynchronously: wait for the line before checking it.
			for (int i = 0; i < 100 && !this.server.Output.Contains("ReloadDomain r1.test: reloaded"); i++)
				System.Threading.Thread.Sleep(50);
			Assert.Contains("ReloadDomain r1.test: reloaded", this.server.Output.ToArray());
		}

		[Fact]
		public void RemoteServers_StopAndStartSmtp()
		{
			RemoteServers.Connect();
			RemoteServers.StopSMTPServer();
			Assert.False(RemoteServers.IsSMTPRunning);
			RemoteServers.StartSMTPServer();
			Assert.True(RemoteServers.IsSMTPRunning);
		}

		[Fact]
		public void RemoteSpool_CountListAndRemove()
		{
			RemoteSpool.Connect();
			// Empties the spool first, because the folder is shared with every test in the
			// collection.
			RemoteSpool.RemoveAllMessages(Password);
			foreach (string name in new string[] { "a.eml", "b.eml", "c.eml" })
				File.WriteAllText(Path.Combine(this.server.SpoolFolder, name), "Subject: " + name + "\r\n\r\nbody\r\n");
			Assert.Equal(3, RemoteSpool.GetSpoolMessageCount(Password, true));

			// Asking for two returns the first two file names, while messageCount still reports
			// all three.
			SpoolListData list = RemoteSpool.GetSpoolMessages(Password, 2);
			Assert.Equal(3, list.messageCount);
			Assert.Equal(new string[] { "a.eml", "b.eml" }, Array.ConvertAll(list.messages, delegate(SpoolMessageData m) { return m.fileName; }));

			// Removal takes both the file name and the spool name from the listing; afterwards the
			// file is gone from the spool folder.
			RemoteSpool.RemoveMessage(Password, "b.eml", list.messages[1].spoolName);
			Assert.Equal(2, RemoteSpool.GetSpoolMessageCount(Password, true));
			Assert.False(File.Exists(Path.Combine(this.server.SpoolFolder, "b.eml")));
		}

		[Fact]
		public void ContractData_NullOnTheLeftIsUnequal_TextForPagesIsEncoded()
		{
			// Each comparison puts null on the left, so each type's == operator must accept a null
			// first operand and return false.
			Assert.False(null == new AliasData("a", new ArrayList()));
			Assert.True(null != new DomainData("d.test"));
			Assert.False(null == new Folder("Inbox", 1, 0));
			Assert.False(null == UserMailSettingsData.Empty);
			Assert.False(null == SecurityFlagsData.SystemAdmin);
			Assert.False(null == UserData.Empty);
			Assert.False(null == MessageData.Empty);
			Assert.False(null == MessageInfo.Empty);

			ContactData contact = new ContactData();
			contact.fullName = "<b>Ann</b>";
			contact.email = "ann@r.test";
			// Both name and address are HTML-encoded, angle brackets included.
			Assert.Equal("\"&lt;b&gt;Ann&lt;/b&gt;\" &lt;ann@r.test&gt;", contact.NameAndEmail);
			MessageData message = new MessageData();
			message.mainPart.type = "text";
			message.mainPart.subType = "plain";
			message.mainPart.text = "a<script>\r\nb";
			// Plain text is HTML-encoded and its CRLF becomes a br tag.
			Assert.Equal("a&lt;script&gt;<br>b", message.GetHTML(""));
		}

		/// <summary>
		/// In a fresh AppDomain RemoteServers and RemoteSpool bring in the tcp channel first; RemoteMail
		/// must still start there and reach the server.
		/// </summary>
		[Fact]
		public void AllThreeFacades_InOneProcess_ServersAndSpoolFirst()
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = DnsServerFixture.Folder;
			// A new AppDomain starts with no remoting channel registered, so UseAllFacades tests
			// the connect order from scratch; the domain is unloaded even if the callback throws.
			AppDomain domain = AppDomain.CreateDomain("facades", null, setup);
			try
			{
				domain.DoCallBack(new CrossAppDomainDelegate(UseAllFacades));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
			// Back in this domain, loading the same domain again fails, which shows the call made
			// in the other AppDomain reached the server.
			RemoteMail.Connect();
			Assert.Throws<Exception>(delegate() { RemoteMail.LoadDomain(Password, "channel.test"); });
		}

		private static void UseAllFacades()
		{
			RemoteServers.Connect();
			RemoteServers.StartSpool();
			RemoteSpool.Connect();
			RemoteSpool.IsRunning(Password);
			RemoteMail.Connect();
			RemoteMail.LoadDomain(Password, "channel.test");
		}
	}
}
