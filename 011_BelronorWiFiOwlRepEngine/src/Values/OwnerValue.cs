/*
 * Yields an owner id as an int. SQL building records the owner-id SQL expression from the select
 * context. A later calculation reads that column from the members row, or falls back to the
 * ownerId attribute if no SQL was built.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class OwnerValue: Value
	{
		private string m_alias = null;

		public OwnerValue(ParseContext ctx, XmlNode thisNode) : base(ctx, thisNode)
		{}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return typeof(int);
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			if( m_alias != null )
			{
				// A qualified alias such as "t.[ownerId]" is cut to "ownerId" and stored, so later
				// calls skip this step.
				if(m_alias.IndexOf('.') != -1)
				{
					m_alias = m_alias.Split('.')[1];
					if(m_alias[0] == '[')
						m_alias = m_alias.Substring(1,m_alias.Length-2);
				}
				return cctx.MembersRow[m_alias];
			}
			return cctx.getAttributeValue(null, "ownerId");
		}

        protected override string inner_toSql(BuildContext ctx)
		{
            m_alias = ctx.SelectContext.getOIDSql();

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
