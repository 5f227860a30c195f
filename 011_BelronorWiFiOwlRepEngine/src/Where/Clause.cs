/*
 * Holds where-clause conditions parsed from condition elements and divides them by
 * isNeedCalculate: the others are joined into SQL text, while those needing calculation are
 * evaluated through a CalculateContext.
 */
using System.Collections;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Where
{
	#region WhereClause
	class WhereClause
	{
		ArrayList m_conditions = new ArrayList();

		/// <summary>
		/// ctor
		/// </summary>
		public WhereClause(System.Xml.XmlNode whereNode, ParseContext pctx)
		{
			System.Xml.XmlNodeList condNodes = whereNode.SelectNodes("condition");
			foreach(System.Xml.XmlNode nCond in condNodes)
			{
				m_conditions.Add(pctx.parseConditionNode(nCond));
			}
		}

		/// <summary>
		/// Each condition is wrapped in parentheses and joined with AND, as in (a) AND (b); if no
		/// condition gives SQL, the result is null.
		/// </summary>
		public string toSql(BuildContext ctx)
		{
			string conds = null;

			foreach(Condition cond in m_conditions)
			{
				if(cond.isNeedCalculate())
					continue;

				string sCond = string.Format("({0})", cond.toSql(ctx));
				Str.concat(ref conds, sCond, " AND ");
			}

			return conds;
		}

		/// <summary>
		/// Only conditions needing calculation are checked here, so each condition is used by
		/// exactly one of toSql and getValue.
		/// </summary>
		public bool getValue(CalculateContext ctx)
		{
			foreach(Condition cond in m_conditions)
			{
				if(cond.isNeedCalculate() && cond.getValue(ctx) == false)
					return false;
			}
			return true;
		}
	}
	#endregion WhereClause

	abstract class Condition
	{
		public abstract bool getValue(CalculateContext ctx);
		public virtual bool isNeedCalculate()
		{//конкретные классы где это не так переопределяют метод
			return false;
		}

		public virtual string toSql(BuildContext ctx)
		{//sql - only for filter conditions
			if(isNeedCalculate())
				throw new GenericException("Invalid context: using calculate condition in SQL");

			return null;
		}
	}
}
