using System.Collections;
using System.IO;

namespace MailEnableHook
{
	/// <summary>
	/// A mailing list of a post office, read from a LIST.TAB row: post office, list name, status,
	/// owner (local part), posting option, password to post, reply option. Its members, header and
	/// footer are MEMBERS.TAB, HEADER.TXT and FOOTER.TXT in Postoffices\(post office)\LISTS\(list)\
	/// under the configuration folder; members are kept as written.
	/// </summary>
	public class List
	{
		public enum ReplyOptions
		{
			Default,
			Sender
		}

		public enum PostingOptions
		{
			Normal,
			Moderated,
			Password
		}

		public string listName = "";
		public string ownerAndModerator = "";
		public ReplyOptions replyOption = ReplyOptions.Default;
		public PostingOptions postingOption = PostingOptions.Normal;
		public string passwordToPost = "";
		public string header = "";
		public string footer = "";
		public string[] members = new string[0];

		public List(string postOfficeName, string[] row)
		{
			this.listName = Config.Column(row, 1);
			this.ownerAndModerator = Config.Column(row, 3);
			int option;
			if (int.TryParse(Config.Column(row, 4), out option))
				this.postingOption = (PostingOptions)option;
			this.passwordToPost = Config.Column(row, 5);
			if (int.TryParse(Config.Column(row, 6), out option))
				this.replyOption = (ReplyOptions)option;

			string listPath = Path.Combine("Postoffices", postOfficeName, "LISTS", this.listName);
			this.header = Config.ReadText(Path.Combine(listPath, "HEADER.TXT"));
			this.footer = Config.ReadText(Path.Combine(listPath, "FOOTER.TXT"));
			ArrayList addresses = new ArrayList();
			foreach (string[] memberRow in Config.ReadTabFile(Path.Combine(listPath, "MEMBERS.TAB")))
				addresses.Add(memberRow[0]);
			this.members = (string[])addresses.ToArray(typeof(string));
		}
	}
}
