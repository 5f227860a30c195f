/*
 * Holds one rule as a name-to-string attribute map plus a list of ActionDefinition receivers, and
 * moves it between memory and the configuration store. Loading finds the instance by GUID, copies
 * each key already in m_attrs from the stored attributes, and then rebuilds the actions and
 * affections. Saving checks the fields and makes Name unique with a " (Copy N<k>)" suffix. It then
 * inserts the rule when no GUID is set, or otherwise updates it using the rowversion as a
 * concurrency check, before saving the actions and removing stored actions that are no longer in
 * the list. Other members change only Active and Since, delete the rule, run condition checks or
 * add receivers.
 */
using System;
using System.Collections;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Security;

namespace Belronor.WiFiOwl.Rules
{
    /// <summary>
    /// Rule definition class
    /// </summary>
    public class RuleDefinition
    {
        /// <summary>
        /// The numeric instance id, which stays 0 until the rule is loaded or inserted; saveActions
        /// and checkName both rely on it.
        /// </summary>
        public int m_id;

        /// <summary>
        /// Null or empty means the rule has not been stored, which sends save down the insert
        /// branch.
        /// </summary>
        public string m_guid = null;
        /// <summary>
        /// Taken from the last load and sent with every update; save throws when it is empty for a
        /// stored rule.
        /// </summary>
        public string m_rowversion = null;

        /// <summary>
        /// May be null; the save and add paths create an empty list before they use it.
        /// </summary>
        public ArrayList m_ruleActions = null;
        public Affections m_affections = null;

        public RuleAttributes m_attrs = null;

