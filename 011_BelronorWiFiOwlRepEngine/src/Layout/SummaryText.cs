/*
 * Outputs totals. Each value node is wrapped in a TotalsCounterValue with the function attribute,
 * so every entry of m_values is a counter: doCount adds to it and resetCounters clears it, while
 * the inherited TextContainer rendering prints the results.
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
  /// <summary>
  /// работает в паре с счетчиком CounterValue - где тот считает эта выводит
  /// </summary>
  internal class SummaryText : TextContainer, ITotals
  {
    string m_function = null;

    public SummaryText( XmlNode node )
    {
      m_function = node.Attributes[ "function" ].Value;
    }

    protected override bool processIfSpecialNode( ParseContext ctx, XmlNode node )
    {
      // Value nodes are handled before the base so none is added as a plain value; format nodes
      // still reach the base.
      if ( node.Name == "value" )
      {
        m_values.Add( new TotalsCounterValue( m_function, ctx.parseValueNode( node ) ) );
        return true;
      }
      return base.processIfSpecialNode( ctx, node );
    }

    public void doCount( RenderContext ctx )
    {
      foreach ( TotalsCounterValue val in m_values )
      {
        val.doCount( ctx );
      }
    }

    public void resetCounters()
    {
      foreach ( TotalsCounterValue val in m_values )
      {
        val.resetCounters();
      }
    }
  }
}
