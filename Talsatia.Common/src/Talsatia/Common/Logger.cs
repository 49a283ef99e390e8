using System;
using System.Text;
using System.Net.Sockets;
using System.IO;

using System.ServiceProcess;

using System.Reflection;


namespace Talsatia.Common
{
	public class Logger
	{
		/// <summary>
		/// Initialize Logger.
		/// Start redirecting to localhost.
		/// </summary>
		public static void Start()
		{
			Initialize(syslogHost);
		}

		/// <summary>
		/// Initialize Logger.
		/// Start redirecting to host.
		/// </summary>
		/// <param name="host">Remote host</param>
		public static void Start(string host)
		{
			Initialize(host);
		}

		private static void Initialize(String host)
		{
			lock (syncObj)
			{
				syslogHost = host;
				String logFile = GetOutputFilename();
				w = File.AppendText(logFile);
				Log(Priority.Info, "Logging to " + logFile);
				udpClient = new UdpClient(host, PORT);
				Log(Priority.Info, "Sysloging to " + host + ":" + PORT);
			}
		}

		/// <summary>
		/// Close logger.
		/// </summary>
		public static void Close()
		{
			lock (syncObj)
			{
				try
				{
					if (udpClient!=null) 
					{
						udpClient.Close();
						udpClient = null;
					}
				}
				catch (SocketException)
				{
				}
				if (w!=null) 
				{
					w.Close();
					w = null;
				}
			}
			Console.WriteLine("Logger closed.");
		}

		/// <summary>
		/// Sets whether to log debug messages.
		/// </summary>
		public static Boolean LogDebug
		{
			get
			{
				return logDebug;
			}
			set
			{
				logDebug=value;
			}
		}

		/// <summary>
		/// Sets whether it logs messages to console.
		/// </summary>
		public static Boolean LogToConsole
		{
			get
			{
				return logToConsole;
			}
			set
			{
				logToConsole=value;
			}
		}

		/// <summary>
		/// Logging facility.
		/// </summary>
		public static Facility Facility
		{
			get
			{
				return facility;
			}
			set
			{
				facility=value;
			}
		}

		/// <summary>
		/// Sets/gets syslog host.
		/// </summary>
		public static String SyslogHost
		{
			get
			{
				return syslogHost;
			}
			set
			{
				if (value==null) throw new ArgumentNullException("value");
				lock (syncObj)
				{
					if (String.Compare(syslogHost, value,true)!=0) 
					{
						if (udpClient!=null) udpClient.Close();
						syslogHost = value;
						udpClient = new UdpClient(value, PORT);
						Log(Priority.Info, "Redirecting syslog to " + value + ":" + PORT);
					}
				}
			}
		}

		/// <summary>
		/// Logs to a file and it also sends syslog formated message to
		/// remote syslog server default port 514.
		/// </summary>
		/// <param name="pri">PRI (Priority)</param>
		/// <param name="msg">message</param>
		public static void Log(Priority pri, String msg) 
		{			
			lock (syncObj)
			{
				if (Priority.Debug==pri && ! LogDebug) return;
				DateTime now = DateTime.Now;			
				String finalMessage = "<"+pri+"> " + now.ToString("MM/dd/yyyy HH:mm:ss")+" "+msg;
				if (LogToConsole) Console.WriteLine(finalMessage);
				if (w!=null) 
				{
					w.WriteLine(finalMessage);
					w.Flush();
				}
				if (udpClient!=null)
				{
					int pval = (((int)Facility) << 3 | ((int)pri));
					String sysLogMsg = "<"+pval+">" + logName + ": " + msg;
					byte [] data = Encoding.UTF8.GetBytes(sysLogMsg);
					udpClient.Send(data, data.Length);
				}
		
			}
		}
		

