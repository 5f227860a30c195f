/*
 * Reads, writes and checks alarm rules kept as instances in a configuration store, all through the
 * Configuration object given to the constructor. checkRootInstances finds the root instance and
 * its Rules container, and creates the container if it is missing. getIdOfTheRule finds a rule by
 * its Name attribute, and every other method builds on that lookup. internalGetRule turns a stored
 * rule into <Rule> XML, and processRuleForDb turns such XML back into the store's <attribute
 * name><element> form, saving the rule with saveReadyRule and then its actions with
 * saveRuleActions. Row versions make the round trip so that updateAttributes can report edits that
 * conflict; getAffections, checkExistingRules and internalGetAllRules build reports or clean up
 * over the same data.
 */
namespace Belronor.WiFiOwl.Rules
{
	#region directives
	using System;
	using System.Xml;
	using System.Xml.XPath;
	using System.IO;
	using System.Collections;
	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.Rules;
	#endregion
	
	/// <summary>
	/// Its only state is the Configuration passed to the constructor, so every call goes through
	/// that one store accessor.
	/// </summary>
	public class Utils
	{
		/// <summary>
		/// Set once in the constructor and never replaced; a null argument is not checked here and
		/// shows up only when a method first uses it.
		/// </summary>
		private Configuration m_conf = null;
		/// <summary>
		/// Begin and end markers for the first operand, the expression, the second operand and a
		/// link; values count up from etNone = 0, so etFirstOperandBegin is 1 and etLinkEnd is 8.
		/// </summary>
		internal enum ExprType:int
		{
			etNone = 0,
			etFirstOperandBegin, etFirstOperandEnd,
			etExprBegin, etExprEnd,
			etSecondOperandBegin, etSecondOperandEnd,
			etLinkBegin, etLinkEnd
		};

		public Utils(Configuration conf)
		{
			m_conf = conf;
		}

		////////////////////////////////////////////////////////////////////////////
		//
		//
		// Internal functions
		//
		//
		////////////////////////////////////////////////////////////////////////////
		internal void checkRootInstances(IModelContext ctx, ref int rootId, ref int rootRulesId)
		{
			//
			// Determine the Root Instance id
			//
			if(0 == rootId)
			{
				// An id is looked up only when the caller passes 0. Every caller in this class
				// passes 0 for both ids, so both lookups always run.
				XPathNavigator nav;

				nav = m_conf.getRootInstances(ctx);
				// Only the first instance found counts as the root; any others are ignored.
				XPathNodeIterator instIt = nav.Select("//instance");
				if(true == instIt.MoveNext())
				{
					// If the id attribute is missing, GetAttribute returns an empty string and
					// Convert.ToInt32 throws a FormatException.
					rootId = System.Convert.ToInt32(instIt.Current.GetAttribute("id", ""));
				}
				else
				{
					// A missing root is fatal here, while a missing Rules container below is
					// created instead.
					throw new ApplicationException("A fatal error occured while reading a configuration [getRootInstances]: there is no root instance.");
				}
			} // if(0 == rootId)


			//
			// Determine the Rules Container id
			//
			if(0 == rootRulesId)
			{
				XPathNavigator nav;

				// The same name, Rules, is the member name here and both the member and class name
				// when the container is created below.
				nav = m_conf.getMemberInstances(ctx, rootId, "Rules");

				// find an instance
				XPathNodeIterator instIt = nav.Select("//instance");
				if(true == instIt.MoveNext())
				{
					// it exists, so get its id
					rootRulesId = System.Convert.ToInt32(instIt.Current.GetAttribute("id", ""));
				}
				else
				{
					// create a new instance
					// there is a possible race condition here
					XmlDocument doc = new XmlDocument();
					
					// as addMemberInstance accepts an empty instance, use it instead of loading
					nav = m_conf.addMemberInstance(ctx, rootId, "Rules", "Rules", doc.CreateNavigator());
			
					// reselect the navigator
					instIt = nav.Select("//instance");
					// If the store returns no instance even after the add, rootRulesId stays 0 and
					// callers continue with 0 as the container id.
					if(true == instIt.MoveNext())
					{
						// it exists, so get its id
						rootRulesId = System.Convert.ToInt32(instIt.Current.GetAttribute("id", ""));
					}
				}
			} // if(0 == rootRulesId)
		} // checkRootInstances()

		/// <summary>
		/// Returns the id of the first rule whose Name attribute equals name exactly, with that
		/// rule's guid in the out parameter, or -1 if no rule matches. The special name
		/// addPredefinedRules, when no rule carries it, returns the number of rules scanned
		/// instead: with three stored rules it returns 3. Each rule costs one attribute call to the
		/// store, so the lookup grows with the number of rules.
		/// </summary>
		internal int getIdOfTheRule(IModelContext ctx, string name, out string guid)
		{ 
			// Empty only when there are no rules. After a search that fails, it holds the guid of
			// the last rule scanned, so callers must check the returned id before using it.
			guid = string.Empty;

			int rootId = 0, rootRulesId = 0;

			// This call can create the Rules container as a side effect, so even a read-only
			// lookup may write to the store.
			checkRootInstances(ctx, ref rootId, ref rootRulesId);

			System.Xml.XPath.XPathNavigator navRules = m_conf.getMemberInstances(ctx, rootRulesId, "Rules");
			System.Xml.XPath.XPathNodeIterator ruleIt = navRules.Select("//instance");
			System.Xml.XPath.XPathNavigator navRule = null;
			System.Xml.XPath.XPathNodeIterator attrIt = null;
			bool found = false;
			// After a search that fails, count equals the number of rules. It is used only for the
			// special name below.
			int count = 0;
			while(!found && ruleIt.MoveNext())
			{
				count++;
				// get all attributes of a rule
				int id = System.Convert.ToInt32(ruleIt.Current.GetAttribute("id", ""));
				guid = ruleIt.Current.GetAttribute("guid", "");

				// The attribute list comes back as XML with one <attribute name=...> per value,
				// and the value is its first child node.
				navRule = m_conf.getAttributes(ctx, id);
				attrIt = navRule.Select("//attribute");
	
				// find a name
				while(!found && attrIt.MoveNext())
				{
					String sAttrName = attrIt.Current.GetAttribute("name", "");
					String sAttrValue = null;

					System.Xml.XPath.XPathNavigator attrValueNav = attrIt.Current;
					if(true == attrValueNav.MoveToFirstChild())
					{
						// An attribute with no child node has no value and is skipped. Once Name
						// is reached, the result for this rule is settled: a different value
						// breaks out to the next rule without reading its other attributes.
						sAttrValue = attrValueNav.Value;

						//
						// Check the attribute name
						//
						if("Name" == sAttrName)
						{
							// found; check its value
							if(name != sAttrValue)
							{
								// it's not the Rule we need
								break;
							}

							// found
							found = true;
							// Returning here ends both loops at once, so the count and
							// special-name logic below runs only when no rule matched.
							return(id);
						}
					}
				} // while(!found && attrIt.MoveNext())
			} // while(!found && ruleIt.MoveNext())

			// a special name
			if("addPredefinedRules" == name)
			{
				// return the predefined rule number
				return(count);
			}

			// not found
			return(-1);
		} // getIdOfTheRule()

