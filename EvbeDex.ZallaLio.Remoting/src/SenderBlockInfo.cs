using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Serializable data holder for temporary sender blocks
	/// </summary>
	[Serializable]
	public class SenderBlockInfo
	{
		public string sender = string.Empty;

		/// <summary>
		/// The sender is stored as given, with no checks.
		/// </summary>
		public SenderBlockInfo(string sender)
		{
			this.sender = sender;
		}

		public SenderBlockInfo()
		{
		}
	}
}
