using System;
using System.IO;
using System.Linq;
using Talsatia.Common;
using Xunit;

namespace FTPMonitor.Tests
{
	public class LoggerTests : TestEnv
	{
		/// <summary>
		/// Runs as the entry assembly of an AppDomain of its own, as a program does: Logger keeps
		/// its log beside the entry assembly. args: REG_PATH, LOG_FILE, then PRIORITY:MESSAGE
		/// lines to log, or none to truncate the log.
		/// </summary>
		static void Main(string[] args)
		{
			NVS.REG_PATH = args[0];
			NVS.LOG_FILE = args[1];
			Logger.Start();
			Logger.LogDebug = true;
			foreach (string line in args.Skip(2))
				Logger.Log((Priority)Enum.Parse(typeof(Priority), line.Split(':')[0]), line.Substring(line.IndexOf(':') + 1));
			if (args.Length == 2)
				Logger.TruncateLogFile();
			Logger.Close();
		}

		/// <summary>Runs Main in an AppDomain of its own; the log is beside this assembly.</summary>
		internal static void RunLogger(string logFile, params string[] lines)
		{
			AppDomain domain = AppDomain.CreateDomain("Logger", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.ExecuteAssembly(typeof(LoggerTests).Assembly.Location, new[] { NVS.REG_PATH, logFile }.Concat(lines).ToArray());
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void SyslogHostIsTheLastHostSet()
		{
			Logger.SyslogHost = "127.0.0.1";
			Assert.Equal("127.0.0.1", Logger.SyslogHost);
			Logger.SyslogHost = "localhost";
			Assert.Equal("localhost", Logger.SyslogHost);
		}

		[Fact]
		public void TruncateLogFileTrimsALogPastMaxLogSizeToWholeLines()
		{
			var key = NVS.OpenLocalMachineRegistryKey(NVS.REG_PATH);
			key.SetValue("max_log_size", 1);
			key.Close();
			string logFile = Id + ".log";
			string dir = Path.GetDirectoryName(typeof(LoggerTests).Assembly.Location);
			string path = Path.Combine(dir, logFile);
			// 1.5 MB of 64-byte lines
			File.WriteAllLines(path, Enumerable.Range(0, 24576).Select(i => i.ToString("D8") + new string('x', 55)));
			try
			{
				RunLogger(logFile);

				string[] lines = File.ReadAllLines(path);
				long size = new FileInfo(path).Length;
				Assert.InRange(size, 900000, 1048576 * 0.9 + 1000);
				Assert.Matches("^[0-9]{8}x{55}$", lines[0]);
				Assert.Equal("00024575" + new string('x', 55), lines[lines.Length - 4]);
				Assert.EndsWith("Logging to " + dir + "\\" + logFile, lines[lines.Length - 3]);
				Assert.Matches("^<Notice> .* Truncated log file. .* KB\\(s\\) removed.$", lines[lines.Length - 1]);

				// Below the size nothing is taken away.
				RunLogger(logFile);
				Assert.Equal(lines, File.ReadAllLines(path).Take(lines.Length));
				Assert.DoesNotContain("Truncated", File.ReadAllLines(path).Last());
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
