using System;
using System.Runtime.Serialization;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Thrown when an add forward operation is attempted where the destination does not exist or is the same as the mailbox
	/// </summary>
	[Serializable]
	public class ForwardNotAllowedException : Exception, ISerializable
	{
		/// <summary>
		/// Gets the System/Domain admin-friendly error message.
		/// </summary>
		public override string Message
		{
			// The text is fixed, so the failed addresses reach the admin only through
			// failedAddresses.
			get { return "The forward is not allowed"; }
		}
        
        /// <summary>
		/// Failed recipients in a lower-case string array
		/// </summary>
		public string[] failedAddresses = new string[0];

		/// <summary>
		/// Creates an instance of ForwardNotAllowedException with the specified failed addresses
		/// </summary>
        /// <param name="failedAddresses"></param>
		public ForwardNotAllowedException(string[] failedAddresses) 
		{ 
			// The array is stored as given, not copied or lower-cased; only deserialization
			// lower-cases.
			this.failedAddresses = failedAddresses; 
		}

        public ForwardNotAllowedException()
        {}
		
		/// <summary>
		/// Rebuilds the array from the comma-joined string written by GetObjectData, trimming and
		/// lower-casing each entry. An empty stored string yields one empty entry, not an empty
		/// array, and an address containing a comma splits in two.
		/// </summary>
		protected ForwardNotAllowedException(SerializationInfo info, StreamingContext context)
		{
			string failed = info.GetString("failedAddresses");
			string[] recips = failed.Split(',');
			failedAddresses = new string[recips.Length];
			for(int i = 0; i < recips.Length; i++)
				failedAddresses[i] = recips[i].Trim().ToLower();
		}

		/// <summary>
		/// Joins the addresses with commas, e.g. {"a@x","b@y"} becomes "a@x,b@y"; an empty array
		/// writes "".
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			string failed = "";
			if(failedAddresses.Length > 0)
				failed = failedAddresses[0];
			for(int i = 1; i < failedAddresses.Length; i++)
				failed += "," + failedAddresses[i];
			info.AddValue("failedAddresses", failed);
		}
	}
}
