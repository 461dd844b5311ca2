/*
 * Writes one mailing list's settings into list.xml as a sequence of sections, each written by its
 * own call that reopens the file in append mode. Open truncates the file and writes the XML
 * declaration, the ListDataSet start tag and a ListInfo element holding the description and
 * moderator. Each section method calls Open first if the header is missing, so the header is
 * written at most once per instance. Sections appear in the order the methods are called, and
 * nothing stops a section from being written twice. Close appends the end tag and sets isClosed,
 * after which Open and every section method throw.
 */
#region Using Directives

using System;
using System.IO;
using System.Security;
using System.Text;

using EvbeDex.ZallaLio.MailStore;

#endregion

namespace EvbeDex.SMConverterLib
{
	#region Enums

	/// <summary>
	/// Type of file
	/// </summary>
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
	/// Digest format type
	/// </summary>
	public enum DigestSendType
	{
		Both,
		HTML,
		PlainText
	}
	/// <summary>
	/// User posting permissions
	/// </summary>
	public enum PostPermissionType
	{
		Anyone,
		Subscribers,
		Moderator
	}
	/// <summary>
	/// Type of digest trigger
	/// </summary>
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

	#endregion

	/// <summary>
	/// This class allows you to write individual mailing list information into
	/// the WebmasterPro list.xml format
	/// </summary>
	public class ListXmlWriter
	{
		#region Private Members

