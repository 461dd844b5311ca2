using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Data holder for skin settings
	/// </summary>
	[Serializable]
	public class SkinSettingsData
	{
		/// <summary>
		/// Same defaults as the matching fields in GlobalMailSettingsData.
		/// </summary>
		public string defaultSkin = "Default";
		public bool allowSkinSettingForDomains = false;
	}
}
