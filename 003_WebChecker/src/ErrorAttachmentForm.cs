/*
 * Dialog that shows a given report text in a read-only, vertically scrolling box that resizes with
 * the window. Its single Close button serves as both accept and cancel button and returns
 * DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WebChecker
{
	public class ErrorAttachmentForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textReport;
		private System.Windows.Forms.Button buttonClose;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first so textReport exists before its text is set.
		/// </summary>
		public ErrorAttachmentForm(string text) 
		{
			InitializeComponent();
			textReport.Text = text;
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
			this.textReport = new System.Windows.Forms.TextBox();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textReport
			// 
			this.textReport.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.textReport.Location = new System.Drawing.Point(8, 8);
			this.textReport.Multiline = true;
			this.textReport.Name = "textReport";
			this.textReport.ReadOnly = true;
			this.textReport.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textReport.Size = new System.Drawing.Size(334, 238);
			this.textReport.TabIndex = 1;
			this.textReport.Text = "";
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(246, 254);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(96, 23);
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "Close";
			// 
			// ErrorAttachmentForm
			// 
			this.AcceptButton = this.buttonClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(352, 288);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonClose,
																		  this.textReport});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.MinimizeBox = false;
			this.Name = "ErrorAttachmentForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Error Report";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