		/// <summary>
		/// Builds a rule as XML text. The result is a &lt;Rule&gt; element with a guid attribute
		/// and a rowversion attribute when one exists, one child element per stored attribute named
		/// after it, and then &lt;RuleActions&gt; holding one &lt;RuleAction&gt; per action
		/// instance. Mode 1 or 2 returns only the RuleOperands or OtherActions value; any other
		/// mode returns the whole document. An unknown rule name gives an empty string.
		/// </summary>
		internal string internalGetRule(IModelContext ctx, string ruleName, int mode)
		{
			XPathNavigator nav = null;
			XPathNodeIterator it = null;
			XmlDocument doc = null;
			XmlAttribute docAttr = null;

			string guid;
			int id = getIdOfTheRule(ctx, ruleName, out guid); 
			if(-1 == id)
			{
				// a rule is not found
				return(string.Empty);
			}

			doc = new XmlDocument();
			// Loading a literal gives an empty <Rule> root, to which the guid, rowversion and
			// attribute elements are added.
			doc.Load(new StringReader("<Rule/>"));
			docAttr = doc.CreateAttribute("guid");
			docAttr.Value = guid;
			doc.DocumentElement.Attributes.Append(docAttr);

			nav = m_conf.getAttributes(ctx, id);
			// The rowversion goes out as an attribute so that processRuleForDb can send it back on
			// save, which lets updateAttributes detect a conflicting edit.
			it = nav.Select("//rowversion");
			if(true == it.MoveNext())
			{
				docAttr = doc.CreateAttribute("rowversion");
				docAttr.Value = it.Current.Value;
				doc.DocumentElement.Attributes.Append(docAttr);
			}
			it = nav.Select("//attribute");

			string attrName;
			string text;
			System.Xml.XPath.XPathNavigator attrValueNav;
			XmlElement docElement;
			while(true == it.MoveNext())
			{
				attrName = it.Current.GetAttribute("name", "");
				text = string.Empty;
				attrValueNav = it.Current;
				// An attribute with no value still gets an element, with empty text, so its name
				// is kept in the output.
				if(true == attrValueNav.MoveToFirstChild())
				{
					text = attrValueNav.Value;
				}

				docElement = doc.CreateElement(attrName);
				// InnerText escapes markup, so RuleOperands, which holds XML, is stored as text;
				// getAffections parses it again from InnerText.
				docElement.InnerText = text;

				doc.DocumentElement.AppendChild(docElement);

				//
				// If it's a GetConditions (mode - 1) or GetActions (mode - 2) request,
				// there is no need to continue reading the Rule.
				//
				if((1 == mode) && ("RuleOperands" == attrName))
				{
					// a GetConditions request
					return(text);
				}
				// Mode 2 stops at OtherActions just as mode 1 stops at RuleOperands. If the wanted
				// attribute is absent, the loop runs to the end and the full rule XML is returned
				// instead of a single value.
				if((2 == mode) && ("OtherActions" == attrName))
				{
					// a GetActions request
					return(text);
				}
			} // while(RuleAttributes.MoveNext())

			// process a RuleActions part now
			docElement = doc.CreateElement("RuleActions");
			// RuleActions comes after every rule attribute. processRuleForDb stops reading
			// attributes at this element, so all of them come before it.
			doc.DocumentElement.AppendChild(docElement);

			// Each action is a separate instance owned by the rule under the RuleActions member,
			// and each is read with its own attribute call.
			nav = m_conf.getMemberInstances(ctx, id, "RuleActions");
			it = nav.Select("//instance");
			XmlNode docNodeRuleAction;
			XmlNode docNodeRuleActions = docElement;
			XPathNavigator navRuleActionAttrs = null;
			XPathNodeIterator itRuleActionAttrs = null;
			while(true == it.MoveNext())
			{
				docNodeRuleAction = doc.CreateElement("RuleAction");
				docNodeRuleActions.AppendChild(docNodeRuleAction);

				// attach GUID
				string ruleActionGuid = it.Current.GetAttribute("guid", "");
				// The guid lets saveRuleActions match the action to its stored instance when the
				// XML comes back.
				docAttr = doc.CreateAttribute("guid");
				docAttr.Value = ruleActionGuid;
				docNodeRuleAction.Attributes.Append(docAttr);

				int instanceId = System.Convert.ToInt32(it.Current.GetAttribute("id", ""));
				
				navRuleActionAttrs = m_conf.getAttributes(ctx, instanceId);

				itRuleActionAttrs = navRuleActionAttrs.Select("//rowversion");
				// The per-action rowversion lets saveRuleActions detect a conflicting edit on each
				// action separately.
				if(true == itRuleActionAttrs.MoveNext())
				{
					docAttr = doc.CreateAttribute("rowversion");
					docAttr.Value = itRuleActionAttrs.Current.Value;
					docNodeRuleAction.Attributes.Append(docAttr);
				}

				itRuleActionAttrs = navRuleActionAttrs.Select("//attribute");

				string ruleActionAttrName;
				string ruleActionAttrText;
				System.Xml.XPath.XPathNavigator navRuleActionAttrValueNav;
				XmlElement docRuleActionElement;
				while(true == itRuleActionAttrs.MoveNext())
				{
					ruleActionAttrName = itRuleActionAttrs.Current.GetAttribute("name", "");
					// Unlike rule attributes above, an action attribute with no value starts as
					// null here, not as an empty string.
					ruleActionAttrText = null;
					navRuleActionAttrValueNav = itRuleActionAttrs.Current;
					if(true == navRuleActionAttrValueNav.MoveToFirstChild())
					{
						ruleActionAttrText = navRuleActionAttrValueNav.Value;
					}

					docRuleActionElement = doc.CreateElement(ruleActionAttrName);
					docRuleActionElement.InnerText = ruleActionAttrText;

					docNodeRuleAction.AppendChild(docRuleActionElement);
				} // while(true == itRuleActionAttrs.MoveNext())
			} // while(true == it.MoveNext())

			//
			// All processing has done, return the result
			//
			StringWriter writer = new StringWriter();
			// The full rule, actions included, is written only when no early return for mode 1 or
			// 2 happened.
			doc.Save(writer);
			return(writer.ToString());
		} // internalGetRule()

