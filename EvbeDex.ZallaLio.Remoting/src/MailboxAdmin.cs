/*
 * Serializable types for one mail user: forwarding targets, an auto-response, per-user mail
 * settings, and IMAP messages with their nested parts. MessageData holds a tree of MessagePartData
 * through mainPart. GetHTML and GetPlainText walk that tree depth-first, give text parts without a
 * charset the default one, and gather HTML and plain text separately before choosing which to
 * return. Each part decodes itself in two steps: it turns its text into bytes by its transfer
 * encoding (base64, quoted-printable or none), then reads those bytes in its charset.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Defines an object to contain forwards for a user's mailbox.
	/// </summary>
    [Serializable]
    public class MailboxForwardList
    {
        /// <summary>
        /// Defaults to true; the one-argument constructor leaves this and spamForwardOption at
        /// their defaults.
        /// </summary>
        protected bool _DeleteOnForward=true;
        public string spamForwardOption="medium";
        /// <summary>
        /// Starts as an empty array, but both constructors store the array they are given, null
        /// included, as the same reference.
        /// </summary>
        private string[] _ForwardList=new string[0];
        #region Constructors
        public MailboxForwardList(string[] forwardList,bool DeleteOnForward,string spamForwardOption)
        {
            this._ForwardList=forwardList;
            this.DeleteOnForward=DeleteOnForward;
            this.spamForwardOption=spamForwardOption;
        }

        public MailboxForwardList(string[] forwardList)
        {
            this._ForwardList=forwardList;
        }
        #endregion

        #region Properties
        public string[] ForwardList
        {
            get{return _ForwardList;}
            set{_ForwardList=value;}
        }
        public bool DeleteOnForward
        {
            get{return this._DeleteOnForward;}
            set{this._DeleteOnForward=value;}
        }
        #endregion
    }

	/// <summary>
	/// UserAutoResponseData represents Auto Response properties.
	/// </summary>
    [Serializable]
    public class UserAutoResponseData
    {
        protected bool _Enabled=false;
        protected string _Subject=string.Empty;
        protected string _Body=string.Empty;
        protected AutoResponseRestrictionType _Restriction=AutoResponseRestrictionType.OncePerDayPerSender;

        #region Constructors
        public UserAutoResponseData(bool enabled,string subject,string body)
        {
            // Both constructors set the restriction explicitly; this one applies the same
            // OncePerDayPerSender value as the field initializer.
            _Restriction=AutoResponseRestrictionType.OncePerDayPerSender;//default restriciton
            _Enabled=enabled;
            _Subject=subject;
            _Body=body;
        }

        public UserAutoResponseData(bool enabled,string subject,string body,AutoResponseRestrictionType restriciton)
        {
            _Restriction=restriciton;
            _Enabled=enabled;
            _Subject=subject;
            _Body=body;
        }
        #endregion
        #region Gets/Sets

        public bool Enabled
        {
            get{return _Enabled;}
            set{_Enabled=value;}
        }

        public string Subject
        {
            get{return _Subject;}
            set{_Subject=value;}
        }
        public string Body
        {
            get{return _Body;}
            set{_Body=value;}
        }

        public AutoResponseRestrictionType Restriction
        {
            get{return _Restriction;}
            set{_Restriction=value;}
        }
        #endregion
    }

	/// <summary>
	/// Defines settings related to the IMAP mail server.
	/// </summary>
    [Serializable]
    public class UserMailSettingsData
    {
        /// <summary>
        /// A sentinel built through the private constructor with reply indicator, header display,
        /// sort field and signature all "Empty". Under the equality below, it matches only settings
        /// with those four values and the other compared fields at their defaults.
        /// </summary>
        public static UserMailSettingsData Empty=new UserMailSettingsData("Empty","Empty","Empty","Empty");
        #region Member Variables

        public bool		isEnabled;
        public string	replyMessageIndicator;
        public string	headerDisplay;
        public int		messagesPerPage;
        public bool		embedReplies;
        public bool		saveCopyAsSent;
        public string	signature;
        public bool		hideDeletedItems;
        public string	folderSortBy;
        public bool		folderSortDescending;
        public string	sortBy;
        public bool		sortDescending;
        public int		maxSize;
        public bool		autoPurgeOnDelete;
        public int		messageRefreshRateInSeconds;
        public bool		allowForeignCharacterSets;
        public DeleteOptionType deleteOption;
        public int		composeRows;
        public string	replyToAddress;
        public string	 viewMessagesAs;
        public string	forwardAs;
        public string	composeMethod;
        public string	dictionaryLanguage;
        public bool		enableAnimations;
        public int		textEncoding;

        /// <summary>
        /// Both constructors leave the spam override off and set each level's action to
        /// ContentFilterAction2("None", "").
        /// </summary>
        public bool		spamCheckOverrideActive;
        public ContentFilterAction2 spamLevelLowAction;
        public ContentFilterAction2 spamLevelMedAction;
        public ContentFilterAction2 spamLevelHighAction;

        public bool autoCleanOverrideActive;
        /// <summary>
        /// Both constructors start these arrays empty rather than null.
        /// </summary>
        public AutoCleanSetting[] autoCleanUserSettings;
        public ContentFilterRule[] contentFilterRules;
        public CustomVariableData[] customVars;
        public string[] whitelistAddresses;
        public string[] whitelistDomains;

        #endregion

        #region Constructors

        /// <summary>
        /// The public defaults are 20 messages per page, messages sorted by INTERNALDATE
        /// descending, folders sorted by name ascending, and HTML for both viewing and composing.
        /// </summary>
        public UserMailSettingsData()
        {
            this.isEnabled = true;
            this.replyMessageIndicator = ">";
            this.headerDisplay = "BASIC";
            this.messagesPerPage = 20;
            this.embedReplies = true;
            this.saveCopyAsSent = true;
            this.signature = "";
            this.hideDeletedItems = false;
            this.folderSortBy = "name";
            this.folderSortDescending = false;
            this.sortBy = "INTERNALDATE";
            this.sortDescending = true;
            this.maxSize = 0;
            this.autoPurgeOnDelete = false;
            this.messageRefreshRateInSeconds = 0;
            this.allowForeignCharacterSets=false;
            this.deleteOption=DeleteOptionType.MoveToDeletedFolder;
            this.composeRows=0;
            this.replyToAddress=string.Empty;
            this.viewMessagesAs="html";
            this.forwardAs="normal";
            this.composeMethod="html";
            this.dictionaryLanguage="";
            this.enableAnimations=true;
            this.textEncoding=28591;
            this.spamCheckOverrideActive=false;
            this.spamLevelLowAction=new ContentFilterAction2("None","");
            this.spamLevelMedAction=new ContentFilterAction2("None","");
            this.spamLevelHighAction=new ContentFilterAction2("None","");
            this.autoCleanOverrideActive=false;
            this.autoCleanUserSettings=new AutoCleanSetting[0];
            this.contentFilterRules=new ContentFilterRule[0];
            this.customVars=new CustomVariableData[0];
            this.whitelistAddresses=new string[0];
            this.whitelistDomains=new string[0];
        }

        /// <summary>
        /// This sets every field to the same defaults as the public constructor, then overwrites
        /// the four given values. In this class only Empty calls it.
        /// </summary>
        private UserMailSettingsData(string replyMessageIndicator,
            string headerDisplay, 
            string sortBy,
            string signature) 
        {
            isEnabled = true;
            this.replyMessageIndicator = ">";
            this.headerDisplay = "BASIC";
            this.messagesPerPage = 20;
            this.embedReplies = true;
            this.saveCopyAsSent = true;
            this.signature = "";
            this.hideDeletedItems = false;
            this.folderSortBy = "name";
            this.folderSortDescending = false;
            this.sortBy = "INTERNALDATE";
            this.sortDescending = true;
            this.maxSize = 0;
            this.autoPurgeOnDelete = false;
            this.messageRefreshRateInSeconds = 0;
            this.allowForeignCharacterSets=false;
            this.deleteOption=DeleteOptionType.MoveToDeletedFolder;
            this.composeRows=0;
            this.replyToAddress=string.Empty;
            this.viewMessagesAs="html";
            this.forwardAs="normal";
            this.composeMethod="html";
            this.dictionaryLanguage="";
            this.enableAnimations=true;
            this.textEncoding=28591;
            this.spamCheckOverrideActive=false;
            this.spamLevelLowAction=new ContentFilterAction2("None","");
            this.spamLevelMedAction=new ContentFilterAction2("None","");
            this.spamLevelHighAction=new ContentFilterAction2("None","");
            this.autoCleanOverrideActive=false;
            this.autoCleanUserSettings=new AutoCleanSetting[0];
            this.contentFilterRules=new ContentFilterRule[0];
            this.customVars=new CustomVariableData[0];
            this.whitelistAddresses=new string[0];
            this.whitelistDomains=new string[0];
            this.replyMessageIndicator=replyMessageIndicator;
            this.headerDisplay=headerDisplay;
            this.sortBy=sortBy;
            this.signature=signature;
        }
        #endregion
        #region Gets
        public string GetFolderSortString()
        {
            // " desc" is appended when descending: folder sort "name" with descending set gives
            // "name desc", and the defaults give "name".
            return this.folderSortBy + (this.folderSortDescending? " desc" : "");
        }
        public string GetMessageSortString()
        {
            // With the constructor defaults this returns "INTERNALDATE desc".
            return this.sortBy + (this.sortDescending? " desc" : "");
        }
        #endregion
        #region Equals/==/!=/HashCode Overrides
        public override bool Equals(object obj)
        {
            // The cast throws for an argument of another type; null passes the cast and returns
            // false.
            UserMailSettingsData p=(UserMailSettingsData)obj;
            if((object)p==null)
                return false;
            // Only nine fields decide equality: reply indicator, header display, sort field,
            // messages per page, embed replies, save copy, signature, max size and text encoding.
            // The arrays, spam and auto-clean settings and the rest are ignored.
            if(p.replyMessageIndicator==this.replyMessageIndicator &&
                p.headerDisplay==this.headerDisplay &&
                p.sortBy==this.sortBy &&
                p.messagesPerPage==this.messagesPerPage &&
                p.embedReplies==this.embedReplies &&
                p.saveCopyAsSent==this.saveCopyAsSent &&
                p.signature==this.signature &&
                p.maxSize==this.maxSize &&
                p.textEncoding==this.textEncoding)
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            // This hashes the concatenated text of eight of those nine fields, leaving out
            // maxSize, so settings that are equal under Equals still hash alike. Null strings
            // concatenate as empty.
            return (replyMessageIndicator + 
                headerDisplay + 
                sortBy + 
                signature + 
                messagesPerPage + 
                embedReplies + 
                saveCopyAsSent + 
                textEncoding).GetHashCode();
        }
        public static bool operator ==(UserMailSettingsData lhs, UserMailSettingsData rhs)
        {
            // The same nine-field comparison as Equals runs after the reference and null checks.
            if(System.Object.ReferenceEquals(rhs,lhs))
                return true;
            
            if(((object)rhs==null) || ((object)lhs==null))
                return false; // both are not null but they are not reference equals so they are not equal
            
            if(	lhs.replyMessageIndicator==rhs.replyMessageIndicator &&
                lhs.headerDisplay==rhs.headerDisplay &&
                lhs.sortBy==rhs.sortBy &&
                lhs.messagesPerPage==rhs.messagesPerPage &&
                lhs.embedReplies==rhs.embedReplies &&
                lhs.saveCopyAsSent==rhs.saveCopyAsSent &&
                lhs.signature==rhs.signature &&
                lhs.maxSize==rhs.maxSize &&
                lhs.textEncoding==rhs.textEncoding) 
                return true;
            
            return false;
        }
        public static bool operator !=(UserMailSettingsData lhs, UserMailSettingsData rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }

	/// <summary>
	/// Defines a message on the IMAP mail server.
	/// </summary>
    [Serializable]
    public class MessageData
    {
        #region Member Variables

        /// <summary>
        /// A sentinel built through the private constructor with header, from, to, subject and date
        /// all set to "Empty".
        /// </summary>
        public static MessageData Empty=new MessageData("Empty","Empty","Empty","Empty","Empty");
        public uint uid=0;
        public string header="";
        public string from="";
        public string to="";
        public string subject="";
        public string date="";
        public string cc="";
        public string replyTo="";
        public MessagePartData mainPart=new MessagePartData();
        public DateTime internalDate=DateTime.MinValue;
        public bool isDeleted=false;
        public bool isSeen=false;
        public bool isRecent=false;
        public bool isDraft=false;
        public bool isFlagged=false;
        public bool isAnswered=false;
        public uint lastMessageUid=UInt32.MaxValue;
        public uint nextMessageUid=UInt32.MaxValue;
        public int size=0;

        #endregion

        #region Constructors

        public MessageData()
        {
        }

        private MessageData(string header, string from, string to, string subject, string date)
        {
            this.header = header;
            this.from = from;
            this.to = to;
            this.subject = subject;
            this.date = date;
        }
        #endregion
        #region Equals/==/!=/HashCode Overrides
        public override bool Equals(object obj)
        {
            MessageData p=(MessageData)obj;
            if((object)p==null)
                return false;
            // Equals uses the header, internalDate and the six flag fields; uid is not compared
            // here.
            if(	p.header==this.header &&
                p.internalDate==this.internalDate &&
                p.isDeleted==this.isDeleted &&
                p.isSeen==this.isSeen &&
                p.isRecent==this.isRecent &&
                p.isDraft==this.isDraft &&
                p.isFlagged==this.isFlagged &&
                p.isAnswered==this.isAnswered)
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            // This hashes the header plus the short date and time strings of internalDate;
            // messages equal under Equals share both, so their hashes match.
            return (this.header + this.internalDate.ToShortDateString() + this.internalDate.ToShortTimeString()).GetHashCode();
        }
        public static bool operator ==(MessageData lhs, MessageData rhs)
        {
            if(System.Object.ReferenceEquals(rhs,lhs))
                return true;
            
            if(((object)rhs==null) || ((object)lhs==null))
                return false; // both are not null but they are not reference equals so they are not equal
            
            // The == operator compares header and uid only, not the date or flags that Equals
            // uses.
            if(	lhs.header==rhs.header &&
                lhs.uid==rhs.uid) 
                return true;
            
            return false;
        }
        public static bool operator !=(MessageData lhs, MessageData rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
        #region Helper Methods

        /// <summary>
        /// A depth-first walk. A part whose type contains "text" adds its decoded string to sbHTML
        /// when its subtype contains "html", or to sbText when it contains "plain". Other parts add
        /// nothing themselves, but their children are still visited.
        /// </summary>
        private void ProcessPartsRecursive(MessagePartData part, StringBuilder sbText, StringBuilder sbHTML,string defaultEncoding)
        {
            // Process this part...
            if(part.type.ToLower().IndexOf("text") > -1)
            {
                // this is a text part.
                if(part.subType.ToLower().IndexOf("html") > -1)
                {
                    // A missing charset is written into the part itself, so the default stays on
                    // the message after the call.
                    if((part.charSet==null || part.charSet.Length==0) && defaultEncoding.Length > 0)
                        part.charSet=defaultEncoding;
                    sbHTML.Append(part.GetDecodedString());
                }
                else if(part.subType.ToLower().IndexOf("plain") > -1)
                {
                    if((part.charSet==null || part.charSet.Length==0) && defaultEncoding.Length > 0)
                        part.charSet=defaultEncoding;
                    sbText.Append(part.GetDecodedString());
                }
            }
            // Process all the sub parts...
            foreach(MessagePartData sub in part.MessageParts)
                ProcessPartsRecursive(sub,sbText,sbHTML,defaultEncoding);
        }

        public static string TranslateFromQuotedPrintable(string original)
        {
            // Soft line breaks are removed first. The string is then split on '=', and the first
            // two characters after each '=' become one char from their hex value.
            original=original.Replace("=\r\n","");

            try
            {
                StringBuilder sb=new StringBuilder();
                string[] parts=original.Split(new char[]{'='});
                for(int i=0;i<parts.Length;i++)
                {
                    string part=parts[i];
                    // Text before the first '=' is copied unchanged; for example, "caf=E9 ok"
                    // gives "caf", then the char 0xE9, then " ok".
                    if(i==0)
                        sb.Append(part);
                    else if(part.Length > 2) // look for the "=" notation mainly to make this work with encoded linefeeds as well
                    {
                        string hexDigits=part.Substring(0,2);
                        // If the two characters are not hex, Convert.ToInt32 throws, and the catch
                        // returns the whole input with soft breaks removed but otherwise
                        // undecoded.
                        char c=Convert.ToChar(Convert.ToInt32(hexDigits,16));
                        sb.Append(c);
                        sb.Append(part.Substring(2));
                    }
                    else if(part.Length == 2)
                    {
                        // A piece of exactly two characters is decoded with nothing after it.
                        // Shorter pieces, from "==" or a trailing '=', are kept without their '='.
                        char c=Convert.ToChar(Convert.ToInt32(part,16));
                        sb.Append(c);

                    }
                    else
                        sb.Append(part);
                }
                return sb.ToString();
            }
            catch
            {
                return original;
            }
        }

        /// <summary>
        /// Used to get the Message part as HTML. If the message has an HTML part, it will be returned,
        /// otherwise the text part, HTML-encoded with its line breaks as &lt;br&gt;.
        /// </summary>
        /// <returns>The HTML string representation of the message</returns>
        public string GetHTML(string defaultEncoding)
        {
            StringBuilder sbText=new StringBuilder();
            StringBuilder sbHTML=new StringBuilder();
            // One walk fills both builders.
            this.ProcessPartsRecursive(this.mainPart,sbText,sbHTML,defaultEncoding);
            // HTML wins whenever any HTML part produced text. The plain-text fallback is
            // HTML-encoded with each CRLF turned into <br>, so "a<b\r\nc" gives "a&lt;b<br>c".
            if(sbHTML.Length > 0)
                return sbHTML.ToString();
            return HttpUtility.HtmlEncode(sbText.ToString()).Replace("\r\n","<br>");
        }

        public string GetPlainText(out bool isTextPart, string defaultEncoding)
        {
            StringBuilder sbText=new StringBuilder();
            StringBuilder sbHTML=new StringBuilder();
            this.ProcessPartsRecursive(this.mainPart,sbText,sbHTML,defaultEncoding);
            // This mirrors GetHTML, with plain text preferred. Otherwise the HTML text is returned
            // unencoded with isTextPart false, which is also the result when both are empty.
            if(sbText.Length > 0)
            {
                isTextPart=true;
                return sbText.ToString();
            }
            isTextPart=false;
            return sbHTML.ToString();
        }
        #endregion
    }

	/// <summary>
	/// Defines a part of a message on the IMAP mail server
	/// </summary>
    [Serializable]
    public class MessagePartData
    {
        #region Member Variables
        /// <summary>
        /// The child parts. The walk in ProcessPartsRecursive casts each element to
        /// MessagePartData, so any other element type would fail there.
        /// </summary>
        public ArrayList MessageParts=new ArrayList();
        public int partID=-1;
        public string text="";
        public string type="";
        public string subType="";
        public string encoding="";
        public string charSet="";
        public string fileName="";
        public string name="";
        public string boundary = "";
        public string disposition = "";
        public string contentId = "";

        #endregion

        #region Gets
        public string contentIdStripped
        {
            get
            {
                // Check for format: <blah@blah>
                string trimmed = this.contentId.Trim();
                // One pair of angle brackets is stripped, so " <a@b> " gives "a@b". An unbracketed
                // value or a bare "<>" returns the original, untrimmed contentId.
                if(trimmed.StartsWith("<") && trimmed.EndsWith(">") && trimmed.Length > 2)
                    return trimmed.Substring(1,trimmed.Length-2);
                return this.contentId;
            }
        }
        #endregion

        #region Methods

        public byte[] GetBytes()
        {
            // The transfer encoding is picked by case-insensitive substring: base64, then
            // quoted-printable, and otherwise the text is turned into bytes with Encoding.Default.
            if(encoding.ToLower().IndexOf("base64") > -1)
            {
                try
                {
                    string pad=text;
                    // This tries up to four times, adding one '=' after each FormatException, so
                    // base64 missing its padding still decodes; a six-character input succeeds on
                    // the third try with "==" added.
                    for(int i=0;i < 4;i++)
                    {
                        try
                        {
                            return Convert.FromBase64String(pad);
                        }
                        catch(FormatException)
                        {
                            pad+="=";
                        }
                    }
                }
                catch{}

                // Reached when all four attempts fail; the part then yields the bytes of a fixed
                // message instead of throwing.
                return System.Text.Encoding.Default.GetBytes("Unable to decode this message part.");
            }
            else if(encoding.ToLower().IndexOf("quoted") > -1)
            {
                // The charset is passed along, but GetBytesFromQP builds its bytes with
                // Encoding.Default; the charset is applied later in GetDecodedString.
                return GetBytesFromQP(text, charSet);
            }
            else
            {
                return System.Text.Encoding.Default.GetBytes(text);
            }
        }

        public string GetDecodedString()
        {
            // With no charset or iso-8859-1 and no transfer encoding, the text is returned without
            // a byte round trip. Otherwise the bytes from GetBytes are read in the named charset.
            if(charSet.Trim().Length == 0 || charSet.ToLower()=="iso-8859-1")
                if (encoding.Trim().Length == 0)
                    return text;

            Encoding enc=Encoding.Default;
            try
            {
                // An unknown or empty charset name throws in GetEncoding; the catch keeps
                // Encoding.Default.
                enc=System.Text.Encoding.GetEncoding(this.charSet);
            }
            catch{}
            return enc.GetString(this.GetBytes());
        }
    
        public static byte[] GetBytesFromQP(string text,string charset)
        {
            // Remove quoted-printable soft line breaks
            text=text.Replace("=\r\n",string.Empty);

            MemoryStream ms=new MemoryStream();
            Encoding enc=System.Text.Encoding.Default;

            // index marks the start of the literal run not yet written, and gap is that run's
            // length.
            int index=0, gap=0;

            for(int i=0; i < text.Length;i++)
            {
                // At each '=' the pending run is written, then the byte from the next two hex
                // digits, and those digits are skipped. For example, "a=3Db" writes "a" and the
                // byte 0x3D here, and "b" after the loop.
                if(text[i]=='=')
                {
                    gap=i - index;

                    if (gap >= 0)
                    {
                        byte[] b = enc.GetBytes(text.Substring(index,gap));
                        ms.Write(b, 0, b.Length);
                    }

                    try
                    {
                        // If fewer than two characters follow, or they are not hex, the exception
                        // is caught and the '=' itself is written as a literal.
                        string hexDigits =  text[i+1].ToString() + text[i+2].ToString();
                        byte decodedByte = (byte)Convert.ToInt32(hexDigits, 16 );
                        ms.WriteByte(decodedByte);

                        i += 2;
                    }
                    catch
                    {
                        byte[] b=enc.GetBytes(text[i].ToString());
                        ms.Write(b, 0, b.Length);
                    }

                    // The next literal run starts after the hex digits when they were decoded, or
                    // just after the '=' when they were not.
                    index=i+1;
                }
            }

            // This writes the tail after the last '=', or the whole text when there was none.
            gap=text.Length - index;

            if (gap >= 0)
            {
                byte[] b = enc.GetBytes(text.Substring(index, gap));
                ms.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }
        #endregion
    }
}
