/*
 * Renders a context help page for the id in the request and chooses the rendering by the id's
 * prefix: "P_" ids are topics in an XML help index, "X_" ids are pages that list help elements,
 * and every other id goes to Element_Render. Element_Render handles model classes, HTML primitive
 * files, report templates and the two index pages. Every render method appends HTML to lblContent.
 * It also collects related ids in refs and ids to leave out in removeRefs. Page_Load removes the
 * removeRefs ids from refs after all rendering is done, looks up a title for each remaining id,
 * and binds them to the references repeater. The previous and next links come either from walking
 * the topic tree or from the order of the model classes.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Xml;
	using System.Text.RegularExpressions;
	using System.IO;
	using System.Configuration;

	using Belronor.WiFiOwl.RepEngine;
	using Belronor.WiFiOwl.RepEngine.Templates;
	using Belronor.WiFiOwl.Utils;
	using Model = Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.RepEngine.Actions;

	using wiLog = Belronor.WiFiOwl.CommonTools.Log;
	using WiLogLevel = Belronor.WiFiOwl.CommonTools.LogLevel;

	public class ContextHelp : GenericPage  
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblTitle;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblContent;
		protected System.Web.UI.WebControls.Repeater rptRefs;
		protected System.Web.UI.WebControls.Panel references;
		protected System.Web.UI.WebControls.HyperLink lnkPrevChapter;
		protected System.Web.UI.WebControls.HyperLink lnkNextChapter;

		/// <summary>
		/// Backing field for helpIndex, which parses help.xml once per page instance, on first use.
		/// Every XPath lookup on the page reuses that parsed document.
		/// </summary>
		private XmlDocument m_helpIndex;
		private XmlDocument helpIndex
		{
			get
			{
				if (this.m_helpIndex == null)
				{
					m_helpIndex = new XmlDocument();
					m_helpIndex.Load(GetHelpBasePath() + "help.xml");
				}
				return m_helpIndex;
			}
		}
		
		/// <summary>
		/// Ids of related help entries to list under the content. Entries keep the order in which
		/// they were first added, and duplicates are ignored.
		/// </summary>
		private SimpleUniqueList refs = new SimpleUniqueList();
		/// <summary>
		/// Ids to remove from refs just before binding, so that the topic or report being shown
		/// does not list itself.
		/// </summary>
		private SimpleUniqueList removeRefs = new SimpleUniqueList();

		private void Page_Load(object sender, System.EventArgs e)
		{
			int wiStartTime;
			// wiStartTime is passed to writeOk at the end. The early returns for unknown topics
			// and pages skip that closing log entry.
			wiLog.writeStart( out wiStartTime, WiLogLevel.LOG_DEBUG, "Start Page loading...");


			// The whole page is rebuilt from the help index on every request, so nothing is kept
			// in view state.
			this.EnableViewState = false;
			string id ="";

			lblTitle.InnerText = "";

			// When the query has no id, the page opens at topic "P_1".
			if (Request.Params["id"] == null)
			{
				id = "P_1";
			}
			else
			{
				id = Request.Params["id"];
			}
			id = id.Trim();

			lblContent.InnerText = "";

			XmlNode topicN;

			// IndexOf(...) == 0 tests for a prefix. The id is quoted by XPathLiteral, so quotes
			// inside the query value cannot change the XPath expression.
			if (id.IndexOf("P_") == 0)
			{
				topicN = helpIndex.SelectSingleNode(string.Format("//topic[attribute::ID={0}]",XPathLiteral(id)));
				// An unknown topic returns at once, with an empty title and content. The
				// references block is then left as declared in the markup.
				if (topicN == null)
				{
					return;
				}

				lblTitle.InnerText = topicN.Attributes["title"].Value;

				// Prev and next links are set only for topics, from the tree position; an empty id
				// disables the link.
				string prevID = CalcPrevTopic(id);
				if (prevID != string.Empty)
				{
					lnkPrevChapter.NavigateUrl = "ContextHelp.aspx?id="+prevID;
				}
				else
				{
					lnkPrevChapter.Enabled = false;
				}

				string nextID = CalcNextTopic(id);
				if (nextID != string.Empty)
				{
					lnkNextChapter.NavigateUrl = "ContextHelp.aspx?id="+nextID;
				}
				else
				{
					lnkNextChapter.Enabled = false;
				}

				Topic_Render(topicN);

			}
			else
			{
				if (id.IndexOf("X_") == 0)
				{
					topicN = helpIndex.SelectSingleNode(string.Format("//page[attribute::ID={0}]",XPathLiteral(id)));
					if (topicN == null)
					{
						return;
					}

					lblTitle.InnerText = topicN.Attributes["title"].Value;

					Page_Render(topicN);
				}
				else
				{
					// Element_Render may set the link URLs itself, as Config_Class_Render does.
					// Links that it leaves empty are disabled just below.
					Element_Render(id);	
				}

			
				if (lnkPrevChapter.NavigateUrl.Length == 0)
				{
					lnkPrevChapter.Enabled = false;
				}
				if (lnkNextChapter.NavigateUrl.Length == 0)
				{
					lnkNextChapter.Enabled = false;
				}
			}

			// Exclusions are applied only after every render step has run, so an id is dropped no
			// matter which was added first. Since the list holds each id once, a single Remove
			// takes it out completely.
			foreach(string rm in removeRefs)
			{
				refs.Remove(rm);
			}


			if (refs.Count != 0)
			{
				DataTable  dt = new DataTable();
				dt.Columns.AddRange(new DataColumn[]{new DataColumn("key", typeof(string)), new DataColumn("title", typeof(string))});


				// GetTitleById returns "unknown" for ids it cannot resolve, and those rows are
				// skipped. If every id fails, the repeater binds an empty table and the panel
				// stays visible.
				foreach(string refKey in refs)
				{
					string title = GetTitleById(refKey);
					if (title!="unknown")
					{
						dt.Rows.Add(new object[]{refKey, title});
					}
				}
				rptRefs.DataSource = dt.DefaultView;
				rptRefs.DataBind();
			}
			else
				references.Visible = false;

			lblTitle.InnerText = "  "+lblTitle.InnerText;

			wiLog.writeOk( wiStartTime, WiLogLevel.LOG_DEBUG, "End Page loading.");
		}


		/// <summary>
		/// An ArrayList whose Add skips items already present and returns the index of the existing
		/// copy. This page only adds items through Add.
		/// </summary>
		public class SimpleUniqueList: ArrayList
		{
			public override int Add(object item)
			{
				if (!Contains(item))
				{
					return base.Add (item);
				}
				else
				{
					return IndexOf(item);
				}
			}
		}
	
		/// <summary>
		/// Resolves a title by prefix. "P_" and "H_" ids match any element with that ID in the
		/// index. "R_" ids are split on slashes: one part opens a category and two parts open the
		/// template named by the second part, so "R_cat/tpl" opens "tpl". Three or more parts stay
		/// "unknown". "C_" ids index Model.ModelClasses by the rest of the id.
		/// </summary>
		protected string GetTitleById(string id)
		{
			string title="unknown";

			if ((id.IndexOf("P_", 0)==0) ||
				(id.IndexOf("H_", 0)==0))
			{
				XmlNode node = helpIndex.DocumentElement.SelectSingleNode(String.Format("//*[attribute::ID={0}]", XPathLiteral(id)));
				if (node != null)
				{
					title = node.Attributes["title"].Value;
				}
			}
			else if (id.IndexOf("R_", 0)==0)
			{
				String reportId = id.Remove(0, 2);
				String[] reportIdParts = reportId.Split(new char[]{'/','\\'});
				if (reportIdParts.Length==1)
				{
					IRTCategory cat = RTIndex.createRTCategory(reportIdParts[0]);
					if (cat!=null)
					{
						title = cat.Title;
					}
				}
				if (reportIdParts.Length==2)
				{
					IReportTemplate template = RTIndex.openReportTemplate(this.Model, reportIdParts[1]);
					if (template!=null)
					{
						title = template.Title;
					}
				}
			}
			else if (id.IndexOf("C_", 0)==0)
			{
				title = this.Model.ModelClasses[id.Remove(0, 2)].Name;
			}

			return title;
		}

		/// <summary>
		/// The setting is appended to the application root with no separator added. It must
		/// therefore end with a separator before "help.xml" or "&lt;id&gt;.htm" is added to it.
		/// </summary>
		protected string GetHelpBasePath()
		{
			string fullDir = HttpRuntime.AppDomainAppPath;
			string help_base_dir = ConfigurationSettings.AppSettings["help_base_dir"];
			help_base_dir = fullDir + help_base_dir;
			return help_base_dir;
		}

		/// <summary>
		/// XPath 1.0 string literals have no escape character. The value is wrapped in single
		/// quotes if it has no apostrophe, otherwise in double quotes if it has no double quote.
		/// Otherwise it becomes a concat() that is split at each apostrophe: a'b"c becomes
		/// concat('a',"'",'b"c').
		/// </summary>
		private static string XPathLiteral(string value)
		{
			if (value.IndexOf('\'') < 0)
			{
				return "'" + value + "'";
			}
			if (value.IndexOf('"') < 0)
			{
				return "\"" + value + "\"";
			}
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		/// <summary>
		/// Steps past siblings that are not topic elements, such as other elements, whitespace or
		/// comments, until a topic is found or the siblings run out. The result is that topic's ID,
		/// or empty.
		/// </summary>
		protected string GetFirstSiblingTopic(XmlNode node, int direction) // direction 1 - previous, other - next
		{
			string result = string.Empty;
			XmlNode tmpNode = node;
			do
			{
				if (direction == 1)
				{
					tmpNode = tmpNode.PreviousSibling;
				}
				else
				{
					tmpNode = tmpNode.NextSibling;
				}

			}
			while (tmpNode != null && tmpNode.Name != "topic");

			if (tmpNode != null)
			{
				result = tmpNode.Attributes["ID"].Value;
			}
			return result;
		}

		/// <summary>
		/// Climbs the ancestors until one has a following topic sibling and returns that sibling.
		/// This is the next topic after a subtree ends: from the last child of P_2 it reaches P_2's
		/// next sibling. It returns empty once the document node is passed.
		/// </summary>
		protected string GetFirstParentTopic(XmlNode node)
		{
			string result = string.Empty;
			
			XmlNode tmpNode = node;
			do
			{
				tmpNode = tmpNode.ParentNode;
			}
			while (tmpNode != null && GetFirstSiblingTopic(tmpNode, 2) == string.Empty);

			if (tmpNode != null)
			{
				result = GetFirstSiblingTopic(tmpNode, 2 );
			}
			return result;
		}

		/// <summary>
		/// Returns the last descendant topic in document order, which is the deepest topic at the
		/// end of the subtree, or the node's own ID if it has no descendant topics. For P_2 with
		/// children P_2_1 and P_2_2, where P_2_2 holds P_2_2_1, the result is P_2_2_1.
		/// </summary>
		protected string GetLastParentTopic(XmlNode node)
		{
			string result = string.Empty;
			XmlNodeList nodes = node.SelectNodes("descendant::topic");
			if (nodes.Count > 0)
			{
				result = nodes[nodes.Count-1].Attributes["ID"].Value;
			}
			if (result == string.Empty)
			{
				result = node.Attributes["ID"].Value;
			}
			return result;
		}

		/// <summary>
		/// Walks the tree in pre-order: first the first direct child, then the next sibling, then
		/// the next sibling of the nearest ancestor that has one. The caller must pass an ID that
		/// exists, because current is used without a null check.
		/// </summary>
		protected string CalcNextTopic(string currentTopic)
		{
			string result = string.Empty;
			XmlNode current = helpIndex.SelectSingleNode(string.Format("//topic[attribute::ID={0}]", XPathLiteral(currentTopic)));

			XmlNodeList topics = current.SelectNodes("./topic"); //subtopics
			if (topics.Count != 0)
			{
				result = topics[0].Attributes["ID"].Value;
			}
			else
			{
				result = GetFirstSiblingTopic(current, 2);
				if (result == string.Empty)
				{
					result = GetFirstParentTopic(current);
				}
			}

			return result;
		}

		/// <summary>
		/// The mirror image of CalcNextTopic: the previous topic is the last descendant of the
		/// previous sibling. When there is no previous sibling, the previous topic is the parent,
		/// but only if the parent is itself a topic element. A first topic at the top level
		/// therefore gets an empty result.
		/// </summary>
		protected string CalcPrevTopic(string currentTopic)
		{
			XmlNode current = helpIndex.SelectSingleNode(string.Format("//topic[attribute::ID={0}]", XPathLiteral(currentTopic)));
			
			string result = GetFirstSiblingTopic(current, 1);
			XmlNode siblingNode = null;
			if (result != string.Empty)
			{
				siblingNode = helpIndex.SelectSingleNode(string.Format("//topic[attribute::ID={0}]", XPathLiteral(result)));
				result = GetLastParentTopic(siblingNode);
			}
			// GetLastParentTopic falls back to the sibling's own ID, so an empty result here means
			// there was no previous sibling.
			if (result == string.Empty)
			{
				result = GetFirstSiblingTopic(current, 1);
				if (result == string.Empty)
				{
					if (current.ParentNode != null && current.ParentNode.Name=="topic")
					{
						result = current.ParentNode.Attributes["ID"].Value;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Dispatches an element id by prefix or exact name. Only the "C_" branch strips the
		/// prefix, and ids that match no branch render nothing.
		/// </summary>
		private void Element_Render(string id)
		{
			if(id.IndexOf("C_")==0)
			{
				//Знак "C_" обозначает класс
				Config_Class_Render(id.Remove(0, 2));
			}
			else if (id.IndexOf("P_")==0)
			{
				Topic_Render(id);
			}
			else if (id.IndexOf("H_")==0)
			{
				Primitive_Render(id);
			}
			else if (id.IndexOf("R_") == 0)
			{
				Report_Render(id);
			}
			else if (id=="IDX_R")
			{
				Report_Index_Render();
			}
			else if (id=="IDX_C")
			{
				Config_Index_Render();
			}
		}

		private void Page_Render(string id)
		{
			Page_Render(helpIndex.SelectSingleNode(String.Format("//page[attribute::ID={0}]", XPathLiteral(id))));
		}
	
		/// <summary>
		/// Renders each help-element child in document order, and each one appends to the same
		/// lblContent.
		/// </summary>
		private void Page_Render(XmlNode topicN)
		{
			XmlNodeList XMLElems = topicN.SelectNodes("help-element");
			foreach(XmlNode  xmlN in XMLElems)
			{
				Element_Render(xmlN.Attributes["hID"].Value);
			}
		}

		private void Topic_Render(string id)
		{
			Topic_Render(helpIndex.SelectSingleNode(String.Format("//topic[attribute::ID={0}]", XPathLiteral(id))));
		}

		/// <summary>
		/// A topic's body comes from its "content" attribute, which is either "index" or an element
		/// id, or else from its content child element. A topic with neither would make content
		/// null, so it must not reach this method. Only index and help-element children are
		/// rendered; all other children are ignored.
		/// </summary>
		private void Topic_Render(XmlNode topicN)
		{
			bool isIndex = false;
			// Keeps the topic from showing up among its own references, for example when a child's
			// link or an explicit reference points back to it.
			removeRefs.Add(topicN.Attributes["ID"].Value);
			if (topicN.Attributes["content"] != null)
			{
				switch(topicN.Attributes["content"].Value)
				{
					case "index":
						isIndex = true;
						Topic_Index_Render(topicN, false);
						break;
					default:
						Element_Render(topicN.Attributes["content"].Value);
						break;
				}
			}
			else
			{
				XmlNode content = topicN.SelectSingleNode("content");
				foreach(XmlNode xmlN in content.ChildNodes)
				{
					switch(xmlN.Name)
					{
						case "index":
							isIndex = true;
							Topic_Index_Render(topicN, false);
							break;
						case "help-element":
							Element_Render(xmlN.Attributes["hID"].Value);
							break;
						default:
							break;
					}
				}
			}
			// Explicit references come from the refID attribute of each reference child.
			XmlNodeList XMLElems = topicN.SelectNodes("reference/@refID");
			foreach(XmlNode  xmlN in XMLElems)
			{
				refs.Add(xmlN.Value.ToString());
			}

			// isIndex tells AutoReference that the child topics are already listed in the body.
			AutoReference(topicN, isIndex);
		}
	
		/// <summary>
		/// Writes one indented div per level, with a link for each direct child topic. The
		/// &amp;&amp; is evaluated before the ||, so a level recurses when the node itself has
		/// indexDepth="full" or when a caller passed full. The flag is then true for every level
		/// below it, so "full" on one topic lists its whole subtree.
		/// </summary>
		private void Topic_Index_Render(XmlNode topicN, bool full)
		{
			XmlNodeList XMLElems = topicN.SelectNodes("topic");
			if (XMLElems.Count == 0)
			{
				return;
			}
			else
			{
				lblContent.InnerHtml += "<DIV style=\"margin-left:20px;\">";
			}
			foreach(XmlNode  xmlN in XMLElems)
			{
				lblContent.InnerHtml += string.Format("<P>- <A href=\"ContextHelp.aspx?id={0}\" target=\"_top\">{1}</A></P>", xmlN.Attributes["ID"].Value, xmlN.Attributes["title"].Value);
				if( (topicN.Attributes["indexDepth"] != null) && (topicN.Attributes["indexDepth"].Value == "full") || full )
				{
					Topic_Index_Render(xmlN, true);
				}
			}
			lblContent.InnerHtml += "</DIV>";
		}

		/// <summary>
		/// Turns a topic ID into the matching primitive ID by replacing its first character, so
		/// "P_3_1" becomes "H_3_1".
		/// </summary>
		private void Topic_Self_Render(XmlNode topicN)
		{
			string hID = topicN.Attributes["ID"].Value;
			hID = "H"+hID.Remove(0,1);
			Primitive_Render(hID);
		}

		private void Config_Index_Render()
		{
			lblContent.InnerHtml += "<p class=\"p-title\"><b>Model classes list:</b></p><div style=\"margin-left:40px\">";
			
			foreach(Model.ModelClass modelClass in Model.ModelClasses)
			{
				lblContent.InnerHtml += string.Format("<P><A href=\"ContextHelp.aspx?id=C_{0}\" target=_top>{0}</A></P>", modelClass.Name);
			}
			lblContent.InnerHtml += "</div>";
		}

		/// <summary>
		/// Uses the member's Name when its Title is empty.
		/// </summary>
		private string getMemberTitle(Model.ModelMember modelMember)
		{
			if (modelMember.Title != string.Empty) return modelMember.Title;
			else return modelMember.Name;
		}

		// method for checking memebers where notEditable flag was set wrong	
		private bool isHaveWrongNotEditableFlag(Model.ModelMember modelMember)
		{
			if (modelMember.Name == "WebAccounts")
			{
				return true;
			}
			else
			{
				return false;
			} 
		}

		/// <summary>
		/// Renders one model class and sets the navigation links itself, with fixed topics used as
		/// fallbacks at either end of the class list. The page title is set only when nothing has
		/// set it yet; inside a topic or page the class gets a subheading instead. Configurable
		/// members that can be edited are listed first, then incoming members whose names contain
		/// no "$". In each group, members that are not properties come before property members.
		/// </summary>
		private void Config_Class_Render(string className)
		{	
			refs.Add("P_8");
			refs.Add("P_8_1");

			Model.ModelClass prev = null;
			Model.ModelClass next = null;
			bool nextTrue = false;
			 
			// prev is the last class seen before the match, and next is the class right after it.
			// With classes A, B and C and className B, prev is A and next is C. If className
			// matches nothing, prev ends as C and next stays null.
			foreach (Model.ModelClass temp in Model.ModelClasses)
			{
				if (nextTrue)
				{
					next = temp;
					break;
				}
				 
				if (temp.Name == className)
				{
					nextTrue = true;
				}   
				else 
				{
					prev = temp;
				}
			}
			 

			if (prev != null)
			{
				lnkPrevChapter.NavigateUrl = "ContextHelp.aspx?id=C_" + prev.Name;
			}
			else
			{
				lnkPrevChapter.NavigateUrl = "ContextHelp.aspx?id=P_6_1_1";
			}
	 
			if (next != null)
			{
				lnkNextChapter.NavigateUrl = "ContextHelp.aspx?id=C_" + next.Name;
			} 
			else
			{
				lnkNextChapter.NavigateUrl = "ContextHelp.aspx?id=P_6_1_2";
			}

			// When the class is missing, only the links, the fixed references and the trailing
			// primitive are rendered.
			Model.ModelClass modelClass = 	Model.ModelClasses[className];

			if (modelClass != null)
			{
                if (lblTitle.InnerText == "")
				{
					lblTitle.InnerText = "Class "+modelClass.Name;
					lblContent.InnerHtml += "<DIV class=\"p-title\">Description:</DIV>";
                }
				else
				{
					lblContent.InnerHtml += string.Format("<DIV class=\"p-title\">Model class: {0}</DIV>", modelClass.Name);
				}
 
				lblContent.InnerHtml += "<DIV style=\"margin-left:20px\">";
				lblContent.InnerHtml += string.Format("<P>{0}</P><br>", modelClass.Explanation); 
				lblContent.InnerHtml += "</DIV><P><b></b><DIV style=\"margin-left:20px\">";

				string selfMembers = "";
				string rightMembers = "";

				foreach(Model.ModelMember modelMember in Utils.Model.orderMembers(modelClass.AllMembersEx))
				{
					if (modelMember.DefinitionType == Belronor.WiFiOwl.Model.MemberDefinitionType.Configurable)
					{
						if (!modelMember.notEditable || isHaveWrongNotEditableFlag(modelMember))
						{
							string memberDescription = string.Format("<P><B><I>{0}</I></B></P><DIV style=\"margin-left:20px\">{1}</DIV>", getMemberTitle(modelMember), modelMember.Explanation);
							// Each property member also adds a reference to its member's Class.
							if (modelMember.MemberType == Belronor.WiFiOwl.Model.Type.property)
							{
								refs.Add("C_"+modelMember.Class.Name);
								rightMembers += memberDescription;
							}
							else
							{
								selfMembers += memberDescription;
								// AlertReceiver classes get an extra fixed entry right after
								// SnmpAddresses.
								if( modelMember.Name == "SnmpAddresses" && modelClass.IsInstanceOfClass("AlertReceiver") ) 
								{
									selfMembers += string.Format("<P><B><I>{0}</I></B></P><DIV style=\"margin-left:20px\">{1}</DIV>", "SNMP version",
										"A version of SNMP (Simple Network Management Protocol) which should be used for raising SNMP traps.");
								}
							}		

						}
					}
				}
				// The section heading is written only when some member qualified. The buffers are
				// then cleared so the incoming section starts empty.
				if (selfMembers != "" || rightMembers != "")
				{
					lblContent.InnerHtml += "<P><B>Configurable members:</B>"+"<DIV style=\"margin-left:20px\">";
					lblContent.InnerHtml += selfMembers;
					lblContent.InnerHtml += rightMembers;
					selfMembers = "";
					rightMembers="";
				}


				foreach(Model.ModelMember modelMember in Utils.Model.orderMembers(modelClass.AllMembersEx))
				{
					if (modelMember.DefinitionType == Belronor.WiFiOwl.Model.MemberDefinitionType.Incoming && (modelMember.Name.IndexOf("$")<0))
					{
						string memberDescription = string.Format("<P><B><I>{0}</I></B></P><DIV style=\"margin-left:20px\">{1}</DIV>", getMemberTitle(modelMember), modelMember.Explanation);
						if (modelMember.MemberType == Belronor.WiFiOwl.Model.Type.property)
						{
							refs.Add("C_"+modelMember.Class.Name);
							rightMembers += memberDescription;
						}
						else
						{
							selfMembers += memberDescription;
						}		
					}
				}
				if (selfMembers != "" || rightMembers != "")
				{
					lblContent.InnerHtml += "</DIV><P><B>Collectable members:</B>"+"<DIV style=\"margin-left:20px\">";
					lblContent.InnerHtml += selfMembers;
					lblContent.InnerHtml += rightMembers;
					selfMembers = "";
				}

				lblContent.InnerHtml += "</DIV></DIV>";
			}

			lblContent.InnerHtml += "<br>";
			// This primitive is appended after the class, even when the class was not found.
			Primitive_Render("H_5_1");
		}

		private void Report_Index_Render()
		{
			foreach(IRTCategory catN in RTIndex.getRootCategories2(this.Model))
			{
				Report_Category_Render(catN);
			}
		}


		private void Report_Category_Render(string cat)
		{
			IRTCategory _catN = RTIndex.openRTCategory(this.Model, cat);
			if (_catN != null)
			{
				Report_Category_Render(_catN);
			}
		}

		/// <summary>
		/// Each subcategory is rendered inside the parent's div, so the indentation grows at each
		/// level. The links built here have the form R_&lt;path&gt;/&lt;template id&gt;.
		/// </summary>
		private void Report_Category_Render(IRTCategory catN)
		{
			lblContent.InnerHtml +=string.Format("<p><b>{0}</b></p><div style=\"margin-left:40px\">", catN.Title);

			foreach(IReportTemplate temp in catN.ReportTemplates)
			{
				lblContent.InnerHtml +=string.Format("<P><A href=\"ContextHelp.aspx?id=R_{0}/{1}\" target=_top>{2}</A></P>",
					catN.Path,
					temp.Id,
					temp.Title
					);
			}

			foreach(IRTCategory catN2 in catN.Categories)
			{
				Report_Category_Render(catN2);
			}
			lblContent.InnerHtml +="</div><br>";
		}


		/// <summary>
		/// Only the last path segment is used as the template id: "R_a/b/tpl" opens "tpl". If
		/// opening the template throws, the same segment is tried as a category. If that also
		/// fails, or the template comes back null, the full report index is shown instead.
		/// </summary>
		private void Report_Render(string id)
		{
			removeRefs.Add(id);
			
			string idTemp = id.Remove(0, 2);
			string[] path = idTemp.Split(new char[]{'/','\\'});
			idTemp = path[path.Length - 1];

			refs.Add("P_7");
			refs.Add("P_7_1");

			IReportTemplate rt = null;
			
			try
			{
				rt = RTIndex.openReportTemplate(this.Model, idTemp);
			}
			catch(Exception ex)
			{
				wiLog.writeFailed( WiLogLevel.LOG_ERROR, "Page has raised the exception : "+ ex.ToString());
			
				IRTCategory rtcat = null;
				try
				{
					rtcat = RTIndex.createRTCategory(idTemp);
				}
				catch(Exception ex2)
				{
					wiLog.writeFailed( WiLogLevel.LOG_ERROR, "Page has raised the exception : "+ ex2.ToString());
				}

				if (rtcat == null)
				{
					Element_Render("IDX_R");
				}
				else
				{
					Report_Category_Render(rtcat);
				}
				return;
			}
			if (rt == null)
			{
				Element_Render("IDX_R");
				return;
			}

			if (lblTitle.InnerText == "")
			{
				lblTitle.InnerText = rt.Title;
				lblContent.InnerHtml += "<DIV class=\"p-title\">Description:</DIV>";
			}
			else
			{
				lblContent.InnerHtml += String.Format(@"<DIV class=""p-title"">Report: {0}</DIV>
				", rt.Title);
			}

			// The explanation passes through ToolTips.processText. Action titles and explanations
			// are inserted as they are.
			lblContent.InnerHtml += String.Format(@"<DIV style=""margin-left:20px""><P>{0}</P></DIV>", ToolTips.processText(rt.Explanation));

			if (rt.Actions.Count > 0)
			{
				lblContent.InnerHtml += @"<DIV class=""p-title""><b>Actions:</b></DIV>";
				lblContent.InnerHtml += @"<DIV style=""margin-left:20px"">";

				foreach(string temp in rt.Actions.Keys)
				{
					Belronor.WiFiOwl.RepEngine.Actions.Action action = rt.Actions[temp];
					lblContent.InnerHtml += String.Format(@"<P><U>{0}</U>
						<P style=""margin-left:10px"">{1}</P></P>", action.Title, action.Explanation);
					// Each action adds its help reference id to the related list.
					refs.Add(action.HelpRefId);
				}
				lblContent.InnerHtml += @"</DIV>";
			}
			lblContent.InnerHtml += "<br>";
			Primitive_Render("H_4_4");
		}

		/// <summary>
		/// Appends the primitive's title, then the body of the matching &lt;id&gt;.htm file with
		/// its links rewritten. The "*" in "&lt;BODY*&gt;" repeats the Y, so the split only finds a
		/// bare &lt;BODY&gt; tag. Without one, the whole file is taken up to "&lt;/BODY" or
		/// "&lt;/HTML". Any exception is logged and ends this primitive, and a title already
		/// appended stays in the output.
		/// </summary>
		private void Primitive_Render(string id)
		{
			try
			{
				XmlNode primitiveN = helpIndex.SelectSingleNode(String.Format("//primitive[attribute::ID={0}]", XPathLiteral(id)));
				if (primitiveN == null)
				{
					return;
				}
				lblContent.InnerHtml += string.Format("<P class=\"p-title\">{0}</P>", primitiveN.Attributes["title"].Value);

				TextReader tr = new StreamReader(GetHelpBasePath()+id+".htm");
				string[] tempStr = Regex.Split(tr.ReadToEnd(),"<BODY*>");

				// Делит текст на две части: до тэга <BODY и после этого тэга
				tempStr = Regex.Split(tempStr[tempStr.Length-1], "</BODY|</HTML");

				lblContent.InnerHtml += Regex.Replace(tempStr[0], "<[aA][^<>]*href=[^<>]*>", new MatchEvaluator(ModifyLink));

				tr.Close();
			}
			catch(Exception ex)
			{
				wiLog.writeFailed( WiLogLevel.LOG_ERROR, "Page failed with the exception : "+ ex.ToString());
			}
		}

		/// <summary>
		/// Links whose tag contains javascript:, mailto: or http: are left as they are. Otherwise
		/// the double-quoted href value is added to refs in upper case and its target is prefixed
		/// with the page URL. For &lt;a href="h_2_1"&gt;, the value starts at 3+6=9. Inserting at 9
		/// first keeps index 3 valid, which gives &lt;a  target=_parent
		/// href="ContextHelp.aspx?id=h_2_1"&gt;.
		/// </summary>
		private string ModifyLink(System.Text.RegularExpressions.Match m)
		{
			string str = m.ToString();

			if (str.ToLower().IndexOf("javascript:")>=0)
			{
				return str;
			}
			if (str.ToLower().IndexOf("mailto:")>=0)
			{
				return str;
			}
			if (str.ToLower().IndexOf("http:")>=0)
			{
				return str;
			}

			int sIndex = str.ToLower().IndexOf("href=\"");
			if (sIndex>=0)
			{
				sIndex +=6;
				int fIndex =str.ToLower().IndexOf("\"", sIndex);
				if (fIndex>sIndex)
				{
					refs.Add(str.Substring(sIndex, fIndex - sIndex).ToUpper());
				}
				

				str = str.Insert(sIndex, "ContextHelp.aspx?id=");
				str = str.Insert(3, " target=_parent ");
			}
			return str;
		}

		/// <summary>
		/// Adds the parent, child and sibling topics to refs. Each of the settings autoRelations,
		/// parentRelationDepth, childRelation and brotherRelations is read from the nearest
		/// ancestor-or-self element that carries it, and a relation counts as enabled when no
		/// element sets it. autoRelations set to anything other than "yes" turns all three
		/// relations off.
		/// </summary>
		private void AutoReference(XmlNode xmlN, bool isIndex)
		{
			XmlNode tempN = xmlN.SelectSingleNode("ancestor-or-self::*[attribute::autoRelations][1]/@autoRelations");
			if (tempN == null || tempN.Value == "yes")
			{
				tempN = xmlN.SelectSingleNode("ancestor-or-self::*[attribute::parentRelationDepth][1]/@parentRelationDepth");
				int iDepth = 1;
				if (tempN != null)
				{
					// A value that is not numeric makes int.Parse throw, and the exception is not
					// caught here.
					iDepth = int.Parse(tempN.Value);
				}
				// The ancestor axis counts positions from the nearest ancestor, so depth 2 selects
				// the parent and grandparent of the same element name.
				foreach(XmlNode parentTopicN in xmlN.SelectNodes("ancestor::"+xmlN.Name+"[position()<"+(iDepth+1).ToString()+"]"))
				{
					refs.Add(parentTopicN.Attributes["ID"].Value);
				}

				tempN = xmlN.SelectSingleNode("ancestor-or-self::*[attribute::childRelation][1]/@childRelation");
				// On an index topic the children are already listed in the body, so they are
				// excluded from references even when childRelation is "no".
				if (tempN == null || tempN.Value == "yes" || isIndex)
				{
					foreach(XmlNode childTopicN in xmlN.SelectNodes("child::"+xmlN.Name))
					{
						if (!isIndex)
						{
							refs.Add(childTopicN.Attributes["ID"].Value);
						}
						else
						{
							removeRefs.Add(childTopicN.Attributes["ID"].Value);
						}
					}
				}

				tempN = xmlN.SelectSingleNode("ancestor-or-self::*[attribute::brotherRelations][1]/@brotherRelations");
				if(tempN == null || tempN.Value=="yes")
				{
					// Siblings are added only for nested topics, whose parent element has the same
					// name.
					if (xmlN.ParentNode != null && xmlN.ParentNode.Name == xmlN.Name)
					{
						foreach(XmlNode brotherTopicN in xmlN.SelectNodes("preceding-sibling::"+xmlN.Name))
						{
							refs.Add(brotherTopicN.Attributes["ID"].Value);
						}
						foreach(XmlNode brotherTopicN in xmlN.SelectNodes("following-sibling::"+xmlN.Name))
						{
							refs.Add(brotherTopicN.Attributes["ID"].Value);
						}
					}
				}
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			IsAutoDisconnect = true;

			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
