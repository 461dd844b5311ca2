using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for one spam check the server offers
	/// </summary>
	[Serializable]
	public class SpamCheckData
	{
		public string name = "";
		public string description = "";
		public bool enabled = false;
		public int weight = 10;
	}
}
