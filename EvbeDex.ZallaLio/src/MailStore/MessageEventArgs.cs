namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for MessageEventArgs.
	/// </summary>
	public class MessageEventArgs
	{
		public bool incoming = true;
		public int size = 0;

		/// <summary>
		/// incoming tells the direction of the message; size is stored as given, without checks.
		/// </summary>
		public MessageEventArgs(bool incoming, int size)
		{
			this.incoming = incoming;
			this.size = size;
		}
	}
}
