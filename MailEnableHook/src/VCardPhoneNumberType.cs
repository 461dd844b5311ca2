/*
 * Holds the phone-number type flags and renders the set ones as text.
 */
namespace MailEnableHook
{
	/// <summary>
	/// Summary description for VCardPhoneNumberType.
	/// </summary>
	public class VCardPhoneNumberType
	{
		public bool home = false;
		public bool msg = false;
		public bool work = false;
		public bool pref = false;
		public bool voice = false;
		public bool fax = false;
		public bool cell = false;
		public bool video = false;
		public bool pager = false;
		public bool bbs = false;
		public bool modem = false;
		public bool car = false;
		public bool isdn = false;
		public bool pcs = false;
		/// <summary>
		/// Extra type names in the order Load met them, already uppercased by the parser.
		/// </summary>
		public string[] xTypes = new string[0];

		/// <summary>
		/// Emits set flags in declaration order, not parse order, then extra types, joined by comma
		/// and space. With nothing set the result is empty. E.g. work, pref and extra X-CO give
		/// "WORK, PREF, X-CO".
		/// </summary>
		public override string ToString()
		{
			string result = "";
			if(home)
				result += ((result.Length==0)?"HOME":", HOME");
			if(msg)
				result += ((result.Length==0)?"MSG":", MSG");
			if(work)
				result += ((result.Length==0)?"WORK":", WORK");
			if(pref)
				result += ((result.Length==0)?"PREF":", PREF");
			if(voice)
				result += ((result.Length==0)?"VOICE":", VOICE");
			if(fax)
				result += ((result.Length==0)?"FAX":", FAX");
			if(cell)
				result += ((result.Length==0)?"CELL":", CELL");
			if(video)
				result += ((result.Length==0)?"VIDEO":", VIDEO");
			if(pager)
				result += ((result.Length==0)?"PAGER":", PAGER");
			if(bbs)
				result += ((result.Length==0)?"BBS":", BBS");
			if(modem)
				result += ((result.Length==0)?"MODEM":", MODEM");
			if(car)
				result += ((result.Length==0)?"CAR":", CAR");
			if(isdn)
				result += ((result.Length==0)?"ISDN":", ISDN");
			if(pcs)
				result += ((result.Length==0)?"PCS":", PCS");
			foreach(string xType in xTypes)
				result += ((result.Length==0)?xType:(", "+xType));

			return result;
		}
	}
}
