/*
 * Renders one status block chosen by the "item" query parameter (user, monitoring, wifinet,
 * background or schedule) as HTML in spanResult, with counts and links to the matching management
 * pages. Counts are cached in Session; a "...FromStorage" session flag lets the next load reuse
 * the cached numbers once, after which the flag is cleared and the following load recounts. Every
 * failure is logged as critical and rethrown, and a missing or unknown item also throws. The
 * nested clsSt builder gathers instances of one model class while Cfg.traverse walks the
 * configuration tree, and the logoff link rendered in the user block posts back to
 * aLogoffPage_Click.
 */
namespace Belronor.WiFiOwl.UI.Status
{
	using System;
	using System.Collections;
	using System.Web.UI.HtmlControls;
	using Belronor.WiFiOwl.UI;
	using Belronor.WiFiOwl.UI.Authentication;
	using Belronor.WiFiOwl.Rules;
	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.DataReceiver;
	using Belronor.WiFiOwl.ClassesMethods;

	public class StatusSummary : RegularPage
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanResult;
		protected System.Web.UI.WebControls.LinkButton aLogoffPage;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Start page logging
			int nPage;
			int nAction;

			// nPage is the handle that the closing writeOk at the end of the method pairs with
			// this start entry.
			Log.writeStart(out nPage, LogLevel.L3_USER_ACTION, "Start Page loading...");
			try
			{
				//check up query parameters				
				if (Request.QueryString["item"] == null)
				{
					Exception ex = new Exception("Necessary parameter 'item' is missing.");
					throw ex;
				}

				//action
				switch(Request.QueryString["item"])
				{
					case "user":
						Log.writeStart(out nAction, LogLevel.L3_USER_ACTION, "Start user determinating...");

						// Expects the session to hold an account object; if it is absent, the
						// dereference below throws and the outer catch logs and rethrows.
						IUserly pAcount = (IUserly)Session["Acount"];

						// The __doPostBack call targets the aLogoffPage control, so clicking this
						// link raises aLogoffPage_Click on the server.
						spanResult.InnerHtml = "<span id=\"LabelLogged\" class=\"title2nonBold\">" + 
							"You are logged in as '" + Server.HtmlEncode(pAcount.LongName) + 
							"' (" + pAcount.UType.ToString() + ") with " + pAcount.status.ToString() + 
							" role.</span><div class=\"title2Italic\">Click&nbsp;<a id=\"aLogoffPage\" class=\"title2Italic\" href=\"javascript:__doPostBack('aLogoffPage','')\">here</a>&nbsp;to log off&nbsp;" +
							"or&nbsp;<a href=\"" + SiteLayout.Users + "\"" + 
							"id=\"aSecurManagPage\" class=\"title2Italic\" target=\"_parent\">here</a> to go to the Security Management page.</div>";

						Log.writeOk(nAction, LogLevel.L3_USER_ACTION, "End user determinating.");
						break;

					case "monitoring":
						Log.writeStart(out nAction, LogLevel.L3_USER_ACTION, "Start rules calculating...");

						int nRulesAllCount = 0;
						int nRulesCheckCount = 0;

						// check up that the data is valid

						if(Session["SummaryRulesFromStorage"] != null && Session["nAllRule"] != null && Session["nCheckRule"] != null)
						{
							// get saved values
							nRulesAllCount = (int)Session["nAllRule"];
							nRulesCheckCount = (int)Session["nCheckRule"];
						}
						else
						{
							//load rules
							RulesList m_List = new RulesList();
							m_List.loadWithActions(this);
							//calculate numbers of rules and check rules

							CategoryDefinition pCategory = new CategoryDefinition();

							// Walks every rule of every category: each one adds to the total, and
							// only rules whose "Active" attribute is exactly "1" add to the active
							// count.
							for (int i = 0; i < m_List.m_categories.Count; i++)
							{
								pCategory = (CategoryDefinition)m_List.m_categories[i];
								ArrayList ruleList = pCategory.ruleList;
								for (int j = 0; j < ruleList.Count; j++)
								{
									RuleDefinition pRule = (RuleDefinition)ruleList[j];
									nRulesAllCount++;
									if (pRule.m_attrs["Active"] == "1")
									{
										nRulesCheckCount++;
									}
								}
							}

							Session["nAllRule"] = nRulesAllCount;
							Session["nCheckRule"] = nRulesCheckCount;
						}

						Log.writeStart(out nAction, LogLevel.L3_USER_ACTION, "Start agents calculating...");

						//calculate number of agents
						int iAgentId = 0;
						int iAgentsCount = 0;
						// Uses the same SummaryRulesFromStorage flag as the rule counts, so rules
						// and agents are either both read from the cache or both recounted.
						if(Session["SummaryRulesFromStorage"] != null && Session["AgentId"] != null && Session["nAgent"] != null)
						{
							// get saved values
							iAgentId = (int)Session["AgentId"];
							iAgentsCount = (int)Session["nAgent"];
						}
						else
						{
							Instance[] iAgents = Cfg.getClassInstances(this, Model.ModelClasses["Agent"], false);
							foreach(Instance iAgent in iAgents)
							{
								Attributes aAgentAttrs = Cfg.getAttributes(this, iAgent);
								// Agents whose Status is "3" or "8" are left out of the count but
								// are still in iAgents, so the first one may still be used as the
								// link target.
								if(aAgentAttrs.getValue("Status") != "3" && aAgentAttrs.getValue("Status") != "8")
									iAgentsCount += 1;
							}
							// get one for link
							if (iAgents.Length > 0)
								iAgentId = iAgents[0].Id;
							Session["AgentId"] = iAgentId;
							Session["nAgent"] = iAgentsCount;
						}

						// The flag is cleared only after both rule and agent counts have been
						// taken, so the cache is used by a single load.
						if (Session["SummaryRulesFromStorage"] != null)
						{
							// delete saved values
							Session["SummaryRulesFromStorage"] = null;
						}

						Log.writeOk(nAction, LogLevel.L3_USER_ACTION, "End agents calculating.");

						// The verb and noun follow the total, not the active count; for example 1
						// rule with 0 active gives "There is 0 active rule out of 1.".
						string sRuleSummary = String.Format(
							"There {0} {1} active {2} out of {3}. ",
							(nRulesAllCount == 1 ? "is" : "are"),
							nRulesCheckCount,
							(nRulesAllCount == 1 ? "rule" : "rules"),
							nRulesAllCount);
				
						string sAgentSummary = String.Format(
							"Number of active <a href=\"{0}?id={1}\" class=\"title2Italic\" target=\"_parent\">{2}</a>: {3}."
							, SiteLayout.CfgExplorer
							, iAgentId
							, (iAgentsCount == 1 ? "Agent" : "Agents")
							, iAgentsCount);

						string sMgmtLink = "<div class=\"title2Italic\">Click&nbsp;<a href=\""
							+ SiteLayout.RulesCategories + "\"class=\"title2Italic\" target=\"_parent\">here</a> to go to the Monitoring Management page.</div>";
						
						spanResult.InnerHtml =
							  "<span class=\"title2nonBold\">"
							+ sRuleSummary
							+ sAgentSummary
							+ "</span>"
							+ sMgmtLink;

						Log.writeOk(nAction, LogLevel.L3_USER_ACTION, "End rules calculating.");
						break;

					case "wifinet":
						Log.writeStart(out nAction, LogLevel.L3_USER_ACTION, "Start sites and APs calculating...");

						Instance iRootInstance = Cfg.getRootInstance(this);
						int iAPCount = 0;
						int iSiteCount = 0;
						int iDevCount = 0;
						int iClientCount = 0;
						int nApRogueCount = 0;

						// check up that the data is valid
						if(Session["SummaryApSitesFromStorage"] != null && Session["SiteCount"] != null && Session["ApCount"] != null 
							&& Session["ApMonitoriedCount"] != null && Session["nWiFiClients"] != null && Session["nApRogueCount"] != null)
						{
							iSiteCount = (int)Session["SiteCount"];
							iAPCount = (int)Session["ApCount"];
							iDevCount = (int)Session["ApMonitoriedCount"];
							iClientCount = (int)Session["nWiFiClients"];
							nApRogueCount = (int)Session["nApRogueCount"];

							Session["SummaryApSitesFromStorage"] = null;
						}
						else
						{
							//calculate numbers of 'Sites' and 'Access Points'
							ArrayList siteCollection = new ArrayList();
							ArrayList apCollection = new ArrayList();
							Instance[] iRootInstances = Cfg.getRootInstancesEx(this);
							// Traversal starts from the first root instance only, so Sites and APs
							// under any other root are not counted.
							Instance site = iRootInstances[0];
							Cfg.traverse(this, site, new clsSt(Model.ModelClasses["Site"]), siteCollection);

							try
							{
								//
								// Get monitoring devices - set the flag to false
								//
								setOnlyMonitoredDevices(false);
								Cfg.traverse(this, site, new clsSt(Model.ModelClasses["BasicAccessPoint"]), apCollection);
								
								foreach (Instance iAccessPoint in apCollection)
								{
									Attributes aAttrs = iAccessPoint.getAttributes(this);
									if (aAttrs != null)
									{
										if (aAttrs["MonitoringStatus"].Value == "1")
											iDevCount++;
										
										// A null Ownership falls back to the model's default list
										// value, so APs that never had it set are judged by the
										// default.
										string aOwnership = aAttrs["Ownership"].Value;
										if (aOwnership == null)
											aOwnership = Model.ModelClasses["BasicAccessPoint"].AllMembers["Ownership"].DefaultListValue;
							
										if (aOwnership == "3")
											nApRogueCount++;
									}
								}
							}
							finally
							{
								setOnlyMonitoredDevices(true);
							}

							//calculate number of WiFiClients
							Hashtable hash = new Hashtable();
							hash["id"] = iRootInstance.Id;
							hash["type"] = "countOfAssociatedClients";
							// The total associated-client count for the root instance is taken
							// from ModelMethods.value with this id/type request, and the result is
							// cast to int.
							iClientCount = (int)(new ModelMethods()).value(this, hash);

							iSiteCount = siteCollection.Count;
							iAPCount = apCollection.Count;

							Session["SiteCount"] = siteCollection.Count;
							Session["ApMonitoriedCount"] = iDevCount ;
							Session["nApRogueCount"] = nApRogueCount;
							Session["ApCount"] = apCollection.Count;
							Session["nWiFiClients"] = iClientCount;

						}
						
						// Formatted twice: first the style wrapper is filled with "{1} {4}", then
						// the full string; for example 0 monitored of 5 APs with 2 rogue renders a
						// red "0 Access Points monitored" and a link "5 available (2 are potential
						// rogue APs)".
						string sDevCountStyleFormat = "{0}";
						if (iDevCount == 0 && iAPCount > 0)
							sDevCountStyleFormat = "<b class=\"title2Italic\" style=\"COLOR:red\">{0}</b>";
						string sDevCountFormat = String.Format(sDevCountStyleFormat, "{1} {4}");

						// The plural "Access Point(s)" in {4} follows the total AP count even
						// though it is printed next to the monitored count.
						string sDevicesSummary = String.Format(sDevCountFormat + " monitored, <a href=\"{0}\" class=\"title2Italic\" target=\"_parent\">{2} available{3}</a>"
							, SiteLayout.APsStatus
							, iDevCount
							, iAPCount
							, (nApRogueCount == 0 ? "" : string.Format(" (<b class=\"title2Italic\" style=\"COLOR:red\">{0} {1} potential rogue AP{2}</b>)", nApRogueCount, (nApRogueCount == 1 ? "is" : "are"), (nApRogueCount == 1 ? "" : "s")))
							, (iAPCount == 1 ? "Access Point" : "Access Points")
							);
						
						string sClientsSummary = String.Format("<a href=\"{0}?_s={1}&{2}=ClientsStatus$ClientsStatus\" class=\"title2Italic\" " + 
							"target=\"_parent\">{3} active Wi-Fi {4}</a>"
							, SiteLayout.ClientsStatus
							, iRootInstance.Id
							, "_rt"
							, iClientCount
							, (iClientCount == 1 ? "Client" : "Clients"));

						string sSitesSummary = String.Format("<a href=\"{0}\" class=\"title2Italic\" target=\"_parent\">{1} {2}</a>"
							, SiteLayout.SitesStatus
							, iSiteCount
							, (iSiteCount == 1 ? "Site" : "Sites"));

						string sApLink = "<div class=\"title2Italic\">Click&nbsp;<a href=\"" + SiteLayout.APsStatus +
							"\"class=\"title2Italic\" target=\"_parent\">here</a> to select APs to monitor or <a href=\"" +
							SiteLayout.CfgExplorer +
							"\"class=\"title2Italic\" target=\"_parent\">here</a> to go to the Configuration page.</div>";

						spanResult.InnerHtml =
							  "<span class=\"title2nonBold\">There are "
							+ sDevicesSummary
							+ " and "
							+ sClientsSummary
							+ " on <nobr>" + sSitesSummary  
							+ "</nobr>.</span>"
							+ sApLink;

						Log.writeOk(nAction, LogLevel.L3_USER_ACTION, "End sites and APs calculating.");
						break;

					case "background":
						Log.writeStart(out nAction, LogLevel.L3_USER_ACTION, "Start running tasks calculating...");

						int nNumRunningTasks = 0;
						// check up that the data is valid
						if(Session["SummaryBTasksFromStorage"] != null && Session["nBTasks"] != null)
						{
							nNumRunningTasks = (int)(Session["nBTasks"]);
							Session["SummaryBTasksFromStorage"] = null;
						}
						else
						{
							DateTime mindate = new DateTime(1900, 1, 1);
							// Lists actions in Running status from a fixed early minimum date up
							// to DateTime.MaxValue, so only the status limits the result.
							ArrayList BTasks = this.BTasks.enumActions(null, mindate, DateTime.MaxValue, ActionStatus.Running);
							nNumRunningTasks = BTasks.Count;
							Session["nBTasks"] = BTasks.Count;
						}

						string sRTasksSummary = "There {0} {1} {2} running.";
						string sRTasksMgmtLink = "<div class=\"title2Italic\">Click&nbsp;<a href=\""
							+ SiteLayout.AllBTasksForDay + "\"class=\"title2Italic\" target=\"_parent\">here</a> to go to the Activity Log page.</div>";

						// The count turns into a link to the running-tasks page only when it is
						// non-zero; zero is shown as plain text.
						if (nNumRunningTasks != 0)
						{
							sRTasksSummary = "There {0} <a href=\""
								+ SiteLayout.RunningBTasks + "\" class=\"title2Italic\" target=\"_parent\">{1} {2} running.</a>";
						}
						string sRTasks = String.Format(
							sRTasksSummary
							, (nNumRunningTasks == 1 ? "is" : "are")
							, nNumRunningTasks
							, (nNumRunningTasks == 1 ? "task" : "tasks"));
						spanResult.InnerHtml =
							  "<span id=\"spanBTasksCount\" class=\"title2nonBold\">"
							+ sRTasks 
							+ "</span>"
							+ sRTasksMgmtLink;

						Log.writeOk(nAction, LogLevel.L3_USER_ACTION, "End running tasks calculating.");
						break;

						case "schedule":
						Log.writeStart(out nAction, LogLevel.L3_USER_ACTION, "Start scheduled tasks calculating...");
						
						int nTaskCount = 0;
						// check up that the data is valid
						if(Session["SummaryScheduleFromStorage"] != null && Session["nTaskCount"] != null)
						{
							nTaskCount = (int)Session["nTaskCount"];
							Session["SummaryScheduleFromStorage"] = null;
						}
						else
						{
							try
							{
								Belronor.WiFiOwl.ScheduledTasks.ScheduledTaskCollection iTasks = new Belronor.WiFiOwl.ScheduledTasks.ScheduledTaskCollection();
								nTaskCount = iTasks.Count;
								Session["nTaskCount"] = nTaskCount;
							}
							catch(Exception ex)
							{
								Log.writeFailed(LogLevel.L1_CRITICAL, "Page has raised the exception : " + ex.ToString());
								Session["nTaskCount"] = null;
								throw ex;
							}
						}

						string sScheduleSummary = String.Format("There {0} {1} {2} assigned."
							, (nTaskCount == 1 ? "is" : "are")
							, nTaskCount
							, (nTaskCount == 1 ? "task" : "tasks"));
						string sScheduleMgmtLink = "<div class=\"title2Italic\">Click&nbsp;<a href=\""
							+ SiteLayout.SchTasksExplorer + "\"class=\"title2Italic\" target=\"_parent\">here</a> to go to the Scheduled Tasks page.</div>";
						
						spanResult.InnerHtml = 
							"<span class=\"title2nonBold\">" 
							+ sScheduleSummary 
							+ "</span>" 
							+ sScheduleMgmtLink;

						Log.writeOk(nAction, LogLevel.L3_USER_ACTION, "End scheduled tasks calculating.");

						break;
					// Any value outside the five handled names is rejected with an exception that
					// the outer catch logs and rethrows.
					default:
						Exception ex2 = new Exception("Incorrect parameter 'item'");
						throw ex2;
				};
			}
			catch(Exception ex)
			{
				Log.writeFailed(LogLevel.L1_CRITICAL, "Page failed with the exception : " + ex.ToString());
				throw ex;
			}
			// End page logging
			Log.writeOk(nPage, LogLevel.L3_USER_ACTION, "End Page loading.");
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			IsAutoDisconnect = true;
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
			this.aLogoffPage.Click += new System.EventHandler(this.aLogoffPage_Click);

		}
		#endregion

		/// <summary>
		/// Drops the session account, blanks the isLocalDomain cookie and writes a script that
		/// reloads the top-level window; Response.End stops the rest of the page from rendering
		/// after that script.
		/// </summary>
		private void aLogoffPage_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.L3_USER_ACTION, "'aLogoffPage_Click' event occurred.");
			
			// logoff here
			Session["Acount"] = null;
			Response.Cookies["isLocalDomain"].Value = "";
			Response.Write("<html><body>" +
				"<script language=\"javascript\">" +
				"window.top.location.href=window.top.location.href" +
				"</script>" + 
				"</body></html>");
			Response.End();
		}

		/// <summary>
		/// Cfg.traverse builder that appends each visited instance which castTo accepts for
		/// _clsName to the ArrayList passed as traversal data.
		/// </summary>
		public class clsSt : ICfgBuilder
		{
			public ModelClass _clsName;

			public clsSt(ModelClass sClassName)
			{
				this._clsName = sClassName;
			}

			#region ICfgBuilder Members

			/// <summary>
			/// Returning the same list makes it the data for child instances, so matches from the
			/// whole subtree collect in one list.
			/// </summary>
			public object enterInstance(ICfgContext ctx, Instance inst, Object alist)
			{
				if (inst.castTo(this._clsName))
					((ArrayList)alist).Add(inst);
				return alist;
			}
			public void leaveInstance(ICfgContext ctx, Instance inst, Object ownerData, Object data)
			{
			}
	
			/// <summary>
			/// Passes the instance's data through unchanged, so members add nothing and the shared
			/// list reaches nested instances.
			/// </summary>
			public object enterMember(ICfgContext ctx, Instance inst, ModelMember member, Object instData)
			{
				return instData;
			}
			public void leaveMember(ICfgContext ctx, Instance inst, ModelMember member, Object instData, Object memberData)
			{
			}

			#endregion
		}
	}
}
