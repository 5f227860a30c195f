/*
 * Layout item that writes a fixed HTML fragment, taken from its template node, straight to the
 * output. It adds nothing to CSV output.
 */
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Templates;
namespace Belronor.WiFiOwl.RepEngine.Layout {
	//------------------------------------------------------------------------------
	internal class HtmlItem : LayoutItem {
		//------------------------------------------------------------------------------
		private string m_html;

		//------------------------------------------------------------------------------
		public HtmlItem(XmlNode node) {
			// InnerText joins the text of all descendants, so child elements lose their tags. The
			// markup must be stored as escaped text or CDATA.
			m_html = node.InnerText;			
		}
		
		//------------------------------------------------------------------------------
		public override void render(RenderContext ctx) {
			// The text is written unencoded, so it appears in the output exactly as it is.
			ctx.Writer.Write(m_html);
		}
		public override void render_csv(RenderContext ctx) {	
		}
	}
}
