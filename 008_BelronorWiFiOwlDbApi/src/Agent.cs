/*
 * Read-only agent record with two integer identifiers; only code in the same assembly can
 * construct it or set the fields behind its properties.
 */
namespace Belronor.WiFiOwl.DbApi
{
    public class Agent
    {
        internal Agent()
		{
		}


        #region Properties
        public int Id
        {
            get
            {
                return m_id;
            }
        }


        public int AgentialId
        {
            get
            {
                return m_agentialId;
            }
        }
        #endregion


        #region Member Variables
        internal int m_id       = 0;
        internal int m_agentialId      = 0;
		#endregion

    }
}
