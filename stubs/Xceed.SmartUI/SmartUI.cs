// Stand-in for the third-party option list control library, which no registry serves: only the
// members the wizard calls (the licence key, an option list and its radio button nodes).
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Xceed.SmartUI
{
	/// <summary>
	/// Holds the licence key that the program sets at start.
	/// </summary>
	public class Licenser
	{
		public static string LicenseKey = "";
	}
}

namespace Xceed.SmartUI.Controls.OptionList
{
	/// <summary>
	/// A control holding option nodes.
	/// </summary>
	public class SmartOptionList : Control
	{
		public ArrayList Items = new ArrayList();

		public SmartOptionList(IContainer container)
		{
			container.Add(this);
		}
	}

	/// <summary>
	/// One option of a SmartOptionList.
	/// </summary>
	public class RadioButtonNode
	{
		public string Text;
		public bool Checked;
		public bool Grouped;

		public RadioButtonNode(string text)
		{
			this.Text = text;
		}
	}
}
