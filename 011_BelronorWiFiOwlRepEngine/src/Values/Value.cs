/*
 * Base for report values: each public method forwards to a protected inner_ hook, and subclasses
 * implement the hooks for type, value, member and SQL text. The alias and reliability overloads
 * fall back to plainer hooks, and the reliability ones throw unless a subclass overrides them.
 * toSql brackets its hook with changeContext and restoreContext calls.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal abstract class Value : IValue
	{
		public Value(ParseContext ctx, XmlNode valNode)
		{

		}

		/// <summary>
		/// Non-virtual and always false; MethodValue reports true only through its explicit IValue
		/// implementation.
		/// </summary>
		public bool hasReliability()
		{
			return false;
		}

		public Belronor.WiFiOwl.Model.ModelMember getMember(CalculateContext ctx)
		{
			return inner_getMember(ctx);
		}

		public Type getType(CalculateContext ctx)
		{
			return inner_getType(ctx);
		}
		public bool isNeedCalculate()
		{
			return inner_isNeedCalculate();
		}
		public object getValue(CalculateContext ctx)
		{
			object val = inner_getValue(ctx);
			return val;
		}

		/// <summary>
		/// A null alias takes the plain hook; otherwise the alias hook runs, which by default
		/// ignores the alias.
		/// </summary>
		public object getValue(CalculateContext ctx, string alias)
		{
			return alias == null ? inner_getValue(ctx) : inner_getValue(ctx, alias);
		}

		/// <summary>
		/// Throws GenericException unless the subclass overrides the out-rel hook, as MethodValue
		/// does.
		/// </summary>
		public object getValue(CalculateContext ctx, out object reliability)
		{
			return inner_getValue(ctx, out reliability);
		}

		public object getValue(CalculateContext ctx, string alias, out object reliability)
		{
			return alias == null ? inner_getValue(ctx, out reliability) : inner_getValue(ctx, alias, out reliability);
		}

		public string toSql(BuildContext ctx)
		{
			changeContext(ctx);
			string res = inner_toSql(ctx);
			restoreContext(ctx);
			return res;
		}
		
		public string toSql(BuildContext ctx, DateTimePeriod period)
		{
			changeContext(ctx);
			string res = inner_toSql(ctx,period);
			restoreContext(ctx);
			return res;
		}

		protected abstract Type inner_getType(Belronor.WiFiOwl.RepEngine.Dataset.CalculateContext ctx);
		protected virtual object inner_getValue(CalculateContext ctx, out object rel)
		{
			throw new GenericException("Reliablility is not implemented for this value");
		}

		protected abstract object inner_getValue(CalculateContext ctx);

		protected virtual object inner_getValue(CalculateContext ctx, string alias)
		{
			return inner_getValue(ctx);
		}
		protected virtual object inner_getValue(CalculateContext ctx, string alias, out object rel)
		{
			return inner_getValue(ctx, out rel);
		}

		protected abstract string inner_toSql(BuildContext ctx);

		bool IValue.isNeedHtmlEncode()
		{
			return true;
		}
		/// <summary>
		/// By default the period is ignored and the plain SQL is returned.
		/// </summary>
		protected virtual string inner_toSql(BuildContext ctx,DateTimePeriod period)
		{
			return inner_toSql(ctx);
		}
		
		/// <summary>
		/// False by default; FunctionValue and MethodValue return true.
		/// </summary>
		protected virtual bool inner_isNeedCalculate()
		{
			return false;
		}

		protected void changeContext(ParseContext ctx)
		{
		}

		protected void restoreContext(ParseContext ctx)
		{
		}
		protected void changeContext(BuildContext ctx)
		{
		}

		protected void restoreContext(BuildContext ctx)
		{
		}
		
		protected abstract Belronor.WiFiOwl.Model.ModelMember inner_getMember(CalculateContext ctx);
	}
}
