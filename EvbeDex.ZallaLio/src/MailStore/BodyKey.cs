/*
 * Matches messages whose content contains the search string. The string is uppercased once at
 * construction and then passed to message.Contains on every Match.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for BodyKey.
	/// </summary>
	public class BodyKey : SearchKey
	{
		/**************
		 * Properties *
		 **************/
		string searchStr = "";
		
		/***************
		 * Constructor *
		 ***************/
		public BodyKey(string searchStr)
		{
			this.searchStr = searchStr.ToUpper();
		}


		/*****************
		 * Public Method *
		 *****************/
		public override bool Match(MailMessage message)
		{
			if (message.Contains(searchStr))
				return true;
			return false;
		}
	}
}
