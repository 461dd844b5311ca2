/*
 * Holds temporary sender blocking settings: watch period, block period and maximum bad sessions,
 * each zero until assigned.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for TemporarySenderBlockingData.
	/// </summary>
	[Serializable]
	public class TemporarySenderBlockingData
	{
		public int badSenderTempWatchPeriod = 0;
		public int badSenderTempBlockPeriod = 0;
		public int badSenderMaxBadSessions = 0;

		public TemporarySenderBlockingData() { }
	}
}
