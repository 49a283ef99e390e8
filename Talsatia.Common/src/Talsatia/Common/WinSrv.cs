/*
 * Base class for a Windows service that calls RunTask once a minute on its own thread, with each
 * call aligned to a whole minute. Start reads the command line: -i and -u install or remove the
 * service through the Service Control Manager and return, -d runs OnStart directly in the console
 * with Ctrl-C to stop, and otherwise the object is handed to ServiceBase.Run. OnStart sets up
 * logging, calls InitializeService and launches Run. OnStop clears bRun and waits until Run clears
 * bIsRunning. Derived classes supply InitializeService and RunTask, and ServiceName must be set
 * before Start.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Talsatia.Common
{
	public abstract class WinSrv : ServiceBase
	{
		const int INTERVAL = (600 * 1000 * 1000); // 60 seconds in 100 ns ticks
		/// <summary>
		/// Number of RunTask cycles between log truncations; at one cycle per INTERVAL that is
		/// about an hour.
		/// </summary>
		const int TRUNCATE_COUNTER = 60;

		private ConsoleCtrl cc;

		// Abstract methods
		protected abstract void InitializeService();
		/// <summary>
		/// Receives the scheduled minute mark in ticks, not the time the call actually starts, so a
		/// late call still sees the minute it was meant for.
		/// </summary>
		protected abstract void RunTask(long currentTime);

		// Service handles are pointer-sized, and SetLastError keeps each call's error code for
		// Marshal.GetLastWin32Error.
		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, 
			int scParameter);

		[DllImport("Advapi32.dll", SetLastError = true)]
		public static extern IntPtr CreateService (IntPtr SC_HANDLE, string lpSvcName,
			string lpDisplayName, int dwDesiredAccess, int dwServiceType, 
			int dwStartType,int dwERRControl, string lpPathName, 
			string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, 
			string lpServiceStartName, string lpPassword);

		[DllImport("advapi32.dll")]
		public static extern void CloseServiceHandle(IntPtr SCHANDLE);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int StartService (IntPtr SVHANDLE, int dwNumServiceArgs, 
			string lpServiceArgVectors);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern IntPtr OpenService (IntPtr SCHANDLE, string lpSvcName, 
			int dwNumServiceArgs);

		[DllImport("advapi32.dll")]
		public static extern int DeleteService (IntPtr SVHANDLE);

		[DllImport("kernel32.dll")]
		public static extern int GetLastError();

		/// <summary>
		/// bRun is the stop request read by Run and sleep; bIsRunning is set by the Run thread
		/// while it is in its loop, and OnStop polls it.
		/// </summary>
		protected bool bRun = true;
		protected bool bIsRunning = false;
		protected bool bDebug = false;

		protected WinSrv()
		{
		}

		protected override void Dispose(bool disposing)
			// Clean up any resources being used.
		{
			try 
			{
				if (disposing)
				{
					if (cc != null)
					{
						cc.Dispose();
					}
				}
				else
				{
					Logger.Close();
				}
			}
			finally
			{
				base.Dispose( disposing );
			}	
		}
		protected void Start(string[] args)
		{
			Logger.Start();
			Logger.Log(Priority.Info, "Initializing...");

			// Checked before any argument is handled, since install, uninstall and ServiceBase.Run
			// all use ServiceName.
			if (ServiceName == null || ServiceName == "")
				throw new Exception("ServiceName not set.");

			try 
			{
				// Arguments are read in order, and the first -i or -u ends the method, so later
				// arguments are never looked at.
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i] == "-d")
					{
						bDebug = true;
						Logger.LogDebug = true;
						Logger.LogToConsole = true;
						Logger.Log(Priority.Info, "Running in debug mode...");
					}
					if (args[i] == "-i")
					{
						Logger.LogToConsole = true;
						InstallService();
						return;
					}
					if (args[i] == "-u")
					{
						Logger.LogToConsole = true;
						UnInstallService();
						return;
					}
				}
				if (bDebug)
				{
					OnStart(args);
				}
				else
				{
					System.ServiceProcess.ServiceBase[] ServicesToRun;
					ServicesToRun = new System.ServiceProcess.ServiceBase[] 
						{ this };
					// The installed service is registered with no arguments, so a launch by the
					// Service Control Manager lands here.
					ServiceBase.Run(ServicesToRun);
				}
			}
			catch (Exception e)
			{
				Logger.Log(Priority.Err, e.Message);
				throw e;
			}
		}
		protected override void OnStart(string[] args)
		{
			try 
			{
				// Under ServiceBase.Run these are the service's start parameters; with -d they are
				// the same command line, so -v works either way.
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i] == "-v")
					{
						Logger.LogDebug = true;
						Logger.Log(Priority.Info, "Running in verbose mode...");
					}
				}

				InitializeSyslog();

				Logger.Log(Priority.Info, "Starting " 
					+ Application.ProductName + " "
					+ Application.ProductVersion + "...");

				InitializeService();

				// The loop runs on its own thread, so OnStart returns to its caller without
				// waiting for the first task.
				ThreadStart t = new ThreadStart(this.Run);
				Thread thread = new Thread(t);
				thread.Start();
				
				Logger.Log(Priority.Info, "Started");

				if (bDebug)
				{
					cc = new ConsoleCtrl();
					cc.ControlEvent += 
						new ConsoleCtrl.ControlEventHandler(InputHandler);
					Logger.Log(Priority.Info, "Press Ctrl-C to quit.");
				}
			}
			catch (Exception e)
			{
				Logger.Log(Priority.Err, e.Message);
				throw e;
			}
		}
		void InitializeSyslog()
		{
			Microsoft.Win32.RegistryKey key =
				NVS.OpenLocalMachineRegistryKey(NVS.REG_PATH);

			string syslog_host = NVS.GetStringValue(key, "syslog_host");
			
			// Syslog settings are applied only when a host is configured; the facility is read as
			// an integer and cast directly to Facility.
			if (syslog_host != null && syslog_host.Length > 0)
			{
				Logger.SyslogHost = syslog_host;
				Logger.Facility = 
					(Facility)NVS.GetIntValue(key, "syslog_facility");
			}
			key.Close();
		}
		void InputHandler(ConsoleCtrl.ConsoleEvent consoleEvent)
		{
			switch (consoleEvent)
			{
				case ConsoleCtrl.ConsoleEvent.CTRL_C:
					OnStop();
					// Disposed here, so no finalizer closes the Logger again once the console is gone.
					Dispose();
					break;
			}
		}
		protected override void OnStop()
		{
			try
			{
				Logger.Log(Priority.Info, "Stopping...");
				
				bRun = false;

				// Run notices bRun within about 100 ms while sleeping, but a RunTask call already
				// in progress is waited out in full.
				while(bIsRunning)
				{
					Thread.Sleep(100);
				}

				Logger.Log(Priority.Info, "Stopped " 
					+ Application.ProductName + " " 
					+ Application.ProductVersion); 


				Logger.Close();
			}
			catch (Exception e)
			{
				Logger.Log(Priority.Err, e.Message);
				throw e;
			}
		}
		/// <summary>
		/// Directory holding the entry assembly's file, independent of the process's current
		/// directory.
		/// </summary>
		protected string ServicePath
		{
			get
			{
				Assembly a = Assembly.GetEntryAssembly();
				FileInfo fi = new FileInfo(a.Location);
				
				return fi.DirectoryName;
			}
		}
		private void InstallService()
		{
			const int SC_MANAGER_CREATE_SERVICE = 0x0002;
			const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
			const int SERVICE_AUTO_START = 0x00000002;
			const int SERVICE_ERROR_NORMAL = 0x00000001;
			const int STANDARD_RIGHTS_REQUIRED = 0xF0000;
			const int SERVICE_QUERY_CONFIG = 0x0001;
			const int SERVICE_CHANGE_CONFIG = 0x0002;
			const int SERVICE_QUERY_STATUS = 0x0004;
			const int SERVICE_ENUMERATE_DEPENDENTS = 0x0008;
			const int SERVICE_START = 0x0010;
			const int SERVICE_STOP = 0x0020;
			const int SERVICE_PAUSE_CONTINUE = 0x0040;
			const int SERVICE_INTERROGATE = 0x0080;
			const int SERVICE_USER_DEFINED_CONTROL = 0x0100;
			// Combines the standard required rights with every service-specific right listed above
			// into full access.
			const int SERVICE_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | 
				SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG | 
				SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | 
				SERVICE_START | SERVICE_STOP | SERVICE_PAUSE_CONTINUE | 
				SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL);

			IntPtr svc_manager = IntPtr.Zero;
			IntPtr svc_handle = IntPtr.Zero;

			try {
				Logger.Log(Priority.Info, "Installing the " 
					+ ServiceName + " service...");
				
				Assembly asm = Assembly.GetEntryAssembly();
				// Quoted, so a path with spaces names this program and no other.
				string path = "\"" + asm.Location + "\""; 

				// Opens the local machine's active service database with just the create-service
				// right.
				svc_manager = OpenSCManager(null, null, 
					SC_MANAGER_CREATE_SERVICE);
		
				if (svc_manager == IntPtr.Zero)
					throw new Exception("Unable to open Windows Service "
						+ "Control Manager.");

				// Registers an auto-start service in its own process, named and displayed as
				// ServiceName, with no dependencies or arguments; a null account means it runs as
				// LocalSystem.
				svc_handle = CreateService(svc_manager, ServiceName, 
					ServiceName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
					SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, path, 
					null, IntPtr.Zero, null, null, null);

				if (svc_handle == IntPtr.Zero)
				{
					int LastErr = Marshal.GetLastWin32Error();
					string msg = GetMessageWithException(LastErr);

					throw new Exception("Unable to create service. " + msg);
				}

				// The service is started right after creation, so installing also runs the first
				// OnStart.
				if ( StartService(svc_handle, 0, null) == 0)
				{
					int LastErr = Marshal.GetLastWin32Error();
					string msg = GetMessageWithException(LastErr);

					throw new Exception("Unable to start service. " + msg);
				}

				Logger.Log(Priority.Info, "Successfully installed and started "
					+ "the " + ServiceName + " service.");
			}
			finally
			{
				// Handles are closed in reverse order of opening, including after a failure; a
				// handle that was never opened is still IntPtr.Zero.
				try {CloseServiceHandle(svc_handle);} catch (Exception) {}
				try {CloseServiceHandle(svc_manager);} catch (Exception) {}
			}
		}
		private void UnInstallService()
		{
			const int GENERIC_WRITE = 0x40000000;
			const int DELETE = 0x10000;

			IntPtr svc_manager = IntPtr.Zero;
			IntPtr svc_handle = IntPtr.Zero;

			try {
				Logger.Log(Priority.Info, "Uninstalling the " 
					+ ServiceName + " service.");
				
				svc_manager = OpenSCManager(null, null, GENERIC_WRITE);
		
				if (svc_manager == IntPtr.Zero)
					throw new Exception("Unable to open Windows Service "
						+ "Control Manager.");

				svc_handle = OpenService(svc_manager, ServiceName, DELETE);

				if (svc_handle == IntPtr.Zero)
					throw new Exception("Unable to open service.");

				int ok = DeleteService(svc_handle);

				if (ok == 0)
					throw new Exception("Unable to delete service.");

				Logger.Log(Priority.Info, "Successfully uninstalled the " 
					+ ServiceName + " service.");

			}
			finally
			{
				try {CloseServiceHandle(svc_handle);} catch (Exception) {}
				try {CloseServiceHandle(svc_manager);} catch (Exception) {}
			}
		}
		private string GetMessageWithException(int LastErr)
		{
			// Turns a Win32 error code into an HRESULT by setting the failure bit and the Win32
			// facility, lets Marshal.ThrowExceptionForHR build the matching exception, and returns
			// its message; for example error 1073 (0x431) becomes 0x80070431.
			int facility_win32 = unchecked((int)0x80070000);

			try {Marshal.ThrowExceptionForHR(facility_win32 | LastErr);}
			catch (Exception e){ return e.Message;}

			return "";
		}
		private void Run()
		{
			bIsRunning = true;

			Logger.Log(Priority.Debug, "Implementation thread running");
			Logger.TruncateLogFile();

			int truncateCount = 0;

			// strip seconds, should be first run second
			DateTime dt = DateTime.Now;
			// For example, 10:15:42.317 minus 42 s and 317 ms gives 10:15:00.000; rebuilding the
			// DateTime from its fields also drops any ticks below a millisecond.
			TimeSpan ts = new TimeSpan(0, 0, 0, dt.Second, dt.Millisecond);
			dt = dt.Subtract(ts);
			dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);

			long currentTime = dt.Ticks;

			// skip the wait on the first time through if running interactive
			if (!bDebug)
			{
				// As a service, the first run waits for the next whole minute, 10:16:00 in that
				// example; with -d, RunTask runs at once with the past minute mark.
				currentTime = sleep(currentTime, INTERVAL);
			}

			while (bRun)
			{
				try 
				{
					RunTask(currentTime);

					GC.Collect();
				}
				catch (Exception e)
				{
					Logger.Log(Priority.Err, e.Message);
				}

				// The count starts at 0 and resets to 1, so the first truncation in the loop comes
				// on the 61st cycle and later ones every 60 cycles, on top of the one at thread
				// start.
				if (truncateCount >= TRUNCATE_COUNTER)
				{
					Logger.Log(Priority.Debug, "Attempting to truncate log file...");
					truncateCount = 1;
					Logger.TruncateLogFile();
				}
				else
				{
					truncateCount ++;
				}

				// Each wait is measured from the previous mark rather than from now, so the
				// schedule does not drift; if RunTask overruns past the next mark, sleep returns
				// at once and the loop catches up.
				currentTime = sleep(currentTime, INTERVAL);
			}
			Logger.Log(Priority.Debug, "Implementation thread stopped");

			bIsRunning = false;
		}
		private long sleep(long startTicks, int ticks)
		{
			long endTicks = startTicks + ticks;

			// Returns the target end time even when stopped early, because the caller then leaves
			// its loop since bRun is false.
			while (bRun && DateTime.Now.Ticks < endTicks)
			{
				Thread.Sleep(100);
			}
			return endTicks;
		}
	}
}
