/*
 * Places a chart image in the report. The constructor picks a chart template from the node's type
 * and reliability flag, then lets that template parse the node. At render time the item writes a
 * centered div holding an img whose src is the hyperlink the report context creates for the chart.
 * A chart is drawn only when its type matches the chart type chosen in the report parameters.
 */
using System;
using System.Xml;
using Belronor.Common.Charting;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	class ChartLayoutItem: LayoutItem
	{
		private UsedChartType m_type;
		private readonly bool m_isRel ;
		private ChartTemplate m_chartTemplate;
		public ChartLayoutItem( ParseContext ctx, XmlNode node ) 
		{

			this.m_type = (UsedChartType)Enum.Parse( typeof( UsedChartType ), node.Attributes["type"].Value );
			this.m_isRel = XmlConvert.ToBoolean( node.Attributes[ "is-reliability" ].Value );

			// for now we create here concrete chart object and work with it by generic interface

			if(m_isRel)
			{
				// Reliability charts always use the column template, whatever their type attribute
				// says.
				m_chartTemplate = new ColumnChartTemplate( );
			}
			else
			{
				switch( m_type )
				{
					case UsedChartType.bar:
						m_chartTemplate = new BarChartTemplate();
						break;
					case UsedChartType.pie:
						m_chartTemplate = new PieChartTemplate();
						break;
					case UsedChartType.column:
						m_chartTemplate = new ColumnChartTemplate();
						break;
					case UsedChartType.line:
						m_chartTemplate = new LineChartTemplate();
						break;
				}
			}

			this.m_chartTemplate.init(ctx, node);
		}

		protected override bool processIfSpecialNode(ParseContext ctx, XmlNode node)
		{
			
			// Every child node counts as handled, so LayoutItem.init would add no child items
			// under a chart.
			return true;
		}

		public override void render(RenderContext ctx)
		{
			// Several charts of different types can sit in one layout; only the one matching the
			// chosen type renders. A reliability chart also needs ShowReliability to be on.
			if( m_type != ctx.ReportContext.ParametersValues.ChartType || (m_isRel && !ctx.ReportContext.ParametersValues.ShowReliability))
			{
				return;
			}
			string srcUrl = ctx.ReportContext.createChartHyperLink( m_chartTemplate.createChartInfo( ctx ) );
				
			ctx.Writer.AddAttribute ( "align",  "center" );
			ctx.Writer.RenderBeginTag ( "div" );
				
			ctx.Writer.AddAttribute ( "src", srcUrl );
			ctx.Writer.RenderBeginTag ( "img" );	
			ctx.Writer.RenderEndTag ();

			ctx.Writer.RenderEndTag ();

		}
			
	}
}
