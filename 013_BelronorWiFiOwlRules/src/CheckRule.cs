/*
 * Validates a rule before it is accepted. checkConditions walks the conditions XML with a
 * forward-only XmlTextReader and remembers each element name, so the text node that follows is
 * judged by the element it sits in. Member paths are resolved against the ModelProduct, and each
 * constant is classified into the model Types it parses as. A left/right operand state and a list
 * of allowed Types check that both sides of a comparison agree. After brackets and the expression
 * end are checked and a Checker is built over the same text, the other-actions XML is walked,
 * where only members of classes already met in the conditions are accepted; all state lives in
 * instance fields shared by these methods.
 */
using System.Collections;
using System;
using System.IO;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Alerts;
using System.EnterpriseServices;
using System.Globalization;
using Type = Belronor.WiFiOwl.Model.Type;

namespace Belronor.WiFiOwl.Rules
{
	internal class CheckRule
	{
		#region Members
		/// <summary>
		/// Model in which the class and member names produced by Utils.parseModelMember are looked
		/// up.
		/// </summary>
		private ModelProduct m_model = null;
		/// <summary>
		/// XML being checked: the conditions first, then overwritten with the actions text by
		/// checkOtherActions; StringRule also reads it.
		/// </summary>
		private string m_expression = null;
		/// <summary>
		/// Reader shared by the read* handlers, which take Name and Value from its current node.
		/// </summary>
		private XmlTextReader m_reader = null;
		private ApplicationException m_ex = null;
		/// <summary>
		/// Message prefix prepended to every error; it switches from the conditions text to the
		/// other-actions text when checkOtherActions starts.
		/// </summary>
		private string m_errMsg = null;
		/// <summary>
		/// Name of the most recently opened element. End tags do not clear it, so a text node is
		/// attributed to the element it sits in, and its final value tells checkConditions whether
		/// the expression ended on an operator.
		/// </summary>
		private string m_nodeName = String.Empty;
		/// <summary>
		/// Bracket counters are not reset by checkConditions, so they keep counting if the same
		/// instance checks a second rule.
		/// </summary>
		private int m_openBrackets = 0;
		private int m_closeBrackets = 0;
		/// <summary>
		/// Which side of the current comparison the parser is on; etNone means the next operand
		/// opens a new comparison.
		/// </summary>
		private ExprType m_place = ExprType.etNone;
		/// <summary>
		/// Types the next operand may have: one entry after a member, possibly several after a
		/// constant whose text parses as more than one type.
		/// </summary>
		private ArrayList m_currentTypes = new ArrayList();
		/// <summary>
		/// True when an element has the same name as the element opened just before it, e.g. two
		/// member elements with no operator between them.
		/// </summary>
		private bool m_doubleOperand = false;
		/// <summary>
		/// Cache filled by StringRule on first use.
		/// </summary>
		private string m_stringRule = null;
		/// <summary>
		/// Text of the last comparison in the conditions; it survives only until the next text
		/// node. In actions it holds the last operation instead.
		/// </summary>
		private string m_comparison = String.Empty;
		private ModelClass m_class = null;
		/// <summary>
		/// Member resolved by the latest member text in the actions, read later by the value,
		/// operation and end-of-action checks.
		/// </summary>
		private ModelMember m_member = null;
		/// <summary>
		/// Classes of every member met in the conditions, duplicates included; the actions may only
		/// use members of these classes.
		/// </summary>
		private ArrayList m_classes = new ArrayList();
		/// <summary>
		/// Value text of the current action; cleared at each action start tag so an action without
		/// a value is detected at its end tag.
		/// </summary>
		private string m_value = String.Empty;

		internal enum ExprType
		{
			etNone = 0,
			etLeftOperand = 1,
			etRightOperand = 2,
		}
		#endregion

		/// <summary>
		/// The instance keeps parsing state in fields, so a new CheckRule is needed for each rule.
		/// </summary>
		internal CheckRule(ModelProduct model)
		{
			m_model = model;
		}

