/*
 * Exercises Talsatia.Common's forms and helpers while a Gui instance answers message boxes and
 * dialogs as they open, so modal windows do not block the test thread. Log viewing, tips, the
 * update check and download, license registration, the service wizard, file tailing, list export
 * and combo history each run against TestEnv's directories and registry path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Talsatia.Common;
using Xunit;

namespace FTPMonitor.Tests
{
	/// <summary>Talsatia.Common's dialogs, its update check and its controls.</summary>
	public class LibraryTests : TestEnv
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own timer and message
		/// record.
		/// </summary>
		readonly Gui gui = new Gui();

		public LibraryTests()
		{
			NVS.SERVICE_NAME = "FTPMonitor";
		}

		public override void Dispose()
		{
			gui.Dispose();
			// No later test's window is offered the update served here.
			File.Delete(Path.Combine(Root, "updates", "versions.xml"));
			base.Dispose();
		}

		/// <summary>
		/// Turns a ListView into rows of strings. The image index comes first, then the subitem
		/// texts; Skip(1) drops the item's own text, which is also its first subitem.
		/// </summary>
		static string[][] Rows(ListView lvw)
		{
			return lvw.Items.Cast<ListViewItem>()
				.Select(i => new[] { i.ImageIndex.ToString() }.Concat(i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text)).ToArray())
				.ToArray();
		}

		/// <summary>
		/// Reads the list while the form is open; the assertions rely on the list already being
		/// filled when Show returns.
		/// </summary>
		string[][] ShowLog(string path)
		{
			LogForm f = new LogForm(path, "ftp.chm", "log.htm");
			f.Show();
			string[][] rows = Rows(Gui.Field<ListView>(f, "lvw"));
			f.Close();
			return rows;
		}

		[Fact]
		public void LogFormListsWhatLoggerWroteNewestFirst()
		{
			string logFile = Id + ".log";
			string path = Path.Combine(NVS.InstallDirectory, logFile);
			try
			{
				LoggerTests.RunLogger(logFile, "Debug:first", "Notice:second", "Err:third");
				string[][] rows = ShowLog(path);
				Assert.Equal(new[] { "3", "third" }, new[] { rows[0][0], rows[0][2] });
				Assert.Equal(new[] { "2", "second" }, new[] { rows[1][0], rows[1][2] });
				Assert.Equal(new[] { "0", "first" }, new[] { rows[2][0], rows[2][2] });
				Assert.Equal("1", rows[3][0]);
				Assert.Matches("^Sysloging to ", rows[3][2]);
				// The date column begins with the day in MM/dd/yyyy form.
				Assert.Equal(DateTime.Now.ToString("MM/dd/yyyy"), rows[0][1].Substring(0, 10));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void LogFormSkipsLinesOfAnotherForm()
		{
			string path = TempFile("other.log");
			// Only lines of the form <Level> date time text, with a known level and a valid date,
			// are listed. An unknown level, a missing time, month 13, missing text and a missing
			// level are all dropped. Alert shows as image 3 and Info as 1, newest first.
			File.WriteAllLines(path, new[]
			{
				"<Alert> 01/02/2026 03:04:05 alert",
				"<Info> 01/02/2026 03:04:06 info",
				"<Warning> 01/02/2026 03:04:07 no such level",
				"<Info> 01/02/2026",
				"<Info> 13/45/2026 03:04:08 bad date",
				"<Info> 01/02/2026 03:04:09",
				"no level at all",
			});
			Assert.Equal(new[]
			{
				new[] { "1", "01/02/2026 03:04:06", "info" },
				new[] { "3", "01/02/2026 03:04:05", "alert" },
			}, ShowLog(path));
			File.Delete(path);
		}

		[Fact]
		public void TipOfTheDayShowsTheTipsInTurnAndKeepsShowAtStartup()
		{
			// The tips come from application.config in the install directory, so the expected
			// order is the file's order.
			string[] tips = System.Xml.Linq.XDocument.Load(Path.Combine(NVS.InstallDirectory, "application.config"))
				.Descendants("tip").Select(t => t.Value.Trim()).ToArray();
			TipOfTheDayForm f = new TipOfTheDayForm();
			f.Show();
			TextBox tip = Gui.Get<TextBox>(f, "txtTip");
			// The form may start at any tip; the loop checks that Next walks forward and wraps
			// from the last tip to the first.
			int first = Array.IndexOf(tips, tip.Text);
			Assert.NotEqual(-1, first);
			for (int i = 1; i <= tips.Length; i++)
			{
				Gui.Invoke(Gui.Get<Button>(f, "btnNext"), "OnClick", EventArgs.Empty);
				Assert.Equal(tips[(first + i) % tips.Length], tip.Text);
			}
			Assert.True(Gui.Get<CheckBox>(f, "chkShow").Checked);
			Gui.Get<CheckBox>(f, "chkShow").Checked = false;
			f.Close();
			// Once the form is closed, clearing the check box has turned ShowTipOfTheDay off.
			Assert.False(NVS.ShowTipOfTheDay);
		}

		/// <summary>
		/// Writes the versions file under Root's updates folder. The Other entry with a higher
		/// number checks that only the FTPMonitor element counts.
		/// </summary>
		static void Serve(string number, string file, int size)
		{
			File.WriteAllText(Path.Combine(Root, "updates", "versions.xml"),
				"<versions><Other number=\"9.0.0.0\"/><FTPMonitor number=\"" + number + "\" size=\"" + size + "\" file=\"" + file + "\"/></versions>");
		}

		[Theory]
		[InlineData("2.0.0.0", true)]
		[InlineData("1.0.0.1", true)]
		[InlineData("1.0.1.0", true)]
		[InlineData("0.9.9.9", false)]
		[InlineData("1.0.0.0", false)]
		[InlineData("1.1", false)]
		[InlineData("1.0.0.0.1", false)]
		public void UpdateFindsOnlyANewerFourPartVersion(string number, bool newer)
		{
			// Every WebRequest without a proxy of its own now goes through this address.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8080");
			Serve(number, "setup.exe", 100);
			CurrentVersionInfo cvi = new Update("FTPMonitor").GetCurrentVersionInfo();
			Assert.Equal(newer, cvi != null);
			if (newer)
				Assert.Equal(new object[] { number, 100, "setup.exe" }, new object[] { cvi.number, cvi.size, cvi.file });
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void UpdateServiceAsksThenDownloadsAndStartsTheSetup(int announcedPart)
		{
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8080");
			string setup = Path.Combine(NVS.InstallDirectory, "nevsetup.exe");
			string served = Path.Combine(Root, "updates", Id + ".exe");
			// The installed setup program is moved aside, so any file found there afterwards is
			// the downloaded copy. Its old log is deleted so that waiting for the log later shows
			// the setup was started.
			File.Copy(setup, served);
			File.Delete(setup);
			File.Delete(Path.Combine(NVS.InstallDirectory, "nevsetup.log"));
			// The version file may announce less than the server sends.
			Serve("1.0.0.1", Id + ".exe", (int)new FileInfo(served).Length / announcedPart);
			Form owner = new Form();
			owner.Show();
			// Only the box offering the newer version is answered with Yes. Returning false for
			// any other window lets Gui record it and press No or OK.
			gui.Answer = f =>
			{
				if (Gui.MessageText(f) == null || !Gui.MessageText(f).StartsWith("A newer version"))
					return false;
				Gui.Click(f, "Yes");
				return true;
			};
			new UpdateService(owner, "FTPMonitor");
			// The owner form is disposed only after the download, so the bytes can be compared
			// right after.
			Gui.Wait(() => owner.IsDisposed);

			Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(setup));
			// The setup runs as a separate process, so its log appears later and has to be waited
			// for.
			Gui.Wait(() => File.Exists(Path.Combine(NVS.InstallDirectory, "nevsetup.log")));
			File.Delete(served);
		}

		/// <summary>
		/// An equal or older version, or a proxy address that fails, must neither show a message
		/// box nor close the owner.
		/// </summary>
		[Theory]
		[InlineData("http://127.0.0.1:8080", "1.0.0.0")]
		[InlineData("http://127.0.0.1:8080", "0.1.0.0")]
		[InlineData("http://127.0.0.1:9", "2.0.0.0")]
		public void UpdateServiceAsksNothingWithoutANewerVersion(string proxy, string number)
		{
			WebRequest.DefaultWebProxy = new WebProxy(proxy);
			Serve(number, "setup.exe", 100);
			Form owner = new Form();
			owner.Show();
			new UpdateService(owner, "FTPMonitor");
			// Pumps messages for three seconds, giving a background check time to show a box.
			DateTime end = DateTime.Now.AddSeconds(3);
			Gui.Wait(() => DateTime.Now > end);
			Assert.Empty(gui.Messages);
			Assert.False(owner.IsDisposed);
			owner.Close();
		}

		[Fact]
		public void RegisterRefusesAnInvalidCodeAndCancelLeavesTheTrial()
		{
			// A fresh registry key name and private key keep this trial apart from every other
			// test's license data.
			LicenseInfo.REGISTRY_KEY = Guid.NewGuid().ToString().ToUpper();
			LicenseInfo.PRIVATE_KEY = "Test" + Id.Substring(0, 4);
			string path = @"clsid\{" + LicenseInfo.REGISTRY_KEY + "}";
			try
			{
				// Without an owner, validation creates the trial entry. Its bytes are kept to show
				// later that a refused registration leaves them as they were.
				Assert.True(LicenseInfo.ValidateInstall(null));
				byte[] trial = (byte[])Registry.ClassesRoot.OpenSubKey(path).GetValue(null);
				int registers = 0;
				// The trial notice is answered Yes. The first RegisterForm gets a code that fails
				// and is confirmed with OK, and the second is cancelled. Returning true stops Gui
				// from answering these windows itself.
				gui.Answer = f =>
				{
					string msg = Gui.MessageText(f);
					if (msg != null && msg.StartsWith("You have 20 trial days left."))
						Gui.Click(f, "Yes");
					else if (f is RegisterForm && registers++ == 0)
					{
						Gui.Get<TextBox>(f, "txtCode").Text = "0000-1111-2222-3333";
						// The form's license field holds the code with the dashes removed.
						Assert.Equal("0000111122223333", ((RegisterForm)f).license);
						Gui.Click(f, "OK");
					}
					else if (f is RegisterForm)
						Gui.Click(f, "Cancel");
					else
						return false;
					return true;
				};
				Form owner = new Form();
				owner.Show();
				Assert.True(LicenseInfo.ValidateInstall(owner));

				// The first recorded message is the trial notice; the only other one is the
				// refusal.
				Assert.Equal(new[] { "Invalid license." }, gui.Messages.Skip(1));
				Assert.Equal(2, registers);
				Assert.Equal(trial, (byte[])Registry.ClassesRoot.OpenSubKey(path).GetValue(null));
				Assert.Equal(0, LicenseInfo.lic_level);
				owner.Close();
			}
			finally
			{
				Registry.ClassesRoot.DeleteSubKeyTree(path, false);
			}
		}

		[Fact]
		public void ServiceWizardReportsTheChangesErrorAndGoesBack()
		{
			ServiceWizardForm f = new ServiceWizardForm("service.htm", "ftp.chm");
			f.Show();
			// Next applies the configuration. That fails here, and the single message box Gui
			// records must match the second status row.
			Gui.Invoke(Gui.Get<Button>(f, "btnNext"), "OnClick", EventArgs.Empty);
			string[] status = Gui.Field<ListView>(f, "lvwStatus").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
			Assert.Equal("Changing configuration...", status[0]);
			Assert.Equal(gui.Messages.Single(), status[1]);
			Assert.Equal("Finished", Gui.Get<Button>(f, "btnNext").Text);

			// Back returns to the log-on panel, the first page, where Back itself is disabled.
			Gui.Invoke(Gui.Get<Button>(f, "btnBack"), "OnClick", EventArgs.Empty);
			Assert.True(Gui.Get<Panel>(f, "pnlLogOn").Visible);
			Assert.False(Gui.Get<Button>(f, "btnBack").Enabled);
			f.Close();
		}

		[Fact]
		public void TailListsTheLinesAddedToAFile()
		{
			string path = TempFile("tail.log");
			File.WriteAllText(path, "before\n");
			Form f = new Form();
			ListView lvw = new ListView();
			f.Controls.Add(lvw);
			f.Show();
			// Tail reports only lines appended after it starts, so "before" never appears.
			Tail tail = new Tail(path, lvw);
			File.AppendAllText(path, "one\ntwo\n");
			Gui.Wait(() => lvw.Items.Count == 2);
			Assert.Equal(new[] { "one", "two" }, lvw.Items.Cast<ListViewItem>().Select(i => i.Text));

			// Stopped while a line waits for the list's thread, Stop returns; a tail thread still
			// waiting after 10 s is ended so the test can fail.
			File.AppendAllText(path, "three\n");
			// The pause lets the tail thread read "three" and block while handing it to the list's
			// thread, which is this test thread and is not pumping messages.
			System.Threading.Thread.Sleep(2000);
			System.Threading.Thread thread = Gui.Field<System.Threading.Thread>(tail, "tailThread");
			DateTime start = DateTime.Now;
			// When the using block ends, disposing the timer cancels the pending abort once Stop
			// has returned.
			using (new System.Threading.Timer(_ => thread.Abort(), null, 10000, -1))
				tail.Stop();
			Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(10));
			f.Close();
			File.Delete(path);
		}

		[Fact]
		public void ExportWritesTitleHeaderAndRowsWithoutCommas()
		{
			TalsatiaListView lvw = new TalsatiaListView();
			lvw.Columns.Add("Name", 100, HorizontalAlignment.Left);
			lvw.Columns.Add("Size", 100, HorizontalAlignment.Left);
			lvw.Items.Add(new ListViewItem(new[] { "a,b", "1,024 KB" }));
			lvw.Items.Add(new ListViewItem(new[] { "c", "5" }));
			string path = TempFile("export.csv");
			// Export writes the title, a blank line, and the headers joined by a comma and a
			// space. Each row follows with commas taken out of the cell texts, so "1,024 KB"
			// becomes "1024 KB".
			lvw.Export("Sizes", path);
			Assert.Equal(new[] { "Sizes", "", "Name, Size", "ab, 1024 KB", "c, 5" }, File.ReadAllLines(path));
			File.Delete(path);
		}

		[Fact]
		public void ComboBoxHistoryIsNewestFirstWithoutRepeatsAndKeepsSixteen()
		{
			// Each SaveItem puts the current text at the front. Saving host5 again moves it to the
			// front instead of adding a copy. The registry keeps sixteen entries, so after host5
			// is re-saved, host2 and host1 are dropped.
			string key = NVS.REG_PATH + @"\History";
			TalsatiaComboBox combo = new TalsatiaComboBox();
			for (int i = 1; i <= 18; i++)
			{
				combo.Text = "host" + i;
				combo.SaveItem(key);
			}
			Assert.Equal(Enumerable.Range(0, 18).Select(i => "host" + (18 - i)), combo.Items.Cast<string>());
			combo.Text = "host5";
			combo.SaveItem(key);

			string[] expected = new[] { 5, 18, 17, 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 4, 3 }.Select(i => "host" + i).ToArray();
			TalsatiaComboBox loaded = new TalsatiaComboBox();
			loaded.LoadItems(key);
			Assert.Equal(expected, loaded.Items.Cast<string>());
		}
	}
}
