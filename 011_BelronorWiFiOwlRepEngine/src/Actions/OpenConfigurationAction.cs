/*
 * Builds a link to the configuration explorer page with the action's static and call-time
 * parameters, and derives a help reference from the optional class attribute when the report node
 * gives none.
 */
using System.Xml;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Actions
{
    internal class OpenConfigurationAction : Action
    {
        private string m_class;

        public OpenConfigurationAction(ParseContext ctx, XmlNode node) : base(ctx, node)
        {
            if(node.Attributes["class"] != null)
                m_class = node.Attributes["class"].Value;
        }
        public override ActionType Type{get {return ActionType.openConfiguration;}}
        internal override string toString(CalculateContext ctx, NamedValuesCollection pars)
        {
            if (ctx.ReportContext.isSaving())
            {
                // While the report is being saved, the save context's URL base is prepended;
                // otherwise the page name stays relative.
                string url = ctx.ReportContext.SaveContext.UrlBase + "CfgExplorer.aspx";
                return Url.build(url, getStaticValues(ctx), pars.getObjectsHashtable(ctx));
            }
            else
            {
                string url = "CfgExplorer.aspx";
                return Url.build(url, getStaticValues(ctx), pars.getObjectsHashtable(ctx));
            }
        }

        public override string HelpRefId
        {
            get
            {
                if(base.HelpRefId != null)
                    return base.HelpRefId;
                // With no class attribute m_class is null, and string.Format turns it into empty
                // text, giving just "C_".
                return string.Format("C_{0}", m_class);
            }
        }
    }
}
