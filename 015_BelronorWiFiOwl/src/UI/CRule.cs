using System;
using System.Collections;
using System.Xml;

using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Rules;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	/// Helpers for the rule pages: rule flags are kept as "1"/"0" strings.
	/// </summary>
	public class CRule
	{
		public static string BoolToDigStr(bool value)
		{
			return value ? "1" : "0";
		}

		public static bool digStrToBool(string value)
		{
			return value == "1";
		}

		/// <summary>
		/// Appends the name, active flag ("1"/"0") and description of each rule of the category.
		/// </summary>
		public static void GetRules(string category, ref ArrayList names, ref ArrayList comms, ref ArrayList descr, IModelContext ctx, RulesImplementation rules)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(rules.getRules(ctx, category));
			foreach (XmlElement rule in doc.DocumentElement.SelectNodes("Rule"))
			{
				names.Add(rule.InnerText);
				comms.Add(rule.GetAttribute("active"));
				descr.Add(rule.GetAttribute("description"));
			}
		}
	}
}
