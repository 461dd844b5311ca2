/*
 * Parses the argument text of IMAP FETCH commands. ParseFetchItems splits a fetch list into item
 * strings, expanding the ALL, FAST and FULL macros and using GrabRFC822 and GrabBody to cut RFC822
 * and BODY items off the front of the remaining text. ParseBodySection turns one BODY item into a
 * BodySection holding the section name, its arguments and the partial byte range, with
 * StripParenthesis and ParseArgumentLine splitting header field lists. All members are static and
 * share no state. Malformed input surfaces as a thrown Exception, or as null from ParseFetchItems.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for ImapParser.
	/// </summary>
	public class ImapParser
	{
        // Takes a fetch item like BODY[HEADER]
        // and grabs the information within the []
        private static string StripBodySection(string fetchItem)
        {
            // Uses the first '[' and the first ']'. When either is missing, or ']' comes first,
            // the result is empty, so both BODY[] and a bare BODY give "".
            int startIndex = fetchItem.IndexOf('[');
            int endIndex = fetchItem.IndexOf(']');

            if (startIndex != -1 && endIndex != -1 && endIndex > startIndex)
                return fetchItem.Substring(startIndex + 1, endIndex - startIndex - 1);
            
            return "";
        }

        // Parses the fetch body item into a BodySection
        // BODY[HEADER.FIELDS.NOT (from to)]<0.1> = the partItem variable
        public static BodySection ParseBodySection(string partItem)
        {
            // Only the section text is uppercased for matching, and partItem keeps its case for
            // the response item. For BODY[HEADER.FIELDS (From To)]<10.50> the section text becomes
            // "HEADER.FIELDS (FROM TO)".
            string sectionSpecifier = StripBodySection(partItem).ToUpper();
            BodySection retVal = new BodySection();
            retVal.responseItem = partItem;

            // This is an optimization.  It will only return the headers
            // that are in the "args" variable
            if(sectionSpecifier.StartsWith("HEADER.FIELDS.NOT"))
            {
                // This branch has to be tested before HEADER.FIELDS, and both before HEADER,
                // because each longer name starts with the shorter one.
                retVal.sectionName = "HEADER.FIELDS.NOT";
                sectionSpecifier = sectionSpecifier.Replace("HEADER.FIELDS.NOT","");
                // Removing the name leaves " (FROM TO)". StripParenthesis trims it and drops the
                // outer pair, and ParseArgumentLine then gives {"FROM","TO"}.
                retVal.sectionArgs = ParseArgumentLine(StripParenthesis(sectionSpecifier));
            }
            else if(sectionSpecifier.StartsWith("HEADER.FIELDS"))
            {
                retVal.sectionName = "HEADER.FIELDS";
                sectionSpecifier = sectionSpecifier.Replace("HEADER.FIELDS","");
                retVal.sectionArgs = ParseArgumentLine(StripParenthesis(sectionSpecifier));
            }
            // Return's all headers
            else if(sectionSpecifier.StartsWith("HEADER"))
            {
                retVal.sectionName = "HEADER";
                retVal.sectionArgs = new string[0];
            }
            else if(sectionSpecifier.StartsWith("MIME"))
            {
                retVal.sectionName = "MIME";
                retVal.sectionArgs = new string[0];
            }
            else if(sectionSpecifier.StartsWith("TEXT"))
            {
                retVal.sectionName = "TEXT";
                retVal.sectionArgs = new string[0];
            }
            // Specified attachment
            else
            {
                // Anything else, such as a part number, is split on dots: "1.2" gives {"1","2"}
                // and an empty section gives no arguments.
                retVal.sectionName = "SUBSECTION";
                retVal.sectionArgs = sectionSpecifier.Length != 0 ? sectionSpecifier.Split('.') : new string[0];
            }

            // The range is read from the first '<' to a trailing '>', so <10.50> sets startOffset
            // 10 and maxBytes 50. A range without exactly one dot is ignored. A non-numeric part
            // throws inside the try and is swallowed, keeping whatever values were already set.
            int start = partItem.IndexOf("<");
            if (start != -1 && partItem.EndsWith(">"))
            {
                string[] range = partItem.Substring(start + 1, partItem.Length - start - 2).Split('.');
                if(range.Length == 2)
                {
                    try
                    {
                        retVal.startOffset = Convert.ToInt32(range[0]);
                        retVal.maxBytes = Convert.ToInt32(range[1]);
                    }
                    catch
                    {
                    }
                }
            }

            // The response item keeps the text through the first ']' and reports only the start
            // offset, so the example becomes BODY[HEADER.FIELDS (From To)]<10>. When startOffset
            // is -1, it is set to 0 and nothing is appended.
            retVal.responseItem = partItem.Substring(0,partItem.IndexOf("]")+1);
            if(retVal.startOffset != -1)
                retVal.responseItem += string.Format("<{0}>",retVal.startOffset);
            else
                retVal.startOffset = 0;

            return retVal;
        }

        // Strips outer parenthetical
        public static string StripParenthesis(string parenthesizedList)
		{
			// Only one outer pair is removed, and only when the trimmed text both starts with '('
			// and ends with ')'.
			parenthesizedList = parenthesizedList.Trim();
			if(parenthesizedList.StartsWith("(") && parenthesizedList.EndsWith(")"))
				// Strip parenthesis
				parenthesizedList = parenthesizedList.Substring(1,parenthesizedList.Length-2);

			return parenthesizedList;
		}

		// Returns a string array of each argument, substrings within parentheses
		// or quotes are counted as 1 atomic argument
		public static string[] ParseArgumentLine(string argumentLine)
		{
			// Escaped backslashes and escaped quotes are masked as "**" in a copy of the same
			// length. The quote search below can then use the same indices on both strings and
			// stops only at an unescaped quote, while the text added to the list comes from the
			// unmasked line.
			string noDoubleSlantsStr = argumentLine.Replace("\\\\","**");
			noDoubleSlantsStr = noDoubleSlantsStr.Replace("\\\"","**");

			ArrayList argumentList = new ArrayList();
			int start=0;

			int strIndex=-1;
			int parenCount=0;
			// Splits on spaces outside quotes, parentheses and square brackets. FROM "a b" (X (Y))
			// BODY[HEADER.FIELDS (A B)] gives four arguments, with quotes and parentheses kept in
			// the strings.
			while(++strIndex < argumentLine.Length)
			{
				switch(argumentLine[strIndex])
				{
					case '\"':
						// An empty quoted string is added as "" and the index moves past its
						// closing quote. Otherwise the scan runs to the next unmasked quote. A
						// missing closing quote, or a closing quote followed by anything but a
						// space, throws.
						start = strIndex;
						if(++strIndex >= argumentLine.Length)
							throw new Exception("Malformed Imap argument line");

						if(argumentLine[strIndex] == '\"')
						{
							argumentList.Add("\"\"");
							++strIndex;
							break;
						}

						while(++strIndex < argumentLine.Length && noDoubleSlantsStr[strIndex] != '\"');

						if(strIndex < argumentLine.Length)
						{
							if(strIndex+1 < argumentLine.Length && argumentLine[strIndex+1] != ' ')
								throw new Exception("Malformed Imap argument line");

							argumentList.Add(argumentLine.Substring(start,strIndex+1-start));
						}
						else
							throw new Exception("Malformed Imap argument line");
						break;
                
					case ' ':
						// Skip spaces
						break;
                
					case '(':
						// A parenthesized list is taken whole, counting nesting depth so that (X
						// (Y)) ends at its last ')'. Running out of text before the depth returns
						// to zero, or a non-space right after the list, throws.
						start = strIndex;
						if(++strIndex >= argumentLine.Length)
							throw new Exception("Malformed Imap argument line");

						if(argumentLine[strIndex] == ')')
						{
							argumentList.Add("()");
							++strIndex;
							break;
						}

						// Account for nested parentheses inside this one
						parenCount = 1;
						while(parenCount > 0 && ++strIndex < argumentLine.Length)
						{
							switch(argumentLine[strIndex])
							{
								case ')':
									parenCount--;
									break;
								case '(':
									parenCount++;
									break;
							}
						}

						if(strIndex < argumentLine.Length)
						{
							if(strIndex+1 < argumentLine.Length && argumentLine[strIndex+1] != ' ')
								throw new Exception("Malformed Imap argument line");
	
							argumentList.Add(argumentLine.Substring(start,strIndex+1-start));
						}
						else
							throw new Exception("Malformed Imap argument line");
						break;

					default:
						// This should be an atom
						// Atoms can't have a leading space
						start = strIndex;

						// An atom runs to the next space. A '[' jumps to the index
						// ImapHelper.GetSquareBracketEndIndex returns, so the spaces inside
						// BODY[HEADER.FIELDS (A B)] stay in one atom. A -1 from that call throws.
						while(++strIndex < argumentLine.Length)
						{
							if(argumentLine[strIndex] == ' ')
								break;
							else if(argumentLine[strIndex] == '[')
							{
								// Find the matching ]
								strIndex = ImapHelper.GetSquareBracketEndIndex(argumentLine,strIndex);
								if(strIndex == -1)
									throw new Exception("Mailformed Imap argument line");
							}
						}
						argumentList.Add(argumentLine.Substring(start,strIndex-start));
						break;
				}
			}

            // An empty or all-space line gives an empty array.
            return (string[])argumentList.ToArray(typeof(string));
		}

		// Parses a fetch item argument to some special forms or breaks it down into
		// a list of fetch items
		public static string[] ParseFetchItems(string fetchItemArg)
		{
			// Removes at most one leading '(' and one trailing ')', then uppercases, so every
			// returned item is uppercase.
			ArrayList fetchItems = new ArrayList();
			fetchItemArg = fetchItemArg.Trim();
			if(fetchItemArg.StartsWith("("))
				fetchItemArg = fetchItemArg.Substring(1);
			if(fetchItemArg.EndsWith(")"))
				fetchItemArg = fetchItemArg.Substring(0,fetchItemArg.Length-1);
			fetchItemArg = fetchItemArg.ToUpper().Trim();

			// The macros are recognized only as the whole argument, and each expands to a fixed
			// item list.
			if(fetchItemArg == "ALL")
			{
				return new string[] {"FLAGS","INTERNALDATE","RFC822.SIZE","ENVELOPE"};
			}
			else if(fetchItemArg == "FAST")
			{
				return new string[] {"FLAGS","INTERNALDATE","RFC822.SIZE"};
			}
			else if(fetchItemArg == "FULL")
			{
				return new string[] {"FLAGS","INTERNALDATE","RFC822.SIZE","ENVELOPE","BODY"};
			}
			else
			{
				try
				{
					// Each pass matches a known item name at the front, adds it and trims it off.
					// BODYSTRUCTURE is tested before BODY because BODY is its prefix. For (FLAGS
					// BODY.PEEK[HEADER]<0.10> UID) the result is FLAGS, BODY.PEEK[HEADER]<0.10>,
					// UID.
					while(fetchItemArg.Length > 0)
					{
						if(fetchItemArg.StartsWith("ENVELOPE"))
						{
							fetchItems.Add("ENVELOPE");
							fetchItemArg = fetchItemArg.Substring(8).Trim();
						}
						else if(fetchItemArg.StartsWith("FLAGS"))
						{
							fetchItems.Add("FLAGS");
							fetchItemArg = fetchItemArg.Substring(5).Trim();
						}
						else if(fetchItemArg.StartsWith("INTERNALDATE"))
						{
							fetchItems.Add("INTERNALDATE");
							fetchItemArg = fetchItemArg.Substring(12).Trim();
						}
						else if(fetchItemArg.StartsWith("RFC822"))
							fetchItems.Add(GrabRFC822(ref fetchItemArg));
						else if(fetchItemArg.StartsWith("BODYSTRUCTURE"))
						{
							fetchItems.Add("BODYSTRUCTURE");
							fetchItemArg = fetchItemArg.Substring(13).Trim();
						}
						else if(fetchItemArg.StartsWith("BODY"))
							fetchItems.Add(GrabBody(ref fetchItemArg));
						else if(fetchItemArg.StartsWith("UID"))
						{
							fetchItems.Add("UID");
							fetchItemArg = fetchItemArg.Substring(3).Trim();
						}
						else
							throw new Exception("Invalid fetch argument");
					}
				}
				catch
				{
					// An unknown item, or an exception from GrabBody, makes the whole call return
					// null instead of a partial list.
					return null;
				}

				return (string[])fetchItems.ToArray(typeof(string));
			}
		}
		
		/// <summary>
		/// Cuts the longest known RFC822 form off the front of fetchItemArg and returns it. With no
		/// known suffix, only the six letters RFC822 are taken. For "RFC822.SIZE UID" it returns
		/// RFC822.SIZE and leaves "UID".
		/// </summary>
		private static string GrabRFC822(ref string fetchItemArg)
		{
			if(!fetchItemArg.StartsWith("RFC822"))
				throw new Exception("I wrote bad code");
			
			string ret;
			int rfc822_len = 6;

			if(fetchItemArg.StartsWith("RFC822.PEEK"))
				rfc822_len = 11;
			else if(fetchItemArg.StartsWith("RFC822.HEADER"))
				rfc822_len = 13;
			else if(fetchItemArg.StartsWith("RFC822.SIZE"))
				rfc822_len = 11;
			else if(fetchItemArg.StartsWith("RFC822.TEXT"))
				rfc822_len = 11;

			ret = fetchItemArg.Substring(0,rfc822_len);
			fetchItemArg = fetchItemArg.Substring(rfc822_len).Trim();
			return ret;
		}

		/// <summary>
		/// Cuts one BODY or BODY.PEEK item off the front of fetchItemArg, including a [section] up
		/// to the first ']' and an optional &lt;range&gt; up to the first '&gt;'. For
		/// "BODY[1.2]&lt;0.100&gt; FLAGS", the length grows from 4 to 9 at ']' and to 16 at '&gt;',
		/// returning BODY[1.2]&lt;0.100&gt; and leaving "FLAGS". BODY.PEEK without a section, or an
		/// unclosed section or range, throws.
		/// </summary>
		private static string GrabBody(ref string fetchItemArg)
		{
			if(!fetchItemArg.StartsWith("BODY"))
				throw new Exception("Invalid fetch argument");
			
			string ret;
			int body_len = 4;
			
			if(fetchItemArg.StartsWith("BODY.PEEK"))
				body_len = 9;
			
			if(fetchItemArg.Length > body_len && fetchItemArg[body_len] == '[')
			{
				while(true)
				{
					if(++body_len >= fetchItemArg.Length)
						throw new Exception("Invalid fetch argument");


					if(fetchItemArg[body_len] == ']')
					{
						++body_len;
						break;
					}
				}
			}
			else if(body_len == 9)
				// If body.peek doesn't have the [] part after it it's invalid
				throw new Exception("Invalid fetch argument");
			

			if(fetchItemArg.Length > body_len && fetchItemArg[body_len] == '<')
			{
				while(true)
				{
					if(++body_len >= fetchItemArg.Length)
						throw new Exception("Invalid fetch argument");
					
					if(fetchItemArg[body_len] == '>')
					{
						++body_len;
						break;
					}
				}
			}

			ret = fetchItemArg.Substring(0,body_len);
			fetchItemArg = fetchItemArg.Substring(body_len).Trim();
			return ret;
		}
	}
}
