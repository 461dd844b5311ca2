/*
 * Holds the raw text of a MIME part header, with a fallback type and subtype, and parses it on
 * demand. The "****" values mark the type and subtype as not yet parsed, and a null field
 * collection marks the fields as not parsed. The first getter that finds its marker still in place
 * calls Parse.
 */
using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public partial class MimeHeader : Object
	{
		string text = "";
		string contentType = "****";
		string contentSubtype = "****";
		MimeHeaderFieldCollection fields = null;
		string defaultType = "text";
		string defaultSubtype = "plain";

		
		public MimeHeader( ref string text, string defaultType, string defaultSubtype )
		{
			this.defaultType = defaultType;
			this.defaultSubtype = defaultSubtype;
			this.text = text;
		}

		public string ContentType
		{
			get 
			{
				if ( contentType == "****" )
					Parse();
				return contentType;
			}
		}

		public string ContentSubtype
		{
			get 
			{
				if ( contentSubtype == "****" )
					Parse();
				return contentSubtype;
			}
		}

		public string Text => text;

        private MimeHeaderField GetField( string fieldName )
		{
			if ( fields == null )
				Parse();

			// Lookup ignores case and any colon, so "content-type:" matches a field named
			// Content-Type; the first match wins, and null comes back when nothing matches.
			fieldName = fieldName.Replace( ":", "" ).Trim().ToUpper();
			foreach ( MimeHeaderField field in fields )
				if ( field.Name.ToUpper() == fieldName )
					return field;

			return null;
		}

		public MimeHeaderField this[ string fieldName ]
		{
            get => GetField(fieldName);
		}

		public MimeHeaderFieldCollection Fields
		{
			get
			{
				if ( fields == null )
					Parse();

				return fields;
			}
		}
	}
}
