/*
 * Report function returning the number of rows visible through a DataView, meaning the rows left
 * after its row and state filters. It is private static with a leading context so that
 * FunctionInvoker can call it.
 */
using System.Data;
using System.Drawing.Imaging;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine.Dataset;
namespace Belronor.WiFiOwl.RepEngine.Functions {
	//------------------------------------------------------------------------------
	internal class DataTable {
		//------------------------------------------------------------------------------
		private static int getRowsCount(ICfgContext ctx, DataView view) {
			return view.Count;
		}
	}
}
