/*
 * Adds custom handling to the discovery and merge pipeline for access points, wireless clients and
 * VLANs. ErrorReportTask reads an errorReport node from an agent result, passes it to
 * DataReceiver.processLogNode, and returns its status attribute as the action status.
 * CustomActions flags newly discovered access points and wireless clients with isNew "1" during a
 * merge, resets that flag to "0" when a matching rule fires, drops virtual interfaces that have no
 * VlanId, and links the remaining ones to a VLAN instance. It also turns AssociatedClientList
 * measurements into a WiFiClients merge under the site; MS holds the class and member names these
 * steps match against.
 */
using System;
using System.Linq;
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.DataReceiver
{
    public class ErrorReportTask : AgentTask, IProcessTaskResult
    {
        public ErrorReportTask()
            : base("errorReport", "", false)
        {
        }

        public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
        {
            // An error report never asks for a follow-up action.
            pact = PostAction.pactNone;

            XmlNode logNode = node.SelectSingleNode("errorReport");

            DataReceiver.processLogNode(ctx.BTasks, ctx.Action, logNode);

            // The status text is parsed as an integer and cast straight to ActionStatus, so
            // status="2" yields the enum member whose value is 2.
            return (ActionStatus)int.Parse(logNode.Attributes["status"].Value);
        }
    }

    class CustomActions
    {
        /// <summary>
        /// Used as the PreProcessNewInstanceNode handler in processMeasuredInstances. Only
        /// instances whose parent member is AccessPoints or WiFiClients get an appended attribute
        /// isNew with a single element "1"; any other instance is left untouched.
        /// </summary>
        public static void setIsNewForNewDiscoveredInstance(System.Xml.XmlNode instNode)
        {
            if (instNode.ParentNode.Attributes["name"].Value == MS.Site_AccessPoints_Member ||
                instNode.ParentNode.Attributes["name"].Value == MS.Site_WiFiClients_Member)
            {
                XmlElement attrNode = instNode.OwnerDocument.CreateElement("attribute");
                attrNode.SetAttribute("name", MS.AccessPoint_and_WiFiClient_isNew_Member);

                XmlElement elNode = attrNode.OwnerDocument.CreateElement("element");
                elNode.InnerText = "1";
                attrNode.AppendChild(elNode);

                instNode.AppendChild(attrNode);

                Log.write(LogLevel.debug, "Member '{0}' is set to '1' for new instance of class '{1}'", MS.AccessPoint_and_WiFiClient_isNew_Member, instNode.Attributes["class"].Value);
            }
        }

        /// <summary>
        /// Acts only when the rule's Name equals one of the two literal rule names. The update
        /// carries just isNew = "0" in a fresh Attributes of the entity's class. The info event is
        /// added whatever the changed flag reports.
        /// </summary>
        public static void clearIsNewForNewInstanceFoundByRule(IContext ctx, Instance rule, Instance oe)
        {
            Attributes attrs = ctx.Cfg.getAttributes(ctx, rule);
            string rulename = attrs.getValue("Name");

            if (rulename == "New Access Point is found" || rulename == "New wireless client device is found")
            {
                Attributes newAttrs = new Attributes(oe.Class);
                newAttrs.setValue(MS.AccessPoint_and_WiFiClient_isNew_Member, "0");
                bool changed;
                ctx.Cfg.updateAttributes(ctx, oe, newAttrs, out changed);

                ctx.BTasks.addEvent(ctx.Action, EventType.info, string.Format("Set 'isNew' flag for objective entity {0} to 'false'", newAttrs.DisplayAs), null, DateTime.Now);
            }
        }

        // Adds a reference to the VLAN for each virtual interface instance
        public static void preProcessDiscoveryXmlForVLANs(IContext ctx, int siteId, XmlNode root)
        {
            // The site is loaded once and reused for every VLAN lookup in the loop.
            Instance site = ctx.Cfg.getInstance(ctx, siteId);

            // The matches are copied into a list first, so removing instance nodes inside the loop
            // does not disturb the iteration.
            foreach (XmlNode instNode in root.SelectNodes(
                        string.Format("//member[@name='{0}']/instance",
                          MS.CiscoAccessPoint_VirtualInterfaces_Member)).Cast<XmlNode>().ToList())
            {
                // An interface with no VlanId element, or with empty text, is removed from the XML
                // so no instance is created for it. A warning event records the removed XML.
                XmlNode attrNode = instNode.SelectSingleNode("attribute[@name='VlanId']/element");
                if (attrNode == null ||
                    Belronor.WiFiOwl.Utils.Str.isEmpty(attrNode.InnerText))
                {
                    instNode.ParentNode.RemoveChild(instNode);
                    ctx.BTasks.addEvent(ctx.Action, EventType.warning,
                        string.Format("VlanInterface.VlanId is null"),
                        string.Format("Instance for this VirtualInterface won't be created. XML='{0}'", instNode.InnerXml),
                        DateTime.Now);
                    continue;
                }

                // find vlan if exists or create new otherwise
                string vlanId = attrNode.InnerText;
                // The VlanId text is passed to findOrCreateVlan, and the Guid of the returned
                // instance becomes the referent.
                Instance vlanInstance = DiscoveryTask.findOrCreateVlan(ctx, site, vlanId);

                // add reference to VLAN
                XmlElement refNode = root.OwnerDocument.CreateElement("reference");
                // The result is <reference name="VLAN"><referent>guid</referent></reference>
                // appended inside the interface instance.
                instNode.AppendChild(refNode);
                refNode.SetAttribute("name", "VLAN");
                refNode.AppendChild(root.OwnerDocument.CreateElement("referent"))
                    .InnerText = vlanInstance.Guid.ToString();

                ctx.BTasks.addEvent(ctx.Action, EventType.info,
                    "Add reference from VlanInterface to VLAN", 
                    "VLAN=" + vlanId,
                    DateTime.Now);
            }
        }

        /// <summary>
        /// Only the AssociatedClientList member is handled; any other member does nothing. Each
        /// measured instance is deep-copied under a WiFiClients member, relabelled as class
        /// WiFiClient, and stamped with dt. It is then merged into the site with the isNew hook
        /// attached.
        /// </summary>
        public static void processMeasuredInstances(IContext ctx, int siteId, XmlNodeList instanceNodes, ModelMember member, DateTime dt)
        {
            if (member.Name == "AssociatedClientList")
            {
                Log.writeStart(LogLevel.debug, "Custom AssociatedClientList instances processing");
                // create merge.xml structure: 
                // <merge><member name="WiFiClients"><instance>...</instance></member></merge>
                XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml("<merge/>");
                XmlElement memberNode = xdoc.CreateElement("member");
                    memberNode.SetAttribute("name", MS.Site_WiFiClients_Member);
                    xdoc.DocumentElement.AppendChild(memberNode);
                foreach (XmlNode inode in instanceNodes)
                {
                    XmlNode imported = xdoc.ImportNode(inode, true);
                    // Overwrites the existing class attribute, so each incoming instance node must
                    // already carry one.
                    imported.Attributes["class"].Value = MS.WiFiClient_Class;
                    memberNode.AppendChild(imported);
                }

                // Set discovery time for these instances. 
                // It is needed to be set because stored procedure <RemoveInstances> deletes old instances
                setDiscoveryTimeForInstancesInMergeXml(xdoc.DocumentElement, dt);

                Merge m = new Merge(ctx);
                m.CompareByDescendants = false; // no need to compare by descendants because we are already in Site
                // Because the copies sit under WiFiClients, every client the merge creates gets
                // isNew "1".
                m.PreProcessNewInstanceNode += CustomActions.setIsNewForNewDiscoveredInstance;
                m.execute(xdoc.DocumentElement, siteId);
                Log.writeOk(LogLevel.debug, "Custom AssociatedClientList instances processing");
            }
        }

        public static void setDiscoveryTimeForInstancesInMergeXml(XmlNode node, DateTime dt)
        {
            // Matches instance elements at any depth, so nested instances are stamped too.
            // SetAttribute replaces any discovery-time already present.
            foreach (XmlElement elem in node.SelectNodes("descendant::instance"))
            {
                elem.SetAttribute("discovery-time", Belronor.WiFiOwl.CommonTools.Convert2.datetime2str(dt));
            }
        }
    }

    // strings for defining Member name in Model
    public class MS
    {
        public const string BasicNetworkInterface_Class = "BasicNetworkInterface";
        public const string BasicAccessPoint_Class = "BasicAccessPoint";
        public const string Site_Class = "Site";
        public const string VLAN_Class = "VLAN";
        public const string WiFiClient_Class = "WiFiClient";

        /// <summary>
        /// Member set to "1" by setIsNewForNewDiscoveredInstance and reset to "0" by
        /// clearIsNewForNewInstanceFoundByRule.
        /// </summary>
        public const string AccessPoint_and_WiFiClient_isNew_Member = "isNew";

        public const string Site_AccessPoints_Member = "AccessPoints";
        public const string Site_WiFiClients_Member = "WiFiClients";
        public const string Site_VLANs_Member = "VLANs";

        public const string CiscoAccessPoint_VirtualInterfaces_Member = "VirtualInterfaces";
    }
}
