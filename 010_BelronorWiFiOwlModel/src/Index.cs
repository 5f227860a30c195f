/*
 * Describes an index by id and a unique flag, with its members kept both as objects and as names;
 * both member lists start null, and the properties only read them.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for Index.
	/// </summary>
	public class Index
	{
		public string id = null;
		public bool   unique = false;
		internal ArrayList indexMembers = null;
		internal string[] indexMembersNames = null;

		public Index()
		{
			id = null; unique = false; indexMembers = null; indexMembersNames = null;
		}

		public string[] IndexMembersNames { get { return indexMembersNames; } }
		public ArrayList IndexMembers { get { return indexMembers; } }
	}
}
