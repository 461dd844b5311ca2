/*
 * Tallies connections per name; CompareTo negates the count comparison, so sorting puts the
 * largest counts first.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for ServerConnection.
	/// </summary>
	[Serializable]
	public class ServerConnection : IComparable
	{
		public string connectedName = "";
		public int count = 0;

		public int CompareTo(object obj)
		{
			return -count.CompareTo(((ServerConnection)obj).count);
		}
	}
}
