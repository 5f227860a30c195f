/*
 * Adds one inline style property, taken from the name and value attributes, to the current style
 * level of the render context. Text rendered later in that level and in nested levels carries it
 * until the enclosing item pops the level.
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
  internal class Style : LayoutItem
  {
    private string m_name;
    private string m_val;

    public Style( XmlNode node )
    {
      m_name = node.Attributes[ "name" ].Value;
      m_val = node.Attributes[ "value" ].Value;
    }

    public override void render( RenderContext ctx )
    {
      ctx.addStyle( m_name, m_val );
    }

    public override void render_csv(RenderContext ctx)
    {
      ctx.addStyle(m_name, m_val);
    }
  }

}
