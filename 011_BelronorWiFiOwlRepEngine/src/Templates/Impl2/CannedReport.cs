/*
 * Represents a report that reuses a basic report template under its own id, title and parameter
 * definition, all taken from a canned-report element. The dataset, layout, chart layout,
 * explanation and actions all come from the basic template, which is opened from the index through
 * the parent element's id and then cached. Ids record the report's origin: "$" joins the basic id
 * to a predefined canned id and "!" to a user-defined one, while recently run reports keep the raw
 * XML id. The class also lists reports derived from itself and collects user-defined descendants
 * from the user reports index.
 */
using System;
using System.Collections;
using System.Xml;

using Belronor.WiFiOwl.RepEngine.Actions;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Charting;

namespace Belronor.WiFiOwl.RepEngine.Templates.Impl2
{
    /// <summary>
    /// An implementation of report template and report structure
    /// based on the template of a different report (but with different
    /// parameter values and a different title).
    /// </summary>
    public class CannedReport : IReportTemplate, IReportStructure
    {
        #region properties

        private IParametersDefinition m_parsdef;
        private ModelProduct m_model;
        private string m_basicReportId;
        private RTCollection m_rts = null;
        private string m_title = null;
        private string m_id = null;
        private Hashtable m_parValues = new Hashtable();
        private IReportTemplate m_rept = null;

        private bool m_isPredefined = false;
        private bool m_isRecentlyRun = false;
        private string m_cannedId = null;

        #endregion

        #region parsing

        /// <summary>
        /// A non-null cannedId marks the report as recently run; the flags must be set before
        /// _init, which picks the id format from them.
        /// </summary>
        internal CannedReport(
            ModelProduct model, XmlNode node, bool isPredefined, string cannedId)
        {
            m_isPredefined = isPredefined;
            if (cannedId == null)
            {
                m_isRecentlyRun = false;
            }
            else
            {
                m_isRecentlyRun = true;
                m_cannedId = cannedId;
            }

			m_model = model;
			_init(node);
		}

        /// <summary>
        /// Built once on first read, from both the canned and the user reports indexes.
        /// </summary>
        public RTCollection ReportTemplates
        {
            get
            {
                if (m_rts == null)
                {
                    m_rts = new RTCollection();
                    XmlNodeList matches;

                    string xpath = string.Format("//basic-report[@id='{0}']/canned-report", this.Id);
                    matches = RTIndex._CannedReportsIndexDoc.DocumentElement.SelectNodes(xpath);
                    foreach (XmlNode e in matches)
                    {
                        // Keys repeat the id format of _init: Id "A" with a predefined child "x"
                        // gives "A$x", and a user child gives "A!x".
                        string key = this.Id + "$" + e.Attributes["id"].Value;
                        m_rts.Add(key, RTIndex.openReportTemplate(m_model, key));
                    }

                    matches = RTIndex._UserReportsIndexDoc.DocumentElement.SelectNodes(xpath);
                    foreach (XmlNode e in matches)
                    {
                        string key = this.Id + "!" + e.Attributes["id"].Value;
                        m_rts.Add(key, RTIndex.openReportTemplate(m_model, key));
                    }
                }
                return m_rts;
            }
        }

        private void _init(XmlNode crNode)
        {
            // The parent of crNode must carry the basic report's id attribute.
            m_basicReportId = crNode.ParentNode.Attributes["id"].Value;
            if (m_isRecentlyRun)
            {
                m_id = crNode.Attributes["id"].Value;
            }
            else
            {
                // Example: parent id "traffic" with node id "daily" gives "traffic$daily" when
                // predefined and "traffic!daily" otherwise.
                string pau = m_basicReportId + (m_isPredefined ? "$" : "!");
                m_id = pau + crNode.Attributes["id"].Value;
            }            
            m_title = crNode.Attributes["title"].Value;
            // Reading BasicReportTemplate here opens the basic template during construction,
            // because the canned parameter definition is built on its definition.
            m_parsdef = new CannedParametersDefinition(m_model, BasicReportTemplate.ParametersDefinition, crNode); 
        }
        #endregion

