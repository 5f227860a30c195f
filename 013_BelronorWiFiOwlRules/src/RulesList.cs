/*
 * Loads the rule definitions stored under a root configuration instance and groups them into
 * categories by each rule's RuleCategory attribute. Loaded rules are kept both in a list of
 * categories and in a collection keyed by rule name. Adding an alert receiver first loads the
 * rules with their actions if that has not been done, then attaches the receiver to every
 * categorised rule and saves all rule actions. Two counting methods query the database directly
 * for how many Rule instances, or active ones, exist in the context's model.
 */
using System;
using System.Data;
using System.Collections;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.Rules
{
	public class RulesList
	{
		/// <summary>
		/// Becomes true only after loadWithActions finishes, and lets addAlertReceiver skip
		/// reloading.
		/// </summary>
		private bool m_bLoadedWithActions = false;

		public ArrayList m_categories = null;
		public Belronor.WiFiOwl.Model.ModelCollection m_rules = null;

		public RulesList()
		{
			// m_rules stays null until a load call runs.
			m_categories = new ArrayList();
		}

		public void load( ICfgContext ctx )
		{
			load(ctx, false);
		}

		public void loadWithActions( ICfgContext ctx )
		{
			load(ctx, true);
			m_bLoadedWithActions = true;
		}

		private void load( ICfgContext ctx, bool loadActions)
		{
			int nRetCode;
			Log.writeStart(out nRetCode, LogLevel.debug, "Rule list loading");

			int RuleId = 0;
			int rootInstId = 0;

			Utils utils = new Utils(ctx.Cfg);
			// Fills rootInstId, which gives the parent instance whose Rules members are read
			// below.
			utils.checkRootInstances(ctx, ref RuleId, ref rootInstId);

			// Both collections are rebuilt on every load, so a reload drops earlier contents
			// rather than appending to them.
			m_categories = new ArrayList();
			m_rules = new Belronor.WiFiOwl.Model.ModelCollection();

			// rules 
			Instance[] rules = ctx.Cfg.getMemberInstances((IModelContext)ctx, ctx.Cfg.getInstance((IModelContext)ctx, rootInstId),
					((IModelContext)ctx).Model.ModelClasses["Rules"].AllMembersEx["Rules"]);
			RuleDefinition rule;
			foreach(Instance inst in rules)
			{
				rule = new RuleDefinition();
				rule.load(ctx, inst);
				if(loadActions)
				{
					rule.loadActions(ctx, inst);
				}
				createCategory(rule);
				// Rules are keyed by their Name attribute.
				m_rules.add(rule.m_attrs["Name"], rule);
			}

			Log.writeOk(nRetCode, LogLevel.debug, "Rule list succeeded. {0} categories, {1} rules loaded.", 
				m_categories.Count, m_rules.Count);
		}

		/// <summary>
		/// Searches the categories linearly for one whose name matches the rule's RuleCategory; if
		/// none matches, a new CategoryDefinition is appended before the rule is added to it.
		/// </summary>
		internal void createCategory( RuleDefinition rule)
		{
			CategoryDefinition cat_definition = null;
			foreach(CategoryDefinition cat in m_categories)
			{
				if(cat.name.CompareTo(rule.m_attrs["RuleCategory"]) == 0)
				{
					cat_definition = cat;
					break;
				}
			}
			if(cat_definition == null)
			{
				cat_definition = new CategoryDefinition();
				m_categories.Add(cat_definition);
			}
			cat_definition.add(rule);
		}

		public void saveRuleActions( ICfgContext ctx )
		{
			int nRetCode;
			Log.writeStart(out nRetCode, LogLevel.info, "Rule actions saving");

			foreach(CategoryDefinition cat in m_categories)
			{
				// Every loaded rule was placed in a category by createCategory, so walking the
				// categories reaches all of them.
				foreach( RuleDefinition rule in cat.ruleList )
				{
					rule.saveActions( ctx );
				}
			}
			Log.writeOk(nRetCode, LogLevel.info, "Rule actions saving succeeded.");
		}

		public void addAlertReceiver( ICfgContext ctx, Instance arInst )
		{
			int nRetCode;
			Attributes arAttrs = ctx.Cfg.getAttributes((IModelContext)ctx, arInst);
			Log.writeStart(out nRetCode, LogLevel.info,
				"Alert receiver addition. It will be added to all rules. AR name: {0}", arAttrs["Name"].Value);

			// The receiver must be added to rules that already hold their actions, so the list is
			// loaded, or reloaded, with actions first.
			if(!m_bLoadedWithActions)
			{
				loadWithActions(ctx);
			}

			foreach(CategoryDefinition cat in m_categories)
			{
				foreach( RuleDefinition rule in cat.ruleList )
				{
					rule.addAlertReceiver( ctx, arInst );
				}
			}

			// Persists the changed actions of every rule in one pass after all of them are
			// updated.
			saveRuleActions(ctx);
			Log.writeOk(nRetCode, LogLevel.info, "Alert receiver addition succeeded.");
		}

		public int getRulesNumber(ICfgContext ctx)
		{
			int nRetCode;
			Log.writeStart(out nRetCode, LogLevel.debug, "Number of rules retrieving.");

			DataTable dtResTable = ctx.Cfg.Db.executeIntoDataTable(
				@"SELECT COUNT(inst.id) 
                FROM [drwifi_instance] inst, [drwifi_class] class
                WHERE inst.classId=class.id AND
                class.name='Rule' AND class.modelId=@0",
				((IModelContext)ctx).DbModel.ModelId);
			// With no row, or a NULL count, the method returns 0 without logging success.
			if(dtResTable.Rows.Count > 0 && !dtResTable.Rows[0].IsNull(0))
			{
				int nRuleNumber = (int) dtResTable.Rows[0][0];
				Log.writeOk(nRetCode, LogLevel.info, "Number of rules retrieving succeeded - {0}", nRuleNumber);
				return nRuleNumber;
			}
			else
			{
				return 0;
			}
		}

		public int getActiveRulesNumber(ICfgContext ctx)
		{
			int nRetCode;
			Log.writeStart(out nRetCode, LogLevel.debug, "Number of active rules retrieving.");

			DataTable dtResTable = ctx.Cfg.Db.executeIntoDataTable(
				string.Format(
				@"SELECT COUNT(inst.id)
                FROM [drwifi_instance] inst, [drwifi_class] class, [{0}] obj
                WHERE inst.classId=class.id AND obj.instanceId=inst.id AND
                class.name='Rule' AND class.modelId=@0 AND obj.Active=1",
				((IModelContext)ctx).DbModel.getClassTable("Rule")),
				((IModelContext)ctx).DbModel.ModelId);
			if(dtResTable.Rows.Count > 0 && !dtResTable.Rows[0].IsNull(0))
			{
				int nRuleNumber = (int) dtResTable.Rows[0][0];
				Log.writeOk(nRetCode, LogLevel.info, "Number of active rules retrieving succeeded - {0}", nRuleNumber);
				return nRuleNumber;
			}
			else
			{
				return 0;
			}
		}
	}
}
