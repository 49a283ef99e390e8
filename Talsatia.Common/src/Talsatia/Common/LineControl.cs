using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

namespace Talsatia.Common
{
	/// <summary>
	/// Summary description for LineControl.
	/// </summary>
	public class LineControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LineControl()
		{
			// This call is required by the Windows.Forms Designer.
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
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}



		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// LineControl
			// 
			this.Name = "LineControl";
			this.Size = new System.Drawing.Size(150, 2);
			this.Resize += new System.EventHandler(this.LineControl_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.LineControl_Paint);

		}
		#endregion

		private void LineControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Pen p_bottom = new Pen(SystemColors.ControlDark);
			Pen p_top = new Pen(SystemColors.ControlLightLight);

			Point p_start = new Point ( 0, 0 ); 
			Point p_end = new Point ( this.Width, 0 ); 

			e.Graphics.DrawLine ( p_bottom, p_start, p_end );

			p_start.Y += 1; 
			p_end.Y += 1; 

			e.Graphics.DrawLine ( p_top, p_start, p_end );

			p_bottom.Dispose();
			p_top.Dispose();
		}

		private void LineControl_Resize(object sender, System.EventArgs e)
		{
			this.Height = 2;
		}

	}
}
