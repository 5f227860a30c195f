using System.Xml;
using System.Collections;
using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Actions
{
	/// <summary>
	/// Represents a collections of actions. Used to parse a reoprt node.
	/// </summary>
	public class Actions : Hashtable
	{
		internal Actions(XmlNode node, ParseContext ctx)
		{
			// A missing actions node gives an empty collection.
			if (node == null)
				return;

			XmlNodeList actionNodes = node.SelectNodes("action");
			// Each action needs a unique name attribute; duplicates throw from Hashtable.Add.
			foreach(XmlNode aNode in actionNodes)
				Add(aNode.Attributes["name"].Value, ctx.parseActionNode(aNode));
		}

		#region interface

		/// <summary>
		/// Simple type casting get accessor
		/// </summary>
		public new Action this[string name]
		{
			get
			{
				// Returns null for an unknown name.
				return base[name] as Action;
			}
		}
		#endregion
	}
}
