/*
 * Numeric spin box made of a text input and up/down images. When enabled, each image calls a
 * client script function named after this control's ClientID followed by "_spin", passing "up" or
 * "down". When disabled, greyed images are shown and the input is disabled. Value and IsValid both
 * parse the input as an integer and treat empty input as 0.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belronor.WiFiOwl.UI;
using Belronor.WiFiOwl.UI.CommonCtrls;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.UI
{
	public class SpinControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlImage nup;
		protected System.Web.UI.HtmlControls.HtmlImage ndown;
		protected System.Web.UI.HtmlControls.HtmlInputText nd;
		string _onchange = string.Empty;
		bool _enabled = true;
	
		#region Event Handlers
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (this.Enabled)
			{
				// Prefixing the function name with ClientID gives each instance on a page its own
				// handler.
				nup.Attributes.Add("onclick", this.ClientID+"_spin('up')");
				ndown.Attributes.Add("onclick", this.ClientID+"_spin('down')");
				nup.Src = "images/spindup.gif";
				ndown.Src = "images/spindown.gif";
			}
			else
			{
				nup.Src = "images/spindupDis.gif";
				ndown.Src = "images/spindownDis.gif";
			}

			nd.Disabled = !this.Enabled;
		}
		#endregion

		public string OnChange
		{
			get{return _onchange;}
			set{_onchange = value;}
		}

		public string Text
		{
			get{ return nd.Value;}
		}

		public bool IsValid
		{
			get
			{
				bool l_b_res = true;
				try
				{
					// This check also writes "0" into an empty input. Any text that int.Parse
					// rejects, such as "12a", makes the result false.
					if (nd.Value == string.Empty)
						nd.Value = "0";
					int l_i_tmp = int.Parse(nd.Value);
				}
				catch
				{
					l_b_res = false;
				}
				return l_b_res;
			}
		}

		public bool Enabled
		{
			get{return _enabled;}
			set{_enabled = value;}
		}

		public int Value
		{
			get
			{
				// A non-integer entry makes int.Parse throw here, so callers check IsValid first.
				if (nd.Value == string.Empty)
					nd.Value = "0";
				return int.Parse(nd.Value);
			}
			set{nd.Value = value.ToString();}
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
		///		デザイナ サポートに必要なメソッドです。
		///		このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
