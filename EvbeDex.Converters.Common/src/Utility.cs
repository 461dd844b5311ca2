using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// Helpers shared by the wizard pages: the licence text and the domains already in a domain list.
	/// </summary>
	public class Utility
	{
		/// <summary>
		/// Reads the licence agreement text shipped in this assembly.
		/// </summary>
		public static string GetLicenseAgreementText()
		{
			using (StreamReader sr = new StreamReader(typeof(Utility).Assembly.GetManifestResourceStream("LicenseAgreement.txt")))
				return sr.ReadToEnd();
		}

		/// <summary>
		/// Returns the name of each Domain element of a domainList.xml as DomainListXmlWriter
		/// writes it; a missing or unreadable file throws.
		/// </summary>
		public static string[] GetDomainsFromDomainList(string path)
		{
			ArrayList domains = new ArrayList();
			using (XmlTextReader reader = new XmlTextReader(path))
			{
				reader.XmlResolver = null;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "domain" && reader.GetAttribute("name") != null)
						domains.Add(reader.GetAttribute("name"));
				}
			}
			return (string[])domains.ToArray(typeof(string));
		}
	}
}
