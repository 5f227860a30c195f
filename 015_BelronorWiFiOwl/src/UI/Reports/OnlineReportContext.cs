/*
 * Report context that turns charts and state changes into links for a web page. When the report is
 * being saved, each chart is drawn to a PNG file. Otherwise the chart data goes into the ASP.NET
 * cache under a fresh GUID for a chart-generating page to fetch. Child contexts inherit the page
 * name, so nested categories link back to the same page.
 */
using System;
using System.IO;

using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.RepEngine.Templates;

using Belronor.WiFiOwl.RepEngine.Charting;
using Belronor.WiFiOwl.Utils;
using System.Web;
using System.Web.Caching;

namespace Belronor.WiFiOwl.UI.Reports
{
	internal class OnlineReportContext: RepEngine.ReportContext
	{
		/// <summary>
		/// Base page that state-change links point to.
		/// </summary>
		string m_pageName;

		public OnlineReportContext(IContext ctx, IRTCategory cat, IReportTemplate rt, string pageName) :
			base(ctx,cat,rt)
		{
			m_pageName = pageName;
		}
		
		internal OnlineReportContext(RepEngine.ReportContext outer, IRTCategory cat, 
			IReportTemplate rt, string pageName) : base(outer, cat, rt, true)
		{
			m_pageName = pageName;
		}
		
		protected override string createChartHyperLink(ChartInfo ci)
		{
			if (isSaving()) // Offline output
			{
				string fName;
				// SaveContext supplies both the stream and the file name, and that name becomes
				// the link.
				FileStream stream = SaveContext.newChartFile(this, out fName);
				
				System.Drawing.Bitmap b = ChartGenerator.drawChart(ci);
				b.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				stream.Close();
				
				return fName;
			}

			// Online output
			string key = System.Guid.NewGuid().ToString();
			// There is no absolute expiry; the 10-minute sliding window lets the entry drop once
			// it stops being requested.
			HttpRuntime.Cache.Add(key, ci, null, System.DateTime.MaxValue, 
			                         TimeSpan.FromMinutes(10), CacheItemPriority.Default, null);

			return SiteLayout.RepChartGenerator + "?guid=" + key;
		}

		protected override RepEngine.ReportContext createChildContext(IRTCategory cat, IReportTemplate rt)
		{
			return new OnlineReportContext(this, cat, rt, m_pageName);
		}

		protected override string createChangeStateHyperLink(string key, object val)
		{
			// Get Full url from params
			Url url = new Url(m_pageName);
			ParametersValues.addToUrl(url);

			// Add previous state first
			foreach (string k in State.Keys)
				url["_state/" + k] = State[k];

			// Add category & report template
			url["_rt"] = ReportTemplate.Id;
			if (Category != null) 
				url["_cat"] = Category.Path;

			// And then add the new state
			url["_state/" + key] = val;

			// The new key is written after the copied state, so a key already in State gets the
			// new value instead.
			return String.Format(url.build());
		}

	}
}
