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
		/// Splits at the first "="; the value may hold more, as a boundary often does.
		/// </summary>
		public MimeHeaderFieldParameter( string rawParameter )
		{
			// separate name and value
			string[] nameAndValue = rawParameter.Split( new char[] { '=' }, 2 );
			// A parameter without an equal sign is malformed.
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
