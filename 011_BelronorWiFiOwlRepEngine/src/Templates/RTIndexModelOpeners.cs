using System;

using Belronor.WiFiOwl.RepEngine.Templates.Impl2;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.RepEngine.Templates {
	/// <summary>
	/// The openers that are given no model: they use the model file loaded once for the index.
	/// </summary>
	public partial class RTIndex {
		private static ModelProduct m_model = null;
		private static object m_modelLock = new object();

		private static ModelProduct _Model {
			get {
				lock (m_modelLock) {
					if (m_model == null)
						m_model = new ModelProduct();
				}
				return m_model;
			}
		}

		/// <summary>
		/// Opens the category by its path, e.g. "network/aps".
		/// </summary>
		public static IRTCategory createRTCategory(string path) {
			return new BasicRTCategory(_Model, path);
		}

		/// <summary>
		/// Opens a report given as "catPath/reportId": the category must exist.
		/// </summary>
		private static IReportTemplate createReportTemplate(string cat, string id) {
			openRTCategory(_Model, cat);
			return openReportTemplate(_Model, id);
		}
	}
}
