/*
 * Shows the wizard page where the user picks the source mail server from an option list that holds
 * one radio node, checked when it is built. It adds no DoInit, DoValidate or DoDone of its own, so
 * it keeps BaseControl's defaults: validation passes and nothing is written to the shared
 * conversionInfo.
 */
using System;
using System.Windows.Forms;
using Xceed.SmartUI.Controls.OptionList;
using System.Drawing;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Control to choose the mail server from which you are converting.
	/// </summary>
	public class CompetitorSelectionControl : EvbeDex.SMConverterWizard_ME.Wizard_Controls.BaseControl
	{
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Built with the components container, so disposing that container in Dispose also
		/// disposes this list.
		/// </summary>
		private Xceed.SmartUI.Controls.OptionList.SmartOptionList smartOptionList1;
		private Xceed.SmartUI.Controls.OptionList.RadioButtonNode radioButtonNode1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public CompetitorSelectionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose, not from the finalizer.
			if( disposing )
			{
				if (components != null) 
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
            this.components = new System.ComponentModel.Container();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.smartOptionList1 = new Xceed.SmartUI.Controls.OptionList.SmartOptionList(this.components);
            this.radioButtonNode1 = new Xceed.SmartUI.Controls.OptionList.RadioButtonNode("MailMax 4.8 SE");
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.White;
            this.label5.Location = new System.Drawing.Point(232, 32);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(280, 16);
            this.label5.TabIndex = 15;
            this.label5.Text = "Choose the mail server from which you are converting.";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(176, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 16);
            this.label1.TabIndex = 14;
            this.label1.Text = "Convert From";
            // 
            // smartOptionList1
            // 
            this.smartOptionList1.Items.AddRange(new object[] {
                                                                  this.radioButtonNode1});
            this.smartOptionList1.Location = new System.Drawing.Point(176, 80);
            this.smartOptionList1.Name = "smartOptionList1";
            this.smartOptionList1.Size = new System.Drawing.Size(384, 176);
            this.smartOptionList1.TabIndex = 16;
            this.smartOptionList1.Text = "smartOptionList1";
            // 
            // radioButtonNode1
            // 
            this.radioButtonNode1.Checked = true;
            this.radioButtonNode1.Grouped = true;
            this.radioButtonNode1.Text = "MailMax 4.8 SE";
            // 
            // CompetitorSelectionControl
            // 
            this.Controls.Add(this.smartOptionList1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label1);
            this.Name = "CompetitorSelectionControl";
            this.ResumeLayout(false);

        }
		#endregion
	}
}
