/*
 * Keeps many messages for one calendar day in a single file. Linked header blocks of fixed-size
 * entries, each a uint uid and a long start offset, sit at the front of the file and between
 * message bytes, and message bytes are appended at the end. An in-memory array of GroupFileItem
 * holds each message's uid and its start and end offsets; Load rebuilds it from the block chain on
 * first use and Unload drops it after the file is replaced. Every add first writes a header entry
 * through AddHeaderItem or AddHeaderItemAlreadyLocked, which returns the current end of file as
 * the message start, then appends the message and records the new file length as its end. Delete
 * and Rewrite copy the kept messages into a temporary file through Add and AppendMessage and then
 * swap it in, while readers seek to an item's offsets and stream lines or bytes to callbacks or to
 * the MIME parser.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using SmarterMail.Common;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	/// <summary>
	/// Each instance has its own lock and index, so two GroupFile objects on the same path do not
	/// serialize each other; only calls through one instance are ordered.
	/// </summary>
	public class GroupFile
	{
		/// <summary>
		/// Null means not yet loaded. Slots past nextItemIndex stay null because the array grows in
		/// steps of 100, which is why every scan tests for null.
		/// </summary>
		private GroupFileItem[] items = null;
		private string filePath = "";
		private string directory = "";
		private DateTime date = DateTime.MinValue;
		private long size = 0;
		/// <summary>
		/// File offset of the header block that receives new entries; the first block is written at
		/// offset 0.
		/// </summary>
		private long currentBlockOffset = 0;
		/// <summary>
		/// Next free slot in that block; once it reaches ITEMS_PER_BLOCK the next add starts a new
		/// block.
		/// </summary>
		private int nextBlockIndex = 0;
		/// <summary>
		/// Count of filled slots in items, which is also the index the next item is stored at.
		/// </summary>
		private int nextItemIndex = 0;

		private object fileLockObj = new object();
		private const string fmtHashKey = "{0}_{1}_{2}";

		/// <summary>
		/// Shared by all instances: caches the file-name key for each day, read without a lock and
		/// written under SyncRoot, which Hashtable supports for one writer with many readers.
		/// </summary>
		private static Hashtable htHashKeys = new Hashtable( 3650 );
		/// <summary>
		/// Used by the line feeders to strip the line ending before a line is handed to a delegate.
		/// </summary>
		private char[] trimChars = new char[] { '\r', '\n' };

		/// <summary>
		/// Builds the path as the directory plus the day's key with a .grp extension; the index is
		/// not read until first use.
		/// </summary>
		public GroupFile( string directory, DateTime date )
		{
			string fileName = GroupFile.GetHashKey( date ) + ".grp";
			this.directory = directory;
			this.date = date;
			this.filePath = Path.Combine( directory, fileName );
		}

		/// <summary>
		/// Recovers the date from the file name, so the name must follow the year_month_day pattern
		/// GetHashKey produces; any extension such as .grptemp is dropped first.
		/// </summary>
		public GroupFile( string filePath )
		{
			this.filePath = filePath;
			this.directory = Path.GetDirectoryName( filePath );
			this.date = this.GetDateFromFilePath( filePath );
		}

		public string GetHashKey()
		{
			return GetHashKey( date );
		}
	

		#region GroupFile Repository
		/// <summary>
		/// An empty header text makes AddMessage copy the whole email file, original header
		/// included.
		/// </summary>
		public bool Add( string emailFilePath, uint uid, bool wait )
		{
			string headertext = "";
			return this.AddMessage( emailFilePath, uid, wait, ref headertext );
		}

		public bool Add( string emailFilePath, uint uid, bool wait, ref string headerText )
		{
			return this.AddMessage( emailFilePath, uid, wait, ref headerText );
		}

		/// <summary>
		/// Appends one email file as a new message and returns false only when wait is false and
		/// the lock is not free within 50 milliseconds. A non-empty headerText replaces the file's
		/// own header: the text is written trimmed and followed by a blank line, and the source is
		/// advanced past its first blank line before the remaining bytes are copied.
		/// </summary>
		private bool AddMessage( string emailFilePath, uint uid, bool wait, ref string headerText )
		{
			int segmentIndex = 0;
			long endOffset;
			long startOffset;
			BufferedStream bsEmailFile = null;
			BinaryReader brEmailFile = null;
			BufferedStream bsGroupFile = null;
			BinaryWriter bwGroupFile = null;
			byte[] buffer = new byte[8192];
			bool lockTaken = false;

			try
			{
				if ( wait )
					Monitor.Enter( fileLockObj, ref lockTaken );
				else
				{
					Monitor.TryEnter( fileLockObj, 50, ref lockTaken );
					if ( !lockTaken )
						return false;
				}

				// Loaded under the lock: a rebuild holding it unloads the index.
				if( this.items == null )
					this.Load();

				try
				{
					bsEmailFile = new BufferedStream( new FileStream( emailFilePath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
					brEmailFile = new BinaryReader( bsEmailFile );

					// FileShare.None keeps other streams out while the entry and the message go
					// in; the header entry is written through this same writer.
					bwGroupFile = new BinaryWriter( File.Open( this.filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None ) );

					// If file is 0 length, initialize it for data
					if ( bwGroupFile.BaseStream.Length == 0 )
						this.Initialize();

					// Start by adding header item for current file
					startOffset = this.AddHeaderItemAlreadyLocked( uid, bwGroupFile );

					// Now add message to file

					bwGroupFile.BaseStream.Seek( 0, SeekOrigin.End );
					// With an empty headerText the source header is kept as it is.
					if ( headerText.Length > 0 )
					{
						// The header text is encoded with the system default code page, while the
						// separator below goes through the writer's own encoding; CR and LF are
						// single bytes in both.
						byte[] headerBytes = System.Text.Encoding.Default.GetBytes( headerText.Trim() );
						bwGroupFile.Write( headerBytes );
						bwGroupFile.Write( new char[]{ '\r', '\n', '\r', '\n' } );

						// Skips the source's own header by reading lines up to and including the
						// first whitespace-only line.
						string line = "";
						MessageLineFeeder mlf = new MessageLineFeeder( brEmailFile );
						while ( mlf.ReadLine( out line ) )
						{
							if ( line.Trim().Length == 0 )
								break;
						}
						// The reader is set to the feeder's position, just past that blank line,
						// so the copy loop starts at the body.
						brEmailFile.BaseStream.Seek( mlf.FilePosition, SeekOrigin.Begin );
					}

					// Copies the rest of the source in 8 KB chunks until Read returns 0.
					int cRead = brEmailFile.Read( buffer, 0, buffer.Length );
					while ( cRead > 0 )
					{
						bwGroupFile.Write( buffer, 0, cRead );
						cRead = brEmailFile.Read( buffer, 0, buffer.Length );
					}
					bwGroupFile.Flush();

					bwGroupFile.BaseStream.Seek( 0, SeekOrigin.End );
					// The file length after the copy becomes the message's end offset.
					endOffset = bwGroupFile.BaseStream.Position;
				}
				catch( FileNotFoundException )
				{
					// Only a missing source file is rewrapped with its path; other exceptions pass
					// through unchanged, and in either case no item is recorded in the index.
					throw new Exception( string.Format( "Failed to add message to group file.  '{0}' does not exist.", emailFilePath ) );
				}
				finally
				{
					if ( bwGroupFile != null )
						bwGroupFile.Close();
					else if ( bsGroupFile != null )
						bsGroupFile.Close();

					if ( brEmailFile != null )
						brEmailFile.Close();
					else if ( bsEmailFile != null )
						bsEmailFile.Close();
				}

				// The item is recorded only after both files are closed; growing by 100 slots
				// keeps the array ahead of nextItemIndex.
				if ( this.nextItemIndex >= this.items.Length )
					this.GrowItemsArray( 100 );
				this.items[this.nextItemIndex++] = new GroupFileItem( uid, startOffset, endOffset );

			}
			finally
			{
				// The lock is released only if it was taken, which covers the TryEnter timeout
				// that returns false.
				if ( lockTaken )
					Monitor.Exit( fileLockObj );
			}
			return true;
		}

		/// <summary>
		/// Appends messageText as a new message, encoded with the default code page; its end offset
		/// is the file length after writing.
		/// </summary>
		public void AddFromText( ref string messageText, uint uid )
		{
			lock( this.fileLockObj )
			{
				if( this.items == null )
					this.Load();

				long startOffset = this.AddHeaderItem( uid );

				using ( StreamWriter sw = new StreamWriter( this.filePath, true, System.Text.Encoding.Default ) )
				{
					sw.Write( messageText );
				}
				FileInfo fi = new FileInfo( this.filePath );
				long endOffset = fi.Length;

				if ( this.nextItemIndex >= this.items.Length )
					this.GrowItemsArray( 100 );
				this.items[this.nextItemIndex++] = new GroupFileItem( uid, startOffset, endOffset );

			}
		}

		/// <summary>
		/// Copies message srcUid from another group file into this one under uid, holding this
		/// file's lock while AppendMessage takes the source's lock. If srcUid is not in the source,
		/// a header entry is still written and the item gets zero size, because AppendMessage then
		/// writes nothing.
		/// </summary>
		public void Add( GroupFile srcGroupFile, uint srcUid, uint uid )
		{
			try
			{
				lock( this.fileLockObj )
				{
					if( this.items == null )
						this.Load();

					long startOffset = this.AddHeaderItem( uid );
					long endOffset;

					// File.OpenWrite starts at position 0, so AppendMessage moves the writer to
					// the end before copying, and it is moved there again here to read the length.
					using( BinaryWriter bw = new BinaryWriter( File.OpenWrite( this.filePath ) ) )
					{
						srcGroupFile.AppendMessage( srcUid, bw );
						bw.BaseStream.Seek( 0, SeekOrigin.End );
						endOffset = bw.BaseStream.Position;
					}

					if( this.nextItemIndex >= this.items.Length )
						this.GrowItemsArray( 100 );
					this.items[this.nextItemIndex++] = new GroupFileItem( uid, startOffset, endOffset );

				}
			}
			catch( Exception ex )
			{
				string err = ex.Message + "\r\n" + ex.StackTrace;
				err.Trim();
				// A failed copy must not pass as stored: a rebuild then keeps the original file.
				throw;
			}
		}

		/// <summary>
		/// Appends the stored bytes of the message with this uid to the end of the writer's stream.
		/// It does nothing if the uid is not present, and throws if the bytes can't be read.
		/// </summary>
		public void AppendMessage( uint uid, BinaryWriter bw )
		{
			byte[] buffer = new byte[1024];
			byte[] readBuffer;
			long bytesLeft = 0;
			int bytesRead;

			BufferedStream bs = null;
			BinaryReader br = null;

			GroupFileItem header = this.GetHeaderItem( uid );
			if( header == null )
				return;

			lock( this.fileLockObj )
			{
				bytesLeft = header.Size;

				try
				{
					br = new BinaryReader( new FileStream( this.filePath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
					br.BaseStream.Seek( header.startOffset, SeekOrigin.Begin );

					bw.BaseStream.Seek( 0, SeekOrigin.End );

					bytesLeft = header.Size;
					while( bytesLeft > 0 )
					{
						// Requests no more than what is left of the item, so the copy stops
						// exactly at endOffset; a read of 0 ends it early at end of file.
						bytesRead = br.Read( buffer, 0, (int)Math.Min( bytesLeft, buffer.Length ) );
						if( bytesRead == 0 )
							break;
						bytesLeft -= bytesRead;
						// A short read is copied into an array of exactly that length before it is
						// written.
						if( bytesRead < buffer.Length )
						{
							readBuffer = new byte[bytesRead];
							for( int i = 0; i < readBuffer.Length; i++ )
								readBuffer[i] = buffer[i];
						}
						else
							readBuffer = buffer;

						bw.Write( readBuffer, 0, readBuffer.Length );
					}
				}
				catch( Exception ex )
				{
					string err = ex.Message + "\r\n" + ex.StackTrace;
					err.Trim();
					throw;
				}
				finally
				{
					if( br != null )
						br.Close();
					else if( bs != null )
						bs.Close();
				}
			}
		}

		/// <summary>
		/// Copies one message from an mbox-style reader: returnPathLine is written first, then each
		/// line until one starting with "From &lt;" or the end of the reader. That separator line
		/// is consumed and not written. The return value counts characters plus 2 per line ending,
		/// for example a 10-character return path and two 30-character lines give 12 + 32 + 32 =
		/// 76; it is not measured from the file.
		/// </summary>
		public int AddFromIMailMBox( StreamReader sr, uint uid, string returnPathLine )
		{
			long endOffset;
			long startOffset;
			int size = 0;
			string line = "";

			lock( this.fileLockObj )
			{
				if( this.items == null )
					this.Load();

				startOffset = this.AddHeaderItem( uid );

				using( StreamWriter sw = new StreamWriter( this.filePath, true, System.Text.Encoding.Default ) )
				{
					sw.WriteLine( returnPathLine );
					size += returnPathLine.Length + 2;
					line = sr.ReadLine();
					while( line != null )
					{
						if( line.StartsWith( "From <" ) )
							break;
						sw.WriteLine( line );
						size += line.Length + 2;
						line = sr.ReadLine();
					}
				}
				FileInfo fi = new FileInfo( this.filePath );
				endOffset = fi.Length;

				if( this.nextItemIndex >= this.items.Length )
					this.GrowItemsArray( 100 );
				this.items[this.nextItemIndex++] = new GroupFileItem( uid, startOffset, endOffset );

			}

			return size;
		}

		/// <summary>
		/// Writes the next header entry and returns the offset where the message will start, which
		/// is the end of the file after any new block. It opens and closes the file itself, so the
		/// caller appends the message with a separate stream afterwards.
		/// </summary>
		public long AddHeaderItem( uint uid )
		{
			long itemOffset;
			long entryOffset;

			lock( this.fileLockObj )
			{
				// A full block is closed off first: StartNewBlock appends a zeroed block at the
				// end and links it from the current one.
				if( this.nextBlockIndex >= GroupFileConstants.ITEMS_PER_BLOCK )
					this.StartNewBlock();

				// Slot address; for example, with currentBlockOffset 0 and nextBlockIndex 3 the
				// entry goes at 3 * ITEM_SIZE.
				entryOffset = currentBlockOffset + this.nextBlockIndex * GroupFileConstants.ITEM_SIZE;

				using( BinaryWriter bw = new BinaryWriter( File.OpenWrite( this.filePath ) ) )
				{
					// A new or emptied file resets the index, so the entry goes into slot 0 of the
					// first block.
					if( bw.BaseStream.Length == 0 )
					{
						this.Initialize();
						entryOffset = 0;
					}

					// An empty index array means no block exists yet, so the first one is written
					// at offset 0, the end of the empty file.
					if( this.items.Length == 0 )
						this.StartNewBlock( bw );

					// Taken after any block has been appended, so the message lands after the
					// header blocks.
					itemOffset = bw.Seek( 0, SeekOrigin.End );
					// Writes the uid and then the start offset into the slot. The first block
					// occupies the start of the file, so a real start is never 0, and
					// ReadHeaderBlock treats a zero start as an unused slot.
					bw.Seek( (int)entryOffset, SeekOrigin.Begin );
					bw.Write( uid );
					bw.Write( itemOffset );
				}

				this.nextBlockIndex++;
			}

			return itemOffset;
		}

		/// <summary>
		/// Performs the same steps as AddHeaderItem on a writer the caller has opened while holding
		/// the lock, as AddMessage does. Unlike AddHeaderItem, it does not reset the index for an
		/// empty file, so the caller must call Initialize first in that case.
		/// </summary>
		public long AddHeaderItemAlreadyLocked( uint uid, BinaryWriter bw )
		{
			long itemOffset;
			long entryOffset;

			// System is assumed to be locked

			if( this.nextBlockIndex >= GroupFileConstants.ITEMS_PER_BLOCK )
				this.StartNewBlock( bw );

			entryOffset = currentBlockOffset + this.nextBlockIndex * GroupFileConstants.ITEM_SIZE;

			if( this.items.Length == 0 )
				this.StartNewBlock( bw );

			itemOffset = bw.Seek( 0, SeekOrigin.End );
			bw.Seek( (int)entryOffset, SeekOrigin.Begin );
			bw.Write( uid );
			bw.Write( itemOffset );

			this.nextBlockIndex++;

			return itemOffset;
		}

		/// <summary>
		/// Rebuilds the file without the given uids. Kept messages are copied into a .grptemp file
		/// from the last index entry to the first, so the new file holds them in reverse order. The
		/// original is then moved aside, the copy is moved in, the set-aside file is deleted and
		/// the index is unloaded so it is read again on next use.
		/// </summary>
		public void Delete( uint[] uids )
		{
			string tempFilePath = filePath.Replace( ".grp", ".grptemp" );

			lock( this.fileLockObj )
			{
				if( this.items == null )
					this.Load();

				// A leftover temporary file would be loaded and appended to, so it is removed
				// before copying starts.
				if( File.Exists( tempFilePath ) )
					File.Delete( tempFilePath );

				GroupFile gf = new GroupFile( tempFilePath );
				try
				{
					bool copyItem = true;
					for( int i = this.items.Length - 1; i >= 0; i-- )
					{
						// Trailing null slots and entries with a zero start are not copied.
						if( this.items[i] == null || this.items[i].startOffset == 0 )
							continue;

						copyItem = true;
						// Every stored message whose uid is listed is dropped, including several
						// messages that share one uid.
						for( int j = 0; j < uids.Length; j++ )
						{
							if( this.items[i].uid == uids[j] )
							{
								copyItem = false;
								break;
							}
						}
						if( !copyItem )
							continue;

						gf.Add( this, this.items[i].uid, this.items[i].uid );
					}
					string oldPath = filePath.Replace( ".grp", ".grpold" );
					if( File.Exists( oldPath ) ) File.Delete( oldPath );
					File.Move( filePath, oldPath );
					// The temporary file exists only if at least one message was copied; if none
					// was, no file remains at the original path once the next line runs.
					if( File.Exists( tempFilePath ) ) File.Move( tempFilePath, filePath );
					File.Delete( oldPath );
					Unload();
				}
				catch( Exception ex )
				{
					// On failure the partial copy is removed and the exception passes on with the
					// index still loaded.
					File.Delete( tempFilePath );
					throw ex;
				}
			}
		}

		/// <summary>
		/// Keeps only the listed uids. An empty list, or one naming no stored uid, deletes the whole file.
		/// </summary>
		public void Rewrite( uint[] uidsToKeep )
		{
			lock( this.fileLockObj )
			{
				if( this.items == null )
					this.Load();

				if( uidsToKeep.Length == 0 )
				{
					File.Delete( this.filePath );
					Unload();
				}
				else
				{
					string tempFilePath = filePath.Replace( ".grp", ".grptemp" );

					if( File.Exists( tempFilePath ) )
						File.Delete( tempFilePath );

					GroupFile gf = new GroupFile( tempFilePath );
					try
					{
						// Same loop as Delete with the test inverted: only listed uids are copied,
						// again from the last index entry to the first.
						bool copyItem = false;
						for( int i = this.items.Length - 1; i >= 0; i-- )
						{
							if( this.items[i] == null || this.items[i].startOffset == 0 )
								continue;

							copyItem = false;
							for( int j = 0; j < uidsToKeep.Length; j++ )
							{
								if( this.items[i].uid == uidsToKeep[j] )
								{
									copyItem = true;
									break;
								}
							}
							if( !copyItem )
								continue;

							gf.Add( this, this.items[i].uid, this.items[i].uid );
						}

						string oldPath = filePath.Replace( ".grp", "grpold" );
						if( File.Exists( oldPath ) ) File.Delete( oldPath );
						File.Move( filePath, oldPath );
						// No temporary file when none of the uids is stored: nothing is kept.
						if( File.Exists( tempFilePath ) ) File.Move( tempFilePath, filePath );
						File.Delete( oldPath );
						Unload();
					}
					catch( Exception ex )
					{
						File.Delete( tempFilePath );
						throw ex;
					}
				}
			}
		}
		#endregion		

		#region Load and Initialization Functionality
		/// <summary>
		/// Reads the index from the header block chain. A missing file gives an empty index, as for
		/// a new file; any read failure, such as a truncated block, leaves items null and throws
		/// GroupFileCorruptException. The loop follows each block's link and stops at a zero link
		/// or at one that does not point further into the file, so a link back to an earlier block
		/// cannot cycle.
		/// </summary>
		private void Load()
		{
			if( !File.Exists( this.filePath ) )
			{
				Initialize();
			}
			else
			{
				try
				{
					lock( fileLockObj )
					{
						using( BinaryReader br = new BinaryReader( File.OpenRead( this.filePath ) ) )
						{
							// Starts with one block's worth of slots; ReadHeaderBlock grows the
							// array as it fills.
							items = new GroupFileItem[GroupFileConstants.ITEMS_PER_BLOCK];
							while( true )
							{
								long nextBlockOffset = ReadHeaderBlock( br );
								if( nextBlockOffset == 0 || this.currentBlockOffset >= nextBlockOffset )
									break;
								this.currentBlockOffset = nextBlockOffset;
							}
						}
					}
				}
				catch
				{
					this.items = null;
					throw new GroupFileCorruptException( this.filePath );
				}
			}
		}

		/// <summary>
		/// Reads the block at currentBlockOffset and appends its items. Each item ends where the
		/// next one starts, the last used slot ends at end of file, and a full block's last slot
		/// ends at the next block's address, because a new block is appended right after the
		/// message before it. Returns that address, or 0 when the block is empty or not full.
		/// </summary>
		private long ReadHeaderBlock( BinaryReader br )
		{
			br.BaseStream.Seek( this.currentBlockOffset, SeekOrigin.Begin );
			uint currentUid;
			long currentStartOffset;
			uint nextUid = br.ReadUInt32();
			long nextStartOffset = br.ReadInt64();
			// A zero start in the first slot means the block is empty.
			if( nextStartOffset == 0 )
				return 0;

			// Read each item

			int i;
			// Reads one slot ahead. For example, slots starting at 1000, then 1500, then 0 give
			// the items 1000–1500 and 1500–end of file, with nextBlockIndex 2.
			for( i = 0; i < GroupFileConstants.ITEMS_PER_BLOCK - 1; i++ )
			{
				currentUid = nextUid;
				currentStartOffset = nextStartOffset;
				nextUid = br.ReadUInt32();
				nextStartOffset = br.ReadInt64();

				if( nextStartOffset > 0 )
				{
					// More items to come
					this.items[this.nextItemIndex++] = new GroupFileItem( currentUid, currentStartOffset, nextStartOffset );
					if( this.nextItemIndex >= this.items.Length )
						this.GrowItemsArray( 100 );
					// Slot i is now recorded and slot i + 1 is known to be in use, so i + 2 is the
					// first slot that may be free.
					this.nextBlockIndex = i + 2;
				}
				else
				{
					// Last item in block
					br.BaseStream.Seek( 0, SeekOrigin.End );
					this.items[this.nextItemIndex++] = new GroupFileItem( currentUid, currentStartOffset, br.BaseStream.Position );
					if( this.nextItemIndex >= this.items.Length )
						this.GrowItemsArray( 100 );
					this.nextBlockIndex = i + 1;

					return 0;
				}
			}

			// Read next block address
			long blockAddress = br.ReadInt64();
			// After a full block nextBlockIndex equals ITEMS_PER_BLOCK, so the next add starts a
			// new block; the 8 bytes just read are the link to the next block.
			if( blockAddress != 0 )
			{
				this.items[this.nextItemIndex++] = new GroupFileItem( nextUid, nextStartOffset, blockAddress );
			}
			else
			{
				br.BaseStream.Seek( 0, SeekOrigin.End );
				this.items[this.nextItemIndex++] = new GroupFileItem( nextUid, nextStartOffset, br.BaseStream.Position );
			}
			if( this.nextItemIndex >= this.items.Length )
				this.GrowItemsArray( 100 );

			return blockAddress;
		}

		/// <summary>
		/// Drops the index so the next access reloads it from disk; called after the file has been
		/// replaced or deleted.
		/// </summary>
		private void Unload()
		{
			this.items = null;
			this.size = 0;
			this.currentBlockOffset = 0;
			this.nextItemIndex = 0;
			this.nextBlockIndex = 0;
		}

		/// <summary>
		/// Resets to an empty, non-null index, which the header writers read as meaning no block
		/// has been written yet.
		/// </summary>
		private void Initialize()
		{
			this.items = new GroupFileItem[0];
			this.size = 0;
			this.currentBlockOffset = 0;
			this.nextBlockIndex = 0;
			this.nextItemIndex = 0;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Loads on first access and returns the live index, including the null slots past the
		/// filled ones.
		/// </summary>
		public GroupFileItem[] Items
		{
			get
			{
				if( this.items == null )
					this.Load();
				return this.items;
			}
		}

		public long Size
		{
			get { return this.size; }
		}

		public DateTime Date
		{
			get { return this.date; }
		}
		#endregion

		#region File Functionality
		/// <summary>
		/// Changes the uid of the item in the file.  NOTE: Not currently thread safe
		/// </summary>
		/// <param name="index">index of the item</param>
		/// <param name="newUid">new uid</param>
		/// <returns>true if positive</returns>
		public bool ChangeUid( int index, uint newUid )
		{
			if( index >= this.Items.Length )
				return false;

			GroupFileItem item = this.Items[index];
			if( item == null )
				return false;

			long currentOffset = 0;
			long itemOffset = 0;

			lock( this.fileLockObj )
			{
				try
				{
					using( BinaryReader br = new BinaryReader( File.OpenRead( this.filePath ) ) )
					{
						// Items map to disk in order: item k sits in block k / ITEMS_PER_BLOCK at
						// slot k % ITEMS_PER_BLOCK. For example, with blocks of N slots, index N +
						// 3 is slot 3 of the second block.
						int block = index / GroupFileConstants.ITEMS_PER_BLOCK;
						int blockIndex = index % GroupFileConstants.ITEMS_PER_BLOCK;

						// Skip blocks
						for( int i = 0; i < block; i++ )
						{
							// move past the block's items and read 8 more bytes - this is the next offset
							br.BaseStream.Seek( GroupFileConstants.ITEMS_PER_BLOCK * GroupFileConstants.ITEM_SIZE, SeekOrigin.Current );
							currentOffset = br.ReadInt64();
							br.BaseStream.Seek( currentOffset, SeekOrigin.Begin );
						}

						// Now we're in the right block, no seek to the item
						br.BaseStream.Seek( blockIndex * GroupFileConstants.ITEM_SIZE, SeekOrigin.Current );
						// The slot begins with the uid, so writing four bytes here changes only
						// the uid and leaves the start offset intact.
						itemOffset = br.BaseStream.Position;
					}

					using( BinaryWriter bw = new BinaryWriter( File.OpenWrite( this.filePath ) ) )
					{
						bw.BaseStream.Seek( itemOffset, SeekOrigin.Begin );
						bw.Write( newUid );
					}

					item.uid = newUid;
				}
				catch
				{
					// Any IO failure reports false; the in-memory uid is changed only after the
					// write succeeds.
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Linear scan that returns the first item with this uid, or null, loading the index if
		/// needed.
		/// </summary>
		public GroupFileItem GetHeaderItem( uint uid )
		{
			lock( this.fileLockObj )
			{
				if( this.items == null )
					this.Load();

				for( int i = 0; i < this.items.Length; i++ )
				{
					if( this.items[i] != null && this.items[i].uid == uid )
						return this.items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Copies into an array larger by growthSize; filled and null slots keep their positions.
		/// </summary>
		private void GrowItemsArray( int growthSize )
		{
			GroupFileItem[] newItems = new GroupFileItem[this.items.Length + growthSize];
			for( int i = 0; i < this.items.Length; i++ )
				newItems[i] = this.items[i];
			this.items = newItems;
		}

		/// <summary>
		/// Opens the file by itself for AddHeaderItem's full-block case.
		/// </summary>
		private void StartNewBlock()
		{
			using( BinaryWriter bw = new BinaryWriter( File.Open( this.filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None ) ) )
			{
				StartNewBlock( bw );
			}
		}

		/// <summary>
		/// Appends ITEMS_PER_BLOCK zeroed slots, each a uint and a long (ITEM_SIZE must match those
		/// bytes), then an 8-byte zero link, and writes the new block's offset into the current
		/// block's link. For the first block both offsets are 0, so it writes 0 into its own link,
		/// which Load reads as the end of the chain.
		/// </summary>
		private void StartNewBlock( BinaryWriter bw )
		{
			long newBlockOffset;
			bw.Seek( 0, SeekOrigin.End );
			newBlockOffset = bw.BaseStream.Position;

			this.nextBlockIndex = 0;
			for( int i = 0; i < GroupFileConstants.ITEMS_PER_BLOCK; i++ )
			{
				bw.Write( 0u );
				bw.Write( 0ul );
			}
			bw.Write( (long)0 );
			// The current block's link sits right after its slots.
			bw.Seek( (int)this.currentBlockOffset + ( GroupFileConstants.ITEMS_PER_BLOCK * GroupFileConstants.ITEM_SIZE ), SeekOrigin.Begin );
			bw.Write( newBlockOffset );

			this.currentBlockOffset = newBlockOffset;
		}

		/// <summary>
		/// Throws if the name lacks three numeric parts separated by underscores or if they do not
		/// form a valid date.
		/// </summary>
		private DateTime GetDateFromFilePath( string filePath )
		{
			int year;
			int month;
			int day;

			string fileName = Path.GetFileNameWithoutExtension( filePath );
			string[] fileNameParts = fileName.Split( '_' );

			year = Convert.ToInt32( fileNameParts[0] );
			month = Convert.ToInt32( fileNameParts[1] );
			day = Convert.ToInt32( fileNameParts[2] );

			return new DateTime( year, month, day );
		}
		#endregion

		#region Message feeding functionality
		/// <summary>
		/// Feeds each line between the two offsets with its CR and LF removed; the delegate
		/// receives the line by reference.
		/// </summary>
		public void FeedMessage( long startPosition, long endPosition, MessageLineFeederDelegate messageFeeder )
		{
			string line;
			lock( fileLockObj )
			{
				using( BinaryReader br = new BinaryReader( File.OpenRead( this.filePath ) ) )
				{
					MessageLineFeeder mlf = new MessageLineFeeder( br, (int)startPosition, (int)endPosition );
					while( mlf.ReadLine( out line ) )
					{
						line = line.TrimEnd( trimChars );
						messageFeeder( ref line );
					}
				}
			}
		}

		/// <summary>
		/// Feeds the header lines, the first blank line and then at most bodyLinesRequested body
		/// lines; a whitespace-only line also counts as the blank line. For example, with 2
		/// requested, the first two body lines are fed and the third stops the loop before it is
		/// fed.
		/// </summary>
		public void FeedMessageHeaderAndLines( GroupFileItem messageBoundary, int bodyLinesRequested, MessageLineFeederDelegate messageFeeder )
		{
			string line;
			bool bodyStarted = false;
			int bodyLinesRead = 0;
			lock( fileLockObj )
			{
				using( BinaryReader br = new BinaryReader( File.OpenRead( this.filePath ) ) )
				{
					MessageLineFeeder mlf = new MessageLineFeeder( br, (int)messageBoundary.startOffset, (int)messageBoundary.endOffset );
					while( mlf.ReadLine( out line ) )
					{
						line = line.TrimEnd( trimChars );
						if( bodyStarted )
						{
							if( ++bodyLinesRead > bodyLinesRequested )
								break;
						}
						else if( line.Trim().Length == 0 )
							bodyStarted = true;
						messageFeeder( ref line );
					}
				}
			}

			if( !bodyStarted )
			{
				// We ran out of content - need to tell calling code
				line = "";
				messageFeeder( ref line );
			}
		}

		/// <summary>
		/// Feeds the raw bytes from startPosition up to endPosition in chunks of at most 1024. A
		/// full chunk is handed over as the shared buffer, which the next read overwrites, so the
		/// delegate must use or copy it before returning. For example, from 100 to 2148 gives two
		/// 1024-byte chunks, then a count of 0 ends the loop.
		/// </summary>
		public void FeedMessage( long startPosition, long endPosition, MessageByteFeederDelegate messageFeeder )
		{
			BinaryReader msgReader = null;
			Stream fileStream = null;
			byte[] buffer = new byte[1024];
			byte[] readBuffer;
			long cFilePosition = startPosition;
			int cRead;
			int readCount = 0;
			int i;

			lock( fileLockObj )
			{
				try
				{
					fileStream = new BufferedStream( File.OpenRead( this.filePath ) );
					msgReader = new BinaryReader( fileStream, System.Text.Encoding.Default );
					msgReader.BaseStream.Seek( startPosition, SeekOrigin.Begin );
					readCount = (int)System.Math.Min( endPosition - cFilePosition, buffer.Length );
					cRead = msgReader.Read( buffer, 0, readCount );
					while( cRead > 0 )
					{
						cFilePosition = msgReader.BaseStream.Position;
						// Adjust array length for bytes read
						if( cRead < buffer.Length )
						{
							readBuffer = new byte[cRead];
							for( i = 0; i < readBuffer.Length; i++ )
								readBuffer[i] = buffer[i];
						}
						else
							readBuffer = buffer;

						messageFeeder( readBuffer );

						readCount = (int)System.Math.Min( endPosition - cFilePosition, buffer.Length );
						cRead = msgReader.Read( buffer, 0, readCount );
					}
				}
				finally
				{
					if( msgReader != null )
						msgReader.Close();
					else if( fileStream != null )
						fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Reads lines from the item's start until the first empty line or end of file, without
		/// checking endOffset, and rebuilds the header with CRLF endings plus the closing blank
		/// line.
		/// </summary>
		public RFC2822Header LoadHeader( GroupFileItem messageBoundary )
		{
			string line;
			System.Text.StringBuilder headerBuilder = new StringBuilder();

			Stream fileStream = null;
			StreamReader messageReader = null;

			lock( fileLockObj )
			{
				try
				{
					// Seeking the base stream is effective because the StreamReader has not read
					// anything yet.
					fileStream = new BufferedStream( File.Open( this.filePath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
					messageReader = new StreamReader( fileStream, System.Text.Encoding.Default );

					messageReader.BaseStream.Seek( messageBoundary.startOffset, SeekOrigin.Begin );

					line = messageReader.ReadLine();
					while( line != "" && line != null )
					{
						headerBuilder.AppendFormat( "{0}\r\n", line );
						line = messageReader.ReadLine();
					}
					headerBuilder.Append( "\r\n" );
				}
				finally
				{
					if( fileStream != null )
						fileStream.Close();
					if( messageReader != null )
						messageReader.Close();
				}
			}

			return new RFC2822Header( headerBuilder.ToString() );
		}

		/// <summary>
		/// Concatenates the lines exactly as the feeder returns them, with no trimming; the
		/// capacity is the item size plus a small margin.
		/// </summary>
		public void GetText( GroupFileItem messageBoundary, ref string text )
		{
			StringBuilder sb = new StringBuilder( (int)messageBoundary.Size + 50 );
			string line;
			lock( fileLockObj )
			{
				using( BinaryReader br = new BinaryReader( File.OpenRead( this.filePath ) ) )
				{
					MessageLineFeeder mlf = new MessageLineFeeder( br, (int)messageBoundary.startOffset, (int)messageBoundary.endOffset );
					while( mlf.ReadLine( out line ) )
					{
						sb.Append( line );
					}
				}
			}
			text = sb.ToString();
		}


		/// <summary>
		/// Opens the file with FileShare.None for the parse, so other opens of the file fail until
		/// it finishes.
		/// </summary>
		public MimePart GetParts( GroupFileItem fileItem )
		{
			MimePart mimePart = null;

			lock( this.fileLockObj )
			{
				using( BinaryReader br = new BinaryReader( new FileStream( this.filePath, FileMode.Open, FileAccess.Read, FileShare.None ) ) )
				{
					MessageLineFeeder mlf = new MessageLineFeeder( br, (int)fileItem.startOffset, (int)fileItem.endOffset );
					MimeParser mp = new MimeParser();
					mimePart = mp.Parse( mlf );
				}
			}
			return mimePart;
		}

		/// <summary>
		/// Feeds readCount bytes from startByte in chunks of 200, the last chunk holding the rest.
		/// For example, readCount 450 gives 200, 200 and 50, and readCount 400 gives 200 and 200.
		/// It stops early at end of file, and readCount 0 feeds one empty array unless the start is
		/// already at end of file.
		/// </summary>
		public void FeedMessagePart( MessageByteFeederDelegate partFeeder, int startByte, int readCount )
		{
			byte[] readBytes = null;
			int totalRead = 0;
			lock( this.fileLockObj )
			{
				using( BinaryReader br = new BinaryReader( File.OpenRead( this.filePath ), System.Text.Encoding.Default ) )
				{
					br.BaseStream.Seek( startByte, SeekOrigin.Begin );
					// PeekChar decodes with the default code page to test for end of file.
					while( br.PeekChar() != -1 )
					{
						if( totalRead + 200 < readCount )
						{
							readBytes = br.ReadBytes( 200 );
							partFeeder( readBytes );
							totalRead += 200;
						}
						else
						{
							readBytes = br.ReadBytes( readCount - totalRead );
							partFeeder( readBytes );
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Feeds exactly BodyLineCount lines from the part's body start; past end of file ReadLine
		/// returns null, and that null is fed.
		/// </summary>
		public void FeedMessagePart( MessageLineFeederDelegate partFeeder, MimePart messagePart )
		{
			Stream fileStream = null;
			StreamReader messageReader = null;
			string line;
			int lineCount;
			lock( this.fileLockObj )
			{
				try
				{
					fileStream = new BufferedStream( File.OpenRead( this.filePath ) );
					messageReader = new StreamReader( fileStream, System.Text.Encoding.Default );
					fileStream.Seek( messagePart.BodyStartFilePosition, SeekOrigin.Begin );
					for( lineCount = 0; lineCount < messagePart.BodyLineCount; lineCount++ )
					{
						line = messageReader.ReadLine();
						partFeeder( ref line );
					}
				}
				finally
				{
					if( messageReader != null )
						messageReader.Close();
					else if( fileStream != null )
						fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Same walk as the line-feeding overload, collecting each line with CRLF; a null line past
		/// end of file adds only CRLF.
		/// </summary>
		public string ExtractPart( MimePart messagePart )
		{
			StringBuilder sb = new StringBuilder();
			Stream fileStream = null;
			StreamReader messageReader = null;
			int lineCount;
			lock( this.fileLockObj )
			{
				try
				{
					fileStream = new BufferedStream( File.OpenRead( this.filePath ) );
					messageReader = new StreamReader( fileStream, System.Text.Encoding.Default );
					fileStream.Seek( messagePart.BodyStartFilePosition, SeekOrigin.Begin );
					for( lineCount = 0; lineCount < messagePart.BodyLineCount; lineCount++ )
						sb.AppendFormat( "{0}\r\n", messageReader.ReadLine() );
				}
				finally
				{
					if( messageReader != null )
						messageReader.Close();
					else if( fileStream != null )
						fileStream.Close();
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Searches a text part's body, or each child of a multipart part recursively, for
		/// matchStr, and returns false for any other content type. Only the line is lowercased, so
		/// matchStr is compared as given against lowercase text. The nested calls take the same
		/// lock again, which Monitor allows on one thread.
		/// </summary>
		public bool Contains( MimePart mimePart, string matchStr )
		{
			lock( this.fileLockObj )
			{
				if( mimePart.Header.ContentType.ToLower() == "text" )
				{
					using( StreamReader srMessage = new StreamReader( this.filePath, System.Text.Encoding.Default ) )
					{
						srMessage.BaseStream.Seek( mimePart.BodyStartFilePosition, SeekOrigin.Begin );

						int lineCounter = 0;
						string line = srMessage.ReadLine();
						// Stops after BodyLineCount lines or at end of file.
						while( line != null && lineCounter++ < mimePart.BodyLineCount )
						{
							if( line.ToLower().IndexOf( matchStr ) != -1 )
								return true;
							line = srMessage.ReadLine();
						}
					}
				}
				else if( mimePart.Header.ContentType.ToLower() == "multipart" )
				{
					for( int i = 0; i < mimePart.Parts.Count; i++ )
					{
						if( Contains( mimePart.Parts[i], matchStr ) )
							return true;
					}
				}
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Produces year_month_day with unpadded numbers, so a month of 3 appears as 3, not 03. Two
		/// threads may both format a missing key, in which case both store the same string.
		/// </summary>
		public static string GetHashKey( DateTime date )
		{
			object oKey = htHashKeys[date.Date];
			if( oKey == null )
			{
				oKey = string.Format( fmtHashKey, date.Year, date.Month, date.Day );
				lock( htHashKeys.SyncRoot )
				{
					htHashKeys[date.Date] = oKey;
				}
			}
			return (string)oKey;
		}
	}

	/// <summary>
	/// One message's place in a group file; endOffset is exclusive, so Size is the message's byte
	/// count.
	/// </summary>
	public class GroupFileItem
	{
		public uint uid = 0;
		public long startOffset = 0;
		public long endOffset = 0;

		public GroupFileItem( uint uid, long startOffset, long endOffset )
		{
			this.uid = uid;
			this.startOffset = startOffset;
			this.endOffset = endOffset;
		}

		public long Size
		{
			get { return this.endOffset - this.startOffset; }
		}

		public override string ToString()
		{
			return string.Format( "{0}: {1} to {2}", this.uid, this.startOffset, this.endOffset );
		}
	}
}
