/*
 * Checks how the install reader and its file readers handle a sample install tree. HookTests uses
 * WithInstall to point the install's registry key at a sample folder or an empty temporary one,
 * sets three named values, runs the test body and then restores or removes the key. Against that
 * tree it checks post offices, domains, users, groups, lists and mail folders from GetAll, and the
 * Config flags for missing, non-tab-delimited and encrypted settings. HookFileTests reads a vCard
 * from the sample tree, entries from an XML message index and dates from raw header text, without
 * touching the registry.
 */
using System;
using System.IO;
using System.Xml;
using MailEnableHook;
using Microsoft.Win32;
using Xunit;

namespace Tests.Hook
{
	/// <summary>
	/// Tests that point the source install's registry key elsewhere share the "mailserver"
	/// collection with the wizard's tests, so that they never run beside another test reading the key.
	/// </summary>
	[Collection("mailserver")]
	public class HookTests
	{
		/// <summary>
		/// Root of the sample install tree; the registry values WithInstall sets point into its
		/// Config and Postoffices folders, and the vCard test builds its path from the same base.
		/// </summary>
		internal static readonly string Sample = Path.Combine(DnsServerFixture.Folder, "SampleInstall");
		/// <summary>
		/// Value names written and restored by SetValues; their order matches the config, mailRoot
		/// and encrypt arguments of WithInstall, so index i in both arrays refers to the same
		/// value.
		/// </summary>
		static readonly string[] Names = { "Configuration Directory", "Mail Root", "Encrypt Passwords" };

		/// <summary>
		/// Sets the key's values (null deletes one) for the action, then puts back what was there.
		/// </summary>
		internal static void WithInstall(string config, string mailRoot, object encrypt, Action action)
		{
			// Checked before anything is created: if the parent key was absent, cleanup deletes
			// the whole parent tree rather than leaving an empty parent behind.
			bool hadParent = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Mail Enable") != null;
			// Opened writable so SetValues can change it; null means the key does not exist yet
			// and is created below.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Config.RegistryKeyPath, true);
			bool existed = key != null;
			// One slot per entry in Names; a value that was absent reads back as null, so
			// restoring it through SetValues deletes it again.
			object[] saved = new object[Names.Length];
			if (existed)
				for (int i = 0; i < Names.Length; i++)
					saved[i] = key.GetValue(Names[i]);
			else
				key = Registry.LocalMachine.CreateSubKey(Config.RegistryKeyPath);
			try
			{
				// Order follows Names: configuration directory, mail root, then the encryption
				// value.
				SetValues(key, new object[] { config, mailRoot, encrypt });
				action();
			}
			finally
			{
				// An existing key gets its earlier values written back. A key this method created
				// is instead removed whole after it is closed.
				if (existed)
					SetValues(key, saved);
				// Closed in both cases, before the key tree may be deleted below.
				key.Close();
				if (!existed)
					Registry.LocalMachine.DeleteSubKeyTree(hadParent ? Config.RegistryKeyPath : @"SOFTWARE\Mail Enable");
			}
		}

		static void SetValues(RegistryKey key, object[] values)
		{
			for (int i = 0; i < Names.Length; i++)
			{
				// Null means remove; passing false to DeleteValue avoids an exception when the
				// value is already missing, so restoring an absent value does nothing.
				if (values[i] == null)
					key.DeleteValue(Names[i], false);
				else
					key.SetValue(Names[i], values[i]);
			}
		}

