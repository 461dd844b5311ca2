using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for IP Address Access information
	/// </summary>
	/// <example>
	/// <code>
	/// using EvbeDex.SmarterMail.Remoting;
	///
	/// RemoteServerAPI srvApi = new RemoteServerAPI();
	/// if(srvApi.Authenticate("adminname", "adminpassword") == (int)srvApi.Status.Ok)
	/// {
	///		string[] domains = srvApi.GetDomainList();
	///		foreach(string d in domains)
	/// 	{
	/// 		IPAccessData[] ipAccessList = srvApi.GetIPAccessList(d);
	///			Console.WriteLine("All entries for " + d);
	///			int count = 0;
	///			foreach(IPAccessData ipAccess in ipAccessList)
	///			{
	///				Console.WriteLine("\t" + count + " => " + ipAccess.address);
	///				count++;
	///			}
	/// 		Console.WriteLine();
	/// 	}
	///
	///		// Always remember to close the session
	///		srvApi.Close();
	/// }
	/// </code>
	/// </example>
	[Serializable]
	public class IPAccessData
	{
		#region Properties

		/// <summary>
		/// The IP or IP range
		/// </summary>
		public string address
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
			}
		}

		/// <summary>
		/// The type of allowance/restriction for the address
		/// </summary>
		public IPAccessDataType type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		#endregion

		/// <summary>
		/// Without an explicit type, an entry defaults to BlackList, so it denies the address.
		/// </summary>
		protected string _address = "";
		protected IPAccessDataType _type = IPAccessDataType.BlackList;

		#region Initialization

		/// <summary>
		/// Stores both values as given; the address is not checked or parsed.
		/// </summary>
		public IPAccessData(string Address, IPAccessDataType Type)
		{
			_address = Address;
			_type = Type;
		}

		/// <summary>
		/// To ensure it is serializable which is needed for Remoting
		/// </summary>
		public IPAccessData()
		{
		}

		#endregion

		#region Overridden Methods

		/// <summary>
		/// Returns the proper string representation of the IP Address Setting
		/// </summary>
		/// <returns>Proper string formatted for the IP setting</returns>
		public override string ToString()
		{
			// Any value other than BlackList prints as allow, including types added later.
			if (type == IPAccessDataType.BlackList)
				return address + " (deny)";
			else
				return address + " (allow)";
		}

		#endregion
	}
}
