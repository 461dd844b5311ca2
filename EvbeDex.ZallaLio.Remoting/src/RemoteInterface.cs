/*
 * Defines the enumerations and the TicketResult structure that the remoting interfaces take and
 * return. For example, ServerType picks which server the IP access and blocking calls act on,
 * MessageSortType orders message listings, and MailListFileType picks which mail list file is read
 * or written.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	#region Enumerations

	public enum UserType { Mailbox, Alias, List, None };

	public enum VirusScannerType
	{
		None,
		TrendMicro
	}

	public enum VirusActionOption
	{
		Delete,
		InformSender
	}

	public enum ServerType
	{
		Smtp,
		Imap,
		Pop,
		Delivery
	}

	public enum OnlineHelpType { Full, Specialized, CustomUrl };

	public enum RelayOptionType { Noone, Anyone, LocalHosts, LocalUsers };

	public enum MessageSortType { Date, Size, Subject, From, To, InternalDate };

	public enum MailListPostOptions { Anyone, SubscribersOnly, ModeratorOnly };

	public enum KillListCompareType { BeginsWith, EndsWith, Equals }

	public enum MessageFlagUpdateType{Leave , True , False}

	public enum MailListDigestSendTriggerType{Daily, Weekly, Biweekly, Monthly, SizeExceeds, UserDefined, Manual}

	public enum MailListFileType{Header, Footer, DigestHeader, DigestFooter, DigestSeparator, SubscribeResponse, HelpResponse}

	public enum SpoolMessageRecipientStatus{Completed, Pending}

	public enum SpoolMessageStatus{Writing, Delay, SpoolExecutable, SpamCheck, LocalDelivery, RemoteDelivery}

	public enum IPAccessDataType{WhiteList, BlackList}
	#endregion

	#region Structures

	/// <summary>
	/// Marked serializable so the struct can be passed by value across the remoting boundary.
	/// GetTicketResults returns it for a ticket that StartTickettedProcess issued.
	/// </summary>
	[Serializable()]
	public struct TicketResult
	{
		public string processname;
		public string options;
		public string ticket;
		public int percentCompleteOverall;
		public int numTasks;
		public int currentTask;
		public int percentCompleteTask;
		public string results;
		public string currentComment;
	}

	#endregion
}
