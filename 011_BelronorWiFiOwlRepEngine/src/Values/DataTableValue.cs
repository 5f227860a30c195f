/*
 * Exposes a named report data table as a DataView during calculation. The table name comes from
 * the node's data-table attribute and is resolved against the calculation context's dataset on
 * each evaluation, and SQL building throws.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class DataTableValue : Value
	{
		private string m_name;

		public DataTableValue(ParseContext ctx, XmlNode node) : base(ctx, node)
		{
			m_name = node.Attributes["data-table"].Value;
		}

        protected override ModelMember inner_getMember(CalculateContext ctx)
		{
			return null;
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return typeof( System.Data.DataView );
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			// Returns the table's DefaultView rather than the table itself, which matches the
			// declared type.
			return cctx.DataSet.getTable( m_name ).DefaultView;
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			throw new InvalidTermException( "toSql", "data-table value");
		}

		protected override bool inner_isNeedCalculate()
		{
			return true;
		}
	}
}
