/*
 * Yields the id of the current instance, optionally after following change-context elements to
 * another class. SQL building replays those changes on the select context, takes the instance-id
 * SQL expression, restores the context and remembers the expression as an alias. Calculation then
 * reads that column from the members row, or the instanceId attribute if no SQL was built.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;
using System.Collections;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
    internal class ThisValue : Value
    {
        private ArrayList m_changeCtxList = new ArrayList();
        private string m_alias = null;

        public ThisValue(ParseContext ctx, XmlNode node) : base(ctx, node)
        {
            // A null node is allowed and simply means there are no change-context steps.
            if(node != null)
            {
                foreach(XmlNode chNode in node.SelectNodes("change-context"))
                {
                    ChangeContext ch = new ChangeContext(ctx, chNode);
                    m_changeCtxList.Add(ch);
                    // Each class is pushed so that later ChangeContext entries are built with it
                    // on the parse context's stack; the loop below pops the same count.
                    ctx.pushClass(ch.Class);
                }
            }
            
            for(int i=0; i<m_changeCtxList.Count; i++)
                ctx.popClass();
        }

        protected override Type inner_getType(CalculateContext ctx)
        {
            return typeof(int);
        }

        protected override object inner_getValue(CalculateContext cctx)
        {
            if(m_alias != null)
            {
                if(m_alias.IndexOf('.') != -1)
                {
                    // Split keeps only the second dot segment: "t.[instanceId]" becomes
                    // "[instanceId]", and then the brackets are trimmed to "instanceId".
                    m_alias = m_alias.Split('.')[1];
                    if(m_alias[0] == '[')
                        m_alias = m_alias.Substring(1, m_alias.Length - 2);
                }
                return cctx.MembersRow[m_alias];
            }

            return cctx.getAttributeValue(null, "instanceId");
        }

        protected override object inner_getValue(CalculateContext ctx, string alias)
        {
            return ctx.MembersRow[alias];
        }

        protected override string inner_toSql(BuildContext ctx)
        {
			// change context
            SelectContext oldCtx = ctx.SelectContext;
            foreach(ChangeContext cCtx in m_changeCtxList)
            {
                ctx.SelectContext = ctx.SelectContext.changeTo(cCtx);
            }

            m_alias = ctx.SelectContext.getIIDSql();

            // end change context
            ctx.SelectContext = oldCtx;
            return m_alias;
        }

        protected override bool inner_isNeedCalculate()
        {
            return false;
        }

        protected override ModelMember inner_getMember(CalculateContext ctx)
        {
            return null;
        }
    }
}
