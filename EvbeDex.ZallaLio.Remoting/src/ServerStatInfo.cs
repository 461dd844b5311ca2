/*
 * Holds one snapshot of per-protocol thread counts, spooled messages and deliveries, each exposed
 * as a property over a protected field that starts at zero. ServerStatInfoGroup reuses this shape
 * for current figures and several averaged periods.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for Server Statistics information
	/// </summary>
	[Serializable]
	public class ServerStatInfo
	{
		#region Properties

		public int SmtpThreadCount
		{
			get
			{
				return _SmtpThreadCount;
			}
			set
			{
				_SmtpThreadCount = value;
			}
		}

		public int ImapThreadCount
		{
			get
			{
				return _ImapThreadCount;
			}
			set
			{
				_ImapThreadCount = value;
			}
		}


		public int PopThreadCount
		{
			get
			{
				return _PopThreadCount;
			}
			set
			{
				_PopThreadCount = value;
			}
		}

		public int RelayThreadCount
		{
			get
			{
				return _RelayThreadCount;
			}
			set
			{
				_RelayThreadCount = value;
			}
		}

		public int SpoolMessageCount
		{
			get
			{
				return _SpoolMessageCount;
			}
			set
			{
				_SpoolMessageCount = value;
			}
		}

		/// <summary>
		/// Unlike the int counts, this is an unsigned 64-bit value, so it cannot go negative and
		/// reaches 2^64-1.
		/// </summary>
		public ulong DeliveryCount
		{
			get
			{
				return _DeliveryCount;
			}
			set
			{
				_DeliveryCount = value;
			}
		}

		#endregion

		protected int _SmtpThreadCount = 0;
		protected int _ImapThreadCount = 0;
		protected int _PopThreadCount = 0;
		protected int _RelayThreadCount = 0;
		protected int _SpoolMessageCount = 0;
		protected ulong _DeliveryCount = 0;
	}
}
