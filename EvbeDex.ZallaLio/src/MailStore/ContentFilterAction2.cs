using System;
using System.Xml;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Represents a content filter action
    /// </summary>
    public class ContentFilterAction2
    {
        /// <summary>
        /// Flag to indicate if this action causes us to send a response
        /// </summary>
        public bool bypassInbox = false;
        /// <summary>
        /// Action type
        /// </summary>
        public ContentFilterActionType2 type = ContentFilterActionType2.None;
        /// <summary>
        /// Argument used for this action
        /// </summary>
        public string argument = "";

        /// <summary>
        /// Is this action complete once it occurs?
        /// </summary>
        public bool isCompleted = false;

        /// <summary>
        /// Constructor based on bypass, action, and an argument
        /// </summary>
        /// <param name="bypassInbox">Flag to indicate if this action causes us to send a response</param>
        /// <param name="type">Action type</param>
        /// <param name="argument">Argument used for this action</param>
        public ContentFilterAction2(bool bypassInbox, string type, string argument)
        {
            this.bypassInbox = bypassInbox;
            this.type = GetContentFilterActionType(type);
            this.argument = argument;
        }
        /// <summary>
        /// Constructor based on bypass, action, and an argument
        /// </summary>
        /// <param name="bypassInbox">Flag to indicate if this action causes us to send a response</param>
        /// <param name="type">Action type</param>
        /// <param name="argument">Argument used for this action</param>
        public ContentFilterAction2(bool bypassInbox, ContentFilterActionType2 type, string argument)
        {
            this.bypassInbox = bypassInbox;
            this.type = type;
            this.argument = argument;
        }

        /// <summary>
        /// Returns the action as a string
        /// </summary>
        /// <returns>String for the action</returns>
        public override string ToString()
        {
            return type.ToString();
        }

        /// <summary>
        /// Converts an action to a type
        /// </summary>
        /// <param name="typeStr">typed string</param>
        /// <returns>ContentFilterActionType</returns>
        public static ContentFilterActionType2 GetContentFilterActionType(string typeStr)
        {
            // Case-insensitive parse; an unknown name throws ArgumentException.
            return (ContentFilterActionType2)Enum.Parse(typeof(ContentFilterActionType2), typeStr, true);
        }

        /// <summary>
        /// Load action settings from an XML reader
        /// </summary>
        /// <param name="reader">XmlTextReader</param>
        /// <param name="tagName">Tag name to return to</param>
        /// <returns>ContentFilterAction</returns>
        public static ContentFilterAction2 LoadFromXml(XmlTextReader reader, string tagName)
        {
            string type = "";
            string argument = "";
            bool bypassInbox = false;
            string tag = "";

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
                        case "type": type = reader.Value; break;
                        case "argument": argument = reader.Value; break;
                        case "bypassinbox": bypassInbox = bool.Parse(reader.Value); break;
                    }
                }
            }

            // An action without a type is dropped and null returned.
            if (type != "")
                return new ContentFilterAction2(bypassInbox, type, argument);
            else
                return null;
        }

        /// <summary>
        /// Save settings to an XML writer
        /// </summary>
        /// <param name="writer">XmlTextWriter</param>
        /// <param name="tagName">Tag name to write</param>
        public void SaveToXml(XmlTextWriter writer, string tagName)
        {
            writer.WriteStartElement(tagName);
            writer.WriteElementString("type", this.type.ToString());
            writer.WriteElementString("bypassInbox", this.bypassInbox.ToString());
            // An empty argument is omitted and reads back as "".
            if (this.argument != "")
                writer.WriteElementString("argument", this.argument);
            writer.WriteEndElement();
        }
    }
}
