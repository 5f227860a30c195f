/*
 * A DataTable that also maps column names to model members and carries a reliability value, which
 * starts at 1.
 */
using System.Collections;
using System.Data;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine.Values;

namespace Belronor.WiFiOwl.RepEngine.Dataset {
	[System.ComponentModel.Designer("")]
	internal class ReportDataTable : DataTable {
		private Hashtable m_members=new Hashtable();

		/// <summary>
		/// attribute item reliability
		/// </summary>
		internal double m_totalRel=1;

		/// <summary>
		/// Hashtable.Add throws if the name is already present, so each column's member can be set
		/// only once.
		/// </summary>
		internal void setAttrMember(string name, ModelMember member) {
			m_members.Add(name, member);
		}

		public ModelMember getAttrMember(string name) {
			return m_members[name] as ModelMember;
		}

		public double TotalReliability {
			get { return m_totalRel; }
		}
	}

}
