using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.Web;
using System.Globalization;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.ScheduledTasks;



namespace Belronor.WiFiOwl.TaskLauncher
{
    public class App
    {
        /// <summary>
        /// Writes to Trace first, so a message is kept even when file logging is off. The Log call
        /// is gated on m_logMutexWasCreated, which Main leaves true only after the mutex is held
        /// and the writer is added. Any exception, including one from the fallback Trace write, is
        /// swallowed, so logging never ends the program.
        /// </summary>
        public static void WriteLineToLog(string line)
        {
            try
            {
                Trace.WriteLine(line);
                if (m_logMutexWasCreated)
                {
                    Log.write(LogLevel.Info, line);
                }

                
            }
            catch (Exception ex)
            {
                try
                {
                    Trace.WriteLine(string.Format("Writting log message failed" + " with error:\r\n{0}", ex.Message));
                }
                catch
                {
                    
                }
            }
        }


        /// <summary>
        /// Returns run's result when a task name was given and 0 otherwise, including after an
        /// unexpected exception.
        /// </summary>
        public static int Main(string[] cmdLine)
        {
            int toReturn = 0;
            try
            {
                // Asks for initial ownership of the machine-wide named mutex. The out flag is true
                // only when this call created it, and in that case ownership is granted at once.
                Mutex m_logMutex = new Mutex(true, @"wiFiSTLog {6D23063C-C675-4AC1-BE75-6E8D6914BC2F}",
                    out m_logMutexWasCreated
                );

                // Another process created the mutex, so wait up to five minutes for it. On timeout
                // the flag stays false and this run logs to Trace only.
                if (!m_logMutexWasCreated)
                {
                    try
                    {
                        m_logMutexWasCreated = m_logMutex.WaitOne(TimeSpan.FromMinutes(5), false);
                    }
                    catch (AbandonedMutexException)
                    {
                        // The previous owner exited without releasing; ownership passes to this process.
                        m_logMutexWasCreated = true;
                    }
                }
                
                if (m_logMutexWasCreated)
                {
                    try
                    {
                        // If adding the writer or setting the level throws, the flag is cleared so
                        // later messages go to Trace only.
                        Log.addWriter(new SchedulerLogWriter(), "scheduledTasks");
                        Log.LogLevel = LogLevel.Info;
                    }
                    catch
                    {
                        m_logMutexWasCreated = false;
                    }                    
                }

                WriteLineToLog("-- Start ----------------------------------------");
                WriteLineToLog(string.Format("Command line: {0}", Environment.CommandLine));
                
            
                //Parse the command line options and values
                string tn = null;
                int eqpos;
                string paramName;
                // Each argument should look like -name=value. Only -n is known, and a later -n
                // replaces an earlier one. For -n=Backup, eqpos is 2, paramName is n and tn
                // becomes Backup. Any argument not starting with a dash is logged and ignored.
                foreach (string cmdArg in cmdLine)
                {
                    if (cmdArg.Length > 0 && cmdArg[0] == '-')
                    {
                        eqpos = cmdArg.IndexOf('=');
                        // Without an equals sign the whole text after the dash is the name, so a
                        // bare -n gives paramName n, and tn is then set from Substring(0), the
                        // full argument.
                        paramName = eqpos == -1 ? cmdArg.Substring(1) : cmdArg.Substring(1, eqpos - 1);

                        switch (paramName)
                        {
                            case "n":
                                tn = cmdArg.Substring(eqpos + 1);

                                break;

                            default:
                                WriteLineToLog(string.Format("!!! Invalid command line parameter name '{0}'",
                                                             paramName
                                ));
                                break;
                        }
                    }
                    else
                    {
                        WriteLineToLog(string.Format("!!! Invalid command line parameter '{0}'", cmdArg));
                    }

                }


                // A null name means no -n argument appeared; an empty value such as -n= still
                // reaches run.
                if (tn != null)
                {
                    toReturn = run(tn);
                }
                else
                {
                    WriteLineToLog("!!! Task name is empty.");
                }

                
                WriteLineToLog("-- Finish ----------------------------------------");
            }
            catch (Exception ex)
            {
                try
                {
                    WriteLineToLog(string.Format("!!! Error: {0}", ex.ToString()));
                }
                catch
                {
                    
                }
            }

            return toReturn;
        }
        
        private static string LogPath
        {
            get
            {
                if (m_logPath == null)
                {
                    m_logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                             "../logs/scheduledTasks.log");
                }
                return m_logPath;
            }
        }
        
