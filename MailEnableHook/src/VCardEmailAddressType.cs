/*
 * Holds the type flags of one e-mail address and renders them as a comma-separated list.
 */
namespace MailEnableHook
{
	/// <summary>
	/// Summary description for VCardEmailAddressType.
	/// </summary>
	public class VCardEmailAddressType
	{
		public bool internet = true;
		public bool x400 = false;
		public bool pref = false;
		public string[] xTypes = new string[0];

		public override string ToString()
		{
			string result = "";

			// Flags print in fixed order, then extra types. Internet starts true, so pref plus X-A
			// gives "INTERNET, PREF, X-A".
			if(internet)
				result += ((result.Length==0)?"INTERNET":", INTERNET");
			if(x400)
				result += ((result.Length==0)?"X400":", X400");
			if(pref)
				result += ((result.Length==0)?"PREF":", PREF");
			foreach(string xType in xTypes)
				result += ((result.Length==0)?xType:(", "+xType));

			return result;
		}
	}
}
