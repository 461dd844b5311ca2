using System;
using System.IO;
using System.Text;
using System.Xml;

namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// Writes a domain's domainConfig.xml and a user's userConfig.xml in the layout the mail
	/// store's Domain and User classes save and load.
	/// </summary>
	public class SmarterMailXmlWriter
	{
		/// <summary>
		/// Writes domainConfig.xml into the domain folder, creating the folder if needed.
		/// </summary>
		public static void WriteDomainConfigXml(string domainPath, string serverIP, string mainDomainAdmin, int maxMailboxSize, bool showListMenu)
		{
			XmlTextWriter writer = Open(domainPath, "domainConfig.xml", "DomainConfigDataSet");
			try
			{
				writer.WriteStartElement("DomainConfig");
				writer.WriteElementString("mainDomainAdmin", mainDomainAdmin);
				writer.WriteElementString("maxMailboxSize", maxMailboxSize.ToString());
				writer.WriteElementString("serverIP", serverIP);
				writer.WriteElementString("showListMenu", showListMenu.ToString());
				writer.WriteEndDocument();
			}
			finally
			{
				writer.Close();
			}
		}

		/// <summary>
		/// Writes userConfig.xml into the user folder, creating the folder if needed. The password
		/// is written as given; domainAlias has no place in the file and is not written.
		/// </summary>
		public static void WriteUserConfigXml(string userPath, string userName, string password, string firstName, string lastName, string domainAlias,
			bool deleteMailOnForward, string forwardAddress, bool useAutoResponse, string autoResponderSubject, string autoResponderBody, int maxMailboxSize)
		{
			XmlTextWriter writer = Open(userPath, "userConfig.xml", "UserDataSet");
			try
			{
				writer.WriteStartElement("UserConfig");
				writer.WriteElementString("userName", userName);
				writer.WriteElementString("password", password);
				writer.WriteElementString("securityLevel", "");
				if (firstName.Length > 0) writer.WriteElementString("firstName", firstName);
				if (lastName.Length > 0) writer.WriteElementString("lastName", lastName);
				writer.WriteElementString("maxMailboxSize", maxMailboxSize.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("UserSettings");
				if (deleteMailOnForward) writer.WriteElementString("deleteMailOnForward", deleteMailOnForward.ToString());
				if (useAutoResponse) writer.WriteElementString("useAutoResponse", useAutoResponse.ToString());
				writer.WriteEndElement();

				if (forwardAddress.Trim().Length > 0)
				{
					writer.WriteStartElement("ForwardList");
					writer.WriteElementString("address", forwardAddress.Trim());
					writer.WriteEndElement();
				}

				writer.WriteStartElement("AutoResponders");
				if (autoResponderSubject.Length > 0) writer.WriteElementString("subject", autoResponderSubject);
				if (autoResponderBody.Length > 0) writer.WriteElementString("body", autoResponderBody);
				writer.WriteElementString("restriction", "OncePerDayPerSender");
				writer.WriteEndDocument();
			}
			finally
			{
				writer.Close();
			}
		}

		private static XmlTextWriter Open(string directory, string fileName, string rootName)
		{
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			XmlTextWriter writer = new XmlTextWriter(Path.Combine(directory, fileName), Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement(rootName);
			return writer;
		}
	}
}
