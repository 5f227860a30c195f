using System;
using System.Collections;
using System.Data.SqlClient;
using System.EnterpriseServices;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config.ModelMigration;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.Config
{
	/// <summary>
	/// Generate db for model (CREATE SCHEMAS, CREATE DB)
	/// </summary>
    [JustInTimeActivation(true)]
    [EventTrackingEnabled(true)]
    [Transaction(TransactionOption.Required, Timeout=3600)]
    public class DatabaseInstaller : ServicedComponentEx
    {
        // --------------------------------------------------------
        public static void createNewDatabase(SqlConnection conn, string dbname)
        {
            Log.writeStart(LogLevel.Detailed, "Creating new database");
            SqlCommand cmd = null;
            // Probes the connection with a trivial query; if it fails, the connection is reopened
            // so the create runs on a live link.
            try
            {
                cmd = conn.CreateCommand();
                cmd.CommandText = "select @@version";
                cmd.ExecuteNonQuery();
            }
            catch
            {
                conn.Close();
                conn.Open();
                cmd = conn.CreateCommand();
            }

            // Zero means no timeout, since creating a database can take longer than the default.
            cmd.CommandTimeout = 0;

            // Closing brackets in the name are doubled so it stays inside the bracketed
            // identifier, e.g. "a]b" becomes "a]]b".
            cmd.CommandText = "create database [" + _quoteName(dbname) + "]";
            // Simple recovery and auto-shrink are set in the same batch, matching what
            // _setDbOptions enforces on existing databases.
            cmd.CommandText += ";\nalter database [" + _quoteName(dbname) + "]" +
                                    "set recovery simple, auto_shrink on";

            cmd.ExecuteNonQuery();
            // Logs a second start entry rather than an OK entry, so this message appears twice per
            // call.
            Log.writeStart(LogLevel.Detailed, "Creating new database");
        }

        // --------------------------------------------------------
        public static void installIntoDatabase(IModelContext ctx, IModelMigrationCallback callback, string windowsLogin)
        {
			int start = Log.writeStartEx(LogLevel.Detailed, "Install into database");

			// initial connection
			using (Database db = new Database())
            {
                // Options are applied before any schema work, so they hold on both the clean and
                // the upgrade path.
                _setDbOptions(db);
				callback.progress(5);

                // A clean database gets both schemas built from scratch; otherwise the static
                // schema is updated and the model is migrated only if it is absent.
                if (db.isClean())
                {
    				int startGenStaticSchema = Log.writeStartEx(LogLevel.Detailed, "Generate schemas for clean database");

					// generate static schema, re-add all drwifi views|sp|tf|fn
                    using (DatabaseInstaller installer = new DatabaseInstaller())
                    {
                        installer.generateStaticSchema();
                    }
					callback.progress(50);
					

                    // auto-generate and add model schema (even though nothing was collected before yet)
                    using (DatabaseInstaller installer = new DatabaseInstaller())
                    {
                        installer.generateModelSchema(ctx.Model);
                    }
					
					Log.writeOk(startGenStaticSchema, LogLevel.Detailed, "Generate schemas for clean database");
				}
                else  // if database not clean - update database schema to last
                {
                    // re-add static schema,  if real version not valid
                    using (DatabaseInstaller installer = new DatabaseInstaller())
                    {
                        installer.updateStaticSchema(Database.StaticSchemaVersion);
                    }
					callback.progress(23);

                    // checkpoint
					db.executeNonQuery("checkpoint");
					callback.progress(25);

                    // update model schema
                    
                    if (!db.hasModel(ctx.Model))
                    {
                        Log.write(LogLevel.Detailed, "Model '{0}' doesn't exists", ctx.Model.ModelVersion);

						// find nearest db model < current model
						ModelInfo modelToMigrateFrom = null;

                        ArrayList modelList = db.enumModels(ctx.Model.ProductName);
                        // Picks the highest model version strictly below the current one; if none
                        // is older, no data is migrated and only the new model is added.
                        foreach (ModelInfo model in modelList)
                        {
                            if (modelToMigrateFrom == null || model.Version > modelToMigrateFrom.Version)
                            {
                                // old model
                                if (model.Version < ctx.Model.ModelVersion)
                                {
                                    modelToMigrateFrom = model;
                                }
                            }
                        }
						callback.progress(27);

                        // add current model info so that current sql objects are created in that model
                        db.addModel(ctx.Model);
						callback.progress(33);

                        // checkpoint
						db.executeNonQuery("checkpoint");
						callback.progress(35);

                        // When no older model exists, the new model is added and set active
                        // directly on this path.
                        if (modelToMigrateFrom != null)
                        {
                            // execute procedures to migrate data
                            Log.write(LogLevel.Detailed, "Found model '{0}' to migrate", modelToMigrateFrom.Version);

                            using (DatabaseInstaller installer = new DatabaseInstaller())
                            {
                                installer.updateModelSchema(ctx, modelToMigrateFrom, callback);
                            }
							// checkpoint
							db.executeNonQuery("checkpoint");
                        }
                        else
                        {
                            // activate model - create all views to model tables
                            db.setModelActive(ctx.Model, true);
                        }
                    }
                }

				callback.progress(95);
				// Runs on every path, so rights are re-granted even when the schema was already
				// current.
				_createUser(db, windowsLogin);
				callback.progress(100);
			}

			// complete
			Log.writeOk(start, LogLevel.Detailed, "Install into database");
        }

        // --------------------------------------------------------
        /// <summary>
        ///  re-generate drwifi static data schema (views, procs, fns, etc)
        /// </summary>
        [AutoComplete(true)]
        public void generateStaticSchema()
        {
            using (Database db = new Database())
            {
                db.createStaticSchema();
            }
        }

        // --------------------------------------------------------
		/// <summary>
		///  re-generate model schema (tables, view, procs, fns, etc)
		/// </summary>
		[AutoComplete(true)]
        public void generateModelSchema(ModelProduct model)
        {
            using (Database db = new Database())
            {
                // add new model, create all tables & generate procs
                db.addModel(model);
                // activate model - create all views to model tables
                db.setModelActive(model, true);
            }
        }

        // --------------------------------------------------------
        /// <summary>
        /// re-generate drwifi static data schema (views, procs, fns, etc)
        /// </summary>
		[AutoComplete(true)]
        public Version updateStaticSchema(Version newVersion)
        {
			int start = Log.writeStartEx(LogLevel.Detailed, "Update static schema");
			Version dbver = newVersion;
            using (Database db = new Database())
            {
                // The same version only refreshes procs and functions, plus a static schema update
                // when the stored version is invalid; any other version triggers a migration.
                if (newVersion == Database.StaticSchemaVersion)
                {
                    if (!db.isValidVersion())
                    {
                        dbver = db.updateStaticSchema();
                    }

                    // update procs & functions in case of migration only, these are not stored in schema MigInfo
                    db.processStoredProcs(false);
                }
                else
                {
                    // migrate into new database
                    dbver = db.migrateStaticSchema(newVersion);

                    // clear old procs & functions in case of migration only, these are not stored in schema MigInfo
                    db.clearDbObjects();
                }
            }

			Log.writeOk(start, LogLevel.Detailed, "Update static schema");
            // Returns the requested version unless an update or migration reported a different
            // one.
            return dbver;
        }

        // --------------------------------------------------------
        [AutoComplete(true)]
        public void updateModelSchema(IModelContext ctx, ModelInfo modelToMigrate, IModelMigrationCallback callback)
        {
			int start = Log.writeStartEx(LogLevel.Detailed, "Update model schema");

            // #1 update configuration
			callback.newStep("migrate metadata", 55);
            // Metadata migration has to finish before the old model is removed, since it reads
            // from that model.
            using (Configuration cfg = new Configuration())
            {
                cfg.migrate(ctx, modelToMigrate, callback);
            }
			callback.newStep("entire", 100);

            // officially model has been migrated - remove old copy of model (DROP OLD WVXX SCHEMA) & set new model to active
            using (Database db = new Database())
            {
                // The old model is dropped before the new one is activated.
                db.removeModel(modelToMigrate);
                db.setModelActive(ctx.Model, true);
            }

			Log.writeOk(start, LogLevel.Detailed, "Update model schema");
        }

        // --------------------------------------------------------
        private static string _quoteName(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        // --------------------------------------------------------
        private static void _setDbOptions(Database db)
        {
            Log.writeStart(LogLevel.Detailed, "Setting required Db options");
            // The current database name is read once and reused by the ALTER statements, which
            // have to switch to master.
            string dbname = db.executeString(0, "select db_name()");

            _setRecursiveTriggersOn(db, dbname);
            _setSimpleRecoveryModel(db, dbname);
            _setAutoShrinkOn(db, dbname);

            Log.writeOk(LogLevel.Detailed, "Setting required Db options");
        }

        // --------------------------------------------------------
        private static void _setRecursiveTriggersOn(Database db, string dbname)
        {
            Log.writeStart(LogLevel.Detailed, "Setting recursive triggers ON");

            bool isrecursive = false;
            // Any failure reading the option is swallowed and treated as off, so the option is
            // then set unconditionally.
            try
            {
                using (SqlDataReader sdr = db.executeReader(0,
                    @"
                            DECLARE @dbName sysname;
                            SET @dbName = DB_NAME();
                            SELECT 'recursive triggers' AS OptionName, CASE DATABASEPROPERTYEX(@dbName, 'IsRecursiveTriggersEnabled') WHEN 1 THEN 'on' ELSE 'off' END AS CurrentSetting"))
                {
                    while (sdr.Read())
                    {
                        // Matches the option name and setting without regard to case; either "on"
                        // or "true" counts as enabled.
                        if (sdr["OptionName"].ToString().ToLower() == "recursive triggers")
                        {
                            if (sdr["CurrentSetting"].ToString().ToLower() == "on"
                                 || sdr["CurrentSetting"].ToString().ToLower() == "true")
                            {
                                isrecursive = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            if (!isrecursive)
            {
                string command = @"
                        DECLARE @dbName sysname;
                        SET @dbName = DB_NAME();
                        EXEC('ALTER DATABASE [' + @dbName + '] SET RECURSIVE_TRIGGERS ON')
                    ";

                // execute command with arguments ON SERVER with dbname = under current context database
                db.executeNonQuery(0, command);
            }
            else
            {
                Log.write(LogLevel.Detailed, "Recursive triggers is already ON");
            }
            Log.writeOk(LogLevel.Detailed, "Set recursive triggers ON OK");
        }

        // --------------------------------------------------------
        private static void _setSimpleRecoveryModel(Database db, string dbname)
        {
            Log.writeStart(LogLevel.Detailed, "Set SIMPLE recovery model");

            // automatic recovery model SIMPLE
            try
            {
                string recoverymodel = db.executeString(0, "SELECT DATABASEPROPERTYEX(DB_NAME(), 'Recovery')");

                Log.write(LogLevel.Detailed, "Current db recovery model - '{0}'", recoverymodel);

                // Users are disconnected only when a change is needed, because ALTER DATABASE may
                // be blocked by other sessions.
                if (!Str.ciCompare(recoverymodel, "simple"))
                {
                    Log.write(LogLevel.Detailed, "Change model to SIMPLE");

                    // kill all users
                    db.killAllAnotherUserProcesses();

                    // set recovery model to SIMPLE 
                    db.executeNonQuery(0, string.Format(@"
                            USE master;
                            ALTER DATABASE [{0}] SET RECOVERY SIMPLE;
                            USE [{0}];", _quoteName(dbname)));
                }

                Log.writeOk(LogLevel.Detailed, "Set SIMPLE recovery model");
            }
            catch(Exception exc)
            {
                // Desktop Engine cannot set recovery model
                Log.writeException(LogLevel.Detailed, exc);
            }
        }

        // --------------------------------------------------------
        private static void _setAutoShrinkOn(Database db, string dbname)
        {
            Log.writeStart(LogLevel.Detailed, "Set AUTO_SHRINK");

            try
            {
                int autoshrink = db.executeInt(0, "SELECT DATABASEPROPERTYEX(DB_NAME(), 'IsAutoShrink')");
                Log.write(LogLevel.Detailed, "Current AUTO_SHRINK - '{0}'", autoshrink);

                // 1 means auto-shrink is on; any other value, including 0, triggers the change.
                if (autoshrink != 1)
                {
                    Log.write(LogLevel.Detailed, "Set AUTO_SHRINK ON");

                    // kill all users
                    db.killAllAnotherUserProcesses();

                    // set auto-shrink ON 
                    db.executeNonQuery(0, string.Format(@"
                            USE master;
                            ALTER DATABASE [{0}] SET AUTO_SHRINK ON;
                            USE [{0}];", _quoteName(dbname)));
                }

                Log.writeOk(LogLevel.Detailed, "Set AUTO_SHRINK");
            }
            catch (Exception exc)
            {
                Log.writeException(LogLevel.Detailed, exc);
            }
        }

        // --------------------------------------------------------
        private static void _createUser(Database db, string windowsLogin)
        {
            Log.writeStart(LogLevel.Detailed, "Granting access rights on db objects");

            try
            {
				//
				// !! order is important - dbcreator / sysadmin / use db / drwifi roles
				//

				// add NT user to db & grant access to database objects
				db.executeNonQuery("EXEC sp_grantlogin @0", windowsLogin);

				// revokedbaccess only 'user_name' access, not by sid
				try
				{
					// Clears any earlier mapping by user name so the grant below can map the login
					// as "drwifi"; failure just means none existed.
					db.executeNonQuery("EXEC sp_revokedbaccess @0", windowsLogin);
				}
				catch
				{
					// ignore
				}

				try
				{
					// If "drwifi" is already taken by another login, that user is dropped and the
					// grant retried; a second failure is ignored.
					db.executeNonQuery("EXEC sp_grantdbaccess @0, @1", windowsLogin, "drwifi");
				}
				catch
				{
					// drop windows user
					try
					{
						db.executeNonQuery("EXEC sp_dropuser @0", "drwifi");
						db.executeNonQuery("EXEC sp_grantdbaccess @0, @1", windowsLogin, "drwifi");

					}
					catch
					{
						// perhaps access has been granted earlier by sql server
					}
				}

				try
				{
					// INSERT, UPDATE, DELETE
					db.executeNonQuery("EXEC sp_addrolemember 'db_datawriter', @0", "drwifi");
					// select
					db.executeNonQuery("EXEC sp_addrolemember 'db_datareader', @0", "drwifi");

					// drwifi role & user - full access to all objects in database to sql user 'drwifi'
					db.executeNonQuery(@"
                DECLARE @objs CURSOR
                SET @objs = CURSOR FOR select [name], user_name([uid]) as uname from sysobjects where xtype='P' or xtype='U' or xtype='V'
                OPEN @objs

                DECLARE @name sysname
                DECLARE @uname nvarchar(256)
                FETCH NEXT FROM @objs INTO @name, @uname
                WHILE (@@fetch_status = 0)
                BEGIN
                    EXEC('GRANT ALL ON ' + @uname + '.[' + @name +'] TO ' + @0)
                    FETCH NEXT FROM @objs INTO @name, @uname
                END

                CLOSE @objs
                DEALLOCATE @objs
            ", "drwifi");
				}
				catch (Exception exc)
				{
					// if windows login is user of DBO roles - so it can receive all drwifi permissions
					bool isdbo = false;
					// A failed grant is tolerated only when the login is mapped to dbo, which
					// already holds these rights; otherwise the original error is rethrown.
					using (
						SqlDataReader sdr = db.executeReader("EXEC sp_helpuser @0", "dbo"))
					{
						while (sdr.Read())
						{
							isdbo |= sdr["LoginName"] as string == windowsLogin;
						}

						if (!isdbo)
						{
							throw exc;
						}
					}
				}

                Log.writeOk(LogLevel.Detailed, "Granting access rights on db objects");
            }
            catch (Exception exc)
            {
                // Every failure is wrapped with the login and user name; the placeholders are out
                // of order, so argument 1 is the SQL message and argument 2 the user name.
                GenericException exc2 = new GenericException(
                    "Failed to register WinNT user '{0}' on SQLServer database as user '{2}'.\nSQLServer error - '{1}'",
                    windowsLogin, exc.Message, "drwifi");
                Log.write(LogLevel.Detailed, exc2.ToString());
                Log.writeFailed(LogLevel.Detailed, "Granting access rights on db objects");
                throw exc2;
            }
        }

        // --------------------------------------------------------
        public static void createDdlAdmin(string windowsLogin)
        {
            Log.writeStart(LogLevel.Detailed, "Granting sysadmin access rights to windows user");

            using (Database db = new Database())
            {
                try
                {
					//
					// !! order is important - dbcreator / sysadmin / use db / drwifi roles
					//
                
					// ddl admin - user of 'sysadmin' role
                    // login not need to already registered on mssql server
                    db.executeNonQuery("EXEC sp_grantlogin @0", windowsLogin);

                    // add user to 'sysadmin' server role
                    try
                    {
                        db.executeNonQuery("EXEC sp_addsrvrolemember @0, 'sysadmin'", windowsLogin);
                    }
                    catch (Exception dbcexc)
                    {
                        Log.writeException(LogLevel.Detailed, dbcexc);
                    }

                    // The OK message differs from the start message, so the log entries do not
                    // pair up.
                    Log.writeOk(LogLevel.Detailed, "Granting access rights on db objects");
                }
                catch (Exception exc)
                {
                    GenericException exc2 = new GenericException(
                        "Failed to register WinNT user '{0}'.\nSQLServer error - '{1}'",
                        windowsLogin, exc.Message);
                    Log.write(LogLevel.Detailed, exc2.ToString());
                    Log.writeFailed(LogLevel.Detailed, "Granting sysadmin access rights to windows user");
                    throw exc2;
                }
            }
        }

        // --------------------------------------------------------
        public static void revokeDdlAdmin(string windowsLogin)
        {
            Log.writeStart(LogLevel.Detailed, "Revoking sysadmin rights and granting access rights on db objects");
            Log.writeStart(LogLevel.Detailed, "Granting access rights on db objects");

            using (Database db = new Database())
            {
                try
                {
					//
					// !! order is important - dbcreator / sysadmin / use db / drwifi roles
					//
                
                    // add win user
                    db.executeNonQuery("EXEC sp_grantlogin @0", windowsLogin);
                    
					// 1. revoke 'sysadmin' role from windows user 
					try
                    {
                        // Removing sysadmin is best effort; it fails silently if the login was not
                        // a member.
                        db.executeNonQuery("EXEC sp_dropsrvrolemember @0, 'sysadmin'", windowsLogin);
                    }
                    catch
                    {
                    }

					// 2. transfer all permissions to drwifi system role

					// revokedbaccess only 'user_name' access, not by sid
					try
					{
						db.executeNonQuery("EXEC sp_revokedbaccess @0", windowsLogin);
					}
					catch
					{
						// ignore
					}

					try
					{
						// Same mapping sequence as _createUser, but the login is mapped to
						// "drwifi_system" instead.
						db.executeNonQuery("EXEC sp_grantdbaccess @0, @1", windowsLogin, "drwifi_system");
					}
					catch
					{
						// drop windows user
						try
						{
							db.executeNonQuery("EXEC sp_dropuser @0", "drwifi_system");
							db.executeNonQuery("EXEC sp_grantdbaccess @0, @1", windowsLogin, "drwifi_system");
						}
						catch
						{
							// perhaps access has been granted earlier by sql server
						}
					}

					try
					{
						// INSERT, UPDATE, DELETE
						db.executeNonQuery("EXEC sp_addrolemember 'db_datawriter', @0", "drwifi_system");
						// select
						db.executeNonQuery("EXEC sp_addrolemember 'db_datareader', @0", "drwifi_system");

						// drwifi_system role & user - full access to all objects in database to sql user 'drwifi_system'
						db.executeNonQuery(@"
                DECLARE @objs CURSOR
                SET @objs = CURSOR FOR select [name], user_name([uid]) as uname from sysobjects where xtype='P' or xtype='U' or xtype='V'
                OPEN @objs

                DECLARE @name sysname
                DECLARE @uname nvarchar(256)
                FETCH NEXT FROM @objs INTO @name, @uname
                WHILE (@@fetch_status = 0)
                BEGIN
                    EXEC('GRANT ALL ON ' + @uname + '.[' + @name +'] TO ' + @0)
                    FETCH NEXT FROM @objs INTO @name, @uname
                END

                CLOSE @objs
                DEALLOCATE @objs
            ", "drwifi_system");
					}
					catch (Exception exc)
					{
						// if windows login is user of DBO roles - so it can receive all drwifi permissions
						bool isdbo = false;
						using (
							SqlDataReader sdr = db.executeReader("EXEC sp_helpuser @0", "dbo"))
						{
							while (sdr.Read())
							{
								isdbo |= sdr["LoginName"] as string == windowsLogin;
							}

							if (!isdbo)
							{
								throw exc;
							}
						}
					}
     
                    Log.writeOk(LogLevel.Detailed, "Revoking sysadmin rights and granting access rights on db objects");
                }
                catch (Exception exc)
                {
                    GenericException exc2 = new GenericException(
                        "Failed to register WinNT user '{0}' on SQLServer database as user '{2}'.\nSQLServer error - '{1}'",
                        windowsLogin, exc.Message, "drwifi_system");
                    Log.write(LogLevel.Detailed, exc2.ToString());
                    Log.writeFailed(LogLevel.Detailed, "Granting access rights on db objects");
                    throw exc2;
                }
            }
        }
    }
}