		/// <summary>
		/// Set by the first Open; it keeps the header from being written again and keeps content
		/// already written from being truncated.
		/// </summary>
		private bool isHeaderWritten = false;
		/// <summary>
		/// Once Close sets this, every method except Close throws.
		/// </summary>
		private bool isClosed = false;
		private string filePath = "";
		/// <summary>
		/// Written into the ListInfo description element, and moderator goes into the moderator
		/// element; both are escaped, and a null value gives an empty element.
		/// </summary>
		private string name = "";
		private string moderator = "";

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor - sets up the file path
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="name"></param>
		/// <param name="moderator"></param>
		public ListXmlWriter(string filePath, string name, string moderator)
		{
			this.filePath = filePath;
			this.name = name;
			this.moderator = moderator;
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Opens the file and writes the basic XML information 
		/// to the file
		/// </summary>
		public void Open()
		{
			if (isClosed)
				throw new Exception("Can't open list.xml.  The file has already been closed.");

			if (isHeaderWritten)
				return;

			// Passing false for append truncates any existing list.xml, so content from an earlier
			// run on the same path is lost; the flag check above limits this to once per instance.
			using (StreamWriter sw = new StreamWriter(filePath, false))
			{
				sw.WriteLine("<?xml version=\"1.0\"?>");
				sw.WriteLine("<ListDataSet>");
				sw.WriteLine(string.Format("<ListInfo><description>{0}</description><moderator>{1}</moderator></ListInfo>", Escape(name), Escape(moderator)));
			}
			isHeaderWritten = true;
		}

		/// <summary>
		/// Writes the ListOptions section to the list.xml file
		/// </summary>
		/// <param name="listOptions"></param>
		public void WriteListOptions(ListBaseSettings listOptions)
		{
			if (isClosed)
				throw new Exception("Can't write list options to list.xml.  The file has already been closed.");

			// The header is written on demand, so calling a section method first still gives the
			// document a proper start.
			if (!isHeaderWritten)
				Open();

			using (StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine("<ListOptions>");
				// Values other than the free-text fields are written through their ToString form
				// without escaping; only the string fields pass through Escape.
				sw.WriteLine(string.Format("<allowUnsubscribeViaSubject>{0}</allowUnsubscribeViaSubject>", listOptions.allowUnsubscribeViaSubject));
				sw.WriteLine(string.Format("<disableListCommand>{0}</disableListCommand>", listOptions.disableListCommand));
				sw.WriteLine(string.Format("<disableSubscriptions>{0}</disableSubscriptions>", listOptions.disableSubscriptions));
				sw.WriteLine(string.Format("<enableDigest>{0}</enableDigest>", listOptions.enableDigest));
				sw.WriteLine(string.Format("<enablePosterList>{0}</enablePosterList>", listOptions.enablePosterList));
				sw.WriteLine(string.Format("<maxMessageSize>{0}</maxMessageSize>", listOptions.maxMessageSize));
				// The password is written as plain element text, escaped like the other strings.
				sw.WriteLine(string.Format("<password>{0}</password>", Escape(listOptions.password)));
				sw.WriteLine(string.Format("<postingPermissions>{0}</postingPermissions>", listOptions.postingPermissions.ToString()));
				sw.WriteLine(string.Format("<prependSubject>{0}</prependSubject>", Escape(listOptions.prependSubject)));
				sw.WriteLine(string.Format("<recipientsPerMessage>{0}</recipientsPerMessage>", listOptions.recipientsPerMessage));
				sw.WriteLine(string.Format("<replyToList>{0}</replyToList>", listOptions.replyToList));
				sw.WriteLine(string.Format("<requirePassword>{0}</requirePassword>", listOptions.requirePassword));
				sw.WriteLine(string.Format("<subject>{0}</subject>", Escape(listOptions.subject)));
				sw.WriteLine(string.Format("<useHeader>{0}</useHeader>", listOptions.useHeader));
				sw.WriteLine(string.Format("<useTrailer>{0}</useTrailer>", listOptions.useTrailer));
				sw.WriteLine("</ListOptions>");
			}
		}

		/// <summary>
		/// Writes the DigestOptions section to the list.xml file
		/// </summary>
		/// <param name="digestOptions"></param>
		public void WriteDigestOptions(ListDigestSettings digestOptions)
		{
			if (isClosed)
				throw new Exception("Can't write list digest options to list.xml.  The file has already been closed.");

			if (!isHeaderWritten)
				Open();

			using (StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine("<DigestOptions>");
				// A null mailbox or subject yields an empty element, because Escape returns null
				// and string.Format renders null as empty text.
				sw.WriteLine(string.Format("<mailbox>{0}</mailbox>", Escape(digestOptions.mailbox)));
				sw.WriteLine(string.Format("<subject>{0}</subject>", Escape(digestOptions.subject)));
				sw.WriteLine(string.Format("<stripNonTextAttachments>{0}</stripNonTextAttachments>", digestOptions.stripNonTextAttachments));
				sw.WriteLine(string.Format("<useSeparator>{0}</useSeparator>", digestOptions.useSeparator));
				sw.WriteLine(string.Format("<useHeader>{0}</useHeader>", digestOptions.useHeader));
				sw.WriteLine(string.Format("<useTrailer>{0}</useTrailer>", digestOptions.useTrailer));
				sw.WriteLine(string.Format("<sendTriggerType>{0}</sendTriggerType>", digestOptions.sendTriggerType.ToString()));
				sw.WriteLine(string.Format("<sendTriggerSize>{0}</sendTriggerSize>", digestOptions.sendTriggerSize));
				sw.WriteLine("</DigestOptions>");
			}
		}

		/// <summary>
		/// Writes the PosterList out to the list.xml file
		/// </summary>
		/// <param name="posters"></param>
		public void WritePosterList(string[] posters)
		{
			if (isClosed)
				throw new Exception("Can't write poster list to list.xml.  The file has already been closed.");

			if (!isHeaderWritten)
				Open();

			using (StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine("<PostList>");
				// An empty array still writes an empty PostList element. A null array throws
				// inside the using block after <PostList> has already been written, and disposing
				// the writer flushes that tag to the file. Null entries become empty address
				// elements.
				foreach (string addr in posters)
					sw.WriteLine(string.Format("<address>{0}</address>", Escape(addr)));
				sw.WriteLine("</PostList>");
			}
		}

		/// <summary>
		/// Writes the Kill list to the list.xml file
		/// </summary>
		/// <param name="killList"></param>
		public void WriteKillList(string[] killList)
		{
			if (isClosed)
				throw new Exception("Can't write kill list to list.xml.  The file has already been closed.");

			if (!isHeaderWritten)
				Open();

			using (StreamWriter sw = new StreamWriter(filePath, true))
			{
				sw.WriteLine("<KillList>");
				// Empty arrays, null arrays and null entries are handled the same way as in
				// WritePosterList.
				foreach (string addr in killList)
					sw.WriteLine(string.Format("<address>{0}</address>", Escape(addr)));
				sw.WriteLine("</KillList>");
			}
		}

		/// <summary>
		/// Closes the file
		/// </summary>
		public void Close()
		{
			// Calling Close on a writer that was never opened still writes a complete document:
			// the header, ListInfo and the end tag.
			if (!isHeaderWritten)
				Open();

			using (StreamWriter sw = new StreamWriter(filePath, true, Encoding.Default))
				sw.WriteLine("</ListDataSet>");

			isClosed = true;
		}

		/// <summary>
		/// Converts any value with ToString before SecurityElement.Escape, which replaces &lt;,
		/// &gt;, &amp;, quote and apostrophe with entities; for example "A &amp; B" becomes "A
		/// &amp;amp; B". A null value is returned as null.
		/// </summary>
		private static string Escape(object value)
		{
			return value == null ? null : SecurityElement.Escape(value.ToString());
		}

		#endregion
	}
}
