/*
 * A binary comparison condition read from XML. The constructor parses the operator and collects
 * the `value` child nodes in document order. `toSql` joins the first two operands with the SQL
 * operator. `getValue` evaluates both operands in memory and tests the sign of `Types.compare`.
 */
using System;
using System.Collections;
using System.Xml;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Values;

namespace Belronor.WiFiOwl.RepEngine.Where
{
	internal class ComparisonCondition : Condition
	{
		enum Type 
		{
			eq,
			gt, lt, gte, lte,
			ne
		}

		public ComparisonCondition(ParseContext ctx, XmlNode compNode)
		{
			// The `type` attribute must exactly match one of the enum names, such as `gte`, or
			// `Enum.Parse` throws.
			m_type = (Type) Enum.Parse(typeof(Type), compNode.Attributes["type"].Value);
			XmlNodeList vl = compNode.SelectNodes("value");
			foreach(XmlNode vn in vl)
				m_ops.Add(ctx.parseValueNode(vn));
		}
			
		/// <summary>
		/// Returns true as soon as any operand needs calculation, and false when there are no
		/// operands.
		/// </summary>
		public override bool isNeedCalculate()
		{
			foreach(IValue v in m_ops)
			{
				if(v.isNeedCalculate()) return true;
			}
			return false;
		}

		public override string toSql(BuildContext ctx)
		{
			// Needs at least two operands; any operands after the second are ignored.
			string left		= (m_ops[0] as IValue).toSql(ctx);
			string right	= (m_ops[1] as IValue).toSql(ctx);
			// For example, operands a and b with `gte` give `(a>=b)`.
			return string.Format("({0}{1}{2})", left, type2sql(m_type), right);
		}

		public override bool getValue(CalculateContext ctx)
		{
			IValue left	 = m_ops[0] as IValue;
			IValue right = m_ops[1] as IValue;
			// Only the sign of the comparison result matters. For example, `lte` is true for any
			// result of zero or less.
			int r = Types.compare(left.getValue(ctx), right.getValue(ctx));
			switch(m_type)
			{
				case Type.eq:	return r == 0;
				case Type.ne:	return r != 0;
				case Type.gt:	return r > 0;
				case Type.lt:	return r < 0;
				case Type.gte:	return r >= 0;
				case Type.lte:	return r <= 0;
				default:		throw new InvalidTermException("operation", m_type.ToString());
			}
		}

		private string type2sql(Type type)
		{
			switch(type)
			{
				case Type.eq:	return "=";
				// Inequality is written as `<>` in SQL.
				case Type.ne:	return "<>";
				case Type.lt:	return "<";
				case Type.gt:	return ">";
				case Type.lte:	return "<=";
				case Type.gte:	return ">=";
				default:		throw new InvalidTermException("operation", type.ToString());
			}
		}


		ArrayList	m_ops = new ArrayList();
		Type		m_type;
	}
}
