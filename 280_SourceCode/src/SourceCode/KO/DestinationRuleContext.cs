/*
 * Gives a destination rule the process and activity instance it runs for, an empty destination set
 * to fill, and one string per slot for instance data. Several properties write straight into the
 * activity instance, so settings made by the rule change that instance. Setting SingleInstance
 * also changes its activity. Disposing only drops these references and disconnects the object from
 * remoting, and none of the referenced objects is disposed.
 */
using System;
using System.Runtime.Remoting;

namespace SourceCode.KO
{
    public class DestinationRuleContext : MarshalByRefObject, IDisposable
    {
        internal ProcessInstance m_ProcInst;
        internal ActivityInstance m_ActInst;
        internal Destinations m_Destinations;
        internal StringTable m_StringTable;
        internal string[] m_SlotInstanceData;

        public ProcessInstance ProcessInstance
        {
            get
            {
                return m_ProcInst;
            }
        }

        public ActivityInstance ActivityInstance
        {
            get
            {
                return m_ActInst;
            }
        }

        public Destinations Destinations
        {
            get
            {
                return m_Destinations;
            }
            set
            {
                m_Destinations = value;
            }
        }

        /// <summary>
        /// The getter reads the Slots property, while the setter writes the m_Slots field directly.
        /// </summary>
        public int Slots
        {
            get
            {
                return m_ActInst.Slots;
            }
            set
            {
                m_ActInst.m_Slots = value;
            }
        }

        /// <summary>
        /// Comes from the process behind m_ProcInst, not from m_StringTable.
        /// </summary>
        public StringTable StringTable
        {
            get
            {
                return m_ProcInst.m_Process.m_StringTable;
            }
        }

        public bool DynamicQueues
        {
            get
            {
                return m_ActInst.m_DynamicQueues;
            }
            set
            {
                m_ActInst.m_DynamicQueues = value;
            }
        }

        public bool ResolveQueuesToUsers
        {
            get
            {
                return m_ActInst.ResolveQueuesToUsers;
            }
            set
            {
                m_ActInst.m_ResolveQueuesToUsers = value;
            }
        }

        /// <summary>
        /// Setting true changes the activity's type to Single; setting false does nothing, so this
        /// property cannot switch the type back.
        /// </summary>
        public bool SingleInstance
        {
            get
            {
                return m_ActInst.SingleInstance;
            }
            set
            {
                if (value)
                {
                    m_ActInst.m_Activity.m_Type = ActivityType.Single;
                }
            }
        }

        public string[] SlotInstanceData
        {
            get
            {
                return m_SlotInstanceData;
            }
            set
            {
                m_SlotInstanceData = value;
            }
        }

        /// <summary>
        /// Without the server's m_MakeUseOfLeases flag no lease is created, and the object lives
        /// until it is disconnected.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// ActInst must not be null, because its activity's slot count sizes SlotInstanceData. For
        /// example, three slots give an array of three null entries.
        /// </summary>
        internal DestinationRuleContext(ProcessInstance ProcInst, ActivityInstance ActInst)
        {
            m_ProcInst = ProcInst;
            m_ActInst = ActInst;
            m_Destinations = new Destinations();
            m_SlotInstanceData = new string[ActInst.Activity.Slots];
        }

        private void DisposeUnmanaged()
        {
            DisposeManaged();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// References are only set to null; nothing is disposed here, not even the destination set.
        /// </summary>
        private void DisposeManaged()
        {
            if (m_ProcInst != null)
            {
                m_ProcInst = null;
            }
            if (m_ActInst != null)
            {
                m_ActInst = null;
            }
            if (m_Destinations != null)
            {
                m_Destinations = null;
            }
            if (m_SlotInstanceData != null)
            {
                m_SlotInstanceData = null;
            }
            RemotingServices.Disconnect(this);
        }

        #region IDisposable Members

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeUnmanaged();
            }
            else
            {
                DisposeManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
