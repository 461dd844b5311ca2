using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data containing union of ServerStatInfo and the data element statLastServiceStartTime for use
	/// with event log specific stats
	/// </summary>
	[Serializable]
	public class ServerStatInfoGroup
	{
		/// <summary>
		/// The stat fields are not set here and stay null until assigned.
		/// </summary>
		public ServerStatInfo CurrentStats;
		public ServerStatInfo StatAvgLast5Min;
		public ServerStatInfo StatAvgLastHour;
		public ServerStatInfo StatAvgLastDay;
		public ServerStatInfo StatAvgSinceUp;
		public DateTime LastServiceStart { get { return _LastServiceStart; } set { _LastServiceStart = value; } }
		/// <summary>
		/// Set to the time the object is built, not the time the service started, until a value is
		/// assigned.
		/// </summary>
		protected DateTime _LastServiceStart = DateTime.Now;
		public ulong messagesDelivered = 0;
	}
}
