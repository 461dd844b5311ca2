using System;
using System.IO;


namespace EvbeDex.ZallaLio.GroupFileAccess
{
    /// <summary>
    /// Produces lines from an opened message file or a section of such up to 500 bytes at a time
    /// </summary>
    public class MessageLineFeeder : Object
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        /// <summary>
        /// Any line of 2097152 bytes or more is dropped: ReadLine returns false and yields an empty
        /// string.
        /// </summary>
        const int maxLineLength = 2097152; // 2 MB max line length for parsing
        /// <summary>
        /// Lines are assembled across 500 byte reads, so a line may span several buffer refills.
        /// </summary>
        byte[] buffer = new byte[500];
        int bufferIndex = 0;
        int bytesRead = 0;

        BinaryReader br = null;
        /// <summary>
        /// Only the line feed splits lines; a preceding carriage return stays at the end of the
        /// returned line.
        /// </summary>
        byte newLine = 10; // the ASCII byte value for "\n"
        int lineStartPosition = 0;
        /// <summary>
        /// Counts bytes from the start of the stream, not from startOffset, so part positions are
        /// absolute file offsets.
        /// </summary>
        int filePosition = 0;
        int lineNumber = 0;
        int lineLength = 0;

        bool eof = false;
        bool useOffsets = false;

        int bytesToRead = 500;
        int startOffset = -1;
        int endOffset = -1;

        int tempLineLength = 0;

        /// <summary>
        /// Creates a new instance reading the given binary reader from its start
        /// </summary>
        /// <param name="br">Binary reader containing the message</param>
        public MessageLineFeeder( BinaryReader br )
        {
            this.br = br;
            bytesRead = br.Read( buffer, 0, 500 );
            lineStartPosition = filePosition = 0;
        }

        /// <summary>
        /// Creates a new instance using the given binary reader and beginning and ending offsets
        /// </summary>
        /// <param name="br">binary reader for the group file</param>
        /// <param name="startOffset">beginning of message</param>
        /// <param name="endOffset">end of message</param>
        public MessageLineFeeder( BinaryReader br, int startOffset, int endOffset )
        {
            this.br = br;
            // A start offset of zero or a non-increasing range is ignored, and the reader is not
            // seeked or primed; the first GetLine then reads an empty buffer and refills from the
            // current stream position.
            if ( startOffset > 0 && endOffset > startOffset )
            {
                this.startOffset = startOffset;
                this.endOffset = endOffset;
                useOffsets = true;
                Seek( startOffset );
            }
        }

        /// <summary>
        /// moves the binary reader to seekPos
        /// </summary>
        /// <param name="seekPos"></param>
        public void Seek( long seekPos )
        {
            br.BaseStream.Seek( seekPos, SeekOrigin.Begin );

            // With offsets, each read stops at endOffset, so the feeder never returns bytes past
            // the message end.
            if ( useOffsets )
                bytesToRead = Math.Min( buffer.Length, endOffset - (int)seekPos );
            else
                bytesToRead = buffer.Length;

            bytesRead = br.Read( buffer, 0, bytesToRead );
            lineStartPosition = filePosition = (int)seekPos;
        }

        /// <summary>
        /// Gets the next line from the stream
        /// </summary>
        /// <param name="line">Next line</param>
        /// <returns>Success</returns>
        public bool ReadLine( out string line )
        {
            if ( eof )
            {
                line = "";
                return false;
            }
            // The line start is recorded before GetLine moves filePosition past the line.
            lineStartPosition = filePosition;	// start of this line in bytes
            sb.Length = lineLength = 0;	// length of this line in bytes

            bool success = GetLine();

            line = sb.ToString();
            return success;
        }

        /// <summary>
        /// Reads the next line and copies the data to the string buffer
        /// </summary>
        private bool GetLine()
        {
            // Scans from bufferIndex so bytes already returned in earlier lines are skipped.
            for ( int i = bufferIndex; i < bytesRead; i++ )
                if ( buffer[i] == newLine )
                {
                    // Includes the terminating line feed; with bufferIndex 10 and the feed at 14
                    // the chunk is 5 bytes.
                    tempLineLength = i - bufferIndex + 1;
                    lineLength += tempLineLength;
                    filePosition += tempLineLength;
                    lineNumber++;
                    if ( lineLength < maxLineLength )
                        sb.Append( System.Text.Encoding.Default.GetString( buffer, bufferIndex, tempLineLength ) );
                    else
                    {
                        sb.Length = 0;
                        lineLength = 0;
                        return false;
                    }
                    bufferIndex = i + 1;
                    return true;
                }

            // No line feed in the remaining buffer: append the rest, then refill and continue the
            // same line.
            tempLineLength = bytesRead - bufferIndex;
            lineLength += tempLineLength; // there was either no line terminator or we've hit the end of the buffered data
            filePosition += tempLineLength;

            if ( lineLength < maxLineLength )
                sb.Append( System.Text.Encoding.Default.GetString( buffer, bufferIndex, tempLineLength ) );
            else
            {
                sb.Length = 0;
                lineLength = 0;
                return false;
            }

            // Near the end of a range the read shrinks; with endOffset 1200 and filePosition 1000
            // only 200 bytes are requested.
            if ( useOffsets )
                bytesToRead = Math.Min( buffer.Length, endOffset - filePosition );
            else
                bytesToRead = buffer.Length;

            bytesRead = br.Read( buffer, 0, bytesToRead );
            bufferIndex = 0;

            // Recursion continues the same line into the fresh buffer; its result is not used and
            // the total lineLength decides success.
            if ( bytesRead > 0 )
                GetLine();
            else
                eof = true;

            // A final unterminated line still succeeds when it has bytes; an empty read at end of
            // data returns false.
            return ( lineLength > 0 );
        }

        /// <summary>
        /// Position right index
        /// </summary>
        public int FilePosition => filePosition;

        /// <summary>
        /// line number of last line read
        /// </summary>
        public int LineNumber => lineNumber;

        /// <summary>
        /// length of last line read in bytes
        /// </summary>
        public int LineLength => lineLength;
    }
}
