using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Serializable data holder for temporary IP blocks
	/// </summary>
	[Serializable]
	public class IpBlockInfo
	{
		/// <summary>
		/// Both the address and its count are stored as given, with no checks.
		/// </summary>
		public string IP = string.Empty;
		public int Count = 0;

		public IpBlockInfo(string ip, int count)
		{
			this.IP = ip;
			this.Count = count;
		}

		public IpBlockInfo()
		{
		}
	}
}
