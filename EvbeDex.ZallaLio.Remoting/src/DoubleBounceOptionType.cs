using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "Delete", "SendToPostmaster"
	/// </summary>
	public enum DoubleBounceOptionType
	{
		/// <summary>
		/// Matches the Delete default in GlobalMailSettingsData.
		/// </summary>
		Delete = 0,
		SendToPostmaster = 1,
	}
}
