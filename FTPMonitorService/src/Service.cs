/*
 * Runs as a Windows service that, for each configured profile, walks an FTP directory tree,
 * measures the total bytes used, emails warning or critical alerts when thresholds are crossed and
 * can append the size to a history file. Main fills the shared NVS settings and starts the
 * service. RunTask receives the current time in ticks and hands each profile to HandleProfile,
 * which polls only profiles that are due and then stores their LastTime and NextTime. PollProfile
 * keeps its FtpClient in the ftp field so that OnStop can close it.
 */
using System;
using System.ServiceProcess;
using System.Net;
using System.IO;
using System.Text;

using Talsatia.Common;

namespace Talsatia.FTPMonitor
{
	public class Service : WinSrv
	{
		/// <summary>
		/// Holds the client from the latest poll, replaced on every poll; OnStop closes whichever
		/// one is current.
		/// </summary>
		private FtpClient ftp;

		static void Main(string[] args)
		{
			try
			{
				Service srv = new Service();
				NVS.REG_PATH += @"FTPMonitor";
				NVS.SERVICE_NAME = "FTPMonitor";
				NVS.LOG_FILE = "FTPMonitor.log";
				srv.ServiceName = NVS.SERVICE_NAME;
				srv.Start(args);
			}
			catch(Exception e)
			{
				// Any failure while building or starting the service only writes its message to
				// standard error.
				Console.Error.WriteLine(e.Message);
			}
		}
 
		protected override void InitializeService()
		{

		}

		protected override void RunTask(long currentTime)
		{
			// Profiles are read afresh on each call, so changes made between runs are picked up.
			Profile[] profiles = Profile.GetProfiles();

			for(int i=0; i<profiles.Length; i++)
			{
				// Shutdown is checked only between profiles, so a profile that is already being
				// polled finishes first.
				if (bRun == false)
				{
					Talsatia.Common.Logger.Log(Priority.Info, "Service was signaled to shutdown. Exiting scheduled routine.");
					return;
				}

				HandleProfile(profiles[i], currentTime);
			}
		}


		protected override void OnStop()
		{
			if (ftp != null)
				ftp.Close();

			base.OnStop ();
		}

		private void HandleProfile(Profile profile, long currentTime)
		{
			try
			{
				// This throw goes to the catch below, which logs an empty name when the profile
				// itself is null.
				if (profile == null || profile.Name == null || profile.Name == "")
					throw new Exception("Profile name missing.");

				if (profile.Enabled == false)
				{
					if (bDebug) Logger.Log(Priority.Debug, "Monitoring disabled '"+ profile.Name +"'");
					return;
				}
				
				long nextTime = profile.NextTime;
				// A profile is due when its NextTime is at or before now; for example, NextTime
				// equal to currentTime polls on this run.
				if (nextTime <= currentTime)
				{
					Logger.Log(Priority.Info, "Polling '"+ profile.Name +"'...");

					// If the poll throws, LastTime and NextTime keep their old values, so the
					// profile is still due and is retried on the next run.
					PollProfile(profile, currentTime);

					// This is set only after polling, so any alert mailed during this poll shows
					// the previous poll's time, or N/A on a first poll.
					profile.LastTime = currentTime;
					DateTime dt =  new DateTime(currentTime);
					Logger.Log(Priority.Debug, "Set last time. Profile: "+ profile.Name +" Time: "+ dt.ToString());

					nextTime = Schedule.CalculateNextTime(currentTime, profile.Schedule);

					profile.NextTime = nextTime;
					dt = new DateTime(nextTime);
					Logger.Log(Priority.Debug, "Set next time. Profile: "+ profile.Name +" Time: "+ dt.ToString());
				}
			}
			catch(Exception ex)
			{
				Logger.Log(Priority.Err, "Profile: " + (profile == null ? "" : profile.Name) + " Error: " + ex.Message);
			}
		}
		
