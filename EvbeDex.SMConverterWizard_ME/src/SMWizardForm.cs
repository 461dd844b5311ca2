/*
 * Hosts the conversion wizard. One page control per ConversionPage value is created once and
 * reused, and UpdateControl swaps the chosen control into the panel after resetting the buttons.
 * Next makes the current page finish and validate before it moves forward, and Back steps to a
 * fixed predecessor. The state shared across pages is the static BaseControl.conversionInfo, which
 * StartWizard replaces on every start and restart. The constructor disables Next when MailEnable
 * is missing, its config files are not tab delimited, or its passwords are encrypted.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using EvbeDex.SMConverterWizard_ME.Wizard_Controls; 

namespace EvbeDex.SMConverterWizard_ME
{
	public class SMWizardForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button exitButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Panel wizardPanel;
		private System.Windows.Forms.Button restartButton; 
		
		//current page we are on
		private ConversionPage currentPage = ConversionPage.Welcome; 
		/// <summary>
		/// Stays null until the first UpdateControl; nextButton_Click checks for that.
		/// </summary>
		private BaseControl currentWizardControl = null; 
		/// <summary>
		/// Sized from the enum's names, so each page value owns one slot. A new page value needs a
		/// control assigned in the constructor, or UpdateControl fails at DoInit on a null slot.
		/// </summary>
		private BaseControl[] wizardControls = new BaseControl[Enum.GetNames(typeof(ConversionPage)).Length];

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// The license page is shown only on the first start; a restart goes straight to Welcome.
        /// </summary>
        private bool doLicenseAgreement = true;
		public SMWizardForm()
		{
			InitializeComponent();

            //setup control classes
			wizardControls[(int)ConversionPage.LicenseAgreement] = new LicenseAgreementControl();
			wizardControls[(int)ConversionPage.Welcome] = new WelcomeControl();
			wizardControls[(int)ConversionPage.CompetitorSettings] = new CompetitorSettingsControl();
			wizardControls[(int)ConversionPage.SmarterMailSettings] = new SmarterMailSettingsControl();
			wizardControls[(int)ConversionPage.PostOfficeSelection] = new PostOfficeSelectionControl();
			wizardControls[(int)ConversionPage.DomainSelection] = new DomainSelectionControl();
			wizardControls[(int)ConversionPage.Confirmation] = new ConfirmationControl();
			wizardControls[(int)ConversionPage.Conversion] = new ConversionControl();

			//start wizard
			StartWizard();
            // These checks run after StartWizard has shown the first page. Only the first failing
            // check is reported. Because Back and Start Over are already disabled on that page,
            // disabling Next leaves only Cancel usable.
            if (!MailEnableHook.Config.IsInstalled)
            {
                MessageBox.Show("Sorry, the converter cannot find a MailEnable install on this machine.  The conversion cannot continue.", "MailEnable Not Found", MessageBoxButtons.OK);
                this.nextButton.Enabled = false;
            }
            else if (!MailEnableHook.Config.IsTabDelimited)
            {

                MessageBox.Show("Sorry, the MailEnable config files are not tab delimited. This converter requires them to be tab delimited.  The conversion cannot continue.", "Format Not Supported", MessageBoxButtons.OK);
                this.nextButton.Enabled = false;
            }
            else if (MailEnableHook.Config.IsEncrypted)
            {
                MessageBox.Show("Please turn off MailEnable's password encryption before running this converter.\r\n\r\nTo unencrypt all passwords do the following:\r\n  1. Open the MailEnable configuration utility\r\n  2. Right click on \"Messaging Manager\" and choose properties\r\n  3. Click on the security tab\r\n  4. Click the \"Unencrypt passwords...\" button", "Passwords Encrypted", MessageBoxButtons.OK);
                this.nextButton.Enabled = false;
            }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SMWizardForm));
            this.wizardPanel = new System.Windows.Forms.Panel();
            this.exitButton = new System.Windows.Forms.Button();
            this.backButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.restartButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // wizardPanel
            // 
            this.wizardPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("wizardPanel.BackgroundImage")));
            this.wizardPanel.Location = new System.Drawing.Point(0, 0);
            this.wizardPanel.Name = "wizardPanel";
            this.wizardPanel.Size = new System.Drawing.Size(584, 272);
            this.wizardPanel.TabIndex = 0;
            // 
            // exitButton
            // 
            this.exitButton.Location = new System.Drawing.Point(480, 280);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(88, 24);
            this.exitButton.TabIndex = 9;
            this.exitButton.Text = "Cancel";
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // backButton
            // 
            this.backButton.Location = new System.Drawing.Point(248, 280);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(88, 24);
            this.backButton.TabIndex = 8;
            this.backButton.Text = "< Back";
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Location = new System.Drawing.Point(336, 280);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(88, 24);
            this.nextButton.TabIndex = 7;
            this.nextButton.Text = "Next >";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // restartButton
            // 
            this.restartButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.restartButton.Location = new System.Drawing.Point(8, 280);
            this.restartButton.Name = "restartButton";
            this.restartButton.Size = new System.Drawing.Size(88, 24);
            this.restartButton.TabIndex = 6;
            this.restartButton.Text = "Start Over";
            this.restartButton.Click += new System.EventHandler(this.restartButton_Click);
            // 
            // SMWizardForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(584, 310);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.restartButton);
            this.Controls.Add(this.wizardPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(592, 344);
            this.MinimumSize = new System.Drawing.Size(592, 344);
            this.Name = "SMWizardForm";
            this.Text = "SmarterMail Conversion Wizard";
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{ 
            // Set before Application.Run, so it is in place before the form builds its controls.
            Xceed.SmartUI.Licenser.LicenseKey = "XCEED-LICENSE-KEY";
			Application.Run(new SMWizardForm());
		}

		/// <summary>
		/// Starts the wizard and resets its values.
		/// </summary>
		private void StartWizard()
		{
			//reset 
			BaseControl.conversionInfo = new ConversionInfo(); 

			// The page controls are kept between runs; only the choices held in conversionInfo are
			// reset here.
			if (doLicenseAgreement)
			{
				this.UpdateControl(ConversionPage.LicenseAgreement);
				this.doLicenseAgreement = false; 
			}
			else
			{
				this.UpdateControl(ConversionPage.Welcome);
			}
		}

		/// <summary>
		/// Updates the wizards config and ui
		/// </summary>
		/// <param name="conversionPage">Page we want to transition to</param>
		private void UpdateControl(ConversionPage conversionPage)
		{

			int index = (int)conversionPage; 

			// Stored first because the Back and Next handlers choose the next page from
			// currentPage.
			currentPage = conversionPage;

			//reset buttons
			this.SetButtonDefaults();

			//change button text and defaults if necessary
			switch (conversionPage)
			{
				case ConversionPage.LicenseAgreement: 
				{
					this.backButton.Enabled = this.restartButton.Enabled = false; 
					break;
				}
				case ConversionPage.Welcome:
					//back button and start over buttons should be disabled on first page
					this.backButton.Enabled = this.restartButton.Enabled = false; 
					break;
                case ConversionPage.Confirmation:
                    this.nextButton.Text = "Do Conversion";
                    break;
				case ConversionPage.Conversion:
					//don't show next on last page
					this.nextButton.Visible = false; 
					break;
			}

			//make sure we get the right instance 
			currentWizardControl = wizardControls[index]; 
			
			// The new control is initialised through DoInit before it is added, so it appears with
			// its values already set.
			this.wizardPanel.Controls.Clear(); 
			currentWizardControl.DoInit(); 
			this.wizardPanel.Controls.Add(currentWizardControl); 
			
		}

		
		/// <summary>
		/// The chained assignment sets the enabled or visible state of all five button properties
		/// to true.
		/// </summary>
		private void SetButtonDefaults()
		{
			//reset button text
			backButton.Text = "< Back";
			nextButton.Text = "Next >";
			exitButton.Text = "Cancel"; 

			//reset button enabled state
			this.restartButton.Enabled = this.nextButton.Visible = this.nextButton.Enabled
				= this.backButton.Enabled = this.exitButton.Enabled = true; 
		}

		private void exitButton_Click(object sender, System.EventArgs e)
		{
			this.Close(); 
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
            // CompetitorSettings is never reached, because Next goes from Welcome straight to
            // SmarterMailSettings and Back from SmarterMailSettings returns to Welcome. Back is
            // disabled on LicenseAgreement and Welcome, so those cases are effectively idle.
            switch (currentPage)
            {
                case ConversionPage.LicenseAgreement:
                    return;
                case ConversionPage.Welcome:
                    UpdateControl(ConversionPage.Welcome);
                    break;
                case ConversionPage.CompetitorSettings:
                    return;
                case ConversionPage.SmarterMailSettings:
                    UpdateControl(ConversionPage.Welcome);
                    break;
                case ConversionPage.PostOfficeSelection:
                    UpdateControl(ConversionPage.SmarterMailSettings);
                    break;
                case ConversionPage.DomainSelection:
                    UpdateControl(ConversionPage.PostOfficeSelection);
                    break;
                case ConversionPage.Confirmation:
                    UpdateControl(ConversionPage.DomainSelection);
                    break; 
                case ConversionPage.Conversion:
                    UpdateControl(ConversionPage.Confirmation); 
                    break;
            }

		}

		private void nextButton_Click(object sender, System.EventArgs e)
		{
			//make sure the options on the current page we are on are valid
			if (currentWizardControl != null)
			{
				// DoDone runs before DoValidate, so the page's values are stored even when
				// validation fails and the user stays on the page.
				currentWizardControl.DoDone(); 

				//don't go to next page it not valid
				if (currentWizardControl.DoValidate() == false)
					return; 
			}

            // Forward order: LicenseAgreement, Welcome, SmarterMailSettings, PostOfficeSelection,
            // DomainSelection, Confirmation, Conversion. Next is hidden on Conversion, so its case
            // only redisplays that page.
            switch (currentPage)
            {
                case ConversionPage.LicenseAgreement:
                    UpdateControl(ConversionPage.Welcome);
                    break;
                case ConversionPage.Welcome:
                    UpdateControl(ConversionPage.SmarterMailSettings);
                    break;
                case ConversionPage.CompetitorSettings:
                    return;
                case ConversionPage.SmarterMailSettings:
                    UpdateControl(ConversionPage.PostOfficeSelection);
                    break;
                case ConversionPage.PostOfficeSelection:
                    UpdateControl(ConversionPage.DomainSelection);
                    break;
                case ConversionPage.DomainSelection:
                    UpdateControl(ConversionPage.Confirmation);
                    break; 
                case ConversionPage.Confirmation:
                    UpdateControl(ConversionPage.Conversion);
                    break; 
                case ConversionPage.Conversion:
                    UpdateControl(ConversionPage.Conversion);
                    break; 
            }

		}

		private void restartButton_Click(object sender, System.EventArgs e)
		{
			// Start Over is disabled on the license page, so a restart always lands on Welcome
			// with fresh conversionInfo.
			StartWizard(); 
		}

	}
}
