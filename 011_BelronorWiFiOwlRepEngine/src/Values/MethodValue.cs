/*
 * Calls a model method for the current item and reports a reliability alongside the result. The
 * constructor parses the with-parameter children and creates a ThisValue that supplies the item
 * id. Each evaluation puts the parameters into a hashtable with reserved keys and passes it to
 * ModelMethods.value, which can write reliability and realPeriod back into the same hashtable.
 */
using System;
using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class MethodValue : Value, IValue
	{
		private string m_methodName;
		private IValue m_val;
		NamedValuesCollection m_pars = new NamedValuesCollection();

		public MethodValue(ParseContext ctx, XmlNode methodNode)
			: base(ctx, methodNode)
		{
			m_methodName = methodNode.Attributes["name"].Value;
			XmlNodeList xmlPars = methodNode.SelectNodes("with-parameter");
			changeContext(ctx);
			// Supplies the id of the item the method is called for.
			m_val = new ThisValue(ctx, null);
			foreach (XmlNode xmlPar in xmlPars)
			{
				string name = xmlPar.Attributes["name"].Value;
				XmlNode val = xmlPar.SelectSingleNode("value");
				m_pars.Add(name, ctx.parseValueNode(val));
			}
			restoreContext(ctx);
		}

		/// <summary>
		/// Re-implements IValue, so callers going through the interface get true here even though
		/// Value.hasReliability returns false.
		/// </summary>
		bool IValue.hasReliability()
		{
			return true;
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			return ctx.ReportContext.AppContext.ModelMethods.valueType(m_methodName);
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			object rel;
			return inner_getValue(cctx, out rel);
		}
		protected override object inner_getValue(CalculateContext cctx, out object rel)
		{
			System.Collections.Hashtable pars = m_pars.getObjectsHashtable(cctx);
			// Reserved keys are set after the user parameters, so a with-parameter named type, id
			// or _acuracy is overwritten.
			pars["type"] = m_methodName;
			pars["id"] = m_val.getValue(cctx);
            pars["_acuracy"] = cctx.ReportContext.getParameterValue("acuracy");

			object res = cctx.ReportContext.AppContext.ModelMethods.value(cctx.ReportContext.AppContext, pars);
            // A reliability written back by the method must be a boxed double, or the cast throws;
            // it is recorded with the real period on the calculate context. Without one, rel is
            // DBNull.
            if (pars["reliability"]!=null)
            {
                rel = pars["reliability"];
                cctx.addReliabilityItem((double)rel, pars["realPeriod"] as DateTimePeriod);
            }
            else
            {
				rel = DBNull.Value;
			}

			return res;
		}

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
