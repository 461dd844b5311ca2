/*
 * Keeps domainList.xml in step with two in-memory tables, one mapping domain names to directories
 * and one mapping domain alias names to domain names. The constructor reads the entries the file
 * already holds into the tables and then rewrites the file from them, so afterwards the file ends
 * with the bare closing tag that the append path depends on. A new name is appended by seeking
 * back over that closing tag and writing the new element followed by the tag again. Replacing a
 * name that is already known falls back to a full rewrite. Additions and rewrites share one lock
 * object.
 */
using System;
using System.IO;
using System.Collections;
using System.Security;
using System.Xml;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// This class allows you to write individiual domain information into
	/// the WebmasterPro domainList.xml format
	/// </summary>
	public class DomainListXmlWriter
	{
		#region Private Members

        /// <summary>
        /// Set when an add replaced an existing entry and cleared again by Rewrite, so it only
        /// marks a pending full rewrite between the table update and the write.
        /// </summary>
        private bool rewrite;
        private string filePath = "";
        /// <summary>
        /// When false, adding a name that is already known leaves both the table and the file
        /// unchanged; when true, the new value replaces the old one.
        /// </summary>
        private bool overwrite = true;
        private System.Object writeLockObj = new System.Object();
        /// <summary>
        /// Keys are trimmed, lower-case names and values are stored as given, so only the name
        /// lookup ignores case and surrounding spaces.
        /// </summary>
        private Hashtable domainHash = new Hashtable();
        private Hashtable domainAliasHash = new Hashtable();

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor - sets up the file path
		/// </summary>
		/// <param name="filePath"></param>
		public DomainListXmlWriter(string filePath, bool overwrite)
		{
			this.overwrite = overwrite;
			this.filePath = filePath;
            LoadCurrentDomains();
            Rewrite();
		}

		#endregion

		#region Public Members

        public void LoadCurrentDomains()
        {
            try
            {
                using (XmlTextReader reader = new XmlTextReader(filePath))
                {
                    // With a null resolver, DTDs and other external resources referenced by the
                    // file are not fetched while it is read.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Element names are matched without regard to case, and only start
                            // tags are handled; the data comes from attributes, so element content
                            // is ignored.
                            switch (reader.Name.ToLower())
                            {
                                case ("domain"):
                                    LoadDomain(reader);
                                    break;
                                case ("domainalias"):
                                    LoadDomainAlias(reader);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            // Only a missing file starts an empty list; any other error is thrown before the
            // constructor's Rewrite could replace the domains that could not be read.
            catch (FileNotFoundException)
            { }
        }

        private void LoadDomain(XmlTextReader reader)
        {
            string name = reader.GetAttribute("name");
            string directory = reader.GetAttribute("directory");
            // An element missing either attribute is skipped rather than stored with a null value.
            if (name == null || directory == null)
                return;
            // The first occurrence wins: a later Domain named "Example.com" after "example.com" is
            // dropped.
            string keyName = name.Trim().ToLower();
            if (!domainHash.Contains(keyName))
                domainHash.Add(keyName, directory);
        }

        private void LoadDomainAlias(XmlTextReader reader)
        {
            string aliasName = reader.GetAttribute("name");
            string domainName = reader.GetAttribute("domain");
            if (aliasName == null || domainName == null)
                return;
            string keyName = aliasName.Trim().ToLower();
            if (!domainAliasHash.Contains(keyName))
                domainAliasHash.Add(keyName, domainName);
        }

        /// <summary>
        /// Truncates the file and writes every table entry again; Hashtable enumeration does not
        /// follow insertion order, so entries can come out in a different order than they were
        /// added.
        /// </summary>
        private void Rewrite()
        {
            lock (writeLockObj)
            {
                using (StreamWriter sw = new StreamWriter(filePath, false))
                {
                    sw.WriteLine("<?xml version=\"1.0\"?>");
                    sw.WriteLine("<DomainList>");
                    foreach (string key in domainHash.Keys)
                        sw.WriteLine(string.Format("<Domain name=\"{0}\" directory=\"{1}\" />", SecurityElement.Escape(key), SecurityElement.Escape((string)domainHash[key])));
                    foreach (string key in domainAliasHash.Keys)
                        sw.WriteLine(string.Format("<DomainAlias name=\"{0}\" domain=\"{1}\"></DomainAlias>", SecurityElement.Escape(key), SecurityElement.Escape((string)domainAliasHash[key])));
                    // Written without a trailing newline, so the file ends with exactly the 13
                    // characters of "</DomainList>" that the append path seeks back over.
                    sw.Write("</DomainList>");
                }
                rewrite = false;
            }
        }

        public void AddDomain(string domainName, string domainPath)
        {
            // Only the name is normalized and the directory is kept exactly as given; for example
            // " Example.COM " becomes the key "example.com".
            domainName = domainName.Trim().ToLower();

            // The same lock as Rewrite, so the tables never change while it writes them out.
            lock (writeLockObj)
            {
                // Replacing a known domain changes an entry already in the file, which cannot be
                // patched in place, so the whole file is rewritten; without overwrite it is kept.
                if (domainHash.Contains(domainName))
                {
                    if (!this.overwrite)
                        return;
                    domainHash[domainName] = domainPath;
                    rewrite = true;
                }
                else
                    domainHash.Add(domainName, domainPath);
            }

            // Rewrite takes the lock itself, so it is called after the block above has released
            // it.
            if (rewrite)
            {
                Rewrite();
                return;
            }

            lock (writeLockObj)
            {
                // File.OpenWrite does not truncate, so the existing content stays and only the
                // tail is overwritten and extended.
                using (StreamWriter sw = new StreamWriter(File.OpenWrite(filePath)))
                {
                    // 13 is the length of "</DomainList>"; the new element overwrites that tag and
                    // the tag is written again after it. If the file ended any other way, for
                    // example with a trailing newline, the write would land in the wrong place.
                    sw.BaseStream.Seek(-13, SeekOrigin.End);
                    sw.WriteLine(string.Format("<Domain name=\"{0}\" directory=\"{1}\" />", SecurityElement.Escape(domainName), SecurityElement.Escape(domainPath)));
                    sw.Write("</DomainList>");
                }
            }
        }

        public void AddDomainAlias(string domainAliasName, string domainName)
        {
            // The same replace-or-skip rules as AddDomain apply; the target domain name is stored
            // as given, not normalized.
            domainAliasName = domainAliasName.Trim().ToLower();

            lock (writeLockObj)
            {
                if (domainAliasHash.Contains(domainAliasName))
                {
                    if (!this.overwrite)
                        return;
                    domainAliasHash[domainAliasName] = domainName;
                    rewrite = true;
                }
                else
                    domainAliasHash.Add(domainAliasName, domainName);
            }

            if (rewrite)
            {
                Rewrite();
                return;
            }

            lock (writeLockObj)
            {
                using (StreamWriter sw = new StreamWriter(File.OpenWrite(filePath)))
                {
                    // The same 13-character step back over the closing tag as in AddDomain.
                    sw.BaseStream.Seek(-13, SeekOrigin.End);
                    sw.WriteLine(string.Format("<DomainAlias name=\"{0}\" domain=\"{1}\" />", SecurityElement.Escape(domainAliasName), SecurityElement.Escape(domainName)));
                    sw.Write("</DomainList>");
                }
            }
        }

		#endregion
	}
}
