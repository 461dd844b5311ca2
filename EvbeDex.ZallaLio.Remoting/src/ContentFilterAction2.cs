using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Contains the relevant data for a content filter action.
	/// </summary>
	[Serializable]
	public class ContentFilterAction2
	{
        public ContentFilterAction2(string type, string argument)
        {
            // The type name is parsed ignoring case, so "none" works. An unknown name throws,
            // which also stops construction of any object whose field initializer passes a bad
            // name.
            this.type = GetContentFilterActionType(type);
            this.argument = argument;
        }

        /// <summary>
		/// The action content filter type.
		/// </summary>
		public ContentFilterActionType type = ContentFilterActionType.None;

		/// <summary>
		/// String representing the argument for the specified type, for example, an email if the action type were Forward.
		/// </summary>
		public string argument = "";

        public static ContentFilterActionType GetContentFilterActionType(string typeStr)
        {
            // A number given as text also parses, even with no matching named member.
            return (ContentFilterActionType)Enum.Parse(typeof(ContentFilterActionType), typeStr, true);
        }
	}
}
