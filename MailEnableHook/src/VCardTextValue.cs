/*
 * Holds one raw text piece and unescapes it each time Text or ToString is read, while RawText
 * returns it unchanged.
 */
namespace MailEnableHook
{
	/// <summary>
	/// Summary description for VCardTextValue.
	/// </summary>
	public class VCardTextValue
	{
		string text = "";
		public string Text
		{
			get
			{
				return VCardParser.ParseEscapedText(text);
			}
		}
		public string RawText{get{return text;}}

		public VCardTextValue(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
