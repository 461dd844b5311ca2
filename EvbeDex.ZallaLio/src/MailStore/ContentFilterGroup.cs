using System;
using System.Collections;
using System.Xml;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Represents a content filter group
	/// </summary>
	public class ContentFilterGroup
	{
		/// <summary>
		/// Unique id of this group
		/// </summary>
		public int id;
        /// <summary>
        /// Title of this group
        /// </summary>
		public string title;
        /// <summary>
        /// Array of actions used for this filter
        /// </summary>
		public ContentFilterAction2[] actions;
		/// <summary>
		/// Array of filters used for this group
		/// </summary>
		public ContentFilter2[] filters;
		/// <summary>
		/// Match type and/or
		/// </summary>
		public ContentFilterGroupMatchType matchType = ContentFilterGroupMatchType.And;

		/// <summary>
		/// Constructor based on id and title
		/// </summary>
		/// <param name="id"></param>
		/// <param name="title"></param>
		public ContentFilterGroup(int id, string title)
		{
			this.id = id;
			this.title = title;
		}

		/// <summary>
		/// Creates an array of content filter groups from an xml stream
		/// </summary>
		/// <param name="reader">reader</param>
		/// <returns>New content filter group array</returns>
		public static ContentFilterGroup[] LoadGroupsFromXml(XmlTextReader reader)
		{
			ArrayList resultArray = new ArrayList();
			// The reader must already sit on the ContentFilterGroups start element; otherwise this
			// throws.
			if (reader.Name.ToLower() != "contentfiltergroups")
				throw new Exception("Tag name must match current xml reader position: ContentFilterGroups");

			while (reader.Read())
			{
				// Exit after we're done with this tag
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "contentfiltergroups")
					break;

				// When we process a new group, load it from xml
				if (reader.NodeType == XmlNodeType.Element &&
					!reader.IsEmptyElement &&
					reader.Name.ToLower() == "contentfiltergroup")
					LoadSection_ContentFilterGroups_Group(reader, resultArray);
			}

			return (ContentFilterGroup[]) resultArray.ToArray(typeof(ContentFilterGroup));
		}

		/// <summary>
		/// Loads content filter group information from an xml stream
		/// </summary>
		/// <param name="reader">xml reader</param>
		/// <param name="groups">list the group is added to</param>
		private static void LoadSection_ContentFilterGroups_Group(XmlTextReader reader, ArrayList groups)
		{
			// Get our settings from the xml reader
			int id = 0;
			string title = "";
			ArrayList filters = new ArrayList();
			ArrayList actions = new ArrayList();
			string matchType = "and";
			string tag = "";
			// Reads until the ContentFilterGroup end element; Filter and Action children are
			// consumed by their own loaders so their text is not read as group fields.
			while (reader.Read())
			{
				// Exit after we're done with this tag
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "contentfiltergroup")
					break;

				// Keep track of our current tag
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					tag = reader.Name;
					// When we process a new filter, load it from xml
					if (tag.ToLower() == "filter")
						LoadSection_ContentFilterGroups_Group_Filter(reader, filters);
					// When we process a new action, load it from xml
					else if (tag.ToLower() == "action")
						LoadSection_ContentFilterGroups_Group_Action(reader, actions);
				}
				// Read in our setting based on our current tag
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (tag.ToLower())
					{
						// Convert.ToInt32 throws on non-numeric text, failing the whole load.
						case "id": id = System.Convert.ToInt32(reader.Value); break;
						case "title": title = reader.Value; break;
						// Any match type other than "or" falls back to And.
						case "matchtype": matchType = reader.Value.ToLower(); break;
					}
				}
			}

			// Create a new object and make sure it was valid
			if (title.Length > 0)
			{
				ContentFilterGroup filterGroup = new ContentFilterGroup(id, title);
				filterGroup.filters = (ContentFilter2[]) filters.ToArray(typeof(ContentFilter2));
				filterGroup.actions = (ContentFilterAction2[]) actions.ToArray(typeof(ContentFilterAction2));
				filterGroup.matchType = matchType == "or" ? ContentFilterGroupMatchType.Or : ContentFilterGroupMatchType.And;

				// Add this new object to our byrefarray
				groups.Add(filterGroup);
			}
		}

		/// <summary>
		/// Loads filter from xml into an array list
		/// </summary>
		/// <param name="reader">Xml reader</param>
		/// <param name="filters">list the filter is added to</param>
		private static void LoadSection_ContentFilterGroups_Group_Filter(XmlTextReader reader, ArrayList filters)
		{
			// Get our settings from the xml reader
			string field = "";
			string type = "Contains";
			bool wildcard = false;
			ArrayList searchStrings = new ArrayList();
			string tag = "";
			while (reader.Read())
			{
				// Exit after we're done with this tag
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "filter")
					break;
				// Keep track of our current tag
				if (reader.NodeType == XmlNodeType.Element) tag = reader.Name;
				// Read in our setting based on our current tag
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch (tag.ToLower())
					{
						case "field": field = reader.Value; break;
						case "type": type = reader.Value; break;
						case "search": searchStrings.Add(reader.Value); break;
						case "wildcard": wildcard = Boolean.Parse(reader.Value); break;
					}
				}
			}

			// Create a new object and add it to the byref array
			ContentFilter2 newFilter = new ContentFilter2((string[]) searchStrings.ToArray(typeof(string)), field, type);
			newFilter.wildCard = wildcard;
			filters.Add(newFilter);
		}

		/// <summary>
		/// Loads an action from an xml reader into an array list
		/// </summary>
		/// <param name="reader">Xml reader</param>
		/// <param name="actions">list the action is added to</param>
		private static void LoadSection_ContentFilterGroups_Group_Action(XmlTextReader reader, ArrayList actions)
		{
			// Get our settings from the xml reader
			ContentFilterAction2 action = ContentFilterAction2.LoadFromXml(reader, "action");
			if (action != null)
				actions.Add(action);
		}

		/// <summary>
		/// Saves content filter groups into a stream
		/// </summary>
		/// <param name="writer">Stream writer</param>
		/// <param name="groups">groups</param>
		/// <returns>none - writes to stream</returns>
		public static void SaveGroupsToXml(XmlTextWriter writer, ContentFilterGroup[] groups)
		{
			// An empty array writes no ContentFilterGroups element at all.
			if (groups.Length > 0)
			{
				writer.WriteStartElement("ContentFilterGroups");
				foreach (ContentFilterGroup group in groups)
                    group.SaveToXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Saves a group into an stream
		/// </summary>
		/// <param name="writer">Stream writer</param>
		/// <returns>none - writes to stream</returns>
		private void SaveToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("ContentFilterGroup");
            writer.WriteElementString("id", this.id.ToString());
            writer.WriteElementString("title", this.title);
            writer.WriteElementString("matchtype", this.matchType.ToString());
            foreach (ContentFilter2 filter in this.filters)
			{
				writer.WriteStartElement("Filter");
                writer.WriteElementString("field", filter.field.ToString());
                // Contains is the default on load, so it is omitted here to keep the file short.
                if (filter.type != ContentFilterType2.Contains)
                    writer.WriteElementString("type", filter.type.ToString());
                // Empty search strings are not written, so they are lost on reload.
                foreach (string search in filter.searchArguments)
                    if (search.Length > 0)
                        writer.WriteElementString("search", search);
                if (filter.wildCard)
                    writer.WriteElementString("wildcard", filter.wildCard.ToString());
				writer.WriteEndElement();
			}

            // Actions use the "Action" tag; the loader matches it case-insensitively.
            foreach (ContentFilterAction2 action in this.actions)
                action.SaveToXml(writer, "Action");
			writer.WriteEndElement();
		}
	}
}
