/*
 * Reconciles discovered instance XML with the stored configuration by matching instances on their
 * unique attributes, so that a duplicate is merged rather than stored twice. There are three entry
 * points that share one matching rule: merge an XML tree into the configuration below a root
 * instance, deduplicate the configuration against itself, or deduplicate an XML tree in place
 * through the XmlSource adapter. Two instances match when compareUniques reports Equal, or when it
 * reports JustHave and either a pair of descendants matches or an access point's MacAddress equals
 * a network interface's MAC. A match can narrow the surviving instance to a derived class, copies
 * attributes onto it and recurses into child members. Unmatched XML is imported and unmatched
 * children are moved. Subscribers to the events see member processing, each merge and each import
 * as nested start and finish calls.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using ModelUtils = Belronor.WiFiOwl.Utils.Model;
using Attribute = Belronor.WiFiOwl.Config.Attribute;

namespace Belronor.WiFiOwl.DataReceiver
{
    /// <summary>
    /// Keeps no state between calls other than the context, the event subscriptions and the
    /// CompareByDescendants switch, so each execute call walks its tree from scratch.
    /// </summary>
    class Merge
    {
		/// <summary>
		/// Gives access to the configuration store, the model, the database and the task event log;
		/// the Ctx property returns this same object, and the two are used interchangeably.
		/// </summary>
		private readonly IContext m_ctx;
        /// <summary>
        /// Raised before a matched configuration instance is updated from XML, with the instance as
        /// it was before any class change, its attributes before the update, and the class it ends
        /// up with.
        /// </summary>
        public delegate void StartMergeInstancesHandler(XmlNode instNode, Instance mergeWith, 
            Attributes oldAttrs, ModelClass resultClass);
        public delegate void FinishMergeInstancesHandler();
        /// <summary>
        /// Member handlers bracket the handling of one XML member element. They are raised both by
        /// the merge path and, through CfgImportCallback, while a new subtree is imported.
        /// </summary>
        public delegate void StartProcessMemberNodeHandler(XmlNode memberNode);
        public delegate void FinishProcessMemberNodeHandler();
        public delegate void PreProcessNewInstanceNodeHandler(XmlNode newInstNode);
        public delegate void ProcessNewInstanceHandler(XmlNode newInstNode, Instance newInst);
        /// <summary>
        /// Every event starts out null, and each raise checks for null first, so having no
        /// subscribers is allowed.
        /// </summary>
        public event StartMergeInstancesHandler OnStartMergeInstances = null;
        public event FinishMergeInstancesHandler OnFinishMergeInstances = null;
        public event StartProcessMemberNodeHandler OnStartProcessMemberNode = null;
        public event FinishProcessMemberNodeHandler OnFinishProcessMemberNode = null;
        /// <summary>
        /// The pre-process and new-instance events come only from Cfg.import through
        /// CfgImportCallback. They fire only for XML instances that matched nothing and were
        /// imported.
        /// </summary>
        public event PreProcessNewInstanceNodeHandler PreProcessNewInstanceNode = null;
        public event ProcessNewInstanceHandler OnStartProcessNewInstance = null;
        public event ProcessNewInstanceHandler OnFinishProcessNewInstance = null;
        /// <summary>
        /// When false, a JustHave comparison never counts as a match; only an Equal comparison of
        /// unique attributes merges two instances.
        /// </summary>
        public bool CompareByDescendants = true;
        public Merge(IContext ctx)
        {
            m_ctx = ctx;
        }
        /// <summary>
        /// Resolves the root from its configuration id and then merges exactly as the Instance
        /// overload does.
        /// </summary>
        public void execute(XmlNode node, int rootId)
        {
            execute(node, Ctx.Cfg.getInstance(m_ctx, rootId));
        }
        /// <summary>
        /// Expects the node to hold member elements, each with a name attribute that names a member
        /// of the root's class, and each holding instance elements.
        /// </summary>
        public void execute(XmlNode node, Instance root)
        {
            Log.writeStart(LogLevel.Debug, "Merging XML and CFG from inst {0}", root);
            XmlNodeList members = node.SelectNodes("member");
            foreach (XmlNode memberNode in members)
            {
                _onStartProcessMemberNode(memberNode);
                string memberName = memberNode.Attributes["name"].Value;
                // The AllMembers indexer is given the raw name, so a member name in the XML that
                // is unknown to the root's class is not skipped here.
                ModelMember member = root.Class.AllMembers[memberName];
                // These are the children the configuration already stores for this member, and
                // they are the candidates that each discovered instance is matched against.
                Instance[] insts = m_ctx.Cfg.selectInstancesWithAttributes(m_ctx, root, member, null);
                _processInstances(memberNode.SelectNodes("instance"), insts, member, root);
                _onFinishProcessMemberNode();
            }
            Log.writeOk(LogLevel.Debug, "Merging XML and CFG from inst {0}", root);
        }
        /// <summary>
        /// Deduplicates the configuration below root. For each member that is shown and editable,
        /// it merges children with matching uniques and then recurses into the children that
        /// remain.
        /// </summary>
        public void execute(Instance root)
        {
            Log.writeStart(LogLevel.Debug, "Merging CFG on self from inst {0}", root);
            foreach (ModelMember member in root.Class.AllMembers)
            {
                if (ModelUtils.isShownCfgMember(member) && !member.notEditable)
                {
                    var insts = m_ctx.Cfg.selectInstancesWithAttributes(m_ctx, root, member, null);
                    // This calls the Instance[] overload, which calls back into this method for
                    // every surviving child, so the whole subtree is deduplicated depth first.
                    _processInstances(insts);
                }
            }
            Log.writeOk(LogLevel.Debug, "Merging CFG on self from inst {0}", root);
        }
        /// <summary>
        /// Deduplicates the discovery XML in place, starting with the member elements of rootNode;
        /// no configuration instance is read or changed on this path.
        /// </summary>
        public void execute(XmlNode rootNode)
        {
            Log.writeStart(LogLevel.Debug, "Merge xml instances in discovery xml");
            _processInstance(new XmlSource(Ctx), rootNode);
            Log.writeOk(LogLevel.Debug, "Merge xml instances in discovery xml");
        }
        /// <summary>
        /// Adapts XmlElement instance nodes to IInstancesSource, so that the generic merge methods
        /// can edit the XML tree the same way the Instance overloads edit the configuration.
        /// </summary>
        private class XmlSource : IInstancesSource
        {
            private readonly IModelContext m_ctx;
            public XmlSource(IModelContext ctx)
            {
                m_ctx = ctx;
            }
            #region IInstancesSource Members

            public ModelClass getClass(object o)
            {
                // A missing or empty class attribute is read as the model class named Site, so a
                // root node without a class is treated as a Site.
                string name = (o as XmlElement).GetAttribute("class");
                if (Str.isEmpty(name))
                    return m_ctx.Model.ModelClasses["Site"];
                else
                    return m_ctx.Model.ModelClasses[name];
            }

            /// <summary>
            /// Only the class attribute is rewritten; the attribute and member child elements are
            /// left as they are.
            /// </summary>
            public void changeInstanceClass(object inst, ModelClass cls)
            {
                (inst as XmlElement).SetAttribute("class", cls.Name);
            }

            public Attributes getAttributes(object o)
            {
                return new Attributes(m_ctx.Model, o as XmlNode);
            }

            /// <summary>
            /// Rewrites each given attribute as an attribute element with one element child per
            /// value. An attribute that is not in attrs keeps its existing XML.
            /// </summary>
            public void updateAttributes(object inst, Attributes attrs)
            {
                XmlElement dsAttrRoot = inst as XmlElement;
                foreach (Attribute attr in attrs.Values)
                {
                    // Finds the existing attribute element by name, or creates one, so that a
                    // second write of the same attribute replaces its values instead of adding a
                    // duplicate element.
                    XmlElement attrNode = dsAttrRoot.SelectSingleNode(string.Format("{0}[@{1}='{2}']", "attribute", "name", attr.Name)) as XmlElement;
                    if (attrNode == null)
                    {
                        attrNode = dsAttrRoot.OwnerDocument.CreateElement("attribute");
                        attrNode.SetAttribute("name", attr.Name);
                        dsAttrRoot.AppendChild(attrNode);
                    }
                    // Old element values are first copied into an array and then removed, so
                    // removal does not change the list being iterated. After this, the new values
                    // replace the old ones instead of being appended.
                    foreach (XmlNode node in _toXmlNodeArray(attrNode.SelectNodes("element")))
                        node.ParentNode.RemoveChild(node);

                    // An array member gets one element per value, in order; a scalar member gets a
                    // single element holding attr.Value.
                    if (attr.Member.IsArray)
                    {
                        foreach (string val in attr.Values)
                        {
                            XmlElement elemNode = attrNode.OwnerDocument.CreateElement("element");
                            // Protected members are written encrypted with SimpleCipher, so this
                            // XML never holds those values in plain text.
                            elemNode.InnerText = attr.Member.IsStorageProtected ? SimpleCipher.Instance.encrypt(val) : val;
                            attrNode.AppendChild(elemNode);
                        }
                    }
                    else
                    {
                        XmlElement elemNode = attrNode.OwnerDocument.CreateElement("element");
                        elemNode.InnerText = attr.Member.IsStorageProtected ? SimpleCipher.Instance.encrypt(attr.Value) : attr.Value;
                        attrNode.AppendChild(elemNode);
                    }
                }
            }

            /// <summary>
            /// Returns a snapshot array of the instance elements under the named member. An empty
            /// array is returned when the member element is absent.
            /// </summary>
            public Array getMemberInstances(object o, ModelMember member)
            {
                string selStr = string.Format("{0}[@{1}='{2}']/{3}", "member", "name", member.Name, "instance");
                // A writable array is needed because the callers replace entries with merge
                // results and set removed duplicates to null, which an XmlNodeList does not allow.
                return _toXmlNodeArray((o as XmlElement).SelectNodes(selStr));
            }

            /// <summary>
            /// Reparents newInst under owner's member element, creating that member element if the
            /// owner lacks it, so an unmatched child survives when its old parent is removed.
            /// </summary>
            public void moveInstance(IInstancesSource newInstSrc, object newInst, object owner, ModelMember member)
            {
                string selOwnerMem = string.Format("{0}[@{1}='{2}']", "member", "name", member.Name);
                XmlElement ownerXmlInst = owner as XmlElement;
                XmlElement newXmlInst = newInst as XmlElement;

                XmlElement ownerXmlMem = ownerXmlInst.SelectSingleNode(selOwnerMem) as XmlElement;
                if (ownerXmlMem == null)
                {
                    ownerXmlMem = ownerXmlInst.OwnerDocument.CreateElement("member");
                    ownerXmlMem.SetAttribute("name", member.Name);
                    ownerXmlInst.AppendChild(ownerXmlMem);
                }
                // The node is detached through the source it came from before being appended under
                // its new owner.
                newInstSrc.removeInstance(newXmlInst);
                ownerXmlMem.AppendChild(newXmlInst);
            }

            /// <summary>
            /// Removes the node and its whole subtree from its parent element.
            /// </summary>
            public void removeInstance(object inst)
            {
                (inst as XmlElement).ParentNode.RemoveChild(inst as XmlElement);
            }

            #endregion
            /// <summary>
            /// Copies the live node list into a fixed XmlNode array whose length and order match
            /// the list at the time of the call.
            /// </summary>
            private Array _toXmlNodeArray(XmlNodeList list)
            {
                XmlNode[] nodes = new XmlNode[list.Count];
                for (int i = 0; i < list.Count; i++)
                    nodes[i] = list[i];
                return nodes;
            }
        }
        /// <summary>
        /// Abstracts over where instances live. An instance is passed as an object, and only the
        /// implementation knows its real type; XmlSource is the implementation used here.
        /// </summary>
        private interface IInstancesSource
        {
            ModelClass getClass(object inst);
            void changeInstanceClass(object inst, ModelClass cls);
            Attributes getAttributes(object inst);
            void updateAttributes(object inst, Attributes attrs);
            void moveInstance(IInstancesSource newInstSrc, object newInst, object owner, ModelMember member);
            void removeInstance(object inst);
            Array getMemberInstances(object inst, ModelMember member);
        }
        /// <summary>
        /// Bridges the configuration importer's progress callbacks to Merge's events, so that
        /// subscribers see imported instances with the same hooks as merged ones.
        /// </summary>
        private class CfgImportCallback : IImportCallback
        {
            private readonly Merge m_merge;
            public CfgImportCallback(Merge merge)
            {
                m_merge = merge;
            }
            #region IImportCallback Members

            public void startProcessInstance(XmlNode node, Instance instance)
            {
                if (m_merge.OnStartProcessNewInstance != null)
                    m_merge.OnStartProcessNewInstance(node, instance);
            }

            public void finishProcessInstance(XmlNode instNode, Instance instance)
            {
                if (m_merge.OnFinishProcessNewInstance != null)
                    m_merge.OnFinishProcessNewInstance(instNode, instance);
            }

            public void preProcessInstanceNode(XmlNode node)
            {
                if (m_merge.PreProcessNewInstanceNode != null)
                    m_merge.PreProcessNewInstanceNode(node);
            }

            /// <summary>
            /// The ModelMember argument is dropped; subscribers receive only the member node, just
            /// as on the merge path.
            /// </summary>
            public void startProcessMember(XmlNode memberNode, ModelMember member)
            {
                if (m_merge.OnStartProcessMemberNode != null)
                    m_merge.OnStartProcessMemberNode(memberNode);
            }

            public void finishProcessMember(XmlNode memberNode, ModelMember member)
            {
                if (m_merge.OnFinishProcessMemberNode != null)
                    m_merge.OnFinishProcessMemberNode();
            }

            #endregion
        }
        /// <summary>
        /// Matches each discovered XML instance against the existing configuration children of one
        /// member. A discovered instance is merged into the first child that matches; otherwise it
        /// is imported as a new child of owner.
        /// </summary>
        private void _processInstances(XmlNodeList discovered, Instance[] instances, ModelMember member, Instance owner)
        {
            System.Collections.ArrayList insts = new System.Collections.ArrayList();
            // Copying into a list lets the merge result replace the matched entry, and later
            // discovered nodes are then compared against that replacement.
            insts.AddRange(instances);

            foreach (XmlNode dsInstNode in discovered)
            {
                bool compMatch = false;
                int mergeIndex = 0;
                // The scan stops at the first match, so when two configuration children both
                // match, the one with the lower index wins.
                for (int i = 0; i < insts.Count && !compMatch; i++)
                {
                    Instance inst = insts[i] as Instance;
                    Attributes attrs = inst.getAttributes(m_ctx);
                    var comp = attrs.compareUniques(dsInstNode);
                    compMatch = comp == UniquesComparisonResult.Equal ||
                        (UniquesComparisonResult.JustHave == comp && _compareByDescendants(inst, dsInstNode));
                    if (compMatch)
                        mergeIndex = i;
                }

                // The candidate list is never shortened, so several discovered nodes in one batch
                // can all merge into the same configuration instance.
                if (compMatch)
                    insts[mergeIndex] = _mergeInstances(insts[mergeIndex] as Instance, dsInstNode);
                else
                    _addNewInstance(dsInstNode, member, owner);
            }
        }
        /// <summary>
        /// Pairwise deduplication among siblings. Each surviving entry i absorbs every later entry
        /// j that matches it; for example, with [A, B, C] where B and C both match A, the result is
        /// [A', null, null] and only A' is recursed into.
        /// </summary>
        private void _processInstances(Instance[] insts)
        {
            // merge
            for (int i = 0; i < insts.Length; i++)
            {
                if (insts[i] != null)
                {
                    // iAttrs is read once per i and is not refreshed after a merge, so later j
                    // entries are compared against i's attributes as they were before any merge in
                    // this loop.
                    Attributes iAttrs = insts[i].getAttributes(m_ctx);
                    for (int j = i + 1; j < insts.Length; j++)
                    {
                        if (insts[j] != null)
                        {
                            Attributes jAttrs = insts[j].getAttributes(m_ctx);
                            var comp = iAttrs.compareUniques(jAttrs);
                            bool canMerge = comp == UniquesComparisonResult.Equal ||
                                (UniquesComparisonResult.JustHave == comp && _compareByDescendants(insts[i], insts[j]));
                            if (canMerge)
                            {
                                insts[i] = _mergeInstances(insts[i], insts[j]);
                                // The absorbed instance is removed only after _mergeInstances has
                                // returned, because that call moves its children and collection
                                // rows onto insts[i] first.
                                Ctx.Cfg.removeInstance(Ctx, insts[j].Id);
                                // Setting the entry to null keeps the absorbed instance out of
                                // later comparisons and out of the recursion below.
                                insts[j] = null;
                            }
                        }
                    }
                }
            }

            // Recursing only into survivors deduplicates each level after its parent level has
            // been merged, which includes the children that were moved in from absorbed
            // duplicates.
            foreach (Instance inst in insts)
            {
                if (inst != null)
                    execute(inst);
            }
        }
        /// <summary>
        /// Merges the children of an absorbed instance into the children of the surviving one: a
        /// new child that matches is merged into the first matching old child, and any other new
        /// child is moved under owner.
        /// </summary>
        private void _processInstances(Instance[] oldInsts, Instance[] newInsts, Instance owner, ModelMember member)
        {
            // merge
            for (int i = 0; i < newInsts.Length; i++)
            {
                int index = -1;
                Attributes newAttrs = newInsts[i].getAttributes(Ctx);
                // As soon as index is set the loop stops, so the lowest-indexed matching old child
                // is the merge target.
                for (int j = 0; j < oldInsts.Length && index == -1; j++)
                {
                    Attributes oldAttrs = oldInsts[j].getAttributes(Ctx);
                    var comp = oldAttrs.compareUniques(newAttrs);
                    bool canMerge = comp == UniquesComparisonResult.Equal ||
                        (UniquesComparisonResult.JustHave == comp && _compareByDescendants(oldInsts[j], newInsts[i]));
                    if (canMerge)
                        index = j;
                }

                if (index != -1)
                {
                    oldInsts[index] = _mergeInstances(oldInsts[index], newInsts[i]);
                }
                else
                {
                    // The unmatched child is reparented under owner's member in the configuration,
                    // so it is not lost when its former parent is removed.
                    Ctx.Cfg.moveInstance(Ctx, newInsts[i], owner, member);
                }
            }
        }
        /// <summary>
        /// Merges one discovered XML node into an existing configuration instance, and then
        /// recursively merges or imports the XML children of each non-primitive member. It returns
        /// the instance, which is reloaded when its class changed.
        /// </summary>
        private Instance _mergeInstances(Instance inst, XmlNode dsNode)
        {
            // The instance is kept as it was before any class change, so the start event can
            // report the instance that was originally matched.
            Instance orgInst = inst;
            string newClassName = (dsNode.Attributes["class"] as XmlAttribute).Value;
            // The node must carry a class attribute. The class is changed only when the XML class
            // has the current class among its bases, so an instance is only ever narrowed to a
            // derived class, never widened or moved across.
            if (inst.Class.Name != (dsNode.Attributes["class"] as XmlAttribute).Value)
            {
                ModelClass newClass = Ctx.Model.ModelClasses[newClassName];
                System.Collections.ArrayList arr = new System.Collections.ArrayList();
                ModelUtils.getAllBase(newClass, arr);
                if (arr.Contains(inst.Class))
                {
                    // change instance class
                    m_ctx.Cfg.changeInstanceClass(m_ctx, inst, newClass);
                    LogEvent evt = new LogEvent(m_ctx.Action, EventType.info, "Change instance class",
                        string.Format("From '{0}' to '{1}'. InstanceId={2}", inst.Class.Name, newClassName, inst.Id),
                        DateTime.Now);
                    m_ctx.BTasks.addEvent(m_ctx.Action, evt);
                    // After a class change the instance is read back from the configuration, so
                    // that Class and the attributes used below reflect the new class.
                    inst = Ctx.Cfg.getInstance(Ctx, inst.Id);
                }
            }
            Attributes attrs = inst.getAttributes(Ctx);
            // Attributes are read before the update, so handlers and the log line below see the
            // values as they were before the merge.
            _onStartMergeInstances(dsNode, orgInst, attrs, inst.Class);

            Attributes attrs2 = new Attributes(Ctx.Model, dsNode);
            // The update is skipped when the XML carries no attributes or when willBeUpdatedWith
            // reports that nothing would change; in that case no event is logged.
            if (!attrs2.IsEmpty && attrs.willBeUpdatedWith(attrs2))
            {
                bool changed;
                Ctx.Cfg.updateAttributes(Ctx, inst, attrs2, out changed);
                LogEvent evt = new LogEvent(Ctx.Action, EventType.info, "Merging results with instance",
                    string.Format("Instance - '{0}'", attrs.DisplayAs), DateTime.Now);
                Ctx.BTasks.addEvent(Ctx.Action, evt);
            }

            // The members of the possibly narrowed class are used, so members that only the
            // derived class has are merged as well.
            foreach (ModelMember member in inst.Class.AllMembers)
            {
                if (!member.IsPrimitive)
                {
                    string selStr = string.Format("{0}[@{1}='{2}']/{3}", "member",
                        "name", member.Name, "instance");
                    XmlNodeList dsInsts = dsNode.SelectNodes(selStr);

                    if (dsInsts.Count > 0)
                    {
                        // The member element passed is the parent of the first matched instance,
                        // which is the member element that has this name.
                        _onStartProcessMemberNode(dsInsts.Item(0).ParentNode);

                        Instance[] insts = Ctx.Cfg.selectInstancesWithAttributes(Ctx, inst, member, null);
                        // join
                        _processInstances(dsInsts, insts, member, inst);
                        _onFinishProcessMemberNode();
                    }
                }
            }

            // Raised after every child member has been processed, so start and finish events nest
            // around the merges of child instances.
            _onFinishMergeInstances();

            return inst;
        }
        /// <summary>
        /// Merges configuration instance inst1 into inst0 and returns inst0, reloaded if its class
        /// changed. The caller removes inst1 afterwards.
        /// </summary>
        private Instance _mergeInstances(Instance inst0, Instance inst1)
        {
            Attributes attrs0 = inst0.getAttributes(Ctx);
            Attributes attrs1 = inst1.getAttributes(Ctx);
            // inst0 is narrowed to inst1's class only when inst1's class derives from inst0's
            // class; inst0's attributes are then read again under the new class.
            if (inst0.Class.Name != inst1.Class.Name)
            {
                System.Collections.ArrayList arr = new System.Collections.ArrayList();
                ModelUtils.getAllBase(inst1.Class, arr);
                if (arr.Contains(inst0.Class))
                {
                    // change instance class
                    m_ctx.Cfg.changeInstanceClass(m_ctx, inst0, inst1.Class);
                    LogEvent evt = new LogEvent(m_ctx.Action, EventType.info, "Change instance class",
                        string.Format("From '{0}' to '{1}'. Instance - {2}", inst0.Class.Name, inst1.Class.Name, attrs0.DisplayAs),
                        DateTime.Now);
                    m_ctx.BTasks.addEvent(m_ctx.Action, evt);
                    inst0 = Ctx.Cfg.getInstance(Ctx, inst0.Id);
                    attrs0 = inst0.getAttributes(Ctx);
                }
            }
            // Here inst1's non-empty scalar values overwrite inst0's. Array attributes are not
            // copied by this loop and are handled as collection rows below.
            if (!attrs1.IsEmpty && attrs0.willBeUpdatedWith(attrs1))
            {
                foreach (Attribute attr in attrs1.Values)
                {
                    // Empty scalar values in inst1 are skipped, so they never blank out a value
                    // inst0 already has.
                    if (!attr.Member.IsArray && !Str.isEmpty(attr.Value))
                        attrs0.setValue(attr.Member, attr.Value);
                }
                bool changed;
                Ctx.Cfg.updateAttributes(Ctx, inst0, attrs0, out changed);
                LogEvent evt = new LogEvent(m_ctx.Action, EventType.info, "Merging cfg instances",
                    string.Format("'{0}' to '{1}'", attrs1.DisplayAs, attrs0.DisplayAs),
                    DateTime.Now);
                m_ctx.BTasks.addEvent(m_ctx.Action, evt);
            }
            // merge collection attributes            
            foreach (ModelMember member in inst0.Class.AllMembers)
            {
                // Collection attribute rows are re-pointed from inst1 to inst0 in the database
                // before inst1 is deleted by the caller. Any failure there is propagated, so the
                // caller does not delete inst1.
                if (ModelUtils.isCollAttribute(member))
                    _migrateCollAttributes(member, inst1, inst0);
            }

            // Members are taken from inst1's class, so children under members that inst0's class
            // lacks are also looked up under inst0.
            foreach (ModelMember member in inst1.Class.AllMembers)
            {
                if (!member.IsPrimitive)
                {
                    Instance[] ots = m_ctx.Cfg.selectInstancesWithAttributes(Ctx, inst0, member, null);
                    Instance[] nts = m_ctx.Cfg.selectInstancesWithAttributes(Ctx, inst1, member, null);
                    // The old list holds inst0's existing children; inst1's children are matched
                    // against it, and any that find no match are moved under inst0.
                    _processInstances(ots, nts, inst0, member);
                }
            }

            return inst0;
        }
        /// <summary>
        /// Imports an unmatched XML subtree. With no owner it goes in at top level; otherwise it is
        /// added as a child of inst under member. Either way the callback raises the import events.
        /// </summary>
        private void _addNewInstance(XmlNode dsNode, ModelMember member, Instance inst)
        {
            if (inst == null)
                Ctx.Cfg.import(Ctx, dsNode, new CfgImportCallback(this));
            else
                Ctx.Cfg.import(Ctx, dsNode, member, inst, new CfgImportCallback(this));
        }
        /// <summary>
        /// Decides a JustHave tie between a configuration instance and an XML node. It returns true
        /// when the uniques are Equal at this level, when any pair of descendants under the same
        /// member matches recursively, or when an access point's MAC equals a sibling interface's
        /// MAC.
        /// </summary>
        private bool _compareByDescendants(Instance inst, XmlNode dsNode)
        {
            if (!CompareByDescendants)
                return false;
            Attributes attrs = inst.getAttributes(m_ctx);
            // At the top call this test repeats a comparison that was JustHave, so it only decides
            // anything once the method is recursing into descendants.
            if (attrs.compareUniques(dsNode) == UniquesComparisonResult.Equal)
                return true;
            foreach (ModelMember member in inst.Class.AllMembers)
            {
                if (!member.IsPrimitive)
                {
                    string selStr = string.Format("{0}[@{1}='{2}']/{3}", "member",
                        "name", member.Name, "instance");
                    XmlNodeList dsInsts = dsNode.SelectNodes(selStr);
                    Instance[] insts = m_ctx.Cfg.selectInstancesWithAttributes(m_ctx, inst, member, null);

                    // Every discovered child is compared against every configuration child under
                    // this member, and the first pair that matches ends the whole search with
                    // true.
                    foreach (XmlNode n in dsInsts)
                    {
                        foreach (Instance i in insts)
                        {
                            if (_compareByDescendants(i, n))
                                return true;
                        }
                    }

                    // The access point check runs in both directions: the discovered node as
                    // access point against the stored children, and the stored instance as access
                    // point against the discovered children.
                    if (_compareAPandInterfaces(dsNode, insts))
                        return true;
                    if (_compareAPandInterfaces(inst, dsInsts))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Decides the same question as the XML overload, but for two configuration instances; the
        /// members are taken from inst0's class.
        /// </summary>
        private bool _compareByDescendants(Instance inst0, Instance inst1)
        {
            if (!CompareByDescendants)
                return false;
            Attributes attrs0 = inst0.getAttributes(m_ctx);
            Attributes attrs1 = inst1.getAttributes(m_ctx);
            if (attrs0.compareUniques(attrs1) == UniquesComparisonResult.Equal)
                return true;

            foreach (ModelMember member in inst0.Class.AllMembers)
            {
                if (!member.IsPrimitive)
                {
                    Instance[] insts0 = m_ctx.Cfg.selectInstancesWithAttributes(m_ctx, inst0, member, null);
                    Instance[] insts1 = m_ctx.Cfg.selectInstancesWithAttributes(m_ctx, inst1, member, null);

                    foreach (Instance n in insts0)
                    {
                        foreach (Instance i in insts1)
                        {
                            if (_compareByDescendants(n, i))
                                return true;
                        }
                    }

                    if (_compareAPandInterfaces(inst0, insts1))
                        return true;
                    if (_compareAPandInterfaces(inst1, insts0))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Collection attribute rows live in a separate table per member. This re-points every row
        /// of this member from fromInst to toInst, leaving rows of other members untouched.
        /// </summary>
        private void _migrateCollAttributes(ModelMember member, Instance fromInst, Instance toInst)
        {
            Ctx.Db.executeNonQuery(string.Format("UPDATE [{0}] SET instanceId=@0 WHERE instanceId=@1 AND attributeId=@2",
                Ctx.DbModel.getMemberTable(member)), toInst.Id, fromInst.Id, Ctx.DbModel.getMemberId(member));
        }
        /// <summary>
        /// Returns true when ap is an AccessPoint with a non-empty MacAddress that equals the MAC
        /// of any instance in ifcs. Only the class of the first entry of ifcs is checked to tell
        /// whether the list holds interfaces.
        /// </summary>
        private bool _compareAPandInterfaces(Instance ap, Instance[] ifcs)
        {
            if (!ap.Class.IsInstanceOfClass("AccessPoint") || ifcs.Length == 0 ||
                    !ifcs[0].Class.IsInstanceOfClass("NetworkInterface"))
                return false;
            Attributes attrsAp = ap.getAttributes(m_ctx);
            string ap_mac = attrsAp.getValue("MacAddress");
            if (Str.isEmpty(ap_mac))
                return false;

            foreach (Instance n in ifcs)
            {
                Attributes attrN = n.getAttributes(m_ctx);
                // The comparison is an exact, case-sensitive string equality, so the same address
                // written in a different format does not match.
                if (ap_mac == attrN.getValue("MAC"))
                {
                    Log.write(LogLevel.Verbose, "Ap {0} and interface {1} have similar mac {2}", ap, n, ap_mac);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Like the Instance[] overload, but the interfaces are XML nodes: the class of the first
        /// node decides, and a class lookup that yields null gives false.
        /// </summary>
        private bool _compareAPandInterfaces(Instance ap, XmlNodeList ifcs)
        {
            if (ifcs.Count == 0)
                return false;
            // The first interface node must carry a class attribute.
            ModelClass newClass = Ctx.Model.ModelClasses[(ifcs[0].Attributes["class"] as XmlAttribute).Value];
            if (!ap.Class.IsInstanceOfClass("AccessPoint") || newClass == null ||
                    !newClass.IsInstanceOfClass("NetworkInterface"))
                return false;
            Attributes attrsAp = ap.getAttributes(m_ctx);
            string ap_mac = attrsAp.getValue("MacAddress");
            if (Str.isEmpty(ap_mac))
                return false;

            foreach (XmlNode n in ifcs)
            {
                if (ap_mac == _getAttributeValue(n, "MAC"))
                {
                    Log.write(LogLevel.Verbose, "AP {0} and discovered interface have similar mac {1}", ap, ap_mac);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The access point here is a discovered XML node; its MacAddress is read from the raw
        /// element text, while each interface's MAC comes from its stored attributes.
        /// </summary>
        private bool _compareAPandInterfaces(XmlNode node, Instance[] ifcs)
        {
            ModelClass newClass = Ctx.Model.ModelClasses[(node.Attributes["class"] as XmlAttribute).Value];
            if (newClass == null || !newClass.IsInstanceOfClass("AccessPoint") || ifcs.Length == 0 ||
                    !ifcs[0].Class.IsInstanceOfClass("NetworkInterface"))
                return false;

            string ap_mac = _getAttributeValue(node, "MacAddress");
            if (Str.isEmpty(ap_mac))
                return false;

            foreach (Instance n in ifcs)
            {
                Attributes attrN = n.getAttributes(m_ctx);
                if (ap_mac == attrN.getValue("MAC"))
                {
                    Log.write(LogLevel.Verbose, "Discovered AP and interface {0} have similar mac {1}", n, ap_mac);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the text of the first element of the named attribute, or null when the attribute
        /// or its element is missing. For an array attribute only the first value is returned.
        /// </summary>
        private string _getAttributeValue(XmlNode instNode, string attrName)
        {
            string path = "attribute[@name='{0}']/element";
            XmlNode n = instNode.SelectSingleNode(string.Format(path, attrName));
            if (n == null)
                return null;
            else
                return n.InnerText;
        }

        #region Properties

        /// <summary>
        /// Returns m_ctx.
        /// </summary>
        private IContext Ctx
        {
            get { return m_ctx; }
        }

        #endregion Properties

        /// <summary>
        /// Deduplicates the instances under every shown, editable member of inst; the member list
        /// comes from the class that the source reports for inst.
        /// </summary>
        private void _processInstance(IInstancesSource src, object inst)
        {
            foreach (ModelMember member in src.getClass(inst).AllMembers)
            {
                if (ModelUtils.isShownCfgMember(member) && !member.notEditable)
                    _processInstances(src, src.getMemberInstances(inst, member));
            }
        }
        /// <summary>
        /// The XML counterpart of the pairwise configuration dedup. A matching later sibling j is
        /// merged into i, removed from the tree, logged as a removed duplicate and set to null, and
        /// then only the survivors are recursed into.
        /// </summary>
        private void _processInstances(IInstancesSource src, Array insts)
        {
            // merge
            for (int i = 0; i < insts.Length; i++)
            {
                if (insts.GetValue(i) != null)
                {
                    Attributes iAttrs = src.getAttributes(insts.GetValue(i));
                    for (int j = i + 1; j < insts.Length; j++)
                    {
                        if (insts.GetValue(j) != null)
                        {
                            Attributes jAttrs = src.getAttributes(insts.GetValue(j));
                            var comp = iAttrs.compareUniques(jAttrs);
                            bool canMerge = comp == UniquesComparisonResult.Equal ||
                                (UniquesComparisonResult.JustHave == comp && _compareByDescendants(src, src, insts.GetValue(i), insts.GetValue(j)));
                            if (canMerge)
                            {
                                // The merge runs before removal, so j's children are moved under i
                                // before j's node is detached.
                                insts.SetValue(_mergeInstances(src, src, insts.GetValue(i), insts.GetValue(j)), i);
                                src.removeInstance(insts.GetValue(j));
                                Ctx.BTasks.addEvent(Ctx.Action, EventType.info, "Duplicate instance was removed from xml",
                                    string.Format("'{0}'", jAttrs.DisplayAs), DateTime.Now);
                                insts.SetValue(null, j);
                            }
                        }
                    }
                }
            }

            // Entries set to null were absorbed and removed from the XML, so only the surviving
            // instance nodes are walked further.
            foreach (object inst in insts)
            {
                if (inst != null)
                    _processInstance(src, inst);
            }
        }
        /// <summary>
        /// Generic merge of inst1 into inst0 across two sources; it narrows inst0's class like the
        /// other overloads, fills in attributes and merges or moves child instances, and then
        /// returns inst0.
        /// </summary>
        private object _mergeInstances(IInstancesSource src0, IInstancesSource src1, object inst0, object inst1)
        {
            Attributes attrs0 = src0.getAttributes(inst0);
            Attributes attrs1 = src1.getAttributes(inst1);
            // Classes are compared as ModelClass references, so a change happens only when inst1's
            // class derives from inst0's class.
            if (src0.getClass(inst0) != src1.getClass(inst1))
            {
                System.Collections.ArrayList arr = new System.Collections.ArrayList();
                ModelUtils.getAllBase(src1.getClass(inst1), arr);
                if (arr.Contains(src0.getClass(inst0)))
                {
                    // change instance class
                    ModelClass oldClass = src0.getClass(inst0);
                    src0.changeInstanceClass(inst0, src1.getClass(inst1));
                    LogEvent evt = new LogEvent(Ctx.Action, EventType.info, "Change instance class",
                        string.Format("From '{0}' to '{1}'. Instance - {2}", oldClass, src0.getClass(inst0), attrs0.DisplayAs),
                        DateTime.Now);
                    Ctx.BTasks.addEvent(Ctx.Action, evt);
                    attrs0 = src0.getAttributes(inst0);
                }
            }

            // Unlike the configuration merge, here inst0's values win: inst1's values are written
            // to attrs2 first and then overwritten by any value inst0 has that is not null, so
            // inst1 only fills gaps. Only members that isCfgAttribute accepts are carried over,
            // and array values are replaced whole.
            if (!attrs1.IsEmpty && attrs0.willBeUpdatedWith(attrs1))
            {
                Attributes attrs2 = new Attributes(src0.getClass(inst0));
                foreach (ModelMember member in src0.getClass(inst0).AllMembers)
                {
                    if (ModelUtils.isCfgAttribute(member))
                    {
                        if (!attrs1.isNull(member))
                        {
                            if (!member.IsArray)
                                attrs2.setValue(member, attrs1.getValue(member));
                            else
                                attrs2.setValues(member, attrs1.getValues(member));
                        }
                        if (!attrs0.isNull(member))
                        {
                            if (!member.IsArray)
                                attrs2.setValue(member, attrs0.getValue(member));
                            else
                                attrs2.setValues(member, attrs0.getValues(member));
                        }
                    }
                }
                // XmlSource rewrites only the attributes present in attrs2, so attributes outside
                // that set keep their existing XML.
                src0.updateAttributes(inst0, attrs2);
                Ctx.BTasks.addEvent(Ctx.Action, EventType.info, "Merging xml instances",
                    string.Format("'{0}' to '{1}'", attrs1.DisplayAs, attrs0.DisplayAs), DateTime.Now);
            }

            // Members come from inst1's class, so each kind of child that inst1 holds is merged
            // into or moved under inst0.
            foreach (ModelMember member in src1.getClass(inst1).AllMembers)
            {
                if (!member.IsPrimitive)
                {
                    _mergeSubInstances(src0, src1, src0.getMemberInstances(inst0, member),
                        src1.getMemberInstances(inst1, member), inst0, member);
                }
            }
            return inst0;
        }
        /// <summary>
        /// For each new child, merges it into the first old child that matches, or moves it under
        /// owner's member. oldInsts is a snapshot, so children moved in during this loop are not
        /// compared against the new children that come after them.
        /// </summary>
        private void _mergeSubInstances(IInstancesSource srcTo, IInstancesSource srcFrom, Array oldInsts, 
            Array newInsts, object owner, ModelMember member)
        {
            for (int i = 0; i < newInsts.Length; i++)
            {
                int index = -1;
                Attributes newAttrs = srcFrom.getAttributes(newInsts.GetValue(i));
                for (int j = 0; j < oldInsts.Length && index == -1; j++)
                {
                    Attributes oldAttrs = srcTo.getAttributes(oldInsts.GetValue(j));
                    var comp = oldAttrs.compareUniques(newAttrs);
                    bool canMerge = comp == UniquesComparisonResult.Equal ||
                        (UniquesComparisonResult.JustHave == comp && _compareByDescendants(srcTo, srcFrom, oldInsts.GetValue(j), newInsts.GetValue(i)));
                    if (canMerge)
                        index = j;
                }

                if (index != -1)
                {
                    oldInsts.SetValue(_mergeInstances(srcTo, srcFrom, oldInsts.GetValue(index), newInsts.GetValue(i)), index);
                }
                else
                {
                    // Unmatched children are reparented under owner through srcTo, and srcFrom
                    // detaches them from their old parent.
                    srcTo.moveInstance(srcFrom, newInsts.GetValue(i), owner, member);
                }
            }
        }
        /// <summary>
        /// The generic descendant match used by both XML merging paths. It returns true on Equal
        /// uniques at this level or on any recursive match between children of the same member, and
        /// it falls back to the MAC check in both directions.
        /// </summary>
        private bool _compareByDescendants(IInstancesSource src0, IInstancesSource src1, object inst0, object inst1)
        {
            if (!CompareByDescendants)
                return false;

            Attributes attrs0 = src0.getAttributes(inst0);
            Attributes attrs1 = src1.getAttributes(inst1);
            if (attrs0.compareUniques(attrs1) == UniquesComparisonResult.Equal)
				return true;

            foreach (ModelMember member in src0.getClass(inst0).AllMembers)
            {
                if (!member.IsPrimitive)
                {
                    Array insts0 = src0.getMemberInstances(inst0, member);
                    Array insts1 = src1.getMemberInstances(inst1, member);

                    foreach (object n in insts0)
                    {
                        foreach (object i in insts1)
                        {
                            if (_compareByDescendants(src0, src1, n, i))
								return true;
						}
                    }
                    // The first call treats inst0 as the access point against inst1's children;
                    // the second swaps the roles and the sources.
                    if (_compareAPandInterfaces(src0, src1, inst0, insts1))
                        return true;
                    if (_compareAPandInterfaces(src1, src0, inst1, insts0))
						return true;

                }
            }
            return false;
        }
        /// <summary>
        /// Like the configuration overloads, but it tests for the classes BasicAccessPoint and
        /// BasicNetworkInterface, and it reads attributes through each side's own source.
        /// </summary>
        private bool _compareAPandInterfaces(IInstancesSource srcAp, IInstancesSource srcIf, object ap, Array ifcs)
        {
            if (!srcAp.getClass(ap).IsInstanceOfClass("BasicAccessPoint") || ifcs.Length == 0 ||
                    !srcIf.getClass(ifcs.GetValue(0)).IsInstanceOfClass("BasicNetworkInterface"))
                return false;
            Attributes attrsAp = srcAp.getAttributes(ap);
            string ap_mac = attrsAp.getValue("MacAddress");
            if (Str.isEmpty(ap_mac))
                return false;

            foreach (object n in ifcs)
            {
                Attributes attrN = srcIf.getAttributes(n);
                if (ap_mac == attrN.getValue("MAC"))
                {
                    Log.write(LogLevel.Verbose, "Ap {0} and interface {1} have similar mac {2}", ap, n, ap_mac);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The raise helpers keep the null check in one place, so the merge methods can call them
        /// without any subscribers.
        /// </summary>
        private void _onStartMergeInstances(XmlNode dsNode, Instance mergeWith, Attributes oldAttrs, ModelClass resClass)
        {
            if (OnStartMergeInstances != null)
                OnStartMergeInstances(dsNode, mergeWith, oldAttrs, resClass);
        }
        private void _onFinishMergeInstances()
        {
            if (OnFinishMergeInstances != null)
                OnFinishMergeInstances();
        }
        private void _onStartProcessMemberNode(XmlNode memberNode)
        {
            if (OnStartProcessMemberNode != null)
                OnStartProcessMemberNode(memberNode);
        }
        private void _onFinishProcessMemberNode()
        {
            if (OnFinishProcessMemberNode != null)
                OnFinishProcessMemberNode();
        }
	}
}
