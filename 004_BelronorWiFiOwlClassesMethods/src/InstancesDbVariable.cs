/*
 * Walks an organizational unit tree depth-first, recording the id of each unit it visits as a row
 * in m_results and collecting the sites directly under every visited unit into m_sitesList.
 */
namespace Belronor.WiFiOwl.ClassesMethods
{
	using System;
	using System.Data;
	using System.Collections;
	using Belronor.WiFiOwl.Config;

	internal class InstancesDbVariable : BaseDbVariable
	{
		internal ArrayList m_sitesList = null;

		public InstancesDbVariable(ICfgContext ctx, int in_id) : base(ctx, in_id, DateTime.MinValue, DateTime.MinValue, -1)
		{
			checkInObject("OrganizationalUnit");

			// The "id" column must exist before exploreInto adds rows.
			m_results.Columns.Add("id", typeof(int));

			m_sitesList = new ArrayList();
			exploreInto(m_instance);
		}

		private void exploreInto(Instance inst)
		{
			DataRow dr = m_results.NewRow();
			dr["id"] = inst.Id;
			m_results.Rows.Add(dr);

			Instance[] sitesList = m_ctx.Cfg.getMemberInstances(m_ctx, inst, m_ctx.Model.ModelClasses["OrganizationalUnit"].AllMembersEx["Sites"]);

			foreach (Instance site in sitesList)
			{
				m_sitesList.Add(site);
			}

			// Sub-units are visited after the unit's own sites, so each parent's sites precede
			// those of its descendants in m_sitesList.
			Instance[] ouList = m_conf.getMemberInstances(m_ctx, inst, m_model.ModelClasses["OrganizationalUnit"].AllMembersEx["OrganizationalUnits"]);
			foreach (Instance subOu in ouList)
			{
				exploreInto(subOu);
			}
		}
	}

}
