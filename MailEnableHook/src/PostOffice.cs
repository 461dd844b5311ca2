using System;
using System.Collections;

namespace MailEnableHook
{
	/// <summary>
	/// One post office of the source install with its domains, users, groups and lists.
	/// </summary>
	public class PostOffice : IComparable
	{
		public string name = "";
		public Domain[] Domains = new Domain[0];
		public User[] Users = new User[0];
		public Group[] Groups = new Group[0];
		public List[] Lists = new List[0];

		private int primaryDomainIndex = 0;
		/// <summary>
		/// Index into Domains of the domain the post office converts to; -1 means none chosen.
		/// </summary>
		public int PrimaryDomainIndex
		{
			get { return this.primaryDomainIndex; }
			set { this.primaryDomainIndex = value; }
		}

		private ArrayList domains = new ArrayList();
		private ArrayList users = new ArrayList();
		private ArrayList groups = new ArrayList();
		private ArrayList lists = new ArrayList();

		public PostOffice(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// The domain at PrimaryDomainIndex (the same object held in Domains), or null when the
		/// index is out of range.
		/// </summary>
		public Domain GetPrimaryDomain()
		{
			if (this.primaryDomainIndex < 0 || this.primaryDomainIndex >= this.Domains.Length)
				return null;
			return this.Domains[this.primaryDomainIndex];
		}

		public int CompareTo(object obj)
		{
			return string.Compare(this.name, ((PostOffice)obj).name, true);
		}

		public override string ToString()
		{
			return this.name;
		}

		/// <summary>
		/// Reads every post office of the install from POSTOFFICE.TAB, and hangs on each the domains
		/// (DOMAIN.TAB), mailboxes (MAILBOX.TAB with AUTH.TAB's passwords), groups (GROUP.TAB) and
		/// lists (LIST.TAB) that name it. Rows naming an unknown post office are skipped.
		/// </summary>
		public static PostOffice[] GetAll()
		{
			ArrayList postOffices = new ArrayList();
			Hashtable byName = new Hashtable();
			foreach (string[] row in Config.ReadTabFile("POSTOFFICE.TAB"))
			{
				PostOffice postOffice = new PostOffice(Config.Column(row, 0));
				postOffices.Add(postOffice);
				byName[postOffice.name.ToLower()] = postOffice;
			}

			// AUTH.TAB: mailbox@postoffice, password, postoffice
			Hashtable passwords = new Hashtable();
			foreach (string[] row in Config.ReadTabFile("AUTH.TAB"))
				passwords[Config.Column(row, 0).ToLower()] = Config.Column(row, 1);

			// DOMAIN.TAB: domain, status, postoffice
			foreach (string[] row in Config.ReadTabFile("DOMAIN.TAB"))
			{
				PostOffice postOffice = (PostOffice)byName[Config.Column(row, 2).ToLower()];
				if (postOffice != null)
					postOffice.domains.Add(new Domain(Config.Column(row, 0)));
			}

			foreach (string[] row in Config.ReadTabFile("MAILBOX.TAB"))
			{
				PostOffice postOffice = (PostOffice)byName[Config.Column(row, 0).ToLower()];
				if (postOffice != null)
				{
					string password = (string)passwords[(Config.Column(row, 1) + "@" + postOffice.name).ToLower()];
					postOffice.users.Add(new User(postOffice.name, row, (password == null) ? "" : password));
				}
			}

			// GROUP.TAB: postoffice, group name, status
			foreach (string[] row in Config.ReadTabFile("GROUP.TAB"))
			{
				PostOffice postOffice = (PostOffice)byName[Config.Column(row, 0).ToLower()];
				if (postOffice != null)
					postOffice.groups.Add(new Group(postOffice.name, Config.Column(row, 1)));
			}

			foreach (string[] row in Config.ReadTabFile("LIST.TAB"))
			{
				PostOffice postOffice = (PostOffice)byName[Config.Column(row, 0).ToLower()];
				if (postOffice != null)
					postOffice.lists.Add(new List(postOffice.name, row));
			}

			foreach (PostOffice postOffice in postOffices)
			{
				postOffice.Domains = (Domain[])postOffice.domains.ToArray(typeof(Domain));
				postOffice.Users = (User[])postOffice.users.ToArray(typeof(User));
				postOffice.Groups = (Group[])postOffice.groups.ToArray(typeof(Group));
				postOffice.Lists = (List[])postOffice.lists.ToArray(typeof(List));
			}
			return (PostOffice[])postOffices.ToArray(typeof(PostOffice));
		}
	}
}
