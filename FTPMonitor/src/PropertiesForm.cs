/*
 * Shows one Profile in a tabbed dialog, lets the user switch to another stored profile, and writes
 * the edited values back on OK. The constructor stores the profile and calls Initialize.
 * Initialize builds the controls, fills the profile list, loads the values through LoadProfile,
 * and then runs the toggle handlers so each control's enabled state matches the loaded values. The
 * profile field is the shared state: the list handler replaces it, and the OK, clear-alert and
 * history handlers all act on whichever object it holds at that moment. After a switch, the public
 * field refers to a different object from the one passed to the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Talsatia.Common;
using Talsatia.FTPMonitor;

namespace Talsatia.FTPMonitor
{
	/// <summary>
	/// Edits one Profile in place. OK validates and saves it, while Close and Connect end the
	/// dialog without saving.
	/// </summary>
	public class PropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.SaveFileDialog	saveFileDialog;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ImageList imgTab;
		private System.Windows.Forms.CheckBox chkEnabled;
		private System.Windows.Forms.TabPage tpWarning;
		private Talsatia.Common.LineControl linWarning;
		private System.Windows.Forms.PictureBox picWarning;
		private System.Windows.Forms.TextBox txtWarning;
		private System.Windows.Forms.ComboBox cbxWarning;
		private System.Windows.Forms.Label lblWarning;
		private System.Windows.Forms.CheckBox chkWarning;
		private System.Windows.Forms.TextBox txtEmail1W;
		private System.Windows.Forms.Label lblEmail1SubjectW;
		private System.Windows.Forms.CheckBox chkEmail1W;
		private System.Windows.Forms.TextBox txtEmail1SubjectW;
		private System.Windows.Forms.Label lblEmail2BodyW;
		private System.Windows.Forms.Label lblEmail2SubjectW;
		private System.Windows.Forms.TextBox txtEmail2SubjectW;
		private System.Windows.Forms.CheckBox chkEmail2W;
		private System.Windows.Forms.TextBox txtEmail2W;
		private System.Windows.Forms.TextBox txtEmail2BodyW;
		private System.Windows.Forms.TabPage tpCritical;
		private Talsatia.Common.LineControl linCritical;
		private System.Windows.Forms.PictureBox picCritical;
		private System.Windows.Forms.TextBox txtEmail1C;
		private System.Windows.Forms.Label lblEmail1SubjectC;
		private System.Windows.Forms.CheckBox chkEmail1C;
		private System.Windows.Forms.TextBox txtEmail1SubjectC;
		private System.Windows.Forms.Label lblEmail2BodyC;
		private System.Windows.Forms.Label lblEmail2SubjectC;
		private System.Windows.Forms.TextBox txtEmail2SubjectC;
		private System.Windows.Forms.CheckBox chkEmail2C;
		private System.Windows.Forms.TextBox txtEmail2C;
		private System.Windows.Forms.TextBox txtEmail2BodyC;
		private System.Windows.Forms.CheckBox chkCritical;
		private System.Windows.Forms.TextBox txtCritical;
		private System.Windows.Forms.ComboBox cbxCritical;
		private System.Windows.Forms.Label lblCritical;
		private System.Windows.Forms.TabPage tpAction;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.CheckBox chkAppend;
		private System.Windows.Forms.TabPage tpGeneral;
		private System.Windows.Forms.TabPage tpSchedule;
		private System.Windows.Forms.Button btnClearAlerts;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TabControl tab;
		private System.Windows.Forms.Button btnClearHistory;
		private System.Windows.Forms.Button btnHistory;
		private System.Windows.Forms.ComboBox cbxProfile;
		private System.Windows.Forms.NumericUpDown numPort;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtHost;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox chkAnonymous;
		private System.Windows.Forms.TextBox txtPswd;
		private System.Windows.Forms.TextBox txtDir;
		private System.Windows.Forms.Label lblPswd;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblProfile;
		private System.Windows.Forms.Label lblDir;
		private Talsatia.Common.ScheduleCtrl scheduleCtrl;
		private System.Windows.Forms.Button btnConnect;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Replaced whenever the profile list selection changes, so code that reads this after the
		/// dialog closes gets the profile that was last loaded, not necessarily the constructor's
		/// argument.
		/// </summary>
		public Profile profile;

		/// <summary>
		/// Set to false while LoadProfile copies values into the controls, and back to true when it
		/// finishes.
		/// </summary>
		private bool initialized = false;
	
		/// <summary>
		/// The profile must not be null, because Initialize reads its Name before any switch can
		/// happen. Every exception thrown during loading surfaces from this constructor.
		/// </summary>
		public PropertiesForm(Profile profile)
		{
			this.profile = profile;

			Initialize();
		}

		/// <summary>
		/// InitializeComponent must run first, because every step below uses the controls it
		/// creates. The handlers are run last so they see the final loaded values.
		/// </summary>
		void Initialize()
		{
			InitializeComponent();

			// Gives both unit lists a selection ("Bytes") before LoadProfile applies the stored
			// unit names.
			cbxWarning.SelectedIndex = 0;
			cbxCritical.SelectedIndex = 0;

			// Profiles...
			Profile[] profiles = Profile.GetProfiles(); 
			// FindStringExact compares against each item's display text, which comes from ToString
			// because no DisplayMember is set. The match ignores case, so a stored name "Site"
			// finds an item shown as "site".
			cbxProfile.Items.AddRange(profiles);
			int nIndex = cbxProfile.FindStringExact(this.profile.Name);
			// Setting SelectedIndex fires cbxProfile_SelectedIndexChanged, which replaces
			// this.profile with the matching instance from GetProfiles and loads it. When no name
			// matches (-1), the constructor's profile is kept and the list shows no selection.
			if (nIndex != -1)
				cbxProfile.SelectedIndex = nIndex;

			// File...
			LoadProfile();
	
			// Runs every toggle handler by hand after the load so that enabled states match the
			// loaded values. The handlers ignore sender and e, so null is enough. The append
			// handler also resets the results file box to profile.File.
			chkEnabled_CheckedChanged(null,null);
			chkWarning_CheckedChanged(null,null);
			chkEmail1W_CheckedChanged(null,null);
			chkEmail2W_CheckedChanged(null,null);
			chkCritical_CheckedChanged(null,null);
			chkEmail1C_CheckedChanged(null,null);
			chkEmail2C_CheckedChanged(null,null);
			chkAppend_CheckedChanged(null,null);
		}

		/// <summary>
		/// Copies every stored value into the controls. Checkbox events fire during this copy,
		/// which is why the results file text is set after chkAppend.
		/// </summary>
		void LoadProfile()
		{
			// Turn-off special checking...
			initialized = false;

			txtHost.Text				= profile.Host;
			// NumericUpDown throws if the stored port is outside 1 to 65535. From the constructor
			// this escapes to the caller. From a profile switch it is shown as an error.
			numPort.Value				= profile.Port;
			chkAnonymous.Checked		= profile.Anonymous;
			txtUser.Text				= profile.User;
			txtPswd.Text				= profile.Pswd;
			txtDir.Text					= profile.Dir;
			// This fires chkEnabled_CheckedChanged only if the value differs from the current
			// state. The manual handler calls in Initialize cover the case where it does not fire.
			chkEnabled.Checked			= profile.Enabled;
			scheduleCtrl.Schedule		= profile.Schedule;
			scheduleCtrl.LastTime		= profile.LastTime;
			chkWarning.Checked			= profile.WarningAlert;
			// The threshold is stored as 0 when its alert was saved off, so an unused threshold
			// shows "0".
			txtWarning.Text				= profile.WarningThreshold.ToString();
			cbxWarning.Text				= profile.WarningUnits;
			chkEmail1W.Checked			= profile.WarningEmail1;
			txtEmail1W.Text				= profile.WarningEmail1Addr;
			txtEmail1SubjectW.Text		= profile.Warning_Email_1_Subject_Tag;
			chkEmail2W.Checked			= profile.WarningEmail2;
			txtEmail2W.Text				= profile.WarningEmail2Addr;
			txtEmail2SubjectW.Text		= profile.Warning_Email_2_Subject_Tag;
			txtEmail2BodyW.Text			= profile.Warning_Email_2_Body_Tag;
			chkCritical.Checked			= profile.CriticalAlert;
			txtCritical.Text			= profile.CriticalThreshold.ToString();
			cbxCritical.Text			= profile.CriticalUnits;
			chkEmail1C.Checked			= profile.CriticalEmail1;
			txtEmail1C.Text				= profile.CriticalEmail1Addr;
			txtEmail1SubjectC.Text		= profile.Critical_Email_1_Subject_Tag;
			chkEmail2C.Checked			= profile.CriticalEmail2;
			txtEmail2C.Text				= profile.CriticalEmail2Addr;
			txtEmail2SubjectC.Text		= profile.Critical_Email_2_Subject_Tag;
			txtEmail2BodyC.Text			= profile.Critical_Email_2_Body_Tag;
			// CheckedChanged fires only on an actual change. The next line therefore sets the file
			// text in every case, not only when the handler ran.
			chkAppend.Checked			= profile.Append;
			txtFile.Text				= profile.File;

			// Restore special checking...
			initialized = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components owns the tab image list created in InitializeComponent, so disposing
				// it releases that list.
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropertiesForm));
			this.btnClose = new System.Windows.Forms.Button();
			this.tpGeneral = new System.Windows.Forms.TabPage();
			this.cbxProfile = new System.Windows.Forms.ComboBox();
			this.numPort = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.txtHost = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.chkAnonymous = new System.Windows.Forms.CheckBox();
			this.txtPswd = new System.Windows.Forms.TextBox();
			this.txtDir = new System.Windows.Forms.TextBox();
			this.lblPswd = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblProfile = new System.Windows.Forms.Label();
			this.lblDir = new System.Windows.Forms.Label();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.imgTab = new System.Windows.Forms.ImageList(this.components);
			this.tab = new System.Windows.Forms.TabControl();
			this.tpSchedule = new System.Windows.Forms.TabPage();
			this.scheduleCtrl = new Talsatia.Common.ScheduleCtrl();
			this.chkEnabled = new System.Windows.Forms.CheckBox();
			this.tpCritical = new System.Windows.Forms.TabPage();
			this.linCritical = new Talsatia.Common.LineControl();
			this.picCritical = new System.Windows.Forms.PictureBox();
			this.txtEmail1C = new System.Windows.Forms.TextBox();
			this.lblEmail1SubjectC = new System.Windows.Forms.Label();
			this.chkEmail1C = new System.Windows.Forms.CheckBox();
			this.txtEmail1SubjectC = new System.Windows.Forms.TextBox();
			this.lblEmail2BodyC = new System.Windows.Forms.Label();
			this.lblEmail2SubjectC = new System.Windows.Forms.Label();
			this.txtEmail2SubjectC = new System.Windows.Forms.TextBox();
			this.chkEmail2C = new System.Windows.Forms.CheckBox();
			this.txtEmail2C = new System.Windows.Forms.TextBox();
			this.txtEmail2BodyC = new System.Windows.Forms.TextBox();
			this.chkCritical = new System.Windows.Forms.CheckBox();
			this.txtCritical = new System.Windows.Forms.TextBox();
			this.cbxCritical = new System.Windows.Forms.ComboBox();
			this.lblCritical = new System.Windows.Forms.Label();
			this.tpWarning = new System.Windows.Forms.TabPage();
			this.linWarning = new Talsatia.Common.LineControl();
			this.picWarning = new System.Windows.Forms.PictureBox();
			this.txtWarning = new System.Windows.Forms.TextBox();
			this.cbxWarning = new System.Windows.Forms.ComboBox();
			this.lblWarning = new System.Windows.Forms.Label();
			this.chkWarning = new System.Windows.Forms.CheckBox();
			this.txtEmail1W = new System.Windows.Forms.TextBox();
			this.lblEmail1SubjectW = new System.Windows.Forms.Label();
			this.chkEmail1W = new System.Windows.Forms.CheckBox();
			this.txtEmail1SubjectW = new System.Windows.Forms.TextBox();
			this.lblEmail2BodyW = new System.Windows.Forms.Label();
			this.lblEmail2SubjectW = new System.Windows.Forms.Label();
			this.txtEmail2SubjectW = new System.Windows.Forms.TextBox();
			this.chkEmail2W = new System.Windows.Forms.CheckBox();
			this.txtEmail2W = new System.Windows.Forms.TextBox();
			this.txtEmail2BodyW = new System.Windows.Forms.TextBox();
			this.tpAction = new System.Windows.Forms.TabPage();
			this.btnHistory = new System.Windows.Forms.Button();
			this.btnClearHistory = new System.Windows.Forms.Button();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.chkAppend = new System.Windows.Forms.CheckBox();
			this.btnClearAlerts = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnConnect = new System.Windows.Forms.Button();
			this.tpGeneral.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
			this.tab.SuspendLayout();
			this.tpSchedule.SuspendLayout();
			this.tpCritical.SuspendLayout();
			this.tpWarning.SuspendLayout();
			this.tpAction.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(312, 408);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(64, 24);
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "Close";
			// 
			// tpGeneral
			// 
			this.tpGeneral.Controls.Add(this.cbxProfile);
			this.tpGeneral.Controls.Add(this.numPort);
			this.tpGeneral.Controls.Add(this.label2);
			this.tpGeneral.Controls.Add(this.txtHost);
			this.tpGeneral.Controls.Add(this.label1);
			this.tpGeneral.Controls.Add(this.chkAnonymous);
			this.tpGeneral.Controls.Add(this.txtPswd);
			this.tpGeneral.Controls.Add(this.txtDir);
			this.tpGeneral.Controls.Add(this.lblPswd);
			this.tpGeneral.Controls.Add(this.txtUser);
			this.tpGeneral.Controls.Add(this.lblProfile);
			this.tpGeneral.Controls.Add(this.lblDir);
			this.tpGeneral.Location = new System.Drawing.Point(4, 23);
			this.tpGeneral.Name = "tpGeneral";
			this.tpGeneral.Size = new System.Drawing.Size(360, 365);
			this.tpGeneral.TabIndex = 1;
			this.tpGeneral.Text = "Connection";
			// 
			// cbxProfile
			// 
			this.cbxProfile.Location = new System.Drawing.Point(96, 16);
			this.cbxProfile.Name = "cbxProfile";
			this.cbxProfile.Size = new System.Drawing.Size(208, 21);
			this.cbxProfile.TabIndex = 14;
			this.cbxProfile.SelectedIndexChanged += new System.EventHandler(this.cbxProfile_SelectedIndexChanged);
			// 
			// numPort
			// 
			this.numPort.Location = new System.Drawing.Point(256, 40);
			this.numPort.Maximum = new System.Decimal(new int[] {
																	65535,
																	0,
																	0,
																	0});
			this.numPort.Minimum = new System.Decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.numPort.Name = "numPort";
			this.numPort.Size = new System.Drawing.Size(48, 20);
			this.numPort.TabIndex = 17;
			this.numPort.Value = new System.Decimal(new int[] {
																  21,
																  0,
																  0,
																  0});
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(16, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(49, 16);
			this.label2.TabIndex = 15;
			this.label2.Text = "Address:";
			// 
			// txtHost
			// 
			this.txtHost.Location = new System.Drawing.Point(96, 40);
			this.txtHost.Name = "txtHost";
			this.txtHost.Size = new System.Drawing.Size(160, 20);
			this.txtHost.TabIndex = 16;
			this.txtHost.Text = "";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 88);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(35, 16);
			this.label1.TabIndex = 19;
			this.label1.Text = "Login:";
			// 
			// chkAnonymous
			// 
			this.chkAnonymous.Location = new System.Drawing.Point(16, 64);
			this.chkAnonymous.Name = "chkAnonymous";
			this.chkAnonymous.Size = new System.Drawing.Size(88, 16);
			this.chkAnonymous.TabIndex = 18;
			this.chkAnonymous.Text = "Anonymous";
			// 
			// txtPswd
			// 
			this.txtPswd.Location = new System.Drawing.Point(96, 112);
			this.txtPswd.Name = "txtPswd";
			this.txtPswd.PasswordChar = '*';
			this.txtPswd.Size = new System.Drawing.Size(208, 20);
			this.txtPswd.TabIndex = 22;
			this.txtPswd.Text = "";
			// 
			// txtDir
			// 
			this.txtDir.Location = new System.Drawing.Point(96, 136);
			this.txtDir.Name = "txtDir";
			this.txtDir.Size = new System.Drawing.Size(208, 20);
			this.txtDir.TabIndex = 24;
			this.txtDir.Text = "";
			// 
			// lblPswd
			// 
			this.lblPswd.AutoSize = true;
			this.lblPswd.Location = new System.Drawing.Point(16, 112);
			this.lblPswd.Name = "lblPswd";
			this.lblPswd.Size = new System.Drawing.Size(57, 16);
			this.lblPswd.TabIndex = 21;
			this.lblPswd.Text = "Password:";
			// 
			// txtUser
			// 
			this.txtUser.Location = new System.Drawing.Point(96, 88);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(208, 20);
			this.txtUser.TabIndex = 20;
			this.txtUser.Text = "";
			// 
			// lblProfile
			// 
			this.lblProfile.AutoSize = true;
			this.lblProfile.Location = new System.Drawing.Point(16, 16);
			this.lblProfile.Name = "lblProfile";
			this.lblProfile.Size = new System.Drawing.Size(40, 16);
			this.lblProfile.TabIndex = 13;
			this.lblProfile.Text = "Profile:";
			// 
			// lblDir
			// 
			this.lblDir.AutoSize = true;
			this.lblDir.Location = new System.Drawing.Point(16, 136);
			this.lblDir.Name = "lblDir";
			this.lblDir.Size = new System.Drawing.Size(80, 16);
			this.lblDir.TabIndex = 23;
			this.lblDir.Text = "Initial directory:";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.OverwritePrompt = false;
			// 
			// imgTab
			// 
			this.imgTab.ImageSize = new System.Drawing.Size(16, 16);
			this.imgTab.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgTab.ImageStream")));
			this.imgTab.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// tab
			// 
			this.tab.Controls.Add(this.tpGeneral);
			this.tab.Controls.Add(this.tpSchedule);
			this.tab.Controls.Add(this.tpWarning);
			this.tab.Controls.Add(this.tpCritical);
			this.tab.Controls.Add(this.tpAction);
			this.tab.ImageList = this.imgTab;
			this.tab.Location = new System.Drawing.Point(8, 8);
			this.tab.Name = "tab";
			this.tab.SelectedIndex = 0;
			this.tab.Size = new System.Drawing.Size(368, 392);
			this.tab.TabIndex = 3;
			// 
			// tpSchedule
			// 
			this.tpSchedule.Controls.Add(this.scheduleCtrl);
			this.tpSchedule.Controls.Add(this.chkEnabled);
			this.tpSchedule.Location = new System.Drawing.Point(4, 23);
			this.tpSchedule.Name = "tpSchedule";
			this.tpSchedule.Size = new System.Drawing.Size(360, 365);
			this.tpSchedule.TabIndex = 1;
			this.tpSchedule.Text = "Schedule";
			// 
			// scheduleCtrl
			// 
			this.scheduleCtrl.Location = new System.Drawing.Point(32, 40);
			this.scheduleCtrl.Name = "scheduleCtrl";
			this.scheduleCtrl.Schedule = "daily=12:00";
			this.scheduleCtrl.Size = new System.Drawing.Size(320, 224);
			this.scheduleCtrl.TabIndex = 2;
			// 
			// chkEnabled
			// 
			this.chkEnabled.Checked = true;
			this.chkEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkEnabled.Location = new System.Drawing.Point(16, 16);
			this.chkEnabled.Name = "chkEnabled";
			this.chkEnabled.Size = new System.Drawing.Size(72, 16);
			this.chkEnabled.TabIndex = 1;
			this.chkEnabled.Text = "Enabled";
			this.chkEnabled.CheckedChanged += new System.EventHandler(this.chkEnabled_CheckedChanged);
			// 
			// tpCritical
			// 
			this.tpCritical.Controls.Add(this.linCritical);
			this.tpCritical.Controls.Add(this.picCritical);
			this.tpCritical.Controls.Add(this.txtEmail1C);
			this.tpCritical.Controls.Add(this.lblEmail1SubjectC);
			this.tpCritical.Controls.Add(this.chkEmail1C);
			this.tpCritical.Controls.Add(this.txtEmail1SubjectC);
			this.tpCritical.Controls.Add(this.lblEmail2BodyC);
			this.tpCritical.Controls.Add(this.lblEmail2SubjectC);
			this.tpCritical.Controls.Add(this.txtEmail2SubjectC);
			this.tpCritical.Controls.Add(this.chkEmail2C);
			this.tpCritical.Controls.Add(this.txtEmail2C);
			this.tpCritical.Controls.Add(this.txtEmail2BodyC);
			this.tpCritical.Controls.Add(this.chkCritical);
			this.tpCritical.Controls.Add(this.txtCritical);
			this.tpCritical.Controls.Add(this.cbxCritical);
			this.tpCritical.Controls.Add(this.lblCritical);
			this.tpCritical.ImageIndex = 1;
			this.tpCritical.Location = new System.Drawing.Point(4, 23);
			this.tpCritical.Name = "tpCritical";
			this.tpCritical.Size = new System.Drawing.Size(360, 365);
			this.tpCritical.TabIndex = 4;
			this.tpCritical.Text = "Critical Threshold";
			this.tpCritical.Visible = false;
			// 
			// linCritical
			// 
			this.linCritical.Location = new System.Drawing.Point(16, 64);
			this.linCritical.Name = "linCritical";
			this.linCritical.Size = new System.Drawing.Size(328, 2);
			this.linCritical.TabIndex = 1;
			// 
			// picCritical
			// 
			this.picCritical.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.picCritical.Image = ((System.Drawing.Image)(resources.GetObject("picCritical.Image")));
			this.picCritical.Location = new System.Drawing.Point(16, 16);
			this.picCritical.Name = "picCritical";
			this.picCritical.Size = new System.Drawing.Size(38, 38);
			this.picCritical.TabIndex = 26;
			this.picCritical.TabStop = false;
			// 
			// txtEmail1C
			// 
			this.txtEmail1C.Location = new System.Drawing.Point(32, 136);
			this.txtEmail1C.Name = "txtEmail1C";
			this.txtEmail1C.Size = new System.Drawing.Size(312, 20);
			this.txtEmail1C.TabIndex = 6;
			this.txtEmail1C.Text = "";
			// 
			// lblEmail1SubjectC
			// 
			this.lblEmail1SubjectC.AutoSize = true;
			this.lblEmail1SubjectC.Location = new System.Drawing.Point(32, 171);
			this.lblEmail1SubjectC.Name = "lblEmail1SubjectC";
			this.lblEmail1SubjectC.Size = new System.Drawing.Size(45, 16);
			this.lblEmail1SubjectC.TabIndex = 7;
			this.lblEmail1SubjectC.Text = "Subject:";
			// 
			// chkEmail1C
			// 
			this.chkEmail1C.Location = new System.Drawing.Point(16, 112);
			this.chkEmail1C.Name = "chkEmail1C";
			this.chkEmail1C.Size = new System.Drawing.Size(264, 16);
			this.chkEmail1C.TabIndex = 5;
			this.chkEmail1C.Text = "Email a detailed notification message to:";
			this.chkEmail1C.CheckedChanged += new System.EventHandler(this.chkEmail1C_CheckedChanged);
			// 
			// txtEmail1SubjectC
			// 
			this.txtEmail1SubjectC.Location = new System.Drawing.Point(80, 168);
			this.txtEmail1SubjectC.Name = "txtEmail1SubjectC";
			this.txtEmail1SubjectC.Size = new System.Drawing.Size(264, 20);
			this.txtEmail1SubjectC.TabIndex = 8;
			this.txtEmail1SubjectC.Text = "";
			// 
			// lblEmail2BodyC
			// 
			this.lblEmail2BodyC.AutoSize = true;
			this.lblEmail2BodyC.Location = new System.Drawing.Point(32, 288);
			this.lblEmail2BodyC.Name = "lblEmail2BodyC";
			this.lblEmail2BodyC.Size = new System.Drawing.Size(53, 16);
			this.lblEmail2BodyC.TabIndex = 13;
			this.lblEmail2BodyC.Text = "Message:";
			// 
			// lblEmail2SubjectC
			// 
			this.lblEmail2SubjectC.AutoSize = true;
			this.lblEmail2SubjectC.Location = new System.Drawing.Point(32, 259);
			this.lblEmail2SubjectC.Name = "lblEmail2SubjectC";
			this.lblEmail2SubjectC.Size = new System.Drawing.Size(45, 16);
			this.lblEmail2SubjectC.TabIndex = 11;
			this.lblEmail2SubjectC.Text = "Subject:";
			// 
			// txtEmail2SubjectC
			// 
			this.txtEmail2SubjectC.Location = new System.Drawing.Point(88, 256);
			this.txtEmail2SubjectC.Name = "txtEmail2SubjectC";
			this.txtEmail2SubjectC.Size = new System.Drawing.Size(256, 20);
			this.txtEmail2SubjectC.TabIndex = 12;
			this.txtEmail2SubjectC.Text = "";
			// 
			// chkEmail2C
			// 
			this.chkEmail2C.Location = new System.Drawing.Point(16, 200);
			this.chkEmail2C.Name = "chkEmail2C";
			this.chkEmail2C.Size = new System.Drawing.Size(192, 16);
			this.chkEmail2C.TabIndex = 9;
			this.chkEmail2C.Text = "Email a PDA friendly message to:";
			this.chkEmail2C.CheckedChanged += new System.EventHandler(this.chkEmail2C_CheckedChanged);
			// 
			// txtEmail2C
			// 
			this.txtEmail2C.Location = new System.Drawing.Point(32, 224);
			this.txtEmail2C.Name = "txtEmail2C";
			this.txtEmail2C.Size = new System.Drawing.Size(312, 20);
			this.txtEmail2C.TabIndex = 10;
			this.txtEmail2C.Text = "";
			// 
			// txtEmail2BodyC
			// 
			this.txtEmail2BodyC.Location = new System.Drawing.Point(32, 304);
			this.txtEmail2BodyC.Multiline = true;
			this.txtEmail2BodyC.Name = "txtEmail2BodyC";
			this.txtEmail2BodyC.Size = new System.Drawing.Size(312, 48);
			this.txtEmail2BodyC.TabIndex = 14;
			this.txtEmail2BodyC.Text = "";
			// 
			// chkCritical
			// 
			this.chkCritical.Location = new System.Drawing.Point(64, 38);
			this.chkCritical.Name = "chkCritical";
			this.chkCritical.Size = new System.Drawing.Size(152, 16);
			this.chkCritical.TabIndex = 0;
			this.chkCritical.Text = "Enable critical threshold";
			this.chkCritical.CheckedChanged += new System.EventHandler(this.chkCritical_CheckedChanged);
			// 
			// txtCritical
			// 
			this.txtCritical.Location = new System.Drawing.Point(80, 80);
			this.txtCritical.Name = "txtCritical";
			this.txtCritical.Size = new System.Drawing.Size(88, 20);
			this.txtCritical.TabIndex = 3;
			this.txtCritical.Text = "";
			// 
			// cbxCritical
			// 
			this.cbxCritical.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxCritical.Items.AddRange(new object[] {
															 "Bytes",
															 "Kilobytes",
															 "Megabytes",
															 "Gigabytes"});
			this.cbxCritical.Location = new System.Drawing.Point(176, 80);
			this.cbxCritical.Name = "cbxCritical";
			this.cbxCritical.Size = new System.Drawing.Size(80, 21);
			this.cbxCritical.TabIndex = 4;
			// 
			// lblCritical
			// 
			this.lblCritical.AutoSize = true;
			this.lblCritical.Location = new System.Drawing.Point(16, 83);
			this.lblCritical.Name = "lblCritical";
			this.lblCritical.Size = new System.Drawing.Size(58, 16);
			this.lblCritical.TabIndex = 2;
			this.lblCritical.Text = "Threshold:";
			// 
			// tpWarning
			// 
			this.tpWarning.Controls.Add(this.linWarning);
			this.tpWarning.Controls.Add(this.picWarning);
			this.tpWarning.Controls.Add(this.txtWarning);
			this.tpWarning.Controls.Add(this.cbxWarning);
			this.tpWarning.Controls.Add(this.lblWarning);
			this.tpWarning.Controls.Add(this.chkWarning);
			this.tpWarning.Controls.Add(this.txtEmail1W);
			this.tpWarning.Controls.Add(this.lblEmail1SubjectW);
			this.tpWarning.Controls.Add(this.chkEmail1W);
			this.tpWarning.Controls.Add(this.txtEmail1SubjectW);
			this.tpWarning.Controls.Add(this.lblEmail2BodyW);
			this.tpWarning.Controls.Add(this.lblEmail2SubjectW);
			this.tpWarning.Controls.Add(this.txtEmail2SubjectW);
			this.tpWarning.Controls.Add(this.chkEmail2W);
			this.tpWarning.Controls.Add(this.txtEmail2W);
			this.tpWarning.Controls.Add(this.txtEmail2BodyW);
			this.tpWarning.ImageIndex = 0;
			this.tpWarning.Location = new System.Drawing.Point(4, 23);
			this.tpWarning.Name = "tpWarning";
			this.tpWarning.Size = new System.Drawing.Size(360, 365);
			this.tpWarning.TabIndex = 3;
			this.tpWarning.Text = "Warning Threshold";
			this.tpWarning.Visible = false;
			// 
			// linWarning
			// 
			this.linWarning.Location = new System.Drawing.Point(16, 64);
			this.linWarning.Name = "linWarning";
			this.linWarning.Size = new System.Drawing.Size(328, 2);
			this.linWarning.TabIndex = 1;
			// 
			// picWarning
			// 
			this.picWarning.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.picWarning.Image = ((System.Drawing.Image)(resources.GetObject("picWarning.Image")));
			this.picWarning.Location = new System.Drawing.Point(16, 16);
			this.picWarning.Name = "picWarning";
			this.picWarning.Size = new System.Drawing.Size(38, 38);
			this.picWarning.TabIndex = 15;
			this.picWarning.TabStop = false;
			// 
			// txtWarning
			// 
			this.txtWarning.Location = new System.Drawing.Point(80, 80);
			this.txtWarning.Name = "txtWarning";
			this.txtWarning.Size = new System.Drawing.Size(88, 20);
			this.txtWarning.TabIndex = 3;
			this.txtWarning.Text = "";
			// 
			// cbxWarning
			// 
			this.cbxWarning.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxWarning.Items.AddRange(new object[] {
															"Bytes",
															"Kilobytes",
															"Megabytes",
															"Gigabytes"});
			this.cbxWarning.Location = new System.Drawing.Point(176, 80);
			this.cbxWarning.Name = "cbxWarning";
			this.cbxWarning.Size = new System.Drawing.Size(80, 21);
			this.cbxWarning.TabIndex = 4;
			// 
			// lblWarning
			// 
			this.lblWarning.AutoSize = true;
			this.lblWarning.Location = new System.Drawing.Point(16, 83);
			this.lblWarning.Name = "lblWarning";
			this.lblWarning.Size = new System.Drawing.Size(58, 16);
			this.lblWarning.TabIndex = 2;
			this.lblWarning.Text = "Threshold:";
			// 
			// chkWarning
			// 
			this.chkWarning.Location = new System.Drawing.Point(64, 38);
			this.chkWarning.Name = "chkWarning";
			this.chkWarning.Size = new System.Drawing.Size(152, 16);
			this.chkWarning.TabIndex = 0;
			this.chkWarning.Text = "Enable warning threshold";
			this.chkWarning.CheckedChanged += new System.EventHandler(this.chkWarning_CheckedChanged);
			// 
			// txtEmail1W
			// 
			this.txtEmail1W.Location = new System.Drawing.Point(32, 136);
			this.txtEmail1W.Name = "txtEmail1W";
			this.txtEmail1W.Size = new System.Drawing.Size(312, 20);
			this.txtEmail1W.TabIndex = 6;
			this.txtEmail1W.Text = "";
			// 
			// lblEmail1SubjectW
			// 
			this.lblEmail1SubjectW.AutoSize = true;
			this.lblEmail1SubjectW.Location = new System.Drawing.Point(32, 171);
			this.lblEmail1SubjectW.Name = "lblEmail1SubjectW";
			this.lblEmail1SubjectW.Size = new System.Drawing.Size(45, 16);
			this.lblEmail1SubjectW.TabIndex = 7;
			this.lblEmail1SubjectW.Text = "Subject:";
			// 
			// chkEmail1W
			// 
			this.chkEmail1W.Location = new System.Drawing.Point(16, 112);
			this.chkEmail1W.Name = "chkEmail1W";
			this.chkEmail1W.Size = new System.Drawing.Size(264, 16);
			this.chkEmail1W.TabIndex = 5;
			this.chkEmail1W.Text = "Email a detailed notification message to:";
			this.chkEmail1W.CheckedChanged += new System.EventHandler(this.chkEmail1W_CheckedChanged);
			// 
			// txtEmail1SubjectW
			// 
			this.txtEmail1SubjectW.Location = new System.Drawing.Point(80, 168);
			this.txtEmail1SubjectW.Name = "txtEmail1SubjectW";
			this.txtEmail1SubjectW.Size = new System.Drawing.Size(264, 20);
			this.txtEmail1SubjectW.TabIndex = 8;
			this.txtEmail1SubjectW.Text = "";
			// 
			// lblEmail2BodyW
			// 
			this.lblEmail2BodyW.AutoSize = true;
			this.lblEmail2BodyW.Location = new System.Drawing.Point(32, 288);
			this.lblEmail2BodyW.Name = "lblEmail2BodyW";
			this.lblEmail2BodyW.Size = new System.Drawing.Size(53, 16);
			this.lblEmail2BodyW.TabIndex = 12;
			this.lblEmail2BodyW.Text = "Message:";
			// 
			// lblEmail2SubjectW
			// 
			this.lblEmail2SubjectW.AutoSize = true;
			this.lblEmail2SubjectW.Location = new System.Drawing.Point(32, 259);
			this.lblEmail2SubjectW.Name = "lblEmail2SubjectW";
			this.lblEmail2SubjectW.Size = new System.Drawing.Size(45, 16);
			this.lblEmail2SubjectW.TabIndex = 9;
			this.lblEmail2SubjectW.Text = "Subject:";
			// 
			// txtEmail2SubjectW
			// 
			this.txtEmail2SubjectW.Location = new System.Drawing.Point(88, 256);
			this.txtEmail2SubjectW.Name = "txtEmail2SubjectW";
			this.txtEmail2SubjectW.Size = new System.Drawing.Size(256, 20);
			this.txtEmail2SubjectW.TabIndex = 11;
			this.txtEmail2SubjectW.Text = "";
			// 
			// chkEmail2W
			// 
			this.chkEmail2W.Location = new System.Drawing.Point(16, 200);
			this.chkEmail2W.Name = "chkEmail2W";
			this.chkEmail2W.Size = new System.Drawing.Size(192, 16);
			this.chkEmail2W.TabIndex = 9;
			this.chkEmail2W.Text = "Email a PDA friendly message to:";
			this.chkEmail2W.CheckedChanged += new System.EventHandler(this.chkEmail2W_CheckedChanged);
			// 
			// txtEmail2W
			// 
			this.txtEmail2W.Location = new System.Drawing.Point(32, 224);
			this.txtEmail2W.Name = "txtEmail2W";
			this.txtEmail2W.Size = new System.Drawing.Size(312, 20);
			this.txtEmail2W.TabIndex = 10;
			this.txtEmail2W.Text = "";
			// 
			// txtEmail2BodyW
			// 
			this.txtEmail2BodyW.Location = new System.Drawing.Point(32, 304);
			this.txtEmail2BodyW.Multiline = true;
			this.txtEmail2BodyW.Name = "txtEmail2BodyW";
			this.txtEmail2BodyW.Size = new System.Drawing.Size(312, 48);
			this.txtEmail2BodyW.TabIndex = 13;
			this.txtEmail2BodyW.Text = "";
			// 
			// tpAction
			// 
			this.tpAction.Controls.Add(this.btnHistory);
			this.tpAction.Controls.Add(this.btnClearHistory);
			this.tpAction.Controls.Add(this.btnBrowse);
			this.tpAction.Controls.Add(this.txtFile);
			this.tpAction.Controls.Add(this.chkAppend);
			this.tpAction.Location = new System.Drawing.Point(4, 23);
			this.tpAction.Name = "tpAction";
			this.tpAction.Size = new System.Drawing.Size(360, 365);
			this.tpAction.TabIndex = 2;
			this.tpAction.Text = "History";
			this.tpAction.Visible = false;
			// 
			// btnHistory
			// 
			this.btnHistory.Location = new System.Drawing.Point(32, 72);
			this.btnHistory.Name = "btnHistory";
			this.btnHistory.Size = new System.Drawing.Size(88, 24);
			this.btnHistory.TabIndex = 3;
			this.btnHistory.Text = "View History...";
			this.btnHistory.Click += new System.EventHandler(this.btnHistory_Click);
			// 
			// btnClearHistory
			// 
			this.btnClearHistory.Location = new System.Drawing.Point(256, 72);
			this.btnClearHistory.Name = "btnClearHistory";
			this.btnClearHistory.Size = new System.Drawing.Size(88, 24);
			this.btnClearHistory.TabIndex = 4;
			this.btnClearHistory.Text = "Clear History";
			this.btnClearHistory.Click += new System.EventHandler(this.btnClearHistory_Click);
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(320, 40);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(24, 20);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// txtFile
			// 
			this.txtFile.Location = new System.Drawing.Point(32, 40);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(280, 20);
			this.txtFile.TabIndex = 1;
			this.txtFile.Text = "";
			// 
			// chkAppend
			// 
			this.chkAppend.Location = new System.Drawing.Point(16, 16);
			this.chkAppend.Name = "chkAppend";
			this.chkAppend.Size = new System.Drawing.Size(136, 16);
			this.chkAppend.TabIndex = 0;
			this.chkAppend.Text = "Append results to file";
			this.chkAppend.CheckedChanged += new System.EventHandler(this.chkAppend_CheckedChanged);
			// 
			// btnClearAlerts
			// 
			this.btnClearAlerts.Location = new System.Drawing.Point(224, 408);
			this.btnClearAlerts.Name = "btnClearAlerts";
			this.btnClearAlerts.Size = new System.Drawing.Size(80, 24);
			this.btnClearAlerts.TabIndex = 5;
			this.btnClearAlerts.Text = "Clear Alert(s)";
			this.btnClearAlerts.Click += new System.EventHandler(this.btnClearAlerts_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(72, 408);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 24);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnConnect
			// 
			this.btnConnect.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.btnConnect.Location = new System.Drawing.Point(144, 408);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(72, 24);
			this.btnConnect.TabIndex = 42;
			this.btnConnect.Text = "Connect";
			// 
			// PropertiesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(386, 440);
			this.Controls.Add(this.btnConnect);
			this.Controls.Add(this.btnClearAlerts);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tab);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Properties";
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.PropertiesForm_HelpRequested);
			this.tpGeneral.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
			this.tab.ResumeLayout(false);
			this.tpSchedule.ResumeLayout(false);
			this.tpCritical.ResumeLayout(false);
			this.tpWarning.ResumeLayout(false);
			this.tpAction.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Raised by the title bar help button (HelpButton is on) or by F1.
		/// </summary>
		private void PropertiesForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			try
			{
				// The topic path includes the help file name, and the file is looked up relative
				// to the working directory. A failure is shown as an error, not thrown.
				string szTopic = @"ftp.chm::/site_properties.htm";
				Help.ShowHelp(this,"ftp.chm",HelpNavigator.Topic,szTopic);
			}
			catch(Exception exc)
			{
				TalsatiaMsg.DisplayError(this, exc.Message);
			}
		}

		/// <summary>
		/// Runs both for the selection Initialize makes and for user choices. Loading overwrites
		/// every unsaved edit in the controls with the newly selected profile's stored values.
		/// </summary>
		private void cbxProfile_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;

			try
			{
				// The list holds the Profile objects from GetProfiles. Typing a name does not fire
				// this event, so the loaded profile stays the same.
				profile = (Profile)cbxProfile.SelectedItem;
				LoadProfile();
			}

			catch(Exception exc)
			{
				TalsatiaMsg.DisplayError(this, exc.Message);
			}

			// This line is reached even after a failure, since the catch handles every exception
			// type.
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Each check throws, and the catch below shows the message and leaves the dialog open.
		/// Nothing is written to the profile until all checks pass. The typed profile name becomes
		/// the Name of the loaded profile object.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				//	Validate...
				if(cbxProfile.Text.Length == 0)
					throw new Exception("You must specify a profile name.");

				// Only zero length is rejected. The text is not trimmed, so a host of one space
				// passes.
				if(txtHost.Text.Length == 0)
					throw new Exception("You must specify the host.");

				// Stays 0 when the warning alert is off, so saving with the alert off stores 0 as
				// the threshold.
				ulong uiWarning = 0;
				if(chkWarning.Checked)
				{
					try
					{
						// Empty, negative, non-numeric or too-large text all throw here and end in
						// the same message.
						uiWarning = Convert.ToUInt64(txtWarning.Text);
					}
					catch(Exception)
					{
						throw new Exception("Invalid warning threshold specified.");
					}
				}

				// Stays 0 when the critical alert is off, the same way the warning value does.
				ulong uiCritical = 0;
				if(chkCritical.Checked)
				{
					try
					{
						uiCritical = Convert.ToUInt64(txtCritical.Text);
					}
					catch(Exception)
					{
						throw new Exception("Invalid critical threshold specified.");
					}
				}

				// Compares only when both alerts are on. Both values are converted to bytes first,
				// so the two unit lists may differ. Equal byte counts are rejected.
				if(chkWarning.Checked && chkCritical.Checked)
				{
					// The unit names are passed exactly as shown in the two lists.
					ulong uiWarningBytes = BinarySizeFormat.ConvertToBytes(uiWarning,cbxWarning.Text);
					ulong uiCriticalBytes = BinarySizeFormat.ConvertToBytes(uiCritical,cbxCritical.Text);
					// Worked case with the same units: warning 10 and critical 10 give equal byte
					// counts and are rejected, while critical 11 passes.
					if(uiCriticalBytes <= uiWarningBytes)
						throw new Exception("The critical threshold must be greater than the warning theshold.");
				}

				// Each address check depends only on its own email checkbox. An email option left
				// checked under a disabled alert still needs an address.
				if(chkEmail1W.Checked && (txtEmail1W.Text.Length == 0))
					throw new Exception("You must specify an email address for the warning threshold.");

				if(chkEmail2W.Checked && (txtEmail2W.Text.Length == 0))
					throw new Exception("You must specify a PDA friendly email address for the warning threshold.");

				if(chkEmail1C.Checked && (txtEmail1C.Text.Length == 0))
					throw new Exception("You must specify an email address for the critical threshold.");

				if(chkEmail2C.Checked && (txtEmail2C.Text.Length == 0))
					throw new Exception("You must specify a PDA friendly email address for the critical threshold.");

				if(chkAppend.Checked && (txtFile.Text.Length == 0))
					throw new Exception("You must specify a filename to append the results to.");

				//	Save...
				profile.Name				= cbxProfile.Text;
				profile.Host				= txtHost.Text;
				// The control's range is 1 to 65535, so the decimal always fits in an int.
				profile.Port				= (int)numPort.Value;
				profile.Anonymous			= chkAnonymous.Checked;
				profile.User				= txtUser.Text;
				profile.Pswd				= txtPswd.Text;
				// The slash is added before backslashes are converted. "pub\in" becomes "/pub\in"
				// and then "/pub/in". "\pub" keeps its backslash and becomes "/pub". Empty text
				// becomes "/". The text box keeps the backslash form.
				if(!txtDir.Text.StartsWith("/") && !txtDir.Text.StartsWith("\\"))
					txtDir.Text				= "/" + txtDir.Text;
				profile.Dir					= txtDir.Text.Replace('\\','/');
				profile.Enabled				= chkEnabled.Checked;
				profile.Schedule			= scheduleCtrl.Schedule;
				profile.WarningAlert		= chkWarning.Checked;
				profile.WarningThreshold	= uiWarning;
				profile.WarningUnits		= cbxWarning.Text;
				profile.WarningEmail1		= chkEmail1W.Checked;
				profile.WarningEmail1Addr	= txtEmail1W.Text;
				profile.WarningEmail2		= chkEmail2W.Checked;
				profile.WarningEmail2Addr	= txtEmail2W.Text;
				profile.CriticalAlert		= chkCritical.Checked;
				profile.CriticalThreshold	= uiCritical;
				profile.CriticalUnits		= cbxCritical.Text;
				profile.CriticalEmail1		= chkEmail1C.Checked;
				profile.CriticalEmail1Addr	= txtEmail1C.Text;
				profile.CriticalEmail2		= chkEmail2C.Checked;
				profile.CriticalEmail2Addr	= txtEmail2C.Text;
				// Subject and body texts are saved even when their email option is unchecked.
				// Disabled text boxes keep their text.
				profile.Warning_Email_1_Subject_Tag		= txtEmail1SubjectW.Text;
				profile.Critical_Email_1_Subject_Tag	= txtEmail1SubjectC.Text;
				profile.Warning_Email_2_Subject_Tag		= txtEmail2SubjectW.Text;
				profile.Critical_Email_2_Subject_Tag	= txtEmail2SubjectC.Text;
				profile.Warning_Email_2_Body_Tag		= txtEmail2BodyW.Text;
				profile.Critical_Email_2_Body_Tag		= txtEmail2BodyC.Text;
				profile.Append				= chkAppend.Checked;
				// Saved even when appending is off, so the path survives toggling the option.
				profile.File				= txtFile.Text;

				// If Save throws, the dialog stays open, but the profile object already holds the
				// new values.
				profile.Save();

				//	Success...
				DialogResult = DialogResult.OK;
			}

			catch(Exception exc)
			{
				TalsatiaMsg.DisplayError(this, exc.Message);
			}

			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void btnClearAlerts_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// Changes the profile at once, whether the dialog is later closed with OK or
				// Close.
				profile.AlertState = AlertState.OK;
			}

			catch(Exception exc)
			{
				TalsatiaMsg.DisplayError(this, exc.Message);
			}

			// This line is reached after any failure, since the catch above handles every
			// exception.
			this.Cursor = Cursors.Default;
		}

		private void chkEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			// Disabling only greys out the control. The schedule text is still saved in
			// btnOK_Click.
			scheduleCtrl.Enabled = chkEnabled.Checked;
		}

		/// <summary>
		/// This handler does nothing, so the threshold box and unit list stay usable whether or not
		/// the alert is on.
		/// </summary>
		private void chkWarning_CheckedChanged(object sender, System.EventArgs e)
		{
		}
	
		/// <summary>
		/// Greys out the address and subject controls but keeps their text, which btnOK_Click still
		/// saves.
		/// </summary>
		private void chkEmail1W_CheckedChanged(object sender, System.EventArgs e)
		{
			bool bEnabled = chkEmail1W.Checked;
			txtEmail1W.Enabled = bEnabled;
			lblEmail1SubjectW.Enabled = bEnabled;
			txtEmail1SubjectW.Enabled = bEnabled;
		}

		/// <summary>
		/// Same as the first email handler, and this one also covers the message body label and
		/// box.
		/// </summary>
		private void chkEmail2W_CheckedChanged(object sender, System.EventArgs e)
		{
			bool bEnabled = chkEmail2W.Checked;
			txtEmail2W.Enabled = bEnabled;
			lblEmail2SubjectW.Enabled = bEnabled;
			txtEmail2SubjectW.Enabled = bEnabled;
			lblEmail2BodyW.Enabled = bEnabled;
			txtEmail2BodyW.Enabled = bEnabled;
		}

		private void chkCritical_CheckedChanged(object sender, System.EventArgs e)
		{
		}
	
		/// <summary>
		/// Mirrors chkEmail1W_CheckedChanged for the critical tab.
		/// </summary>
		private void chkEmail1C_CheckedChanged(object sender, System.EventArgs e)
		{
			bool bEnabled = chkEmail1C.Checked;
			txtEmail1C.Enabled = bEnabled;
			lblEmail1SubjectC.Enabled = bEnabled;
			txtEmail1SubjectC.Enabled = bEnabled;
		}

		/// <summary>
		/// Mirrors chkEmail2W_CheckedChanged for the critical tab.
		/// </summary>
		private void chkEmail2C_CheckedChanged(object sender, System.EventArgs e)
		{
			bool bEnabled = chkEmail2C.Checked;
			txtEmail2C.Enabled = bEnabled;
			lblEmail2SubjectC.Enabled = bEnabled;
			txtEmail2SubjectC.Enabled = bEnabled;
			lblEmail2BodyC.Enabled = bEnabled;
			txtEmail2BodyC.Enabled = bEnabled;
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// OverwritePrompt is off, so picking an existing file raises no warning. Results are
			// appended to it, not written over it.
			if(DialogResult.OK != saveFileDialog.ShowDialog())
				return;

			txtFile.Text = saveFileDialog.FileName;
		}

		private void chkAppend_CheckedChanged(object sender, System.EventArgs e)
		{
			// The file box and browse button follow the checkbox. The path is still saved when
			// they are greyed out.
			txtFile.Enabled = chkAppend.Checked;
			btnBrowse.Enabled = chkAppend.Checked;

			// Every toggle puts the stored file name back. A path typed or browsed but not yet
			// saved is replaced.
			txtFile.Text = profile.File;
		}

		private void btnClearHistory_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// The history is cleared only after the user confirms.
				if(TalsatiaMsg.AskQuestion(this, "Are you sure you want to delete the " + profile.Name + " history file?"))
					profile.ClearHistory();
			}

			catch(Exception exc)
			{
				TalsatiaMsg.DisplayError(this, exc.Message);
			}

			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Opens profile.File, the stored path, not the text box value. An empty path or a missing
		/// file throws, and the error is shown as a message.
		/// </summary>
		private void btnHistory_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// The shell opens the history file in the program that handles it.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(profile.File));
			}

			catch(Exception exc)
			{
				TalsatiaMsg.DisplayError(this, exc.Message);
			}

			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
	}
}
