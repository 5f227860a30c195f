/*
 * Runs the data access layer against a real SQL Server database that the StandIn fixture creates
 * once per test class and drops afterwards. The fixture writes wiFiDbApi.config into a fresh
 * temporary folder and makes that folder the current directory, so every Database built in a test
 * connects there without being handed a connection string. The database is shared by all tests in
 * SqlServerTests, so each test creates its own tables or procedure under distinct names. The tests
 * cover parameter binding, GO-separated scripts, owner chains, cursor batches, rowversion
 * conflicts, procedure outputs, prepared rollups, session kills, char padding and integrated
 * sign-in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;
using Xunit;

namespace SqlServer.Tests
{
    /// <summary>
    /// A new database on the started stand-in, made by 006's DatabaseInstaller; 008's Database finds it through
    /// wiFiDbApi.config in the working directory, as a library without an application setting does.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// The port comes from SQLSERVER_STANDIN_PORT when it is set, else 1433, the SQL Server
        /// default. Host and port are joined with a comma, as SqlClient's server syntax expects.
        /// </summary>
        public static readonly string Server = "127.0.0.1," + (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "1433");
        /// <summary>
        /// A random suffix of 8 hex digits gives each fixture its own database name and temp folder
        /// name, so runs do not collide.
        /// </summary>
        public readonly string Name = "standin_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// This is the current directory at construction; Dispose puts it back, since the
        /// constructor moves it to the config folder.
        /// </summary>
        readonly string old = Environment.CurrentDirectory;

        /// <summary>
        /// Builds an SQL login connection string for the given database. Pooling is off, so a
        /// closed connection does not keep a session open on the database.
        /// </summary>
        public static string Conn(string db) { return "server=" + Server + ";database=" + db + ";user id=sa;password=standin;pooling=false"; }

        public StandIn()
        {
            using (SqlConnection c = new SqlConnection(Conn("master")))
            {
                c.Open();
                // Runs from master, because the new database does not exist yet.
                DatabaseInstaller.createNewDatabase(c, Name);
            }
            string dir = Path.Combine(Path.GetTempPath(), Name);
            Directory.CreateDirectory(dir);
            // The config holds only the connection string to the new database. Database reads this
            // file from the current directory, which the next line sets.
            File.WriteAllText(Path.Combine(dir, "wiFiDbApi.config"), "<config><connectionString>" + Conn(Name) + "</connectionString></config>");
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = old;
            // Pools are cleared before the drop, because SQL Server refuses DROP DATABASE while a
            // connection is still open on it.
            SqlConnection.ClearAllPools();
            using (SqlConnection c = new SqlConnection(Conn("master")))
            {
                c.Open();
                new SqlCommand("DROP DATABASE [" + Name + "]", c).ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one StandIn before the first test of this class and dispose
    /// it after the last, so every test works in the same database.
    /// </summary>
    public class SqlServerTests : IClassFixture<StandIn>
    {
        readonly StandIn s;
        public SqlServerTests(StandIn s) { this.s = s; }

        [Fact]
        public void DatabaseRunsParameterizedCommands()
        {
            Guid g = Guid.NewGuid();
            // The 10 ms fraction round-trips exactly, because datetime stores milliseconds in
            // steps ending in 0, 3 or 7. The equality check on the value read back relies on this.
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, 10);
            using (Database db = new Database())
            {
                db.executeNonQuery(@"CREATE TABLE [drwifi_task_action] (id int IDENTITY(1,1) PRIMARY KEY, ownerId int NULL, name nvarchar(100) NOT NULL,
                    details text NULL, status tinyint, level smallint, size bigint, ratio float, guid uniqueidentifier, startTime datetime, done bit)");
                // Creating one table is enough for isClean to report false on the new database.
                Assert.False(db.isClean());
                // Parameters are positional: @0 to @8 take the trailing arguments in order. The
                // final SELECT makes executeInt return the new identity.
                string insert = "INSERT INTO [drwifi_task_action](ownerId, name, status, level, size, ratio, guid, startTime, done) VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8); SELECT CAST(@@identity AS int)";
                // The null argument reaches the server as NULL, which the reader later confirms
                // for ownerId. The byte and short casts match the tinyint and smallint columns,
                // which are read back with GetByte and GetInt16.
                Assert.Equal(1, db.executeInt(insert, null, "first", (byte)1, (short)-2, 5000000000L, 0.25, g, when, true));
                Assert.Equal(2, db.executeInt(insert, 7, "second", (byte)0, (short)3, 1L, 1.5, Guid.NewGuid(), when.AddDays(1), false));
                // executeNonQuery returns the affected row count; only the first row has guid g.
                Assert.Equal(1, db.executeNonQuery("UPDATE [drwifi_task_action] SET details=@0 WHERE guid=@1", "long text", g));
                // Only the first row's startTime lies before when plus one hour, because the
                // second row's startTime is a day later.
                Assert.Equal("first", db.executeString("SELECT TOP 1 name FROM [drwifi_task_action] WHERE startTime < @0 ORDER BY id", when.AddHours(1)));
                // Both names contain a lower-case s, so a count of 2 for the pattern %S% holds
                // only under a case-insensitive collation.
                Assert.Equal(2, db.executeInt("SELECT COUNT(*) FROM [drwifi_task_action] WHERE name LIKE @0", "%S%"));
                // Reads back row 1 to check that each column type round-trips unchanged, and that
                // no second row follows.
                using (SqlDataReader dr = db.executeReader("SELECT * FROM [drwifi_task_action] WHERE id=@0", 1))
                {
                    Assert.True(dr.Read());
                    Assert.True(dr.IsDBNull(dr.GetOrdinal("ownerId")));
                    Assert.Equal("long text", dr.GetString(dr.GetOrdinal("details")));
                    Assert.Equal((byte)1, dr.GetByte(dr.GetOrdinal("status")));
                    Assert.Equal((short)-2, dr.GetInt16(dr.GetOrdinal("level")));
                    Assert.Equal(5000000000L, dr.GetInt64(dr.GetOrdinal("size")));
                    Assert.Equal(0.25, dr.GetDouble(dr.GetOrdinal("ratio")));
                    Assert.Equal(g, dr.GetGuid(dr.GetOrdinal("guid")));
                    Assert.Equal(when, dr.GetDateTime(dr.GetOrdinal("startTime")));
                    Assert.True(dr.GetBoolean(dr.GetOrdinal("done")));
                    Assert.False(dr.Read());
                }
                // Only the second row has done=0, so the table holds a single row despite the DESC
                // ordering; its id column keeps the int type.
                DataTable dt = db.executeIntoDataTable("SELECT id, name FROM [drwifi_task_action] WHERE done=@0 ORDER BY id DESC", false);
                Assert.Equal(typeof(int), dt.Columns["id"].DataType);
                Assert.Equal("second", ((DataRow)Assert.Single(dt.Rows))["name"]);
                // A constraint failure on the server surfaces as SqlException itself, not wrapped
                // by Database.
                SqlException e = Assert.Throws<SqlException>(() => db.executeNonQuery("INSERT INTO [drwifi_task_action](name) VALUES(NULL)"));
                Assert.Contains("Cannot insert the value NULL into column 'name'", e.Message);
            }
        }

        [Fact]
        public void SqlScriptRunsEveryGoBatchAndReportsTheFailingOne()
        {
            // SqlScript is reached by name through reflection. Execute is invoked with no
            // instance, so it is static; it takes a command and a reader over the script text.
            MethodInfo execute = typeof(Database).Assembly.GetType("Belronor.WiFiOwl.DbApi.SqlScript").GetMethod("Execute");
            using (Database db = new Database())
            {
                // Three batches split by GO lines in upper and lower case: create a table, insert
                // into a missing table, then insert into the new table.
                string script = "CREATE TABLE [drwifi_model] (id int IDENTITY(1,1), product varchar(50), version varchar(50), active bit)\nGO\n"
                    + "INSERT INTO [drwifi_nosuch](id) VALUES(1)\ngo\nINSERT INTO [drwifi_model](product, version, active) VALUES('wifi', '1.2.3', 1)";
                // Reflection wraps whatever Execute throws in TargetInvocationException, so the
                // FatalException is checked as the inner exception.
                TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => execute.Invoke(null, new object[] { db.createCommandEx(""), new StringReader(script) }));
                Assert.IsType<FatalException>(e.InnerException);
                Assert.Contains("Invalid object name 'drwifi_nosuch'", e.InnerException.Message);
                // The third batch ran even though the second one failed, so the failure is
                // reported only after the remaining batches have run.
                Assert.Equal(1, db.executeInt("SELECT COUNT(*) FROM [drwifi_model] WHERE [version]=@0", "1.2.3"));
            }
        }

        [Fact]
        public void FindRootOwnerFollowsOwnersInAWhileLoop()
        {
            using (Database db = new Database())
            {
                db.executeNonQuery("CREATE TABLE [drwifi_instance] (id int IDENTITY(1,1) PRIMARY KEY, ownerId int NULL, classId int, [rowversion] rowversion)");
                int root = db.executeInt("INSERT [drwifi_instance](ownerId, classId) VALUES(NULL, 1); SELECT CAST(SCOPE_IDENTITY() AS int)");
                int mid = db.executeInt("INSERT [drwifi_instance](ownerId, classId) VALUES(@0, 1); SELECT CAST(@@IDENTITY AS int)", root);
                int leaf = db.executeInt("INSERT [drwifi_instance](ownerId, classId) VALUES(@0, 1); SELECT CAST(@@IDENTITY AS int)", mid);
                // root, mid and leaf form an owner chain three rows long. findRootOwner must
                // return root both from the leaf and from root itself, whose ownerId is NULL.
                Assert.Equal(root, db.findRootOwner(leaf));
                Assert.Equal(root, db.findRootOwner(root));
            }
        }

        [Fact]
        public void CursorBatchFromMigrationMovesRowsAndCountsThem()
        {
            using (Database db = new Database())
            {
                db.executeNonQuery("CREATE TABLE [drwifi_int] (instanceId int, attributeId int, timestamp datetime, value int, delay int NULL)");
                db.executeNonQuery("CREATE TABLE [drwifi_bigint] (instanceId int, attributeId int, timestamp datetime, value bigint, delay int NULL)");
                // Rows i = 0..4 get instanceId i % 2, attributeId 7 for i < 4 and 8 for i = 4, and
                // value i. Attribute 7 therefore has two rows for each of instances 0 and 1, and 7
                // is the value bound to @0 in the batch.
                for (int i = 0; i < 5; i++)
                    db.executeNonQuery("INSERT INTO [drwifi_int] (instanceId, attributeId, timestamp, value) VALUES(@0, @1, @2, @3)", i % 2, i < 4 ? 7 : 8, DateTime.Now, i);
                // MigrationProcess._migrateMetaDataForMeasurement (006)
                int num = db.executeNonQuery(0, @"
                    DECLARE @count bigint
                    SET @count = 0
                    DECLARE @iid int
                    
                    DECLARE insts CURSOR 
                        FOR select distinct instanceId from [drwifi_int] where attributeId=@0;
                    OPEN insts;
                    FETCH NEXT FROM insts INTO @iid
                    WHILE (@@fetch_status <> -1)
                        BEGIN
	                        IF (@@fetch_status <> -2)
	                        BEGIN
                                insert into [drwifi_bigint] (instanceId, attributeId, timestamp, value)
                                    select instanceId, attributeId, timestamp, value from [drwifi_int]
                                        where instanceId=@iid and attributeId=@0;
		                        delete from [drwifi_int] where instanceId=@iid and attributeId=@0;
                                SET @count = @count + @@ROWCOUNT
	                        END
                            FETCH NEXT FROM insts INTO @iid
                        END

                    CLOSE insts
                    DEALLOCATE insts
                    SELECT @count", 7);
                // 8 is the total of rows affected by the two inserts and two deletes, 2 each,
                // which executeNonQuery returns in place of the 4 that SELECT @count yields.
                Assert.Equal(8, num);
                // The moved values 0+1+2+3 sum to 6.
                Assert.Equal(6, db.executeInt("SELECT CAST(SUM(value) AS int) FROM [drwifi_bigint] WHERE attributeId=7"));
                // Only the attributeId 8 row is left behind.
                Assert.Equal(1, db.executeInt("SELECT COUNT(*) FROM [drwifi_int]"));
            }
        }

        [Fact]
        public void OptimisticUpdateSeesRowversionConflict()
        {
            // Configuration.updateAttributes (006)
            const string update = @"			
			        SELECT * FROM [Device] WITH(SERIALIZABLE, ROWLOCK)
                        WHERE instanceId=@0 AND [rowversion]=CAST(@2 AS [rowversion]);

			        DECLARE @count INT;
			        SELECT @count = @@ROWCOUNT;
			        IF (@count>0)	
				        UPDATE [Device] SET [name]=@1 WHERE instanceId=@0;
                    SELECT @count AS success;
			        EXECUTE(N'SELECT instanceId as Id,
						        * FROM [Device] g WHERE instanceId=' + @0);";
            using (Database db = new Database())
            {
                db.executeNonQuery("CREATE TABLE [Device] (instanceId int NOT NULL PRIMARY KEY, name nvarchar(64), [rowversion] rowversion)");
                db.executeNonQuery("INSERT INTO [Device](instanceId, name) VALUES(@0, @1)", 5, "ap");
                // Captures the row version as first read; the update compares against this token.
                byte[] seen;
                using (SqlDataReader dr = db.executeReader("SELECT * FROM [Device] WHERE instanceId=@0", 5))
                {
                    dr.Read();
                    seen = dr.GetSqlBinary(dr.GetOrdinal("rowversion")).Value;
                }
                // Both passes send the same captured version. The first pass matches and renames
                // the row, which changes its rowversion, so the second pass finds no row and
                // reports a conflict.
                foreach (string name in new[] { "first", "second" })
                    using (SqlDataReader dr = db.executeReader(update, 5, name, seen))
                    {
                        // The locking SELECT is the first result set. This NextResult skips it to
                        // the success count, and the next one moves to the row selected by
                        // EXECUTE.
                        dr.NextResult();
                        dr.Read();
                        bool conflict = dr.GetInt32(dr.GetOrdinal("success")) == 0;
                        Assert.Equal(name == "second", conflict);
                        dr.NextResult();
                        dr.Read();
                        // The name is still first after both passes, because the second update was
                        // skipped.
                        Assert.Equal("first", dr["name"]);
                        Assert.Equal(5, dr["Id"]);
                    }
            }
        }

        [Fact]
        public void ProcedureCallsReturnOutputsAndStatus()
        {
            using (Database db = new Database())
            {
                // Counts separators in @list: each loop step cuts the list after the next
                // separator and adds one to @parts. The procedure then returns 3 whatever the
                // input.
                db.executeNonQuery(@"CREATE PROCEDURE sp_drwifi_split @list nvarchar(100), @sep nchar(1) = ';', @parts int OUTPUT AS
                    SET @parts = 0
                    WHILE (CHARINDEX(@sep, @list) > 0)
                    BEGIN
                        SET @parts = @parts + 1
                        SET @list = SUBSTRING(@list, CHARINDEX(@sep, @list) + 1, 100)
                    END
                    RETURN 3");
                // a;b;c has two separators, with DEFAULT taking ';', so @n is 2. 2 * 10 + 3 gives
                // 23, which shows that both the output parameter and the return status came back.
                Assert.Equal(23, db.executeInt("DECLARE @n int, @r int; EXEC @r = [sp_drwifi_split] @0, DEFAULT, @n OUTPUT; SELECT @n * 10 + @r", "a;b;c"));
                // A plain command from Database, used to call the procedure by name with typed
                // output and return-value parameters.
                SqlCommand cmd = db.createCommand();
                cmd.CommandText = "sp_drwifi_split";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@list", "1,2,3,4");
                cmd.Parameters.AddWithValue("@sep", ",");
                SqlParameter parts = cmd.Parameters.Add("@parts", SqlDbType.Int);
                parts.Direction = ParameterDirection.Output;
                SqlParameter ret = cmd.Parameters.Add("@ret", SqlDbType.Int);
                ret.Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                // 1,2,3,4 holds three commas, so @parts is 3; the return status is also 3.
                Assert.Equal(3, parts.Value);
                Assert.Equal(3, ret.Value);
                // Leaving out @parts, which has no default, is a server error.
                SqlException e = Assert.Throws<SqlException>(() => db.executeNonQuery("EXEC [sp_drwifi_split] @0", "x"));
                Assert.Contains("expects parameter '@parts'", e.Message);
            }
        }

        [Fact]
        public void PreparedRollupReturnsTheTotalRow()
        {
            // HistoricalDataTableTemplate.createTable (011): prepared, named parameters, GROUP BY ... WITH ROLLUP
            using (Database db = new Database())
            {
                db.executeNonQuery("CREATE TABLE [drwifi_double] (instanceId int, attributeId int, [timestamp] datetime, value float)");
                DateTime t0 = new DateTime(2024, 1, 1);
                // Rows i = 0..5 lie at t0 plus i minutes, with instanceId 10, 11, 12, 10, 11, 12
                // and value i.
                for (int i = 0; i < 6; i++)
                    db.executeNonQuery("INSERT INTO [drwifi_double] VALUES(@0, 3, @1, @2)", 10 + i % 3, t0.AddMinutes(i), (double)i);
                // The named parameters @start and @end are declared and prepared once; each pass
                // then changes only their values.
                SqlCommand cmd = db.createCommandEx("SELECT v.instanceId AS [instanceId], avg(v.value) AS [avg], count(*) AS [$count] FROM [drwifi_double] v"
                    + " WHERE v.[attributeId]=3 AND v.[timestamp] BETWEEN @start AND @end AND v.[instanceId] IN (10,11) GROUP BY v.[instanceId] WITH ROLLUP");
                cmd.Parameters.Add("@start", SqlDbType.DateTime);
                cmd.Parameters.Add("@end", SqlDbType.DateTime);
                cmd.Prepare();
                // Window 5 takes minutes 0, 1, 3 and 4 from instances 10 and 11 (minutes 2 and 5
                // belong to instance 12), a total of 4. Window 2 takes minutes 0 and 1, a total of
                // 2. Either way the result has one row per instance plus the rollup row, 3 rows.
                foreach (int minutes in new[] { 5, 2 })
                {
                    cmd.Parameters["@start"].Value = t0;
                    cmd.Parameters["@end"].Value = t0.AddMinutes(minutes);
                    int rows = 0, total = -1;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                        while (dr.Read())
                        {
                            rows++;
                            // WITH ROLLUP marks its grand total row with a NULL instanceId, which
                            // reads as DBNull.
                            if (dr["instanceId"] == DBNull.Value)
                                total = (int)dr["$count"];
                        }
                    Assert.Equal(minutes == 5 ? 4 : 2, total);
                    Assert.Equal(3, rows);
                }
            }
        }

        [Fact]
        public void KillAllAnotherUserProcessesEndsOtherSessions()
        {
            // A second session on the same database, opened before the kill so that there is
            // another live process to end.
            using (SqlConnection other = new SqlConnection(StandIn.Conn(s.Name) + ";Pooling=false"))
            using (Database db = new Database())
            {
                other.Open();
                // The test's own session must survive the kill; it still answers with the database
                // name.
                Assert.True(db.killAllAnotherUserProcesses());
                Assert.Equal(s.Name, db.executeString("select db_name()"));
                // The other connection's session has been ended, so a command on it fails.
                Assert.ThrowsAny<Exception>(() => new SqlCommand("select 1", other).ExecuteScalar());
            }
            SqlConnection.ClearAllPools();
        }

        /// <summary>
        /// char(80) pads the name with trailing spaces. SQL Server ignores trailing spaces in =
        /// comparisons, so the padded value still equals the stored name.
        /// </summary>
        [Fact]
        public void EqualsIgnoresThePaddingOfACharVariable()
        {
            // Uninstall.aspx.cs (015) finds the database to drop by a char(80) variable
            using (Database db = new Database())
                Assert.Equal(s.Name, db.executeString("DECLARE @DatabaseName char(80) SET @DatabaseName = @0 SELECT name FROM master.dbo.sysdatabases WHERE name = @DatabaseName", s.Name));
        }

        [Fact]
        public void DatabaseSignsInWithTheWindowsAccount()
        {
            // integrated security, as the setup writes it: the stand-in signs in the account of NTLM_USER_FILE (run-tests.sh)
            string config = File.ReadAllText("wiFiDbApi.config");
            // Rewrites the config in the current directory before the Database is built, so that
            // Database signs in with integrated security instead of the SQL login.
            File.WriteAllText("wiFiDbApi.config", config.Replace("user id=sa;password=standin", "integrated security=sspi"));
            // The finally restores the SQL login config, so later tests on the shared fixture
            // still connect as before.
            try
            {
                using (Database db = new Database())
                    Assert.Equal(Environment.UserDomainName + "\\" + Environment.UserName, db.executeString("SELECT SUSER_SNAME()"));
            }
            finally { File.WriteAllText("wiFiDbApi.config", config); }
        }
    }
}
