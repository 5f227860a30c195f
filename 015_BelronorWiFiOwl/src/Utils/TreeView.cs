/*
 * Helpers for Microsoft.Web.UI.WebControls.TreeView. They select a node after expanding its
 * collapsed ancestors, search by NodeData depth-first, and choose which node to select when a node
 * is removed.
 */
using System;
using System.Web.UI;
using Microsoft.Web.UI.WebControls;

namespace Belronor.WiFiOwl.Utils
{
	public class TreeView
	{
		public TreeView()
		{}

		public static void setSelectedNode(Microsoft.Web.UI.WebControls.TreeView tv, TreeNode node)
		{
			if (node == null)
				throw new Exception("Configurable parameter can not be found!");
			TreeNode par = node.Parent as TreeNode;
			while (par != null)
			{
				if (!par.Expanded)
					par.Expanded = true;
				par = par.Parent as TreeNode;
			}
			tv.SelectedNodeIndex = node.GetNodeIndex();
		}

		public static TreeNode getNodeByData(Microsoft.Web.UI.WebControls.TreeView tvw, string data)
		{
			return _getNodeByData(tvw.Nodes, data);
		}

		public static TreeNode getNodeByData(TreeNode fromNode, string data)
		{
			return _getNodeByData(fromNode.Nodes, data);
		}

		/// <summary>
		/// Preorder search: each node is tested before its children, and the first match is
		/// returned. Searching "b" in [a[b], b] returns the child of a. It returns null when
		/// nothing matches.
		/// </summary>
		private static TreeNode _getNodeByData(TreeNodeCollection colNodes, string data)
		{
			TreeNode exruVal;
			foreach (TreeNode node in colNodes)
			{
				if (node.NodeData == data)
					return node;
				if (node.Nodes.Count > 0)
				{
					exruVal = _getNodeByData(node.Nodes, data);
					if (exruVal != null)
						return exruVal;
				}
			}
			return null;
		}

		/*
		 * Locates node, which will be expanded, when selected node remove
		 * 
		*/
		public static TreeNode getSubstNode(Microsoft.Web.UI.WebControls.TreeView tv, TreeNode node)
		{
			TreeNode beforeNode = null;
			TreeNodeCollection siblings = (node.Parent is TreeNode) ? ((TreeNode)node.Parent).Nodes : tv.Nodes;
			foreach (TreeNode n in siblings)
			{
				if (n == node)
					break;
				else
					beforeNode = n;
			}

			if (beforeNode == null)
			{
				foreach (TreeNode n in siblings)
				{
					if (n != node)
					{
						beforeNode = n;
						break;
					}
				}
			}

			if (beforeNode == null)
				beforeNode = node.Parent as TreeNode;
			return beforeNode;
		}
	}
}
