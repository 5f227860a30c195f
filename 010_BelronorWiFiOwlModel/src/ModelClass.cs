/*
 * Describes one model class: its own settings, its own members and a single base class, which it
 * finds by name through the owning ModelProduct. Several getters treat a null value, -1 or an
 * empty collection as unset and take the base class's value instead, so settings inherit along the
 * chain. The member views walk that chain from the root down, keep the first declaration of each
 * name, and are cached on first use.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for Class. 
	/// </summary>
	public class ModelClass
	{
		public ModelProduct Model = null;

		internal string name = null;
		internal string objectiveEntity = null;
		internal bool hasTimestamp = false;
		internal string explanation = null;
		internal string icon = null;
		internal string tips = null;

		internal ModelMembersCollection classMembers = null;
		internal ModelMembersCollection allMembers = null;
		internal ModelMembersCollection allMembersEx = null;

		internal ModelCollection displayAsMembers = null;
		internal ModelCollection descriptionMembers = null;
		internal ModelCollection uniqueMembers = null;
		internal string baseClass = null;
		internal ModelCollection heirs = null;
		internal ModelCollection parents = null;

		// Class definition for the Collector model #
		internal bool isCollectable = false;
		internal string title = null;
		/// <summary>
		/// -1 means not set here; UniqueMode then inherits from the base class, and a root class
		/// with -1 reports 0.
		/// </summary>
		internal int uniqueMode = -1;
		internal ModelCollection tools = null;
		internal ModelCollection indexes = null;
		private ModelClass[] baseClassQueue;

		/// <summary>
		/// Only the model is set; the collections stay null and must be assigned before the getters
		/// that read Count or enumerate them are used.
		/// </summary>
		public ModelClass(ModelProduct model)
		{
			this.Model = model;
		}

		public string Name
		{
			get { return name;}
		}

		public string ObjectiveEntity
		{
			get 
			{
				if (objectiveEntity == null)
				{
					if (BaseClass != null)
						return BaseClass.ObjectiveEntity;
					else
						return null;
				}
				else
					return objectiveEntity;
			}
		}

		public bool HasTimestamp
		{
			get { return hasTimestamp;}
		}

		public string Explanation
		{
			get {return explanation;}
		}

		public string Icon
		{
			get 
			{
				if (icon == null)
				{
					if (BaseClass != null)
						return BaseClass.Icon;
					else
						return null; 
				}
				else
					return icon;
			}
		}

		public string Tips
		{
			get 
			{
				if (tips == null)
				{
					if (BaseClass != null)
						return BaseClass.tips;
					else
						return null; 
				}
				else
					return tips;
			}
		}

		public ModelMembersCollection ClassMembers
		{
			get {return classMembers;}
		}

		public ModelCollection DisplayAsMembers
		{
			get 
			{
				// An empty own collection counts as unset, so the first class up the chain with a
				// non-empty one wins; a root class returns its own collection even when empty.
				if (displayAsMembers.Count > 0)
					return displayAsMembers;
				else if (BaseClass == null)
					return displayAsMembers;
				else
					return BaseClass.DisplayAsMembers;
			}
		}

		public ModelCollection DescriptionMembers
		{
			get 
			{
				if (descriptionMembers.Count > 0)
					return descriptionMembers;
				else if (BaseClass == null)
					return descriptionMembers;
				else
					return BaseClass.DescriptionMembers;
			}
		}

		public ModelCollection UniqueMembers
		{
			get 
			{
				if (uniqueMembers.Count > 0)
					return uniqueMembers;
				else if (BaseClass == null)
					return uniqueMembers;
				else
					return BaseClass.UniqueMembers;
			}
		}

		public ModelClass BaseClass
		{
			get 
			{
				// Resolved by name on every call; a name missing from the class table gives null,
				// which ends the chain as if there were no base.
				if (baseClass == null)
					return null;
				else
					return Model.ModelClasses[baseClass];
			}
		}

		public bool IsInstanceOfClass(string name)
		{
			ModelClass mc = this;
			// A class is an instance of itself and of each ancestor: for C : B : A,
			// IsInstanceOfClass("A") is true, while an unknown name walks past the root and gives
			// false.
			while ((mc != null) && (name != mc.Name))
				mc = mc.BaseClass;
			return mc != null;
		}

		public ModelCollection Heirs
		{
			get {return heirs;}
		}
		
		public ModelCollection Parents
		{
			get {return parents;}
			set {parents = value;}
		}

		public ModelMembersCollection AllMembers
		{
			get 
			{
				if (allMembers != null)
					return allMembers;
				else
				{
					allMembers = getAllMembers(false); 
					return allMembers;
				}
			}
		}

		public ModelMembersCollection AllMembersEx
		{
			get 
			{
				// cache handling #
				if (allMembersEx != null)
					return allMembersEx;
				// No name is added twice: the first pass takes only names absent from AllMembers,
				// the second takes AllMembers, and the third checks allMembersEx first.
				allMembersEx = new ModelMembersCollection();
				
				// non-replaceable members #
				foreach (ModelMember mm in classMembers)
					if (AllMembers[mm.Name] == null)
						allMembersEx.add(mm);

				// replaceable members which exist as AllMembers inherently #
				foreach (ModelMember mm in AllMembers)
					allMembersEx.add(mm);

				// replaceable members which doesn't exist as AllMembers inherently #
				foreach (ModelMember mm in getAllMembers(true)) 	// All members including abstract
					if (allMembersEx[mm.Name] == null)
						allMembersEx.add(mm);

				return allMembersEx;
			}
		}

		private ModelMembersCollection getAllMembers(bool includingAbstract)
		{		
			ModelMembersCollection mmCol = new ModelMembersCollection();

			// maxn counts the steps to the root; for each n the inner loop climbs n steps again,
			// so for C : B : A it visits A, then B, then C. Because a name is added only once, the
			// most basic declaration of a name wins.
			int maxn = 0;
			ModelClass mc = this;

			while (mc != null)
			{
				if (mc.BaseClass == null)
					break;
				else
					maxn++;
				mc = mc.BaseClass;
			}
			for (int n = maxn; n >= 0; n--)
			{
				int m = 0;
				mc = this;
				while (mc != null)
				{
					if (mc.BaseClass == null)
					{
						break;
					}
					else
					{
						if (m++ == n)
							break;
					}
					mc = mc.BaseClass;
				}
				foreach (ModelMember mm in mc.classMembers)
				{
					// Without includingAbstract, a replaceable member is kept only if its key
					// exists; when one is skipped, a same-named declaration further down may take
					// the slot.
					if (includingAbstract || !mm.IsReplaceable || mm.KeyExists)
					{
						if (mmCol[mm.Name] == null)
							mmCol.add(mm);
					}
				}
			}

			return mmCol;
		}

		public override string ToString()
		{
			return name;
		}

		public bool IsCollectable
		{
			get {return isCollectable;}
		}

		public string Title
		{
			get {return title;}
		}

		public int UniqueMode
		{
			get 
			{
				if (-1 == uniqueMode)
				{
					if (BaseClass != null)
						return BaseClass.UniqueMode; 
					else
						return 0; 
				}
				else
					return uniqueMode;
			}
		}
		

		public ModelCollection Tools
		{
			get {return tools;}
			set {tools = value;}
		}

		public ModelCollection Indexes
		{
			get {return indexes;}
		}

		public class descriptionItem
		{
			public string memberName;
			public string format;
			public ModelMember member = null;
		}

		public ModelClass[] BaseClassQueue
		{
			get 
			{
				if (baseClassQueue != null) return baseClassQueue;

				ArrayList list = new ArrayList();
				int r = 0;
				ModelClass mc = this;
				while (mc != null)
				{
					if (mc.BaseClass == null)
						break;
					else
						r++;
					mc = mc.BaseClass;
				}
				// For C : B : A, r is 2, so n = 2 picks A and n = 1 picks B, and C is then
				// appended, giving [A, B, C]; a root class gives just itself.
				for (int n = r; n >= 1; n--)
				{
					int m = 0;
					mc = this;
					while (mc != null)
					{
						if (mc.BaseClass == null)
							break;
						else 
						{
							if (m++ == n)
								break;
						}
						mc = mc.BaseClass;
					}
					// Adds the class n steps up, so each base class appears once from the root
					// down; this class is appended last.
					list.Add(mc);
				}
				list.Add(this);
				baseClassQueue = new ModelClass[list.Count];
				list.CopyTo(baseClassQueue);
				return baseClassQueue;
			}
		}
	}
}
