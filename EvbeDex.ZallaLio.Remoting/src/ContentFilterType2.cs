using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "Equals", "DoesntEqual", "Contains", "DoesntContain"
	/// </summary>
	public enum ContentFilterType2
	{
		/// <summary>
		/// Has no begins-with or ends-with members.
		/// </summary>
		Equals = 0,
		DoesntEqual = 1,
		Contains = 2,
		DoesntContain = 3,
	}
}
