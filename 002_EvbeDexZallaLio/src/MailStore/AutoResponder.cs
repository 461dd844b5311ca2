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
			StringBuilder readableSubject = new StringBuilder(this.subject.Length * 3);
			bool isForeignCharSets = false;
			// '=' and '_' are escaped because Q encoding uses them to mark hex bytes and spaces.
			// Example: "a b" becomes "a_b".
			for (int i=0; i < this.subject.Length; i++)
				if (this.subject[i] == '=' || this.subject[i] == '_')
					readableSubject.AppendFormat("={0:X2}", (int)this.subject[i]);
				else if (this.subject[i] > 127)
				{
					isForeignCharSets = true;
					readableSubject.AppendFormat("={0:X2}", (int)this.subject[i]);
				}
				else if (this.subject[i] == ' ')
					readableSubject.Append('_');
				else
					readableSubject.Append(this.subject[i]);

			if (isForeignCharSets)
				return String.Format("=?ISO-8859-1?Q?{0}?=", readableSubject.ToString());
			else
				return subject;
		}
	}
}
