/*
 * Pairs a model context with a Configuration object. It returns the configuration itself and
 * forwards the model, the database model, the model methods, the monitored-devices flag and Quote
 * to the wrapped model context. Both references are stored as given, with no null checks.
 */
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.Config
{
    // -------------------------------------------------------------------
    public class CfgContext : ICfgContext
    {
        private IModelContext m_mctx;
        private Configuration m_cfg;

        public CfgContext(IModelContext mctx, Configuration cfg)
        {
            m_mctx = mctx;
            m_cfg = cfg;
        }

        public Configuration Cfg
        {
            get { return m_cfg; }
        }

        public ModelProduct Model
        {
            get { return m_mctx.Model; }
        }

        public DbModel DbModel
        {
            get { return m_mctx.DbModel; }
        }

        public IModelMethods ModelMethods
        {
            get { return m_mctx.ModelMethods; }
        }

        /// <summary>
        /// Virtual, so a subclass may override the flag accessors. By default the flag is held in
        /// the model context, not here.
        /// </summary>
        public virtual bool isOnlyMonitoredDevices()
        {
            return m_mctx.isOnlyMonitoredDevices();
        }

        public virtual void setOnlyMonitoredDevices(bool val)
        {
            m_mctx.setOnlyMonitoredDevices(val);
        }

        public int Quote()
        {
            return m_mctx.Quote();
        }
    }
}
