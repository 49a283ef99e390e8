/*
 * Edits the program's mail settings in a modal-style dialog. On load, it copies the SMTP host,
 * user and password from NVS into the first tab, and the default subject and message texts for the
 * warning and critical thresholds from Profile into the second. OK writes the same values back and
 * closes the dialog; Cancel writes nothing, because values are stored only in btnOK_Click. The
 * test button runs SMTPMail against whatever is currently typed, and each packet sent or received
 * is logged into lvwStatus as it happens.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Talsatia.Common;

namespace Talsatia.FTPMonitor
{
	public class OptionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TabControl tab;
		private System.Windows.Forms.Label lblSmtpServer;
		private System.Windows.Forms.TextBox txtMailHost;
		private System.Windows.Forms.TabPage tpMail;
		private System.Windows.Forms.TextBox txtEmail1SubjectW;
		private System.Windows.Forms.TextBox txtEmail2SubjectW;
		private System.Windows.Forms.Label lblEmail2SubjectW;
		private System.Windows.Forms.Label lblEmail2BodyW;
		private System.Windows.Forms.TextBox txtEmail2BodyW;
		private System.Windows.Forms.Label lblEmail1SubjectW;
		private System.Windows.Forms.Label lblWarningPic;
		private System.Windows.Forms.Label lblWarning;
		private Talsatia.Common.LineControl linWarning;
		private Talsatia.Common.LineControl linCritical;
		private System.Windows.Forms.Label lblCritical;
		private System.Windows.Forms.Label lblCriticalPic;
		private System.Windows.Forms.TextBox txtEmail1SubjectC;
		private System.Windows.Forms.TextBox txtEmail2SubjectC;
		private System.Windows.Forms.Label lblEmail2SubjectC;
		private System.Windows.Forms.Label lblEmail2BodyC;
		private System.Windows.Forms.TextBox txtEmail2BodyC;
		private System.Windows.Forms.Label lblEmail1SubjectC;
		private System.Windows.Forms.TabPage tpMailContents;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.TextBox txtMailUser;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtMailPswd;
		private System.Windows.Forms.Label lblInfo1;
		private System.Windows.Forms.Label lblInfo2;
		private System.Windows.Forms.Label lblInfo3;
		private System.Windows.Forms.Label lblInfo4;
		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.ColumnHeader clm;
		private System.Windows.Forms.ListView lvwStatus;
		private System.Windows.Forms.ImageList img;
		/// <summary>
		/// Owns the image list created in InitializeComponent, so disposing it in Dispose also
		/// releases those images.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public OptionsForm()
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
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OptionsForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tab = new System.Windows.Forms.TabControl();
            this.tpMail = new System.Windows.Forms.TabPage();
            this.lvwStatus = new System.Windows.Forms.ListView();
            this.clm = new System.Windows.Forms.ColumnHeader();
            this.btnTest = new System.Windows.Forms.Button();
            this.lblInfo4 = new System.Windows.Forms.Label();
            this.lblInfo3 = new System.Windows.Forms.Label();
            this.lblInfo2 = new System.Windows.Forms.Label();
            this.lblInfo1 = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtMailPswd = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtMailUser = new System.Windows.Forms.TextBox();
            this.lblSmtpServer = new System.Windows.Forms.Label();
            this.txtMailHost = new System.Windows.Forms.TextBox();
            this.tpMailContents = new System.Windows.Forms.TabPage();
            this.txtEmail2BodyC = new System.Windows.Forms.TextBox();
            this.lblEmail1SubjectC = new System.Windows.Forms.Label();
            this.linWarning = new Talsatia.Common.LineControl();
            this.linCritical = new Talsatia.Common.LineControl();
            this.lblWarning = new System.Windows.Forms.Label();
            this.lblWarningPic = new System.Windows.Forms.Label();
            this.img = new System.Windows.Forms.ImageList(this.components);
            this.txtEmail1SubjectW = new System.Windows.Forms.TextBox();
            this.txtEmail2SubjectW = new System.Windows.Forms.TextBox();
            this.lblEmail2SubjectW = new System.Windows.Forms.Label();
            this.txtEmail1SubjectC = new System.Windows.Forms.TextBox();
            this.lblCritical = new System.Windows.Forms.Label();
            this.txtEmail2BodyW = new System.Windows.Forms.TextBox();
            this.lblEmail1SubjectW = new System.Windows.Forms.Label();
            this.lblEmail2SubjectC = new System.Windows.Forms.Label();
            this.lblEmail2BodyW = new System.Windows.Forms.Label();
            this.lblEmail2BodyC = new System.Windows.Forms.Label();
            this.txtEmail2SubjectC = new System.Windows.Forms.TextBox();
            this.lblCriticalPic = new System.Windows.Forms.Label();
            this.tab.SuspendLayout();
            this.tpMail.SuspendLayout();
            this.tpMailContents.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(216, 416);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(64, 24);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(288, 416);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 24);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // tab
            // 
            this.tab.Controls.Add(this.tpMail);
            this.tab.Controls.Add(this.tpMailContents);
            this.tab.Location = new System.Drawing.Point(8, 8);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(344, 400);
            this.tab.TabIndex = 0;
            // 
            // tpMail
            // 
            this.tpMail.Controls.Add(this.lvwStatus);
            this.tpMail.Controls.Add(this.btnTest);
            this.tpMail.Controls.Add(this.lblInfo4);
            this.tpMail.Controls.Add(this.lblInfo3);
            this.tpMail.Controls.Add(this.lblInfo2);
            this.tpMail.Controls.Add(this.lblInfo1);
            this.tpMail.Controls.Add(this.lblPassword);
            this.tpMail.Controls.Add(this.txtMailPswd);
            this.tpMail.Controls.Add(this.lblUsername);
            this.tpMail.Controls.Add(this.txtMailUser);
            this.tpMail.Controls.Add(this.lblSmtpServer);
            this.tpMail.Controls.Add(this.txtMailHost);
            this.tpMail.Location = new System.Drawing.Point(4, 22);
            this.tpMail.Name = "tpMail";
            this.tpMail.Size = new System.Drawing.Size(336, 374);
            this.tpMail.TabIndex = 1;
            this.tpMail.Text = "Mail Connection";
            // 
            // lvwStatus
            // 
            this.lvwStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clm});
            this.lvwStatus.FullRowSelect = true;
            this.lvwStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvwStatus.Location = new System.Drawing.Point(16, 264);
            this.lvwStatus.Name = "lvwStatus";
            this.lvwStatus.Size = new System.Drawing.Size(304, 96);
            this.lvwStatus.TabIndex = 11;
            this.lvwStatus.View = System.Windows.Forms.View.Details;
            // 
            // clm
            // 
            this.clm.Text = "Test Status";
            this.clm.Width = 283;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(16, 232);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(144, 24);
            this.btnTest.TabIndex = 10;
            this.btnTest.Text = "&Test Account Settings";
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // lblInfo4
            // 
            this.lblInfo4.Location = new System.Drawing.Point(16, 184);
            this.lblInfo4.Name = "lblInfo4";
            this.lblInfo4.Size = new System.Drawing.Size(304, 48);
            this.lblInfo4.TabIndex = 9;
            this.lblInfo4.Text = "After filling out the information on this screen, we recommend you test your acco" +
                "unt by clicking the button below. (Requires network connection)";
            // 
            // lblInfo3
            // 
            this.lblInfo3.AutoSize = true;
            this.lblInfo3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblInfo3.Location = new System.Drawing.Point(16, 160);
            this.lblInfo3.Name = "lblInfo3";
            this.lblInfo3.Size = new System.Drawing.Size(73, 16);
            this.lblInfo3.TabIndex = 8;
            this.lblInfo3.Text = "Test Settings";
            // 
            // lblInfo2
            // 
            this.lblInfo2.AutoSize = true;
            this.lblInfo2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblInfo2.Location = new System.Drawing.Point(16, 72);
            this.lblInfo2.Name = "lblInfo2";
            this.lblInfo2.Size = new System.Drawing.Size(99, 16);
            this.lblInfo2.TabIndex = 3;
            this.lblInfo2.Text = "Logon Information";
            // 
            // lblInfo1
            // 
            this.lblInfo1.AutoSize = true;
            this.lblInfo1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblInfo1.Location = new System.Drawing.Point(16, 16);
            this.lblInfo1.Name = "lblInfo1";
            this.lblInfo1.Size = new System.Drawing.Size(101, 16);
            this.lblInfo1.TabIndex = 0;
            this.lblInfo1.Text = "Server Information";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(16, 131);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(57, 16);
            this.lblPassword.TabIndex = 6;
            this.lblPassword.Text = "&Password:";
            // 
            // txtMailPswd
            // 
            this.txtMailPswd.Location = new System.Drawing.Point(128, 128);
            this.txtMailPswd.Name = "txtMailPswd";
            this.txtMailPswd.PasswordChar = '*';
            this.txtMailPswd.Size = new System.Drawing.Size(192, 20);
            this.txtMailPswd.TabIndex = 7;
            this.txtMailPswd.Text = "";
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(16, 99);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(60, 16);
            this.lblUsername.TabIndex = 4;
            this.lblUsername.Text = "&Username:";
            // 
            // txtMailUser
            // 
            this.txtMailUser.Location = new System.Drawing.Point(128, 96);
            this.txtMailUser.Name = "txtMailUser";
            this.txtMailUser.Size = new System.Drawing.Size(192, 20);
            this.txtMailUser.TabIndex = 5;
            this.txtMailUser.Text = "";
            // 
            // lblSmtpServer
            // 
            this.lblSmtpServer.AutoSize = true;
            this.lblSmtpServer.Location = new System.Drawing.Point(16, 43);
            this.lblSmtpServer.Name = "lblSmtpServer";
            this.lblSmtpServer.Size = new System.Drawing.Size(105, 16);
            this.lblSmtpServer.TabIndex = 1;
            this.lblSmtpServer.Text = "&Mail server (SMTP):";
            // 
            // txtMailHost
            // 
            this.txtMailHost.Location = new System.Drawing.Point(128, 40);
            this.txtMailHost.Name = "txtMailHost";
            this.txtMailHost.Size = new System.Drawing.Size(192, 20);
            this.txtMailHost.TabIndex = 2;
            this.txtMailHost.Text = "";
            // 
            // tpMailContents
            // 
            this.tpMailContents.Controls.Add(this.txtEmail2BodyC);
            this.tpMailContents.Controls.Add(this.lblEmail1SubjectC);
            this.tpMailContents.Controls.Add(this.linWarning);
            this.tpMailContents.Controls.Add(this.linCritical);
            this.tpMailContents.Controls.Add(this.lblWarning);
            this.tpMailContents.Controls.Add(this.lblWarningPic);
            this.tpMailContents.Controls.Add(this.txtEmail1SubjectW);
            this.tpMailContents.Controls.Add(this.txtEmail2SubjectW);
            this.tpMailContents.Controls.Add(this.lblEmail2SubjectW);
            this.tpMailContents.Controls.Add(this.txtEmail1SubjectC);
            this.tpMailContents.Controls.Add(this.lblCritical);
            this.tpMailContents.Controls.Add(this.txtEmail2BodyW);
            this.tpMailContents.Controls.Add(this.lblEmail1SubjectW);
            this.tpMailContents.Controls.Add(this.lblEmail2SubjectC);
            this.tpMailContents.Controls.Add(this.lblEmail2BodyW);
            this.tpMailContents.Controls.Add(this.lblEmail2BodyC);
            this.tpMailContents.Controls.Add(this.txtEmail2SubjectC);
            this.tpMailContents.Controls.Add(this.lblCriticalPic);
            this.tpMailContents.Location = new System.Drawing.Point(4, 22);
            this.tpMailContents.Name = "tpMailContents";
            this.tpMailContents.Size = new System.Drawing.Size(336, 374);
            this.tpMailContents.TabIndex = 2;
            this.tpMailContents.Text = "Mail Contents";
            // 
            // txtEmail2BodyC
            // 
            this.txtEmail2BodyC.Location = new System.Drawing.Point(16, 328);
            this.txtEmail2BodyC.Multiline = true;
            this.txtEmail2BodyC.Name = "txtEmail2BodyC";
            this.txtEmail2BodyC.Size = new System.Drawing.Size(304, 32);
            this.txtEmail2BodyC.TabIndex = 16;
            this.txtEmail2BodyC.Text = "";
            // 
            // lblEmail1SubjectC
            // 
            this.lblEmail1SubjectC.AutoSize = true;
            this.lblEmail1SubjectC.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblEmail1SubjectC.Location = new System.Drawing.Point(16, 232);
            this.lblEmail1SubjectC.Name = "lblEmail1SubjectC";
            this.lblEmail1SubjectC.Size = new System.Drawing.Size(112, 16);
            this.lblEmail1SubjectC.TabIndex = 11;
            this.lblEmail1SubjectC.Text = "Default email subject:";
            // 
            // linWarning
            // 
            this.linWarning.Location = new System.Drawing.Point(16, 40);
            this.linWarning.Name = "linWarning";
            this.linWarning.Size = new System.Drawing.Size(304, 2);
            this.linWarning.TabIndex = 10;
            // 
            // linCritical
            // 
            this.linCritical.Location = new System.Drawing.Point(16, 224);
            this.linCritical.Name = "linCritical";
            this.linCritical.Size = new System.Drawing.Size(304, 2);
            this.linCritical.TabIndex = 19;
            // 
            // lblWarning
            // 
            this.lblWarning.AutoSize = true;
            this.lblWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWarning.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblWarning.Location = new System.Drawing.Point(40, 19);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(104, 16);
            this.lblWarning.TabIndex = 3;
            this.lblWarning.Text = "Warning Threshold";
            // 
            // lblWarningPic
            // 
            this.lblWarningPic.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblWarningPic.ImageIndex = 0;
            this.lblWarningPic.ImageList = this.img;
            this.lblWarningPic.Location = new System.Drawing.Point(16, 16);
            this.lblWarningPic.Name = "lblWarningPic";
            this.lblWarningPic.Size = new System.Drawing.Size(24, 24);
            this.lblWarningPic.TabIndex = 2;
            // 
            // img
            // 
            this.img.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.img.ImageSize = new System.Drawing.Size(16, 16);
            this.img.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("img.ImageStream")));
            this.img.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // txtEmail1SubjectW
            // 
            this.txtEmail1SubjectW.Location = new System.Drawing.Point(16, 64);
            this.txtEmail1SubjectW.Name = "txtEmail1SubjectW";
            this.txtEmail1SubjectW.Size = new System.Drawing.Size(304, 20);
            this.txtEmail1SubjectW.TabIndex = 3;
            this.txtEmail1SubjectW.Text = "";
            // 
            // txtEmail2SubjectW
            // 
            this.txtEmail2SubjectW.Location = new System.Drawing.Point(16, 104);
            this.txtEmail2SubjectW.Name = "txtEmail2SubjectW";
            this.txtEmail2SubjectW.Size = new System.Drawing.Size(304, 20);
            this.txtEmail2SubjectW.TabIndex = 5;
            this.txtEmail2SubjectW.Text = "";
            // 
            // lblEmail2SubjectW
            // 
            this.lblEmail2SubjectW.AutoSize = true;
            this.lblEmail2SubjectW.Location = new System.Drawing.Point(16, 88);
            this.lblEmail2SubjectW.Name = "lblEmail2SubjectW";
            this.lblEmail2SubjectW.Size = new System.Drawing.Size(178, 16);
            this.lblEmail2SubjectW.TabIndex = 4;
            this.lblEmail2SubjectW.Text = "Default PDA friendly email subject:";
            // 
            // txtEmail1SubjectC
            // 
            this.txtEmail1SubjectC.Location = new System.Drawing.Point(16, 248);
            this.txtEmail1SubjectC.Name = "txtEmail1SubjectC";
            this.txtEmail1SubjectC.Size = new System.Drawing.Size(304, 20);
            this.txtEmail1SubjectC.TabIndex = 12;
            this.txtEmail1SubjectC.Text = "";
            // 
            // lblCritical
            // 
            this.lblCritical.AutoSize = true;
            this.lblCritical.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblCritical.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCritical.Location = new System.Drawing.Point(40, 203);
            this.lblCritical.Name = "lblCritical";
            this.lblCritical.Size = new System.Drawing.Size(96, 16);
            this.lblCritical.TabIndex = 18;
            this.lblCritical.Text = "Critical Threshold";
            // 
            // txtEmail2BodyW
            // 
            this.txtEmail2BodyW.Location = new System.Drawing.Point(16, 144);
            this.txtEmail2BodyW.Multiline = true;
            this.txtEmail2BodyW.Name = "txtEmail2BodyW";
            this.txtEmail2BodyW.Size = new System.Drawing.Size(304, 32);
            this.txtEmail2BodyW.TabIndex = 7;
            this.txtEmail2BodyW.Text = "";
            // 
            // lblEmail1SubjectW
            // 
            this.lblEmail1SubjectW.AutoSize = true;
            this.lblEmail1SubjectW.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblEmail1SubjectW.Location = new System.Drawing.Point(16, 48);
            this.lblEmail1SubjectW.Name = "lblEmail1SubjectW";
            this.lblEmail1SubjectW.Size = new System.Drawing.Size(112, 16);
            this.lblEmail1SubjectW.TabIndex = 2;
            this.lblEmail1SubjectW.Text = "Default email subject:";
            // 
            // lblEmail2SubjectC
            // 
            this.lblEmail2SubjectC.AutoSize = true;
            this.lblEmail2SubjectC.Location = new System.Drawing.Point(16, 272);
            this.lblEmail2SubjectC.Name = "lblEmail2SubjectC";
            this.lblEmail2SubjectC.Size = new System.Drawing.Size(178, 16);
            this.lblEmail2SubjectC.TabIndex = 13;
            this.lblEmail2SubjectC.Text = "Default PDA friendly email subject:";
            // 
            // lblEmail2BodyW
            // 
            this.lblEmail2BodyW.AutoSize = true;
            this.lblEmail2BodyW.Location = new System.Drawing.Point(16, 128);
            this.lblEmail2BodyW.Name = "lblEmail2BodyW";
            this.lblEmail2BodyW.Size = new System.Drawing.Size(188, 16);
            this.lblEmail2BodyW.TabIndex = 6;
            this.lblEmail2BodyW.Text = "Default PDA friendly email message:";
            // 
            // lblEmail2BodyC
            // 
            this.lblEmail2BodyC.AutoSize = true;
            this.lblEmail2BodyC.Location = new System.Drawing.Point(16, 312);
            this.lblEmail2BodyC.Name = "lblEmail2BodyC";
            this.lblEmail2BodyC.Size = new System.Drawing.Size(188, 16);
            this.lblEmail2BodyC.TabIndex = 15;
            this.lblEmail2BodyC.Text = "Default PDA friendly email message:";
            // 
            // txtEmail2SubjectC
            // 
            this.txtEmail2SubjectC.Location = new System.Drawing.Point(16, 288);
            this.txtEmail2SubjectC.Name = "txtEmail2SubjectC";
            this.txtEmail2SubjectC.Size = new System.Drawing.Size(304, 20);
            this.txtEmail2SubjectC.TabIndex = 14;
            this.txtEmail2SubjectC.Text = "";
            // 
            // lblCriticalPic
            // 
            this.lblCriticalPic.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCriticalPic.ImageIndex = 1;
            this.lblCriticalPic.ImageList = this.img;
            this.lblCriticalPic.Location = new System.Drawing.Point(16, 200);
            this.lblCriticalPic.Name = "lblCriticalPic";
            this.lblCriticalPic.Size = new System.Drawing.Size(24, 27);
            this.lblCriticalPic.TabIndex = 17;
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(362, 448);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Options";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OptionsForm_HelpRequested);
            this.tab.ResumeLayout(false);
            this.tpMail.ResumeLayout(false);
            this.tpMailContents.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Fills every field from stored settings. If any getter throws, the fields after it stay
		/// blank and the message is shown. The cursor is reset after the catch, so it is restored
		/// on both paths.
		/// </summary>
		private void OptionsForm_Load(object sender, System.EventArgs e)
		{
			try
			{
                this.Cursor = Cursors.WaitCursor;

				txtMailHost.Text = NVS.MailHost;
				txtMailUser.Text = NVS.MailUser;
				txtMailPswd.Text = NVS.MailPswd;

                // W controls sit under the Warning Threshold heading and C controls under Critical
                // Threshold; Email2 fields are the ones labelled PDA friendly.
                txtEmail1SubjectW.Text = Profile.Default_Warning_Email_1_Subject_Tag;
                txtEmail2SubjectW.Text = Profile.Default_Warning_Email_2_Subject_Tag;
                txtEmail2BodyW.Text = Profile.Default_Warning_Email_2_Body_Tag;
                txtEmail1SubjectC.Text = Profile.Default_Critical_Email_1_Subject_Tag;
                txtEmail2SubjectC.Text = Profile.Default_Critical_Email_2_Subject_Tag;
                txtEmail2BodyC.Text = Profile.Default_Critical_Email_2_Body_Tag;
            }
			catch(Exception ex)
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}

            this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Stores the fields in the same order they were loaded. Close is reached only if every
		/// assignment succeeds. On an exception the dialog stays open, and assignments made before
		/// the failure stay written.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
            try
            {
                this.Cursor = Cursors.WaitCursor;

                NVS.MailHost = txtMailHost.Text;
                NVS.MailUser = txtMailUser.Text;
                NVS.MailPswd = txtMailPswd.Text;

                Profile.Default_Warning_Email_1_Subject_Tag = txtEmail1SubjectW.Text;
                Profile.Default_Warning_Email_2_Subject_Tag = txtEmail2SubjectW.Text;
                Profile.Default_Warning_Email_2_Body_Tag = txtEmail2BodyW.Text;
                Profile.Default_Critical_Email_1_Subject_Tag = txtEmail1SubjectC.Text;
                Profile.Default_Critical_Email_2_Subject_Tag = txtEmail2SubjectC.Text;
                Profile.Default_Critical_Email_2_Body_Tag = txtEmail2BodyC.Text;

                this.Close();
            }
            catch (Exception ex)
            {
                TalsatiaMsg.DisplayError(this, ex.Message);
            }

            this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Raised by the title-bar help button or F1; opens the options topic of the compiled help
		/// file.
		/// </summary>
		private void OptionsForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			try
			{
				HelpNavigator nav = HelpNavigator.Topic;
				
				Help.ShowHelp(this,"ftp.chm", nav, "ftp.chm::/options.htm");
			}
			catch(Exception ex)
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
		}

		/// <summary>
		/// Tests the values typed in the boxes, not the saved ones, so an account can be checked
		/// before pressing OK.
		/// </summary>
		private void btnTest_Click(object sender, System.EventArgs e)
		{
            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Clears earlier runs so the list shows only this attempt's exchange.
                lvwStatus.Items.Clear();

                SMTPMail mail = new SMTPMail();
                // Subscribed before Test runs so every packet of the exchange is logged as it
                // happens.
                mail.PacketReceived += new SMTPMail.PacketHandler(this.mail_PacketReceived);
                mail.PacketSent += new SMTPMail.PacketHandler(this.mail_PacketSent);
                mail.Host = txtMailHost.Text;
                mail.Username = txtMailUser.Text;
                mail.Password = txtMailPswd.Text;
                mail.Test();
                // Reached only when Test returns without throwing; any failure goes to the error
                // message instead.
                TalsatiaMsg.DisplayInfo(this, "Test completed successfully.");
            }
            catch (Exception ex)
            {
                TalsatiaMsg.DisplayError(this, ex.Message);
            }

            this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Server replies are shown in green and client packets in blue, so the conversation reads
		/// in order. EnsureVisible is called after Add because the item must already belong to the
		/// list to scroll to it.
		/// </summary>
		private void mail_PacketReceived(string packet) 
		{
			ListViewItem item = new ListViewItem(packet);
			item.ForeColor = Color.Green;
			lvwStatus.Items.Add(item);
			item.EnsureVisible();
		}

		private void mail_PacketSent(string packet) 
		{
			ListViewItem item = new ListViewItem(packet);
			item.ForeColor = Color.Blue;
			lvwStatus.Items.Add(item);
			item.EnsureVisible();
		}
	}
}
