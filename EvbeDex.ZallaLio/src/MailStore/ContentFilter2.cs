using System;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// Content Filter 2 object
    /// </summary>
    public class ContentFilter2
    {
        /// <summary>
        /// Filter type to use for this filter
        /// </summary>
        public ContentFilterType2 type;
        /// <summary>
        /// Field type to use for this filter
        /// </summary>
        public ContentFilterFieldType2 field;
        /// <summary>
        /// Search arguments
        /// </summary>
        public string[] searchArguments;
        /// <summary>
        /// Flag for wildcard searches
        /// </summary>
        public bool wildCard = false;

        /// <summary>
        /// Constructor based on a search for the given field and type.
        /// </summary>
        /// <param name="field">search field</param>
        /// <param name="type">filter type</param>
        public ContentFilter2(string field, string type)
        {
            // Convert the string value to the enumeration type
            this.field = GetField(field);
            // Enum.Parse is case-insensitive and throws on unknown names.
            this.type = GetContentType(type);
            searchArguments = new string[0];
        }

        /// <summary>
        /// Constructor based on a search string for the given field and type.
        /// </summary>
        /// <param name="searchArgs">search argument</param>
        /// <param name="field">search field</param>
        /// <param name="type">filter type</param>
        public ContentFilter2(string[] searchArgs, string field, string type)
        {
            // The array is stored by reference, not copied.
            this.searchArguments = searchArgs;
            // Convert the string value to the enumeration type
            this.field = GetField(field);
            this.type = GetContentType(type);
        }

        /// <summary>
        /// Constructor based on a search string for the given field and type.
        /// </summary>
        /// <param name="searchArgs">search field</param>
        /// <param name="field">search field</param>
        /// <param name="type">filter type</param>
        public ContentFilter2(string[] searchArgs, ContentFilterFieldType2 field, ContentFilterType2 type)
        {
            this.searchArguments = searchArgs;
            this.field = field;
            this.type = type;
        }

        /// <summary>
        /// Converts a string to a content filter field type enumeration
        /// </summary>
        /// <param name="field">string for the filter type</param>
        /// <returns>value from ContentFilterFieldType2</returns>
        private ContentFilterFieldType2 GetField(string field)
        {
            return (ContentFilterFieldType2)Enum.Parse(typeof(ContentFilterFieldType2), field, true);
        }

        /// <summary>
        /// Converts a string to a content filter type enumeration
        /// </summary>
        /// <param name="type">string for the filter type</param>
        /// <returns>value from ContentFilterType2</returns>
        private ContentFilterType2 GetContentType(string type)
        {
            return (ContentFilterType2)Enum.Parse(typeof(ContentFilterType2), type, true);
        }
    }
}
