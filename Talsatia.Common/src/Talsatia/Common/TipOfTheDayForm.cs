/*
 * Dialog that shows tips from the "tip" elements of application.config in the install directory.
 * It starts at a random tip, and Next Tip cycles through them. On load it reads the tips and then
 * the saved show-at-startup setting from NVS. On closing it writes the checkbox back. Errors in
 * either handler are shown through TalsatiaMsg instead of propagating.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Xml;
using System.IO;

namespace Talsatia.Common
{
	public class TipOfTheDayForm : System.Windows.Forms.Form
	{
		private const string APP_CFG = "application.config";
		private const string ELEMENT_TIP = "tip";
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.CheckBox chkShow;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label lblDidYouKnow;
		private System.Windows.Forms.TextBox txtTip;
		private LineControl lineControl1;
		/// <summary>
		/// Holds trimmed tip strings; currentTip is an index into it.
		/// </summary>
		ArrayList tipList = new ArrayList();
		int currentTip = 0;

		private System.ComponentModel.Container components = null;

		public TipOfTheDayForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TipOfTheDayForm));
			this.btnNext = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.chkShow = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lineControl1 = new LineControl();
			this.txtTip = new System.Windows.Forms.TextBox();
			this.lblDidYouKnow = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnNext
			// 
			this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnNext.Location = new System.Drawing.Point(280, 232);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(64, 24);
			this.btnNext.TabIndex = 3;
			this.btnNext.Text = "&Next Tip";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClose.Location = new System.Drawing.Point(352, 232);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(64, 24);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "&Close";
			// 
			// chkShow
			// 
			this.chkShow.Checked = true;
			this.chkShow.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkShow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkShow.Location = new System.Drawing.Point(8, 232);
			this.chkShow.Name = "chkShow";
			this.chkShow.Size = new System.Drawing.Size(128, 16);
			this.chkShow.TabIndex = 2;
			this.chkShow.Text = "&Show tips at startup";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(56, 216);
			this.panel1.TabIndex = 0;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(16, 24);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(25, 34);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.White;
			this.panel2.Controls.Add(this.lineControl1);
			this.panel2.Controls.Add(this.txtTip);
			this.panel2.Controls.Add(this.lblDidYouKnow);
			this.panel2.Location = new System.Drawing.Point(64, 8);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(352, 216);
			this.panel2.TabIndex = 1;
			// 
			// lineControl1
			// 
			this.lineControl1.Location = new System.Drawing.Point(8, 40);
			this.lineControl1.Name = "lineControl1";
			this.lineControl1.Size = new System.Drawing.Size(336, 2);
			this.lineControl1.TabIndex = 1;
			// 
			// txtTip
			// 
			this.txtTip.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtTip.Location = new System.Drawing.Point(16, 56);
			this.txtTip.Multiline = true;
			this.txtTip.Name = "txtTip";
			this.txtTip.Size = new System.Drawing.Size(320, 144);
			this.txtTip.TabIndex = 2;
			this.txtTip.Text = "TIP OF THE DAY";
			// 
			// lblDidYouKnow
			// 
			this.lblDidYouKnow.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDidYouKnow.Location = new System.Drawing.Point(8, 16);
			this.lblDidYouKnow.Name = "lblDidYouKnow";
			this.lblDidYouKnow.Size = new System.Drawing.Size(184, 24);
			this.lblDidYouKnow.TabIndex = 0;
			this.lblDidYouKnow.Text = "Did you know...";
			// 
			// TipOfTheDayForm
			// 
			this.AcceptButton = this.btnNext;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(424, 261);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.chkShow);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnNext);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TipOfTheDayForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Tip of the Day";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TipOfTheDayForm_Closing);
			this.Load += new System.EventHandler(this.TipOfTheDayForm_Load);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void TipOfTheDayForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			
				LoadTips();
				// If LoadTips throws, this line is skipped and the checkbox keeps its designer
				// default of checked.
				chkShow.Checked = NVS.ShowTipOfTheDay;
			}
			catch (Exception ex)
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
			// Outside the try so the cursor is restored after an error too.
			this.Cursor = System.Windows.Forms.Cursors.Default;
		}


		private void TipOfTheDayForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

				NVS.ShowTipOfTheDay = chkShow.Checked;
			}
			catch (Exception ex)
			{
				TalsatiaMsg.DisplayError(this, ex.Message);
			}
			this.Cursor = System.Windows.Forms.Cursors.Default;
		}


		private void btnNext_Click(object sender, System.EventArgs e)
		{
			LoadNextTip();		
		}


		private void LoadTips()
		{
			FileStream fs = null;

			try
			{
				fs = new FileStream(NVS.InstallDirectory + "\\" + APP_CFG, FileMode.Open, FileAccess.Read);
				XmlTextReader reader = new XmlTextReader(fs);
				// A null resolver stops the parser from fetching external DTDs or entities.
				reader.XmlResolver = null;

				XmlDocument doc = new XmlDocument();
				doc.Load(reader);

				reader.Close();
				fs.Close();

				XmlNodeList nodeList = doc.GetElementsByTagName(ELEMENT_TIP);

				//No tip elements in config file
				//Genererate a dummy tip
				if (nodeList.Count < 1)
				{
					// One placeholder keeps index 0 valid for the random pick and for LoadNextTip.
					tipList.Add("Sorry, there are no tips available at this time.");
				}
				else
				{
					for (int i = 0; i < nodeList.Count; i++)
					{
						string tip  = nodeList[i].InnerText.Trim();
						tipList.Add(tip);
					}
				}
							
				Random rand = new Random((int)DateTime.Now.Ticks);
				// Next(Count) gives 0 to Count-1, e.g. 0 to 4 with five tips.
				currentTip = rand.Next(tipList.Count);

				txtTip.Text = (string)tipList[currentTip];
			}
			catch (Exception e)
			{
				if (fs != null)
					fs.Close();
				// Every failure, a missing file included, is rethrown as an IOException carrying
				// the original message for the Load handler to show.
				throw new IOException("Unable to read application.config. Error: " + e.Message);
			}
		}


		private void LoadNextTip()
		{
			// The list is empty when LoadTips failed before adding anything.
			if (tipList.Count == 0)
				return;

			currentTip ++;
			// Wraps around: with three tips, index 2 becomes 3, equals Count, and resets to 0.
			if (tipList.Count == currentTip)
				currentTip = 0;
			
			txtTip.Text = (string)tipList[currentTip];
		}
	}
}
