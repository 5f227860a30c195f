/*
 * Describes one member of a model class. Its base is the same-named member declared by the nearest
 * ancestor of its owner class, found once and cached. Most getters treat null, dtNull, dtNone or
 * false as unset and then ask the base, so a derived declaration only has to state what it
 * changes. Class and ReferenceToClass resolve class names against the same ModelProduct that the
 * owner belongs to.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Class handling member definitions.
	/// </summary>
	public class ModelMember
	{
		internal string name;
		internal string className;
		/// <summary>
		/// dtNull means no type of its own, so MemberType is taken from up the base chain.
		/// </summary>
		internal Type memberType = Type.dtNull;
		internal string context = null;

		// Member definition #
		internal string title = null;
		internal bool isArray = false;
		internal bool isRequired = false;
		internal bool isReadOnly = false;
		internal bool isUsedInCollector = false;
		internal bool isNeededForNew = false;
		internal MemberDefinitionType definitionType = MemberDefinitionType.dtNone;
		/// <summary>
		/// -1 is the starting value and is returned as it is, with nothing inherited from a base.
		/// </summary>
		internal long defaulGatheringInterval = -1;		// gathering interval #
		internal string customSave = null;
		internal string explanation = null;		// tooltip tag #
		internal ModelCollection commands = null;

		// Format definition #
		internal string format = null;
		internal string defaultValue = null;
		internal DefaultValueType typeOfTheDefault = DefaultValueType.dtValue;
		internal string defaultListValue = null;
		internal ModelCollection listValues = null;
		internal PresenceOfValue acceptableMin = null;
		internal PresenceOfValue acceptableMax = null;
		internal string resetInterval = null;
		internal bool reportsSupplying = false;

		// Tool parameter definition#
		public string TypeUnits = null;
		public string TypeFormatString = null;

		// Navigation control definition ? #
		public ModelMember ClassNameMember = null;				// Name of class to which this member is anchored

		// Visual attribute's definition #
		internal string icon = null;
		internal string tips = null;
		
		// Member's aspects #
		internal bool isPassword = false;

		// actions #
		public Size size = null;
		public OrderDefinition order = null;
		public bool notForReplication = false;
		public bool notEditable = false;
		public bool hasOnPostSaveAction = false;
		internal ModelCollection actions = null;

		// wcm #
		internal bool isStorageProtected = false;

		// proxy tree item #
		internal ProxyItemType proxyTreeItem = ProxyItemType.ptAlwaysExixts;

		// reference to cardinality #
		internal ModelMember m_cardinalityMember = null;
		private ModelClass m_ownerClass = null;
		private ModelClass m_cls = null;
		private ModelProduct m_model;
		internal string referenceToClass = null;

		// replacement's aspects #
		private bool bBaseIsKnown = false;
		private ModelMember baseMember = null;
		internal bool isReplaceable = false;
		internal ModelMember rootBase = null;
		internal bool keyExists = false;
		internal Hashtable relationList = null;

		/// <summary>
		/// Size and order are created here so that they never start null; every other reference
		/// field stays null until it is set.
		/// </summary>
		public ModelMember(ModelProduct model, ModelClass ownerClass) 
		{
			m_ownerClass = ownerClass;
			m_model = model;
			size = new Size();
			order = new OrderDefinition();
		}

		public Type MemberType
		{
			get 
			{
				if (memberType != Type.dtNull)
					return memberType;
				else
				{
					if (Base != null)
						return Base.MemberType;
					else
						return Type.dtNull;
				}
			}
		}

		public bool IsPrimitive
		{
			get
			{
				// Anything but dtComposite counts as primitive, dtNull included, which is what
				// MemberType gives when no member in the chain has a type.
				if (MemberType == Type.dtComposite)
					return false;
				else
					return true;
			}
		}

		public string Name
		{
			get {return name;}
		}

		public string ClassName
		{
			get 
			{
				if (className != null)
					return className;
				else 
				{
					if (Base != null)
						return Base.ClassName;
					else
						return null;
				}
			}
		}

		public string Context
		{
			get {return context;}
		}

		public string Title
		{
			get 
			{
				if (title == null)
				{
					// When no member up the chain has a title, the member's own name is used.
					if (Base != null)
						return Base.Title;
					else
						return name;
				}
				else
					return title;
			}
		}

		public bool IsArray
		{
			get 
			{
				// Flags inherit in one direction only: true here or in any base gives true, so a
				// derived member cannot switch off a flag that its base sets.
				if (isArray)
					return isArray;
				else 
				{
					if (Base != null)
						return Base.IsArray;
					else
						return false;
				}
			}
		}

		public bool IsRequired
		{
			get 
			{
				if (isRequired)
					return isRequired;
				else 
				{
					if (Base != null)
						return Base.IsRequired;
					else
						return false;
				}
			}
		}

		public bool IsReadOnly
		{
			get 
			{
				if (isReadOnly)
					return isReadOnly;
				else 
				{
					if (Base != null)
						return Base.IsReadOnly;
					else
						return false;
				}
			}
		}

		public bool IsUsedInCollector
		{
			get {return isUsedInCollector;}
		}

		public bool IsNeededForNew
		{
			get 
			{
				if (isNeededForNew)
					return isNeededForNew;
				else 
				{
					if (Base != null)
						return Base.IsNeededForNew;
					else
						return false;
				}
			}
		}

		public MemberDefinitionType DefinitionType
		{
			get 
			{
				// dtNone counts as unset, and the first value other than dtNone up the chain is
				// returned.
				if (definitionType != MemberDefinitionType.dtNone)
					return definitionType;
				else 
				{
					if (Base != null)
						return Base.DefinitionType;
					else
						return MemberDefinitionType.dtNone;
				}
			}
		}

		public long DefaulGatheringInterval
		{
			get {return defaulGatheringInterval;}
		}

		public string CustomSave
		{
			get {return customSave;}
		}

		public string Explanation
		{
			get 
			{
				if (explanation != null)
					return explanation;
				else if (Base != null)
					return Base.Explanation;
				else 
					return null;
			}
		}

		public ModelCollection Commands
		{
			get {return commands;}
		}

		public string Format
		{
			get 
			{
				if (format != null)
					return format;
				else if (Base != null)
					return Base.Format;
				else 
					return null;
			}
		}

		public string DefaultValue
		{
			get {return defaultValue;}
		}

		public DefaultValueType TypeOfTheDefault
		{
			get {return typeOfTheDefault;}
		}

		public string DefaultListValue
		{
			get {return defaultListValue;}
		}

		public ModelCollection ListValues
		{
			get {return listValues;}
		}

		public PresenceOfValue AcceptableMin
		{
			get {return acceptableMin;}
		}

		public PresenceOfValue AcceptableMax
		{
			get {return acceptableMax;}
		}

		public string ResetInterval
		{
			get {return resetInterval;}
		}

		public override string ToString()
		{
			return name;
		}

		public static string TypeToString(Type type)
		{
			// Maps each listed type to a fixed text; any other value, dtNull included, gives
			// "Undefined".
			if (type == Type.dtBoolean)
				return "boolean";
			else if (type == Type.dtComposite)
				return "Composite";
			else if (type == Type.dtDateTime)
				return "datetime";
			else if (type == Type.dtDouble)
				return "double";
			else if (type == Type.dtInt)
				return "int";
			else if (type == Type.dtSmallInt)
				return "smallint";
			else if (type == Type.dtTinyInt)
				return "tinyint";
			else if (type == Type.dtBigInt)
				return "bigint";
			else if (type == Type.dtIp)
				return "ip";
			else if (type == Type.dtMac)
				return "mac";
			if (type == Type.dtString)
				return "string";
			else
				return "Undefined";
		}

		public string MemberTypeToString
		{
			get {return TypeToString(MemberType);}
		}

		public bool ReportsSupplying
		{
			get 
			{
				if (reportsSupplying)
					return true;
				else if (Base != null)
					return Base.ReportsSupplying;
				else 
					return false;
			}
		}

		public string Icon
		{
			get 
			{
				if (icon != null)
					return icon;
				else if (Base != null) 
					return Base.Icon;
				else 
					return null;
			}
		}

		public string Tips
		{
			get 
			{
				if (tips != null)
					return tips;
				else if (Base != null) 
					return Base.tips;
				else 
					return null;
			}
		}

		public bool IsPassword
		{
			get {return isPassword;}
		}

		public ModelCollection Actions
		{
			get {return actions;}
		}

		public bool IsStorageProtected
		{
			get {return isStorageProtected;}
		}

		public ProxyItemType ProxyTreeItem
		{
			get {return proxyTreeItem;}
		}

		public ModelMember CardinalityMember
		{
			get {return m_cardinalityMember;}
		}

		public ModelClass OwnerClass
		{
			get {return m_ownerClass;}
		}

		public ModelClass Class
		{
			get 
			{
				// Cached once found; an unknown name leaves m_cls null, so the lookup runs again
				// on the next call.
				if (m_cls == null && ClassName != null)
					m_cls = m_model.ModelClasses[ClassName];
				return m_cls;
			}
		}

		public ModelMember Base
		{
			get 
			{
				if (bBaseIsKnown)
					return baseMember;
				else
				{
					// The flag is set before the search, so a null result is cached too, and base
					// classes changed later are not seen.
					bBaseIsKnown = true;
					if (OwnerClass != null)
					{
						// Looks only at each ancestor's own declarations, nearest first: if member
						// X of C : B : A is also declared in B and in A, B's X becomes the base.
						for (ModelClass mc = OwnerClass.BaseClass; mc != null; mc = mc.BaseClass)
						{
							ModelMember mm = mc.ClassMembers[Name];
							if (mm != null)
							{
								baseMember = mm;
								return baseMember;
							}
						}
						baseMember = null;
						return baseMember;
					}
					else
					{
						baseMember = null;
						return baseMember;
					}
				}
			}
		}

		public bool IsReplaceable
		{
			get 
			{
				if (isReplaceable)
					return true;
				else if (Base != null)
					return Base.IsReplaceable;
				else
					return false;
			}
		}

		public ModelMember RootBase
		{
			get 
			{
				// Returns the first member, from here upward, whose own isReplaceable is set, or
				// the top of the chain if none is: if only B's X is replaceable, C's X gives B's
				// X.
				if (isReplaceable)
					return this;
				else if (Base != null)
					return Base.RootBase;
				else
					return this;
			}
		}

		public bool KeyExists
		{
			// Not inherited; ModelClass.getAllMembers uses it to keep replaceable members in
			// AllMembers.
			get {return keyExists;}
		}

		public Hashtable RelationList
		{
			get 
			{
				// Taken from the nearest member up the chain that has a relation list, or null if
				// none has one.
				if (relationList != null)
					return relationList;
				else
				{
					if (Base != null)
						return Base.RelationList;
					else
						return null;
				}
			}
		}

		public ModelClass ReferenceToClass
		{
			get 
			{
				// Looked up by name on every call, not cached; an unknown name gives null.
				if (referenceToClass != null)
					return m_model.ModelClasses[referenceToClass];
				else
					return null;
			}
		}
	}
}
