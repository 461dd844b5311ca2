using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "None", "OncePerDayPerSender"
	/// </summary>
	public enum AutoResponseRestrictionType
	{
		/// <summary>
		/// Zero is None, so a default value means no restriction.
		/// </summary>
		None = 0,
		OncePerDayPerSender = 1,
	}
}
