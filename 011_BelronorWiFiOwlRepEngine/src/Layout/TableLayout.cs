/*
 * Base for table items bound to a data-table attribute. HTML rendering opens a table with class
 * table0, pushes the data table with the sort column supplied by the subclass through getOrderBy,
 * and pushes a style level; ending undoes these in reverse order. CSV rendering only pushes and
 * pops the data table around the base steps.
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
  // TableLayout - абстрактный класс
  // VisualItem - класс более высокого уровня, чем TableLayout

  internal abstract class TableLayout : VisualItem
  {
    private string m_dataTableName;

    /// <summary>
    /// Returns the column to sort by, or null to leave the view's sort unchanged.
    /// </summary>
    protected abstract string getOrderBy( RenderContext ctx );

    public TableLayout( XmlNode node )
    {
      m_dataTableName = node.Attributes[ "data-table" ].Value;
    }

    protected override void startRender( RenderContext ctx )
    {
      ctx.Writer.AddAttribute( HtmlTextWriterAttribute.Class, "table0" );
      ctx.Writer.RenderBeginTag( HtmlTextWriterTag.Table ); //TABLE

      ctx.CalculateContext.pushDataTable( DataTableName, getOrderBy( ctx ) );

      base.startRender( ctx );
    }

    protected override void endRender( RenderContext ctx )
    {
      // The style level and data table are released before the closing tag, the reverse of the
      // start order.
      base.endRender( ctx );
      ctx.CalculateContext.popDataTable();

      ctx.Writer.RenderEndTag(); //Table
    }

    protected string DataTableName
    {
      get
      {
        return m_dataTableName;
      }
    }


    protected override void startRender_csv(RenderContext ctx)
    {
      //стартанули контекст таблицы
      ctx.CalculateContext.pushDataTable(DataTableName, getOrderBy(ctx));

      base.startRender_csv(ctx);
    }

    protected override void endRender_csv(RenderContext ctx)
    {
      base.endRender_csv(ctx);

      //закончили контекст таблицы
      ctx.CalculateContext.popDataTable();
    }
  }
}
