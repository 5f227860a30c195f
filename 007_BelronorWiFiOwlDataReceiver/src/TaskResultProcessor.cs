/*
 * Runs a task-result handler inside a COM+ transaction. It opens a Database and a Configuration,
 * wraps them with the caller's context, background tasks and log action in a FullContext, and
 * passes that to the handler.
 */
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;
using System.Xml;
using System.EnterpriseServices;

namespace Belronor.WiFiOwl.DataReceiver
{
    [
        EventTrackingEnabled(true),
        JustInTimeActivation(true),
        Transaction(TransactionOption.Required, Timeout = 0)
    ]
    public class TaskResultProcessor:ServicedComponentEx
    {
        /// <summary>
        /// With AutoComplete, a normal return votes to commit, and an exception votes to abort.
        /// </summary>
        [AutoComplete]
        public ActionStatus execute(IModelContext ctx, BackgroundTasks btasks, LogAction action, IProcessTaskResult processor, XmlNode result, out PostAction pact)
        {
            using (Database db = new Database())
            using (Belronor.WiFiOwl.Config.Configuration conf = new Belronor.WiFiOwl.Config.Configuration())
            {
                pact = PostAction.pactNone;

                FullContext fctx = new FullContext(ctx, db, conf, btasks, action);

                // The db and conf objects are disposed once this call returns, so the handler must
                // not keep fctx afterwards.
                return processor.processResult(fctx, result, out pact);
            }
        }
    }
}
