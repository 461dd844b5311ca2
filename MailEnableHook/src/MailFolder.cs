namespace MailEnableHook
{
	/// <summary>
	/// One of a mailbox's mail folders: its name and the folder holding its *.MAI messages.
	/// </summary>
	public class MailFolder
	{
		public string name = "";
		public string path = "";

		public MailFolder(string name, string path)
		{
			this.name = name;
			this.path = path;
		}
	}
}
