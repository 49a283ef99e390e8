/*
 * A two-page wizard that sets the log-on account of the Windows service named by NVS.SERVICE_NAME
 * and then restarts it. The first page collects a username, password and domain. Next hides that
 * page, shows the status list and calls Execute, which runs ChangeServiceConfiguration. That
 * method opens the service control manager and the service, locks the database, changes the
 * account, unlocks, stops the service if it is running, and starts it again, adding a line to the
 * list after each step. Any failure is thrown as an exception, which Execute adds to the list and
 * shows. Back returns to the first page, and F1 opens the help file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using System.ComponentModel.Design.Serialization;
using System.Threading;

namespace Talsatia.Common
{
	/// <summary>
	/// Service Configuration wizard.
	/// </summary>
	public class ServiceWizardForm : System.Windows.Forms.Form
	{

		/// <summary>
		/// Page headings for lblTitle: the constructor and Back set the first one, and Next sets
		/// the second.
		/// </summary>
		private const string LOG_ON_TITLE="Specify Service Account Information";
		private const string STATUS_TITLE="Status";
		/// <summary>
		/// Both are set by the constructor and passed to Help.ShowHelp when the user presses F1.
		/// </summary>
		private string help_topic;
		private string help_url;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.ColumnHeader clmItem;
		private System.Windows.Forms.ColumnHeader clmLot;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ImageList imgTree;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private LineControl lineControl1;
		private System.Windows.Forms.Panel pnlStatus;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtDomain;
		private System.Windows.Forms.Label lblHelp;
		/// <summary>
		/// pnlLogOn and pnlStatus have the same location and size. Whichever one is Visible is the
		/// only page state, and btnNext_Click and btnBack_Click branch on it.
		/// </summary>
		private System.Windows.Forms.Panel pnlLogOn;
		private System.Windows.Forms.ListView lvwStatus;
		private System.Windows.Forms.ColumnHeader clm;
		private System.ComponentModel.IContainer components;

		#region External members

		// Service handles and the lock are pointer-sized, and SetLastError keeps each call's error
		// code for Marshal.GetLastWin32Error.
		[System.Runtime.InteropServices.DllImport("advapi32.dll")]
		public static extern IntPtr OpenSCManager(string lpMachineName,string lpSCDB, int scParameter);
		/// <summary>
		/// Only this import and StartService set SetLastError, so only their failures can be read
		/// back through Marshal.GetLastWin32Error.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Advapi32.dll", SetLastError = true)]
		public static extern bool ChangeServiceConfig(IntPtr hService,Int32 dwServiceType,Int32 dwStartType,Int32 dwErrorControl,String lpBinaryPathName,String lpLoadOrderGroup,IntPtr lpdwTagId,String lpDependencies,String lpServiceStartName,String lpPassword,String lpDisplayName);
		[System.Runtime.InteropServices.DllImport("advapi32.dll")]
		public static extern IntPtr OpenService(IntPtr SCHANDLE,string lpSvcName,int dwNumServiceArgs);
		[System.Runtime.InteropServices.DllImport("advapi32.dll")]
		public static extern void CloseServiceHandle(IntPtr SCHANDLE);
		[System.Runtime.InteropServices.DllImport("advapi32.dll")]
		public static extern IntPtr LockServiceDatabase(IntPtr hSCManager);
		[System.Runtime.InteropServices.DllImport("advapi32.dll")]
		public static extern bool UnlockServiceDatabase(IntPtr ScLock);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
		public static extern int StartService(IntPtr SVHANDLE,int dwNumServiceArgs,string lpServiceArgVectors);
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern int GetLastError();

		#endregion

		#region Construction/Destruction methods

		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		public ServiceWizardForm(string help_topic,string help_url)
		{
			this.help_url=help_url;
			this.help_topic=help_topic;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The designer hides both panels, so the wizard opens on the credentials page here.
			lblTitle.Text=LOG_ON_TITLE;
			pnlLogOn.Visible=true;
			// Replaces the designer's placeholder with text built from the product name and the
			// service name.
			lblHelp.Text=Application.ProductName+" uses a service to execute scheduled functionality. This service is called "+NVS.SERVICE_NAME+". In order for the "+NVS.SERVICE_NAME+" service to access network resources, it must run with domain administrator rights. Specify a domain administrator username and password. Lastly, specify the domain. When you are finished click Next. The service configuration will be modified with these rights and the service restarted.\r\n\r\nIf you have already configured the service, cancel out of this dialog.\r\n\r\nThis dialog will not automatically appear again.";
		}

		#endregion

		#region Base class overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// imgTree is the only component the designer registers in this container.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Visual component definitions

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ServiceWizardForm));
			this.btnNext = new System.Windows.Forms.Button();
			this.btnBack = new System.Windows.Forms.Button();
			this.imgTree = new System.Windows.Forms.ImageList(this.components);
			this.clmItem = new System.Windows.Forms.ColumnHeader();
			this.clmLot = new System.Windows.Forms.ColumnHeader();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.lblTitle = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlStatus = new System.Windows.Forms.Panel();
			this.lvwStatus = new System.Windows.Forms.ListView();
			this.clm = new System.Windows.Forms.ColumnHeader();
			this.pnlLogOn = new System.Windows.Forms.Panel();
			this.txtDomain = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.lblDomain = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblUsername = new System.Windows.Forms.Label();
			this.lblHelp = new System.Windows.Forms.Label();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.lineControl1 = new LineControl();
			this.pnlTop.SuspendLayout();
			this.pnlStatus.SuspendLayout();
			this.pnlLogOn.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnNext
			// 
			this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnNext.Location = new System.Drawing.Point(288, 336);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(72, 24);
			this.btnNext.TabIndex = 21;
			this.btnNext.Text = "Next &>";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnBack
			// 
			this.btnBack.Enabled = false;
			this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnBack.Location = new System.Drawing.Point(208, 336);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(72, 24);
			this.btnBack.TabIndex = 20;
			this.btnBack.Text = "&< Back";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// imgTree
			// 
			this.imgTree.ImageSize = new System.Drawing.Size(16, 16);
			this.imgTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgTree.ImageStream")));
			this.imgTree.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// clmItem
			// 
			this.clmItem.Text = "Item";
			this.clmItem.Width = 200;
			// 
			// clmLot
			// 
			this.clmLot.Text = "Lot";
			this.clmLot.Width = 200;
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.White;
			this.pnlTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlTop.Controls.Add(this.lblTitle);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.DockPadding.All = 10;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(450, 48);
			this.pnlTop.TabIndex = 0;
			// 
			// lblTitle
			// 
			this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTitle.Location = new System.Drawing.Point(10, 10);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(428, 26);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "[lblTitle]";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(368, 336);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.TabIndex = 22;
			this.btnCancel.Text = "Cancel";
			// 
			// pnlStatus
			// 
			this.pnlStatus.Controls.Add(this.lvwStatus);
			this.pnlStatus.Location = new System.Drawing.Point(8, 56);
			this.pnlStatus.Name = "pnlStatus";
			this.pnlStatus.Size = new System.Drawing.Size(432, 264);
			this.pnlStatus.TabIndex = 5;
			this.pnlStatus.Visible = false;
			// 
			// lvwStatus
			// 
			this.lvwStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                        this.clm});
			this.lvwStatus.FullRowSelect = true;
			this.lvwStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvwStatus.Location = new System.Drawing.Point(16, 16);
			this.lvwStatus.Name = "lvwStatus";
			this.lvwStatus.Size = new System.Drawing.Size(400, 232);
			this.lvwStatus.TabIndex = 12;
			this.lvwStatus.View = System.Windows.Forms.View.Details;
			// 
			// clm
			// 
			this.clm.Text = "Status";
			this.clm.Width = 380;
			// 
			// pnlLogOn
			// 
			this.pnlLogOn.Controls.Add(this.txtDomain);
			this.pnlLogOn.Controls.Add(this.txtPassword);
			this.pnlLogOn.Controls.Add(this.txtUsername);
			this.pnlLogOn.Controls.Add(this.lblDomain);
			this.pnlLogOn.Controls.Add(this.lblPassword);
			this.pnlLogOn.Controls.Add(this.lblUsername);
			this.pnlLogOn.Controls.Add(this.lblHelp);
			this.pnlLogOn.Location = new System.Drawing.Point(8, 56);
			this.pnlLogOn.Name = "pnlLogOn";
			this.pnlLogOn.Size = new System.Drawing.Size(432, 264);
			this.pnlLogOn.TabIndex = 23;
			this.pnlLogOn.Visible = false;
			// 
			// txtDomain
			// 
			this.txtDomain.Location = new System.Drawing.Point(168, 200);
			this.txtDomain.Name = "txtDomain";
			this.txtDomain.Size = new System.Drawing.Size(168, 20);
			this.txtDomain.TabIndex = 6;
			this.txtDomain.Text = "";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(168, 176);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(168, 20);
			this.txtPassword.TabIndex = 4;
			this.txtPassword.Text = "";
			// 
			// txtUsername
			// 
			this.txtUsername.Location = new System.Drawing.Point(168, 152);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(168, 20);
			this.txtUsername.TabIndex = 2;
			this.txtUsername.Text = "";
			// 
			// lblDomain
			// 
			this.lblDomain.AutoSize = true;
			this.lblDomain.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblDomain.Location = new System.Drawing.Point(96, 203);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(46, 16);
			this.lblDomain.TabIndex = 5;
			this.lblDomain.Text = "Domain:";
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblPassword.Location = new System.Drawing.Point(96, 179);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(57, 16);
			this.lblPassword.TabIndex = 3;
			this.lblPassword.Text = "Password:";
			// 
			// lblUsername
			// 
			this.lblUsername.AutoSize = true;
			this.lblUsername.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblUsername.Location = new System.Drawing.Point(96, 155);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(60, 16);
			this.lblUsername.TabIndex = 1;
			this.lblUsername.Text = "Username:";
			// 
			// lblHelp
			// 
			this.lblHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblHelp.Location = new System.Drawing.Point(8, 8);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(416, 136);
			this.lblHelp.TabIndex = 0;
			this.lblHelp.Text = "[HELP]";
			// 
			// lineControl1
			// 
			this.lineControl1.Location = new System.Drawing.Point(8, 328);
			this.lineControl1.Name = "lineControl1";
			this.lineControl1.Size = new System.Drawing.Size(432, 2);
			this.lineControl1.TabIndex = 19;
			// 
			// ServiceWizardForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(450, 368);
			this.Controls.Add(this.lineControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.pnlTop);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.pnlLogOn);
			this.Controls.Add(this.pnlStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServiceWizardForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Service Configuration Wizard";
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ServiceWizardForm_HelpRequested);
			this.pnlTop.ResumeLayout(false);
			this.pnlStatus.ResumeLayout(false);
			this.pnlLogOn.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#region Event handlers

		// --------- Event handler (btnNext_Click)
		private void btnNext_Click(object sender, System.EventArgs e)
		{
			// The finally block puts the cursor back even when a page switch throws.
			this.Cursor=Cursors.WaitCursor;
			try
			{
				if(pnlLogOn.Visible)
				{
					pnlLogOn.Visible=false;
					lblTitle.Text=STATUS_TITLE;
					btnBack.Enabled=true;
					// Back is enabled so the user can return and retry with other credentials.
					btnNext.Text="Finished";
					pnlStatus.Visible=true;
					// Execute reports its own errors in the list and a message box, so the buttons
					// below are still switched to their finished state when it fails.
					Execute();
					// btnCancel keeps DialogResult.Cancel, so closing with it still returns
					// Cancel. Only Finished returns OK.
					btnCancel.Text="Close";
				}
				else if(pnlStatus.Visible)
				{
					// Clicking Finished on the status page closes the wizard with OK.
					this.DialogResult=DialogResult.OK;
					this.Close();
				}
			}
			catch(Exception ex)
			{
				// Errors from switching pages are shown in a box and are not rethrown.
				TalsatiaMsg.DisplayError(this,ex.Message);
			}
			finally
			{
				this.Cursor=Cursors.Default;
			}
		}

		// --------- Event handler (btnBack_Click)
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			this.Cursor=Cursors.WaitCursor;
			try
			{
				// Back acts only on the status page, and it is disabled on the credentials page.
				if(pnlStatus.Visible)
				{
					// Returns to the credentials page so the user can retry with other values.
					pnlStatus.Visible=false;
					lblTitle.Text=LOG_ON_TITLE;
					pnlLogOn.Visible=true;
					btnNext.Text="Next";
					btnBack.Enabled=false;
				}

			}
			catch(Exception ex)
			{
				TalsatiaMsg.DisplayError(this,ex.Message);
			}
			this.Cursor=Cursors.Default;
		}

		// --------- Event handler (ServiceWizardForm_HelpRequested)
		private void ServiceWizardForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			try
			{
				// Topic makes ShowHelp open help_url at the page named by help_topic.
				HelpNavigator nav=HelpNavigator.Topic;
				Help.ShowHelp(this,help_url,nav,help_topic);
			}
			catch(Exception ex)
			{
				// A help failure is shown in an error box and leaves the wizard open.
				TalsatiaMsg.DisplayError(this,ex.Message);
			}
		}

		#endregion

		#region Private/protected methods

		// --------- Method: Execute
		private void Execute()
		{
			try
			{
				this.Cursor=Cursors.WaitCursor;

				// Cleared on each run, because Back lets the user return to the log-on page and
				// run the steps again.
				lvwStatus.Items.Clear();
				ChangeServiceConfiguration();
			}
			catch(Exception ex)
			{
				// The error becomes the last line in the list, just below the last step that was
				// reached.
				AppendStatus(ex.Message);
				TalsatiaMsg.DisplayError(this,ex.Message);
			}
			this.Cursor=Cursors.Default;
		}

		// --------- Method: AppendStatus
		private void AppendStatus(string msg)
		{
			// Each message becomes one row in the single Status column, and EnsureVisible scrolls
			// to it.
			ListViewItem li=new ListViewItem(msg);
			lvwStatus.Items.Add(li);
			li.EnsureVisible();
			// The work runs on the UI thread, so the form is repainted after each line to show
			// progress between steps.
			this.Refresh();
		}

		// --------- Method: ChangeServiceConfiguration
		private void ChangeServiceConfiguration()
		{
			int SC_MANAGER_ALL_ACCESS=0x000f003f;
			// -1 is 0xFFFFFFFF as a signed int, which ChangeServiceConfig reads as leave this
			// setting unchanged.
			int SERVICE_NO_CHANGE=-1;

			int STANDARD_RIGHTS_REQUIRED=0x000f0000;
			int SERVICE_QUERY_CONFIG=0x00000001;
			int SERVICE_CHANGE_CONFIG=0x00000002;
			int SERVICE_QUERY_STATUS=0x00000004;
			int SERVICE_ENUMERATE_DEPENDENTS=0x00000008;
			int SERVICE_START=0x00000010;
			int SERVICE_STOP=0x00000020;
			int SERVICE_PAUSE_CONTINUE=0x00000040;
			int SERVICE_INTERROGATE=0x00000080;
			int SERVICE_USER_DEFINED_CONTROL=0x00000100;

			// Combined value is 0x000f01ff.
			int SERVICE_ALL_ACCESS=STANDARD_RIGHTS_REQUIRED | SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG | SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START | SERVICE_STOP | SERVICE_PAUSE_CONTINUE | SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL;

			// These are declared outside the try so the finally block can release them. Each stays
			// IntPtr.Zero until its call succeeds.
			IntPtr serviceHandleManager=IntPtr.Zero;
			IntPtr servicehandle=IntPtr.Zero;
			IntPtr serviceLockHandle=IntPtr.Zero;

			try
			{
				AppendStatus("Changing configuration...");

				string username=null;
				string password=null;

				// A password and a username are both required, or both values stay null and the
				// account is not changed. With domain WORK and user svc the account is WORK\svc.
				// With no domain it is .\svc, the local machine's account.
				if(txtDomain.Text.Length>0 && txtUsername.Text.Length>0 && txtPassword.Text.Length>0)
				{
					username=txtDomain.Text+@"\"+txtUsername.Text;
					password=txtPassword.Text;
				}
				else if(txtUsername.Text.Length>0 && txtPassword.Text.Length>0)
				{
					username=@".\"+txtUsername.Text;
					password=txtPassword.Text;
				}

				#region Open service

				// open the service control manager
				serviceHandleManager = OpenSCManager(null,null,SC_MANAGER_ALL_ACCESS);
				// OpenSCManager and OpenService return a zero handle on failure, so the zero
				// checks are the only error test.
				if(serviceHandleManager==IntPtr.Zero)
					throw new Exception("Unable to open Windows Service Control Manager.");

				// try and open the service
				servicehandle = OpenService(serviceHandleManager,NVS.SERVICE_NAME,SERVICE_ALL_ACCESS);
				if(servicehandle==IntPtr.Zero)
					throw new Exception("Unable to open service.");

				#endregion

				#region Lock service

				// lock database for service control manager changes
				serviceLockHandle=LockServiceDatabase(serviceHandleManager);
				// The database is locked while the configuration is changed and released before
				// the service is restarted.
				if(serviceLockHandle==IntPtr.Zero)
					throw new Exception("Unable to lock Windows Service Control Manager database.");
				#endregion

				#region Change service log on account
				// SERVICE_NO_CHANGE and the null arguments keep the service type, start type,
				// error control, path, group, dependencies and display name as they are, so only
				// the account and password change. If username is still null, the account is left
				// as it was too.
				if (! ChangeServiceConfig(servicehandle,SERVICE_NO_CHANGE,SERVICE_NO_CHANGE,SERVICE_NO_CHANGE, null,null,System.IntPtr.Zero, null , username,password, null))
				{
					// The error code is read straight after the failing call, before any other
					// call can overwrite it.
					int LastErr = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
					string ErrMsg = GetMessageWithException(LastErr);
					throw new Exception("Unable to start service. "+ErrMsg);
				}
				#endregion

				#region Unlock service
				// The lock is released before the start step, because the service control manager
				// won't start services while its database is locked.
				try
				{
					UnlockServiceDatabase(serviceLockHandle);
					// Cleared so the finally block doesn't release the same lock a second time.
					serviceLockHandle=IntPtr.Zero;
				}
				catch(Exception)
				{}
				#endregion

				#region Stop service
				// The controller looks the service up by the same name that OpenService used.
				ServiceController sc=new ServiceController(NVS.SERVICE_NAME);
				if(sc.Status==ServiceControllerStatus.Running)
				{
					AppendStatus("Stopping "+NVS.SERVICE_NAME+"...");
					// Stop only sends the request, so the loop below polls until the state leaves
					// Running and StopPending.
					sc.Stop();

					sc.Close();

					// This is the start time for the 60 second stop timeout checked in the loop.
					DateTime sd=DateTime.Now;

					while(sc.Status==ServiceControllerStatus.Running || sc.Status==ServiceControllerStatus.StopPending)
					{
						sc.Close();
						Thread.Sleep(100);
						// A tick is 100 ns, so 600000000 ticks is a 60 second limit on waiting for
						// the stop.
						if(DateTime.Now.Ticks-sd.Ticks>600000000)
							throw new Exception("Unable to stop service.");
						// A new controller is created on each pass so Status is read afresh rather
						// than from a value cached by the previous instance.
						sc=new ServiceController(NVS.SERVICE_NAME);
					}
				}
				else
				{
					AppendStatus(NVS.SERVICE_NAME+" already stopped");
				}
				// Closes whichever controller the branches above left in sc.
				sc.Close();
				#endregion

				#region Start service
				AppendStatus("Starting "+NVS.SERVICE_NAME+"...");

				// The new log-on account only applies when the service process starts, so the
				// service has to be restarted.
				int ret=StartService(servicehandle,0,null);
				// The new account takes effect only if this start succeeds. A failure leaves the
				// service stopped and reports the Win32 error text.
				if(ret==0)
				{
					int LastErr = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
					string ErrMsg = GetMessageWithException(LastErr);
					throw new Exception("Unable to start service. "+ErrMsg);
				}

				AppendStatus("Started "+NVS.SERVICE_NAME);
				#endregion

			}
			finally
			{
				#region Unlock
				try
				{
					// If the lock was already released, this call gets IntPtr.Zero. Each release
					// has its own try, so one failure doesn't stop the handles below from being
					// closed.
					UnlockServiceDatabase(serviceLockHandle);
				}
				catch(Exception)
				{}
				#endregion

				#region Close Service Handle

				// close the service control handle
				try
				{
					// The service handle is closed before the manager handle it was opened from.
					CloseServiceHandle(servicehandle);
				}
				catch(Exception)
				{}
				#endregion
				
				#region Close Service Manager Handle
				// close the service control manager
				try
				{
					// This also runs when OpenSCManager failed, in which case the handle is still
					// IntPtr.Zero.
					CloseServiceHandle(serviceHandleManager);
				}
				catch(Exception)
				{}
				#endregion
			}
		}

		// --------- Method: GetMessageWithException
		string GetMessageWithException(int LastErr)
		{
			try
			{
				// -2147024896 is 0x80070000, the HRESULT prefix for Win32 errors; OR-ing the error
				// code in gives an HRESULT whose exception message describes that error, e.g. 5
				// becomes 0x80070005.
				System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(-2147024896 | LastErr);
			}
			catch(Exception ex)
			{
				// The message of the exception built for that HRESULT is returned as the error
				// text and added to the caller's exception message.
				return ex.Message;
			}
			return "";
		}

		#endregion

	}
}
