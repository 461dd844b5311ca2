/*
 * Holds three temporary IP blocking settings: connection threshold, block period and watch period,
 * all zero by default.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Summary description for TemporaryIPBlockingData.
	/// </summary>
	[Serializable]
	public class TemporaryIPBlockingData
	{
		public int tempBlockConnectionThreshold = 0;
		public int tempBlockPeriod = 0;
		public int tempBlockWatchPeriod = 0;

		public TemporaryIPBlockingData()
		{
		}
	}
}
