/*
 * Checks pieces of the window program one at a time: the list sort comparer, the checks behind the
 * properties form's OK button, the schedule control, closing the status window from another
 * thread, and the trial licence. The Gui helper reaches controls by name and invokes their
 * protected handlers. gui.Messages collects the message texts shown, which is how the OK checks
 * read each refusal.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Talsatia.Common;
using Talsatia.FTPMonitor;
using Xunit;

namespace FTPMonitor.Tests
{
	/// <summary>The rules the window program's jobs rest on.</summary>
	public class WindowRulesTests : TestEnv
	{
		readonly Gui gui = new Gui();

		public override void Dispose()
		{
			gui.Dispose();
			base.Dispose();
		}

		[Fact]
		public void ComparerKeepsFoldersFirstInBothDirectionsAndBreaksTiesByName()
		{
			MainForm form = new MainForm();
			Func<string, ulong, ListViewItem> dir = (name, size) =>
			{
				DirectoryListItem dli = new DirectoryListItem();
				dli.Name = name;
				dli.Size = size;
				dli.ListItems = new ListItem[0];
				return new DirectoryListViewItem(new DirectoryTreeNode(form, null, dli));
			};
			Func<string, ulong, ListViewItem> file = (name, size) =>
			{
				FileListItem fli = new FileListItem();
				fli.Name = name;
				fli.Size = size;
				return new FileListViewItem(fli);
			};
			// Two folders of 5 bytes and three files of 10, 30 and 10 bytes, given out of order.
			ArrayList items = new ArrayList { file("f2", 10), dir("d2", 5), file("f1", 30), dir("d1", 5), file("f3", 10) };
			ListViewItemComparer comparer = new ListViewItemComparer();
			Func<string> sorted = () =>
			{
				items.Sort(comparer);
				return string.Join(" ", items.Cast<ListViewItem>().Select(i => i.Text));
			};

			comparer.Column = 1;
			// By size ascending, folders come first, with d1 before d2 on the tied size; then
			// files f2 and f3, tied at 10, come before f1 at 30.
			Assert.Equal("d1 d2 f2 f3 f1", sorted());
			comparer.Ascending = false;
			// Descending reverses both the size order and the name tie-break, but folders still
			// come first.
			Assert.Equal("d2 d1 f1 f3 f2", sorted());
			comparer.Column = 0;
			// By name descending, folders still come first.
			Assert.Equal("d2 d1 f3 f2 f1", sorted());
		}

		[Fact]
		public void PropertiesRefuseBadThresholdsAndMissingAddressesThenSave()
		{
			PropertiesForm f = new PropertiesForm(new Profile());
			f.Show();
			Action<string, string> set = (name, text) => Gui.Get<Control>(f, name).Text = text;
			Action<string, bool> check = (name, on) => Gui.Get<CheckBox>(f, name).Checked = on;
			Func<string> ok = () =>
			{
				int count = gui.Messages.Count;
				Gui.Invoke(Gui.Get<Button>(f, "btnOK"), "OnClick", EventArgs.Empty);
				// Returns the newest message if the click showed one, or null if the form accepted
				// the values.
				return gui.Messages.Count > count ? gui.Messages.Last() : null;
			};
			set("cbxProfile", "site");
			set("txtHost", FtpHost);
			check("chkWarning", true);
			set("txtWarning", "-1");
			Assert.Equal("Invalid warning threshold specified.", ok());
			set("txtWarning", "5");
			Gui.Get<ComboBox>(f, "cbxWarning").SelectedItem = "Megabytes";
			check("chkCritical", true);
			set("txtCritical", "five");
			Assert.Equal("Invalid critical threshold specified.", ok());
			set("txtCritical", "5120");
			Gui.Get<ComboBox>(f, "cbxCritical").SelectedItem = "Kilobytes";
			// 5 Megabytes is 5120 Kilobytes, so a critical threshold of 5120 KB equals the warning
			// and is refused; 5121 passes, so the two are compared in one unit and must differ
			// strictly.
			Assert.Equal("The critical threshold must be greater than the warning theshold.", ok());
			set("txtCritical", "5121");
			check("chkEmail1W", true);
			Assert.Equal("You must specify an email address for the warning threshold.", ok());
			set("txtEmail1W", "ops@example.com");
			check("chkEmail2C", true);
			Assert.Equal("You must specify a PDA friendly email address for the critical threshold.", ok());
			set("txtEmail2C", "pager@example.com");
			check("chkAppend", true);
			set("txtFile", "");
			Assert.Equal("You must specify a filename to append the results to.", ok());
			set("txtFile", TempFile("site.csv"));
			Assert.Null(ok());

			Assert.Equal(DialogResult.OK, f.DialogResult);
			Profile saved = Profile.Load("site");
			// Each threshold is stored in its own units, so the warning stays 5 with Megabytes.
			Assert.Equal(5UL, saved.WarningThreshold);
			Assert.Equal("Megabytes", saved.WarningUnits);
			Assert.Equal(5121UL, saved.CriticalThreshold);
			Assert.Equal("pager@example.com", saved.CriticalEmail2Addr);
			f.Dispose();
		}

		[Fact]
		public void ScheduleControlKeepsTheDailyTimeAndShowsTheLastCheck()
		{
			ScheduleCtrl ctrl = new ScheduleCtrl();
			ctrl.Schedule = "daily=07:45";
			Assert.Equal("daily=07:45", ctrl.Schedule);
			ctrl.Schedule = "weekly=01:00";
			// A schedule the control cannot read leaves the previous one in place.
			Assert.Equal("daily=07:45", ctrl.Schedule);
			Assert.Equal("Last checked: Never", Gui.Get<Label>(ctrl, "lblLastTime").Text);
			ctrl.LastTime = new DateTime(2026, 3, 1, 6, 30, 0).Ticks;
			Assert.Equal("Last checked: " + new DateTime(2026, 3, 1, 6, 30, 0), Gui.Get<Label>(ctrl, "lblLastTime").Text);
		}

		[Fact]
		public void StatusWindowEndsOnACloseThatCameBeforeIt()
		{
			MainForm form = new MainForm();
			// Reading Handle makes the form create its window before another thread calls into it.
			Assert.NotEqual(IntPtr.Zero, form.Handle);
			Thread t = new Thread(form.CloseStatusFormFromThread);
			t.Start();
			t.Join();
			// The close has already come, so this show has to return instead of waiting.
			form.ShowStatusForm("Connecting...");

			// And a close that comes while it is up.
			new Thread(() => { Thread.Sleep(300); form.CloseStatusFormFromThread(); }).Start();
			form.ShowStatusForm("Listing...");
			form.Dispose();
		}

		[Fact]
		public void NewInstallIsATrialAndATrialOlderThanTwentyDaysIsRefused()
		{
			LicenseInfo.REGISTRY_KEY = Guid.NewGuid().ToString().ToUpper();
			LicenseInfo.PRIVATE_KEY = "Test" + Id.Substring(0, 4);
			string path = @"clsid\{" + LicenseInfo.REGISTRY_KEY + "}";
			try
			{
				Assert.True(LicenseInfo.ValidateInstall(null));
				Assert.Equal(0, LicenseInfo.lic_level);

				Action<int> age = days =>
				{
					RegistryKey key = Registry.ClassesRoot.OpenSubKey(path, true);
					byte[] value = (byte[])key.GetValue(null);
					long ticks = DateTime.Now.AddDays(-days).Ticks;
					// Writes the tick count big-endian into bytes 8 to 15 of the key's default
					// value: at i = 0, the shift of 56 puts the top byte first.
					for (int i = 0; i < 8; i++)
						value[8 + i] = (byte)(ticks >> (56 - 8 * i));
					key.SetValue(null, value);
					key.Close();
				};
				age(20);
				Assert.True(LicenseInfo.ValidateInstall(null));
				// A trial twenty days old still passes; at twenty-one days it is refused.
				age(21);
				Assert.False(LicenseInfo.ValidateInstall(null));
			}
			finally
			{
				// Removes the licence key even when an assert fails.
				Registry.ClassesRoot.DeleteSubKeyTree(path, false);
			}
		}
	}
}
