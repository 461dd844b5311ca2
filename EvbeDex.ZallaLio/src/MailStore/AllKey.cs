namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for AllKey.
	/// </summary>
	public class AllKey : SearchKey
	{
		/// <summary>
		/// Matches every message and never narrows the result.
		/// </summary>
		public override bool Match(MailMessage message)
		{
			return true;
		}
	}
}
