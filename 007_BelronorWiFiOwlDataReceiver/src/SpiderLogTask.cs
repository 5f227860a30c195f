/*
 * Saves a spider log returned by an agent as a text file under the logs path. The file goes in a
 * folder named after the agent instance's GUID, and the task reports success.
 */
using System;
using System.IO;
using System.Xml;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.DataReceiver
{
    public class SpiderLogTask: AgentTask, IProcessTaskResult
    {
 

        public SpiderLogTask() : base("spiderLog", "", false) {}

        public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
        {
            pact = PostAction.pactNone;

            string path = TraceEx.LogsPath + "spider/";
            // CreateDirectory does nothing when the folder already exists, so repeated runs reuse
            // it.
            Directory.CreateDirectory(path);

            Instance ai = ctx.Cfg.getInstance(ctx, this.AgentialId);
            path = path + ai.Guid.ToString() + "/";
            Directory.CreateDirectory(path);

            XmlNode logNode = node.SelectSingleNode("spiderLog");
            
            // Invariant culture makes "from" and "to" parse the same way whatever the server
            // locale is.
            DateTime dtFrom = Convert.ToDateTime(logNode.Attributes["from"].Value,
                System.Globalization.CultureInfo.InvariantCulture);
            DateTime dtTo = Convert.ToDateTime(logNode.Attributes["to"].Value,
                System.Globalization.CultureInfo.InvariantCulture);

            // The name joins both times as year-month-day-hour-minute-second with an underscore; a
            // second log for the same range overwrites the file, because CreateText truncates.
            string filename = dtFrom.ToString("yyyy-MM-dd-HH-mm-ss") + "_" + 
                dtTo.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt";

            StreamWriter wr = File.CreateText(path + filename);
            wr.Write(logNode.InnerText);
            wr.Close();

            return ActionStatus.successful;
        }

    }
}
