/*
 * Maps one RuleAction configuration instance to a flat table of string attributes and back, and
 * summarizes what a rule's operands affect. ActionDefinition.load copies the instance's attributes
 * and stores the Name of its Receiver reference. save either adds a new RuleAction under the
 * rule's RuleActions member, linked to the named receiver, or updates the stored one against the
 * rowversion read at load time. Affections.load parses the rule's RuleOperands XML and walks each
 * instance of every listed class up its owner chain to a site, an entity and an object. It then
 * fills a sorted list of Affection rows and distinct-name counts.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.Rules
{
	/// <summary>
	/// Defines the ActionDefinition class.
	/// </summary>
	public class ActionDefinition
	{
		public int			m_id = 0;
		#region attributes
		public string		m_guid = null;
		public string		m_rowversion = null;
		public RuleAttributes m_attrs = null;

		public ActionDefinition()
		{																																				   
			init();
		}

		/// <summary>
		/// Resets the identity and rebuilds the table with four keys; these keys decide which
		/// attributes load copies and save writes.
		/// </summary>
		internal void init()
		{
			m_guid = null;
			m_rowversion = null;
			m_id = 0;
			m_attrs = new RuleAttributes(this);

			// Receiver holds the receiver's Name rather than a stored attribute value, so load and
			// save handle it as a reference.
			m_attrs["Receiver"] = null;
			m_attrs["SmtpTransport"] = null;
			m_attrs["SnmpTransport"] = null;
			m_attrs["TapTransport"] = null;
		}
		#endregion attributes

		public void load(ICfgContext ctx, Instance inst)
		{
			// Calling init first discards values left over from an earlier load.
			init();
			m_guid = inst.Guid.ToString();
			m_id = inst.Id;

			Attributes attrs = ctx.Cfg.getAttributes(ctx, inst);
			m_rowversion = attrs.Rowversion;

			// The keys are copied to a list because assigning into a Hashtable while enumerating
			// its Keys invalidates the enumerator.
			System.Collections.ArrayList a = new System.Collections.ArrayList(m_attrs.Keys);
			foreach(string key in a)
			{
				if ("Receiver" != key)
					m_attrs[key] = attrs[key].Value;
			}

			// When no receiver is referenced, the Receiver entry stays null from init.
			ModelMember mm = ctx.Model.ModelClasses["RuleAction"].AllMembersEx["Receiver"];
			Instance r = ctx.Cfg.getMemberInstance(ctx, inst, mm);
			if (null != r)
			{
				Attributes rAttrs = ctx.Cfg.getAttributes(ctx, r);
				m_attrs["Receiver"] = rAttrs["Name"].Value;
			}
		}
		
		/// <summary>
		/// A null or empty m_guid means the action was never stored, so a new instance is added.
		/// Otherwise the stored instance must still exist and a rowversion must be present for the
		/// checked update.
		/// </summary>
		internal void save(ICfgContext ctx, RuleDefinition rule)
		{
			if (null == m_guid || string.Empty == m_guid) // new action
				{ save(ctx, rule, null); return; }

			Instance inst = ctx.Cfg.getInstance(ctx, new Guid(m_guid));
			if (null == inst)
			{
				ApplicationException ex = new ApplicationException("An error occured while saving a rule: action of the rule was deleted by someone earlier.");
				throw ex;
			}
			
			if (null == m_rowversion || string.Empty == m_rowversion)
			{
				ApplicationException ex = new ApplicationException("An error occured while saving a rule: empty input rowversion.");
				throw ex;
			}
			
			save(ctx, rule, inst);
		}

		/// <summary>
		/// this method leaves member <paramref name="inst"/> unchanged
		/// </summary>
		/// <param name="inst">If null the new instance of RuleAction class will be added</param>
		private void save(ICfgContext ctx, RuleDefinition rule, Instance inst)
		{
			ModelClass mc = ctx.Model.ModelClasses["RuleAction"];
			Attributes attrs = null;
			// The rowversion given for an existing instance lets the update detect changes made
			// since load.
			if (null == inst)	attrs = new Attributes(mc);
			else				attrs = new Attributes(mc, m_rowversion);

			foreach(string key in m_attrs.Keys)
			{
				if ("Receiver" != key)
				{
					Config.Attribute a = new Config.Attribute(mc.AllMembersEx[key], m_attrs[key]);
					attrs.Add(a);
				}
			}

			bool conflict = false;
			if (null == inst)
			{
				// rule.m_id must identify an existing Rule instance, which becomes the owner of
				// the new action.
				Instance added = ctx.Cfg.addMemberInstance(ctx, 
					ctx.Cfg.getInstance(ctx, rule.m_id),
					ctx.Model.ModelClasses["Rule"].AllMembersEx["RuleActions"],
					mc, attrs);

				ctx.Cfg.addReference(ctx, added, 
					mc.AllMembersEx["Receiver"],
					getReceiverInstance(ctx, m_attrs["Receiver"]));

				// Reloading the added instance sets m_guid, m_id and m_rowversion, so a later save
				// on this object takes the update path.
				load(ctx, added);
			}
			else 
			{
				ctx.Cfg.updateAttributes(ctx, inst, attrs, out conflict);
			}

			if (conflict)
			{
				ApplicationException ex = new ApplicationException("An error occured while saving a rule: someone else has changed action of the rule during your editing time. Your changes haven't been saved.");
				throw ex;
			}

			// For an existing action, a receiver reference is added only when none exists; an
			// existing reference is not replaced here.
			if (null != inst && null == ctx.Cfg.getMemberInstance(ctx, inst, mc.AllMembersEx["Receiver"]))
			{
				// if the instance has been added by ConfigDB.addMemberInstance 
				// method, then it already has the reference to the AlertReceiver instance in the RuleAction 
				// instance's attributes

				ctx.Cfg.addReference(ctx, inst, 
					mc.AllMembersEx["Receiver"],
					getReceiverInstance(ctx, m_attrs["Receiver"]));
			}
		}

		/// <summary>
		/// Searches the AlertReceivers of the first root instance for a matching Name and returns
		/// the first match, or null if there is none. root[0] requires at least one root instance.
		/// </summary>
		internal Instance getReceiverInstance(ICfgContext ctx, string name)
		{
			Instance[] root = ctx.Cfg.getRootInstancesEx(ctx);
			Instance[] rs = ctx.Cfg.getMemberInstances(ctx, root[0], root[0].Class.AllMembers["AlertReceivers"]);
			foreach(Instance r in rs)
			{
				Attributes attrs = ctx.Cfg.getAttributes(ctx, r);
				if (attrs["Name"].Value == name)
					return r;
			}
			return null;
		}
	} // ActionDefinition
	
	
	/// <summary>
	/// One row of the affection summary, with ids held as decimal strings.
	/// </summary>
	public class Affection
	{
		public string	member = null;
		public string	site = null;
		public string	siteId = null;
		public string	entity = null;
		public string	entityId = null;
		public string	instance = null;
		public string	instanceId = null;

		public Affection()
		{
		}

	} // class Affection


	/// <summary>
	/// The result of load: rows in affectionsList, plus distinct counts of members, sites, entities
	/// and instances as decimal strings.
	/// </summary>
	public class Affections
	{
		internal RuleDefinition				m_rule = null;

		public System.Collections.ArrayList	affectionsList = null;
		public string 						members = null;
		public string 						sites = null;
		public string 						entities = null;
		public string 						instances = null;

		public Affections(RuleDefinition rule)
		{
			m_rule = rule; affectionsList = new System.Collections.ArrayList();
		}

		/// <summary>
		/// When loadMode is 1, scanning stops once the first affection has been recorded.
		/// </summary>
		internal void load(ICfgContext ctx, int loadMode)
		{
			System.Collections.Hashtable affectionsList = new System.Collections.Hashtable(); 
			System.Collections.Hashtable membersCount = new System.Collections.Hashtable(); 
			System.Collections.Hashtable sitesCount = new System.Collections.Hashtable(); 
			System.Collections.Hashtable entitiesCount = new System.Collections.Hashtable();
			System.Collections.Hashtable instancesCount = new System.Collections.Hashtable();

			XmlDocument rxdoc = new XmlDocument();
			// With no resolver, the operands XML cannot pull in external resources.
			rxdoc.XmlResolver = null;
			string ruleOperands =  m_rule.m_attrs["RuleOperands"];
			// Without operands, the list stays empty and the four counts stay null.
			if (null == ruleOperands) 
				return; // no operands
			rxdoc.LoadXml(ruleOperands);

			XmlNodeList members = rxdoc.DocumentElement.SelectNodes("/rule/member");
			foreach (XmlNode member in members)
			{
				string modelClass, modelMember;
				Utils.parseModelMember(member.InnerText, out modelClass, out modelMember);
				ModelClass mc = ctx.Model.ModelClasses[modelClass];
				Instance[] insts = ctx.Cfg.getClassInstances(ctx, mc, false); 
				// A class with no instances still yields one entry that carries only the member
				// name.
				if (0 == insts.Length)
				{
					// there isn't any instance of the class specified
					Utils.AffectionSet affSet = new Utils.AffectionSet();
					affSet.memberName = member.InnerText;
					// The count tables are used as sets, so only distinct keys matter.
					membersCount[affSet.memberName] = null;
					sitesCount[affSet.SiteName] = null;
					entitiesCount[affSet.EntityName] = null;
					instancesCount[affSet.InstanceName] = null;
					// Entries are keyed by AffectionSet.ToString, so entries with equal keys
					// collapse into one.
					affectionsList[affSet.ToString()] = affSet;
					continue;
				}

				foreach (Instance inst in insts)
				{
					Utils.AffectionSet affSet = new Utils.AffectionSet();
					// now add sensible data
					affSet.memberName = member.InnerText;
					membersCount[affSet.memberName] = null;
					Instance iSite = inst;
					// Climbs owners until a Site is reached or OwnerId is -1; in the latter case
					// the topmost owner stands in as the site.
					while ("Site" != iSite.Class.Name)
					{
						if (-1 == iSite.OwnerId)
							break;
						iSite = ctx.Cfg.getInstance(ctx, iSite.OwnerId);
					}
					Attributes attrsSite = ctx.Cfg.getAttributes(ctx, iSite);
					affSet.SiteName = attrsSite.DisplayAs;
					if (null != affSet.SiteName)
					{
						affSet.SiteId = iSite.Id;
						sitesCount[affSet.SiteName] = null;
						Instance ies = inst;
						while (null == ies.Class.ObjectiveEntity)
						{
							if (-1 == ies.OwnerId)
								break;
							ies = ctx.Cfg.getInstance(ctx, ies.OwnerId);
						}
						Attributes attrsEntity = ctx.Cfg.getAttributes(ctx, ies);
						affSet.EntityName = attrsEntity.DisplayAs;
						if (null != affSet.EntityName)
						{
							affSet.EntityId = ies.Id;
							entitiesCount[affSet.EntityName] = affSet.EntityName;
							Instance oe = inst;
							// For a collectable instance, the climb goes to the first
							// non-collectable owner, whose name then replaces the entity name.
							if (inst.Class.IsCollectable)
							{
								while (oe.Class.IsCollectable)
								{
									if (-1 == oe.OwnerId)
										break;
									oe = ctx.Cfg.getInstance(ctx, oe.OwnerId);
								}
								attrsEntity = ctx.Cfg.getAttributes(ctx, oe);
								affSet.EntityName = attrsEntity.DisplayAs;
								// An owner without a display name drops this instance from the
								// summary.
								if (null == affSet.EntityName)
									continue;
								affSet.EntityId = oe.Id;
								entitiesCount[affSet.EntityName] = affSet.EntityName;
							}
								
							Attributes attrsObject = ctx.Cfg.getAttributes(ctx, oe);
							affSet.InstanceName = attrsObject.DisplayAs;
							if (null != affSet.InstanceName)
							{
								affSet.InstanceId = oe.Id;
								instancesCount[affSet.InstanceName] = null;
								affectionsList[affSet.ToString()] = affSet;

								// The inner break ends this class's instances; the check after the
								// loop ends the scan of members.
								if (1 == loadMode)
									break;
							}
						}
					}
				}

				if (1 == loadMode && 0 < affectionsList.Count)
					break;
			}

			// Rows come out ordered by key.
			System.Collections.ArrayList sortArr = new System.Collections.ArrayList(affectionsList.Keys);
			sortArr.Sort();
			foreach(string key in sortArr)
			{
				Affection rule = new Affection();
				rule.member = ((Utils.AffectionSet)affectionsList[key]).memberName;
				rule.site = ((Utils.AffectionSet)affectionsList[key]).SiteName;
				rule.siteId = string.Format("{0}", ((Utils.AffectionSet)affectionsList[key]).SiteId);
				rule.entity = ((Utils.AffectionSet)affectionsList[key]).EntityName;
				rule.entityId = string.Format("{0}", ((Utils.AffectionSet)affectionsList[key]).EntityId);
				rule.instance = ((Utils.AffectionSet)affectionsList[key]).InstanceName;
				rule.instanceId = string.Format("{0}", ((Utils.AffectionSet)affectionsList[key]).InstanceId);
				this.affectionsList.Add(rule);
			}
			this.members = string.Format("{0}", getRealCount(membersCount));
			this.sites = string.Format("{0}", getRealCount(sitesCount));
			this.entities = string.Format("{0}", getRealCount(entitiesCount));
			this.instances = string.Format("{0}", getRealCount(instancesCount));
		}

		/// <summary>
		/// Counts keys other than "-"; for example, keys {"A", "-", "B"} give 2.
		/// </summary>
		private int getRealCount(System.Collections.Hashtable inTable)
		{
			int realCount = 0;
			foreach(string thing in inTable.Keys)
			{
				if (0 != thing.CompareTo("-"))
					realCount++;
			}
			return realCount;
		}

	} // Affections

}