		/// <summary>
		/// Takes rule XML in the shape internalGetRule produces and saves it in the store's
		/// &lt;root&gt;&lt;attribute
		/// name=...&gt;&lt;element&gt;value&lt;/element&gt;&lt;/attribute&gt; form. An id of -1
		/// means a new rule; any other id updates that rule, and its rowversion must then be
		/// present. Returns the rule name as stored, which gets a " (Copy N#)" suffix when the name
		/// is already taken.
		/// </summary>
		internal string processRuleForDb(IModelContext model, int id, string ruleDefinition)
		{
			//
			// Save the original Rule
			//
			XmlDocument docOrigin = new XmlDocument();
			// With no resolver, the parser does not fetch external DTDs or entities named in the
			// incoming text.
			docOrigin.XmlResolver = null;
			docOrigin.Load(new StringReader(ruleDefinition));

			XmlDocument doc = new XmlDocument();
			doc.Load(new StringReader("<root/>"));

			XmlElement docElement;
			// For an update, the rowversion attribute is required: if it is absent, the indexer
			// returns null and reading .Value throws a NullReferenceException.
			if(-1 != id)
			{
				docElement = doc.CreateElement("rowversion");
				docElement.InnerText = docOrigin.DocumentElement.Attributes["rowversion"].Value;
				doc.DocumentElement.AppendChild(docElement);
			}

			// Children are copied in order until the first node whose name contains RuleActions;
			// docOriginNode is left on that node so it can be passed to saveRuleActions.
			XmlNode docOriginNode = docOrigin.DocumentElement.FirstChild;
			// Starts false so that saveReadyRule writes the rule exactly once. The rule is saved
			// before its actions because saveReadyRule replaces an id of -1 with the new rule's
			// id, which saveRuleActions then uses as the owner.
			bool bRuleSaved = false;
			string ruleName = null;
			while(null != docOriginNode)
			{
				//
				// Stop processing the Rule if a RuleAction node is found
				//
				if(-1 != docOriginNode.Name.LastIndexOf("RuleActions"))
				{
					// break
					break;
				}

				// Each rule child becomes an attribute element holding an element with the child's
				// text, the shape updateAttributes and addMemberInstance receive.
				docElement = doc.CreateElement("attribute");
				XmlAttribute docNodeAttr = doc.CreateAttribute("name");
				docNodeAttr.Value = docOriginNode.Name;
				docElement.Attributes.Append(docNodeAttr);
				XmlNode docNodeAttrElement = doc.DocumentElement.AppendChild(docElement);

				docElement = doc.CreateElement("element");
				// InnerText is stored, so escaped markup inside an element is kept as text.
				docElement.InnerText = docOriginNode.InnerText;
				docNodeAttrElement.AppendChild(docElement);

				//
				// Check for the restricted attributes
				//
				if(-1 != docOriginNode.Name.LastIndexOf("Name"))
				{
					// rule's Name is a restriced element
					ruleName = docElement.InnerText;
					// Names are matched by substring, so any node whose name contains Name goes
					// through this check. For a new rule, any existing rule with the name forces a
					// copy name; for an update, only a different rule with it does.
					if(-1 == id)
					{
						//
						// check for restrictions
						//
						string ruleGuid;
						// The lookup runs against the store as it is now, before this rule is
						// written.
						int RuleContainerIdCheck = getIdOfTheRule(model, ruleName, out ruleGuid);

						if(-1 != RuleContainerIdCheck)
						{
							// It is.
							// add an index ' (Copy NN)' to the Rule Name
							int indexOfCopy = ruleName.IndexOf("(Copy N");

							// The cut starts one character before "(Copy N" to drop the space, so
							// "Alarm (Copy N1)" becomes "Alarm" and numbering restarts from the
							// base name.
							if(-1 != indexOfCopy)
							{
								// cut it
								ruleName = ruleName.Substring(0, indexOfCopy - 1);
							}

							//
							// Search id of the last 'Copy N' rule
							//
							int counter = 0;

							// counter is pre-incremented on each probe, so the loop stops at the
							// first free number. With "Alarm (Copy N1)" taken and N2 free, N1 is
							// found, N2 is not, and counter ends at 2.
							while(-1 != getIdOfTheRule(model, (ruleName + " (Copy N" + System.Convert.ToString(++counter) + ")"), out ruleGuid))
							{
								// Copy number is found
							}

							//
							// Change the Rule name
							//
							ruleName = ruleName + " (Copy N" + System.Convert.ToString(counter) + ")";
							// docElement is this attribute's value node, so the new name is both
							// stored and returned.
							docElement.InnerText = ruleName;
						}
					}
					else
					{
						//
						// check for restrictions
						//
						string ruleGuidCheck;
						int RuleContainerIdCheck = getIdOfTheRule(model, ruleName, out ruleGuidCheck);
						// A rule keeping its own name passes; only a clash with another rule's id
						// triggers the suffix.
						if((-1 != RuleContainerIdCheck) && (id != RuleContainerIdCheck))
						{
							// It is.
							// add an index ' (Copy NN)' to the Rule Name
							int indexOfCopy = ruleName.IndexOf("(Copy N");

							if(-1 != indexOfCopy)
							{
								// cut it
								ruleName = ruleName.Substring(0, indexOfCopy - 1);
							}

							//
							// Search id of the last 'Copy N' rule
							//
							int counter = 0;

							// The same probing as for a new rule: the first unused copy number
							// wins.
							while(-1 != getIdOfTheRule(model, (ruleName + " (Copy N" + System.Convert.ToString(++counter) + ")"), out ruleGuidCheck))
							{
								// Copy number is found
							}

							//
							// Change the Rule name
							//
							ruleName = ruleName + " (Copy N" + System.Convert.ToString(counter) + ")";
							docElement.InnerText = ruleName;
						}
					}
				}

				//
				// Check for the 'EvaluationPeriod' attribute format
				//
				if(-1 != docOriginNode.Name.LastIndexOf("EvaluationPeriod"))
				{
					// found a time span
					if(string.Empty == docElement.InnerText)
					{
						// Nothing has been saved yet at this point, because saving happens after
						// the loop, so a rejected EvaluationPeriod leaves the store unchanged.
						ApplicationException appEx = null;
						appEx = new ApplicationException("An error occured while saving a rule: EvaluationPeriod field can not be empty.");
						throw appEx;
					}

					// TimeSpan.Parse accepts forms such as "1:30:00" for ninety minutes or
					// "2.00:00:00" for two days. The parsed value is not kept, so this only checks
					// the format.
					TimeSpan EvaluationPeriodTime = new TimeSpan();

					try
					{
						EvaluationPeriodTime = TimeSpan.Parse(docElement.InnerText);
					}
					catch
					{
						ApplicationException appEx = null;
						appEx = new ApplicationException("An error occured while saving a rule: EvaluationPeriod field can not be represented as a time.");
						throw appEx;
					}
				} // if(-1 != docOriginNode.Name.LastIndexOf("EvaluationPeriod"))

				docOriginNode = docOriginNode.NextSibling;
			} // while(null != docOriginNode)

			//
			// Is the Rule ready?
			//
			saveReadyRule(ref bRuleSaved, model, ref id, doc, ruleName);

			//
			// RuleActions
			//
			// docOriginNode - RuleActions
			saveRuleActions(model, id, docOriginNode);

			// ruleName is null if no child name contained Name.
			return(ruleName);
		} // processRuleForDb()

