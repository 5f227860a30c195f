/*
 * Defines the fingerprints agent task, whose body is the enabled fingerprints exported as list
 * text and whose result needs no processing.
 */
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.DataReceiver
{
	internal class FingerprintsTask : AgentTask, IProcessTaskResult
	{
		public FingerprintsTask() :
			base ("fingerprints", "", true)
		{
		}

		#region IProcessTaskResult Members

		public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
		{
			pact = PostAction.pactNone;
			return ActionStatus.successful;
		}

		#endregion

		public override string constructBody(object o, Database db)
		{
			// o must implement IModelContext; the temporary Configuration is disposed once the
			// export returns.
			using (Config.Configuration cfg = new Config.Configuration())
			{
				FullContext ctx = new FullContext((o as IModelContext).Model, db, cfg, null, null);
				return FingerprintsHelper.export(ctx);
			}
		}
	}
}
