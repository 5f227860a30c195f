/*
 * Bundles the model, database, configuration, background tasks and current log action into one
 * object that serves all three context interfaces. When it is built from an IModelContext, it
 * copies Model and DbModel from that context and forwards ModelMethods, setOnlyMonitoredDevices,
 * Quote and isOnlyMonitoredDevices to it. When it is built from a bare ModelProduct, no inner
 * context is kept, so ModelMethods returns null and isOnlyMonitoredDevices returns false. DbModel
 * is built lazily from Model and Db whenever none is held.
 */
using System;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.DataReceiver
{
    /// <summary>
    /// Context with full model functions, Database support and current Log action
    /// </summary>
    public class FullContext : IContext, ICfgContext, IModelContext
    {
        private LogAction m_action;
        private BackgroundTasks m_btasks; // background tasks
        private Configuration m_cfg;
        private ModelProduct m_model;
        private Database m_db;
        private DbModel m_dbModel;
        /// <summary>
        /// Inner context for delegation; only the first constructor sets it, so it stays null
        /// otherwise.
        /// </summary>
        private IModelContext m_ctx;

        public ModelProduct Model { get { return this.m_model; } }
        public BackgroundTasks BTasks { get { return this.m_btasks; } }
        public Configuration Cfg { get { return this.m_cfg; } }
        public Database Db { get { return this.m_db; } }
        public LogAction Action { get { return this.m_action; } }
        public DbModel DbModel
        {
            get
            {
                // Built on first access and cached. This also covers a null DbModel taken from the
                // inner context or passed to the third constructor.
                if (this.m_dbModel == null)
                {
                    this.m_dbModel = new DbModel(this.Model, this.Db);
                }
                return m_dbModel;
            }
        }
        public IModelMethods ModelMethods
        {
            get
            {
                if (this.m_ctx != null)
                    return this.m_ctx.ModelMethods;
                return null;
            }
        }

        /// <summary>
        /// Both call the inner context directly, so they need an instance made with the
        /// IModelContext constructor.
        /// </summary>
        public void setOnlyMonitoredDevices(bool val) { this.m_ctx.setOnlyMonitoredDevices(val); }
        public int Quote() { return this.m_ctx.Quote(); }

        public FullContext(IModelContext ctx, Database db, Configuration cfg, BackgroundTasks btasks, LogAction action)
        {
            m_action = action;
            m_btasks = btasks;
            m_cfg = cfg;
            m_db = db;
            m_model = ctx.Model;
            m_dbModel = ctx.DbModel;
            m_ctx = ctx;
        }

        /// <summary>
        /// No inner context or DbModel is stored; DbModel is created on first use.
        /// </summary>
        public FullContext(ModelProduct model, Database db, Configuration cfg, BackgroundTasks btasks, LogAction action)
        {
            m_action = action;
            m_btasks = btasks;
            m_cfg = cfg;
            m_model = model;
            m_db = db;
        }

        public FullContext(ModelProduct model, Database db, Configuration cfg, BackgroundTasks btasks, LogAction action, DbModel dbModel)
        {
            m_action = action;
            m_btasks = btasks;
            m_cfg = cfg;
            m_model = model;
            m_db = db;
            m_dbModel = dbModel;
        }

        public virtual bool isOnlyMonitoredDevices()
        {
            // An exception from the inner context is swallowed and reported as false, the same
            // answer given when there is no inner context.
            try
            {
                if (this.m_ctx != null)
                    return this.m_ctx.isOnlyMonitoredDevices();
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
