/*
 * A nested table that shares its parent's HTML table: it overrides the start and end steps without
 * calling TableLayout's, so no table element is opened. Instead it pushes its related data table
 * and marks sub-table boundaries for row padding. It also acts as a totals container, forwarding
 * counting and reset calls to its child totals items.
 */
using System;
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
  internal class SubTable : TableLayout, ITotals
  {
    protected override void startRender_csv(RenderContext ctx)
    {
      ctx.CalculateContext.pushDataTable(DataTableName, getOrderBy(ctx));

      ctx.renderSubTableBegin();
    }

    protected override void endRender_csv(RenderContext ctx)
    {
      ctx.renderSubTableEnd();

      ctx.CalculateContext.popDataTable();
    }

    public SubTable(XmlNode node)
      : base(node)
    { }

    /// <summary>
    /// getOrderBy runs before the null table name is pushed, so it reads the enclosing table's sort
    /// state; inside this item CurrentTableName is null.
    /// </summary>
    protected override void startRender(RenderContext ctx)
    {
      //стартанули контекст таблицы
      ctx.CalculateContext.pushDataTable(DataTableName, getOrderBy(ctx));
      //стартанули имя таблицы
      ctx.pushTableName(null);

      ctx.renderSubTableBegin();
    }

    protected override void endRender(RenderContext ctx)
    {
      ctx.renderSubTableEnd();

      //закончили имя таблицы
      ctx.popTableName();
      //закончили контекст таблицы
      ctx.CalculateContext.popDataTable();
    }

    protected override string getOrderBy( RenderContext ctx )
    {
      string currentTableName = ctx.CurrentTableName;
      // The state key tables/<enclosing>/orderBy holds Table.Column; for the value Devices.traffic
      // this returns traffic only when DataTableName is Devices, otherwise null.
      string orderBy = ( string )ctx.getState( String.Format( "tables/{0}/orderBy", currentTableName ) );
      if ( orderBy != null )
      {
        string[] par = orderBy.Split( '.' );
        if ( par[ 0 ] == DataTableName )
          return par[ 1 ];
        else
          return null;
      }
      return orderBy;
    }

    public void doCount( RenderContext ctx )
    {
      // The push filters the table to rows related to the parent's current row before the child
      // totals count.
      ctx.CalculateContext.pushDataTable( DataTableName, null );
      foreach ( LayoutItem li in m_layoutItems )
      {
        if ( li is ITotals )
          ( ( ITotals )li ).doCount( ctx );
      }
      ctx.CalculateContext.popDataTable();
    }

    public void resetCounters()
    {
      foreach ( LayoutItem li in m_layoutItems )
      {
        if ( li is ITotals )
          ( ( ITotals )li ).resetCounters();
      }
    }
  }
}
