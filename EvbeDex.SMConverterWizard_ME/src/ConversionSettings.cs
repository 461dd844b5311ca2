namespace EvbeDex.SMConverterWizard_ME
{
	/// <summary>
	/// Summary description for SmarterMailSettings.
	/// </summary>
	public class SmarterMailSettings
	{
		/// <summary>
		/// The path to SmarterMail's domains folder
		/// </summary>
		public string rootDomainPath = "";
		/// <summary>
		/// The path to SmarterMail's domainList.xml file
		/// </summary>
		public string domainListXmlPath = "";

        /// <summary>
        /// The default ip address for SmarterMail to listen on
        /// </summary>
        public string defaultDomainIP = "";

		/// <summary>
		/// Whether or not to automatically activate/enable the converted domains in SmarterMail
		/// </summary>
		public bool autoActivateDomains = false;
	}

	/// <summary>
	/// Summary description for MailEnableSettings.
	/// </summary>
	public class MailEnableSettings
	{
		public MailEnableSettings()
		{
		}
	}

	/// <summary>
	/// Summary description for MailMaxSettings.
	/// </summary>
	public class MailMaxSettings
	{
		/// <summary>
		/// The full path to MailMax's accounts.mmx file
		/// </summary>
		public string databaseFilePath = "";

		public MailMaxSettings()
		{
		}
	}

	/// <summary>
	/// Container for domain information
	/// </summary>
	public class DomainInfo
	{
		/// <summary>
		/// The name of the domain
		/// </summary>
		public string name = "";
		/// <summary>
		/// The path that the domain exists at
		/// </summary>
		public string path = "";
	}

	/// <summary>
	/// Container for all settings
	/// </summary>
	public class ConversionInfo
	{
		/// <summary>
		/// Loads the license text on first access and caches it; later reads reuse the cached
		/// string.
		/// </summary>
		public string LicenseAgreementText
		{
			get
			{
				// Null means not yet loaded, so a loader that returns null is retried on every
				// access.
				if (licenseAgreementText == null)
				{
					licenseAgreementText = EvbeDex.SMConverterLib.Utility.GetLicenseAgreementText();
				}
				return licenseAgreementText;
			}
		}
		/// <summary>
		/// SmarterMail conversion settings (paths mostly)
		/// </summary>
		public SmarterMailSettings smarterMailSettings = new SmarterMailSettings();
		/// <summary>
		/// Class that handles doing the actual MailEnable to SmarterMail conversion
		/// </summary>
		public MailEnableConversion meConverter = null;

		/// <summary>
		/// The postoffices to convert from MailEnable
		/// </summary>
		public MailEnableHook.PostOffice[] postOffices = null;

		private string licenseAgreementText = null;

		public ConversionInfo()
		{
		}
	}
}
