/*
 * Holds layout content that renders only when its type attribute matches the chart type chosen in
 * the report parameters. Construction throws if that attribute is missing or names no known chart
 * type.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	internal class ChartGroup: LayoutItem
	{
	    public ChartGroup( ParseContext ctx, XmlNode node )
		{
            m_type = (UsedChartType)Enum.Parse( typeof( UsedChartType ), ((XmlNode)node.Attributes["type"]).Value );
		}

        private UsedChartType m_type;

        public override void render( RenderContext ctx )
        {
            if (m_type == ctx.ReportContext.ParametersValues.ChartType)
            {
                base.render (ctx);
            }
        }
	} // ChartGroup
} // namespace
