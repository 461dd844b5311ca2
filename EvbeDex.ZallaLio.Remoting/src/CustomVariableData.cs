using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for Custom Variables
	/// </summary>
	[Serializable]
	public class CustomVariableData
	{
		/// <summary>
		/// Variable's name
		/// </summary>
		public string name = "";

		/// <summary>
		/// Variable's value
		/// </summary>
		public string val = "";

		/// <summary>
		/// Parameterless constructor, so the type can be built without arguments; both fields stay
		/// as empty strings.
		/// </summary>
		public CustomVariableData()
		{
		}

		/// <summary>
		/// Constructor for the CustomVariable data struct
		/// </summary>
		/// <param name="name">Variable's name</param>
		/// <param name="val">Variable's value</param>
		public CustomVariableData(string name, string val)
		{
			this.name = name;
			this.val = val;
		}
	}
}
