namespace EvbeDex.ZallaLio.SPF
{
	/// <summary>
	/// Fail is 0, so a default-initialized result reads as Fail rather than None.
	/// </summary>
	public enum SPFCheckResultType
	{
		Fail,
		Pass,
		Neutral,
		SoftFail,
		TempError,
		PermError,
		None
	}
}
namespace EvbeDex.ZallaLio.SPF
{
	/// <summary>
	/// Meachism Result Type, used by the Mechanism SPF class
	/// </summary>
	public enum MechanismResult
	{
		/// <summary>
		/// Match
		/// </summary>
		Match,
		/// <summary>
		/// Not Match
		/// </summary>
		NotMatch,
		/// <summary>
		/// Excepiton
		/// </summary>
		Exception
	}
	/// <summary>
	/// SPF Mechanism Types
	/// </summary>
	public enum MechanismType
	{
		/// <summary>
		/// All
		/// </summary>
		All,
		/// <summary>
		/// Include
		/// </summary>
		Include,
		/// <summary>
		/// A Record
		/// </summary>
		A,
		/// <summary>
		/// MX Record
		/// </summary>
		Mx,
		/// <summary>
		/// PTR Record
		/// </summary>
		Ptr,
		/// <summary>
		/// IP Address Version 4
		/// </summary>
		Ip4,
		/// <summary>
		/// IP Address Version 6
		/// </summary>
		Ip6,
		/// <summary>
		/// Exists
		/// </summary>
		Exists,
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown
	}
	/// <summary>
	/// SPF mechanism prefixs
	/// </summary>
	public enum MechanismPrefix
	{
		/// <summary>
		/// Neutral or ?
		/// </summary>
		Neutral,
		/// <summary>
		/// Pass or +
		/// </summary>
		Pass,
		/// <summary>
		/// Fail or -
		/// </summary>
		Fail,
		/// <summary>
		/// SoftFail or ~
		/// </summary>
		SoftFail
	}
}
