/*
 * Runs IMAP FETCH and SEARCH handling against a real on-disk Mailbox filled by a shared fixture,
 * checking the exact reply text and match lists. ImapFolder appends four messages with fixed flags
 * and internal dates to a fresh temp directory and deletes it on dispose. xUnit shares one fixture
 * instance across all tests of a class, so tests must leave those four messages unchanged and
 * create any extra mailbox under its root. FetchTests feeds each parsed fetch item to an
 * ImapMessageWrapper whose callback collects bytes. SearchTests runs MailboxAnalyzer.DoSearch on a
 * parsed argument line and turns the matched MessageIDs into sequence positions.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using EvbeDex.ZallaLio.MailStore;
using Xunit;

namespace Tests.Imap
{
	/// <summary>
	/// A mail folder of four messages with known flags, dates and sizes; 2 and 4 are multipart.
	/// </summary>
	public class ImapFolder : IDisposable
	{
		const string Plain = "From: Ann Lee <ann@example.test>\r\nTo: bob@example.test\r\nSubject: Lunch plans\r\n" +
			"Date: Thu, 07 Mar 2024 09:05:00 +0000\r\nMessage-ID: <m1@example.test>\r\nIn-Reply-To: <m0@example.test>\r\n\r\n" +
			"Shall we meet at the caf\u00e9?\r\nAnn\r\n";
		const string Report = "From: bob@example.test\r\nTo: ann@example.test\r\nSubject: Report\r\n" +
			"Date: Sun, 10 Mar 2024 12:00:00 +0000\r\nContent-Type: multipart/mixed; boundary=\"XX\"\r\n\r\n" +
			"--XX\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nSee the report.\r\n" +
			"--XX\r\nContent-Type: application/pdf; name=\"r.pdf\"\r\nContent-Disposition: attachment; filename=\"r.pdf\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n\r\nJVBERi0xLjQK\r\n--XX--\r\n";
		const string Short = "From: carl@example.test\r\nTo: ann@example.test\r\nSubject: Hi\r\nDate: Tue, 12 Mar 2024 08:00:00 +0000\r\n\r\nHi\r\n";
		const string Forward = "From: dora@example.test\r\nTo: ann@example.test\r\nSubject: Fwd: Minutes\r\nX-Priority: 1\r\n" +
			"Date: Fri, 15 Mar 2024 17:30:00 +0000\r\nContent-Type: multipart/mixed; boundary=\"YY\"\r\n\r\n" +
			"--YY\r\n\r\nSee below.\r\n--YY\r\nContent-Type: message/rfc822\r\n\r\nSubject: Minutes\r\n\r\nThe minutes follow.\r\n--YY--\r\n";

		/// <summary>
		/// Each fixture instance gets its own directory, so test classes running in parallel never
		/// share files.
		/// </summary>
		public string Root = Path.Combine(Path.GetTempPath(), "imap-" + Guid.NewGuid().ToString("N"));
		public Mailbox Box;

		public ImapFolder()
		{
			this.Box = new Mailbox(this.Root, "INBOX");
			// Flags and dates differ per message, so results identify exact messages: 1 is the
			// only seen message, 3 the only deleted one, and 1 the only one before 8 March.
			this.Box.AppendMessage("\\Seen", new DateTime(2024, 3, 7, 9, 5, 0), Plain);
			this.Box.AppendMessage("\\Flagged", new DateTime(2024, 3, 10, 12, 0, 0), Report);
			this.Box.AppendMessage("\\Deleted \\Answered", new DateTime(2024, 3, 12, 8, 0, 0), Short);
			this.Box.AppendMessage("", new DateTime(2024, 3, 15, 17, 30, 0), Forward);
		}

		public void Dispose()
		{
			// Cleanup errors are ignored so a leftover locked file does not fail the run.
			try { Directory.Delete(this.Root, true); } catch { }
		}
	}

	public class FetchTests : IClassFixture<ImapFolder>
	{
		ImapFolder folder;

		public FetchTests(ImapFolder folder)
		{
			this.folder = folder;
		}

		/// <summary>
		/// Runs each FETCH item of the request over the message and returns what the wrapper sent.
		/// </summary>
		static byte[] FetchBytes(MailMessage message, string items)
		{
			MemoryStream sent = new MemoryStream();
			ImapMessageWrapper wrapper = new ImapMessageWrapper(message, delegate(byte[] b) { sent.Write(b, 0, b.Length); });
			foreach (string item in ImapParser.ParseFetchItems(items))
			{
				// One space separates items, added only once something has been written, so the
				// first item has no leading space.
				if (sent.Length > 0)
					sent.WriteByte((byte)' ');
				wrapper.GetPart(item);
			}
			return sent.ToArray();
		}

		string Fetch(int n, string items)
		{
			return Encoding.UTF8.GetString(FetchBytes(this.folder.Box.GetMessage(n), items));
		}

		[Fact]
		public void Fetch_FlagsSizeEnvelopeBodyStructureAndHeaderFields()
		{
			// BODY.PEEK replies as BODY[...] with the field name upper-cased. {19} counts
			// "Subject: Report" plus two CRLFs. Part sizes stop before the CRLF preceding the next
			// boundary, so "See the report." is 15. BODY repeats BODYSTRUCTURE without the
			// extension fields.
			Assert.Equal("FLAGS (\\FLAGGED) UID 2 RFC822.SIZE 380 " +
				"ENVELOPE (\"Sun, 10 Mar 2024 12:00:00 +0000\" \"Report\" ((NIL NIL \"bob\" \"example.test\")) ((NIL NIL \"bob\" \"example.test\")) ((NIL NIL \"bob\" \"example.test\")) " +
				"((NIL NIL \"ann\" \"example.test\")) NIL NIL NIL NIL) " +
				"BODYSTRUCTURE ((\"text\" \"plain\" (\"charset\" \"us-ascii\") NIL NIL \"7bit\" 15 1 NIL NIL NIL)" +
				"(\"application\" \"pdf\" (\"name\" \"r.pdf\") NIL NIL \"base64\" 12 NIL NIL NIL) \"mixed\" (\"boundary\" \"XX\") NIL NIL) " +
				"BODY ((\"text\" \"plain\" (\"charset\" \"us-ascii\") NIL NIL \"7bit\" 15 1)(\"application\" \"pdf\" (\"name\" \"r.pdf\") NIL NIL \"base64\" 12) \"mixed\") " +
				"BODY[HEADER.FIELDS (SUBJECT)] {19}\r\nSubject: Report\r\n\r\n",
				Fetch(2, "(FLAGS UID RFC822.SIZE ENVELOPE BODYSTRUCTURE BODY BODY.PEEK[HEADER.FIELDS (Subject)])"));
		}

		[Fact]
		public void Envelope_InReplyTo_PaddedInternalDate()
		{
			string reply = Fetch(1, "(INTERNALDATE ENVELOPE)");
			Assert.StartsWith("INTERNALDATE \"07-Mar-2024 09:05:00 ", reply);
			Assert.EndsWith(" NIL NIL \"<m0@example.test>\" \"<m1@example.test>\")", reply);
			// A list's end is found past a quoted subject holding a lone parenthesis.
			Assert.Equal(16, ImapHelper.GetParenthesizedListEndIndex("(\"Re: a :-)\" NIL)", 0));
		}

		[Fact]
		public void Sections_PartialRange_Rfc822Text_PartHeaderAndText()
		{
			// Partial fetch of "From: Ann ..." starts at byte 6 and returns 3 bytes, "Ann"; only
			// the origin <6> is echoed. In the body, <9.4> gives "meet".
			Assert.Equal("BODY[HEADER]<6> {3}\r\nAnn", Fetch(1, "BODY.PEEK[HEADER]<6.3>"));
			Assert.Equal("BODY[TEXT]<9> {4}\r\nmeet", Fetch(1, "BODY.PEEK[TEXT]<9.4>"));
			// 33 characters but 34 bytes, since é takes two bytes in UTF-8; literal lengths count
			// bytes.
			Assert.Equal("RFC822.TEXT {34}\r\nShall we meet at the caf\u00e9?\r\nAnn\r\n", Fetch(1, "RFC822.TEXT"));
			// 20 is "Subject: Minutes" (16) plus two CRLFs, and 19 is "The minutes follow.";
			// BODY[2] below is both together, 39.
			Assert.Equal("BODY[2.HEADER] {20}\r\nSubject: Minutes\r\n\r\n BODY[2.TEXT] {19}\r\nThe minutes follow.",
				Fetch(4, "(BODY.PEEK[2.HEADER] BODY.PEEK[2.TEXT])"));
			// The last part, a message, ends before its parent's closing boundary.
			Assert.Equal("BODY[2] {39}\r\nSubject: Minutes\r\n\r\nThe minutes follow.", Fetch(4, "BODY.PEEK[2]"));
		}

		[Fact]
		public void NewMessage_RecentShownOnce_BodyLiteralCountsBytes()
		{
			// A recent message delivered from a file, with a two-byte character in its body
			string path = Path.Combine(this.folder.Root, "new.eml"), header = "";
			File.WriteAllText(path, "Subject: Caf\u00e9\r\n\r\nCaf\u00e9\r\n");
			Mailbox box = new Mailbox(Path.Combine(this.folder.Root, "New"), "New");
			Assert.True(box.AddMessage(path, new MessageFlags(false, false, false, false, false, true), 0, ref header));

			// The file is 25 bytes: "Subject: Café" (14 bytes) plus CRLF, then CRLF, then "Café"
			// (5 bytes) plus CRLF. The 44-byte prefix is checked as ASCII, and the 25 body bytes
			// follow it.
			byte[] reply = FetchBytes(box.GetMessage(1), "(FLAGS RFC822.SIZE BODY.PEEK[])");
			Assert.Equal("FLAGS (\\RECENT) RFC822.SIZE 25 BODY[] {25}\r\n", Encoding.ASCII.GetString(reply, 0, 44));
			Assert.Equal(44 + 25, reply.Length);
			// The flags passed mark the message recent; a second FLAGS fetch no longer shows
			// \Recent.
			Assert.Equal("FLAGS ()", Encoding.ASCII.GetString(FetchBytes(box.GetMessage(1), "FLAGS")));

			// The same message appended as text counts its stored bytes too
			box.AppendMessage("", DateTime.Now, File.ReadAllText(path));
			// The text has 23 characters but is stored as 25 bytes, and the size counts bytes.
			Assert.Equal("RFC822.SIZE 25", Encoding.ASCII.GetString(FetchBytes(box.GetMessage(2), "RFC822.SIZE")));
		}
	}

	public class SearchTests : IClassFixture<ImapFolder>
	{
		ImapFolder folder;

		public SearchTests(ImapFolder folder)
		{
			this.folder = folder;
		}

		/// <summary>
		/// Returns the matched sequence numbers joined by commas, or the rejection.
		/// </summary>
		string Search(string args)
		{
			ArrayList matched;
			string rejection;
			if (!new MailboxAnalyzer().DoSearch(this.folder.Box, ImapParser.ParseArgumentLine(args), out matched, out rejection))
				return rejection;
			string[] positions = new string[matched.Count];
			for (int i = 0; i < matched.Count; i++)
				positions[i] = ((MessageID)matched[i]).Position.ToString();
			return string.Join(",", positions);
		}

		[Fact]
		public void Search_MixesSetFlagSizeDateAndHeaderKeys()
		{
			// 1:4 minus deleted 3; SINCE 8-Mar-2024 drops 1, and TO ann keeps 2 and 4, both larger
			// than 100.
			Assert.Equal("2,4", Search("1:4 UNDELETED LARGER 100 SINCE 8-Mar-2024 TO ann"));
		}

		[Fact]
		public void Sets_Star_Sizes_Header_Not()
		{
			Assert.Equal("1,2", Search("1:2"));
			Assert.Equal("4", Search("*"));
			// "*" is the last message, and a range with reversed ends still covers 3 and 4.
			Assert.Equal("3,4", Search("*:3"));
			Assert.Equal("4", Search("UID *"));
			Assert.Equal("1,2", Search("UNKEYWORD $Junk 1:2"));

			int size = this.folder.Box.GetMessage(3).Size;
			// SMALLER and LARGER are strict: the exact size matches neither, while size+1 and
			// size-1 bracket it.
			Assert.Equal("", Search("SMALLER " + size + " 3"));
			Assert.Equal("", Search("LARGER " + size + " 3"));
			Assert.Equal("3", Search("SMALLER " + (size + 1) + " LARGER " + (size - 1) + " 3"));

			Assert.Equal("4", Search("HEADER X-Priority 1"));
			// HEADER needs both a field name and a value; a missing value is rejected.
			Assert.Equal("invalid arguments", Search("HEADER X-Priority"));

			Assert.Equal("1,3,4", Search("NOT FROM bob"));
			// Each NOT negates only the key after it: NOT SEEN drops 1 and NOT DELETED drops 3.
			Assert.Equal("2,4", Search("NOT SEEN NOT DELETED"));
			Assert.Equal("invalid arguments", Search("NOT NEW"));
			Assert.Equal("invalid arguments", Search("NOT 1:2 SEEN"));
		}
	}
}
