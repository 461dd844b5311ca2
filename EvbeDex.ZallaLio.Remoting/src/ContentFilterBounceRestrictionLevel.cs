using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "Enabled", "Disabled", "RequireSpfPass", "RequireSpfNotFail"
	/// </summary>
	public enum ContentFilterBounceRestrictionLevel
	{
		/// <summary>
		/// Same values as AutoResponseRestrictionLevel, with no zero member.
		/// </summary>
		Enabled = 1,
		Disabled = 2,
		RequireSpfPass = 3,
		RequireSpfNotFail = 4,
	}
}
