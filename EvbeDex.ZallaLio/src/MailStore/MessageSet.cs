using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// A set of messages
	/// </summary>
	public class MessageSet
	{
		/// <summary>
		/// Single numbers are kept in hashtables for direct lookup, while ranges are kept in lists
		/// and scanned one by one.
		/// </summary>
		private Hashtable messageSequenceHT = new Hashtable();
		private Hashtable uidHT = new Hashtable();
		private ArrayList messageSequenceRangeList = new ArrayList();
		private ArrayList uidRangeList = new ArrayList();
		/// <summary>
		/// Set by a bare "*" or "*:*"; once true every check passes and stays so for this instance.
		/// </summary>
		private bool all = false;

		public bool IsSequenceNumberInMessageSet( UInt32 checkValue )
		{
			// if this is true it's all messages and we don't care what the value we're checking in.
			if( all )
				return true;

			// if were listing the exact sequence number, check the hashtable and return true if were an exact result
			if( messageSequenceHT.Contains( checkValue ) )
				return true;

			// if were checking for a range, see if we exist inside a range and return true if we do
			foreach( MessageRange mr in messageSequenceRangeList )
				if( mr.IsInRange( checkValue ) )
					return true;

			// if were here well not found and return false
			return false;
		}

		public bool IsUIDInMessageSet( UInt32 checkValue )
		{
			// if this is true it's all messages and we don't care what the value we're checking in.
			if( all )
				return true;

			// if were listing the exact sequence number, check the hashtable and return true if were an exact result
			if( uidHT.Contains( checkValue ) )
				return true;

			// if were checking for a range, see if we exist inside a range and return true if we do
			foreach( MessageRange mr in uidRangeList )
				if( mr.IsInRange( checkValue ) )
					return true;

			// if were here well not found and return false
			return false;
		}

		/// <summary>
		/// Accepts a comma-separated list such as "1,4:7,9:*"; returns false on any other character
		/// or a number that does not fit a UInt32, and items parsed before the failure stay added.
		/// </summary>
		public bool AddSequenceSet( string sequenceSetStr )
		{
			if( !IsValidSequenceSet( sequenceSetStr.Trim() ) )
				return false;

			try
			{
				// parse the string
				string [] items = sequenceSetStr.Trim().Split( ',' );

				// declare these out here so we don't allocate more junk later
				uint start = 0;
				uint end = 0;

				foreach( string item in items )
				{
					// is this a range?
					int pos = item.IndexOf( ":" );
					// An empty item, as from "1,,2" or a trailing comma, fails UInt32.Parse and
					// makes the whole call return false.
					if( pos == -1 )
					{
						// if it's not then were either adding all or adding a singular number
						if( item == "*" )
							all = true;
						else
						{
							start = UInt32.Parse( item );
							messageSequenceHT[start] = start;
						}
					}
					else
					{
						// here it is a range
						string [] rangeVals = item.Split( ':' );
						// An item with more than one colon, such as "1:2:3", is skipped without
						// error.
						if( rangeVals.Length == 2 )
						{
							if( rangeVals[0] == "*" && rangeVals[1] == "*" )
								all = true;
							else if( rangeVals[0] == "*" )
							{
								// "*:n" and "n:*" both become an open range from n upward, so
								// "*:5" matches 5 and everything above it.
								start = UInt32.Parse( rangeVals[1] );
								messageSequenceRangeList.Add( new MessageRange( start, start, true ) );
							}
							else if( rangeVals[1] == "*" )
							{
								start = UInt32.Parse( rangeVals[0] );
								messageSequenceRangeList.Add( new MessageRange( start, start, true ) );
							}
							else
							{
								// A reversed range such as "7:3" means "3:7".
								start = UInt32.Parse( rangeVals[0] );
								end = UInt32.Parse( rangeVals[1] );
								messageSequenceRangeList.Add( new MessageRange( start, end, false ) );
							}
						}
					}
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same grammar and failure rules as AddSequenceSet, but fills the UID tables; the all flag
		/// is shared, so a "*" here also matches every sequence number.
		/// </summary>
		public bool AddUIDSet( string uidSetStr )
		{
			if( !IsValidSequenceSet( uidSetStr.Trim() ) )
				return false;

			try
			{
				string [] items = uidSetStr.Trim().Split( ',' );

				// declare these out here so we don't allocate more junk later
				uint start = 0;
				uint end = 0;

				foreach( string item in items )
				{
					int pos = item.IndexOf( ":" );
					if( pos == -1 )
					{
						if( item == "*" )
							all = true;
						else
						{
							start = UInt32.Parse( item );
							uidHT[start] = start;
						}
					}
					else
					{
						string[] rangeVals = item.Split( ':' );
						if( rangeVals.Length == 2 )
						{
							if( rangeVals[0] == "*" && rangeVals[1] == "*" )
								all = true;
							else if( rangeVals[0] == "*" )
							{
								start = UInt32.Parse( rangeVals[1] );
								uidRangeList.Add( new MessageRange( start, start, true ) );
							}
							else if( rangeVals[1] == "*" )
							{
								start = UInt32.Parse( rangeVals[0] );
								uidRangeList.Add( new MessageRange( start, start, true ) );
							}
							else
							{
								start = UInt32.Parse( rangeVals[0] );
								end = UInt32.Parse( rangeVals[1] );
								uidRangeList.Add( new MessageRange( start, end, false ) );
							}
						}
					}
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only digits, '*', ',' and ':' pass; whitespace inside the string, such as "1, 2", is
		/// rejected.
		/// </summary>
		bool IsValidSequenceSet( string sequenceSetStr )
		{
			// a valid string only containts NUMBER or * or , or the ranger :
			for( int i = 0; i < sequenceSetStr.Length; i++ )
			{
				switch( sequenceSetStr[i] )
				{
					case( '*' ):
						break;
					case( ',' ):
						break;
					case( ':' ):
						break;
					case('0'):
						break;
					case('1'):
						break;
					case('2'):
						break;
					case('3'):
						break;
					case('4'):
						break;
					case('5'):
						break;
					case('6'):						
						break;
					case('7'):						
						break;
					case('8'):						
						break;
					case('9'):						
						break;
					default:
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// With asterisk set, endValue is ignored and the range has no upper bound.
		/// </summary>
		class MessageRange
		{
			public uint startValue = 0;
			public uint endValue = 0;
			public bool asterisk = false;

			public MessageRange( uint startValue, uint endValue, bool asterisk )
			{
				this.startValue = Math.Min( startValue, endValue );
				this.endValue = Math.Max( startValue, endValue );
				this.asterisk = asterisk;
			}

			/// <summary>
			/// Both ends are inclusive: 4:7 matches 4, 5, 6 and 7.
			/// </summary>
			public bool IsInRange( uint checkValue )
			{
				if( checkValue < startValue )
					return false;

				if( !asterisk && checkValue > endValue )
					return false;

				return true;
			}

		}
	}
}
