namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for SearchKey.
	/// </summary>
	public abstract class SearchKey
	{
		/// <summary>
		/// Returns true when the message satisfies this criterion; DoSearch requires every key in
		/// its list to match.
		/// </summary>
		public abstract bool Match(MailMessage message);
	}
}
