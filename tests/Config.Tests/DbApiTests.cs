/*
 * Tests the database layer without a running server: SqlScript's batch splitting, the private
 * migration path search, and how Database handles its wiFiDbApi.config file. FindPath reaches the
 * nonpublic nested MigrationPathFinder by reflection. It builds the finder from the schema root
 * element and two versions, then reads its Path property. The config test switches the process's
 * current directory to a new temp folder, where the relative file name is looked up. It restores
 * the old directory in finally.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Xml;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;
using Xunit;

namespace Config.Tests
{
    public class DbApiTests
    {
        [Fact]
        public void SqlScriptRunsTextUpToGoAsOneBatch()
        {
            SqlCommand cmd = new SqlCommand();
            // No connection: running the first batch throws, leaving that batch in CommandText.
            Assert.Throws<InvalidOperationException>(() =>
                SqlScript.Execute(cmd, new StringReader("GO\nselect 1\n\nselect 2\n go \nselect 3")));
            // In the expected text, the blank line between the selects is gone, and " go " with
            // surrounding spaces still ends the batch, so select 3 never runs.
            Assert.Equal("\nselect 1\nselect 2", cmd.CommandText);
        }

        static ArrayList FindPath(XmlDocument doc, string from, string to)
        {
            // The nested type is not public, so it is found with BindingFlags.NonPublic and
            // created through Activator.
            System.Type finder = typeof(Database).GetNestedType("MigrationPathFinder", BindingFlags.NonPublic);
            object f = Activator.CreateInstance(finder, doc.DocumentElement, new Version(from), new Version(to));
            return (ArrayList)finder.GetProperty("Path").GetValue(f, null);
        }

        [Fact]
        public void MigrationPathFinderTakesShortestPathInsideRange()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(@"<schema>
                <v version='2.3'><migration to='2.6'>far</migration></v>
                <v version='2.4'><migration to='2.5'>a</migration><migration to='2.6'>direct</migration></v>
                <v version='2.5'><migration to='2.6'>b</migration></v></schema>");
            // From 2.4 to 2.6 there are two routes, "direct" in one step or a then b in two, and
            // the one-step route is expected. The 2.3 migration starts below the range and is not
            // part of the path.
            ArrayList path = FindPath(doc, "2.4", "2.6");
            Assert.Equal("direct", ((XmlElement)Assert.Single(path)).InnerText);
            // A target below the start has no path, which the finder reports as null.
            path = FindPath(doc, "2.5", "2.4");
            Assert.Null(path);
        }

        [Fact]
        public void DatabaseReadsConnectionStringFromDbApiConfigAndDisposesUnderMono()
        {
            string old = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "wifiowl-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            try
            {
                // No file: a template is written and the caller is told to configure it.
                using (Database db = new Database())
                    Assert.Throws<GenericException>(() => db.isClean());
                // The written template leaves a placeholder in place of the database name.
                Assert.Contains("database=[database]", File.ReadAllText("wiFiDbApi.config"));

                // A string without "database=" counts as a clean new database, so no server is needed.
                File.WriteAllText("wiFiDbApi.config", "<config><connectionString>server=nowhere</connectionString></config>");
                // Configuration reads the same file from the current directory, and its Db answers
                // isClean.
                using (Configuration cfg = new Configuration())
                    Assert.True(cfg.Db.isClean());
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }
    }
}
