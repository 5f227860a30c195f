/*
 * Renders its children once per remaining row of the current data table, advancing the shared
 * cursor itself, for both outputs.
 */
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
  internal class RepeatDetails : LayoutItem
  {
    public override void render( RenderContext ctx )
    {
      // From a fresh cursor this covers every row: with 3 rows children render 3 times, with none
      // not at all. The cursor is left past the end.
      while ( ctx.CalculateContext.nextDataRow() )
      {
        base.render( ctx );
      }
    }

    public override void render_csv(RenderContext ctx)
    {
      while (ctx.CalculateContext.nextDataRow())
      {
        base.render_csv(ctx);
      }
    }
  }
}
