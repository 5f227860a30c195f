/*
 * Keeps a database log of background work: actions are rows in drwifi_task_action, and events are
 * rows in drwifi_task_event linked to an action by actionId. createAction inserts a row and writes
 * the new identity and executing status back onto the LogAction. The later calls find that row
 * through action.Id, which throws until that write-back has happened. Every public method reaches
 * the database through the lazily created Db and calls _disconnectDb in finally, so a connection
 * lasts one call while the Database object lives until Dispose. ConfigurationTask builds an agent
 * task body by exporting the configuration tree, keeping only the agent's own Site.
 */
using System;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections;
using System.IO;
using System.EnterpriseServices;
using System.Xml;
using System.Text;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.DataReceiver
{
	/// <summary>
	/// Runs outside any COM+ transaction.
	/// </summary>
	[JustInTimeActivation (true)]
	[Transaction (TransactionOption.NotSupported)]
	[EventTrackingEnabled]
	public class BackgroundTasks : ServicedComponentEx
	{
		private const string ACTION_TABLE = "drwifi_task_action";
		private const string EVENT_TABLE = "drwifi_task_event";

		public void createAction(LogAction action)
		{
			try
			{
				string sql;

				// The batch casts @@identity to int so that ExecuteScalar returns a boxed Int32,
				// which the unboxing cast below needs. Status is always stored as executing,
				// whatever the object held. A null Holder stores NULL in ownerId; otherwise
				// Holder.Id is read, which throws if the holder was never created.
				sql = string.Format
					(@"
				INSERT INTO {0}(ownerId, name, details, status, startTime)
					VALUES(@0, @1, @2, @3, @4);
				SELECT CAST(@@identity AS int);", ACTION_TABLE);
				
				object id = Db.createCommandEx(sql, 
					(action.Holder == null ? (SqlInt32) SqlInt32.Null: (SqlInt32) action.Holder.Id), 
					action.Name,
					action.Details,
					(ActionStatus.executing),
					action.StartTime
					).ExecuteScalar();
				
				
				// Written back only after the insert succeeds; if it throws, m_id stays -1 and the
				// action still counts as not added.
				action.m_status =  ActionStatus.executing;
				action.m_id = (int) id;
			}
			finally
			{
				_disconnectDb();
			}
		}

		public void addEvent(LogAction action, LogEvent _event)
		{
			try
			{
				string sql;
			
				sql = string.Format
					(
					@"
				INSERT INTO {0}(actionId, name, details, type, time)
					VALUES(@0, @1, @2, @3, @4);
				SELECT @@identity;", EVENT_TABLE);
				
				// actionId comes from the event's own Action, not from the action argument. The
				// trailing SELECT @@identity is discarded by ExecuteNonQuery, so the new event id
				// is not returned.
				Db.createCommandEx(sql, 
					_event.Action.Id,
					_event.Name,
					_event.Details,
					_event.Type,
					_event.Time
					).ExecuteNonQuery();
			}
			finally
			{
				_disconnectDb();
			}

		}

		public void addEvent(LogAction action, EventType type, string name, string details, DateTime time)
		{
			try
			{
				string sql;
			
				sql = string.Format
					(
					@"
				INSERT INTO {0}(actionId, name, details, type, time)
					VALUES(@0, @1, @2, @3, @4);
				SELECT @@identity;", EVENT_TABLE);
				
				Db.createCommandEx(sql, 
					action.Id,
					name,
					details,
					type,
					time
					).ExecuteNonQuery();
			}
			finally
			{
				_disconnectDb();
			}
		}

		/// <summary>
		/// Stamps the event with local DateTime.Now.
		/// </summary>
		public void addEvent(LogAction action, EventType type, string name, string details)
		{
			addEvent(action, type, name, details, DateTime.Now);
		}

		public void setActionStatus(LogAction action, ActionStatus status, DateTime finishTime)
		{
			try
			{
				string sql = string.Format(@"UPDATE {0} SET status=@0, finishTime=@1 WHERE id = @2;", ACTION_TABLE);
				Db.createCommandEx(sql, status, finishTime, action.Id).ExecuteNonQuery() ;
				// The object's status and finish time are updated only after the UPDATE has run
				// without throwing.
				action.m_status = status; action.m_finishTime = finishTime;
			}
			finally
			{
				_disconnectDb();
			}
		}

		public void updateActionDetails(LogAction action, string details)
		{
			try
			{
				string sql = string.Format(@"UPDATE {0} SET details=@0 WHERE id = @1;", ACTION_TABLE);
				Db.createCommandEx(sql, details, action.Id).ExecuteNonQuery();
				action.m_details = details;
			}
			finally
			{
				_disconnectDb();
			}
		}

		/// <summary>
		/// Returns null when no row has this id. The rebuilt action has no Holder, because the
		/// reader constructor does not load ownerId.
		/// </summary>
		public LogAction getAction(int actionId)
		{
			try
			{
				string sql = string.Format(@"SELECT * FROM {0} WHERE id=@0", ACTION_TABLE);
				SqlCommand cmd = Db.createCommandEx(sql, actionId);

				SqlDataReader reader = cmd.ExecuteReader();

				LogAction result = null;
				if(reader.Read())
				{
					result = new LogAction(reader);
				}
				reader.Close();
				return result;
			}
			finally
			{
				_disconnectDb();
			}
		}
		
		public LogEvent getEvent(int eventId)
		{
			try
			{
				string sql = string.Format(@"SELECT * FROM {0} WHERE id=@0", EVENT_TABLE);
				SqlCommand cmd = Db.createCommandEx(sql, eventId);
			
				SqlDataReader reader = cmd.ExecuteReader();

				LogEvent result = null;
				if(reader.Read())
				{
					result = new LogEvent(reader);
				}
				reader.Close();
				return result;
			}
			finally
			{
				_disconnectDb();
			}
		}

		public ArrayList enumActions(LogAction holder, DateTime start, DateTime finish, ActionStatus filter)
		{
			try
			{
				// SQL datetime cannot hold DateTime.MinValue or MaxValue, and converting them to
				// SqlDateTime would throw. These sentinels are therefore mapped to the SqlDateTime
				// bounds. For example, passing DateTime.MinValue as start gives 1753-01-01, which
				// in effect removes the lower bound.
				SqlDateTime _start = start == DateTime.MinValue ? SqlDateTime.MinValue : (SqlDateTime)start;
				SqlDateTime _finish = finish == DateTime.MaxValue ? SqlDateTime.MaxValue : (SqlDateTime) finish;
				ArrayList result = new ArrayList();
				SqlCommand cmd;
				// ActionStatus.all drops the status condition. Both time bounds are inclusive.
				if(filter == ActionStatus.all)
				{
					string sql = string.Format(@"SELECT * FROM {0} WHERE startTime>= @0 AND startTime <=@1", ACTION_TABLE);				
					cmd = Db.createCommandEx(sql, _start, _finish);
				}
				else
				{
					string sql = string.Format(@"SELECT * FROM {0} WHERE startTime>= @0 AND startTime <=@1 AND status =@2", 
						ACTION_TABLE);				
					cmd = Db.createCommandEx(sql, _start, _finish, filter);
				}

				SqlDataReader reader = cmd.ExecuteReader();
				while(reader.Read())
				{
					result.Add(new LogAction(reader));
				}
				reader.Close();
				return result;
			}
			finally
			{
				_disconnectDb();
			}
		}

		/// <summary>
		/// Returns every event whose actionId equals holder.Id, in whatever order the database
		/// returns them. An empty list means the action has no events.
		/// </summary>
		public ArrayList enumEvents(LogAction holder)
		{
			try
			{
				ArrayList result = new ArrayList();

				string sql = string.Format(@"SELECT * FROM {0} WHERE actionId=@0", EVENT_TABLE);				
				SqlDataReader reader = Db.executeReader(sql, holder.Id); 
				while(reader.Read())
				{
					result.Add(new LogEvent(reader));
				}
				reader.Close();
				return result;
			}
			finally
			{
				_disconnectDb();
			}
		}

		public void setReportForAction(LogAction action, string reportType, string reportData)
		{
			try
			{
				string sql = string.Format(@"UPDATE {0} SET [reportType]=@0, [reportData]=@1 WHERE id=@2", ACTION_TABLE);
				Db.executeNonQuery(sql, reportType, reportData, action.Id);
			}
			finally
			{
				_disconnectDb();
			}				
		}
		
		/// <summary>
		/// Any exception, including a failed lookup, comes back as null instead of propagating.
		/// </summary>
		public string getReportForAction(LogAction action)
		{
			try
			{
				string sql = string.Format(@"SELECT [reportData] FROM {0} WHERE id=@0", ACTION_TABLE);
				return Db.executeString(sql, action.Id);
			}
			catch(Exception)
			{
				return null;
			}
			finally
			{
				_disconnectDb();
			}				
		}

		/// <summary>
		/// Closes the base component first, then disposes and drops the Database so that Db would
		/// create a new one.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			
			if(m_db != null)
				m_db.Dispose();
			m_db = null;
		}

		/// <summary>
		/// Only disconnects. m_db is kept, so the next call reuses the same Database object.
		/// </summary>
		private void _disconnectDb()
		{
			if(m_db != null) m_db.disconnect();
		}

		private Database m_db = null;
		private Database Db
		{
			get
			{
				if(m_db == null)
				{
					m_db = new Database();
				}
				return m_db;
			}

		}

		#region 3. LogTasks

		/// <summary>
		/// Finds the action with this name that is no longer executing and has the latest
		/// finishTime. The executing status is formatted into the SQL as an integer literal, while
		/// the name is a parameter. A second round trip through getAction loads the full row.
		/// Returns null when no such action exists.
		/// </summary>
		public LogAction getLastTask(string name)
		{
			const string sql = @"SELECT TOP 1 [id] from drwifi_task_action
                                    where status <> {0} and name=@0
                                    order by finishTime desc";
			int lastId = -1;
            using (SqlDataReader reader = Db.executeReader(string.Format (sql, Convert.ToInt32(ActionStatus.executing)), name))
            {
                if (!reader.Read())
                    return null;
                lastId = (int)reader["id"];
            }
            return getAction(lastId);
		}
		#endregion
	}

	/// <summary>
	/// An action created with the public constructor has no id until createAction succeeds. Id
	/// guards that state by throwing.
	/// </summary>
	[Serializable]
	public class LogAction
	{
		private LogAction m_holder;
		private string m_name;
		private DateTime m_startTime;

		internal DateTime m_finishTime;
		internal ActionStatus m_status;
		internal string m_reportType;
	

		internal int m_id = -1;
		internal string m_details = null;
		public LogAction(LogAction holder, string name, string details, DateTime startTime)
		{
			m_holder = holder;
			m_name = name;
			m_details = details;
			m_startTime = startTime;
		}

		/// <summary>
		/// status is read with GetByte, so the column must hold a byte-sized value. A NULL
		/// finishTime becomes DateTime.MinValue, and a NULL reportType becomes null through the
		/// as-cast.
		/// </summary>
		internal LogAction(SqlDataReader reader)
		{
			m_holder = null;
			m_name = reader.GetString(reader.GetOrdinal ("name"));
			if(!reader.IsDBNull(reader.GetOrdinal("details")))
				m_details = reader.GetString(reader.GetOrdinal("details"));
			m_startTime = reader.GetDateTime (reader.GetOrdinal ("startTime"));
			int ftIndex = reader.GetOrdinal ("finishTime");
			m_finishTime = reader.IsDBNull (ftIndex) ? DateTime.MinValue : reader.GetDateTime(ftIndex);
			m_status = (ActionStatus)reader.GetByte(reader.GetOrdinal("status"));
			m_id = reader.GetInt32(reader.GetOrdinal("id"));
			m_reportType = reader["reportType"] as string;
		}

		public string Name
		{
			get { return m_name; }
		}
		
		public string Details
		{
			get { return m_details; }
		}

		public DateTime StartTime
		{
			get { return m_startTime; }
		}

		public DateTime FinishTime
		{
			get { return m_finishTime; }
		}		
		public LogAction Holder
		{
			get {return m_holder; }
		}

		/// <summary>
		/// -1 is the marker for "not yet inserted", which is set at declaration and replaced only
		/// by createAction.
		/// </summary>
		public int Id
		{
			get 
			{
				if(m_id == -1)
					throw new GenericException("You must add action to background tasks first.");
				return m_id;
			}
		}

		public ActionStatus Status
		{
			get {return m_status;}
		}

		public string ReportType
		{
			get{return m_reportType; }
		}
	}

	/// <summary>
	/// An event built with the public constructor keeps Id 0, because addEvent never writes the
	/// inserted id back.
	/// </summary>
	[Serializable]
	public class LogEvent
	{
		private LogAction m_action;
		private EventType m_type;
		private string m_name;
		private DateTime m_time;
		private int m_id;
		private string m_details = null;

		public LogEvent(LogAction action, EventType type, string name, string details, DateTime time)
		{
			m_action = action;
			m_type = type;
			m_name = name;
			m_details = details;
			m_time = time;
		}

		/// <summary>
		/// Rebuilt events have no Action, since the reader constructor does not resolve actionId to
		/// a LogAction.
		/// </summary>
		internal LogEvent(SqlDataReader reader)
		{
			m_action = null;
			m_name = reader.GetString(reader.GetOrdinal ("name"));
			if(!reader.IsDBNull(reader.GetOrdinal ("details")))
				m_details = reader.GetString(reader.GetOrdinal ("details"));
			m_time = reader.GetDateTime (reader.GetOrdinal ("time"));
			m_type = (EventType) reader.GetByte(reader.GetOrdinal("type"));
			m_id = reader.GetInt32 (reader.GetOrdinal ("id"));
		}

		public LogAction Action
		{
			get
			{
				return m_action;
			}
		}

		public EventType Type
		{
			get
			{
				return m_type;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
		}

		public string Details
		{
			get
			{
				return m_details;
			}
		}

		public DateTime Time
		{
			get
			{
				return m_time;
			}
		}

		public int Id
		{
			get {return m_id;}
		}
	}

	/// <summary>
	/// Registers the task under the name "configuration", passing an empty string and true to
	/// AgentTask.
	/// </summary>
	class ConfigurationTask : AgentTask, IProcessTaskResult
	{
		public ConfigurationTask()
			:base("configuration", "", true) {}

		/// <summary>
		/// Ignores the returned XML and always reports success with no follow-up action.
		/// </summary>
		public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
		{
			pact = PostAction.pactNone;
			return ActionStatus.successful;
		}

		/// <summary>
		/// Resolves the root owner of this task's agent, then exports the configuration below it as
		/// XML into a StringBuilder and returns the text. cfg is disposed in finally even when the
		/// export throws. The success log line is written only when no exception occurs.
		/// </summary>
		public override string constructBody(Object ctx, Database db)
		{
			Log.writeStart(LogLevel.Information, @"Preparing configuration task");
			
			Configuration cfg = null;
			try
			{
				int rootOwner = db.findRootOwner(base.AgentialId);
				cfg = new Configuration();
				StringBuilder strXml = new StringBuilder();
				cfg.export(ctx as IModelContext, rootOwner, new XmlTextWriter(new StringWriter(strXml)), 
					new AnotherAgentiaExportBlocker(base.AgentialId));
				Log.writeOk(LogLevel.Information, @"Preparing configuration task");
				return strXml.ToString();
			}
			finally
			{
				if(cfg != null) cfg.Dispose();
			}
		}

		/// <summary>
		/// Export filter that keeps the agent's own Site.
		/// </summary>
		class AnotherAgentiaExportBlocker : IExportBlocker
		{
			private int m_agentialId;
			public AnotherAgentiaExportBlocker(int agentialId)
			{
				m_agentialId = agentialId;
			}		
			
			public bool block(Instance instance)
			{
				// Only Site instances whose id differs from the agent's id are blocked. Instances
				// of every other class, and the agent's own Site, are exported.
				return instance.Class.Name == "Site" && instance.Id != m_agentialId;
			}
		}
	}

	/// <summary>
	/// Plain field bag for a mail message, with every field starting as null.
	/// </summary>
	public class SendMailInfo
	{
		public string mailTo = null;
		public string subject = null;
		public string message = null;
		public string zippy = null;
	}
}
