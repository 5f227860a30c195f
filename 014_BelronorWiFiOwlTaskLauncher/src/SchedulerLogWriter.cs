/*
 * Supplies the log writer for the scheduled-task launcher. The base RotatingLogWriter receives a
 * path under ../logs beside the executable, two numeric settings and two static locks, and this
 * class formats the header, the footer and each entry. Every entry starts with a timestamp to the
 * millisecond.
 */
using System;
using System.IO;
using System.Threading;

using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.TaskLauncher
{
    internal class SchedulerLogWriter : RotatingLogWriter
    {
        /// <summary>
        /// The locks are static, so every instance in the process passes the same two objects to
        /// the base.
        /// </summary>
        public SchedulerLogWriter() : base(
                    Path.Combine(
                        Path.Combine
                        (AppDomain.CurrentDomain.BaseDirectory, "../logs"),
                        "scheduledTasks"
                    ),
                    5120L,
                    4,
                    s_rwlock,
                    s_openlock
        ) { }
        
        protected override void writeFooter(System.IO.TextWriter writer)
        {
            writer.WriteLine("");
            writer.WriteLine("##############################################");
            // Quoting the slash, colon and dot makes them literal, so the stamp looks the same
            // under any culture's date and time separators.
            writer.WriteLine("# Finished: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
            writer.WriteLine("");
        }

        protected override void writeHeader(System.IO.TextWriter writer)
        {
            writer.WriteLine("# {0} scheduled tasks log", "Wifi-Owl");
            writer.WriteLine("# Version: {0}", s_version);
            writer.WriteLine("# Created: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
            writer.WriteLine("##############################################");
            writer.WriteLine("");
        }

        protected override void writeText(System.IO.TextWriter writer, string text)
        {
            writer.WriteLine("{0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff} {1}", DateTime.Now, text);
        }

        private static Version s_version = new Version(1, 0, 0, 1);

        private static ReaderWriterLock s_rwlock = new ReaderWriterLock();
        /// <summary>
        /// A boxed integer passed to the base as its open lock.
        /// </summary>
        private static object s_openlock = 0;
    }
}
