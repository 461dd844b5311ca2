using System.Windows.Forms;

using EvbeDex.SMConverterLib;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Confirmation Control. This control simply confirms that the server from which we are converting
	/// is turned off.
	/// </summary>
	public class ConfirmationControl : EvbeDex.SMConverterWizard_ME.Wizard_Controls.BaseControl
	{
		private System.Windows.Forms.Label confirmationLabel;
		private System.ComponentModel.Container components = null;

		public ConfirmationControl()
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
            this.confirmationLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // confirmationLabel
            // 
            this.confirmationLabel.BackColor = System.Drawing.Color.White;
            this.confirmationLabel.Location = new System.Drawing.Point(176, 96);
            this.confirmationLabel.Name = "confirmationLabel";
            this.confirmationLabel.Size = new System.Drawing.Size(384, 56);
            this.confirmationLabel.TabIndex = 0;
            this.confirmationLabel.Text = "Before continuing, please verify that the mail server from which you are converting is turned off.\r\n\r\nClick the \"Do Conversion\" button to begin the conversion.";
            // 
            // ConfirmationControl
            // 
            this.Controls.Add(this.confirmationLabel);
            this.Name = "ConfirmationControl";
            this.ResumeLayout(false);

        }
		#endregion		

		/// <summary>
		/// Nothing is stored when leaving this page. The label is only a reminder, and the
		/// inherited DoValidate lets the user continue without any check.
		/// </summary>
		public override void DoDone()
		{
		}
	}
}
