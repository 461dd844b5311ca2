using System;
using System.IO;

namespace MailEnableHook
{
	/// <summary>
	/// A mailbox of a post office, read from a MAILBOX.TAB row: post office, mailbox, size limit in
	/// KB (-1 for none), redirect addresses, redirect status, status, rights (ADMIN or USER).
	/// </summary>
	public class User
	{
		/// <summary>
		/// Redirect sends the mail only to the forward addresses; Forward keeps a copy as well.
		/// </summary>
		public enum ForwardType
		{
			None,
			Redirect,
			Forward
		}

		public string username = "";
		public string password = "";
		public int mailboxSizeLimitInKBYTES = -1;
		public ForwardType forwardType = ForwardType.None;
		public string[] forwardList = new string[0];
		public bool autoResponderEnabled = false;
		public string autoResponderSubject = "";
		public string autoResponderBody = "";

		private string postOfficeName = "";
		private bool isAdmin = false;
		public bool IsAdmin
		{
			get { return this.isAdmin; }
		}

		/// <summary>
		/// The redirect status column gives the forward type by number (0 None, 1 Redirect,
		/// 2 Forward); the redirect addresses are separated by ';'. The auto-responder is on when
		/// Postoffices\(post office)\MAILROOT\(mailbox)\AUTORESPOND.CFG exists under the
		/// configuration folder: its Subject header and the text after the header block.
		/// </summary>
		public User(string postOfficeName, string[] row, string password)
		{
			this.postOfficeName = postOfficeName;
			this.username = Config.Column(row, 1);
			this.password = password;
			int.TryParse(Config.Column(row, 2), out this.mailboxSizeLimitInKBYTES);
			int redirectStatus;
			if (int.TryParse(Config.Column(row, 4), out redirectStatus) && Enum.IsDefined(typeof(ForwardType), redirectStatus))
				this.forwardType = (ForwardType)redirectStatus;
			if (Config.Column(row, 3).Length > 0)
			{
				this.forwardList = Config.Column(row, 3).Split(';');
				for (int i = 0; i < this.forwardList.Length; i++)
					this.forwardList[i] = Config.UnwrapAddress(this.forwardList[i]);
			}
			this.isAdmin = (Config.Column(row, 6).ToUpper() == "ADMIN");

			string responder = Config.ReadText(Path.Combine("Postoffices", postOfficeName, "MAILROOT", this.username, "AUTORESPOND.CFG"));
			if (responder.Length > 0)
			{
				this.autoResponderEnabled = true;
				StringReader reader = new StringReader(responder);
				string line;
				while ((line = reader.ReadLine()) != null && line.Length > 0)
				{
					if (line.ToLower().StartsWith("subject:"))
						this.autoResponderSubject = line.Substring(8).Trim();
				}
				this.autoResponderBody = reader.ReadToEnd();
			}
		}

		/// <summary>
		/// The folders under the mail root's (post office)\MAILROOT\(mailbox), sorted by name; none
		/// when the mailbox has no folder yet.
		/// </summary>
		public MailFolder[] GetFolders()
		{
			string mailboxPath = Path.Combine(Config.MailRootDirectory, this.postOfficeName, "MAILROOT", this.username);
			if (!Directory.Exists(mailboxPath))
				return new MailFolder[0];

			string[] paths = Directory.GetDirectories(mailboxPath);
			Array.Sort(paths);
			MailFolder[] folders = new MailFolder[paths.Length];
			for (int i = 0; i < paths.Length; i++)
				folders[i] = new MailFolder(Path.GetFileName(paths[i]), paths[i]);
			return folders;
		}
	}
}