        /// <summary>
        /// Looks the task up, builds its URL from the XML action and fetches it. Success and each
        /// logged failure all return 0.
        /// </summary>
        private static int run(string taskName)
        {
            TaskCollection tasks = new TaskCollection();            
            Task task = tasks[taskName];
            // Only the found Task object is used after this point.
            tasks.Dispose();
            if (task == null)
            {
                WriteLineToLog(string.Format("Invalid task name '{0}'", taskName));
                return 0;
            }

            //
            //Building URL
            //
            string urlt = null;
            try
            {
                WriteLineToLog("Parsing Xml ...");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(task.Data);
                WriteLineToLog("OK");

                WriteLineToLog("Building URL ...");
                // The root element must be named shedule-action, spelled exactly as here. Any
                // other name throws into the catch below, which logs the task's data as invalid
                // action XML.
                if (doc.DocumentElement.Name != "shedule-action")
                {
                    throw new Exception();
                }

                
                XmlNode child;

                // An rg child yields a report URL and a usc child a site-update URL. If both are
                // present the usc result replaces the rg one, and if neither is present urlt stays
                // null, so the final URL is just the base followed by a slash.
                child = doc.DocumentElement.SelectSingleNode("rg");
                if (child != null)
                {
                    urlt = _getReportGenerationUrl(child, task);
                }



                child = doc.DocumentElement.SelectSingleNode("usc");
                if (child != null)
                {
                    urlt = _getUpdateSiteContentUrl(child);
                }

                urlt = ("http://" + ((XmlNode) doc.DocumentElement.Attributes["base-url"]).Value + "/" + urlt);
                WriteLineToLog("OK");


                WriteLineToLog(string.Format("Request URL='{0}'", urlt
                        ));
            }
            catch (Exception)
            {
                WriteLineToLog(string.Format("Invalid action xml for task '{0}' - '{1}'",
                        taskName, task.Data
                ));
                return 0;
            }

            //
            //Perform GET
            //
            WriteLineToLog("Perform request");
            // Network and HTTP errors from the request are logged with their full text and leave
            // the return value at 0.
            try
            {
                _requestUrl(urlt);
            }
            catch (Exception ex)
            {     
                WriteLineToLog(string.Format("Unhandled ex = {0}", ex.ToString()));
                return 0;
            }
            
            WriteLineToLog("OK");

            return 0;
        }

        /// <summary>
        /// The guid and speed attributes are required and are copied without URL encoding; slevel
        /// defaults to high when the attribute is absent.
        /// </summary>
        private static string _getUpdateSiteContentUrl(XmlNode uscNode)
        {    
            Trace.Indent();
            WriteLineToLog("Building USC url ...");

            string sLevel = "high";
            if (uscNode.Attributes["slevel"] != null)
            {
                sLevel = ((XmlNode)uscNode.Attributes["slevel"]).Value;
            }

            string urlt = string.Format("UpdateSite.aspx?silent=true&guid={0}&speed={1}&slevel={2}",
                        ((XmlNode)uscNode.Attributes["guid"]).Value,
                        ((XmlNode)uscNode.Attributes["speed"]).Value,
                        sLevel
            );

            // The mail options are added only when a SendMail child parses as true, in any letter
            // case. A missing SendMail node, or text other than true or false, throws and is
            // swallowed, leaving the URL without mail options. A missing MailTo throws before
            // anything from this block is appended.
            try
            {
                XmlNode node;
                node = uscNode.SelectSingleNode("SendMail");
                bool send = Convert.ToBoolean(node.InnerText);
                if (send)
                {
                    node = uscNode.SelectSingleNode("MailTo");
                    urlt += string.Format("&mailto={0}", HttpUtility.UrlEncode(node.InnerText));

                    node = uscNode.SelectSingleNode("Subject");
                    if (node != null)
                    {
                        urlt += string.Format("&subject={0}",
                            HttpUtility.UrlEncode(node.InnerText));
                    }

                    // Zippy text is appended without encoding and defaults to zip, and a missing
                    // Message still adds an empty mess parameter.
                    node = uscNode.SelectSingleNode("Zippy");
                    if (node != null)
                    {
                        urlt += string.Format("&zippy={0}",
                            node.InnerText);
                    }
                    else
                    {
                        urlt += "&zippy=zip";
                    }


                    node = uscNode.SelectSingleNode("Message");
                    if (node != null)
                    {
                        urlt += string.Format("&mess={0}",
                            HttpUtility.UrlEncode(node.InnerText));
                    }
                    else
                    {
                        urlt += "&mess=";
                    }
                }
            }
            catch (Exception)
            {
            }



            WriteLineToLog("OK");
            Trace.Unindent();
            return urlt;
        }

