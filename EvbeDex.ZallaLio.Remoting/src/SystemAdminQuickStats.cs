using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Statistics that are used in the quick stats portion of ISystemAdmin Remoting.
	/// </summary>
	[Serializable]
	public class SystemAdminQuickStats
	{
		/// <summary>
		/// Total uptime for the service.
		/// </summary>
		public TimeSpan upTime;

		/// <summary>
		/// Total number of sites configured.
		/// </summary>
		public int totalSites = 0;

		/// <summary>
		/// Total number of sites that can be configured.
		/// </summary>
		public int maxSites = 0;
		
		/// <summary>
		/// Total number of users configured.
		/// </summary>
		public int totalUsers = 0;

		/// <summary>
		/// Total number of users that can be configured.
		/// </summary>
		public int maxUsers = 0;

		/// <summary>
		/// Array containing total and free spcae for each drive on the server.
		/// </summary>
		public DriveData[] driveData = new DriveData[0];

		/// <summary>
		/// Number of SMTP currently active.
		/// </summary>
		public int smtpThreads = 0;

		/// <summary>
		/// Number of POP threads currently running.
		/// </summary>
		public int popThreads = 0;

		/// <summary>
		/// Number of IMAP threads currently running.
		/// </summary>
		public int imapThreads = 0;

		/// <summary>
		/// Number of relay send threads currently active.
		/// </summary>
		public int relayThreads = 0;

		/// <summary>
		/// Size of the SMTP spool folder.
		/// </summary>
		public int spoolSize = 0;

		/// <summary>
		/// Percentage of CPU being used.
		/// </summary>
		public int CPU = -1;

		/// <summary>
		/// Percentage of memory being used by system.
		/// </summary>
		public int ProcessMemory = -1;

        /// <summary>
        /// CPU and ProcessMemory start at -1, which lets a reader tell "not measured" apart from a
        /// real 0 percent.
        /// </summary>
        public SystemAdminQuickStats()
        {}
	}

	/// <summary>
	/// Contains information about a drive
	/// </summary>
	[Serializable]
	public class DriveData
	{
		/// <summary>
		/// Drive letter
		/// </summary>
		public string letter = "";

		/// <summary>
		/// Total space on the drive in bytes
		/// </summary>
		public long totalspace = 0;

		/// <summary>
		/// Free space on the drive in bytes
		/// </summary>
		public long freespace = 0;

        /// <summary>
        /// Space values are bytes held in long, since drive sizes overflow int above about 2 GB.
        /// </summary>
        public DriveData()
        {}
	}
}
