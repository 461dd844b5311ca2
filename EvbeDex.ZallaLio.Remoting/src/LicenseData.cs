using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for License Data
	/// </summary>
	[Serializable]
	public class LicenseData
	{
		/// <summary>
		/// License key is now the Activation Id
		/// </summary>
		public string licenseKey = "";
		/// <summary>
		/// The default license allows 1 domain and 10 users, and starts out not activated.
		/// </summary>
		public string activationString = "";
		public string machineName = "";
		public string masterProductName = "SmarterMail";
		public string masterProductVersion = "1";
		public bool isActivated = false;
		public int domainLicenses = 1;
		public int userLicenses = 10;
	}
}
