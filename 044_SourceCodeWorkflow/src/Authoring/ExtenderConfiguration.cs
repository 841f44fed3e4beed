/*
 * Holds an extender's configuration as K2Field values keyed by name in a dictionary, which uses
 * the default case-sensitive string comparison. Reading an unknown name returns null. Assigning a
 * new instance to a name replaces the old one, and the old field is disposed only if it has no
 * Container. Dispose disposes every uncontained field, empties the dictionary and then drops it,
 * so Clear, the indexer and enumeration throw ObjectDisposedException afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    ///<summary>
    /// General purpose objects that are used to store configuration needed by Authoring Extenders. 
    /// <para>Extenders store a collection of these to use to store configuration for themselves at runtime.</para>
    ///</summary>
    public sealed class ExtenderConfiguration : IDisposable, IEnumerable
    {
        Dictionary<string, K2Field> _configs;

        Extender _parent;

        /// <summary>
        /// This constructor leaves _configs null, so an instance built this way behaves like a
        /// disposed one for the members that check it.
        /// </summary>
        internal ExtenderConfiguration()
        {
        }

        internal void Clear()
        {
            if (_configs == null)
                throw new ObjectDisposedException(typeof(ExtenderConfiguration).Name);

            _configs.Clear();
        }

        internal ExtenderConfiguration(Extender parent)
        {
            _configs = new Dictionary<string, K2Field>();
            _parent = parent;
        }

        ///<summary>
        /// The number of configuration values being stored.
        ///</summary>
        public int Count
        {
            get { return _configs.Count; }
        }

        ///<summary>
        /// Indexed property to return a specific configuration value.
        ///</summary>
        ///<param name="configName">The name of the configuration value to return.</param>
        public K2Field this[string configName]
        {
            get
            {
                if (_configs == null)
                    throw new ObjectDisposedException(typeof(ExtenderConfiguration).Name);

                if (_configs.ContainsKey(configName))
                    return _configs[configName];
                else
                    return null;
            }
            set
            {
                if (_configs == null)
                    throw new ObjectDisposedException(typeof(ExtenderConfiguration).Name);

                // Example: setting an existing name to null disposes the old uncontained field and
                // keeps the key mapped to null. Setting an unknown name to null adds nothing.
                if (_configs.ContainsKey(configName))
                {
                    // Reassigning the same instance is skipped, so the stored field is never
                    // disposed while it is still in use.
                    if (!ReferenceEquals(_configs[configName], value))
                    {
                        K2Field oldValue = _configs[configName];
                        // A field with a Container is owned by that container and is left alone.
                        if (oldValue != null && oldValue.Container == null)
                            oldValue.Dispose();
                        oldValue = null;
                        _configs[configName] = value;
                    }
                }
                else if (value != null)
                {
                    _configs.Add(configName, value);
                }
            }
        }

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (_configs == null)
                throw new ObjectDisposedException(typeof(ExtenderConfiguration).Name);

            // Items are KeyValuePair<string, K2Field> entries, in no guaranteed order.
            return _configs.GetEnumerator();
        }

        #endregion

        ~ExtenderConfiguration()
        {
            Dispose(false);
        }

        #region IDisposable Members

        ///<summary>
        /// Disposes all the stored configuration values.
        ///</summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from the finalizer, disposing is false, so only the references are dropped
        /// and the stored fields are not touched.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_configs != null)
                {
                    foreach (KeyValuePair<string, K2Field> kvp in _configs)
                    {
                        if (kvp.Value != null && kvp.Value.Container == null)
                            kvp.Value.Dispose();
                    }

                    // Clear must run before _configs is nulled below, or its disposed check would
                    // throw.
                    Clear();
                }
            }

            _configs = null;
            _parent = null;
        }
        #endregion
    }
}
