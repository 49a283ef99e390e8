/*
 * Downloads the version described by a CurrentVersionInfo, showing a running byte count and a
 * progress bar scaled to the announced size, then launches the downloaded file and closes with OK.
 * The download starts when the form loads. Update raises its progress and completion events
 * through the FromThread handlers, which move onto the form's thread with Invoke unless the form
 * is already closing. A failed download arrives as a null filename and closes the form with
 * Cancel.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;

namespace Talsatia.Common
{
	public class UpdateServiceForm : Form 
	{
		public DelegateDownloadComplete delegateDownloadComplete;
		public delegate void DelegateDownloadComplete(string filename);
		public DelegatePacketReceived delegatePacketReceived;
		public delegate void DelegatePacketReceived(int bytes_received);

		private Update update;
		private CurrentVersionInfo cvi;
		private Label lblStatus;
		private Button btnCancel;
		private ProgressBar progressBar;
		private bool isClosing = false;
		private System.ComponentModel.Container components = null;

		public UpdateServiceForm(CurrentVersionInfo cvi)
		{
			InitializeComponent();

			this.cvi = cvi;

			progressBar.Minimum = 0;
			progressBar.Maximum = cvi.size;
			progressBar.Value = 0;

			delegateDownloadComplete += 
				new DelegateDownloadComplete(DownloadComplete);
			delegatePacketReceived += 
				new DelegatePacketReceived(PacketReceived);

			update = new Update(cvi);
			update.OnDownloadComplete += 
				new Update.DownloadComplete(DownloadCompleteFromThread);
			update.OnPacketReceived += 
				new Update.PacketReceived(PacketReceivedFromThread);
		}

		public void DownloadCompleteFromThread(string filename)
		{
			if (isClosing) return;
			this.Invoke(delegateDownloadComplete, new object[] { filename });
		}
		public void PacketReceivedFromThread(int bytes_received)
		{
			if (isClosing) return;
			this.Invoke(delegatePacketReceived, 
				new object[] { bytes_received });
		}
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblStatus.Location = new System.Drawing.Point(16, 56);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(256, 16);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnCancel
            // 
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(112, 88);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 24);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(16, 32);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(256, 16);
            this.progressBar.TabIndex = 3;
            // 
            // UpdateServiceForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(296, 125);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateServiceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Downloading Latest Version";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UpdateServiceForm_Closing);
            this.Load += new System.EventHandler(this.UpdateServiceForm_Load);
            this.ResumeLayout(false);

		}

		private void UpdateServiceForm_Load(object sender, System.EventArgs e)
		{
			update.Download();
		}
		private void UpdateServiceForm_Closing(object sender, 
			CancelEventArgs e)
		{
			// Set before Update.Close, so any event raised while shutting down is dropped instead
			// of being invoked on a closing form.
			isClosing = true;
			update.Close();
		}


		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Closing the form also runs the Closing handler, so Update.Close is called twice on
			// this path.
			update.Close();
			Close();
		}
		private void DownloadComplete(string filename)
		{
			if (filename == null)
			{
				TalsatiaMsg.DisplayError(this, "Unable to download latest version.");
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}

			lblStatus.Text = "Finished";
			// The downloaded file is started as a process, and the OK result tells UpdateService
			// to close its owner.
			ProcessStartInfo psi = new ProcessStartInfo(filename);
			Process.Start(psi);

			DialogResult = DialogResult.OK;
			Close();
		}
		private void PacketReceived(int bytes_received)
		{
			lblStatus.Text = bytes_received.ToString() + " bytes received";
			// A server may send more than the version file announced.
			progressBar.Value = Math.Min(bytes_received, progressBar.Maximum);
		}
	}
}