        /// <summary>
        /// Fills the RepSavedResults.aspx template from the rg element's _cat and _rt attributes,
        /// the task's last run time and a display name, then appends parameters and the same mail
        /// options as the usc builder.
        /// </summary>
        private static string _getReportGenerationUrl(XmlNode rgNode, Task task)
        {            
            Trace.Indent();
            WriteLineToLog("Building RG url ...");
            string urlt = "RepSavedResults.aspx?" +
                    "_cat={0}&_rt={1}&_it={2}&name={3}&act=add&mode=plain&shdtsk=true";

            // _it is the last run time converted to UTC in invariant-culture format, and name is
            // the task name, a colon and the current local time as MM/dd/yyyy-HH:mm, encoded.
            urlt = string.Format(urlt,
                        HttpUtility.UrlEncode(((XmlNode)rgNode.Attributes["_cat"]).Value),
                        HttpUtility.UrlEncode(((XmlNode)rgNode.Attributes["_rt"]).Value),
                        HttpUtility.UrlEncode(task.LastRunTime.ToUniversalTime().ToString(
                                                                CultureInfo.InvariantCulture)
                        ),
                        HttpUtility.UrlEncode(task.Name + ": " + DateTime.Now.ToString("MM/dd/yyyy-HH:mm"))
            );


            // The path //parameter is absolute, so it matches every parameter element in the whole
            // document, not only those under rg. Each one becomes &name=value, with only the value
            // encoded.
            foreach (XmlNode parNode in rgNode.SelectNodes("//parameter"))
            {
                urlt += string.Format("&{0}={1}",
                        ((XmlNode)parNode.Attributes["name"]).Value,
                        HttpUtility.UrlEncode(((XmlNode)parNode.Attributes["value"]).Value)
                );
            }

            // Mail handling is the same as in _getUpdateSiteContentUrl: an absent or unparsable
            // SendMail, or a missing MailTo, leaves the mail options out without an error.
            try
            {
                XmlNode node;
                node = rgNode.SelectSingleNode("SendMail");
                bool send = Convert.ToBoolean(node.InnerText);
                if (send)
                {
                    node = rgNode.SelectSingleNode("MailTo");
                    urlt += string.Format("&mailto={0}", HttpUtility.UrlEncode(node.InnerText));

                    node = rgNode.SelectSingleNode("Subject");
                    if (node != null)
                    {
                        urlt += string.Format("&subject={0}",
                            HttpUtility.UrlEncode(node.InnerText));
                    }

                    node = rgNode.SelectSingleNode("Zippy");
                    if (node != null)
                    {
                        urlt += string.Format("&zippy={0}",
                            node.InnerText);
                    }
                    else
                    {
                        urlt += "&zippy=zip";
                    }


                    node = rgNode.SelectSingleNode("Message");
                    if (node != null)
                    {
                        urlt += string.Format("&mess={0}",
                            HttpUtility.UrlEncode(node.InnerText));
                    }
                    else
                    {
                        urlt += "&mess=";
                    }
                }
            }
            catch (Exception)
            {
            }


            WriteLineToLog("OK");
            Trace.Unindent();
            return urlt;
        }

        /// <summary>
        /// Sends one GET and logs only the status code; the response body is not read.
        /// </summary>
        private static void _requestUrl(string url)
        {
            // The second argument is the obsolete dontEscape flag, so the string is used as
            // already escaped rather than escaped again.
            Uri uri = new Uri(url, true);

            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            request.UserAgent = "wiFiTaskLauncher";
            // Redirects are not followed, so a 3xx reply is logged with its own status.
            // GetResponse throws WebException for error statuses such as 404 or 500, and run
            // catches and logs it.
            request.AllowAutoRedirect = false;

            HttpWebResponse response = request.GetResponse() as HttpWebResponse;

            WriteLineToLog(string.Format("Status = {0}", response.StatusCode.ToString()));
            
            response.Close();
        }

        /// <summary>
        /// True only while file logging is usable, meaning this process holds the log mutex and
        /// registered the writer. Read by WriteLineToLog.
        /// </summary>
        private static bool m_logMutexWasCreated = false;
        private static string m_logPath = null;

    }
}
