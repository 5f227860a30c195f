/*
 * Reads a named report parameter. Calculation returns its current value and type from the report
 * context, while SQL building binds the value read at build time as a query parameter.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class ParameterValue : NullValue
	{
		private string m_name;

		public ParameterValue( ParseContext ctx, XmlNode parNode ) : base(ctx, parNode)
		{
			m_name = parNode.Attributes["name"].Value;
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return ctx.ReportContext.getParameterType( m_name );
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			return cctx.ReportContext.getParameterValue( m_name );
		}

        protected override string inner_toSql(BuildContext bctx)
		{
			object value = bctx.ReportContext.getParameterValue( m_name );
			// A null parameter is bound as DBNull.Value, so the query receives a database null.
			int id = bctx.addSqlParameter( value ?? DBNull.Value );
			return String.Format("@{0}", id);
		}

		protected override bool inner_isNeedCalculate()
		{
			return false;
		}
	}
}
