/*
 * Builds the "model" task body by exporting the context's model as XML text. Any returned result
 * is accepted as successful with no follow-up action.
 */
using System.IO;
using System.Xml;
using System.Text;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.DataReceiver
{
    class ModelTask : AgentTask, IProcessTaskResult
    {
        public ModelTask() : base("model", "", true) {}

        public override string constructBody(object o, Database db)
        {
            CommonTools.Log.writeStart(CommonTools.LogLevel.Report, "Preparing model task");

            StringBuilder sb = new StringBuilder();
            StringWriter stw = new StringWriter(sb);
            // The writer chain ends in sb, whose text is the returned body.
            XmlTextWriter wrt = new XmlTextWriter(stw);

            // If the argument is not an IModelContext, the "as" cast yields null and the export
            // call throws.
            IModelContext ctx = o as IModelContext;
            ctx.Model.export(wrt);

            CommonTools.Log.writeOk(CommonTools.LogLevel.Report, "Preparing model task");

            return sb.ToString();
        }

        public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
        {
            pact = PostAction.pactNone;
            return ActionStatus.successful;
        }
    }
}
