/*
 * Lets the user keep an ordered list of strings that is edited in the browser by functions from
 * VectorEditListBox.js. The items travel between browser and server in two hidden fields.
 * ListBoxContent holds all items joined with no separator, and ListBoxContentSize holds their
 * lengths separated by semicolons. ElementsColl writes and reads that pair, and Page_Load wires
 * the script functions to the buttons, list and text box by client id. PreRender rebuilds the list
 * box items from the hidden fields on every postback.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.UI.CommonCtrls
{
	public class VectorEditListBox : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox txtEdit;
		protected System.Web.UI.WebControls.ListBox lbxElements;
		protected System.Web.UI.WebControls.Panel pnlMain;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnAdd;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnU;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnD;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ListBoxContentSize;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ListBoxContent;
		protected System.Web.UI.HtmlControls.HtmlInputHidden EnableHidden;
		protected System.Web.UI.HtmlControls.HtmlInputHidden isReadOnly;
		protected System.Web.UI.HtmlControls.HtmlInputHidden iNeedCheckIP;

		/// <summary>
		/// Read only in the first-load branch of Page_Load, so it must be set before this control
		/// loads; changing it later has no effect.
		/// </summary>
		public bool ReadOnly = false;
		/// <summary>
		/// Neither class name is kept in view state, and Page_Load applies them on each request, so
		/// a host must set them again before every load.
		/// </summary>
		private string _cssClass = "listbox";
		private string _pnlCssClass = "pnlDefault";

		#region Functions and Properties
		public string getListClientID()
		{
			return lbxElements.ClientID;
		}

		public System.Web.UI.WebControls.TextBox Edit
		{
			get { return this.txtEdit; }
		}

		/// <summary>
		/// Returns or set the items of the containing list box
		/// </summary>
		public virtual System.Collections.ArrayList ElementsColl
		{
			get
			{
				System.Collections.ArrayList result = new System.Collections.ArrayList();
				// iPos is the running offset into the joined content: for content abcde and sizes
				// 2;3, the items are ab at offset 0 and cde at offset 2.
				int iPos = 0, iLength = 0;

				if (this.ListBoxContentSize.Value != String.Empty)
				{
					// Splitting only the sizes lets items contain semicolons; a size that overruns
					// the content throws from Substring, and a non-numeric size throws from
					// Convert.ToInt32.
					foreach (String s in this.ListBoxContentSize.Value.Split(';'))
					{
						iLength = Convert.ToInt32(s);
						string val = this.ListBoxContent.Value.Substring(iPos, iLength);
						// Zero-length items are recorded as size 0 and dropped here, so they never
						// come back.
						if (val != String.Empty)
							result.Add(val);
						iPos += iLength;
					}
				}
				return result;
			}
			set
			{
				// A null value throws at value.Count after the fields have already been cleared.
				this.lbxElements.Items.Clear();
				this.ListBoxContent.Value = String.Empty;
				this.ListBoxContentSize.Value = String.Empty;

				for (int i = 0; i < value.Count; i++)
				{
					this.lbxElements.Items.Add(value[i].ToString());
					this.ListBoxContent.Value += value[i].ToString();
					this.ListBoxContentSize.Value += value[i].ToString().Length + ";";
				}
				// Removes the trailing separator, e.g. items a and bc give sizes 1;2.
				this.ListBoxContentSize.Value = this.ListBoxContentSize.Value.Trim(';');
			}
		}

		/// <summary>
		/// Sets tooltip (mouse hover textbox of the coctrol
		/// </summary>
		public string ToolTip
		{
			get { return this.pnlMain.ToolTip; }
			set { this.pnlMain.ToolTip = value; }
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			#region Log
			int logID;
			Log.writeStart(out logID, LogLevel.Debug, "Start 'VectorEditListBox' Page loading...");
			#endregion

			// CSS
			lbxElements.CssClass = this.CssClass;
			pnlMain.CssClass = this.PanelCssClass;

			// Link's onclick event to javascript
			this.Page.RegisterClientScriptBlock("velb", "<script language=\"javascript\" src=VectorEditListBox.js></script>");

			// Add javascript for event onclick of the button 'Add'
			string u1 = "AddItem('{0}','{1}', '{2}', '{3}','{4}', '{5}', '{6}', '{7}', '{8}')";
			string url1 = String.Format(u1, this.txtEdit.ClientID, this.lbxElements.ClientID, this.ListBoxContent.ClientID
				, this.ListBoxContentSize.ClientID, this.btnAdd.ClientID
				, this.btnU.ClientID, this.btnD.ClientID
				, this.isReadOnly.ClientID, this.ClientID);

			// Add javascript for event onclick of the button 'U'
			string u2 = "UpdateItem('{0}','{1}', '{2}', '{3}','{4}', '{5}', '{6}', '{7}', '{8}')";
			string url2 = String.Format(u2, this.txtEdit.ClientID, this.lbxElements.ClientID, this.ListBoxContent.ClientID
				, this.ListBoxContentSize.ClientID, this.btnAdd.ClientID
				, this.btnU.ClientID, this.btnD.ClientID
				, this.isReadOnly.ClientID, this.ClientID);

			// Appends to any onClick that is already set instead of replacing it, so handlers
			// added by the host page still run first; a script restored on postback is not added again.
			if (this.btnAdd.Attributes["onClick"] != null && this.btnAdd.Attributes["onClick"].IndexOf(url1) < 0)
				this.btnAdd.Attributes["onClick"] = String.Format("{0};{1}", this.btnAdd.Attributes["onClick"], url1);
			else if (this.btnAdd.Attributes["onClick"] == null)
				this.btnAdd.Attributes.Add("onClick", url1);

			if (this.btnU.Attributes["onClick"] != null && this.btnU.Attributes["onClick"].IndexOf(url2) < 0)
				this.btnU.Attributes["onClick"] = String.Format("{0};{1}", this.btnU.Attributes["onClick"], url2);
			else if (this.btnU.Attributes["onClick"] == null)
				this.btnU.Attributes.Add("onClick", url2);

			// DeleteItem takes eight arguments and, unlike AddItem and UpdateItem, is not given
			// this control's own client id.
			string u3 = "DeleteItem('{0}','{1}', '{2}','{3}', '{4}', '{5}', '{6}', '{7}')";
			string url3 = String.Format(u3, this.txtEdit.ClientID, this.lbxElements.ClientID, this.ListBoxContent.ClientID
				, this.ListBoxContentSize.ClientID, this.btnAdd.ClientID
				, this.btnU.ClientID, this.btnD.ClientID
				, this.isReadOnly.ClientID);

			if (this.btnD.Attributes["onClick"] != null && this.btnD.Attributes["onClick"].IndexOf(url3) < 0)
				this.btnD.Attributes["onClick"] = String.Format("{0};{1}", this.btnD.Attributes["onClick"], url3);
			else if (this.btnD.Attributes["onClick"] == null)
				this.btnD.Attributes.Add("onClick", url3);

			string u4 = "selectItem('{0}','{1}', '{2}','{3}', '{4}', '{5}')";
			string url4 = String.Format(u4, this.txtEdit.ClientID, this.lbxElements.ClientID, this.btnAdd.ClientID
				, this.btnU.ClientID, this.btnD.ClientID
				, this.isReadOnly.ClientID);

			if (this.lbxElements.Attributes["onClick"] != null && this.lbxElements.Attributes["onClick"].IndexOf(url4) < 0)
				this.lbxElements.Attributes["onClick"] = String.Format("{0};{1}", this.lbxElements.Attributes["onClick"], url4);
			else if (this.lbxElements.Attributes["onClick"] == null)
				this.lbxElements.Attributes.Add("onClick", url4);

			// Unlike the click handlers, this keyup handler is assigned outright and replaces
			// whatever was there.
			this.txtEdit.Attributes["onkeyup"] = String.Format("textChange('{0}','{1}', '{2}', '{3}','{4}', '{5}', '{6}')", this.txtEdit.ClientID, this.lbxElements.ClientID
				, this.ListBoxContent.ClientID
				, this.ListBoxContentSize.ClientID, this.btnAdd.ClientID
				, this.btnU.ClientID, this.btnD.ClientID);

			this.txtEdit.Attributes.Add("onfocus", String.Format("textDelete('{0}')", this.txtEdit.ClientID));

			this.txtEdit.Attributes.Add("onfocusout", String.Format("LoseFocus('{0}', '{1}')", this.txtEdit.ClientID, this.ListBoxContent.ClientID));

			// read-only mode is set up on the first load
			if (!IsPostBack)
			{
				// The hidden field passes the read-only state to the script calls; after first
				// load it keeps whatever value was posted back.
				this.isReadOnly.Value = "false";

				if (this.ReadOnly)
				{
					btnAdd.Visible = false;
					btnD.Visible = false;
					btnU.Visible = false;
					txtEdit.Visible = false;
					isReadOnly.Value = "true";
				}
			}

			// Runs on every load, so text typed before a postback is replaced by the prompt.
			this.txtEdit.Text = "<Insert text to add value>";

			// If Enable was set before this load, this overrides it for U and D but not for
			// btnAdd.
			this.btnU.Disabled = true;
			this.btnD.Disabled = true;

			#region Log
			Log.writeOk(logID, LogLevel.Debug, "End 'VectorEditListBox' Page loading.");
			#endregion
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(VectorEditListBox_PreRender);
		}
		#endregion

		/// <summary>
		/// Rebuilds the list items from the hidden fields on postback
		/// </summary>
		private void VectorEditListBox_PreRender(object sender, EventArgs e)
		{
			#region Log
			int logID;
			Log.writeStart(out logID, LogLevel.Debug, "Start Page prerender...");
			#endregion

			// List box items changed by the script are not seen by the server-side Items
			// collection, so on postback the hidden fields are the only record of them.
			if (IsPostBack)
			{
				this.lbxElements.Items.Clear();
				foreach (string obj in this.ElementsColl)
					if (obj != String.Empty)
						this.lbxElements.Items.Add(obj);
			}
			#region Log
			Log.writeOk(logID, LogLevel.Debug, "End Page prerender");
			#endregion
		}

		#region Properties
		public string CssClass { get { return _cssClass; } set { _cssClass = value; } }
		public string PanelCssClass { get { return _pnlCssClass; } set { _pnlCssClass = value; } }

		public bool needCheckIP
		{
			get
			{
				// Any value other than exactly true, including empty, reads as false.
				if (this.iNeedCheckIP.Value == "true") return true; else return false;
			}
			set
			{
				if (value)
					iNeedCheckIP.Value = "true";
				else
					iNeedCheckIP.Value = "false";
			}
		}

		public bool Enable
		{
			get
			{
				if (this.EnableHidden.Value == "true") return true; else return false;
			}
			set
			{
				// Stores the flag as the text true or false, then applies it to the server
				// controls; the buttons use Disabled, so the value is inverted for them.
				string b = "false";
				if (value) b = "true";
				this.EnableHidden.Value = b;

				this.txtEdit.Enabled = value;
				this.lbxElements.Enabled = value;
				this.pnlMain.Enabled = value;
				this.btnAdd.Disabled = !value;
				this.btnU.Disabled = !value;
				this.btnD.Disabled = !value;
			}
		}
		#endregion
	}
}
