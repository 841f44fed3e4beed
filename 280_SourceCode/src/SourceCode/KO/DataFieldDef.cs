using System;
using System.EnterpriseServices;
using System.Runtime.Remoting.Lifetime;

namespace SourceCode.KO
{
    /// <summary>
    /// This class houses an instance of a field definition
    /// </summary>
    public class DataFieldDef : System.MarshalByRefObject, System.IDisposable
    {
        /// <summary>
        /// These defaults are set in the constructor. Hidden is false, while KeepLog, OnDemand and
        /// Audit are true.
        /// </summary>
        internal bool m_Hidden;
        internal bool m_KeepLog;
        internal bool m_OnDemand;
        internal bool m_Audit;
        internal string m_Name;
        internal object m_Value;
        internal string m_MetaData;
        internal string m_Category;
        /// <summary>
        /// The type decides how CopyValue copies the value: only TypeBinary is copied in depth.
        /// </summary>
        internal DataType m_Type;

        /// <summary>
        /// Gets the name of the field
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets the value for the field
        /// </summary>
        public System.Object Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Gets the meta data of the field
        /// </summary>
        public string MetaData
        {
            get { return m_MetaData; }
        }


        /// <summary>
        /// Gets the category of the field
        /// </summary>
        public string Category
        {
            get { return m_Category; }
        }

        /// <summary>
        /// Gets whether the field is hidden
        /// </summary>
        public bool Hidden
        {
            get { return m_Hidden; }
        }


        /// <summary>
        /// Gets the type of the field
        /// </summary>
        public DataType FieldType
        {
            get { return m_Type; }
        }

        /// <summary>
        /// With leases disabled, the null lease keeps the definition reachable until Dispose
        /// disconnects it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            return null;
        }

        internal DataFieldDef()
        {
            // Initialise default values
            m_Hidden = false;
            m_KeepLog = true;
            m_OnDemand = true;
            m_Audit = true;
            // Name, MetaData and Category start empty rather than null, so reading them never
            // gives null before they are assigned.
            m_Name = String.Empty;
            m_Value = null;          
            m_MetaData = String.Empty;
            m_Category = String.Empty;
            // A new definition is treated as a string field until its type is set.
            m_Type = DataType.TypeString;
        }

        internal object CopyValue()
        {
            object go;
            // A binary value is an array that can be changed, so it is cloned to stop the caller
            // from editing the stored value. For example, a 3-byte array gives a new, separate
            // 3-byte array.
            if (m_Type == DataType.TypeBinary)
            {
                byte[] source = m_Value as byte[];
                // A binary field with a null value, or a value that is not a byte array, yields
                // null.
                if (source != null)
                {
                    byte[] targetBlob = new byte[source.Length];
                    source.CopyTo(targetBlob, 0);
                    go = targetBlob;
                }
                else
                {
                    go = null;
                }
            }
            else
            {
                // Values of every other type are returned as the same reference without copying.
                go = m_Value;
            }
            return go;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeI();
                GC.SuppressFinalize(this);
            }
            else
            {
                DisposeI();
            }
        }

        private void DisposeI()
        {
            // The definition has no owned resources, so disposing it only removes it from
            // remoting.
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }
    }
}
