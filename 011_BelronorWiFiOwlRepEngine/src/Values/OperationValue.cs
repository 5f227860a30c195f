/*
 * Applies one of four binary arithmetic operations, chosen by the node's type attribute, to the
 * first two nested value elements. Calculation evaluates both operands and delegates the result
 * and its type to Calc. SQL building joins each operand's SQL with the operator inside
 * changeContext/restoreContext, which also bracket operand parsing.
 */
using System;
using System.Xml;
using System.Collections;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class OperationValue : Value
	{
		/// <summary>
		/// This nested enum hides System.Type inside the class, so methods returning a runtime type
		/// spell out System.Type.
		/// </summary>
		private enum Type { sub, add, div, mul }

		private Type m_type;
		private Type typeFromString(string type)
		{
			switch( type )
			{
				case "sub":
					return Type.sub;
				case "add":
					return Type.add;
				case "mul":
					return Type.mul;
				case "div":
					return Type.div;
				default:
					// The match is exact and case-sensitive, so "Add" or an empty string throws.
					throw new GenericException("Invalid operation type - {0}", type);
			}
		}

		private ArrayList m_ops = new ArrayList();

		public OperationValue( ParseContext ctx, XmlNode opNode ) : base(ctx, opNode)
		{
			string stype = opNode.Attributes["type"].Value;
			m_type = typeFromString( stype );

			XmlNodeList ops = opNode.SelectNodes("value");
			// Operands are parsed between changeContext and restoreContext, the same pairing used
			// in both SQL methods.
			changeContext(ctx);
			foreach(XmlNode node in ops )
			{
                m_ops.Add(ctx.parseValueNode(node));
			}
			restoreContext(ctx);
		}

		protected override System.Type inner_getType(CalculateContext ctx)
		{
			// Only the first two operands are used. Extra value elements are parsed but never
			// read, and fewer than two makes the ArrayList indexer throw.
			System.Type o1 = ((IValue)m_ops[0]).getType(ctx);
			System.Type o2 = ((IValue)m_ops[1]).getType(ctx);

			switch( m_type )
			{
				case Type.add:
					return Calc.add_type(o1, o2);
				case Type.sub:
					return Calc.sub_type(o1, o2);
				case Type.div:
					return Calc.div_type(o1, o2);
				case Type.mul:
					return Calc.mul_type(o1, o2);
				default:
					return null;
			}
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			object o1 = ((IValue)m_ops[0]).getValue(cctx);
			object o2 = ((IValue)m_ops[1]).getValue(cctx);

			switch( m_type )
			{
				case Type.add:
					return Calc.add(o1, o2);
				case Type.sub:
					return Calc.sub(o1, o2);
				case Type.div:
					return Calc.div(o1, o2);
				case Type.mul:
					return Calc.mul(o1, o2);
				default:
					return null;
			}
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			changeContext(ctx);

			Value o1 = (Value)m_ops[0];
			Value o2 = (Value)m_ops[1];

			// Each operand is wrapped in parentheses, so a nested operation keeps its grouping
			// in the emitted SQL.
			string res = operationToSql( "(" + o1.toSql(ctx) + ")", "(" + o2.toSql(ctx) + ")" );

			restoreContext(ctx);

			return res;
		}
        protected override string inner_toSql(BuildContext ctx, DateTimePeriod period)
		{
			changeContext(ctx);

			Value o1 = (Value)m_ops[0];
			Value o2 = (Value)m_ops[1];

			string res = operationToSql( "(" + o1.toSql(ctx, period) + ")", "(" + o2.toSql(ctx, period) + ")" );

			restoreContext(ctx);

			return res;
		}

		protected override bool inner_isNeedCalculate()
		{
			// Returns true on the first operand that needs calculation, and false only if none
			// does.
			foreach(Value v in m_ops)
				if( v.isNeedCalculate() )
					return true;
			return false;
		}

        protected override ModelMember inner_getMember(CalculateContext ctx)
		{
			// Returns the first non-null member in operand order, so a constant plus a member
			// reports that member.
			foreach(IValue o in  m_ops)
			{
				ModelMember m = o.getMember(ctx);
				if( m != null )
					return m;
			}

			return null;
		}

		private string operationToSql( string o1, string o2 )
		{
			switch( m_type )
			{
				case Type.sub:
					return o1 + "-" + o2;
				case Type.div:
					return o1 + "/" + o2;
				case Type.mul:
					return o1 + "*" + o2;
				case Type.add:
					return o1 + "+" + o2;
				default:
					return null;
			}
		}
	}
}
