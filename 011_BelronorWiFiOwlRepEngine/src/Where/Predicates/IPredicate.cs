/*
 * Renders a predicate as SQL from its parameter values, keyed by parameter name.
 */
using System.Collections;

using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Where.Predicates
{
	internal interface IPredicate
	{
		string toSql(BuildContext ctx, Hashtable pars);
	}
}
