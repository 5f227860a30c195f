using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using Belronor.WiFiOwl.Utils;
using System.Web;
using System.Configuration;

namespace Belronor.WiFiOwl.Utils
{
	/// <summary>
	/// Static wrapper over System.Diagnostics.Trace that prefixes each line with the local time and
	/// draws indentation as dots.
	/// </summary>
	public class TraceEx
	{
		#region Trace Functions
		public static void indent()
		{
			Trace.Indent();
		}

        public static void unindent()
		{
			Trace.Unindent();
		}

		public static void write(string text, params object[] pars)
		{
            // No line break is added and no flush is done, so this text stays buffered until a
            // later writeline or listener flush.
            Trace.Write(string.Format("[{0}]: {1}", DateTime.Now, string.Format(text, pars)));
		}

		public static void writeline(string text, params object[] pars)
		{
            int orgIndent = Trace.IndentLevel;
            // The built-in indent is zeroed so the timestamp starts the line; the dotted indent
            // from _buildIndent is put after it instead.
            Trace.IndentLevel = 0;
            Trace.WriteLine(string.Format("[{0}] {2}{1}", DateTime.Now, string.Format(text, pars), _buildIndent(orgIndent)));
			// Flushed after every line so the file holds all output written so far.
			Trace.Flush();
            // Restored afterwards so callers' indent/unindent pairs keep working.
            Trace.IndentLevel = orgIndent;
		}

		public static void addLogFile(string filepath, string name)
		{
            // Creates the folder if needed; a bare file name with no directory part makes
            // GetDirectoryName return an empty string, which this call rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            // Opened for append with shared read/write so the log can be read or appended to while
            // the listener holds it.
            Stream stream = new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

			TraceListener log = new TextWriterTraceListener(stream, name);
			Trace.Listeners.Add(log);
		}

		public static void removeLogFile(string name)
		{
			// Listeners are looked up by the name passed to addLogFile; an unknown name leaves
			// everything unchanged.
			TraceListener logger = Trace.Listeners[name];

			if (logger != null)
			{
				logger.Flush();
				logger.Close();
				Trace.Listeners.Remove(logger);
			}
		}

		public static string LogsPath
		{
            get
            {
                // Plain string concatenation, so logs_dir must not start with a separator to join
                // cleanly.
                string path = HttpRuntime.AppDomainAppPath + ConfigurationSettings.AppSettings["logs_dir"];
                Directory.CreateDirectory(path);
                return path;
            }
		}


		// Supplement functions

		public static void writeline_i(string text, params object[] pars)
		{
			// Writes at the current level, then indents the following lines.
			writeline(text, pars);
			indent();
		}

		public static void writeline_u(string text, params object[] pars)
		{
			// Unindents first so the closing line lines up with its opening writeline_i.
			unindent();
			writeline(text, pars);
		}

		public static string exMessage(Exception ex)
		{
            // Full stack trace only when the debug setting is exactly "true".
            if (ConfigurationSettings.AppSettings["debug"] == "true")
                return ex.ToString();
            else
                return ex.Message;
		}

        /// <summary>
        /// Four dots per level plus one space, e.g. level 2 gives "........ "; level 0 gives "".
        /// </summary>
        private static string _buildIndent(int level)
        {
            string ret = "";
            for (int i = 0; i < level; i++) { ret += "...."; }
            if (ret.Length > 0) ret += " ";
            return ret;
        }


        // Extended functions
        public static void writeRegistryKey(RegistryKey key)
        {
            writeline(key.Name + @"\");
            indent();

            // Values with these names are never written to the log.
            System.Collections.ArrayList ignoredValues = new System.Collections.ArrayList();
            ignoredValues.AddRange(new string[] { "ProductID", "CD_KEY", "ProductCode", "DigitalProductID" });

            string[] valueNames = key.GetValueNames();
            for (int i = 0; i < valueNames.Length; i++)
            {
                string valueName = valueNames[i];
                if (ignoredValues.Contains(valueName)) continue;

                object valueObject = key.GetValue(valueName);

                if (valueObject is Array)
                {
                    string value = null;
                    foreach (object item in valueObject as Array)
                    {
                        // Multi-string and binary values are joined with ";", one element each.
                        Str.concat(ref value, item.ToString(), ";");
                    }

                                            writeline("{0}='{1}'", valueName, value);

                }
                else
                {
                                        writeline("{0}='{1}'", valueName, valueObject);
                }
            }

            // Unindented before recursion, so subkeys print at the same level as their parent.
            unindent();

            string[] subkeyNames = key.GetSubKeyNames();
            for (int i = 0; i < subkeyNames.Length; i++)
            {
                string subkeyName = subkeyNames[i];
                // Recurses through the whole subtree.
                writeRegistryKey(key.OpenSubKey(subkeyName));
            }
        }
        #endregion
    }
}
