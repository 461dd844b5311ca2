/*
 * Gives lazy, cached access to one message of a group file, identified by uid. The message's
 * location item is fetched from the GroupFile the first time it is needed, and it replaces the
 * size given to the constructor. The header and the part tree are loaded from the group file on
 * first access and kept until FreeMemory or SetGroupFile drops them. Reading and feeding calls
 * forward to the GroupFile together with that location.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	/// <summary>
    /// Loads and parses a mime message from a group file
    /// </summary>
	[Serializable]
    public class MimeReader : Object
    {
        public MimeReader(GroupFile groupFile, uint uid, int size)
        {
            this.groupFile = groupFile;
			this.uid = uid;
			this.size = size;
        }

		/// <summary>
		/// Fetched once per group file; SetGroupFile clears it so the next use looks it up again.
		/// </summary>
		private GroupFileItem MessageBoundary
		{
			get
			{
				if( messageBoundary == null )
				{
					messageBoundary = groupFile.GetHeaderItem( uid );
					size = (int) messageBoundary.Size;
				}
				return messageBoundary;
			}
		}

		public int Size
		{
			// The field starts at -1 until a value is known, and negative values read as 0.
			get { return ( size > 0 ) ? size : 0; }
        }

		public RFC2822Header Header
		{
			get
			{
				if( header == null )
					LoadHeader();

				return header;
			}
		}

		public MimePart MainPart
		{
			get
			{
				if( mainPart == null )
					mainPart = GetParts();

				return mainPart;
			}
			set
			{
				mainPart = value;
			}
		}

        /// <summary>
        /// Reports only whether the header is cached; the part tree is loaded or not independently
        /// of it.
        /// </summary>
        public bool IsLoaded => !(header == null);

	    public void FreeMemory()
        {
            header = null;
            mainPart = null;
        }

        /// <summary>
        /// Clears the cached location as well, since it was taken from the previous group file.
        /// </summary>
        public virtual void SetGroupFile( GroupFile newGroupFile )
        {
            groupFile = newGroupFile;
            messageBoundary = null;
            FreeMemory();
        }

		protected int size = -1;
		protected RFC2822Header header = null;
        protected MimePart mainPart = null;
		private GroupFile groupFile = null;
		private GroupFileItem messageBoundary = null;
		private uint uid;


		private void LoadHeader()
		{
			header = groupFile.LoadHeader( MessageBoundary );
		}


		public void GetText( ref string text )
		{
			groupFile.GetText( MessageBoundary, ref text );
		}


		/// <summary>
		/// The match string is lowercased before the search, and any exception, including one
		/// raised while loading the part tree, yields false.
		/// </summary>
		public bool Contains( string matchStr )
		{
			try
			{
				return Contains( MainPart, matchStr.ToLower() );
			}
			catch
			{
				return false;
			}
		}


		private bool Contains( MimePart mimePart, string matchStr )
		{
			return groupFile.Contains( mimePart, matchStr );
		}


		public MimePart GetParts()
		{
			return groupFile.GetParts( MessageBoundary );
		}

		public MimePart GetPart( int partID )
		{
			if ( partID < 0 )
				throw new Exception( "Message partID cannot be less than 0" );

			if ( mainPart == null ) // check if we can use a cache-ed version
				mainPart = groupFile.GetParts( MessageBoundary );

			// PartID values follow the pre-order of this flattened list, so the ID serves as the
			// index.
			ArrayList partList = MimePart.GetLinearPartList( mainPart );
			if ( partID >= partList.Count )
				throw new Exception( "Message does not contain a part with partID of " + partID );

			return (MimePart)partList[ partID ];
		}


		public void FeedMessage( MessageLineFeederDelegate messageFeeder )
		{
			groupFile.FeedMessage( MessageBoundary.startOffset, MessageBoundary.endOffset, messageFeeder );
		}


		public void FeedMessage( MessageByteFeederDelegate messageFeeder )
		{
			groupFile.FeedMessage( MessageBoundary.startOffset, MessageBoundary.endOffset, messageFeeder );
		}


		public void FeedMessagePart( MessageByteFeederDelegate partFeeder, int startByte, int readCount )
		{
			int pos = (int)MessageBoundary.startOffset + startByte;
			int count = readCount;
			// Clamps the count to the message's end: a start byte of 100 and a count of 500 in a
			// 400-byte message give 300 bytes, read from startOffset + 100.
			if ( ( startByte + readCount ) > (int)MessageBoundary.Size )
				count = (int)MessageBoundary.Size - startByte;
			groupFile.FeedMessagePart( partFeeder, pos, count );
		}


		public void FeedMessagePart( MessageLineFeederDelegate partFeeder, MimePart part )
		{
			groupFile.FeedMessagePart( partFeeder, part );
		}


		public string ExtractPart( MimePart messagePart )
		{
			return groupFile.ExtractPart( messagePart );
		}


		public void FeedMessageHeaderAndLines( int bodyLinesRequested, MessageLineFeederDelegate messageFeeder )
		{
			groupFile.FeedMessageHeaderAndLines( MessageBoundary, bodyLinesRequested, messageFeeder );
		}
    }
}
