/*
 * Static scanners for the address-line parser: each takes the index of an opening character and
 * returns the index of the matching closing one, throwing when the opening character is wrong or
 * the closing one never appears, except for bare atoms, which end at the line end. DeQuote and
 * EnQuote convert between raw and quoted display text.
 */
using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class RFC2822Helper
	{
		public static string DeQuote(string quotedString) 
		{
			if (quotedString.Length < 2 || quotedString[0] != '"' || quotedString[quotedString.Length-1] != '"') return quotedString;
			quotedString = quotedString.Substring(1, quotedString.Length - 2);
			return quotedString.Replace("\\\\", "\\").Replace("\\\"", "\"");
		}

		public static string EnQuote(string text)
		{
			// Backslashes are doubled before quotes are escaped, so the backslash added in front
			// of a quote is not doubled again.
			if (text.Length > 1 && text[0] == '"' && text[text.Length-1] == '"') return text;
			text = text.Replace("\\", "\\\\").Replace("\"", "\\\"");
			return String.Format("\"{0}\"", text);
		}

		public static int GetQuotedStringEndIndex(string text, int startIndex) 
		{							
			int cnt = startIndex;
			if (text[startIndex] != '"') throw new Exception("startIndex does not reference a double quote char in the text string.");
			while (++cnt < text.Length) 
			{
				if (text[cnt] == '\\') 
				{
					// Skipping the character after a backslash keeps an escaped quote from ending
					// the string.
					++cnt;
					continue;
				}
				if (text[cnt] == '"') return cnt;				
			}
			throw new Exception("quoted string does not end");
		}

		public static int GetAtomEndIndex(string text, int startIndex) 
		{
			for (int cnt = startIndex; cnt < text.Length; cnt++) 
			{ 
				// Stops before the first space, tab or comma: for "ab,c" from 0 the result is 1.
				if (text[cnt] == ' ' || text[cnt] == '\t' || text[cnt] == ',') return cnt - 1;
			}
			return text.Length-1;
		}

		public static int GetAngledAddressEndIndex(string text, int startIndex) 
		{
			if (text[startIndex] != '<') throw new Exception("startIndex does not reference an angle char in the text string.");

			for (int cnt = startIndex; cnt < text.Length; cnt++) 
			{ 
				if (text[cnt] == '>') return cnt;
			}
			throw new Exception("angled address does not end.");
		}

		public static int GetCommentEndIndex(string text, int startIndex) 
		{			
			if (text[startIndex] != '(') throw new Exception("startIndex does not reference a comment start character '('.");

			int commentDepth = 1; //start at 1 for previous bracket

			// Depth counts open parentheses: in "(a(b)c)" the inner ')' drops it to 1 and the last
			// to 0; quoted strings are skipped whole so brackets inside them don't count.
			for (int cnt = startIndex + 1; cnt < text.Length; cnt++) 
			{
				if (text[cnt] == '(') 
					commentDepth++;
				else if (text[cnt] == ')') 
				{ //check for comment nesting
					if (--commentDepth == 0) return cnt;
				} 
				else if (text[cnt] == '"') 
				{ // Skip over encapsulated strings
					cnt = GetQuotedStringEndIndex(text, cnt);
				}
			}
			throw new Exception("comment does not end.");
		}
	}
}
