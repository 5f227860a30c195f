/*
 * Server-side half of a user control that edits a list of account/password pairs in the browser.
 * Setting Accounts packs the names into hidden fields as one concatenated string plus
 * semicolon-separated lengths and indices. On the first load the control wires client script
 * handlers to its inputs and stores the original arrays in Session; PreRender then fills the list
 * box from Accounts. After a postback, GetAccountsAndPasswords unpacks the posted hidden fields
 * into item/id pairs. It pairs each account with a password, taking the posted one first and
 * otherwise the session copy at the account's original index.
 */
namespace Belronor.WiFiOwl.UI.CommonCtrls
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using Belronor.WiFiOwl.CommonTools;

	public class AccountsListControl : System.Web.UI.UserControl
	{
		/// <summary>
		/// Both arrays start empty rather than null, so the length check and hLastId in Page_Load
		/// work when no accounts were assigned.
		/// </summary>
		private string[] _accounts  = new string[0];
		private string[] _passwords = new string[0];
		
		protected System.Web.UI.WebControls.ListBox ListBoxAccounts;

		protected System.Web.UI.HtmlControls.HtmlInputText txtAcc;
		protected System.Web.UI.HtmlControls.HtmlInputText txtPass;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnAdd;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnU;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnD;

		/// <summary>
		/// These hidden fields carry the packed account and password lists between the browser and
		/// the server; the Accounts setter shows the format.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hLastId;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hPass;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hPassLen;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hPassId;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hAcc;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hAccLen;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hAccId;

		protected System.Web.UI.HtmlControls.HtmlTableCell PanelConfirm;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlInputText txtConfirm;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnCancel;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divConfirm;
		protected System.Web.UI.HtmlControls.HtmlGenericControl confirmHeader;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOKUpdate;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOKAdd;

		protected System.Web.UI.HtmlControls.HtmlTableRow trLogin;
		protected System.Web.UI.HtmlControls.HtmlTableRow trPass;

		protected System.Web.UI.HtmlControls.HtmlTable tblButtons;
		
		public string getListClientID()
		{
			return ListBoxAccounts.ClientID;
		}
	
		private void Page_Load(object sender, System.EventArgs e)
		{
            int opid;
            Log.writeStart(out opid, LogLevel.DEBUG, "Start 'AccountsListControl' Page loading...");

			// The rows and buttons are hidden only through CSS, so IsReadOnly must be set on every
			// request before Load, because it is not persisted.
			if(IsReadOnly)
			{
				trLogin.Style.Add("display","none");
				trPass.Style.Add("display","none");
				tblButtons.Style.Add("display","none");
			}
			else
			{
				trLogin.Style.Add("display","block");
				trPass.Style.Add("display","block");
				tblButtons.Style.Add("display","block");
			}
			
			if(!IsPostBack)
			{
				// Each handler name is prefixed with this control's ClientID, so the script
				// functions called are the ones belonging to this instance.
				ListBoxAccounts.Attributes.Add("onchange",this.ClientID + "_onchange()");
				btnU.Attributes.Add("onclick",this.ClientID + "_update()");
				btnAdd.Attributes.Add("onclick",this.ClientID + "_add()");
				btnD.Attributes.Add("onclick",this.ClientID + "_delete()");

				txtAcc.Attributes.Add("onfocus",this.ClientID + "_textDelete()");
				txtAcc.Attributes.Add("onfocusout",this.ClientID + "_loseFocus()");
				txtAcc.Attributes.Add("onkeyup",this.ClientID + "_textChange()");
				txtPass.Attributes.Add("onkeyup",this.ClientID + "_passChange()");

				// Accounts and passwords are paired by position, so both arrays must have the same
				// length.
				if (Accounts.Length != Passwords.Length)
					throw new Exception("An error occurred while loading web accounts: some accounts or passwords don`t have a pair.");

				// These session copies are the defaults that GetAccountsAndPasswords falls back on
				// after a postback.
				Session["Passwords"] = Passwords;
				Session["Accounts"] = Accounts;

				hPassId.Value = "";
				hPassLen.Value = "";
			
				// Original ids run from 0 to n-1, so the count is the next unused id.
				hLastId.Value = Accounts.Length.ToString();

				txtPass.Value = "";
				txtAcc.Value = "<Insert text to add value>";

				btnU.Disabled = true;
				btnD.Disabled = true;
			}

            Log.writeOk(opid, LogLevel.DEBUG, "End 'AccountsListControl' Page loading.");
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.AccountsListControl_PreRender);
		}
		#endregion

		public string[] Accounts
		{
			get
			{
				return _accounts;
			}
			
			// Packing example: ["ab","cde"] gives hAcc "abcde", hAccLen "2;3" and hAccId "0;1".
			// The setter overwrites the hidden fields, so setting Accounts on a postback replaces
			// whatever values were posted.
			set
			{
				_accounts = value;
				
				hAcc.Value = string.Empty;
				hAccId.Value = string.Empty;
				hAccLen.Value = string.Empty;

				for (int i = 0; i < value.Length ;i++)
				{
					if (hAcc.Value != string.Empty)
					{
						hAccId.Value = hAccId.Value + ";";
						hAccLen.Value = hAccLen.Value + ";";
					}
					hAcc.Value = hAcc.Value + value[i];
					hAccLen.Value = hAccLen.Value + value[i].Length;
					hAccId.Value = hAccId.Value + i.ToString();			
				}
			}
		}

		public string[] Passwords
		{
			get
			{
				return _passwords;
			}
			
			set
			{
				_passwords = value;
			}
		}

		private void AccountsListControl_PreRender(object sender, System.EventArgs e)
		{
            int opid;
            Log.writeStart(out opid, LogLevel.DEBUG, "Start 'AccountsListControl' Page prerender...");

			// The list box is rebuilt on each request from the current Accounts value, not from
			// the posted hidden fields.
			if (Accounts != null)
			{
				ListBoxAccounts.Items.Clear();
				foreach(string txt in Accounts)
				{
					ListBoxAccounts.Items.Add(txt);    
				}
			}

            Log.writeOk(opid, LogLevel.DEBUG, "End Page 'AccountsListControl' prerender");
		}

        /// <summary>
        /// Returns two parallel lists in posted order. The four working lists are rebuilt on each
        /// call and are read by GetThePassword.
        /// </summary>
        public void GetAccountsAndPasswords(out ArrayList AccountsColl, out ArrayList PasswordsColl)
		{
            Log.write(LogLevel.DEBUG, "Method 'GetAccountsAndPasswords'");

			aListAcc = new ArrayList();
			aListPass = new ArrayList();
			aListDefAcc = new ArrayList();
			aListDefPass = new ArrayList();

			int IndexFrom = 0;
			int LenTo = 0;
			// When no accounts were posted, both output lists come back empty and the password
			// fields are never read.
			if(hAcc.Value != string.Empty)
			{
				string[] LenArray = hAccLen.Value.Split(';');
				string[] LenId = hAccId.Value.Split(';');

				for(int i = 0; i < LenArray.Length; i++)
				{
					LenTo = Convert.ToInt32(LenArray[i]);
					// Items are cut out with a running offset: with "abcde" and lengths "2;3", it
					// takes "ab" at 0 and then "cde" at 2.
					string item = hAcc.Value.Substring(IndexFrom,LenTo);
					strItemIdPairs item_id;
					item_id.item = item;
					item_id.id = Convert.ToInt32(LenId[i]);
					aListAcc.Add(item_id);
					IndexFrom = IndexFrom + LenTo;
				}

				IndexFrom = 0;
				LenTo = 0;
				// When hPassId is empty, every password comes from the session copy.
				if(hPassId.Value != string.Empty)
				{
					LenArray = hPassLen.Value.Split(';');
					LenId = hPassId.Value.Split(';');
					for(int i = 0; i < LenArray.Length; i++)
					{
						LenTo = Convert.ToInt32(LenArray[i]);
						string item = hPass.Value.Substring(IndexFrom,LenTo);
						strItemIdPairs item_id;
						item_id.item = item;
						item_id.id = Convert.ToInt32(LenId[i]);
						aListPass.Add(item_id);
						IndexFrom = IndexFrom + LenTo;
					}
				}
			}
			
			string[] Accounts = (string[])Session["Accounts"];
			string[] Passwords = (string[])Session["Passwords"];

			// Session defaults get ids equal to their original index, matching the ids written
			// into hAccId by the setter.
			if (Accounts != null && Passwords != null && Accounts.Length != 0)
				for (int i = 0; i < Accounts.Length; i++)
				{
					strItemIdPairs item_id;
					item_id.id = i;
					item_id.item = Accounts[i];
					aListDefAcc.Add(item_id);
					item_id.item = Passwords[i];
					aListDefPass.Add(item_id);
				}

			AccountsColl = new ArrayList();
			PasswordsColl = new ArrayList();
			// Each account's password is looked up by the account's id, not by its position in the
			// posted list.
			for(int i = 0; i < aListAcc.Count; i++)
			{
				strItemIdPairs itm = (strItemIdPairs)aListAcc[i];
				AccountsColl.Add(itm.item);
				PasswordsColl.Add(GetThePassword(itm.id));
			}
		}
		
		private struct strItemIdPairs
		{
			public string item;
			public int id;
		}
		private ArrayList aListAcc = null;
		private ArrayList aListPass = null;
		private ArrayList aListDefAcc = null;
		private ArrayList aListDefPass = null;

		/// <summary>
		/// Searches the posted passwords first and then the session defaults. The match is removed,
		/// so a repeated id takes the next entry. It throws when neither list holds the id.
		/// </summary>
		private string GetThePassword(int id)
		{
			for (int i = 0; i < aListPass.Count; i++)
			{
				strItemIdPairs itm = (strItemIdPairs)aListPass[i];
				if (itm.id == id)
				{
					aListPass.RemoveAt(i);
					return itm.item;
				}
			}
			for (int i = 0; i < aListDefPass.Count; i++)
			{
				strItemIdPairs itm = (strItemIdPairs)aListDefPass[i];
				if (itm.id == id)
				{
					aListDefPass.RemoveAt(i);
					return itm.item;
				}
			}
			throw new Exception("Internal error: password for some web account not found.");
		}
		
		private bool _isReadOnly = false;
		public bool IsReadOnly
		{
			get
			{
				return _isReadOnly;
			}
			set
			{
				_isReadOnly = value;
			}
		}
	}
}
