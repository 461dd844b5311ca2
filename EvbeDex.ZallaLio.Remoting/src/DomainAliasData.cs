using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for Domain Aliases
	/// </summary>
	[Serializable]
	public class DomainAliasData
	{
		/// <summary>
		/// Protected fields behind public properties, so derived types can reach the values without
		/// the property code.
		/// </summary>
		protected string name = "";
		protected string domainName = "";

		/// <summary>
		/// Name of the Domain Alias
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Name of the domain this alias refers to
		/// </summary>
		public string DomainName
		{
			get
			{
				return domainName;
			}
			set
			{
				domainName = value;
			}
		}

		/// <summary>
		/// Parameterless constructor leaves both names as empty strings.
		/// </summary>
		public DomainAliasData()
		{
		}

		public DomainAliasData(string name, string domainName)
		{
			this.name = name;
			this.domainName = domainName;
		}
	}
}
