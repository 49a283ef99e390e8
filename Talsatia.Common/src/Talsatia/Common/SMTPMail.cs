/*
 * Sends one plain-text email over SMTP to port 25 through a raw TCP socket. The caller sets Host,
 * From, To, Subject and Message, and optionally Username, Password and FromName. SendMail then
 * opens and greets the server, upgrades to TLS and logs in when credentials are set, and issues
 * MAIL, RCPT, DATA, the headers, the body and the terminator. Every command shares the stream
 * field, which Open may replace with an SslStream. ReadResponse leaves the last reply in result
 * and resultCode, and callers check these right after each SendCommand.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Talsatia.Common
{
	public class SMTPMail
	{
		/// <summary>
		/// Milliseconds; Open applies it to both socket sends and receives.
		/// </summary>
		private const int SOCKET_TIMEOUT = 30000;

		#region Events
		public delegate void PacketHandler ( string packet );
		public event PacketHandler PacketReceived;
		public event PacketHandler PacketSent;
		#endregion

		#region Members
		private string from		   = "";
		private string fromName		= null;
		private string host			= "localhost";
		private string localhost	   = "localhost";
		private string message		= "";
		private string password		= "";
		private string subject		= "";
		private string to			= "";
		private string username       = "";
		/// <summary>
		/// ReadToEOL fills this one byte at a time, so a reply line of 4096 bytes or more throws
		/// "Buffer overflow".
		/// </summary>
		private byte[] buffer			= new byte[4096];
		private int    bytes			= 0;
		private int    resultCode		= 0;
		private string[] toList;
		private Socket clientSocket;
		private Stream stream;
		private string result			= "";
		#endregion

		#region Constructors
		public SMTPMail()
		{
			try
			{
				// If the lookup fails, localhost keeps "localhost", which is the name sent with
				// HELO and EHLO.
				localhost = Dns.GetHostByName ( Dns.GetHostName() ).AddressList[0].ToString();
			}
			catch ( Exception )
			{
			}
		}
		#endregion

		#region Public Properties
		public string Host { get { return host; } set { host = value; } }
		public string Username { get { return username; } set { username = value; } }
		public string Password { get { return password; } set { password = value; } }
		public string From { get { return from; } set { from = value.Replace ( " ", "" ); } }
		public string FromName { get { return fromName; } set { fromName = value; } }
		public string To { get { return to; } set { to = value; char [] splitter = { ',', ' ', ';' }; toList = to.Split ( splitter, StringSplitOptions.RemoveEmptyEntries ); } }
		public string[] ToList { get { return toList; } set { toList = value; } }
		public string Subject { get { return subject; } set { subject = value; } }
		public string Message { get { return message; } set { message = value; } }
		#endregion

		#region Public Methods

		public void SendMail ()
		{
			try
			{
				// Open the connection
				Open();

				// Issue the MAIL command
				SendCommand ( "MAIL FROM: <" + singleLine ( from ) + ">", true );

				if ( resultCode != 250 )
					throw new Exception ( result );

				// Issue the RCPT command
				int count = 0;

				// A recipient counts only when the server replies 250; rejected ones are skipped,
				// and at least one must be accepted.
				for ( int i = 0; i < toList.Length; i++ )
				{
					SendCommand ( "RCPT TO: <" + singleLine ( toList[ i ] ) + ">", true );

					if ( resultCode == 250 )
						count++;
				}
				if ( count == 0 )
					throw new Exception ( "No valid recipients specifed" );

				// Issue the DATA command
				SendCommand ( "DATA", true );

				if ( resultCode != 354 )
					throw new Exception ( result );

				// Date: Wed, 10 Sep 2003 13:14:44 
				sendDate();
				// Headers and body are written without reading replies, because the server answers
				// only once the terminator ends DATA.
				sendFrom();

				// Loop thru each of the recipients
				for ( int i = 0; i < toList.Length; i++ )
				{
					// Genreate the To: lines
					SendCommand ( "To: " + singleLine ( toList[ i ] ), false );
				}
				
				// Subject: This is a subject
				sendSubject();

				// MIME-Version: 1.0
				sendMime();
				// Content-Type: text/plain; charset="us-ascii"; format=flowed
				sendContentType();
				
				// The body
				sendMessage();
				
				// Terminate the session
				sendTerminator();

				// This 250 is the server's reply to the terminator, meaning it accepted the
				// message.
				if ( resultCode != 250 )
				{
					throw new Exception ( result );
				}

				// Close session
				sendQuit();
			}
			finally
			{
				// Close connection
				clientSocket.Close();
			}
		}

		/// <summary>
		/// FromName is not reset here, so a value from an earlier call still goes into the From
		/// header.
		/// </summary>
		public void SendMail ( string host, string from, string to, string subject, string message )
		{
			Host = host;
			From = from;
			To = to;
			Subject = subject;
			Message = message;

			SendMail ();
		}

		public void SendMail ( string host, string from, string fromName, string to, string subject, string message )
		{
			FromName = fromName;
			SendMail ( host, from, to, subject, message );
		}

		/// <summary>
		/// Runs the greeting and any TLS login, then quits, so it checks the connection and
		/// credentials without sending mail.
		/// </summary>
		public void Test ()
		{
			try
			{
				// Open the connection
				Open();

				// Close session
				sendQuit();
			}
			finally
			{
				// Close connection
				clientSocket.Close();
			}
		}

		#endregion

		#region Private Methods
		private void Open()
		{
			try
			{
				// Create the socket
				clientSocket = new Socket ( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				clientSocket.SetSocketOption ( SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, SOCKET_TIMEOUT );
				clientSocket.SetSocketOption ( SocketOptionLevel.Socket, SocketOptionName.SendTimeout, SOCKET_TIMEOUT );

				// Determine the IPAddress for the host
				IPAddress hostadd = Dns.Resolve ( host ).AddressList [ 0 ];
				
				// Create the endpoint for the socket
				IPEndPoint EPhost = new IPEndPoint ( hostadd, 25 );

				// Connect the socket
				clientSocket.Connect ( EPhost );
				// SendCommand and ReadResponse read and write only through this field, so
				// replacing it later moves all traffic onto the new stream.
				stream = new NetworkStream ( clientSocket );
			}
			catch ( Exception )
			{
				// Any resolve or connect failure is replaced by this one message, and the original
				// exception is dropped.
				throw new Exception ( "Unable to connect to SMTP server '" + host + ":25'" );
			}

			// Check the connection
			ReadResponse();
			
			if ( resultCode != 220 )
				throw new Exception ( result );

			// Credentials are used only when both username and password are non-empty; otherwise a
			// plain HELO is sent.
			if ( username != null && username.Length > 0 && password != null && password.Length > 0 )
			{
				SendCommand ( "EHLO " + localhost, true );
				if ( resultCode != 250 )
					throw new Exception ( result );

				// The credentials go only over TLS: STARTTLS, then EHLO again on the encrypted
				// stream, which checks the server's certificate for the host name.
				SendCommand ( "STARTTLS", true );
				if ( resultCode != 220 )
					throw new Exception ( result );

				// The SslStream wraps the existing plain stream, so encryption runs over the same
				// socket.
				SslStream ssl = new SslStream ( stream );
				ssl.AuthenticateAsClient ( host );
				stream = ssl;

				// SMTP discards the earlier EHLO state after STARTTLS, so the greeting is repeated
				// on the encrypted stream.
				SendCommand ( "EHLO " + localhost, true );
				if ( resultCode != 250 )
					throw new Exception ( result );

				// Authenticate the user
				// User: AUTH LOGIN
				SendCommand ( "AUTH LOGIN", true );
				// The server answers 334 to prompt for the username and then the password, and 235
				// once the login succeeds.
				if ( resultCode != 334 )
					throw new Exception ( result );

				// User: followed by the username, base 64 encoded
				string user = Convert.ToBase64String ( Encoding.ASCII.GetBytes ( username.ToCharArray() ) );
				SendCommand ( user, true );
				if ( resultCode != 334 )
					throw new Exception ( result );

				// Password: followed by the password, base 64 encoded
				string pass = Convert.ToBase64String ( Encoding.ASCII.GetBytes ( password.ToCharArray() ) );
				// The third argument replaces the logged text, so the encoded password never
				// reaches the events or the console.
				SendCommand ( pass, true, "********" );
				if ( resultCode != 235 )
					throw new Exception ( result );
			}
			else
			{
				SendCommand ( "HELO " + localhost, true );
				if ( resultCode != 250 )
					throw new Exception ( result );
			}
		}

		/// <summary>
		/// A '-' as the fourth character marks a continuation line, so it reads the next line
		/// recursively. Both levels then parse the final line, so "250-SIZE" followed by "250 HELP"
		/// leaves result "250 HELP" and code 250.
		/// </summary>
		private void ReadResponse()
		{
			result = ReadToEOL();
			if ( PacketReceived != null )
				PacketReceived ( "RECV: " + result );

			Console.WriteLine ( "RECV: " + result );

			if ( result.Length < 3 )
			{
				resultCode = -1;
				throw new Exception ( "Invalid response" );
			}
			
			if ( result.Length > 3 && result.ToCharArray()[ 3 ] == '-' )
			{
				// We have a multi-line response
				ReadResponse();
			}

			// Int32.Parse throws if the first three characters are not digits.
			resultCode = Int32.Parse ( result.Substring ( 0, 3 ) );
		}

		/// <summary>
		/// Reads single bytes so that no bytes of the next reply are consumed, and returns the line
		/// without CR LF. For "220 ok\r\n" it stops at index 7, where byte 10 follows byte 13, and
		/// returns the 6 bytes "220 ok".
		/// </summary>
		private string ReadToEOL()
		{
			bytes = 0;

			while ( bytes < buffer.Length )
			{
				// Read 1-byte at a time & check for EOL marker
				if ( stream.Read ( buffer, bytes, 1 ) == 1 )
				{
					// \r\n is our EOL
					if ( bytes > 0 && buffer[ bytes ] == 10 && buffer[ bytes - 1 ] == 13 )
						return Encoding.ASCII.GetString ( buffer, 0, bytes - 1 );
				}
				else
				{
					// A read that returns anything other than one byte, such as 0 when the peer
					// closes, ends here.
					throw new Exception ( "Socket error" );
				}
				bytes++;
			}
            
			throw new Exception ( "Buffer overflow" );
		}

		private void SendCommand ( string command, bool getResponse, string logText = null )
		{
			// The CR LF is added here for every command. ASCII encoding turns non-ASCII characters
			// into '?'.
			Byte[] bytes = Encoding.ASCII.GetBytes ( (command + "\r\n").ToCharArray() );
			stream.Write ( bytes, 0, bytes.Length );

			string shown = logText ?? command;

			if ( PacketSent != null )
				PacketSent ( "SEND:" + shown );

			Console.WriteLine ( "SEND:" + shown );
			if ( getResponse )
				ReadResponse();
		}

		private void sendContentType ()
		{
			// The extra CR LF plus the one SendCommand adds produces the empty line that separates
			// the headers from the body.
			SendCommand ( "Content-Type: text/plain; charset=\"us-ascii\"; format=flowed\r\n", false );
		}

		private void sendDate()
		{
			// Example: Date: Wed, 10 Sep 2003 13:14:44 
			DateTime now;
			// The time is converted to UTC to match the fixed +0000 offset below.
			now = DateTime.Now.ToUniversalTime();

			string [] days		= { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
			string   wd		  = days[ (int)now.DayOfWeek ];
			int	  d		  = now.Day;
            // Day, hour, minute and second are padded to two digits, so 9:05:03 is written as
            // "09:05:03".
            string   dd		  = d < 10 ? "0" + d : "" + d;
			string [] months	 = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
			string   MM		  = months[ now.Month-1 ];
			int	  y		  = now.Year;
			int	  h		  = now.Hour;
			string hh		 = h < 10 ? "0" + h : "" + h;
			int	  m		  = now.Minute;
			string mm		 = m < 10 ? "0" + m : "" + m;
			int	  s		  = now.Second;
			string ss		 = s < 10 ? "0" + s : "" + s;

			string dt		 = "Date: " + wd + ", " + dd + " " + MM + " " + y + " " + hh + ":" + mm + ":" + ss + " " + "+0000";

			SendCommand ( dt, false ); 
		}

		private void sendFrom ()
		{
			string FROM;

			if ( fromName == null )
				FROM = "From: " + singleLine ( from );
			else
				FROM = "From: " + singleLine ( fromName ) + " <" + singleLine ( from ) + ">"; 

			SendCommand ( FROM, false );
		}

		private void sendMessage ()
		{
			SendCommand ( dotStuff ( message ), false );
		}

		/// <summary>
		/// Removes CR and LF so that an address or header value cannot start a new protocol or
		/// header line.
		/// </summary>
		private static string singleLine ( string value )
		{
			if ( value == null )
				return value;
			return value.Replace ( "\r", "" ).Replace ( "\n", "" );
		}

		/// <summary>
		/// Normalizes every line ending to CR LF and doubles a leading dot, so ".x" becomes "..x"
		/// and a body line of "." cannot end DATA early.
		/// </summary>
		private static string dotStuff ( string text )
		{
			if ( text == null )
				return text;
			string[] lines = text.Replace ( "\r\n", "\n" ).Replace ( "\r", "\n" ).Split ( '\n' );
			for ( int i = 0; i < lines.Length; i++ )
			{
				if ( lines[ i ].StartsWith ( "." ) )
					lines[ i ] = "." + lines[ i ];
			}
			return string.Join ( "\r\n", lines );
		}

		private void sendTerminator ()
		{
			// With the CR LF that SendCommand adds, this sends "\r\n\r\n.\r\n", and the lone dot
			// line ends DATA; the server's reply is read.
			SendCommand ( "\r\n\r\n.", true );
		}
		
		private void sendMime ()
		{
			SendCommand ( "MIME-Version: 1.0", false );
		}

		private void sendQuit ()
		{
			// The reply to QUIT is not read, because the finally in the caller closes the socket
			// immediately afterwards.
			SendCommand ( "QUIT", false );
		} 

		private void sendSubject ()
		{
			SendCommand ( "Subject: " + singleLine ( subject ), false );
		}
		#endregion
	}
}
