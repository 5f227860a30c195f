/*
 * Lists each Site instance found under the first root configuration instance as a table row with a
 * link and three buttons. Page_Load gets the root instances from Cfg and walks the tree from the
 * first one with cls3, which collects instances castable to the Site class into an ArrayList. It
 * then builds one row per collected site, with a link to the configuration explorer and buttons
 * that call parent.navigate for rescanning, fingerprint management and adding an access point. An
 * exception during this shows its message in the error panel instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.UI.Status
{
	public class SiteStatusPage : GenericPage
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Button ButtonAddNewSite;
		protected System.Web.UI.WebControls.Button ButtonBack;
		protected System.Web.UI.WebControls.Table tbl_report;
		protected System.Web.UI.WebControls.Panel pnlException;

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			#region Log
			int logID;
			Log.writeStart(out logID, LogLevel.Debug, "Start Page loading...");
			#endregion

			try
			{
				Instance[] arrOrg = this.Cfg.getRootInstancesEx(this);
				// Only the first root instance is searched; an empty array throws
				// IndexOutOfRangeException, which the catch below turns into the shown message.
				Instance instOrg = arrOrg[0];
				ModelClass clsOrg = this.Model.ModelClasses["Organization"];
				ModelMember memOrgSite = clsOrg.AllMembers["Sites"];

				ArrayList al = new ArrayList();
				// cls3 adds matches to this list and returns it as the instance data, so matches
				// from any depth land in al in the order the traversal visits them.
				this.Cfg.traverse(this, instOrg, new cls3(this.Model.ModelClasses["Site"]), al);

				// There is no IsPostBack check, so the rows are built on every load.
				for (int i = 0; i < al.Count; i++)
				{
					Instance inst = (Instance)al[i];

					// Rows
					TableRow r = new TableRow();
					r.Style.Add("HEIGHT", "2em");

					// zebra
					if (i != (i / 2) * 2) // odd rows
					{
						r.CssClass = "zebra1";
					}
					else // even rows
					{
						r.CssClass = "zebra0";
					}

					int idInst = inst.Id;
					Attributes attrs = this.Cfg.getAttributes(this, inst);
					string name = attrs.DisplayAs;

					// Cols
					TableCell c0 = new TableCell();
					HtmlAnchor aName = new HtmlAnchor();
					aName.Target = "_parent";
					aName.HRef = SiteLayout.CfgExplorer + "?id=" + idInst;
					aName.InnerText = name;
					c0.Controls.Add(aName);
					r.Cells.Add(c0);

					TableCell c1 = new TableCell();
					HtmlInputButton btn1 = new HtmlInputButton();
					btn1.Value = "Rescan Network";
					// Uses the literal UpdateSite.aspx rather than SiteLayout.UpdateSite, unlike
					// the next button, so changing that field does not change this link.
					string u1 = "javascript:parent.navigate('UpdateSite.aspx?id=" + idInst + "&class=Site')";
					btn1.Attributes.Add("onclick", u1);
					btn1.Attributes.Add("class", "button");
					c1.Controls.Add(btn1);
					r.Cells.Add(c1);

					TableCell c2 = new TableCell();
					HtmlInputButton btn2 = new HtmlInputButton();
					btn2.Value = "AP Fingerprints Base Management";
					string u2 = "javascript:parent.navigate('" + SiteLayout.InspectSite + "?id=" + idInst + "&class=Site')";
					btn2.Attributes.Add("onclick", u2);
					btn2.Attributes.Add("class", "button");
					c2.Controls.Add(btn2);
					r.Cells.Add(c2);

					TableCell c3 = new TableCell();
					HtmlInputButton btn3 = new HtmlInputButton();
					btn3.Value = "Add New AP";
					// Placeholder {2} is the member name and {1} the id, so for site 7 this yields
					// InstanceEditForm.aspx?MemberName=AccessPoints@7&BackPage=SiteStatusPage.aspx.
					string u3 = System.String.Format("javascript:parent.navigate('{0}?MemberName={2}@{1}&BackPage=SiteStatusPage.aspx')", SiteLayout.CfgEditInstFull, idInst, "AccessPoints");
					btn3.Attributes.Add("onclick", u3);
					btn3.Attributes.Add("class", "button");
					c3.Controls.Add(btn3);
					r.Cells.Add(c3);

					tbl_report.Rows.Add(r);
				}
			}
			catch (Exception exc)
			{
				// Rows added before the failure stay in the table, only exc.Message reaches the
				// page, and returning skips the closing log entry.
				Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + exc.ToString());
				this.txtException.CssClass = "errorsmsg";
				this.txtException.Text = exc.Message;
				this.pnlException.Visible = true;
				return;
			}
			#region Log
			Log.writeOk(logID, LogLevel.Debug, "End Page loading.");
			#endregion
		}
		#endregion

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
			this.ButtonAddNewSite.Click += new System.EventHandler(this.ButtonAddNewSite_Click);
			this.ButtonBack.Click += new System.EventHandler(this.ButtonBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		#region ButtonBack_Click
		private void ButtonBack_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Debug, "Button 'ButtonBack' was pressed.");
			Response.Redirect("wiFiDefault.aspx");
		}
		#endregion

		#region Button Events
		private void ButtonAddNewSite_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Debug, "Button 'ButtonAddNewSite' was pressed.");
			Response.Redirect("wiFiSorryPage.aspx?isFunc=true");
		}
		#endregion

		#region Nested type: cls3
		/// <summary>
		/// Builder for Cfg.traverse that only collects: enterInstance adds the instance to the
		/// ArrayList passed as data when it casts to the given model class and returns that same
		/// list, while the other three callbacks do nothing.
		/// </summary>
		public class cls3 : ICfgBuilder
		{
			public ModelClass _clsName;
			public cls3(ModelClass sClassName)
			{
				this._clsName = sClassName;
			}
			object ICfgBuilder.enterInstance(ICfgContext ctx, Instance inst, object alist)
			{
				if (inst.castTo(this._clsName))
				{
					((ArrayList)alist).Add(inst);
				}
				return alist;
			}
			void ICfgBuilder.leaveInstance(ICfgContext ctx, Instance inst, object ownerData, object data)
			{
			}
			object ICfgBuilder.enterMember(ICfgContext ctx, Instance inst, ModelMember member, object instData)
			{
				return instData;
			}
			void ICfgBuilder.leaveMember(ICfgContext ctx, Instance inst, ModelMember member, object instData, object memberData)
			{
			}
		}
		#endregion

	}
}
