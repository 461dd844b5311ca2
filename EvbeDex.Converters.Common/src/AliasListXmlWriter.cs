using System;
using System.IO;
using System.Security;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// This class allows you to write individual alias information into
	/// the WebmasterPro aliasList.xml format
	/// </summary>
	public class AliasListXmlWriter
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
		public AliasListXmlWriter(string directory)
		{
            // The directory is created here so the first Open can create the file inside it.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            this.filePath = Path.Combine(directory, "aliasList.xml");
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
				throw new Exception("Can't open aliasList.xml.  The file has already been closed.");

            lock (writeLockObj)
            {
                if (isHeaderWritten)
                    return;

                // The file is opened for writing only while sharing reads, so other readers may
                // watch it during the migration.
                using (StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                {
                    sw.WriteLine("<?xml version=\"1.0\" standalone=\"yes\"?>");
                    // The default namespace on the root element has to match the one used on each
                    // Address attribute below.
                    sw.WriteLine("<AliasDataSet xmlns=\"http://tempuri.org/AliasDataSet.xsd\">");
                }
                isHeaderWritten = true;
            }
		}

        /// <summary>
        /// Adds an alias address to the file
        /// </summary>
        /// <param name="name"></param>
        public void AddAddress(string name)
        {
            if (isClosed)
                throw new Exception("Can't add an address to aliasList.xml.  The file has already been closed.");
            // The header is written lazily if the caller adds an address without calling Open.
            if (!isHeaderWritten)
                Open();

            lock (writeLockObj)
            {
                using (StreamWriter sw = new StreamWriter(filePath, true))
                    sw.WriteLine(string.Format("<Address d2p1:address=\"{0}\" xmlns:d2p1=\"http://tempuri.org/AliasDataSet.xsd\" />", SecurityElement.Escape(name)));
            }
        }

		/// <summary>
		/// Closes the file
		/// </summary>
		public void Close()
		{
			// An unopened writer still produces a header and closing tag, giving an empty
			// AliasDataSet.
			if (!isHeaderWritten)
				Open();

            lock (writeLockObj)
            {
                using (StreamWriter sw = new StreamWriter(filePath, true))
                    sw.WriteLine("</AliasDataSet>");

                // Set under the lock so no AddAddress call can append after the closing tag.
                isClosed = true;
            }
		}

		#endregion
	}
}
