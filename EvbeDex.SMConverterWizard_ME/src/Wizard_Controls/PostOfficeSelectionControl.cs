using System;
using System.Collections;
using System.Windows.Forms;

using MailEnableHook;
using EvbeDex.SMConverterLib;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Post office selection control is where the user is able to choose which post offices to convert
	/// </summary>
	public class PostOfficeSelectionControl : EvbeDex.SMConverterWizard_ME.Wizard_Controls.BaseControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button selectAllButton;
		private System.Windows.Forms.ListBox postOfficesBox;
		private System.ComponentModel.Container components = null;

		public PostOfficeSelectionControl()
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
            this.label1 = new System.Windows.Forms.Label();
            this.selectAllButton = new System.Windows.Forms.Button();
            this.postOfficesBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(184, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "Post Offices";
            // 
            // selectAllButton
            // 
            this.selectAllButton.Location = new System.Drawing.Point(488, 24);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.TabIndex = 4;
            this.selectAllButton.Text = "Select All";
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // postOfficesBox
            // 
            this.postOfficesBox.Location = new System.Drawing.Point(184, 48);
            this.postOfficesBox.Name = "postOfficesBox";
            this.postOfficesBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.postOfficesBox.Size = new System.Drawing.Size(376, 199);
            this.postOfficesBox.TabIndex = 3;
            // 
            // PostOfficeSelectionControl
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.selectAllButton);
            this.Controls.Add(this.postOfficesBox);
            this.Name = "PostOfficeSelectionControl";
            this.ResumeLayout(false);

        }
        #endregion

        public override void DoInit()
		{
			try
            {
                // Cleared so that coming back to this page does not list entries twice.
                postOfficesBox.Items.Clear();

                // PostOffice must be comparable for the sort below, or Array.Sort throws.
                PostOffice[] postOffices = PostOffice.GetAll();
					
				//Sort the list
                Array.Sort(postOffices);

				//put each post office name / path in the list
				foreach(PostOffice po in postOffices)
				{
                    postOfficesBox.Items.Add(po); 
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message,"Error", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Replaces the shared selection with the highlighted post offices in list order. With
		/// nothing selected it stores an empty array, and DoValidate is not overridden, so the
		/// wizard still moves on.
		/// </summary>
		public override void DoDone()
		{
            ArrayList selectedPostOffices = new ArrayList();

			//Remember which post offices were selected.
			foreach(int i in postOfficesBox.SelectedIndices)
			{
                selectedPostOffices.Add((PostOffice)postOfficesBox.Items[i]);
			}

            conversionInfo.postOffices = (PostOffice[])selectedPostOffices.ToArray(typeof(PostOffice));

		}

		private void selectAllButton_Click(object sender, System.EventArgs e)
		{
			for(int i = 0; i < postOfficesBox.Items.Count; i ++)
			{
				// In multi-select mode each assignment adds the item to the selection instead of
				// replacing it, so the loop ends with every item selected.
				postOfficesBox.SelectedIndex = i;
			}
		}
	}
}
