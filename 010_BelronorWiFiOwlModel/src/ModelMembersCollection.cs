/*
 * Members by name, kept in insertion order; a duplicate name throws on add, and an unknown name
 * gives null from the indexer.
 */
namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for ModelMembersCollection.
	/// </summary>
	public sealed class ModelMembersCollection : ModelBaseCollection
	{
		internal void add(ModelMember member)
		{
			m_ht.Add(member.Name, member);
			m_values.Add(member);
		}

		public ModelMember this[string name]
		{ 
			get { return (ModelMember)m_ht[name]; }
		}
	}
}
