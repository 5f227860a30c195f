/*
 * Defines the three-step render pipeline used by visual layout items for both outputs: start
 * pushes a style level, the middle step renders each child in order, and end pops the level. An
 * override that skips the base in start must skip it in end as well, as SubTable does, to keep the
 * style stack balanced.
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
  internal class VisualItem : LayoutItem
  {
    public override void render( RenderContext ctx )
    {
      startRender( ctx );
      doRender( ctx );
      endRender( ctx );
    }
    protected virtual void startRender( RenderContext ctx )
    {
      ctx.pushStyle();
    }
    protected virtual void doRender( RenderContext ctx )
    {
      foreach ( LayoutItem li in m_layoutItems )
      {
        li.render( ctx );
      }
    }
    protected virtual void endRender( RenderContext ctx )
    {
      // popStyle also consumes the pending flag from pushStyle, so every start needs its matching
      // end.
      ctx.popStyle();
    }

    public override void render_csv(RenderContext ctx)
    {
      startRender_csv(ctx);
      doRender_csv(ctx);
      endRender_csv(ctx);
    }

    protected virtual void startRender_csv(RenderContext ctx)
    {
      ctx.pushStyle();
    }
    protected virtual void doRender_csv(RenderContext ctx)
    {
      foreach (LayoutItem li in m_layoutItems)
      {
        li.render_csv(ctx);
      }
    }
    protected virtual void endRender_csv(RenderContext ctx)
    {
      ctx.popStyle();
    }
  }
}
