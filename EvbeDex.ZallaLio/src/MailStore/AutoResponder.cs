using System;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
	public class AutoResponder
	{
		public AutoResponseRestrictionOptions restriction = AutoResponseRestrictionOptions.OncePerDayPerSender;

		public string name = "";		
		public string subject = "";			
		public string body = "";

		/// <summary>
		/// Encodes the subject in RFC 2047 Q form only when it holds a character above 127. Plain
		/// ASCII subjects are returned unchanged.
		/// </summary>
		public string Get7bitSubject()
		{
			byte[] bytes = Encoding.UTF8.GetBytes(this.subject);
			StringBuilder readableSubject = new StringBuilder(bytes.Length * 3);
			bool isForeignCharSets = false;
			// '=', '?' and '_' are escaped because Q encoding uses them to mark hex bytes, the
			// word's end and spaces. Example: "a b" becomes "a_b".
			for (int i=0; i < bytes.Length; i++)
				if (bytes[i] == '=' || bytes[i] == '?' || bytes[i] == '_')
					readableSubject.AppendFormat("={0:X2}", bytes[i]);
				else if (bytes[i] > 127)
				{
					isForeignCharSets = true;
					readableSubject.AppendFormat("={0:X2}", bytes[i]);
				}
				else if (bytes[i] == ' ')
					readableSubject.Append('_');
				else
					readableSubject.Append((char)bytes[i]);

			if (isForeignCharSets)
				return String.Format("=?UTF-8?Q?{0}?=", readableSubject.ToString());
			else
				return subject;
		}
	}
}
