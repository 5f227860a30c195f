/*
 * Holds one action's identifier, access rights (starting at Rights.rtAll), display text and
 * tooltip, and exposes its built-in definition read-only.
 */
using System;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for Action.
	/// </summary>
	public class Action
	{
		public string id = null;
		public Rights rights = Rights.rtAll;
		public string   text = null;
		public string tooltip = null;
		internal BuiltInDefinition builtIn = null;
		public BuiltInDefinition BuiltIn { get { return builtIn; } }
	}
}