		/// <summary>
		/// Writes the prepared attribute document once, guarded by ruleSaved. An existing id is
		/// updated, and a conflict reported by the store becomes an exception. An id of -1 adds a
		/// Rule under the Rules container and then finds it again by ruleName to get its id, so
		/// ruleName must be the name just stored.
		/// </summary>
		internal void saveReadyRule(ref bool ruleSaved, IModelContext model, ref int id, XmlDocument outDoc, string ruleName)
		{
			if(false == ruleSaved)
			{
				//
				// Save the my Rule
				//
				if(-1 != id)
				{
					bool bConflictUpdating;
					// The document carries the rowversion element that processRuleForDb copied
					// from the incoming XML, and the store compares it to report
					// bConflictUpdating.
					m_conf.updateAttributes(model, id, outDoc.CreateNavigator(), out bConflictUpdating);
					if(true == bConflictUpdating)
					{
						ApplicationException appEx = null;
						appEx = new ApplicationException("An error occured while saving a rule: someone else has changed the rule during your editing time. Your changes haven't been saved.");
						throw appEx;
					}
				}
				else
				{
					int rootId = 0, rootRulesId = 0;

					checkRootInstances(model, ref rootId, ref rootRulesId);

					m_conf.addMemberInstance(model, rootRulesId, "Rules", "Rule", outDoc.CreateNavigator());

					// find an instance
					// we need the unique identifier, but there is no a corresponding routine
					// so, find an instance of just created Rule
					string ruleSrvGuid;
					// The name lookup returns the first match, so it finds the new rule only
					// because processRuleForDb has already made the name unique; if nothing
					// matches, id becomes -1.
					id = getIdOfTheRule(model, ruleName, out ruleSrvGuid);
				} // if(-1 != id)

				// Set after either path, so a repeat call with the same flag does nothing.
				ruleSaved = true;
			}
		} // saveReadyRule()

