/*
 * Report function returning the id of the first configured "Agent" instance. It is private static
 * and takes the context first so that FunctionInvoker can find it, and it throws
 * IndexOutOfRangeException when no instance exists.
 */
using System.Drawing.Imaging;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;
namespace Belronor.WiFiOwl.RepEngine.Functions {
	//------------------------------------------------------------------------------
	public class Agent {
		//------------------------------------------------------------------------------
		private static int getAgentId(ICfgContext ctx) {
			ModelClass agentClass = ctx.Model.ModelClasses["Agent"];
			Instance[] all = ctx.Cfg.getClassInstances(ctx, agentClass, false);
			return all[0].Id;
		}
	}
}
