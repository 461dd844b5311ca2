using System;
using System.Text;
using EvbeDex.ZallaLio.GroupFileAccess;

namespace EvbeDex.Common
{
	/// <summary>
	/// Small helpers for e-mail address text.
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Returns the local part of "user@domain". Input with no '@', or with more than one, is
		/// returned whole and trimmed.
		/// </summary>
		public static string StripUserName( string emailAddress )
		{
			string[] addressParts = emailAddress.Split( '@' );
			return ( addressParts.Length == 2 ? addressParts[0] : emailAddress ).Trim();
		}

		/// <summary>
		/// The display form of an address line: each address's display name, or its
		/// "local@domain" when it has none, joined by ", ". For example
		/// "\"Ann Lee\" &lt;ann@a.test&gt;, bob@b.test" gives "Ann Lee, bob@b.test". A line that
		/// does not parse is returned trimmed.
		/// </summary>
		public static string GetFriendlyEmail( string addressLine )
		{
			if ( addressLine == null )
				return "";

			RFC2822Address[] addresses;
			try
			{
				addresses = new RFC2822AddressLine( addressLine ).Addresses;
			}
			catch
			{
				return addressLine.Trim();
			}

			StringBuilder sb = new StringBuilder();
			foreach ( RFC2822Address address in addresses )
			{
				string friendly = address.displayName;
				if ( friendly == "NIL" || friendly.Trim().Length == 0 )
					friendly = ( address.domain == "NIL" ) ? address.localPart : address.localPart + "@" + address.domain;
				if ( friendly == "NIL" )
					continue;
				if ( sb.Length > 0 )
					sb.Append( ", " );
				sb.Append( friendly.Trim() );
			}
			return sb.ToString();
		}
	}
}
