/*
 * Matches a message whose size is strictly below or strictly above a set limit, depending on
 * lessThan.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for SizeKey.
	/// </summary>
	public class SizeKey : SearchKey
	{
		int size = 0;
		bool lessThan = false;
		
		public SizeKey(int size, bool lessThan)
		{
			this.size = size;
			this.lessThan = lessThan;
		}

		public override bool Match(MailMessage message)
		{
			// Equal sizes never match.
			if (lessThan && message.Size < size)
				return true;
			else if (lessThan == false && message.Size > size)
				return true;

			return false;
		}
	}
}
