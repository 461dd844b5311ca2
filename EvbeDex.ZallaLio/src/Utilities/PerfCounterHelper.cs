using System;
using System.Collections;
using System.Diagnostics;

namespace EvbeDex.ZallaLio.Utilities
{
	/// <summary>
	/// Raises and lowers the mail server's performance counters. A counter that the machine does
	/// not have (its category is made by the server's installer) is skipped.
	/// </summary>
	public class PerfCounterHelper
	{
		public const string CategoryName = "Mail Server";
		private static Hashtable counters = new Hashtable();

		public static void IncrementCounter( string counterName )
		{
			PerformanceCounter counter = GetCounter( counterName );
			if ( counter != null )
				counter.Increment();
		}

		public static void DecrementCounter( string counterName )
		{
			PerformanceCounter counter = GetCounter( counterName );
			if ( counter != null )
				counter.Decrement();
		}

		/// <summary>
		/// Opens each counter once; a missing one is remembered as null.
		/// </summary>
		private static PerformanceCounter GetCounter( string counterName )
		{
			lock ( counters.SyncRoot )
			{
				if ( !counters.ContainsKey( counterName ) )
				{
					PerformanceCounter counter = null;
					try
					{
						if ( PerformanceCounterCategory.Exists( CategoryName ) && PerformanceCounterCategory.CounterExists( counterName, CategoryName ) )
							counter = new PerformanceCounter( CategoryName, counterName, false );
					}
					catch
					{
					}
					counters[counterName] = counter;
				}
				return (PerformanceCounter)counters[counterName];
			}
		}
	}
}
