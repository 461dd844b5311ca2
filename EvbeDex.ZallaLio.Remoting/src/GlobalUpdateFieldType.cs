using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String = "MaxMailboxSize", "MaxMessageSize", "MaxRecipients", "MaxSize", "MaxAliases", "MaxLists", "MaxDomainAliases", "MaxUsers", "MaxIMUsers", "ShowSpamMenu", "ShowContentFilteringMenu", "ShowStatMenu", "ShowDomainAliasMenu", "ShowListMenu", "ShowIMMenu", "ServerIP", "SmtpPort", "ImapPort", "PopPort", "ListCommandAddress", "IsSmtpAuthenticationRequired", "AlternateSmtpPort"
	/// </summary>
	public enum GlobalUpdateFieldType
	{
		/// <summary>
		/// The values run from 0 to 21 in the order of the string list in the summary, and each
		/// name is a domain setting that can be changed. AlternateSmtpPort sits last even though it
		/// is listed apart from the other ports, because new members are only added at the end.
		/// </summary>
		MaxMailboxSize = 0,
		MaxMessageSize = 1,
		MaxRecipients = 2,
		MaxSize = 3,
		MaxAliases = 4,
		MaxLists = 5,
		MaxDomainAliases = 6,
		MaxUsers = 7,
		MaxIMUsers = 8,
		ShowSpamMenu = 9,
		ShowContentFilteringMenu = 10,
		ShowStatMenu = 11,
		ShowDomainAliasMenu = 12,
		ShowListMenu = 13,
		ShowIMMenu = 14,
		ServerIP = 15,
		SmtpPort = 16,
		ImapPort = 17,
		PopPort = 18,
		ListCommandAddress = 19,
		IsSmtpAuthenticationRequired = 20,
		AlternateSmtpPort = 21,
	}
}
