/*
 * A static logging hub that formats messages and sends them to named writers when their level is
 * at or below the configured LogLevel. Writers registered with addWriter live in a per-thread
 * table of named stacks, and only the top writer of each stack receives a message. When the
 * calling thread has any such writers, the process-wide writers registered with
 * addWriterForProcess are skipped. writeStart and writeOk mark the start and end of a task, and
 * the overloads with a task id measure the time between the two calls.
 */
using System;
using System.Data;
using System.Threading;
using System.Configuration;
using System.Collections;
using System.Runtime.Remoting.Messaging;

namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	/// Summary description for Log.
	/// </summary>
	public class Log
	{
		public static void writeStart( LogLevel level, string format, params object[] pars )
		{
			write( level, START_MARK + " " + format, pars);
		}

		public static int writeStartEx( LogLevel level, string format, params object[] pars )
		{
			int taskId;
			writeStart(out taskId, level, format, pars);
			return taskId;
		}

		/// <summary>
		/// Ids come from a shared counter under m_slotLock, so they run 1, 2, 3 across the process.
		/// The start time stays in m_taskIdTable until writeOk is called with that id and removes
		/// it.
		/// </summary>
		public static void writeStart( out int taskId, LogLevel level, string format, params object[] pars )
		{
			write( level, START_MARK + " " + format, pars);

			lock (m_slotLock)
			{
				taskId = ++m_taskId;
				m_taskIdTable[m_taskId] = DateTime.Now;
			}
		}


		public static void writeOk( LogLevel level, string format, params object[] pars )
		{
			write(level, OK_MARK + " " + format, pars);
		}

		/// <summary>
		/// A known id adds the elapsed time and removes the entry, so a second writeOk with the
		/// same id prints no time. An unknown id falls back to the plain ok message.
		/// </summary>
		public static void writeOk(int taskId, LogLevel level, string format, params object[] pars)
		{
			bool isFound = false;

			TimeSpan timeTaken = new TimeSpan();
			lock (m_slotLock)
			{
				if (m_taskIdTable[taskId] != null)
				{
					isFound = true;

					timeTaken = DateTime.Now - (DateTime)m_taskIdTable[taskId];
					m_taskIdTable.Remove(taskId);
				}
			}

			if (isFound)
			{
				write(level, string.Format("{0} {1} (it took {2})", OK_MARK, format, timeTaken), pars);
			}
			else
			{
				write(level, OK_MARK + " " + format, pars);
			}
		}

		public static void writeFailed(LogLevel level, string format, params object[] pars)
		{
			write(level, FAIL_MARK + " " + format, pars);
		}

		/// <summary>
		/// A GenericException logs itself once, at its own level rather than the level passed here.
		/// Any other exception is logged as failed with its full text.
		/// </summary>
		public static void writeException(LogLevel level, Exception ex)
		{
			Belronor.WiFiOwl.Utils.GenericException logable = ex as Belronor.WiFiOwl.Utils.GenericException;
			if (logable != null)
			{
				if (!logable.IsAlreadyLogged)
				{
					logable.writeToLog();
				}
			}
			else
			{
				writeFailed(level, "Unhandled exception:"+ex.ToString());
			}
		}

		/// <summary>
		/// Arguments are formatted only when some are passed, so a message with literal braces and
		/// no arguments is written unchanged.
		/// </summary>
		public static void write( LogLevel level, string format, params object[] pars )
		{
			if( level <= LogLevel )
			{
				lock(m_slotLock)
				{
					if( _Writers.Count > 0 )
					{
						foreach( Stack s in _Writers.Values )
						{
							if( s.Count > 0 )
							{
								string formatted = (pars.Length == 0)? format : string.Format(format, pars);
								((ILogWriter)s.Peek()).write(formatted);
							}
						}
                        // Returning here keeps messages from reaching the process writers while
                        // the thread has writers of its own.
                        return;
					}
				}
				//if process writer exists
				foreach( ILogWriter pw in _ProcessWriters.Values )
				{
                    string f = pars.Length == 0 ? format : string.Format(format, pars);
					pw.write(f);
				}
			}
		}
		/// <summary>
		/// Several writers may share a name. Each push hides the previous writer until removeWriter
		/// pops it, so nested add and remove pairs restore the outer writer. The table belongs to
		/// the calling thread, so this only affects logging from that thread.
		/// </summary>
		public static void addWriter( ILogWriter writer, string name )
		{
			Stack writers = new Stack();
            if( _Writers.ContainsKey(name) )
			{
                writers = _Writers[name] as Stack;
			}
			else
			{
				_Writers.Add(name, writers);
			}
			writers.Push(writer);
		}

        /// <summary>
        /// Closes and pops the top writer for the name, and drops the name once its stack is empty.
        /// An unknown name does nothing, because the Hashtable indexer returns null for it.
        /// </summary>
        public static void removeWriter( string name)
		{
			Stack writers = _Writers[name] as Stack;
			if ( writers !=null )
			{
			    ILogWriter w = writers.Pop() as ILogWriter;
			    w.close();
				if ( writers.Count==0)
				{
					_Writers.Remove( name );
				}
			}
		}

        /// <summary>
        /// Names must be unique among process writers. The exception thrown for a duplicate is
        /// already marked as logged, so writeException will not log it.
        /// </summary>
        public static void addWriterForProcess(ILogWriter writer, string name)
		{
			if( _ProcessWriters.ContainsKey(name) )
			{
				throw new NonLoggableException("Process writer with such name already exists");
			}
			_ProcessWriters.Add(name, writer);
		}

		public static void removeWriterFromProcess( string name)
		{
			_ProcessWriters.Remove( name );
		}
			
		#region Private Stuff
		/// <summary>
		/// The named slot is allocated once for the process, and each thread gets its own Hashtable
		/// in it on first use.
		/// </summary>
		private static Hashtable _Writers
		{
			get
			{
				if( m_slot == null )
				{
                    Thread.FreeNamedDataSlot(DATASLOT_NAME);
                    m_slot = Thread.AllocateNamedDataSlot(DATASLOT_NAME);
				}
				Hashtable ht = Thread.GetData(m_slot) as Hashtable;
				if( ht == null )
				{
					ht = new Hashtable();
					Thread.SetData(m_slot, ht );
				}
				return ht;
			}
		}

		private static Hashtable _ProcessWriters = new Hashtable();

		private static LocalDataStoreSlot m_slot = null;
		private static object m_slotLock = 0;

		private const string DATASLOT_NAME = "Belronor.WiFiOwl.CommonTools.Log.ListenersDataSlot";

		private static int m_taskId = 0;
		private static Hashtable m_taskIdTable = new Hashtable();

		private const string START_MARK = "-->";
		private const string OK_MARK = "<--";
		private const string FAIL_MARK = "!!!";

        private static bool m_isLogLevelDefined = false;
        private static LogLevel m_logLevel = LogLevel.none;

        /// <summary>
        /// Returns a value indicating whitch LogLevel will be printed to logs
        /// </summary>
        public static LogLevel LogLevel
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get
            {
                // The app setting log_level is read on first use and parsed case-insensitively; a
                // missing or unknown value leaves LogLevel.none. Setting the property first skips
                // this read.
                if (!m_isLogLevelDefined)
                {
                    string logLevelAsString = ConfigurationSettings.AppSettings["log_level"];
                    try
                    {
                        m_logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), logLevelAsString, true);
                    }
                    catch
                    {
                        // do nothing - m_logLevel has been initialized with none
                    }
                    m_isLogLevelDefined = true;
                }
                return m_logLevel;
            }
            set
            {
                m_isLogLevelDefined = true;
                m_logLevel = value;
            }
        }

        private class NonLoggableException : Belronor.WiFiOwl.Utils.GenericException
		{
			public NonLoggableException( string msg, params object[] par) : base(msg,par)
			{
				m_isAlreadyLogged = true;
			}
		}
		#endregion
	}
}
