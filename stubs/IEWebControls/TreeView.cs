// Stand-in, not product code: Microsoft "IE WebControls" (Microsoft.Web.UI.WebControls.dll, 2002) is
// served by no registry. This is a small own TreeView/TreeNode/TreeNodeCollection with only the
// members the pages use. It renders nested lists (<details> open when Expanded) with links and
// images, reads TreeNodeSrc XML (<TREENODES><treenode Text=".." ...>, names case-insensitive),
// keeps its nodes in view state and, with AutoPostBack, posts the node index back on selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Microsoft.Web.UI.WebControls
{
	public class TreeNode
	{
		// node attributes by their TreeNodeSrc names, so XML in and out is one loop
		internal readonly Dictionary<string, string> Attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		internal TreeNodeCollection Owner;

		public TreeNode() { Nodes = new TreeNodeCollection(this); }

		private string Get(string name) { string v; return Attrs.TryGetValue(name, out v) && v != null ? v : string.Empty; }
		public string Text { get { return Get("Text"); } set { Attrs["Text"] = value; } }
		public string ToolTip { get { return Get("ToolTip"); } set { Attrs["ToolTip"] = value; } }
		public string NavigateUrl { get { return Get("NavigateUrl"); } set { Attrs["NavigateUrl"] = value; } }
		public string Target { get { return Get("Target"); } set { Attrs["Target"] = value; } }
		public string NodeData { get { return Get("NodeData"); } set { Attrs["NodeData"] = value; } }
		public string ImageUrl { get { return Get("ImageUrl"); } set { Attrs["ImageUrl"] = value; } }
		public bool Expanded { get { return string.Equals(Get("Expanded"), "true", StringComparison.OrdinalIgnoreCase); } set { Attrs["Expanded"] = value ? "true" : "false"; } }
		public TreeNodeCollection Nodes { get; private set; }

		/// <summary>The parent TreeNode, or the TreeView for a top node.</summary>
		public object Parent { get { return Owner == null ? null : Owner.Parent; } }

		/// <summary>Position in the tree, e.g. "0.2.1".</summary>
		public string GetNodeIndex()
		{
			string i = Owner == null ? "0" : Owner.IndexOf(this).ToString();
			TreeNode p = Parent as TreeNode;
			return p == null ? i : p.GetNodeIndex() + "." + i;
		}
	}

	public class TreeNodeCollection : IEnumerable
	{
		private readonly List<TreeNode> m_nodes = new List<TreeNode>();

		public TreeNodeCollection(object parent) { Parent = parent; }

		public object Parent { get; private set; }
		public int Count { get { return m_nodes.Count; } }
		public TreeNode this[int index] { get { return m_nodes[index]; } }
		public void Add(TreeNode node) { node.Owner = this; m_nodes.Add(node); }
		public void Clear() { m_nodes.Clear(); }
		public int IndexOf(TreeNode node) { return m_nodes.IndexOf(node); }
		public IEnumerator GetEnumerator() { return m_nodes.GetEnumerator(); }
	}

	public class TreeView : WebControl, IPostBackEventHandler
	{
		public TreeView() : base(HtmlTextWriterTag.Div) { Nodes = new TreeNodeCollection(this); }

		public TreeNodeCollection Nodes { get; private set; }
		public string SelectedNodeIndex { get { return (string)ViewState["SelectedNodeIndex"] ?? "0"; } set { ViewState["SelectedNodeIndex"] = value; } }
		public bool AutoPostBack { get { return ViewState["AutoPostBack"] is bool b && b; } set { ViewState["AutoPostBack"] = value; } }
		/// <summary>XML text, or a path/URL of an XML file, read into Nodes by DataBind.</summary>
		public string TreeNodeSrc { get { return (string)ViewState["TreeNodeSrc"]; } set { ViewState["TreeNodeSrc"] = value; } }

		/// <summary>Raised when a posted-back click selects a node (AutoPostBack).</summary>
		public event EventHandler SelectedIndexChange;

		public override void DataBind()
		{
			base.DataBind();
			string src = TreeNodeSrc;
			if (string.IsNullOrEmpty(src))
				return;
			XmlDocument doc = new XmlDocument();
			if (src.TrimStart().StartsWith("<"))
				doc.LoadXml(src);
			else
				doc.Load(Context != null && !src.Contains("://") ? Context.Server.MapPath(src) : src);
			Nodes.Clear();
			ReadNodes(doc.DocumentElement, Nodes);
		}

		private static void ReadNodes(XmlNode from, TreeNodeCollection into)
		{
			foreach (XmlNode x in from.ChildNodes)
			{
				if (x.NodeType != XmlNodeType.Element || !string.Equals(x.Name, "treenode", StringComparison.OrdinalIgnoreCase))
					continue;
				TreeNode node = new TreeNode();
				foreach (XmlAttribute a in x.Attributes)
					node.Attrs[a.Name] = a.Value;
				into.Add(node);
				ReadNodes(x, node.Nodes);
			}
		}

		private static void WriteNodes(XmlWriter w, TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				w.WriteStartElement("treenode");
				foreach (KeyValuePair<string, string> a in node.Attrs)
					w.WriteAttributeString(a.Key, a.Value ?? string.Empty);
				WriteNodes(w, node.Nodes);
				w.WriteEndElement();
			}
		}

		// the nodes travel in view state as TreeNodeSrc XML
		protected override object SaveViewState()
		{
			StringWriter sw = new StringWriter();
			using (XmlWriter w = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("TREENODES");
				WriteNodes(w, Nodes);
				w.WriteEndElement();
			}
			return new Pair(base.SaveViewState(), sw.ToString());
		}

		protected override void LoadViewState(object state)
		{
			Pair p = (Pair)state;
			base.LoadViewState(p.First);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml((string)p.Second);
			Nodes.Clear();
			ReadNodes(doc.DocumentElement, Nodes);
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			SelectedNodeIndex = eventArgument;
			// This stub raises SelectedIndexChange with EventArgs.Empty through a plain
			// EventHandler. The library's event gives TreeViewSelectEventArgs instead, which
			// carries the old and the new node index.
			if (SelectedIndexChange != null)
				SelectedIndexChange(this, EventArgs.Empty);
		}

		protected override void RenderContents(HtmlTextWriter w)
		{
			RenderNodes(w, Nodes, null);
		}

		private void RenderNodes(HtmlTextWriter w, TreeNodeCollection nodes, string prefix)
		{
			if (nodes.Count == 0)
				return;
			w.RenderBeginTag(HtmlTextWriterTag.Ul);
			for (int i = 0; i < nodes.Count; i++)
			{
				TreeNode node = nodes[i];
				string index = prefix == null ? i.ToString() : prefix + "." + i;
				if (index == SelectedNodeIndex)
					w.AddAttribute(HtmlTextWriterAttribute.Class, "selected");
				w.RenderBeginTag(HtmlTextWriterTag.Li);
				if (node.Nodes.Count > 0)
				{
					if (node.Expanded)
						w.AddAttribute("open", "open");
					w.RenderBeginTag("details");
					w.RenderBeginTag("summary");
				}
				if (AutoPostBack && Page != null)
					w.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, index));
				else if (node.NavigateUrl.Length > 0)
				{
					w.AddAttribute(HtmlTextWriterAttribute.Href, node.NavigateUrl);
					if (node.Target.Length > 0)
						w.AddAttribute(HtmlTextWriterAttribute.Target, node.Target);
				}
				if (node.ToolTip.Length > 0)
					w.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
				string style;
				if (node.Attrs.TryGetValue("DefaultStyle", out style))
					w.AddAttribute(HtmlTextWriterAttribute.Style, style);
				w.RenderBeginTag(HtmlTextWriterTag.A);
				if (node.ImageUrl.Length > 0)
				{
					w.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(node.ImageUrl.Replace('\\', '/')));
					w.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
					w.RenderBeginTag(HtmlTextWriterTag.Img);
					w.RenderEndTag();
				}
				// Text is HTML already: the pages encode it themselves
				w.Write(node.Text);
				w.RenderEndTag();
				if (node.Nodes.Count > 0)
				{
					w.RenderEndTag();
					RenderNodes(w, node.Nodes, index);
					w.RenderEndTag();
				}
				w.RenderEndTag();
			}
			w.RenderEndTag();
		}
	}
}
