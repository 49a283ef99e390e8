/*
 * A dialog that keeps license in step with the code box, which upper-cases input and holds at most
 * 19 characters.
 */
using System;
using System.Windows.Forms;

namespace Talsatia.Common
{
	/// <summary>
	/// Asks for the licence code, shown as XXXX-XXXX-XXXX-XXXX. license holds the hex digits
	/// entered; OK is enabled once there are sixteen of them.
	/// </summary>
	public class RegisterForm : System.Windows.Forms.Form
	{
		public string license = "";

		private System.Windows.Forms.Label lblCode;
		private System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public RegisterForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblCode = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblCode
			// 
			this.lblCode.Location = new System.Drawing.Point(8, 16);
			this.lblCode.Name = "lblCode";
			this.lblCode.Size = new System.Drawing.Size(88, 16);
			this.lblCode.TabIndex = 0;
			this.lblCode.Text = "License code:";
			// 
			// txtCode
			// 
			this.txtCode.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtCode.Location = new System.Drawing.Point(96, 14);
			this.txtCode.MaxLength = 19;
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(160, 20);
			this.txtCode.TabIndex = 1;
			this.txtCode.TextChanged += new System.EventHandler(this.txtCode_TextChanged);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Enabled = false;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(120, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(64, 24);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(192, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(64, 24);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// RegisterForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(266, 81);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.lblCode);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegisterForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Register";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Rebuilds license from the whole box on every change, dropping non-hex characters such as
		/// dashes. For example, "1A2B-3C4D-5E6F-7A8B" yields 16 digits and enables OK.
		/// </summary>
		private void txtCode_TextChanged(object sender, System.EventArgs e)
		{
			license = "";
			foreach( char ch in txtCode.Text )
			{
				if( Uri.IsHexDigit( ch ) )
					license += ch;
			}
			btnOK.Enabled = license.Length == 16;
		}
	}
}
