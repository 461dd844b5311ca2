using System.Windows.Forms;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// This page adds no controls or overrides. It shows only the base background and uses the base
	/// DoInit, DoValidate and DoDone, so it never blocks the wizard.
	/// </summary>
	public class CompetitorSettingsControl : EvbeDex.SMConverterWizard_ME.Wizard_Controls.BaseControl
	{
        private System.ComponentModel.Container components = null;

		public CompetitorSettingsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            // 
            // CompetitorSettingsControl
            // 
            this.Name = "CompetitorSettingsControl";

        }
		#endregion
	}
}
