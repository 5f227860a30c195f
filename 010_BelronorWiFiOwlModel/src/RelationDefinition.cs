/*
 * Links a member to a target class through lists of member names for each side. The names are kept
 * as strings and turned into ModelClass and ModelMember objects on first access, using the model's
 * class table: the from side resolves against the class that the member refers to (its Class), and
 * the to side against ToClass.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for RelationDefinition.
	/// </summary>
	public class RelationDefinition
	{
		public bool DeleteChildren = false;
		private ModelProduct m_model;
		private ModelMember m_member;
		private ModelClass m_toClass = null;

		internal String m_className;
		internal ArrayList m_toMembers = null;
		internal ArrayList m_fromMembers = null;
		internal ArrayList m_toMembersNames = new ArrayList();
		internal ArrayList m_fromMembersNames = new ArrayList();
		internal string m_scopeClass = null;

		internal RelationDefinition(ModelProduct model, ModelMember member)
		{
			m_model = model;
			m_member = member;
		}

		public ModelClass ToClass
		{
			get 
			{
				// Cached once found; a missing class name leaves this null, so the lookup runs
				// again on the next call.
				if (m_toClass == null)
					m_toClass = m_model.ModelClasses[m_className];
				return m_toClass;
			}
		}

		public ArrayList FromMembers 
		{
			get 
			{
				// Built once: a name not found in AllMembers adds a null entry, and names added
				// after the first read are not seen.
				if (m_fromMembers == null)
				{
					m_fromMembers  = new ArrayList();
					for (int n = 0; n < m_fromMembersNames.Count; n++)
						m_fromMembers .Add(m_member.Class.AllMembers[(string)m_fromMembersNames[n]]);
				}
				return m_fromMembers ;
			}
		}

		public ArrayList ToMembers
		{
			get 
			{
				if (m_toMembers == null)
				{
					m_toMembers = new ArrayList();
					for (int n = 0; n < m_toMembersNames.Count; n++)
						m_toMembers.Add(ToClass.AllMembers[(string)m_toMembersNames[n]]);
				}
				return m_toMembers;
			}
		}

		public ModelClass ScopeClass
		{
			get 
			{
				// Looked up on every call, not cached.
				if (m_scopeClass == null)
					return null;
				else
					return m_model.ModelClasses[m_scopeClass];
			}
		}
	}
}
