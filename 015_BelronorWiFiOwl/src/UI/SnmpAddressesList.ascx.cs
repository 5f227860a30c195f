/*
 * Edits a list of addresses where each address is paired with a protocol string. Addresses live in
 * the inherited element list box. Protocols live in the parallel list box lbxProto and are
 * mirrored into the hidden field ListBoxContent2 as semicolon-joined text. ElementsColl joins the
 * two lists into "address@proto" strings when read and splits them back when written. Page_Load
 * attaches client script handlers to the list boxes and buttons, passing their client IDs so the
 * script can keep the two lists aligned by position.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Belronor.WiFiOwl.UI
{
	public class SnmpAddressesList : CommonCtrls.VectorEditListBox
	{
		protected System.Web.UI.WebControls.ListBox lbxProto;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ListBoxContent2;
		protected System.Web.UI.WebControls.DropDownList lstProto;
		/// <summary>
		/// Protocol given to any entry that has no "@" when ElementsColl is assigned.
		/// </summary>
		private string m_defaultProto = "v1";

		public string getVersionListClientID()
		{
			return this.lbxProto.ClientID;
		}

		#region Event Handlers
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Unlike the other handlers, this one is added directly rather than through
			// PrependOnClick, because lbxProto has no inherited click script to preserve.
			lbxProto.Attributes.Add("onClick", string.Format("snmpLbxProtoOnClick('{0}','{1}', '{2}')", this.lbxElements.ClientID, this.lbxProto.ClientID, this.lstProto.ClientID));
			PrependOnClick(this.lbxElements.Attributes, string.Format("snmpLbxElementsOnClick('{0}','{1}');", this.lbxElements.ClientID, this.lbxProto.ClientID));

			PrependOnClick(this.btnU.Attributes, string.Format("snmpOnUpdate('{0}','{1}', '{2}');", this.lstProto.ClientID, this.lbxProto.ClientID, this.ListBoxContent2.ClientID));
			PrependOnClick(this.btnD.Attributes, string.Format("snmpOnDelete('{0}', '{1}');", this.lbxProto.ClientID, this.ListBoxContent2.ClientID));
			PrependOnClick(this.btnAdd.Attributes, string.Format("snmpOnAdd('{0}','{1}', '{2}');", this.lstProto.ClientID, this.lbxProto.ClientID, this.ListBoxContent2.ClientID));
		}

		/// <summary>
		/// Puts the script before any existing onClick code, so it runs before the inherited
		/// handler. If the script is already in the attribute, nothing changes, so repeated loads
		/// do not stack duplicates. A null current value concatenates as empty, leaving just the
		/// script.
		/// </summary>
		private void PrependOnClick(System.Web.UI.AttributeCollection attrs, string script)
		{
			string currentScript = attrs["onClick"];
			if (currentScript == null || currentScript.IndexOf(script) < 0)
			{
				attrs["onClick"] = script + currentScript;
			}
		}
		#endregion

		public override ArrayList ElementsColl 
		{ 
			get
			{	
				ArrayList l_al_res = new ArrayList();
				ArrayList l_al_Addresses = base.ElementsColl;
				ArrayList l_al_Protos = this.ProtoColl;
				// Pairs by index and stops at the shorter list, so unmatched trailing entries are
				// dropped: 3 addresses and 2 protocols give 2 results.
				for (int i=0 ; i<l_al_Addresses.Count && i<l_al_Protos.Count ; i++)
				{
					l_al_res.Add(string.Format("{0}@{1}", l_al_Addresses[i], l_al_Protos[i]));
				}
				return l_al_res;
			} 
			set
			{
				ArrayList l_al_lbx1 = new ArrayList();
				ArrayList l_al_lbx2 = new ArrayList();
				foreach (string l_s_v in value)
				{
					// The last "@" is used, so "a@b@v2" splits into address "a@b" and protocol
					// "v2".
					int pos = l_s_v.LastIndexOf("@");
					if (pos > -1)
					{
						l_al_lbx1.Add(l_s_v.Substring(0, pos));
						l_al_lbx2.Add(l_s_v.Substring(pos+1));
					}
					else
					{
						l_al_lbx1.Add(l_s_v);
						l_al_lbx2.Add(DefaultProto);
					}
				}
				base.ElementsColl = l_al_lbx1;
				this.ProtoColl = l_al_lbx2;
			} 
		}

		public virtual ArrayList ProtoColl
		{
			get
			{
				ArrayList l_al_lbx2 = new ArrayList();
				// An empty field gives an empty list rather than a list holding one empty string.
				if (this.ListBoxContent2.Value != string.Empty)
				{
					string[] l_as_tmp = this.ListBoxContent2.Value.Split(';');
					l_al_lbx2.AddRange(l_as_tmp);
				}

				return l_al_lbx2;

			}
			set
			{
				this.lbxProto.Items.Clear();
				this.ListBoxContent2.Value = string.Empty;

				for (int i=0; i<value.Count; i++)
				{
					this.lbxProto.Items.Add(value[i].ToString());
					this.ListBoxContent2.Value += value[i].ToString()+";";
				}
				// Removes the separator left after the last item: ["v1","v2c"] becomes "v1;v2c".
				this.ListBoxContent2.Value = this.ListBoxContent2.Value.Trim(';');
			}
		}

		public string DefaultProto
		{
			get {return m_defaultProto;}
			set {m_defaultProto = value;}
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
