using System;

namespace EvbeDex.ZallaLio.MailStore
{
	//HelperMethods
	public class ImapHelper
	{
		//FindIndex strats on startIndex (starting from 0) and returns the ending parenthisis index
		//Will account for nested parenthesized lists
		public static int GetParenthesizedListEndIndex(string text, int startIndex)
		{
			if(text[startIndex] != '(')
				throw new Exception("startIndex does not reference the start of a parenthesized list in the text string.");

			int currentDepth = 0;
			bool quoted = false;
			for(int i = startIndex; i < text.Length; i++)
			{
				// Inside a quoted string a backslash escapes the next character and parentheses
				// are text.
				if(quoted)
				{
					if(text[i] == '\\')
						i++;
					else if(text[i] == '"')
						quoted = false;
				}
				else if(text[i] == '"')
					quoted = true;
				else if(text[i] == '(')
					currentDepth++;
				else if(text[i] == ')')
				{
					// Depth starts at zero and the first character is always '(', so depth reaches
					// zero again only at the matching close. For example "(a (b) c)" from 0
					// returns 8.
					currentDepth--;
					if(currentDepth == 0)
						return i;
				}
			}
			// Returns -1 when the list is never closed.
			return -1;
		}

		public static int GetSquareBracketEndIndex(string text, int startIndex)
		{			
			if (text[startIndex] != '[')
				throw new Exception("startIndex does not reference a left square bracket.");

			// Nested brackets are not tracked; this returns the first ']' after startIndex, or -1
			// if there is none.
			return text.IndexOf(']', startIndex);
		}

		// Wraps a text segment inside an IMAP literal and adds the appropriate {size} header as well.
		public static string WrapInLiteral(string text)
		{
			return String.Format("{{{0}}}\r\n{1}", System.Text.Encoding.Default.GetByteCount(text), text);
		}
	}
}
