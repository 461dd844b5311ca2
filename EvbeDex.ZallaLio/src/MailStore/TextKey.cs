/*
 * Searches a message's whole header text, then its content, for a string that was uppercased at
 * construction.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for TextKey.
	/// </summary>
	public class TextKey : SearchKey
	{
		/**************
		 * Properties *
		 **************/
		string searchStr = "";
		
		/***************
		 * Constructor *
		 ***************/
		public TextKey(string searchStr)
		{
			this.searchStr = searchStr.ToUpper();
		}


		/*****************
		 * Public Method *
		 *****************/
		public override bool Match(MailMessage message)
		{
			// The header text is uppercased before comparing; the content check is left to
			// message.Contains.
			if (message.Header.ToString().ToUpper().IndexOf(searchStr) != -1)
				return true;
			else if (message.Contains(searchStr))
				return true;
			return false;
		}
	}
}