		private void PollProfile(Profile profile, long currentTime)
		{
			this.ftp = new FtpClient(profile);
			// The returned item's Size is the total in bytes that both thresholds are compared
			// against.
			DirectoryListItem dli = this.ftp.Recurse();

			// Critical is checked before warning. An alert is sent only while AlertState is below
			// that level, so later polls above the threshold do not send it again. Once the state
			// reaches CRITICAL, the warning check below is skipped. An alert that could not be
			// mailed leaves the state as it was, so the next poll sends it again.
			if (profile.CriticalAlert && profile.AlertState < AlertState.Critical)
			{
				// The threshold is turned into bytes from its value and units, and the alert fires
				// when Size is equal to or greater than it.
				ulong criticalBytes = BinarySizeFormat.ConvertToBytes(profile.CriticalThreshold, profile.CriticalUnits);
				if (criticalBytes <= dli.Size)
				{
					if (FireCriticalAlert(profile, dli))
						profile.AlertState = AlertState.Critical;
				}
			}
			
			// If the critical mail failed, this warning can still fire in the same poll;
			// AlertState then becomes Warning, which is still below Critical, so the critical
			// alert is tried again next poll.
			if (profile.WarningAlert && profile.AlertState < AlertState.Warning) 
			{
				ulong warningBytes = BinarySizeFormat.ConvertToBytes(profile.WarningThreshold, profile.WarningUnits);
				if (warningBytes <= dli.Size)
				{
					if (FireWarningAlert(profile, dli))
						profile.AlertState = AlertState.Warning;
				}
			}
		
			// History is written on every poll when enabled, whether or not an alert was sent.
			if (profile.Append)
			{
				AppendToHistoryFile(profile, dli, currentTime);
			}
		}

