/*
 * Holds one mail filter rule: the field to test, the match type, the action and its arguments. It
 * has a pipe-delimited text round trip in which GetHash writes six parts and FromHash splits them
 * back. FromHash maps the enum names back through SetField, SetType and SetAction, which match
 * keywords by substring. ToString builds a readable sentence from the same enums through
 * GetFriendlyString, which splits camel-case names into words and appends the action argument.
 */
using System;
using System.Text;
using System.Web;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Defines a content filter rule.
	/// </summary>
    [Serializable]
    public class ContentFilterRule
    {
        #region Member Variables

        public ContentFilterField Field;
        public ContentFilterType  Type;
        public ContentFilterAction Action;
        public string SearchString="";
        public string ActionArgument="";
        /// <summary>
        /// Defaults to -1. The sentence form reads it only when Field is SpamWeight, but GetHash
        /// always writes it as the sixth part.
        /// </summary>
        public int SpamWeight=-1;

        #endregion

        #region Constructor

        public ContentFilterRule()
        {
        }
        #endregion

        public string GetHash()
        {
            // SearchString and ActionArgument are URL-encoded so a literal '|' in them cannot add
            // parts to the split in FromHash. The argument is kept only for MoveToFolder and
            // ForwardMessage; other actions write an empty fifth part. Example: a search for "win"
            // with Subject, Contains, MoveToFolder, argument "Junk" and weight -1 gives
            // "win|Subject|Contains|MoveToFolder|Junk|-1".
            return HttpUtility.UrlEncode(SearchString) + "|" +
                Field.ToString() + "|" +
                Type.ToString() + "|" +
                Action.ToString() + "|" +
                ((Action==ContentFilterAction.MoveToFolder || 
                Action==ContentFilterAction.ForwardMessage)?HttpUtility.UrlEncode(ActionArgument):"") + "|" +
                SpamWeight;
        }

        public static ContentFilterRule FromHash(string hash)
        {
            string[] parts=hash.Split('|');

            // Exactly six parts are required, and any other count throws.
            if(parts.Length!=6)
                throw new Exception("Invalid ContentFilterRule Hash: '" + hash + "'");
            
            ContentFilterRule cfr=new ContentFilterRule();
            cfr.SearchString=HttpUtility.UrlDecode(parts[0]);
            // The parts go through the same lenient setters used for free-form input. The names
            // GetHash writes map back because each contains its own keyword; for example,
            // "SendingServerIP" matches the "sending" and "server" test.
            cfr.SetField(parts[1]);
            cfr.SetType(parts[2]);
            cfr.SetAction(parts[3]);
            cfr.ActionArgument=HttpUtility.UrlDecode(parts[4]);
            // Convert.ToInt32 throws FormatException if the last part is not a number.
            cfr.SpamWeight=Convert.ToInt32(parts[5]);
            return cfr;
        }

        public override string ToString()
        {
            // Spam-weight rules read as a threshold and ignore Type and SearchString; for example,
            // weight 5 with DeleteMessage gives "If spam weight is greater than or equal to 5 then
            // delete message". Other rules read like "If subject contains "win" then move to
            // Junk".
            if(Field==ContentFilterField.SpamWeight)
                return string.Format("If spam weight is greater than or equal to {0} then {1}",SpamWeight,GetFriendlyString(Action.ToString(),true));
            else
                return "If " + GetFriendlyString(Field.ToString(),true) + " " + GetFriendlyString(Type.ToString(),true) + 
                    " \"" + SearchString + "\" then " + GetFriendlyString(Action.ToString(),true);
        }

        protected string GetFriendlyString(string enumName,bool ToLower)
        {
            string text=enumName.ToLower();
            // Camel-case splitting would give "doesnt contain", so this case is written out with
            // its apostrophe; DoesntEqual still goes through the splitting below.
            if(text.IndexOf("doesnt") > -1 && text.IndexOf("contain") > -1)
            {
                text="Doesn't Contain";
                if(ToLower)
                    text=text.ToLower();
                return text;
            }

            // Divide the filed action into words and then extract the appended folder string.
            StringBuilder sb=new StringBuilder(enumName.Length*2);

            foreach(char c in enumName)
            {
                // A space goes before each uppercase letter except the first, so
                // "BounceMessageToSender" becomes "Bounce Message To Sender".
                if(char.IsUpper(c) && sb.Length > 0)
                    sb.Append(' ');
                sb.Append(c);
            }

            bool appendArgument=false;
            if(sb.ToString().ToLower().EndsWith("to folder"))
            {
                // This cuts the six-character "Folder" from "Move To Folder", leaving "Move To "
                // for the folder name to follow.
                sb.Length-=6;
                appendArgument=true;
            }
            else if(sb.ToString().ToLower().EndsWith("forward message"))
            {
                // The forward address in ActionArgument follows the inserted " to ".
                sb.Append(" to ");
                appendArgument=true;
            }

            string friendly=sb.ToString();
            if(ToLower)
                friendly=friendly.ToLower();

            // The argument is appended after lowercasing, so its own case is kept.
            if(appendArgument)
                friendly+=ActionArgument;

            return friendly;
        }

        public void SetField(string val)
        {
            // Lowercasing and removing spaces lets "From Address" and "FromAddress" both match.
            // The first keyword found wins, and input matching none of them throws.
            string normalized=val.ToLower().Replace(" ","");
            if(normalized.IndexOf("subject") > -1)
                Field=ContentFilterField.Subject;
            else if(normalized.IndexOf("fromaddress") > -1)
                Field=ContentFilterField.FromAddress;
            else if(normalized.IndexOf("body") > -1)
                Field=ContentFilterField.BodyText;
            else if(normalized.IndexOf("toaddress") > -1)
                Field=ContentFilterField.ToAddress;
            else if(normalized.IndexOf("sender") > -1)
                Field=ContentFilterField.Sender;
            else if(normalized.IndexOf("header") > -1)
                Field=ContentFilterField.HeaderText;
            else if(normalized.IndexOf("sending") > -1 && normalized.IndexOf("server") > -1)
                Field=ContentFilterField.SendingServerIP;
            else if(normalized.IndexOf("spam") > -1)
                Field=ContentFilterField.SpamWeight;
            else
                throw new Exception("Invalid Content Filter Field: '" + val + "'");
        }

        public void SetType(string val)
        {
            string normalized=val.ToLower().Replace(" ","");
            // Order matters here. "doesntequal" does not contain "equals", so it is reached, but
            // "doesntcontain" contains "contain" and must be tested before it.
            if(normalized.IndexOf("equals") > -1)
                Type=ContentFilterType.Equals;
            else if(normalized.IndexOf("doesntequal") > -1)
                Type=ContentFilterType.DoesntEqual;
            else if(normalized.IndexOf("begin") > -1)
                Type=ContentFilterType.BeginsWith;
            else if(normalized.IndexOf("end") > -1)
                Type=ContentFilterType.EndsWith;
            else if(normalized.IndexOf("doesntcontain") > -1)
                Type=ContentFilterType.DoesntContain;
            else if(normalized.IndexOf("contain") > -1)
                Type=ContentFilterType.Contains;
            else
                throw new Exception("Invalid Content Filter Field: '" + val + "'");
        }

        public void SetAction(string val)
        {
            string normalized=val.ToLower().Replace(" ","");
            // The first keyword found wins, so text naming both delete and move becomes
            // DeleteMessage.
            if(normalized.IndexOf("delete") > -1)
                Action=ContentFilterAction.DeleteMessage;
            else if(normalized.IndexOf("forward") > -1)
                Action=ContentFilterAction.ForwardMessage;
            else if(normalized.IndexOf("bounce") > -1)
                Action=ContentFilterAction.BounceMessageToSender;
            else if(normalized.IndexOf("move") > -1)
                Action=ContentFilterAction.MoveToFolder;
            else
                throw new Exception("Invalid Content Filter Field: '" + val + "'");
        }
    }
}
