using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Talsatia.Common;
using Xunit;

// The tests share NVS's static settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTPMonitor.Tests
{
	/// <summary>
	/// What a test works against: the servers that .ci/servers starts on this machine, a registry
	/// key of the test's own as NVS.REG_PATH, and a folder of its own on the FTP server. Both are
	/// removed by Dispose.
	/// </summary>
	public class TestEnv : IDisposable
	{
		public const string Root = "/tmp/ftpmonitor";
		public const string FtpHost = "localhost";
		public const int FtpPort = 2121;
		public const string FtpUser = "ftpuser";
		public const string FtpPswd = "ftppass";

		public readonly string Id = Guid.NewGuid().ToString("N").Substring(0, 8);

		public TestEnv()
		{
			NVS.REG_PATH = @"SOFTWARE\Talsatia\Test" + Id;
			NVS.MailHost = "localhost";
		}

		/// <summary>The test's folder as the FTP server names it.</summary>
		public string FtpDir { get { return "/" + Id; } }

		/// <summary>Writes a file of the given size below the test's FTP folder.</summary>
		public void FtpFile(string path, int size)
		{
			string full = Path.Combine(Root, "ftp", Id, path);
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			File.WriteAllBytes(full, new byte[size]);
		}

		/// <summary>A mail address of this test's own.</summary>
		public string Address(string name)
		{
			return name + Id + "@example.com";
		}

		/// <summary>The mails the SMTP server received for the address.</summary>
		public static string[] MailsTo(string address)
		{
			return Directory.GetFiles(Path.Combine(Root, "mail", "new"))
				.Select(f => File.ReadAllText(f))
				.Where(m => m.Split('\n').Any(l => l.StartsWith("X-RcptTo: ") && l.Contains(address)))
				.ToArray();
		}

		public string TempFile(string name)
		{
			return Path.Combine(Path.GetTempPath(), Id + name);
		}

		public virtual void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree(NVS.REG_PATH, false);
			Registry.CurrentUser.DeleteSubKeyTree(NVS.REG_PATH, false);
			string dir = Path.Combine(Root, "ftp", Id);
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}
	}
}
