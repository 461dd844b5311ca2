/*
 * Tests the mail store against a fresh temporary folder per test instance, created in the
 * constructor and removed in Dispose. One test writes hundreds of messages to a daily group file,
 * reopens it, deletes and rewrites entries, and checks locking and failure paths. Others parse
 * MIME part trees and RFC 2822 headers from stored text. The Mailbox tests add, flag, expunge and
 * reload a folder, including an older mailbox.cfg layout and a rebuild from .grp files, and the
 * MailboxManager test creates, renames, subscribes and deletes folders; Text builds each message
 * from its uid so stored content can be checked.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Threading;
using EvbeDex.Common;
using EvbeDex.ZallaLio.GroupFileAccess;
using EvbeDex.ZallaLio.MailStore;
using Xunit;

namespace Tests.MailStore
{
	/// <summary>
	/// G1 daily group files, G2 MIME part trees, G3 RFC 2822 headers, address lines and dates,
	/// M1 one mail folder and M2 a user's folder tree, on files and folders the tests make.
	/// </summary>
	public class MailStoreTests : IDisposable
	{
		/// <summary>
		/// Unique per instance; xunit creates a new instance for each test, so tests never share a
		/// folder.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "mailstore" + Guid.NewGuid().ToString("N"));

		public MailStoreTests() { Directory.CreateDirectory(dir); }

		public void Dispose() { Directory.Delete(dir, true); }

		static string Text(uint uid)
		{
			// The run of x's is uid modulo 40 long, so messages differ in length: uid 41 gets one
			// x and uid 40 none.
			return "Subject: message " + uid + "\r\n\r\nline one of " + uid + "\r\n" + new string('x', (int)uid % 40) + "\r\n";
		}

		static ArrayList Uids(GroupFile gf)
		{
			ArrayList uids = new ArrayList();
			// Null slots in Items are skipped, and the uids are sorted so counts and membership
			// checks do not depend on storage order.
			foreach (GroupFileItem item in gf.Items)
				if (item != null)
					uids.Add(item.uid);
			uids.Sort();
			return uids;
		}

		static void AssertTexts(GroupFile gf)
		{
			string text = "";
			foreach (GroupFileItem item in gf.Items)
			{
				if (item == null)
					continue;
				// GetText fills text through the ref argument, and the result must equal the text
				// originally built for that uid.
				gf.GetText(item, ref text);
				Assert.Equal(Text(item.uid), text);
			}
		}

		[Fact]
		public void GroupFile_StoresReopensAndDeletesAcrossThreeIndexBlocks()
		{
			// Group file for one day in dir; the path check below shows it is written as
			// year_month_day.grp.
			GroupFile gf = new GroupFile(dir, new DateTime(2026, 3, 7));
			string src = Path.Combine(dir, "in.eml");
			// 205 messages, enough for three index blocks; even uids are added from text and odd
			// ones from a file, so both add paths are covered.
			for (uint uid = 1; uid <= 205; uid++)
			{
				string text = Text(uid);
				if (uid % 2 == 0)
					gf.AddFromText(ref text, uid);
				else
				{
					File.WriteAllText(src, text);
					// The same source file is rewritten for every odd uid, so each Add must have
					// read it before the next write.
					Assert.True(gf.Add(src, uid, true));
				}
			}

			string path = Path.Combine(dir, "2026_3_7.grp");
			// Opened by path, so the index is read from disk rather than taken from the writer's
			// memory.
			GroupFile reopened = new GroupFile(path);
			Assert.Equal(205, Uids(reopened).Count);
			AssertTexts(reopened);

			// Delete rewrites the file without uids 3 and 150: 205 minus 2 leaves 203.
			reopened.Delete(new uint[] { 3, 150 });
			GroupFile after = new GroupFile(path);
			ArrayList uids = Uids(after);
			Assert.Equal(203, uids.Count);
			Assert.False(uids.Contains((uint)3));
			Assert.False(uids.Contains((uint)150));
			AssertTexts(after);

			// An add waiting for the lock while a rebuild unloads the index reloads it.
			File.WriteAllText(src, Text(300));
			Exception error = null;
			Thread adder = new Thread(delegate() { try { after.Add(src, 300, true); } catch (Exception e) { error = e; } });
			// Takes the private lock field through reflection, so the adder thread blocks on it
			// while Delete, run under the same lock, rebuilds the file.
			lock (typeof(GroupFile).GetField("fileLockObj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(after))
			{
				adder.Start();
				// Spins until the adder thread is blocked, which makes Delete certain to run
				// before that Add.
				while ((adder.ThreadState & ThreadState.WaitSleepJoin) == 0)
					Thread.Sleep(10);
				after.Delete(new uint[] { 5 });
			}
			adder.Join();
			Assert.Null(error);
			// Removing uid 5 and adding uid 300 balance out, so the count stays 203.
			Assert.Equal(203, Uids(new GroupFile(path)).Count);
			AssertTexts(new GroupFile(path));

			// A copy from a group file that can't be read fails instead of storing an empty message.
			string gonePath = Path.Combine(dir, "gone", "2026_3_7.grp");
			Directory.CreateDirectory(Path.GetDirectoryName(gonePath));
			File.Copy(path, gonePath);
			// The header is read while the copy still exists; once the copy is deleted, copying
			// uid 7 from it into another day's file must throw.
			GroupFile gone = new GroupFile(gonePath);
			Assert.NotNull(gone.GetHeaderItem(7));
			File.Delete(gonePath);
			Assert.ThrowsAny<Exception>(() => new GroupFile(dir, new DateTime(2026, 3, 8)).Add(gone, 7, 7));

			// A rebuild whose temporary file can't be written fails and keeps the group file.
			Directory.CreateDirectory(Path.Combine(dir, "2026_3_7.grptemp"));
			Assert.ThrowsAny<Exception>(() => after.Delete(new uint[] { 7 }));
			Assert.Equal(203, Uids(new GroupFile(path)).Count);
			Directory.Delete(Path.Combine(dir, "2026_3_7.grptemp"));

			// Keeping only uids the file does not hold leaves no message and no file.
			after.Rewrite(new uint[] { 999 });
			Assert.Empty(Directory.GetFiles(dir, "2026_3_7*"));
		}

		[Fact]
		public void GetParts_BuildsThePartTree()
		{
			// An outer multipart with two parts: a plain text part whose content type carries a
			// comment, and a nested alternative holding one html part; a preamble and an epilogue
			// surround the boundaries.
			string text = "From: a@a.test\r\nContent-Type: multipart/mixed; boundary=\"BB\"\r\n\r\npreamble\r\n" +
				"--BB\r\nContent-Type: text/plain (c);charset=x\r\n\r\nhello\r\n" +
				"--BB\r\nContent-Type: multipart/alternative; boundary=CC\r\n\r\n" +
				"--CC\r\nContent-Type: text/html\r\n\r\n<p>hi</p>\r\n--CC--\r\n--BB--\r\nepilogue\r\n";
			GroupFile gf = new GroupFile(dir, DateTime.Today);
			gf.AddFromText(ref text, 1);

			MimePart main = gf.GetParts(gf.GetHeaderItem(1));
			Assert.Equal("multipart/mixed", main.Header["content-type"].PrimaryValue);
			Assert.Equal("mixed", main.Header.ContentSubtype);
			Assert.Equal(2, main.Parts.Count);
			MimePart plain = main.Parts[0];
			Assert.Equal("text", plain.Header.ContentType);
			Assert.Equal("plain", plain.Header.ContentSubtype);
			// The parenthesized comment does not stop the charset parameter from being read.
			Assert.Equal("x", plain.Header["content-type"]["charset"]);
			Assert.Equal("hello\r\n", gf.ExtractPart(plain));
			MimePart alternative = main.Parts[1];
			Assert.Equal("alternative", alternative.Header.ContentSubtype);
			// The last part ends before its parent's closing boundary.
			Assert.EndsWith("<p>hi</p>\r\n--CC--\r\n", gf.ExtractPart(alternative));
			Assert.Equal("html", alternative.Parts[0].Header.ContentSubtype);
			Assert.Equal("<p>hi</p>\r\n", gf.ExtractPart(alternative.Parts[0]));
		}

		[Fact]
		public void Header_ReadsFieldsAddressLinesAndDates()
		{
			// Folded Received and Subject lines, and a To line whose quoted display name contains
			// a comma.
			RFC2822Header header = new RFC2822Header("Return-Path: <bounce@a.test>\r\n" +
				"Received: from mx.a.test ([192.0.2.7])\r\n\tby mail.b.test\r\n" +
				"Subject: folded\r\n subject\r\nTo: \"Lee, Ann\" <ann@a.test>, bob@b.test\r\n\r\n");
			// Unfolding joins the continuation line with a single space.
			Assert.Equal("folded subject", header["subject"]);
			Assert.Equal("bounce@a.test", header.ReturnPath);
			// The sender IP is read from the brackets in the Received header.
			Assert.Equal("192.0.2.7", header.SendersIP);

			// The comma inside the quotes does not split the line, so only two addresses result.
			RFC2822Address[] to = new RFC2822AddressLine(header["to"]).Addresses;
			Assert.Equal(2, to.Length);
			Assert.Equal(new string[] { "Lee, Ann", "ann", "a.test" }, new string[] { to[0].displayName, to[0].localPart, to[0].domain });
			Assert.Equal("(NIL NIL \"bob\" \"b.test\")", to[1].ToParenthesizedList());
			// The friendly form uses the display name where there is one and the bare address
			// otherwise.
			Assert.Equal("Lee, Ann, bob@b.test", Parser.GetFriendlyEmail(header["to"]));
			Assert.Equal("ann", Parser.StripUserName("ann@a.test"));

			// A parameter value may hold "=".
			Assert.Equal("\"=_a=b\"", new MimeHeaderFieldParameter("boundary=\"=_a=b\"").Value);

			// The field is set with different case from the lowercase reads above; the fields
			// before it keep their order.
			header["Subject"] = "new";
			Assert.StartsWith("Return-Path: <bounce@a.test>\r\nReceived: from mx.a.test", header.ToString());
			Assert.Contains("\r\nSubject: new\r\n", header.ToString());

			// The zone offset always carries its sign, e.g. "+0000" or "-0530".
			Assert.Matches(@"^Mon, 14 Dec 2026 06:42:46 [+-]\d{4}$", RFC2822Formatter.FormatDate(new DateTime(2026, 12, 14, 6, 42, 46)));
		}

		/// <summary>
		/// Uids of a message set, in the order GetMessageSet returns them.
		/// </summary>
		static uint[] Uids(MessageID[] ids)
		{
			return Array.ConvertAll(ids, delegate(MessageID id) { return id.Uid; });
		}

		static string TextOf(MailMessage m)
		{
			string text = "";
			m.GetText(ref text);
			return text;
		}

		[Fact]
		public void Mailbox_AddsFlagsExpungesAndReloadsMailboxCfg()
		{
			Mailbox mb;
			// Create returns the new mailbox through out; the loop's four messages get uids 1 to
			// 4.
			Assert.True(Mailbox.Create(dir, "Inbox", out mb));
			for (uint uid = 1; uid <= 4; uid++)
			{
				string text = Text(uid);
				mb.AddMessage(ref text, new MessageFlags());
			}
			// Flags are changed on the message objects and then written by SaveState.
			mb.GetMessage(2).Flags.isDeleted = true;
			mb.GetMessage(3).Flags.isFlagged = true;
			mb.SaveState();

			Assert.Equal(new uint[] { 1, 2, 3, 4 }, Uids(mb.GetMessageSet("1:*", false)));
			Assert.Equal(new uint[] { 2, 3 }, Uids(mb.GetMessageSet("2:3", true)));

			ArrayList expunged = new ArrayList();
			// Only the message marked deleted is removed, and the list receives 2.
			mb.Expunge(expunged);
			Assert.Equal(new object[] { 2 }, expunged.ToArray());

			Mailbox reopened = new Mailbox(dir, "Inbox");
			Assert.Equal(3, reopened.MessageArr.Count);
			MailMessage third = reopened.GetMessage(uint.MaxValue, 3);
			Assert.True(third.Flags.isFlagged);
			Assert.Equal(Text(3), TextOf(third));
			Assert.Equal(mb.Size, reopened.Size);

			// Created again, the folder gives a new message a uid above those it keeps.
			Assert.True(Mailbox.Create(dir, "Inbox", out reopened));
			string text5 = Text(5);
			reopened.AddMessage(ref text5, new MessageFlags());
			Assert.Equal(new uint[] { 1, 3, 4, 5 }, Uids(reopened.GetMessageSet("1:*", false)));

			// A mailbox.cfg in the legacy formatter layout, one .eml file a message, keeps its flags.
			string legacy = Path.Combine(dir, "Legacy");
			Directory.CreateDirectory(legacy);
			DateTime day = new DateTime(2024, 3, 7, 9, 0, 0);
			// The first value, 7, comes back as UidValidityValue. Each of the two messages is
			// written as its uid, text length, date and flags, matching the message_7_uid.eml
			// files below.
			using (FileStream fs = File.Create(Path.Combine(legacy, "mailbox.cfg")))
				foreach (object v in new object[] { 7u, 2u, false, 0L, 2, 1u, Text(1).Length, day, new MessageFlags(),
					2u, Text(2).Length, day, new MessageFlags(false, false, true, false, false, false) })
					new BinaryFormatter().Serialize(fs, v);
			File.WriteAllText(Path.Combine(legacy, "message_7_1.eml"), Text(1));
			File.WriteAllText(Path.Combine(legacy, "message_7_2.eml"), Text(2));
			// The first open reads the old layout; opening again checks the result still has the
			// uid validity, both messages, their flags and text.
			new Mailbox(legacy, "Legacy");
			Mailbox converted = new Mailbox(legacy, "Legacy");
			Assert.Equal(7u, converted.UidValidityValue);
			Assert.Equal(new uint[] { 1, 2 }, Uids(converted.GetMessageSet("1:*", false)));
			Assert.False(converted.GetMessage(1).Flags.isSeen);
			Assert.True(converted.GetMessage(2).Flags.isFlagged);
			Assert.Equal(Text(2), TextOf(converted.GetMessage(2)));
		}

		[Fact]
		public void Mailbox_MessageSetsSizesAndRebuild()
		{
			Mailbox mb;
			Mailbox.Create(dir, "Inbox", out mb);
			for (uint uid = 1; uid <= 3; uid++)
			{
				string text = Text(uid);
				mb.AddMessage(ref text, new MessageFlags());
			}
			// "*" alone is the last message; overlapping ranges give each message once.
			Assert.Equal(new uint[] { 3 }, Uids(mb.GetMessageSet("*", false)));
			Assert.Equal(new uint[] { 1, 2, 3 }, Uids(mb.GetMessageSet("1:2,2:3", false)));
			// A range may be given high to low, "*" is the highest wherever it stands, and a range
			// without messages adds nothing.
			Assert.Equal(new uint[] { 1, 2, 3 }, Uids(mb.GetMessageSet("3:1", false)));
			Assert.Equal(new uint[] { 1, 2, 3 }, Uids(mb.GetMessageSet("3:1", true)));
			Assert.Equal(new uint[] { 2, 3 }, Uids(mb.GetMessageSet("*:2", false)));
			Assert.Equal(new uint[] { 1 }, Uids(mb.GetMessageSet("1,99", true)));

			// A replaced header counts the bytes stored, not the size the caller gives.
			string src = Path.Combine(dir, "in.eml");
			File.WriteAllText(src, "Subject: old\r\nX-Long: " + new string('y', 100) + "\r\n\r\nbody\r\n");
			string header = "Subject: new";
			long before = mb.Size;
			// The header argument replaces the file's whole header, dropping the long X-Long line;
			// "Subject: new\r\n\r\nbody\r\n" is 22 characters, and that is what the size grows by,
			// not 9999.
			Assert.True(mb.AddMessage(src, new MessageFlags(), 9999, ref header));
			File.Delete(src);
			Assert.Equal(before + "Subject: new\r\n\r\nbody\r\n".Length, mb.Size);

			// Without mailbox.cfg the folder is rebuilt from its .grp files, size included.
			File.Delete(Path.Combine(dir, "mailbox.cfg"));
			Mailbox rebuilt = new Mailbox(dir, "Inbox");
			// Four messages: three from the loop plus the one added from the file.
			Assert.Equal(4, rebuilt.MessageArr.Count);
			Assert.Equal(mb.Size, rebuilt.Size);
		}

		[Fact]
		public void MailboxManager_CreatesRenamesSubscribesAndDeletesFolders()
		{
			string info;
			// The user name has a capital letter here and is lowercase below, yet the later
			// managers see the same folders and subscriptions.
			MailboxManager mm = new MailboxManager("Ann@a.test", dir);
			Assert.True(mm.CreateMailbox("Work"));
			Assert.True(mm.CreateMailbox("Work/Old"));
			Assert.True(mm.CreateMailbox("Workshop"));
			// A name differing only by case from an existing folder is refused.
			Assert.False(mm.CreateMailbox("work"));
			string text = Text(7);
			mm.AddMessage(ref text, "Work/Old", false);
			Assert.True(mm.Unsubscribe("Workshop", out info));

			mm = new MailboxManager("ann@a.test", dir);
			Assert.DoesNotContain("Workshop", mm.SubscribedList.ToArray());
			Assert.True(mm.RenameMailbox("Work", "Play", out info));
			Assert.Equal("", info);
			Assert.True(mm.Subscribe("Play", out info));
			// Renaming onto an existing folder fails and reports the reason in info.
			Assert.False(mm.RenameMailbox("Workshop", "Play", out info));
			Assert.Equal("mailbox already exists", info);

			mm = new MailboxManager("ann@a.test", dir);
			// Renaming Work also moved its child; names come back with a backslash separator
			// although they were given with a slash, and Inbox exists without being created.
			Assert.Equal(new string[] { "Inbox", "Play", "Play\\Old", "Workshop" }, Names(mm));
			Assert.Contains("Play", mm.SubscribedList.ToArray());
			Mailbox old = mm.GetMailbox("Play/Old");
			Assert.Equal(1, old.MessageArr.Count);
			Assert.Equal(Text(7), TextOf((MailMessage)old.MessageArr[0]));

			// Deleting Inbox is refused.
			Assert.False(mm.DeleteMailbox("Inbox", out info));
			Assert.True(mm.DeleteMailbox("Workshop", out info));
			Assert.Equal(new string[] { "Inbox", "Play", "Play\\Old" }, Names(new MailboxManager("ann@a.test", dir)));
			// A folder created again after its deletion is selectable.
			Assert.True(mm.CreateMailbox("Workshop"));
			Assert.False(new MailboxManager("ann@a.test", dir).GetMailbox("Workshop").NoSelect);
		}

		static string[] Names(MailboxManager mm)
		{
			ArrayList names = new ArrayList();
			foreach (MailboxInfo info in mm.MailboxNames)
				names.Add(info.name);
			// Ordinal sorting keeps the compared order the same on every culture.
			names.Sort(StringComparer.Ordinal);
			return (string[])names.ToArray(typeof(string));
		}
	}
}
