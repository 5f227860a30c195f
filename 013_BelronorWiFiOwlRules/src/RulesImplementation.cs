/*
 * Exposes rule operations over one Configuration store that every public method shares. Each
 * method builds a Utils helper around m_conf; most then use checkRootInstances to find the Rules
 * root instance, and then read or write rule instances through m_conf. The reading methods walk
 * the instances under that root and scan each instance's attribute nodes for RuleCategory, Active,
 * Name and Description. They return their results as serialized XML strings. The writing methods
 * pass rule definitions to Utils, and setRule first maps a guid attribute to an existing instance;
 * m_conf is created in the constructor and released in Dispose.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

using System.Collections;

using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.Rules
{
	public class RulesImplementation: IDisposable 
    {
		/// <summary>
		/// Set only when Dispose(true) runs; once set, later Dispose calls skip releasing m_conf
		/// again.
		/// </summary>
		private bool disposed = false;
        /// <summary>
        /// Owned by this object and shared by every Utils, CfgContext and lookup created in the
        /// methods below.
        /// </summary>
        private Configuration m_conf = null;

        //----------------------------------------------------------------------------
		public RulesImplementation() 
        {
            m_conf = new Configuration();
        }
        //----------------------------------------------------------------------------
		public void Dispose() 
        {
			// Passing true marks the object disposed, so a second Dispose call does nothing.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
        //----------------------------------------------------------------------------

		private void Dispose(bool disposing) 
        {
			if(!disposed) 
            {
				if(disposing) 
                {
					disposed = true;
				}
				// m_conf is released whenever this branch runs, whether or not disposing is true.
				if (m_conf != null)
				{
					m_conf.Dispose();
				}
			}
		}
        //----------------------------------------------------------------------------
        public string getRuleCategories(IModelContext ctx)
        {
            int instance_product = 0;
            int instance_rules = 0;
            Utils utils = new Utils(m_conf);
            // Both counters start at zero and are filled by reference with root instance ids; only
            // instance_rules is used afterwards.
            utils.checkRootInstances(ctx, ref instance_product, ref instance_rules);

            
            //получить массив категорий
            ArrayList rulesCategoriesList = new ArrayList();
            // allCountsList and enableCountsList run parallel to rulesCategoriesList: index i
            // holds the total and the active rule counts for the category at index i.
            ArrayList allCountsList = new ArrayList();
            ArrayList enableCountsList = new ArrayList();

            System.Xml.XPath.XPathNavigator rulesInstances = m_conf.getMemberInstances(ctx, instance_rules, "Rules");

            // The // path selects every instance element anywhere in the navigator's document, not
            // only direct children.
            System.Xml.XPath.XPathNodeIterator it1 = rulesInstances.Select("//instance");
            System.Xml.XPath.XPathNavigator attrInstances = null;
            System.Xml.XPath.XPathNodeIterator it2 = null;

			while (it1.MoveNext())
			{
                //извлечь категорию
				int iRuleInstance = System.Convert.ToInt32(it1.Current.GetAttribute("id",""));
				attrInstances = m_conf.getAttributes(ctx, iRuleInstance);
				it2 = attrInstances.Select("//attribute");
                bool isRuleActive = false;
                // Stays -1 when the rule has no RuleCategory attribute with a child value, and
                // such a rule is left out of all counts.
                int iCategoryInstance = -1;

				while (it2.MoveNext())
				{
					string attrName = it2.Current.GetAttribute("name","");
					if ("RuleCategory" == attrName)
					{
						System.Xml.XPath.XPathNavigator nav = it2.Current;
						// Moving to the first child reaches the attribute's value node; an
						// attribute element with no children leaves the category unset.
						if (nav.MoveToFirstChild())
						{
							string categoryName = nav.Value;
							// Linear search by exact string, and a new category is appended, so
							// categories keep the order in which rules first mention them.
							// Example: rules with categories A, B, A build the list [A, B], and
							// the third rule gets index 0.
							if (-1 == (iCategoryInstance = rulesCategoriesList.IndexOf(categoryName)))
							{
								rulesCategoriesList.Add(categoryName);
								iCategoryInstance = rulesCategoriesList.IndexOf(categoryName);
							}
						}

					}
					else if ("Active" == attrName)
					{
						System.Xml.XPath.XPathNavigator nav = it2.Current;
						if (nav.MoveToFirstChild())
						{
							string active = nav.Value;
							// Only the exact string "1" counts as active; any other value, or a
							// missing Active attribute, leaves the rule inactive.
							if ("1" == active)
							{
								isRuleActive = true;
							}
						}
					}
				}

				//учесть её в подсчёте
                if (-1 == iCategoryInstance)
                    continue;
                // When a rule carries a single RuleCategory, a newly found category sits exactly
                // one slot past the end of the count lists, so adding one zero pair keeps them
                // aligned with the category list.
                if (allCountsList.Count < (iCategoryInstance + 1))
                {
                    allCountsList.Add(0);
                    enableCountsList.Add(0);
                }

                // Example: three rules in category A, two of them with Active 1, end with enable 2
                // and all 3, rendered below as "A (2/3)".
                if (isRuleActive)
                    enableCountsList[iCategoryInstance] = (int)enableCountsList[iCategoryInstance] + 1;
                
                allCountsList[iCategoryInstance] = (int)allCountsList[iCategoryInstance] + 1;
            }

            //выстроить хмл
            System.Xml.XmlDocument ret = new System.Xml.XmlDocument();
            // Starts from an empty root element so categories can be appended as children; with no
            // rules the result is just that root.
            ret.Load(new StringReader("<RulesCategories/>"));
            foreach (string category in rulesCategoriesList)
            {
                XmlElement err = ret.CreateElement("RulesCategory");

                XmlAttribute attr = ret.CreateAttribute("name");
                attr.Value = category;
                err.Attributes.Append(attr);

                // Category names are unique in the list, so this lookup finds the slot for the
                // matching counts.
                int i = rulesCategoriesList.IndexOf(category);
                err.InnerText = 
                    String.Format("{0} ({1}/{2})", category, enableCountsList[i], allCountsList[i]);

                ret.DocumentElement.AppendChild(err);
            }

            StringWriter stringWriter = new StringWriter();
            ret.Save(stringWriter);
            return stringWriter.ToString();
        }
        //----------------------------------------------------------------------------
        public string getRules(IModelContext ctx, string categoryName)
        {
            int instance_product = 0;
            int instance_rules = 0;
            Utils utils = new Utils(m_conf);
            // Resolves the Rules root id the same way as getRuleCategories.
            utils.checkRootInstances(ctx, ref instance_product, ref instance_rules);

            System.Xml.XPath.XPathNavigator rulesInstances = m_conf.getMemberInstances(ctx, instance_rules, "Rules");

            System.Xml.XPath.XPathNodeIterator it1 = rulesInstances.Select("//instance");
            System.Xml.XPath.XPathNavigator attrInstances = null;
            System.Xml.XPath.XPathNodeIterator it2 = null;

            System.Xml.XmlDocument ret = new System.Xml.XmlDocument();
            ret.Load(new StringReader("<Rules/>"));
			while (it1.MoveNext())
			{
				int iRuleInstance = System.Convert.ToInt32(it1.Current.GetAttribute("id",""));
				attrInstances = m_conf.getAttributes(ctx, iRuleInstance);
				it2 = attrInstances.Select("//attribute");
                bool isRuleActive = false;
                string ruleName = string.Empty;
                // Name and Description default to empty strings, so a matching rule without them
                // still yields a Rule element with empty text and an empty description attribute.
                string ruleDescriptionl = string.Empty;
                
                // Becomes true only when the rule's RuleCategory value equals categoryName; rules
                // without a category never match.
                bool bRightCategory = false;

				while (it2.MoveNext())
				{
					string attrName = it2.Current.GetAttribute("name","");
					if ("RuleCategory" == attrName)
					{
						System.Xml.XPath.XPathNavigator nav = it2.Current;
						if (nav.MoveToFirstChild())
						{
							string category = nav.Value;
                            // The string comparison is ordinal and case-sensitive; on a mismatch
                            // the scan of this rule's attributes stops, and attributes after it
                            // are not read.
                            if (categoryName != category)
                            {
                                //не правильная категория
                                break;
                            }
                            bRightCategory = true;
						}
					}
					else
                    if ("Active" == attrName)
                    {
                        System.Xml.XPath.XPathNavigator nav = it2.Current;
                        if (nav.MoveToFirstChild())
                        {
                            string active = nav.Value;
                            if ("1" == active)
                            {
                                isRuleActive = true;
                            }
                        }

                    }
                    else if ("Name" == attrName)
                    {
                        System.Xml.XPath.XPathNavigator nav = it2.Current;
                        if (nav.MoveToFirstChild())
                        {
                            ruleName = nav.Value;
                        }

                    }
                    else if ("Description" == attrName)
                    {
                        System.Xml.XPath.XPathNavigator nav = it2.Current;
                        if (nav.MoveToFirstChild())
                        {
                            ruleDescriptionl = nav.Value;
                        }
                    }
                }
                
                // Example: for categoryName "Security", a rule with RuleCategory Security, Active
                // 1, Name X and Description D yields a Rule element with text X, active "1" and
                // description D.
                if (bRightCategory)
                {
                    XmlElement err = ret.CreateElement("Rule");
                    err.InnerText = ruleName;

                    XmlAttribute attr = ret.CreateAttribute("active");
                    if (isRuleActive)
                        attr.Value = "1";
                    else
                        attr.Value = "0";
                    err.Attributes.Append(attr);

                    attr = ret.CreateAttribute("description");
                    attr.Value = ruleDescriptionl;
                    err.Attributes.Append(attr);

                    ret.DocumentElement.AppendChild(err);

                }
                
            }

            StringWriter stringWriter = new StringWriter();
            ret.Save(stringWriter);
            return stringWriter.ToString();
        }
		//----------------------------------------------------------------------------
		public RulesList getAllRules(IModelContext model)
		{
			Utils utils = new Utils(m_conf);
			// Delegates entirely to Utils; unlike the other readers, it returns a RulesList object
			// rather than an XML string.
			return utils.internalGetAllRules(model);
		}
		//----------------------------------------------------------------------------
		public string getRule(IModelContext ctx, string ruleName)
		{
			// A null or empty name returns an empty string without touching the store.
			if ((ruleName == null)||(String.Empty == ruleName))
				return String.Empty;

			Utils utils = new Utils(m_conf);
			// The last argument selects what internalGetRule returns: 0 here, 1 in
			// getRuleConditions and 2 in getRuleOtherActions.
			return utils.internalGetRule(ctx, ruleName, 0);
		}
		//----------------------------------------------------------------------------
		public void setRule(IModelContext ctx, string ruleDefinition)
		{
            Utils utils = new Utils(m_conf);

            //получим id правила из определения
            XmlDocument def = new XmlDocument();
            // The definition must be well-formed XML; Load throws on invalid text before anything
            // is written.
            def.Load(new StringReader(ruleDefinition));
            
            // Only the guid attribute of the root element is used to find an existing rule.
            XmlAttribute gutAttr = def.DocumentElement.Attributes["guid"];
            if (null == gutAttr)
            {
                //нету гута, нех выпендриваться - сохраняем как "новое"
                utils.processRuleForDb(ctx, -1, ruleDefinition);
                return;
            }

			// new Guid throws FormatException if the attribute text is not a valid GUID.
			Guid g = new Guid(gutAttr.Value);

            Instance iRule = m_conf.getInstance(ctx, g);
            
            // A guid with no matching instance is reported as a rule deleted elsewhere and raises
            // ApplicationException instead of recreating the rule.
            if (null == iRule)
            {
                ApplicationException ex = null;
                ex = new ApplicationException("An error occured while saving a rule: the rule was deleted by someone earlier.");
                throw ex;
            }

            // Passes the existing instance id; -1 is the value used above and in setRuleAsNew to
            // save a rule as new.
            utils.processRuleForDb(ctx, iRule.Id , ruleDefinition);

		}
		//----------------------------------------------------------------------------
		public string setRuleAsNew(IModelContext model, string ruleDefinition)
		{
			Utils utils = new Utils(m_conf);
			// Any guid in the definition is not looked up here; -1 is always passed and the string
			// returned by processRuleForDb is handed back.
			return utils.processRuleForDb(model, -1, ruleDefinition);
		}
		//----------------------------------------------------------------------------
		public void deleteRule(IModelContext ctx, string ruleName)
		{
            string guid;
            Utils utils = new Utils(m_conf);
            // Looks the rule up by name; the guid out value is not used here, and -1 means no rule
            // matched.
            int iInstance = utils.getIdOfTheRule(ctx, ruleName, out guid);

            if(-1 == iInstance)
            {
                ApplicationException ex = null;
                ex = new ApplicationException("An error occured while deleting a rule: the rule was deleted by someone earlier.");
                throw ex;
            }

            // Removal runs only after the lookup has found an instance id.
            m_conf.removeInstance(ctx, iInstance);
		}
        //----------------------------------------------------------------------------
        public string getRuleConditions(IModelContext ctx, string ruleName)
        {
            Utils utils = new Utils(m_conf);
            return utils.internalGetRule(ctx, ruleName, 1);
        }
        //----------------------------------------------------------------------------
        public string getRuleOtherActions(IModelContext ctx, string ruleName)
        {
            Utils utils = new Utils(m_conf);
            return utils.internalGetRule(ctx, ruleName, 2);
        }
        //----------------------------------------------------------------------------
        public void setRuleConditions(IModelContext ctx, string ruleName, string conditionsDefinition)
        {

			// Validation runs before the store is touched, with an empty string for the actions
			// part, so an exception raised by the check stops the update.
			checkRuleConditions(ctx.Model, conditionsDefinition, "");
			Utils utils = new Utils(m_conf);
			// The last argument names the rule member to replace; setRuleOtherActions passes
			// OtherActions instead.
			utils.internal_setRuleMember(ctx, ruleName, conditionsDefinition, "RuleOperands");
        }
        //----------------------------------------------------------------------------
        public void setRuleOtherActions(IModelContext ctx, string ruleName, string actionsDefinition)
        {
			CheckRule checkRule = new CheckRule(ctx.Model);
            Utils utils = new Utils(m_conf);
            utils.internal_setRuleMember(ctx, ruleName, actionsDefinition, "OtherActions");
        }
        //----------------------------------------------------------------------------
		public void checkRuleConditions(Belronor.WiFiOwl.Model.ModelProduct model, string conditionsDefinition, string actionsDefinition)
        {

			// A new CheckRule is built on each call from the model product passed in.
			CheckRule checkRule = new CheckRule(model);
			checkRule.checkConditions(conditionsDefinition, actionsDefinition);
        }
        //----------------------------------------------------------------------------
        public void addPredefinedRules(IModelContext model)
        {
            // All the work happens in the PredefinedRules constructor, and the created object is
            // then discarded.
            new PredefinedRules(new CfgContext(model, m_conf));
        }
        //----------------------------------------------------------------------------
        public void export(IModelContext ctx, System.Xml.XmlWriter writer)
        {
            int instProd = 0;
            int instRules = 0;
            Utils utils = new Utils(m_conf);
            utils.checkRootInstances(ctx, ref instProd, ref instRules);
            // Writes the subtree under the Rules root instance to the given writer; the last
            // argument is passed as null.
            m_conf.export(ctx, instRules, writer, null);
        }
        //----------------------------------------------------------------------------
        public string getTimestamp(IModelContext ctx)
        {
            int instProd = 0;
            int instRules = 0;
            Utils utils = new Utils(m_conf);
            utils.checkRootInstances(ctx, ref instProd, ref instRules);
			// Reports the Timestamp of the Rules root instance, not of any single rule.
			Instance i = m_conf.getInstance(ctx, instRules);
			return i.Timestamp;
        }
        //----------------------------------------------------------------------------
        public string getAffections(IModelContext ctx, string ruleDefinition)
        {
			Utils utils = new Utils(m_conf);

			// Passes the raw rule definition string to Utils and returns its result unchanged.
			return utils.getAffections(ctx, ruleDefinition);
        }
        //----------------------------------------------------------------------------
    }
}
