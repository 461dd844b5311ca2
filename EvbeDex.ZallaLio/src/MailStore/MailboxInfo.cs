/*
 * Serializable pair of a mailbox name and its size; ToString returns only the name, so list
 * displays show it.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for MailboxInfo.
	/// </summary>
	[Serializable]
	public class MailboxInfo
	{
		public string name = "";
		public long size = 0;

		public MailboxInfo(string name, long size)
		{
			this.name = name;
			this.size = size;
		}

		public override string ToString()
		{
			return name;
		}
	}

}
