using System;
namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Used to paramaterize a command to change the state of users in the system
	/// </summary>
	[Serializable]
	public class GlobalUpdate
	{
		/// <summary>
		/// Field to update
		/// </summary>
		public GlobalUpdateFieldType field = GlobalUpdateFieldType.ImapPort;

		/// <summary>
		/// Integer value to use if the global update field accepts ints
		/// </summary>
		public int intValue = 0;

		/// <summary>
		/// String value to use if the global update field accepts strings
		/// </summary>
		public string strValue = "";

		/// <summary>
		/// Boolean value to use if the global update field accepts booleans
		/// </summary>
		public bool boolValue = false;

        /// <summary>
        /// Only the value member matching the field's type is meant to be read; the others keep
        /// their defaults.
        /// </summary>
        public GlobalUpdate()
        {}
	}
}
