using System;

using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.UI.Cfg
{
	/// <summary>
	/// The delete command of an organizational unit in the configuration tree: deletes the unit
	/// with what it holds and returns to the unit's owner in the tree.
	/// </summary>
	public class DeleteUnit : GenericPage
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;

		private void Page_Load(object sender, System.EventArgs e)
		{
			int id;
			try
			{
				if (Request.Params["id"] == null)
					throw new Exception("Necessary parameter is missing.");
				id = Convert.ToInt32(Request.Params["id"]);

				//	only writers delete, as in CfgExplorer; anyone else goes back to the unit
				if (AccessLevel == GenericPage.AccessLevelWrite && Request.Params["action"] == "deleteCustom")
					id = deleteUnit(this, id);
			}
			catch (Exception exc)
			{
				//	show a error message
				txtException.CssClass = "errorsmsg";
				txtException.Text = exc.Message;
				pnlException.Visible = true;
				return;
			}
			Response.Redirect(SiteLayout.CfgExplorer + "?id=" + id);
		}

		/// <summary>
		/// Removes the unit and what it holds (units, sites and their objects); gives the id of
		/// the unit's owner.
		/// </summary>
		public static int deleteUnit(ICfgContext ctx, int id)
		{
			Instance unit = ctx.Cfg.getInstance(ctx, id);
			ctx.Cfg.removeInstance(ctx, unit);
			return unit.OwnerId;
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
		}
		#endregion
	}
}
