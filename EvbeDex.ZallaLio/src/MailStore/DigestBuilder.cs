/*
 * Writes a set of MIME messages into one multipart/mixed digest file. Callers set optional header,
 * footer and separator text, queue messages with AddMessage, then call Write. Write stamps MIME
 * headers on the header it is given and emits each block under one shared boundary. In text-only
 * mode, GetTextParts picks which parts of each message are copied. MessageLineReceiver streams the
 * part bodies through the writer field that Write holds open.
 */
using System;
using System.IO;
using System.Collections;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Used to build a message digest file
	/// </summary>
	public class DigestBuilder
	{
        public RFC2822Header header = new RFC2822Header("");
        private ArrayList messageList = new ArrayList();
        private string headerText = "";
        private string footerText = "";
        private string separator = "";
        private string boundary = "";
        private bool textOnly = false;
        private StreamWriter sw = null;

		public DigestBuilder(bool textOnly)
		{
			this.textOnly = textOnly;
		}
		
        public string HeaderText
        {
            set { headerText = value; }
        }

        public string FooterText
        {
            set { footerText = value; }
        }
		
        public string Separator
        {
            set { separator = value; }
        }
		
        /// <summary>
        /// Created on first read and then kept for the life of the instance, so every delimiter in
        /// a file, and in any later Write call, uses the same boundary string.
        /// </summary>
        private string Boundary
        {
            get
            {
                if(boundary.Length == 0)
                    boundary = String.Format("----SM_{0}", Guid.NewGuid().ToString());
                return boundary;
            }
        }

        public void AddMessage(MimeReader message)
        {
            messageList.Add(message);
        }
		
        public void Write(string filePath, RFC2822Header header)
        {
            MimePart[] messageParts = null;
            // Snapshot of the queued messages; the queue itself is never cleared, so a second
            // Write emits the same messages again.
            MimeReader[] messages = (MimeReader[])messageList.ToArray(typeof(MimeReader));

            // The writer is stored in a field so that MessageLineReceiver can reach it during
            // FeedMessagePart; the file is overwritten, not appended to.
            using (sw = new StreamWriter(filePath, false, System.Text.Encoding.GetEncoding(28591)))
            {
                // Forces CRLF line endings, as MIME requires, for the body lines written by
                // WriteLine in MessageLineReceiver.
                sw.NewLine = "\r\n";
				header["MIME-Version"] = @"1.0";
                // The charset parameter is taken from the writer's own encoding, so the declared
                // charset always matches the bytes written.
                header["Content-Type"] = String.Format("multipart/mixed;\r\n\tcharset={0};\r\n\tboundary={1}", sw.Encoding.HeaderName, Boundary);
                header["Date"] = RFC2822Formatter.FormatDate(DateTime.Now);
                sw.Write(header.ToString());
				
				sw.Write("This is a multi-part message in MIME format.\r\n");

				if(headerText.Length > 0)
				{
					sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
					sw.Write(String.Format("{0}\r\n", headerText));
				}
				
                for (int i = 0; i < messages.Length; i++)
                {
					// In text-only mode a message may yield several parts or none; otherwise the
					// whole message body goes in as one part.
					if(textOnly)
						messageParts = GetMessageTextParts(messages[i]);
					else
						messageParts = new MimePart[]{messages[i].MainPart};
					
					if(messageParts.Length == 0)
					{
						//no text only message
						continue;
					}
                	
                    // The separator depends on the index alone, so it is written before every
                    // message after the first in the list, even when earlier messages were
                    // skipped.
                    if (i > 0 && separator.Length > 0)
                    {
                        sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
                        sw.Write(String.Format("{0}\r\n", separator));
                    }

                    sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
                    // Each message gets a small plain-text block that repeats its From, Date and
                    // Subject, placed before its own parts.
                    sw.Write(String.Format("From: {0}\r\nDate: {1}\r\nSubject: {2}\r\n", messages[i].Header["from"], messages[i].Header["date"], messages[i].Header["subject"]));

					try
					{
						// Each selected part becomes a sibling under the digest boundary, with its
						// original header text copied verbatim, followed by its body lines.
						for(int j = 0; j < messageParts.Length; j++)
						{
							sw.Write("\r\n--{0}\r\n", Boundary);
							sw.Write(messageParts[j].Header.Text);
							sw.Write("\r\n");
							
							// Any exception while feeding a message is swallowed so that the rest
							// of the digest is still written; whatever that message had already
							// written stays in the file.
							messages[i].FeedMessagePart(new MessageLineFeederDelegate(MessageLineReceiver), messageParts[j]);
						}
					}
					catch
					{}
                }

				if(footerText.Length > 0)
				{
					sw.Write("\r\n--{0}\r\nContent-Type: text/plain; charset=\"us-ascii\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\n", Boundary);
					sw.Write(String.Format("{0}\r\n", footerText));
				}
				
                // The closing delimiter, with a trailing "--", ends the multipart body.
                sw.Write("\r\n--{0}--\r\n", Boundary);
            }
        }
        
        private MimePart[] GetMessageTextParts(MimeReader message)
        {
        	ArrayList partList = new ArrayList();
        	GetTextParts(partList, message.MainPart);
        	return (MimePart[])partList.ToArray(typeof(MimePart));
        }
        
        private void GetTextParts(ArrayList partList, MimePart mimePart)
        {
        	if(mimePart.Header.ContentType.ToLower() == "multipart")
        	{
        		if(mimePart.Header.ContentSubtype.ToLower() == "mixed")
        		{
					foreach(MimePart subPart in mimePart.Parts)
						GetTextParts(partList, subPart);
        		}
        		else if(mimePart.Header.ContentSubtype.ToLower() == "alternative")
        			partList.Add(mimePart);
        	}
        	else if(mimePart.Header.ContentType.ToLower() == "text")
        		partList.Add(mimePart);
        }

        /// <summary>
        /// Called back for each body line, and only valid while Write holds sw open.
        /// </summary>
        private void MessageLineReceiver(ref string line)
        {
            sw.WriteLine(line);
        }
    }    
}
