using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	/// <summary>
	/// Stores an rfc2822 address and renders it as an IMAP style parenthesized list
	/// </summary>
    public class RFC2822Address : Object
    {
        public string displayName = "NIL";
        public string localPart = "NIL";
        public string domain = "NIL";

		/// <summary>
		/// returns text in the IMAP-style parenthesized notation
		/// </summary>
		/// <returns></returns>
		public string ToParenthesizedList()
		{
			string address ;
			
			// Without both a local part and a domain the address is rendered as NIL.
			if ( localPart == "NIL" || domain == "NIL" )
				address = "NIL";
			else if ( displayName == "NIL" )
				address = String.Format( "(NIL NIL \"{0}\" \"{1}\")", localPart, domain );
			else
				address = String.Format( "({{{0}}}\r\n{1} NIL \"{2}\" \"{3}\")", displayName.Length, displayName, localPart, domain );
			
			return(address);
		}
    }
}
