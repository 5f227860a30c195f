/*
 * Collects the rules of one category and counts the active ones for a label such as "Alerts
 * (2/5)".
 */
using System.Collections;

namespace Belronor.WiFiOwl.Rules
{
	/// <summary>
	/// Summary description for CategoryDefinition.
	/// </summary>
	public class CategoryDefinition
	{
		private int			rulesAll = 0;
		private int			rulesActive = 0;
		public string		name = null;
		public ArrayList	ruleList = null;


		public CategoryDefinition()
		{
			ruleList = new ArrayList();
		}

		public string RulesCategory
		{
			get { return string.Format("{0} ({1}/{2})", name, rulesActive, rulesAll); }
		}

		/// <summary>
		/// A rule counts as active only for "1" or "true" (case-sensitive). name is overwritten by
		/// each added rule's RuleCategory.
		/// </summary>
		public void add(RuleDefinition rule)
		{
			ruleList.Add(rule); rulesAll++;
			
			string active = rule.m_attrs["Active"];
			if (null != active && (0 == active.CompareTo("1") || 0 == active.CompareTo("true")))
				rulesActive++;

			name = string.Copy(rule.m_attrs["RuleCategory"]);
		}

	} // class CategoryDefinition
}
