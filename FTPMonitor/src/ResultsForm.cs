/*
 * A fixed dialog that shows, one label per value, the site name, folder, total size, size on disk
 * and file count it is given. It has only one button, which is both its accept and cancel button.
 */
using System;
using System.Windows.Forms;
using Talsatia.Common;

namespace Talsatia.FTPMonitor
{
	/// <summary>
	/// The totals of a recursive listing of a site or one of its folders.
	/// </summary>
	public class ResultsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblSite;
		private System.Windows.Forms.Label lblSiteValue;
		private System.Windows.Forms.Label lblPath;
		private System.Windows.Forms.Label lblPathValue;
		private System.Windows.Forms.Label lblSize;
		private System.Windows.Forms.Label lblSizeValue;
		private System.Windows.Forms.Label lblDiskSize;
		private System.Windows.Forms.Label lblDiskSizeValue;
		private System.Windows.Forms.Label lblFiles;
		private System.Windows.Forms.Label lblFilesValue;
		private System.Windows.Forms.Button btnOK;

		public ResultsForm(string profileName, string path, ulong size, ulong diskSize, int fileCount)
		{
			InitializeComponent();
			lblSiteValue.Text = profileName;
			// Gives the path exactly one leading slash: "a/b" and "///a/b" both show as "/a/b",
			// and an empty path shows as "/".
			lblPathValue.Text = "/" + path.TrimStart('/');
			// Both byte totals are turned into text by BinarySizeFormat.
			lblSizeValue.Text = BinarySizeFormat.Format(size);
			lblDiskSizeValue.Text = BinarySizeFormat.Format(diskSize);
			lblFilesValue.Text = fileCount.ToString();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblSite = new System.Windows.Forms.Label();
			this.lblSiteValue = new System.Windows.Forms.Label();
			this.lblPath = new System.Windows.Forms.Label();
			this.lblPathValue = new System.Windows.Forms.Label();
			this.lblSize = new System.Windows.Forms.Label();
			this.lblSizeValue = new System.Windows.Forms.Label();
			this.lblDiskSize = new System.Windows.Forms.Label();
			this.lblDiskSizeValue = new System.Windows.Forms.Label();
			this.lblFiles = new System.Windows.Forms.Label();
			this.lblFilesValue = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblSite.Location = new System.Drawing.Point(16, 16);
			this.lblSite.Name = "lblSite";
			this.lblSite.Size = new System.Drawing.Size(88, 16);
			this.lblSite.Text = "Site:";
			this.lblSiteValue.Location = new System.Drawing.Point(104, 16);
			this.lblSiteValue.Name = "lblSiteValue";
			this.lblSiteValue.Size = new System.Drawing.Size(184, 16);
			this.lblPath.Location = new System.Drawing.Point(16, 40);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(88, 16);
			this.lblPath.Text = "Folder:";
			this.lblPathValue.Location = new System.Drawing.Point(104, 40);
			this.lblPathValue.Name = "lblPathValue";
			this.lblPathValue.Size = new System.Drawing.Size(184, 16);
			this.lblSize.Location = new System.Drawing.Point(16, 64);
			this.lblSize.Name = "lblSize";
			this.lblSize.Size = new System.Drawing.Size(88, 16);
			this.lblSize.Text = "Size:";
			this.lblSizeValue.Location = new System.Drawing.Point(104, 64);
			this.lblSizeValue.Name = "lblSizeValue";
			this.lblSizeValue.Size = new System.Drawing.Size(184, 16);
			this.lblDiskSize.Location = new System.Drawing.Point(16, 88);
			this.lblDiskSize.Name = "lblDiskSize";
			this.lblDiskSize.Size = new System.Drawing.Size(88, 16);
			this.lblDiskSize.Text = "Size on disk:";
			this.lblDiskSizeValue.Location = new System.Drawing.Point(104, 88);
			this.lblDiskSizeValue.Name = "lblDiskSizeValue";
			this.lblDiskSizeValue.Size = new System.Drawing.Size(184, 16);
			this.lblFiles.Location = new System.Drawing.Point(16, 112);
			this.lblFiles.Name = "lblFiles";
			this.lblFiles.Size = new System.Drawing.Size(88, 16);
			this.lblFiles.Text = "Files:";
			this.lblFilesValue.Location = new System.Drawing.Point(104, 112);
			this.lblFilesValue.Name = "lblFilesValue";
			this.lblFilesValue.Size = new System.Drawing.Size(184, 16);
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(120, 144);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 24);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(304, 181);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.btnOK, this.lblFilesValue, this.lblFiles, this.lblDiskSizeValue, this.lblDiskSize,
				this.lblSizeValue, this.lblSize, this.lblPathValue, this.lblPath, this.lblSiteValue, this.lblSite});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ResultsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Results";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
