/*
 * Carries the state shared while a report template's XML is parsed: the template, the model
 * product, and two stacks holding the current model class and the current data table name. Its
 * parse methods choose a value, action, condition or layout-item type by XML element name and pass
 * this context into the new object, so that object can call back into the parse methods and read
 * the stacks. Code that parses nested content is expected to push before descending and pop
 * afterwards, keeping each push matched by a pop. An element name with no matching case raises an
 * exception rather than being skipped.
 */
using System;
using System.Xml;
using System.Collections;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.RepEngine
{
    internal class ParseContext
    {
        /// <summary>
        /// Set once by the constructor and exposed read-only through Model.
        /// </summary>
        private ModelProduct m_model;

        private Templates.IReportTemplate m_rt;
        public Templates.IReportTemplate ReportTemplate { get { return m_rt; } }

        public ParseContext(Templates.IReportTemplate rt, ModelProduct model)
        {
            m_model = model;
            m_rt = rt;
        }

        public ModelProduct Model { get { return m_model; } }

        /// <summary>
        /// The value type comes from the first child element of valueNode, not from valueNode
        /// itself: for a wrapper holding a const element, the const element is handed to
        /// ConstValue. If the wrapper has no child element, srcNode is null and reading its Name
        /// throws.
        /// </summary>
        public RepEngine.Values.IValue parseValueNode(XmlNode valueNode)
        {
            XmlNode srcNode = valueNode.SelectSingleNode("child::*");
            switch (srcNode.Name)
            {
                case "member" :
                    return new RepEngine.Values.MemberValue(this, srcNode);
                case "method":
                    return new RepEngine.Values.MethodValue(this, srcNode);
                case "operation":
                    return new RepEngine.Values.OperationValue(this, srcNode);
                case "grouping":
                    return new RepEngine.Values.GroupingValueEx(this, srcNode);
                case "attribute":
                    return new RepEngine.Values.AttributeValue(this, srcNode);
                case "this":
                    return new RepEngine.Values.ThisValue(this, srcNode);
                case "const":
                    return new RepEngine.Values.ConstValue(this, srcNode);
                case "display-as":
                    return new RepEngine.Values.DisplayAsValue(this, srcNode);
                case "description":
                    return new RepEngine.Values.DescriptionValue(this, srcNode);
                case "owner":
                    return new Values.OwnerValue(this, srcNode);
                case "reliability":
                    return new Values.ReliabilityValue(this, srcNode);
                case "parameter":
                    return new RepEngine.Values.ParameterValue(this, srcNode);
                case "null":
                    return new Values.NullValue(this, srcNode);
                case "nan":
                    return new Values.NaNValue(this, srcNode);
                case "data-table" :
                    return new Values.DataTableValue(this, srcNode);
                case "function":
                    return new RepEngine.Values.FunctionValue(this, srcNode);
                case "class-name":
                    return new RepEngine.Values.ClassNameValue(this, srcNode);
                // Names are matched exactly and case-sensitively, so an unlisted element such as a
                // misspelled one ends here with its name in the message.
                default:
                    throw new GenericException("Invalid value type - '{0}'", srcNode.Name);
            }
        }

        /// <summary>
        /// Uses the same child-element dispatch as parseValueNode, but for the three action kinds.
        /// </summary>
        public Actions.Action parseActionNode(XmlNode actionNode)
        {
            XmlNode srcNode = actionNode.SelectSingleNode("child::*");
            switch (srcNode.Name)
            {
                case "hyperlink":
                    return new RepEngine.Actions.GenericHyperlinkAction(this, srcNode);
                case "open-configuration":
                    return new RepEngine.Actions.OpenConfigurationAction(this, srcNode);
                case "open-report":
                    return new RepEngine.Actions.OpenReportAction(this, srcNode);
                default:
                    throw new GenericException("Invalid action type - '{0}'", srcNode.Name);
            }
        }

        /// <summary>
        /// Uses the same child-element dispatch for conditions; only predicate and comparison are
        /// accepted.
        /// </summary>
        public Where.Condition parseConditionNode(XmlNode cndNode)
        {
            XmlNode srcNode = cndNode.SelectSingleNode("child::*");
            switch (srcNode.Name)
            {
                case "predicate":
                    return new Where.PredicateCondition(this, srcNode);
                case "comparison":
                    return new Where.ComparisonCondition(this, srcNode);
                default:
                    throw new GenericException("Invalid condition type - {0}", srcNode.Name);
            }
        }

        /// <summary>
        /// Unlike the other parse methods, this one switches on the name of node itself rather than
        /// on its first child.
        /// </summary>
        public Layout.LayoutItem parseLayoutNode(Layout.LayoutItem owner, XmlNode node)
        {
            Layout.LayoutItem item = null;
            switch (node.Name)
            {
                case "summary-text":
                    item = new Layout.SummaryText(node);
                    break;
                case "details":
                    item = new Layout.RepeatDetails();
                    break;
                case "summary":
                    item = new Layout.RepeatSummary();
                    break;
                case "table":
                    item = new Layout.Table(node);
                    break;
                case "sub-table":
                    item = new Layout.SubTable(node);
                    break;
                case "header":
                    item = new Layout.TableHeader();
                    break;
                case "cell":
                    item = new Layout.TableCell(node);
                    break;
                case "column":
                    item = new Layout.TableColumn(node);
                    break;
                case "row":
                    item = new Layout.TableRow();
                    break;
                case "totals":
                    item = new Layout.TableTotals(node);
                    break;
                case "total-cell":
                    item = new Layout.TableTotalCell(node);
                    break;
                case "if":
                    item = new Layout.If();
                    break;
                case "style":
                    item = new Layout.Style(node);
                    break;
                case "hyperlink":
                    item = new Layout.Hyperlink(node);
                    break;
                case "text":
                    item = new Layout.TextContainer();
                    break;
                case "html" :
                    item = new Layout.HtmlItem(node);
                    break;
                case "repeat":
                    item = new Layout.Repeat(node);
                    break;
                case "chart":
                    // Chart items receive this context in their constructor as well as through
                    // init.
                    item = new Charting.ChartLayoutItem(this, node);
                    break;
                case "chart-group":
                    item = new Charting.ChartGroup(this, node);
                    break;
                default:
                    throw new InvalidTermException("layout item element", node.Name);
            }
            // init runs after construction and gets this context and the same node, so each item's
            // setup can use the parse methods and the class and data-table stacks.
            if (item != null)
                item.init(this, node);
            return item;
        }

        /// <summary>
        /// Pairs with popClass; the stacks are last-in first-out, so nested classes are restored in
        /// reverse order as parsing unwinds.
        /// </summary>
        public void pushClass(Model.ModelClass cls)
        {
            m_classesStack.Push(cls);
        }

        /// <summary>
        /// Popping an empty stack throws InvalidOperationException, so each call must follow a
        /// matching pushClass.
        /// </summary>
        public void popClass()
        {
            m_classesStack.Pop();
        }

        /// <summary>
        /// Peeks without removing; when nothing has been pushed it returns null rather than
        /// throwing.
        /// </summary>
        public ModelClass CurrentClass
        {
            get
            {
                if (m_classesStack.Count > 0)
                    return (ModelClass)m_classesStack.Peek();
                return null;
            }
        }

        /// <summary>
        /// Works like pushClass, but for data table names on a separate stack; the two stacks are
        /// independent.
        /// </summary>
        public void pushDataTableName(string name)
        {
            m_dtStack.Push(name);
        }

        public void popDataTableName()
        {
            m_dtStack.Pop();
        }

        /// <summary>
        /// Returns the innermost pushed name, or null when none is active.
        /// </summary>
        public string CurrentDataTableName
        {
            get
            {
                if (m_dtStack.Count > 0)
                    return (string)m_dtStack.Peek();
                return null;
            }
        }

        /// <summary>
        /// The stacks are non-generic, but only the typed push methods add to them, so the casts in
        /// the getters hold.
        /// </summary>
        private System.Collections.Stack m_classesStack = new Stack();
        private Stack m_dtStack = new Stack();
    }
}
