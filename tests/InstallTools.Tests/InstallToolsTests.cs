/*
 * Checks the install tools and the alert rule Checker. Each licence-related member of InstallTools
 * is expected to throw NotSupportedException. ListAvailableNetworks returns a flat list of address
 * and mask pairs. Checker is built from rule XML made of typed tokens; when the tokens don't form
 * a valid condition it throws ApplicationException, or ParseException for alert templates. The
 * thrown message or StopPosition shows where parsing stopped. The model is loaded lazily, once,
 * and shared by the tests that need it.
 */
using System;
using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.Alerts;
using ModelProduct = Belronor.WiFiOwl.Model.ModelProduct;
using Xunit;
using Tools = Belronor.WiFiOwl.InstallTools.InstallTools;

namespace InstallTools.Tests
{
    public class InstallToolsTests
    {
        /// <summary>
        /// Lazy defers loading until a test first reads Value, so the licence and network tests
        /// never load the model.
        /// </summary>
        static readonly Lazy<ModelProduct> s_model = new Lazy<ModelProduct>(() => new ModelProduct());

        [Fact]
        public void LicenceMembersRefuse()
        {
            DateTime d = DateTime.Now;
            // The values passed do not matter; each call is only expected to refuse.
            byte[] id = new byte[100];
            Action[] calls = {
                () => Tools.encrypt("a"), () => Tools.decrypt("a"), () => Tools.getKeyModifyDate("CLSID"),
                () => Tools.installationIDToHash(id), () => Tools.getDateFromInstallationID(id),
                () => Tools.getDateFromInstallationIDHash("a"), () => Tools.getCurrentInstallationID(d),
                () => Tools.compareInstallationIDs(id, id, true), () => Tools.compareInstallationIDHashs("a", "a", true),
                () => Tools.generateLicense(true, 1, 3, d, "a"), () => Tools.getLicenseInfo("a", d) };
            foreach (Action call in calls)
                Assert.Throws<NotSupportedException>(call);
        }

        [Fact]
        public void ListAvailableNetworksGivesAddressAndMaskPairs()
        {
            ArrayList list = Tools.ListAvailableNetworks();
            int i = list.IndexOf("127.0.0.1");
            // Even indices hold addresses and the following odd index holds that address's mask,
            // so the loopback address must sit at an even index.
            Assert.True(i >= 0 && i % 2 == 0);
            Assert.Equal("255.0.0.0", list[i + 1]);
        }

        [Fact]
        public void PredefinedAndFullConditionsPassTheChecker()
        {
            // One condition uses every token kind: grouping, members, arithmetic, comparing with
            // >, in and between, and the logical or, not and and, ending with a boolean member on
            // its own. The constructor throws on an invalid rule, so reaching the next line is the
            // check.
            new Checker("<rule><grouping>(</grouping><member>AccessPoint.SysUpTime</member><arithmetical>+</arithmetical><constant>2</constant>"
                + "<grouping>)</grouping><arithmetical>*</arithmetical><constant>3</constant><comparing>&gt;</comparing><constant>4</constant>"
                + "<logical>or</logical><logical>not</logical><member>Site.Name</member><comparing>in</comparing><constant>\"a\",\"b\"</constant>"
                + "<logical>and</logical><member>AccessPoint.SysUpTime</member><comparing>between</comparing><constant>1, 5</constant>"
                + "<logical>and</logical><member>WiFiClient.isNew</member></rule>", "", s_model.Value);
            XmlDocument doc = new XmlDocument();
            doc.Load(s_model.Value.ModelPath + "wiFiPredefinedRules.xml");
            // Predefined rules keep their conditions inside a RuleOperands token. NotEmpty makes
            // sure the loop below is not passing over an empty list.
            XmlNodeList rules = doc.SelectNodes("/rules/rule/token[@name='RuleOperands']/rule");
            Assert.NotEmpty(rules);
            foreach (XmlNode rule in rules)
                new Checker(rule.OuterXml, "", s_model.Value);
        }

        [Theory]
        [InlineData("<grouping>(</grouping><member>WiFiClient.isNew</member><comparing>=</comparing><constant>1</constant>", "\")\" is expected at position 22.")]
        [InlineData("<member>WiFiClient.isNew</member><comparing>=</comparing><member>Site.Name</member>", "an operand of the same type is expected at position 19.")]
        [InlineData("<member>WiFiClient.isNew</member><comparing>=</comparing><constant>1</constant><logical>and</logical><member>Site.Name</member>", "a logical operand is expected at position 25.")]
        [InlineData("<member>WiFiClient.isNew</member><comparing>between</comparing><constant>1</constant>", "\"between\" needs two constants at position 25.")]
        public void CheckerReportsTheMistakeAndItsPosition(string tokens, string message)
        {
            // The second constructor argument is put in front of the message, as the expected
            // "err: " shows.
            ApplicationException e = Assert.Throws<ApplicationException>(() => new Checker("<rule>" + tokens + "</rule>", "err: ", s_model.Value));
            Assert.Equal("err: " + message, e.Message);
        }

        [Fact]
        public void CheckAlertTemplateGivesTheStopPosition()
        {
            // The Organization class's default alert template must parse.
            Checker.checkAlertTemplate(s_model.Value.ModelClasses["Organization"].AllMembersEx["AlertDefaultTemplate"].DefaultValue);
            // The doubled %% after 100 is accepted as valid template text.
            Checker.checkAlertTemplate("Rule %Rule.Name% at 100%%");
            // In "Rule %Rule Name%" the space inside the name is at index 10 counting from 0,
            // which is where parsing stops.
            Assert.Equal(10, Assert.Throws<ParseException>(() => Checker.checkAlertTemplate("Rule %Rule Name%")).StopPosition);
            // "Rule %RuleName" is 14 characters long and has no closing %, so parsing stops at 14,
            // the end of the string.
            Assert.Equal(14, Assert.Throws<ParseException>(() => Checker.checkAlertTemplate("Rule %RuleName")).StopPosition);
        }
    }
}
