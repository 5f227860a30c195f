/*
 * A value that a condition can render as SQL or evaluate in memory. The `getValue` overloads
 * optionally take an alias and can also return a companion value through an out parameter. The
 * flags tell callers whether the value needs calculation, has reliability data or needs HTML
 * encoding.
 */
using System;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.Utils;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal interface IValue
	{
		string toSql(BuildContext ctx);
		string toSql(BuildContext ctx, DateTimePeriod period);

		bool isNeedCalculate();
		bool hasReliability();
		bool isNeedHtmlEncode();

		Type getType(CalculateContext ctx);

		object getValue(CalculateContext ctx);
		object getValue(CalculateContext ctx, out object rel);
		object getValue(CalculateContext ctx, string alias);
		object getValue(CalculateContext ctx, string alias, out object rel);

		ModelMember getMember(CalculateContext ctx);
	}
}
