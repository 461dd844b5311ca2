using System;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	/// <summary>
	/// Receives a message one line at a time, without its line ending.
	/// </summary>
	public delegate void MessageLineFeederDelegate( ref string line );

	/// <summary>
	/// Receives a message's raw bytes one piece at a time.
	/// </summary>
	public delegate void MessageByteFeederDelegate( byte[] bytes );
}
