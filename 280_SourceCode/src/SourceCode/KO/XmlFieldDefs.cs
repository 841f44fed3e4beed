using System;
using System.Collections.Specialized;
using System.EnterpriseServices;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;

namespace SourceCode.KO
{
    /// <summary>
    /// This is an internal object used to contain a collection of Xml fields.
    /// </summary>
    /// <remarks>Used internally</remarks>
    public class XmlFieldDefs : System.MarshalByRefObject, System.Collections.IEnumerable, System.IDisposable
    {
        /// <summary>
        /// Internal ordered dictionary that contains the xml fields
        /// </summary>
        internal System.Collections.Specialized.OrderedDictionary m_Items = new System.Collections.Specialized.OrderedDictionary();
        
        /// <summary>
        /// Internal constructor
        /// </summary>
        internal XmlFieldDefs()
        {
        }

        /// <summary>
        /// Gets the enumerator for the list of XmlFieldDef objects
        /// </summary>
        /// <returns>Returns an enumerator of type XmlFieldDef</returns>
        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the XML field definitions in the order they were added.
            return this.m_Items.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns an instance of XmlFieldDef 
        /// </summary>
        public XmlFieldDef this[string Index]
        {
            get
            {
                // Unlike the data field collection, this tests key membership, so a name stored
                // with a null value is not reported as unknown.
                if (m_Items.Contains(Index) == false)
                {
                    // An unknown name is reported to the server logger under message 28030, with
                    // the name as its argument.
                    K2Server.GetLogger().ThrowLogMessage("XmlFieldDefs.Get", 28030, new string[] { Index });
                }
               
                return (XmlFieldDef)m_Items[Index];
            }
        }

        /// <summary>
        /// Returns an instance of XmlFieldDef 
        /// </summary>
        public XmlFieldDef this[int Index]
        {
            get
            {
                // The position is zero-based in insertion order. An index outside 0 to Count-1
                // throws ArgumentOutOfRangeException.
                return (XmlFieldDef)m_Items[Index];
            }
        }

        /// <summary>
        /// Gets the number of objects in the XmlFieldDef list
        /// </summary>
        public int Count 
        {
            get { return this.m_Items.Count; }
        }

        /// <summary>
        /// Whether the field exists
        /// </summary>
        public bool Contains(string Name)
        {
            return m_Items.Contains(Name);
        }

        /// <summary>
        /// With leases turned off, returning null keeps this remoted object alive until it is
        /// disposed.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            return null;
        }

        internal void Add(XmlFieldDef data)
        {
            // The key is the XML field name. A duplicate name throws ArgumentException and a null
            // name throws ArgumentNullException.
            m_Items.Add(data.m_Name, data);
        }

        internal bool TryGetValue(string name, out XmlFieldDef definition)
        {
            // Looks up without going through the indexer, so a missing name gives false and is not
            // logged.
            if (m_Items.Contains(name))
            {
                definition = (XmlFieldDef)m_Items[name];
                return true;
            }

            definition = null;
            return false;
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
            if (m_Items != null)
            {
                // Each value is cast to IDisposable, so the collection may contain only disposable
                // definitions.
                foreach (IDisposable item in m_Items.Values)
                {
                    if (item != null)
                        item.Dispose();
                }

                m_Items.Clear();

                IDisposable disposable = m_Items as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
                // After this the collection is unusable. A repeated Dispose only disconnects
                // again.
                m_Items = null;
            }

            // Breaks the remoting link so clients can no longer reach this collection.
            System.Runtime.Remoting.RemotingServices.Disconnect(this);

        }
    }
}
