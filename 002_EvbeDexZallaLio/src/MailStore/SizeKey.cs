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
			// Bounds are inclusive in both directions: with size 100, a 100-byte message matches
			// both SMALLER and LARGER.
			if (lessThan && message.Size <= size)
				return true;
			else if (lessThan == false && message.Size >= size)
				return true;

			return false;
		}
	}
}
