/*
 * Runs FtpClient's asynchronous connect against the server that TestEnv names, and against a
 * scripted local TCP server that sends a greeting of several lines.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Talsatia.FTPMonitor;
using Xunit;

namespace FTPMonitor.Tests
{
	/// <summary>The FTP client's connect, as the window program starts it.</summary>
	public class FtpClientTests : TestEnv
	{
		/// <summary>
		/// Makes the event-driven connect blocking. The handler fills a nullable flag, Gui.Wait
		/// pumps window messages until it is set, and the handler is then removed so that a second
		/// Connect on the same client does not also set an old closure.
		/// </summary>
		static bool Connect(FtpClient ftp)
		{
			bool? connected = null;
			FtpClient.ConnectHandler done = c => connected = c;
			ftp.ConnectComplete += done;
			ftp.AsynchConnect();
			Gui.Wait(() => connected != null);
			ftp.ConnectComplete -= done;
			return connected.Value;
		}

		[Fact]
		public void ConnectingAgainEndsTheSessionAndStartsANewOne()
		{
			Profile p = new Profile();
			p.Host = FtpHost;
			p.Port = FtpPort;
			FtpClient ftp = new FtpClient(p);
			Assert.True(Connect(ftp));
			Assert.True(Connect(ftp));
			ftp.Close();
		}

		[Fact]
		public void AGreetingOfManyLinesMayHoldLinesWithoutACode()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The server answers SYST with a UNIX reply and every other command with 230, until it
			// reads QUIT or the stream closes.
			Thread server = new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
					// The blank line and the indented line carry no reply code; only "220 Ready",
					// with a space after the code, ends the greeting.
					writer.WriteLine("220-Welcome");
					writer.WriteLine("");
					writer.WriteLine(" to this server.");
					writer.WriteLine("220 Ready");
					for (string line; (line = reader.ReadLine()) != null && line != "QUIT"; )
						writer.WriteLine(line == "SYST" ? "215 UNIX Type: L8" : "230 Logged in");
				}
			});
			server.Start();
			Profile p = new Profile();
			p.Host = FtpHost;
			p.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			FtpClient ftp = new FtpClient(p);
			Assert.True(Connect(ftp));
			ftp.Close();
			// Join returns once Close has made the server loop end.
			server.Join();
			listener.Stop();
		}
	}
}
