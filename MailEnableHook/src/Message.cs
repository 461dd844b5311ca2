/*
 * Builds a Message from one "element" entry of an XML index file, taking its ID and UID attributes
 * and then reading its child elements until the matching end tag. Recognised child text sets the
 * IMAP-style flags, the size and a single internal date chosen from the received, message and
 * modified dates in that order of preference. An entry is rejected when its ID is empty, its UID
 * does not parse, no date parses or the XML throws.
 */
namespace MailEnableHook
{
    using System;
    using System.Xml;

    /// <summary>
    /// Holds per-message state; all fields are public and set directly by the index reader.
    /// </summary>
    public class Message
    {
        public string fileName = "";      // this is the internal ID or path of the message file
        public uint uid = 0;              // this is the UID in the index file
        /// <summary>
        /// The index reader overwrites this with MinValue before parsing, so the Now default only
        /// applies to Messages built elsewhere.
        /// </summary>
        public DateTime internalDate = DateTime.Now;
        public int size = 0;

        /// <summary>
        /// Defaults to read, so an entry with neither a read element nor a seen flag counts as
        /// read.
        /// </summary>
        public bool isRead = true;
        public bool isDeleted = false;
        public bool isFlagged = false;
        public bool isAnswered = false;
        public bool isDraft = false;
        public bool isRecent = false;

        /// <summary>
        /// The reader must sit on the entry's start element, because the attributes are read from
        /// the current node; on a false return the out message may still be partly filled.
        /// </summary>
        public static bool TryReadFromIndexFile(XmlTextReader xmlReader, out Message message)
        {
            string lastKey = "";

            message = new Message();
            // MinValue marks "no date yet" for the fallback checks below.
            message.internalDate = DateTime.MinValue;

            try
            {
                message.fileName = xmlReader.GetAttribute("ID");
                if (string.IsNullOrEmpty(message.fileName))
                {
                    return false;
                }

                // A missing or non-numeric UID, or one outside the uint range, rejects the entry.
                if (!uint.TryParse(xmlReader.GetAttribute("UID"), out message.uid))
                {
                    return false;
                }

                var lastMessageDate = DateTime.MinValue;
                // Only the closing "element" tag (matched in any case) ends the scan, so it reads
                // across all child elements of the entry.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.EndElement &&
                        xmlReader.Name.ToLowerInvariant() == "element")
                    {
                        // found the end of this element
                        break;
                    }
                    else if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Remembers the last opened child so the next text node can be matched to
                        // it.
                        lastKey = xmlReader.Name.ToLowerInvariant();
                    }
                    else if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        switch (lastKey)
                        {
                            // Known fields that carry nothing this class stores are skipped on
                            // purpose; unlisted names fall through the switch and are ignored as
                            // well.
                            case "attachments":
                            case "categories":
                            case "cc":
                            case "class":
                            case "from":
                            case "importance":
                            case "state":
                            case "subject":
                            case "to":
                                break;

                            case "flagstatus":
                                // parse the flags to see what this is
                                var flags = xmlReader.Value.Split(' ');
                                // For example "\Seen \Flagged" sets isRead and isFlagged; flags
                                // only ever turn on here, and unknown or empty tokens are ignored.
                                foreach (var flag in flags)
                                {
                                    // Use case-insensitive comparison by converting to lowercase for switch pattern matching
                                    switch (flag.Trim().ToLowerInvariant())
                                    {
                                        case "\\recent":
                                            message.isRecent = true;
                                            break;
                                        case "\\seen":
                                            message.isRead = true;
                                            break;
                                        case "\\deleted":
                                            message.isDeleted = true;
                                            break;
                                        case "\\answered":
                                            message.isAnswered = true;
                                            break;
                                        case "\\draft":
                                            message.isDraft = true;
                                            break;
                                        case "\\flagged":
                                            message.isFlagged = true;
                                            break;
                                    }
                                }
                                break;

                            case "messagedate":
                                // Only use message date if the internal date is not set
                                if (message.internalDate == DateTime.MinValue)
                                {
                                    // Skipped once a received date has parsed, so received wins
                                    // over messagedate whatever their order.
                                    DateTime.TryParse(xmlReader.Value, out message.internalDate);
                                }
                                break;

                            case "modifieddate":
                                // record the last message date, only as a last resort
                                DateTime.TryParse(xmlReader.Value, out lastMessageDate);
                                break;

                            case "read":
                                // Any value other than "1" marks it unread, even after an earlier
                                // seen flag.
                                message.isRead = (xmlReader.Value == "1");
                                break;

                            case "received":
                                // A failed parse resets the date to MinValue, which lets a later
                                // messagedate or the modified date fill it.
                                DateTime.TryParse(xmlReader.Value, out message.internalDate);
                                break;

                            case "size":
                                // A value that does not parse leaves size at 0.
                                int.TryParse(xmlReader.Value, out message.size);
                                break;
                        }
                    }
                }

                if (message.internalDate == DateTime.MinValue)
                {
                    // none of the date indecies were valid, or did not exist:
                    // so check the last modified date
                    message.internalDate = lastMessageDate;
                }

                if (message.internalDate == DateTime.MinValue)
                {
                    // no dates on the element
                    return false;
                }

                // good to go
                return true;
            }
            catch
            {
            }

            // Reached only when the XML reader throws, which the empty catch turns into a rejected
            // entry.
            return false;
        }
    }
}
