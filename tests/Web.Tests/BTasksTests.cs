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
            public FailedActions() : base(typeof(BackgroundTasks)) { }
            public override IMessage Invoke(IMessage msg)
            {
                LogAction a = new LogAction(null, "Rescan Network", "", DateTime.Now);
                typeof(LogAction).GetField("m_status", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(a, ActionStatus.failed);
                typeof(LogAction).GetField("m_id", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(a, 1);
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
            page.GetType().GetField("lblTitle", f).SetValue(page, new Label());
            page.GetType().GetProperty("dtFrom", f).SetValue(page, DateTime.Now.AddDays(-1));
            page.GetType().GetProperty("dtTo", f).SetValue(page, DateTime.Now);
            object[] args = { null, false };
            page.GetType().GetMethod("LoadTable", f).Invoke(page, args);
            Assert.Equal("failed", ((DataTable)args[0]).Rows[0]["Status"]);
        }
    }
}
