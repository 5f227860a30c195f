/*
 * Returns the display-as text of an instance, for calculation only. The id comes from a nested
 * value element if present, or else from a ThisValue on the same node. The configuration turns
 * that id into an instance whose display-as string is looked up.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class DisplayAsValue : ThisValue
	{
		private IValue m_value;

		public DisplayAsValue(ParseContext ctx, XmlNode node) : base(ctx, node)
		{
			XmlNode valNode = node.SelectSingleNode( "value" );
			if( valNode != null )
				m_value = ctx.parseValueNode( valNode );
			else 
				m_value = new ThisValue( ctx, node );
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return typeof(string);
		}

		protected override object inner_getValue(CalculateContext ctx)
		{
			Configuration cfg = ctx.ReportContext.AppContext.Cfg;
			// The id is converted with Convert.ToInt32, so any numeric id value is accepted.
			Instance inst = cfg.getInstance( ctx.ReportContext.AppContext, Convert.ToInt32(m_value.getValue(ctx)) );
			return Cfg.getDisplayAs( ctx.ReportContext.AppContext, inst );
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			throw new InvalidTermException("toSql", "display-as");
		}

		protected override bool inner_isNeedCalculate()
		{
			return true;
		}

	}
}
