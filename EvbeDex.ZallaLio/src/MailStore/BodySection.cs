using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Container for body section information.  This container is returned
	/// from the ImapParser when parsing RFC822 and RFC822.PEEK protocol requests.
	/// </summary>
	public class BodySection
	{
		/// <summary>
		/// Value of the incomming section which is returned in the same case for the response item.
		/// </summary>
		public string sectionName				= "";

		/// <summary>
		/// Value to return to the client to confirm the fetch (this should be the sectionName and the sectionArgs).
		/// </summary>
		public string responseItem				= "";

		/// <summary>
		/// An array of arguments supplied with the section.
		/// </summary>
		public string[] sectionArgs				= new string[0];

		/// <summary>
		/// The offset within the message to start reading for a body section.
		/// </summary>
		public int startOffset					= -1;

		/// <summary>
		/// The maximum bytes to read within the message for this response.
		/// </summary>
		public int maxBytes						= int.MaxValue;
	}
}
