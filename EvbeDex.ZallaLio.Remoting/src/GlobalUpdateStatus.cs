using System;
namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Used to get the global update status.
	/// </summary>
	[Serializable]
	public class GlobalUpdateStatus
	{
        /// <summary>
		/// Whether the global update is running.
		/// </summary>
		public bool isRunning = false;
		
		/// <summary>
		/// Total number of commands queued for global update, will be the scale division
		/// between 0 and this for the progress bar.
		/// </summary>
		public int totalUpdateCount = 0;

		/// <summary>
		/// Number of commands that have been processed up to the point, this will go from 
		/// 0 to totalUpdateCount.
		/// </summary>
		public int finishedCount = 0;

        /// <summary>
        /// Parameterless constructor leaves the status idle with zero counts, so a progress bar
        /// built from it shows nothing done.
        /// </summary>
        public GlobalUpdateStatus()
        {}

        /// <summary>
        /// The caller keeps finishedCount within 0 to totalUpdateCount; this constructor does not
        /// clamp it.
        /// </summary>
        public GlobalUpdateStatus( bool isRunning, int totalUpdateCount, int finishedCount )
        {
            this.isRunning = isRunning;
            this.totalUpdateCount = totalUpdateCount;
            this.finishedCount = finishedCount;
        }
	}
}
