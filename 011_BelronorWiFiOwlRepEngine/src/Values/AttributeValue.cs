/*
 * A report value that reads a dataset attribute during calculation, addressed by a dotted name
 * whose last segment is the attribute and whose earlier segments are table names; it cannot be
 * turned into SQL.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.Model;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class AttributeValue : Value
	{
		private string[] m_tables;
		private string m_name;

		public AttributeValue(ParseContext ctx, XmlNode attrNode) : base(ctx, attrNode)
		{
			// Splits the name attribute on dots: "a.b.c" gives tables ["a","b"] and name "c",
			// while "c" alone gives an empty table array.
			string[] names = ((XmlAttribute)attrNode.Attributes["name"]).Value.Split('.');
			m_tables = new string[names.Length-1];
			for(int i=0; i<m_tables.Length; i++)
				m_tables[i] = names[i];
			m_name = names[ names.Length - 1 ];
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return ctx.getAttributeType(m_name);
		}

		protected override object inner_getValue(CalculateContext ctx)
		{
			return ctx.getAttributeValue(m_tables, m_name);
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			throw new GenericException("Invalid context: using DS attribute '{0}'in SQL", m_name);
		}

		protected override bool inner_isNeedCalculate()
		{
			return true;
		}

        protected override ModelMember inner_getMember(CalculateContext ctx)
		{
			return ctx.getAttributeMember(m_tables, m_name);
		}
	}
}
