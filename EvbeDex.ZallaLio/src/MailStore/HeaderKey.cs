/*
 * Matches when a named header's value contains the search text, ignoring case by uppercasing both
 * sides; the search text is uppercased once in the constructor.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for HeaderKey.
	/// </summary>
	public class HeaderKey : SearchKey
	{
		/**************
		 * Properties *
		 **************/
		string searchStr = "";
		string headerField = "";
		
		/***************
		 * Constructor *
		 ***************/
		public HeaderKey(string headerField, string searchStr)
		{
			this.headerField = headerField;
			this.searchStr = searchStr.ToUpper();
		}


		/*****************
		 * Public Method *
		 *****************/
		public override bool Match(MailMessage message)
		{
			// An empty search string matches any header value, because IndexOf returns 0 for it.
			string field = message.Header[headerField].ToUpper();
			if (field.IndexOf(searchStr) != -1)
				return true;
			return false;
		}
	}
}
