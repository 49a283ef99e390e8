/*
 * Saves profiles of the service's Profile type to the registry under NVS.REG_PATH, then loads them
 * back and checks each field, the password's encryption and the e-mail templates. AlertState and
 * LastTime are set after Save, yet Load returns them, so those two are written as soon as they are
 * set. The shared template defaults are static, so a value set here is seen by every profile.
 */
extern alias service;
using System;
using System.IO;
using System.Linq;
using Talsatia.Common;
using Xunit;
using Profile = service::Talsatia.FTPMonitor.Profile;
using AlertState = service::Talsatia.FTPMonitor.AlertState;

namespace FTPMonitor.Tests
{
	public class ProfileTests : TestEnv
	{
		[Fact]
		public void SaveLoadAndDelete()
		{
			Profile p = new Profile();
			p.Name = "site";
			Assert.Equal(AlertState.OK, p.AlertState);
			p.Host = FtpHost;
			p.Port = FtpPort;
			p.Anonymous = false;
			p.User = FtpUser;
			p.Pswd = FtpPswd;
			p.Dir = "/pub";
			p.Enabled = false;
			p.Schedule = "daily=23:59";
			p.WarningAlert = true;
			p.WarningThreshold = 5000000000;
			p.WarningUnits = "Megabytes";
			p.CriticalEmail2 = true;
			p.CriticalEmail2Addr = "ops@example.com";
			p.Append = true;
			p.File = "/var/tmp/site.csv";
			p.Save();
			// Changed after Save on purpose, to show that these two values are stored without
			// another Save.
			p.AlertState = AlertState.Critical;
			p.LastTime = 42;

			Assert.Equal(new[] { "site" }, Profile.GetProfiles().Select(x => x.Name));
			Profile l = Profile.Load("site");
			Assert.Equal(FtpHost, l.Host);
			Assert.Equal(FtpPort, l.Port);
			Assert.False(l.Anonymous);
			Assert.Equal(FtpUser, l.User);
			Assert.Equal(FtpPswd, l.Pswd);
			Assert.Equal("/pub", l.Dir);
			Assert.False(l.Enabled);
			Assert.Equal("daily=23:59", l.Schedule);
			// NextTime is computed at load time from the schedule. The tolerance of 600000000
			// ticks, 60 seconds, covers the clock moving between the two calls.
			Assert.Equal(Schedule.CalculateNextTime(DateTime.Now.Ticks, "daily=23:59"), l.NextTime, 600000000.0);
			Assert.True(l.WarningAlert);
			// 5000000000 is beyond the range of a 32-bit int and still round-trips.
			Assert.Equal(5000000000UL, l.WarningThreshold);
			Assert.Equal("Megabytes", l.WarningUnits);
			Assert.True(l.CriticalEmail2);
			Assert.Equal("ops@example.com", l.CriticalEmail2Addr);
			Assert.True(l.Append);
			Assert.Equal("/var/tmp/site.csv", l.File);
			Assert.Equal(AlertState.Critical, l.AlertState);
			Assert.Equal(42, l.LastTime);

			// The password is kept encrypted; one stored as plain text still loads.
			var key = NVS.OpenLocalMachineRegistryKey(NVS.REG_PATH + @"\site");
			Assert.NotEqual(FtpPswd, key.GetValue("pswd"));
			key.SetValue("pswd", "plain");
			key.Close();
			Assert.Equal("plain", Profile.Load("site").Pswd);

			l.Delete();
			Assert.Empty(Profile.GetProfiles());
		}

		[Fact]
		public void NameWithAForbiddenCharacterIsRefused()
		{
			Profile p = new Profile();
			// Profiles are stored under REG_PATH plus the name, where a backslash would start a
			// subkey, so such a name is refused.
			Assert.ThrowsAny<Exception>(() => p.Name = @"a\b");
			p.Name = "ok";
			// File defaults to History plus name.csv. Both sides are normalised to backslashes so
			// the check holds with either separator.
			Assert.EndsWith(Path.Combine("History", "ok.csv").Replace('/', '\\'), p.File.Replace('/', '\\'));
		}

		[Fact]
		public void TemplatesFallBackToSharedDefaultsThenBuiltInsAndReplaceTags()
		{
			Profile fresh = new Profile();
			fresh.Name = "site";
			// With no template set, the built-in subject and body fill in the profile name.
			Assert.Equal("FTPMonitor Warning Alert - site", fresh.Warning_Email_1_Subject);
			Assert.Equal("site exceeded critical threshold", fresh.Critical_Email_2_Body);

			Profile.Default_Warning_Email_2_Body_Tag = "<NAME> at <WARNING_THREHSHOLD> on <SCHEDULE>";
			fresh.WarningThreshold = 5;
			fresh.WarningUnits = "Megabytes";
			fresh.Schedule = "daily=06:00";
			// Each tag is replaced: NAME with site, the threshold of 5 Megabytes with 5.00 MB, and
			// SCHEDULE with the schedule text.
			Assert.Equal("site at 5.00 MB on daily=06:00", fresh.Warning_Email_2_Body);

			fresh.Save();
			Profile saved = Profile.Load("site");
			saved.CriticalThreshold = 2048;
			saved.CriticalUnits = "Kilobytes";
			// A saved profile without a value of its own takes the shared default.
			Assert.Equal("<NAME> at <WARNING_THREHSHOLD> on <SCHEDULE>", saved.Warning_Email_2_Body_Tag);
			saved.Critical_Email_1_Subject_Tag = "<CRITICAL_THREHSHOLD> used by <NAME>";
			// 2048 Kilobytes is shown as 2048 KB.
			Assert.Equal("2048 KB used by site", saved.Critical_Email_1_Subject);
			// An empty value of its own falls back to the built-in text.
			saved.Warning_Email_1_Subject_Tag = "";
			Assert.Equal("FTPMonitor Warning Alert - site", saved.Warning_Email_1_Subject);
		}
	}
}
