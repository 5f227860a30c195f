/*
 * Holds the context for reading one configured instance's values between two dates. The
 * constructor resolves the instance by id from the configuration and looks up the member ids of
 * BasicAccessPoint Status and AccessPoint SysUpTime in the database model. Results go into
 * m_results, whose columns are added through addColumn. checkInObject throws IncorrectIdException
 * when the instance is not of a named class, and getTableValue reads one stored value at an exact
 * timestamp.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;

using Belronor.WiFiOwl;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.ClassesMethods;
namespace Belronor.WiFiOwl.ClassesMethods
{
    /// <summary>
    /// DB Variable.
    /// </summary>
    internal class BaseDbVariable : System.IDisposable
    {

		internal static int MagicNumberToSecureMeasurements = 5;
		#region Variables membres

		[System.NonSerialized]
		private bool disposed = false;
		private System.DateTime m_startTime;
		internal System.ApplicationException m_ex;
		//	Members variables of parameters context
		internal ModelProduct m_model;
		internal Configuration m_conf;
		internal Instance m_instance;
		internal CultureInfo m_currentCultureInfo;
		internal ICfgContext m_ctx;
		internal Int32 m_id;
		internal DateTime m_dt1;
		internal DateTime m_dt2;
		internal Double m_minReliability;
		//	Members variables of values
		internal Int32 m_idStatus;
		internal Int32 m_idSysUpTime;

		internal System.DateTime m_maxMeasuredTime; // maxMeasuredTime
		internal System.DateTime m_minMeasuredTime; // minMeasuredTime
		internal System.TimeSpan m_reliabilityTime;
		internal Double m_reliability;

		internal System.Data.DataTable m_results;
		private int m_modelId;

		internal BaseDbVariable(ICfgContext ctx, Int32 in_id, DateTime in_dt1, DateTime in_dt2, Double minReliability)
		{
			this.m_startTime = System.DateTime.Now;
			this.m_ctx = ctx;
			this.m_conf = ctx.Cfg;
			this.m_model = ctx.Model;
			this.m_id = in_id;
			this.m_dt1 = in_dt1;
			this.m_dt2 = in_dt2;
			this.m_minReliability = minReliability;
			this.m_results = new DataTable();
			// The instance is resolved here so that checkInObject(name) can check it before any
			// query; m_dt1 and m_dt2 are only stored, with no check on their order.
			this.m_instance = this.m_conf.getInstance(ctx, in_id);
			this.m_idStatus = ctx.DbModel.getMemberId("BasicAccessPoint", "Status");
			this.m_idSysUpTime = ctx.DbModel.getMemberId("AccessPoint", "SysUpTime");
		}

		#region Destructeur et IDisposable

		~BaseDbVariable()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Stops a repeated Dispose call from restoring the saved culture a second time.
			if (!(this.disposed))
			{
				if (this.m_currentCultureInfo != null)
					Thread.CurrentThread.CurrentCulture = this.m_currentCultureInfo;
				System.TimeSpan timeWithoutBenchmark = System.DateTime.Now - this.m_startTime;
			}
			this.disposed = true;
		}

		#endregion

		#endregion

		#region Check

		internal void checkInObject(string name)
		{
			checkInObject(this.m_instance, name);
		}

		internal void checkInObject(Instance inst, String name)
		{
			if(!inst.Class.IsInstanceOfClass(name))
				throw new IncorrectIdException(inst.Id);
		}

		#endregion

		protected void addColumn(string name, System.Type type)
		{
			// Adding an existing name would throw DuplicateNameException, so a repeated name keeps
			// the first column and its type.
			if (this.m_results.Columns[name] == null)
			{
				this.m_results.Columns.Add(name, type);
			}
		}


		internal object getTableValue(string tableName, Int32 instId, Int32 attrId, DateTime dt)
		{
			// The table name is put into the text by String.Format; attrId, instId and dt are
			// passed as @0, @1 and @2, so a row matches only on the exact timestamp.
			const string sql = @"SELECT [value] FROM {0} 
				WHERE [attributeId] = @0 AND [instanceId] = @1 AND [timestamp] = @2 AND [value] IS NOT NULL";
			DataTable dt0 = this.m_conf.Db.executeIntoDataTable(String.Format(sql, tableName), attrId, instId, dt);
			if (dt0.Rows.Count > 0)
			{
				return dt0.Rows[0]["value"];
			}
			// Null means no matching row had a non-null value; when several rows match, only the
			// first is used.
			return null;
		}

	}
}
