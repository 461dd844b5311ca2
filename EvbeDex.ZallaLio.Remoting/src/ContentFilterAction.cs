/*
 * Assigns fixed integer codes 0 to 3 to four message handling actions.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// ContentFilter.action
	/// </summary>
	public enum ContentFilterAction
	{
		DeleteMessage = 0,
		ForwardMessage = 1,
		BounceMessageToSender = 2,
		MoveToFolder = 3
	}
}
