using System;
using System.IO;
using System.Threading;

using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.ControllerService
{
    /// <summary>
    /// Writes the service log ControllerService.log in the logs_dir folder, rotating under the
    /// AppCfg limits. Every thread's writer shares the file and the static locks; each line carries
    /// the writer's name, e.g. "03/07/24-14:05:09.123 [gc] text".
    /// </summary>
    internal class ControllerServiceLogWriter : RotatingLogWriter
    {
        public ControllerServiceLogWriter(string name)
            : base(Path.Combine(AppCfg.Logs_Path, "ControllerService"), AppCfg.Logs_MaxFileSizeBytes, AppCfg.Logs_MaxFilesCount, s_rwlock, s_openlock)
        {
            m_name = name;
        }

        protected override void writeHeader(TextWriter writer)
        {
            writer.WriteLine("# {0} controller service log", "Wifi-Owl");
            writer.WriteLine("# Created: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
            writer.WriteLine("##############################################");
            writer.WriteLine("");
        }

        protected override void writeText(TextWriter writer, string text)
        {
            writer.WriteLine("{0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff} [{1}] {2}", DateTime.Now, m_name, text);
        }

        private readonly string m_name;

        private static ReaderWriterLock s_rwlock = new ReaderWriterLock();
        private static object s_openlock = 0;
    }
}
