using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "AutoPurge", "MarkDeleted", "MarkDeletedAndHide", "MoveToDeletedFolder"
	/// </summary>
	public enum DeleteOptionType
	{
		/// <summary>
		/// Zero is AutoPurge, so a default value means messages are purged.
		/// </summary>
		AutoPurge = 0,
		MarkDeleted = 1,
		MarkDeletedAndHide = 2,
		MoveToDeletedFolder = 3,
	}
}
