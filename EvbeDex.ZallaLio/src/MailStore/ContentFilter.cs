using System;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Content Filter data class.
	/// </summary>
	public class ContentFilter
	{
		/// <summary>
		/// Filter type - which component of the message to consider for this filter.
		/// </summary>
		public ContentFilterFieldType field;
		/// <summary>
		/// Type of comparison to perform using field and searchString.
		/// </summary>
		public ContentFilterType type;
        /// <summary>
        /// The action to take if the field and type match
        /// </summary>
        public ContentFilterAction action;
		/// <summary>
		/// The string to search for in field
		/// </summary>
		public string searchString = "";
		/// <summary>
		/// The spam threshold for which this check applies
		/// </summary>
		public int threshold = 0;

		/// <summary>
		/// Constructor based on the search string, spam threshold, field and type strings.
		/// </summary>
		/// <param name="searchString">search text</param>
		/// <param name="threshold">spam threshold</param>
		/// <param name="field">search field</param>
		/// <param name="type">search type</param>
		/// <param name="action">action to take</param>
		/// <param name="target">target of the action to take</param>
		public ContentFilter(string searchString, int threshold, string field, string type, string action, string target)
		{
			this.searchString = searchString;
			this.threshold = threshold;
			// Convert the string value to the enumeration type
			this.field = GetField(field);
			// Convert the string value to the enumeration type
			this.type = GetContentType(type);
			// Convert the string value to the enumeration type
			this.action = GetAction(action, target);
		}

		/// <summary>
		/// Constructor based on the search string, field and type enumerations.
		/// </summary>
		/// <param name="searchString">search text</param>
		/// <param name="threshold">spam threshold</param>
		/// <param name="field">search field</param>
		/// <param name="type">search type</param>
		/// <param name="action">action to take</param>
		/// <param name="target">target of the action to take</param>
		public ContentFilter(string searchString, int threshold, ContentFilterFieldType field, ContentFilterType type, ContentFilterActionType action, string target)
		{
			this.searchString = searchString;
			this.threshold = threshold;
			this.field = field;
			this.type = type;
			this.action = GetAction(action, target);
		}

		/// <summary>
		/// Converts a string to a content filter field type enumeration
		/// </summary>
		/// <param name="field">string for the filter type</param>
		/// <returns>value from ContentFilterFieldType</returns>
		private ContentFilterFieldType GetField(string field)
		{
			// Names are matched case-insensitively; anything else throws.
			switch (field.ToUpper())
			{
				case "BODYTEXT": return ContentFilterFieldType.BodyText;
				case "FROMADDRESS": return ContentFilterFieldType.FromAddress;
				case "HEADERTEXT": return ContentFilterFieldType.HeaderText;
				case "SENDER": return ContentFilterFieldType.Sender;
				case "SENDINGSERVERIP": return ContentFilterFieldType.SendingServerIP;
				case "SPAMWEIGHT": return ContentFilterFieldType.SpamWeight;
				case "SUBJECT": return ContentFilterFieldType.Subject;
				case "TOADDRESS": return ContentFilterFieldType.ToAddress;
			}
			throw new Exception("Bad arguments");
		}

		/// <summary>
		/// Converts a string to a content filter type enumeration
		/// </summary>
		/// <param name="type">string for the filter type</param>
		/// <returns>value from ContentFilterType</returns>
		private ContentFilterType GetContentType(string type)
		{
			switch (type.ToUpper())
			{
				case "BEGINSWITH": return ContentFilterType.BeginsWith;
				case "CONTAINS": return ContentFilterType.Contains;
				case "DOESNTEQUAL": return ContentFilterType.DoesntEqual;
				case "ENDSWITH": return ContentFilterType.EndsWith;
				case "EQUALS": return ContentFilterType.Equals;
				case "DOESNTCONTAIN": return ContentFilterType.DoesntContain;
			}
			throw new Exception("Bad arguments");
		}

		/// <summary>
		/// Converts a string to an enumeration
		/// </summary>
		/// <param name="action">string for the action type</param>
        /// <param name="target">target of our action</param>
		/// <returns>value from ContentFilterType</returns>
		private ContentFilterAction GetAction(string action, string target)
		{
			switch (action.ToUpper())
			{
				// Bounce, delete and move bypass the inbox; forward alone still delivers.
				case "BOUNCEMESSAGETOSENDER": return new ContentFilterAction(true, ContentFilterActionType.BounceMessageToSender, target);
				case "DELETEMESSAGE": return new ContentFilterAction(true, ContentFilterActionType.DeleteMessage, target);
				case "FORWARDMESSAGE": return new ContentFilterAction(false, ContentFilterActionType.ForwardMessage, target);
				case "MOVETOFOLDER": return new ContentFilterAction(true, ContentFilterActionType.MoveToFolder, target);
			}
            throw new Exception("Bad arguments");
        }

        /// <summary>
        /// Converts a string to an enumeration
        /// </summary>
        /// <param name="actionType">string for the action type</param>
        /// <param name="target">target of our action</param>
        /// <returns>value from ContentFilterType</returns>
        private ContentFilterAction GetAction(ContentFilterActionType actionType, string target)
        {
            // Round-trips through the name so bypassInbox is chosen by the string mapping; None
            // throws here.
            return GetAction(actionType.ToString(), target);
        }

		/// <summary>
		/// Determines if a content filter list has an action for a message
		/// </summary>
		/// <param name="message">Message to filter</param>
		/// <param name="filters">Filters to check for</param>
        /// <param name="spamWeight">Spam weight of this message</param>
		/// <returns>Action to take</returns>
        public static ContentFilterAction GetContentFilterAction(MimeReader message, ContentFilter[] filters, int spamWeight)
		{
			// Declare our objects
			string text = "";
			string searchText;
			bool addFilter;
			// Filters are tested in order and the first match wins, so order in the array sets
			// priority.
			foreach (ContentFilter filter in filters)
			{
				if (filter.field == ContentFilterFieldType.SpamWeight)
				{
					// Add this filter if the spam weight is greater than the filter's threshold
					if (spamWeight >= filter.threshold)
                        return filter.action;
				}
				else
				{
                    if (filter.field == ContentFilterFieldType.BodyText)
                    {
                        if (filter.type == ContentFilterType.DoesntContain)
                        {
                            // Body filters only distinguish DoesntContain from everything else;
                            // every other type acts as Contains.
                            if (!message.Contains(filter.searchString))
                                return filter.action;
                        }
                        else if (message.Contains(filter.searchString))
                            return filter.action;
                    }
                    else
                    {

                        // Both sides are uppercased for a case-insensitive compare.
                        searchText = filter.searchString.ToUpper();
                        text = GetFilterText(filter.field, message);
                        addFilter = false;
                        switch (filter.type)
                        {
                            case ContentFilterType.BeginsWith:
                                addFilter = text.StartsWith(searchText);
                                break;
                            case ContentFilterType.Contains:
                                addFilter = (text.IndexOf(searchText) != -1);
                                break;
                            case ContentFilterType.DoesntEqual:
                                addFilter = (text != searchText);
                                break;
                            case ContentFilterType.DoesntContain:
                                addFilter = (text.IndexOf(searchText) == -1);
                                break;
                            case ContentFilterType.EndsWith:
                                addFilter = text.EndsWith(searchText);
                                break;
                            case ContentFilterType.Equals:
                                addFilter = (text == searchText);
                                break;
                        }
                        // No match on any filter falls through to a None action with bypassInbox
                        // false.
                        if (addFilter)
                            return filter.action;
                    }
				}
			}

            // Return a blank action
			return new ContentFilterAction(false, ContentFilterActionType.None);
		}

		/// <summary>
		/// Gets the filter text from the message based on the field
		/// </summary>
		/// <param name="field">filter field type</param>
		/// <param name="message">message</param>
		/// <returns>string to check filter against</returns>
        private static string GetFilterText(
            ContentFilterFieldType field, MimeReader message)
		{
			switch (field)
			{
				case ContentFilterFieldType.FromAddress: return message.Header["from"].ToUpper();
                case ContentFilterFieldType.HeaderText: return message.Header.ToString().ToUpper();
				case ContentFilterFieldType.Sender: return message.Header.ReturnPath.ToUpper();
				case ContentFilterFieldType.SpamWeight: return message.Header["x-zallalio-spam"];
				case ContentFilterFieldType.Subject: return message.Header["subject"].ToUpper();
                case ContentFilterFieldType.ToAddress: return message.Header["to"].ToUpper();
                case ContentFilterFieldType.SendingServerIP: return message.Header.SendersIP.ToUpper();
				default: return "";
			}
		}
	}
}
