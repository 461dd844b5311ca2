/*
 * Holds a mailing list's base options as public fields with defaults: posting limited to
 * moderators, replies sent to the list, every other switch off, zero sizes, and an empty password
 * and subject.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for ListBaseSettings.
	/// </summary>
	public class ListBaseSettings
	{
        public PostPermissionType postingPermissions = PostPermissionType.Moderator;
        public int maxMessageSize = 0;
        public int recipientsPerMessage = 0;
        public bool allowUnsubscribeViaSubject = false;
        public bool disableListCommand = false;
        public bool disableSubscriptions = false;
        public bool enableDigest = false;
        public bool enablePosterList = false;
        public bool prependSubject = false;
        public bool replyToList = true;
        public bool requirePassword = false;
        public string password = "";
        public string subject = "";
        public bool useHeader = false;
        public bool useTrailer = false;

        public ListBaseSettings()
		{
		}
	}
}
