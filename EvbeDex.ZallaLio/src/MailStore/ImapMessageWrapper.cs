/*
 * Answers IMAP FETCH data items for one stored message by writing each reply as bytes to the
 * delegate given at construction. GetPart removes any .PEEK and matches the item name without
 * regard to case. It formats simple items itself and passes BODY[...] sections to GetComplexPart,
 * which reads the section from ImapParser.ParseBodySection and, for numbered parts, walks the MIME
 * tree in ExtractSubSection. Content goes out as a literal: a "{n}\r\n" line giving the byte
 * count, then the bytes, either streamed from the message by offset or cut from header text by
 * FeedSection. Fetching message text or any BODY[...] section without .PEEK sets the seen flag,
 * and every GetPart call clears the recent flag.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	public class ImapMessageWrapper
	{
		/// <summary>
		/// Built once and cached, with the server's zone offset at the message's date.
		/// </summary>
		private string InternalDateStr
		{
			get
			{
				// An empty string means the value has not been built yet, so the offset lookup and
				// formatting run at most once per wrapper.
				if (internalDateStr == "")
				{
					TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(message.InternalDate);
					// Example: an offset of -3:30 formats as "-0330"; a positive offset such as
					// 2:00 gives "0200" and gets a leading "+".
					string utcStr = string.Format("{0:d2}{1:d2}", utcOffset.Hours, Math.Abs(utcOffset.Minutes));
		
					if (!utcStr.StartsWith("-"))
						utcStr = "+" + utcStr;

					DateTime internalDate = message.InternalDate;

					// The month comes from GetEnglishMonth and the colons are escaped, so the
					// result does not change with the current culture's month names or time
					// separator; for example, day 5 of month 3 gives a string starting "05-Mar-",
					// then the year, the 24-hour time and the zone.
					internalDateStr = string.Format("{0:d2}-{1}-{2} {3} {4}",
						internalDate.Day, GetEnglishMonth(internalDate), internalDate.Year, 
						internalDate.ToString("HH\\:mm\\:ss"), utcStr);
				}

				return internalDateStr;
			}
		}

		/// <summary>
		/// The sink for every reply this wrapper writes; GetPart and its helpers all send through
		/// it.
		/// </summary>
		private MessageByteFeederDelegate byteFeeder	= null;
		private MailMessage message						= null;
		/// <summary>
		/// Cache behind InternalDateStr, shared by the INTERNALDATE item and the envelope's date
		/// fallback.
		/// </summary>
		private string internalDateStr					= "";

		public ImapMessageWrapper(MailMessage message, MessageByteFeederDelegate byteFeeder)
		{
			this.message = message;
			this.byteFeeder = byteFeeder;
		}

		/// <summary>
		/// Forwards to the stored delegate, so that a MessageByteFeederDelegate built over this
		/// method can be handed to FeedMessage and FeedMessagePart.
		/// </summary>
		public void ByteFeeder(byte[] bytes)
		{
			byteFeeder(bytes);
		}

		public void GetPart(string partItem)
		{
			string resp;
			bool peekMode		= false;
			int peekStartPos	= 0;

			// RFC822.PEEK is rewritten to the BODY form so the .PEEK handling below turns it into
			// a peek fetch of the whole message.
			if (partItem.ToUpper() == "RFC822.PEEK")
				partItem = "BODY.PEEK[]";

			// The search runs on an upper-cased copy, but the cut is applied to the original, so
			// "body.peek[header]" becomes "body[header]" with peekMode set; 5 is the length of
			// ".PEEK".
			peekStartPos = partItem.ToUpper().IndexOf(".PEEK");

			if (peekStartPos != -1)
			{
				peekMode = true;
				partItem = partItem.Substring(0, peekStartPos) + partItem.Substring(peekStartPos + 5);
			}

			// The client's spelling is kept so literal replies echo the item in the case it was
			// sent, while the switch matches on the upper-cased form.
			string originalItem = partItem;
			string partValue = "";
			partItem = partItem.Trim().ToUpper();

			switch (partItem)
			{
				// returns the body structure 
				case "BODY":
					partValue = string.Format("BODY {0}", GetBody(message.MainPart));
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;
					
					// returns the message text
				case "BODY[]":
					// The count in braces is the message size, and FeedMessage then streams the
					// whole message, so the client reads exactly that many bytes after the CRLF.
					resp = string.Format("{0} {{{1}}}\r\n", originalItem, message.Size);
					byteFeeder(Encoding.Default.GetBytes(resp));
					message.FeedMessage(new MessageByteFeederDelegate(ByteFeeder));

					if (!peekMode)
						message.Flags.isSeen = true;

					break;
					
					// only returns the body structure
				case "BODYSTRUCTURE":
					partValue = string.Format("BODYSTRUCTURE {0}", GetBodyStructure(message.MainPart));
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;

					// returns list of envelope fields
				case "ENVELOPE":
					GetEnvelope(message.Header, out partValue);
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;

					// returns the message text, header, and flags with implied seen
				case "RFC822":
					if (peekMode)
						originalItem = "BODY[]";

					resp = string.Format("{0} {{{1}}}\r\n", originalItem, message.Size);
					byteFeeder(Encoding.Default.GetBytes(resp));
					message.FeedMessage(new MessageByteFeederDelegate(ByteFeeder));

					if (!peekMode)
						message.Flags.isSeen = true;

					break;

					// only returns the message header
				case "RFC822.HEADER":
					partValue = string.Format("{0} {1}", originalItem, ImapHelper.WrapInLiteral(message.Header.ToString()));
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;

					// returns the message size
				case "RFC822.SIZE":
					partValue = string.Format("{0} {1}", originalItem, message.Size);
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;

					// returns the message body and flags with implied seen
				case "RFC822.TEXT":
					if (!peekMode)
						message.Flags.isSeen = true;

					resp = string.Format("{0} {{{1}}}\r\n", originalItem, message.MainPart.BodySize);
					byteFeeder(Encoding.Default.GetBytes(resp));
					// The offsets given to FeedMessagePart are counted from the main part's header
					// start, so body start minus header start is the body's offset and BodySize is
					// how much to send.
					message.FeedMessagePart(byteFeeder, message.MainPart.BodyStartFilePosition - message.MainPart.HeaderStartFilePosition, message.MainPart.BodySize);
					break;

					// just returns message flags
				case "FLAGS":
					// Each set flag is added in a fixed order: deleted, seen, answered, flagged,
					// draft, recent.
					ParenthesizedListBuilder list = new ParenthesizedListBuilder();

					if (message.Flags.isDeleted)
						list.AddItem("\\DELETED");
					if (message.Flags.isSeen)
						list.AddItem("\\SEEN");
					if (message.Flags.isAnswered)
						list.AddItem("\\ANSWERED");
					if (message.Flags.isFlagged)
						list.AddItem("\\FLAGGED");
					if (message.Flags.isDraft)
						list.AddItem("\\DRAFT");
					if (message.Flags.isRecent)
						list.AddItem("\\RECENT");

					partValue = string.Format("FLAGS {0}", list.ToString());
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;

					// returns internal date string
				case "INTERNALDATE":
					partValue = string.Format("INTERNALDATE \"{0}\"", InternalDateStr);
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;

					// returns the uid
				case "UID":
					partValue = string.Format("UID {0}", message.Uid.ToString());
					byteFeeder(Encoding.Default.GetBytes(partValue));
					break;

				// Everything else, including every BODY[...] section, goes to GetComplexPart; the
				// seen flag is set first even when the section asked for is only a header. Items
				// not starting with BODY send nothing but still set the flag.
				default:
					if (!peekMode)
						message.Flags.isSeen = true;

					GetComplexPart(partItem);
					break;
			}

			// Any fetch clears the recent flag once its reply is sent, so only the first FLAGS
			// reply shows \RECENT.
			message.Flags.isRecent = false;
		}

		/// <summary>
		/// Builds the ten envelope fields in order: date, subject, from, sender, reply-to, to, cc,
		/// bcc, in-reply-to, message-id.
		/// </summary>
		private void GetEnvelope(RFC2822Header header, out string partValue)
		{
			string date = header["date"];
			string subject = QuoteWrap(header["subject"]);
			string from = AddressWrap(header["from"]);
			string replyTo = header["reply-to"].Length == 0 ? from : AddressWrap(header["reply-to"]);
			string to = AddressWrap(header["to"]);
			string cc = AddressWrap(header["cc"]);
			string bcc = AddressWrap(header["bcc"]);
			string inReplyTo = header["in-reply-to"].Length == 0 ? "NIL" : QuoteWrap(header["in-reply-to"]);
			string messageId = header["message-id"];

			// With no Date header, the internal date string is used so the slot is never empty.
			if (date.Length == 0)
				date = InternalDateStr;

			date = QuoteWrap(date);

			// An empty message-id becomes the bare atom NIL rather than an empty quoted string.
			if (messageId.Length == 0)
				messageId = "NIL";
			else
				messageId = QuoteWrap(messageId);

			partValue = "ENVELOPE ({0} {1} {2} {3} {4} {5} {6} {7} {8} {9})";
			// from fills both the from and the sender slots; the reply-to slot takes the reply-to
			// value, or from when there is none.
			partValue = string.Format(partValue, date, subject, from, from, replyTo, to, cc, bcc, inReplyTo, messageId);
		}

		private void GetComplexPart(string partItem)
		{
			StringBuilder sb = null;

			if (partItem.StartsWith("BODY"))
			{
				string resp;
				// The parser splits the section text into its name, arguments, response item and
				// partial range; the name picks the branch below, and a name with no case sends
				// nothing.
				BodySection bodySection = ImapParser.ParseBodySection(partItem);

				switch (bodySection.sectionName)
				{
					case "HEADER":
						FeedSection(bodySection, message.Header.ToString());
						break;

					case "HEADER.FIELDS":
						sb = new StringBuilder();

						// Fields are written in the order the client listed them; a name with no
						// matching header is skipped, and a name listed twice is written twice.
						foreach (string field in bodySection.sectionArgs)
						{
							RFC2822HeaderField headerField = message.Header.GetField(field);

							if (headerField != null)
								sb.AppendFormat("{0}\r\n", headerField.ToString());
						}

						// The closing blank line ends the header block, and it counts toward the
						// literal's length.
						sb.Append("\r\n");

						FeedSection(bodySection, sb.ToString());

						break;

					case "HEADER.FIELDS.NOT":
						sb = new StringBuilder();
						bool skip = false;

						// Walks the message's own field order and drops any field whose name
						// matches an argument, ignoring case.
						foreach (RFC2822HeaderField headerField in message.Header.Fields)
						{
							skip = false;

							for (int i=0; i<bodySection.sectionArgs.Length; i++)
								if (bodySection.sectionArgs[i].ToUpper() == headerField.Name.ToUpper())
								{
									skip = true;
									break;
								}

							if (!skip)
								sb.AppendFormat("{0}\r\n", headerField.ToString());
						}

						sb.Append("\r\n");

						FeedSection(bodySection, sb.ToString());

						break;

					case "TEXT":
						// Example: startOffset 100, maxBytes 50 and a 120-byte body give
						// partialOffset 100 and length min(50, 20) = 20.
						int partialOffset = Math.Min(bodySection.startOffset, message.MainPart.BodySize);
						int length = Math.Min(bodySection.maxBytes, message.MainPart.BodySize - partialOffset);
						resp = string.Format("{0} {{{1}}}\r\n", bodySection.responseItem, length);
						byteFeeder(Encoding.Default.GetBytes(resp));

						// The body starts this many bytes after the header, so the feed skips the
						// header and the partial offset.
						int headerLength = message.MainPart.BodyStartFilePosition - message.MainPart.HeaderStartFilePosition;

						message.FeedMessagePart(byteFeeder, headerLength + partialOffset, length);

						break;

					case "MIME":
						// At the top level MIME returns the main part's header text.
						FeedSection(bodySection, message.MainPart.Header.Text);
						break;
			
					case "SUBSECTION":
						ExtractSubSection(partItem, bodySection);
						break;
				}
			}
		}

		/// <summary>
		/// Resolves a dotted part path such as "2.1.MIME" and sends either that part's header or
		/// its body.
		/// </summary>
		private void ExtractSubSection(string partItem, BodySection bodySection)
		{
			MimePart mimePart = message.MainPart;

			string resp;
			int partIndex;
			bool isHeader = false;
			bool isText = false;
			bool isMime = false;

			// Each numeric argument picks a 1-based child of the current part; for args "2","1"
			// the part is MainPart.Parts[1].Parts[0].
			for (int i=0; i<bodySection.sectionArgs.Length; i++)
			{
				resp = bodySection.sectionArgs[i].Trim().ToUpper();

				try
				{
					partIndex = Convert.ToInt32(resp);
					mimePart = mimePart.Parts[partIndex - 1];
				}
				catch
				{
					// A non-numeric argument sets its flag, and the break below then leaves the
					// for loop, so anything after the first keyword is ignored. A number with no
					// matching child also lands here, ends the walk and leaves the last part
					// reached.
					switch (resp)
					{
						case "HEADER":
							isHeader = true;
							break;

						case "TEXT":
							isText = true;
							break;

						case "MIME":
							isMime = true;
							break;

						default:
							break;
					}

					break;
				}
			}

			// HEADER and TEXT of a message/rfc822 part name the header and text of the message it
			// holds; TEXT then takes the body path below.
			if ((isHeader || isText) && mimePart.Header.ContentType.ToLower() == "message" && mimePart.Parts.Count == 1)
				mimePart = mimePart.Parts[0];

			// HEADER and MIME both send the chosen part's header text; TEXT and a plain part
			// number fall through to the body branch.
			if (isHeader || isMime)
				FeedSection(bodySection, mimePart.Header.Text);
			else
			{
				int startOffset = 0;
				int length = 0;
				// Negative values, such as an unset start offset of -1, are clamped to 0 before
				// any range is worked out.
				int partialOffset = Math.Max(0, bodySection.startOffset);
				int maxBytes = Math.Max(0, bodySection.maxBytes);

				// With no arguments the range covers the whole message, counted from its start.
				if (bodySection.sectionArgs.Length == 0)
				{
					// returns the entire body of the message
					partialOffset = Math.Min(partialOffset, Math.Max(0, message.Size));
					startOffset = partialOffset;
					length = Math.Max(0, Math.Min(maxBytes, message.Size - partialOffset));
				}
				else
				{
					// returns the body of a message part
					partialOffset = Math.Min(partialOffset, Math.Max(0, mimePart.BodySize));
					// Example: main header at 1000, part body at 1400, partialOffset 10 gives
					// startOffset 410, the message-relative position FeedMessagePart expects.
					startOffset = mimePart.BodyStartFilePosition -  message.MainPart.HeaderStartFilePosition + partialOffset;
					// The length is cut to what remains of the part body after the offset and
					// never drops below zero.
					length = Math.Max(0, Math.Min(maxBytes, mimePart.BodySize - partialOffset));
				}

				resp = string.Format("{0} {{{1}}}\r\n", bodySection.responseItem, length);
				byteFeeder(Encoding.Default.GetBytes(resp));
				message.FeedMessagePart(new MessageByteFeederDelegate(ByteFeeder), startOffset, length);
			}
		}

		private void GetMessagePartHeader(MimePart mimePart)
		{
				if (mimePart.Header.ContentType.Trim().ToLower() != "message" && 
					mimePart.Header.ContentSubtype.Trim().ToLower() != "rfc822")
				{
				}
		}

		private void GetMessagePartText(MimePart mimePart)
		{
				if (mimePart.Header.ContentType.Trim().ToLower() != "message" && 
					mimePart.Header.ContentSubtype.Trim().ToLower() != "rfc822")
				{
				}
		}

		/// <summary>
		/// Builds the BODY structure recursively, without extension data; single parts get type,
		/// subtype, parameters, id, description, encoding (default "7bit") and size, and text parts
		/// also get their line count.
		/// </summary>
		private string GetBody(MimePart mimePart)
		{
			ParenthesizedListBuilder parts = new ParenthesizedListBuilder();

			string mimeType = RFC2822Helper.EnQuote(mimePart.Header.ContentType);
			string mimeSubType = RFC2822Helper.EnQuote(mimePart.Header.ContentSubtype);
			string mimeBodyEncoding = "\"7bit\"";
			string mimeContentId = "NIL";
			string mimeDescription = "NIL";

			if (mimeType.ToUpper() == "\"MULTIPART\"")
			{
				// process body parts
				for (int i=0; i<mimePart.Parts.Count; i++)
					parts.AddItem(GetBody(mimePart.Parts[i]));

				parts.AddItem(mimeSubType);

				// Child lists are joined with no space between them, as the multipart form of the
				// structure needs.
				return parts.ToString().Replace(") (", ")(");
			}
			else
			{
				ArrayList items = new ArrayList();

				// retrieve content type
				MimeHeaderField contentType = mimePart.Header["content-type"];
				MimeHeaderField contentTransferEncoding = mimePart.Header["content-transfer-encoding"];
				MimeHeaderField contentDisposition = mimePart.Header["content-disposition"];
				MimeHeaderField contentId = mimePart.Header["content-id"];
				MimeHeaderField contentDescription = mimePart.Header["content-description"];

				if (contentId != null)
					mimeContentId = RFC2822Helper.EnQuote(contentId.PrimaryValue);

				if (contentDescription != null)
					mimeDescription = RFC2822Helper.EnQuote(contentDescription.PrimaryValue);

				if (contentTransferEncoding != null)
					mimeBodyEncoding = RFC2822Helper.EnQuote(contentTransferEncoding.PrimaryValue);

				// Parameters are added as flat attribute, value pairs, and each one is quoted.
				if (contentType != null)
				{
					// process paramaters
					for (int ii=0; ii<contentType.Parameters.Count; ii++)
					{
						MimeHeaderFieldParameter param = contentType.Parameters[ii];

						// quote
						items.Add(RFC2822Helper.EnQuote(param.Attribute));
						items.Add(RFC2822Helper.EnQuote(param.Value));
					}
				}
				
				parts.AddItem(mimeType);
				parts.AddItem(RFC2822Helper.EnQuote(mimeSubType));

				if (items.Count > 0)
				{
					parts.StartNewList();
					parts.AddGroup(items);
					parts.CloseList();
				}
				else if (mimeType.ToUpper() == "TEXT" && mimeSubType.ToUpper() == "PLAIN")
				{
					parts.StartNewList();
					parts.AddItem("\"charset\"");
					parts.AddItem("\"us-ascii\"");
					parts.CloseList();
				}
				else
					parts.AddItem("NIL");

				parts.AddItem(mimeContentId);
				parts.AddItem(mimeDescription);
				parts.AddItem(mimeBodyEncoding);
				parts.AddItem(mimePart.BodySize.ToString());

				if (mimeType.ToUpper() == "\"TEXT\"")
					parts.AddItem(mimePart.BodyLineCount.ToString());
			}

			return parts.ToString();
		}

		/// <summary>
		/// Same walk as GetBody, but adds extension data: the boundary parameter and two NILs for
		/// multiparts, and three trailing NILs for single parts.
		/// </summary>
		private string GetBodyStructure(MimePart mimePart)
		{
			ParenthesizedListBuilder parts = new ParenthesizedListBuilder();

			string mimeType = RFC2822Helper.EnQuote(mimePart.Header.ContentType);
			string mimeSubType = RFC2822Helper.EnQuote(mimePart.Header.ContentSubtype);
			string mimeBodyEncoding = "\"7bit\"";
			string mimeContentId = "NIL";
			string mimeDescription = "NIL";

			if (mimeType.ToUpper() == "\"MULTIPART\"")
			{
				// process body parts
				for (int i=0; i<mimePart.Parts.Count; i++)
					parts.AddItem(GetBodyStructure(mimePart.Parts[i]));

				parts.AddItem(mimeSubType);

				// append boundary
				parts.StartNewList();
				parts.AddItem("\"boundary\"");
				// The boundary is read from the content-type field's parameters, so a multipart
				// part is expected to have a content-type header.
				parts.AddItem(RFC2822Helper.EnQuote(mimePart.Header["content-type"]["boundary"]));
				parts.CloseList();

				// additional extension data
				parts.AddItem("NIL");
				
				// adds additional extension
				parts.AddItem("NIL");

				return parts.ToString().Replace(") (", ")(");
			}
			else
			{
				ArrayList items = new ArrayList();

				// retrieve content type
				MimeHeaderField contentType = mimePart.Header["content-type"];
				MimeHeaderField contentTransferEncoding = mimePart.Header["content-transfer-encoding"];
				MimeHeaderField contentDisposition = mimePart.Header["content-disposition"];
				MimeHeaderField contentId = mimePart.Header["content-id"];
				MimeHeaderField contentDescription = mimePart.Header["content-description"];

				if (contentId != null)
					mimeContentId = RFC2822Helper.EnQuote(contentId.PrimaryValue);

				if (contentDescription != null)
					mimeDescription = RFC2822Helper.EnQuote(contentDescription.PrimaryValue);

				if (contentTransferEncoding != null)
					mimeBodyEncoding = RFC2822Helper.EnQuote(contentTransferEncoding.PrimaryValue);

				if (contentType != null)
				{
					// process paramaters
					for (int ii=0; ii<contentType.Parameters.Count; ii++)
					{
						MimeHeaderFieldParameter param = contentType.Parameters[ii];

						// quote
						items.Add(RFC2822Helper.EnQuote(param.Attribute));
						items.Add(RFC2822Helper.EnQuote(param.Value));
					}
				}
				
				parts.AddItem(mimeType);
				parts.AddItem(RFC2822Helper.EnQuote(mimeSubType));

				if (items.Count > 0)
				{
					parts.StartNewList();
					parts.AddGroup(items);
					parts.CloseList();
				}
				else if (mimeType.ToUpper() == "TEXT" && mimeSubType.ToUpper() == "PLAIN")
				{
					parts.StartNewList();
					parts.AddItem("\"charset\"");
					parts.AddItem("\"us-ascii\"");
					parts.CloseList();
				}
				else
					parts.AddItem("NIL");

				parts.AddItem(mimeContentId);
				parts.AddItem(mimeDescription);
				parts.AddItem(mimeBodyEncoding);
				parts.AddItem(mimePart.BodySize.ToString());

				if (mimeType.ToUpper() == "\"TEXT\"")
					parts.AddItem(mimePart.BodyLineCount.ToString());

				parts.AddItem("NIL");
				parts.AddItem("NIL");
				parts.AddItem("NIL");
			}

			return parts.ToString();
		}

		/// <summary>
		/// Sends text as the section's literal, cut to the section's partial range.
		/// </summary>
		private void FeedSection(BodySection bodySection, string text)
		{
			// The literal count is the byte length under Encoding.Default, the same encoding used
			// for the bytes sent, so count and payload agree; for example, 30 bytes with
			// startOffset 10 and maxBytes 100 give offset 10 and length 20.
			byte[] bytes = Encoding.Default.GetBytes(text);
			int offset = Math.Min(bodySection.startOffset, bytes.Length);
			int length = Math.Min(bodySection.maxBytes, bytes.Length - offset);

			byteFeeder(Encoding.Default.GetBytes(string.Format("{0} {{{1}}}\r\n", bodySection.responseItem, length)));
			byte[] section = new byte[length];
			Array.Copy(bytes, offset, section, 0, length);
			byteFeeder(section);
		}

		private string QuoteWrap(string text)
		{
			return RFC2822Helper.EnQuote(text);
		}

		/// <summary>
		/// Turns an address header into a list of per-address lists, or NIL when there are no
		/// addresses or just one that renders as NIL.
		/// </summary>
		private string AddressWrap(string address)
		{
			RFC2822AddressLine addrLine = new RFC2822AddressLine(address);

			if (addrLine.Addresses.Length == 0 || (addrLine.Addresses.Length == 1 && addrLine.Addresses[0].ToParenthesizedList() == "NIL"))
				return "NIL";
			else
			{
				ParenthesizedListBuilder builder = new ParenthesizedListBuilder();

				foreach (RFC2822Address addr in addrLine.Addresses)
					builder.AddItem(addr.ToParenthesizedList());

				builder.Close();

				return builder.ToString();
			}
		}

		/// <summary>
		/// Every DayOfWeek value has its own case, so the default is never reached.
		/// </summary>
		private string GetEnglishDay(DateTime date)
		{
			switch (date.DayOfWeek)
			{
				case DayOfWeek.Monday :
					return "Mon";
				case DayOfWeek.Tuesday :
					return "Tue";
				case DayOfWeek.Wednesday :
					return "Wed";
				case DayOfWeek.Thursday :
					return "Thu";
				case DayOfWeek.Friday :
					return "Fri";
				case DayOfWeek.Saturday :
					return "Sat";
				case DayOfWeek.Sunday :
					return "Sun";
				default :
					return "Mon";
			}
		}

		/// <summary>
		/// DateTime months are always 1 to 12, so the default is never reached.
		/// </summary>
		private string GetEnglishMonth(DateTime date)
		{
			switch (date.Month)
			{
				case 1:
					return "Jan";
				case 2 :
					return "Feb";
				case 3 :
					return "Mar";
				case 4 :
					return "Apr";
				case 5 :
					return "May";
				case 6 :
					return "Jun";
				case 7 :
					return "Jul";
				case 8 :
					return "Aug";
				case 9 :
					return "Sep";
				case 10 :
					return "Oct";
				case 11 :
					return "Nov";
				case 12 :
					return "Dec";
				default :
					return "Jan";
			}
		}

		public string GetEnglishDate(DateTime date)
		{
			// Gives the day name, then the day without padding, the month name, the year and the
			// time.
			return string.Format("{0}, {1} {2} {3}", GetEnglishDay(date), date.Day, GetEnglishMonth(date), date.ToString("yyyy HH:mm:ss"));
		}
	}
}
