/*
 * Holds a literal parsed once from the node's inner text, so calculation returns the same object
 * every time and SQL building binds it as a query parameter.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class ConstValue : Value, IValue
	{
		private object m_value;


        bool IValue.isNeedHtmlEncode()
        {
            return false;
        }


		public ConstValue(ParseContext ctx, XmlNode constNode) : base(ctx, constNode)
		{
			// Without a type attribute, the text is converted as a string.
			string stype = "string";
			if( constNode.Attributes["type"] != null )
				stype = constNode.Attributes["type"].Value;
			
			string svalue = constNode.InnerText;
			m_value = Str.fromString( svalue, stype);
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return m_value.GetType();
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			return m_value;
		}

        protected override string inner_toSql(BuildContext ctx)
		{
			// The literal is never spliced into the SQL text; addSqlParameter returns an id, so an
			// id of 3 yields "@3".
			int id = ctx.addSqlParameter(m_value);
			return String.Format("@{0}", id);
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
