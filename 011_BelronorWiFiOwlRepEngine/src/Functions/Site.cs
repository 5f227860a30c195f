/*
 * Report function returning the id of the first configured "Site" instance. It is private static
 * and takes the context first so that FunctionInvoker can find it, and it throws
 * IndexOutOfRangeException when no instance exists.
 */
using System.Drawing.Imaging;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;
namespace Belronor.WiFiOwl.RepEngine.Functions {
	//------------------------------------------------------------------------------
	public class Site {
		//------------------------------------------------------------------------------
		private static int getSiteId(ICfgContext ctx) {
			ModelClass siteClass = ctx.Model.ModelClasses["Site"];
			Instance[] all = ctx.Cfg.getClassInstances(ctx, siteClass, false);
			return all[0].Id;
		}
	}
}
