/*
 * A user control for editing a "daily=HH:MM" schedule with a time picker, with a label showing
 * when it last ran. The Schedule getter always rebuilds the text from the picker, so reading it
 * back returns the picker's time, not the text last assigned. The setter only moves the picker
 * when the text parses. LastTime keeps the ticks and rewrites the label on every set.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Talsatia.Common
{
	/// <summary>
	/// Edits a "daily=HH:MM" schedule and shows when it last ran.
	/// </summary>
	public class ScheduleCtrl : System.Windows.Forms.UserControl
	{
		private const string DAILY = "daily=";
		private const string TIME_FORMAT = "HH:mm";

		private System.Windows.Forms.Label lblDaily;
		private System.Windows.Forms.DateTimePicker dtpTime;
		private System.Windows.Forms.Label lblLastTime;
		private long lastTime = 0;

		public ScheduleCtrl()
		{
			InitializeComponent();
			// Goes through the setter so the label reads "Last checked: Never" from the start; it
			// must follow InitializeComponent, which creates the label.
			LastTime = 0;
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lblDaily = new System.Windows.Forms.Label();
			this.dtpTime = new System.Windows.Forms.DateTimePicker();
			this.lblLastTime = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblDaily
			// 
			this.lblDaily.Location = new System.Drawing.Point(0, 4);
			this.lblDaily.Name = "lblDaily";
			this.lblDaily.Size = new System.Drawing.Size(72, 16);
			this.lblDaily.TabIndex = 0;
			this.lblDaily.Text = "Daily at:";
			// 
			// dtpTime
			// 
			this.dtpTime.CustomFormat = TIME_FORMAT;
			this.dtpTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpTime.Location = new System.Drawing.Point(72, 0);
			this.dtpTime.Name = "dtpTime";
			this.dtpTime.ShowUpDown = true;
			this.dtpTime.Size = new System.Drawing.Size(72, 20);
			this.dtpTime.TabIndex = 1;
			// 
			// lblLastTime
			// 
			this.lblLastTime.Location = new System.Drawing.Point(0, 32);
			this.lblLastTime.Name = "lblLastTime";
			this.lblLastTime.Size = new System.Drawing.Size(280, 16);
			this.lblLastTime.TabIndex = 2;
			// 
			// ScheduleCtrl
			// 
			this.Controls.Add(this.lblLastTime);
			this.Controls.Add(this.dtpTime);
			this.Controls.Add(this.lblDaily);
			this.Name = "ScheduleCtrl";
			this.Size = new System.Drawing.Size(288, 56);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// "daily=HH:MM". A schedule in another form leaves the time as it was.
		/// </summary>
		public string Schedule
		{
			get
			{
				return DAILY + dtpTime.Value.ToString( TIME_FORMAT, CultureInfo.InvariantCulture );
			}
			set
			{
				DateTime time;
				if( value != null && value.StartsWith( DAILY ) &&
					DateTime.TryParseExact( value.Substring( DAILY.Length ), TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out time ) )
				{
					// The picker holds a full DateTime, so today's date is added; only the time
					// part ever reaches the getter.
					dtpTime.Value = DateTime.Today + time.TimeOfDay;
				}
			}
		}

		/// <summary>
		/// Ticks of the last run, 0 for never.
		/// </summary>
		public long LastTime
		{
			get
			{
				return lastTime;
			}
			set
			{
				lastTime = value;
				lblLastTime.Text = "Last checked: " + ( value == 0 ? "Never" : new DateTime( value ).ToString() );
			}
		}
	}
}
