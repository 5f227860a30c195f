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
  /// <summary>
  /// Computes totals before rendering. Counters are reset, every row is counted, and only then do
  /// the children render the results.
  /// </summary>
  internal class RepeatSummary : LayoutItem
  {
    public override void render( RenderContext ctx )
    {
      //перебор строк таблицы, подсчет всего необходимого для итогов
      //выполнить метод doCount на подчиненных ITotals

      //сперва обнулить все необходимое

      foreach ( LayoutItem li in m_layoutItems )
      {
        if ( li is ITotals )
          ( li as ITotals ).resetCounters();
      }

      //собираем информацию
      ctx.CalculateContext.firstDataRow();
      while ( ctx.CalculateContext.nextDataRow() )
      {
        foreach ( LayoutItem li in m_layoutItems )
        {
          if ( li is ITotals )
            ( li as ITotals ).doCount( ctx );
        }
      }

      //перебор подчиненных элементов и вывод информации
      base.render( ctx );
    }

    public override void render_csv( RenderContext ctx )
    {
      //перебор строк таблицы, подсчет всего необходимого для итогов
      //выполнить метод doCount на подчиненных ITotals

      //сперва обнулить все необходимое

      foreach (LayoutItem li in m_layoutItems)
      {
        if (li is ITotals)
          (li as ITotals).resetCounters();
      }

      //собираем информацию
      ctx.CalculateContext.firstDataRow();
      while (ctx.CalculateContext.nextDataRow())
      {
        foreach (LayoutItem li in m_layoutItems)
        {
          if (li is ITotals)
            (li as ITotals).doCount(ctx);
        }
      }

      //перебор подчиненных элементов и вывод информации
      base.render_csv(ctx);
    }
  }
}
