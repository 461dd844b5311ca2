/*
 * Tests the mail filtering and storage helpers, each in a fresh temporary folder that Dispose
 * deletes. Message builds a small CRLF message and Store writes messages into a GroupFile so
 * MimeReader can parse them; the other tests check round trips through XML or files, and one uses
 * a second thread to test locking.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using EvbeDex.ZallaLio.GroupFileAccess;
using EvbeDex.ZallaLio.MailStore;
using Xunit;

namespace Tests.Filters
{
	public class FilterTests : IDisposable
	{
		string dir = Path.Combine(Path.GetTempPath(), "filters-" + Guid.NewGuid().ToString("N"));

		public FilterTests() { Directory.CreateDirectory(this.dir); }

		public void Dispose() { Directory.Delete(this.dir, true); }

		static string Message(string sender, string subject, string body)
		{
			return "Return-Path: <" + sender + ">\r\nReceived: from mx ([10.0.0.9]) by mail.example.test\r\n" +
				"From: " + sender + "\r\nTo: bob@example.test\r\nSubject: " + subject +
				"\r\nDate: Mon, 14 Dec 2026 06:00:00 +0000\r\n\r\n" + body + "\r\n";
		}

		/// <summary>Stores the messages in a group file and returns their readers.</summary>
		MimeReader[] Store(params string[] messages)
		{
			GroupFile gf = new GroupFile(this.dir, DateTime.Today);
			MimeReader[] readers = new MimeReader[messages.Length];
			for (int i = 0; i < messages.Length; i++)
			{
				string path = Path.Combine(this.dir, i + ".eml");
				File.WriteAllText(path, messages[i]);
				gf.Add(path, (uint)(i + 1), true);
				readers[i] = new MimeReader(gf, (uint)(i + 1), -1);
			}
			return readers;
		}

		[Fact]
		public void KillList_BlocksByRule_AndTemporarilyAfterSetNumberOfReports()
		{
			KillListManager klm = new KillListManager();
			// One rule gives its comparison as a string, one as the enum; matching ignores case
			// and surrounding spaces, and BeginsWith tests the whole address.
			klm.Add(new KillListItem("@spam.test", "EndsWith"));
			klm.Add(new KillListItem("Bulk", KillListComparisonType.BeginsWith));
			Assert.True(klm.IsBlocked(" Joe@SPAM.test "));
			Assert.True(klm.IsBlocked("bulk-mail@example.test"));
			Assert.False(klm.IsBlocked("ann@example.test"));

			klm.ReportBadSender("bad@example.test");
			Assert.False(klm.IsBlocked("bad@example.test"));
			// The report before SetTempBlocking does not count toward the limit of 3: the sender
			// is blocked only on the fourth report in all, the third since the call.
			klm.SetTempBlocking(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(30), 3);
			klm.ReportBadSender("bad@example.test");
			klm.ReportBadSender("bad@example.test");
			Assert.False(klm.IsBlocked("bad@example.test"));
			klm.ReportBadSender("bad@example.test");
			Assert.True(klm.IsBlocked("bad@example.test"));
			Assert.Equal(new object[] { "bad@example.test" }, klm.TemporaryBlockList.ToArray());

			klm.RemoveTemporarySenderBlock("bad@example.test");
			Assert.False(klm.IsBlocked("bad@example.test"));
		}

		[Fact]
		public void ContentFilter_SenderRuleMatchesWithoutRegardToCase_FirstMatchWins()
		{
			MimeReader message = Store(Message("Bad@Spam.Test", "Offer", "Cheap pills"))[0];
			ContentFilter other = new ContentFilter("ann@example.test", 0, "Sender", "Equals", "MoveToFolder", "Junk");
			ContentFilter sender = new ContentFilter("bad@spam.test", 0, "Sender", "Equals", "DeleteMessage", "");
			ContentFilter body = new ContentFilter("pills", 0, "BodyText", "Contains", "ForwardMessage", "x@example.test");

			Assert.Equal(ContentFilterActionType.None, ContentFilter.GetContentFilterAction(message, new ContentFilter[] { other }, 0).type);
			// Sender and body rules both match and DeleteMessage wins, so the first match in array
			// order decides; it also sets bypassInbox.
			ContentFilterAction action = ContentFilter.GetContentFilterAction(message, new ContentFilter[] { other, sender, body }, 0);
			Assert.Equal(ContentFilterActionType.DeleteMessage, action.type);
			Assert.True(action.bypassInbox);
			Assert.Equal(ContentFilterActionType.ForwardMessage, ContentFilter.GetContentFilterAction(message, new ContentFilter[] { other, body }, 0).type);
			ContentFilter ip = new ContentFilter("10.0.0.", 0, "SendingServerIP", "BeginsWith", "BounceMessageToSender", "");
			Assert.Equal(ContentFilterActionType.BounceMessageToSender, ContentFilter.GetContentFilterAction(message, new ContentFilter[] { ip }, 0).type);
		}

		[Fact]
		public void ContentFilterGroups_SaveAndLoadXml_KeepFiltersAndActions()
		{
			ContentFilterGroup group = new ContentFilterGroup(4, "No offers");
			group.matchType = ContentFilterGroupMatchType.Or;
			// The loaded enums WordsInSubject and DoesntContain show the string names were parsed,
			// the lower-case "doesntcontain" without regard to case.
			group.filters = new ContentFilter2[] { new ContentFilter2(new string[] { "offer", "deal" }, "WordsInSubject", "doesntcontain") };
			group.actions = new ContentFilterAction2[] { new ContentFilterAction2(true, "MoveToFolder", "Junk"), new ContentFilterAction2(false, ContentFilterActionType2.PrefixSubject, "[x]") };

			StringWriter text = new StringWriter();
			ContentFilterGroup.SaveGroupsToXml(new XmlTextWriter(text), new ContentFilterGroup[] { group });
			XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
			reader.MoveToContent();
			ContentFilterGroup loaded = ContentFilterGroup.LoadGroupsFromXml(reader)[0];

			Assert.Equal(4, loaded.id);
			Assert.Equal("No offers", loaded.title);
			Assert.Equal(ContentFilterGroupMatchType.Or, loaded.matchType);
			Assert.Equal(ContentFilterFieldType2.WordsInSubject, loaded.filters[0].field);
			Assert.Equal(ContentFilterType2.DoesntContain, loaded.filters[0].type);
			Assert.Equal(new string[] { "offer", "deal" }, loaded.filters[0].searchArguments);
			Assert.Equal(2, loaded.actions.Length);
			Assert.Equal(ContentFilterActionType2.MoveToFolder, loaded.actions[0].type);
			Assert.Equal("Junk", loaded.actions[0].argument);
			Assert.True(loaded.actions[0].bypassInbox);
			Assert.False(loaded.actions[1].bypassInbox);
		}

		[Fact]
		public void DigestBuilder_WritesThreeMessagesThatParseBackIntoParts()
		{
			DigestBuilder digest = new DigestBuilder(false);
			foreach (MimeReader message in Store(Message("a@example.test", "One", "first"), Message("b@example.test", "Two", "second"), Message("c@example.test", "Three", "third")))
				digest.AddMessage(message);
			string path = Path.Combine(this.dir, "digest.eml");
			// The header given to Write becomes the digest's own: its Subject is read back, and
			// the first byte 'F' shows nothing precedes it.
			digest.Write(path, new RFC2822Header("From: list@example.test\r\nSubject: Digest\r\n\r\n"));

			GroupFile gf = new GroupFile(this.dir, DateTime.Today.AddDays(-1));
			gf.Add(path, 1, true);
			MimeReader parsed = new MimeReader(gf, 1, -1);
			Assert.Equal("Digest", parsed.Header["subject"]);
			Assert.Equal((byte)'F', File.ReadAllBytes(path)[0]);
			Assert.Equal("mixed", parsed.MainPart.Header.ContentSubtype);
			// Each message gives a From/Date/Subject part and the message itself; nothing follows
			// the closing boundary.
			Assert.Equal(6, parsed.MainPart.Parts.Count);
			// Parts 0–1, 2–3 and 4–5 belong to the first, second and third message, so Parts[3]
			// and Parts[5] come from Two and Three.
			Assert.Contains("Subject: Two", parsed.MainPart.Parts[3].Header.Text);
			Assert.Contains("third", parsed.ExtractPart(parsed.MainPart.Parts[5]));
			string text = File.ReadAllText(path);
			// The text must end with the closing boundary's "--" and CRLF, and removing every CRLF
			// must leave no bare LF.
			Assert.Contains("charset=iso-8859-1;", text);
			Assert.EndsWith("--\r\n", text);
			Assert.DoesNotContain("\n", text.Replace("\r\n", ""));
		}

		[Fact]
		public void MessageCloner_PrependsTextToTheBody_WithTheHeaderKeptOrEdited()
		{
			string source = Path.Combine(this.dir, "source.eml");
			// A Latin-1 body: its 0xE9 byte must come through unchanged, and nothing may precede the header.
			System.Text.Encoding latin1 = System.Text.Encoding.GetEncoding(28591);
			File.WriteAllBytes(source, latin1.GetBytes("From: a@example.test\r\nSubject: Hello\r\n\r\nbody line caf\u00e9\r\n"));
			string copy = Path.Combine(this.dir, "copy.eml");

			MessageCloner cloner = new MessageCloner(source);
			// Each adds its text as one CRLF-ended line at the start or end of the body; the
			// header stays as it was and é stays the single byte 0xE9.
			cloner.PrependBodyText("NOTE");
			cloner.AppendBodyText("END");
			cloner.Write(copy);
			Assert.Equal(latin1.GetBytes("From: a@example.test\r\nSubject: Hello\r\n\r\nNOTE\r\nbody line caf\u00e9\r\nEND\r\n"), File.ReadAllBytes(copy));

			// Writing again to the same path replaces the file, with NOTE and END still once each,
			// so the added text is not applied twice.
			cloner.header["Subject"] = "Changed";
			cloner.Write(copy);
			Assert.Equal("From: a@example.test\r\nSubject: Changed\r\n\r\nNOTE\r\nbody line caf\u00e9\r\nEND\r\n", File.ReadAllText(copy, latin1));
		}

		[Fact]
		public void BlackListWhitelistAndDomainForwarding_MatchNormalisedEntries()
		{
			BlackList black = new BlackList(new string[] { " Bad.Test " });
			Assert.True(black.IsBlackListed("bad.test"));
			Assert.False(black.IsBlackListed("good.test"));

			EmailWhitelist white = new EmailWhitelist();
			white.SetList(new string[] { "Ann@Example.test", "friends.test", " " });
			Assert.True(white.IsWhitelisted(" ann@example.TEST"));
			Assert.True(white.IsWhitelisted("joe@friends.test"));
			Assert.False(white.IsWhitelisted("joe@example.test"));

			DomainForwarding forwarding = new DomainForwarding();
			forwarding.AddBlock("relay@example.test", new string[] { "A.test", "b.test" });
			forwarding.AddBlock("other@example.test", new string[] { "c.test" });
			// DeleteBlock(0) drops the A.test and b.test block, as the failed lookup of a.test
			// after loading shows.
			forwarding.DeleteBlock(0);
			string xml = Path.Combine(this.dir, "forwarding.xml");
			DomainForwardingXml.Save(xml, forwarding);
			DomainForwarding loaded = DomainForwardingXml.Load(xml);
			string target;
			Assert.True(loaded.GetTargetAddress(" C.test", out target));
			Assert.Equal("other@example.test", target);
			Assert.False(loaded.GetTargetAddress("a.test", out target));
			loaded.AddBlock("new@example.test", new string[] { "d.test" });
			Assert.Equal(2, loaded.blocks[1].id);

			// Adds and deletes from two threads at once lose no block.
			DomainForwarding shared = new DomainForwarding();
			Thread other = new Thread(delegate() { for (int i = 0; i < 2000; i++) shared.AddBlock("a@example.test", new string[] { "a.test" }); });
			other.Start();
			for (int i = 0; i < 2000; i++)
			{
				shared.AddBlock("b@example.test", new string[] { "b.test" });
				shared.DeleteBlock(-1);
			}
			other.Join();
			// Each loop adds 2000 blocks and DeleteBlock(-1) removes none, so 4000 must remain; an
			// update lost between the threads would leave fewer.
			Assert.Equal(4000, shared.blocks.Length);

			// A load waiting on a save still finds the old file; a file cut short is an error.
			object sfLock = typeof(DomainForwardingXml).GetField("sfLockObj", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Thread save = new Thread(delegate() { DomainForwardingXml.Save(xml, loaded); });
			lock (sfLock)
			{
				save.Start();
				while (save.ThreadState != ThreadState.WaitSleepJoin)
					Thread.Sleep(10);
				Assert.True(File.Exists(xml));
			}
			save.Join();
			File.WriteAllText(xml, File.ReadAllText(xml).Replace("</DomainForwardingDataSet>", ""));
			// Without the closing root tag the XML is malformed, and Load must throw XmlException.
			Assert.ThrowsAny<XmlException>(() => DomainForwardingXml.Load(xml));
			Assert.Empty(DomainForwardingXml.Load(Path.Combine(this.dir, "none.xml")).blocks);
		}

		[Fact]
		public void LogAutoCleanAndWmi_WriteReadAndAnswer()
		{
			Log log = new Log(Path.Combine(this.dir, "logs/mail.log"), (int)LogLevels.Normal);
			log.Add("kept", LogLevels.Exception);
			log.Add("dropped", LogLevels.Detailed);
			log.Flush();
			// The file is named by today's date as yyyy.MM.dd, a dash and the given name, in a
			// logs folder the log created itself.
			string logText = File.ReadAllText(Path.Combine(this.dir, "logs/" + DateTime.Now.ToString("yyyy.MM.dd") + "-mail.log"));
			Assert.Matches(@"^\d\d:\d\d:\d\d kept\r\n$", logText);

			StringWriter text = new StringWriter();
			// 20 and 8 are megabytes: loading gives 20 × 1024 × 1024 = 20971520 threshold bytes
			// and 8388608 goal bytes.
			new AutoCleanSetting("Junk E-Mail", true, 20, 8).SaveToXml(new XmlTextWriter(text), "AutoClean");
			XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
			AutoCleanSetting setting = AutoCleanSetting.LoadFromXml(reader, "AutoClean");
			Assert.Equal("Junk E-Mail", setting.FolderName);
			Assert.True(setting.Enabled);
			Assert.Equal(20 * 1024 * 1024, setting.ProcessThresholdBytes);
			Assert.Equal(8 * 1024 * 1024, setting.ProcessGoalBytes);

			// Mono has no WMI, so the lookup gives an empty list rather than failing.
			Assert.NotNull(WMI.GetDns());
		}

		[Fact]
		public void AutoResponder_EncodesA7bitSubject()
		{
			AutoResponder responder = new AutoResponder();
			responder.subject = "Out of office";
			Assert.Equal("Out of office", responder.Get7bitSubject());
			responder.subject = "Café = 5€? a_b";
			// RFC 2047 Q encoding of UTF-8: é becomes =C3=A9 and € =E2=82=AC, '=', '?' and '_'
			// become =3D, =3F and =5F, and each space becomes '_'.
			Assert.Equal("=?UTF-8?Q?Caf=C3=A9_=3D_5=E2=82=AC=3F_a=5Fb?=", responder.Get7bitSubject());
		}
	}
}
