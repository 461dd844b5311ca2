using System;
using System.Xml;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Stores information about a folder to overwrite during the autoCleanMailbox process
    /// </summary>
    public class AutoCleanSetting
    {
        /// <summary>
        /// Folder name on disk
        /// </summary>
        public string FolderName = "";
        /// <summary>
        /// Flag to indicate if the folder is to be cleaned or not
        /// </summary>
        public bool Enabled = false;
        /// <summary>
        /// Minimum size of the folder to trigger cleaning
        /// </summary>
        public int ProcessThresholdMB
        {
            get { return processThresholdMB; }
            set
            {
                // Changing the MB value must reset the cached bytes, or ProcessThresholdBytes
                // would keep returning the old size.
                processThresholdMB = value;

                // Clear out our cached bytes value
                processThresholdBytes = -1;
            }
        }
        private int processThresholdMB = 10;
        /// <summary>
        /// Goal size of the folder after cleaning
        /// </summary>
        public int ProcessGoalMB
        {
            get { return processGoalMB; }
            set
            {
                processGoalMB = value;

                // Clear out our cached bytes value
                processGoalBytes = -1;
            }
        }
        private int processGoalMB = 5;
        /// <summary>
        /// The goal size of the mailbox to interpret as clean
        /// </summary>
        public int ProcessGoalBytes
        {
            get
            {
                if (processGoalBytes == -1)
                    processGoalBytes = ProcessGoalMB * 1024 * 1024;

                return processGoalBytes;
            }
        }
        private int processGoalBytes = -1;
        /// <summary>
        /// The minimum size of a mailbox to conduct a cleaning
        /// </summary>
        public int ProcessThresholdBytes
        {
            get
            {
                // Same lazy cache as the goal: 10 MB gives 10485760 bytes, recomputed only after
                // the MB setter resets the cache to -1.
                if (processThresholdBytes == -1)
                    processThresholdBytes = ProcessThresholdMB * 1024 * 1024;

                return processThresholdBytes;
            }
        }
        private int processThresholdBytes = -1;

        /// <summary>
        /// Constructor with specified values
        /// </summary>
        /// <param name="_folderName">Folder name on disk</param>
        /// <param name="_enabled">Flag to indicate if the folder is to be cleaned or not</param>
        /// <param name="_processThresholdMB">Process threshold goal</param>
        /// <param name="_processGoalMB">Cleaning goal</param>
        public AutoCleanSetting(string _folderName, bool _enabled, int _processThresholdMB, int _processGoalMB)
        {
            this.FolderName = _folderName;
            this.Enabled = _enabled;
            // Assigning through the properties rather than the fields keeps the byte caches reset.
            this.ProcessThresholdMB = _processThresholdMB;
            this.ProcessGoalMB = _processGoalMB;
        }

        /// <summary>
        /// Save settings to an XML writer
        /// </summary>
        /// <param name="writer">XmlTextWriter</param>
        /// <param name="tagName">Tag name to write</param>
        public void SaveToXml(XmlTextWriter writer, string tagName)
        {
            writer.WriteStartElement(tagName);
            writer.WriteElementString("Folder", this.FolderName.ToString());
            writer.WriteElementString("Enabled", this.Enabled.ToString());
            writer.WriteElementString("ProcessThresholdMB", this.ProcessThresholdMB.ToString());
            writer.WriteElementString("ProcessGoalMB", this.ProcessGoalMB.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Load settings from an XML reader
        /// </summary>
        /// <param name="reader">XmlTextReader</param>
        /// <param name="tagName">Tag name to return to</param>
        /// <returns>AutoCleanSetting</returns>
        public static AutoCleanSetting LoadFromXml(XmlTextReader reader, string tagName)
        {
            // Defaults match the field initialisers, so a missing element leaves the same 10 MB
            // threshold and 5 MB goal.
            string folderName = "";
            bool enabled = false;
            int processThresholdMB = 10;
            int processGoalMB = 5;
            string tag = "";

            // Reads forward until the closing tag named tagName; the reader is left on that end
            // element. Tag matching is case-insensitive.
            while (reader.Read())
            {
                // Exit after we're done with this tag
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == tagName.ToLower())
                {
                    break;
                }

                // Keep track of our current tag
                if (reader.NodeType == XmlNodeType.Element)
                    tag = reader.Name;
                // Read in our setting based on our current tag
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (tag.ToLower())
                    {
                        case "folder": folderName = reader.Value; break;
                        // bool.Parse and int.Parse throw on malformed text, so one bad value
                        // aborts the whole load.
                        case "enabled": enabled = bool.Parse(reader.Value); break;
                        case "processthresholdmb": processThresholdMB = int.Parse(reader.Value); break;
                        case "processgoalmb": processGoalMB = int.Parse(reader.Value); break;
                    }
                }
            }

            // A setting without a folder name is dropped and null returned, so callers must check
            // for null.
            if (folderName != "")
                return new AutoCleanSetting(folderName, enabled, processThresholdMB, processGoalMB);
            else
                return null;
        }
    }
}
