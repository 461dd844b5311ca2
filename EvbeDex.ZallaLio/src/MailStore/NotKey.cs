namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for NotKey.
	/// </summary>
	public class NotKey : SearchKey
	{
		/**************
		 * Properties *
		 **************/
		private SearchKey searchKey = null;

		/***************
		 * Constructor *
		 ***************/
		public NotKey(SearchKey searchKey)
		{
			this.searchKey = searchKey;
		}

		/*****************
		 * Public Method *
		 *****************/

		public override bool Match(MailMessage message)
		{
			return !this.searchKey.Match(message);
		}
	}
}
