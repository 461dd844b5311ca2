/*
 * Parses one raw e-mail line into an address and type flags, but only on first access. Each public
 * read and ToString call Load once, guarded by the loaded flag. Load fills the address and the
 * VCardEmailAddressType instance from VCardParser.ParseTypeAndTextValues.
 */
using System;

namespace MailEnableHook
{
	/// <summary>
	/// Summary description for VCardEmailAddress.
	/// </summary>
	public class VCardEmailAddress
	{
		string address = "";
		public string Address{get{if(!loaded)Load();return address;}}
		VCardEmailAddressType type = new VCardEmailAddressType();
		public VCardEmailAddressType Type{get{if(!loaded)Load();return type;}}
		string text = "";
		bool loaded = false;
		
		public VCardEmailAddress(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			if(!loaded)
				Load();
			return string.Format("Email Address: {0} ({1})", address,type.ToString());
		}

		private void Load()
		{
			loaded = true;
			string[] typeArr;
			VCardParser.ParseTypeAndTextValues(ref text, out address, out typeArr);
			// An empty list comes back only when the line has no colon or parsing threw, because
			// Split otherwise yields at least one entry.
			if(typeArr.Length == 0)
			{
				type.internet = true;
			}
			else
			{
				foreach(string typeStr in typeArr)
				{
					switch(typeStr.ToUpper())
					{
						case "INTERNET":
							type.internet = true;
							break;
						case "X400":
							type.x400 = true;
							break;
						case "PREF":
							type.pref = true;
							break;
						default:
							// Unrecognised names are appended by copying into an array one longer,
							// so repeated names are kept.
							string[] newTypes = new string[type.xTypes.Length+1];
							for(int i = 0; i < type.xTypes.Length; i++)
								newTypes[i] = type.xTypes[i];
							newTypes[newTypes.Length-1] = typeStr;
							type.xTypes = newTypes;
							break;
					}
				}
			}
		}
	}
}
