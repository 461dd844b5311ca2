/*
 * Holds a list's digest options; DateTime.Now runs per instance, so lastSendDate records creation
 * time, while nextSendDate starts at DateTime.MaxValue and sending triggers weekly.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for Mail List Digest Settings
	/// </summary>
	[Serializable]
	public class MailListDigestSettings
	{
		public bool stripNonTextAttachments = true;
		public bool useHeader = false;
		public bool useSeparator = false;
		public bool useTrailer = false;

		public DateTime lastSendDate = DateTime.Now;
		public DateTime nextSendDate = DateTime.MaxValue;
		public MailListDigestSendTriggerType sendTriggerType = MailListDigestSendTriggerType.Weekly;
		public int sendTriggerSize = 0;
		public string subject = "";
		public string mailbox = "";
		public long digestSize = 0;
	}
}
