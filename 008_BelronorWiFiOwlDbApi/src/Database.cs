/*
 * Manages a SQL Server database as a COM+ serviced component. It creates, migrates and drops a
 * core schema from SQL scripts embedded in the assembly, keeps stored procedures and functions in
 * step with an embedded XML index, and stores models, instances, agent tasks and task results. One
 * lazily opened connection, m_connection, is shared through _Connection, and many public methods
 * close it in a finally block through disconnect unless AutoDisconnect is false, so a method that
 * calls another public method reopens the connection for its later commands. All SQL goes through
 * the execute helpers, which bind arguments by position as @0, @1 and so on, with a default
 * timeout of 300 seconds. Schema versions live in a one-row table, drwifi_db_schema or the older
 * belronor_db_schema, and the connection string comes from application settings or from a small
 * XML config file.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Security;
using System.Configuration;
using System.Collections;
using System.EnterpriseServices;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Text;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.DbApi
{
	/// <summary>
	/// Database API 
	/// </summary>
	[Transaction(TransactionOption.Required)]
	[EventTrackingEnabled(true)]
	[JustInTimeActivation(true)]
	public class Database : ServicedComponentEx
	{
		/// <summary>
		/// Versions of this build's schema. isValidVersion compares both to the stored row as exact
		/// text, and StaticSchemaVersion parses the first one for migration.
		/// </summary>
		private const string          s_staticPartVersion = "2.6";
		private const string          s_dynamicPartVersion = "1.1";

		/// <summary>
		/// When false, disconnect does nothing, so a caller can run several public methods on one
		/// connection. It must later set this back to true and call disconnect, or dispose the
		/// component.
		/// </summary>
		public bool                   AutoDisconnect = true;

		/// <summary>
		/// Manifest resource names of the object index. Each object's script is loaded as
		/// DbObjects.&lt;name&gt;.sql under the same prefix.
		/// </summary>
		private const string RES_DB_OBJECTS = "Belronor.WiFiOwl.DbApi.DbSchema.DbObjects";
		private const string RES_DB_OBJECTS_INDEX = "Belronor.WiFiOwl.DbApi.DbSchema.DbObjects.DbObjects_index.xml";

		/// <summary>
		/// Core drop and create scripts. The drop script text is also copied into the schema table,
		/// so a later dropStaticSchema runs the script that was stored with the schema.
		/// </summary>
		private const string STATIC_DROP = "Belronor.WiFiOwl.DbApi.DbSchema.drop_core.sql";
		private const string STATIC_CREATE = "Belronor.WiFiOwl.DbApi.DbSchema.create_core.sql";

		private const string          DBAPI_NAMESPACE_PREFIX = "Belronor.WiFiOwl.DbApi.";

		private const string DB_USAGE_LOCK = "Belronor.WiFiOwl.DbApi.Lock.Database";
		private const string DB_WANT_EXCLUSIVE_LOCK = "Belronor.WiFiOwl.DbApi.Lock.DatabaseExclusive";

		private const string SHARED = "Shared";
		private const string EXCLUSIVE = "Exclusive";

		/// <summary>
		/// Matched against exception message text to choose the retry-until-deadline connection
		/// path.
		/// </summary>
		private const string TimeoutExpiredPattern = "Timeout expired.";

		// определяем блокировки доступа к БД, стандартные методы не подходят, 
		// т.к. они не позволяют проверять общие блокировки (shared)
		// что нужно для разрешения доступа к БД более одного клиенту

		public Database()
		{
			if(_setLock(DB_WANT_EXCLUSIVE_LOCK, SHARED))
				// вначале проверяем, не включена ли монопольная блокировка
				_resetLock(DB_WANT_EXCLUSIVE_LOCK);
			else
				throw new DbLockedException();

			if(!_setLock(DB_USAGE_LOCK, SHARED)) // если БД кем-то используется - не разрешаем доступ
				throw new DbLockedException();
		}

		// ------------------------ STRUCTURE -----------------------------------
		public bool isClean()
		{
			try
			{
				string connString = _getConnectionString();
				// A connection string without the exact text "database=" is reported as clean
				// without querying the server.
				if(connString.LastIndexOf("database=") == -1) // новое соединение
					return true;

				// The schema counts as clean only when no object name starts with drwifi or axens.
				return executeInt("SELECT COUNT(*) FROM [sysobjects] WHERE name LIKE 'drwifi%' or name like 'axens%'")==0;
			}
			finally
			{
				// Runs even when reading the connection string throws.
				disconnect();
			}
		}

		public bool isValidVersion()
		{
			try
			{
				// The schema table holds one row, so the count is 0 or 1.
				int cnt = executeInt(string.Format(@"SELECT COUNT(*) FROM {0}
                    WHERE [staticPartVersion]=@0 AND [dynamicPartVersion]=@1", _getDbSchemaTableName()),
					s_staticPartVersion, s_dynamicPartVersion);
				return cnt != 0;
			}
			catch
			{
				// Every failure becomes this exception, including a missing schema table or a
				// scalar that isn't an int, so callers see an unsupported version rather than an
				// SQL error.
				throw new GenericException("Unsupported db schema version.");
			}
		}

		public void createStaticSchema()
		{
			try
			{
				Log.writeStart(LogLevel.Analyze, "Create static schema");
				// The schema table goes first, so its row holds the version and drop script before
				// any core object exists. CREATE TABLE throws if the table already exists.
				_createDbSchemaTable();

				Stream scriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(STATIC_CREATE);
				// The command has empty text, runs on the shared connection with the default
				// timeout, and is handed to SqlScript.Execute together with the script reader.
				SqlScript.Execute(createCommandEx(""), new StreamReader(scriptStream));

				// isNew true skips reading drwifi_db_object, so every object in the index is
				// inserted and created.
				processStoredProcs(true);

				Log.writeOk(LogLevel.Analyze, "Create static schema");
			} 
			finally
			{
				disconnect();
			}
		}

		public Version updateStaticSchema()
		{
			string            oldssver;
			// Only the first row is read; the table is expected to hold a single row.
			using(SqlDataReader dr = executeReader(string.Format("SELECT * FROM [{0}]", 
				_getDbSchemaTableName())))
			{
				dr.Read(); 
				oldssver = dr["staticPartVersion"] as string; 
				string tmp = dr["dynamicPartVersion"] as string;
			} 

			// Example: a stored "2.7" against build 2.6 throws here, while a stored "2.5" goes on
			// to migrate.
			if(new Version(oldssver) > StaticSchemaVersion)
				throw new FatalException(
					"Unable to migrate static schema from {0} to {1}. The database was created by newer version " +
					"of software and thus isn't supported by this version. Choose another database.", 
					oldssver, StaticSchemaVersion);

			// Returns the version that was stored before the migration ran.
			return migrateStaticSchema(StaticSchemaVersion);
		}

		/// <summary>
		/// Finds the migration chain with the fewest steps. It walks the XML backwards from the
		/// target version, using migration elements whose parent carries the source version.
		/// </summary>
		private class MigrationPathFinder
		{
			/// <summary>
			/// Root of the migration document, searched with "//" XPath on every step.
			/// </summary>
			private readonly XmlNode m_root;

			/// <summary>
			/// Stays null when no chain links the two versions.
			/// </summary>
			private ArrayList m_path = null;

			public MigrationPathFinder(XmlNode docRoot, Version oldv, Version newv)
			{
				m_root = docRoot;
				_find(new ArrayList(), oldv, newv);
			}

			public ArrayList Path
			{
				get { return m_path; }
			}

			private void _find(ArrayList migPath, Version oldv, Version newv)
			{
				// The "to" attribute must equal Version.ToString text, so for Version("2.6") an
				// attribute of "2.6" matches and "2.6.0" does not.
				foreach(XmlElement mig in m_root.SelectNodes(
					string.Format("//migration[@to='{0}']", newv)))
				{
					// The source version of a step is the version attribute of its parent element.
					XmlElement source = mig.ParentNode as XmlElement;
					Version kind = new Version(source.GetAttribute("version"));
					
					// Only sources between the old and new versions, ends included, are followed,
					// whichever direction the migration runs. This bounds the recursion.
					if(oldv < newv)
					{
						if(kind > newv || kind < oldv)
							continue;
					}
					else
						if(kind < newv || kind > oldv)
							continue;

					// Each branch gets its own copy, so sibling branches don't add to one shared
					// list.
					ArrayList curMigPath = new ArrayList(migPath);
					curMigPath.Add(mig);

					// Reaching the old version completes a chain. Otherwise the search continues
					// from this source toward the old version.
					if(kind == oldv)
						_newPath(curMigPath);
					else
						_find(curMigPath, oldv, kind);
				}
			}

			private void _newPath(ArrayList path)
			{
				// Shorter chains replace longer ones; a chain of equal length keeps the one found
				// first.
				if(m_path == null || m_path.Count > path.Count)
					m_path = path;
			}
		}

		public Version migrateStaticSchema(Version toVersion)
		{
			Log.writeStart(LogLevel.Analyze, "Migrate db schema");

			string            oldssver;
			using(SqlDataReader dr = executeReader(
				string.Format("SELECT * FROM [{0}]", _getDbSchemaTableName()))) 
			{
				dr.Read(); 
				oldssver = dr["staticPartVersion"] as string; 
				string tmp = dr["dynamicPartVersion"] as string;
			} 

			XmlDocument doc = new XmlDocument();
			doc.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream(
				DBAPI_NAMESPACE_PREFIX + "DbSchema.schema_migrations.xml"));

			Log.write(LogLevel.Analyze, 
				"Static db schema will be migrated from {0} to {1}", oldssver, toVersion);

			// The constructor runs the whole search before Path is read.
			MigrationPathFinder finder = new MigrationPathFinder(doc.DocumentElement, 
				new Version(oldssver), toVersion);

			// A null path means no chain of migration elements connects the stored version to the
			// target.
			if(finder.Path == null)
			{
				throw new FatalException("Unable to migrate static schema from {0} to {1}. " +
					"Could not find any path for such migration. " +
					"The database isn't supported by this version. Choose another database.", 
					oldssver, toVersion);
			}

			// Path is stored target-first, so it is run from the end. Example 2.4 to 2.6 through
			// 2.5 gives Path [to 2.6, to 2.5], and index 1, the 2.5 step, runs first.
			for(int migNmb = finder.Path.Count - 1; migNmb >= 0; migNmb--)
			{
				XmlElement mig = finder.Path[migNmb] as XmlElement;

				string migName = "Migrate to " + mig.GetAttribute("to");
				Log.writeStart(LogLevel.Analyze, migName);

				// A CommandTimeout of 0 gives each migration script unlimited time.
				SqlCommand cmd = createCommand(0);
				SqlScript.Execute(cmd, new StringReader(mig.InnerText));

				Log.writeOk(LogLevel.Analyze, migName);
			}

			// The new version is written only after every step has run; a step that throws leaves
			// the stored version as it was.
			_updateDbSchemaVersions(toVersion);

			Log.writeOk(LogLevel.Analyze, "Migrate db schema");
			return new Version(oldssver);
		}

		public void dropStaticSchema()
		{
			try
			{
				// скрипт для уничтожения один на все версии (все версии из бд)
				string            script = null;
				try
				{
					// Any failure here, such as a missing table, leaves script null and selects
					// the embedded drop script.
					script = executeString("SELECT TOP 1 [dropScript] FROM [drwifi_db_schema]");
				}
				catch
				{
					// ignore
				}
			
				TextReader sqlreader = null;
				// Also null when the table exists but has no row.
				if(script == null)
				{
					Stream dropScriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(STATIC_DROP);
					sqlreader = new StreamReader(dropScriptStream);
				}
				else
					sqlreader = new StringReader(script);
				SqlScript.Execute(createCommand(), sqlreader);

				try
				{ 
					// The version table is removed after the drop script has run; errors, such as
					// the table already being gone, are ignored.
					executeNonQuery("DROP TABLE [drwifi_db_schema]");
				}
				catch{}
			}
			finally
			{
				disconnect();
			}
		}

		/// <summary>
		/// Builds a new Version from the constant on each read.
		/// </summary>
		public static Version StaticSchemaVersion
		{
			get { return new Version(s_staticPartVersion); }
		}

		/// <summary>
		/// Reconciles the drwifi_db_object table with the embedded index. Recorded objects with a
		/// newer index version are dropped and recreated, recorded objects missing from the index
		/// are deleted and dropped, and index objects never recorded are inserted and created.
		/// </summary>
		public void processStoredProcs(bool isNew)
		{
			Log.writeStart(LogLevel.Analyze, "Process db objects list");

			// открываем индекс движка
			Stream resColl = Assembly.GetExecutingAssembly().
				GetManifestResourceStream(RES_DB_OBJECTS_INDEX);
			XmlDocument doc = new XmlDocument();
			doc.Load(resColl);

			// Keys of recorded objects in the form type#name, for example "p#GetX".
			ArrayList old = new ArrayList();

			if(!isNew)
			{
				DataTable dt = executeIntoDataTable("SELECT * FROM [drwifi_db_object]");

				// проверка всего что есть в БД
				foreach(DataRow dr in dt.Rows)
				{
					string            objName = dr["name"] as string;
					string            objType = dr["type"] as string;
					// Throws GenericException for any recorded type other than p or f.
					string            objTypeName = _getObjectName(objType);

					Version       objVersion = new Version(dr["version"] as string);

					// ищем объект в описании
					XmlNode objNode = doc.SelectSingleNode(
						string.Format("//{1}[@name='{0}']", objName, objTypeName));
					if(objNode != null)
					{
						// если объект в индексе есть - проверяем версию
						Version newVersion = new Version(objNode.Attributes["version"].Value);
						// Equal or older index versions leave the object untouched.
						if(newVersion > objVersion)
						{
							// замещаем ресурс
							Log.write(LogLevel.Analyze, "Update {3} '{0}' from {1} to {2}", 
								objName, objVersion, newVersion, objTypeName);

							executeNonQuery(
								"UPDATE [drwifi_db_object] SET [version]=@0 WHERE [name]=@1 AND type=@2", 
								newVersion.ToString(), objName, objType);

							// пересоздаем скрипт
							// удаляем
							try
							{
								// Example: type p and name GetX give "DROP PROCEDURE
								// sp_drwifi_GetX". An error is ignored, so an object that is
								// already missing is still created.
								executeNonQuery(string.Format("DROP {1} {2}_drwifi_{0}", 
									objName, objTypeName.ToUpper(), _getObjectPrefix(objType)));
							}
							catch{}
							// создаем	
							Stream gres = Assembly.GetExecutingAssembly().GetManifestResourceStream(
								DBAPI_NAMESPACE_PREFIX + "DbSchema.DbObjects." + objName + ".sql");
							// The whole script runs as one batch through executeNonQuery.
							string sql = new StreamReader(gres).ReadToEnd();
							executeNonQuery(sql);
						}
					}
					else
					{
						// если объекта нет - удаляем
						Log.write(LogLevel.Analyze, "Delete {1} '{0}'", objName, objTypeName);
						
						executeNonQuery("DELETE FROM [drwifi_db_object] WHERE [name]=@0 AND [type]=@1", 
							objName, objType);
						// Unlike the update path, a failing DROP here is not caught and stops the
						// pass.
						executeNonQuery(string.Format("DROP {1} {2}_drwifi_{0}", objName, 
							objTypeName.ToUpper(), _getObjectPrefix(objType)));
					}

					// Every recorded object is marked, so the index pass below adds only entries
					// that were never recorded.
					old.Add(objType + "#" + objName);
				}
			}

			// проверка скриптов в индексе
			foreach(XmlNode objNode in doc.DocumentElement.SelectNodes("*"))
			{
				string            objName = objNode.Attributes["name"].Value;
				string            objType = _getObjectType(objNode.Name);
				if(!old.Contains(objType + "#" + objName))
				{
					// если объекта нет - добавляем
					Log.write(LogLevel.Analyze, "Add {1} '{0}'", objName, _getObjectName(objType));

					executeNonQuery(
						"INSERT INTO [drwifi_db_object] (name, type, version) VALUES (@0, @1, @2)", 
						objName, objType, objNode.Attributes["version"].Value);
					
					// создаем	
					Stream gres = Assembly.GetExecutingAssembly().GetManifestResourceStream(
						DBAPI_NAMESPACE_PREFIX + "DbSchema.DbObjects." + objName + ".sql");
					string sql = new StreamReader(gres).ReadToEnd();
					executeNonQuery(sql);
				}
			}

			Log.writeOk(LogLevel.Analyze, "Process db objects list");
		}
	
		public void clearDbObjects()
		{
			Log.writeStart(LogLevel.Analyze, "Clear db objects list");
			try
			{
				executeNonQuery("update [drwifi_db_object] set [version] = '0.0.0.0'");
			}
			catch // backward compatibility
			{
				// Any failure of the first update triggers this statement against the older table
				// name.
				executeNonQuery("update [belronor_db_object] set [version] = '0.0.0.0'");
			}
			Log.writeOk(LogLevel.Analyze, "Clear db objects list");
		}

		/// <summary>
		/// Matches case-insensitively; any other value throws.
		/// </summary>
		private string _getObjectName(string type)
		{
			// found as "p" or "f"
			// replaced by "procedure" or "function"
			switch(type.ToLower())
			{
				case "p": return "procedure";
				case "f": return "function";
			}

			throw new GenericException("DbObjects: invalid object type - '{0}'", type);
		}

		private string _getObjectType(string name)
		{
			// found as "procedure" or "function"
			// replaced by "p" or "f"
			switch(name.ToLower())
			{
				case "procedure": return "p";
				case "function": return "f";
			}

			throw new GenericException("DbObjects: invalid object name - '{0}'", name);
		}

		private string _getObjectPrefix(string type)
		{
			// found as "p" or "f"
			// replaced by "sp" or "fn"
			switch(type.ToLower())
			{
				case "p": return "sp";
				case "f": return "fn";
			}

			throw new GenericException("DbObjects: invalid object type - '{0}'", type);
		}

		private void _createDbSchemaTable()
		{
			// Throws if the table already exists; addModel depends on that to reach its ignored
			// catch.
			executeNonQuery(
				@"CREATE TABLE [drwifi_db_schema]
                    (
	                    [staticPartVersion] varchar(50) NOT NULL ,
	                    [dynamicPartVersion] varchar(50) NOT NULL ,
	                    [dropScript] text NOT NULL
                    )");

			// Writes the single row with the build's static version.
			_updateDbSchemaVersions(StaticSchemaVersion);
		}

		/// <summary>
		/// Replaces the single row of the schema table with the given static version, the current
		/// dynamic version and the embedded drop script, so a later dropStaticSchema uses the
		/// script of the build that last wrote it. Falls back to the belronor_ table when the
		/// drwifi_ statement fails.
		/// </summary>
		private void _updateDbSchemaVersions(Version toSSVersion)
		{
			Stream dropScriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(STATIC_DROP);
			string            dropScript = new StreamReader(dropScriptStream).ReadToEnd();
			string dq = @"DELETE FROM [drwifi_db_schema];
                INSERT INTO [drwifi_db_schema] (staticPartVersion, dynamicPartVersion, dropScript)
                                VALUES(@0, @1, @2)";
            try
            { // try upgrade from older schema version
                executeNonQuery(dq, toSSVersion.ToString(), s_dynamicPartVersion, dropScript);
            }
            catch// need repair db
            {                
				executeNonQuery(dq.Replace("drwifi", "belronor"), toSSVersion.ToString(), 
                    s_dynamicPartVersion, dropScript);            
            }
		}

		/// <summary>
		/// Returns the belronor_ table name whenever no drwifi_db_schema object exists, including on
		/// an empty database.
		/// </summary>
		private string _getDbSchemaTableName()
        {
            // Looks up the exact name in sysobjects, so this works on databases created under
            // either table name.
            if(executeInt("select count(*) from [sysobjects] where name=@0", "drwifi_db_schema") <= 0)
                return "belronor_db_schema";
            else return "drwifi_db_schema";
        }

		//функции

		// добавление модели в БД
		// если такой модели не существует, модель создается,
		// запускается генератор схемы
		// запускается система миграции, если возможно, иначе модель считается не действительной.
		public void addModel(ModelProduct model)
		{
			try
			{
				try
				{
					// getModelId throws FatalException when no row matches product and three-part
					// version, active or not, so the schema is generated only for models absent
					// from drwifi_model. That call also closes the shared connection, which
					// reopens on the next command.
					getModelId(model, false);
					Log.write(LogLevel.Debug, "Model '{0}' is already in DB, but it isn't active. Model schema generation has been skipped.");
				}
				catch // N. по-любому возникаем если модели в БД нету
				{
					ModelSchema.generate(this, model);
				}

				// стандартный метод сброса версии схемы, но лучше переделать
				// на триггер срабатывающий после вставки в drwifi_model для будущего
				// соответствия с версией модели
				try
				{
					// If the update fails, for instance when the schema table is missing, the
					// catch creates the table and retries. Every failure inside that fallback is
					// ignored.
					executeNonQuery(
						"UPDATE [drwifi_db_schema] SET [dynamicPartVersion]=@0", 
						s_dynamicPartVersion);
				}
				catch
				{
					try
					{
						_createDbSchemaTable();
						executeNonQuery(
							"UPDATE [drwifi_db_schema] SET [dynamicPartVersion]=@0", 
							s_dynamicPartVersion);
					}
					catch{}
				}
			}
			finally
			{
				disconnect();
			}
		}

		public void setModelActive(ModelProduct model, bool active)
		{
			try
			{
				// Sets the active flag on the row of drwifi_model that matches the given model.
				executeNonQuery(string.Format("update {0} set [active]=@0 where [id]=@1", "drwifi_model"), active?1:0, getModelId(model, false));
			}
			finally
			{
				disconnect();
			}
		}

		// удаление схемы модели в данной базе
		// после выполнения рекомендуется вызвать функцию dropStaticSchema, с последующим Create
		public void removeModel(ModelProduct model)
		{
			try
			{
				Log.writeStart(LogLevel.Analyze, "Remove model {0} schema", model);
				// Timeout 0 lets the delete run without limit. getModelId throws before the delete
				// when the model isn't stored.
				executeNonQuery(0, "DELETE FROM [drwifi_model] WHERE id=@0", getModelId(model, false));
				Log.writeOk(LogLevel.Analyze, "Remove model {0} schema", model);
			}
			finally
			{
				disconnect();
			}
		}

		public void removeModel(ModelInfo modelInfo)
		{
			try
			{
				Log.writeStart(LogLevel.Analyze, "Remove model {0} schema", modelInfo);
				// The id is used as given; an unknown id deletes nothing and raises no error.
				executeNonQuery(0, "DELETE FROM [drwifi_model] WHERE id=@0", modelInfo.Id);
				Log.writeOk(LogLevel.Analyze, "Remove model {0} schema", modelInfo);
			}
			finally
			{
				disconnect();
			}
		}

		// enumerate (all or by product name) models in database
		public ArrayList enumModels(string product)
		{
			try
			{
				// формирование списка моделей в виде ModelInfo 
				ArrayList modelsInfo = new ArrayList();

				// Only active rows of the given product are returned.
				using(SqlDataReader dr = executeReader(
					"SELECT * FROM [drwifi_model] WHERE [product] = @0 and [active]=1", product))
				{
					while(dr.Read())
					{
						ModelInfo modelInfo = new ModelInfo();
						modelInfo.Product = dr.GetString(dr.GetOrdinal("product"));
						// The version column holds text and is parsed into a Version here.
						modelInfo.Version = new Version(dr.GetString(dr.GetOrdinal("version")));
						modelInfo.Id      = dr.GetInt32(dr.GetOrdinal("id"));
				
						modelsInfo.Add(modelInfo);
					}
				}

				return modelsInfo;
			}
			finally
			{
				disconnect();
			}
		}

		// check model present in database
		public bool hasModel(ModelProduct model)
		{
			try
			{
				string            sql = 
					"SELECT COUNT(*) FROM [drwifi_model] WHERE [version]=@0 AND [product]=@1 and [active]=1";
				return 
					0 != executeInt(sql, model.ModelVersion.ToString(3), model.ProductName);
			}
			finally
			{
				disconnect();
			}
		}

		// returns model id by its name and version in database
		public int getModelId(ModelProduct model, bool onlyActive)
		{
			try
			{
				string            sql = 
					"SELECT [id] FROM [drwifi_model] WHERE [version]=@0 AND [product]=@1";
				if(onlyActive)
					sql += " and [active]=1";

				// -1 marks that no row was read and turns into the exception below.
				int               modelId = -1;
				using(SqlDataReader dr = 
						  executeReader(sql, model.ModelVersion.ToString(3), model.ProductName))
				{
					// If several rows match, the id of the first row returned is used.
					if(dr.Read())
						modelId = dr.GetInt32(dr.GetOrdinal("id"));
				}		

				if(modelId == -1)
					throw new FatalException(
						"Model {0}-{1}.* not found in db", model.ProductName, 
						model.ModelVersion.ToString(3));
			
				return modelId;
			}
			finally
			{
				disconnect();
			}
		}

		// возвращает id владельца верхнего уровня(не агенциала)
		public int findRootOwner(int instanceId)
		{
			try
			{
				// -1 returns at once without a query; the finally still closes the connection.
				if(instanceId == -1) return -1;

				// Follows ownerId links upward until one is NULL, or more steps than there are instances
				// show a cycle, and returns the last id reached.
				// If the start id has no row, the loop ends with @id equal to it.
				string            sql = @"DECLARE @id int, @ownerId int, @steps int
					SET @id = 0
				    SET @ownerId = @0
					SELECT @steps = COUNT(*) FROM [drwifi_instance]
						WHILE (not(@ownerId IS NULL) AND @steps >= 0)
							BEGIN
								SET @id = @ownerId
								SET @ownerId = NULL
								SET @steps = @steps - 1
								SELECT @id = id, @ownerId = ownerId
									FROM [drwifi_instance] WHERE id = @id
							END
						SELECT @id";

				// Example: rows 5 with owner 3 and 3 with owner NULL. Starting at 5 gives @id 5
				// and owner 3, then @id 3 and owner NULL, so 3 is returned.
				return executeInt(sql, instanceId);
			}
			finally
			{
				disconnect();
			}
		}

		// экземпляры агента
		public int addAgentTask(int agentialId, int actionId, AgentTask task)
		{
			const string szLog = "Add task '{0}' for agential id={1}";
			Log.writeStart(LogLevel.Debug, szLog, task.Mode, agentialId);
			try
			{
				// Throws GenericException for an instance without an agent row, before anything is
				// inserted.
				int               agentId = getAgentByAgential(agentialId);

				#region Task Is Unique ?
				// проверка уникального таска, если такого нет - возвращаем индекс 
				// если есть возвращаем значение и выходим из функции
				if(task.IsUnique)
				{
					// Only pending tasks, status 0, count. A completed task of the same mode,
					// status 1, doesn't stop a new unique task being added.
					string sql = "SELECT id FROM [drwifi_agent_task] WHERE agentId=@0 AND mode=@1 and [status]=0";
					using(SqlDataReader dr = executeReader(sql, agentId, task.Mode))
					{
						if(dr.Read())
						{
							Log.writeStart(LogLevel.Debug, "Task is unique and already exists");
							// Returning from inside the using closes the reader before the finally
							// closes the connection.
							return dr.GetInt32(dr.GetOrdinal("id"));
						}
					}
					Log.write(LogLevel.Debug, "Task is unique and doesn't exist - adding");
				}
				else 
				{
					Log.write(LogLevel.Debug, "Task is not unique - adding");
				}
				#endregion

				string       customBody = task.CustomBody;

				// Parameters map as @0 agentId, @1 mode, @2 body and @3 actionId. The CAST is
				// needed because @@identity is numeric and executeInt casts the scalar straight to
				// int.
				string sql2 = @"
				INSERT INTO [drwifi_agent_task] (actionId, agentId, mode, body) VALUES(@3, @0, @1, @2);
    			SELECT CAST(@@identity AS int)";
				int iRetVal = executeInt(sql2, agentId, task.Mode, customBody, actionId);
				Log.writeOk(LogLevel.Debug, szLog, task.Mode, agentialId);
				return iRetVal;
			}
			finally
			{
				disconnect();
			}
		}

		public ArrayList enumAgents()
		{
			try
			{
				ArrayList         retVal = new ArrayList();
				// Every agent row is returned, with instanceId stored as the agential id.
				using(SqlDataReader dr = executeReader("SELECT * FROM [drwifi_agent]"))
				{
					while (dr.Read())
					{
						Agent a = new Agent();
						a.m_agentialId = dr.GetInt32(dr.GetOrdinal("instanceId"));
						a.m_id = dr.GetInt32(dr.GetOrdinal("id"));
						retVal.Add(a);
					}
				}
				return retVal;
			}
			finally
			{
				disconnect();
			}
		}

		public void removeAgentTask(int taskId)
		{
			try
			{
				// удаляет запись о полученных к выполнению Агенциалом(у которого вызывается функция) задачах
				Log.write(LogLevel.Debug, "Remove agent task id={0}", taskId);

				string sql = "DELETE FROM [drwifi_agent_task] WHERE [id]=@0";
				// An unknown id deletes no row and raises no error.
				executeNonQuery(sql, taskId);
			}
			finally
			{
				disconnect();
			}
		}

		// функция выбирает из таблицы запись, выбирая набор задач для агента
		public ArrayList enumAgentTasks(IAgentTaskFactory factory, int agentialId)
		{
			try
			{
				// Resolved before the reader opens, because this call closes the shared connection
				// in its finally.
				int               agentId = getAgentByAgential(agentialId);

				string            sql = @"SELECT * FROM [drwifi_agent_task] at WHERE at.agentId=@0 AND [status]=0";
				SqlCommand        cmd = createCommandEx(sql, agentId);
				// The reader is not in a using block; it is closed explicitly after the loop.
				SqlDataReader     dr = cmd.ExecuteReader();
				ArrayList         retVal = new ArrayList();
				// Ordinals are looked up once, before rows are read; a missing column throws here.
				int               iModeIdx = dr.GetOrdinal("mode");
				int               iIdIdx = dr.GetOrdinal("id");
				int               iActionIdIdx = dr.GetOrdinal("actionId");
				int               iCustomBodyIdx = dr.GetOrdinal("body");
				while (dr.Read())
				{
					// The factory picks the concrete task type from the mode string.
					AgentTask t  = factory.create(dr.GetString(iModeIdx));
					t.m_id = dr.GetInt32(iIdIdx);
					t.m_mode = dr.GetString(iModeIdx);
					t.m_actionId = dr.GetInt32(iActionIdIdx);
					t.m_customBody = dr.GetString(iCustomBodyIdx);
					t.m_agentialId = agentialId;
					retVal.Add(t);
				}
				dr.Close();
				return retVal;
			}
			finally
			{
				disconnect();
			}
		}

		public AgentTask getAgentTask(IAgentTaskFactory factory, int taskId, int agentialId)
		{
			try
			{
				// Throws GenericException for an agential id without an agent row, before the task
				// is read.
				int               agentId = getAgentByAgential(agentialId);

				string            sql = @"SELECT * FROM [drwifi_agent_task] at WHERE at.id=@0";
				SqlCommand        cmd = createCommandEx(sql, taskId);
				SqlDataReader     dr = cmd.ExecuteReader();
				int               iModeIdx = dr.GetOrdinal("mode");
				int               iIdIdx = dr.GetOrdinal("id");
				int               iActionIdIdx = dr.GetOrdinal("actionId");
				int               iCustomBodyIdx = dr.GetOrdinal("body");
				AgentTask         t = null;
				// The task id is a key, so at most one row is expected. Null is returned when none
				// matches.
				while (dr.Read())
				{
					t = factory.create(dr.GetString(iModeIdx));
					t.m_id = dr.GetInt32(iIdIdx);
					t.m_actionId = dr.GetInt32(iActionIdIdx);
					t.m_customBody = dr.GetString(iCustomBodyIdx);
					t.m_agentialId = agentialId;
				}
				dr.Close();
				return t;
			}
			finally
			{
				disconnect();
			}
		}

		// получение АгентТаска по Action ID
		public AgentTask getAgentTaskByAction(IAgentTaskFactory factory, int actionId)
		{
			try
			{
				int               agentialId = 0;
				string            sql;
				SqlCommand        cmd;
				SqlDataReader     dr;
				sql = @"SELECT * FROM [drwifi_agent]";
				cmd = createCommandEx(sql);
				dr = cmd.ExecuteReader();
				// A task whose agent row is missing falls back to the instanceId of the last row of
				// drwifi_agent, 0 when the table is empty.
				while (dr.Read())
				{
					agentialId = dr.GetInt32(dr.GetOrdinal("instanceId"));
				}
				dr.Close();

				// The LEFT JOIN keeps tasks whose agent row is gone, giving them a NULL
				// agentInstanceId.
				sql = @"SELECT at.*, a.instanceId AS agentInstanceId FROM [drwifi_agent_task] at
					LEFT JOIN [drwifi_agent] a ON a.id = at.agentId WHERE at.actionId=@0";
				cmd = createCommandEx(sql, actionId);
				dr = cmd.ExecuteReader();
				int               iModeIdx = dr.GetOrdinal("mode");
				int               iIdIdx = dr.GetOrdinal("id");
				int               iActionIdIdx = dr.GetOrdinal("actionId");
				int               iCustomBodyIdx = dr.GetOrdinal("body");
				int               iInstanceIdx = dr.GetOrdinal("agentInstanceId");
				AgentTask         t = null;
				// When several tasks share the action id, the last row read wins. Null is returned
				// when none matches.
				while (dr.Read())
				{
					t = factory.create(dr.GetString(iModeIdx));
					t.m_id = dr.GetInt32(iIdIdx);
					t.m_actionId = dr.GetInt32(iActionIdIdx);
					t.m_customBody = dr.GetString(iCustomBodyIdx);
					t.m_agentialId = dr.IsDBNull(iInstanceIdx) ? agentialId : dr.GetInt32(iInstanceIdx);
				}
				dr.Close();
				return t;
			}
			finally
			{
				disconnect();
			}
		}

		public int getAgentByAgential(int agentialId)
		{
			try
			{
				string        sql = @"SELECT id FROM [drwifi_agent] WHERE instanceId=@0";
				SqlCommand    cmd = createCommandEx(sql, agentialId);
				SqlDataReader dr = cmd.ExecuteReader();
				// -1 is never returned: a missing row throws below.
				int           iId = -1; 
				try
				{
					if(dr.Read())
					{
						iId = dr.GetInt32(dr.GetOrdinal("id"));
					}
					else
					{
						throw new GenericException("Agential instanceId is invalid - not found in DB");
					}
				}
				finally
				{
					// Closes the reader even when the not-found exception leaves the block.
					dr.Close();
				}
				return iId;
			}
			finally
			{
				disconnect();
			}
		}

		public Hashtable getTaskResults(AgentDataPackage package, IAgentTaskFactory factory, 
			int agentialId)
		{
			try
			{
				Hashtable         retVal = new Hashtable();
				// Ordering by task id groups rows of the same task, so one loaded task object
				// serves consecutive rows.
				string            sql = @"select agentTaskId, positionInPackage
					from [drwifi_agent_task_result] 
					where af_jobId=@0 and af_time=@1 and afpoll_offset=@2 order by agentTaskId";
				// The rows are loaded into a DataTable first, so getAgentTask can close and reopen
				// the connection while the loop runs.
				DataTable         dt = executeIntoDataTable(sql, package.JobId, package.Time, package.Offset);
				AgentTask         task = null;
				foreach(DataRow dr in dt.Rows)
				{
					int           taskId = Convert.ToInt32(dr["agentTaskId"]);
					// Example: rows (7, pos 0), (7, pos 2), (9, pos 1) load task 7 once and task 9
					// once, giving keys 0 and 2 for task 7 and key 1 for task 9.
					if(task == null || task.Id != taskId)
						task = getAgentTask(factory, taskId, agentialId);
					// for retreave Return value and functionArgument value
					retVal.Add(Convert.ToInt32(dr["positionInPackage"]), task);
				}
				return retVal;
			}
			finally
			{
				disconnect();
			}
		}

		public void commitTaskResult(AgentTask task, AgentDataPackage package, 
			int position, bool isTaskCompleted)
		{
			try
			{
				// A link row is added only when the exact job, time, offset, position and task
				// combination is absent, so repeating a call adds nothing.
				if(0 == executeInt(
					string.Format(@"select count(*) from {0} where af_jobId=@0 and af_time=@1 and 
						afpoll_offset=@2 and positionInPackage=@3 and agentTaskId=@4",
						"drwifi_agent_task_result"), 
						package.JobId, package.Time, package.Offset, position, task.Id))
				{
					string            sql = @"
                    insert into [drwifi_agent_task_result] (af_jobId, af_time, afpoll_offset, positionInPackage, agentTaskId)
                        values (@0, @1, @2, @3, @4)";
					executeNonQuery(sql, package.JobId, package.Time, package.Offset, position, task.Id);
					// Completion, status 1, is recorded only together with a newly inserted link
					// row.
					if (isTaskCompleted)
					{
						executeNonQuery(
							string.Format("update {0} set [status]=1 where [id]=@0", 
							"drwifi_agent_task"), 
							task.Id);
					}
				}
			}
			finally
			{
				disconnect();
			}
		}

		public void removeTaskResults(AgentDataPackage package)
		{
			try
			{	
				// remove successfuly completed tasks
				string            sql = @"
                    BEGIN TRAN;
                    DELETE FROM [drwifi_agent_task] WHERE [status]=1 AND [id] IN 
                        (select agentTaskId from [drwifi_agent_task_result] where af_jobId=@0 and af_time=@1);
                    DELETE FROM [drwifi_agent_task_result] WHERE af_jobId=@0 AND af_time=@1;
                    COMMIT;
                ";
				executeNonQuery(sql, package.JobId, package.Time);
			}
			finally
			{
				disconnect();
			}
		}

		public bool lockExclusively()
		{
			if(!_setLock(DB_WANT_EXCLUSIVE_LOCK, EXCLUSIVE))
				throw new DbLockedException();

			return true;
		}

		public void unlock()
		{
			_resetLock(DB_WANT_EXCLUSIVE_LOCK);
		}

		public bool isLocked()
		{
			return !_setLock(DB_USAGE_LOCK, EXCLUSIVE);
		}

		private bool _setLock(string name, string mode)
		{
			// :! блокировки не всегда успевают сбрасываться или по каким-то причинам, 
			// FIX блокировки будут ноллиться при остановке и перезапуске скл сервера
			return true;
		}

		private void _resetLock(string name)
		{
		}

		public int getInstanceIdByGuid(ModelProduct model, Guid guid)
		{
			try
			{
				string sql = string.Format(@"
					SELECT i.id FROM {0} i
						WHERE i.guid=@0 
							  AND i.classId IN (SELECT [id] FROM {1} WHERE modelId=@1)",
					"drwifi_instance","drwifi_class");

				int instanceId = -1;
				using(SqlDataReader dr = executeReader(sql, guid, getModelId(model, true)))
				{
					if(dr.Read())
						instanceId = dr.GetInt32(dr.GetOrdinal("id"));
					else
						throw new GuidNotFoundException(guid);
				}	
				return instanceId;
			}
			finally
			{
				disconnect();
			}
		}

		
		public bool killAllAnotherUserProcesses()
		{
			try
			{
				// Name of the database the shared connection currently uses.
				string dbName = executeString("select db_name()"); // current db name
				// Doubling quotes keeps the name inside the string literal; for example O'Hare
				// becomes O''Hare.
				string quotedName = (dbName ?? "").Replace("'", "''");
				// Doubling closing brackets keeps the name inside the bracketed identifier; for
				// example a]b becomes a]]b.
				string bracketedName = (dbName ?? "").Replace("]", "]]");
				// Runs with no timeout. It switches to master, kills every session on this
				// database except its own spid, waits three seconds and switches back.
				executeNonQuery(0, string.Format(@"
use master;
DECLARE SysProc CURSOR LOCAL FORWARD_ONLY DYNAMIC READ_ONLY FOR
SELECT spid
	FROM master.dbo.sysprocesses
	WHERE dbid =
		(SELECT dbid FROM master.dbo.sysdatabases
		WHERE name = '{0}') AND spid <> @@spid
DECLARE @SysProcId smallint
OPEN SysProc
FETCH NEXT FROM SysProc INTO @SysProcId
DECLARE @KillStatement char(30)
WHILE @@FETCH_STATUS = 0
	BEGIN
		SET @KillStatement = 'KILL ' + CAST(@SysProcId AS char(30))
		EXEC (@KillStatement)
		FETCH NEXT FROM SysProc INTO @SysProcId
	END
WAITFOR DELAY '000:00:03'
use [{1}];", quotedName, bracketedName));
				return true;
			}
			catch (Exception ex)
			{
				// Any failure is logged and reported as false instead of being thrown.
				Log.writeFailed(LogLevel.Analyze, "Killing of user process failed");

				Log.writeException(LogLevel.Analyze, ex);
				return false;
			}
		}
	
		// --------------------------- DATABASE ------------------------
		
		public string DatabaseName
		{
			// Reading this opens the shared connection if it is closed, and it stays open until
			// the next disconnect.
			get { return _Connection.Database; }
		}

		public void disconnect()
		{
			if(!AutoDisconnect)
				return;

			if(m_connection  != null)
			{
				try
				{
					// сбрасываем блокировки
					_resetLock(DB_WANT_EXCLUSIVE_LOCK);
					_resetLock(DB_USAGE_LOCK);
				}
				catch{}

				// закрываем соединение
				m_connection.Close();
			}
			// Cleared, so the next use of _Connection opens a new connection.
			m_connection = null;		
		}

		// ------------------- secure function
		private SqlConnection _Connection
		{
			get
			{
				// The connection opens lazily on first use after construction or after disconnect.
				if(m_connection == null)
				{
					try
					{
						m_connection = _connect(_getConnectionString());
					}
					catch(SqlException e)
					{
						// Recognized by message text; the connection is tried once more.
						if(e.Message.IndexOf("General network error") != -1)
						{
							Log.write(LogLevel.Analyze, 
								"Connection was broken by server. Trying to reopen.");
							m_connection = _connect(_getConnectionString());
						}
						else if(e.Message.IndexOf(TimeoutExpiredPattern) != -1)
						{
							Log.write(LogLevel.Analyze, "Timeout expired on connection");
							// A timeout switches to repeated attempts for up to two minutes.
							m_connection = _connectWithTimeout(TimeSpan.FromMinutes(2));
						}
						else
							throw;
					}
				}
				return m_connection;
			}
		}

		/// <summary>
		/// Keeps retrying while failures carry the timeout message. It rethrows once the deadline
		/// has passed or on any other error.
		/// </summary>
		private static SqlConnection _connectWithTimeout(TimeSpan timeout)
		{
			Log.write(LogLevel.Analyze, "Connect with timeout={0}", timeout);
			DateTime start = DateTime.Now;
			while(true)
			{
				try
				{
					Log.write(LogLevel.Analyze, "Connecting...");
					return _connect(_getConnectionString());
				}
				catch(Exception e)
				{
					if(e.Message.IndexOf(TimeoutExpiredPattern) != -1)
					{
						Log.write(LogLevel.Analyze, "Timeout expired on connection");
						// The deadline is checked only after a failed attempt, so the last attempt
						// can finish after it.
						if(DateTime.Now > start + timeout)
							throw;
					}
					else
						throw;
				}
			}
		}

		/// <summary>
		/// A network-error message triggers another attempt through recursion; a timeout message
		/// hands over to the deadline loop.
		/// </summary>
		private static SqlConnection _connect(string connString)
		{
			SqlConnection     conn = null;
			try
			{
				conn = __connect(_getConnectionString());
			}
			catch(SqlException e)
			{
				if(e.Message.IndexOf("General network error") != -1)
				{
					// retry - must turnout to closed mssql connection
					Log.write(LogLevel.Analyze, 
						"Connection was broken by server. Trying to reopen.");
					conn = _connect(_getConnectionString());
				}
				else if(e.Message.IndexOf(TimeoutExpiredPattern) != -1)
				{
					Log.write(LogLevel.Analyze, "Timeout expired on connection");
					conn = _connectWithTimeout(TimeSpan.FromMinutes(2));
				}
				else
					throw;
			}
			return conn;
		}

		private static SqlConnection __connect(string connString)
		{
			// The fixed keywords come first. SqlConnection uses the last occurrence of a repeated
			// keyword, so a Connect Timeout in the configured string overrides the 30-second
			// default.
			SqlConnection conn = new SqlConnection(string.Format(
				"Connect Timeout=30; Application Name={0} Core Services;", "Wifi-Owl")
				+ connString);
			conn.Open();
			using(IDbCommand cmd = conn.CreateCommand())
			{
				// Every connection opened here starts at READ COMMITTED, whatever its previous
				// pooled state was.
				cmd.CommandText = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED";
				cmd.ExecuteNonQuery();
			}
			return conn;
		}

		private static string _getConnectionString()
		{
			// An application setting named connectionString takes precedence over the config file.
			string            connString = 
				ConfigurationSettings.AppSettings["connectionString"]; 

			if(connString == null) // dll instance
			{
				// A missing file gets a placeholder template written, and the method then throws
				// below, asking for the file to be configured.
				if(!File.Exists(_ConfigPath))
				{
					// never installed before or dll isn't in bin.
					_saveConnectionString("server=[server];database=[database];" +
						"integrated security=sspi");
				}
				else
				{
					XmlDocument configDoc = new XmlDocument();
					try
					{
						configDoc.Load(_ConfigPath);
					}
					catch(Exception)
					{
						throw new GenericException("Configure file " + _ConfigPath + 
							" first (in DbApi.dll folder)");
					}
					XPathNodeIterator it = 
						configDoc.CreateNavigator().Select("//connectionString");
					// The text of the first connectionString element anywhere in the file is used.
					if (it.MoveNext())
					{
						return it.Current.Value;
					}
				}

				throw new GenericException("Configure file " + _ConfigPath + " first (in DbApi.dll folder)");
			}
			return connString;
		}

		private static string _ConfigPath
		{
			get
			{
				// Without a root setting, the relative file name resolves against the process's
				// current directory.
				string root = ConfigurationSettings.AppSettings["root"];
				if(root == null)
					return "wiFiDbApi.config";

				return Path.Combine(root, @"bin\wiFiDbApi.config");
			}
		}

		private static void _saveConnectionString(string connString)
		{
			XmlDocument doc = new XmlDocument();
			// The connection string is inserted into the markup as raw text before parsing.
			doc.LoadXml(string.Format("<config><connectionString>{0}</connectionString></config>",
				connString));

			// A null encoding makes XmlTextWriter write UTF-8; any existing file is overwritten.
			XmlTextWriter wr = new XmlTextWriter(_ConfigPath, null);
			wr.Formatting = Formatting.Indented;
			doc.WriteTo(wr);
			wr.Close();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);

			// Forced back to true, so the connection closes even when a caller had turned
			// auto-disconnect off.
			AutoDisconnect = true;
			disconnect();
		}

		// ------------------------ utils --------------------------
		public SqlCommand createCommandEx(string sql, params object[] args)
		{
			return _createCommandEx(_Connection, DEFAULT_TIMEOUT, sql, args);
		}

		public SqlCommand createCommandEx(int timeout, string sql, params object[] args)
		{
			return _createCommandEx(_Connection, timeout, sql, args);
		}

		/// <summary>
		/// The caller owns this connection. A null one is opened and handed back through ref, and
		/// disconnect doesn't close it because it isn't m_connection.
		/// </summary>
		public SqlCommand createCommandEx(ref SqlConnection conn, string sql, params object[] args)
		{
			if(conn == null)
				conn = _connect(_getConnectionString());
			return _createCommandEx(conn, DEFAULT_TIMEOUT, sql, args);
		}

		/// <summary>
		/// Empty command text, for script runners that set the text themselves.
		/// </summary>
		public SqlCommand createCommand(int timeout) // without sql!
		{
			SqlCommand        cmd = _createCommandEx(_Connection, timeout, "");
			return cmd;
		}

		public SqlCommand createCommand() // without sql!
		{
			SqlCommand        cmd = _createCommandEx(_Connection, DEFAULT_TIMEOUT, "");
			return cmd;
		}

		private SqlCommand _createCommandEx(SqlConnection conn, int timeout, string sql, 
			params object[] args)
		{
			SqlCommand        cmd = conn.CreateCommand();
			cmd.CommandTimeout = timeout;
			cmd.CommandText = sql;
			// Arguments are named by position; for example ("a", null) binds @0 to "a" and @1 to
			// DBNull.
			for (int i = 0; i < args.Length; i++)
			{
				// A null argument is sent as DBNull.Value, so the column receives SQL NULL.
				object            val = (args[i] != null) ? args[i] : DBNull.Value;
				cmd.Parameters.Add(string.Format("@{0}", i), val);
			}
			return cmd;
		}

		// implements error/dead locking trying to database
		public SqlDataReader executeReader(int timeout, string sql, params object[] par)
		{
			SqlCommand        cmd = createCommandEx(timeout, sql, par);
			// The open reader keeps the shared connection busy; callers close it before running
			// another command on that connection.
			return cmd.ExecuteReader();
		}
		public SqlDataReader executeReader(string sql, params object[] par)
		{
			return executeReader(DEFAULT_TIMEOUT, sql, par);
		}

		public DataTable executeIntoDataTable(int timeout, string sql, params object[] par)
		{
			SqlDataAdapter da = new SqlDataAdapter(createCommandEx(timeout, sql, par));
			DataTable dt = new DataTable();
			da.Fill(dt);
			da.Dispose();
			return dt;
		}
		public DataTable executeIntoDataTable(string sql, params object[] par)
		{
			return executeIntoDataTable(DEFAULT_TIMEOUT, sql, par);
		}

		public string executeString(int timeout, string sql, params object[] par)
		{
			SqlCommand        cmd = createCommandEx(timeout, sql, par);
			// A null scalar stays null. A DBNull or non-string value throws InvalidCastException.
			return (string)cmd.ExecuteScalar();
		}
		public string executeString(string sql, params object[] par)
		{
			return executeString(DEFAULT_TIMEOUT, sql, par);
		}

		public int executeInt(int timeout, string sql, params object[] par)
		{
			SqlCommand        cmd = createCommandEx(timeout, sql, par);
			// COUNT(*) and CAST(... AS int) results pass this cast. A query returning no rows
			// gives null and throws NullReferenceException.
			return (int)cmd.ExecuteScalar();
		}
		public int executeInt(string sql, params object[] par)
		{
			return executeInt(DEFAULT_TIMEOUT, sql, par);
		}

		public int executeNonQuery(int timeout, string sql, params object[] par)
		{
			SqlCommand        cmd = createCommandEx(timeout, sql, par);
			// Returns the number of rows affected as reported by SQL Server.
			return cmd.ExecuteNonQuery();
		}
		public int executeNonQuery(string sql, params object[] par)
		{
			return executeNonQuery(DEFAULT_TIMEOUT, sql, par);
		}
		#region Locals
		/// <summary>
		/// Shared by every command built through _Connection; disconnect closes it and sets it to
		/// null.
		/// </summary>
		private SqlConnection m_connection = null;		
		private const int                 DEFAULT_TIMEOUT = 300; // 5 minutes
		#endregion
	}
}