		/// <summary>
		/// Brings the actions stored under rule id in line with the children of ruleActionsNode. A
		/// child with both guid and rowversion updates that instance, a child with neither creates
		/// a new RuleAction, and every stored action whose guid was not sent back is removed at the
		/// end. A child with only one of the two attributes throws, and actions handled before it
		/// stay written.
		/// </summary>
		internal void saveRuleActions(IModelContext model, int id, XmlNode ruleActionsNode)
		{
			//
			// Save RuleActions
			//

			//
			//
			// This instances will be removed in the end of function
			//
			//
			Hashtable allInstancesIDHashtable = new Hashtable();
			// Guids of the actions stored before any change, compared at the end with
			// allInstancesIDHashtable, which records the guids updated in this call.
			ArrayList allInstancesGuidCard = new ArrayList();
			XPathNavigator nav = m_conf.getMemberInstances(model, id, "RuleActions");
			XPathNodeIterator it = nav.Select("//instance");
			while(it.MoveNext())
			{
				allInstancesGuidCard.Add(it.Current.GetAttribute("guid", ""));
			}

			//
			//
			// Processing RuleActions array
			//
			//
			for(XmlNode ruleActionNode = ruleActionsNode.FirstChild; ruleActionNode != null; ruleActionNode = ruleActionNode.NextSibling)
			{
				//
				// Retrieve the RuleAction attributes
				//
				XmlAttribute ruleActionGuidAttr = ruleActionNode.Attributes["guid"];
				XmlAttribute ruleActionRowversionAttr = ruleActionNode.Attributes["rowversion"];

				//
				// check the integrity
				//
				if(
					((null == ruleActionGuidAttr) && (null != ruleActionRowversionAttr))
					|| ((null != ruleActionGuidAttr) && (null == ruleActionRowversionAttr))
					)
				{
					ApplicationException appEx = null;
					appEx = new ApplicationException("An error occured while saving a rule: RuleAction element has corrupted attributes.");
					throw appEx;
				}

				XmlDocument ruleActionDoc = new XmlDocument();
				ruleActionDoc.Load(new StringReader("<root/>"));

				XmlElement ruleActionDocElement;
				// Only existing actions carry a rowversion, matching what internalGetRule writes
				// out.
				if(null != ruleActionGuidAttr)
				{
					ruleActionDocElement = ruleActionDoc.CreateElement("rowversion");
					ruleActionDocElement.InnerText = ruleActionRowversionAttr.Value;
					ruleActionDoc.DocumentElement.AppendChild(ruleActionDocElement);
				}

				XmlNode ruleActionAttributes;
				for(
					ruleActionAttributes = ruleActionNode.FirstChild;
					ruleActionAttributes != null;
					ruleActionAttributes = ruleActionAttributes.NextSibling
					)
				{
					ruleActionDocElement = ruleActionDoc.CreateElement("attribute");
					XmlAttribute docNodeAttr = ruleActionDoc.CreateAttribute("name");
					docNodeAttr.Value = ruleActionAttributes.Name;
					ruleActionDocElement.Attributes.Append(docNodeAttr);
					XmlNode docNodeAttrElement = ruleActionDoc.DocumentElement.AppendChild(ruleActionDocElement);

					ruleActionDocElement = ruleActionDoc.CreateElement("element");
					// Each child element of the action becomes an attribute named after it,
					// holding the child's text.
					ruleActionDocElement.InnerText = ruleActionAttributes.InnerText;
					docNodeAttrElement.AppendChild(ruleActionDocElement);
				}

				//
				//
				// Now save the instance
				//
				//
				if(null != ruleActionGuidAttr)
				{
					//
					// save the instance of the rule action
					//
					// check the existing
					Guid actGuid = new Guid(ruleActionGuidAttr.Value);
					// Looking up by guid confirms the action still exists and gives the numeric id
					// that updateAttributes needs.
					Instance ruleActionInstance = m_conf.getInstance(model, actGuid);
					if(null == ruleActionInstance)
					{
						//
						// Somebody had deleted our Rule Action
						//
						ApplicationException appEx = null;
						appEx = new ApplicationException("An error occured while saving a rule: the Rule Action was deleted by someone earlier.");
						throw appEx;
					}

					// Update the RuleAction instance
					bool bConflictUpdating;
					// The update happens before the guid is recorded with Hashtable.Add. A guid
					// repeated in the input is therefore updated twice, and then Add throws an
					// ArgumentException for the duplicate key.
					m_conf.updateAttributes(model, ruleActionInstance.Id, ruleActionDoc.CreateNavigator(), out bConflictUpdating);
					if(true == bConflictUpdating)
					{
						ApplicationException appEx = null;
						appEx = new ApplicationException("An error occured while saving a rule: someone else has changed the Rule Action during your editing time. Your changes haven't been saved.");
						throw appEx;
					}

					// save guid in the instances list
					allInstancesIDHashtable.Add(ruleActionGuidAttr.Value, 0);
				} // if(null != ruleActionGuidAttr)
				else
				{
					// New actions are not recorded in allInstancesIDHashtable, but their guids are
					// not in allInstancesGuidCard either, so the removal pass leaves them alone.
					int rootId = 0, rootRulesId = 0;

					checkRootInstances(model, ref rootId, ref rootRulesId);

					// create a new RuleAction
					m_conf.addMemberInstance(model, id, "RuleActions", "RuleAction", ruleActionDoc.CreateNavigator());
				} // if(null != ruleActionGuidAttr)
			} // for(XmlNode ruleActionNode = ruleActionsNode.FirstChild; ruleActionNode != null; ruleActionNode = ruleActionNode.NextSibling)


			//
			//
			// Remove unprocessed instances
			//
			//
			foreach(string guidChar in allInstancesGuidCard)
			{
				// The Hashtable indexer returns null for a missing key, and present keys hold a
				// boxed 0, so only guids that were not sent back are removed.
				if(null == allInstancesIDHashtable[guidChar])
				{
					//
					// First of all get the instance
					//
					Instance removeInstance;

					removeInstance = m_conf.getInstance(model, new Guid(guidChar));

					// just call the remove function
					m_conf.removeInstance(model, removeInstance.Id);
				}
			} // foreach(string guidChar in allInstancesGuidCard)
		} // saveRuleActions()

		/// <summary>
		/// Replaces the value of one rule attribute and writes the rule back. It finds the rule by
		/// name, edits the first attribute whose name contains memberName, and passes the same
		/// navigator, rowversion included, to updateAttributes. If no attribute matches, the rule
		/// is written back unchanged and the conflict check still runs.
		/// </summary>
		internal void internal_setRuleMember(IModelContext model, string ruleName, string memberDefinition, string memberName)					
		{
			string ruleGuid;
			int id = getIdOfTheRule(model, ruleName, out ruleGuid); 
			if(-1 == id)
			{
				ApplicationException appEx = null;
				appEx = new ApplicationException("An error occured while saving rule conditions: the rule was deleted by someone earlier.");
				throw appEx;
			}

			XPathNavigator nav = m_conf.getAttributes(model, id);

			// to find the desired member
			XPathNodeIterator attrIt = nav.Select("//attribute");
			string attrName;
			XmlNode attrValue;
			while(attrIt.MoveNext())
			{
				attrName = attrIt.Current.GetAttribute("name", "");
				// A substring match: a memberName of Actions would also hit OtherActions, and the
				// first matching attribute wins.
				if(-1 != attrName.IndexOf(memberName))
				{
					// found
					attrValue = ((IHasXmlNode)attrIt.Current).GetNode();

					attrValue.FirstChild.InnerText = memberDefinition;

					break;
				}
			}

			// update the Rule instance
			bool bConflictUpdating;
			// Changes made through the node show up in nav, so the edited tree is what gets
			// written.
			m_conf.updateAttributes(model, id, nav, out bConflictUpdating);
			if(true == bConflictUpdating)
			{
				ApplicationException appEx = null;
				appEx = new ApplicationException("An error occured while saving rule conditions: someone else has changed the rule during your editing time. Your changes haven't been saved.");
				throw appEx;
			}
		} // internal_setRuleMember()

		/// <summary>
		/// Splits at the first dot, so "Cls.Mem" gives "Cls" and "Mem", and "a.b.c" gives "a" and
		/// "b.c". With no dot, both outputs are empty strings.
		/// </summary>
		internal static void parseModelMember(
			string classMember,
			out string outClass, out string outMember
			)
		{
			int dotPos = classMember.IndexOf('.');
			if(-1 == dotPos)
			{
				outClass = string.Empty;
				outMember = string.Empty;
				return;
			}

			outClass = classMember.Substring(0, dotPos);
			outMember = classMember.Substring(dotPos + 1);
		}

