/*
 * Base for all chart kinds. init reads the size, axis labels, maxima, tick counts, legend
 * position, title, colors and series definitions from the layout XML. createChartInfo turns these
 * into chart settings at render time: it gets defaults from the subclass, applies common styling,
 * asks each series template for a ChartSeries, then calls addLabels, calculateSizes,
 * recalculatePercentages and resizeGaps before wrapping the result. Series colors come from the
 * parent through m_index, which createChartInfo advances once per series.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using Belronor.Common.Charting;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Log = Belronor.WiFiOwl.CommonTools.Log;
using LogLevel = Belronor.WiFiOwl.CommonTools.LogLevel;

namespace Belronor.WiFiOwl.RepEngine.Charting
{


	// base class for charts
	// contains and processes properties that are common for all kinds of charts
	abstract class ChartTemplate
	{
		protected int m_width;
		protected int m_height;
	
		protected string m_xLabel;
		protected string m_yLabel;

		LegendPositionType m_legendPositionType;

		IValue m_titleValue = null;

		/// <summary>
		/// True means the palette is ready. It is false only while a color expression is still
		/// waiting to be evaluated in getColor.
		/// </summary>
		bool m_wasColorsValueCalculated = true;
		IValue m_colorsValue = null;

		/// <summary>
		/// A value of -1 means no fixed axis maximum.
		/// </summary>
		protected float m_maxY = -1;
		protected float m_maxX = -1;

		/// <summary>
		/// Position of the series being built; getColor(ctx) reads it to pick that series' color.
		/// </summary>
		int m_index;
		/// <summary>
		/// The palette. getColor extends it with generated colors, and those colors stay for later
		/// renders.
		/// </summary>
		ArrayList m_colors = new ArrayList();
		protected int m_ticksY = -1;
		protected int m_ticksX = -1;

		ArrayList m_seriesTemplates = new ArrayList();

		// SERIES
		abstract protected class SeriesTemplate
		{
			protected class SeriesPoint
			{
				public IValue xValue;
				public IValue yValue;
			}

			DetailsLevel m_detailsLevel;

			protected IValue m_xValue;
			protected IValue m_yValue;
			/// <summary>
			/// Fixed points declared in the XML; each one is added after any data-table rows.
			/// </summary>
			ArrayList m_points = new ArrayList();
			public string m_title = "Noname";
			string m_dataTableName = null;
			string m_linkedLayoutTable = null;

			abstract protected void addPoint(CommonChartSettings csets, ChartSeries cs, CalculateContext ctx, SeriesPoint sp);
			protected ChartTemplate m_chartTemplate = null;


			/// <summary>
			/// The details-level attribute is required. Each point child, and a series with direct
			/// value children, must supply at least two value nodes: the first is X and the second
			/// is Y.
			/// </summary>
			public SeriesTemplate( ParseContext ctx, ChartTemplate chartTemplate, XmlNode node )
			{
				m_detailsLevel = (DetailsLevel) Enum.Parse( typeof( DetailsLevel ), node.Attributes["details-level"].Value );
				if( node.Attributes["title"] != null )
				{
					m_title = node.Attributes["title"].Value;
				}

				m_chartTemplate = chartTemplate;

				System.Xml.XmlNodeList l1 = node.SelectNodes("point" );
				foreach(System.Xml.XmlNode current in l1)
				{   
					System.Xml.XmlNodeList l2 = current.SelectNodes("value");
					SeriesPoint iv = new SeriesPoint();
					iv.xValue = ctx.parseValueNode( l2[0] );
					iv.yValue = ctx.parseValueNode( l2[1] );
					this.m_points.Add( iv );
				}

				if( node.Attributes["data-table"] != null )
				{
					m_dataTableName = node.Attributes["data-table"].Value;
				
					// A linked layout table is read only together with a data table.
					if( node.Attributes["linked-layout-table"] != null )
					{
						m_linkedLayoutTable = node.Attributes["linked-layout-table"].Value;
					}
				}

				System.Xml.XmlNodeList XvalueAndYvalueNodes = node.SelectNodes( "value" );
				if( XvalueAndYvalueNodes.Count > 0 )
				{
					m_xValue = ctx.parseValueNode( XvalueAndYvalueNodes[0] );
					m_yValue = ctx.parseValueNode( XvalueAndYvalueNodes[1] );
				}
			}

			virtual internal ChartSeries createSeries( CommonChartSettings csets, RenderContext ctx )
			{
				ChartSeries cs =new ChartSeries( m_title, m_chartTemplate.getColor( ctx.CalculateContext ) );

					

				if(m_xValue != null )
				{
					// Rows are read only at totals level, whether that level is set on the series
					// or in the report parameters.
					if(m_detailsLevel == DetailsLevel.totals || ctx.ReportContext.ParametersValues.DetailsLevel == DetailsLevel.totals)
					{
						if( m_dataTableName != null )
						{
							string order_by_layout_table = null;
							if(m_linkedLayoutTable != null)
							{
								// Takes the ordering stored in report state under
								// "tables/<name>/orderBy", so chart rows follow the linked table's
								// sort.
								order_by_layout_table = ctx.ReportContext.State[ string.Format("tables/{0}/orderBy", m_linkedLayoutTable ) ] as string;
							}
							// The pushed table must be popped after the loop so the calculate
							// context returns to the enclosing table.
							ctx.CalculateContext.pushDataTable( m_dataTableName, order_by_layout_table );
						}
						ctx.CalculateContext.firstDataRow();
						while( ctx.CalculateContext.nextDataRow() )
						{
							// Passing null makes addPoint evaluate the series expressions on the
							// current row.
							this.addPoint( csets, cs, ctx.CalculateContext, null );
						}
						if( m_dataTableName != null )
						{
							ctx.CalculateContext.popDataTable();
						}
					}
				}
	
				{
					// Fixed points are added at every details level, after any row points.
					foreach( SeriesPoint sp in this.m_points )
					{
						this.addPoint( csets, cs, ctx.CalculateContext, sp );
					}
				}
	
				return cs;
	
			}
		}
		
		
		abstract protected void addLabels( CommonChartSettings csets );
		abstract protected CommonChartSettings createDefaultSettings( RenderContext ctx );
		abstract protected SeriesTemplate createSeriesTemplate( ParseContext ctx, XmlNode seriesNode );
		abstract protected ChartType getType();

		public ChartTemplate( )
		{
			// The default palette is used unless a colors attribute or a color expression replaces
			// it.
			m_colors.AddRange( Style.DefaultColors );
		}

		virtual public void init( ParseContext ctx, XmlNode node )
		{
			// Every attribute read in init is required, because .Value is used without a null
			// check.
			this.m_height = XmlConvert.ToInt32(node.Attributes["height" ].Value);
			this.m_width =  XmlConvert.ToInt32(node.Attributes["width" ].Value);
			
			this.m_xLabel = node.Attributes["x-label" ].Value;
			this.m_yLabel = node.Attributes["y-label" ].Value;

			XmlNode titleNode = node.SelectSingleNode("title");
			if(titleNode != null)
			{
				// The title is the first element inside the title node.
				this.m_titleValue = ctx.parseValueNode( titleNode.SelectSingleNode("*") );
			}

			XmlNodeList l_series = node.SelectNodes("series");
			foreach( XmlNode n in l_series )
			{
				// Series are kept in document order, which also fixes their color order.
				this.m_seriesTemplates.Add( createSeriesTemplate( ctx, n ) );
			}

			// A static colors list takes priority. A color expression needs a calculate context,
			// so it is evaluated later in getColor.
			if( node.Attributes["colors"] != null )
			{
				this._loadColors( node.Attributes["colors"].Value );
			}
			else
			{
				XmlNode xn = node.SelectSingleNode("color");
				if( xn != null )
				{
					this.m_wasColorsValueCalculated = false;
					this.m_colorsValue = ctx.parseValueNode( xn.SelectSingleNode( "value" ) as XmlNode );
				}
			}

			this.m_maxY = (float)XmlConvert.ToDouble(node.Attributes["max-y"].Value);
			this.m_ticksY = XmlConvert.ToInt32( node.Attributes["ticks-y"].Value );

			this.m_maxX = (float)XmlConvert.ToDouble(node.Attributes["max-x"].Value);
			this.m_ticksX = XmlConvert.ToInt32( node.Attributes["ticks-x"].Value );

			this.m_legendPositionType = (LegendPositionType) Enum.Parse( typeof( LegendPositionType ),
															node.Attributes["legend-position"].Value );
		}

		public ChartInfo createChartInfo( RenderContext ctx )
		{
			int logIndex = Log.writeStartEx(LogLevel.Verbose, "Generate chart info" );

			CommonChartSettings cs = createDefaultSettings( ctx );
			cs.ChartAreaBorderWidth = 1;
			cs.ChartAreaBorderColor = Style.ChartBorderColor;
			cs.ChartAreaStartBackgroundColor = Style.ChartBkColor;
			cs.ChartAreaEndBackgroundColor = Style.ChartBkColor;
			cs.DataPointLabelColor = Style.DataLabelsColor;
			cs.DataPointFontFamily = "Tahoma";
			cs.DataPointFontSize = 7;

			// Reset on every render, so the first series always takes palette entry 0.
			m_index = 0;

			ChartSeries csr = null;
			foreach( SeriesTemplate series in m_seriesTemplates )
			{
				csr = series.createSeries( cs, ctx );
				// Pie charts switch values and percentages separately. Other kinds show values
				// when either option is on, because their percentages are written into the point
				// descriptions.
				if(this is PieChartTemplate)
				{
					csr.IsDisplayValue = ctx.ReportContext.ParametersValues.WithActualData;
					csr.IsDisplayValuePercentage = ctx.ReportContext.ParametersValues.WithPercentage;
				}
				else
				{
					csr.IsDisplayValue = ctx.ReportContext.ParametersValues.WithActualData || ctx.ReportContext.ParametersValues.WithPercentage;
				}
				cs.AddChartSeries(csr,false);
				m_index++;
			}

			this.addLabels( cs );
			cs.IsLegendPresent = ctx.ReportContext.ParametersValues.ShowLegend;
			if( cs.IsLegendPresent ) 
			{
				cs.LegendFontSize = 8f;
				cs.LegendFontFamily = "Tahoma";
				cs.LegendPositionType = m_legendPositionType;
			}

			// Runs after the series and labels are built, so size calculations can count
			// categories; the resulting height is used on the next line.
			this.calculateSizes( cs );
				
			cs.DrawAreaSize = new System.Drawing.SizeF( m_width, m_height );
			if( m_titleValue != null )
			{
				cs.ReportTitleText = m_titleValue.getValue( ctx.CalculateContext ).ToString();
				cs.ReportTitle.FontFamily = "Verdana";
				cs.ReportTitle.FontSize = 9;
				cs.ReportTitle.Color = Style.TitleFontColor;
			}

			if(ctx.ReportContext.ParametersValues.WithPercentage)
			{
				this.recalculatePercentages( cs );
			}

			this.resizeGaps( cs );

			Log.writeOk(logIndex, LogLevel.Verbose, "Generate chart info" );

			return new ChartInfo( new Chart(
				getType(),
				cs
				)
				);
		}

		virtual protected void recalculatePercentages( CommonChartSettings csets )
		{

		}
		
		virtual protected void calculateSizes( CommonChartSettings csets )
		{
			
		}
		
		virtual protected void resizeGaps( CommonChartSettings cs )
		{
		}

		/// <summary>
		/// Adds ticks + 1 labels in "F2" format, evenly spaced from min to max. For example, 0 to
		/// 50 with 5 ticks gives "0.00", "10.00" and so on up to "50.00".
		/// </summary>
		protected void _fillCustomLabels( 
			System.Collections.ArrayList customLabels,
			float min,
			float max,
			int ticks)
		{
			for(int i=0; i <= ticks; i++)
			{
				float value = min + (max - min)*i/ ticks;
				customLabels.Add( value.ToString("F2") );
			}
		}

		/// <summary>
		/// Replaces the palette with the comma-separated color names, in order, resolved through
		/// Color.FromName.
		/// </summary>
		void _loadColors( string colorsSet )
		{
			string[] arrColorNames = colorsSet.Split(',');

			this.m_colors.Clear();
			for( int i = 0; i < arrColorNames.Length; i++  )
			{
				m_colors.Add( System.Drawing.Color.FromName( arrColorNames[i] ) );
			}
		}

		public System.Drawing.Color getColor(int index, CalculateContext ctx)
		{
			// The color expression is evaluated only once, on first use.
			if(!m_wasColorsValueCalculated)
			{
				this._loadColors( m_colorsValue.getValue( ctx ) as string );
				m_wasColorsValueCalculated = true;
			}
			// Pads the palette with generated colors until index exists, so any non-negative index
			// returns a color.
			while(index >= m_colors.Count)
			{
				m_colors.Add( Belronor.Common.Charting.Utils.AutogenerateColorHelper() );
			}
			return (System.Drawing.Color) m_colors[index];
		}
		public System.Drawing.Color getColor( CalculateContext ctx )
		{
			System.Drawing.Color color = this.getColor( this.m_index, ctx );
			return color;
		}
	}
}
