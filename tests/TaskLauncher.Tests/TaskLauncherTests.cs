/*
 * Runs the scheduled task launcher end to end in a second AppDomain whose base directory is a copy
 * of the test binaries inside a temporary install layout. The test stores a task through
 * TaskCollection inside that domain, then executes the launcher with the task's name. An
 * HttpListener on a free loopback port catches the launcher's HTTP request; the port reaches the
 * task data through the domain's base value. The test then checks the request's user agent and
 * query string, and the launcher's log beside bin.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Belronor.WiFiOwl.ScheduledTasks;
using Xunit;

namespace TaskLauncher.Tests
{
    public class TaskLauncherTests
    {
        // Runs in the launcher's domain, so the task lands in the store that domain resolves.
        static void CreateTask()
        {
            TaskCollection tasks = new TaskCollection();
            Task task = tasks.add("Weekly APs", "Wifi-Owl(RG)");
            task.CommandLine = "\"-n=Weekly APs\"";
            // base-url is read from the value the test put into this domain with SetData before
            // DoCallBack. The _s parameter's value 1 2 is what later appears in the request as
            // _s=1+2.
            task.Data = "<shedule-action base-url=\"" + AppDomain.CurrentDomain.GetData("base") + "\"><rg _cat=\"Standard\" _rt=\"APList$APList\">"
                + "<SendMail>True</SendMail><MailTo>ops@example.com</MailTo><Subject>APs</Subject><Zippy>zip</Zippy><Message /><parameters><parameter name=\"_s\" value=\"1 2\" /></parameters></rg></shedule-action>";
            task.save();
            tasks.Dispose();
        }

        [Fact]
        public void LauncherSendsTheStoredTasksRequestAsItselfAndLogsIt()
        {
            // An install layout in a temp folder: bin with the programs, logs and the task store beside it.
            string root = Path.Combine(Path.GetTempPath(), "wifiowl-test-" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(Path.Combine(root, "logs"));
            // Every file beside the test assembly, the launcher executable included, is copied
            // into bin.
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));

            // Port 0 lets the system pick a free port; the probe is stopped at once so that the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string url = null, agent = null;
            // Records the single request's raw URL and user agent, then closes the response so the
            // launcher gets an answer.
            var served = listener.GetContextAsync().ContinueWith(t =>
            {
                url = t.Result.Request.RawUrl;
                agent = t.Result.Request.UserAgent;
                t.Result.Response.Close();
            });

            // ApplicationBase points the new domain at bin, and the launcher's log lands in the
            // logs folder beside it, where the last assertion reads it.
            AppDomain domain = AppDomain.CreateDomain("launcher", null, new AppDomainSetup { ApplicationBase = bin });
            domain.SetData("base", "127.0.0.1:" + port + "/wifi");
            domain.DoCallBack(CreateTask);
            domain.ExecuteAssembly(Path.Combine(bin, "wiFiTaskLauncher.exe"), new[] { "-n=Weekly APs" });
            AppDomain.Unload(domain);
            // Waits at most 10 seconds for the request handler; if no request arrived, the
            // assertions below fail.
            served.Wait(10000);
            listener.Stop();

            Assert.Equal("wiFiTaskLauncher", agent);
            // The $ in the _rt value is sent as %24, and the stored parameter's space as +. On the
            // next line the mail address's @ appears as %40.
            Assert.StartsWith("/wifi/RepSavedResults.aspx?_cat=Standard&_rt=APList%24APList&_it=", url);
            Assert.Contains("&shdtsk=true&_s=1+2&mailto=ops%40example.com&subject=APs&zippy=zip&mess=", url);
            Assert.Contains("Status = OK", File.ReadAllText(Path.Combine(root, "logs", "scheduledTasks.log")));
            Directory.Delete(root, true);
        }
    }
}
