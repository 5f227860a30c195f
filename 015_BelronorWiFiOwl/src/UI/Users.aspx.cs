using System;
using System.Collections;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	/// Summary description for Users.
	/// </summary>
	public class Users : GenericPage
	{
		#region Web components
		protected System.Web.UI.WebControls.ListBox sltUser;
		protected System.Web.UI.WebControls.CheckBox chkChgPassword;
		protected System.Web.UI.WebControls.TextBox txtPassword;
		protected System.Web.UI.WebControls.Panel pnlUsers;
		protected System.Web.UI.WebControls.TextBox txtUserName;
		protected System.Web.UI.WebControls.TextBox txtUserLongName ;
		protected System.Web.UI.WebControls.CheckBox chkAllowChgPassword;
		protected System.Web.UI.WebControls.DropDownList sltUserStatus;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.Button btnReset;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.ValidationSummary vldSummary;
		protected System.Web.UI.WebControls.RequiredFieldValidator vldLoginRequire;
		protected System.Web.UI.WebControls.RangeValidator vldStatus;
		protected System.Web.UI.WebControls.RegularExpressionValidator vldLogin;
		protected System.Web.UI.WebControls.RegularExpressionValidator vldUserLongName;
		protected System.Web.UI.WebControls.TextBox txtConfirmPassword;
		protected System.Web.UI.WebControls.Label lblErrs;
		protected System.Web.UI.WebControls.Label lblPassErr;
		protected System.Web.UI.WebControls.Panel pnlRemoteSpec;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.RegularExpressionValidator vldUserSlt;
		protected System.Web.UI.WebControls.Panel tblEdit;
		protected System.Web.UI.HtmlControls.HtmlAnchor	LinkButtonReports;
		protected System.Web.UI.HtmlControls.HtmlAnchor	LinkButtonReportsResults;
		protected System.Web.UI.WebControls.RadioButtonList sltUserMode;
		#endregion

		#region Page events
		/// <summary>
		/// Runs before the control events of a postback, so it hides the error displays each time
		/// and a failing handler shows them again for that response; only the first request builds
		/// the user list here.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			int id;
			
			CommonTools.Log.writeStart(out id, CommonTools.LogLevel.WebEvent, "Start Page loading...");

			tblEdit.Visible = true;
			lblErrs.Visible = false;

			if(!IsPostBack)
			{
				sltUserMode_SelectedIndexChanged(sender, e);
			}

			vldSummary.Visible = false;
			lblPassErr.Visible = false;

			CommonTools.Log.writeOk(id, CommonTools.LogLevel.WebEvent, "End Page loading.");
		}
		#endregion

		#region component designer generated code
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
			this.sltUserMode.SelectedIndexChanged += new EventHandler(sltUserMode_SelectedIndexChanged);
			this.sltUser.SelectedIndexChanged += new System.EventHandler(this.sltUser_SelectedIndexChanged);
			this.txtConfirmPassword.TextChanged += new EventHandler(txtConfirmPassword_TextChanged);
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Checks the remote password fields: more than 15 characters, or a confirmation that
		/// differs, shows lblPassErr and throws with a message the button handlers display. 15
		/// characters pass and 16 fail; an empty password with an empty confirmation passes.
		/// </summary>
		private void ChkPassword()
		{
			if(txtPassword.Text.Length > 15)
			{
				lblPassErr.Visible = true;
				throw new Exception("Password is too long");
			}
			if(txtPassword.Text != txtConfirmPassword.Text)			
			{
				lblPassErr.Visible = true;
				throw new Exception("Password doesn't match its confirmation");
			}
		}

		/// <summary>
		/// Throws if the login contains any listed character, including tab, space and both
		/// slashes; 'j.doe' passes and 'j doe' throws.
		/// </summary>
		private void CheckWinUserName(string login)
		{
			if(login.IndexOfAny(new char[]{'\a','\t',' ','\\','/','"','[',']',':','|','<','>','+','=',';',',','?','*','@'}) >= 0)
			{
				throw new Exception("Names may not consist entirely of periods and/or spaces, or contain these characters: /\"[]:|<>+=;,?*@");
			}
		}

		/// <summary>
		/// Same kind of check for the domain part before the backslash, with a wider set of banned
		/// characters; '~', '!' or '#' anywhere throws.
		/// </summary>
		private void CheckWinDomain(string domain)
		{
			if(domain.IndexOfAny(new char[]{' ','\a','\t','~','!','@','#','$','^','&','*','(',')','=','+','[',']','{','}','\\','|',';',':','\'','"',',','<','>','/','?' }) >= 0)
			{
				throw new Exception("The computer name contains characters which are not allowed. Characters which are not allowed include: ~!@#$^&*()=+[]{}|;:'\",<>/?'");
			}
		}

		/// <summary>
		/// Shared by add (isAdd true) and update. It validates the input, loads or creates the
		/// user, copies the form into it, saves with Update(Db) and refreshes sltUser. It reports
		/// failures by throwing, and an empty message means the page validators failed.
		/// </summary>
		private void UpdateUser(bool isAdd)
		{
			Authentication.IUserly user;

			Authentication.UserType userMode = sltUserMode.Items[0].Selected ? Authentication.UserType.Remote :  Authentication.UserType.Local;

			if(userMode == Authentication.UserType.Local)
			{
				// Local names are split on the backslash: 'bob' is rewritten in the text box as
				// MachineName\bob, so on host SRV it is stored as 'SRV\bob'; 'CORP\bob' checks
				// both parts, and 'a\b\c' throws.
				string[] arr = txtUserName.Text.Split('\\');
				if(arr.Length == 1)
				{
					CheckWinUserName(arr[0]);
					txtUserName.Text = Environment.MachineName + "\\" + arr[0];
				}
				else if(arr.Length == 2)
				{
					CheckWinDomain(arr[0]);
					CheckWinUserName(arr[1]);
				}
				else
				{
					throw new Exception("User name must have format domain\\username.");
				}
			}
			
			if(userMode == Authentication.UserType.Remote)
			{
				// validate remote
				if(isAdd)
				{
					ChkPassword();
				}
				else
				{
					if(sltUser.SelectedItem == null) return;
					if(chkChgPassword.Checked)
					{
						ChkPassword();
					}
				}
			}

			// The empty message lets the handlers skip lblErrs and the alert while still showing
			// vldSummary.
			if(!Page.IsValid)
			{
				throw new Exception("");
			}

			if(isAdd)
			{
				user = Authentication.UserBase.getUser(txtUserName.Text, userMode, Db);
				if(user.IsExist)
				{
					throw new Exception("User with this name already exists.");
				}
				user = Authentication.UserBase.newUser(userMode);
				if(userMode == Authentication.UserType.Remote)
				{
					((Authentication.RemoteUser)user).Password = txtPassword.Text;
					((Authentication.RemoteUser)user).IsAllowChgPassword = chkAllowChgPassword.Checked;
				}
			}
			else
			{
				// An edit looks the user up by the selected list value, the name it had before;
				// the Name assignment below then replaces it with the text box value.
				user = Authentication.UserBase.getUser(sltUser.SelectedValue, userMode, Db);
				if(!user.IsExist)
				{
					throw new Exception("User doesn't exist.");
				}
				if(userMode == Authentication.UserType.Remote)
				{
					if(chkChgPassword.Checked)
					{
						((Authentication.RemoteUser)user).Password = txtPassword.Text;
					}
					((Authentication.RemoteUser)user).IsAllowChgPassword = chkAllowChgPassword.Checked;
				}
			}

			user.Name = txtUserName.Text;
			user.LongName = txtUserLongName.Text;
			// Status is the dropdown's position cast to UserStatus, so the dropdown entries must
			// stay in the enum's order.
			user.status = (Authentication.UserStatus)sltUserStatus.SelectedIndex;
			
			user.Update(Db);
			
			// After an add, the list is rebuilt from storage and the new user is selected if found
			// by name; after an edit, the selected item is changed in place to the new name and
			// long name.
			if(isAdd)
			{
				ArrayList alUser = Authentication.UserBase.enumUserNames(userMode, Db);
				sltUser.Items.Clear();
				foreach(string UserName in alUser)
				{
					Authentication.IUserly u = Authentication.UserBase.getUser(UserName, userMode, Db);
					System.Web.UI.WebControls.ListItem aUser = 
						new System.Web.UI.WebControls.ListItem(u.LongName, UserName);
					sltUser.Items.Add(aUser);
				}
				// seclection item
				if((sltUser.Items.FindByValue(user.Name))!=null)
				{
					sltUser.Items.FindByValue(user.Name).Selected = true;
				}
			}
			else
			{
				sltUser.SelectedItem.Value = txtUserName.Text;
				sltUser.SelectedItem.Text = txtUserLongName.Text;
			}
		}
		#region Event Handlers
		private void btnUpdate_Click(object sender, EventArgs e)
		{
			CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "Button 'btnUpdate' was pressed.");

			if(AccessLevel != AccessLevelWrite) return;

			try
			{
				UpdateUser(false);

				chkChgPassword.Checked = false;
			}
			catch(Exception ex)
			{
				CommonTools.Log.writeFailed(CommonTools.LogLevel.WebError, "Page failed with the exception : " + ex.ToString());
				if(ex.Message != "")
				{
					lblErrs.Text = ex.Message;
					lblErrs.Visible = true;
					alertUser(ex.Message);
				}
				vldSummary.Visible = true;
			}
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "Button 'btnAdd' was pressed.");

			if(AccessLevel != AccessLevelWrite) return;

			try
			{
				UpdateUser(true);
				// Loads the newly selected user into the form and enables its buttons; if the new
				// name was not found in the list, nothing is selected and the form is only
				// cleared.
				sltUser_SelectedIndexChanged(sltUser, e);
			}
			catch(Exception ex)
			{
				CommonTools.Log.writeFailed(CommonTools.LogLevel.WebError, "Page failed with the exception : " + ex.ToString());
				if(ex.Message != "")
				{
					lblErrs.Text = ex.Message;
					lblErrs.Visible = true;
					alertUser(ex.Message);
				}
				vldSummary.Visible = true;
			}
		}

		private void sltUserMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "'sltUserMode_SelectedIndexChanged' event was occurred.");

			// The first radio item means remote: only then are the login and selection validators
			// enabled and shown, the remote-only panel made visible, and the page identifier set
			// to its remote value.
			UI.CommonCtrls.pageIdentify ctrlPageID = (UI.CommonCtrls.pageIdentify)Page.FindControl("Pageidentify1");
			vldLogin.Enabled = sltUserMode.Items[0].Selected;
			vldUserSlt.Enabled = sltUserMode.Items[0].Selected;
			vldLogin.Visible = sltUserMode.Items[0].Selected;
			vldUserSlt.Visible = sltUserMode.Items[0].Selected;
			
			ctrlPageID.PageID = sltUserMode.Items[0].Selected ? "P_10_2" : "P_10_3";

			Authentication.UserType user_mode = sltUserMode.Items[0].Selected ? Authentication.UserType.Remote :  Authentication.UserType.Local;
			try
			{
				// Each name is fetched again to get its long name; the list shows the long name
				// and keeps the login as the value that the other handlers pass to UserBase. On
				// failure the edit panel is hidden and the form reset below is skipped.
				ArrayList alUser = Authentication.UserBase.enumUserNames(user_mode, Db);
				sltUser.Items.Clear();
				foreach(string UserName in alUser)
				{
					Authentication.IUserly u = Authentication.UserBase.getUser(UserName, user_mode, Db);
					System.Web.UI.WebControls.ListItem aUser = 
						new System.Web.UI.WebControls.ListItem(u.LongName, UserName);
					sltUser.Items.Add(aUser);
				}
			}
			catch(Exception ex)
			{
				CommonTools.Log.writeFailed(CommonTools.LogLevel.WebError, "Page failed with the exception : " + ex.ToString());
				tblEdit.Visible = false;
				lblErrs.Text = ex.Message;
				lblErrs.Visible = true;
				return;
			}

			pnlRemoteSpec.Visible = sltUserMode.Items[0].Selected;

			txtUserName.Text = "";
			txtUserLongName.Text = "";
			chkAllowChgPassword.Checked = false;
			// Clears the form to a blank user with status at index 2, the same default that
			// sltUser_SelectedIndexChanged uses.
			sltUserStatus.SelectedIndex = 2;

			if(AccessLevel != AccessLevelWrite)
			{
				btnAdd.Enabled = false;
				sltUserStatus.Enabled = false;
				txtUserName.Enabled = false;
				txtUserLongName.Enabled = false;
				pnlRemoteSpec.Visible = false;
			}
			
			// Update, delete and reset stay disabled until a user is selected.
			btnUpdate.Enabled = false;
			btnDelete.Enabled = false;
			btnReset.Enabled = false;
		}

		private void sltUser_SelectedIndexChanged(object sender, EventArgs e)
		{
			CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "'sltUser_SelectedIndexChanged' event was occurred.");

			// Clears the form first, so an invalid or empty selection leaves no earlier user's
			// data behind.
			txtUserName.Text = "";
			txtUserLongName.Text = "";
			chkAllowChgPassword.Checked = false;
			sltUserStatus.SelectedIndex = 2;

			if(!vldUserSlt.IsValid) return;

			if(sltUser.SelectedItem == null) return;

			Authentication.UserType user_mode = sltUserMode.Items[0].Selected ? Authentication.UserType.Remote :  Authentication.UserType.Local;

			Authentication.IUserly u;
			bool buttonFlag = false;
			try
			{
				u = Authentication.UserBase.getUser(sltUser.SelectedValue, user_mode, Db);
				if(!u.IsExist)
				{
					throw new Exception("User doesn't exist.");
				}
				
				txtUserName.Text = u.Name;
				txtUserLongName.Text = u.LongName;
				sltUserStatus.SelectedIndex = (int)u.status;
				if(user_mode == Authentication.UserType.Remote)
				{
					chkAllowChgPassword.Checked = ((Authentication.RemoteUser)u).IsAllowChgPassword;
				}
				buttonFlag = true;
			}
			catch(Exception ex)
			{
				// On a load failure, the mode handler rebuilds the list and clears the form, and
				// the buttons end up disabled.
				CommonTools.Log.writeFailed(CommonTools.LogLevel.WebError, "Page failed with the exception : " + ex.ToString());
				if(ex.Message != "")
				{
					lblErrs.Text = ex.Message;
					lblErrs.Visible = true;
					alertUser(ex.Message);
				}
				vldSummary.Visible = true;
				sltUserMode_SelectedIndexChanged(sender, e);
				buttonFlag = false;
			}

			if(AccessLevel != AccessLevelWrite)
			{
				btnAdd.Enabled = false;
				sltUserStatus.Enabled = false;
				txtUserName.Enabled = false;
				txtUserLongName.Enabled = false;
				pnlRemoteSpec.Visible = false;
				buttonFlag = false;
			}
			
			btnUpdate.Enabled = buttonFlag;
			btnDelete.Enabled = buttonFlag;
			btnReset.Enabled = buttonFlag;
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "Button 'btnDelete' was pressed.");

			if(AccessLevel != AccessLevelWrite) return;

			if(sltUser.SelectedItem == null) return;

			if(vldUserSlt.IsValid)
			{
				Authentication.UserType user_mode = sltUserMode.Items[0].Selected ? Authentication.UserType.Remote :  Authentication.UserType.Local;
				try
				{
					// Deletes by the selected login, then reuses the mode handler to reload the
					// list and clear the form.
					Authentication.UserBase.DeleteUser(sltUser.SelectedValue, user_mode, Db);

					sltUserMode_SelectedIndexChanged(sender, e);
				}
				catch(Exception ex)
				{
					CommonTools.Log.writeFailed(CommonTools.LogLevel.WebError, "Page failed with the exception : " + ex.ToString());
					lblErrs.Text = ex.Message;
					if(ex.Message != "")
					{
						lblErrs.Text = ex.Message;
						lblErrs.Visible = true;
						alertUser(ex.Message);
					}
					vldSummary.Visible = true;
				}
			}
			else
			{
				vldSummary.Visible = true;
			}
		}

		/// <summary>
		/// Throws away unsaved edits by loading the selected user's stored values into the form
		/// again.
		/// </summary>
		private void btnReset_Click(object sender, EventArgs e)
		{
			CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "Button 'btnReset' was pressed.");

			if(AccessLevel != AccessLevelWrite) return;

			if(sltUser.SelectedItem == null) return;

			// restore control values
			sltUser_SelectedIndexChanged(sender, e);
		}

		private void txtConfirmPassword_TextChanged(object sender, EventArgs e)
		{
		}
		#endregion Event Handlers
	}
}
