/*
 * Reads a rules XML file from the model directory and merges each top-level rule into the
 * configuration store. A rule is inserted when no stored rule has its name, and updated when a
 * stored rule's compared attributes differ. The constructor drives an XmlTextReader loop and
 * passes each element start, text node and end tag to one of three handlers. These handlers share
 * the reader, a set of flags and m_outDoc, in which each rule is rebuilt as a root element holding
 * attribute elements that each hold element children. At a rule's closing tag that document goes
 * to the store as an XPathNavigator. After the file is read, the global default alert template is
 * reset and the new and existing rule counts are logged.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;
using System.Security;
using System.ComponentModel;

namespace Belronor.WiFiOwl.Rules
{
	public class PredefinedRules
	{
        private Belronor.WiFiOwl.Config.ICfgContext m_ctx = null;
		private ModelProduct m_model = null;
		private Configuration m_conf = null;

        /// <summary>
        /// Filled by checkRootInstances; the constructor stops with an exception when either stays
        /// 0. m_rootId is where alert receivers are looked up, and m_rootRulesId is the parent of
        /// every inserted rule.
        /// </summary>
        private int m_rootId = 0;
        private int m_rootRulesId = 0;

        /// <summary>
        /// Set when a RuleOperands or OtherActions attribute element opens, and cleared at the
        /// first closing "token" tag after that. While set, nested markup and text are gathered
        /// into a string instead of becoming element nodes.
        /// </summary>
        private bool m_bIsConditionNow = false;
        private string m_conditionText = string.Empty;
        private bool m_bIsOtherActionsNow = false;
        private string m_otherActionsText = string.Empty;

        /// <summary>
        /// Reset to an empty root element at each rule start, so it only ever holds the attributes
        /// of the rule being read.
        /// </summary>
        private XmlDocument m_outDoc = null;
        private XmlTextReader m_reader = null;

        /// <summary>
        /// The text of the rule's Name attribute element. It is the key used to find the rule in
        /// m_rulesList when the rule's end tag is reached, and it is cleared at each rule start.
        /// </summary>
        private string m_currentName = null;
        private bool m_bIsNameNow = false;

        /// <summary>
        /// Left null until the first insert needs it, then reused for every later inserted rule.
        /// </summary>
        private System.Collections.ArrayList m_receiversList = null;

        private int m_countNew = 0;
        private int m_countOld = 0;

        /// <summary>
        /// Loaded before parsing, and loaded again after each insert so the new rule can be found
        /// by name.
        /// </summary>
        private RulesList m_rulesList = null;
		//------------------------------------------------
		public PredefinedRules(Belronor.WiFiOwl.Config.ICfgContext ctx)
		{
			m_model = ctx.Model;
			m_conf = ctx.Cfg;
            m_ctx = ctx;

			int nid;
			// nid ties this start entry to the writeOk entry at the end of the constructor; an
			// exception skips that entry.
			Log.writeStart(out nid, LogLevel.la_Admin,"Predefined rules are being added to the database");

			Utils utils = new Utils(m_conf);
			//
			// Retrieve root instances
			utils.checkRootInstances (ctx, ref m_rootId, ref m_rootRulesId);

			if (m_rootId == 0)
			{
				throw new System.ApplicationException("A fatal error occured [addPredefinedRules]: there is no root instance.");
			}

			if (m_rootRulesId == 0)
			{
				throw new System.ApplicationException("A fatal error occured [addPredefinedRules]: there are no root rules.");
			}
            //
            // Load all rules
            m_rulesList = new RulesList();
            // Must be loaded before the read loop, because each rule's end tag compares against
            // it.
            m_rulesList.load(m_ctx);
            //
            // Open the source xml file and load all elements 
			string s = m_model.ModelPath + "wiFiPredefinedRules.xml" ;
            m_outDoc = new XmlDocument();
			try
			{
				m_reader = new XmlTextReader(s);
				// With no resolver, the reader resolves no external resources named in the file.
				m_reader.XmlResolver = null;
				m_reader.WhitespaceHandling = WhitespaceHandling.None;

				// The handlers read m_reader directly, so each one must run while the reader is
				// still on the node it handles.
				while (m_reader.Read() )
				{
					switch (m_reader.NodeType)
					{
					case XmlNodeType.Element:
						readXmlElement();
						break;
					case XmlNodeType.Text:
						readXmlText();
						break;
					case XmlNodeType.EndElement:
						readXmlEndElement();
						break;
					default:
						break;
					}
				}
                //
                // Update Default Alert Template attribute
                updateDefaultAlertTemplate();
			}
			catch (Exception e)
			{
				throw e;
			}
			catch
			{
				// Reached only for thrown objects not derived from System.Exception, because the
				// clause above catches all others.
				System.ApplicationException exc = new System.ApplicationException("A fatal error occured while reading wiFiPredefinedRules.xml");
				throw exc;
			}
			finally
			{
				// Runs on success and on failure, so the file is released either way.
				if (m_reader != null) m_reader.Close();
			}
            Log.writeOk(nid, LogLevel.la_Admin, "{0} predefined rules added, {1} rules already exist in the database", m_countNew, m_countOld);
		}

        //------------------------------------------------
        // Processes the element start tag 
        //------------------------------------------------
        private void readXmlElement()
        {
            // Clears the AttrValue cache so it reads this element's attributes; the cached value
            // then holds for the rest of this call.
            attrValue = null;

            if ("rules" == m_reader.Name)
            {
                return;
            }
            // A rule element at depth 1 is a direct child of the document element and starts a new
            // rule. Rule elements at other depths fall through to the checks below.
            if ("rule" == m_reader.Name && 1 == m_reader.Depth)
            {
                m_outDoc.Load(new StringReader("<root/>"));
                m_currentName = null;
                m_bIsNameNow = false;
                return;
            }
            // An element whose first attribute is name="…" with one of these nine values becomes
            // an attribute element carrying that name; the text that follows then fills it through
            // readXmlText. For example, name="Severity" with text 3 gives an attribute named
            // Severity that holds one element with text 3.
            if ( "RuleCategory" == AttrValue
              || "Name" == AttrValue
              || "Description" == AttrValue
              || "Severity" == AttrValue
              || "EvaluationPeriod" == AttrValue
              || "Active" == AttrValue
              || "AlertTemplate" == AttrValue
              || "RuleOperands" == AttrValue
              || "OtherActions" == AttrValue ) 
            {
                // Attribute
                XmlElement outAttr = m_outDoc.CreateElement("attribute");
                XmlAttribute outAttrName = m_outDoc.CreateAttribute("name");
                outAttrName.Value = AttrValue;
                outAttr.Attributes.Append(outAttrName);
                m_outDoc.DocumentElement.AppendChild(outAttr);

                // RuleOperands and OtherActions start a fresh gathered string, and Name marks the
                // next text node as the rule name.
                if ("RuleOperands" == AttrValue)
                {   
                    m_bIsConditionNow = true;
                    m_conditionText = string.Empty;
                }
                else if ("OtherActions" == AttrValue)
                {   
                    m_bIsOtherActionsNow = true;
                    m_otherActionsText = string.Empty;
                }
                else if ("Name" == AttrValue)
                {
                    m_bIsNameNow = true;
                }
                return;
            }
            //
            // Condition element
            if (m_bIsConditionNow)
            {
                    m_conditionText += "<" + m_reader.Name + ">";
            }
            //
            // Other Actions element
            if (m_bIsOtherActionsNow)
            {
                    m_otherActionsText += "<" + m_reader.Name + ">";
            }
        }
        //------------------------------------------------
        // Processes the element text, if any
        //------------------------------------------------
        private void readXmlText()
        {
            if (m_bIsConditionNow)
            {
                // Text is escaped so the gathered string stays well-formed markup; for example
                // "a<b" becomes "a&lt;b".
                m_conditionText += SecurityElement.Escape(m_reader.Value);
            }
            else if (m_bIsOtherActionsNow)
            {
                m_otherActionsText += SecurityElement.Escape(m_reader.Value);
            }
            else
            {
                //
                // Element

                XmlElement elem = m_outDoc.CreateElement("element");
                elem.InnerText = m_reader.Value;
                XmlElement n = (XmlElement)m_outDoc.DocumentElement.LastChild;
                n.AppendChild(elem);
            }
            //
            // Name
            if (m_bIsNameNow)
            {
                m_bIsNameNow = false;
                m_currentName = m_reader.Value;
            }
        }
        //------------------------------------------------
        // Processes the element end tag 
        //------------------------------------------------
        private void readXmlEndElement()
        {
            if ("rule" == m_reader.Name && 1 == m_reader.Depth)
            {
                // "Since" value
                XmlElement e = m_outDoc.CreateElement("attribute");
                XmlAttribute a = m_outDoc.CreateAttribute("name");
                a.Value = "Since";
                e.Attributes.Append(a);
                m_outDoc.DocumentElement.AppendChild(e);

                e = m_outDoc.CreateElement("element");
                e.InnerText = (DateTime.Now).ToString(new System.Globalization.CultureInfo("en-US", false).DateTimeFormat);
                XmlElement n = (XmlElement)m_outDoc.DocumentElement.LastChild;
                n.AppendChild(e);

                // Search the rule with the same name.
                RuleDefinition rule = new RuleDefinition();
                // A null result means no stored rule has this name, so the rule is inserted.
                rule = m_rulesList.m_rules[m_currentName] as RuleDefinition;
                if (rule == null)
                {
                    //
                    // Insert new rule
                    m_conf.addMemberInstance(m_ctx, m_rootRulesId, "Rules", "Rule", m_outDoc.CreateNavigator());
                    //
                    // Receivers of the new rule
                    if (m_receiversList == null)
                    {
                        m_receiversList = populateReceiverList();
                    }
                    //
                    // Reloads rules list for newly inserted rule
                    m_rulesList.load(m_ctx);
                    //
                    // Load rule from database
                    rule = m_rulesList.m_rules[m_currentName] as RuleDefinition;
                    //
                    // Actions
                    foreach (string receiver in m_receiversList)
                    {
                        // Each alert receiver gets one action on the new rule, with SmtpTransport
                        // set to "1". These actions stay in memory until rule.save runs.
                        ActionDefinition ra = new ActionDefinition();
                        ra.m_attrs = new RuleAttributes(ra);
                        ra.m_attrs["Receiver"] = receiver;
                        ra.m_attrs["SmtpTransport"] = "1";

                        if (rule.m_ruleActions == null)
                        {
                            rule.m_ruleActions = new ArrayList();
                        }
                        rule.m_ruleActions.Add(ra);    
                    }

                    // The reloaded rule has a GUID, so save takes its update branch, which does
                    // not reset Predefined to "0" as the insert branch does.
                    rule.m_attrs["Predefined"] = "1";

                    rule.save(m_ctx);

                    m_countNew++;
                }
                else
                {
                    //
                    // Search attribute
                    bool bDifferent = false;
                    // Compares each attribute except Active, EvaluationPeriod and Since with the
                    // stored value, and stops at the first difference. An empty attribute element
                    // counts as an empty string, so a stored null also counts as different; a file
                    // Severity of "3" against a stored "2" triggers an update.
                    XmlNodeList list = m_outDoc.DocumentElement.SelectNodes("//root/attribute");
                    foreach (XmlElement el in list)
                    {
                        string name = el.GetAttribute("name");
                        if (null != name
                         && string.Empty != name
                         && "Active" != name
                         && "EvaluationPeriod" != name
                         && "Since" != name
                         && rule.m_attrs[name] != (null == el.FirstChild ? string.Empty : el.FirstChild.InnerText))
                        {
                            bDifferent = true;
                            break;  
                        }
                    }
                    if (bDifferent)
                    {
                        // Active, EvaluationPeriod and Since are kept before the update and
                        // written back after the reload. Values changed in the store therefore
                        // survive the update from the file.
                        string active = rule.m_attrs["Active"];
                        string evalPeriod = rule.m_attrs["EvaluationPeriod"];
                        string since = rule.m_attrs["Since"];
                        //
                        // Update rule
                        bool bStop;
                        m_conf.updateAttributes(m_ctx, rule.m_id, m_outDoc.CreateNavigator(), out bStop);
                        //
                        // Retrieve rule attributes
                        rule.load(m_ctx, rule.m_guid);

                        rule.m_attrs["Predefined"] = "1"; 
                        rule.m_attrs["Active"] = active;
                        rule.m_attrs["EvaluationPeriod"] = evalPeriod;
                        rule.m_attrs["Since"] = since;

                        rule.save(m_ctx);
                    }

                    // An existing rule is counted here whether or not it was changed.
                    m_countOld++;
                }
                return;
            }
            //
            // Condition element
            if (m_bIsConditionNow)
            {
                // The first closing "token" tag ends gathering, and its own end tag is not added.
                // The gathered string becomes one element under the RuleOperands attribute.
                if ("token" == m_reader.Name)
                {
                    m_bIsConditionNow = false;
                    XmlElement elem = m_outDoc.CreateElement("element");
                    elem.InnerText = m_conditionText;
                    XmlElement n = (XmlElement)m_outDoc.DocumentElement.LastChild;
                    n.AppendChild(elem);
                    return;
                }
                m_conditionText += "</" + m_reader.Name + ">";
                return;
            }
            //
            // Other Actions element
            if (m_bIsOtherActionsNow)
            {
                if ("token" == m_reader.Name)
                {
                    m_bIsOtherActionsNow = false;
                    XmlElement elem = m_outDoc.CreateElement("element");
                    // Unlike the condition, the gathered actions markup is wrapped in a single
                    // actions root element.
                    elem.InnerText = "<actions>" + m_otherActionsText + "</actions>";
                    XmlElement n = (XmlElement)m_outDoc.DocumentElement.LastChild;
                    n.AppendChild(elem);
                    return;
                }
                m_otherActionsText += "</" + m_reader.Name + ">";
                return;
            }
        }

        /// <summary>
        /// Null means the current element's attributes have not been read yet; readXmlElement
        /// resets it at each element start.
        /// </summary>
        string attrValue = null;
        /// <summary>
        /// Returns the element's first attribute value only if that attribute is "name". If the
        /// first attribute has another name, this stays null. The reader is moved back to the
        /// element. With no attributes the value becomes an empty string.
        /// </summary>
        private string AttrValue
        {
            get
            {
                if (null == attrValue)
                {
                    if( m_reader.MoveToNextAttribute() )
                    {
                        if( "name" == m_reader.Name)
                        {
                            attrValue = m_reader.Value;
                        }
                    }
                    else
                    {
                        attrValue = string.Empty;
                    }
                    // Moving back to the element matters because readXmlElement then uses
                    // m_reader.Name as the tag name when it gathers markup.
                    m_reader.MoveToElement();
                }        
                return attrValue;
            }
        }
        //------------------------------------------------
        // Collects the names of all alert receivers of the system
        //------------------------------------------------
		private ArrayList populateReceiverList()
		{
			// Takes the AlertReceivers members of the root instance and reads each member's
			// attributes by its id.
			XPathNavigator naviReceivers = m_conf.getMemberInstances(m_ctx, m_rootId, "AlertReceivers");
			XPathNodeIterator iter1 = naviReceivers.Select("//instance");

			int idReceiver = 0;
			XPathNavigator naviReceiver = null;
			XPathNodeIterator iter2 = null;
			ArrayList receivers = new ArrayList();
			//
			// Prescan of the result set
			while(iter1.MoveNext())
			{
				idReceiver = System.Convert.ToInt32(iter1.Current.GetAttribute("id", ""));

				naviReceiver = m_conf.getAttributes (m_ctx, idReceiver);
				iter2 = naviReceiver.Select("//attribute");
				while (iter2.MoveNext())
				{
					string strAttr = iter2.Current.GetAttribute("name","");
					string val = null;
					XPathNavigator n = iter2.Current;
					// An attribute with no child node is skipped. A receiver contributes only its
					// first Name value that has a child, and receivers without one are left out.
					if (n.MoveToFirstChild())
					{
						val = n.Value;
						//
						// Attribute "Name"
						if ("Name" == strAttr)
						{
							receivers.Add(val);
							break;
						}
					}
				}
			}
			return receivers;
		}
        //------------------------------------------------
        // Updates Default Alert Template global attribute
        //------------------------------------------------
        private void updateDefaultAlertTemplate()
        {
			// Overwrites the root instance's AlertDefaultTemplate with the model's default for the
			// Organization class on every run.
			Attributes attrs = m_conf.getAttributes(m_ctx, m_conf.getRootInstance(m_ctx));
            attrs["AlertDefaultTemplate"].Value = m_ctx.Model.ModelClasses["Organization"].AllMembersEx["AlertDefaultTemplate"].DefaultValue;

            bool stop;
            m_conf.updateAttributes(m_ctx, m_conf.getRootInstance(m_ctx), attrs, out stop); 
        }
    }
}
