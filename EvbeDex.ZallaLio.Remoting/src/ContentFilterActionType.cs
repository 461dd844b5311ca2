using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "None", "Delete", "Forward", "Bounce", "MoveToFolder", "AddHeader", "PrefixSubject"
	/// </summary>
	public enum ContentFilterActionType
	{
		/// <summary>
		/// The numbering is part of the interface; reordering would change stored values.
		/// </summary>
		None = 0,
		Delete = 1,
		Forward = 2,
		Bounce = 3,
		MoveToFolder = 4,
		AddHeader = 5,
		PrefixSubject = 6,
	}
}
