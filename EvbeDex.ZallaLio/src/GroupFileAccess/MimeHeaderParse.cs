using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public partial class MimeHeader
	{
		/// <summary>
		/// Reads the fields and splits the Content-Type value into type and subtype, for example
		/// "text/plain (c)" into "text" and "plain"; a header without one keeps the defaults.
		/// </summary>
		private void Parse()
		{
			fields = new MimeHeaderFieldCollection();
			foreach ( MimeHeaderField field in MimeHeaderField.ParseHeader( text ) )
				fields.Add( field );

			contentType = defaultType;
			contentSubtype = defaultSubtype;
			MimeHeaderField contentTypeField = GetField( "content-type" );
			if ( contentTypeField == null )
				return;

			string[] typeParts = contentTypeField.PrimaryValue.Trim().Split( '/' );
			if ( typeParts.Length == 2 && typeParts[ 0 ].Trim().Length > 0 )
			{
				contentType = typeParts[ 0 ].Trim();
				contentSubtype = typeParts[ 1 ].Split( ' ', '\t', '(' )[ 0 ];
			}
		}
	}
}
