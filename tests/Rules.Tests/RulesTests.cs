/*
 * Checks rule XML against the product model. Check wraps a condition fragment in a rule element
 * and passes it, with an actions string, to a new RulesImplementation's checkRuleConditions, which
 * throws ApplicationException when the input is invalid. One test passes a valid condition with a
 * Set action, then three invalid inputs whose exception messages are matched. The other runs every
 * predefined rule stored beside the model through the same check, with no actions.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Rules;
using Xunit;

namespace Rules.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Built once and shared by every Check call; its ModelPath also locates the predefined
        /// rules file.
        /// </summary>
        static readonly ModelProduct model = new ModelProduct();

        static void Check(string cond, string actions)
        {
            // Each check gets a freshly constructed checker, which is disposed as soon as the call
            // returns.
            using (RulesImplementation ri = new RulesImplementation())
                ri.checkRuleConditions(model, "<rule>" + cond + "</rule>", actions);
        }

        [Fact]
        public void RuleConditionsAndActionsAreCheckedAgainstTheModel()
        {
            const string cond = "<member>BasicAccessPoint.isNew</member><comparing>=</comparing><constant>1</constant>";
            Check(cond, "<actions><action><member>BasicAccessPoint.isNew</member><operation>Set</operation><value>0</value></action></actions>");

            // A boolean cannot be increased (CheckRule's own check).
            var e = Assert.Throws<ApplicationException>(() => Check(cond,
                "<actions><action><member>BasicAccessPoint.isNew</member><operation>Increase</operation><value>1</value></action></actions>"));
            Assert.Contains("\"Increase\" operation doesn't match", e.Message);
            // A string alone is not a condition (the rule checker's part).
            e = Assert.Throws<ApplicationException>(() => Check("<member>BasicAccessPoint.HostName</member>", ""));
            Assert.Contains("logical", e.Message);
            // A grouping bracket that is opened and never closed must be rejected.
            e = Assert.Throws<ApplicationException>(() => Check("<grouping>(</grouping>" + cond, ""));
            Assert.Contains("close round bracket is missed", e.Message);
        }

        [Fact]
        public void ShippedPredefinedRulesPassTheCheck()
        {
            // Setup's rule purge (Utils.checkExistingRules) deletes every stored rule that fails this check.
            XmlDocument doc = new XmlDocument();
            doc.Load(model.ModelPath + "wiFiPredefinedRules.xml");
            XmlNodeList rules = doc.SelectNodes("/rules/rule");
            // Guards the loop: if the XPath matched nothing, the foreach would pass without
            // checking a single rule.
            Assert.NotEmpty(rules);
            // Only the inner XML of the rule under each stored rule's RuleOperands token is
            // checked, with an empty actions string.
            foreach (XmlElement r in rules)
                Check(r.SelectSingleNode("token[@name='RuleOperands']/rule").InnerXml, "");
        }
    }
}
