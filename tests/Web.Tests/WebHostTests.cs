/*
 * Drives the web application end to end through start-web.sh. Each test starts the host with
 * StartWeb, talks to it over HTTP and stops it in a finally block. One test checks that an
 * unlicensed host answers with the licence page. The other posts the setup wizard stage by stage
 * with Send, then signs a read-only user in with Get and checks saved report results. Send stops
 * reading once the wizard's next-stage script appears; Get reads the whole reply and keeps
 * cookies.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Web.Tests
{
    public class WebHostTests
    {
        /// <summary>
        /// Three folders above the test binaries' base directory, where start-web.sh and the tests
        /// folder are looked for.
        /// </summary>
        static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));

        /// <summary>
        /// Runs start-web.sh with the command through bash, with fixed web, FastCGI and database
        /// ports. WEB_SITE is set only when a site folder is given. It waits at most five minutes
        /// and fails unless the script exits with 0.
        /// </summary>
        static void StartWeb(string command, string site = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", Path.Combine(root, "start-web.sh") + " " + command);
            psi.UseShellExecute = false;
            if (site != null)
                psi.EnvironmentVariables["WEB_SITE"] = site;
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
                // The first request may take up to three minutes.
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

        /// <summary>
        /// Captures which hidden field the page sets, stage or stageData, and the value it sets, in
        /// either kind of quotes.
        /// </summary>
        static readonly Regex nextStage = new Regex("Wizard\\.(stage|stageData)\\.value = ['\"]([^'\"]*)['\"]");

        // Reads the page as the browser shows it: up to the script that asks for the next stage.
        static string Send(string url, Dictionary<string, string> form)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = req.ReadWriteTimeout = 120000;
            if (form != null)
            {
                StringBuilder body = new StringBuilder();
                foreach (KeyValuePair<string, string> f in form)
                    body.Append(body.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(f.Key)).Append('=').Append(HttpUtility.UrlEncode(f.Value));
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter w = new StreamWriter(req.GetRequestStream()))
                    w.Write(body);
            }
            StringBuilder page = new StringBuilder();
            using (WebResponse resp = req.GetResponse())
            using (StreamReader r = new StreamReader(resp.GetResponseStream()))
            {
                char[] buf = new char[4096];
                // Reads in 4096-character chunks and stops once the stage script appears or the
                // stream ends. The whole page so far is matched again after each chunk.
                for (int n; !Regex.IsMatch(page.ToString(), "Wizard\\.stage\\.value =") && (n = r.Read(buf, 0, buf.Length)) > 0; )
                    page.Append(buf, 0, n);
                // Aborts the request so that the rest of a reply that stays open is not waited
                // for.
                req.Abort();
            }
            return page.ToString();
        }

        /// <summary>
        /// Like Send, but reads the whole reply and shares the cookie container, so a signed-in
        /// session carries over to later requests.
        /// </summary>
        static string Get(string url, CookieContainer cookies, Dictionary<string, string> form)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.CookieContainer = cookies;
            req.Timeout = 120000;
            if (form != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter w = new StreamWriter(req.GetRequestStream()))
                    w.Write(string.Join("&", form.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
            }
            using (WebResponse resp = req.GetResponse())
            using (StreamReader r = new StreamReader(resp.GetResponseStream()))
                return r.ReadToEnd();
        }

        // The setup wizard, as the browser drives it: each post runs one stage and its page asks
        // for the next (connectToDb, then initDb after web.config is written and the application
        // restarts, then the agent stages); a new database and the organization are made. A user
        // who may only read then signs in and can neither rename nor delete saved report results,
        // whose name shows as text.
        [Fact]
        public void WizardInstallsTheDatabaseAndTheOrganization()
        {
            // A new folder for each run. Its name is also the database name, so each run installs
            // into a new database.
            string site = Path.Combine(Path.GetTempPath(), "wizard_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string db = Path.GetFileName(site);
            StartWeb("start", site);
            try
            {
                // Copied in after the host has started, overwriting any Global.asax already in the
                // site.
                File.Copy(Path.Combine(root, "tests", "Web.Tests", "LicensedSite", "Global.asax"), Path.Combine(site, "Global.asax"), true);
                string url = "http://127.0.0.1:18080/wifiowl/SetupWizard.aspx";
                Dictionary<string, string> form = new Dictionary<string, string>();
                // The first page gives the hidden fields that the first post needs.
                string page = Send(url, null);
                form["txtServer"] = "127.0.0.1,14332";
                form["txtBase"] = db;
                form["txtOrganization"] = "Wizard Test Org";
                form["db"] = "dbNew";
                form["ddlSecurityLevel"] = "high";
                form["stage"] = "connectToDb";
                // At most eight round trips. The loop ends early once a page names no next stage.
                for (int i = 0; i < 8; i++)
                {
                    foreach (Match m in Regex.Matches(page, "<input [^>]*type=\"hidden\"[^>]*>"))
                    {
                        string name = Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                        // Hidden fields are carried over from the last page, except three kinds.
                        // Stage is set by the page's script, nameless inputs are skipped, and txt
                        // fields keep the values set above.
                        if (name != "stage" && name != "" && !name.StartsWith("txt"))
                            form[name] = HttpUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
                    }
                    // A reply cut off by the restart after web.config is written (empty, or never
                    // ended: a known restart race) is posted again, as a user reloads.
                    for (int tries = 1; ; tries++)
                    {
                        // On the third try a WebException is no longer caught, and it fails the
                        // test.
                        try { page = Send(url, form); }
                        catch (WebException) when (tries < 3) { page = ""; }
                        // An empty reply is retried after ten seconds. After the third try it is
                        // kept, names no stage, and so ends the outer loop.
                        if (page != "" || tries == 3)
                            break;
                        System.Threading.Thread.Sleep(10000);
                    }
                    MatchCollection next = nextStage.Matches(page);
                    // A page with no stage script means the wizard has finished.
                    if (next.Count == 0)
                        break;
                    foreach (Match m in next)
                        form[m.Groups[1].Value] = m.Groups[2].Value;
                    // the wizard's page resubmits after 10 seconds; the application restarts meanwhile
                    System.Threading.Thread.Sleep(10000);
                }
                // Checks the new database directly: the organization row must carry the name
                // posted to the wizard.
                using (SqlConnection c = new SqlConnection("server=127.0.0.1,14332;database=" + db + ";user id=sa;password=standin;pooling=false"))
                {
                    c.Open();
                    Assert.Equal("Wizard Test Org", new SqlCommand("SELECT Name FROM Organization", c).ExecuteScalar());
                    // a user who may read the pages but change nothing (Guest), password "pass" stored in base64
                    new SqlCommand("INSERT INTO drwifi_users(name, longname, accessLevel, password, allowChgPassword) VALUES ('reader', 'Reader', 2, 'cGFzcw==', 0)", c).ExecuteNonQuery();
                }
                // saved report results named with markup, then the reader asks to rename and delete them
                string held = Path.Combine(site, "reports", "Standard", "OUAgents", "r1");
                // Saved result r1 of the OUAgents standard report, with a start page and an info
                // file whose name is escaped markup.
                Directory.CreateDirectory(held);
                File.WriteAllText(Path.Combine(held, "start.html"), "<html/>");
                File.WriteAllText(Path.Combine(held, "result.info.xml"), "<result><name>&lt;b&gt;Weekly&lt;/b&gt;</name><start_page>start.html</start_page></result>");
                CookieContainer cookies = new CookieContainer();
                string signIn = "http://127.0.0.1:18080/wifiowl/Authenticate.aspx", saved = "http://127.0.0.1:18080/wifiowl/RepSavedResults.aspx?_cat=Standard&_rt=OUAgents";
                Dictionary<string, string> login = new Dictionary<string, string> { { "txtLogin", "reader" }, { "txtPassword", "pass" }, { "btnLogin", "Log in" } };
                // Copies the sign-in page's hidden inputs into the login post before sending it.
                foreach (Match m in Regex.Matches(Get(signIn, cookies, null), "<input [^>]*type=\"hidden\"[^>]*>"))
                    login[Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value] = HttpUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
                // The same cookie container carries the signed-in session into the requests below.
                Assert.Contains("successfully authenticated", Get(signIn, cookies, login));
                // Rename and delete are asked for through query arguments. Their replies are
                // ignored; only the outcome is checked.
                Get(saved + "&act=rename&hld=r1&name=renamed", cookies, null);
                Get(saved + "&act=delete&hld=r1", cookies, null);
                string list = Get(saved, cookies, null);
                // The name still shows as escaped text, so it was neither renamed nor rendered as
                // markup.
                Assert.Contains("&lt;b&gt;Weekly&lt;/b&gt;", list);
                // The folder is still there, so the delete did not happen.
                Assert.True(Directory.Exists(held));
            }
            finally
            {
                // Stops the host for this site and removes its temporary folder whatever the
                // outcome.
                StartWeb("stop", site);
                Directory.Delete(site, true);
            }
        }
    }
}
