/*
 * Drives MainForm as a user would, clicking its private menu items and answering each dialog
 * through gui.Answer, against the FTP and SMTP servers on this machine. The constructor gives
 * every test a fresh licence key, so each start is a new install that first shows the trial
 * notice; Dispose removes that key. Sites are saved as profiles before Start. Results are checked
 * in the tree, the list, the saved profiles and NVS.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Talsatia.Common;
using Talsatia.FTPMonitor;
using Xunit;

namespace FTPMonitor.Tests
{
	/// <summary>
	/// The window program's jobs, driven through its menus as a user would, against the FTP and
	/// SMTP servers on this machine. Each test starts behind the licence check as a new install.
	/// </summary>
	public class WindowTests : TestEnv
	{
		readonly Gui gui = new Gui();
		MainForm form;

		public WindowTests()
		{
			NVS.SERVICE_NAME = "FTPMonitor";
			NVS.LOG_FILE = "FTPMonitor.log";
			// Keeps the tip window from opening at each start unless a test turns it on.
			NVS.ShowTipOfTheDay = false;
			LicenseInfo.REGISTRY_KEY = Guid.NewGuid().ToString().ToUpper();
			LicenseInfo.PRIVATE_KEY = "Test" + Id.Substring(0, 4);
		}

		public override void Dispose()
		{
			gui.Dispose();
			Registry.ClassesRoot.DeleteSubKeyTree(@"clsid\{" + LicenseInfo.REGISTRY_KEY + "}", false);
			base.Dispose();
		}

		Profile SaveSite(string name)
		{
			Profile p = new Profile();
			p.Name = name;
			p.Host = FtpHost;
			p.Port = FtpPort;
			p.Anonymous = false;
			p.User = FtpUser;
			p.Pswd = FtpPswd;
			p.Dir = FtpDir;
			p.Save();
			return p;
		}

		void Start()
		{
			form = new MainForm();
			form.Show();
		}

		/// <summary>
		/// Clicks the form's menu item held in the private field of that name.
		/// </summary>
		void Menu(string name)
		{
			Gui.Field<MenuItem>(form, name).PerformClick();
		}

		TreeView Tree { get { return Gui.Field<TreeView>(form, "tvw"); } }
		ListView List { get { return Gui.Field<ListView>(form, "lvw"); } }
		string[] Names { get { return List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); } }

		SiteTreeNode SelectSite(string name)
		{
			// Every root node is cast to SiteTreeNode; First throws if no site has the name.
			SiteTreeNode site = Tree.Nodes.Cast<SiteTreeNode>().First(n => n.Profile.Name == name);
			Tree.SelectedNode = site;
			return site;
		}

		void FillSiteFiles()
		{
			FtpFile("a.bin", 5000);
			FtpFile("docs/b.txt", 3000);
			// 8100 bytes in all, 3000 of them in docs; the expected disk size of 16 KB is each
			// file rounded up to 4096 bytes: 8 + 4 + 4 KB.
			FtpFile("z.txt", 100);
		}

		[Fact]
		public void StartAsksAboutTheTrialThenShowsTheSitesInTheWindowPlaceItLeft()
		{
			SaveSite("site");
			NVS.ShowTipOfTheDay = true;
			string tip = null;
			// The answer acts only on the tip window, saving its text and closing it, and returns
			// false for any other form.
			gui.Answer = f =>
			{
				if (!(f is TipOfTheDayForm))
					return false;
				tip = Gui.Get<TextBox>(f, "txtTip").Text;
				Gui.Click(f, "Close");
				return true;
			};
			Start();

			// A new install starts with the 20-day trial notice as its first message.
			Assert.StartsWith("You have 20 trial days left.", gui.Messages[0]);
			// The tip that was shown is written into application.config in the install directory.
			Assert.Contains("<tip>" + tip + "</tip>", File.ReadAllText(Path.Combine(NVS.InstallDirectory, "application.config")));
			Assert.Equal(new[] { "site - " + FtpHost }, Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			form.Location = new Point(40, 50);
			form.Size = new Size(700, 520);
			// Closing keeps the window's place and size, which the next start restores.
			form.Close();

			NVS.ShowTipOfTheDay = false;
			Start();
			Assert.Equal(new Point(40, 50), form.Location);
			Assert.Equal(new Size(700, 520), form.Size);
			form.Close();
		}

		[Fact]
		public void NewSiteRefusesAnEmptyHostThenSavesWhatTheServiceLoads()
		{
			Start();
			Form props = null;
			// The first OK has no host, so the refusal comes up; answering it fills in host, port
			// and folder and clicks OK again.
			gui.Answer = f =>
			{
				if (f is PropertiesForm)
				{
					props = f;
					Gui.Get<ComboBox>(f, "cbxProfile").Text = "newsite";
					Gui.Click(f, "OK");
					return true;
				}
				if (Gui.MessageText(f) != "You must specify the host.")
					return false;
				Gui.Click(f, "OK");
				Gui.Get<TextBox>(props, "txtHost").Text = FtpHost;
				Gui.Get<NumericUpDown>(props, "numPort").Value = FtpPort;
				Gui.Get<TextBox>(props, "txtDir").Text = "pub";
				Gui.Click(props, "OK");
				return true;
			};
			Menu("mnuNewSite");

			// Skip(1) passes over the trial notice.
			Assert.Equal(new[] { "You must specify the host." }, gui.Messages.Skip(1));
			Assert.Equal("newsite - " + FtpHost, Tree.SelectedNode.Text);
			Profile loaded = Profile.Load("newsite");
			Assert.Equal(FtpHost, loaded.Host);
			Assert.Equal(FtpPort, loaded.Port);
			// The folder typed as pub is saved with a leading slash, and a new site gets the
			// schedule daily=00:00.
			Assert.Equal("/pub", loaded.Dir);
			Assert.Equal("daily=00:00", loaded.Schedule);
			form.Close();
		}

		[Fact]
		public void ConnectBrowseSortAndDisconnect()
		{
			FillSiteFiles();
			SaveSite("site");
			Start();
			SiteTreeNode site = SelectSite("site");
			Menu("mnuConnect");

			Assert.True(site.IsConnected);
			// The tree holds only folders, while the list shows the folder first and then the
			// files by name.
			Assert.Equal(new[] { "docs" }, site.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Equal(new[] { "docs", "a.bin", "z.txt" }, Names);
			string[] commands = Gui.Field<ListView>(form, "lvwCommands").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
			Assert.Contains("USER " + FtpUser, commands);
			// The password appears in the command log as one star per character.
			Assert.Contains("PASS " + new string('*', FtpPswd.Length), commands);
			Assert.Contains("LIST", commands);
			Assert.Contains(commands, c => c.StartsWith("226 "));
			Assert.True(Gui.Field<MenuItem>(form, "mnuDisconnect").Enabled);

			// By size, then by size reversed: folders stay first.
			Gui.Invoke(List, "OnColumnClick", new ColumnClickEventArgs(1));
			// Sizes ascending put z.txt (100 bytes) before a.bin (5000); the second click reverses
			// them, with docs staying first.
			Assert.Equal(new[] { "docs", "z.txt", "a.bin" }, Names);
			Gui.Invoke(List, "OnColumnClick", new ColumnClickEventArgs(1));
			Assert.Equal(new[] { "docs", "a.bin", "z.txt" }, Names);

			// Double-clicking a folder's row selects its node, which lists the folder.
			List.Items[0].Selected = true;
			Gui.Invoke(List, "OnDoubleClick", EventArgs.Empty);
			Assert.Equal("docs", Tree.SelectedNode.Text);
			Assert.Equal(new[] { "b.txt" }, Names);
			// 3000 / 1024 = 2.93 KB.
			Assert.Equal("2.93 KB", List.Items[0].SubItems[1].Text);

			Menu("mnuDisconnect");
			Assert.False(site.IsConnected);
			// Disconnecting drops the folder nodes and empties the list.
			Assert.Empty(site.Nodes);
			Assert.Empty(Names);
			form.Close();
		}

		[Fact]
		public void AFailedConnectShowsItsErrorOnTheWindowThread()
		{
			Profile bad = SaveSite("bad");
			bad.Pswd = "not-the-password";
			bad.Save();
			SaveSite("good");
			Start();
			int shownOn = 0;
			gui.Answer = f =>
			{
				// Records the thread that showed the error, and does not answer the message
				// itself.
				if (Gui.MessageText(f) == "Unable to connect to server.")
					shownOn = System.Threading.Thread.CurrentThread.ManagedThreadId;
				return false;
			};
			SelectSite("bad");
			Menu("mnuConnect");
			Gui.Wait(() => shownOn != 0);

			// The error came on the test's own thread, the window thread, and the status window
			// was closed along with it.
			Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, shownOn);
			Assert.Null(Gui.Field<Form>(form, "statusForm"));
			SiteTreeNode good = SelectSite("good");
			Menu("mnuConnect");
			// A failed connect leaves the window able to connect to another site.
			Assert.True(good.IsConnected);
			form.Close();
		}

		[Fact]
		public void CalculateSizeOfTheSiteAndOfAFolder()
		{
			FillSiteFiles();
			SaveSite("site");
			Start();
			string[] results = null;
			gui.Answer = f =>
			{
				if (!(f is ResultsForm))
					return false;
				results = new[] { "lblPathValue", "lblSizeValue", "lblDiskSizeValue", "lblFilesValue" }.Select(l => Gui.Get<Label>(f, l).Text).ToArray();
				Gui.Click(f, "OK");
				return true;
			};
			SelectSite("site");
			Menu("mnuCalculate");
			// For the whole site, 8100 / 1024 = 7.91 KB in 3 files, and sizing also fills the docs
			// row with 2.93 KB.
			Assert.Equal(new[] { "/", "7.91 KB", "16 KB", "3" }, results);
			Assert.Equal("2.93 KB", List.Items[0].SubItems[1].Text);

			// The site's first child node is docs.
			Tree.SelectedNode = Tree.SelectedNode.Nodes[0];
			Menu("mnuCalculate");
			Assert.Equal(new[] { "/docs", "2.93 KB", "4.00 KB", "1" }, results);
			form.Close();
		}

		[Fact]
		public void PropertiesClearAlertsAndHistory()
		{
			Profile p = SaveSite("site");
			p.AlertState = AlertState.Critical;
			File.WriteAllText(p.File = TempFile("site.csv"), "01/01/2026 00:00, 1\n");
			p.Append = true;
			p.Save();
			Start();
			SelectSite("site");
			Form props = null;
			gui.Answer = f =>
			{
				if (f is PropertiesForm)
				{
					props = f;
					// Clears the alert state, changes the schedule, then asks to clear the
					// history, which brings up the confirmation answered below.
					Gui.Invoke(Gui.Get<Button>(f, "btnClearAlerts"), "OnClick", EventArgs.Empty);
					Gui.Get<ScheduleCtrl>(f, "scheduleCtrl").Schedule = "daily=05:10";
					Gui.Click(f, "Clear History");
					return true;
				}
				if (Gui.MessageText(f) != "Are you sure you want to delete the site history file?")
					return false;
				Gui.Click(f, "Yes");
				Gui.Click(props, "OK");
				return true;
			};
			Menu("mnuProperties");

			// One OK saves all three changes: the state is back to OK, the history file is gone,
			// and the new schedule is kept.
			Assert.Equal(AlertState.OK, Profile.Load("site").AlertState);
			Assert.False(File.Exists(p.File));
			Assert.Equal("daily=05:10", Profile.Load("site").Schedule);
			form.Close();
		}

		[Fact]
		public void OptionsSaveTheMailAccountAndTestIt()
		{
			Start();
			string[] exchange = null;
			Form options = null;
			gui.Answer = f =>
			{
				if (f is OptionsForm)
				{
					options = f;
					Gui.Get<TextBox>(f, "txtMailHost").Text = "localhost";
					Gui.Get<TextBox>(f, "txtMailUser").Text = "";
					Gui.Get<TextBox>(f, "txtMailPswd").Text = "secret";
					Gui.Get<TextBox>(f, "txtEmail2BodyW").Text = "<NAME> is filling up";
					// Test Account Settings talks to localhost; on success, the answer copies the
					// exchange from lvwStatus, then closes the message and the options form with
					// OK.
					Gui.Click(f, "Test Account Settings");
					return true;
				}
				if (Gui.MessageText(f) != "Test completed successfully.")
					return false;
				exchange = Gui.Get<ListView>(options, "lvwStatus").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
				Gui.Click(f, "OK");
				Gui.Click(options, "OK");
				return true;
			};
			Menu("mnuOptions");

			Assert.Contains("Test completed successfully.", gui.Messages);
			// The log opens with the server's 220 greeting and includes QUIT.
			Assert.StartsWith("RECV: 220 ", exchange[0]);
			Assert.Contains("SEND:QUIT", exchange);
			Assert.Equal("localhost", NVS.MailHost);
			Assert.Equal("secret", NVS.MailPswd);
			// OK on the options form stores the mail account in NVS and the second warning mail
			// body as the Profile default.
			Assert.Equal("<NAME> is filling up", Profile.Default_Warning_Email_2_Body_Tag);
			form.Close();
		}

		[Fact]
		public void AboutShowsVersionAndLicence()
		{
			Start();
			string[] about = null;
			gui.Answer = f =>
			{
				if (!(f is AboutForm))
					return false;
				about = new[] { "lblVersionValue", "lblIDValue", "lblComputersValue" }.Select(l => Gui.Get<Label>(f, l).Text).ToArray();
				Gui.Click(f, "OK");
				return true;
			};
			Menu("mnuAbout");
			Assert.Equal("1.0.0.0", about[0]);
			Assert.Matches("^[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", about[1]);
			Assert.Equal("4", about[2]);
			form.Close();
		}

		[Fact]
		public void DeleteSiteAfterTheQuestion()
		{
			SaveSite("site");
			SaveSite("other");
			Start();
			SelectSite("site");
			gui.Answer = f =>
			{
				// The question names the site, which here is called site.
				if (Gui.MessageText(f) != "Are you sure you want to delete the site site?")
					return false;
				Gui.Click(f, "Yes");
				return true;
			};
			Menu("mnuDelete");
			Assert.Equal(new[] { "other" }, Tree.Nodes.Cast<SiteTreeNode>().Select(n => n.Profile.Name));
			// The site leaves both the tree and the saved profiles.
			Assert.Equal(new[] { "other" }, Profile.GetProfiles().Select(x => x.Name));
			form.Close();
		}
	}
}
