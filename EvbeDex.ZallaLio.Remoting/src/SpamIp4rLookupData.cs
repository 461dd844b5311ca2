using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Container for IP4R lookup data
	/// </summary>
	[Serializable]
	public class SpamIp4rLookupData : IComparable
	{
        /// <summary>
		/// Name of the ip4r check.
		/// </summary>
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Description of the ip4r check.
		/// </summary>
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Domain to perform the lookup against.
		/// </summary>
		public string domainLookup
		{
			get { return _domainLookup; }
			set { _domainLookup = value; }
		}

		/// <summary>
		/// Whether the lookup is enabled.
		/// </summary>
		public bool enabled = false;

		/// <summary>
		/// Weight applied to the lookup.
		/// </summary>
		public int weight = 10;
        
		protected string _name = "";
		protected string _description = "";
		protected string _domainLookup = "";
        
        /// <summary>
        /// New lookups start disabled with weight 10.
        /// </summary>
        public SpamIp4rLookupData()
        {}

        /// <summary>
        /// Creates an Ip4rLookupData
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="domainLookup"></param>
        public SpamIp4rLookupData(string name, string description, string domainLookup)
        {
            this.name = name;
            this.description = description;
            this.domainLookup = domainLookup;
        }

        public int CompareTo(object obj)
        {
            // Sorts by name with culture-sensitive comparison; a null name here throws, and a
            // non-SpamIp4rLookupData object throws on the cast.
            return _name.CompareTo(((SpamIp4rLookupData)obj).name);
        }
	}
}
