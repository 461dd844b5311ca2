/*
 * Records where one MIME part lies in its source, in bytes and in lines, together with its parsed
 * header and its subparts. MimeParser fills in the positions and counts, and BodySize and both
 * ToString forms are derived from them. GetLinearPartList flattens a part tree depth-first, parent
 * before children. This is the order in which one MimeParser run hands out PartID values from 0,
 * so each part's PartID matches its index in that list.
 */
using System;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
    /// <summary>
    /// Stores information about a mime part. If the part has sub-parts, it will have references to them
    /// </summary>
    public class MimePart
    {
        MimePartCollection parts = new MimePartCollection();
        MimeHeader header = null;
        int headerStartFilePosition = 0;
        int bodyStartFilePosition = 0;
        int bodyLineCount = 0;
        int bodyLineStart = 0;
        int size = 0;
        int partID = 0;
        int lineStart = 0;
        int lineCount = 0;
        MimePart parent = null;

        public MimePart()
        {
        }

        public MimeHeader Header
        {
            get { return header; }
            set { header = value; }
        }

        public MimePartCollection Parts => parts;

        public MimePart Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public int HeaderStartFilePosition
        {
            set { headerStartFilePosition = value; }
            get { return headerStartFilePosition; }
        }

        public int BodyStartFilePosition
        {
            set { bodyStartFilePosition = value; }
            get { return bodyStartFilePosition; }
        }

        /// <summary>
        /// Size counts from the header start, so the body is what remains past the body start: a
        /// header start of 200, Size 791 and a body start of 450 give 541.
        /// </summary>
        public int BodySize => headerStartFilePosition + size - bodyStartFilePosition;

        public int BodyLineCount
        {
            set { bodyLineCount = value; }
            get { return bodyLineCount; }
        }

        public int BodyLineStart
        {
            set { bodyLineStart = value; }
            get { return bodyLineStart; }
        }

        public int LineCount
        {
            set { lineCount = value; }
            get { return lineCount; }
        }

        public int LineStart
        {
            set { lineStart = value; }
            get { return lineStart; }
        }


        public int Size
        {
            set { size = value; }
            get { return size; }
        }

        public int PartID
        {
            set { partID = value; }
            get { return partID; }
        }

        public void AddPart( MimePart subPart )
        {
            parts.Add( subPart );
        }

        /// <summary>
        /// Reads the type and subtype from Header, so Header must be set before this is called.
        /// </summary>
        public override string ToString()
        {
            string subPartCountString = "";
            if ( parts.Count > 0 )
                subPartCountString = string.Format( " has {0} parts", parts.Count );

            return
                string.Format( "{0}. {1}/{2}{11}\r\n{3} bytes starting at byte {4}\r\nBody is {5} bytes starting at byte {6}\r\n{7} lines starting at line {8}\r\nBody is {9} lines starting at line {10}", partID, Header.ContentType, Header.ContentSubtype, size, headerStartFilePosition, BodySize, bodyStartFilePosition, lineCount, lineStart, bodyLineCount, bodyLineStart, subPartCountString);
        }

        /// <summary>
        /// The end index is bodyLineStart + bodyLineCount, and the final CR LF pair of the built
        /// text is cut off.
        /// </summary>
        public string ToString( string indent )
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat( "{0}id: {5}\r\n{0}start, end index: {1}, {2}\r\n{0}type: {3}\r\n{0}sub type: {4}\r\n", indent, bodyLineStart, bodyLineStart + bodyLineCount, header.ContentType, header.ContentSubtype, partID );
            string s = sb.ToString();
            return s.Substring( 0, s.Length - 2 );
        }

        public static ArrayList GetLinearPartList( MimePart rootPart )
        {
            ArrayList result = new ArrayList();
            UnfoldParts( rootPart, result );
            return result;
        }

        /// <summary>
        /// Pre-order walk: each part is added before its subparts, which follow in the order they
        /// sit in Parts.
        /// </summary>
        static void UnfoldParts( MimePart messagePart, ArrayList partList )
        {
            partList.Add( messagePart );
            foreach ( MimePart subPart in messagePart.parts )
                UnfoldParts( subPart, partList );
        }
    }
}
