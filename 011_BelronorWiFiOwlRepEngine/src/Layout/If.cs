/*
 * Chooses at render time between two child layouts by evaluating a parsed condition against the
 * current calculate context, the same way for HTML and CSV output. Either branch may be missing,
 * and then nothing is rendered for that outcome.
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
  internal class If : LayoutItem
  {
    private Condition m_condition;
    private LayoutItem m_then;
    private LayoutItem m_else;

    public override void render( RenderContext ctx )
    {
      // The condition is evaluated again on every render, so inside a repeated row it follows the
      // current data row.
      if ( m_condition.getValue( ctx.CalculateContext ) )
      {
        if ( m_then != null )
          m_then.render( ctx );
      }
      else
      {
        if ( m_else != null )
          m_else.render( ctx );
      }
    }

    protected override bool processIfSpecialNode( ParseContext ctx, XmlNode node )
    {
      switch ( node.Name )
      {
      case "condition":
        m_condition = ctx.parseConditionNode( node );
        return true;
      case "then":
        // A branch is a plain LayoutItem initialised from the then node, so its children render in
        // order; a second then node replaces the first.
        m_then = new LayoutItem();
        m_then.init( ctx, node );
        return true;
      case "else":
        m_else = new LayoutItem();
        m_else.init( ctx, node );
        return true;
      }
      return false;
    }

    public override void render_csv(RenderContext ctx)
    {
      if (m_condition.getValue(ctx.CalculateContext))
      {
        if (m_then != null)
          m_then.render_csv(ctx);
      }
      else
      {
        if (m_else != null)
          m_else.render_csv(ctx);
      }
    }
  }
}
