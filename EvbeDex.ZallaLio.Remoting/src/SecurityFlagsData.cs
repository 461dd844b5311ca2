using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Describes the users security.
	/// </summary>
	[Serializable]
	public class SecurityFlagsData
	{
		/// <summary>
		/// Whether the user is a domain admin.
		/// </summary>
		public bool IsDomainAdmin 
		{ 
			get { return isDomainAdmin; } 
			set { isDomainAdmin = value; } 
		}

		/// <summary>
		/// Whether the user is a system admin.
		/// </summary>
		public bool IsSystemAdmin 
		{ 
			get { return isSystemAdmin; } 
			set { isSystemAdmin = value; } 
		}
        
        public SecurityFlagsData()
        {}
        
		public SecurityFlagsData(bool isSystemAdmin, bool isDomainAdmin)
		{
			this.isSystemAdmin = isSystemAdmin;
			this.isDomainAdmin = isDomainAdmin;
		}

		private bool isDomainAdmin = false;
		private bool isSystemAdmin = false;

		/// <summary>
		/// Shared mutable instances; setting a flag on one changes it for every user of that field.
		/// </summary>
		public static SecurityFlagsData BasicUser = new SecurityFlagsData( false, false );
		public static SecurityFlagsData BasicDomainAdmin = new SecurityFlagsData( false, true );
		public static SecurityFlagsData SystemAdmin = new SecurityFlagsData( true, false );

		public override bool Equals(object obj)
		{
			// The cast throws for a non-SecurityFlagsData object rather than returning false.
			SecurityFlagsData rhs = (SecurityFlagsData) obj;
			if(rhs == null)
				return false;

			if(rhs.isDomainAdmin == isDomainAdmin && rhs.isSystemAdmin == isSystemAdmin)
				return true;
			else return false;
		}

		public override int GetHashCode()
		{
			// Joins the two bools as text, e.g. "FalseTrue" for a domain admin, so each
			// combination hashes differently.
			return (isDomainAdmin.ToString() + isSystemAdmin.ToString()).GetHashCode();
		}

		/// <summary>
		/// Compares the all fields of the first SecurityFlagsData object to the same fields in the 
		/// second SecurityFlagsData object.
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns>True if == otherwise false</returns>
		public static bool operator ==(SecurityFlagsData lhs, SecurityFlagsData rhs)
		{
			if( (object)rhs == (object)lhs )
				return true;

			if( (object)rhs == null || (object)lhs == null )
				return false;

			if(lhs.isDomainAdmin == rhs.isDomainAdmin && lhs.isSystemAdmin == rhs.isSystemAdmin)
				return true;
			else return false;
		}

		/// <summary>
		/// Compares the all fields of the first SecurityFlagsData object to the same fields in the 
		/// second SecurityFlagsData object.
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns>True if != otherwise false</returns>
		public static bool operator !=(SecurityFlagsData lhs, SecurityFlagsData rhs)
		{
            return !(lhs == rhs);
		}
	}
}
