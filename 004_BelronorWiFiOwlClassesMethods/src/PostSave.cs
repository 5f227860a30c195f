/*
 * Adjusts an instance's incoming attribute set after a save, and does all of its work in the
 * constructor. When the instance's member has a post-save action, access points get their HTTP and
 * SNMP enabled flags recomputed from the web account, web schema and SNMP community values. Both
 * access points and WiFi clients get empty strings for class-name attributes that are unset. Every
 * lookup prefers the incoming set and falls back to the instance's stored attributes.
 */
using System;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.ClassesMethods
{
	internal class PostSave
	{
		private ICfgContext m_ctx;
		private Instance m_inst;
		private Attributes m_attrs;

		internal PostSave(
			ICfgContext ctx,
			Instance    inst,
			Attributes  attrs)
		{
			// With no member or no post-save action, the fields stay null and nothing is changed.
			if (inst.Member == null || ! inst.Member.hasOnPostSaveAction)
				return;

			m_ctx = ctx;
			m_inst = inst;
			m_attrs = attrs;

			if (inst.Class.IsInstanceOfClass(ModelClassNames.AccessPoint))
			{
				_postSave_AccessPoint();
			}

			if (inst.Class.IsInstanceOfClass("WiFiClient"))
			{
				_makeClassNameEmpty();
			}
		}

		private void _postSave_AccessPoint()
		{
			_changeApHttpEnabled();
			_changeApSnmpEnabled();
			_makeClassNameEmpty();
		}

		/// <summary>
		/// HttpEnabled becomes "0" when the web account or the schema is null, empty or "&lt;no
		/// schema&gt;", and "1" otherwise; it is written only when the effective value differs, so
		/// a flag that already matches leaves the incoming set untouched.
		/// </summary>
		private void _changeApHttpEnabled()
		{
			Attributes baseAttrs = m_ctx.Cfg.getAttributes(m_ctx, m_inst);

			bool bNoAccount = (null == _getAttrValue(ModelAttrNames.AccessPoint.WebAccount, m_attrs, baseAttrs));
			bNoAccount = bNoAccount || (String.Empty == _getAttrValue(ModelAttrNames.AccessPoint.WebAccount, m_attrs, baseAttrs));
			bNoAccount = bNoAccount || (null == _getAttrValue(ModelAttrNames.AccessPoint.WebSchema, m_attrs, baseAttrs));
			bNoAccount = bNoAccount || (String.Empty == _getAttrValue(ModelAttrNames.AccessPoint.WebSchema, m_attrs, baseAttrs));
			bNoAccount = bNoAccount || ("<no schema>" == _getAttrValue(ModelAttrNames.AccessPoint.WebSchema, m_attrs, baseAttrs));

			String sValue = null;

			if (bNoAccount)
			{
				if ("0" != _getAttrValue(ModelAttrNames.AccessPoint.HttpEnabled, m_attrs, baseAttrs))
					sValue = "0";
			}
			else
			{
				if ("1" != _getAttrValue(ModelAttrNames.AccessPoint.HttpEnabled, m_attrs, baseAttrs))
					sValue = "1";
			}

			if (sValue != null)
				m_attrs.setValue(ModelAttrNames.AccessPoint.HttpEnabled, sValue);
		}

		/// <summary>
		/// Uses the same rule for SnmpEnabled, keyed only on whether the community string is null
		/// or empty.
		/// </summary>
		private void _changeApSnmpEnabled()
		{
			String sValue = null;

			Attributes baseAttrs = m_ctx.Cfg.getAttributes(m_ctx, m_inst);

			if (
				(_getAttrValue(ModelAttrNames.AccessPoint.SnmpCommunityString, m_attrs, baseAttrs) == null) ||
				(String.Empty == _getAttrValue(ModelAttrNames.AccessPoint.SnmpCommunityString, m_attrs, baseAttrs)))
			{
				if ("0" != _getAttrValue(ModelAttrNames.AccessPoint.SnmpEnabled, m_attrs, baseAttrs))
					sValue = "0";
			}
			else
			{
				if ("1" != _getAttrValue(ModelAttrNames.AccessPoint.SnmpEnabled, m_attrs, baseAttrs))
					sValue = "1";
			}
			if (sValue != null)
				m_attrs.setValue(ModelAttrNames.AccessPoint.SnmpEnabled, sValue);
		}

		/// <summary>
		/// Fills in "" for each class-name member the incoming set lacks; names already present
		/// keep their values.
		/// </summary>
		private void _makeClassNameEmpty()
		{
			foreach (Model.ModelMember mm in m_inst.Class.AllMembersEx)
			{
				if (mm.ClassNameMember != null && m_attrs[mm.ClassNameMember.Name] == null)
				{
					m_attrs.setValue(mm.ClassNameMember.Name, "");
				}
			}
		}

		/// <summary>
		/// The incoming value wins; the stored set is read only when the incoming one has no entry,
		/// and it must then hold the name.
		/// </summary>
		private string _getAttrValue(
			string     name,
			Attributes inAttrs,
			Attributes baseAttrs)
		{
			if (inAttrs[name] == null) 
				return baseAttrs[name].Value;

			return inAttrs[name].Value;
		}
	}
}
