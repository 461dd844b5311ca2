/*
 * Lazily splits an organization value after its first colon into parts at unescaped semicolons,
 * keeping each part whole as one VCardTextValue, so commas inside a part are not split. ToString
 * lists each part's unescaped text under a heading.
 */
using System;

namespace MailEnableHook
{
	/// <summary>
	/// Summary description for VCardOrganization.
	/// </summary>
	public class VCardOrganization
	{
		string text = "";
		bool loaded = false;
		VCardTextValue[] parts = new VCardTextValue[0];
		public VCardTextValue[] Parts{get{if(!loaded)Load();return parts;}}

		public VCardOrganization(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			if(!loaded)
				Load();
			string result = "-- Organization --";
			foreach(VCardTextValue part in parts)
			{
				result += "\r\n" + part.Text;
			}

			return result;
		}

		private void Load()
		{
			loaded = true;
			int pos = text.IndexOf(':');
			// No colon leaves Parts empty.
			if(pos == -1)
			{
				return;
			}

			string textVal = text.Substring(pos+1);
			string[] parts = VCardParser.SplitTextValueStructure(textVal);
			this.parts = new VCardTextValue[parts.Length];
			for(int i = 0; i < parts.Length; i++)
				this.parts[i] = new VCardTextValue(parts[i]);
		}
	}
}