		/// <summary>
		/// Lists which sites, entities and instances a rule's conditions refer to. It parses the
		/// RuleOperands text of rule XML in internalGetRule's format, and for each &lt;member&gt;
		/// of the form "Class.Member" walks every instance of that class up its owners to a Site
		/// and to the nearest class with an ObjectiveEntity. A second pass adds entity-only rows
		/// for owners of collectable classes. Rows are sorted by their padded key, with counts of
		/// distinct members, sites, entities and instances on the root.
		/// </summary>
		internal string getAffections(IModelContext model, string ruleDefinition)
		{
			//
			// ruleDefinition is the return value of getRule()
			//
			XmlDocument doc = new XmlDocument();
			// External DTDs and entities in the rule text are not fetched.
			doc.XmlResolver = null;
			doc.LoadXml(ruleDefinition);

			XmlDocument res = new XmlDocument();
			res.LoadXml("<affections/>");

			Hashtable affections = new Hashtable();

			Hashtable members = new Hashtable();
			Hashtable sites = new Hashtable();
			Hashtable entities = new Hashtable();
			Hashtable instances = new Hashtable();

			XmlNode ruleOperands = doc.DocumentElement.SelectSingleNode("/Rule/RuleOperands");

			//
			// load RuleOperands XML
			//
			XmlDocument ruleOperandsXmlDoc = new XmlDocument();
			ruleOperandsXmlDoc.XmlResolver = null;
			// RuleOperands holds escaped XML as text, so InnerText yields markup that needs a
			// second parse.
			ruleOperandsXmlDoc.LoadXml(ruleOperands.InnerText);

			//
			// retrieve <member></member> statements
			//
			XmlNodeList memberNodes = ruleOperandsXmlDoc.DocumentElement.SelectNodes("/rule/member");

			//
			// Retrieve model members
			//
			string className, classMemberName;
			ModelClass mc;
			foreach(XmlNode member in memberNodes)
			{
				parseModelMember(member.InnerText, out className, out classMemberName);
				mc = model.Model.ModelClasses[className];

				Instance[] insts = m_conf.getClassInstances(model, mc, false);
				foreach(Instance inst in insts)
				{
					AffectionSet set = new AffectionSet();

					set.memberName = member.InnerText;
					// members, sites and instances serve as sets with null values, so their key
					// counts below are numbers of distinct names.
					members[set.memberName] = null;
					
					Instance instA = inst;

					// rollup to a Site
					while("Site" != instA.Class.Name)
					{
						// If no Site is above, the walk stops at the top owner (OwnerId -1), and
						// that instance's DisplayAs is used as the site name.
						if(-1 == instA.OwnerId)
						{
							break;
						}

						// go to the Parent
						instA = m_conf.getInstance(model, instA.OwnerId);
					}
					Attributes siteAttrs = m_conf.getAttributes(model, instA);
					// A null DisplayAs drops this instance from the report completely; only
					// non-null names lead to a row.
					set.SiteName = siteAttrs.DisplayAs;
					if(null != set.SiteName)
					{
						set.SiteId = instA.Id;
						sites[set.SiteName] = null;

						instA = inst;

						// rollup to an Entity
						while(null == instA.Class.ObjectiveEntity)
						{
							// Stops at the top owner when no class in the chain has an
							// ObjectiveEntity; that owner is then used as the entity.
							if(-1 == instA.OwnerId)
							{
								// it must not be happening
								break;
							}

							// go to the Parent
							instA = m_conf.getInstance(model, instA.OwnerId);
						}

						Attributes entityAttrs = m_conf.getAttributes(model, instA);
						set.EntityName = entityAttrs.DisplayAs;
						if(null != set.EntityName)
						{
							set.EntityId = instA.Id;
							// The first pass stores the name as the value, so the check in the
							// second pass skips entities already listed here.
							entities[set.EntityName] = set.EntityName;

							siteAttrs = m_conf.getAttributes(model, inst);
							set.InstanceName = siteAttrs.DisplayAs;
							if(null != set.InstanceName)
							{
								set.InstanceId = inst.Id;
								instances[set.InstanceName] = null;

								// Keyed by the padded ToString, so rows with the same four names
								// collapse into one even if their ids differ.
								affections[set.ToString()] = set;
							}
						}
					} // if(null != sitename)
				} // foreach(Instance inst in insts)
			}

			foreach(XmlNode member in memberNodes)
			{
				parseModelMember(member.InnerText, out className, out classMemberName);
				mc = model.Model.ModelClasses[className];

				// Only collectable classes are listed under the parents of their owners.
				if(!mc.IsCollectable)
				{
					// not collectable class; sitename is always null
					continue;
				}

				// Each parent member names an owning class; entity rows come from the instances of
				// those owners.
				foreach(ModelMember collMember in mc.Parents)
				{
					Instance[] insts = m_conf.getClassInstances(model, collMember.OwnerClass, false);
					foreach(Instance inst in insts)
					{
						Instance instA = inst;

						while(null == instA.Class.ObjectiveEntity)
						{
							if(-1 == instA.OwnerId)
							{
								// it must not be happening
								break;
							}

							// go to the Parent
							instA = m_conf.getInstance(model, instA.OwnerId);
						}

						Attributes entityAttrs = m_conf.getAttributes(model, instA);
						if(null == entityAttrs.DisplayAs)
						{
							continue;
						}

						// The second pass stores null, so a repeated entity passes this check, but
						// it builds the same key and overwrites its one row.
						if(null != entities[entityAttrs.DisplayAs])
						{
							continue;
						}

						AffectionSet set = new AffectionSet();

						set.EntityName = entityAttrs.DisplayAs;
						set.EntityId = instA.Id;
						entities[set.EntityName] = null;

						affections[set.ToString()] = set;
					} // foreach(Instance inst in insts)
				} // foreach(ModelMember collMember in mc.Parents)
			} // foreach(XmlNode member in memberNodes)

			//
			// Order the AffectionsList
			//
			ArrayList affectionsSorted = new ArrayList(affections.Keys);
			// Each key is the four names padded to 100 characters each, so the sort orders by
			// member, then site, entity and instance. Padding does not cut, so a name longer than
			// 100 characters shifts the fields after it.
			affectionsSorted.Sort();

			XmlElement affectionElement;
			foreach(string s in affectionsSorted)
			{
				affectionElement = res.CreateElement("affection");
				affectionElement.SetAttribute("member", ((AffectionSet)affections[s]).memberName);
				affectionElement.SetAttribute("site", ((AffectionSet)affections[s]).SiteName);
				// Ids are written in decimal, with 0 for parts that an entity-only row leaves
				// unset.
				affectionElement.SetAttribute("siteId", string.Format("{0}", ((AffectionSet)affections[s]).SiteId));
				affectionElement.SetAttribute("entity", ((AffectionSet)affections[s]).EntityName);
				affectionElement.SetAttribute("entityId", string.Format("{0}", ((AffectionSet)affections[s]).EntityId));
				affectionElement.SetAttribute("instance", ((AffectionSet)affections[s]).InstanceName);
				affectionElement.SetAttribute("instanceId", string.Format("{0}", ((AffectionSet)affections[s]).InstanceId));
				res.DocumentElement.AppendChild(affectionElement);
			}
			// These counts are taken from the set tables, not from the rows, so they count
			// distinct names.
			res.DocumentElement.SetAttribute("members", string.Format("{0}", members.Keys.Count));
			res.DocumentElement.SetAttribute("sites", string.Format("{0}", sites.Keys.Count));
			res.DocumentElement.SetAttribute("entities", string.Format("{0}", entities.Keys.Count));
			res.DocumentElement.SetAttribute("instances", string.Format("{0}", instances.Keys.Count));

			//
			// Return the Xml
			//
			return(res.InnerXml);
		} // getAffections()

