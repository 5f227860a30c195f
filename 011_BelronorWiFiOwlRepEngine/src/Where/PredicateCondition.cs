/*
 * A named predicate condition read from XML. The `name` attribute selects the `IPredicate`
 * implementation. Each `with-parameter` child is stored under its name, with its parsed `value`.
 * Only the SQL form is supported, through the predicate's `toSql`.
 */
using System;
using System.Collections;
using System.Xml;

using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Where.Predicates;

namespace Belronor.WiFiOwl.RepEngine.Where
{
	internal class PredicateCondition : Condition
	{
		public PredicateCondition(ParseContext pctx, XmlNode predNode)
		{
			string type = predNode.Attributes["name"].Value;
			// Any name other than the two listed throws `InvalidTermException`.
			switch(type)
			{
				case "isMemberOf":
					m_predicate =  new IsMemberOfPredicate();
					break;
				case "isTimeInPeriod":
					m_predicate = new IsTimeInPeriodPredicate();
					break;
				default:
					throw new InvalidTermException("predicate name", type);
			}

			XmlNodeList pl = predNode.SelectNodes("with-parameter");
			foreach(XmlNode pn in pl)
			{
				string t = pn.Attributes["name"].Value;
				XmlNode vn = pn.SelectSingleNode("value");
				// `Hashtable.Add` throws if two parameters share the same name.
				m_pars.Add(t, pctx.parseValueNode(vn));
			}
		}

		public override string toSql(BuildContext ctx)
		{
			return m_predicate.toSql(ctx, m_pars);
		}

		public override bool getValue(CalculateContext ctx)
		{
			// Evaluating the condition in memory always throws.
			throw new System.Exception("Invalid context");
		}

		IPredicate m_predicate;
		Hashtable m_pars = new Hashtable();
	}
}
