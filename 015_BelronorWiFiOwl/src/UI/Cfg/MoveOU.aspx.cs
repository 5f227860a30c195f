/*
 * Lets a user pick a new parent for a configuration instance and then performs the move. On a
 * request with 'id', Page_Load shows a link back to the explorer and has CfgXmlMove write the
 * configuration tree as XML into a StringBuilder, which feeds the TreeView. Each node's link
 * either points back to this page with action=move, idFrom and idTo, or, when IsPossibilityToAdd
 * refuses that target, shows an alert with the reason. The follow-up request runs the 'action'
 * branch, which moves the instance through a target member typed for its class and redirects to
 * the explorer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.Web.UI.WebControls;
using System.Xml;
using System.Text;
using System.IO;

using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.UI.Cfg
{
	/// <summary>
	/// Every exception in Page_Load ends up as the message in pnlException. That includes a
	/// non-numeric id, which makes Convert.ToInt32 throw.
	/// </summary>
	public class MoveOU : GenericPage
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label Label2;
		protected Microsoft.Web.UI.WebControls.TreeView tvwCfg;

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				///////////////////////
				//	get parameters from the query
				//	and fill the HyperLink and the TreeView
				///////////////////////

				//	if 'id' is existed ...
				if (Request.Params["id"] != null)
				{
					//	build a tree for a tree view
					int idOU = Convert.ToInt32 (Request.Params["id"]);
					// The instance being moved; its class name goes into both the back link and
					// the tree generation.
					Instance oInstance = 
						Cfg.getInstance (this, idOU);
					string sClass = oInstance.Class.Name;
                    Attributes oAttributes = Cfg.getAttributes(this, oInstance);
					//	build a hyper link
					HyperLink1.Text = HttpUtility.HtmlEncode(oAttributes.DisplayAs);
					HyperLink1.NavigateUrl = SiteLayout.CfgExplorer + "?class=" + sClass + "&id=" + idOU;
					//	fill the TreeView
					StringBuilder sbXml = new StringBuilder();
					// The writer wraps a StringWriter over sbXml, so the XML only reaches sbXml
					// once WriteTo has flushed it.
					XmlTextWriter writer = new XmlTextWriter(new StringWriter(sbXml));
					//	build a tree data
					CfgXmlMove.WriteTo(this, writer, idOU, sClass);
					//	for Microsoft.Web.UI.WebControls.TreeView
					tvwCfg.TreeNodeSrc = sbXml.ToString();
					// TreeNodeSrc takes the XML text itself, and DataBind builds the nodes from
					// it.
					tvwCfg.DataBind();
				}

				//	if 'action' is existed ...
				if (Request.Params["action"] != null)
				{
					// Both ends of the move must be given; a missing idFrom or idTo throws and is
					// shown in the error panel, and nothing is moved.
					Instance iObjTo = null;
					Instance iObjFrom = null;

					if (Request.Params["idFrom"] != null)
					{
						int idObjFrom = Convert.ToInt32 (Request.Params["idFrom"]);
						iObjFrom = 
							Cfg.getInstance (this, idObjFrom);
					}
					else
					{
						Exception ex = new Exception("Necessary parameter is missing.");
						throw ex;
					}

					if (Request.Params["idTo"] != null)
					{
						int idObjTo = Convert.ToInt32 (Request.Params["idTo"]);
						iObjTo = 
							Cfg.getInstance (this, idObjTo);
					}
					else
					{
						Exception ex = new Exception("Necessary parameter is missing.");
						throw ex;
					}

					ModelClass modelClass = iObjTo.Class;
					ModelClass modelClassFrom = iObjFrom.Class;
					
					string strClassName = iObjFrom.Class.Name;
					
					// Looks in the target's class for a member whose class name equals the moved
					// instance's class, since only such a member can hold it. If none matches,
					// nothing is moved and the page just renders.
					foreach (ModelMember oMemberOrgUnit in modelClass.AllMembers)
					{
						if (oMemberOrgUnit.ClassName == strClassName)
						{
							// Response.Redirect ends the request, so at most one matching member
							// is used; the explorer then opens on the moved instance.
							Cfg.moveInstance (this, iObjFrom, iObjTo, oMemberOrgUnit);
			
							///////////////////////
							//	redirect to the CfgExplorer
							///////////////////////
							Response.Redirect(SiteLayout.CfgExplorer + "?id=" + iObjFrom.Id);
						}
					}
				}
			}
			catch (Exception exc)
			{
				//	show a error message
				txtException.CssClass = "errorsmsg";
				txtException.Text = exc.Message;
				pnlException.Visible = true;
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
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

		/// <summary>
		/// Writes the configuration tree as XML in the TREENODES/treenode form that the TreeView
		/// reads through TreeNodeSrc.
		/// </summary>
		private class CfgXmlMove
		{
			public static void WriteTo(ICfgContext ctx, XmlWriter writer, int idOU, string sClass)
			{
				writer.WriteStartElement("TREENODES");

				// Starts from the root instances; deeper levels are added by recursion.
				addInstancesToTreeViewXml(ctx, writer, ctx.Cfg.getRootInstancesEx(ctx), idOU, sClass);
				
				writer.WriteEndElement();

				// The flush must happen before the caller reads the StringBuilder, or trailing
				// output may be missing.
				writer.Flush();
			}
		
			private static string buildIconUrl(ModelClass cls)
			{
				if( cls.Icon == null )
					return null;

				return "images/icons/" + cls.Icon;
			}

			private static string escapeForScript(string s)
			{
				if (s == null)
					return s;
				// Backslashes are escaped before quotes so that the backslashes added for quotes
				// aren't doubled; e.g. O'Neil\x becomes O\'Neil\\x, which fits inside the
				// single-quoted alert('...') string.
				return s.Replace("\\", "\\\\").Replace("'", "\\'");
			}

            /// <summary>
            /// Decides whether instance idInst may be moved under instTo; on refusal it returns
            /// false and puts a readable message in sReason. Only the first member of instTo's
            /// class typed for the moved class is checked. If there is no such member, or it has no
            /// Commands, the move is allowed.
            /// </summary>
            private static bool IsPossibilityToAdd(ICfgContext ctx, Instance instTo, int idInst, ref string sReason)
			{
				///////////////////////
				//	Предположим заранее, что перемещать КЕ можно....
				///////////////////////
				bool bRv = true;

				///////////////////////
				//	Найти КЕ с id = idInst, которую возможно придется перемещать
				///////////////////////
				Instance iObjFrom = ctx.Cfg.getInstance(ctx, idInst);

				ModelClass modelClassFrom = iObjFrom.Class;
				
				string strClassFrom = iObjFrom.Class.Name;

				///////////////////////
				//	find a member with a type of the moving object
				///////////////////////

				//	instance to
				foreach( ModelMember oOrgUnitMember in instTo.Class.AllMembers )
				{
					if ( oOrgUnitMember.ClassName == strClassFrom )
					{
                        if (oOrgUnitMember.Commands != null)
                        {
                            // The conditions come from command "1" of that member. Each member
                            // named in vectorEmptyList must already have an instance in instTo,
                            // and each member named in vectorNonEmptyList must have none.
                            ArrayCommand ac = (ArrayCommand)oOrgUnitMember.Commands["1"];
                            DisableIf drInstTo = ac.disableIf;
                            for (int i = 0; i < drInstTo.vectorEmptyList.Count; i++)
                            {
                                string sMemberName = drInstTo.vectorEmptyList[i].ToString();

                                //	try to found member instance
                                ModelMember objMemberMust = instTo.Class.AllMembers[sMemberName];
                                Instance objIstMust = ctx.Cfg.getMemberInstance(ctx, instTo, objMemberMust);
                                if (objIstMust == null)
                                {
                                    Attributes attrFrom = ctx.Cfg.getAttributes(ctx, iObjFrom);
                                    Attributes attrTo = ctx.Cfg.getAttributes(ctx, instTo);

                                    sReason = "Unable to move " +
                                        attrFrom.DisplayAs +
                                        " to " +
                                        attrTo.DisplayAs +
                                        ", because " +
                                        attrTo.DisplayAs +
                                        " doesn't contain a " +
                                        sMemberName +
                                        ".";
                                    // Checking goes on after a failure, so when several checks
                                    // fail, sReason holds the last message.
                                    bRv = false;
                                }
                            }

                            for (int i = 0; i < drInstTo.vectorNonEmptyList.Count; i++)
                            {
                                string sMemberName = drInstTo.vectorNonEmptyList[i].ToString();

                                //	try to found member instance
                                ModelMember objMemberMustNot = instTo.Class.AllMembers[sMemberName];
                                Instance objIstMust = ctx.Cfg.getMemberInstance(ctx, instTo, objMemberMustNot);
                                if (objIstMust != null)
                                {
                                    Attributes attrFrom = ctx.Cfg.getAttributes(ctx, iObjFrom);
                                    Attributes attrTo = ctx.Cfg.getAttributes(ctx, instTo);

                                    sReason = "Unable to move " +
                                        attrFrom.DisplayAs +
                                        " to " +
                                        attrTo.DisplayAs +
                                        ", because " +
                                        attrTo.DisplayAs +
                                        " contains a " +
                                        sMemberName +
                                        " already.";
                                    bRv = false;
                                }
                            }
                        }
						return bRv;
					}
				}
				return bRv;
			}

            /// <summary>
            /// Writes one treenode per instance except the one being moved. Children are written
            /// only by recursing into a written node, so nothing below the moved instance is
            /// offered as a target.
            /// </summary>
            private static void addInstancesToTreeViewXml(ICfgContext ctx, XmlWriter writer, Instance[] instances, int idOU, string sClass)
			{
				foreach(Instance instance in instances)
				{
					if( instance.Id != idOU )
					{
						Attributes attributes = ctx.Cfg.getAttributes(ctx, instance);
						string attrDescr = ((Attributes)attributes).Description;
						
						writer.WriteStartElement("treenode");
					
						// Double spaces become ' &nbsp;' after encoding so the browser doesn't
						// collapse them; e.g. 'A  B' is written as 'A &nbsp;B'.
						writer.WriteAttributeString("Text", HttpUtility.HtmlEncode(attributes.DisplayAs).Replace("  ", " &nbsp;"));
					
					if( attrDescr == null )
						writer.WriteAttributeString("ToolTip", instance.Class.Explanation);
					else
						writer.WriteAttributeString("ToolTip", Str.concat( instance.Class.Explanation, attrDescr, "\n" ));

                    string sReason = null;
					// Allowed targets link back here; e.g. moving 5 onto 12 gives
					// ?action=move&idFrom=5&idTo=12, which Page_Load's action branch handles.
					if( IsPossibilityToAdd( ctx, instance, idOU, ref sReason ) == true )
						writer.WriteAttributeString("NavigateUrl", string.Format("{0}?action=move&idFrom={1}&idTo={2}", 
							SiteLayout.MoveOU, idOU, instance.Id));
					else
					{
						// Refused targets are drawn red, and their link only shows the reason in
						// an alert.
						writer.WriteAttributeString("DEFAULTSTYLE", "COLOR: RED");
                        writer.WriteAttributeString("NavigateUrl", string.Format("javascript:alert('{0}');", escapeForScript(sReason)));
					}	
					writer.WriteAttributeString("Target", "_top");
					// NodeData is 'ClassName&Id'; the folder nodes below append the member name as
					// a third part.
					writer.WriteAttributeString("NodeData", string.Format("{0}&{1}", instance.Class.Name, instance.Id));
						
						writer.WriteAttributeString("ImageUrl", buildIconUrl (instance.Class));				

						///////////////////////
						//	Fill the XML with 'parentheses'
						///////////////////////

						foreach (ModelMember oMemberOrgUnit in instance.Class.AllMembers)
						{
							// Only members holding OrganizationalUnit instances are descended
							// into; other members add no nodes.
							if ( oMemberOrgUnit.ClassName == "OrganizationalUnit" )
							{
								///////////////////////
								//	try to found member instances
								///////////////////////
								Instance[] membInstances = ctx.Cfg.getMemberInstances(ctx, instance, oMemberOrgUnit);

								///////////////////////
								//	for not-proxy tree items
								///////////////////////
								bool bIsProxyTreeItem = 
									!ctx.Cfg.noProxyTreeItem(ctx, instance, oMemberOrgUnit);
								if( bIsProxyTreeItem == true )
								{
									writer.WriteStartElement("treenode");
									writer.WriteAttributeString(
										"Text", 
										HttpUtility.HtmlEncode (
											string.Format ("{0} ({1})", oMemberOrgUnit.Title, membInstances.Length )));
									writer.WriteAttributeString(
										"ToolTip", 
										Str.concat( 
										oMemberOrgUnit.Explanation, 
										"'" + oMemberOrgUnit.Class.Name + "' is: " + oMemberOrgUnit.Class.Explanation,
										"\n" ));

									sReason = null;
									// The folder repeats its parent's check with the same
									// instance, so it links or refuses exactly as the parent does.
									if( IsPossibilityToAdd( ctx, instance, idOU, ref sReason ) == true )
										writer.WriteAttributeString("NavigateUrl", string.Format("{0}?action=move&idFrom={1}&idTo={2}", 
											SiteLayout.MoveOU, idOU, instance.Id));
									else
									{
										writer.WriteAttributeString("DEFAULTSTYLE", "COLOR: RED");
										writer.WriteAttributeString("NavigateUrl", 
											string.Format("javascript:alert('{0}');", escapeForScript(sReason)));
									}	
									writer.WriteAttributeString("Target", "_top");
									writer.WriteAttributeString("NodeData", 
										string.Format("{0}&{1}&{2}", instance.Class.Name, instance.Id, oMemberOrgUnit.Name));			
								}
								///////////////////////
								//	add a objects inside a folder
								///////////////////////
								addInstancesToTreeViewXml(ctx, writer, membInstances, idOU, sClass);
								// Closes the folder only when one was opened, keeping start and
								// end elements paired.
								if( bIsProxyTreeItem == true )
									writer.WriteEndElement();
							}

						}
					
						// Closed after the children so that they nest inside this instance's node.
						writer.WriteEndElement();
					}
				}
			}
		}
	}
}
