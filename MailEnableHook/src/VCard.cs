using System;
using System.Collections;
using System.IO;

namespace MailEnableHook
{
	/// <summary>
	/// A contact read from a .vcf file: its N, FN, ORG, TEL and EMAIL lines, each handed to the
	/// matching VCard* part. Folded lines (starting with a space or tab) are joined first.
	/// </summary>
	public class VCard
	{
		VCardName name = new VCardName("");
		public VCardName Name{get{return name;}}
		VCardTextValue formattedName = new VCardTextValue("");
		public VCardTextValue FormattedName{get{return formattedName;}}
		VCardOrganization organization = new VCardOrganization("");
		public VCardOrganization Organization{get{return organization;}}
		VCardPhoneNumber[] phoneNumbers = new VCardPhoneNumber[0];
		public VCardPhoneNumber[] PhoneNumbers{get{return phoneNumbers;}}
		VCardEmailAddress[] emailAddresses = new VCardEmailAddress[0];
		public VCardEmailAddress[] EmailAddresses{get{return emailAddresses;}}

		public VCard(string vcfPath)
		{
			ArrayList lines = new ArrayList();
			foreach(string line in File.ReadAllLines(vcfPath))
			{
				if((line.StartsWith(" ") || line.StartsWith("\t")) && lines.Count > 0)
					lines[lines.Count-1] = (string)lines[lines.Count-1] + line.Substring(1);
				else
					lines.Add(line);
			}

			ArrayList phones = new ArrayList();
			ArrayList emails = new ArrayList();
			foreach(string line in lines)
			{
				int pos = line.IndexOfAny(new char[] {';', ':'});
				if(pos == -1)
					continue;
				// The parts below N and ORG take the whole line; TEL and EMAIL take the text
				// after the property name.
				string rest = line.Substring(pos);
				switch(line.Substring(0, pos).Trim().ToUpper())
				{
					case "N":
						name = new VCardName(line);
						break;
					case "FN":
						formattedName = VCardParser.GetTextValue(ref rest);
						break;
					case "ORG":
						organization = new VCardOrganization(line);
						break;
					case "TEL":
						phones.Add(new VCardPhoneNumber(rest));
						break;
					case "EMAIL":
						emails.Add(new VCardEmailAddress(rest));
						break;
				}
			}
			phoneNumbers = (VCardPhoneNumber[])phones.ToArray(typeof(VCardPhoneNumber));
			emailAddresses = (VCardEmailAddress[])emails.ToArray(typeof(VCardEmailAddress));
		}
	}
}
