using System;
using System.EnterpriseServices;

namespace Belronor.WiFiOwl.DbApi
{
    #region agent events api
    /// <summary>
    /// this class is intended to be a carrier of Connect/Disconnect
    /// event along with its description of what it is, when client had 
    /// performed it and the place parameters.
    /// </summary>
    public abstract class AgentTask
    {
        /// <summary>
        /// Internal fields, so classes in this assembly can fill agential, action and row ids that
        /// no constructor here sets; they stay 0 until then.
        /// </summary>
        internal int m_agentialId;
        internal string m_customBody;
        internal int m_actionId;
        internal int m_id;

        internal string m_mode;

        /// <summary>
        /// Set only by the three-argument constructor; the parameterless one leaves it false.
        /// </summary>
        private bool m_isUnique;

        /// <summary>
        /// Leaves mode and body null, so Mode and CustomBody return null until assembly code
        /// assigns m_mode and m_customBody.
        /// </summary>
        public AgentTask()
        {

        }

        public AgentTask(
                string mode,
                string customBody,
                bool isUnique)
        {
            this.m_mode = mode;
            this.m_customBody = customBody;
            this.m_isUnique = isUnique;
        }

        public bool IsUnique
        {
            get
            {
                return this.m_isUnique;
            }
        }

        /// <summary>
        /// Mode of task execution (e.g. RPC mode)
        /// </summary>
        public string Mode
        {
            get
            {
                return this.m_mode;
            }
        }

        /// <summary>
        /// * delivery option: when Mode is DELIVERY_URI -> this contains a resource location;
        /// * when Mode is DELIVERY_RPC -> an encoded RPC packet;
        /// * event option: custom body text transmitted between client/server. 
        /// 
        /// </summary>
        public string CustomBody
        {
            get
            {
                return this.m_customBody;
            }
        }

        /// <summary>
        ///  construct agent body depending on the mode, which updates CustomBody 
        /// </summary>
        /// <returns>current CustomBody after invocation of this method (just for convenience).</returns>
        public virtual string constructBody(
            Object ctx, 
            Database db)
        {
            return CustomBody;
        }

        public int Id
        {
            get
            {
                return this.m_id;
            }
        }

        public int ActionId
        {
            get
            {
                return this.m_actionId;
            }
        }

        /// <summary>
        /// Protected, so only subclasses read it, for example when building a body.
        /// </summary>
        protected int AgentialId
        {
            get 
            { 
                return this.m_agentialId; 
            }
        }

        /// <summary>
        /// to help in debugging.
        /// </summary>
        public override string ToString()
        {
            // Prints an empty mode when Mode is null, e.g. 'mode:,id:0' for a default-built task.
            return String.Format("'mode:{0},id:{1}'",
                this.Mode, this.Id);
        }

    }
    #endregion
}
