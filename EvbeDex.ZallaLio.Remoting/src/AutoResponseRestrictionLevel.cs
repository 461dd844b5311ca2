using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "Enabled", "Disabled", "RequireSpfPass", "RequireSpfNotFail"
	/// </summary>
	public enum AutoResponseRestrictionLevel
	{
		/// <summary>
		/// Values start at 1, so a default of zero matches no named level.
		/// </summary>
		Enabled = 1,
		Disabled = 2,
		RequireSpfPass = 3,
		RequireSpfNotFail = 4,
	}
}
