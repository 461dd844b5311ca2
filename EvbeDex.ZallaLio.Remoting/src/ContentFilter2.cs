using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Contains the relevant data for a content filter.
	/// </summary>
	[Serializable]
	public class ContentFilter2
	{
        /// <summary>
		/// The field type to search.
		/// </summary>
		public ContentFilterFieldType2 field;

		/// <summary>
		/// The filter type to search with.
		/// </summary>
		public ContentFilterType2 type;

		/// <summary>
		/// An array of arguments to search for
		/// </summary>
		public string[] searchArguments;

		/// <summary>
		/// idGroup is not set by the constructor and stays 0.
		/// </summary>
		public int idGroup;

        public bool wildcard = false;
        
        /// <summary>
        /// Field and type names are parsed ignoring case, e.g. "subject" matches Subject; an
        /// unknown name throws ArgumentException.
        /// </summary>
        public ContentFilter2(string[] searchArguments, string field, string type)
        {
            this.searchArguments = searchArguments;
            this.field = GetField(field);
            this.type = GetContentType(type);
        }

        private ContentFilterFieldType2 GetField(string field)
        {
            // A null name throws ArgumentNullException.
            return (ContentFilterFieldType2)Enum.Parse(typeof(ContentFilterFieldType2), field, true);
        }

        private ContentFilterType2 GetContentType(string type)
        {
            return (ContentFilterType2)Enum.Parse(typeof(ContentFilterType2), type, true);
        }
	}
}
