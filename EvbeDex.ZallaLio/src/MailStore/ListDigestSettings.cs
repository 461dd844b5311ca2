/*
 * Holds a list's digest options as public fields. By default digests go weekly, non-text
 * attachments are stripped and the header, separator and trailer are off.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Summary description for ListDigestSettings.
	/// </summary>
	public class ListDigestSettings
	{
        public bool stripNonTextAttachments = true;
        public bool useHeader = false;
        public bool useSeparator = false;
        public bool useTrailer = false;
        /// <summary>
        /// lastSendDate starts at construction time, and nextSendDate stays at DateTime.MaxValue
        /// until something sets it.
        /// </summary>
        public DateTime lastSendDate = DateTime.Now;
        public DateTime nextSendDate = DateTime.MaxValue;
        public DigestSendTriggerType sendTriggerType = DigestSendTriggerType.Weekly;
        public int sendTriggerSize = 0;
        public string subject = "";
        public string mailbox = "";

        public ListDigestSettings()
		{
		}
	}
}
