/*
 * Makes a named data table current for its children by pushing it unsorted on the calculate
 * context. It renders them through base and pops the table afterwards so the enclosing table is
 * current again, the same way for HTML and CSV.
 */
using System.Xml;
using System.Web;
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
  internal class Repeat : LayoutItem
  {
    private string m_dataTableName;

    public Repeat( XmlNode node )
    {
      m_dataTableName = node.Attributes[ "data-table" ].Value;
    }

    public override void render( RenderContext ctx )
    {
      // The push creates a fresh cursor positioned before the first row.
      ctx.CalculateContext.pushDataTable( m_dataTableName, null );

      base.render( ctx );

      ctx.CalculateContext.popDataTable();
    }

    public override void render_csv(RenderContext ctx)
    {
      ctx.CalculateContext.pushDataTable(m_dataTableName, null);

      base.render_csv(ctx);

      ctx.CalculateContext.popDataTable();
    }
  }
}
