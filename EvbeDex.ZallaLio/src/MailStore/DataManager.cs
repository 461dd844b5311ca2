using System.Data;
using System.IO;
using System.Reflection;

using EvbeDex.ZallaLio.MailStore.DataSets;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// This class manages zallalio configuration settings
	/// </summary>
	public class DataManager
	{
		/// <summary>
		/// Store for the mail configuration
		/// </summary>
		public GlobalSettings mailConfigSettings = null;

        /// <summary>
        /// The mail root path (the one with bin)
        /// </summary>
        public static string mailRootPath = "";
        private static string bayesianStatFilePath = "";
        private static string bayesianStatFilePathCopy1 = "";
        private static string bayesianStatFilePathCopy2 = "";
        private static string bayesianStatFilePathDefault = "";
        private static string bayesianStatFileTempPath = "";
        private static string bayesianType1SpamPath = "";
        private static string bayesianType2SpamPath = "";
        private static string bayesianType1HamPath = "";
        private static string bayesianType2HamPath = "";
        private static string bayesianType3HamPath = "";
        static DataManager()
        {
            // Data files live beside the executing assembly.
            mailRootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Path for the bayesian token database
        /// </summary>
        public static string BayesianStatFilePath
        {
            get
            {
                // Paths are built once on first access and cached.
                if (bayesianStatFilePath.Length == 0)
                    bayesianStatFilePath = Path.Combine(mailRootPath, "bayes.dat");
                return bayesianStatFilePath;
            }
        }
        /// <summary>
        /// Path for the bayesian token database
        /// </summary>
        public static string BayesianStatFilePathCopy1
        {
            get
            {
                if (bayesianStatFilePathCopy1.Length == 0)
                    bayesianStatFilePathCopy1 = Path.Combine(mailRootPath, "bayes1.dat");
                return bayesianStatFilePathCopy1;
            }
        }
        /// <summary>
        /// Path for the bayesian token database
        /// </summary>
        public static string BayesianStatFilePathCopy2
        {
            get
            {
                if (bayesianStatFilePathCopy2.Length == 0)
                    bayesianStatFilePathCopy2 = Path.Combine(mailRootPath, "bayes2.dat");
                return bayesianStatFilePathCopy2;
            }
        }
        /// <summary>
        /// Path for the bayesian token database
        /// </summary>
        public static string BayesianStatFilePathDefault
        {
            get
            {
                if (bayesianStatFilePathDefault.Length == 0)
                    bayesianStatFilePathDefault = Path.Combine(mailRootPath, "bayes_default.dat");
                return bayesianStatFilePathDefault;
            }
        }
        /// <summary>
        /// Path for the bayesian token database
        /// </summary>
        public static string BayesianStatFileTempPath
        {
            get
            {
                if (bayesianStatFileTempPath.Length == 0)
                    bayesianStatFileTempPath = Path.Combine(mailRootPath, "bayesTemp.dat");
                return bayesianStatFileTempPath;
            }
        }

        /// <summary>
        /// Absolute path for the Spam\Type1 directory
        /// </summary>
        public static string BayesianType1SpamPath
        {
            get
            {
                if (bayesianType1SpamPath.Length == 0)
                    bayesianType1SpamPath = Path.Combine(mailRootPath, @"Spam\Type1");
                return bayesianType1SpamPath;
            }
        }

        /// <summary>
        /// Absolute path for the Spam\Type2 directory
        /// </summary>
        public static string BayesianType2SpamPath
        {
            get
            {
                if (bayesianType2SpamPath.Length == 0)
                    bayesianType2SpamPath = Path.Combine(mailRootPath, @"Spam\Type2");
                return bayesianType2SpamPath;
            }
        }

        /// <summary>
        /// Absolute path for the Ham\Type1 directory
        /// </summary>
        public static string BayesianType1HamPath
        {
            get
            {
                if (bayesianType1HamPath.Length == 0)
                    bayesianType1HamPath = Path.Combine(mailRootPath, @"Ham\Type1");
                return bayesianType1HamPath;
            }
        }

        /// <summary>
        /// Absolute path for the Ham\Type2 directory
        /// </summary>
        public static string BayesianType2HamPath
        {
            get
            {
                if (bayesianType2HamPath.Length == 0)
                    bayesianType2HamPath = Path.Combine(mailRootPath, @"Ham\Type2");
                return bayesianType2HamPath;
            }
        }

        /// <summary>
        /// Absolute path for the Ham\Type3 directory
        /// </summary>
        public static string BayesianType3HamPath
        {
            get
            {
                if (bayesianType3HamPath.Length == 0)
                    bayesianType3HamPath = Path.Combine(mailRootPath, @"Ham\Type3");
                return bayesianType3HamPath;
            }
        }

		/// <summary>
		/// Gets the domains data set
		/// </summary>
		/// <returns>Domains data set</returns>
		public static DomainsDataSet GetDomainsData()
		{
			DomainsDataSet domainsDS = new DomainsDataSet();
			ReadDataSet(domainsDS, mailRootPath, "domainList");
			return domainsDS;
		}

		/// <summary>
		/// Saves the specified domains data set to the domainList.xml
		/// </summary>
		/// <param name="domainsDS">Domains data set</param>
		/// <returns>True if the save was successful</returns>
        public static bool Save(DomainsDataSet domainsDS)
        {
            return SaveDataSet(domainsDS, mailRootPath, "domainList");
        }

		/// <summary>
		/// Gets the addresses data set
		/// </summary>
		/// <param name="directory">Directory containing the addresses dataset</param>
		/// <returns>Addresses data set</returns>
		public static AddressesDataSet GetAddressesDataSet(string directory)
		{
			AddressesDataSet addressesDS = new AddressesDataSet();
			ReadDataSet(addressesDS, directory, "accountList");
			return addressesDS;
		}

		/// <summary>
		/// Saves the specified addresses data set to the accountList.xml
		/// </summary>
		/// <param name="addressesDS">Addresses data set</param>
        /// <param name="directory">Directory to save the file to</param>
		/// <returns>True if the save was successful</returns>
        public static bool Save(AddressesDataSet addressesDS, string directory)
        {
            return SaveDataSet(addressesDS, directory, "accountList");
        }

		/// <summary>
		/// Gets the specified lists data set
		/// </summary>
        /// <param name="directory">Directory containing the lists dataset</param>
		/// <returns>Lists data set</returns>
        public static ListDataSet GetListDataSet(string directory)
		{
            ListDataSet listDS = new ListDataSet();
            ReadDataSet(listDS, directory, "list");
			return listDS;
		}

		/// <summary>
		/// Saves the specified lists data set to the list.xml
		/// </summary>
        /// <param name="listDS">Lists data set</param>
        /// <param name="directory">Directory to save the file to</param>
		/// <returns>True if the save was successful</returns>
        public static bool Save(ListDataSet listDS, string directory)
        {
            return SaveDataSet(listDS, directory, "list");
        }

        /// <summary>
        /// Gets the alias data set
        /// </summary>
        /// <param name="directory">Directory containing the alias dataset</param>
        /// <returns>alias data set</returns>
        public static AliasDataSet GetAliasDataSet(string directory)
        {
            AliasDataSet aliasDS = new AliasDataSet();
            ReadDataSet(aliasDS, directory, "aliasList");
            return aliasDS;
        }

        /// <summary>
        /// Saves the specified alias data set to the aliasList.xml
        /// </summary>
        /// <param name="aliasDS">alias data set</param>
        /// <param name="directory">Directory to save the file to</param>
        /// <returns>True if the save was successful</returns>
        public static bool Save(AliasDataSet aliasDS, string directory)
        {
            return SaveDataSet(aliasDS, directory, "aliasList");
        }

        /// <summary>
        /// Gets the addressBook data set
		/// </summary>
		/// <param name="directory">Directory containing the addressBook dataset</param>
        /// <returns>addressBook data set</returns>
        public static AddressBookDataSet GetAddressBookDataSet(string directory)
        {
            AddressBookDataSet addressBookDS = new AddressBookDataSet();
            ReadDataSet(addressBookDS, directory, "addressBook");
            return addressBookDS;
        }

        /// <summary>
        /// Saves the specified addressBook data set to the addressBook.xml
        /// </summary>
        /// <param name="addressBookDS">addressBook data set</param>
        /// <param name="directory">Directory to save the file to</param>
        /// <returns>True if the save was successful</returns>
        public static bool Save(AddressBookDataSet addressBookDS, string directory)
        {
            return SaveDataSet(addressBookDS, directory, "addressBook");
        }
		
		/// <summary>
		/// Reads in the XML file to the data set, restoring it from the backup if it is missing
		/// </summary>
		/// <param name="dataSet">Data set to store the XML content</param>
		/// <param name="directory">Path to the fileName</param>
		/// <param name="fileName">Name of the file to read</param>
		private static void ReadDataSet(DataSet dataSet, string directory, string fileName)
		{
            string xmlFileName = Path.Combine(directory, string.Format("{0}.xml", fileName));
            string xmlBakFileName = Path.Combine(directory, string.Format("{0}_bak.xml", fileName));
			// A corrupt main file is read from the backup, and without a backup its error reaches
			// the caller; a missing main file is restored from the backup.
			if (File.Exists(xmlFileName))
			{
				try
				{
					dataSet.ReadXml(xmlFileName);
				}
                catch
                {
                    if (!File.Exists(xmlBakFileName))
                        throw;
                    dataSet.Clear();
                    dataSet.ReadXml(xmlBakFileName);
                }
			}
            else if (File.Exists(xmlBakFileName))
            {
                // The backup is copied back as the main file before reading; a failure here
                // propagates to the caller.
                File.Copy(xmlBakFileName, xmlFileName);
                dataSet.ReadXml(xmlFileName);
            }
		}

        /// <summary>
        /// Commits a temp file to the actual file (renaming it as a backup), with a backup associated
        /// </summary>
        /// <param name="TempFilename">file to commit from</param>
        /// <param name="BackupFilename">file to use as a backup (will be deleted if exists)</param>
        /// <param name="ActualFilename">file to overwrite (will be renamed if exists)</param>
        /// <returns>True if the commit was successful</returns>
        public static bool CommitTempFile(string TempFilename, string BackupFilename, string ActualFilename)
        {
            try
            {
                // Order matters: remove the old backup, move the current file to backup, then move
                // the temp file in, so a valid copy exists at each step.
                if (File.Exists(TempFilename))
                {
                    // Delete the old backup
                    if (File.Exists(BackupFilename))
                        File.Delete(BackupFilename);
                    // Rename the actual file to the backup
                    if (File.Exists(ActualFilename))
                        File.Move(ActualFilename, BackupFilename);
                    // Rename the temp file to the actual file
                    File.Move(TempFilename, ActualFilename);
                }
            }
            catch
            {
                // Any failure returns false and may leave the files part-way through the swap.
                return false;
            }
            return true;

        }

		/// <summary>
		/// Saves the specified data set to the specified file in the given directory
		/// </summary>
		/// <param name="dataSet">Data set to store the XML content</param>
		/// <returns>True if the save was successful</returns>
		private static bool SaveDataSet(DataSet dataSet, string directory, string fileName)
		{
			string xmlFileName = Path.Combine(directory, string.Format("{0}.xml", fileName));
			string xmlTempFileName = Path.Combine(directory, string.Format("{0}_temp.xml", fileName));
            string xmlBakFileName = Path.Combine(directory, string.Format("{0}_bak.xml", fileName));

			try
			{
                // Write out to a temp file
				dataSet.WriteXml(xmlTempFileName, System.Data.XmlWriteMode.WriteSchema);
                // Save the temp file as the new xml file
                if (File.Exists(xmlTempFileName))
				{
                    // Delete the old backup
					if (File.Exists(xmlBakFileName))
						File.Delete(xmlBakFileName);
                    // Rename the actual file to the backup
					if (File.Exists(xmlFileName))
						File.Move(xmlFileName, xmlBakFileName);                    
                    // Rename the temp file to the actual file
					File.Move(xmlTempFileName, xmlFileName);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
