/*
 * Parses a structured name value lazily into five lists of text values: family, given, additional,
 * prefixes and suffixes. The first getter or ToString runs Load once. Load takes everything after
 * the first colon and splits it on unescaped semicolons with VCardParser.SplitTextValueStructure.
 * It then splits each component on unescaped commas into VCardTextValue items, which unescape
 * their text only when read.
 */
using System;

namespace MailEnableHook
{
	/// <summary>
	/// Summary description for VCardName.
	/// </summary>
	public class VCardName
	{
		VCardTextValue[] familyNames = new VCardTextValue[0];
		/// <summary>
		/// Setters do not mark the object loaded, so a value set before the first read is replaced
		/// by Load for any component the text supplies.
		/// </summary>
		public VCardTextValue[] FamilyNames{get{if(!loaded)Load();return familyNames;}set{familyNames=value;}}
		VCardTextValue[] givenNames = new VCardTextValue[0];
		public VCardTextValue[] GivenNames{get{if(!loaded)Load();return givenNames;}set{givenNames=value;}}
		VCardTextValue[] additionalNames = new VCardTextValue[0];
		public VCardTextValue[] AdditionalNames{get{if(!loaded)Load();return additionalNames;}set{additionalNames=value;}}
		VCardTextValue[] prefixes = new VCardTextValue[0];
		public VCardTextValue[] Prefixes{get{if(!loaded)Load();return prefixes;}set{prefixes=value;}}
		VCardTextValue[] suffixes = new VCardTextValue[0];
		public VCardTextValue[] Suffixes{get{if(!loaded)Load();return suffixes;}set{suffixes=value;}}
		string text = "";
		bool loaded = false;
		
		public VCardName(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			if(!loaded)
				Load();
			string result = "-- Name --";
			result += "\r\n[Family Names]";
			foreach(VCardTextValue part in familyNames)
				result += "\r\n" + part.ToString();
			result += "\r\n[Given Names]";
			foreach(VCardTextValue part in givenNames)
				result += "\r\n" + part.ToString();
			result += "\r\n[Additional Names]";
			foreach(VCardTextValue part in additionalNames)
				result += "\r\n" + part.ToString();
			result += "\r\n[Prefixes]";
			foreach(VCardTextValue part in prefixes)
				result += "\r\n" + part.ToString();
			result += "\r\n[Suffixes]";
			foreach(VCardTextValue part in suffixes)
				result += "\r\n" + part.ToString();
			return result;
		}

		private void Load()
		{
			// Set before parsing, so even if parsing throws, later reads return whatever was
			// filled and never parse again.
			loaded = true;
			int pos = text.IndexOf(':');
			// Without a colon there is no value and the name stays empty.
			if(pos == -1)
			{
				return;
			}

			string textVal = text.Substring(pos+1);
			string[] parts = VCardParser.SplitTextValueStructure(textVal);
			// Position picks the field, components past the fifth are ignored, and missing ones
			// stay empty. E.g. "Doe;John,Jim;;Dr." gives family Doe, given John and Jim, no
			// additional names, prefix Dr. and no suffix.
			for(int i = 0; i < parts.Length; i++)
			{
				switch(i)
				{
					case 0:
						familyNames = VCardParser.SplitTextValueItems(parts[i]);
						break;
					case 1:
						givenNames = VCardParser.SplitTextValueItems(parts[i]);
						break;
					case 2:
						additionalNames = VCardParser.SplitTextValueItems(parts[i]);
						break;
					case 3:
						prefixes = VCardParser.SplitTextValueItems(parts[i]);
						break;
					case 4:
						suffixes = VCardParser.SplitTextValueItems(parts[i]);
						break;
				}
			}
		}
	}
}
