/*
 * Shows a log file as a details list with the newest entry first and an icon for each priority
 * level. On load it restores the window state and column widths from the registry under
 * NVS.REG_PATH, then parses the file given to the constructor; on closing it saves both back. The
 * help button opens help_topic in help_url.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Resources;

namespace Talsatia.Common
{
	/// <summary>
	/// Summary description for LogForm.
	/// </summary>
	public class LogForm : TalsatiaForm
	{
		private System.ComponentModel.IContainer components;
		private Talsatia.Common.TalsatiaListView lvw;
		private System.Windows.Forms.ColumnHeader clmLevel;
		private System.Windows.Forms.ColumnHeader clmDate;
		private System.Windows.Forms.ColumnHeader clmMsg;
		private string		log;
		private string		help_topic;
		private System.Windows.Forms.ImageList imgOld;
		private System.Windows.Forms.ImageList img;
		private string		help_url;

		/// <summary>
		/// Initialize Form
		/// </summary>
		/// <param name="log">Log file name.</param>
		public LogForm(string log,
				string help_url,
				string help_topic)
		{
			this.log		 = log;
			this.help_url	 = help_url;
			this.help_topic	 = help_topic;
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
				if(components != null)
					components.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LogForm));
			this.lvw = new Talsatia.Common.TalsatiaListView();
			this.clmLevel = new System.Windows.Forms.ColumnHeader();
			this.clmDate = new System.Windows.Forms.ColumnHeader();
			this.clmMsg = new System.Windows.Forms.ColumnHeader();
			this.imgOld = new System.Windows.Forms.ImageList(this.components);
			this.img = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// lvw
			// 
			this.lvw.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.clmLevel,
																						 this.clmDate,
																						 this.clmMsg});
			this.lvw.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvw.FullRowSelect = true;
			this.lvw.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvw.Location = new System.Drawing.Point(0, 0);
			this.lvw.MultiSelect = false;
			this.lvw.Name = "lvw";
			this.lvw.Size = new System.Drawing.Size(632, 374);
			this.lvw.SmallImageList = this.img;
			this.lvw.TabIndex = 0;
			this.lvw.View = System.Windows.Forms.View.Details;
			// 
			// clmLevel
			// 
			this.clmLevel.Text = "";
			this.clmLevel.Width = 20;
			// 
			// clmDate
			// 
			this.clmDate.Text = "Date";
			this.clmDate.Width = 150;
			// 
			// clmMsg
			// 
			this.clmMsg.Text = "Message";
			this.clmMsg.Width = 200;
			// 
			// imgOld
			// 
			this.imgOld.ImageSize = new System.Drawing.Size(16, 16);
			this.imgOld.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgOld.ImageStream")));
			this.imgOld.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// img
			// 
			this.img.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.img.ImageSize = new System.Drawing.Size(16, 16);
			this.img.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("img.ImageStream")));
			this.img.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// LogForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(632, 374);
			this.Controls.Add(this.lvw);
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Log";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LogForm_Closing);
			this.Load += new System.EventHandler(this.LogForm_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.LogForm_HelpRequested);
			this.ResumeLayout(false);

		}
		#endregion

		private void LogForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				Cursor							= Cursors.WaitCursor;
				LoadWindowState( NVS.REG_PATH + @"\LogForm" );
				lvw.LoadColumnWidths( NVS.REG_PATH + @"\LogForm\ListView" );
				lvw.Focus();
				LoadLogFile();
			}
			catch( System.Exception exp )
			{
				// Any failure while restoring state or reading closes the form right after
				// reporting it.
				TalsatiaMsg.DisplayError( this, exp.Message );
				Close();
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void LogForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				Cursor								= Cursors.WaitCursor;
				SaveWindowState( NVS.REG_PATH + @"\LogForm" );
				lvw.SaveColumnWidths( NVS.REG_PATH + @"\LogForm\ListView");
			}
			catch( System.Exception exp )
			{
				TalsatiaMsg.DisplayError( this, exp.Message );
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Each line is parsed as a level token, a space, a 19-character date, a space, then the
		/// message. For a six-character level token, p is 6, the date is characters 7 to 25, and
		/// the message starts at 27.
		/// </summary>
		private void LoadLogFile()
		{
			FileStream fs = null;

			try
			{
				// FileShare.ReadWrite lets the file be read while another writer still has it
				// open.
				fs = new FileStream( log,
									FileMode.Open,
									FileAccess.Read,
									FileShare.ReadWrite );
				StreamReader sr = new StreamReader( fs );

				for( string rec;(rec = sr.ReadLine()) != null;)
				{
					ListViewItem	lvi = new ListViewItem();
					int				p	= rec.IndexOf(" ");

					if( p != -1 )
					{
						string			level	= rec.Substring( 0, p );

						// Levels are the Priority names in angle brackets. Alert and Err share
						// image 3, and a line with any other level is skipped.
						if( level == "<" + Priority.Alert.ToString() + ">")
							lvi.ImageIndex	= 3;
						else if( level == "<" + Priority.Debug.ToString() + ">" )
							lvi.ImageIndex	= 0;
						else if( level == "<" + Priority.Err.ToString() + ">"  )
							lvi.ImageIndex	= 3;
						else if( level == "<" + Priority.Info.ToString() + ">" )
							lvi.ImageIndex	= 1;
						else if( level == "<" + Priority.Notice.ToString() + ">" )
							lvi.ImageIndex	= 2;
						else
							continue;

						try
						{
							// A line too short for the date, or a date that cannot be parsed, is
							// skipped. Tag keeps the parsed DateTime.
							string			date	= rec.Substring( p + 1, 19 );
							DateTime		dt		= Convert.ToDateTime( date );
							lvi.SubItems.Add( date );
							lvi.Tag					= dt;
						}
						catch( System.Exception )
						{
							continue;
						}

						try
						{
							// Substring throws when the line ends right after the date, so such a
							// line is skipped. A trailing space gives an empty message.
							string			msg		= rec.Substring( p + 1 + 19 + 1 );
							lvi.SubItems.Add( msg );
						}
						catch( System.Exception )
						{
							continue;
						}

						// Inserting at the top reverses file order, so the last line written is
						// shown first.
						lvw.Items.Insert( 0, lvi );
					}
				}
			}
			catch( System.Exception exp )
			{
				// Lines added before a read error stay in the list, and the form stays open.
				TalsatiaMsg.DisplayError( this, exp.Message );
			}
			finally
			{
				if( fs != null )
					fs.Close();
			}
		}

		private void LogForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			try
			{
				Help.ShowHelp( this,
							   help_url,
							   HelpNavigator.Topic,
							   help_topic );
			}
			catch( System.Exception exp )
			{
				TalsatiaMsg.DisplayError( this, exp.Message );
			}
		}


	}
}