		[Fact]
		public void GetAll_ReadsPostOfficesDomainsUsersGroupsListsAndFolders()
		{
			// Points the key at the sample Config and Postoffices folders with no encryption
			// value, so the install should be found, tab-delimited and unencrypted.
			WithInstall(Path.Combine(Sample, "Config"), Path.Combine(Sample, "Postoffices"), null, delegate
			{
				Assert.True(Config.IsInstalled && Config.IsTabDelimited && !Config.IsEncrypted);
				PostOffice[] postOffices = PostOffice.GetAll();
				// Sorted so the position-based checks below do not depend on the order GetAll
				// returns; the joined names confirm which post office comes first.
				Array.Sort(postOffices);
				Assert.Equal("COMPANY,HOME", string.Join(",", Array.ConvertAll(postOffices, p => p.ToString())));

				PostOffice company = postOffices[0];
				Assert.Equal("company.test,company.example,mail.company.test", string.Join(",", Array.ConvertAll(company.Domains, d => d.name)));
				// PrimaryDomainIndex selects from Domains: index 1 gives the second domain and -1
				// gives none.
				company.PrimaryDomainIndex = 1;
				Assert.Same(company.Domains[1], company.GetPrimaryDomain());
				company.PrimaryDomainIndex = -1;
				Assert.Null(company.GetPrimaryDomain());

				// Users are taken by position from the sample data; the first is the postmaster
				// account.
				User postmaster = company.Users[0], john = company.Users[1], jane = company.Users[2], mark = company.Users[3];
				Assert.Equal("Postmaster", postmaster.username);
				Assert.True(john.IsAdmin);
				Assert.Equal("john-pass", john.password);
				Assert.Equal(204800, john.mailboxSizeLimitInKBYTES);
				Assert.Equal(User.ForwardType.None, john.forwardType);
				Assert.False(john.autoResponderEnabled);

				Assert.False(jane.IsAdmin);
				Assert.Equal(-1, jane.mailboxSizeLimitInKBYTES);
				Assert.Equal(User.ForwardType.Redirect, jane.forwardType);
				Assert.Equal(new string[] { "jane@elsewhere.test" }, jane.forwardList);
				Assert.True(jane.autoResponderEnabled);
				Assert.Equal("Out of office", jane.autoResponderSubject);
				Assert.Equal("I am away until Monday.", jane.autoResponderBody.Trim());

				Assert.Equal(User.ForwardType.Forward, mark.forwardType);
				Assert.Equal(new string[] { "mark@home.test", "mark.b@elsewhere.test" }, mark.forwardList);

				Assert.Equal("sales", company.Groups[0].groupName);
				Assert.Equal(new string[] { "john@company.test", "jane@company.test", "partner@elsewhere.test" }, company.Groups[0].members);

				// The first list of the first post office; header and footer are compared trimmed
				// or by prefix, so surrounding line breaks do not matter.
				List news = company.Lists[0];
				Assert.Equal("news", news.listName);
				Assert.Equal("john", news.ownerAndModerator);
				Assert.Equal(List.PostingOptions.Moderated, news.postingOption);
				Assert.Equal(List.ReplyOptions.Default, news.replyOption);
				Assert.Equal("-- Company news --", news.header.Trim());
				Assert.StartsWith("-- To leave", news.footer);
				Assert.Equal(4, news.members.Length);
				// Members are kept as written: an entry that is not an address still appears, at
				// index 2 of 4.
				Assert.Equal("not an address", news.members[2]);

				List family = postOffices[1].Lists[0];
				Assert.Equal(List.PostingOptions.Password, family.postingOption);
				Assert.Equal("letmein", family.passwordToPost);
				Assert.Equal(List.ReplyOptions.Sender, family.replyOption);
				// The second post office has a list but no groups, and Groups comes back as an
				// empty array, not null.
				Assert.Empty(postOffices[1].Groups);

				// Folders come back in the joined order shown; the second and third are checked by
				// counting .MAI files in their paths, and a user without folders gives an empty
				// array.
				MailFolder[] folders = john.GetFolders();
				Assert.Equal("contacts,Inbox,Sent Items", string.Join(",", Array.ConvertAll(folders, f => f.name)));
				Assert.Equal(2, Directory.GetFiles(folders[1].path, "*.MAI").Length);
				Assert.Single(Directory.GetFiles(folders[2].path, "*.MAI"));
				Assert.Empty(mark.GetFolders());
			});
		}

		[Fact]
		public void Config_ChecksMissingNotTabDelimitedAndEncryptedInstalls()
		{
			// A uniquely named temporary folder with no Config or Postoffices inside, deleted in
			// the finally block.
			string empty = Path.Combine(Path.GetTempPath(), "hook-empty-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(empty);
			try
			{
				// Paths that do not exist make IsInstalled false.
				WithInstall(Path.Combine(empty, "Config"), Path.Combine(empty, "Postoffices"), null, delegate
				{
					Assert.False(Config.IsInstalled);
				});
				// Null for every value deletes all three, so the key exists but is empty and
				// IsInstalled is still false.
				WithInstall(null, null, null, delegate
				{
					Assert.False(Config.IsInstalled);
				});
				// An existing but empty configuration directory is enough for IsInstalled but not
				// for IsTabDelimited.
				WithInstall(empty, Path.Combine(Sample, "Postoffices"), null, delegate
				{
					Assert.True(Config.IsInstalled);
					Assert.False(Config.IsTabDelimited);
				});
				// Writing 1 as the encryption value turns IsEncrypted on for the otherwise
				// unchanged sample install.
				WithInstall(Path.Combine(Sample, "Config"), Path.Combine(Sample, "Postoffices"), 1, delegate
				{
					Assert.True(Config.IsTabDelimited);
					Assert.True(Config.IsEncrypted);
				});
			}
			finally
			{
				Directory.Delete(empty, true);
			}
		}
	}

