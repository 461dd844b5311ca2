/*
 * Fixes integer codes 0 to 7 for the eight message fields it names.
 */
namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// ContentFilter.field
	/// </summary>
	public enum ContentFilterField
	{
		Subject = 0,
		FromAddress = 1,
		BodyText = 2,
		ToAddress = 3,
		Sender = 4,
		HeaderText = 5,
		SendingServerIP = 6,
		SpamWeight = 7
	}
}
