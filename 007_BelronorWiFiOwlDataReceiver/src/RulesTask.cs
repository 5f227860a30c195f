/*
 * Builds the "rules" task body by having a RulesImplementation export the model context's rules as
 * XML text. The result handler only reports success with no follow-up.
 */
using System.IO;
using System.Xml;
using System.Text;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Rules;

namespace Belronor.WiFiOwl.DataReceiver
{
    class RulesTask : AgentTask, IProcessTaskResult
    {

        public RulesTask() : base("rules", "", true) {}

        public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
        {
            pact = PostAction.pactNone;
            return ActionStatus.successful;
        }

        public override string constructBody(object o, Database db)
        {
            CommonTools.Log.writeStart(CommonTools.LogLevel.Report, "Preparing rules task");

            // Declared outside the try so that finally can dispose it even when export throws; it
            // stays null if the constructor throws, which is why finally checks for null.
            RulesImplementation transportImp = null;
            try
            {
                transportImp = new RulesImplementation();

                StringBuilder sb = new StringBuilder();
                StringWriter stw = new StringWriter(sb);
                XmlTextWriter wrt = new XmlTextWriter(stw);

                // An argument that is not an IModelContext is passed on as null.
                transportImp.export(o as IModelContext, wrt);
                CommonTools.Log.writeOk(CommonTools.LogLevel.Report, "Preparing rules task");

                return sb.ToString();
            }
            finally 
            {
                if (transportImp != null)
                    transportImp.Dispose();
            }
        }
    }
}
