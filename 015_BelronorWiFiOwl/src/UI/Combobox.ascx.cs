/*
 * User control that renders a client-side combo box mirroring a DropDownList, which it finds by
 * listID in its parent; the chosen value is carried in the hidden field txt. At PreRender it
 * builds html_options from the list items and registers a submit script that copies the element
 * '<ClientID>_cmb' into txt. On postback, Page_Load marks the value as set and selects the
 * matching list item. Value reads txt once it has been set, and otherwise the value of the list's
 * first item.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	///		Summary description for combobox.
	/// </summary>
    public class combobox : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlInputHidden txt;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hType;
	
		public string listID = "";
		public string html_options = "";
		public string OnChange = string.Empty;
		public bool Enabled = false;
		public int Size = 16;
        
        /// <summary>
        /// Becomes true once Value is assigned, or on any postback; before that, Value falls back
        /// to the list's first item.
        /// </summary>
        private bool valSet = false;

		public string Value
		{
			get
			{
				if(valSet)
				{
					return txt.Value;
				}
				System.Web.UI.Control c = Parent.FindControl(listID);
				if(c!=null)
				{
					DropDownList list = (DropDownList)c;
					if(list.Items.Count>0)
						return list.Items[0].Value;
				}
				return "";
			}
			set 
			{
				valSet = true;
				txt.Value = value;
				System.Web.UI.Control c = Parent.FindControl(listID);
				if(c!=null)
				{
					DropDownList list = (DropDownList)c;
					// This reads the Value getter, which now returns txt.Value because valSet was
					// just set.
					ListItem li = list.Items.FindByValue(Value);
					if(li!=null)
					{
						list.SelectedItem.Selected = false;
						li.Selected = true;
					}
				}

			}
		}
        private void Page_Load(object sender, System.EventArgs e)
        {
            if(IsPostBack)
            {
                valSet = true;
                System.Web.UI.Control c = Parent.FindControl(listID);
                if(c!=null)
                {
                    DropDownList list = (DropDownList)c;
                    // On postback txt holds what the submit script copied, so the matching
                    // server-side item is selected.
                    ListItem li = list.Items.FindByValue(Value);
                    if(li!=null)
                    {
                        list.SelectedItem.Selected = false;
                        li.Selected = true;
                    }
                }
            }
        }
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			Page.RegisterOnSubmitStatement(
				this.ClientID+"_sbmt",
				"document.getElementById('"+this.txt.ClientID+"').value = document.getElementById('"+
				this.ClientID+"_cmb').value;"
				);
			// Registered under one fixed key, so several comboboxes on a page add it only once;
			// the script cancels the form's reset.
			this.Page.RegisterStartupScript("ComboboxOnReset","<script language=javascript>\r\n\t\t\t\t\t"+
				"window.document.forms[0].onreset = new Function(\"event.returnValue=false;\");\r\n\t\t\t\t"+
				"</script>");
            
			
			System.Web.UI.Control c = Parent.FindControl(listID);
			if(c!=null)
			{
				DropDownList list = (DropDownList)c;
				for (int i=0;i<list.Items.Count;i++)
				{
					// Each list item becomes an OPTION with its value and text: for example, value
					// 1 with text Daily gives <OPTION value="1">Daily</OPTION>.
					html_options+=string.Format("<OPTION value=\"{0}\">{1}</OPTION>",list.Items[i].Value,list.Items[i].Text);
				}
			}
		}
		public string TypeOfControl
		{
			set
			{
				hType.Value = value;
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
		}
		#endregion
	}
}
