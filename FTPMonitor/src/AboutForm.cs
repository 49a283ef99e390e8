using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Talsatia.Common;

namespace Talsatia.FTPMonitor
{
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lblID;
		private System.Windows.Forms.Label lblVersionValue;
		private System.Windows.Forms.Label lblIDValue;
		private System.Windows.Forms.Label lblComputers;
		private System.Windows.Forms.Label lblComputersValue;
		private System.Windows.Forms.PictureBox pic;
		private LineControl lineControl1;
		private LineControl lineControl2;
		private System.Windows.Forms.Label lblEmail;
		private System.Windows.Forms.Label lblPhone2;
		private System.Windows.Forms.Label lblPhone1;
		private System.Windows.Forms.LinkLabel lnkDiskMonitor;
		private System.Windows.Forms.Label lblWebSite;
		private System.Windows.Forms.LinkLabel lnkEmail;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit dispose, not when called from a
			// finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutForm));
			this.pic = new System.Windows.Forms.PictureBox();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.lblID = new System.Windows.Forms.Label();
			this.lblVersionValue = new System.Windows.Forms.Label();
			this.lblIDValue = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblComputers = new System.Windows.Forms.Label();
			this.lblComputersValue = new System.Windows.Forms.Label();
			this.lineControl1 = new Talsatia.Common.LineControl();
			this.lineControl2 = new Talsatia.Common.LineControl();
			this.lblEmail = new System.Windows.Forms.Label();
			this.lblPhone2 = new System.Windows.Forms.Label();
			this.lblPhone1 = new System.Windows.Forms.Label();
			this.lnkDiskMonitor = new System.Windows.Forms.LinkLabel();
			this.lblWebSite = new System.Windows.Forms.Label();
			this.lnkEmail = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// pic
			// 
			this.pic.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pic.Image = ((System.Drawing.Image)(resources.GetObject("pic.Image")));
			this.pic.Location = new System.Drawing.Point(24, 24);
			this.pic.Name = "pic";
			this.pic.Size = new System.Drawing.Size(48, 48);
			this.pic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pic.TabIndex = 0;
			this.pic.TabStop = false;
			// 
			// lblVersion
			// 
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new System.Drawing.Point(88, 32);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(46, 16);
			this.lblVersion.TabIndex = 0;
			this.lblVersion.Text = "Version:";
			// 
			// lblCopyright
			// 
			this.lblCopyright.Location = new System.Drawing.Point(25, 200);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(400, 40);
			this.lblCopyright.TabIndex = 8;
			this.lblCopyright.Text = "COPYRIGHT";
			this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblID
			// 
			this.lblID.AutoSize = true;
			this.lblID.Location = new System.Drawing.Point(88, 56);
			this.lblID.Name = "lblID";
			this.lblID.Size = new System.Drawing.Size(61, 16);
			this.lblID.TabIndex = 3;
			this.lblID.Text = "Product ID:";
			// 
			// lblVersionValue
			// 
			this.lblVersionValue.AutoSize = true;
			this.lblVersionValue.Location = new System.Drawing.Point(208, 32);
			this.lblVersionValue.Name = "lblVersionValue";
			this.lblVersionValue.Size = new System.Drawing.Size(44, 16);
			this.lblVersionValue.TabIndex = 2;
			this.lblVersionValue.Text = "X.X.X.X";
			// 
			// lblIDValue
			// 
			this.lblIDValue.AutoSize = true;
			this.lblIDValue.Location = new System.Drawing.Point(208, 56);
			this.lblIDValue.Name = "lblIDValue";
			this.lblIDValue.Size = new System.Drawing.Size(106, 16);
			this.lblIDValue.TabIndex = 4;
			this.lblIDValue.Text = "xxxx-xxxx-xxxx-xxxx";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(360, 256);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.TabIndex = 17;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lblComputers
			// 
			this.lblComputers.AutoSize = true;
			this.lblComputers.Location = new System.Drawing.Point(88, 80);
			this.lblComputers.Name = "lblComputers";
			this.lblComputers.Size = new System.Drawing.Size(121, 16);
			this.lblComputers.TabIndex = 5;
			this.lblComputers.Text = "Concurrent Resources:";
			// 
			// lblComputersValue
			// 
			this.lblComputersValue.AutoSize = true;
			this.lblComputersValue.Location = new System.Drawing.Point(208, 80);
			this.lblComputersValue.Name = "lblComputersValue";
			this.lblComputersValue.Size = new System.Drawing.Size(12, 16);
			this.lblComputersValue.TabIndex = 6;
			this.lblComputersValue.Text = "X";
			// 
			// lineControl1
			// 
			this.lineControl1.Location = new System.Drawing.Point(13, 184);
			this.lineControl1.Name = "lineControl1";
			this.lineControl1.Size = new System.Drawing.Size(424, 2);
			this.lineControl1.TabIndex = 9;
			// 
			// lineControl2
			// 
			this.lineControl2.Location = new System.Drawing.Point(13, 248);
			this.lineControl2.Name = "lineControl2";
			this.lineControl2.Size = new System.Drawing.Size(424, 2);
			this.lineControl2.TabIndex = 16;
			// 
			// lblEmail
			// 
			this.lblEmail.AutoSize = true;
			this.lblEmail.Location = new System.Drawing.Point(88, 104);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(36, 16);
			this.lblEmail.TabIndex = 10;
			this.lblEmail.Text = "Email:";
			// 
			// lblPhone2
			// 
			this.lblPhone2.AutoSize = true;
			this.lblPhone2.Location = new System.Drawing.Point(208, 152);
			this.lblPhone2.Name = "lblPhone2";
			this.lblPhone2.Size = new System.Drawing.Size(85, 16);
			this.lblPhone2.TabIndex = 15;
			this.lblPhone2.Text = "1-555-010-0100";
			// 
			// lblPhone1
			// 
			this.lblPhone1.AutoSize = true;
			this.lblPhone1.Location = new System.Drawing.Point(88, 152);
			this.lblPhone1.Name = "lblPhone1";
			this.lblPhone1.Size = new System.Drawing.Size(40, 16);
			this.lblPhone1.TabIndex = 14;
			this.lblPhone1.Text = "Phone:";
			// 
			// lnkDiskMonitor
			// 
			this.lnkDiskMonitor.AutoSize = true;
			this.lnkDiskMonitor.Location = new System.Drawing.Point(208, 128);
			this.lnkDiskMonitor.Name = "lnkDiskMonitor";
			this.lnkDiskMonitor.Size = new System.Drawing.Size(114, 16);
			this.lnkDiskMonitor.TabIndex = 13;
			this.lnkDiskMonitor.TabStop = true;
			this.lnkDiskMonitor.Text = "www.vendor.example";
			this.lnkDiskMonitor.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkDiskMonitor_LinkClicked);
			// 
			// lblWebSite
			// 
			this.lblWebSite.AutoSize = true;
			this.lblWebSite.Location = new System.Drawing.Point(88, 128);
			this.lblWebSite.Name = "lblWebSite";
			this.lblWebSite.Size = new System.Drawing.Size(48, 16);
			this.lblWebSite.TabIndex = 12;
			this.lblWebSite.Text = "Website:";
			// 
			// lnkEmail
			// 
			this.lnkEmail.AutoSize = true;
			this.lnkEmail.Location = new System.Drawing.Point(208, 104);
			this.lnkEmail.Name = "lnkEmail";
			this.lnkEmail.Size = new System.Drawing.Size(136, 16);
			this.lnkEmail.TabIndex = 11;
			this.lnkEmail.TabStop = true;
			this.lnkEmail.Text = "support@vendor.example";
			this.lnkEmail.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkEmail_LinkClicked);
			// 
			// AboutForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(450, 288);
			this.Controls.Add(this.lnkEmail);
			this.Controls.Add(this.lblWebSite);
			this.Controls.Add(this.lnkDiskMonitor);
			this.Controls.Add(this.lblPhone1);
			this.Controls.Add(this.lblPhone2);
			this.Controls.Add(this.lblEmail);
			this.Controls.Add(this.lblComputersValue);
			this.Controls.Add(this.lblComputers);
			this.Controls.Add(this.lblIDValue);
			this.Controls.Add(this.lblVersionValue);
			this.Controls.Add(this.lblID);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lineControl2);
			this.Controls.Add(this.lineControl1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.pic);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About FTPMonitor";
			this.Load += new System.EventHandler(this.AboutForm_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.AboutForm_HelpRequested);
			this.ResumeLayout(false);

		}
		#endregion

		private void AboutForm_Load(object sender, System.EventArgs e)
		{
			lblVersionValue.Text = System.Windows.Forms.Application.ProductVersion;
			// A license count of exactly 1000 shows as "Unlimited"; any other count, such as 25,
			// shows as its number.
			lblComputersValue.Text = ( LicenseInfo.lic_computers == 1000 ? "Unlimited" : LicenseInfo.lic_computers.ToString() );
			lblIDValue.Text = LicenseInfo.lic_value;
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo( Application.ExecutablePath );
			lblCopyright.Text = fvi.LegalCopyright;
		}
		
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void AboutForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			try
			{
				// Display the help file (CHM)
				HelpNavigator hn = HelpNavigator.Topic;
				// The last argument names the topic page inside the help file to open.
				Help.ShowHelp(this, "dm.chm", hn, "dm.chm::/about.htm");
			}
			catch( System.Exception ex )
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
		}

		private void lnkEmail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The wait cursor is reset after the catch block, so it returns to default whether or
			// not the launch fails.
			this.Cursor = Cursors.WaitCursor;
			try
			{
				// A mailto URI passed to Process.Start goes to whatever mail handler the shell has
				// registered.
				ProcessStartInfo psi = new ProcessStartInfo("mailto:support@vendor.example");
				Process.Start(psi);
			}
			catch( System.Exception ex )
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
			this.Cursor = Cursors.Default;
		}

		private void lnkDiskMonitor_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo("http://www.vendor.example/");
				Process.Start(psi);
			}
			catch( System.Exception ex )
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
			this.Cursor = Cursors.Default;
		}

	}
}
