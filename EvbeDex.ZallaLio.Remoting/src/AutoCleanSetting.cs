using System;
namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Used to control how to auto clean folders.
	/// </summary>
	[Serializable]
	public class AutoCleanSetting
	{
        /// <summary>
		/// Name of the folder
		/// </summary>
		public string FolderName = "";

		/// <summary>
		/// Whether to enable autoclean on this folder.
		/// </summary>
		public bool Enabled = false;

		/// <summary>
		/// At what MB mark to run autoclean.
		/// </summary>
		public int ProcessThresholdMB = 10;

		/// <summary>
		/// How much MB goal the autoclean.
		/// </summary>
		public int ProcessGoalMB = 5;

        /// <summary>
        /// Initializes an autoclean setting with specified intial values.
        /// </summary>
        /// <param name="_folderName"></param>
        /// <param name="_enabled"></param>
        /// <param name="_processThresholdMB"></param>
        /// <param name="_processGoalMB"></param>
		public AutoCleanSetting( string _folderName, bool _enabled, int _processThresholdMB, int _processGoalMB )
		{
			// Values are stored as given; nothing checks that the goal is below the threshold or
			// that either is positive.
			FolderName = _folderName;
            Enabled = _enabled;
			ProcessThresholdMB = _processThresholdMB;
			ProcessGoalMB = _processGoalMB;
		}
	}
}
