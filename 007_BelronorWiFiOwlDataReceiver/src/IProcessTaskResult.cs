/*
 * Contract for handling a task's returned XML, yielding a status and a follow-up action.
 */
using System.Xml;

namespace Belronor.WiFiOwl.DataReceiver
{
    public interface IProcessTaskResult
    {
        ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact);
    }
}
