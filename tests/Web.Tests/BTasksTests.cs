/*
 * Drives two Web UI pages without a web server. A transparent proxy of BackgroundTasks goes into
 * GenericPage's private m_btasks field, and reflection sets the other private members the page
 * code reads. Every call made on the proxy reaches a RealProxy subclass. FailedActions answers
 * with a one-item list holding a failed LogAction; StoredReport answers getReportForAction with a
 * given report string and anything else with a LogAction. The tests then invoke a private page
 * method and check its output.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Web.UI.WebControls;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.UI;
using Xunit;

namespace Web.Tests
{
    public class BTasksTests
    {
        // The background tasks store answers every enumActions call with one failed action.
        class FailedActions : RealProxy
        {
            /// <summary>
            /// Typed as BackgroundTasks, so its transparent proxy can be stored where the page
            /// expects the tasks store.
            /// </summary>
            public FailedActions() : base(typeof(BackgroundTasks)) { }
            public override IMessage Invoke(IMessage msg)
            {
                LogAction a = new LogAction(null, "Rescan Network", "", DateTime.Now);
                // Status and id are written straight into the private fields m_status and m_id,
                // giving the action a failed status and id 1.
                typeof(LogAction).GetField("m_status", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(a, ActionStatus.failed);
                typeof(LogAction).GetField("m_id", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(a, 1);
                // The list becomes the call's return value, with no out arguments, tied to the
                // incoming call message.
                return new ReturnMessage(new ArrayList { a }, null, 0, null, (IMethodCallMessage)msg);
            }
        }

        // ActionStatus holds several names for one value; the page shows the enum's own name.
        [Fact]
        public void TasksListShowsAFailedActionAsFailed()
        {
            var page = new Belronor.WiFiOwl.UI.BTasks.BTasks();
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(GenericPage).GetField("m_btasks", f).SetValue(page, new FailedActions().GetTransparentProxy());
            // Without its markup the page has no controls, so lblTitle gets a fresh Label.
            page.GetType().GetField("lblTitle", f).SetValue(page, new Label());
            page.GetType().GetProperty("dtFrom", f).SetValue(page, DateTime.Now.AddDays(-1));
            page.GetType().GetProperty("dtTo", f).SetValue(page, DateTime.Now);
            // LoadTable fills in its first parameter. Reflection copies by-reference results back
            // into args, so the table is read from args[0] afterwards.
            object[] args = { null, false };
            page.GetType().GetMethod("LoadTable", f).Invoke(page, args);
            Assert.Equal("failed", ((DataTable)args[0]).Rows[0]["Status"]);
        }

        // The background tasks store holds one discovery action whose stored report is given.
        class StoredReport : RealProxy
        {
            string report;
            public StoredReport(string report) : base(typeof(BackgroundTasks)) { this.report = report; }
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                // Only getReportForAction gets the report text; every other call, whatever its
                // name, gets a new LogAction.
                object ret = call.MethodName == "getReportForAction" ? report : (object)new LogAction(null, "Rescan Network", "", DateTime.Now);
                return new ReturnMessage(ret, null, 0, null, call);
            }
        }

        // The full report of a discovery task: the stored report through the page's embedded stylesheet (a running task's report keeps encrypted items).
        [Fact]
        public void DiscoveryTaskReportShowsTheStoredReport()
        {
            string report = "<report-data report-type='discovery'><log hostsProcessed='102'><event type='4' time='12/14/2026 03:01:18' name='Host 10.0.0.50 did not answer'><description>timeout</description></event></log>"
                + "<parameters><param encrypted='true' name='CommunityString' encrypted-count='2'/><param encrypted='true' name='WebPasswords'><item>x</item><item>y</item><item>z</item></param><param name='Connection'><item>slow</item></param></parameters>"
                + "<discovered><member name='AccessPoints'><instance id='10' class='AccessPoint' old-class='AccessPoint' result-class='AccessPoint'>"
                + "<attribute name='IP'><element>10.0.0.22</element><old-element>10.0.0.12</old-element></attribute></instance></member></discovered>"
                + "<summary site='Main site' start-time='12/14/2026 03:01:00' finish-time='12/14/2026 03:01:18' task-name='Rescan Network' status='successful'/></report-data>";
            var page = new Belronor.WiFiOwl.UI.BTasks.BTaskCustomReport();
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(GenericPage).GetField("m_btasks", f).SetValue(page, new StoredReport(report).GetTransparentProxy());
            // The page's request is a built HttpRequest whose query carries id=7, in place of a
            // live request.
            typeof(System.Web.UI.Page).GetField("_request", f).SetValue(page, new System.Web.HttpRequest("BTaskCustomReport.aspx", "http://localhost/BTaskCustomReport.aspx", "id=7"));
            // The regex drops whitespace on both sides of every < and >. Markup spread over lines,
            // such as a td with its value on its own line, then compares as a single
            // <td>value</td>.
            string html = System.Text.RegularExpressions.Regex.Replace((string)page.GetType().GetMethod("_getHtml", f).Invoke(page, null), "\\s*([<>])\\s*", "$1");
            // An encrypted parameter's shown count comes either from encrypted-count (2) or from
            // its item children (3). The event of type 4 shows as warning, and an attribute's
            // element and old-element sit in adjacent cells.
            foreach (string shown in new[] { "<td>Main site</td>", "<td>successful</td>", "<td>12/14/2026 03:01:18</td>", "2 encrypted value(s)", "3 encrypted value(s)", "<td>slow</td>",
                "Hosts processed: 102", "<td>warning</td>", "<td>Host 10.0.0.50 did not answer</td>", "AccessPoint (changed)", "<td>10.0.0.22</td><td>10.0.0.12</td>" })
                Assert.Contains(shown, html);
        }
    }
}
