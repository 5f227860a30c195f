/*
 * Runs integration tests against one database installed per test class. The Installed fixture
 * starts the server from SqlServer.Tests.StandIn and installs the schema, model and procedures
 * through DatabaseInstaller, and DatabaseTests takes its Ctx. The tests work through
 * Configuration, DbModel, BackgroundTasks, Database and the model methods, each in its own using
 * block. All tests share one database and its single root organization, so each test makes its own
 * site under a new organizational unit with its own name, and rows left by earlier tests do not
 * change its counts. Most tests start from the instance tree that the Add and Site helpers build.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Belronor.WiFiOwl.ClassesMethods;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Config.ModelMigration;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.UI.Cfg;
using Belronor.WiFiOwl.Utils;
using Xunit;

namespace DbSchema.Tests
{
    /// <summary>The model context the pages and services hand to the configuration store.</summary>
    public class Ctx : IModelContext
    {
        /// <summary>
        /// Holds null until DbModel is first read, and holds the built model from then on.
        /// </summary>
        DbModel dbModel;
        public ModelProduct Model { get; } = new ModelProduct();
        public IModelMethods ModelMethods { get; } = new ModelMethods();
        public DbModel DbModel
        {
            get
            {
                // Built lazily from Model through a Database that is disposed as soon as the
                // constructor returns. Later reads return the same object, so ids agree across
                // tests.
                if (dbModel == null)
                    using (Database db = new Database())
                        dbModel = new DbModel(Model, db);
                return dbModel;
            }
        }
        /// <summary>
        /// These are fixed answers. Monitoring is never limited to monitored devices, the setter
        /// ignores its value, and Quote returns 1.
        /// </summary>
        public bool isOnlyMonitoredDevices() { return false; }
        public void setOnlyMonitoredDevices(bool val) { }
        public int Quote() { return 1; }
    }

    /// <summary>The page's context as the configuration pages are one.</summary>
    class CfgCtx : Ctx, ICfgContext
    {
        /// <summary>
        /// The caller sets this to the open Configuration the page would use, as the deleteUnit
        /// test does.
        /// </summary>
        public Configuration Cfg { get; set; }
    }

    /// <summary>
    /// Migration callback that ignores every notification, so installation runs with no progress
    /// output.
    /// </summary>
    class Progress : IModelMigrationCallback
    {
        public void newStep(string name, int weight) { }
        public void progress(int progress) { }
        public void onFindModelDiff(string descr) { }
        public void onSkipItem(string descr) { }
        public void setModelVersions(Version oldv, Version newv) { }
    }

    /// <summary>
    /// A new database on the started stand-in (made as in SqlServer.Tests), installed as 015's InstallationPage does it.
    /// </summary>
    public class Installed : SqlServer.Tests.StandIn
    {
        /// <summary>
        /// The class fixture shares this context with every DatabaseTests test, so its lazy DbModel
        /// is built at most once per run of the class.
        /// </summary>
        public readonly Ctx Ctx = new Ctx();

        public Installed()
        {
            // Runs once, when xUnit creates the fixture before the first test of the class. An
            // exception here fails every test in the class.
            DatabaseInstaller.installIntoDatabase(Ctx, new Progress(), @"WIFIOWL\setup");
        }
    }

    public class DatabaseTests : IClassFixture<Installed>
    {
        readonly Ctx ctx;
        public DatabaseTests(Installed s) { ctx = s.Ctx; }

        /// <summary>
        /// Looks a member up by class name and member name through AllMembers, so inherited members
        /// are found too.
        /// </summary>
        ModelMember Member(string cls, string name) { return ctx.Model.ModelClasses[cls].AllMembers[name]; }

        /// <summary>
        /// Adds one instance with a single attribute set. With a null owner it returns the existing
        /// root if there is one, and then ignores the attributes, so every test shares the first
        /// root made. Otherwise the instance is added under owner through the named member of the
        /// owner's class.
        /// </summary>
        Instance Add(Configuration cfg, Instance owner, string member, string cls, string attr, string value)
        {
            Attributes attrs = new Attributes(ctx.Model.ModelClasses[cls]);
            attrs.setValue(attr, value);
            if (owner == null)
                return cfg.getRootInstance(ctx) ?? cfg.addRootInstance(ctx, attrs);
            return cfg.addMemberInstance(ctx, owner, owner.Class.AllMembers[member], ctx.Model.ModelClasses[cls], attrs);
        }

        Instance Site(Configuration cfg, string name)
        {
            // Reuses or makes the Org root, then adds a new organizational unit named like the
            // site, then the site under it, so every call gets a unit of its own.
            Instance ou = Add(cfg, Add(cfg, null, null, "Organization", "Name", "Org"), "OrganizationalUnits", "OrganizationalUnit", "Name", name);
            return Add(cfg, ou, "Sites", "Site", "Name", name);
        }

        [Fact]
        public void InstallLeavesAValidDatabaseWithTheModelAndProcedures()
        {
            using (Database db = new Database())
            {
                // After installation the database is not clean, has a valid version and holds this
                // model.
                Assert.False(db.isClean());
                Assert.True(db.isValidVersion());
                Assert.True(db.hasModel(ctx.Model));
                // Exactly ten stored procedures are expected among the installed objects.
                Assert.Equal(10, db.executeInt("SELECT COUNT(*) FROM [drwifi_db_object] WHERE [type]='p'"));
            }
        }

        [Fact]
        public void DbModelLoadsClassesAndMembersOfTheModel()
        {
            DbModel m = ctx.DbModel;
            // A class table is named after its class. AccessPoint has a separate role table with
            // the _role suffix, while WiFiObject's role table is its class table itself.
            Assert.Equal("AccessPoint", m.getClassTable("AccessPoint"));
            Assert.Equal("AccessPoint_role", m.getClassRoleTable("AccessPoint"));
            Assert.Equal("WiFiObject", m.getClassRoleTable("WiFiObject"));
            // Lookups by id give back the very objects of ctx.Model, which Assert.Same checks.
            Assert.Same(ctx.Model.ModelClasses["CiscoAccessPoint"], m.getClassById(m.getClassId("CiscoAccessPoint")));
            Assert.Same(Member("Site", "AccessPoints"), m.getMemberById(m.getMemberId(Member("Site", "AccessPoints"))));
            Assert.Same(Member("WiFiClient", "AssociationList$Cardinality"), m.getAttributeById(m.getMemberId("WiFiClient", "AssociationList$Cardinality")));
            // A member inherited from BasicAccessPoint keeps one id in the derived class.
            Assert.Equal(m.getMemberId("BasicAccessPoint", "Status"), m.getMemberId("CiscoAccessPoint", "Status"));
        }

        [Fact]
        public void ConfigurationAddsRootAndMemberInstancesAndReadsThemBack()
        {
            using (Configuration cfg = new Configuration())
            {
                Instance root = Add(cfg, null, null, "Organization", "Name", "Org");
                Assert.True(cfg.getRootInstance(ctx).IsRoot);
                Assert.Equal("Org", cfg.getAttributes(ctx, root).getValue("Name"));
                Instance site = Site(cfg, "Depot");
                Instance ap = Add(cfg, site, "AccessPoints", "CiscoAccessPoint", "MacAddress", "00-11-22-33-44-55");

                // The site is new, so its AccessPoints member holds only the access point added
                // just above.
                Instance read = Assert.Single(cfg.selectInstancesWithAttributes(ctx, site, Member("Site", "AccessPoints"), null));
                Assert.Equal(ap.Id, read.Id);
                Assert.Equal("CiscoAccessPoint", read.Class.Name);
                Attributes attrs = cfg.getAttributes(ctx, read);
                Assert.Equal("00-11-22-33-44-55", attrs.getValue("MacAddress"));
                // MonitoringStatus was never set, so 1 is the value a new access point gets from
                // the store.
                Assert.Equal("1", attrs.getValue("MonitoringStatus"));
                // A query through BasicAccessPoint with the flag set includes the derived
                // instance. A query for WiFiClient does not.
                Assert.Contains(ap.Id, cfg.getClassInstances(ctx, ctx.Model.ModelClasses["BasicAccessPoint"], true).Select(i => i.Id));
                Assert.DoesNotContain(ap.Id, cfg.getClassInstances(ctx, ctx.Model.ModelClasses["WiFiClient"], true).Select(i => i.Id));
                // Looking the instance up by its Guid gives one owned by the site.
                Assert.Equal(site.Id, cfg.getInstance(ctx, ap.Guid).OwnerId);
            }
        }

        [Fact]
        public void UpdateAttributesWritesAndSeesAConflictWhenTheRowversionMoved()
        {
            using (Configuration cfg = new Configuration())
            {
                Instance ap = Add(cfg, Site(cfg, "Edit"), "AccessPoints", "AccessPoint", "MacAddress", "00-11-22-33-44-66");
                Instance ni = Add(cfg, ap, "NetworkInterfaces", "NetworkInterface", "MAC", "0A0B0C0D0E0F");
                // This rowversion is read before either write, and both updates below present it.
                string seen = cfg.getAttributes(ctx, ni).Rowversion;
                bool conflict;

                // Speed is kept in NetworkInterface's role table, the rowversion in BasicNetworkInterface's table
                Attributes first = new Attributes(ni.Class, seen);
                first.setValue("Speed", "1000");
                // The first write carries the current rowversion, so it is applied, and the
                // returned attributes show the new Speed.
                Assert.Equal("1000", cfg.updateAttributes(ctx, ni, first, out conflict).getValue("Speed"));
                Assert.False(conflict);

                Attributes second = new Attributes(ni.Class, seen);
                second.setValue("Speed", "2000");
                // The second write still carries the old rowversion, which the first write moved.
                // Nothing is written, conflict is set, and the returned attributes hold the stored
                // 1000.
                Assert.Equal("1000", cfg.updateAttributes(ctx, ni, second, out conflict).getValue("Speed"));
                Assert.True(conflict);
                // Attributes left out of an update keep their values.
                Assert.Equal("0A0B0C0D0E0F", cfg.getAttributes(ctx, ni).getValue("MAC"));
            }
        }

        [Fact]
        public void MoveAndRemoveTakeInstancesWithTheirChildrenAndRows()
        {
            using (Configuration cfg = new Configuration())
            using (Database db = new Database())
            {
                Instance site = Site(cfg, "Moved");
                // This is the unit the Site helper made for this site.
                Instance ou1 = cfg.getInstance(ctx, site.OwnerId);
                // A second unit under the shared root, for the site to move into.
                Instance ou2 = Add(cfg, cfg.getRootInstance(ctx), "OrganizationalUnits", "OrganizationalUnit", "Name", "West");
                Instance ap = Add(cfg, site, "AccessPoints", "AccessPoint", "MacAddress", "00-11-22-33-44-77");

                // Moving re-parents the site through the new unit's Sites member, which leaves the
                // first unit's list empty.
                cfg.moveInstance(ctx, site, ou2, Member("OrganizationalUnit", "Sites"));
                Assert.Empty(cfg.getMemberInstances(ctx, ou1, Member("OrganizationalUnit", "Sites")));
                Assert.Equal(site.Id, Assert.Single(cfg.getMemberInstances(ctx, ou2, Member("OrganizationalUnit", "Sites"))).Id);

                // The site has an agent row before removal, so the last count below shows that
                // removal deleted it.
                Assert.True(db.getAgentByAgential(site.Id) > 0);
                // Removing the site also removes its access point, that access point's WiFiObject
                // row and the site's agent row.
                cfg.removeInstance(ctx, site.Id);
                Assert.Null(cfg.getInstance(ctx, site.Id));
                Assert.Null(cfg.getInstance(ctx, ap.Id));
                Assert.Equal(0, db.executeInt("SELECT COUNT(*) FROM [WiFiObject] WHERE [instanceId]=@0", ap.Id));
                Assert.Equal(0, db.executeInt("SELECT COUNT(*) FROM [drwifi_agent] WHERE [instanceId]=@0", site.Id));
            }
        }

        [Fact]
        public void DeleteUnitRemovesTheUnitWithWhatItHoldsAndGivesItsOwner()
        {
            using (Configuration cfg = new Configuration())
            {
                Instance site = Site(cfg, "Closed");
                Instance ou = cfg.getInstance(ctx, site.OwnerId);
                // deleteUnit reads the configuration from the CfgCtx and returns the id of the
                // deleted unit's owner, here the root. The unit's site goes with it.
                Assert.Equal(ou.OwnerId, DeleteUnit.deleteUnit(new CfgCtx { Cfg = cfg }, ou.Id));
                Assert.Null(cfg.getInstance(ctx, ou.Id));
                Assert.Null(cfg.getInstance(ctx, site.Id));
            }
        }

        [Fact]
        public void BackgroundTasksRecordActionsAndEvents()
        {
            using (BackgroundTasks bt = new BackgroundTasks())
            {
                // A new Guid in the name keeps getLastTask below from finding some other action
                // with the same name in the shared database.
                LogAction action = new LogAction(null, "Discovery " + Guid.NewGuid(), "site 1", new DateTime(2024, 3, 1, 10, 0, 0));
                bt.createAction(action);
                bt.addEvent(action, EventType.warning, "Slow answer", "from 10.0.0.1", new DateTime(2024, 3, 1, 10, 1, 0));
                // Status and finish time are set after the event, and the read-back below must
                // show both.
                bt.setActionStatus(action, ActionStatus.successful, new DateTime(2024, 3, 1, 10, 2, 0));

                LogAction read = bt.getAction(action.Id);
                Assert.Equal(ActionStatus.successful, read.Status);
                Assert.Equal(new DateTime(2024, 3, 1, 10, 2, 0), read.FinishTime);
                // Only one event was added, so enumEvents must yield just that one, with its type
                // and details.
                LogEvent ev = (LogEvent)Assert.Single(bt.enumEvents(action));
                Assert.Equal(EventType.warning, ev.Type);
                Assert.Equal("from 10.0.0.1", ev.Details);
                // The newest action under this unique name is the one created here.
                Assert.Equal(action.Id, bt.getLastTask(action.Name).Id);
            }
        }

        [Fact]
        public void AgentTaskQueueAddsListsAndCommitsTasks()
        {
            Instance site;
            using (Configuration cfg = new Configuration())
                site = Site(cfg, "Queue");
            // Queues a core request for the site's agent and returns the LogAction it logs. The
            // queued task refers back to that action's id.
            LogAction action = DataReceiver.addAgentTask(ctx, "Agent task", "core request", DateTime.Now, site, new CoreTask("<core/>"));
            using (Database db = new Database())
            {
                // The new site's queue holds only this task, with the body it was given.
                AgentTask task = (AgentTask)Assert.Single(db.enumAgentTasks(AgentTaskFactory.Instance, site.Id));
                Assert.Equal(action.Id, task.ActionId);
                Assert.Equal("<core/>", task.CustomBody);

                AgentDataPackage package = new AgentDataPackage { JobId = "job-1", Time = new DateTime(2024, 3, 1, 11, 0, 0), Offset = 7 };
                // Committing a result with the package takes the task off the pending list. The
                // task can then be found again through that package's results.
                db.commitTaskResult(task, package, 0, true);
                Assert.Empty(db.enumAgentTasks(AgentTaskFactory.Instance, site.Id));
                Assert.Equal(task.Id, ((AgentTask)db.getTaskResults(package, AgentTaskFactory.Instance, site.Id)[0]).Id);

                // With another site's agent registered later, a task found by its action still names its own site.
                Instance other;
                using (Configuration cfg = new Configuration())
                    other = Site(cfg, "Queue other");
                DataReceiver.addAgentTask(ctx, "Agent task", "core request", DateTime.Now, other, new CoreTask("<core/>"));
                // The task is looked up by action id after another site has a task queued.
                AgentTask found = db.getAgentTaskByAction(AgentTaskFactory.Instance, action.Id);
                // m_agentialId is private, so reflection reads it. It must still hold the first
                // site's id and not the other site's.
                Assert.Equal(site.Id, typeof(AgentTask).GetField("m_agentialId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(found));
            }
        }

        [Fact]
        public void ThroughputComesFromOctetCountersSavedThroughPreSave()
        {
            using (Configuration cfg = new Configuration())
            {
                // Pairs ctx with this open Configuration for the model methods.
                ICfgContext cctx = new CfgContext(ctx, cfg);
                Instance ap = Add(cfg, Site(cfg, "Traffic"), "AccessPoints", "AccessPoint", "MacAddress", "00-11-22-33-44-88");
                Instance ni = Add(cfg, ap, "NetworkInterfaces", "NetworkInterface", "MAC", "0A0B0C0D0E10");
                DateTime t0 = new DateTime(2024, 6, 1, 12, 0, 0);
                // the counters as the agent reads them; the device restarted before the last in sample
                long[] inOctets = { 1000, 61000, 121000, 500 }, outOctets = { 0, 30000, 60000, 90000 };
                // Four samples one minute apart. Each InOctets and OutOctets value goes through
                // that attribute's OnPreSave method, with its instance, attribute id and time.
                for (int k = 0; k < 4; k++)
                    foreach (string name in new[] { "InOctets", "OutOctets" })
                        ctx.ModelMethods.value(cctx, new Hashtable { { "type", "NetworkInterface_" + name + "_OnPreSave" },
                            { "instanceId", ni.Id }, { "attributeId", ctx.DbModel.getMemberId("NetworkInterface", name) },
                            { "timestamp", t0.AddMinutes(k) }, { "value", (name == "InOctets" ? inOctets : outOctets)[k].ToString() } });

                // Asks for the access point's throughput over the three minutes from t0, which
                // cover all four samples.
                Hashtable pars = new Hashtable { { "type", "throughput" }, { "id", ap.Id }, { "period", new DateTimePeriod(t0, t0.AddMinutes(3)) } };
                double mbps = (double)ctx.ModelMethods.value(cctx, pars);
                // Worked example: the in-octet steps are 60000 and 60000, then 500 after the
                // restart, 120500 octets in all. Times 8, over 180 seconds, over 1024*1024, that
                // is about 0.00511. The out-octet total of 90000 is not in the expected value.
                Assert.Equal(120500 * 8 / 180.0 / (1024 * 1024), mbps, 9);
                // value also writes reliability back into pars, and it is 1 here.
                Assert.Equal(1.0, (double)pars["reliability"]);
            }
        }

        // An enterprise series merges the series of its sites: one site's AP up the whole time, the
        // other's without data, gives availability 1 at half the reliability.
        [Fact]
        public void EnterpriseAvailabilityHistoricalMergesEverySite()
        {
            using (Configuration cfg = new Configuration())
            {
                ICfgContext cctx = new CfgContext(ctx, cfg);
                Instance up = Site(cfg, "Up"), silent = Site(cfg, "Silent");
                Instance apUp = Add(cfg, up, "AccessPoints", "AccessPoint", "MacAddress", "00-11-22-33-44-90");
                Instance apSilent = Add(cfg, silent, "AccessPoints", "AccessPoint", "MacAddress", "00-11-22-33-44-91");
                // Worked example: the h=1 sample is (3600+60)*100 = 366000 hundredths, an uptime
                // that reaches back one minute before t0. So the access point was up for the whole
                // period.
                DateTime t0 = new DateTime(2024, 6, 2);
                // SysUpTime samples, hundredths of a second since a boot a minute before t0
                for (int h = 1; h <= 2; h++)
                    cfg.Db.executeNonQuery("INSERT INTO [drwifi_bigint](instanceId, attributeId, [timestamp], value) VALUES (@0, @1, @2, @3)",
                        apUp.Id, ctx.DbModel.getMemberId("AccessPoint", "SysUpTime"), t0.AddHours(h), (long)(h * 3600 + 60) * 100);
                // The scope lists both sites and both access points with 1. The silent access
                // point has no samples at all.
                Hashtable scope = new Hashtable { { up.Id, 1 }, { silent.Id, 1 }, { apUp.Id, 1 }, { apSilent.Id, 1 } };
                // Asked at the root for two periods over two hours, one hour each.
                Hashtable pars = new Hashtable { { "type", "enterpriseAvailabilityHistorical" }, { "id", cfg.getRootInstance(ctx).Id },
                    { "period", new DateTimePeriod(t0, t0.AddHours(2)) }, { "periods", 2 }, { "scopeItems", scope } };
                System.Data.DataTable series = (System.Data.DataTable)ctx.ModelMethods.value(cctx, pars);
                // One row for each period.
                Assert.Equal(2, series.Rows.Count);
                foreach (System.Data.DataRow row in series.Rows)
                {
                    // Only one of the two access points in scope has data. So the value is 1 and
                    // the reliability 0.5.
                    Assert.Equal(1.0, (double)row["value"], 6);
                    Assert.Equal(0.5, (double)row["reliability"], 6);
                }
            }
        }
    }
}