	/// <summary>
	/// Needs no registry setup, so it is not placed in the mailserver collection.
	/// </summary>
	public class HookFileTests
	{
		[Fact]
		public void VCard_ReadsNameOrganizationPhonesAndAddress()
		{
			// Parses a contact file from a user's contacts folder in the sample install.
			VCard card = new VCard(Path.Combine(DnsServerFixture.Folder, "SampleInstall", "Postoffices", "COMPANY", "MAILROOT", "john", "contacts", "jane.vcf"));
			Assert.Equal("Doe", card.Name.FamilyNames[0].Text);
			Assert.Equal("Jane", card.Name.GivenNames[0].Text);
			Assert.Equal("Dr.", card.Name.Prefixes[0].Text);
			// A name value given directly, with its leading colon, splits on semicolons: family
			// name first, then given name.
			Assert.Equal("Doe", new VCardName(":Doe;Jane").FamilyNames[0].Text);
			Assert.Equal("Dr. Jane Q. Doe", card.FormattedName.Text);
			// Organization parts split on semicolons into three entries, kept in order.
			Assert.Equal(new string[] { "Company Ltd", "Sales", "Key Accounts" }, Array.ConvertAll(card.Organization.Parts, p => p.Text));
			Assert.Equal(2, card.PhoneNumbers.Length);
			Assert.True(card.PhoneNumbers[0].Type.work && card.PhoneNumbers[0].Type.voice);
			Assert.Equal("+1 555 0100", card.PhoneNumbers[0].Number);
			Assert.True(card.PhoneNumbers[1].Type.cell);
			Assert.Equal("+1 555 0101", card.PhoneNumbers[1].Number);
			Assert.Equal("jane@company.test", card.EmailAddresses[0].Address);
			Assert.True(card.EmailAddresses[0].Type.pref);
		}

		[Fact]
		public void Message_ReadsIndexEntries()
		{
			// Four index entries: a full one, one with only a modified date, one whose UID is not
			// a number and one with no date element at all.
			string xml = "<MessageList>"
				+ "<Element ID=\"A.MAI\" UID=\"7\"><MessageDate>2026-03-01 10:00:00</MessageDate><Received>2026-03-02 09:15:00</Received>"
				+ "<FlagStatus>\\Flagged \\Answered</FlagStatus><Read>0</Read><Size>1234</Size><Subject>Hi</Subject></Element>"
				+ "<Element ID=\"B.MAI\" UID=\"8\"><ModifiedDate>2026-03-05 08:00:00</ModifiedDate></Element>"
				+ "<Element ID=\"C.MAI\" UID=\"x\"><Received>2026-03-02 09:15:00</Received></Element>"
				+ "<Element ID=\"D.MAI\" UID=\"9\"><Size>5</Size></Element>"
				+ "</MessageList>";
			XmlTextReader reader = new XmlTextReader(new StringReader(xml));
			bool[] read = new bool[4];
			Message[] messages = new Message[4];
			for (int i = 0; i < 4; i++)
			{
				// Skips forward to the next Element start tag, so each TryReadFromIndexFile call
				// begins on an entry.
				while (reader.Read() && !(reader.NodeType == XmlNodeType.Element && reader.Name == "Element")) { }
				read[i] = Message.TryReadFromIndexFile(reader, out messages[i]);
			}

			// The third entry, with a non-numeric UID, and the fourth, with no date element, both
			// make TryReadFromIndexFile return false.
			Assert.Equal(new bool[] { true, true, false, false }, read);
			Message a = messages[0];
			Assert.Equal("A.MAI", a.fileName);
			Assert.Equal(7u, a.uid);
			// The internal date is taken from Received, not from the earlier MessageDate in the
			// same entry.
			Assert.Equal(new DateTime(2026, 3, 2, 9, 15, 0), a.internalDate);
			// The flag string sets flagged and answered; Read 0 leaves the message unread, and
			// nothing marks it deleted.
			Assert.True(a.isFlagged && a.isAnswered && !a.isRead && !a.isDeleted);
			Assert.Equal(1234, a.size);
			// Without a received or message date the modified date is used.
			Assert.Equal(new DateTime(2026, 3, 5, 8, 0, 0), messages[1].internalDate);
		}

		[Fact]
		public void EmailDateExtractor_ReadsReceivedOrDateHeader()
		{
			string path = Path.GetTempFileName();
			try
			{
				// The Received header continues on a tab-indented line and is followed by a Date
				// header; the expected result is the date after the semicolon in Received, not the
				// Date value.
				File.WriteAllText(path, "Return-Path: <a@b.test>\r\nReceived: from mx.b.test (mx.b.test [127.0.0.9])\r\n\tby mail.c.test with ESMTP; Sat, 15 Apr 2006 22:25:04 +0000 (UTC)\r\nDate: Fri, 14 Apr 2006 10:00:00 +0000\r\nSubject: x\r\n\r\nbody\r\n");
				DateTime date;
				Assert.True(EmailDateExtractor.TryExtractDate(path, out date));
				// Compared in UTC so the check holds whatever the machine's time zone.
				Assert.Equal(new DateTime(2006, 4, 15, 22, 25, 4, DateTimeKind.Utc), date.ToUniversalTime());

				// Here the Date line follows the blank line, so it is in the body, not the header,
				// and no date is found.
				File.WriteAllText(path, "Subject: no date\r\n\r\nDate: Fri, 14 Apr 2006 10:00:00 +0000\r\n");
				Assert.False(EmailDateExtractor.TryExtractDate(path, out date));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
