namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for SessionPingEventArgs.
	/// </summary>
	public class SessionPingEventArgs
	{
		/// <summary>
		/// Carries no data; raising the event is the whole signal.
		/// </summary>
		public SessionPingEventArgs()
		{
			
		}
	}
}
