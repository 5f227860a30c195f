/*
 * Calls a named function with parameters parsed from the with-parameter children of its XML node.
 * On each getValue the parameter values are evaluated anew into a hashtable and passed, together
 * with the application context, to FunctionInvoker, which also supplies the return type.
 */
using System;
using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Functions;
using Type = System.Type;
namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class FunctionValue : Value, IValue
	{
		private string m_name;
        private NamedValuesCollection m_pars = new NamedValuesCollection();

		public FunctionValue(ParseContext ctx, XmlNode fnNode)
			: base(ctx, fnNode)
		{
			
			m_name = fnNode.Attributes["name"].Value;
			changeContext(ctx);

			foreach (XmlNode xmlPar in fnNode.SelectNodes("with-parameter"))
			{
				string name = xmlPar.Attributes["name"].Value;
				XmlNode val = xmlPar.SelectSingleNode("value");
				m_pars.Add(name, ctx.parseValueNode(val));
			}
			restoreContext(ctx);
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return FunctionInvoker.getReturnType(m_name);
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			Hashtable pars = m_pars.getObjectsHashtable(cctx);
			return FunctionInvoker.invoke(cctx.ReportContext.AppContext, m_name, pars);

		}

		/// <summary>
		/// Has no SQL form, so this value can only be computed after data is read, never placed in
		/// a query.
		/// </summary>
		protected override string inner_toSql(BuildContext ctx)
		{
			throw new GenericException("Invalid context");
		}
		protected override bool inner_isNeedCalculate()
		{
			return true;
		}

		protected override Belronor.WiFiOwl.Model.ModelMember inner_getMember(CalculateContext ctx)
		{
			return null;
		}
	}
}
