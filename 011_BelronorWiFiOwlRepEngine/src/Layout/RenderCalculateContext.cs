/*
 * Supplies data values to expressions during rendering by keeping a stack of cursors over
 * DataViews, one per nested data table. Layout items push a table when they enter it, advance its
 * cursor row by row, and pop it on exit, which restores the parent cursor where it stopped.
 * Lookups read the current row of the top cursor or, for qualified names, of an outer one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Data;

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
  internal class RenderCalculateContext : CalculateContext
  {
    class DataViewScroller
    {
      readonly DataView m_view = null;
      int m_index = -1;

      public DataViewScroller( DataView view )
      {
        m_view = view;
      }
      public DataView DataView
      {
        get
        {
          return m_view;
        }
      }
      public DataRowView DataRow
      {
        get
        {
          return m_view[ m_index ];
        }
      }
      /// <summary>
      /// The cursor starts at -1, so this moves forward and then reports whether a row exists: for
      /// a view of 3 rows it returns true three times and false on the fourth call.
      /// </summary>
      public bool nextDataRow()
      {
        m_index ++;
        return m_index < m_view.Count;
      }
      public void firstDataRow()
      {
        m_index = -1;
      }
      public int RowsCount
      {
        get
        {
          return m_view.Count;
        }
      }
    }

    private DataViewScroller m_dvs = null;
    private Stack m_dvsStack = new Stack();
    private RenderContext m_ctx;

    public RenderCalculateContext( RenderContext ctx )
      : base( ctx.ReportContext.DataSet, ctx.ReportContext, null )
    {
      m_ctx = ctx;
    }

    public override object getAttributeValue( string[] tables, string name )
    {
      // Stack.ToArray lists the most recently pushed cursor first, so tables.Length counts back
      // from the current table: one qualifier selects the parent's cursor.
      if ( tables != null && tables.Length > 0 )
      {
        //стек содержит контекстов всех уровней
        //используем нужный (считая что они идут по порядку)
        DataViewScroller dv = m_dvsStack.ToArray()[ tables.Length ] as DataViewScroller;
        if ( dv == null )
          throw new FatalException( "getAttributeValue({0}) - there is such data-table in execution context", Str.concat( Str.concat( tables, "." ), name, "." ) );

        // An empty view yields DBNull rather than an error.
        if ( dv.RowsCount == 0 )
          return DBNull.Value;
        return dv.DataRow[ name ];
      }
      else
      {
        if ( m_dvs == null )
          throw new FatalException( "getAttributeValue({0}) - there is no data-table in execution context", Str.concat( Str.concat( tables, "." ), name, "." ) );
        if ( m_dvs.RowsCount == 0 )
          return DBNull.Value;
        return m_dvs.DataRow[ name ];
      }
    }

    public override object getReliabilityValue( string name )
    {
      try
      {
        // Reliability is read from a companion column named after the attribute with a
        // $reliability suffix; when the lookup throws either caught exception, the value defaults
        // to 1.
        return m_dvs.DataRow[ name + "$reliability" ];
      }
      catch ( IndexOutOfRangeException )
      {
        return 1;
      }
      catch ( ArgumentException )
      {
        return 1;
      }
    }

    public override object getThisValue( string[] tables, string name )
    {
      return m_dvs.DataRow[ "instanceId" ];
    }

    public override ModelMember getAttributeMember( string[] tables, string name )
    {
      return ( m_dvs.DataView.Table as ReportDataTable ).getAttrMember( name );
    }

    public void pushDataTable( string name, string orderBy )
    {
      DataTable table = m_ctx.ReportContext.DataSet.getTable( name );

      if ( m_dvs != null )
      {
        //дополнительная информация о таблице?
        DataTable parentTable = m_dvs.DataView.Table;
        // Relations are found by the name parent-child, for example Sites-Devices for a Devices
        // table pushed under Sites.
        string relationName = parentTable.TableName + "-" + table.TableName;
        DataRelation relation = m_ctx.ReportContext.DataSet.getRelation( relationName );
        if ( relation != null && m_dvs.RowsCount > 0 )
        {
          //filter
          string filter = null;
          for ( int i = 0; i < relation.ChildColumns.Length; i++ )
          {
            string cc = relation.ChildColumns[ i ].ColumnName;
            string pc = relation.ParentColumns[ i ].ColumnName;
            object val = m_dvs.DataRow[ pc ];
            // For child column siteId, parent column id and parent value O'Brien the clause is
            // siteId='O''Brien'; quotes are doubled so the value stays a literal, and clauses for
            // further column pairs go to Str.concat with AND as separator.
            Str.concat( ref filter, String.Format( "{0}='{1}'", cc, Convert.ToString( val ).Replace( "'", "''" ) ), " AND " );
          }
          // The filter is set on the table's shared DefaultView, so it stays in place until a
          // later push sets it again.
          table.DefaultView.RowFilter = filter;
        }
      }

      if ( orderBy != null )
      {
        // Non-string columns sort descending, string or unknown columns ascending.
        if ( table.Columns[ orderBy ] != null && table.Columns[ orderBy ].DataType != typeof( string ) )
          orderBy += " DESC";
        table.DefaultView.Sort = orderBy;
      }

      // Each push creates a new cursor, so a table entered again for the next parent row starts
      // before its first row.
      m_dvs = new DataViewScroller( table.DefaultView );
      m_dvsStack.Push( m_dvs );
    }

    public void popDataTable()
    {
      // Popping restores the parent cursor as current, with the row index it already had.
      m_dvsStack.Pop();
      if ( m_dvsStack.Count == 0 )
        m_dvs = null;
      else
        m_dvs = m_dvsStack.Peek() as DataViewScroller;
    }

    public bool nextDataRow()
    {
      return m_dvs.nextDataRow();
    }

    public void firstDataRow()
    {
      m_dvs.firstDataRow();
    }

    public int RowsCount
    {
      get
      {
        return m_dvs.RowsCount;
      }
    }
  }
}
