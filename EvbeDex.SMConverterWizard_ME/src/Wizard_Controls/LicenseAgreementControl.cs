/*
 * Shows the license text taken from the shared conversionInfo and keeps the user from leaving the
 * page until "I Agree" is checked. "I Disagree" starts checked, and the two radio buttons share
 * this control as parent, so picking one clears the other.
 */
using System.Windows.Forms;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Control to display the license agreement.
	/// </summary>
	public class LicenseAgreementControl : EvbeDex.SMConverterWizard_ME.Wizard_Controls.BaseControl
	{
		private System.Windows.Forms.TextBox licenseAgreementBox;
		private System.Windows.Forms.RadioButton agreeRadio;
		private System.Windows.Forms.RadioButton disagreeRadio;
		private System.ComponentModel.Container components = null;

		public LicenseAgreementControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Read only once, at construction, so LicenseAgreementText must already be set before
			// this control is created.
			licenseAgreementBox.Text = conversionInfo.LicenseAgreementText;
			// Clears the selection so the text does not show as highlighted.
			licenseAgreementBox.SelectionLength = 0;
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
            this.licenseAgreementBox = new System.Windows.Forms.TextBox();
            this.agreeRadio = new System.Windows.Forms.RadioButton();
            this.disagreeRadio = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // licenseAgreementBox
            // 
            this.licenseAgreementBox.Location = new System.Drawing.Point(176, 16);
            this.licenseAgreementBox.Multiline = true;
            this.licenseAgreementBox.Name = "licenseAgreementBox";
            this.licenseAgreementBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.licenseAgreementBox.Size = new System.Drawing.Size(392, 216);
            this.licenseAgreementBox.TabIndex = 0;
            this.licenseAgreementBox.Text = "";
            // 
            // agreeRadio
            // 
            this.agreeRadio.BackColor = System.Drawing.Color.White;
            this.agreeRadio.Location = new System.Drawing.Point(360, 240);
            this.agreeRadio.Name = "agreeRadio";
            this.agreeRadio.Size = new System.Drawing.Size(80, 24);
            this.agreeRadio.TabIndex = 1;
            this.agreeRadio.Text = "I Agree";
            // 
            // disagreeRadio
            // 
            this.disagreeRadio.BackColor = System.Drawing.Color.White;
            this.disagreeRadio.Checked = true;
            this.disagreeRadio.Location = new System.Drawing.Point(272, 240);
            this.disagreeRadio.Name = "disagreeRadio";
            this.disagreeRadio.Size = new System.Drawing.Size(80, 24);
            this.disagreeRadio.TabIndex = 2;
            this.disagreeRadio.TabStop = true;
            this.disagreeRadio.Text = "I Disagree";
            // 
            // LicenseAgreementControl
            // 
            this.Controls.Add(this.disagreeRadio);
            this.Controls.Add(this.agreeRadio);
            this.Controls.Add(this.licenseAgreementBox);
            this.Name = "LicenseAgreementControl";
            this.ResumeLayout(false);

        }
        #endregion

        public override bool DoValidate()
		{
			// Only agreeRadio is checked; a user who never touches the buttons still has "I
			// Disagree" selected and is stopped here.
			if(!agreeRadio.Checked)
			{
				MessageBox.Show("You must agree to the license agreement before continuing.", "Agreement Required", MessageBoxButtons.OK);
				// False is this page's signal that it may not be left yet.
				return false;
			}
			return true;
		}
	}
}
