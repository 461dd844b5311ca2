using System;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Content Filtering Action
    /// </summary>
    public class ContentFilterAction
    {
        /// <summary>
        /// Flag to indicate if this action causes us to send a response
        /// </summary>
        public bool bypassInbox = false;
        /// <summary>
        /// Action type to use for this filter
        /// </summary>
        public ContentFilterActionType type = ContentFilterActionType.None;
        /// <summary>
        /// Target of the action
        /// </summary>
        public string target = "";

        /// <summary>
        /// Constructor based on a bypass and type.
        /// </summary>
        /// <param name="bypassInbox">bypass the inbox</param>
        /// <param name="type">action type</param>
        public ContentFilterAction(bool bypassInbox, ContentFilterActionType type)
        {
            // target stays "" with this constructor.
            this.bypassInbox = bypassInbox;
            this.type = type;
        }

        /// <summary>
        /// Constructor based on a bypass type, and a target string.
        /// </summary>
        /// <param name="bypassInbox">bypass the inbox</param>
        /// <param name="type">action type</param>
        /// <param name="target">target string.</param>
        public ContentFilterAction(bool bypassInbox, ContentFilterActionType type, string target)
        {
            this.bypassInbox = bypassInbox;
            this.type = type;
            this.target = target;
        }

        /// <summary>
        /// Returns the action as a string
        /// </summary>
        /// <returns>String for the action</returns>
        public override string ToString()
        {
            return type.ToString();
        }
    }
}
