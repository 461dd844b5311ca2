/*
 * Turns the arguments of a mailbox search into a list of search keys plus UID and sequence ranges,
 * then returns the messages that satisfy all of them. DoSearch first rewrites negations that
 * arrived as one token and checks an optional CHARSET prefix. It then walks the arguments: each
 * keyword builds a key for flags, headers, dates, sizes or text and consumes its own operands, NOT
 * wraps the next key in a NotKey, and any other token must parse as a sequence set held in a
 * MessageSet. Matching runs over a copy of the mailbox's message list, filtering by set membership
 * before testing the keys.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for MailboxAnalyzer.
	/// </summary>
	public class MailboxAnalyzer
	{
		/// <summary>
		/// Strips one level of quoting. When the text starts with a double quote and has at least
		/// two characters, the first and last characters are dropped and the backslash escapes for
		/// backslash and quote are undone, so "a\"b" with its outer quotes becomes a"b. Anything
		/// else, including a lone quote, comes back unchanged.
		/// </summary>
		private string CleanQuotedString(string quotedString)
		{
			if (quotedString.Length > 1 && quotedString[0] == '\"' )
				return quotedString.Substring(1,quotedString.Length-2).Replace("\\\\", "\\").Replace("\\\"", "\"");

			return quotedString;
		}

		#region Public Methods
		/// <summary>
		/// Returns false with rejectionInfo set when the arguments cannot be parsed, and
		/// matchedMessages is then empty. Otherwise it returns true, and matchedMessages holds a
		/// MessageID of UID and 1-based sequence number for each match, possibly none. The
		/// normalisation pass writes into searchArguments, so the caller's array is changed.
		/// </summary>
		public bool DoSearch(Mailbox mailbox, string[] searchArguments, out ArrayList matchedMessages, out string rejectionInfo)
		{
			int index = -1;
			string argument;
			string headerValue;
			// Works on a shallow copy of the mailbox's message list, so the count and order used
			// for sequence numbers and for the "*" substitutions stay fixed for the whole call.
			ArrayList messageList = (ArrayList)mailbox.MessageArr.Clone();
			ArrayList searchKeyList = new ArrayList();

			matchedMessages = new ArrayList();
			rejectionInfo = "";
			SearchKey key;
			SearchKey searchKey;
			bool hasUidSet = false;
			bool hasSequenceSet = false;
			// One MessageSet gathers both UID and sequence ranges. hasUidSet and hasSequenceSet
			// record which kinds were actually added, so membership is only tested for those
			// kinds.
			MessageSet incomingMessageSet = new MessageSet();
			// notFrom is the position in searchKeyList where the key negated by a pending NOT will
			// land, or -1 when no NOT is pending; notIndex is the argument index of that NOT.
			int notFrom = -1, notIndex = -1;
			int i;

			// Rewrites a whole negation sent as one token, such as "(not seen)" or "not seen",
			// into the matching UN keyword, so the main loop treats it as a single flag key.
			// Tokens are compared lowercased. NOT and its flag given as separate tokens are left
			// for the NOT case below.
			for (i = 0; i < searchArguments.Length; i++)
			{
				switch (searchArguments[i].ToLower())
				{
					case "(not deleted)":
						searchArguments[i] = "undeleted";
						break;

					case "(not answered)":
						searchArguments[i] = "unanswered";
						break;

					case "(not flagged)":
						searchArguments[i] = "unflagged";
						break;

					case "(not draft)":
						searchArguments[i] = "undraft";
						break;

					case "(not seen)":
						searchArguments[i] = "unseen";
						break;

					case "not deleted":
						searchArguments[i] = "undeleted";
						break;

					case "not answered":
						searchArguments[i] = "unanswered";
						break;

					case "not flagged":
						searchArguments[i] = "unflagged";
						break;

					case "not draft":
						searchArguments[i] = "undraft";
						break;

					case "not seen":
						searchArguments[i] = "unseen";
						break;
				}
			}
			// A leading CHARSET and its name are accepted only for US-ASCII, in any case; any
			// other charset rejects the whole search before any key is built.
			if ((searchArguments.Length > 1) && (searchArguments[0].ToUpper() == "CHARSET"))
			{
				if (searchArguments[1].ToUpper() != "US-ASCII")
				{
					rejectionInfo = "charset not supported";
					return false;
				}
				// Skips both CHARSET tokens: the loop pre-increments, so parsing starts at
				// argument 2.
				index = 1;
			}
			// The loop runs one step past the last argument, with index equal to Length, so that a
			// NOT still pending after the final argument is checked before the break.
			while (++index <= searchArguments.Length)
			{
				// The argument after NOT has been read: it must have added exactly one key, which is
				// negated.
				if (notFrom >= 0 && (index > notIndex + 1 || index == searchArguments.Length))
				{
					// Example: with keys [A] followed by NOT FROM x, notFrom is 1. FROM adds key
					// 1, so Count is 2 and key 1 becomes a NotKey. NOT NEW adds two keys, and NOT
					// followed by a set or by nothing adds none; both fail this check.
					if (searchKeyList.Count != notFrom + 1)
					{
						rejectionInfo = "invalid arguments";
						return false;
					}
					searchKeyList[notFrom] = new NotKey((SearchKey)searchKeyList[notFrom]);
					notFrom = -1;
				}
				if (index == searchArguments.Length)
					break;
				// Keywords match case-insensitively. Each case adds its key or keys and continues,
				// consuming any operands by advancing index itself. A case that leaves the switch
				// with break drops through to the set parsing below.
				switch (searchArguments[index].ToUpper())
				{
					case "ALL":
						key = new AllKey();
						searchKeyList.Add(key);
						continue;

					case "ANSWERED":
						key = new FlagKey("ANSWERED", false);
						searchKeyList.Add(key);
						continue;

					case "BCC":
						// Keywords that take an operand first check that one exists, then advance
						// index past it; a missing operand rejects the search.
						if (searchArguments.Length > (index + 1))
						{
							index++;
							argument = CleanQuotedString(searchArguments[index]);
							key = new HeaderKey("BCC", argument);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "BEFORE":
						if (searchArguments.Length > (index + 1))
						{
							index++;
							argument = CleanQuotedString(searchArguments[index]);
							try
							{
								// DateTime.Parse follows the current culture's formats. A date it
								// cannot read throws, which is caught here and rejects the search.
								DateTime date = DateTime.Parse(argument);
								key = new InternalDateKey(date, true, false, false);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "BODY":
						if (searchArguments.Length > (index + 1))
						{
							index++;
							argument = CleanQuotedString(searchArguments[index]);
							key = new BodyKey(argument);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "CC":
						if (searchArguments.Length > (index + 1))
						{
							index++;
							argument = CleanQuotedString(searchArguments[index]);
							key = new HeaderKey("CC", argument);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "DELETED":
						key = new FlagKey("DELETED", false);
						searchKeyList.Add(key);
						continue;

					case "DRAFT":
						key = new FlagKey("DRAFT", false);
						searchKeyList.Add(key);
						continue;

					case "FLAGGED":
						key = new FlagKey("FLAGGED", false);
						searchKeyList.Add(key);
						continue;

					case "FROM":
						if (searchArguments.Length > (index + 1))
						{
							index++;
							argument = CleanQuotedString(searchArguments[index]);
							key = new HeaderKey("FROM", argument);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "HEADER":
						// HEADER needs two operands: the field name, used exactly as given, and
						// the search value, which is unquoted.
						if (searchArguments.Length > (index + 2))
						{
							index += 2;
							argument = searchArguments[index - 1];
							headerValue = CleanQuotedString(searchArguments[index]);
							key = new HeaderKey(argument, headerValue);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "KEYWORD":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							// Backslashes are removed, so a system flag such as \Seen reaches
							// FlagKey as SEEN. Any other keyword gives a FlagKey that matches no
							// message.
							argument = searchArguments[index].Replace("\\", "");
							key = new FlagKey(argument, false);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "LARGER":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = searchArguments[index];

							try
							{
								// Convert.ToInt32 throws on non-numeric text or on values beyond
								// the int range, and that rejects the search.
								int size = Convert.ToInt32(argument);
								key = new SizeKey(size, false);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					// NEW becomes two keys, RECENT and not SEEN, which the AND over all keys
					// combines. Because it adds two keys, NEW cannot follow NOT.
					case "NEW":
						key = new FlagKey("RECENT", false);
						searchKeyList.Add(key);
						key = new FlagKey("SEEN", true);
						searchKeyList.Add(key);
						continue;

					// The key that the next argument adds is negated; NOT NOT is refused.
					case "NOT":
						// A second NOT while one is pending leaves the switch; the token then
						// fails to parse as a set and the search is rejected.
						if (notFrom >= 0)
							break;
						// Records where the next key will be added instead of building a key now.
						// The wrap happens at the top of the loop once the following argument,
						// with its operands, has been consumed.
						notFrom = searchKeyList.Count;
						notIndex = index;
						continue;

					case "OLD":
						// OLD only requires the RECENT flag to be clear.
						key = new FlagKey("RECENT", true);
						searchKeyList.Add(key);
						continue;

					case "ON":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = CleanQuotedString(searchArguments[index]);

							try
							{
								DateTime date = DateTime.Parse(argument);
								key = new InternalDateKey(date, false, true, false);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "RECENT":
						key = new FlagKey("RECENT", false);
						searchKeyList.Add(key);
						continue;

					case "SEEN":
						key = new FlagKey("SEEN", false);
						searchKeyList.Add(key);
						continue;

					case "SENTBEFORE":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = CleanQuotedString(searchArguments[index]);

							try
							{
								DateTime date = DateTime.Parse(argument);
								key = new RFC822DateKey(date, true, false, false);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "SENTON":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = CleanQuotedString(searchArguments[index]);

							try
							{
								DateTime date = DateTime.Parse(argument);
								key = new RFC822DateKey(date, false, true, false);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "SENTSINCE":
						if (searchArguments.Length > (index + 1))
						{
							index += 1;
							argument = CleanQuotedString(searchArguments[index]);

							try
							{
								DateTime date = DateTime.Parse(argument);
								// SENTSINCE sets both on and after, so a message sent on the given
								// day or later matches. SINCE below does the same with the
								// internal date.
								key = new RFC822DateKey(date, false, true, true);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "SINCE":
						if (searchArguments.Length > (index + 1))
						{
							index += 1;
							argument = CleanQuotedString(searchArguments[index]);

							try
							{
								DateTime date = DateTime.Parse(argument);
								key = new InternalDateKey(date, false, true, true);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "SMALLER":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = searchArguments[index];

							try
							{
								int size = Convert.ToInt32(argument);
								key = new SizeKey(size, true);
								searchKeyList.Add(key);
							}
							catch
							{
								rejectionInfo = "invalid arguments";
								return false;
							}
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "SUBJECT":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = CleanQuotedString(searchArguments[index]);
							key = new HeaderKey("SUBJECT", argument);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "TEXT":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = CleanQuotedString(searchArguments[index]);
							key = new TextKey(argument);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "TO":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = CleanQuotedString(searchArguments[index]);
							key = new HeaderKey("TO", argument);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "UID":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							// In a UID operand, "*" becomes the UID of the last message in the
							// copied list, so 5:* with a last UID of 42 is read as 5:42. With an
							// empty mailbox, or when AddUIDSet refuses the text, the operand is
							// consumed and no UID filter is set.
							argument = searchArguments[index];
							
							// "*" is the highest UID in the folder
							if (messageList.Count > 0 && incomingMessageSet.AddUIDSet(argument.Replace("*", ((MailMessage)messageList[messageList.Count - 1]).Uid.ToString())))
								hasUidSet = true;
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "UNANSWERED":
						key = new FlagKey("ANSWERED", true);
						searchKeyList.Add(key);
						continue;

					case "UNDELETED":
						key = new FlagKey("DELETED", true);
						searchKeyList.Add(key);
						continue;

					case "UNDRAFT":
						key = new FlagKey("DRAFT", true);
						searchKeyList.Add(key);
						continue;

					case "UNFLAGGED":
						key = new FlagKey("FLAGGED", true);
						searchKeyList.Add(key);
						continue;

					case "UNKEYWORD":
						if (searchArguments.Length > (index + 1))
						{
							index+=1;
							argument = searchArguments[index].Replace("\\", "");
							key = new FlagKey(argument, true);
							searchKeyList.Add(key);
						}
						else
						{
							rejectionInfo = "invalid arguments";
							return false;
						}
						continue;

					case "UNSEEN":
						key = new FlagKey("SEEN", true);
						searchKeyList.Add(key);
						continue;
				}
				// An argument that is not a keyword must parse as a sequence set, otherwise the
				// search is rejected. "*" is the highest sequence number in the folder.
				if (incomingMessageSet.AddSequenceSet(searchArguments[index].Trim().Replace("*", messageList.Count.ToString())))
				{
					// Example: with 10 messages the token 2:* is parsed as 2:10; the token is
					// trimmed before the substitution.
					hasSequenceSet = true;
					continue;
				}

				// This is also reached by a keyword that breaks out of the switch, such as a
				// second NOT.
				rejectionInfo = "invalid arguments";
				return false;
			}
			// A search made only of sets matches every message in them.
			if (searchKeyList.Count == 0)
				searchKeyList.Add(new AllKey());
			// sequenceNumber advances before any filter is applied, so it always equals i + 1, the
			// message's 1-based position in the copy.
			uint sequenceNumber = 0;
			MailMessage message=null;
			for (i = 0; i < messageList.Count; i++)
			{
				sequenceNumber++;
				// Any exception while checking a message, from a set test or from a key's Match,
				// leaves that message out and the search carries on.
				try
				{					
					// If any sequence sets were passed in, make sure this message is within that set
					if (hasSequenceSet && !incomingMessageSet.IsSequenceNumberInMessageSet(sequenceNumber))
						continue;

					message = (MailMessage)messageList[i];
					
					// If any UIDs were passed in, make sure this message is within that set					
					if (hasUidSet && !incomingMessageSet.IsUIDInMessageSet(message.Uid))
						continue;

					// Every key must match (logical AND).
					for (int j = 0; j < searchKeyList.Count; j++)
					{
						// Keys are tested in the order they were parsed, and testing stops at the
						// first that fails. The list is never empty here, because an AllKey is
						// added when no keys were given.
						searchKey = (SearchKey)searchKeyList[j];
						if (!searchKey.Match(message))
							break;
						// A message is added only after the last key has matched, so each message
						// appears at most once.
						if (j == (searchKeyList.Count - 1))
							matchedMessages.Add(new MessageID(message.Uid, i + 1));
					}
				}
				catch{}
			}

			// Reaching the end returns true even when no message matched.
			return true;
		}

		#endregion
	}
}
