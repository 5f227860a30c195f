using System;
using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Actions
{
    /// <summary>
    /// Represents a report action
    /// </summary>
    abstract public class Action
    {
        #region properties
        private NamedValuesCollection m_staticPars = new NamedValuesCollection();
        private Hashtable m_staticParsValues = new Hashtable();
        private bool m_staticValuesCalculated = false;

        private string m_title;
        private string m_explanation;
        private string m_helpRefId;
        #endregion

        #region parsing
        
        /// <summary>
        /// Duplicate with-parameter names throw from Hashtable.Add during parsing.
        /// </summary>
        internal Action(ParseContext ctx, XmlNode node)
        {
            XmlNodeList paramsNode = node.SelectNodes("with-parameter");
            foreach (XmlNode e in paramsNode)
                m_staticPars.Add(e.Attributes["name"].Value, ctx.parseValueNode(e.SelectSingleNode("value")));
            
            XmlNode xmlExpln = node.SelectSingleNode("explanation");
            if (xmlExpln != null)
                m_explanation = xmlExpln.InnerText;

            //these attributes might be defined in the report node (<report>), action which references 
            //these actions will receive the values from the <report> node. 
            //Since the <report> node also contains a <actions> node we have to set them on the 
            //report level (action is at most a direct child node of <report>)
            if (node.ParentNode.Attributes["title"] != null)
                m_title = node.ParentNode.Attributes["title"].Value;
            if (node.ParentNode.Attributes["help-ref-id"] != null)
                m_helpRefId = node.ParentNode.Attributes["help-ref-id"].Value;
        }
        #endregion

        #region properties

        /// <summary>
        /// Type of action
        /// </summary>
        abstract public ActionType Type{get;}
        public virtual string Title
        {
            get { return m_title; }
        }
        public string Explanation
        {
            get { return m_explanation; }
        }
        public virtual string HelpRefId
        {
            get { return m_helpRefId; }
        }
        #endregion

        /// <summary>
        /// Alays translate to string
        /// </summary>
        /// <param name="ctx">
        /// Context in which the translation must take place
        /// </param>
        /// <returns></returns>
        internal abstract string toString(CalculateContext ctx, NamedValuesCollection pars);
        
        /// <summary>
        /// Gets a hashtable of all static expression in this item
        /// </summary>
        /// <param name="ctx">Context to calculate</param>
        internal Hashtable getStaticValues(CalculateContext ctx)
        {
            // Static values are computed once with the first context passed and reused afterwards,
            // even if later calls pass a different context.
            if (!m_staticValuesCalculated)
            {
                foreach (string key in m_staticPars.Keys)
                    m_staticParsValues.Add(key, m_staticPars[key].getValue(ctx));
                // The flag is set only after all adds succeed; if a value throws midway, the next
                // call re-adds keys already stored and throws on duplicates.
                m_staticValuesCalculated = true;
            }
            return m_staticParsValues;
        }
    }
}
