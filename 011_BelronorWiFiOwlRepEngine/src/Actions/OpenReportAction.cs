/*
 * Builds a link that opens another report template, carrying over the current report's parameter
 * values. The values are cloned from the current context and filled in with the action's static
 * parameters and then the call's parameters, after renaming them through _transform. They are
 * written into a URL holding the target template id and category. While saving, that URL fills a
 * child report context and the saved result is returned in place of the URL text. The target
 * template and category are opened from the index on first use and cached.
 */
using System.Xml;
using System.Collections;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.RepEngine.Actions
{
    internal class OpenReportAction : Action
    {
        private ModelProduct m_model;
        private IReportTemplate m_rept = null;
        private IRTCategory m_cat = null;
        /// <summary>
        /// Set from the required is-drill-down attribute and passed to both clone and addToUrl.
        /// </summary>
        private bool m_isDrillDown = true;
        private string m_catPath = null;
        private string m_rtId = null;

        public OpenReportAction(ParseContext ctx, XmlNode node) 
            : base(ctx, node)
        {
            XmlAttribute catAttr = node.Attributes["category"];
            if (catAttr != null)
                m_catPath = catAttr.Value;

            // The id and is-drill-down attributes are read without null checks, so both must be
            // present; only category is optional.
            m_rtId = node.Attributes["id"].Value;
            m_model = ctx.Model;
            m_isDrillDown = XmlConvert.ToBoolean(node.Attributes["is-drill-down"].Value);
        }
        public override string Title
        {
            get
            {
                if (base.Title != null)
                    return base.Title;
                return ReportTemplate.Title;
            }
        }
        public override ActionType Type{get {return ActionType.openReport;}}

        internal override string toString(CalculateContext ctx, NamedValuesCollection pars)
        {            
            if (ctx.ReportContext.isSaving())
            {
                ParametersValuesCollection values = ctx.ReportContext.ParametersValues.clone(ctx.ReportContext.AppContext, m_isDrillDown);
                // Static values are filled in before the call-time values, in the same order as in
                // the non-saving branch.
                values.fillIn(_transform(getStaticValues(ctx)), null);
                values.fillIn(_transform(pars.getObjectsHashtable(ctx)), null);

                Url url = new Url(ctx.ReportContext.ReportPage);
                url["_rt"] = m_rtId;
                // An explicit category attribute wins; otherwise the current report's category
                // path is carried over; with neither, no _cat entry is set.
                if (m_catPath != null)
                    url["_cat"] = m_catPath;
                else if (ctx.ReportContext.Category != null)
                    url["_cat"] = ctx.ReportContext.Category.Path;
                values.addToUrl(url, m_isDrillDown);
                
                //save the parameters into the newly created child context
                ReportContext newCtx = ctx.ReportContext.createChildContext(
                                                        Category, ReportTemplate);
                newCtx.ParametersValues.setParametersDefinition(ReportTemplate.ParametersDefinition);
                newCtx.ParametersValues.fillIn(url, ctx.getAppCtx());

                return newCtx.save();
            }

            // Same steps as the saving branch, but the built URL text itself is returned.
            ParametersValuesCollection vals = 
                ctx.ReportContext.ParametersValues.clone(ctx.ReportContext.AppContext, m_isDrillDown);
            vals.fillIn(_transform(getStaticValues(ctx)), null);
            vals.fillIn(_transform(pars.getObjectsHashtable(ctx)), null);
            
            Url u = new Url(ctx.ReportContext.ReportPage);
            u["_rt"] = m_rtId;
            if (m_catPath != null)
                u["_cat"] = m_catPath;
            else if(ctx.ReportContext.Category != null)
                u["_cat"] = ctx.ReportContext.Category.Path;
            vals.addToUrl(u, m_isDrillDown);

            return u.build();
        }

        /// <summary>
        /// Given a set of parameters, returns a set of the parameters used in the reports
        /// which are (for historical reasons) named differently.
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        private Hashtable _transform(Hashtable ht)
        {
            // Renames period, period2 and scope to _p, _p2 and _s and converts their values to
            // strings; other keys are copied unchanged. Example: {period: P, x: 1} becomes {_p:
            // P.ToString(), x: 1}. If ht already holds "_p" alongside "period", Hashtable.Add
            // throws on the duplicate key.
            Hashtable trans = new Hashtable();
            foreach(string par in ht.Keys)
                switch(par)
            {       
                case "period":
                    trans.Add("_p", ht[par].ToString());
                    continue;
                case "period2":
                    trans.Add("_p2", ht[par].ToString());
                    continue;
                case "scope":
                    trans.Add("_s", ht[par].ToString());
                    continue;
                default:
                    trans.Add(par, ht[par]);
                    continue;
            }
            return trans;
        }
        
        public override string HelpRefId
        {
            get
            {
                if (base.HelpRefId != null)
                    return base.HelpRefId;
                // m_cat is filled only once the Category property has been read; until then it is
                // null and the text is "R_/" followed by the id.
                return string.Format("R_{0}/{1}", m_cat, m_rtId);
            }
        }
        private IReportTemplate ReportTemplate
        {
            get
            {
                // Opened from the index once and cached for later Title and toString calls.
                if (m_rept == null)
                    m_rept = RTIndex.openReportTemplate(m_model, m_rtId);
                return m_rept;
            }
        }
        private IRTCategory Category
        {
            get
            {
                // Without a category attribute nothing is opened, and null is returned on every
                // read.
                if(m_cat == null && m_catPath != null)
                    m_cat = RTIndex.openRTCategory(m_model, m_catPath);
                return m_cat;
            }
        }
    }
}
