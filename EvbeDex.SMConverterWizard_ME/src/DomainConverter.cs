/*
 * Converts one MailEnable domain into SmarterMail's folder layout under domainDestPath. Convert
 * writes the domain config first, then converts users, writes each group as an alias file and
 * converts each list. Every item that finishes without throwing is added to one account list
 * writer, which is closed at the end. Each item has its own try block, so a failure is reported
 * through errorEvent under the domain name and the loop moves on. Errors raised inside the user
 * and list converters are relayed through userConverter_errorEvent.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MailEnableHook;

namespace EvbeDex.SMConverterWizard_ME
{
	public class Mailbox
	{
		private string path;
		public string name;
		public uint uidValidity;
		public bool subscribed;

		public Mailbox()
		{
		}

		public Mailbox(string path, string name, uint uidValidity, bool subscribed)
		{
			this.path = path;
			this.name = name;
			this.uidValidity = uidValidity;
			this.subscribed = subscribed;
		}
	}

	public class DomainConverter
	{
		private Domain domain;
		private string domainDestPath;
		private User[] users;
		private MailEnableHook.Group[] groups;
		private List[] lists;
		private string ip;
		private string postOfficePath;
		/// <summary>
		/// Multicast delegate behind errorEvent; it stays null until a handler subscribes, which is
		/// why every raise checks it first.
		/// </summary>
		private ErrorDelegate errorHandlers = null;
		public DomainConverter(Domain domain, string postOfficePath, string domainDestPath, User[] users, MailEnableHook.Group[] groups, List[] lists, string ip)
		{
			this.domain = domain;
			this.users = users;
			this.groups = groups;
			this.lists = lists;
			this.domainDestPath = domainDestPath;
			this.postOfficePath = postOfficePath;
			this.ip = ip;
		}

		public event ErrorDelegate errorEvent
		{
			add
			{
				lock(this)
				{
					this.errorHandlers += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.errorHandlers -= value;
				}
			}
		}


		public void Convert()
		{
			string usersPath = Path.Combine(domainDestPath, @"Users");
			string listsPath = Path.Combine(domainDestPath, @"Lists");

			WriteDomainConfig(domain, domainDestPath);

			EvbeDex.SMConverterLib.AccountListXmlWriter accountListWriter = new EvbeDex.SMConverterLib.AccountListXmlWriter(domainDestPath);

			// Convert Users
			foreach (User user in users)
			{
				// Trimmed and lowercased so that, for example, " Root " is also skipped;
				// postmaster and root accounts are not converted or listed.
				string userTrim = user.username.Trim().ToLower();
				if (userTrim == "postmaster" || userTrim == "root")
					continue;

				try
				{
					// Source mail is read from MAILROOT under the post office: post office path
					// C:\PO\acme and user alice give C:\PO\acme\MAILROOT\alice, written to
					// Users\alice under the domain.
					string userPath = Path.Combine(postOfficePath, string.Format(@"MAILROOT\{0}", user.username));
					UserConverter userConverter = new UserConverter(user, userPath, Path.Combine(usersPath, user.username));
					userConverter.errorEvent += new ErrorDelegate(this.userConverter_errorEvent);
					userConverter.Convert();
					// Reached only when the converter was built and Convert returned without
					// throwing, so a user that threw is left out of the account list.
					accountListWriter.AddUser(user.username);
				}
				catch (Exception ex)
				{
					if (errorHandlers != null)
					{
						errorHandlers(domain.name + " " + user.username, ex.Message, ex.StackTrace);
					}
				}
			}

			// Write distribution lists as alias entries
			foreach (MailEnableHook.Group group in groups)
			{
				try
				{
					WriteAliasList(group.groupName, group.members);
					accountListWriter.AddAlias(group.groupName);
				}
				catch (Exception ex)
				{
					if (errorHandlers != null)
					{
						errorHandlers(domain.name + " " + group.groupName, ex.Message, ex.StackTrace);
					}
				}
			}

			// Convert lists
			foreach (List list in lists)
			{
				try
				{
					string destPath = Path.Combine(listsPath, list.listName);
					ListConverter listConverter = new ListConverter(list, destPath, domain.name);
					listConverter.errorEvent += new ErrorDelegate(this.userConverter_errorEvent);
					listConverter.Convert();
					accountListWriter.AddList(list.listName);
				}
				catch (Exception ex)
				{
					if (errorHandlers != null)
					{
						errorHandlers(domain.name + " " + list.listName, ex.Message, ex.StackTrace);
					}
				}
			}

			// Closed once, after all three loops, so the account list holds every user, alias and
			// list that got through.
			accountListWriter.Close();
		}

		private void WriteAliasList(string aliasName, string[] addresses)
		{
			// Each group becomes one file at Alias\<group name> under the domain, with one entry
			// per member address in member order.
			EvbeDex.SMConverterLib.AliasListXmlWriter aliasListWriter = new EvbeDex.SMConverterLib.AliasListXmlWriter(Path.Combine(domainDestPath, "Alias\\" + aliasName));
			foreach (string address in addresses)
			{
				aliasListWriter.AddAddress(address);
			}
			aliasListWriter.Close();
		}

		/// <summary>
		/// The domain admin is the first user flagged IsAdmin, skipping root and postmaster: users
		/// postmaster, alice, bob (admin), carol give bob. With no admin the value stays empty.
		/// </summary>
		private void WriteDomainConfig(Domain domain, string domainDestPath)
		{	
			string domainAdmin = "";
			string firstUser = "";
			foreach (User user in users)
			{
				string userName = user.username.ToLower();
				if (userName == "root" || userName == "postmaster")
					continue;

				if (firstUser.Length == 0)
				{
					firstUser = user.username;
				}

				if (user.IsAdmin)
				{
					domainAdmin = user.username;
					break;
				}
			}

			EvbeDex.SMConverterLib.SmarterMailXmlWriter.WriteDomainConfigXml(domainDestPath, this.ip, domainAdmin, 0, (this.lists.Length>0));
		}

		/// <summary>
		/// Relays errors from UserConverter and ListConverter, joining the domain and item names
		/// with " - " rather than the single space used for errors caught in Convert.
		/// </summary>
		private void userConverter_errorEvent(string name, string errorMessage, string errorDetails)
		{
			if (errorHandlers != null)
			{
				errorHandlers(domain.name + " - " + name, errorMessage, errorDetails);
			}
		}
	}
}
