/*
 * Wizard page that gathers the SmarterMail destination settings. The constructor prefills the
 * domainList.xml path only when the default file exists and always prefills the domains path. It
 * fills the IP list with local addresses from DNS and the registry and selects the first. DoDone
 * copies both paths, the auto-enable flag and the chosen IP into
 * conversionInfo.smarterMailSettings. Checking auto-enable shows a warning once per control
 * instance.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Net;

namespace EvbeDex.SMConverterWizard_ME.Wizard_Controls
{
	/// <summary>
	/// Summary description for SmarterMailSettingsControl.
	/// </summary>
	public class SmarterMailSettingsControl : BaseControl
	{
		private System.Windows.Forms.TextBox domainPathBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox domainXmlPathBox;
        private System.Windows.Forms.CheckBox autoEnableDomainsCheckBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox ipComboBox;
		private bool valuesInitialized = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private bool showAutoEnableMessage = true;

		public SmarterMailSettingsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			if (!this.valuesInitialized)
			{
				string defaultDomainXmlPath = @"c:\program files\evbedex\smartermail\service\domainList.xml";
				if (System.IO.File.Exists(defaultDomainXmlPath))
				{
					this.domainXmlPathBox.Text = defaultDomainXmlPath;
				}
				this.domainPathBox.Text = @"c:\smartermail\domains";

                // DNS addresses come first, so when DNS returns any, index 0 selects a DNS
                // address; with none found the box starts empty.
                IPAddress[] ipAddresses = GetIPs();
                foreach (IPAddress address in ipAddresses)
                {
                    this.ipComboBox.Items.Add(address.ToString());
                }

                if (this.ipComboBox.Items.Count > 0)
                {
                    this.ipComboBox.SelectedIndex = 0;
                }

				this.valuesInitialized = true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.domainPathBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.domainXmlPathBox = new System.Windows.Forms.TextBox();
			this.autoEnableDomainsCheckBox = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ipComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // domainPathBox
            // 
            this.domainPathBox.Location = new System.Drawing.Point(200, 64);
            this.domainPathBox.Name = "domainPathBox";
            this.domainPathBox.Size = new System.Drawing.Size(328, 20);
            this.domainPathBox.TabIndex = 0;
            this.domainPathBox.Text = "";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(200, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Domains Path:";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(200, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "domainList.xml Path:";
            // 
            // domainXmlPathBox
            // 
            this.domainXmlPathBox.Location = new System.Drawing.Point(200, 120);
            this.domainXmlPathBox.Name = "domainXmlPathBox";
            this.domainXmlPathBox.Size = new System.Drawing.Size(328, 20);
            this.domainXmlPathBox.TabIndex = 2;
            this.domainXmlPathBox.Text = "";
            // 
            // autoEnableDomainsCheckBox
            // 
            this.autoEnableDomainsCheckBox.BackColor = System.Drawing.Color.White;
            this.autoEnableDomainsCheckBox.Location = new System.Drawing.Point(200, 200);
            this.autoEnableDomainsCheckBox.Name = "autoEnableDomainsCheckBox";
            this.autoEnableDomainsCheckBox.Size = new System.Drawing.Size(264, 16);
            this.autoEnableDomainsCheckBox.TabIndex = 7;
            this.autoEnableDomainsCheckBox.Text = "Enable domains as soon as they are converted";
            this.autoEnableDomainsCheckBox.CheckedChanged += new System.EventHandler(this.autoEnableDomainsCheckBox_CheckedChanged);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(200, 168);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 16);
            this.label3.TabIndex = 8;
            this.label3.Text = "Listen on:";
            // 
            // ipComboBox
            // 
            this.ipComboBox.Location = new System.Drawing.Point(264, 160);
            this.ipComboBox.Name = "ipComboBox";
            this.ipComboBox.Size = new System.Drawing.Size(136, 21);
            this.ipComboBox.TabIndex = 9;
            // 
            // SmarterMailSettingsControl
            // 
            this.Controls.Add(this.ipComboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.autoEnableDomainsCheckBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.domainXmlPathBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.domainPathBox);
            this.Name = "SmarterMailSettingsControl";
            this.ResumeLayout(false);

		}
		#endregion

		private System.Net.IPAddress[] GetIPs()
		{
			ArrayList ipList = new ArrayList();
			System.Net.IPAddress[] ipsFromDns = GetIPsFromDns();
			System.Net.IPAddress[] ipsFromRegistry = GetIPsFromRegistry();

			for (int i = 0; i < ipsFromDns.Length; i++)
			{
				if (!ipList.Contains(ipsFromDns[i]))
				{
					ipList.Add(ipsFromDns[i]);
				}
			}

			for (int i = 0; i < ipsFromRegistry.Length; i++)
			{
				if (!ipList.Contains(ipsFromRegistry[i]))
				{
					ipList.Add(ipsFromRegistry[i]);
				}
			}

			return (System.Net.IPAddress[])ipList.ToArray(typeof(System.Net.IPAddress));
		}

		/// <summary>
		/// Resolves the local host name; any failure yields an empty array instead of an exception.
		/// </summary>
		private System.Net.IPAddress[] GetIPsFromDns()
		{
			System.Net.IPAddress[] addresses = new System.Net.IPAddress[0];
			try
			{
				string hostName = System.Net.Dns.GetHostName();
				System.Net.IPHostEntry entry = System.Net.Dns.GetHostByName(hostName);
				addresses = entry.AddressList;
			}
			catch
			{
			}

			return addresses;
		}

		private System.Net.IPAddress[] GetIPsFromRegistry()
		{
			ArrayList addressList = new ArrayList();
			try
			{
				string basicInfoKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkCards";
				string BINDKeyPath = @"SYSTEM\CurrentControlSet\Services\";
				Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey basicInfoKey = reg.OpenSubKey(basicInfoKeyPath);

				if (basicInfoKey == null)
					return new System.Net.IPAddress[0];

				string[] netCardKeyNames = basicInfoKey.GetSubKeyNames();
				basicInfoKey.Close();
				foreach (string netCardKeyName in netCardKeyNames)
				{
					string netCardKeyPath = basicInfoKeyPath + @"\" + netCardKeyName;
					Microsoft.Win32.RegistryKey netCardKey = reg.OpenSubKey(netCardKeyPath);
					// A card key that can't be opened ends the method with an empty array,
					// dropping addresses collected from earlier cards.
					if (netCardKey == null)
						return new System.Net.IPAddress[0];

					string serviceName = (string)netCardKey.GetValue("ServiceName");
					string description = (string)netCardKey.GetValue("Description");
					string tcpipKeyPath = BINDKeyPath + serviceName + @"\Parameters\Tcpip";
					Microsoft.Win32.RegistryKey BINDKey = reg.OpenSubKey(tcpipKeyPath);
					if (BINDKey != null)
					{
						// A missing or non-multi-string IPAddress value, or an entry
						// IPAddress.Parse rejects, throws; the catch then returns the addresses
						// gathered so far.
						string[] addressValues = (string[])BINDKey.GetValue("IPAddress");
						foreach (string addressValue in addressValues)
						{
							string trimAddress = addressValue.Trim();
							if (trimAddress != "0.0.0.0" && trimAddress != "127.0.0.1")
							{
								addressList.Add(System.Net.IPAddress.Parse(trimAddress));
							}
						}
						BINDKey.Close();
					}
				}
				reg.Close();
			}
			catch
			{
			}
			return (System.Net.IPAddress[])addressList.ToArray(typeof(System.Net.IPAddress));
		}

		public override void DoDone()
		{
            // The box's text is the selected or typed address, empty when none was found or typed.
            string ip = this.ipComboBox.Text;

            conversionInfo.smarterMailSettings.domainListXmlPath = this.domainXmlPathBox.Text;
			conversionInfo.smarterMailSettings.rootDomainPath = this.domainPathBox.Text;
			conversionInfo.smarterMailSettings.autoActivateDomains = this.autoEnableDomainsCheckBox.Checked;
            conversionInfo.smarterMailSettings.defaultDomainIP = ip;
		}

		/// <summary>
		/// Warns only when the box becomes checked, and only the first time, because
		/// showAutoEnableMessage is cleared after the message.
		/// </summary>
		private void autoEnableDomainsCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.showAutoEnableMessage && autoEnableDomainsCheckBox.Checked)
			{
				MessageBox.Show("You have selected to auto enable domains during the conversion.\r\n\r\nFor this to work, make sure SmarterMail is installed, running and has a license activated that will allow for the number of domains and users that will be converted.", "Important Information",MessageBoxButtons.OK);
				this.showAutoEnableMessage = false;
			}
		}
	}
}