        /// <summary>
        /// Reset by checkName and filled lazily by idOfTheRule, so one name check reads the rule
        /// list at most once.
        /// </summary>
        private RulesList m_tempRulesList = null;
        //-------------------------------------------------------
        public RuleDefinition()
        {
            init();
        }
        //-------------------------------------------------------
        internal void init()
        {
            m_guid = null;
            m_rowversion = null;
            m_id = 0;

            // This key set is fixed: load copies only these keys, and save writes every one of
            // them.
            m_attrs = new RuleAttributes(this);

            m_attrs["RuleCategory"] = null;
            m_attrs["Active"] = null;
            m_attrs["Name"] = null;
            m_attrs["Description"] = null;
            m_attrs["Since"] = null;
            m_attrs["Severity"] = null;
            m_attrs["EvaluationPeriod"] = null;
            m_attrs["RuleOperands"] = null;
            m_attrs["OtherActions"] = null;
            m_attrs["AlertTemplate"] = null;
            m_attrs["Predefined"] = null;
        }
        //-------------------------------------------------------
        public void load(ICfgContext ctx, string name, RulesList list)
        {
            foreach (CategoryDefinition cat in list.m_categories)
            {
                foreach (RuleDefinition rule in cat.ruleList)
                {
                    // Uses a culture-sensitive comparison and skips rules with no name. The first
                    // match is loaded by GUID, and no match throws.
                    if (null != rule.m_attrs["Name"] && 0 == rule.m_attrs["Name"].CompareTo(name))
                    {
                        load(ctx, rule.m_guid);
                        return;
                    }
                }
            }
            throw new System.ApplicationException("An error occured while loading a rule: an attempt to load an unknown rule.");
        }
        //-------------------------------------------------------
        public void load(ICfgContext ctx, string guid)
        {
            // Load instance
            Instance inst = ctx.Cfg.getInstance(ctx, new Guid(guid));

            // Load attributes
            load(ctx, inst);

            // Load actions
            loadActions(ctx, inst);

            // Load affections
            loadAffections(ctx);
        }
        //-------------------------------------------------------
        internal void load(ICfgContext ctx, Instance inst)
        {
            m_guid = inst.Guid.ToString();
            m_id = inst.Id;

            Attributes attrs = ctx.Cfg.getAttributes(ctx, inst);

            m_rowversion = attrs.Rowversion;

            // Iterates over a snapshot of the keys, because the loop writes into m_attrs.
            ArrayList list = new ArrayList(m_attrs.Keys);
            foreach (string attr in list)
            {
                m_attrs[attr] = attrs[attr].Value;
            }
        }
        //-------------------------------------------------------
        public void loadActions(ICfgContext ctx)
        {
            // Actions can only be loaded for a rule that has already been stored.
            if (m_guid == null || string.Empty == m_guid)
            {
                throw new System.ApplicationException("An error occured while load a rule: attempt to load unexisting rule.");
            }
            Instance inst = ctx.Cfg.getInstance(ctx, new Guid(m_guid));
            loadActions(ctx, inst);
        }
        //-------------------------------------------------------
        internal void loadActions(ICfgContext ctx, Instance inst)
        {
            // Replaces any earlier list, and actions whose Receiver is null are left out.
            m_ruleActions = new ArrayList();

            Instance[] actInstList = ctx.Cfg.getMemberInstances(ctx, ctx.Cfg.getInstance(ctx, inst.Id), ctx.Model.ModelClasses["Rule"].AllMembersEx["RuleActions"]);
            foreach (Instance actInst in actInstList)
            {
                ActionDefinition act = new ActionDefinition();
                act.load(ctx, actInst);

                if (null != act.m_attrs["Receiver"])
                {
                    m_ruleActions.Add(act);
                }
            }
        }
        //-------------------------------------------------------
        internal void loadAffections(ICfgContext ctx)
        {
            // Builds a new Affections for this rule each time the rule is loaded.
            m_affections = new Affections(this);
            m_affections.load(ctx, 0);
        }
        //-------------------------------------------------------
        public void save(ICfgContext ctx)
        {
            // An unsaved rule is inserted. A stored rule must still exist and must have a
            // rowversion, or the save stops before anything is written.
            if (m_guid == null || string.Empty == m_guid)
            {
                save(ctx, null);
            }
            else
            {
                Instance inst = ctx.Cfg.getInstance(ctx, new Guid(m_guid));
                if (null == inst)
                {
                    throw new System.ApplicationException("An error occured while saving a rule: the rule was deleted by someone earlier.");
                }
                if (null == m_rowversion || string.Empty == m_rowversion)
                {
                    throw new System.ApplicationException("An error occured while saving a rule: empty input rowversion.");
                }
                save(ctx, inst);
            }
        }
        //-------------------------------------------------------
        private void save(ICfgContext ctx, Instance inst)
        {
            //
            // Starts the logging procedure
            int nid;
            Log.writeStart(out nid, LogLevel.la_Admin, "Rule saving. Rule name: '{0}'", m_attrs["Name"]);

            // Checks the rule's attributes
            checkAttributes();

            // Adds a rule in configuration base
            ModelClass modelClass = ctx.Model.ModelClasses["Rule"];

            // A new rule gets attributes without a rowversion. An update carries the rowversion so
            // the store can report a concurrent change through stop, which is handled below.
            Attributes attrs = null;
            if (null == inst)
            {
                attrs = new Attributes(modelClass);

                // Every insert stores Predefined as "0", which is why the predefined rules loader
                // sets "1" and saves again through the update branch.
                m_attrs["Predefined"] = "0";
            }
            else
            {
                attrs = new Attributes(modelClass, m_rowversion);
            }
            foreach (string attr in m_attrs.Keys)
            {
                string val = m_attrs[attr];

                // The adjusted name is written only to the store. On insert the reload below
                // copies it back into m_attrs; on update m_attrs keeps the name as entered.
                if (0 == attr.CompareTo("Name"))
                {
                    val = checkName(ctx, val);
                }

                // Each key in m_attrs must be a member of the Rule model class.
                Belronor.WiFiOwl.Config.Attribute e = new Belronor.WiFiOwl.Config.Attribute(modelClass.AllMembersEx[attr], val);
                attrs.Add(e);
            }

            bool stop = false;
            if (null == inst)
            {
                // Insert new rule
                int nRoot = 0;
                int nRulesRoot = 0;
                Utils utils = new Utils(ctx.Cfg);
                utils.checkRootInstances(ctx, ref nRoot, ref nRulesRoot);

                Instance instRule = ctx.Cfg.addMemberInstance(ctx, ctx.Cfg.getInstance(ctx, nRulesRoot), ctx.Model.ModelClasses["Rules"].AllMembersEx["Rules"], modelClass, attrs);

                //
                // Updates the parameters values
                load(ctx, instRule);
                if (null == m_ruleActions)
                {
                    m_ruleActions = new ArrayList();
                }
                foreach (ActionDefinition act in m_ruleActions)
                {
                    act.m_guid = null;
                }
            }
            else
            {
                //
                // Updates the rule
                ctx.Cfg.updateAttributes(ctx, inst, attrs, out stop);
            }

            // stop can only be set by the update branch; the insert branch leaves it false.
            if (stop)
            {
                throw new System.ApplicationException("An error occured while saving a rule: someone else has changed the rule during your editing time. Your changes haven't been saved.");
            }
            // Actions are saved only after the rule itself has been written, because saveActions
            // looks up the rule's stored instance by m_id.
            saveActions(ctx);
            //
            // ends the logging procedure
            Log.writeOk(nid, LogLevel.la_Admin, "Rule saving succeeded.");
        }
        //-------------------------------------------------------
        public void saveActive(ICfgContext ctx)
        {
            // Sends only Active and Since with the rowversion, so other stored fields are left as
            // they are. A concurrent change is reported as a SoftException.
            if (m_guid == null || string.Empty == m_guid)
            {
                throw new System.ApplicationException("An error occured while saving a rule: attempt to save an unexisting rule.");
            }
            int nid;
			// Only "1" means on; any other value, including null, is logged as off.
			bool newRuleActive = "1" == m_attrs["Active"];
            Log.writeStart(out nid, LogLevel.la_Admin, "Rule activity is being checked {0}. Rule name: '{1}'", newRuleActive ? "on" : "off", m_attrs["Name"]);

            Instance inst = ctx.Cfg.getInstance(ctx, new Guid(m_guid));
            //
            // Changes the rule's activity in configuration base
            ModelClass modelClass = ctx.Model.ModelClasses["Rule"];

            Attributes attrs = new Attributes(modelClass, m_rowversion);
            foreach (string attr in m_attrs.Keys)
            {
                switch (attr)
                {
                    case "Active":
                    case "Since":
                        {
                            Belronor.WiFiOwl.Config.Attribute e = new Belronor.WiFiOwl.Config.Attribute(modelClass.AllMembersEx[attr], m_attrs[attr]);
                            attrs.Add(e);
                        }
                        break;
                    default:
                        break;
                }
            }
            bool stop = false;
            ctx.Cfg.updateAttributes(ctx, inst, attrs, out stop);

            if (stop)
            {
                throw new SoftException("An error occured while saving a rule: someone else has changed the rule during your editing time. Your changes haven't been saved.");
            }
            Log.writeOk(nid, LogLevel.la_Admin, "Rule activity changed.");
        }
        //-------------------------------------------------------
        private void checkAttributes()
        {
            // Name, RuleCategory and RuleOperands must be non-empty, and Name may be at most 1000
            // characters long.
            if (m_attrs["Name"] == null || string.Empty == m_attrs["Name"])
            {
                throw new System.ApplicationException("An error occured while saving a rule: Empty value for the \"Name\" field has been entered.");
            }
            if (m_attrs["RuleCategory"] == null || string.Empty == m_attrs["RuleCategory"])
            {
                throw new System.ApplicationException("An error occured while saving a rule: Empty value for the \"Category\" field has been entered.");
            }
            if (m_attrs["RuleOperands"] == null || string.Empty == m_attrs["RuleOperands"])
            {
                throw new System.ApplicationException("An error occured while saving a rule: Rule \"Condition\" could not be empty.");
            }
            //
            // check the length 
            if (m_attrs["Name"].Length > 1000)
            {
                throw new System.ApplicationException("An error occured while saving a rule: Too long string for the \"Name\" field has been entered.");
            }
            //
            // check evaluation period 
            try
            {
                // A null or unparsable value throws inside the try and comes back out as the same
                // message. "-01:00:00" parses to a negative duration and is rejected.
                if (TimeSpan.Parse(m_attrs["EvaluationPeriod"]).Ticks < 0)
                {
                    throw new System.ApplicationException("An error occured while saving a rule: Incorrect value for the \"EvaluationPeriod\" field has been entered.");
                }

                // "0" is accepted as it is. Any other value must contain hh:mm:ss, optionally
                // preceded by one to three digits and a dot. The pattern is unanchored, so it may
                // match anywhere in the text. "1.02:30:00" passes, while "90" parses as 90 days
                // but fails the pattern.
                if ("0" != m_attrs["EvaluationPeriod"])
                {
                    string myRegex = "(\\d{1,3}\\.){0,1}(\\d{2}:\\d{2}:\\d{2}){1}";
                    Regex r = new Regex(myRegex);
                    if (!r.IsMatch(m_attrs["EvaluationPeriod"]))
                    {
                        throw new System.ApplicationException("An error occured while saving a rule: Incorrect value for the \"EvaluationPeriod\" field has been entered.");
                    }
                }
            }
            catch
            {
                throw new System.ApplicationException("An error occured while saving a rule: Incorrect value for the \"EvaluationPeriod\" field has been entered.");
            }
        }
        //-------------------------------------------------------
        public void saveActions(ICfgContext ctx)
        {
            if (m_ruleActions == null)
            {
                m_ruleActions = new ArrayList();
            }
            // Each action is saved with this rule as its owner. The removal loop below then reads
            // act.m_guid directly, so every action must carry a GUID by that point.
            foreach (ActionDefinition act in m_ruleActions)
            {
                act.save(ctx, this);
            }
            //
            // delete removed rule actions
            Instance[] actInstList = ctx.Cfg.getMemberInstances(ctx, ctx.Cfg.getInstance(ctx, m_id), ctx.Model.ModelClasses["Rule"].AllMembersEx["RuleActions"]);
            // Any stored action instance whose GUID matches no action in the list is removed from
            // the store.
            foreach (Instance inst in actInstList)
            {
                bool find = false;

                foreach (ActionDefinition act in m_ruleActions)
                {
                    if (0 == act.m_guid.CompareTo(inst.Guid.ToString()))
                    {
                        find = true;
                        break;
                    }
                }

                if (false == find)
                {
                    ctx.Cfg.removeInstance(ctx, inst);
                }
            }
        }
        //-------------------------------------------------------
        private string checkName(ICfgContext ctx, string name)
        {
            // Drops the cached list so this check sees the current rules.
            m_tempRulesList = null;
            //
            // check duplicate
            int vernum;
            int number = idOfTheRule(ctx, name);
            bool idEqualFind = false;
            //
            // is there a duplicate
            if (null == m_guid || string.Empty == m_guid)
            {
                if (-1 != number)
                {
                    idEqualFind = true;
                }
            }
            else if (-1 != number && m_id != number)
            {
                idEqualFind = true;
            }

            if (idEqualFind)
            {
                //
                // 1st determine the suffix, and if it exists, remove it
                if (-1 != (vernum = name.IndexOf("(Copy N")))
                {
                    name = name.Substring(0, vernum - 1);
                }
                //
                // find minimum number for suffix
                int i = 0;
                // The loop body is empty because ++i advances the count inside the condition,
                // starting at 1. If "Low signal (Copy N1)" is taken, the result is "Low signal
                // (Copy N2)".
                while (-1 != idOfTheRule(ctx, name + " (Copy N" + System.Convert.ToString(++i) + ")"))
                {
                }
                name += " (Copy N" + System.Convert.ToString(i) + ")";
            }
            return name;
        }
        //-------------------------------------------------------
        private int idOfTheRule(ICfgContext ctx, string name)
        {
            // Returns the id of the first rule whose name matches exactly, or -1 when there is
            // none.
            if (null == m_tempRulesList)
            {
                m_tempRulesList = new RulesList();
                m_tempRulesList.load(ctx);
            }
            foreach (CategoryDefinition cat in m_tempRulesList.m_categories)
            {
                foreach (RuleDefinition rule in cat.ruleList)
                {
                    if (0 == name.CompareTo(rule.m_attrs["Name"]))
                    {
                        return rule.m_id;
                    }
                }
            }
            return -1;
        }
        //-------------------------------------------------------
        public void check(ICfgContext ctx)
        {
            // Checks the condition and other actions text with CheckRule and writes nothing to the
            // store.
            CheckRule ch = new CheckRule(ctx.Model);
            ch.checkConditions(m_attrs["RuleOperands"], m_attrs["OtherActions"]);
        }
        //-------------------------------------------------------
        public void delete(ICfgContext ctx)
        {
            // Both an unsaved rule and a rule already gone from the store throw the same error.
            if (m_guid == null || string.Empty == m_guid)
            {
                throw new System.ApplicationException("An error occured while delete a rule: attempt to delete an unexisting rule.");
            }
            Instance inst = ctx.Cfg.getInstance(ctx, new Guid(m_guid));
            if (null == inst)
            {
                throw new System.ApplicationException("An error occured while delete a rule: attempt to delete an unexisting rule.");
            }
            ctx.Cfg.removeInstance(ctx, inst);
        }
        //-------------------------------------------------------
        public bool affectionsExist(ICfgContext ctx)
        {
            // Uses a new Affections instance, so m_affections is left unchanged. It returns true
            // only when the loaded list is non-empty.
            Affections affections = new Affections(this);
            affections.load(ctx, 1);

            if (null == affections.affectionsList || 0 == affections.affectionsList.Count)
            {
                return false;
            }
            return true;
        }
        //-------------------------------------------------------
        public static string GlobalAlertTemplate(ICfgContext ctx)
        {
            // Reads the same root attribute that the predefined rules loader resets to the model
            // default.
            Attributes attrs = ctx.Cfg.getAttributes(ctx, ctx.Cfg.getRootInstance(ctx));
            return attrs["AlertDefaultTemplate"].Value;
        }
        //-------------------------------------------------------
        public void addAlertReceiver(ICfgContext ctx, Instance arInst)
        {
            // Takes the receiver name from the receiver instance and skips it when an action
            // already names that receiver. A new action stays in memory until save or saveActions
            // runs.
            if (m_ruleActions == null)
            {
                m_ruleActions= new ArrayList();
            }
            Attributes attrs = ctx.Cfg.getAttributes(ctx, arInst);

            int nid;
            Log.writeStart(out nid, LogLevel.la_Admin, "Alert Receiver '{0}' is being added to the rule. Rule name: '{1}'", attrs["Name"].Value, m_attrs["Name"]);
            //
            // check duplicate
            bool duplicate = false;
            foreach (ActionDefinition act in m_ruleActions)
            {
                if (0 == attrs.getValue("Name").CompareTo(act.m_attrs["Receiver"]))
                {
                    duplicate = true;
                }
            }
            if (!duplicate)
            {
                ActionDefinition act = new ActionDefinition();
                
                act.m_attrs["Receiver"] = attrs.getValue("Name");
                act.m_attrs["SmtpTransport"] = "1";

                m_ruleActions.Add(act);
            }
            Log.writeOk(nid, LogLevel.la_Admin, "Alert Receiver added.");
        }
        //-------------------------------------------------------
        public bool IsPredefined
        {
            get
            {
                 // True only for the exact value "1"; inserts store "0".
                 return "1" == m_attrs["Predefined"];
            }
        }
    }
}