		/// <summary>
		/// One report row. Fields start as "-" and 0, so entity-only rows show "-" for member, site
		/// and instance and 0 for their ids. Compare orders two sets by their ToString keys.
		/// </summary>
		internal class AffectionSet : IComparer
		{
			internal string memberName;
			internal string SiteName;
			internal string EntityName;
			internal string InstanceName;
			internal int SiteId;
			internal int EntityId;
			internal int InstanceId;

			public int Compare(object x, object y)
			{
				return(string.Compare(((AffectionSet)x).ToString(), ((AffectionSet)y).ToString()));
			}

			internal AffectionSet()
			{
				this.memberName = "-";
				this.SiteName = "-";
				this.EntityName = "-";
				this.InstanceName = "-";
				this.SiteId = 0;
				this.EntityId = 0;
				this.InstanceId = 0;
			}

			public override string ToString()
			{
				// Pads each of the four names to 100 characters, treating null as empty, and joins
				// them, so every key is at least 400 characters long; ids are not part of the key.
				string str = (null == memberName)
					? string.Empty.PadRight(100)
					: memberName.PadRight(100);
				str += (null == SiteName)
					? string.Empty.PadRight(100)
					: SiteName.PadRight(100);
				str += (null == EntityName)
					? string.Empty.PadRight(100)
					: EntityName.PadRight(100);
				str += (null == InstanceName)
					? string.Empty.PadRight(100)
					: InstanceName.PadRight(100);

				return(str);
			} // ToString()
		} // AffectionSet()

		/// <summary>
		/// Adds one RuleAction for the named receiver under the rule with id ruleId, with
		/// SmtpTransport set to 1 and SnmpTransport and TapTransport set to 0. It does not check
		/// for an existing action for the same receiver.
		/// </summary>
		public void addReceiverToRule(
			IModelContext model,
			string receiverName,
			int ruleId
			)
		{
			string receiverToRuleTemplate = @"
				<root>
					<attribute name=""Receiver"">
						<element>{0}</element>
					</attribute>
					<attribute name=""SmtpTransport"">
						<element>1</element>
					</attribute>
					<attribute name=""SnmpTransport"">
						<element>0</element>
					</attribute>
					<attribute name=""TapTransport"">
						<element>0</element>
					</attribute>
				</root>";

			XmlDocument receiverToRuleXmlParser = new XmlDocument();
			// SecurityElement.Escape turns characters such as < and & into entities so the name
			// stays text; braces in the name are harmless because it is a format argument.
			receiverToRuleXmlParser.LoadXml(string.Format(receiverToRuleTemplate, System.Security.SecurityElement.Escape(receiverName)));

			m_conf.addMemberInstance(model, ruleId, "RuleActions", "RuleAction", receiverToRuleXmlParser.CreateNavigator());
		} // addReceiverToRule()

		/// <summary>
		/// Deletes every rule that has no Name or an empty one, the Name "New Access Point is
		/// found", missing or empty RuleOperands, or conditions for which checkRuleConditions
		/// throws any exception. Ids are queued and removed only after every rule has been
		/// examined.
		/// </summary>
		public void checkExistingRules(IModelContext model)
		{
			//
			// checkExistingRules 
			//
			// check the rules and delete those that are malformed
			//
			int rootId = 0, rootRulesId = 0;

			checkRootInstances(model, ref rootId, ref rootRulesId);

			XPathNavigator navRules = m_conf.getMemberInstances(model, rootRulesId, "Rules");
			XPathNodeIterator ruleIt = navRules.Select("//instance");
			XPathNavigator navRule = null;
			XPathNodeIterator attrIt = null;

			string ruleName = null;
			string ruleDefinition = null;
			string actions = null;

			int count = 0;
			ArrayList removeQueueList = new ArrayList();

			// we need validator
			RulesImplementation rulesImp = new RulesImplementation();

			// process an array
			while(ruleIt.MoveNext())
			{
				count++;
				// get all attributes of a rule
				int id = System.Convert.ToInt32(ruleIt.Current.GetAttribute("id", ""));

				navRule = m_conf.getAttributes(model, id);
				attrIt = navRule.Select("//attribute");
	
				// find a name
				ruleName = null;
				ruleDefinition = null;
				actions = null;
				// Unlike getIdOfTheRule, every attribute is read; if a name repeats, the last
				// value wins.
				while(attrIt.MoveNext())
				{
					string sAttrName = attrIt.Current.GetAttribute("name", "");
					string sAttrValue = null;					

					System.Xml.XPath.XPathNavigator attrValueNav = attrIt.Current;
					if(true == attrValueNav.MoveToFirstChild())
					{
						sAttrValue = attrValueNav.Value;

						//
						// Check the attribute name
						//
						if("Name" == sAttrName)
						{
							ruleName = sAttrValue;
						}

						//
						// Check rule Conditions
						//
						if("RuleOperands" == sAttrName)
						{
							ruleDefinition = sAttrValue; 
						}

						//
						// Check rule Actions
						//
						if("OtherActions" == sAttrName)
						{
							actions = sAttrValue; 
						}
					}
				} // while(attrIt.MoveNext())

				//
				// Evaluate the rule
				//
				bool removeRule = false;
				// These checks come first, so rules with no name or no conditions are removed
				// without being validated.
				if(
					(null == ruleName) ||
					(string.Empty == ruleName) ||
					("New Access Point is found" == ruleName) ||
					(null == ruleDefinition) ||
					(string.Empty == ruleDefinition)
					)
				{
					removeRule = true;
				}
				else
				{
					try
					{
						// actions may still be null here when the rule has no OtherActions value.
						rulesImp.checkRuleConditions(model.Model, ruleDefinition, actions);
					}
					catch
					{
						removeRule = true;
					}
				}

				//
				// Remove rule
				//
				if(removeRule)
				{
					// Queued instead of removed here, so the list being walked is not changed
					// during the loop.
					removeQueueList.Add(id);
				}
			} // while(ruleIt.MoveNext())

			// Remove the Rule
			foreach(int id in removeQueueList)
			{
				m_conf.removeInstance(model, id);
			}
		} // checkExistingRules()