        #region properties
        public RTIndex.RTType Type
        {
            get
            {
                // Any "!" in the id makes the report user-defined, including a recently run id
                // that contains one.
                if (-1 != Id.IndexOf("!"))
                    return RTIndex.RTType.user_defined;
                else
                    return RTIndex.RTType.canned;
            }
        }
        public IReportTemplate BasicReportTemplate
        {
            get
            {
                if (m_rept == null)
                {
                    // Without a basic id, null is returned and nothing is cached.
                    if (m_basicReportId == null)
                        return null;
                    m_rept = RTIndex.openReportTemplate(m_model, m_basicReportId);
                }
                
                return m_rept;
            }
            set
            {
                m_rept = value;
            }
        }

        /// <summary>
        /// Title of this template
        /// </summary>
        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }

        /// <summary>
        /// Explanation of the report
        /// </summary>
        public string Explanation
        {
            get
            {
                return BasicReportTemplate.Explanation;
            }
        }

        /// <summary>
        /// Id of this template.
        /// </summary>
        public string Id
        {
            get
            {
                return m_id;
            }
        }

        public string CannedId
        {
            get
            {
                if (m_isRecentlyRun)
                    return m_cannedId;
                // Returns the text after the first "!": "traffic!daily" gives "daily", while
                // "traffic$daily" gives null.
                int i = Id.IndexOf("!");
                if (i != -1)
                {
                    string pau = Id.Substring(i + 1);
                    return pau;
                }
                return null;
            }
        }
        public void getUserDefinedReportWithDescendants(out ArrayList titles, out ArrayList ids)
        {
            titles = new ArrayList();
            ids = new ArrayList();
            // Non-user-defined reports get two empty lists.
            if (RTIndex.RTType.user_defined != this.Type)
                return;
            XmlDocument doc = RTIndex._UserReportsIndexDoc;
            string currentReportId = this.CannedId;
            string[] pau = currentReportId.Split("!"[0]);
            // "!"[0] is the character '!', and only the last part is kept: "a!b!c" becomes "c".
            currentReportId = pau[pau.Length - 1];
            getDescendants(doc, currentReportId, ref titles, ref ids);
        }

        /// <summary>
        /// Adds the report itself, then recurses into the children of the first top-level element
        /// whose id ends with this id as its last "!"-separated part.
        /// </summary>
        private void getDescendants(XmlDocument doc, string id, ref ArrayList titles, ref ArrayList ids)
        {
            XmlElement element = doc.DocumentElement.SelectSingleNode(string.Format("//canned-report[@id='{0}']", id)) as XmlElement;
            // A missing id throws, including one reached while recursing into children; each
            // report is added before its descendants.
            if (element == null)
                throw new Exception("Report can not be found");
            titles.Add(element.GetAttribute("title"));
            ids.Add(id);
            // Every child of the document element must be an XmlElement, since foreach casts each
            // node and throws on other node types.
            foreach (XmlElement e in doc.DocumentElement.ChildNodes)
            {
                string fullId = e.GetAttribute("id");
                string[] parts = fullId.Split("!"[0]);
                // Only the last "!"-separated part is compared, so "a!b" matches id "b"; the break
                // follows only the first match.
                if (parts[parts.Length - 1] == id)
                {
                    foreach (XmlElement e1 in e.ChildNodes)
                    {
                        getDescendants(doc, e1.GetAttribute("id"), ref titles, ref ids);
                    }
                    break;
                }
            }
        }

        public Actions.Actions Actions
        {
            get
            {
                return BasicReportTemplate.Actions;
            }
        }

        public IParametersDefinition ParametersDefinition
        {
            get
            {
                return m_parsdef;
            }
        }
        #endregion

        #region singleton
        DatasetTemplate IReportStructure.getDatasetTemplate(ModelProduct model)
        {
            // The basic template must implement IReportStructure; otherwise the as-cast yields
            // null and the call throws NullReferenceException.
            IReportStructure x = BasicReportTemplate as IReportStructure;
            return x.getDatasetTemplate(model);
        }
        Layout.Layout IReportStructure.getLayoutTemplate(ModelProduct model)
        {
            IReportStructure x = BasicReportTemplate as IReportStructure;
            return x.getLayoutTemplate(model);
        }
        ChartsLayout IReportStructure.getChartsLayoutTemplate(ModelProduct model)
        {
            IReportStructure x = BasicReportTemplate as IReportStructure;
            return x.getChartsLayoutTemplate(model);
        }
        #endregion


    }
}
