/*
 * Holds a message header as raw text and parses it into fields the first time they are needed.
 * Return-Path and Received fields are kept apart from the others, and the sender's IP and the
 * return path are taken from them during parsing. Setting a field or changing the field collection
 * marks the header dirty, and ToString and Size then rebuild the text from the stored fields
 * before answering. The "****" markers and a null collection mean not yet parsed.
 */
using System;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
    /// <summary>
    /// Stores raw header lines and offers a collection of parsed header fields
    /// </summary>
    public partial class RFC2822Header
    {
        string text;
        RFC2822HeaderFieldCollection fields = null;
        RFC2822HeaderField[] traceFields = null;
        RFC2822HeaderField returnPathField = null;
        string returnPath = "****";
        string sendersIp = "****";
        /// <summary>
        /// Length of the text in characters, not in bytes.
        /// </summary>
        int size;
        bool isDirty = false;


        public RFC2822Header( string text )
        {
            this.text = text;
            size = text.Length;
        }


        public RFC2822HeaderFieldCollection Fields
        {
            get
            {
                if ( fields == null )
                    Parse();

                return fields;
            }
        }


        /// <summary>
        /// Reading goes through GetField, so a missing field, or a Return-Path or Received field,
        /// reads as an empty string; the value comes back unfolded.
        /// </summary>
        public string this[ string fieldName ]
        {
            get
            {
                RFC2822HeaderField field = GetField( fieldName );
                if ( field != null )
                    return field.UnfoldedValue;

                return "";
            }
            set
            {
                SetField( fieldName, value );
            }
        }


        public override string ToString()
        {
            if ( isDirty )
                RebuildHeader();

            return text;
        }


        public string ReturnPath
        {
            get
            {
                if ( returnPath == "****" )
                    Parse();

                return returnPath;
            }
        }


        public string SendersIP
        {
            get
            {
                if ( sendersIp == "****" )
                    Parse();

                return sendersIp;
            }
        }


        /// <summary>
        /// Writes Return-Path first, then the Received fields in their original order, then the
        /// rest, each ending in CRLF, plus the blank line that ends a header. It runs only when
        /// dirty, and only SetField or the collection event can set that flag, both after Parse has
        /// filled traceFields.
        /// </summary>
        private void RebuildHeader()
        {
            StringBuilder sb = new StringBuilder();

            if ( returnPathField != null )
                sb.AppendFormat( "{0}\r\n", returnPathField );

            foreach ( RFC2822HeaderField field in traceFields )
                sb.AppendFormat( "{0}\r\n", field.ToString() );

            foreach ( RFC2822HeaderField field in fields )
                sb.AppendFormat( "{0}\r\n", field.ToString() );

            sb.Append( "\r\n" );

            text = sb.ToString();
            size = text.Length;
            isDirty = false;
        }


        /// <summary>
        /// A line starting with space or tab is appended to the pending field as it is. A line with
        /// a colon after its first character starts a new field, and any other line, such as the
        /// blank one, ends the pending one. At each switch the pending field is added if it has a
        /// colon. A field still pending after the last line is not added, so the lines need a
        /// closing line without a colon.
        /// </summary>
        private void Parse()
        {
            ArrayList fieldList = new ArrayList();
            string[] lines = Lines;
            string testLine = "", fieldLine = "";

            int i = 0;
            while ( i < lines.Length )
            {
                testLine = lines[ i++ ];
                if ( testLine.StartsWith( " " ) || testLine.StartsWith( "\t" ) )
                    fieldLine += testLine;
                else if ( testLine.IndexOf( ":" ) > 0 )
                {
                    if ( fieldLine.Length > 0 )
                        if ( fieldLine.IndexOf( ":" ) > 0 )
                            fieldList.Add( new RFC2822HeaderField( fieldLine ) );
                    fieldLine = testLine;
                }
                else
                {
                    if ( fieldLine.Length > 0 )
                        if ( fieldLine.IndexOf( ":" ) > 0 )
                            fieldList.Add( new RFC2822HeaderField( fieldLine ) );
                    fieldLine = "";
                }
            }

            ProcessParsedFields( fieldList );
        }


        /// <summary>
        /// Return-Path goes to its own slot, where a later one replaces an earlier one; Received
        /// fields are kept in order as trace fields; all other fields go into fields.
        /// </summary>
        private void ProcessParsedFields( ArrayList fieldList )
        {
            ArrayList traceList = new ArrayList();
            fields = new RFC2822HeaderFieldCollection();

            foreach ( RFC2822HeaderField field in fieldList )
                switch ( field.Name.ToUpper() )
                {
                    case "RETURN-PATH":
                        returnPathField = field;
                        break;
                    case "RECEIVED":
                        traceList.Add( field );
                        break;
                    default:
                        fields.Add( field );
                        break;
                }

            // Subscribing only after the initial fill keeps parsing itself from marking the header
            // dirty.
            fields.collectionModifiedEvent += new FieldCollectionModifiedDelegate( FieldCollectionModified );
            traceFields = traceList.ToArray( typeof( RFC2822HeaderField ) ) as RFC2822HeaderField[];

            ExtractSendersIp();
            ExtractReturnPath();
        }


        public RFC2822HeaderField GetField( string fieldName )
        {
            if ( fields == null )
                Parse();

            fieldName = fieldName.Replace( ":", "" ).Trim().ToUpper();

            foreach ( RFC2822HeaderField field in fields )
                if ( fieldName == field.Name.ToUpper() )
                    return field;

            return null;
        }


        /// <summary>
        /// Names match without regard to case, and the first match gets the new value, stored
        /// untrimmed, while a new field's constructor trims it. Setting Value raises no collection
        /// event, so isDirty is set here. Return-Path and Received are not in fields, so setting
        /// either of them adds a new ordinary field.
        /// </summary>
        private void SetField( string fieldName, string newValue )
        {
            if ( fields == null )
                Parse();

            bool isNewField = true;
            fieldName = fieldName.Replace( ":", "" ).Trim();

            for ( int i = 0; i < fields.Count; i++ )
            {
                if ( fieldName.ToUpper() == fields[ i ].Name.ToUpper() )
                {
                    fields[ i ].Value = newValue;
                    isNewField = false;
                    break;
                }
            }

            if ( isNewField )
                fields.Add( new RFC2822HeaderField( fieldName, newValue ) );

            isDirty = true;
        }


        public int Size
        {
            get
            {
                if ( isDirty )
                    RebuildHeader();
                return size;
            }
        }


        private void FieldCollectionModified()
        {
            isDirty = true;
        }

        /// <summary>
        /// Uses only the first Received field. The text between its first '[' and the next ']' is
        /// kept if it splits on '.' into four pieces: "[a.b.c.d]" gives "a.b.c.d", while "[::1]"
        /// and empty brackets give an empty string.
        /// </summary>
        private void ExtractSendersIp()
        {
            sendersIp = "";
            if ( traceFields.Length == 0 )
                return;

            string receivedLine = traceFields[ 0 ].ToUnfoldedString();

            int start = receivedLine.IndexOf( '[', 0 );
            int end = receivedLine.IndexOf( ']', ( start == -1 ) ? 0 : start );

            if ( start != -1 && end > start + 1 )
            {
                sendersIp = receivedLine.Substring( start + 1, end - start - 1 );
                if ( sendersIp.Split( '.' ).Length != 4 )
                    sendersIp = "";
            }
        }


        /// <summary>
        /// Takes the text between the first '&lt;' and the next '&gt;': "&lt;box&gt;" gives "box",
        /// while "&lt;&gt;" or a missing bracket leaves the empty string.
        /// </summary>
        private void ExtractReturnPath()
        {
            returnPath = "";
            if ( returnPathField == null )
                return;

            string returnPathRawString = returnPathField.ToUnfoldedString();

            int start = returnPathRawString.IndexOf( '<' );
            int end = returnPathRawString.IndexOf( '>', ( start == -1 ) ? 0 : start );

            if ( start != -1 && end > start + 1 )
                returnPath = returnPathRawString.Substring( start + 1, end - start - 1 );
        }
    }
}
