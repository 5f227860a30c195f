/*
 * Renders formatted text from parsed value nodes for both outputs. Children render first, then
 * endRender turns each value into display form and writes either one string built from the format
 * node or each value separately. In HTML this goes through RenderContext.renderText with the
 * current style; in CSV each field is stripped of tags, quoted when needed and ended with a
 * semicolon.
 */
using System;
using System.Collections;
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
  internal class TextContainer : VisualItem
  {
    protected ArrayList m_values = new ArrayList();
    private string m_format;

    public override void render_csv(RenderContext ctx)
    {
      startRender_csv(ctx);
      foreach (LayoutItem li in m_layoutItems)
      {
        li.render_csv(ctx);
      }
      endRender_csv(ctx);
    }

    protected override void startRender_csv(RenderContext ctx)
    {
      ctx.pushStyle();
    }

    /// <summary>
    /// Drops everything from each &lt; through the next &gt;, doubles quotes, and wraps the result
    /// in quotes when it contains a semicolon, space or comma. Example: &lt;b&gt;A, B&lt;/b&gt;
    /// becomes "A, B" with quotes, while x"y becomes x""y unwrapped.
    /// </summary>
    public static string removeTags(string source)
    {
      string res = string.Empty;

      bool tagOpened = false;
      for (int i = 0; i < source.Length; i++)
      {
        if (source[i] == '<')
          tagOpened = true;
        if (!tagOpened)
          res += source[i];

        if (source[i] == '>')
          tagOpened = false;
      }

      res = res.Replace("\"", "\"\"");

      if (res.IndexOf(";") > -1 || res.IndexOf(" ") > -1 || res.IndexOf(",") > -1)
      {
        res = "\"" + res + "\"";
      }

      return res;
    }

    protected override void endRender_csv(RenderContext ctx)
    {
      if (m_format != null)
      {
        object[] pars = new object[m_values.Count];
        int i = 0;
        foreach (IValue val in m_values)
        {
          object obj = transformValue(val, ctx.CalculateContext, false);
          pars[ i ] = obj;
          i++;
        }

        // The same rule as renderText: when parameters exist, at least one must be non-null,
        // non-DBNull and non-NaN for the text to be written.
        bool isValidAtLeastOneObject = (pars.Length == 0);
        for (i = 0; i < pars.Length; i++)
        {
          if (pars[ i ] != null && pars[ i ] != DBNull.Value && !pars[ i ].Equals(Double.NaN))
          {
            isValidAtLeastOneObject = true;
          }
          if (pars[ i ] is DateTimePeriod)
          {
            pars[ i ] = (pars[ i ] as DateTimePeriod).toExactReadableString();
          }
        }
        object ret = string.Format(m_format, pars);
        if (isValidAtLeastOneObject && ret != null)
        {
          if (ret is DateTimePeriod)
            ctx.CsvWriter.Write((ret as DateTimePeriod).toExactReadableString());
          else
            ctx.CsvWriter.Write(removeTags(ret.ToString()));
        }
        // The separator is written even when the text is skipped, so column positions stay
        // aligned.
        ctx.CsvWriter.Write(";");
      }
      else
      {
        foreach (IValue val in m_values)
        {
          object obj = transformValue(val, ctx.CalculateContext, false);
          // A null value leaves an empty field but still writes its separator.
          if (obj != null)
            ctx.CsvWriter.Write(removeTags( obj.ToString() ));
          ctx.CsvWriter.Write(";");
        }
      }

      base.endRender_csv(ctx);
    }

    public override void render( RenderContext ctx )
    {
      // Values are written in endRender, after all children, so child output comes before this
      // item's text.
      startRender( ctx );

      //текст выводится ниже
      foreach ( LayoutItem li in m_layoutItems )
      {
        li.render( ctx );
      }

      endRender( ctx );
    }

    protected override bool processIfSpecialNode( ParseContext ctx, XmlNode node )
    {
      switch ( node.Name )
      {
      case "value":
        m_values.Add( ctx.parseValueNode( node ) );
        return true;

      case "format":
        m_format = node.InnerText;
        return true;
      }
      return false;
    }
    protected override void startRender( RenderContext ctx )
    {
      ctx.pushStyle();
    }
    protected override void endRender( RenderContext ctx )
    {
      if ( m_format != null )
      {
        object[] pars = new object[ m_values.Count ];
        int i = 0;
        foreach ( IValue val in m_values )
        {
          object obj = transformValue( val, ctx.CalculateContext, true );
          pars[ i ] = obj;
          i ++;
        }

        ctx.renderText( m_format, pars );
      }
      else
      {
        foreach ( IValue val in m_values )
        {
          ctx.renderText( transformValue( val, ctx.CalculateContext, true ) );
        }
      }
      // base.endRender pops the style level pushed by startRender, after the text has been written
      // with it.
      base.endRender( ctx );
    }

    /// <summary>
    /// List-typed members are shown by their display text. Unknown keys and null values fall back
    /// to the member's DefaultListValue. Strings are HTML-encoded only for HTML output; CSV keeps
    /// their original characters.
    /// </summary>
    private object transformValue( IValue val, CalculateContext ctx, bool htmlEncode )
    {
      object ret;
      ret = val.getValue( ctx );

      ModelMember attr = val.getMember( ctx );
      if ( attr != null && attr.ListValues != null )
      {
        if ( ret == null || ret == DBNull.Value )
          ret = attr.DefaultListValue;
        // Keys are matched by their integer text, so 3, 3.0 and "3" all look up "3"; a missing
        // value is first replaced by DefaultListValue and converted the same way.
        int key = Convert.ToInt32( ret );
        ListElement e = attr.ListValues[ key.ToString() ] as ListElement;
        if ( e == null )
        {
          ret = attr.DefaultListValue;
        }
        else
        {
          ret = e.elementDisplay;
        }
        // List text returns here, before the HTML encoding step.
        return ret;
      }

      // DBNull and NaN pass through unchanged so the renderers show them as missing.
      if ( ret == DBNull.Value || ret != null && ret.Equals( Double.NaN ) )
        return ret;

      if ( ret is DateTime )
      {
        // DateTime.ToLocalTime treats an Unspecified kind as UTC.
        ret = (( DateTime )ret).ToLocalTime();
      }

      if ( htmlEncode && ret is string && val.isNeedHtmlEncode() )
      {
        return HttpUtility.HtmlEncode( ret as string );
      }

      return ret;
    }
  }
}
