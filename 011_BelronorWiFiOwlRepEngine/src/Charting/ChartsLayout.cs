/*
 * Acts as the top-level layout for a report's charts. For HTML it opens a div with class div0,
 * builds a RenderContext over the writer and the shared state table, and renders the children
 * through the inherited render before closing the div. CSV output builds the same kind of context
 * without any markup.
 */
using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.Utils;
using System.Web.UI;
using System.IO;
using Belronor.WiFiOwl.RepEngine.Layout;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	internal class ChartsLayout: LayoutItem
	{
	    public ChartsLayout( ParseContext ctx, XmlNode node )
		{
            init( ctx, node );
		} // ctor

        public void render( ReportContext rctx, HtmlTextWriter writer, System.Collections.Hashtable state )
        {
            // The returned code pairs this start entry with the writeOk entry below.
            int code = CommonTools.Log.writeStartEx( CommonTools.LogLevel.Layout, "Render charts layout" );
            writer.AddAttribute( HtmlTextWriterAttribute.Class, "div0" );
            writer.RenderBeginTag( HtmlTextWriterTag.Div );
            RenderContext ctx = new RenderContext( rctx, writer, state );
            this.render( ctx );
            writer.RenderEndTag();
            CommonTools.Log.writeOk( code, CommonTools.LogLevel.Layout, "Render charts layout" );
        } // render

        public void render_csv( ReportContext rctx, StreamWriter writer, System.Collections.Hashtable state )
        {
            RenderContext ctx = new RenderContext( rctx, writer, state );
            this.render_csv( ctx );
        } // render_csv
	} // ChartsLayout
} // namespace
