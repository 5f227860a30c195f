/*
 * Top-level layout of a datasheet: it builds a fresh RenderContext around the report context,
 * writer and state table and renders its child items through the inherited VisualItem pipeline.
 * The HTML entry point wraps everything in a div with class div0 and logs start and completion;
 * the CSV entry point writes no wrapper.
 */
using System.Collections;
using System.Xml;
using System.Web;
using System.IO;
using System.Web.UI;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Where;
using Belronor.WiFiOwl.RepEngine.Actions;

namespace Belronor.WiFiOwl.RepEngine.Layout
{
  internal class Layout : VisualItem
  {
    private Hashtable m_states = new Hashtable();//контейнер состояния див-слоя

    public Layout( ParseContext pctx, XmlNode node )
    {
      init( pctx, node );
    }

    public void render( ReportContext repctx, HtmlTextWriter writer, Hashtable state )
    {
      // The index returned by writeStartEx is handed to writeOk so both log entries pair up.
      int ind = Log.writeStartEx( LogLevel.Info, "Render datasheet layout" );

      writer.AddAttribute( "class", "div0" );
      writer.RenderBeginTag( "div" );
      // A new context per call means style, table and row state never carry over between renders.
      RenderContext ctx = new RenderContext( repctx, writer, state );
      inner_render( repctx, ctx );
      writer.RenderEndTag();

      Log.writeOk( ind, LogLevel.Info, "Render datasheet layout" );
    }
    private void inner_render( ReportContext repctx, RenderContext ctx )
    {
      render( ctx );
    }

    public void render_csv(ReportContext repctx, StreamWriter writer, Hashtable state)
    {
      RenderContext ctx = new RenderContext(repctx, writer, state);
      inner_render_csv(repctx, ctx);
    }
    private void inner_render_csv(ReportContext repctx, RenderContext ctx )
    {
      render_csv( ctx );
    }
  }
}
