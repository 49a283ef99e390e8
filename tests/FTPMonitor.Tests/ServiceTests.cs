/*
 * Runs the monitoring service's scheduled routine directly, at chosen times, against the FTP and
 * SMTP servers that TestEnv points at. Each test saves profiles under the test's registry key and
 * sets NextTime to 0 so that they are due. It then calls Poll and checks the mails received, the
 * appended history file and the state read back with Profile.Load.
 */
extern alias service;
using System;
using System.IO;
using System.Threading;
using Talsatia.Common;
using Xunit;
using Profile = service::Talsatia.FTPMonitor.Profile;
using AlertState = service::Talsatia.FTPMonitor.AlertState;

namespace FTPMonitor.Tests
{
	public class ServiceTests : TestEnv
	{
		/// <summary>The service, with its scheduled routine in reach.</summary>
		class TestService : service::Talsatia.FTPMonitor.Service
		{
			/// <summary>
			/// Hands RunTask a chosen current time in ticks, so a test controls when profiles are
			/// due without waiting for the schedule.
			/// </summary>
			public void Poll(long currentTime)
			{
				RunTask(currentTime);
			}
		}

		Profile NewProfile(string name)
		{
			Profile p = new Profile();
			p.Name = name;
			p.Host = FtpHost;
			p.Port = FtpPort;
			p.Anonymous = false;
			p.User = FtpUser;
			p.Pswd = FtpPswd;
			p.Dir = FtpDir;
			p.Schedule = "daily=06:30";
			p.Append = true;
			p.File = TempFile(name + ".csv");
			return p;
		}

		[Fact]
		public void PollMailsEachAlertOnceAppendsHistoryAndSchedules()
		{
			FtpFile("a.bin", 5000);
			// 5000 + 3000 = 8000 bytes, with one file in a subfolder; 8000 / 1024 = 7.81 KB lies
			// between the 5 KB warning and the 9 KB critical threshold.
			FtpFile("sub/b.bin", 3000);
			Profile p = NewProfile("site");
			p.WarningAlert = true;
			p.WarningThreshold = 5;
			p.WarningUnits = "Kilobytes";
			p.WarningEmail1 = true;
			p.WarningEmail1Addr = Address("warn");
			p.CriticalAlert = true;
			p.CriticalThreshold = 9;
			p.CriticalUnits = "Kilobytes";
			p.CriticalEmail1 = true;
			p.CriticalEmail1Addr = Address("crit");
			p.Save();
			p.NextTime = 0;

			TestService srv = new TestService();
			DateTime now = new DateTime(2026, 3, 1, 7, 15, 0);
			srv.Poll(now.Ticks);

			string[] warnings = MailsTo(Address("warn"));
			Assert.Single(warnings);
			Assert.Contains("WARNING ALERT!!!", warnings[0]);
			Assert.Contains("Space Used:   7.81 KB", warnings[0]);
			Assert.Contains("Subject: FTPMonitor Warning Alert - site", warnings[0]);
			Assert.Empty(MailsTo(Address("crit")));
			Assert.Equal(new[] { "03/01/2026 07:15, 8000" }, File.ReadAllLines(p.File));

			Profile loaded = Profile.Load("site");
			Assert.Equal(AlertState.Warning, loaded.AlertState);
			Assert.Equal(now.Ticks, loaded.LastTime);
			// The poll at 07:15 is past that day's 06:30, so the next time is 06:30 on the
			// following day.
			Assert.Equal(new DateTime(2026, 3, 2, 6, 30, 0).Ticks, loaded.NextTime);

			// Not due again until the next time: nothing polled.
			srv.Poll(now.AddHours(1).Ticks);
			Assert.Single(File.ReadAllLines(p.File));

			// Past the critical threshold: the critical alert once, the warning not again.
			FtpFile("sub/c.bin", 2000);
			// 2000 more bytes make 10000, past 9 KB (9216); the second forced poll finds the state
			// already Critical and mails nothing more.
			for (int i = 0; i < 2; i++)
			{
				loaded.NextTime = 0;
				srv.Poll(now.AddDays(1).Ticks);
			}
			Assert.Single(MailsTo(Address("crit")));
			Assert.Single(MailsTo(Address("warn")));
			Assert.Equal(AlertState.Critical, Profile.Load("site").AlertState);
			Assert.Equal("03/02/2026 07:15, 10000", File.ReadAllLines(p.File)[2]);
		}

		[Fact]
		public void AnAlertThatCouldNotBeMailedIsSentAtTheNextPoll()
		{
			FtpFile("a.bin", 5000);
			Profile p = NewProfile("site");
			p.CriticalAlert = true;
			p.CriticalThreshold = 1;
			p.CriticalUnits = "Kilobytes";
			p.CriticalEmail1 = true;
			p.CriticalEmail1Addr = Address("crit");
			p.Save();
			p.NextTime = 0;
			// While the mail host is unreachable, the alert state stays OK, so the same alert is
			// tried again at the next poll.
			NVS.MailHost = "nohost.invalid";

			TestService srv = new TestService();
			srv.Poll(new DateTime(2026, 3, 1, 7, 15, 0).Ticks);
			Assert.Equal(AlertState.OK, Profile.Load("site").AlertState);

			NVS.MailHost = "localhost";
			p.NextTime = 0;
			srv.Poll(new DateTime(2026, 3, 2, 7, 15, 0).Ticks);
			Assert.Single(MailsTo(Address("crit")));
			Assert.Equal(AlertState.Critical, Profile.Load("site").AlertState);
		}

		[Fact]
		public void PollSizesOnlyWhatTheServerLetsItEnterAndList()
		{
			// The FTP server refuses to enter a folder named closed and to list one named unlisted.
			FtpFile("a.bin", 100);
			FtpFile("closed/b.bin", 1000);
			FtpFile("unlisted/c.bin", 2000);
			Profile p = NewProfile("site");
			p.Save();
			p.NextTime = 0;

			// Polls on a background thread and fails after 30 seconds, so a hang on a refused
			// folder ends the test instead of blocking the run.
			Thread poll = new Thread(() => new TestService().Poll(new DateTime(2026, 3, 1, 7, 15, 0).Ticks));
			poll.IsBackground = true;
			poll.Start();
			Assert.True(poll.Join(TimeSpan.FromSeconds(30)));
			Assert.Equal(new[] { "03/01/2026 07:15, 100" }, File.ReadAllLines(p.File));
		}

		[Fact]
		public void PollSkipsDisabledAndFailingProfilesWithoutStoppingTheOthers()
		{
			FtpFile("a.bin", 100);
			Profile disabled = NewProfile("disabled");
			disabled.Enabled = false;
			Profile wrong = NewProfile("wrong");
			wrong.Pswd = "not-the-password";
			Profile refused = NewProfile("refused");
			// Port 1 gives a profile whose connection is refused.
			refused.Port = 1;
			Profile good = NewProfile("zgood");
			foreach (Profile p in new[] { disabled, wrong, refused, good })
			{
				p.Save();
				p.NextTime = 0;
			}

			new TestService().Poll(new DateTime(2026, 3, 1, 7, 15, 0).Ticks);

			Assert.Equal(new[] { "03/01/2026 07:15, 100" }, File.ReadAllLines(good.File));
			foreach (Profile p in new[] { disabled, wrong, refused })
			{
				Assert.False(File.Exists(p.File));
				// A failing or disabled profile writes no history and keeps NextTime 0, so it
				// stays due.
				Assert.Equal(0, Profile.Load(p.Name).NextTime);
			}
		}
	}
}
