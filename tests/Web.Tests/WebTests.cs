/*
 * Tests web-side code that needs the web application's folder layout. It runs that code in a
 * separate AppDomain whose base is a temporary folder, with the test binaries copied into bin. The
 * methods given to DoCallBack run inside that domain and report failures through Check, which
 * throws. The domain is unloaded and its folder deleted afterwards. The password test needs no
 * such domain and runs directly.
 */
using System;
using System.IO;
using Belronor.WiFiOwl.ScheduledTasks;
using Belronor.WiFiOwl.UI.Authentication;
using Xunit;

namespace Web.Tests
{
    public class WebTests
    {
        // A domain laid out as the web application's: the application folder with bin beside it.
        static AppDomain WebDomain(out string root)
        {
            // The trailing separator matters because ReadLevels joins root and Urls.xml by plain
            // concatenation.
            root = Path.Combine(Path.GetTempPath(), "wifiowl-web-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
            // The domain's base folder is root and its assemblies resolve from bin, so
            // BaseDirectory inside the domain is root.
            AppDomain domain = AppDomain.CreateDomain("web", null, new AppDomainSetup { ApplicationBase = root, PrivateBinPath = "bin" });
            // ReadLevels reads the folder back from this data slot.
            domain.SetData(".appPath", root);
            return domain;
        }

        /// <summary>
        /// Throws an Exception with the label when ok is false. That exception comes out of
        /// DoCallBack and fails the test.
        /// </summary>
        static void Check(bool ok, string what)
        {
            if (!ok)
                throw new Exception(what);
        }

        /// <summary>
        /// Returns the read level at index 0 and the write level at index 1.
        /// </summary>
        static short[] Level(string page)
        {
            short rl, wl;
            PagesAccess.GetAccessLevel(page, out rl, out wl);
            return new short[] { rl, wl };
        }

        static void ReadLevels()
        {
            string root = (string)AppDomain.CurrentDomain.GetData(".appPath");
            // Without Urls.xml every page is for administrators only, and that default is written.
            Check(Level("users.aspx")[0] == UserStatus.Administrator && Level("users.aspx")[1] == UserStatus.Administrator, "default");
            Check(File.ReadAllText(root + "Urls.xml").Contains("<pagegroup>default</pagegroup>"), "default written");
            // Worked example: users.aspx gets rl 1 and wl 0, which read back as Manager and
            // Administrator. Any other page falls to the defaults 2 and 1, which are Guest and
            // Manager.
            File.WriteAllText(root + "Urls.xml", "<PagesSecure><Urls><url>users.aspx</url><rl>1</rl><wl>0</wl></Urls>"
                + "<Defaults><pagegroup>default</pagegroup><rl>2</rl><wl>1</wl></Defaults></PagesSecure>");
            Check(Level("users.aspx")[0] == UserStatus.Manager && Level("users.aspx")[1] == UserStatus.Administrator, "page");
            Check(Level("wiFiDefault.aspx")[0] == UserStatus.Guest && Level("wiFiDefault.aspx")[1] == UserStatus.Manager, "other page");
        }

        [Fact]
        public void PagesAccessGivesThePageLevelsFromUrlsXml()
        {
            string root;
            AppDomain domain = WebDomain(out root);
            try { domain.DoCallBack(ReadLevels); }
            finally { AppDomain.Unload(domain); Directory.Delete(root, true); }
        }

        // A remote user's password is kept as a salted hash; one stored in base64 before that still signs in.
        [Fact]
        public void RemoteUserPasswordIsStoredHashed()
        {
            RemoteUser user = new RemoteUser();
            user.Password = "s3cret";
            // The stored form is not the plain base64 of the password.
            Assert.DoesNotContain(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("s3cret")), user.b64Password);
            Assert.True(user.ComparePassword("s3cret"));
            // A trailing space makes a different password.
            Assert.False(user.ComparePassword("s3cret "));
            // A plain base64 value set directly is still accepted.
            user.b64Password = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("old"));
            Assert.True(user.ComparePassword("old"));
        }

        static void CreateRenameRemove()
        {
            // Creates and saves a report-generation task in a collection of that category.
            using (ScheduledTaskCollection tasks = new ScheduledTaskCollection(ScheduledTaskCategory.ReportGeneration))
                tasks.saveTask(tasks.createNewTask(ScheduledTaskCategory.ReportGeneration, "Weekly APs"));
            // A collection made without a category sees the task too.
            using (ScheduledTaskCollection tasks = new ScheduledTaskCollection())
            {
                ScheduledTask task = tasks.getTask("Weekly APs");
                Check(task is ReportGenerationScheduledTask && tasks.Count == 1, "created");
                // The launcher gets the quoted -n= argument with the task's name, and a new task
                // starts disabled.
                Check(task.Task.CommandLine == "\"-n=Weekly APs\"" && task.Task.State == Task.Status.Disabled, "launcher command");
                // BaseDirectory is the web domain's root here, so the launcher is expected in its
                // bin folder.
                Check(task.Task.ApplicationName == Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "wiFiTaskLauncher.exe"), "launcher");
                // Saving under a new name renames the task, and the command line follows the new
                // name.
                tasks.saveTask(task, "Monthly APs");
            }
            // A collection of another category does not list the task.
            Check(new ScheduledTaskCollection(ScheduledTaskCategory.UpdateSiteContent).Count == 0, "other category");
            using (ScheduledTaskCollection tasks = new ScheduledTaskCollection(ScheduledTaskCategory.ReportGeneration))
            {
                Check(tasks.getTask("Weekly APs") == null && tasks.getTask("Monthly APs").Task.CommandLine == "\"-n=Monthly APs\"", "renamed");
                tasks.removeTask("Monthly APs");
            }
            // After removal no task of any category is left.
            Check(new ScheduledTaskCollection().Count == 0, "removed");
        }

        [Fact]
        public void ScheduledTaskIsCreatedRenamedAndRemoved()
        {
            string root;
            AppDomain domain = WebDomain(out root);
            try { domain.DoCallBack(CreateRenameRemove); }
            finally { AppDomain.Unload(domain); Directory.Delete(root, true); }
        }
    }
}
