/*
 * Enumerations and delegate signatures for the mail store, covering content filter rules and
 * actions, auto-response and bounce limits, mailbox access and updates, list files, relaying,
 * logging levels and statistics. Content filters have two parallel families of enums, an original
 * set and a "2" set. Their member numbers do not line up, so values must not be cast from one
 * family to the other.
 */
using System;
using System.Xml.Serialization;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Numbering starts at 1, so the default value 0 has no named member.
	/// </summary>
	public enum AutoResponseRestrictionLevel
	{
		Enabled = 1,
		Disabled = 2,
		RequireSpfPass = 3,
		RequireSpfNotFail = 4
	}

	public enum AutoResponseRestrictionOptions
	{
		None,
		OncePerDayPerSender
	}

	public enum ContentFilterActionType
	{
		None,
		DeleteMessage,
		ForwardMessage,
		BounceMessageToSender,
		MoveToFolder
	}

	/// <summary>
	/// Members 0 to 4 keep the order of ContentFilterActionType, so a numeric cast maps them
	/// across, but the names differ (DeleteMessage against Delete). Parsing by name therefore fails
	/// for those members.
	/// </summary>
	public enum ContentFilterActionType2
	{
		None,
		Delete,
		Forward,
		Bounce,
		MoveToFolder,
		AddHeader,
		PrefixSubject
	}

	/// <summary>
	/// The values 1 to 4 and their names match AutoResponseRestrictionLevel, so each member maps
	/// one-to-one between the two.
	/// </summary>
	public enum ContentFilterBounceRestrictionLevel
	{
		Enabled = 1,
		Disabled = 2,
		RequireSpfPass = 3,
		RequireSpfNotFail = 4
	}

	public enum ContentFilterFieldType
	{
		Subject,
		FromAddress,
		BodyText,
		ToAddress,
		Sender,
		HeaderText,
		SendingServerIP,
		SpamWeight
	}

	/// <summary>
	/// Member positions differ from ContentFilterFieldType. For example, SendingServerIP is 26 here
	/// but 6 there, and SpamWeight is 27 against 7.
	/// </summary>
	public enum ContentFilterFieldType2
	{
		FromAddress,
		FromDomain,
		WordsInSubject,
		WordsInBody,
		WordsInSubjectOrBody,
		WordsInFrom,
		WordsInTo,
		WordsInHeaders,
		WordsInMessage,
		ToAddress,
		ToDomain,
		ToMe,
		MyNameInTo,
		MyNameNotInTo,
		MyNameInToOrCC,
		AttHas,
		AttFilename,
		AttExtension,
		AttSize,
		PriorityHigh,
		PriorityNormal,
		PriorityLow,
		AutomatedMessage,
		MessageSizeOver,
		MessageSizeUnder,
		DateRange,
		SendingServerIP,
		SpamWeight
	}

	public enum ContentFilterGroupMatchType
	{
		And,
		Or
	}

	public enum ContentFilterType
	{
		Equals,
		DoesntEqual,
		BeginsWith,
		EndsWith,
		Contains,
		DoesntContain
	}

	/// <summary>
	/// Contains is 2 here but 4 in ContentFilterType, so numeric values do not carry over.
	/// </summary>
	public enum ContentFilterType2
	{
		Equals,
		DoesntEqual,
		Contains,
		DoesntContain
	}

	public enum DeleteOptions
	{
		AutoPurge,
		MarkDeleted,
		MarkDeletedAndHide,
		MoveToDeletedFolder
	}

	public enum DigestSendTriggerType
	{
		Daily,
		Weekly,
		Biweekly,
		Monthly,
		SizeExceeds,
		UserDefined,
		Manual
	}

	public enum DnsLookupOption
	{
		EvbeDex,
		Dart,
		Microsoft
	}

	public enum DoubleBounceOption
	{
		Delete,
		SendToPostmaster
	}

	public enum HeaderDisplayOptions
	{
		Basic,
		Full
	}

	public enum IPAccessType
	{
		BlackList,
		WhiteList
	}

	public enum KillListComparisonType
	{
		BeginsWith,
		EndsWith,
		Equals
	}

	public enum ListFileType
	{
		Header,
		Footer,
		Separator,
		DigestHeader,
		DigestFooter,
		DigestSeparator,
		SubscribeResponse,
		HelpResponse
	}

	/// <summary>
	/// Called with one slice of a subscriber list at a time, rather than the whole list.
	/// </summary>
	public delegate void ListSubcriberFeederDelegate(string[] subscribersSubset);

	/// <summary>
	/// Larger values are more severe: Exception (1000) is above Normal (100), Normal is above
	/// Detailed (10), and the debug levels are negative down to -1000.
	/// </summary>
	public enum LogLevels
	{
		Exception = 1000,
		Normal = 100,
		Detailed = 10,
		LightDebug = -10,
		NormalDebug = -100,
		DetailedDebug = -1000
	}

	public enum MailboxAccessReplyType
	{
		Accessed,
		Locked,
		NotFound,
		OK
	}

	public enum MailboxAccessType
	{
		Exclusive,
		Shared,
		None
	}

	public delegate void MailboxManagerSizeUpdateDelegate(string address, long size);

	public delegate void MailboxSizeUpdateDelegate(string name, long size);

	public enum MailboxUpdateType
	{
		MessagesDeleted,
		MessagesAdded
	}

	public enum MessageSortingOptions
	{
		From,
		Subject,
		Date,
		Size,
		InternalDate
	}

	public enum PostPermissionType
	{
		Anyone,
		Subscribers,
		Moderator
	}

	public enum RelayOption
	{
		Noone,
		Anyone,
		LocalHosts,
		LocalUsers
	}

	public delegate void SessionPingDelegate(object sender, SessionPingEventArgs e);

	/// <summary>
	/// Numbering starts at 1, so 0 is not a valid statistic type.
	/// </summary>
	public enum StatisticDataType
	{
		BytesReceived = 1,
		BytesSent = 2,
		MessagesReceived = 3,
		MessagesSent = 4
	}

	public enum VirusActionOption
	{
		Delete,
		InformSender
	}

	public enum VirusScannerType
	{
		None,
		TrendMicro
	}
}