		/// <summary>
		/// Returns true when every enabled mail was sent, and also when none is enabled. If the
		/// first mail goes out and the second throws, it returns false, so both are sent again on
		/// the next poll.
		/// </summary>
		private bool FireCriticalAlert(Profile profile, DirectoryListItem dli)
		{
			String totalUsedSpace = BinarySizeFormat.Format(dli.Size);

			try
			{
				Logger.Log(Priority.Debug, "Firing critical alert for '"+ profile.Name +"'...");

				// The sender address is built from the local machine's host name.
				String hostName = Dns.GetHostName();
				SMTPMail mail = new SMTPMail();
				mail.Host = NVS.MailHost;
				mail.Username = NVS.MailUser;
				mail.Password = NVS.MailPswd;
				mail.From = "FTPMonitor@" + hostName;
				mail.FromName = "FTPMonitor";

				if (profile.CriticalEmail1)
				{
					String User;
					if (profile.Anonymous)
						User = "anonymous";
					else 
						User = profile.User;

					String LastTime;
					// A LastTime of zero means the profile has never finished a poll.
					if (profile.LastTime == 0)
						LastTime = "N/A";
					else
					{
						DateTime dt = new DateTime(profile.LastTime);
						LastTime = dt.ToString();
					}

					StringBuilder msgbody = new StringBuilder();
					msgbody.Append("----------------------------------------\r\n");
					msgbody.Append("CRITICAL ALERT!!!\r\n");
					msgbody.Append("----------------------------------------\r\n");
					msgbody.Append(profile.Name + "s crossed the critical threshold.\r\n");
					msgbody.Append("\r\n");
					msgbody.Append("Host:         " + profile.Host + "\r\n");
					msgbody.Append("Port:         " + profile.Port + "\r\n");
					msgbody.Append("Direcotry:    " + profile.Dir + "\r\n");
					msgbody.Append("User:         " + User + "\r\n");
					msgbody.Append("Space Used:   " + totalUsedSpace + "\r\n");
					msgbody.Append("Last Checked: " + LastTime + "\r\n");

					mail.Subject = profile.Critical_Email_1_Subject;
					mail.Message = msgbody.ToString();
					mail.To = profile.CriticalEmail1Addr;
					mail.SendMail();
					Logger.Log(Priority.Info, "Emailed critical alert. Profile: '"+ profile.Name +"' Email: '"+ profile.CriticalEmail1Addr +"'");
				}

				if (profile.CriticalEmail2)
				{
					// The same mail object is reused, so the subject, body and recipient are
					// overwritten; this recipient gets the profile's own body text, not the
					// generated report.
					mail.Subject = profile.Critical_Email_2_Subject;
					mail.Message = profile.Critical_Email_2_Body;
					mail.To = profile.CriticalEmail2Addr;
					mail.SendMail();
					Logger.Log(Priority.Info, "Emailed critical alert. Profile: '"+ profile.Name +"' Email: '"+ profile.CriticalEmail2Addr +"'");
				}

				return true;
			}
			catch(Exception ex)
			{
				Logger.Log(Priority.Info, "Unable to email critical alert. Profile: '"+ profile.Name +"' Total Space Used: '"+ totalUsedSpace +"' Error: "+ ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Works the same way as FireCriticalAlert, using the warning subjects, addresses and
		/// wording.
		/// </summary>
		private bool FireWarningAlert(Profile profile, DirectoryListItem dli)
		{
			String totalUsedSpace = BinarySizeFormat.Format(dli.Size);

			try
			{
				Logger.Log(Priority.Debug, "Firing warning alert for '"+ profile.Name +"'...");

				String hostName = Dns.GetHostName();
				SMTPMail mail = new SMTPMail();
				mail.Host = NVS.MailHost;
				mail.Username = NVS.MailUser;
				mail.Password = NVS.MailPswd;
				mail.From = "FTPMonitor@" + hostName;
				mail.FromName = "FTPMonitor";

				if (profile.WarningEmail1)
				{
					String User;
					if (profile.Anonymous)
						User = "anonymous";
					else 
						User = profile.User;

					String LastTime;
					if (profile.LastTime == 0)
						LastTime = "N/A";
					else
					{
						DateTime dt = new DateTime(profile.LastTime);
						LastTime = dt.ToString();
					}

					StringBuilder msgbody = new StringBuilder();
					msgbody.Append("----------------------------------------\r\n");
					msgbody.Append("WARNING ALERT!!!\r\n");
					msgbody.Append("----------------------------------------\r\n");
					msgbody.Append(profile.Name + "s crossed the warning threshold.\r\n");
					msgbody.Append("\r\n");
					msgbody.Append("Host:         " + profile.Host + "\r\n");
					msgbody.Append("Port:         " + profile.Port + "\r\n");
					msgbody.Append("Direcotry:    " + profile.Dir + "\r\n");
					msgbody.Append("User:         " + User + "\r\n");
					msgbody.Append("Space Used:   " + totalUsedSpace + "\r\n");
					msgbody.Append("Last Checked: " + LastTime + "\r\n");

					mail.Subject = profile.Warning_Email_1_Subject;
					mail.Message = msgbody.ToString();
					mail.To = profile.WarningEmail1Addr;
					mail.SendMail();
					Logger.Log(Priority.Info, "Emailed warning alert. Profile: '"+ profile.Name +"' Email: '"+ profile.WarningEmail1Addr +"'");
				}

				if (profile.WarningEmail2)
				{
					mail.Subject = profile.Warning_Email_2_Subject;
					mail.Message = profile.Warning_Email_2_Body;
					mail.To = profile.WarningEmail2Addr;
					mail.SendMail();
					Logger.Log(Priority.Info, "Emailed warning alert. Profile: '"+ profile.Name +"' Email: '"+ profile.WarningEmail2Addr +"'");
				}

				return true;
			}
			catch(Exception ex)
			{
				Logger.Log(Priority.Info, "Unable to email warning alert. Profile: '"+ profile.Name +"' Total Space Used: '"+ totalUsedSpace +"' Error: "+ ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Adds one line per poll with the poll time and the total size in bytes, separated by a
		/// comma.
		/// </summary>
		private void AppendToHistoryFile(Profile profile, DirectoryListItem dli, long currentTime)
		{
			StreamWriter sw = null;
			try
			{
				Logger.Log(Priority.Debug, "Appending results to file. Profile: "+ profile.Name +" Total used space: "+ dli.Size +" Bytes");

				// Create our prifile directory if it doesn't exist.
				FileInfo fi = new FileInfo(profile.File);
				// The folder holding the history file is created first, because File.AppendText
				// creates a missing file but not a missing folder.
				DirectoryInfo di = new DirectoryInfo(fi.DirectoryName);
				if (di.Exists == false)
					di.Create();

				DateTime dt = new DateTime(currentTime);
				// HH gives 24-hour time and the stamp stops at minutes, so two polls in the same
				// minute get the same stamp.
				String datetime = dt.ToString("MM/dd/yyyy HH:mm");
				String line = datetime +", "+ dli.Size;
				
				sw = File.AppendText(profile.File);
				sw.WriteLine(line);
				sw.Flush();

				Logger.Log(Priority.Info, "Appended results to file. Profile: "+ profile.Name +" Total used space: "+ dli.Size +" Bytes");
			}
			catch (Exception ex)
			{
				// The error is only logged, so a failed write does not stop HandleProfile from
				// updating the profile's times.
				Logger.Log(Priority.Err, "Unable to write resutls to file. Prifile: '"+ profile.Name +"' Total used space: '"+ dli.Size +" Bytes'" +"File: '"+profile.File+"' Error: '"+ex.Message+"'");
			}
			finally
			{
				// The writer is closed even when the write or flush failed.
				if (sw != null)
				{
					sw.Close();
				}
			}
		}
	}
}
