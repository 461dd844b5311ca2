using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Describes a group of filters.
	/// </summary>
	[Serializable]
	public class ContentFilterGroup
	{
		/// <summary>
		/// Unique ID of the content filter group.
		/// </summary>
		public int id = 0;

		/// <summary>
		/// The title of the filter group.
		/// </summary>
		public string title = "";

		/// <summary>
		/// Whether to match on all the filters or any of the filters.
		/// </summary>
		public ContentFilterGroupMatchType matchType = ContentFilterGroupMatchType.And;

		/// <summary>
		/// The actions to perform when the filters match.
		/// </summary>
		public ContentFilterAction2[] actions = new ContentFilterAction2[0];

		/// <summary>
		/// List of the filters to proccess against.
		/// </summary>
		public ContentFilter2[] filters = new ContentFilter2[0];
		
		/// <summary>
		/// Initializes a new instance of the ContentFilterGroup.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="title"></param>
		public ContentFilterGroup(int id, string title)
		{
			// matchType keeps its And default, so a group built here matches only when all filters
			// match.
			this.id = id;
			this.title = title;
		}

        /// <summary>
		/// Initializes a new instance of the ContentFilterGroup.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="title"></param>
		public ContentFilterGroup(int id, string title, ContentFilterGroupMatchType matchType)
		{
			this.id = id;
			this.title = title;
		    // The actions and filters arrays start empty in both constructors and are never null
		    // until a caller sets them.
		    this.matchType = matchType;
		}
	}
}
