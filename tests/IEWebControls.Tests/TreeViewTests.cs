/*
 * Checks the TreeView web control. It builds nodes from TreeNodeSrc XML and renders them as nested
 * HTML with links, images and styles. It also keeps the nodes across a postback. Render writes any
 * control through an HtmlTextWriter into a string. PostBackTree exposes the protected view-state
 * methods. Its Reload saves the tree's state and loads it into a new tree with the same ID, as a
 * page round trip would.
 */
using System.IO;
using System.Web.UI;
using Microsoft.Web.UI.WebControls;
using Xunit;

namespace IEWebControls.Tests
{
	public class TreeViewTests
	{
		// TreeNodeSrc as MoveOU writes it; the second level uses lower-case names
		private const string Xml =
			"<TREENODES><treenode Text=\"Site &amp;nbsp;A\" ToolTip=\"a site\" NavigateUrl=\"MoveOU.aspx?idTo=1\" Target=\"_top\" NodeData=\"Site&amp;1\" ImageUrl=\"images\\icons\\site.gif\" Expanded=\"true\">" +
			"<treenode text=\"Bad\" navigateurl=\"javascript:alert('no');\" DEFAULTSTYLE=\"COLOR: RED\" nodedata=\"OU&amp;2\"/>" +
			"<treenode Text=\"Sub\" NodeData=\"OU&amp;3\"/></treenode></TREENODES>";

		private class PostBackTree : TreeView
		{
			public PostBackTree Reload() { PostBackTree t = new PostBackTree { ID = ID }; t.LoadViewState(SaveViewState()); return t; }
		}

		private static string Render(Control c)
		{
			StringWriter sw = new StringWriter();
			c.RenderControl(new HtmlTextWriter(sw));
			return sw.ToString();
		}

		[Fact]
		public void TreeNodeSrcXmlRendersNodesLinksAndImages()
		{
			TreeView tv = new TreeView { ID = "tvwCfg", TreeNodeSrc = Xml };
			tv.DataBind();
			// Nodes[0].Nodes[1] is the third treenode element, Sub; the lower-case Bad is
			// Nodes[0].Nodes[0].
			TreeNode sub = tv.Nodes[0].Nodes[1];
			Assert.Equal("OU&3", sub.NodeData);
			// A root node's Parent is the tree itself.
			Assert.Same(tv, tv.Nodes[0].Parent);
			// The selection is set by node index, so it needs a node that is already bound.
			tv.SelectedNodeIndex = sub.GetNodeIndex();

			string html = Render(tv);
			// Expanded="true" on the root renders as an open details element.
			Assert.Contains("<details open=\"open\">", html);
			// The backslashes in ImageUrl come out as forward slashes. The text "&nbsp;", stored
			// as &amp;nbsp; in the XML, is written without further escaping.
			Assert.Contains("<a href=\"MoveOU.aspx?idTo=1\" target=\"_top\" title=\"a site\"><img src=\"images/icons/site.gif\" alt=\"\" />Site &nbsp;A</a>", html);
			// Lower-case attribute names are read as well. DEFAULTSTYLE becomes a style attribute,
			// and the single quotes in the URL are encoded as &#39;.
			Assert.Contains("<a href=\"javascript:alert(&#39;no&#39;);\" style=\"COLOR: RED\">Bad</a>", html);
			// Sub has no NavigateUrl, so its link has no href, and as the selected node its li
			// gets the class selected.
			Assert.Contains("<li class=\"selected\"><a>Sub</a></li>", html);
		}

		[Fact]
		public void NodeWithNoIconAndNoExplanationRendersAsPlainLink()
		{
			// CfgExplorer sets ImageUrl to null for a class with no icon, ToolTip to null for one with no explanation
			TreeView tv = new TreeView { ID = "tvwCfg" };
			tv.Nodes.Add(new TreeNode { Text = "Unit", ImageUrl = null, ToolTip = null, NavigateUrl = "CfgExplorer.aspx?id=2" });
			// A null ImageUrl adds no img and a null ToolTip adds no title, leaving just the link.
			Assert.Contains("<a href=\"CfgExplorer.aspx?id=2\">Unit</a>", Render(tv));
		}

		[Fact]
		public void NodesSurvivePostBackAndAutoPostBackPostsTheNodeIndex()
		{
			PostBackTree tv = new PostBackTree { ID = "tvwRept", TreeNodeSrc = Xml };
			tv.DataBind();
			// Only the reloaded copy is checked, so the nodes must come from view state, not from
			// a second DataBind.
			PostBackTree back = tv.Reload();
			new Page().Controls.Add(back);
			// The tree is placed on a Page before AutoPostBack links are rendered.
			back.AutoPostBack = true;

			Assert.Equal("OU&2", back.Nodes[0].Nodes[0].NodeData);
			// Sub's index is 0.1, the second child of the first root, and its link posts that
			// index with the tree's ID.
			Assert.Contains("__doPostBack(&#39;tvwRept&#39;,&#39;0.1&#39;)\">Sub</a>", Render(back));
		}
	}
}
