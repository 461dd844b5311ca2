/*
 * The constructor takes a position and the argument array by reference but reads neither; Match
 * returns false for every message.
 */
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for ParenthesizedKey.
	/// </summary>
	public class ParenthesizedKey : SearchKey
	{
		ArrayList searchKeyList = new ArrayList();
		
		public ParenthesizedKey(ref int index, ref string[] arguments)
		{
		}

		public override bool Match(MailMessage message)
		{
			return false;
		}
	}
}
