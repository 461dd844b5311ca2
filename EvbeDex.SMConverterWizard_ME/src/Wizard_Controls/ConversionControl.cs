using System;
using System.Windows.Forms;

using EvbeDex.SMConverterLib;
using MailEnableHook;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Control to hand the processing between the converter and UI while doing the conversion.
	/// </summary>
	public class ConversionControl : EvbeDex.SMConverterWizard_ME.Wizard_Controls.BaseControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ProgressBar conversionProgressBar;
		private System.Windows.Forms.TextBox logBox;
		private System.Windows.Forms.Label currentDomainLabel;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The progress maximum is taken from the first status update of each conversion; later
		/// totalCount values are ignored.
		/// </summary>
		bool maxSet = false;

		public ConversionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			conversionProgressBar.Value = 0;		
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
            this.logBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.conversionProgressBar = new System.Windows.Forms.ProgressBar();
            this.currentDomainLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // logBox
            // 
            this.logBox.Location = new System.Drawing.Point(176, 96);
            this.logBox.Multiline = true;
            this.logBox.Name = "logBox";
            this.logBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.logBox.Size = new System.Drawing.Size(392, 160);
            this.logBox.TabIndex = 0;
            this.logBox.Text = "";
            this.logBox.WordWrap = false;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(176, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Progress:";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(176, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Log";
            // 
            // conversionProgressBar
            // 
            this.conversionProgressBar.Location = new System.Drawing.Point(232, 40);
            this.conversionProgressBar.Name = "conversionProgressBar";
            this.conversionProgressBar.Size = new System.Drawing.Size(336, 23);
            this.conversionProgressBar.TabIndex = 0;
            // 
            // currentDomainLabel
            // 
            this.currentDomainLabel.BackColor = System.Drawing.Color.White;
            this.currentDomainLabel.Location = new System.Drawing.Point(176, 16);
            this.currentDomainLabel.Name = "currentDomainLabel";
            this.currentDomainLabel.Size = new System.Drawing.Size(392, 16);
            this.currentDomainLabel.TabIndex = 3;
            this.currentDomainLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ConversionControl
            // 
            this.Controls.Add(this.currentDomainLabel);
            this.Controls.Add(this.conversionProgressBar);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.logBox);
            this.Name = "ConversionControl";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The handlers are attached before DoConversion is called, so status and error events
        /// raised during the run reach this page. Each call builds a new converter and replaces
        /// conversionInfo.meConverter.
        /// </summary>
        public override void DoInit()
		{
            maxSet = false;
            //Instantiate the converter and set up events
            conversionInfo.meConverter = new MailEnableConversion(conversionInfo.smarterMailSettings.rootDomainPath, 
                conversionInfo.smarterMailSettings.domainListXmlPath, conversionInfo.smarterMailSettings.defaultDomainIP,
                conversionInfo.smarterMailSettings.autoActivateDomains);
			conversionInfo.meConverter.completionEvent += new CompletionDelegate(meConverter_completionEvent);
			conversionInfo.meConverter.errorEvent += new ErrorDelegate(meConverter_errorEvent);
			conversionInfo.meConverter.statusUpdateEvent += new StatusUpdateDelegate(meConverter_statusUpdateEvent);

			//Do the conversion
            conversionInfo.meConverter.DoConversion(conversionInfo.postOffices);
        }

		/// <summary>
		/// Callback method for when the conversion is complete
		/// </summary>
		/// <param name="sender">The converter</param>
        private void meConverter_completionEvent(object sender)
        {
            currentDomainLabel.Text = "Finished";
            // Fills the bar on completion even if the last completionCount was below Maximum.
            conversionProgressBar.Value = conversionProgressBar.Maximum;
        }

		/// <summary>
		/// Callback method for when an error occurs in the converter
		/// </summary>
		/// <param name="name">Name of the domain on which we encountered an error</param>
		/// <param name="errorMessage">Message explaining the nature of the error</param>
		/// <param name="errorDetails">Additional details on the nature of the error</param>
		private void meConverter_errorEvent(string name, string errorMessage, string errorDetails)
		{
			// Only the name and message are logged; errorDetails is not shown.
			logBox.Text += string.Format("{0}\r\n{1}\r\n\r\n", name, errorMessage);
		}

		/// <summary>
		/// Callback method for when a status update occurs from the converter
		/// </summary>
		/// <param name="sender">The converter object</param>
		/// <param name="args">Contains a count of how many processes to go through, how many processes have been gone through, and the current domain.</param>
		private void meConverter_statusUpdateEvent(object sender, StatusUpdateEventArgs args)
		{
			if(!maxSet)
			{
				// Maximum must be set before Value, because a Value above Maximum throws
				// ArgumentOutOfRangeException. With totalCount 40 and completionCount 12, the bar
				// shows 30%.
				conversionProgressBar.Maximum = args.totalCount;
				maxSet = true;
			}
			conversionProgressBar.Value = args.completionCount;
            // Repaints the bar at once rather than waiting for the next paint message.
            conversionProgressBar.Update();
            currentDomainLabel.Text = args.currentDomain;
		}
	}
}
