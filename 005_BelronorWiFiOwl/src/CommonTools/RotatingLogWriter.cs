/*
 * Appends log lines to a file. When the file reaches the size limit, the older files move up one
 * index and a fresh file is started. Instances that pass the same two locks coordinate with each
 * other. Writing holds the ReaderWriterLock as a reader, while rotation takes the opening lock and
 * upgrades to a writer, so no write runs while files are shifted. Subclasses can add a header and
 * footer to each file or change how a line is written.
 */
using System.IO;
using System.Threading;

namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	/// Summary description for RotatingLogWriter.
	/// </summary>
	public class RotatingLogWriter: ILogWriter
	{
		/// <summary>
		/// Opens filebase.log for appending if it exists, rotating at once if it is already at
		/// maxSize. Otherwise it creates the file and writes the header.
		/// </summary>
		public RotatingLogWriter(
            string						filebase, 
            long						maxSize, 
            int							maxFilesCount,
            ReaderWriterLock            activeFileLock,
            object                      fileOpeningLock
        )
		{
            m_activeFileLock = activeFileLock;
            m_fileOpeningLock = fileOpeningLock;
            m_filebase = filebase;
            m_maxSize = maxSize;
            m_maxFilesCount = maxFilesCount;

            string		filepath = _buildFilePath(0);
            lock (m_fileOpeningLock) {
                if (!File.Exists(filepath)) {
                    _createNew();
                } else {
                    m_fs = new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 1024, true);
                    if (m_fs.Length >= m_maxSize) {
                        _rotate();
                    } else {
                        m_writer = new StreamWriter(m_fs);
                    }
                }
            }
		}

        void ILogWriter.write(string text)
		{
            m_activeFileLock.AcquireReaderLock(-1);

            try {
                try {
                    // Seeking to the end picks up lines that other handles appended, since the
                    // file is opened with shared read and write access. If this handle fails, it
                    // is reopened in append mode.
                    m_fs.Seek(0, SeekOrigin.End);
                } catch (IOException) {
                    _open(FileMode.Append);
                }
                // Rotation happens before the write, so a file can exceed maxSize by the last line
                // written to it.
                if (m_fs.Position >= m_maxSize) {
                    _rotate();
                }
                writeText(m_writer, text);
                m_writer.Flush();
            } finally {
                m_activeFileLock.ReleaseReaderLock();
            }
		}

        void ILogWriter.close() {
            m_writer.Close();
            m_fs.Close();
        }



        private void _open(FileMode fm) {
            string      filepath = _buildFilePath(0);
            m_fs = new FileStream(filepath, fm, FileAccess.Write, FileShare.ReadWrite, 1024, true);
            m_writer = new StreamWriter(m_fs);
        }

        private void _rotate() {
            LockCookie cookie;
            TextWriter writer;
            lock (m_fileOpeningLock) {
                // Waits up to 15 seconds for other writes to finish. The downgrade in finally
                // returns to the reader lock the caller expects to hold.
                cookie = m_activeFileLock.UpgradeToWriterLock(15000);

                try {
                    writer = new StreamWriter(m_fs);
                    writeFooter(writer);
                    writer.Close();

                    m_fs.Close();

                    _shiftLogFilesIndices();
                    _createNew();
                } finally {
                    m_activeFileLock.DowngradeFromWriterLock(ref cookie);
                }
            }
        }

        // Format: file(num).log
        private string _buildFilePath(int number) {

            // With filebase "app", number 0 gives app.log and number 2 gives app2.log.
            return m_filebase
                + ((number == 0) ? "" : number.ToString())
                + ".log";
        }

        private void _createNew() {
            _open(FileMode.Create);
			writeHeader(m_writer);
			m_writer.Flush();
		}

        /// <summary>
        /// Copies from the highest index down, so each file is copied before it is overwritten.
        /// With maxFilesCount 3, app1.log goes to app2.log, then app.log goes to app1.log, and
        /// _createNew then truncates app.log.
        /// </summary>
        private void _shiftLogFilesIndices()
        {
            string                      dir = Path.GetDirectoryName(_buildFilePath(0));
            for (int i = m_maxFilesCount - 2; i >= 0; i--) {
                string file = _buildFilePath(i);
                if (File.Exists(file)) {
                    File.Copy(file, _buildFilePath(i + 1),true);
                }
            }
        }
		
		/// <summary>
		/// The default header and footer write nothing, and writeText writes one line per message.
		/// </summary>
		protected virtual void writeHeader(TextWriter writer)
		{
		}
		
		protected virtual void writeFooter(TextWriter writer)
		{
		}
		
		protected virtual void writeText(TextWriter writer,string text)
		{
			writer.WriteLine(text);
		}
		private Stream m_fs;
		private TextWriter m_writer;
		private readonly string m_filebase;
		private readonly long m_maxSize;
		private readonly int m_maxFilesCount;
		private readonly ReaderWriterLock m_activeFileLock;
		private readonly object m_fileOpeningLock;
	}
}
