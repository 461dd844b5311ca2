using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "And", "Or"
	/// </summary>
	public enum ContentFilterGroupMatchType
	{
		/// <summary>
		/// Zero is And, so a default value means every condition must match.
		/// </summary>
		And = 0,
		Or = 1,
	}
}
