/*
 * Runs an FTP session over a raw TCP control socket: logging in, changing directory, listing, and
 * walking a directory tree to total its sizes. Results are reported through events. Each public
 * Asynch method checks the connected flag and the state field, sets state, and starts a named
 * thread. That thread runs the matching private worker, sets state back to IDLE, and raises the
 * completion event. Every command goes through SendCommand, which leaves the reply in result and
 * resultCode for the caller to check. currentDirectory is tracked locally, and listItems is
 * replaced by the data-connection thread. Connect must succeed before the other operations.
 * Recurse() does a whole connect, walk and close on the caller's thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Threading;
using System.Windows.Forms;


namespace Talsatia.FTPMonitor
{
	public class FtpClient
	{
		public delegate void StatusHandler(string msg);
		public delegate void SendStatusHandler(string msg);
		public delegate void RecvStatusHandler(string msg);
		public delegate void ConnectHandler(bool connected);
		public delegate void ChangeDirectoryHandler();
		public delegate void ListHandler(ListItem [] lis);
		public delegate void RecursiveListHandler(DirectoryListItem dli);

		/// <summary>
		/// These events are raised from the worker threads, not from the thread that called the
		/// Asynch method. Status fires only while connected, because status() filters on the
		/// connected flag.
		/// </summary>
		public event StatusHandler              Status;
		public event SendStatusHandler          SendStatus;
		public event RecvStatusHandler          RecvStatus;
		public event ConnectHandler             ConnectComplete;
		public event ChangeDirectoryHandler     ChangeDirectoryComplete;
		public event ListHandler                ListComplete;
		public event RecursiveListHandler       RecursiveListComplete;

		private const int       TIMEOUT        =        10;
		/// <summary>
		/// Send and receive timeout in milliseconds, applied to both the control and data sockets,
		/// so a silent server makes a blocking call fail after 30 seconds.
		/// </summary>
		private const int       SOCKET_TIMEOUT =     30000;

		private bool            debug          = false;
		/// <summary>
		/// Holds one control reply line; ReadToEOL throws "Buffer overflow" when no CR LF arrives
		/// within these 512 bytes.
		/// </summary>
		private byte[]          buffer         = new byte[512];
		/// <summary>
		/// result is the last reply line and resultCode its three-digit code, or -1 for a reply
		/// shorter than three characters; callers test resultCode straight after SendCommand.
		/// </summary>
		private string          result;
		private int             bytes;
		private int             resultCode;
		private Socket          clientSocket   ;
		private Socket          dataSocket     ;
		private bool            readFromDataSocket;
		private bool            connected      = false;


		private Profile         profile;

		/// <summary>
		/// Only one operation runs at a time: the Asynch methods refuse to start unless the state
		/// is IDLE, and each thread body resets it to IDLE when its worker returns.
		/// </summary>
		private enum State 
		{
			IDLE,
			CONNECT,
			CLOSE,
			CHDIR,
			LIST,
			RECURSE
		};

		private State           state          = State.IDLE;
		/// <summary>
		/// Target path written by AsynchChangeDirectory and AsynchRecurse before their thread
		/// starts, and read on that thread.
		/// </summary>
		private string          changeToDirectory="";
		/// <summary>
		/// Slash-joined path built up by cwd, for example "/pub/docs"; it is "" before the first
		/// CWD and after close.
		/// </summary>
		private string          currentDirectory="";
		/// <summary>
		/// Replaced by a new array on each listing rather than filled in place, so callers holding
		/// an earlier array keep their own contents.
		/// </summary>
		private ListItem []     listItems      = new ListItem [0];
		/// <summary>
		/// Whole SYST reply line, handed to FtpListResult.ParseList to choose between Unix and DOS
		/// parsing; null until syst succeeds.
		/// </summary>
		private string          system;

		/** constructor.
		 *
		 * @param p FtpClient profile
		 */
		public FtpClient(Profile profile)
		{
			this.profile = profile;
		}

		/** Set/Get debug mode. 
		 *
		 * @param d debug mode
		 * @return debug mode
		 *
		 */
		public  bool             Debug
		{
			get
			{
				return debug;
			}
			set
			{
				debug = value;
			}
		}


		/** Get the current directory. 
		 *
		 * @return the current directory
		 *
		 */
		public string CurrentDirectory
		{
			get
			{
				return currentDirectory;
			}
			set
			{
				// Setting the value only starts the change; the getter still returns the old path
				// until ChangeDirectoryComplete is raised.
				AsynchChangeDirectory(value);
			}
		}

		/** Get the latest directory listing.
		 *
		 * @return the latest directory listing.
		 *
		 */
		public ListItem[]         DirectoryItems
		{
			get
			{
				return listItems;
			}
		}

		/** Check if it is connected to remote FTP server.
		 *
		 * @return true if connected
		 *
		 */
		public bool             IsConnected
		{
			get
			{
				return connected;
			}
		}

		/** Set the profile to use for ftp communication.
		 *
		 * @param p profile
		 * @see Profile
		 *
		 */
		public Profile          Profile
		{
			set
			{
				profile = value;
			}
		}

		/** chdir - Change current directory on the remote server.
		 *
		 * @param dir new directory to change
		 *
		 */
		public void AsynchChangeDirectory(string dir)
		{
			if (connected == false)
				throw new FtpException("Not connected");
			
			if (state != State.IDLE)
				throw new FtpException ("Pending response. State: '" + state + "'"); 

			state              = State.CHDIR;
			// Plain concatenation, with no separator added: Dir "/pub" and dir "/docs" give
			// "/pub/docs".
			changeToDirectory = profile.Dir + dir;

			ThreadStart  ts = new ThreadStart(ChangeDirectoryThread);
			Thread        t = new Thread(ts);
			t.Name          = "CHDIR";

			t.Start();
		}
		public void AsynchConnect()
		{
			if (state != State.IDLE)
				throw new FtpException ("Pending response. State: '" + state + "'");

			// An earlier session ends here, while idle: closed on the worker, it would wait for
			// that same worker to finish.
			close();
			state = State.CONNECT;

			ThreadStart	ts = new ThreadStart(ConnectThread);
			Thread 		t = new Thread(ts);
			t.Name = "CONNECT";

			t.Start();
		}

		public void AsynchList()
		{
			if (connected == false)
				throw new FtpException("Not connected");

			if (state != State.IDLE)
				throw new FtpException ("Pending response. State: '" + state + "'");

			state = State.LIST;

			ThreadStart	ts = new ThreadStart(ListThread);
			Thread 		t = new Thread(ts);
			t.Name = "LIST";

			t.Start();
		}


		public void AsynchRecurse(string dir)
		{
			if (connected == false)
				throw new FtpException("Not connected");

			if (state != State.IDLE)
				throw new FtpException ("Pending response. State: '" + state + "'");

			state              = State.RECURSE;
			changeToDirectory = profile.Dir + dir;

			ThreadStart  ts = new ThreadStart(RecurseThread);
			Thread        t = new Thread(ts);
			t.Name          = "RECURSE";

			t.Start();
		}

		public void Close()
		{
			close();
		}

		/// <summary>
		/// Synchronous walk from profile.Dir. connect() first closes any earlier session, and the
		/// state stays IDLE throughout, so the closing call sends QUIT.
		/// </summary>
		public DirectoryListItem Recurse()
		{
			if (connect())
			{
				changeToDirectory = profile.Dir;
				DirectoryListItem     l = recurse();
				close();
				return l;
			}
			else
				throw new FtpException("Unable to connect to FTP server");
		}

		/// <summary>
		/// Each thread body resets the state before raising its event, so a handler may start the
		/// next operation. The event is skipped if the connection was lost meanwhile.
		/// </summary>
		private void ChangeDirectoryThread()
		{
			changeDirectory(changeToDirectory);
			state  = State.IDLE;

			if (connected == true &&
				ChangeDirectoryComplete != null)
				ChangeDirectoryComplete();
		}

		private void ConnectThread()
		{
			connect();
			state = State.IDLE;

			if  (ConnectComplete != null)
				ConnectComplete(connected);
		}

		private void ListThread()
		{
			list();
			state = State.IDLE;

			if (connected == true &&
				ListComplete != null)
			{
				ListItem[]          l;
				// The handler gets its own copy, unaffected by later listings replacing listItems.
				lock (listItems)
					l = (ListItem [] )listItems.Clone();
				ListComplete(l);
			}
		}

		private void RecurseThread()
		{
			DirectoryListItem    l = recurse();
			state = State.IDLE;

			if (connected == true &&
				RecursiveListComplete != null)
				RecursiveListComplete(l);
		}

		/***********************
		* Private methods
		***********************/

		/** chdir - Change current directory on the remote server.
		 *
		 * @param dir new directory to change
		 *
		 */
		private void changeDirectory(string dir)
		{
			if (connected == false)
				return;

			try
			{
				// Split up into two arrays so we can compare them to find out the 
				// number of levels we have changed

				char[] pathSep  = new char[1];
				pathSep[0]       = '/';

				string[]            sa1, sa2;

				sa1 = dir.Split(pathSep);
				sa2 = currentDirectory.Split(pathSep);
                        
				int                count = 0;

				// Counts leading segments that match. For dir "/pub/a/b" and current "/pub/x", the
				// splits are ["","pub","a","b"] and ["","pub","x"], so count is 2.
				for (int i = 0; i < sa1.Length; i++)
				{
					if (sa2.Length > i)
					{
						if (sa2[i].Equals(sa1[i]))
							count ++;
						else
							break;
					}
					else
						break;
				}

				// Move up as many times as there are extra levels
				int                levels = sa2.Length - count;
				// Continuing the example, levels = 3 - 2 = 1, so one CWD ".." runs, then cwd("a")
				// and cwd("b"). From the initial "", which splits to [""], dir "/pub" needs no
				// move up, only cwd("pub").
				for (int i = 0; i < levels; i++)
				{
					cwd ("..");
					sa2 = currentDirectory.Split(pathSep);
				}

				// move to the new directory
				for (int i = count; i < sa1.Length; i++)
				{
					cwd(sa1[i]);
				}
			}
			catch (Exception e)
			{
				status("Unable to change current directory. " + e.Message);
			}
		}

		/** Close the connection to teh remote FTP server.
		*/
		private void close()
		{
			try
			{
				if (clientSocket != null)
				{
					// When idle, the control channel is free, so QUIT is sent and its reply
					// awaited before the socket is closed below.
					if (state == State.IDLE)
					{
						status("Closing connection to " + profile.Host + "...");
					    SendCommand("QUIT", false);
						status("Connection closed");
					}
					else
					{
						// When an operation is running, the flag is cleared and the socket closed,
						// so the worker's blocking calls fail and its loops stop. Windows Forms
						// messages are pumped every 100 ms until that worker sets the state back
						// to IDLE.
						connected = false;
                        
						clientSocket.Close();
						clientSocket = null;				
						while (state != State.IDLE)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
					}
				}
			}
			catch (Exception e)
			{
				status("Error while closing. " + e.Message);
			}
			finally
			{
				connected = false;
				if (clientSocket != null)
				{
					clientSocket.Close();
					clientSocket = null;
				}
				state              = State.IDLE;
				changeToDirectory = "";
				currentDirectory   = "";

				lock (listItems)
					listItems      = new ListItem [0];
				system             = null;
			}
		}

		/** Connect to remote FTP host
		*/
		private bool connect()
		{
			try
			{
				close();

				status("Opening connection to " + profile.Host + "...");

				clientSocket             = new Socket(AddressFamily.InterNetwork, 
												SocketType.Stream, 
												ProtocolType.Tcp );

				clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, SOCKET_TIMEOUT);
				clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, SOCKET_TIMEOUT);

				IPAddress			addr           = Dns.Resolve (profile.Host).AddressList[0];
				IPEndPoint          endPoint       = new IPEndPoint(addr, profile.Port); 

				clientSocket.Connect(endPoint);

				ReadResponse();
				if (resultCode != 220)
					throw new FtpException(result);

				// An anonymous profile sends "anonymous" as both the user name and the password.
				string              username       = profile.Anonymous ? "anonymous" : profile.User;
				string              passwd         = profile.Anonymous ? "anonymous" : profile.Pswd;

				SendCommand("USER " + username);

				// 230 means logged in without a password, and 331 asks for one. After PASS, 202
				// and 230 are both accepted. Any other code throws with the server's reply text.
				switch (resultCode)
				{
					case 230 : 

									break;
					case 331 : 

									SendCommand("PASS " + passwd);
									switch (resultCode)
									{
										case 202 : // Command not implemented
												   break;
										case 230 : 
												   // Login Successfull
												   break;
												   // Invalid username password
										default  : 
											   throw new FtpException(result);
									}
									break;
					default  : 
									throw new FtpException(result);
				}

				// Set before changeDirectory and syst, since both return at once when not
				// connected.
				connected = true;
				status("Connected to " + profile.Host);
				changeDirectory(profile.Dir);

				syst();
			}
			catch (Exception e)
			{
				status("Unable to connect to server. " + e.Message);
				close();
			}
			return connected;
		}

		/** Change directory one step at a time 
		 *
		 * @param dir directory to change
		 */
		/// <returns>false when the directory could not be changed</returns>
		private bool cwd (string dir)
		{
			if (connected == false)
				return false;

			try
			{
				// "." and empty segments are no-ops that report success. Empty segments come from
				// splitting a leading or doubled '/'.
				if (dir == null || dir.Equals(".") | dir.Length==0 )
					return true;

				SendCommand ("CWD " + dir);
				if (resultCode != 250)
					throw new FtpException(result); 

				// Find out the current working directory
				// because the move up command CWD .. is
				// ambigrous. e.g. if current directory is
				// /root/dir1, then CWD .. can either mean
				// /root or / . Other wise remote server will
				// not tell which one happens.
				SendCommand ("PWD");
				// The PWD reply is only checked for code 257; the path itself is kept locally.
				if (resultCode != 257)
					throw new FtpException(result); 

				// move up
				if (dir.Equals(".."))
				{
					// Strips the last segment: "/pub/a" becomes "/pub", and "/pub" becomes "". An
					// empty path stays empty.
					if (currentDirectory != "")
					{
						int             len = currentDirectory.LastIndexOf('/');
						currentDirectory = currentDirectory.Substring(0, len);
					}

				}
				else
					currentDirectory += '/' + dir;
	
				status("Current directory is " + currentDirectory);
				return true;
			}
			catch (Exception e)
			{
				status("Unable to change current directory. " + e.Message);
				return false;
			}
		}

		/** list - Get current directory listing
		 */
		private void list()
		{
			if (connected == false)
				return;

			try
			{
				status("Getting directory list...");
				// Cleared first, so a failed listing is not taken for this directory's.
				listItems = new ListItem [0];

				if (dataSocket != null)
					dataSocket.Close();
				dataSocket				= OpenDataConnection();
				if (dataSocket == null)
					throw new FtpException("Unable to open data connection");

				SendCommand("LIST");

				if (resultCode != 125 &&
					resultCode != 150  )
					throw new FtpException(result);

				System.Threading.ThreadStart	ts = new ThreadStart(DataConnectionThread);
				Thread 		    t = new Thread(ts);
				t.Name = "DATA_CONNECTION";
				t.Start();

				ReadResponse();
				if (resultCode != 226)
					throw new FtpException(result);

				// Lets the reader stop at its next empty receive instead of sleeping and retrying.
				readFromDataSocket = false;

				while (t.IsAlive == true)
					Thread.Sleep(100);
			}
			catch (Exception e)
			{
				readFromDataSocket = false;
				if (dataSocket != null)
				{
					dataSocket.Close();
					dataSocket = null;
				}
				status("Unable to get directory list. " + e.Message);
			}
		}

		/** Receive directory list 
		 */
		private void DataConnectionThread()
		{
            
			if (connected == false)
				return;

			listItems			            = new ListItem [0];
			byte []		readBuffer          = new byte [4096];
			string		data                = "";

			try
			{
				while (true)
				{
					int         size = dataSocket.Receive(readBuffer, readBuffer.Length, 0);
					if (size == 0)
					{
						if (readFromDataSocket == true)
							Thread.Sleep(100);
						else
							break;
					}
					else
						data += Encoding.ASCII.GetString (readBuffer, 0, size);
				}

				dataSocket.Close();
				dataSocket = null;

				if (data.Length == 0)
					return;

				FtpListResult   result  = new FtpListResult();
				result.ParseList(data, system);

				ArrayList       al                  = new ArrayList();     
				int             index               = 0;

				while (result.Next() == true)
				{
					switch (result.Type)
					{
						case FtpListResult.DIRECTORY :
								if (result.Name == "." ||
									result.Name == "..")
									continue;

								DirectoryListItem   dli = new DirectoryListItem();
								dli.DateTime                = result.Date;
								dli.Name                    = result.Name;
								al.Add (dli);

								break;

						case FtpListResult.FILE :
								FileListItem        fli = new FileListItem();
								fli.DateTime                = result.Date;
								fli.Size                    = result.Size;
								fli.Name                    = result.Name;
								al.Add(fli);

								break;
					}

					index ++;
				}

				// The finished array is published in one assignment after parsing, so listItems
				// never holds a partly built list.
				listItems = new ListItem [al.Count];
				index     = 0;
				for ( ; index < listItems.Length ; index ++)
				{
					listItems[index] = (ListItem) al[index];
				}

				status("Directory list received");
			}
			catch (Exception e)
			{
				status("Unable to get directory list. " + e.Message);
			}
		}
        
		/** Recurse directory and return the directory size 
		 */
		private DirectoryListItem        recurse()
		{
			changeDirectory(changeToDirectory);
			list();

			DirectoryListItem       current =  new DirectoryListItem();
			current.Name                     =  currentDirectory;
			current.ListItems                =  listItems;

			foreach (ListItem li in current.ListItems)
			{
				// A connection closed from another thread stops the walk, returning the totals
				// gathered so far.
				if (connected == false)
					return current;

				if (li is DirectoryListItem)
				{
					DirectoryListItem   cli    = (DirectoryListItem)li;
					recurse(cli);
					current.Size              += cli.Size;
					current.DiskSize          += cli.DiskSize;
					current.FileCount         += cli.FileCount;
				}
				else
				if (li is FileListItem)
				{
					FileListItem        cli    = (FileListItem)li;
					current.Size              += cli.Size;
					current.DiskSize          += cli.DiskSize;
					current.FileCount         ++;
				}
			}

			// RESET the current directory listing
			list();

			return current;
		}

		/// <summary>
		/// Fills dli in place with its listing and totals, which the caller then adds to its own.
		/// </summary>
		private void    recurse(DirectoryListItem    dli)
		{
			if (connected == false)
				return;

			try
			{
				// Steps down one level. The matching cwd("..") below brings the walk back, so the
				// parent's loop carries on from the right place. A directory that cannot be entered
				// is left out.
				if (!cwd(dli.Name))
					return;
			}
			catch (Exception )
			{
				return;
			}

			try
			{
				list();
				dli.ListItems       = listItems;

				foreach (ListItem li in dli.ListItems)
				{
					if (connected == false)
						return;

					if (li is DirectoryListItem)
					{
						DirectoryListItem       current = (DirectoryListItem)li;
						recurse(current);
						dli.Size               += current.Size;
						dli.DiskSize           += current.DiskSize;
						dli.FileCount          += current.FileCount;
					}
					else
					if (li is FileListItem)
					{
						FileListItem            fli     = (FileListItem)li;

						dli.Size               += fli.Size;
						dli.DiskSize           += fli.DiskSize;
						dli.FileCount          ++;
					}
				}

				// Come back
				cwd("..");
			}
			catch (Exception e)
			{
				// Still steps back up, so currentDirectory and the server's directory stay in step
				// for the parent's loop.
				cwd("..");
				status("Unable to get directory size. " + e.Message);
			}
		}

		/** get the system type. And save it for parsing directory listing */
		private void syst()
		{
			if (connected == false)
				return;

			try
			{
				SendCommand("SYST");
				if (resultCode != 215)
					throw new FtpException(result);

				// The whole line is stored, reply code included, for example "215 UNIX Type: L8".
				system = result;

			}
			catch (Exception e)
			{
				status("Unable to get the system. " + e.Message);
			}
		}

		private void ReadResponse()
		{
			result     = ReadToEOL();
			// Anything shorter than a three-digit code is rejected before parsing.
			if (result.Length < 3)
			{
				resultCode = -1;
				throw new FtpException("Invalid response");
			}

			if (result.Length > 3)
			{
				char [] ca = result.ToCharArray();
				// A '-' after the three-digit code starts a multi-line reply. Each line is reported
				// and the next one read, whatever it holds, until the line of the same code with no
				// '-', which supplies the code: "230-Welcome", " Hello" then "230 Login ok" gives 230.
				if (ca[3] == '-')
				{
					string code = result.Substring(0, 3);
					while (result != code && !result.StartsWith(code + " "))
					{
						if (RecvStatus != null)
							RecvStatus(result);

						result = ReadToEOL();
					}
				}
			}
			// A non-numeric code makes Int32.Parse throw, which the calling method's catch
			// reports.
			resultCode = System.Int32.Parse (result.Substring (0, 3));
			if (RecvStatus != null)
				RecvStatus(result);
		}

		/// <summary>
		/// Reads one byte at a time, so no bytes of the next reply are consumed. It returns the
		/// line without its CR LF. A receive of zero bytes, meaning the server closed the socket,
		/// throws "Socket error".
		/// </summary>
		private string ReadToEOL()
		{
			bytes = 0;
			while (bytes < buffer.Length)
			{
				if (1 == clientSocket.Receive (buffer, bytes, 1, 0))
				{
					if (bytes > 0)
					{
						if(buffer[bytes] == 10 && buffer[bytes-1] == 13)
						{
							return Encoding.ASCII.GetString (buffer, 0, bytes - 1);
						}
					}
				}
				else
					throw new FtpException("Socket error");

				bytes ++;
			}
			throw new FtpException ("Buffer overflow");
		}

		private void SendCommand (string   command)
		{
			SendCommand(command, true);
		}

		private void SendCommand (string   command, bool getResponse)
		{
						
			// Masks the password in SendStatus only, one asterisk per character: "PASS abc" is
			// reported as "PASS ***". The real text is still sent.
			if (command.StartsWith("PASS "))
			{
				string			mask = "PASS ";
				int				maskLen = command.Length - 5;
				for (int i = 0 ; i < maskLen; i ++)
					mask += '*';

				if (SendStatus != null)
					SendStatus(mask);
			}
			else
				if (SendStatus != null)
					SendStatus(command);
            
			// Every command is ASCII and ends with CR LF, as the control channel expects.
			byte[]      outStream   = Encoding.ASCII.GetBytes ((command + "\r\n").ToCharArray ());
           
            clientSocket.Send (outStream, outStream.Length, 0);
			if (getResponse)
				ReadResponse();
		}

		/// <summary>
		/// Sends PASV and connects to the address and port in its reply. It returns null on any
		/// failure, after reporting it.
		/// </summary>
		private Socket OpenDataConnection()
		{
			Socket          dataSocket      = null;
			string          ipAddress       = null;
			int             port            = 0;
        
			try
			{
				SendCommand("PASV");
				if (resultCode != 227)
					throw new FtpException(result);

				int			i1              = result.IndexOf('(');
				int			i2              = result.IndexOf(')');
				// Takes the text between the parentheses, which must split into exactly six
				// comma-separated numbers.
				string		str             = result.Substring(i1 + 1, i2 - i1 - 1);

				char [] pasvSplitters		= new char[1];
				pasvSplitters[0]            = ',';
				string []   strArray        = str.Split(pasvSplitters);
				if (strArray.Length != 6)
					throw new FtpException("Invalid PASV result");

				int []      intArray        = new int [6];
				for (int j = 0; j < 6; j++)
				{
					try
					{
						// Convert.ToByte rejects anything outside 0 to 255, which becomes "Invalid
						// PASV result".
						intArray[j] = Convert.ToByte(strArray[j]);

					}
					catch (Exception )
					{
						throw new FtpException("Invalid PASV result");
					}
				}

				ipAddress       = intArray[0] + "."  
					+ intArray[1] + "." + intArray[2] + "." + intArray[3];
				// The port is the high byte times 256 plus the low byte: ",19,137" gives 4864 +
				// 137 = 5001.
				port            = (intArray[4] << 8) + intArray[5];


				dataSocket = new Socket( AddressFamily.InterNetwork, 
					SocketType.Stream, 
					ProtocolType.Tcp );

				dataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, SOCKET_TIMEOUT);
				dataSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, SOCKET_TIMEOUT);

				IPEndPoint          endPoint    = 
					new IPEndPoint(
					IPAddress.Parse (ipAddress), 
					port);

				dataSocket.Connect(endPoint);
                
				status("Opened data connection to " + ipAddress + ":" + port);
			}
			catch (Exception e)
			{
				// The endpoint is named only once both the address and the port have been parsed.
				if (ipAddress != null && port  > 0)
					status("Unable to open data connection to " 
						+ ipAddress + ":" + port + ". " + e.Message);
				else
					status("Unable to open data connection. " + e.Message);

				if (dataSocket != null)
					dataSocket.Close();
				dataSocket = null;
			}

			return dataSocket;
		}

		/// <summary>
		/// Forwards messages only while connected and only when a handler is attached; others are
		/// dropped.
		/// </summary>
		private void status(string msg)
		{
			if (connected == true)
				if (Status != null)
					Status(msg);
		}
	}
}
