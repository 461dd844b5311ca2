/*
 * Fixes integer codes 0 to 5 for six string comparisons, negations included.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// ContentFilter.type
	/// </summary>
	public enum ContentFilterType
	{
		Equals = 0,
		DoesntEqual = 1,
		BeginsWith = 2,
		EndsWith = 3,
		Contains = 4,
		DoesntContain = 5
	}
}
