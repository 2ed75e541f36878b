/*
 * Shows the caller's result text and subject in read-only boxes and mails that text through an
 * SMTP server the user names. The caller fills the public fields before ShowDialog, and Load
 * copies them into the form. A successful Send closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Net.Mail;
using System.Windows.Forms;
namespace IPHits {
	/// <summary>
	/// The Email Results dialog: mails the results text through an SMTP server.
	/// </summary>
	public class EmailResults : System.Windows.Forms.Form {
		// Set by FrmMain before ShowDialog: the export text and the chosen pattern's name.
		public string results;
		public string subject;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtTo;
		private System.Windows.Forms.TextBox txtFrom;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.TextBox txtSubject;
		private System.Windows.Forms.TextBox txtResults;
		private System.Windows.Forms.Button cmdSend;
		private System.Windows.Forms.Button cmdCancel;

		public EmailResults() {
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.txtTo = new System.Windows.Forms.TextBox();
			this.txtFrom = new System.Windows.Forms.TextBox();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.txtSubject = new System.Windows.Forms.TextBox();
			this.txtResults = new System.Windows.Forms.TextBox();
			this.cmdSend = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "To:";
			// 
			// txtTo
			// 
			this.txtTo.Location = new System.Drawing.Point(88, 8);
			this.txtTo.Name = "txtTo";
			this.txtTo.Size = new System.Drawing.Size(376, 20);
			this.txtTo.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 35);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "From:";
			// 
			// txtFrom
			// 
			this.txtFrom.Location = new System.Drawing.Point(88, 32);
			this.txtFrom.Name = "txtFrom";
			this.txtFrom.Size = new System.Drawing.Size(376, 20);
			this.txtFrom.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 59);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "SMTP Server:";
			// 
			// txtServer
			// 
			this.txtServer.Location = new System.Drawing.Point(88, 56);
			this.txtServer.Name = "txtServer";
			this.txtServer.Size = new System.Drawing.Size(376, 20);
			this.txtServer.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 83);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Subject:";
			// 
			// txtSubject
			// 
			this.txtSubject.Location = new System.Drawing.Point(88, 80);
			this.txtSubject.Name = "txtSubject";
			this.txtSubject.ReadOnly = true;
			this.txtSubject.Size = new System.Drawing.Size(376, 20);
			this.txtSubject.TabIndex = 7;
			// 
			// txtResults
			// 
			this.txtResults.Location = new System.Drawing.Point(8, 108);
			this.txtResults.Multiline = true;
			this.txtResults.Name = "txtResults";
			this.txtResults.ReadOnly = true;
			this.txtResults.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtResults.Size = new System.Drawing.Size(456, 200);
			this.txtResults.TabIndex = 8;
			this.txtResults.WordWrap = false;
			// 
			// cmdSend
			// 
			this.cmdSend.Location = new System.Drawing.Point(288, 316);
			this.cmdSend.Name = "cmdSend";
			this.cmdSend.Size = new System.Drawing.Size(84, 24);
			this.cmdSend.TabIndex = 9;
			this.cmdSend.Text = "&Send";
			this.cmdSend.Click += new System.EventHandler(this.cmdSend_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(380, 316);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(84, 24);
			this.cmdCancel.TabIndex = 10;
			this.cmdCancel.Text = "Cancel";
			// 
			// EmailResults
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(472, 348);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdSend);
			this.Controls.Add(this.txtResults);
			this.Controls.Add(this.txtSubject);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtServer);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtFrom);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtTo);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmailResults";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Email Results";
			this.Load += new System.EventHandler(this.EmailResults_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Runs only once the dialog is shown, so it picks up fields the caller set after the
		/// constructor.
		/// </summary>
		private void EmailResults_Load(object sender, System.EventArgs e) {
			txtSubject.Text = subject;
			txtResults.Text = results;
		}

		private void cmdSend_Click(object sender, System.EventArgs e) {
			// A bad address or an unreachable server leaves the dialog open with the error.
			try {
				// Subject and body come from the fields, not the boxes, so the mail carries
				// exactly the caller's text.
				MailMessage message = new MailMessage(txtFrom.Text, txtTo.Text, subject, results);
				SmtpClient client = new SmtpClient(txtServer.Text);
				client.Send(message);
				// On a modal form this ends ShowDialog with OK.
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex) {
				MessageBox.Show(this, ex.Message, "Error");
			}
		}
	}
}
