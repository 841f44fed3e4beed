using System;
using System.EnterpriseServices;
using System.Runtime.Remoting.Lifetime;

namespace SourceCode.KO
{
    /// <summary>
    /// This class houses an instance of an Xml field definition
    /// </summary>
    public class XmlFieldDef : System.MarshalByRefObject, System.IDisposable
    {
        /// <summary>
        /// Every field stays at its default of null or false until it is assigned, because the
        /// constructor sets nothing.
        /// </summary>
        internal string m_Name;
        /// <summary>
        /// The value is held as a string, so the XML is stored as text and is not parsed here.
        /// </summary>
        internal string m_Value;
        internal string m_MetaData;
        internal string m_Schema;
        internal string m_Xsl;
        internal bool m_Audit;
        internal bool m_OnDemand;
        internal string m_Category;
        internal bool m_Hidden;

        /// <summary>
        /// Gets the name of the XmlField
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets value of the XmlField
        /// </summary>
        public string Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Gets the meta data of the XmlField
        /// </summary>
        public string MetaData
        {
            get { return m_MetaData; }
        }

        /// <summary>
        /// Gets the schema for the XmlField
        /// </summary>
        public string Schema
        {
            get { return m_Schema; }
        }

        /// <summary>
        /// Gets the xsl for the XmlField
        /// </summary>
        public string Xsl
        {
            get { return m_Xsl; }
        }

        /// <summary>
        /// Gets the category if the XmlField
        /// </summary>
        public string Category
        {
            get { return m_Category; }
        }

        /// <summary>
        /// Gets whether the XmlField is hidden
        /// </summary>
        public bool Hidden
        {
            get { return m_Hidden; }
        }

        /// <summary>
        /// Returning null when leases are off gives an infinite lifetime, which ends only when
        /// Dispose disconnects the object.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            return null;
        }

        /// <summary>
        /// The constructor is internal, so only this assembly creates definitions, and it fills the
        /// fields directly.
        /// </summary>
        internal XmlFieldDef()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both branches do the same work. Disposal only disconnects the object from remoting.
        /// </summary>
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
            // After this, remote proxies to this definition no longer resolve. Calling it again is
            // harmless in this code.
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }
    }
}