		/// <summary>
		/// Builds a RulesList of every rule. Each RuleDefinition gets its guid, rowversion, every
		/// attribute by name and its actions, and is added to the CategoryDefinition whose name
		/// matches its RuleCategory value.
		/// </summary>
		internal RulesList internalGetAllRules(IModelContext model)
		{
			//
			// Go through the Rules and build the list
			//
			int rootId = 0, rootRulesId = 0;

			checkRootInstances(model, ref rootId, ref rootRulesId);

			XPathNavigator navRules = m_conf.getMemberInstances(model, rootRulesId, "Rules");
			// find an instance
			XPathNodeIterator ruleIt = navRules.Select("//instance");
			XPathNavigator navRule = null;
			XPathNodeIterator attrIt = null;

			RulesList rList = new RulesList();

			// process an array
			while(ruleIt.MoveNext())
			{
				RuleDefinition rdList = new RuleDefinition();
				// get all attributes of a rule
				int id = System.Convert.ToInt32(ruleIt.Current.GetAttribute("id", ""));

				string guid = ruleIt.Current.GetAttribute("guid", "");
				rdList.m_guid = guid;

				// capture rowversion
				navRule = m_conf.getAttributes(model, id);
				attrIt = navRule.Select("//rowversion");
				string rowversion = null;
				// rowversion stays null when the store returns none for this rule.
				if(true == attrIt.MoveNext())
				{
					rowversion = attrIt.Current.Value;
				}
				rdList.m_rowversion = rowversion;

				// capture rule's attributes
				attrIt = navRule.Select("//attribute");
	
				// find a name
				while(attrIt.MoveNext())
				{
					String sAttrName = attrIt.Current.GetAttribute("name", "");
					String sAttrValue = null;

					System.Xml.XPath.XPathNavigator attrValueNav = attrIt.Current;
					if(true == attrValueNav.MoveToFirstChild())
					{
						sAttrValue = attrValueNav.Value;
					}

					rdList.m_attrs[sAttrName] = sAttrValue;
				} // while(attrIt.MoveNext())

				// capture category
				// sort list by rule category
				CategoryDefinition cdList = null;

				// A linear search over the categories built so far; ordinal CompareTo equal to 0
				// means the same name.
				foreach (CategoryDefinition cat in rList.m_categories)
				{
					if(cat.name.CompareTo(rdList.m_attrs["RuleCategory"]) == 0)
					{
						cdList = cat;
						break;
					}
				}

				// When no category matches, a new CategoryDefinition is added to the list before
				// the rule goes into it.
				if (cdList==null)
				{
					cdList = new CategoryDefinition();
					rList.m_categories.Add(cdList);
				}

				cdList.add(rdList);

				// now go to RuleActions and iterate them
				navRule = m_conf.getMemberInstances(model, id, "RuleActions");

				// find an instance
				XPathNodeIterator ruleActionsIt = navRule.Select("//instance");
				XPathNavigator navRuleAction = null;
				XPathNodeIterator attrsIt = null;
				while(ruleActionsIt.MoveNext())
				{
					// go through every RuleAction and capture their guids
					ActionDefinition ruleAction = new ActionDefinition();
					ruleAction.m_guid = ruleActionsIt.Current.GetAttribute("guid", "");
					int idRuleAction = System.Convert.ToInt32(ruleActionsIt.Current.GetAttribute("id", ""));

					// go to RuleActions's attributes and capture stuff
					navRuleAction = m_conf.getAttributes(model, idRuleAction);
					
					attrsIt = navRuleAction.Select("//rowversion");
					if(true == attrsIt.MoveNext())
					{
						ruleAction.m_rowversion = string.Copy(attrsIt.Current.Value);
					}

					attrsIt = navRuleAction.Select("//attribute");
					while(attrsIt.MoveNext())
					{
						String sAttrName = attrsIt.Current.GetAttribute("name", "");
						String sAttrValue = null;

						System.Xml.XPath.XPathNavigator attrValueNav = attrsIt.Current;
						if(true == attrValueNav.MoveToFirstChild())
						{
							sAttrValue = attrValueNav.Value;
						}

						// Only Receiver and the three transport flags are kept; any other action
						// attribute is dropped.
						switch(sAttrName)
						{
							case "Receiver" :
								ruleAction.m_attrs["Receiver"] = sAttrValue;
								break;
							case "SmtpTransport" :
								ruleAction.m_attrs["SmtpTransport"] = sAttrValue;
								break;
							case "SnmpTransport" :
								ruleAction.m_attrs["SnmpTransport"] = sAttrValue;
								break;
							case "TapTransport" :
								ruleAction.m_attrs["TapTransport"] = sAttrValue;
								break;
							default:
								break;
						}
					}

					// Actions are added in the order the store returns them.
					rdList.m_ruleActions.Add(ruleAction);
				} // while(ruleActionsIt.MoveNext())
			} // while(ruleIt.MoveNext())

			//
			// Return the list
			//
			return(rList);
		} // internalGetAllRules()
	} // class Utils
} // namespace Belronor.WiFiOwl.Rules
