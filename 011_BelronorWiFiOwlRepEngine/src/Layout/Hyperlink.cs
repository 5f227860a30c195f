/*
 * Renders text as an HTML anchor whose href is built by a named action of the report template from
 * parameters gathered at parse time. startRender resolves the action and opens the a tag after the
 * base pushes its style level. endRender lets the base write the text before closing the tag, so
 * the text lands inside the link. The CSV path writes no link and only checks that the action
 * exists.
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
  internal class Hyperlink : TextContainer
  {
    private string m_actionName;
    private string m_target = null;
    private NamedValuesCollection m_pars = new NamedValuesCollection();

    public Hyperlink( XmlNode node )
    {
      m_actionName = node.Attributes[ "action" ].Value;
      if ( node.Attributes[ "target" ] != null )
        m_target = node.Attributes[ "target" ].Value;
    }

    protected override bool processIfSpecialNode( ParseContext ctx, XmlNode node )
    {
      if ( base.processIfSpecialNode( ctx, node ) )
        return true;
      // Each with-parameter node stores its parsed value under its name attribute; a repeated name
      // replaces the earlier value.
      if ( node.Name == "with-parameter" )
      {
        string name = node.Attributes[ "name" ].Value;
        m_pars[ name ] = ctx.parseValueNode( node.SelectSingleNode( "value" ) );
        return true;
      }
      else if ( node.Name == "explanation" )
      {
        // Explanation nodes are consumed and produce no output.
        return true;
      }
      return false;
    }
    protected override void startRender( RenderContext ctx )
    {
      base.startRender( ctx );
      Belronor.WiFiOwl.RepEngine.Actions.Action a = ctx.ReportContext.ReportTemplate.Actions[ m_actionName ];
      if ( a == null )
        throw new InvalidTermException( "action name", m_actionName );
      // Attributes added before RenderBeginTag are attached to the a tag that call opens.
      ctx.Writer.AddAttribute( HtmlTextWriterAttribute.Href, a.toString( ctx.CalculateContext, m_pars ) );
      if ( m_target != null )
        ctx.Writer.AddAttribute( HtmlTextWriterAttribute.Target, m_target );

      ctx.Writer.RenderBeginTag( HtmlTextWriterTag.A );
    }
    protected override void endRender( RenderContext ctx )
    {
      base.endRender( ctx );
      ctx.Writer.RenderEndTag(); //A
    }

    protected override void startRender_csv(RenderContext ctx)
    {
      base.startRender_csv(ctx);
      Belronor.WiFiOwl.RepEngine.Actions.Action a = ctx.ReportContext.ReportTemplate.Actions[m_actionName];
      if (a == null)
        throw new InvalidTermException("action name", m_actionName);
    }

    protected override void endRender_csv(RenderContext ctx)
    {
      base.endRender_csv(ctx);
    }
  }
}
