/*
 * Turns the XML report of one discovery log action into summary figures and HTML event messages
 * for a report page. The constructor loads the report text from BackgroundTasks and points a
 * navigator at its discovered element, or failing that at the first child of report-data. The
 * count and id properties then run XPath queries relative to that node. ErrorEvents fills one
 * shared list from the static select methods of three nested IDiscoveryEvent classes, and each
 * entry is later rendered with buildHtmlText against a configuration context.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;

using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Utils;


namespace Belronor.WiFiOwl.UI {
    public class DiscoveryBriefReportWrapper {
        public interface IDiscoveryEvent {
            string buildHtmlText(ICfgContext ctx);
        }


        public DiscoveryBriefReportWrapper(BackgroundTasks btasks, LogAction discoveryLogAction) {
            m_action = discoveryLogAction;
            XPathDocument doc = new XPathDocument(new StringReader(btasks.getReportForAction(discoveryLogAction)));
            m_nav = doc.CreateNavigator();
            XPathNodeIterator docNodes = m_nav.Select("report-data/discovered");
            // The first matching discovered element becomes the base node for every relative
            // query, and only this branch sets m_successful.
            if (docNodes.MoveNext()) {
                m_nav = docNodes.Current;
                m_successful = true;
            } else {
                // With no discovered element, the navigator falls back to the first child element
                // of report-data; if there is none, it stays at the document root.
                docNodes = m_nav.Select("report-data/*");

                if (docNodes.MoveNext()) {
                    m_nav = docNodes.Current;
                }
            }
        }

        public TimeSpan Duration { get { return m_action.FinishTime - m_action.StartTime; } }
        public int HostCount {
            get {
                // The log element is looked up as a sibling of the current node under report-data.
                // From the document root the query matches nothing, so the count is 0.
                XPathNodeIterator nodes = m_nav.Select("../log");

                if (nodes.MoveNext()) {
                    // A missing or empty hostsProcessed attribute gives 0; a non-numeric value
                    // makes Convert.ToInt32 throw.
                    return Str.isEmpty(nodes.Current.GetAttribute("hostsProcessed", "")) ? 0 : Convert.ToInt32(nodes.Current.GetAttribute("hostsProcessed", ""));
                }

                return 0;
            }
        }
        /// <summary>
        /// The AccessPoints and WiFiClients counts all return 0 unless a discovered element was
        /// found.
        /// </summary>
        public int AccessPointCount { get { return m_successful ? Convert.ToInt32(m_nav.Evaluate("count(member[@name='AccessPoints']/instance)")) : 0; } }
        public int NewAccessPointCount { get { return m_successful ? Convert.ToInt32(m_nav.Evaluate("count(member[@name='AccessPoints']/instance[@new='true'])")) : 0; } }
        public int[] NewAccessPointIds {
            get {
                if (m_successful) {
                    ArrayList apIds = new ArrayList();
                    XPathNodeIterator list = m_nav.Select("member[@name='AccessPoints']/instance[@new='true']");

                    while (list.MoveNext()) {
                        // Ids that fail to parse are skipped, so the array can be shorter than
                        // NewAccessPointCount.
                        try {
                            apIds.Add(int.Parse(list.Current.GetAttribute("id", "")));
                        } catch { }
                    }

                    return (int[])apIds.ToArray(typeof(int));
                }

                return new int[] { };
            }
        }
        public int WiFiClientCount { get { return m_successful ? Convert.ToInt32(m_nav.Evaluate("count(member[@name='WiFiClients']/instance)")) : 0; } }
        public int NewWiFiClientCount { get { return m_successful ? Convert.ToInt32(m_nav.Evaluate("count(member[@name='WiFiClients']/instance[@new='true'])")) : 0; } }
        /// <summary>
        /// Counts access points that are not new and have at least one attribute whose element
        /// values differ from its old-element values. Matches are counted in both directions,
        /// because XPath equality on node sets is true if any value matches. Example: element
        /// values A and B with one old-element A gives 1 matching old-element against 2 elements,
        /// so the instance counts as updated.
        /// </summary>
        public int UpdatedAccessPointCount { get { return m_successful ? Convert.ToInt32(m_nav.Evaluate("count(member[@name='AccessPoints']/instance[not(@new='true') and descendant::attribute[count(element)>0 and (count(old-element[text()=../element/text()])!=count(element) or count(element[text()=../old-element/text()])!=count(old-element))]])")) : 0; } }
        public ArrayList ErrorEvents {
            get {
                ArrayList al = new ArrayList();
                // Events are appended in this order, so the list holds rich-class entries first,
                // then downgrades, then critical errors.
                RichClassWithoutInterfacesEvent.select(m_nav, al);
                ClassDowngradedEvent.select(m_nav, al);
                // This query starts at the document root, so it can still find events when no
                // discovered element was present.
                CriticalSpiderErrorEvent.select(m_nav, al);

                return al;
            }
        }
        public ArrayList WarningEvents {
            get {
                ArrayList al = new ArrayList();
                // A new empty list is returned on each call.
                return al;
            }
        }


        private readonly LogAction m_action;
        private readonly XPathNavigator m_nav;
        private readonly bool m_successful = false;


        //  *****************************************************************
        //  CLASS RichClassWithoutInterfacesEvent
        //  *****************************************************************
        class RichClassWithoutInterfacesEvent : IDiscoveryEvent {
            public static void select(XPathNavigator nav, ArrayList al) {
                // Matches access points whose class is not BasicAccessPoint and that hold no
                // NetworkInterfaces instances.
                XPathNodeIterator nodes = nav.Select("member[@name='AccessPoints']/instance[@class!='BasicAccessPoint' and count(member[@name='NetworkInterfaces']/instance)=0]");

                while (nodes.MoveNext()) {
                    // XmlConvert.ToInt32 throws on a missing or non-numeric id, which stops the
                    // whole select.
                    al.Add(new RichClassWithoutInterfacesEvent(XmlConvert.ToInt32(nodes.Current.GetAttribute("id", ""))));
                }
            }

            public RichClassWithoutInterfacesEvent(int id) { m_instanceId = id; }

            public string buildHtmlText(ICfgContext ctx) {
                Instance ap = ctx.Cfg.getInstance(ctx, m_instanceId);

                // A null result means the instance is no longer in the configuration, so a fixed
                // message without a link is returned.
                if (ap != null) {
                    return "No interfaces were found for <a style='FONT-SIZE: 9pt; FONT-FAMILY: Verdana' href='" + SiteLayout.CfgExplorer + "?id=" + m_instanceId + "'>" + Utils.Cfg.getDisplayAs(ctx, ap) + "</a>.";
                }

                return "No interfaces were found for Access Point, but it has been already deleted";
            }


            private int m_instanceId;
        }


        //  *****************************************************************
        //  CLASS ClassDowngradedEvent
        //  *****************************************************************
        class ClassDowngradedEvent : IDiscoveryEvent {
            public static void select(XPathNavigator nav, ArrayList al) {
                // Matches instances whose resulting class equals their old class while differing
                // from the discovered class. result-class becomes m_cfgClass and class becomes
                // m_discClass.
                string exp = "member[@name='AccessPoints']/instance[@result-class=@old-class and @result-class != @class]";
                XPathNodeIterator nodes = nav.Select(exp);

                while (nodes.MoveNext()) {
                    al.Add(new ClassDowngradedEvent(XmlConvert.ToInt32(nodes.Current.GetAttribute("id", "")), nodes.Current.GetAttribute("result-class", ""), nodes.Current.GetAttribute("class", "")));
                }
            }

            public ClassDowngradedEvent(int id, string cfgClass, string discClass) {
                m_instanceId = id;
                m_cfgClass = cfgClass;
                m_discClass = discClass;
            }
            public string buildHtmlText(ICfgContext ctx) {
                Instance ap = ctx.Cfg.getInstance(ctx, m_instanceId);
                // Class names are HTML-encoded for the link text and JavaScript-escaped inside the
                // pageID string literal.
                return "<a style='FONT-SIZE: 9pt; FONT-FAMILY: Verdana' href='" + SiteLayout.CfgExplorer + "?id=" + m_instanceId + "'>" + Utils.Cfg.getDisplayAs(ctx, ap) + "</a> has '<a style='FONT-SIZE: 9pt; FONT-FAMILY: Verdana' href='javascript:pageID=\"C_" + jsEscape(m_cfgClass) + "\";showHelpWindow()'>" + HttpUtility.HtmlEncode(m_cfgClass) + "</a>  class, but '<a style='FONT-SIZE: 9pt; FONT-FAMILY: Verdana' href='javascript:pageID=\"C_" + jsEscape(m_discClass) + "\";showHelpWindow()'>" + HttpUtility.HtmlEncode(m_discClass) + "</a>' class was found.";
            }

            private static string jsEscape(string s) {
                StringBuilder sb = new StringBuilder();
                foreach (char c in s ?? "") {
                    if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_') {
                        sb.Append(c);
                    } else {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                }
                return sb.ToString();
            }


            private int m_instanceId;
            private string m_cfgClass;
            private string m_discClass;
        }


        //  *****************************************************************
        //  CLASS CriticalSpiderErrorEvent
        //  *****************************************************************
        class CriticalSpiderErrorEvent : IDiscoveryEvent {
            public static void select(XPathNavigator nav, ArrayList al) {
                // Selects every event with type 1 anywhere in the document, and its name attribute
                // becomes the HTML-encoded message.
                XPathNodeIterator nodes = nav.Select("//event[@type='1']");

                while (nodes.MoveNext()) {
                    al.Add(new CriticalSpiderErrorEvent(nodes.Current.GetAttribute("name", "")));
                }
            }

            public CriticalSpiderErrorEvent(string text) { m_text = text; }
            public string buildHtmlText(ICfgContext ctx) { return HttpUtility.HtmlEncode(m_text); }


            private string m_text;
        }
    }
}
