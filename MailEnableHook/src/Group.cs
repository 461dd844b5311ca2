using System.Collections;
using System.IO;

namespace MailEnableHook
{
	/// <summary>
	/// A group of a post office; its members are read from Postoffices\(post office)\GROUPS\(group).TAB
	/// under the configuration folder, one address a row, with or without the [SMTP:...] wrapping.
	/// </summary>
	public class Group
	{
		public string groupName = "";
		public string[] members = new string[0];

		public Group(string postOfficeName, string groupName)
		{
			this.groupName = groupName;
			ArrayList addresses = new ArrayList();
			foreach (string[] row in Config.ReadTabFile(Path.Combine("Postoffices", postOfficeName, "GROUPS", groupName + ".TAB")))
				addresses.Add(Config.UnwrapAddress(row[0]));
			this.members = (string[])addresses.ToArray(typeof(string));
		}
	}
}
