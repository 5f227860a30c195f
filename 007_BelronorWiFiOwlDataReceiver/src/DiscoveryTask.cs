/*
 * Builds and handles a discovery task for one site instance. constructBody turns the site's SNMP
 * community strings, subnetworks and web credentials, plus the task's CustomBody parameters, into
 * the command XML. It also stores a first report-data document for the action. When the agent
 * replies, processResult merges the returned discovered XML into the configuration, while Merge
 * event handlers stream a per-member, per-instance account into the shared m_sb/m_wr writer.
 * _createReport then rebuilds the stored report from that stream, the log events and a summary,
 * and reduces encrypted parameter values to counts. changeReport and changeSentReport rewrite the
 * stored report later, to mark the task canceled or to add an error event.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Collections;
using System.Globalization;
using System.Security;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;

using Attribute = Belronor.WiFiOwl.Config.Attribute;

namespace Belronor.WiFiOwl.DataReceiver
{
    /// <summary>
    /// Acts both as the task sent to the agent (constructBody) and as the handler of its reply
    /// (processResult); the same CustomBody parameters feed both sides.
    /// </summary>
    public class DiscoveryTask : AgentTask, IProcessTaskResult
    {
        /// <summary>
        /// Holds the discovered section built during one processResult call; _createReport copies
        /// it into the report only when merging threw no exception.
        /// </summary>
        private StringBuilder m_sb;
        /// <summary>
        /// Writer over m_sb. processResult opens it with a discovered element and the Merge
        /// handlers write member and instance elements into it, so it must exist before the handled
        /// execute calls run.
        /// </summary>
        private XmlWriter m_wr;

        /// <summary>
        /// Stores the connection, security level and optional mail settings as CustomBody XML built
        /// by CreateXMLparam.
        /// </summary>
        public DiscoveryTask(string sConnect, string sSLevel, SendMailInfo smi)
            : base("discovery", CreateXMLparam(sConnect, sSLevel, smi), false)
        {
        }
        /// <summary>
        /// Creates a discovery task with an empty custom body.
        /// </summary>
        internal DiscoveryTask()
            : base("discovery", "", false)
        {
        }

        #region AgentTask
        //==============================================

        private static string _xmlText(object value)
        {
            // Converts any value to a string and escapes XML special characters so it can be
            // concatenated into the parameter markup; for example a&b becomes a&amp;b.
            return SecurityElement.Escape(Convert.ToString(value));
        }

        private static string CreateXMLparam(string sConnect, string sLevel, SendMailInfo smi)
        {
            // The mail elements are added only when a recipient is set; processResult later checks
            // for mailto to decide whether mail is sent.
            if (smi.mailTo != null)
            {
                return 
                     "<params><param name='Connection'><item>" + _xmlText(sConnect)
                    + "</item></param>"
                    + "<param name='SecurityLevel'><item>" + _xmlText(sLevel)
                    + "</item></param>"
                    + "<mailto>" + _xmlText(smi.mailTo) + "</mailto>"
                    + "<subject>" + _xmlText(smi.subject) + "</subject>"
                    + "<message>" + _xmlText(smi.message) + "</message>"
                    + "<zippy>" + _xmlText(smi.zippy) + "</zippy></params>";
            }
            else
            {
                return
                    "<params><param name='Connection'><item>" + _xmlText(sConnect)
                    + "</item></param>"
                    + "<param name='SecurityLevel'><item>" + _xmlText(sLevel)
                    + "</item></param></params>";
            }
        }

        /// <summary>
        /// Appends one param element named title under node for the site attribute called name,
        /// with one item child per value. When encrypt is true, each item holds SimpleCipher output
        /// and the param is marked encrypted='true', which later report rebuilds use to replace the
        /// items with a count.
        /// </summary>
        private void _addStringsParamNode(XmlDocument doc, XmlNode node, Attributes attrs, string name, string title, bool encrypt)
        {

            Attribute attr = attrs[name];
            // A missing attribute adds nothing, while an attribute with no value list still yields
            // an empty param element.
            if (attr != null)
            {
                XmlElement xel = doc.CreateElement("param");
                // Writes "true" or "false" in lower case, the exact text later compared against
                // "true".
                xel.SetAttribute("encrypted", Convert.ToString(encrypt).ToLower());
                xel.SetAttribute("name", title);
                node.AppendChild(xel);
                if (attr.Values != null)
                {
                    foreach (string value in attr.Values)
                    {
                        XmlElement valnode = doc.CreateElement("item");
                        if (encrypt)
                        {
                            valnode.InnerXml = SimpleCipher.Instance.encrypt(value);
                        }
                        else
                        {
                            valnode.InnerXml = value;
                        }
                        xel.AppendChild(valnode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the task command XML. On the way it stores a first report for the action, made
        /// of the same parameters and a summary with no finish time or status.
        /// </summary>
        public override string constructBody(object ctx, Database db)
        {
            IModelContext mctx = ctx as IModelContext;
            // cfg is disposed when the method ends; it is also handed to the FullContext used by
            // _writeSummary.
            using (Configuration cfg = new Configuration())
            {

                // The site instance that owns this task is found by AgentialId; its attributes
                // supply the credential and subnet lists.
                Instance siteInst = cfg.getInstance(mctx, AgentialId);
                Attributes attrs = cfg.getAttributes(mctx, siteInst);

                XmlDocument report = new XmlDocument();
                report.LoadXml("<task command='discovery'/>");
                XmlElement parameters = report.CreateElement("parameters");
                report.DocumentElement.AppendChild(parameters);
                // Community strings and web passwords are encrypted, while subnetworks and web
                // accounts are sent in plain form.
                _addStringsParamNode(report, parameters, attrs, "SnmpCommunityStrings", "CommunityString", true);
                _addStringsParamNode(report, parameters, attrs, "Subnetworks", "Subnetwork", false);
                _addStringsParamNode(report, parameters, attrs, "WebAccounts", "WebAccounts", false);
                _addStringsParamNode(report, parameters, attrs, "WebPasswords", "WebPasswords", true);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(CustomBody);
                // The //param query picks param elements at any depth in CustomBody, such as
                // Connection and SecurityLevel, and appends them after the four site lists.
                foreach (XmlNode node in doc.DocumentElement.SelectNodes("//param"))
                {
                    parameters.AppendChild(report.ImportNode(node, true));
                }

                StringBuilder sb = new StringBuilder();
                XmlWriter wr = new XmlTextWriter(new StringWriter(sb));

                wr.WriteStartElement("report-data");
                wr.WriteAttributeString("report-type", "discovery");
                // The parameters are written raw here, encrypted items included; they are reduced
                // to counts only when the report is rebuilt later.
                wr.WriteRaw(parameters.OuterXml);

                // BackgroundTasks is created here and disposed in the finally block after the
                // report has been stored.
                BackgroundTasks bt = new BackgroundTasks();
                try
                {
                    LogAction action = bt.getAction(ActionId);
                    // DateTime.MinValue and the executing status make _writeSummary omit
                    // finish-time and status, which marks the report as in progress.
                    _writeSummary(new FullContext(mctx.Model, db, cfg, bt, action), wr, DateTime.MinValue, ActionStatus.executing);
                    wr.WriteEndElement();
                    // The writer is closed before sb is read, so all written text is flushed into
                    // the buffer.
                    wr.Close();
                    bt.setReportForAction(action, "discovery", sb.ToString());
                }
                finally
                {
                    if (bt != null)
                        bt.Dispose();
                }

                return report.OuterXml;
            }
        }
        //==============================================
        #endregion //AgentTask

        #region IProcessTaskResult
        //==============================================

        public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
        {
            // Logs a start mark; the returned value is passed to writeOk once processing succeeds.
            int mSec = Log.writeStartEx(LogLevel.Short, "Process task {0} results", this);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(CustomBody);
            // A mailto element in CustomBody exists only when mail settings were given, and it
            // asks the caller to send mail after processing.
            if (doc.DocumentElement.SelectSingleNode("mailto") != null)
            {
                pact = PostAction.pactSendMail;
            }
            else
            {
                pact = PostAction.pactNone;
            }

            Exception coreException = null;
            // Only the exact value "failure" marks the action failed. Any other value counts as
            // successful, and so does a missing attribute, for which GetAttribute returns an empty
            // string.
            string resultString = ((XmlElement)node).GetAttribute("result");
            ActionStatus resStatus = resultString == "failure"
                ? ActionStatus.failed : ActionStatus.successful;

            try
            {
                // A fresh buffer and writer are made on each call, and the Merge handlers below
                // write into them.
                m_sb = new StringBuilder();
                m_wr = new XmlTextWriter(new StringWriter(m_sb));
                m_wr.WriteStartElement("discovered");

                // VLAN data and discovery times are adjusted in the returned XML before any merge
                // runs.
                CustomActions.preProcessDiscoveryXmlForVLANs(ctx, AgentialId, node);
                CustomActions.setDiscoveryTimeForInstancesInMergeXml(node.SelectSingleNode("discovered"), DateTime.UtcNow);

                Merge dis = new Merge(ctx);
                // This first merge runs before any handler is attached, so nothing it does reaches
                // the discovered section of the report.
                dis.execute(node.SelectSingleNode("discovered"));

                // The handlers are attached before the next two execute calls, so only those calls
                // produce member and instance entries in m_wr.
                dis.OnStartProcessMemberNode += new Merge.StartProcessMemberNodeHandler(merge_onStartProcessMemberNodeHandler);
                dis.OnFinishProcessMemberNode += new Merge.FinishProcessMemberNodeHandler(merge_onFinishProcessMemberNodeHandler);
                dis.OnStartMergeInstances += new Merge.StartMergeInstancesHandler(merge_onStartMergeInstances);
                dis.OnFinishMergeInstances += new Merge.FinishMergeInstancesHandler(merge_onFinishMergeInstances);
                dis.PreProcessNewInstanceNode += new Merge.PreProcessNewInstanceNodeHandler(CustomActions.setIsNewForNewDiscoveredInstance);
                dis.OnStartProcessNewInstance += new Merge.ProcessNewInstanceHandler(merge_onStartProcessNewInstance);
                dis.OnFinishProcessNewInstance += new Merge.ProcessNewInstanceHandler(merge_onFinishProcessNewInstance);

                // Merges the discovered nodes under the site given by AgentialId, then calls
                // execute once more with that site instance.
                dis.execute(node.SelectSingleNode("discovered"), AgentialId);
                dis.execute(ctx.Cfg.getInstance(ctx, AgentialId));

                // Closes the discovered element and the writer so that m_sb holds a complete
                // fragment for _createReport.
                m_wr.WriteEndElement();
                m_wr.Close();
                Log.writeOk(mSec, LogLevel.Short, "Process task {0} results", this);
            }
            catch (Exception ex)
            {
                // Calls SetAbort and records a critical event. It keeps the exception so that the
                // report lists it and embeds the raw agent response instead of m_sb. The status
                // becomes failed whatever the agent reported.
                ServicedComponentEx.SetAbort();
                ctx.BTasks.addEvent(ctx.Action, EventType.criticalError,
                    "Error while processing results - '" + ex.Message + "'", ex.ToString());
                coreException = ex;
                resStatus = ActionStatus.failed;
            }

            // Report creation runs even after a failed merge. Its own errors are only logged as
            // events, so they never change the returned status.
            try
            {
                _createReport(ctx, node, coreException, resStatus);
            }
            catch (Exception ex2)
            {
                ctx.BTasks.addEvent(ctx.Action, EventType.criticalError,
                    "Error while creating detailed report - '" + ex2.Message + "'", ex2.ToString());
            }

            return resStatus;
        }

        #endregion   //IProcessTaskResult

        /// <summary>
        /// Searches the site's VLANs member for an instance whose Id matches vlanId ignoring case;
        /// for example "vlan10" matches "VLAN10". When none matches, it adds a new VLAN instance
        /// with that Id and returns it.
        /// </summary>
        public static Instance findOrCreateVlan(IContext ctx, Instance site, string vlanId)
        {
            ModelMember mbr = site.Class.AllMembers["VLANs"];
            foreach (Instance inst in ctx.Cfg.getMemberInstances(ctx, site, mbr))
            {
                Attributes attrs = ctx.Cfg.getAttributes(ctx, inst);
                if (String.Compare(vlanId, attrs.getValue("Id"), true) == 0)
                {
                    return inst;
                }
            }

            // The creation is logged as an info event only when the context has an action.
            if (ctx.Action != null)
            {
                LogEvent log = new LogEvent(ctx.Action, EventType.info, "Create VLAN", "Id=" + vlanId, DateTime.Now);
                ctx.BTasks.addEvent(ctx.Action, log);
            }
            Attributes new_vlan = new Attributes(ctx.Model.ModelClasses["VLAN"]);
            new_vlan.setValue("Id", vlanId);
            return ctx.Cfg.addMemberInstance(ctx, site, mbr, new_vlan.Class, new_vlan);
        }

        /// <summary>
        /// Appends agent event nodes to the report's log element, creating the log under the root
        /// when absent, and updates the progress and hostsProcessed attributes on that log.
        /// </summary>
        public void addLogEventsToReport(XmlDocument doc, XmlNodeList eventNodes, int new_progress, int hostsProcessed)
        {
            // //log finds a log element at any depth, not only directly under the root.
            XmlNode logNode = doc.DocumentElement.SelectSingleNode("//log");
            if (logNode == null)
                logNode = doc.DocumentElement.AppendChild(doc.CreateElement("log"));
            foreach (XmlNode node in eventNodes)
            {
                EventType type = (EventType)Convert.ToInt32(node.SelectSingleNode("attribute[@name='type']").InnerText);
                string message = node.SelectSingleNode("attribute[@name='message']").InnerText;
                string description = node.SelectSingleNode("attribute[@name='description']").InnerText;
                // Event times are parsed with the invariant culture and converted to local time;
                // filetime then holds the same moment as a Windows file time number.
                DateTime time = Convert.ToDateTime(node.SelectSingleNode("attribute[@name='time']").InnerText, CultureInfo.InvariantCulture).ToLocalTime();
                
                XmlElement evNode = logNode.AppendChild(doc.CreateElement("event")) as XmlElement;
                evNode.SetAttribute("filetime", time.ToFileTime().ToString());
                // The event type is written in numeric form, the same form the event elements from
                // _writeLog use.
                evNode.SetAttribute("type", type.GetHashCode().ToString());
                evNode.SetAttribute("time", time.ToString());
                evNode.SetAttribute("name", message);
                evNode.AppendChild(doc.CreateElement("description")).InnerText = description;
            }

            // A log without a progress attribute starts at 0.
            int progress = 0;
            if (logNode.Attributes["progress"] != null)
                progress = XmlConvert.ToInt32(logNode.Attributes["progress"].Value);

            // Progress only grows: a stored 40 with new_progress 30 stays 40, while new_progress
            // 55 sets it to 55.
            if (progress < new_progress)
                (logNode as XmlElement).SetAttribute("progress", new_progress.ToString());

            // A negative hostsProcessed leaves the stored count unchanged, while 0 or more
            // overwrites it.
            if (hostsProcessed >= 0)
                (logNode as XmlElement).SetAttribute("hostsProcessed", hostsProcessed.ToString());
            
        }

        #region Working with discovery report
        //==============================================

        private void _createReport(IContext ctx, XmlNode node, Exception coreException, ActionStatus resStatus)
        {
            // Rebuilds the action's report from the stored one in this order: log, parameters with
            // encrypted items reduced to counts, the discovered fragment or the raw agent
            // response, and a final summary. It then stores the result and also writes it to
            // last_discovery_report.xml in the logs folder.
            int mSec = Log.writeStartEx(LogLevel.Short, "Create XML for custom report");

            XmlNode logNode = node.SelectSingleNode("discovered/log");
            // The agent's log events are passed to DataReceiver.processLogNode before the report
            // is rebuilt.
            DataReceiver.processLogNode(ctx.BTasks, ctx.Action, logNode);

            // Starts from the report stored by constructBody or by earlier updates, so its log and
            // parameters carry over.
            string reportBuilded = ctx.BTasks.getReportForAction(ctx.Action);
            XmlDocument report = new XmlDocument();
            report.LoadXml(reportBuilded);

            StringBuilder sb = new StringBuilder();
            XmlWriter wr = new XmlTextWriter(new StringWriter(sb));

            wr.WriteStartElement("report-data");
            wr.WriteAttributeString("report-type", "discovery");

            // Events already in the stored log come first, then the agent's events, then the
            // processing exception if there was one.
            _writeLog(ctx, wr, logNode, report.DocumentElement.SelectSingleNode("log"), coreException);
            XmlNode parameters = report.DocumentElement.SelectSingleNode("parameters");
            foreach (XmlElement xel in parameters.SelectNodes("param"))
            {
                // Encrypted params keep their name but lose every item. For example, two community
                // strings leave encrypted-count="2" and no values in the report.
                if (xel.GetAttribute("encrypted") == "true")
                {
                    XmlNodeList nodeItems = xel.SelectNodes("item");
                    xel.SetAttribute("encrypted-count", nodeItems.Count.ToString());
                    foreach (XmlElement elm in nodeItems)
                    {
                        elm.ParentNode.RemoveChild(elm);
                    }
                }
            }
            wr.WriteRaw(parameters.OuterXml);
            
            // The discovered fragment is used only after a merge that threw nothing. After an
            // exception m_wr was never closed, so the whole agent node is embedded under
            // agent-response instead.
            if (coreException == null)
            {
                wr.WriteRaw(m_sb.ToString());
            }
            else
            {
                wr.WriteStartElement("agent-response");
                    wr.WriteRaw(node.OuterXml);
                wr.WriteEndElement();
            }

            // DateTime.Now and the final status make the summary include both finish-time and
            // status.
            _writeSummary(ctx, wr, DateTime.Now, resStatus);

            wr.WriteEndElement();
            wr.Close();

            ctx.BTasks.setReportForAction(ctx.Action, "discovery", sb.ToString());
            // The file is overwritten on each run, so it holds only the latest report.
            using (StreamWriter f = File.CreateText(TraceEx.LogsPath + "last_discovery_report.xml"))
            {
                f.Write(sb.ToString());
                f.Close();
                Log.writeOk(mSec, LogLevel.Short, "Create XML for custom report");
            }
        }

        private void _writeSummary(IContext ctx, XmlWriter wr, DateTime dtFinish, ActionStatus status)
        {
            // Writes the summary for the site given by AgentialId and the context action.
            // finish-time is left out for DateTime.MinValue, and status is left out while the
            // action is executing.
            wr.WriteStartElement("summary");
            Instance site = ctx.Cfg.getInstance(ctx, AgentialId);
            Attributes attrs = ctx.Cfg.getAttributes(ctx, site);
            wr.WriteAttributeString("site", attrs.DisplayAs);
            wr.WriteAttributeString("start-time", ctx.Action.StartTime.ToString());
            if (dtFinish != DateTime.MinValue)
                wr.WriteAttributeString("finish-time", dtFinish.ToString());
            wr.WriteAttributeString("task-name", ctx.Action.Name);
            if (status != ActionStatus.executing)
                wr.WriteAttributeString("status", Types.enum2string(status));
            wr.WriteEndElement();
        }

        private void _writeLog(IContext ctx, XmlWriter wr, XmlNode logNode, XmlNode feedbackLogNode, Exception coreException)
        {
            // The log element merges three sources in order: the stored log (its hostsProcessed
            // and events copied raw), the agent's event nodes converted to event elements, and one
            // critical event for coreException.
            wr.WriteStartElement("log");
            if (feedbackLogNode != null)
            {
                if (feedbackLogNode.Attributes["hostsProcessed"] != null)
                    wr.WriteAttributeString("hostsProcessed", feedbackLogNode.Attributes["hostsProcessed"].Value);
                wr.WriteRaw(feedbackLogNode.InnerXml);
            }
            if (logNode != null)
            {
                foreach (XmlNode evNode in logNode.SelectNodes("event"))
                {
                    // Each agent event is expected to carry attribute children named type,
                    // message, description and time, read the same way as in addLogEventsToReport.
                    EventType type = (EventType)Convert.ToInt32(evNode.SelectSingleNode("attribute[@name='type']").InnerText);
                    string message = evNode.SelectSingleNode("attribute[@name='message']").InnerText;
                    string description = evNode.SelectSingleNode("attribute[@name='description']").InnerText;
                    DateTime time = Convert.ToDateTime(evNode.SelectSingleNode("attribute[@name='time']").InnerText, CultureInfo.InvariantCulture).ToLocalTime();

                    wr.WriteStartElement("event");
                    wr.WriteAttributeString("filetime", time.ToFileTime().ToString());
                    wr.WriteAttributeString("type", type.GetHashCode().ToString());
                    wr.WriteAttributeString("time", time.ToString());
                    wr.WriteAttributeString("name", message);
                    wr.WriteStartElement("description");
                    wr.WriteString(description);
                    wr.WriteEndElement();
                    wr.WriteEndElement();
                }
            }
            // The exception event uses the same name text as the critical event added in
            // processResult.
            if (coreException != null)
            {
                wr.WriteStartElement("event");
                wr.WriteAttributeString("filetime", DateTime.Now.ToFileTime().ToString());
                wr.WriteAttributeString("type", EventType.criticalError.GetHashCode().ToString());
                wr.WriteAttributeString("time", DateTime.Now.ToString());
                wr.WriteAttributeString("name", "Error while processing results - '" + coreException.Message + "'");
                wr.WriteStartElement("description");
                wr.WriteString(coreException.ToString());
                wr.WriteEndElement();
                wr.WriteEndElement();
            }
            wr.WriteEndElement();
        }
        //==============================================
        #endregion  // Working  with discovery report

        #region MergeEvents
        //========================================================================

        private void merge_onStartProcessMemberNodeHandler(XmlNode memberNode)
        {
            // Each member node opens a member element that stays open until
            // merge_onFinishProcessMemberNodeHandler closes it, so instance entries nest inside
            // it.
            string name = ((XmlNode)memberNode.Attributes["name"]).Value;
            Log.write(LogLevel.Detailed, "Process member {0}", name);

            m_wr.WriteStartElement("member");
            m_wr.WriteAttributeString("name", name);
        }

        private void merge_onFinishProcessMemberNodeHandler()
        {
            m_wr.WriteEndElement();
        }

        /// <summary>
        /// Writes an instance element for a discovered node merged into an existing instance. For
        /// each editable member of the result class, it lists the discovered elements and the
        /// values held before; merge_onFinishMergeInstances closes the element.
        /// </summary>
        private void merge_onStartMergeInstances(XmlNode instNode, Instance inst, Belronor.WiFiOwl.Config.Attributes attrs, ModelClass resultClass)
        {
            Log.write(LogLevel.Detailed, "Merge with inst {0}", inst);
            m_wr.WriteStartElement("instance");
            m_wr.WriteAttributeString("id", inst.Id.ToString());
            // class is the class named in the discovered node, old-class is the existing
            // instance's class, and result-class is the class after the merge.
            m_wr.WriteAttributeString("class", ((XmlNode)instNode.Attributes["class"]).Value);
            m_wr.WriteAttributeString("old-class", inst.Class.Name);
            m_wr.WriteAttributeString("result-class", resultClass.Name);
            //---
            foreach (ModelMember mbr in resultClass.AllMembers)
            {
                if (mbr.notEditable)
                    continue;
                XmlNodeList nodes = instNode.SelectNodes(String.Format("attribute[@name='{0}']/element", mbr.Name));

                Attribute oldAttr = attrs[mbr];
                // An old value counts only when an array member has at least one value or a
                // single-valued member has a non-empty value.
                bool isOldMbr = oldAttr != null &&
                    (oldAttr.Member.IsArray ? oldAttr.Values != null && oldAttr.Values.Count > 0 : !Str.isEmpty(oldAttr.Value));

                // Members that are empty both before and after the merge are left out of the
                // report.
                if (nodes.Count > 0 || isOldMbr)
                {
                    m_wr.WriteStartElement("attribute");
                    m_wr.WriteAttributeString("name", mbr.Name);
                    // For protected members no value is written. The element records how many
                    // elements were discovered, whether an old value existed (1 or 0, even for
                    // arrays with several values) and the result of comparing old and new.
                    if (mbr.IsStorageProtected)
                    {
                        m_wr.WriteAttributeString("encrypted", "true");
                        m_wr.WriteAttributeString("encrypted-count", nodes.Count.ToString());
                        m_wr.WriteAttributeString("old-encrypted-count", isOldMbr ? "1" : "0");
                        m_wr.WriteAttributeString("new", Convert.ToString(_compareEncryptedElements(oldAttr, nodes)).ToLower());
                    }
                    else
                    {
                        #region Add xmlElements
                        // A single-valued member writes only the first discovered element, even if
                        // several arrived.
                        if (nodes.Count > 0)
                        {
                            if (mbr.IsArray)
                            {
                                foreach(XmlNode node in nodes)
                                    m_wr.WriteRaw(node.OuterXml);
                            }
                            else
                                m_wr.WriteRaw(nodes[0].OuterXml);
                        }
                        #endregion
                        #region Add oldValues
                        // Old values are written as old-element text, with empty entries skipped,
                        // so they can be read next to the new elements.
                        if (isOldMbr)
                        {
                            if (mbr.IsArray)
                            {
                                foreach (string oldValue in oldAttr.Values)
                                {
                                    if (!Str.isEmpty(oldValue))
                                    {
                                        m_wr.WriteStartElement("old-element");
                                        string value2Write = oldValue;
                                        if (mbr.IsStorageProtected)
                                            value2Write = SimpleCipher.Instance.encrypt(value2Write);
                                        m_wr.WriteString(value2Write);
                                        m_wr.WriteEndElement();                                        
                                    }
                                }
                            }
                            else
                            {
                                if (!Str.isEmpty(oldAttr.Value))
                                {
                                    m_wr.WriteStartElement("old-element");
                                    string value2Write = oldAttr.Value;
                                    if (mbr.IsStorageProtected)
                                        value2Write = SimpleCipher.Instance.encrypt(value2Write);
                                    m_wr.WriteString(value2Write);
                                    m_wr.WriteEndElement();                                        
                                }
                            }
                        }
                        #endregion
                    }
                    m_wr.WriteEndElement();
                }
            }
            //---
        }

        private void merge_onFinishMergeInstances()
        {
            m_wr.WriteEndElement();
        }

        private void merge_onStartProcessNewInstance(XmlNode instNode, Instance inst)
        {
            // Writes an instance element marked new='true' for an instance created by the merge,
            // listing each editable member that has discovered elements. Protected members show
            // only encrypted='true' and no values. merge_onFinishProcessNewInstance closes the
            // element.
            m_wr.WriteStartElement("instance");
            m_wr.WriteAttributeString("class", inst.Class.Name);
            m_wr.WriteAttributeString("id", inst.Id.ToString());
            m_wr.WriteAttributeString("new", "true");
            //---
            foreach (ModelMember mbr in inst.Class.AllMembers)
            {
                if (mbr.notEditable)
                    continue;
                XmlNodeList nodes = instNode.SelectNodes(String.Format("attribute[@name='{0}']/element", mbr.Name));
                if (nodes.Count > 0)
                {
                    m_wr.WriteStartElement("attribute");
                    m_wr.WriteAttributeString("name", mbr.Name);
                    if (mbr.IsStorageProtected)
                        m_wr.WriteAttributeString("encrypted", "true");
                    else
                        foreach (XmlNode node in nodes)
                            m_wr.WriteRaw(node.OuterXml);
                    m_wr.WriteEndElement();
                }
            }
            Log.write(LogLevel.Detailed, "New instance {0}", inst);
        }

        private void merge_onFinishProcessNewInstance(XmlNode instNode, Instance inst)
        {
            m_wr.WriteEndElement();
        }

        /// <summary>
        /// Builds two lists for one protected member: the old values encrypted with SimpleCipher,
        /// and the non-empty discovered element texts. It returns Algorithm.compareSets on them,
        /// and the result is written as the member's new attribute.
        /// </summary>
        private bool _compareEncryptedElements(Attribute attr, XmlNodeList nodes)
        {
            bool isOldMbr = attr != null && 
                (attr.Member.IsArray ? attr.Values != null && attr.Values.Count > 0 : !Str.isEmpty(attr.Value));
            
            ArrayList oldAttr = new ArrayList();
            if (isOldMbr)
            {
                // Array members contribute every non-empty value, and single-valued members
                // contribute at most one.
                if (attr.Member.IsArray)
                    foreach (string value in attr.Values)
                    {
                        if (!Str.isEmpty(value))
                            oldAttr.Add(SimpleCipher.Instance.encrypt(value));
                    }
                else if (!Str.isEmpty(attr.Value))
                    oldAttr.Add(SimpleCipher.Instance.encrypt(attr.Value));
            }
            ArrayList newAttr = new ArrayList();
            // Reached only when nodes exist; the caller passes a null attr only with no old value,
            // and then every discovered element is taken.
            if (nodes.Count > 0)
            {
                // A known single-valued member takes only the first element, as
                // merge_onStartMergeInstances does when writing singles.
                if (attr == null || attr.Member.IsArray)
                    foreach (XmlNode node in nodes)
                    {
                        // Only non-empty element texts count; empty values are skipped.
                        if (!Str.isEmpty(node.InnerText))
                            newAttr.Add(node.InnerText);
                    }
                else
                    if (!Str.isEmpty(nodes[0].InnerText))
                        newAttr.Add(nodes[0].InnerText);
            }
            return Algorithm.compareSets(oldAttr, newAttr);
        }

        //========================================================================
        #endregion

        public void changeReport(IContext ctx)
        { 
            // Rewrites the stored report as canceled. When no report was stored,
            // constructCancelBody builds one from CustomBody instead.
            string reportBuilded = ctx.BTasks.getReportForAction(ctx.Action);
            if (reportBuilded == null || reportBuilded == string.Empty)
            {
                constructCancelBody(ctx);
                return;
            }
            
            XmlDocument report = new XmlDocument();
            report.LoadXml(reportBuilded);

            StringBuilder sb = new StringBuilder();
            XmlWriter wr = new XmlTextWriter(new StringWriter(sb));


            wr.WriteStartElement("report-data");
            wr.WriteAttributeString("report-type", "discovery");


            XmlNode logNode = report.DocumentElement.SelectSingleNode("log");
            // Without a stored log, a fresh log with hostsProcessed 0 and one cancel event is
            // written; otherwise the stored log is kept and a cancel event is appended.
            if (logNode == null)
            {
                _createCancelLog(wr, "Task has been canceled");    
            }
            else
            {
                _writeChngLog(wr, logNode, "Task has been canceled", 
                    "Task was detected by GarbageCollector as having been inactive for more than timeout");
            }

            XmlNode parameters = report.DocumentElement.SelectSingleNode("parameters");
            // Encrypted params are reduced to encrypted-count here, the same way _createReport
            // does it.
            foreach (XmlElement xel in parameters.SelectNodes("param"))
            {
                if (xel.GetAttribute("encrypted") == "true")
                {
                    XmlNodeList nodeItems = xel.SelectNodes("item");
                    xel.SetAttribute("encrypted-count", nodeItems.Count.ToString());
                    foreach (XmlElement elm in nodeItems)
                    {
                        elm.ParentNode.RemoveChild(elm);
                    }
                }
            }
            wr.WriteRaw(parameters.OuterXml);
            
            // Passing isStatusChanged as true forces the canceled status into the summary,
            // whatever status the action holds.
            _writeChngSummary(ctx, ctx.Action, wr, DateTime.Now, true, ActionStatus.canceled);

            wr.WriteEndElement();

            wr.Close();
            ctx.BTasks.setReportForAction(ctx.Action, "discovery", sb.ToString());

        }

        /// <summary>
        /// Used when no report exists yet. It rebuilds only the CustomBody parameters, without the
        /// site's credential lists, and stores a canceled report whose log says the task was not
        /// sent.
        /// </summary>
        private void constructCancelBody(IContext ctx)
        {
            XmlDocument report = new XmlDocument();
            report.LoadXml("<task command='discovery'/>");
            XmlElement parameters = report.CreateElement("parameters");
            report.DocumentElement.AppendChild(parameters);
                
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(CustomBody);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("//param"))
            {
                parameters.AppendChild(report.ImportNode(node, true));
            }

            StringBuilder sb = new StringBuilder();
            XmlWriter wr = new XmlTextWriter(new StringWriter(sb));


            wr.WriteStartElement("report-data");
            wr.WriteAttributeString("report-type", "discovery");

            // The log comes before the parameters, the same order the other report builders use.
            _createCancelLog(wr, "Task has not been sent");    
            wr.WriteRaw(parameters.OuterXml);
            _writeChngSummary(ctx, ctx.Action, wr, DateTime.Now, true, ActionStatus.canceled);
            wr.WriteEndElement();

            wr.Close();
            ctx.BTasks.setReportForAction(ctx.Action, "discovery", sb.ToString());
        }

        /// <summary>
        /// Writes a log with hostsProcessed 0 and one error event titled name; the description text
        /// stays the same whatever name is passed.
        /// </summary>
        private void _createCancelLog(XmlWriter wr, string name)
        {
            wr.WriteStartElement("log");
            wr.WriteAttributeString("hostsProcessed", "0");

            wr.WriteStartElement("event");
            EventType type = EventType.error;
            wr.WriteAttributeString("filetime", DateTime.Now.ToFileTime().ToString());
            wr.WriteAttributeString("type", type.GetHashCode().ToString());
            wr.WriteAttributeString("time", DateTime.Now.ToString());
            wr.WriteAttributeString("name", name);
            wr.WriteStartElement("description");
            wr.WriteString("Task was detected by GarbageCollector as having been inactive for more than timeout");
            wr.WriteEndElement();
            wr.WriteEndElement();

            wr.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds the stored report for action with one extra error event, copying the parameters
        /// and any discovered section unchanged. The summary status becomes successfulWithInfo only
        /// when isStatusChanged is true; otherwise the action's current status is kept.
        /// </summary>
        public static void changeSentReport(IContext ctx, LogAction action, string errMessage, string errDesc, bool isStatusChanged)
        {
            string reportBuilded = ctx.BTasks.getReportForAction(action);

            XmlDocument report = new XmlDocument();
            // reportBuilded must already hold report XML, since unlike changeReport this method
            // has no path for an empty report.
            report.LoadXml(reportBuilded);

            StringBuilder sb = new StringBuilder();
            XmlWriter wr = new XmlTextWriter(new StringWriter(sb));

            wr.WriteStartElement("report-data");
            wr.WriteAttributeString("report-type", "discovery");

            XmlNode logNode = report.DocumentElement.SelectSingleNode("log");
            _writeChngLog(wr, logNode, errMessage, errDesc);

            XmlNode parameters = report.DocumentElement.SelectSingleNode("parameters");
            // Parameters are copied as stored, without reducing encrypted items to counts.
            wr.WriteRaw(parameters.OuterXml);

            XmlNode discovered = report.DocumentElement.SelectSingleNode("discovered");
            if (discovered != null)
            {
                wr.WriteRaw(discovered.OuterXml);
            }
 
            _writeChngSummary(ctx, action, wr, DateTime.Now, isStatusChanged, ActionStatus.successfulWithInfo);

            wr.WriteEndElement();

            wr.Close();
            ctx.BTasks.setReportForAction(action, "discovery", sb.ToString());

        }

        /// <summary>
        /// Copies the stored log's hostsProcessed and events, then appends one error event with
        /// errMessage and errDesc. A null logNode yields a log that holds only that event.
        /// </summary>
        private static void _writeChngLog(XmlWriter wr, XmlNode logNode, string errMessage, string errDesc)
        {
            wr.WriteStartElement("log");
            if (logNode != null)
            {
                if (logNode.Attributes["hostsProcessed"] != null)
                    wr.WriteAttributeString("hostsProcessed", logNode.Attributes["hostsProcessed"].Value);
                wr.WriteRaw(logNode.InnerXml);
            }

            wr.WriteStartElement("event");
            EventType type = EventType.error;
            wr.WriteAttributeString("filetime", DateTime.Now.ToFileTime().ToString());
            wr.WriteAttributeString("type", type.GetHashCode().ToString());
            wr.WriteAttributeString("time", DateTime.Now.ToString());
            wr.WriteAttributeString("name", errMessage);
            wr.WriteStartElement("description");
            wr.WriteString(errDesc);
            wr.WriteEndElement();
            wr.WriteEndElement();

            wr.WriteEndElement();
        }

        private static void _writeChngSummary(IContext ctx, LogAction action, XmlWriter wr, DateTime dtFinish, bool isStatusChanged, ActionStatus status)
        {
            wr.WriteStartElement("summary");
            // This static method has no AgentialId, so the site shown is the first instance of the
            // Site class. At least one Site instance must exist, because sites[0] is read.
            Instance[] sites = ctx.Cfg.getClassInstances(ctx, ctx.Model.ModelClasses["Site"], false);
            Attributes attrs = ctx.Cfg.getAttributes(ctx, sites[0]);
            wr.WriteAttributeString("site", attrs.DisplayAs);
            wr.WriteAttributeString("start-time", action.StartTime.ToString());
            if (dtFinish != DateTime.MinValue)
                wr.WriteAttributeString("finish-time", dtFinish.ToString());
            wr.WriteAttributeString("task-name", action.Name);
            // For example, isStatusChanged false writes the action's own status, such as
            // successful, and ignores the status argument.
            string value = Types.enum2string(isStatusChanged ? status : action.Status);
            wr.WriteAttributeString("status", value);
            wr.WriteEndElement();
        }

    }
}
