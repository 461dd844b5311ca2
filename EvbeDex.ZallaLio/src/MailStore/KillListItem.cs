/*
 * Holds one kill-list rule: the text an address is compared with and how to compare it, given
 * either as the enum or as a name parsed by GetComparisonType.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Contains the criteria of a kill list item
	/// </summary>
	public class KillListItem
	{
		// Address criteria
		private string compareStr = "";

		// Comparison operator
		private KillListComparisonType comparisonType = KillListComparisonType.Equals;

        public string CompareStr
        {
            get { return compareStr; }
            set { compareStr = value; }
        }

        public KillListComparisonType ComparisonType
        {
            get { return comparisonType; }
            set { comparisonType = value; }
        }
        
        public KillListItem(string compareStr, KillListComparisonType comparisonType)
		{
			this.compareStr = compareStr;
			this.comparisonType = comparisonType;
		}

		public KillListItem(string compareStr, string comparisonTypeStr)
        {
			this.compareStr = compareStr;
			this.comparisonType = GetComparisonType(comparisonTypeStr);
		}

		/// <summary>
		/// Matches BEGINSWITH, ENDSWITH and EQUALS in any letter case, and every other name falls
		/// back to Equals. A null name throws at ToUpper.
		/// </summary>
		public static KillListComparisonType GetComparisonType(string comparisonTypeStr)
		{
			switch(comparisonTypeStr.ToUpper())
			{
                case "BEGINSWITH":
                    return KillListComparisonType.BeginsWith;

                case "ENDSWITH":
                    return KillListComparisonType.EndsWith;

                case "EQUALS":
                    return KillListComparisonType.Equals;
			}

			return KillListComparisonType.Equals;
		}
	}
}
