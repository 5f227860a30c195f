// Stand-in, not product code: TabStrip/Tab and MultiPage/PageView of Microsoft "IE WebControls"
// (Microsoft.Web.UI.WebControls.dll), which no registry serves. Own small version: the strip renders
// its tabs, a click posts back and selects the tab, and the MultiPage named by TargetID then renders
// only the PageView of that index. <iewc:Tab> and <iewc:PageView> parse without runat="server".
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Web.UI.WebControls
{
	/// <summary>Lets the markup give Tab and PageView children without runat="server".</summary>
	public class TabPageChildBuilder : ControlBuilder
	{
		public override Type GetChildControlType(string tagName, IDictionary attribs)
		{
			switch (tagName.Substring(tagName.IndexOf(':') + 1).ToLowerInvariant())
			{
				case "tab": return typeof(Tab);
				case "pageview": return typeof(PageView);
			}
			return base.GetChildControlType(tagName, attribs);
		}
	}

	public class Tab : Control
	{
		public string Text { get; set; }
	}

	public class PageView : Control
	{
	}

	[ParseChildren(false), PersistChildren(true), ControlBuilder(typeof(TabPageChildBuilder))]
	public class TabStrip : WebControl, IPostBackEventHandler
	{
		public TabStrip() : base(HtmlTextWriterTag.Div) { }

		public int SelectedIndex { get { return ViewState["SelectedIndex"] is int i ? i : 0; } set { ViewState["SelectedIndex"] = value; } }
		/// <summary>ID of the MultiPage whose page follows the selected tab.</summary>
		public string TargetID { get { return (string)ViewState["TargetID"]; } set { ViewState["TargetID"] = value; } }

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			SelectedIndex = int.Parse(eventArgument);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			MultiPage target = string.IsNullOrEmpty(TargetID) ? null : NamingContainer.FindControl(TargetID) as MultiPage;
			if (target != null)
				target.SelectedIndex = SelectedIndex;
		}

		protected override void RenderContents(HtmlTextWriter w)
		{
			int i = 0;
			foreach (Control c in Controls)
			{
				Tab tab = c as Tab;
				if (tab == null)
					continue;
				if (i > 0)
					w.Write(" | ");
				if (i == SelectedIndex)
				{
					w.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "bold");
					w.RenderBeginTag(HtmlTextWriterTag.Span);
				}
				else
				{
					w.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString()));
					w.RenderBeginTag(HtmlTextWriterTag.A);
				}
				w.WriteEncodedText(tab.Text ?? string.Empty);
				w.RenderEndTag();
				i++;
			}
		}
	}

	[ParseChildren(false), PersistChildren(true), ControlBuilder(typeof(TabPageChildBuilder))]
	public class MultiPage : WebControl
	{
		public MultiPage() : base(HtmlTextWriterTag.Div) { }

		public int SelectedIndex { get { return ViewState["SelectedIndex"] is int i ? i : 0; } set { ViewState["SelectedIndex"] = value; } }

		protected override void RenderContents(HtmlTextWriter w)
		{
			int i = 0;
			foreach (Control c in Controls)
				if (c is PageView && i++ == SelectedIndex)
					c.RenderControl(w);
		}
	}
}
