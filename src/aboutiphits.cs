/*
 * Modal About box with one label. OK is both the accept button and the OK result, so Enter or a
 * click closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace IPHits {
	/// <summary>
	/// The Help > About dialog.
	/// </summary>
	public class aboutiphits : System.Windows.Forms.Form {
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Button cmdOK;

		public aboutiphits() {
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.lblName = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(16, 16);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(216, 24);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "IPHits (v1.20)";
			this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(84, 52);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(80, 24);
			this.cmdOK.TabIndex = 1;
			this.cmdOK.Text = "OK";
			// 
			// aboutiphits
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(248, 88);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.lblName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "aboutiphits";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About IPHits";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
