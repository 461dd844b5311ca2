/*
 * Holds a mailing list's moderation, posting, size, subject, password and header or trailer
 * options as serializable public fields; defaults are subscriber-only posting, zero sizes, every
 * flag off and empty strings.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for Mail List Base Settings
	/// </summary>
	[Serializable]
	public class MailListBaseSettings
	{
		public string moderator = "";
		public string description = "";
		public MailListPostOptions postingPermissions = MailListPostOptions.SubscribersOnly;
		public int maxMessageSize = 0;
		public int recipientsPerMessage = 0;
		public bool allowUnsubscribeViaSubject = false;
		public bool disableListCommand = false;
		public bool disableSubscriptions = false;
		public bool enableDigest = false;
		public bool enablePosterList = false;
		public bool prependSubject = false;
		public bool replyToList = false;
		public bool requirePassword = false;
		public string password = "";
		public string subject = "";
		public bool useHeader = false;
		public bool useTrailer = false;
	}
}
