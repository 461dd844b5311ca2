using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Contains information relevant to killing a connection.
	/// </summary>
	[Serializable]
	public class SmtpKillItem : IComparable
	{
		/// <summary>
		/// The compare type to use on the search string.
		/// </summary>
		public KillListCompareType CompareType 
		{ 
			get { return compareType; } 
			set { compareType = value; } 
		}

		/// <summary>
		/// The string used to match an existing connection.
		/// </summary>
		public string SearchString 
		{ 
			get { return _SearchString; } 
			set { _SearchString = value; } 
		}

		private KillListCompareType compareType = KillListCompareType.Equals;
		private string _SearchString = string.Empty;
        
        public SmtpKillItem()
        {}

        /// <summary>
        /// Initializes a new instance of the SmtpKillItem object.
        /// </summary>
        /// <param name="searchString">The string to use.</param>
        /// <param name="compareType">The comparison type to use.</param>
        public SmtpKillItem( string searchString, KillListCompareType compareType )
		{
			_SearchString = searchString;
			this.compareType = compareType;
		}

        /// <summary>
        /// Generates a item from it's hash representation.
        /// </summary>
        /// <param name="hash"></param>
        /// <returns></returns>
        public static SmtpKillItem FromHash( string hash )
		{
			// Splits on the first '|' only, so a search string that itself holds '|' survives the
			// round trip. Input without '|' leaves parts[1] missing and throws; a non-numeric
			// prefix makes int.Parse throw.
			string[] parts = hash.Split( new char[] { '|' }, 2 );
			
			SmtpKillItem item = new SmtpKillItem();
			item.CompareType = (KillListCompareType)int.Parse( parts[0] );
			item._SearchString = parts[1];

			return item;
		}
        
		/// <summary>
        /// Creates a unique hash for accessing this item by.
		/// </summary>
		/// <returns></returns>
		public string CreateHash()
		{
			// Writes the compare type as its integer, e.g. "0|spam.example", the format FromHash
			// reads back.
			return string.Format( "{0}|{1}", (int)CompareType, _SearchString );
		}
        
        /// <summary>
        /// For display purposes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} \"{1}\"", this.compareType.ToString(), this._SearchString);
        }

        /// <summary>
        /// For display purposes.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Sorts by display text, so items order by compare type name first, then by the quoted
            // search string.
            return this.ToString().CompareTo(obj.ToString());
        }
	}
}
