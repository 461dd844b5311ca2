using System;
using System.Collections;
using System.Windows.Forms;

using EvbeDex.SMConverterLib;

using MailEnableHook;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Domain selection control is used for the user to pick the primary domains on a post office basis
	/// </summary>
	public class DomainSelectionControl : EvbeDex.SMConverterWizard_ME.Wizard_Controls.BaseControl
	{
		private System.Windows.Forms.ListBox domainsBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox postOfficesBox;
		private System.Windows.Forms.Label instructionLabel;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set true on each DoDone and false only if the user answers No to the overwrite prompt.
		/// DoValidate returns it, so No keeps the wizard on this page.
		/// </summary>
		bool moveOn = true;

		public DomainSelectionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			instructionLabel.Text = "Some post offices have more than one domain. For those, one domain will be converted as a " +
				"SmarterMail domain. The remaining domains will be converted as aliases to that domain. For each post office below, the first domain has been selected as " +
				"the primary domain by default. To change the primary domain, select the post office containing the domain and " +
				"then select the domain you want to be primary.";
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
            this.domainsBox = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.postOfficesBox = new System.Windows.Forms.ListBox();
            this.instructionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // domainsBox
            // 
            this.domainsBox.Location = new System.Drawing.Point(384, 144);
            this.domainsBox.Name = "domainsBox";
            this.domainsBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.domainsBox.Size = new System.Drawing.Size(160, 108);
            this.domainsBox.TabIndex = 0;
            this.domainsBox.SelectedIndexChanged += new System.EventHandler(this.domainsBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(384, 128);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Select Primary Domain";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(184, 128);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 16);
            this.label2.TabIndex = 4;
            this.label2.Text = "Post Offices";
            // 
            // postOfficesBox
            // 
            this.postOfficesBox.Location = new System.Drawing.Point(184, 144);
            this.postOfficesBox.Name = "postOfficesBox";
            this.postOfficesBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.postOfficesBox.Size = new System.Drawing.Size(160, 108);
            this.postOfficesBox.TabIndex = 3;
            this.postOfficesBox.SelectedIndexChanged += new System.EventHandler(this.postOfficesBox_SelectedIndexChanged);
            // 
            // instructionLabel
            // 
            this.instructionLabel.BackColor = System.Drawing.Color.White;
            this.instructionLabel.Location = new System.Drawing.Point(184, 16);
            this.instructionLabel.Name = "instructionLabel";
            this.instructionLabel.Size = new System.Drawing.Size(384, 88);
            this.instructionLabel.TabIndex = 5;
            // 
            // DomainSelectionControl
            // 
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.postOfficesBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.domainsBox);
            this.Name = "DomainSelectionControl";
            this.ResumeLayout(false);

        }
        #endregion

        public override void DoInit()
		{
			try
			{
                // Both boxes are cleared so that coming back to this page does not list entries
                // twice.
                postOfficesBox.Items.Clear();
                domainsBox.Items.Clear();
					
				//Sort the list
                Array.Sort(conversionInfo.postOffices);

				//put each post office name / path in the list
				foreach(PostOffice po in  conversionInfo.postOffices)
				{
					// Post offices with one domain are not listed, so their PrimaryDomainIndex is
					// never changed here.
					if(po.Domains.Length > 1)	//Only post offices with more than one domain need a primary domain chosen
                        postOfficesBox.Items.Add(po);
				}
			}
			catch(Exception e)
			{
				// Errors are shown, but the page stays open.
				MessageBox.Show(e.Message,"Error", MessageBoxButtons.OK);
			}
		}

		public override void DoDone()
		{
            // Used as a set of domain names, so a domain in several post offices is counted once.
            // Names are trimmed and lower-cased, so " Example.COM " becomes "example.com".
            Hashtable localDomains = new Hashtable();
            ArrayList matches = new ArrayList();
            moveOn = true;
            try
            {              
                //All selected domains are converted.. Accumulate a list of them.
                foreach (PostOffice po in conversionInfo.postOffices)
                {                    
                    foreach (Domain domain in po.Domains)
                    {
                        string domainName = domain.name.Trim().ToLower();
                        if (!localDomains.Contains(domainName))
                        {
                            localDomains.Add(domainName, "");
                        }
                    }                    
                }

                //Get a list of the domains on the server
                {
                    // Names from the domain list are compared as they are, so a match needs them
                    // already lower case with no spaces.
                    string[] existingDomains = Utility.GetDomainsFromDomainList(conversionInfo.smarterMailSettings.domainListXmlPath);

                    //Check to see if any of the domains on the server match the domains in a post office that was selected.
                    foreach (string domain in existingDomains)
                    {
                        if (localDomains.Contains(domain))
                        {
                            matches.Add(domain);
                        }
                    }

                    //If any match, ask the user if they are sure they want to overwrite the domains.
                    if (matches.Count > 0)
                    { 
                        moveOn = ConfirmOverwriteDomains(matches);
                    }
                }
            }
            catch
            {
                //If something goes wrong with the "already converted" domains detector, we just move on.
                moveOn = true;
            }
		}

        /// <summary>
        /// Method asks the user if they are sure they want to overwrite the list of domains passed in as an argument.
        /// </summary>
        /// <param name="domainMatchList">ArrayList of domains that are in the domainList.xml file.</param>
        /// <returns></returns>
        private bool ConfirmOverwriteDomains(ArrayList domainMatchList)
        {
            //Sort the list, craft the message.
            domainMatchList.Sort();
            string message = "";
            // Under 20 matches, each domain is listed. At 20 or more, only the count is shown, so
            // 25 matches gives "25 of the domains...", which keeps the dialog a usable size.
            if (domainMatchList.Count < 20)
            {
                message = "The domains listed below are already in the domainList.xml file and will be overwritten during the conversion.\r\n Are you sure you wish to overwrite these domains?\r\n\r\n";
                foreach (string dom in domainMatchList)
                {
                    message = message + dom + "\r\n";
                }
            }
            else
            {
                message = string.Format("{0} of the domains you selected are already in the domainList.xml file and will be overwritten during the conversion.\r\n Are you sure you wish to overwrite these domains?", domainMatchList.Count);
            }

            //Display the message. Return the result.
            DialogResult result = MessageBox.Show(message, "Overwrite Domains?", MessageBoxButtons.YesNo);
            // Only Yes returns true. No makes DoValidate hold the wizard on this page.
            return (result == DialogResult.Yes);
        }

		public override bool DoValidate()
		{
			return moveOn;
		}

		private void selectAllButton_Click(object sender, System.EventArgs e)
		{
			for(int i = 0; i < domainsBox.Items.Count; i ++)
			{
				domainsBox.SelectedIndex = i;
			}
		}

        private void domainsBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // In multi-select mode SelectedItem and SelectedIndex give the lowest selected entry.
            // With several domains selected, the first one becomes primary, and with none selected
            // the index is -1.
            PostOffice po = (PostOffice)postOfficesBox.SelectedItem;
            if (po == null)
                return;
            po.PrimaryDomainIndex = domainsBox.SelectedIndex;
        }

        private void postOfficesBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            PostOffice po = (PostOffice)postOfficesBox.SelectedItem;            
            domainsBox.Items.Clear();
            if (po == null)
                return;
            foreach (Domain d in po.Domains)
            {
                domainsBox.Items.Add(d);
            }
            // Restores the stored primary choice. This assignment raises
            // domainsBox_SelectedIndexChanged, which writes the same index back.
            domainsBox.SelectedIndex = po.PrimaryDomainIndex;
        }
	}
}
