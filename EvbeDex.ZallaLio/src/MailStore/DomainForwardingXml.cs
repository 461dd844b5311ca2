/*
 * Saves DomainForwarding to an XML file and reads it back. Save writes one DomainForwardingBlock
 * element per block, holding blockID, targetAddress and a Domains list, to a .tmp file and then
 * moves that file over the target. Load walks the file and hands each block element to LoadBlock.
 * It adds each result through the block-taking AddBlock, so stored ids are kept. A static lock
 * serialises every Save and Load in the process.
 */
using System;
using System.IO;
using System.Xml;

namespace EvbeDex.ZallaLio.MailStore
{
	public class DomainForwardingXml
	{
		public DomainForwardingXml()
		{
		}

		/// <summary>
		/// Static, so it serialises Save and Load across all paths, not per file.
		/// </summary>
		private static object sfLockObj = new object();
		public static void Save(string xmlFilePath, DomainForwarding forwarding)
		{
			XmlTextWriter writer = null;

			try
			{
				lock(sfLockObj)
				{
					writer = new XmlTextWriter(xmlFilePath + ".tmp", System.Text.Encoding.UTF8);
					writer.Formatting = Formatting.Indented;

					writer.WriteStartDocument();
					writer.WriteStartElement("DomainForwardingDataSet");

					// AddBlock and DeleteBlock swap in a new array instead of changing this one,
					// so the loop walks one consistent list.
					foreach (DomainForwardingBlock block in forwarding.blocks)
					{
						WriteBlock(writer, block);
					}
					writer.WriteEndElement();
					writer.WriteEndDocument();	
					writer.Flush();
					writer.Close();
					// The old file is replaced under the lock, once the new one is written whole.
					if (File.Exists(xmlFilePath))
						File.Delete(xmlFilePath);
					File.Move(xmlFilePath + ".tmp", xmlFilePath);
				}
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}

		private static void WriteBlock(XmlTextWriter writer, DomainForwardingBlock block)
		{
			writer.WriteStartElement("DomainForwardingBlock");
			writer.WriteElementString("blockID", block.id.ToString());
			writer.WriteElementString("targetAddress", block.targetAddress);
			writer.WriteStartElement("Domains");
			
			// Domains are written in Hashtable key order, which need not match the order they were
			// added.
			System.Collections.ArrayList htkeys = new System.Collections.ArrayList(block.domainsHT.Keys);
			foreach (string domain in htkeys)
			{
				writer.WriteElementString("domain", domain);
			}

			writer.WriteEndElement();//Domains
			writer.WriteEndElement();//DomainForwardingBlock
		}

		public static DomainForwarding Load(string xmlFilePath)
		{
			DomainForwarding forwarding = new DomainForwarding();
			DomainForwardingBlock block;
			XmlTextReader reader = null;

			lock(sfLockObj)
			{
				try
				{
					// Load the reader with the data file and ignore all white space nodes.         
					reader = new XmlTextReader(xmlFilePath);
					// A null resolver keeps the reader from fetching external resources such as a
					// DTD.
					reader.XmlResolver = null;

					while (reader.Read())
					{			
						// Empty elements are passed over, so an empty DomainForwardingBlock
						// element adds nothing.
						if ((reader.NodeType == XmlNodeType.Element) && (! reader.IsEmptyElement)) 
						{
							switch(reader.Name.ToLower())
							{
								case "domainforwardingdataset":
									break;
								case "domainforwardingblock":
									block = LoadBlock(reader);
									if (block != null)
										forwarding.AddBlock(block);
									break;
								default:
									// Any other element is read past up to its end tag of the same
									// name, whatever it contains.
									SkipSection(reader, reader.Name.ToLower());
									break;
							}
						}
					}
				}
				catch (FileNotFoundException)
				{}	// No file yet: no forwarding.
				finally
				{
					// Done with the xml reader,  close it
					if (reader != null)
						reader.Close();
				}
			}
			
			return forwarding;
		}

		/// <summary>
		/// Reads up to the block's end tag and files each text node under the name of the element
		/// opened last. It returns null, and the block is dropped, unless it found an id, a
		/// non-empty target and at least one domain.
		/// </summary>
		private static DomainForwardingBlock LoadBlock(XmlTextReader reader)
		{
			string fieldname		= "";
			DomainForwardingBlock block = null;
			int blockID				= -1;
			string targetAddress	= "";
			System.Collections.ArrayList domains = new System.Collections.ArrayList();

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name.ToLower() == "domainforwardingblock")
					{
						break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Element)
				{
					fieldname = reader.Name;
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					switch(fieldname.ToLower())
					{
						case "blockid":
							// A non-numeric blockID throws here, which aborts the whole Load and
							// reaches its caller.
							blockID = int.Parse(reader.Value);
							break;
						case "targetaddress":
							targetAddress = reader.Value;
							break;
						case "domain":
							domains.Add(reader.Value);
							break;
					}
				}
			}

			//If we've got everything good...
			if ((blockID != -1) && (targetAddress.Length > 0 ) && (domains.Count > 0))
				block = new DomainForwardingBlock(blockID, targetAddress, domains);

			return block;
		}

		private static void SkipSection(XmlTextReader reader, string tag)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name.ToLower() == tag)
					{
						return ;
					}
				}
			}		
		}

	}
}
