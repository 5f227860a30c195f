/*
 * Carries the mutable state shared by all layout items during one render: the output writer, the
 * calculate context, a stack of inherited inline styles, a stack of table names, and the row and
 * cell bookkeeping behind table rows, zebra striping and padding for nested sub-tables. Items call
 * the begin/end and push/pop methods in matched pairs as they descend and return.
 */
using System;
using System.Collections.Generic;
using System.Collections;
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
  internal class RenderContext
  {
    HtmlTextWriter m_writer;
    StreamWriter m_csv_writer;
    //состояние
    Hashtable m_states;
    //стиль для будущих элементов

    Stack m_needToPushStack = new Stack();
    /// <summary>
    /// m_needToPushStack holds one flag per style level: true while the level has no style table of
    /// its own, false once addStyle has pushed one, so levels without styles cost nothing.
    /// </summary>
    Stack m_stylesStack = new Stack();
    Stack m_tableNamesStack = new Stack();

    RenderCalculateContext m_cctx;
    ReportContext m_rctx;

    bool m_isVisible = true; //видимость строки (в таблицах)
    bool m_isOddRow = false; //нечетность строки для зебры
    bool m_isInRow = false; //мы в строке
    int m_cellsCount = 0; //количество ячеек в текущей строке


    Stack m_Stack_prevCellsCount = new Stack(); // сохранить количество ячеек из родительской таблицы
    Stack m_Stack_isFirstRowInSubTable = new Stack();

    bool m_isInTotals = false;

    /// <summary>
    /// The report context is stored before the calculate context is built from this object, because
    /// that constructor reads ReportContext. This constructor leaves CsvWriter null; the other one
    /// leaves Writer null.
    /// </summary>
    public RenderContext( ReportContext ctx, HtmlTextWriter writer, Hashtable state )
    {
      m_rctx = ctx;
      m_states = state;
      m_writer = writer;
      m_cctx = new RenderCalculateContext( this );
    }
    public RenderContext(ReportContext ctx, StreamWriter writer, Hashtable state)
    {
      m_rctx = ctx;
      m_states = state;
      m_csv_writer = writer;
      m_cctx = new RenderCalculateContext(this);
    }


    public HtmlTextWriter Writer
    {
      get
      {
        return m_writer;
      }
    }

    public StreamWriter CsvWriter
    {
      get
      {
        return m_csv_writer;
      }
    }

    public void addStyle( string name, string val )
    {
      // The first style added in a pending level clones the parent's table so the child inherits
      // its properties, and the flag flips to false so popStyle pops it. Example: pushStyle,
      // addStyle(color, red), pushStyle, addStyle(font-weight, bold) leaves two tables, the top
      // one holding both.
      if ( m_needToPushStack.Count > 0 && ( bool )m_needToPushStack.Peek() )
      {
        if ( m_stylesStack.Count > 0 )
        {
          m_stylesStack.Push( ( ( Hashtable )m_stylesStack.Peek() ).Clone() );
        }
        else
        {
          m_stylesStack.Push( new Hashtable() );
        }
        m_needToPushStack.Pop();
        m_needToPushStack.Push( false );
      }

      if ( m_stylesStack.Count == 0 )
        m_stylesStack.Push( new Hashtable() );

      Hashtable list = ( Hashtable )m_stylesStack.Peek();
      list[ name ] = val;
    }
    public void popStyle()
    {
      // Only a level that pushed its own table pops one; the flag is removed either way.
      if ( m_needToPushStack.Count > 0 && ! ( bool )m_needToPushStack.Peek() )
        m_stylesStack.Pop();
      m_needToPushStack.Pop();
    }
    public void pushStyle()
    {
      m_needToPushStack.Push( true );
    }

    //возвращает true, если стиль применен
    private bool writeCurrentStyleAttribute()
    {
      //только из последнего стиля
      //а может и не надо. но в том же хтмл редакторе есть применение только последнего

      if ( m_stylesStack.Count > 0 )
      {
        // Only the top table is written; child tables start as clones, so it already holds
        // inherited properties. Pairs are formed as key:value and passed to Str.concat with ; as
        // separator, in Hashtable enumeration order.
        Hashtable list = ( Hashtable )m_stylesStack.Peek();
        string styles = null;
        foreach ( string key in list.Keys )
          Str.concat( ref styles, String.Format( "{0}:{1}", key, list[ key ] ), ";" );
        if ( styles != null && styles != String.Empty )
        {
          Writer.AddAttribute( "style", styles );
          return true;
        }
      }

      return false;
    }

    public void pushTableName( string name )
    {
      m_tableNamesStack.Push( name );
    }
    public void popTableName()
    {
      m_tableNamesStack.Pop();
    }
    public string CurrentTableName
    {
      get
      {
        return ( string )m_tableNamesStack.Peek();
      }
    }

    private bool isObjectValid( object o )
    {
      return o != null && o != System.DBNull.Value && !o.Equals( Double.NaN );
    }

    public void renderText( string format, params object[] pars )
    {
      // With no parameters the format always renders; otherwise at least one parameter must be
      // non-null, non-DBNull and non-NaN. Example: {0} of {1} with DBNull and NaN renders an em
      // dash, with DBNull and 5 it renders " of 5".
      bool isValidAtLeastOneObject = ( pars.Length == 0 );
      for ( int i = 0; i < pars.Length; i++ )
      {
        if ( isObjectValid( pars[ i ] ) )
        {
          isValidAtLeastOneObject = true;
        }
        if ( pars[ i ] is DateTimePeriod )
        {
          pars[ i ] = ( pars[ i ] as DateTimePeriod ).toExactReadableString();
        }
      }
      renderText( ( object )( isValidAtLeastOneObject ? String.Format( format, pars ) : null ) );
    }

    public void renderText( object obj )
    {
      // A non-empty style is attached to a p element wrapping the text; with no style the text is
      // written bare.
      if ( writeCurrentStyleAttribute() )
      {
        Writer.RenderBeginTag( HtmlTextWriterTag.P );
        _renderText( obj );
        Writer.RenderEndTag();
      }
      else
      {
        _renderText( obj );
      }
    }

    private void _renderText( object text )
    {
      if ( isObjectValid( text ) )
      {
        if ( text is DateTimePeriod )
        {
          Writer.Write( ( text as DateTimePeriod ).toExactReadableString() );
        }
        else
        {
          // Text is written as given; any HTML encoding has to happen before this call.
          Writer.Write( text );
        }
      }
      else
      {
        Writer.Write( "&mdash;" );
      }
    }

    public void renderCellBegin( string align, string span )
    {
      Writer.AddAttribute( HtmlTextWriterAttribute.Align, align );
      Writer.AddAttribute( HtmlTextWriterAttribute.Class, "report_cell" );
      if ( span != null )
      {
        Writer.AddAttribute( HtmlTextWriterAttribute.Colspan, span );
        // A colspan counts as that many cells toward the row's total, which sub-tables later use
        // for padding.
        m_cellsCount += Convert.ToInt32( span );
      }
      else
      {
        m_cellsCount ++;
      }
      Writer.RenderBeginTag( HtmlTextWriterTag.Td ); //TD
    }

    public void renderCellEnd()
    {
      Writer.RenderEndTag();//TD
    }

    public void setRowVisible( bool isVisible )
    {
      m_isVisible = isVisible;
    }

    public void renderRowBegin( string cssClass, bool useZebra )
    {
      // A tr opens only once per row; a repeated call while the row is open only adds padding.
      if ( !m_isInRow )
      {
        m_isInRow = true;

        if ( useZebra )
          Str.concat( ref cssClass, _getRowClass(), " " );

        if ( !m_isVisible )
          Str.concat( ref cssClass, "printVisible", " " );

        Writer.AddAttribute( "class", cssClass );
        Writer.RenderBeginTag( "tr" );
      }
      //если первая строка подтаблицы - то мы вывели уже её количество пустых
      //ячеек раньше - сейчас не нужно выводить
      if ( !IsFirstRowInSubTable )
      {
        // Sub-table rows after the first get one empty cell per cell the parent row had when the
        // sub-table began. Example: with 2 parent cells and a 3-row sub-table, row 1 continues the
        // open tr and rows 2 and 3 each start with 2 empty cells.
        for ( int i = 0; i < PrevCellsCount; i++ )
        {
          renderCellBegin( "center", null );
          renderCellEnd();
        }
      }
      else
      {
        // The first row skips padding and clears the flag so later rows of this sub-table get it.
        m_Stack_isFirstRowInSubTable.Pop();
        m_Stack_isFirstRowInSubTable.Push(false);
      }
    }
    public void renderRowEnd()
    {
      if ( !m_isInRow )
        return;
      m_isInRow = false;
      Writer.RenderEndTag(); //TR

      m_cellsCount = 0;
      // The stripe flips on every closed row, so rows alternate zebra1, zebra0, starting with
      // zebra1.
      m_isOddRow = !m_isOddRow;
    }

    public void renderSubTableBegin()
    {
      // Saves the cells emitted so far in the parent row and marks the next row as the first;
      // nested sub-tables stack these per level.
      m_Stack_prevCellsCount.Push( m_cellsCount );
      m_Stack_isFirstRowInSubTable.Push( true );
    }

    public void renderSubTableEnd()
    {
      m_Stack_prevCellsCount.Pop();
      m_Stack_isFirstRowInSubTable.Pop();
    }

    public int PrevCellsCount
    {
      get
      {
        if ( m_Stack_prevCellsCount.Count == 0 )
          return 0;
        return ( int )m_Stack_prevCellsCount.Peek();
      }
    }

    private string _getRowClass()
    {
      return m_isOddRow ? "zebra0" : "zebra1";
    }

    public bool IsFirstRowInSubTable
    {
      get
      {
        if ( m_Stack_isFirstRowInSubTable.Count == 0 )
          return false;
        return ( bool )m_Stack_isFirstRowInSubTable.Peek();
      }
    }

    public bool IsInRow
    {
      get
      {
        return m_isInRow;
      }
      set
      {
        m_isInRow = value;
      }
    }

    public Stack Stack_prevCellsCount
    {
      get
      {
        return m_Stack_prevCellsCount;
      }
      set
      {
        m_Stack_prevCellsCount = value;
      }
    }

    public Stack Stack_isFirstRowInSubTable
    {
      get
      {
        return m_Stack_isFirstRowInSubTable;
      }
      set
      {
        m_Stack_isFirstRowInSubTable = value;
      }
    }

    public int CellsCount
    {
      get
      {
        return m_cellsCount;
      }
      set
      {
        m_cellsCount = value;
      }
    }

    public void beginTotals()
    {
      m_isInTotals = true;
    }
    public bool IsInTotals
    {
      get
      {
        return m_isInTotals;
      }
    }
    public void endTotals()
    {
      m_isInTotals = false;
    }


    //state

    public object getState( string key )
    {
      return m_states[ key ];
    }
    private string state2string( Hashtable ht )
    {
      //формат единицы состояния
      //key@type@value
      string res = null;
      foreach ( string key in ht.Keys )
        Str.concat( ref res, String.Format( "{0}@{1}@{2}", key, Types.type2string( ht[ key ].GetType() ), ht[ key ] ), "@" );
      return res;
    }
    private string state2string( string key, object val )
    {
      // The state table is cloned so overriding one key for the string leaves the live state
      // unchanged.
      Hashtable tmp = ( Hashtable )m_states.Clone();
      tmp[ key ] = val;
      return state2string( tmp );
    }

    public RenderCalculateContext CalculateContext
    {
      get
      {
        return m_cctx;
      }
    }

    public ReportContext ReportContext
    {
      get
      {
        return m_rctx;
      }
    }
  }
}
