/*
 * Pairs a list's name with its description and moderator; the only constructor requires all three
 * values.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for Mail List listing
	/// </summary>
	[Serializable]
	public class MailListListingItem
	{
		public string name = "";
		public string description = "";
		public string moderator = "";

		public MailListListingItem(string name, string description, string moderator)
		{
			this.name = name;
			this.description = description;
			this.moderator = moderator;
		}
	}
}
