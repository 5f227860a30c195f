/*
 * Defines two constant values. NullValue yields null in calculation and the literal null in SQL.
 * NaNValue yields double.NaN typed as double and cannot be used in SQL. Both report no model
 * member.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.Model;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class NullValue : Value
	{
		public NullValue( ParseContext ctx, XmlNode constNode ) : base(ctx, constNode)
		{}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return typeof(object);
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			return null;
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			// Emitted as a literal, not as a bound parameter.
			return "null";
		}

        protected override ModelMember inner_getMember(CalculateContext ctx)
		{
			return null;
		}
	}

	internal class NaNValue : NullValue
	{
		public NaNValue( ParseContext ctx, XmlNode constNode ) : base( ctx, constNode )
		{ }

		protected override Type inner_getType(CalculateContext ctx)
		{
			return typeof(double);
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			return double.NaN;
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			throw new Utils.GenericException("InvalidContext: using NaN in SQL");
		}
	}
}
