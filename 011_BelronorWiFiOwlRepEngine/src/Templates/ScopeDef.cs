/*
 * Builds, from report template XML or from a dotted path string, a chain of ScopeItem steps that
 * leads from a root model class through members or relations to the instances that fill a data
 * table. Each step stores a member, a target class, a class-match mode and an optional condition.
 * Each step's class is the owner class in which the next step's member is looked up. At run time
 * selectInstances fetches and filters one step's instances, and the nested condition classes
 * decide whether a single instance passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Utils;
using Type = System.Type;


namespace Belronor.WiFiOwl.RepEngine.Templates
{
	/// <summary>
	/// Defines a scope --- set of instances which become elements of data tables.
	/// </summary>
	public class ScopeDef
	{
		/// <summary>
		/// Stays true only for an element that is not itself a scope and has no scope-pickup
		/// attribute; every other constructor path sets it from that attribute or to false. When
		/// true, ActualClass reports the owner of the last step instead of its target class.
		/// </summary>
		public readonly bool HasPickUp = true;

		/// <summary>
		/// Steps in path order: index 0 is the root and the last step yields the items. One of the
		/// init overloads fills it once.
		/// </summary>
		private ScopeItem[] m_mcs = null;

		/// <summary>
		/// Takes either a scope element or an element that carries one. A child scope element is
		/// preferred, and the scope attribute with a dotted path is read only when there is no such
		/// child. Because no owner class is passed, the first step names a model class rather than
		/// a member.
		/// </summary>
		internal ScopeDef(ModelProduct model, XmlNode node)
		{
			if(node.Name == XS.scope_e)
			{//type=node
				init(model, null, node);
				HasPickUp = false;
			}
			else
			{//type=nodechild
				if(node.Attributes[XS.scope_pickup_a] != null)
					HasPickUp = XmlConvert.ToBoolean(node.Attributes[XS.scope_pickup_a].Value);

				XmlNode nodeChild = node.SelectSingleNode(XS.scope_e);
				if(nodeChild != null)
				{
					init(model, null, nodeChild);
				}
				else
				{//old -lagacy- version short path in attribute
					string name = node.Attributes[XS.scope_a].Value;
					init(model, null, name);
				}
			}
		}

		/// <summary>
		/// Used for nested scopes in conditions: the path starts at cls, so its first item is a
		/// member of cls rather than a class name.
		/// </summary>
		internal ScopeDef(ModelClass cls, string path)
		{
			HasPickUp = false;
			init(cls.Model, cls, path);
		}

		internal ScopeDef(ModelClass cls, XmlNode node)
		{
			HasPickUp = false;
			init(cls.Model, cls, node);
		}

		/// <summary>
		/// инициализация началась
		/// инициализация заканчивается, когда исчерпан путь 
		/// </summary>
		private void init(ModelProduct model, ModelClass cls, XmlNode node)
		{
			ArrayList itemsList = new ArrayList();
			
			// The fill-by-default attribute must be present on the scope element; it becomes the
			// default for every step without its own attribute.
			bool isFilByDef = XmlConvert.ToBoolean(node.Attributes[XS.fill_by_default_a].Value);

			// Steps are nested, not siblings: each scope-item is searched for inside the previous
			// one. The loop stops at the first item without a scope-item child, and a scope with
			// none gives an empty array.
			for(XmlNode scopeItem = node.SelectSingleNode(XS.scope_item_e); 
				scopeItem != null; 
				scopeItem = scopeItem.SelectSingleNode(XS.scope_item_e))
			{
				ScopeItem curItem = new ScopeItem(model, isFilByDef, cls, scopeItem);
				itemsList.Add(curItem);

				cls = curItem.Class;
			}

			m_mcs = new ScopeItem[itemsList.Count];
			itemsList.CopyTo(m_mcs);
		}

		/// <summary>
		/// инициализация началась
		/// инициализация заканчивается, когда исчерпан путь 
		/// </summary>
		private void init(ModelProduct model, ModelClass cls, string path)
		{// Product.Path{properties)...[ClassName].Path
			// Braced conditions are stripped before splitting so that dots inside them create no
			// extra items; the original path is still searched below to see where each condition
			// sits.
			string path1 = Regex.Replace(path, @"{.*?}", "");

			string[] items = path1.Split('.');
			// Each match is the separator after one item: a plain dot for an unrestricted item, or
			// a braced condition that takes the dot's place, since a dot right after a closing
			// brace is not matched. For A.B{x}.C the items are A, B, C and the matches are '.' and
			// '{x}', so A gets no condition, B gets x and C, the last item with only two matches,
			// gets none.
			MatchCollection restrs = Regex.Matches(path, @"{.*?}|(?<!})\.");//{cond_body} или '.'
			m_mcs = new ScopeItem[items.Length];

			//first item
			if(cls == null)
			{//first init
				// Fewer matches than items means the path has no trailing condition, so the last
				// step is unrestricted; the first step gets "." only when there is no match at
				// all.
				if(restrs.Count == 0)
					m_mcs[0] = new ScopeItem(null, model.ModelClasses[items[0]], ".");
				else
					m_mcs[0] = new ScopeItem(null, model.ModelClasses[items[0]], restrs[0].Value);
			}
			else
			{
				ModelClass cls_ = null;
				ModelMember member = null;
				_matchScopeItem(items[0], model, cls, out cls_, out member);

				if(restrs.Count == 0)
					m_mcs[0] = new ScopeItem(member, cls_, ".");
				else
					m_mcs[0] = new ScopeItem(member, cls_, restrs[0].Value);
			}

			for(int i = 1; i < items.Length; i++)
			{
				ModelClass cls_ = null;
				ModelMember member = null;
				_matchScopeItem(items[i], model, m_mcs[i-1].Class, out cls_, out member);

				if(items.Length-1 == i && restrs.Count < items.Length)
					m_mcs[i] = new ScopeItem(member, cls_, ".");
				else
					m_mcs[i] = new ScopeItem(member, cls_, restrs[i].Value);
			}
		}

		/// <summary>
		/// Splits an item such as Devices[Router] into the member Devices, looked up on outerCls,
		/// and the optional class Router, looked up in the model. Without brackets cls stays null
		/// and ScopeItem uses the member's own class. An item with no word characters before a
		/// bracket, a brace or the end throws InvalidTermException.
		/// </summary>
		private void _matchScopeItem(string item, ModelProduct model, ModelClass outerCls, 
			out ModelClass cls, out ModelMember member)
		{//member[[not]CLASS NAME]
			Match match = Regex.Match(item, @"\w*\w(?={|\[|$)");
			if(match == Match.Empty)
				throw new InvalidTermException("scope member format", item);
			member = Utils.Model.getMember(outerCls, match.Value);

			cls = null;
			match = Regex.Match(item, @"(?<=\[)\w*(?=\])");
			if(match != Match.Empty)
				cls = Utils.Model.getClass(model, match.Value);
		}

		/// <summary>
		/// Class of the step before the last one, so this needs at least two steps.
		/// </summary>
		public ModelClass ActualOwnerClass
		{
			get 
			{ 
				return ScopeItems[ScopeItems.Length-2].Class;
			}
		}

		public ModelClass ActualClass
		{
			get 
			{ 
				return (HasPickUp ? ActualOwnerClass : ItemsClass);
			}
		}

		public ModelClass RootClass
		{
			get 
			{ 
				return ScopeItems[0].Class;
			}
		}

		/// <summary>
		/// Null when the last step reaches its items through a relation instead of a member.
		/// </summary>
		public ModelMember ItemsMember
		{
			get 
			{ 
				return ScopeItems[ScopeItems.Length-1].Member;
			}
		}

		public ModelClass ItemsClass
		{
			get 
			{
				return ScopeItems[ScopeItems.Length-1].Class;
			}
		}

		public ScopeItem[] ScopeItems
		{
			get 
			{
				return m_mcs;
			}
		}

		#region ScopeItem
		/// <summary>
		/// One step: how to reach instances from an owner (through Member, or a relation when
		/// Member is null), which classes to keep and which condition they must pass.
		/// </summary>
		public class ScopeItem
		{
			public readonly ModelMember Member = null;
			public readonly ModelClass Class = null;
			public readonly bool IsFilledByDefault = true;

			private ICondition m_condition = null;
			internal ClassMode ClassMode = ClassMode.thisAndDerived;
			
			internal ScopeItem(ModelProduct model, bool isFilledByDefaultGlobal, ModelClass ownerCls, XmlNode node)
			{
				//fill-by-default
				if(node.Attributes["fill-by-default"] != null)
					IsFilledByDefault = XmlConvert.ToBoolean(node.Attributes["fill-by-default"].Value);
				else //определяется глобальным атрибутом. в ScopeDef при поиске объектов
					IsFilledByDefault = isFilledByDefaultGlobal;
				//member
				string memberName;
				if(node.Attributes["member"] != null)
				{//member указывает на: надкласс, в котором ищутся свойства
					//NOTE at first scope-item "member" attr is prohibited
					memberName = node.Attributes["member"].Value;
					// The first step has no owner class in which to look a member up.
					if(ownerCls == null)
						throw new GenericException("'member' attribute ie prohibited in the first scope-item");
					Member = Utils.Model.getMember(ownerCls, memberName);
				}
				//class
				string clsName;
				if(node.Attributes["class"] != null)
				{//class uazyvaet na: kakoy klass budet v itogovom spiske

					clsName = node.Attributes["class"].Value;
					Class = Utils.Model.getClass(model, clsName);
					// Whenever class is given, class-mode must also be present; its text is parsed
					// case-insensitively, so onlythis gives onlyThis.
					ClassMode = (ClassMode)Enum.Parse(typeof(ClassMode), node.Attributes[XS.class_mode_a].Value, true);
				}
				else
					Class = Member.Class;
				//condition
				XmlNode nodeCond = node.SelectSingleNode(XS.scope_condition_e);
				if(nodeCond != null)
				{
					// The condition is built against this step's class, so the names inside it
					// refer to that class.
					m_condition = new AndCondition(Class, nodeCond);
				}
			}

			/// <summary>
			/// restrictions is either '.' for none or a braced text such as '{Ports}'. The braces
			/// are cut off and the inner text is parsed as a nested scope path from Class, so the
			/// step passes when that path reaches at least one instance. ClassMode stays
			/// thisAndDerived.
			/// </summary>
			internal ScopeItem(ModelMember member, ModelClass cls, string restrictions)
			{
				Member = member;
				if(cls != null)
					Class = cls;
				else
					Class = Member.Class; //Related член считывается из модели
				if(restrictions == ".")
					return;
				restrictions = restrictions.Substring(1, restrictions.Length-2);
				m_condition = new AndCondition(Class, restrictions);
			}

			/// <summary>
			/// Fetches the owner's instances through Member, or through the relation between
			/// owner.Member and Class when there is no member. It then keeps, in fetch order, those
			/// that fit ClassMode and pass this step's condition.
			/// </summary>
			public System.Collections.ArrayList selectInstances(Instance owner, ICfgContext ctx)
			{//instances of specified member
				Instance[] insts;

				if(Member == null)
				{
					RelationDefinition relDef 
						= CfgRelations.getRelationDefinition(owner.Member, Class);
					insts = ctx.Cfg.getRelatedInstances(ctx, owner, relDef);
				}
				else
				{
					insts = ctx.Cfg.getMemberInstances(ctx, owner, Member);
				}

				ArrayList matchInsts = new ArrayList();
				foreach(Instance i in insts)
				{
					bool?match = false;
					switch(ClassMode)
					{
						case ScopeDef.ClassMode.onlyThis:
							match = (i.Class == Class);
							break;
						case ScopeDef.ClassMode.onlyDerived:
							match = (i.Class != Class && i.castTo(Class));
							break;
						case ScopeDef.ClassMode.thisAndDerived:
							match = i.castTo(Class);
							break;
					}
					if(match.Value && checkRestrictionsFor(i, ctx))
						matchInsts.Add(i);
				}

				return matchInsts;
			}

			public bool checkRestrictionsFor(Instance inst, ICfgContext ctx)
			{
				return m_condition == null || m_condition.checkFor(inst, ctx);
			}
		}
		#endregion ScopeItem

		#region AndCondition
		/// <summary>
		/// Passes only when every part passes; with no parts it passes.
		/// </summary>
		class AndCondition : ICondition
		{
			ArrayList m_restrs = new ArrayList();

			public AndCondition(ModelClass cls, string restriction)
			{
				m_restrs.Add(new InnerScopeCondition(cls, restriction));
			}

			/// <summary>
			/// Each child element becomes one part according to its name; any other name throws
			/// InvalidTermException.
			/// </summary>
			public AndCondition(ModelClass cls, XmlNode node)
			{
				foreach(XmlNode condition in node.ChildNodes)
				{// scope-contains | attributes | or | condition
					switch(condition.Name)
					{
						case XS.scope_contains_e:
							m_restrs.Add(new InnerScopeCondition(cls, condition));
							break;
						case XS.scope_attributes_e:
							m_restrs.Add(new AttributesCondition(cls, condition));
							break;
						case XS.scope_or_e:
							m_restrs.Add(new OrCondition(cls, condition));
							break;
						case XS.condition_e:
							m_restrs.Add(new ConditionCondition(null, cls, condition));
							break;
						default:
							throw new InvalidTermException("scope restriction type", condition.Name);
					}
				}
			}

			public bool checkFor(Instance inst, ICfgContext ctx)
			{
				foreach(ICondition cond in m_restrs)
				{
					if(cond.checkFor(inst, ctx) == false)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Passes when at least one chain of instances starting from the checked instance runs
		/// through every step of the nested scope.
		/// </summary>
		class InnerScopeCondition : ICondition
		{
			readonly ScopeDef m_scopeDef;
			//<scope-contains>
			public InnerScopeCondition(ModelClass cls, string restriction)
			{
				m_scopeDef = new ScopeDef(cls, restriction);
			}

			public InnerScopeCondition(ModelClass cls, XmlNode node)
			{
				m_scopeDef = new ScopeDef(cls, node.SelectSingleNode(XS.scope_e));
			}

			/// <summary>
			/// Depth-first search. For step index it fetches the children of inst and filters them
			/// by class mode and condition as selectInstances does, then recurses into each child
			/// that is kept. The first complete chain returns true, so later children are not
			/// visited, and an index past the last step means the chain is complete.
			/// </summary>
			bool _check(ICfgContext ctx, Instance inst, ScopeDef scope, int index)
			{//следующий шаг сканирования. по определению сканирование заканчивается при проходе последнето класса в пути
				if(index >= scope.ScopeItems.Length)
					return true;
				//шаг
				Instance[] insts;
				if(scope.ScopeItems[index].Member == null)
				{
					RelationDefinition relDef 
						= CfgRelations.getRelationDefinition(inst.Member, scope.ScopeItems[index].Class);
					insts = ctx.Cfg.getRelatedInstances(ctx, inst, relDef);
				}
				else
				{
					insts = ctx.Cfg.getMemberInstances(ctx, inst, scope.ScopeItems[index].Member);
				}
				foreach(Instance instChild in insts)
				{
					bool? match = false;
					switch(scope.ScopeItems[index].ClassMode)
					{
						case ScopeDef.ClassMode.onlyThis:
							match = (instChild.Class == scope.ScopeItems[index].Class);
							break;
						case ScopeDef.ClassMode.onlyDerived:
							match = (instChild.Class != scope.ScopeItems[index].Class &&
								instChild.castTo(scope.ScopeItems[index].Class));
							break;
						case ScopeDef.ClassMode.thisAndDerived:
							match = instChild.castTo(scope.ScopeItems[index].Class);
							break;
					}
					if(match.Value && scope.ScopeItems[index].checkRestrictionsFor(instChild, ctx) && 
						_check(ctx, instChild, scope, index + 1))
					{
						return true;
					}
				}
				return false;
			}

			public bool checkFor(Instance inst, ICfgContext ctx)
			{//проверка начинается с 1-го. 0-й элемент сканирования - сам inst
				return _check(ctx, inst, m_scopeDef, 0);
			}
		}

		class AttributesCondition : ICondition
		{
			readonly Hashtable m_attrValues = new Hashtable();

			/// <summary>
			/// Each attribute child names a member of cls and gives the expected value as its inner
			/// text; a repeated name makes Hashtable.Add throw.
			/// </summary>
			public AttributesCondition(ModelClass cls, XmlNode node)
			{
				foreach(XmlNode nAttr in node.SelectNodes("attribute"))
				{
					m_attrValues.Add(Utils.Model.getMember(cls, nAttr.Attributes["name"].Value), nAttr.InnerText);
				}
			}

			public bool checkFor(Instance inst, ICfgContext ctx)
			{
				Attributes attrs = ctx.Cfg.getAttributes(ctx, inst);
				foreach(ModelMember mem in m_attrValues.Keys)
				{
					if(attrs.getValue(mem) != (m_attrValues[mem] as string))
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Passes when any scope-condition child passes; with no children it fails.
		/// </summary>
		class OrCondition : ICondition
		{
			ArrayList m_conditions = new ArrayList();

			public OrCondition(ModelClass cls, XmlNode node)
			{
				foreach(XmlNode cond in node.SelectNodes(XS.scope_condition_e))
				{
					m_conditions.Add(new AndCondition(cls, cond));
				}
			}
			
			public bool checkFor(Instance inst, ICfgContext ctx)
			{
				foreach(ICondition cond in m_conditions)
				{
					if(cond.checkFor(inst, ctx) == true)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Parses a where-style condition with cls pushed as the current class and evaluates it
		/// against a single instance.
		/// </summary>
		class ConditionCondition : ICondition
		{
			readonly RepEngine.Where.Condition m_condition;

			public ConditionCondition(IReportTemplate rt, ModelClass cls, XmlNode node)
			{
				ParseContext pctx = new ParseContext(rt, cls.Model);
				pctx.pushClass(cls);
				m_condition = pctx.parseConditionNode(node);
			}

			public bool checkFor(Instance inst, ICfgContext ctx)
			{
				RepEngine.Dataset.CalculateContext clcCtx = new ScopeCalculateContext(ctx, inst);
				return m_condition.getValue(clcCtx);
			}

			#region ScopeCalculateContext
			/// <summary>
			/// Context bound to one instance: the instanceId attribute and the this-value lookup
			/// both return that instance's Id, and parameters come from ReportContext.
			/// </summary>
			class ScopeCalculateContext : RepEngine.Dataset.CalculateContext
			{
				readonly Instance m_inst;
				readonly ICfgContext m_ctx;

				public ScopeCalculateContext(ICfgContext ctx, Instance inst)
					: base(null, null, null)
				{
					m_inst = inst;
					m_ctx = ctx;
				}
				
				public override object getAttributeValue(string[] tables, string name)
				{//свойства объектов только тот случай когда name="instanceId"
					if(name == "instanceId")
						return getThisValue(tables, name);

					throw new NotImplementedException();
				}

				public override ICfgContext getAppCtx()
				{
					return m_ctx;
				}

				public override object getReliabilityValue(string name)
				{
					throw new NotImplementedException();
				}

				public override Type getAttributeType(string name)
				{
					throw new NotImplementedException();
				}

				public override ModelMember getAttributeMember(string[] tables, string name)
				{
					throw new NotImplementedException();
				}

				public override object getThisValue(string[] tables, string instanceId)
				{
					return m_inst.Id;
				}
				
				public override object getParameterValue(string name)
				{
					return ReportContext.getParameterValue(name);
				}
			}
			#endregion ScopeCalculateContext
		}
		#endregion AndCondition

		/// <summary>
		/// thisAndDerived accepts any instance for which castTo succeeds; onlyThis needs the exact
		/// class; onlyDerived needs castTo to succeed but the class to differ.
		/// </summary>
		internal enum ClassMode
		{
			thisAndDerived,
			onlyThis,
			onlyDerived
		}

		#region ICondition
		interface ICondition
		{
			bool checkFor(Instance inst, ICfgContext ctx);
		}
		#endregion ICondition
	}
}
