using System;
using System.Windows.Forms;

namespace Talsatia.FTPMonitor
{
	/// <summary>
	/// Shows what the client is doing until Done is called; a Done that comes before the window
	/// is up closes it as soon as it is shown.
	/// </summary>
	public class StatusForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblStatus;
		private bool done = false;

		public StatusForm(string msg)
		{
			InitializeComponent();
			lblStatus.Text = msg;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(16, 16);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(296, 32);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// StatusForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(328, 64);
			this.ControlBox = false;
			this.Controls.Add(this.lblStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "StatusForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FTPMonitor";
			this.Shown += new System.EventHandler(this.StatusForm_Shown);
			this.ResumeLayout(false);
		}
		#endregion

		public void Done()
		{
			done = true;
			if( Visible )
				Close();
		}

		private void StatusForm_Shown(object sender, System.EventArgs e)
		{
			if( done )
				Close();
		}
	}
}
