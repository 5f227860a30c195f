/*
 * Base node of the report layout tree. init walks the element children, lets a subclass claim
 * special nodes, and parses the rest into child items. render and render_csv then visit those
 * children in document order.
 */
using System.Collections;
using System.Xml;

namespace Belronor.WiFiOwl.RepEngine.Layout
{
	class LayoutItem
	{
		protected ArrayList m_layoutItems = new ArrayList();

		public virtual void init( ParseContext ctx, XmlNode node )
		{
			System.Xml.XmlNodeList nl = node.SelectNodes("*");
			foreach( XmlNode n in nl )
			{
				if( !this.processIfSpecialNode( ctx, n ) )
				{
					// A null result from parseLayoutNode is skipped, so such nodes add no child
					// item.
					LayoutItem item = ctx.parseLayoutNode(this, n);
					if( item != null )
						this.m_layoutItems.Add( item );	
				}
			}
		}

		protected virtual bool processIfSpecialNode( ParseContext ctx, XmlNode node )
		{
			return false;
		}

		public virtual void render( RenderContext ctx )
		{
			foreach( LayoutItem li in m_layoutItems )
			{
				li.render( ctx );
			}
		}

		public virtual void render_csv( RenderContext ctx )
		{
			foreach( LayoutItem li in m_layoutItems )
			{
				li.render_csv( ctx );
			}
		}
	}
}