		/// <summary>
		/// TruncateLogFile
		/// Check to see if log file has exceeded the specified log file size.
		/// If it does, truncate the oldest messages such that all the logs fit
		/// in TRUNCATE_PERCENT percent of its maximum size.
		/// </summary>
    	public static void TruncateLogFile()
    	{
			lock (syncObj)
			{
				int bytesTruncated = 0; 		// number of bytes truncated. 0 if unsuccessful.	
				Exception truncateException=null;

				// The system Timer generates a callback in a separate thread, so we'll
				// need to be careful to lock on a shared locking object when accessing the
				// shared log file access resource. 
				FileStream fsSource=null;
				FileStream fsTarget=null;
				try
				{
					// Exit now if there's no writer.
					if (w==null) return;

					// close the current file writer
					w.Close();
					w = null;

					// determine the path to log file
					String path = GetOutputFilename();

					// Open the file read share. 
					fsSource = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
					
					// Determine if the log file needs to be truncated
					int maxSize = NVS.MaxLogSize * BYTES_PER_MEGABYTE;
					if (fsSource.Length >= maxSize)
					{   
						// Seek to the index that we should start reading (and writing from the output file.
						int _bytesToKeep = (int)(maxSize * TRUNCATE_PERCENT);
						bytesTruncated = (int)(fsSource.Length - _bytesToKeep);
						fsSource.Close();
						fsSource = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
						byte [] _tempBuff = new byte[_bytesToKeep];
						fsSource.Seek(bytesTruncated, SeekOrigin.Begin);
						int bytesRead = fsSource.Read(_tempBuff,0,_tempBuff.Length);
						fsSource.Close();
						fsSource = null;

						// Write out the truncated version only if the number of bytes read was as expected.
						if (bytesRead == _bytesToKeep)
						{
							// Clear starting bytes to ensure data is LF aligned.
							int _initialWriteByteIndex = 0;
							while(_initialWriteByteIndex<_tempBuff.Length)
							{
								if (_tempBuff[_initialWriteByteIndex]=='\n')
								{
									++_initialWriteByteIndex;
									bytesTruncated += _initialWriteByteIndex;
									break;
								}
								++_initialWriteByteIndex;
							}
						
							// Store this file as a temporary file
							string tmpPath = Path.GetTempFileName();
							fsTarget = File.Create(tmpPath, _bytesToKeep);
							fsTarget.Write(_tempBuff, _initialWriteByteIndex, _tempBuff.Length-_initialWriteByteIndex);

							// Close current target temporary file.
							fsTarget.Close();
							fsTarget = null;

							// Delete current log path.
							File.Delete(path);

							// Move the temporary file to the log path.
							File.Move(tmpPath,path);
						}
					}
				}
				catch (Exception e)
				{
					// Couldn't truncate the log file for some reason.
					// Will log an appropriate error message later.
					truncateException = e;
				}
				finally
				{
					if (fsSource!=null) fsSource.Close();
					if (fsTarget!=null) fsTarget.Close();
				}
				try
				{
					// If writer is null, it means we need to recreate it.
					if (w==null)
					{
						// reopen output file.
						String path = GetOutputFilename();
						w = File.AppendText(path);
						if (truncateException!=null) Log(Priority.Err, "Unable to truncate log file. " + truncateException.Message);
						else if (bytesTruncated > 0) 
						{
							String bytesTruncatedText = BinarySizeFormat.Format(Convert.ToUInt64(bytesTruncated));
							Log(Priority.Notice, "Truncated log file. " + bytesTruncatedText + "(s) removed.");
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}
		/// <summary>
		/// Determine path to output filename using runtime reflection.
		/// </summary>
		/// <returns></returns>
		/// 
		private static String GetOutputFilename()
		{
			if (NVS.LOG_FILE == null) throw new Exception("Log file not set.");
			Assembly el = Assembly.GetEntryAssembly();    
			logName = el.GetName().Name;
			FileInfo fileInfo = new FileInfo(el.Location);		
			return  fileInfo.DirectoryName + "\\" + NVS.LOG_FILE;
		}

		// Constructor is private
		private Logger()
		{
		}

		// Fields
		private const Int32 PORT = 514;
		private const Int32 BYTES_PER_MEGABYTE = 1048576;
		private const Double TRUNCATE_PERCENT = 0.9;
		private static Boolean logDebug = false;
		private static Boolean logToConsole = false;
		private static Facility facility = Facility.Local1;
		private static StreamWriter w = null;
		private static String logName;
		private static String syslogHost = "localhost";

		private static UdpClient udpClient = null;

		private static Object syncObj = new Object();
	}

}
