using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace Web.Tests
{
    public class WebHostTests
    {
        static void StartWeb(string command)
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            ProcessStartInfo psi = new ProcessStartInfo("bash", Path.Combine(root, "start-web.sh") + " " + command);
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["WEB_PORT"] = "18080";
            psi.EnvironmentVariables["FASTCGI_PORT"] = "19001";
            psi.EnvironmentVariables["SQLSERVER_STANDIN_PORT"] = "14332";
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(300000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        // A new installation has no licence: every page is handed to the licence page, which tells
        // why the installation ID cannot be read.
        [Fact]
        public void StartedHostAnswersAnyPageWithTheLicencePage()
        {
            StartWeb("start");
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:18080/wifiowl/wiFiDefault.aspx");
                req.Timeout = 180000;
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (StreamReader r = new StreamReader(resp.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
                    Assert.Contains("Corrupted installation. Please, reinstall the product.", r.ReadToEnd());
                }
            }
            finally
            {
                StartWeb("stop");
            }
        }
    }
}
