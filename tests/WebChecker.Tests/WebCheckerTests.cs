/*
 * Checks WebChecker from two sides. First, BrowserResponse runs against an HttpListener on a free
 * loopback port that answers one request with a body and the next with 404, and then against the
 * stopped listener; each BrowserResponse has made its request by the time its properties are read.
 * Second, WebChecker.exe runs as a separate mono process in its custom action mode, with a
 * throwaway file-based registry naming a temporary installation. The test then reads that
 * installation's install log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using WebChecker;
using Xunit;

namespace WebChecker.Tests
{
    public class WebCheckerTests
    {
        /// <summary>
        /// Gets a free port by binding port 0, then releases it for the caller.
        /// </summary>
        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void ProbeTellsAnAnswerFromAMissingPageAndFromNoServer()
        {
            int port = FreePort();
            string url = "http://127.0.0.1:" + port + "/SetupWizard.aspx";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The first request gets the body wizard with the default 200 status; disposing the
            // writer closes the response. The continuation then waits for the second request,
            // which gets 404.
            var served = listener.GetContextAsync().ContinueWith(t =>
            {
                using (StreamWriter w = new StreamWriter(t.Result.Response.OutputStream)) w.Write("wizard");
                return listener.GetContextAsync().Result;
            }).ContinueWith(t => { t.Result.Response.StatusCode = 404; t.Result.Response.Close(); });

            // The three responses are fetched in order: served, then 404, then after Stop with no
            // server.
            BrowserResponse ok = new BrowserResponse(url);
            BrowserResponse missing = new BrowserResponse(url);
            served.Wait(10000);
            listener.Stop();
            BrowserResponse none = new BrowserResponse(url);

            Assert.False(ok.Error);
            Assert.Equal("wizard", ok.Response);
            Assert.True(missing.Error);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.True(none.Error);
            Assert.NotNull(none.ConnectionError);
        }

        [Fact]
        public void CustomActionRefusesTheTrialLicence()
        {
            // A throwaway machine registry (Mono keeps it in files) naming a temp installation.
            string root = Path.Combine(Path.GetTempPath(), "webchecker-test-" + Guid.NewGuid().ToString("N"));
            string key = Path.Combine(root, "reg", "LocalMachine", "software", "belronor", "wifi-owl");
            Directory.CreateDirectory(key);
            Directory.CreateDirectory(Path.Combine(root, "inst", "logs"));
            // values.xml is the file form of the machine registry key. It holds InstallationPath
            // as a string value pointing at inst.
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"InstallationPath\" type=\"string\">" + Path.Combine(root, "inst") + "</value></values>");

            ProcessStartInfo si = new ProcessStartInfo("mono", "WebChecker.exe /customAction 1");
            si.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            si.UseShellExecute = false;
            si.RedirectStandardError = si.RedirectStandardOutput = true;
            // MONO_REGISTRY_PATH moves the machine registry into the temp folder and HOME keeps
            // user files there too. MONO_IOMAP all lets paths match regardless of case and
            // separator.
            si.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "reg");
            si.EnvironmentVariables["HOME"] = root;
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            // No display: the error MessageBox Main shows cannot open, so no window waits for a click.
            si.EnvironmentVariables.Remove("DISPLAY");
            using (Process p = Process.Start(si))
            {
                // Both redirected streams are read to the end before the wait, and the process
                // gets one minute to exit.
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
            }

            // The log sits under logs in the installation path that the registry names.
            string log = File.ReadAllText(Path.Combine(root, "inst", "logs", "msi.install.log"));
            Assert.StartsWith("LCA start", log);
            Assert.Contains("!!! System.NotSupportedException", log);
            // No license file is written into the installation's bin folder.
            Assert.False(File.Exists(Path.Combine(root, "inst", "bin", "license.txt")));
            Directory.Delete(root, true);
        }
    }
}
