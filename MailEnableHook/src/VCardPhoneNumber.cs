/*
 * Lazily parses one raw phone line into a number and VCardPhoneNumberType flags. The first read of
 * Number or Type, or ToString, runs Load once. Load takes the value and type list from
 * VCardParser.ParseTypeAndTextValues and sets one flag per known type name.
 */
using System;

namespace MailEnableHook
{
	/// <summary>
	/// Summary description for VCardPhoneNumber.
	/// </summary>
	public class VCardPhoneNumber
	{
		string number = "";
		public string Number{get{if(!loaded)Load();return number;}}
		VCardPhoneNumberType type = new VCardPhoneNumberType();
		public VCardPhoneNumberType Type{get{if(!loaded)Load();return type;}}
		string text = "";
		bool loaded = false;
		
		public VCardPhoneNumber(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			if(!loaded)
				Load();
			return string.Format("Phone Number: {0} ({1})", number,type.ToString());
		}

		private void Load()
		{
			loaded = true;
			string[] typeArr;
			VCardParser.ParseTypeAndTextValues(ref text, out number, out typeArr);
			// With no type list at all, the number counts as a voice line. All flags otherwise
			// start false.
			if(typeArr.Length == 0)
			{
				type.voice = true;
			}
			else
			{
				foreach(string typeStr in typeArr)
				{
					switch(typeStr.ToUpper())
					{
						case "HOME":
							type.home = true;
							break;
						case "MSG":
							type.msg = true;
							break;
						case "WORK":
							type.work = true;
							break;
						case "PREF":
							type.pref = true;
							break;
						case "VOICE":
							type.voice = true;
							break;
						case "FAX":
							type.fax = true;
							break;
						case "CELL":
							type.cell = true;
							break;
						case "VIDEO":
							type.video = true;
							break;
						case "PAGER":
							type.pager = true;
							break;
						case "BBS":
							type.bbs = true;
							break;
						case "MODEM":
							type.modem = true;
							break;
						case "CAR":
							type.car = true;
							break;
						case "ISDN":
							type.isdn = true;
							break;
						case "PCS":
							type.pcs = true;
							break;
						// Unrecognised names are appended to xTypes by copying into an array one
						// longer, so repeats are kept.
						default:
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
