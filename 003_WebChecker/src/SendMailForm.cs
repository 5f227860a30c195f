/*
 * Turns one failed BrowserResponse into the label texts and a plain-text report when the form is
 * built; the buttons then work on that stored report. View shows it in an ErrorAttachmentForm, and
 * Send hands a mailto URL to the shell with the report as the body. Retry and Close need no
 * handler: their DialogResult closes the modal form, and Enter and Esc map to them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WebChecker
{
	/// <summary>
	/// Shown when no candidate URL answered. It tells what failed and lets the user view the error
	/// report, mail it to technical support, retry (DialogResult.Retry) or close (Cancel).
	/// </summary>
	public class SendMailForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelError;
		private System.Windows.Forms.Label labelHint;
		private System.Windows.Forms.Button buttonView;
		private System.Windows.Forms.Button buttonSend;
		private System.Windows.Forms.Button buttonRetry;
		private System.Windows.Forms.Button buttonClose;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		string m_report;

		public SendMailForm(BrowserResponse response)
		{
			InitializeComponent();
			// A non-null ConnectionError wins over the status; otherwise, e.g., StatusCode 503
			// with description "Service Unavailable" gives "503 Service Unavailable".
			string error = response.ConnectionError != null ? response.ConnectionError
				: String.Format("{0} {1}", (int)response.StatusCode, response.StatusDescription);
			labelError.Text = String.Format("{0}\n{1}", response.Url, error);
			labelHint.Text = String.Format("Check that the web server is running and retry, or send the error report to {0}.", Constants.TechSuppEmail);
			// Built once here, so viewing and mailing always show the same text: URL, error,
			// response body, then events, with CRLF line breaks.
			m_report = String.Format("URL: {0}\r\nError: {1}\r\n\r\nResponse:\r\n{2}\r\n\r\n{3}",
				response.Url, error, response.Response, response.Events);
		}

		private void buttonView_Click(object sender, System.EventArgs e)
		{
			new ErrorAttachmentForm(m_report).ShowDialog(this);
		}

		private void buttonSend_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Subject and body are escaped, so an "&", "?" or line break in the report cannot
				// cut or split the query of the mailto URL.
				System.Diagnostics.Process.Start(String.Format("mailto:{0}?subject={1}&body={2}", Constants.TechSuppEmail,
					Uri.EscapeDataString(Constants.AppName + " Web Interface Error"), Uri.EscapeDataString(m_report)));
			}
			catch(Exception ex)
			{
				// A failure to start the mail handler is shown to the user, and the dialog stays
				// open for another choice.
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelError = new System.Windows.Forms.Label();
			this.labelHint = new System.Windows.Forms.Label();
			this.buttonView = new System.Windows.Forms.Button();
			this.buttonSend = new System.Windows.Forms.Button();
			this.buttonRetry = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.labelTitle.Location = new System.Drawing.Point(16, 16);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(400, 16);
			this.labelTitle.TabIndex = 4;
			this.labelTitle.Text = "The Web Interface is not available";
			// 
			// labelError
			// 
			this.labelError.Location = new System.Drawing.Point(16, 40);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size(400, 32);
			this.labelError.TabIndex = 5;
			// 
			// labelHint
			// 
			this.labelHint.Location = new System.Drawing.Point(16, 80);
			this.labelHint.Name = "labelHint";
			this.labelHint.Size = new System.Drawing.Size(400, 32);
			this.labelHint.TabIndex = 6;
			// 
			// buttonView
			// 
			this.buttonView.Location = new System.Drawing.Point(16, 120);
			this.buttonView.Name = "buttonView";
			this.buttonView.Size = new System.Drawing.Size(96, 23);
			this.buttonView.TabIndex = 2;
			this.buttonView.Text = "View Report...";
			this.buttonView.Click += new System.EventHandler(this.buttonView_Click);
			// 
			// buttonSend
			// 
			this.buttonSend.Location = new System.Drawing.Point(120, 120);
			this.buttonSend.Name = "buttonSend";
			this.buttonSend.Size = new System.Drawing.Size(96, 23);
			this.buttonSend.TabIndex = 3;
			this.buttonSend.Text = "Send Mail...";
			this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
			// 
			// buttonRetry
			// 
			this.buttonRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.buttonRetry.Location = new System.Drawing.Point(224, 120);
			this.buttonRetry.Name = "buttonRetry";
			this.buttonRetry.Size = new System.Drawing.Size(96, 23);
			this.buttonRetry.TabIndex = 0;
			this.buttonRetry.Text = "Retry";
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(328, 120);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(88, 23);
			this.buttonClose.TabIndex = 1;
			this.buttonClose.Text = "Close";
			// 
			// SendMailForm
			// 
			this.AcceptButton = this.buttonRetry;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(432, 160);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonRetry,
																		  this.buttonClose,
																		  this.buttonView,
																		  this.buttonSend,
																		  this.labelTitle,
																		  this.labelError,
																		  this.labelHint});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SendMailForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Wifi-Owl Installation";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
