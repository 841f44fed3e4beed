using System;
using System.Collections.Specialized;
using System.EnterpriseServices;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;

namespace SourceCode.KO
{
    /// <summary>
    /// This is an internal object used to contain a collection of fields.
    /// </summary>
    /// <remarks>Used internally</remarks>
    public class DataFieldDefs : System.MarshalByRefObject, System.Collections.IEnumerable, System.IDisposable
    {
        /// <summary>
        /// Internal ordered dictionary that contains the fields
        /// </summary>
        internal System.Collections.Specialized.OrderedDictionary m_Items = new System.Collections.Specialized.OrderedDictionary();
        /// <summary>
        /// Internal constructor
        /// </summary>
        internal DataFieldDefs()
        {
        }

        /// <summary>
        /// Returns the enumerator for this list of fields
        /// </summary>
        /// <returns>Returns a fields collection enumerator</returns>
        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the field definitions in the order they were added, not the key order.
            return this.m_Items.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns a field based on the parameters
        /// </summary>
        public DataFieldDef this[string Index]
        {
            get
            {
                // This check is true both for an unknown name and for a name stored with a null
                // value.
                if (m_Items[Index] == null)
                {
                    // An unknown name is reported to the server logger under message 28005, with
                    // the name as its argument.
                    K2Server.GetLogger().ThrowLogMessage("DataFieldDefs.Get", 28005, new string[] { Index });
                }
                return (DataFieldDef)m_Items[Index];
            }
        }

        /// <summary>
        /// Returns a field based on the parameters
        /// </summary>
        public DataFieldDef this[int Index]
        {
            get
            {
                // The position is zero-based in insertion order. An index outside 0 to Count-1
                // throws ArgumentOutOfRangeException from OrderedDictionary.
                return (DataFieldDef)m_Items[Index];
            }
        }

        /// <summary>
        /// Returns the count of items in the Datafield container.
        /// </summary>
        public int Count
        {
            get { return this.m_Items.Count; }
        }

        /// <summary>
        /// Tests if the container contains a DataFieldDef that has the 
        /// name equal to Name.
        /// </summary>
        public bool Contains(string Name)
        {
            return m_Items.Contains(Name);
        }

        /// <summary>
        /// With leases turned off, returning null gives this remoted object an infinite lifetime,
        /// so it lives until Dispose disconnects it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            return null;
        }

        internal void Add(DataFieldDef field)
        {
            // The field name is the key. A duplicate name throws ArgumentException and a null name
            // throws ArgumentNullException, so each name can be added only once.
            m_Items.Add(field.m_Name, field);
        }

        internal bool TryGetValue(string name, out DataFieldDef definition)
        {
            // Checks the key first so that a missing name returns false instead of reaching the
            // logging path of the indexer.
            if (m_Items.Contains(name))
            {
                definition = (DataFieldDef)m_Items[name];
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
                // Every stored value is cast to IDisposable, so the collection must hold only
                // disposable definitions.
                foreach (IDisposable item in m_Items.Values)
                {
                    if (item != null)
                        item.Dispose();
                }

                m_Items.Clear();

                IDisposable disposable = m_Items as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
                // Setting the field to null makes a later Dispose skip this block and only
                // disconnect again.
                m_Items = null;
            }

            // Disconnects the collection from remoting even when the items were already released,
            // so remote proxies stop resolving to it.
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }

    }
}
