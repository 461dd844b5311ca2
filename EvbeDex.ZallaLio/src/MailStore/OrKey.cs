/*
 * Holds two search keys; Match returns false for any message and consults neither key.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for OrKey.
	/// </summary>
	public class OrKey : SearchKey
	{
		private SearchKey searchKey1 = null;
		private SearchKey searchKey2 = null;

		public OrKey(SearchKey searchKey1, SearchKey searchKey2)
		{
			this.searchKey1 = searchKey1;
			this.searchKey2 = searchKey2;
		}

		public override bool Match(MailMessage message)
		{
			return false;
		}
	}
}
