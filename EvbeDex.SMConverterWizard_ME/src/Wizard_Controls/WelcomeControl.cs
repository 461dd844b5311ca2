/*
 * Static first page of the wizard: a title, an intro line and a step list over a background image
 * loaded from the control's embedded resources; it reads and writes no settings.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Summary description for WelcomeControl.
	/// </summary>
	public class WelcomeControl : BaseControl
	{
		private System.Windows.Forms.Label instructionLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public WelcomeControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The step list is set in code after InitializeComponent; the doubled line breaks
			// leave a blank line between steps inside the fixed-size label.
			this.instructionLabel.Text = "Set configuration data from your SmarterMail installation\r\n\r\n-  Choose which postoffices to convert\r\n\r\n-  Select primary domains for postoffices with multiple domains\r\n\r\n-  Commit the conversion";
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WelcomeControl));
			this.instructionLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// instructionLabel
			// 
			this.instructionLabel.BackColor = System.Drawing.Color.White;
			this.instructionLabel.Location = new System.Drawing.Point(176, 136);
			this.instructionLabel.Name = "instructionLabel";
			this.instructionLabel.Size = new System.Drawing.Size(392, 120);
			this.instructionLabel.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label1.Location = new System.Drawing.Point(176, 80);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(384, 37);
			this.label1.TabIndex = 1;
			this.label1.Text = "This wizard helps you convert your existing mail product to SmarterMail. With this" +
				" wizard you will:";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.White;
			this.label2.Font = new System.Drawing.Font("Tahoma", 14.25F);
			this.label2.Location = new System.Drawing.Point(224, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(264, 48);
			this.label2.TabIndex = 2;
			this.label2.Text = "Welcome to the SmarterMail Conversion Utility";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			// 
			// WelcomeControl
			// 
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.instructionLabel);
			this.Name = "WelcomeControl";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
