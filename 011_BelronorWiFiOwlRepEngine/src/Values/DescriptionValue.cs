/*
 * Returns the configured description text of an instance. The instance id comes from a nested
 * value element when one exists, otherwise from a ThisValue on the same node. The configuration
 * maps that id to the instance and then to its attributes.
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
	internal class DescriptionValue : ThisValue
	{
		private IValue m_value;

		public DescriptionValue(ParseContext ctx, XmlNode node) : base(ctx, node)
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

		protected override object inner_getValue(CalculateContext cctx)
		{
			Configuration cfg = cctx.ReportContext.AppContext.Cfg;
			// Convert.ToInt32 accepts any convertible id value, not only a boxed int.
			Instance inst = cfg.getInstance( cctx.ReportContext.AppContext, Convert.ToInt32(m_value.getValue(cctx)) );
			Attributes ats = cfg.getAttributes( cctx.ReportContext.AppContext, inst );
			return ats.Description;
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			throw new InvalidTermException("toSql", "descripton");
		}

		protected override bool inner_isNeedCalculate()
		{
			return true;
		}

	}
}