		/// <summary>
		/// Check rule conditions and other actions
		/// </summary>
		internal void checkConditions(string opers, string otherActions)
		{
			m_expression = opers;
			// Conditions are mandatory, unlike the other actions, which may be empty.
			if (m_expression == null || String.Empty == m_expression)
			{
				ApplicationException ex = new ApplicationException("*** An error occured while checking rule conditions: rule conditions can not be empty.");
				throw ex;
			}

			//Secure load XML document.
            try
            {
                m_reader = new XmlTextReader(new StringReader(m_expression));
                // With DTDs prohibited, an inline DTD raises an XmlException during Read, which
                // the generic catch below wraps as a fatal error.
                m_reader.DtdProcessing = DtdProcessing.Prohibit;
            }
            catch
            {
                ApplicationException ex = new ApplicationException("A fatal error occured while checking rule: invalid input format.");
                throw ex;
            }

			m_errMsg = String.Format("*** An error occured while checking rule conditions: ");
            try
            {
                //Process the node that is the child of root node.
                while (m_reader.Read())
                {
                    // End elements are ignored here, so m_nodeName keeps the name of the last
                    // opened element.
                    switch (m_reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            readXmlElement();
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.Whitespace:
                            readXmlText();
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
            catch (ApplicationException ex)
            {
                // The reader is closed before the validation error is rethrown unchanged; the
                // finally block closes it again.
                if (m_reader != null)
                {
                    m_reader.Close();
                }
                throw ex;
            }
            catch (Exception ex)
            {
                if (m_reader != null)
                {
                    m_reader.Close();
                }
                // XML syntax errors and other unexpected failures are wrapped with the current
                // prefix.
                m_ex = new ApplicationException(String.Format("{0}fatal error is occured: {1}",
                    m_errMsg, ex.Message));
                throw m_ex;
            }
			finally
			{
				if (m_reader != null)
				{
					m_reader.Close();
				}
			}

			//Check brackets.
			if (m_closeBrackets < m_openBrackets)
			{
				// Balance is checked only once the whole document has been read, because
				// readXmlText already rejects a ")" that comes too early. For example, "(", "(",
				// ")" leaves 2 open and 1 closed.
				m_ex = new ApplicationException(m_errMsg + "close round bracket is missed.");
				throw m_ex;
			}
			if (m_closeBrackets > m_openBrackets)
			{
				m_ex = new ApplicationException(m_errMsg + "open round bracket is missed.");
				throw m_ex;
			}

			//Check the end of the expression.
			if ("logical" == m_nodeName || "comparing" == m_nodeName || "arithmetical" == m_nodeName)
			{
				// If the last element was an operator, nothing followed it, e.g. a condition
				// ending in "and".
				m_ex = new ApplicationException(m_errMsg + "unexpected end of the expression.");
				throw m_ex;
			}

			//Check with WIFiRuleChecker.
			new Checker(m_expression, m_errMsg, m_model);

			//Check other actions.
			checkOtherActions(otherActions);
		}

		/// <summary>
		/// Needs m_classes filled by the conditions pass, so it must run after it. Empty or null
		/// actions are accepted silently.
		/// </summary>
		private void checkOtherActions(string actions)
		{
			m_expression = actions;
			if (m_expression == null || String.Empty == m_expression)
			{
				return;
			}

			//Secure load XML document.
			try
			{
				m_reader = new XmlTextReader(new StringReader(m_expression));
                m_reader.DtdProcessing = DtdProcessing.Prohibit;
                // With all whitespace reported, whitespace text reaches readXmlTextOtherActions
                // under the last opened element name.
                m_reader.WhitespaceHandling = WhitespaceHandling.All;
			}
			catch
			{
				ApplicationException ex = new ApplicationException("A fatal error occured while checking rule: invalid input format.");
				throw ex;
			}

			m_errMsg = String.Format("*** An error occured while checking rule other actions: ");
			try
			{
				//Process the node that is the child of root node.
				while (m_reader.Read())
				{
					// Unlike the conditions pass, end tags are handled here so that each completed
					// action can be validated.
					switch (m_reader.NodeType)
					{
						case XmlNodeType.Element:
							readXmlElementOtherActions();
							break;
						case XmlNodeType.Text:
						case XmlNodeType.Whitespace:
							readXmlTextOtherActions();
							break;
						case XmlNodeType.EndElement:
							readXmlEndElementOtherActions();
							break;
						case XmlNodeType.Attribute:
							break;
						case XmlNodeType.SignificantWhitespace:
							break;
					}
				}
			}
			catch (ApplicationException ex)
			{
				if (m_reader != null)
				{
					m_reader.Close();
				}
				throw ex;
			}
			catch (Exception ex)
			{
				if (m_reader != null)
				{
					m_reader.Close();
				}
				m_ex = new ApplicationException(String.Format("{0}fatal error is occured: {1}",
					m_errMsg, ex.Message));
				throw m_ex;
			}
			finally
			{
				if (m_reader != null)
				{
					m_reader.Close();
				}
			}
		}

		/// <summary>
		/// Records the element name for the next text node and flags a repeat of the previous
		/// element name.
		/// </summary>
		private void readXmlElement()
		{
			//Reset.
			m_doubleOperand = false;

			//Check for double operand.
			if (m_nodeName == m_reader.Name)
			{
				m_doubleOperand = true;
			}

			//Get name.
			m_nodeName = String.Copy(m_reader.Name);
		}

		/// <summary>
		/// Checks one text node against the element it sits in, advancing the operand state: member
		/// or constant, then comparing, then member or constant, with logical resetting to a new
		/// comparison.
		/// </summary>
		private void readXmlText()
		{
			//Common constant check.
			if ("in" == m_comparison || "between" == m_comparison)
			{
				// Right after "in" or "between", the next text must be a constant list.
				if ("constant" != m_nodeName)
				{
					m_ex = new ApplicationException(m_errMsg + "only constant is expected after \"" +
						m_comparison + "\" operation.");
					throw m_ex;
				}
			}

			// Each grouping text must be a single bracket; repeated grouping elements are allowed,
			// so "((" is valid.
			if ("grouping" == m_nodeName)
			{
				//Update brackets.
				if ("(" == m_reader.Value)
				{
					m_openBrackets++;
				}
				else if (")" == m_reader.Value)
				{
					m_closeBrackets++;
				}
				else
				{
					m_ex = new ApplicationException(m_errMsg + "unexpected symbol in the XML \"grouping\" attribute.");
					throw m_ex;
				}
				//Check for no open brackets.
				if (m_closeBrackets > m_openBrackets)
				{
					// Rejects a close bracket with no open one, e.g. ")(" fails at the first
					// character.
					m_ex = new ApplicationException(m_errMsg + "close round bracket is unexpected.");
					throw m_ex;
				}
			}
			else if ("member" == m_nodeName)
			{
				//Double operand check.
				if (m_doubleOperand)
				{
					m_ex = new ApplicationException(String.Format("{0}Object {1} is unexpected.",
						m_errMsg, m_reader.Value));
					throw m_ex;
				}

				//Parse model member.
				string clsName, memName;
				// Splits the path into class and member names, which are then looked up in the
				// model.
				Utils.parseModelMember(m_reader.Value, out clsName, out memName);

				//Get class.
                ModelClass cls = m_model.ModelClasses[clsName];
				if (null == cls)
				{
					m_ex = new ApplicationException(String.Format("{0}there is no such an object - \"{1}\".",
						m_errMsg, clsName));
					throw m_ex;
				}

				//Get member.
				ModelMember mem = cls.AllMembersEx[memName];
				if (null == mem)
				{
					m_ex = new ApplicationException(String.Format("{0}there is no such a variable - \"{1}\".",
						m_errMsg, memName));
					throw m_ex;
				}
				// Recorded so that the other actions can be limited to these classes.
				m_classes.Add(cls);

				//Place and type checking.
				if (ExprType.etNone != m_place)
				{
					//Type check.
					bool ok = false;
					// A member on the right side, or after an arithmetical operator, must have one
					// of the types allowed so far.
					foreach (Type type in m_currentTypes)
					{
						if (type == mem.MemberType)
						{
							ok = true;
							break;
						}
					}
					if (!ok)
					{
						m_ex = new ApplicationException(String.Format("{0}incorrect object \"{1}\". Object of type \"{2}\" is unexpected.",
							m_errMsg, m_reader.Value, mem.MemberTypeToString));
						throw m_ex;
					}

					//Set current type.
					m_currentTypes.Clear();
					// Narrows the allowed types to this member's type for the following operand.
					m_currentTypes.Add(mem.MemberType);
				}
				else
				{
					// The first operand of a comparison opens it and fixes the allowed type.
					m_place = ExprType.etLeftOperand;
					m_currentTypes.Clear();
					m_currentTypes.Add(mem.MemberType);
				}
			}
			else if ("constant" == m_nodeName)
			{
				//Double operand check.
				if (m_doubleOperand)
				{
					m_ex = new ApplicationException(String.Format("{0}Constant {1} is unexpected.",
						m_errMsg, m_reader.Value));
					throw m_ex;
				}

				// "in" and "between" take a comma-separated list whose items are each type-checked
				// by checkConstant.
				if ("in" == m_comparison || "between" == m_comparison)
				{
					if (ExprType.etNone == m_place)
					{
						m_ex = new ApplicationException(m_errMsg + "\"" + m_comparison + "\" operation is unexpected.");
						throw m_ex;
					}
					// Exactly one allowed type is required, which in practice means the left
					// operand was a member rather than an ambiguous constant.
					if (m_currentTypes.Count > 1 || 0 == m_currentTypes.Count)
					{
						m_ex = new ApplicationException(m_errMsg + "\"" + m_comparison + "\" operation is unexpected here.");
						throw m_ex;
					}
					Type type = (Type)m_currentTypes[0];
					string cons = m_reader.Value;
					string value = m_reader.Value;
					int i = 0;
					string str = String.Format("{0}constants {1} of \"{2}\" type must be in quotes and delimited by commas",
						m_errMsg, m_reader.Value, ModelMember.TypeToString(type));
					// For an Int list "1, 2, 3": the items "1" and "2" are cut at commas and the
					// rest is trimmed, "3" is found with no comma and ends the loop, and i ends at
					// 3. An empty value never enters the loop and leaves i at 0.
					while (0 != value.Length)
					{
						//Get constant.
						string divider = ",";
                        if ((Type.String == type) || (Type.DateTime == type))
                        {
                            // String and DateTime items must open with a quote; the closing quote
                            // then becomes the divider.
                            if ('"' != cons.Substring(0, 1).ToCharArray()[0])
                            {
                                m_ex = new ApplicationException(str);
                                throw m_ex;
                            }
                            cons = cons.Substring(1);
                            divider = "\"";
                        }
						int iDiv = cons.IndexOf(divider);
						if (-1 == iDiv)
						{
                            // A quoted item with no closing quote is rejected.
                            if ((Type.String == type) || (Type.DateTime == type))
                            {
                                m_ex = new ApplicationException(str);
                                throw m_ex;
                            }
							// Last unquoted item: checked, then value is emptied to end the loop.
							value = cons;
                            this.checkConstant(value);
							value = String.Empty;
						}
						else
						{	
							value = cons.Substring(0, iDiv);
                            // For a quoted item, everything up to the next comma is skipped. With
                            // no further comma, the loop ends. For "\"a\", \"b\"" this yields a,
                            // then b, so i is 2.
                            if ((Type.String == type) || (Type.DateTime == type))
                            {
                                this.checkConstant(value);
                                cons = cons.Substring(iDiv + 1);
                                divider = ",";
                                iDiv = cons.IndexOf(divider);
                                if (-1 != iDiv)
                                {
                                    cons = cons.Substring(iDiv + 1);
                                }
                                else
                                {
                                    value = String.Empty;
                                }
                            }
                            else
                            {
                                this.checkConstant(value);
                                cons = cons.Substring(iDiv + 1);
                            }
							// Trimming makes the next item start directly at its quote or first
							// character.
							cons = cons.TrimStart(null);
							cons = cons.TrimEnd(null);
						}
						i++;
					}
					// At least two items are required.
					if (i < 2)
					{
						m_ex = new ApplicationException(String.Format("{0}constant {1} does not correspond to \"{2}\" operation.",
							m_errMsg, m_reader.Value, m_comparison));
						throw m_ex;
					}
				}
				else
				{
					// A single constant outside a list goes through the normal operand checks.
					this.checkConstant(m_reader.Value);
				}
			}
			else if ("comparing" == m_nodeName)
			{
				//Store last comparison.
				m_comparison = m_reader.Value;
				
				//Double operand check.
				if (m_doubleOperand)
				{
					// Two comparing elements in a row are rejected.
					m_ex = new ApplicationException(String.Format("{0}Comparing operation {1} is unexpected.",
						m_errMsg, m_reader.Value));
					throw m_ex;
				}

				//Place check.
				if (ExprType.etNone == m_place)
				{
					// A comparison needs a left operand first.
					m_ex = new ApplicationException(String.Format("{0}unexpected comparison operation \"{1}\".",
						m_errMsg, m_reader.Value));
					throw m_ex;
				}

				//Set place.
				else if (ExprType.etLeftOperand == m_place)
				{
					// Left side complete; the next operand is type-checked as the right side.
					m_place = ExprType.etRightOperand;
				}
				else if (ExprType.etRightOperand == m_place)
				{
					// A second comparison after a right operand returns to etNone, so the operand
					// after it starts a fresh comparison.
					m_place = ExprType.etNone;
				}
			}
			else if ("logical" == m_nodeName)
			{
				//Double operand check.
				if (m_doubleOperand)
				{
					m_ex = new ApplicationException(String.Format("{0}Logical operation {1} is unexpected.",
						m_errMsg, m_reader.Value));
					throw m_ex;
				}

				//Set place and custom type.
				m_place = ExprType.etNone;
				// A logical operator starts a new comparison with no type constraint.
				m_currentTypes.Clear();
			}
			else if ("arithmetical" == m_nodeName)
			{
				//Double operand check.
				if (m_doubleOperand)
				{
					// Arithmetical operators leave the place unchanged, so operands on either side
					// are type-checked against each other.
					m_ex = new ApplicationException(String.Format("{0}Arithmetical operation {1} is unexpected.",
						m_errMsg, m_reader.Value));
					throw m_ex;
				}
			}

			//Reset last comparison.
			if ("comparing" != m_nodeName)
			{
				// m_comparison is kept only for the text node that follows a comparing node.
				m_comparison = String.Empty;
			}
		}
		/// <summary>
		/// Remembers the element name; an action start tag clears the stored value.
		/// </summary>
		private void readXmlElementOtherActions()
		{
			//Get name.
			m_nodeName = String.Copy(m_reader.Name);

			//Reset last value.
			if ("action" == m_nodeName)
			{
				m_value = String.Empty;
			}
		}

		/// <summary>
		/// Checks one text node of the actions. A member text resets the stored operation, so
		/// within an action the member must come before the operation and the value.
		/// </summary>
		private void readXmlTextOtherActions()
		{
			//Common constant check.
			if ("member" == m_nodeName)
			{
				//Reset last comparison.
				m_comparison = String.Empty;

				//Parse model member.
				string clsName, memName;
				Utils.parseModelMember(m_reader.Value, out clsName, out memName);

				//Get class.
				m_class = m_model.ModelClasses[clsName];
				// The class and member are kept in fields for the value and operation checks that
				// follow.
				if (null == m_class)
				{
					m_ex = new ApplicationException(String.Format("{0}there is no such an object - \"{1}\".",
						m_errMsg, clsName));
					throw m_ex;
				}

				//Get member.
				m_member = m_class.AllMembersEx[memName];
				if (null == m_member)
				{
					m_ex = new ApplicationException(String.Format("{0}there is no such a variable - \"{1}\".",
						m_errMsg, memName));
					throw m_ex;
				}

				//Check in rule classes.
				bool ok = false;
				// The member name is looked up in AllMembers of each conditions class, while the
				// member itself was resolved through AllMembersEx.
				foreach (ModelClass cls in m_classes)
				{
					if (null != cls.AllMembers[m_member.Name])
					{
						ok = true;
						break;
					}
				}
				if (!ok)
				{
					m_ex = new ApplicationException(String.Format("{0}incorrect variable - \"{1}\". You should use the only variables from Rule Conditions classes.",
						m_errMsg, memName));
					throw m_ex;
				}
			}
			else if ("value" == m_nodeName)
			{
				//Get constant type.
				Hashtable types = constantType(m_reader.Value);
				
				//Check type.
				if (null == types[m_member.MemberType])
				{
					// The value text must parse as the member's type; NULL and ERROR parse as any
					// type.
					m_ex = new ApplicationException(String.Format("{0}incorrect constant \"{1}\". Constant of type \"{2}\" is expected.",
						m_errMsg, m_reader.Value, m_member.MemberTypeToString));
					throw m_ex;
				}

				//"Reset" constant must be empty.
				if ("Reset" == m_comparison && String.Empty != m_reader.Value)
				{
					// Applies only when the operation text came before the value, because
					// m_comparison holds the last operation read.
					m_ex = new ApplicationException(String.Format("{0}constant is not allowed for the \"Reset\" operation.",
						m_errMsg));
					throw m_ex;
				}		

				//Store last value.
				m_value = m_reader.Value;
			}
			else if ("operation" == m_nodeName)
			{
				//Only double and int can increase/decrease.
				if ("Increase" == m_reader.Value || "Decrease" == m_reader.Value)
				{
					// Increase and Decrease apply only to Double and Int members; the check is
					// skipped if no member has been read yet.
					if (null != m_member && Type.Double != m_member.MemberType && Type.Int != m_member.MemberType)
					{
						m_ex = new ApplicationException(String.Format("{0}\"{1}\" operation doesn't match the \"{2}\" member variable.",
							m_errMsg, m_reader.Value, m_member.Name));
						throw m_ex;
					}
				}

				//Store last operation.
				m_comparison = m_reader.Value;
			}
		}

		/// <summary>
		/// At each action end tag, checks the value that belongs to that action.
		/// </summary>
		private void readXmlEndElementOtherActions()
		{
			if ("action" == m_reader.Name)
			{
				//"Set"/"Increase"/"Decrease" constant can not be null.
				if (String.Empty == m_value && ("Set" == m_comparison || "Increase" == m_comparison || "Decrease" == m_comparison))
				{
					// The message shows the member name followed by the operation.
					m_ex = new ApplicationException(String.Format("{0}\"{2} {1}\" can not have no constant part.",
						m_errMsg, m_comparison, m_member.Name));
					throw m_ex;
				}
			}
		}

		private bool isNull(string cons)
		{
			//Check for null.
			if (null == cons)
			{
				// A null constant is not treated as a NULL placeholder.
				return false;
			}
			// NULL and ERROR are accepted in any letter case.
			if (0 == cons.ToUpper().CompareTo("NULL") || 0 == cons.ToUpper().CompareTo("ERROR"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Check constant type
		/// </summary>
		private Hashtable constantType(string cons)
		{
			//Check for null.
			Hashtable hash = new Hashtable();
			// Builds a set, keyed by Type, of every type the text parses as. For example, "255"
			// yields Double, Int, Byte, Long and String, while "256" drops Byte; NULL and ERROR
			// yield all seven types.
			if (isNull(cons))
			{
                hash.Add(Type.Boolean, Type.Boolean);
                hash.Add(Type.DateTime, Type.DateTime);
                hash.Add(Type.Double, Type.Double);
                hash.Add(Type.Int, Type.Int);
                hash.Add(Type.Long, Type.Long);
                hash.Add(Type.Byte, Type.Byte);
                hash.Add(Type.String, Type.String);
				return hash;
			}

			//Check for Boolean type.
			try
			{
				//Allow 0 and 1 constants.
				if (("0" != cons) && ("1" != cons))
				{
					// "0" and "1" count as Boolean without parsing; other text goes through
					// Boolean.Parse after lowercasing.
					Boolean.Parse(cons.ToLowerInvariant());
				}
                hash.Add(Type.Boolean, Type.Boolean);
			}
			catch
			{
				//bool type is unnecessary here.
			}

			//Check for DateTime type.
			try
			{
				// DateTime and Double parse with the invariant culture, while the integer parses
				// below use the current culture.
				DateTime.Parse(cons, CultureInfo.InvariantCulture);
                hash.Add(Type.DateTime, Type.DateTime);
			}
			catch
			{
				//DateTime type is unnecessary here.
			}

			//Check for Double type.
			try
			{
				Double.Parse(cons, CultureInfo.InvariantCulture);
                hash.Add(Type.Double, Type.Double);
			}
			catch
			{
				//Double type is unnecessary here.
			}

			//Check for Int type.
			try
			{
				Int32.Parse(cons);
                hash.Add(Type.Int, Type.Int);
			}
			catch
			{
				//signed int type is unnecessary here.
			}

			//Check for Byte type.
			try
			{
				Byte.Parse(cons);
                hash.Add(Type.Byte, Type.Byte);
			}
			catch
			{
				//byte type is unnecessary here.
			}

			//Check for long type.
			try
			{
				Int64.Parse(cons);
                hash.Add(Type.Long, Type.Long);
			}
			catch
			{
				//long type is unnecessary here.
			}

            // Any text is a valid String constant, so the set is never empty.
            hash.Add(Type.String, Type.String);
			return hash;
		}

		/// <summary>
		/// Joins every text node of m_expression, each followed by a space, e.g. "X.y", "=", "1"
		/// gives "X.y = 1 ".
		/// </summary>
		private string StringRule
		{
			get
			{
				// Once a string is cached, later calls return it even if m_expression has since
				// changed. A text with no text nodes leaves the cache null, so it is rebuilt on
				// each call.
				if (m_stringRule != null)
				{
					return m_stringRule;
				}

                //Get rule string.
				XmlTextReader reader = new XmlTextReader(new StringReader(m_expression));
				reader.DtdProcessing = DtdProcessing.Prohibit;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				try
				{
					while (reader.Read())
					{
						XmlNodeType type = reader.NodeType;
						if (type == XmlNodeType.Text)
						{
							m_stringRule += reader.Value + " ";
						}
					}
				}
				catch
				{
					if (reader != null)
					{
						reader.Close();
					}
					ApplicationException ex = new ApplicationException("A fatal error occured while checking rule: invalid input format.");
					throw ex;
				}
				if (reader != null)
				{
					reader.Close();
				}
				return m_stringRule;
			}
		}

		/// <summary>
		/// Type-checks a constant operand against the allowed types or, when it opens a comparison,
		/// sets the allowed types from it.
		/// </summary>
		private void checkConstant(string cons)
		{
			//Get constant type.
			Hashtable types = constantType(cons);

			//Type and place check.
			if (ExprType.etNone != m_place)
			{
				//Check type.
				bool ok = false;
				string str = String.Empty;
				foreach (Type type in m_currentTypes)
				{
					// Builds a semicolon-separated list of the expected type names for the error
					// message; the loop stops at the first match.
					if (String.Empty != str)
					{
						str += ";";
					}
					str += ModelMember.TypeToString(type);
					if (null != types[type])
					{
						ok = true;
						break;
					}
				}
				// NULL and ERROR pass whatever the expected type.
				if (!ok && !isNull(cons))
				{
					m_ex = new ApplicationException(String.Format("{0}incorrect constant \"{1}\". Constant of type \"{2}\" is expected.",
						m_errMsg, cons, str));
					throw m_ex;
				}
			}
			else
			{
				//Set place and current type.
				m_place = ExprType.etLeftOperand;
				// The constant's full candidate set becomes the allowed types, e.g. "1" allows at
				// least Boolean, Double, Int, Byte, Long and String, so an "in" or "between" after
				// it is rejected.
				m_currentTypes.Clear();
				foreach (Type type in types.Keys)
				{
					m_currentTypes.Add(type);
				}
			}
		}
	}
}
