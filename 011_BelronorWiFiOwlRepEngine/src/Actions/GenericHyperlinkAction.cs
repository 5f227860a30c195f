/*
 * Builds a hyperlink from the required url attribute of the action element by passing it, the
 * action's static parameter values and the call's parameter values to Url.build.
 */
using System.Xml;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Actions
{
    internal class GenericHyperlinkAction : Action
    {
        string m_url;

        public GenericHyperlinkAction(ParseContext ctx, XmlNode node) : base(ctx, node)
        {
            m_url = node.Attributes["url"].Value;
        }
        public override ActionType Type{get {return ActionType.genericHyperlink;}}
        internal override string toString(CalculateContext ctx, NamedValuesCollection pars)
        {
            string url = m_url;
            // Static values are evaluated once on the first call and reused afterwards, while pars
            // is evaluated again on every call.
            return Url.build(url, getStaticValues(ctx), pars.getObjectsHashtable(ctx));
        }
    }
}
