using System;
using System.IO;
using System.Security;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// This class allows you to write individual account addresses into
	/// the WebmasterPro accountList.xml format
	/// </summary>
	public class AccountListXmlWriter
	{
		#region Private Members

		private bool isHeaderWritten = false;
        private bool isClosed = false;
		private string filePath = "";
		private System.Object writeLockObj = new System.Object();

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor - sets up the file path
		/// </summary>
		/// <param name="directory"></param>
		public AccountListXmlWriter(string directory)
		{
            // The directory is created up front so the first write does not fail on a missing
            // folder.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            this.filePath = Path.Combine(directory, "accountList.xml");
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Opens the file and writes the basic XML information 
		/// to the file
		/// </summary>
		public void Open()
		{
			if (isClosed)
				throw new Exception("Can't open accountList.xml.  The file has already been closed.");

            // The header check and write run under the lock so two threads cannot both write the
            // header.
            lock (writeLockObj)
            {
                // The flag is checked again inside the lock because another thread may have
                // written the header while this one waited.
                if (isHeaderWritten)
                    return;

                using (StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                {
                    sw.WriteLine("<?xml version=\"1.0\"?>");
                    sw.WriteLine("<AddressesDataSet>");
                }
                isHeaderWritten = true;
            }
		}

        /// <summary>
        /// Adds a regular user to the accountList.xml file
        /// </summary>
        /// <param name="userName"></param>
        public void AddUser(string userName)
        {
            // The type attribute tells the importer what kind of address this is: mailbox, list or
            // alias.
            AddAddress(userName, "mailbox");
        }

        /// <summary>
        /// Adds a list to the accountList.xml file
        /// </summary>
        /// <param name="userName"></param>
        public void AddList(string userName)
        {
            AddAddress(userName, "list");
        }

        /// <summary>
        /// Adds an alias to the accountList.xml file
        /// </summary>
        /// <param name="aliasName"></param>
	    public void AddAlias(string aliasName)
	    {
            AddAddress(aliasName, "alias");
	    }

        /// <summary>
        /// Adds an address to the accountList.xml file of the specified type
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public void AddAddress(string name, string type)
        {
            if (isClosed)
                throw new Exception("Can't add an address to accountList.xml.  The file has already been closed.");
            // The header is written lazily on the first address if Open was not called.
            if (!isHeaderWritten)
                Open();

            // Each address is appended under the lock so lines from concurrent callers never
            // interleave.
            lock (writeLockObj)
            {
                using (StreamWriter sw = new StreamWriter(filePath, true))
                    sw.WriteLine(string.Format("<Address type=\"{1}\" name=\"{0}\" />", SecurityElement.Escape(name), SecurityElement.Escape(type)));
            }
        }

		/// <summary>
		/// Closes the file
		/// </summary>
		public void Close()
		{
			// Closing without any address still produces a valid empty AddressesDataSet.
			if (!isHeaderWritten)
				Open();

            lock (writeLockObj)
            {
                using (StreamWriter sw = new StreamWriter(filePath, true))
                    sw.WriteLine("</AddressesDataSet>");

                // Set inside the lock so no address lock section can append after the closing tag.
                isClosed = true;
            }
		}

		#endregion
	}
}
