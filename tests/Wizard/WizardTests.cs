/*
 * Drives the wizard end to end: it reads the form's private fields by reflection to find the
 * current page and its controls, and clicks the form's own buttons. Start installs a 100 ms
 * WinForms timer that answers the first visible form other than the wizard, records its caption
 * and sets its DialogResult from the answers queue, or OK when the queue is empty. The static
 * current field lets only the running test's timer answer. Each click pumps the message loop so
 * that queued work and the timer run. Convert waits for both the mail server fixture's output and
 * the page's Finished label.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using EvbeDex.SMConverterLib;
using EvbeDex.SMConverterWizard_ME;
using EvbeDex.SMConverterWizard_ME.Wizard_Controls;
using EvbeDex.ZallaLio.MailStore;
using Xunit;

namespace Tests.Wizard
{
	/// <summary>
	/// Drives the wizard's form through its own buttons and pages on the registered sample install,
	/// with the mail server stand-in running. Message boxes are answered as they open: from the
	/// answers queue, else OK; their captions are kept in order.
	/// </summary>
	[Collection("mailserver")]
	public class WizardTests
	{
		private MailServerFixture server;
		private SMWizardForm form;
		/// <summary>
		/// Tests compare whole caption sequences, so they clear this before a step whose boxes they
		/// check.
		/// </summary>
		private ArrayList captions = new ArrayList();
		/// <summary>
		/// One DialogResult is used per box answered; enqueue it before the click that opens that
		/// box.
		/// </summary>
		private Queue answers = new Queue();

		public WizardTests(MailServerFixture server)
		{
			this.server = server;
		}

		/// <summary>
		/// The running test: only its timer answers message boxes.
		/// </summary>
		private static WizardTests current;

		private void Start()
		{
			// Timers from earlier tests may still tick on this thread; setting this first makes
			// them return at once instead of taking this test's answers.
			current = this;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				if (current != this)
					return;
				// Only one box is answered per tick; a second open box waits for the next tick,
				// 100 ms later.
				foreach (Form f in Application.OpenForms)
				{
					if (!(f is SMWizardForm) && f.Visible)
					{
						this.captions.Add(f.Text);
						// Setting DialogResult on a modal form ends its ShowDialog with that
						// value.
						f.DialogResult = this.answers.Count > 0 ? (DialogResult)this.answers.Dequeue() : DialogResult.OK;
						break;
					}
				}
			};
			timer.Start();
			// The form is created after the timer starts, so boxes raised while it is built or
			// shown are still answered, as the start-check test relies on.
			this.form = new SMWizardForm();
			this.form.Show();
		}

		private static object Get(object o, string field)
		{
			// GetField returns null for an unknown name, so a misspelled field fails here with
			// NullReferenceException.
			return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		private BaseControl Page()
		{
			// Page asserts check this object's type and reach its controls through Get.
			return (BaseControl)Get(this.form, "currentWizardControl");
		}

		private void Click(string button)
		{
			((Button)Get(this.form, button)).PerformClick();
			// Processes the messages the click queued before the test's next step reads the page.
			Application.DoEvents();
		}

		/// <summary>
		/// From the licence page to the post office page, with the given target settings.
		/// </summary>
		private void ToPostOffices(string domainsPath, string domainListPath)
		{
			((RadioButton)Get(Page(), "agreeRadio")).Checked = true;
			// The first Next leaves the licence page for the welcome page, and the second reaches
			// the settings page.
			Click("nextButton");
			Click("nextButton");
			((TextBox)Get(Page(), "domainPathBox")).Text = domainsPath;
			((TextBox)Get(Page(), "domainXmlPathBox")).Text = domainListPath;
			((ComboBox)Get(Page(), "ipComboBox")).Text = "192.0.2.7";
			((CheckBox)Get(Page(), "autoEnableDomainsCheckBox")).Checked = true;
			// Leaves the settings page with the paths, IP and auto-enable set, which lands on the
			// post office page.
			Click("nextButton");
		}

		private void SelectAllAndConvert(string lastServerLine)
		{
			((Button)Get(Page(), "selectAllButton")).PerformClick();
			Convert(lastServerLine);
		}

		/// <summary>
		/// From the post office page with its selection made, through the conversion.
		/// </summary>
		private void Convert(string lastServerLine)
		{
			// From the post office page, one Next reaches the domain page and a second reaches the
			// confirmation page.
			Click("nextButton");
			Click("nextButton");
			Assert.IsType<ConfirmationControl>(Page());
			// This third Next starts the conversion.
			Click("nextButton");
			DateTime end = DateTime.Now.AddSeconds(60);
			// Both must hold: the server has printed the awaited line and the page's label reads
			// Finished; events are pumped between checks so that the form can update.
			while (!this.server.Output.Contains(lastServerLine) || ((Label)Get(Page(), "currentDomainLabel")).Text != "Finished")
			{
				Assert.True(DateTime.Now < end, "the conversion did not finish");
				Application.DoEvents();
				Thread.Sleep(50);
			}
		}

		private static XmlDocument Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return doc;
		}

		private static string Values(XmlDocument doc, string xpath, string attribute)
		{
			ArrayList values = new ArrayList();
			foreach (XmlNode node in doc.SelectNodes(xpath))
				values.Add(attribute == null ? node.InnerText : node.Attributes[attribute].Value);
			// Sorting makes the joined string independent of document order, e.g.
			// "company,company.example,home,mail.company.test".
			values.Sort();
			return string.Join(",", (string[])values.ToArray(typeof(string)));
		}

		[Fact]
		public void LicencePage_NeedsAgree_ThenBackStartOverAndCancel()
		{
			Start();
			Assert.IsType<LicenseAgreementControl>(Page());
			Assert.Contains("LICENSE AGREEMENT", ((TextBox)Get(Page(), "licenseAgreementBox")).Text);
			Click("nextButton");
			// A Next without agreeing opens exactly one box and stays on the licence page.
			Assert.Equal(new object[] { "Agreement Required" }, this.captions.ToArray());
			Assert.IsType<LicenseAgreementControl>(Page());

			((RadioButton)Get(Page(), "agreeRadio")).Checked = true;
			Click("nextButton");
			Assert.IsType<WelcomeControl>(Page());
			Click("nextButton");
			Assert.IsType<SmarterMailSettingsControl>(Page());
			Click("backButton");
			Assert.IsType<WelcomeControl>(Page());
			Click("nextButton");
			// Restart from the settings page goes back to the welcome page.
			Click("restartButton");
			Assert.IsType<WelcomeControl>(Page());
			Click("exitButton");
			Assert.True(this.form.IsDisposed);
		}

		[Fact]
		public void StartChecks_SayWhatIsWrong_AndDisableNext()
		{
			string config = Path.Combine(Tests.Hook.HookTests.Sample, "Config");
			// The mail root does not exist here, so the start checks raise one box and leave Next
			// disabled.
			Tests.Hook.HookTests.WithInstall(config, Path.Combine(Path.GetTempPath(), "no-such-install"), null, delegate
			{
				Start();
				Assert.Equal(new object[] { "MailEnable Not Found" }, this.captions.ToArray());
				Assert.False(((Button)Get(this.form, "nextButton")).Enabled);
				// Closing ends this form, so the next Start builds a fresh one.
				this.form.Close();
			});
			// With the sample mail root and 1 as the third argument, a second box reports
			// encrypted passwords.
			Tests.Hook.HookTests.WithInstall(config, Path.Combine(Tests.Hook.HookTests.Sample, "Postoffices"), 1, delegate
			{
				Start();
				Assert.Equal(new object[] { "MailEnable Not Found", "Passwords Encrypted" }, this.captions.ToArray());
				Assert.False(((Button)Get(this.form, "nextButton")).Enabled);
				this.form.Close();
			});
		}

		/// <summary>
		/// Converts the sample install twice into a temporary folder whose domain list already
		/// holds another domain: the first pass loads each domain into the stand-in, the second
		/// asks before overwriting, reloads them and leaves well-formed files; a third converts HOME
		/// alone. A list or message that can't be written is logged and the rest goes on.
		/// </summary>
		[Fact]
		public void ConvertsSampleInstall_ThenOverwritesOnlyAfterYes()
		{
			// A unique folder per run keeps passes and runs from seeing each other's output.
			string dir = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
			string domains = Path.Combine(dir, "Domains");
			string domainList = Path.Combine(dir, "domainList.xml");
			Directory.CreateDirectory(dir);
			// The existing other.test entry, with folder "other", must survive the conversion.
			File.WriteAllText(domainList, "<?xml version=\"1.0\"?>\r\n<DomainList>\r\n<Domain name=\"other.test\" directory=\"other\" />\r\n</DomainList>");
			Directory.CreateDirectory(Path.Combine(domains, @"home.test\Lists"));
			// A file sits where HOME's family list folder goes, so that list fails and heads the
			// log.
			File.WriteAllText(Path.Combine(domains, @"home.test\Lists\family"), "a file where the list's folder goes");
			string workingFolder = Environment.CurrentDirectory;
			// The conversion log is written relative to the working folder, and the test reads it
			// from dir.
			Environment.CurrentDirectory = dir;
			try
			{
				Start();
				ToPostOffices(domains, domainList);
				Assert.IsType<PostOfficeSelectionControl>(Page());
				// Waits until home.test is loaded; company.test is then checked separately.
				SelectAllAndConvert("LoadDomain home.test: loaded");
				Assert.Contains("LoadDomain company.test: loaded", this.server.Output.ToArray());
				Assert.StartsWith("HOME - home.test - family\r\n", ((TextBox)Get(Page(), "logBox")).Text);
				Assert.StartsWith("HOME - home.test - family", File.ReadAllText(Path.Combine(dir, "conversionLog.txt")));

				// domainList.xml: the existing domain kept, each post office's primary domain, and
				// the post office name and other domains as aliases
				string[] listed = Utility.GetDomainsFromDomainList(domainList);
				Array.Sort(listed);
				Assert.Equal(new string[] { "company.test", "home.test", "other.test" }, listed);
				XmlDocument doc = Load(domainList);
				Assert.Equal("company,company.example,home,mail.company.test", Values(doc, "//DomainAlias", "name"));
				Assert.Equal("company.test", doc.SelectSingleNode("//DomainAlias[@name='company.example']/@domain").Value);
				// without overwrite a listed domain keeps its folder; a list that can't be read is kept
				new DomainListXmlWriter(domainList, false).AddDomain("other.test", "moved");
				// Without overwrite, AddDomain leaves the existing directory "other" instead of
				// "moved".
				Assert.Equal("other", Load(domainList).SelectSingleNode("//Domain[@name='other.test']/@directory").Value);
				string bad = Path.Combine(dir, "bad.xml");
				File.WriteAllText(bad, "<DomainList>R&D<Domain name=\"kept.test\" directory=\"kept\" /></DomainList>");
				// The bare "&" makes the file malformed, so the constructor throws and the file
				// keeps its content.
				Assert.Throws<XmlException>(() => new DomainListXmlWriter(bad, true));
				Assert.Contains("kept.test", File.ReadAllText(bad));

				string company = Path.Combine(domains, "company.test");
				doc = Load(Path.Combine(company, "domainConfig.xml"));
				Assert.Equal("john", doc.SelectSingleNode("//mainDomainAdmin").InnerText);
				Assert.Equal("192.0.2.7", doc.SelectSingleNode("//serverIP").InnerText);
				Assert.Equal("True", doc.SelectSingleNode("//showListMenu").InnerText);
				Assert.Equal("jane,john,mark,news,sales", Values(Load(Path.Combine(company, "accountList.xml")), "//Address", "name"));

				doc = Load(Path.Combine(company, @"Users\jane\userConfig.xml"));
				Assert.Equal("jane-pass", doc.SelectSingleNode("//password").InnerText);
				Assert.Equal("jane@elsewhere.test", doc.SelectSingleNode("//ForwardList/address").InnerText);
				Assert.Equal("Out of office", doc.SelectSingleNode("//AutoResponders/subject").InnerText);

				MailboxInfo[] folders;
				string[] subscribed;
				MailboxManager.Deserialize(Path.Combine(company, @"Users\john"), out folders, out subscribed);
				Assert.Equal(new string[] { "Inbox", "Sent Items" }, subscribed);
				Assert.Equal(2, EvbeDex.ZallaLio.MailStore.Mailbox.Deserialize(Path.Combine(company, @"Users\john\Inbox\mailbox.cfg")).messages.Length);
				Assert.NotEmpty(Directory.GetFiles(Path.Combine(company, @"Users\john\Inbox"), "*.grp"));
				doc = Load(Path.Combine(company, @"Users\john\addressBook.xml"));
				Assert.Equal(2, doc.GetElementsByTagName("Contact").Count);
				Assert.Equal("Company Ltd,Smith & Sons", Values(doc, "//*[local-name()='company']", null));
				Assert.Equal(3, Load(Path.Combine(company, @"Alias\sales\aliasList.xml")).GetElementsByTagName("Address").Count);

				string news = Path.Combine(company, @"Lists\news");
				Assert.Equal("Moderator", Load(Path.Combine(news, "list.xml")).SelectSingleNode("//postingPermissions").InnerText);
				Assert.Contains("carol@company.test", File.ReadAllLines(Path.Combine(news, "subscribers.txt")));
				Assert.True(File.Exists(Path.Combine(news, "header.txt")) && File.Exists(Path.Combine(news, "footer.txt")));
				Assert.True(File.Exists(Path.Combine(news, @"Inbox\mailbox.cfg")) && File.Exists(Path.Combine(news, @"Digest\mailbox.cfg")));

				// Second pass: No keeps the domain page; once nothing matches it moves on again
				this.captions.Clear();
				// Restart then two Next clicks return to the post office page with the settings
				// kept.
				Click("restartButton");
				Click("nextButton");
				Click("nextButton");
				((Button)Get(Page(), "selectAllButton")).PerformClick();
				Click("nextButton");
				// No answers the overwrite box, which keeps the wizard on the domain page.
				this.answers.Enqueue(DialogResult.No);
				Click("nextButton");
				Assert.Equal(new object[] { "Overwrite Domains?" }, this.captions.ToArray());
				Assert.IsType<DomainSelectionControl>(Page());
				Click("backButton");
				Click("nextButton");
				Click("nextButton");
				Assert.IsType<ConfirmationControl>(Page());

				// jane's group file is now a folder: her message can't be added and that is logged
				foreach (string grp in Directory.GetFiles(Path.Combine(company, @"Users\jane\Inbox"), "*.grp"))
				{
					// A folder with the group file's name stops jane's message from being added on
					// the next pass.
					File.Delete(grp);
					Directory.CreateDirectory(grp);
				}
				// Two Backs return to the post office page; the queued Yes answers the overwrite
				// box this time.
				Click("backButton");
				Click("backButton");
				this.answers.Enqueue(DialogResult.Yes);
				SelectAllAndConvert("ReloadDomain home.test: reloaded");
				Assert.Contains("ReloadDomain company.test: reloaded", this.server.Output.ToArray());
				Assert.Contains("COMPANY - company.test - jane\r\n", ((TextBox)Get(Page(), "logBox")).Text);
				// After overwriting, the account and alias lists hold the same entries as after
				// the first pass.
				Assert.Equal("jane,john,mark,news,sales", Values(Load(Path.Combine(company, "accountList.xml")), "//Address", "name"));
				Assert.Equal(3, Load(Path.Combine(company, @"Alias\sales\aliasList.xml")).GetElementsByTagName("Address").Count);

				// A third pass of HOME alone: the progress bar's maximum is its one post office
				this.server.Output.Clear();
				Click("restartButton");
				Click("nextButton");
				Click("nextButton");
				((ListBox)Get(Page(), "postOfficesBox")).SetSelected(1, true);
				this.answers.Enqueue(DialogResult.Yes);
				Convert("ReloadDomain home.test: reloaded");
				// One selected post office gives a maximum of 1.
				Assert.Equal(1, ((ProgressBar)Get(Page(), "conversionProgressBar")).Maximum);
				this.form.Close();
			}
			finally
			{
				// The working folder is restored before dir is deleted, so the deleted folder is
				// no longer current.
				Environment.CurrentDirectory = workingFolder;
				Directory.Delete(dir, true);
			}
		}
	}
}
