using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class MimeHeaderFieldParameter
	{
		string attribute = "";
		string val = "";

		public MimeHeaderFieldParameter( string attribute, string val )
		{
			this.attribute = attribute;
			this.val = val;
		}


		/// <summary>
		/// Exactly one "=" is required; a value that itself holds "=" throws.
		/// </summary>
		public MimeHeaderFieldParameter( string rawParameter )
		{
			// separate name and value
			string[] nameAndValue = rawParameter.Split( '=' );
			// Zero or several equal signs both count as malformed here.
			if ( nameAndValue.Length != 2 )
				throw new Exception( "malformed mime header field parameter" );

			attribute = nameAndValue[ 0 ].Trim();
			val = nameAndValue[ 1 ].Trim();
		}

		public string Attribute
		{
			get { return attribute; }
			set { attribute = value; }
		}

		public string Value
		{
			get { return val; }
			set { val = value; }
		}
	}
}
