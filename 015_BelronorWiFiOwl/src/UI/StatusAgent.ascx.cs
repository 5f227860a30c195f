/*
 * Shows the monitoring agent's status as an icon with a tooltip. It takes the first instance of
 * the model class "Agent", asks the agent manager for that instance's status, and maps the status
 * to an image and text. The instance's last activity time is appended to the text. The result is
 * stored in Session as sPic and sTitle and reused once when the one-shot flag AgentFromStorage is
 * set. Without a class or instance, the "Monitoring: none" defaults are shown.
 */
using System;
using System.Web.UI;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Agent;

namespace Belronor.WiFiOwl.UI
{
	public class StatusAgent : GenericPage
	{
		#region Controls
		protected System.Web.UI.HtmlControls.HtmlImage imgAgent;
		#endregion

		#region Page Load handler
		private void Page_Load(object sender, System.EventArgs e)
		{
            int logId;
            Log.writeStart(out logId, LogLevel.Debug, "Start Page loading...");

            string imgName = "images/aMonNone.GIF";
            string tooltip = "Monitoring: none";

            // the default page was stored or not ?
            bool bdefaultPage = false;
            // The flag is cleared on use, so only one load after it is set uses the cached values.
            if (Session["AgentFromStorage"] != null)
            {
                bdefaultPage = true;
                Session["AgentFromStorage"] = null;
            }


            // Both cached values must be present. Otherwise everything is recomputed.
            if (bdefaultPage && Session["sPic"] != null && Session["sTitle"] != null)
            {
                imgName = (string)Session["sPic"];
                tooltip = (string)Session["sTitle"];
            }
            else
            {
                ModelClass modelClass = this.Model.ModelClasses["Agent"];

                // If the class is missing or has no instances, the defaults remain and no click
                // handler is added.
                if (modelClass != null)
                {
                    Instance[] instances = this.Cfg.getClassInstances(this, modelClass, false);
                    if (instances != null)
                    {
                        if (instances.Length > 0)
                        {
                            // Only the first instance is used. Clicking opens the configuration
                            // explorer on it.
                            imgAgent.Attributes.Add("onclick", "javascript:window.top.navigate('" + Belronor.WiFiOwl.UI.SiteLayout.CfgExplorer + "?id=" + instances[0].Id + "')");

                            // Statuses not listed keep the default image and text.
                            switch (Belronor.WiFiOwl.Agent.Manager.getAgentStatus(this, instances[0].Id))
                            {
                                case Belronor.WiFiOwl.Agent.AgentStatus.Monitoring:
                                    imgName = "images/aMon_anim.GIF";
                                    tooltip = "Agent: monitoring";
                                    break;
                                case Belronor.WiFiOwl.Agent.AgentStatus.Delayed:
                                    imgName = "images/aMonQ.GIF";
                                    tooltip = "Agent: delayed";
                                    break;
                                case Belronor.WiFiOwl.Agent.AgentStatus.Stopped:
                                    imgName = "images/aMonNone.GIF";
                                    tooltip = "Agent: stopped";
                                    break;
                                case Belronor.WiFiOwl.Agent.AgentStatus.Paused:
                                    imgName = "images/aMonPause.GIF";
                                    tooltip = "Agent: monitoring paused";
                                    break;
                                case Belronor.WiFiOwl.Agent.AgentStatus.Deploying:
                                    imgName = "images/aMon.GIF";
                                    tooltip = "Agent: deploying";
                                    break;
                            }

                            // The member's title becomes the label on a new tooltip line, for
                            // example "Agent: stopped" followed by "\n<title>: <never>".
                            ModelMember modelMemberLastDate = instances[0].Class.AllMembersEx["LastActivityDateTime"];
                            string title = string.Format("\n{0}: ", modelMemberLastDate.Title);

                            Belronor.WiFiOwl.Config.Attribute lastDateAttr = this.Cfg.getAttributes(this, instances[0])[modelMemberLastDate];
                            string lastDateString = lastDateAttr.Value;
                            // A null or empty value is shown as "<never>".
                            if (lastDateString == null || lastDateString == string.Empty)
                                lastDateString = "<never>";
                            tooltip += title + lastDateString;
                        }
                    }
                }

                // Defaults are cached too, so a cached load repeats whichever result was computed
                // here.
                Session["sPic"] = imgName;
                Session["sTitle"] = tooltip;
            }

            imgAgent.Src = imgName;
            imgAgent.Attributes.Add("title", tooltip);
            Log.writeOk(logId, LogLevel.Debug, "End Page loading.");
        }
        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            IsAutoDisconnect = true;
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
