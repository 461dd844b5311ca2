using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Describes a global update field.
	/// </summary>
	[Serializable]
	public class GlobalUpdateField
	{
		/// <summary>
		/// Name of the global update field.
		/// </summary>
		public string name = "";

		/// <summary>
		/// Description of the global update field.
		/// </summary>
		public string description = "";

		/// <summary>
		/// Type of global update field, can be string, int, password or bool.
		/// </summary>
		public string type = "";

		/// <summary>
		/// The default value of the global update field, not used for passwords.
		/// </summary>
		public string defaultValue = "";

        /// <summary>
        /// The type is free text; nothing here limits it to string, int, password or bool.
        /// </summary>
        public GlobalUpdateField()
        {}
	}
}
