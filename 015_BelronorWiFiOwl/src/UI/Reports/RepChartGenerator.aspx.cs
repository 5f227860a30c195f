namespace Belronor.WiFiOwl.UI.Reports
{
	using System;
	using System.Threading;
	using System.Drawing;
	using System.Drawing.Text;
	using System.Drawing.Drawing2D;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using System.Globalization;
	using System.ComponentModel;

	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.UI.CommonCtrls;
	using Belronor.WiFiOwl.Rules;
	using Belronor.WiFiOwl.Utils;
	using Belronor.WiFiOwl.RepEngine;
	using Belronor.WiFiOwl.RepEngine.Templates;
	using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
	using Belronor.WiFiOwl.RepEngine.Charting;

	/// <summary>
	/// Summary description for RepChartGenerator.
	/// </summary>
	public class RepChartGenerator : System.Web.UI.Page
	{
		#region - Web controls -
		#endregion
		#region Web Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Events ----
		private void Page_Load(object sender, System.EventArgs e)
		{
			int traceID;
			Log.writeStart(out traceID, LogLevel.Info, "Start Page loading...");

			string guid = this.Request.QueryString["guid"];
			// The chart description is expected in the cache under the guid. If the entry is
			// missing or has expired, the response ends with no image.
			ChartInfo info = this.Page.Cache[guid] as ChartInfo;
			if(info == null)
				return;

			System.Globalization.CultureInfo savedCultureInfo = Thread.CurrentThread.CurrentCulture;
			// Charts are drawn using the installed UI culture for number and date formatting. The
			// request thread's culture is restored in finally, even if drawing throws.
			Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InstalledUICulture;

			try
			{
				Bitmap bitMap = ChartGenerator.drawChart(info);
				this.Response.ContentType = "image/png";
				WriteBitmapToStream(bitMap, Response.OutputStream);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = savedCultureInfo;
			}
			Log.writeOk(traceID, LogLevel.Info, "End Page loading.");
		}

		private void WriteBitmapToStream(Bitmap bitMap, System.IO.Stream stream)
		{
			// The PNG encoder needs a seekable stream and Response.OutputStream is not one, so the
			// image is encoded into memory first.
			System.IO.MemoryStream memStrm = new System.IO.MemoryStream();
			bitMap.Save(memStrm, System.Drawing.Imaging.ImageFormat.Png);
			memStrm.WriteTo(stream);
			bitMap.Dispose();
			memStrm.Close();
		}
		#endregion
	}
}
