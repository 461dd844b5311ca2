/*
 * Holds system-admin and domain-admin flags, both false by default; the two-argument constructor
 * takes the system flag first. Three shared presets cover a basic user, a domain admin and a
 * system admin.
 */
namespace EvbeDex.ZallaLio.MailStore
{
	public class SecurityFlags
	{
		public SecurityFlags() {}
		public SecurityFlags(bool isSystemAdmin, bool isDomainAdmin)
		{
			this.isDomainAdmin = isDomainAdmin;
			this.isSystemAdmin = isSystemAdmin;
		}

		public static SecurityFlags BasicUser = new SecurityFlags(false, false);
		public static SecurityFlags BasicDomainAdmin = new SecurityFlags(false, true);
		public static SecurityFlags SystemAdmin = new SecurityFlags(true, false);
		
		public bool isSystemAdmin = false;
		public bool isDomainAdmin = false;
	}
}
