/*
 * Wraps the property dictionary of a menu command so that every change made through it (indexer
 * set, Add, Remove or Clear) raises the command's CommandChanged event. Reads, enumeration and
 * copying pass straight through to the base dictionary without raising anything. The constructor
 * captures base.Properties once and hands it, with the command, to a private wrapper. The
 * overridden Properties getter returns that wrapper, so callers and the base class share one store
 * of entries.
 */
using System;
using System.ComponentModel.Design;
using System.Collections;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// The default behaviour of <see cref="MenuCommand.Properties"/> is that only the setter raises the
    /// <see cref="MenuCommand.CommandChanged"/> event. This class does the job for this dictionary as well - to notify
    /// command binders about changes in the properties.
    /// </summary>
    internal class PropertiesAwareMenuCommand : MenuCommand
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every read of Properties returns the
        /// same wrapper instance.
        /// </summary>
        private PropertiesDictionary _properties;

        public override IDictionary Properties
        {
            get
            {
                return this._properties;
            }
        }

        public PropertiesAwareMenuCommand(EventHandler handler, CommandID command)
            : base(handler, command)
        {
            // base.Properties is read here, after the base constructor has run, and becomes the
            // wrapper's only storage.
            this._properties = new PropertiesDictionary(this, base.Properties);
        }

        /// <summary>
        /// Fires CommandChanged with empty event args; the nested dictionary calls this after each
        /// successful mutation.
        /// </summary>
        private void RaiseCommandChanged()
        {
            base.OnCommandChanged(EventArgs.Empty);
        }

        private class PropertiesDictionary : IDictionary
        {
            public bool IsFixedSize
            {
                get
                {
                    return this._backend.IsFixedSize;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return this._backend.IsReadOnly;
                }
            }

            public ICollection Keys
            {
                get
                {
                    return this._backend.Keys;
                }
            }

            public ICollection Values
            {
                get
                {
                    return this._backend.Values;
                }
            }

            public object this[object key]
            {
                get
                {
                    return this._backend[key];
                }
                set
                {
                    // The backend is written first, so CommandChanged handlers already see the new
                    // value; if the write throws, no event is raised. The event fires even when
                    // the stored value is unchanged.
                    this._backend[key] = value;
                    this._container.RaiseCommandChanged();
                }
            }

            public int Count
            {
                get
                {
                    return this._backend.Count;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return this._backend.IsSynchronized;
                }
            }

            public object SyncRoot
            {
                get
                {
                    return this._backend.SyncRoot;
                }
            }

            private IDictionary _backend;
            private PropertiesAwareMenuCommand _container;

            /// <summary>
            /// backend is the command's own dictionary; the wrapper keeps no entries of its own, so
            /// both views always agree.
            /// </summary>
            public PropertiesDictionary(PropertiesAwareMenuCommand container, IDictionary backend)
            {
                this._backend = backend;
                this._container = container;
            }

            public void Add(object key, object value)
            {
                // If the backend rejects the Add, the exception leaves before the event is raised.
                this._backend.Add(key, value);
                this._container.RaiseCommandChanged();
            }

            public void Clear()
            {
                this._backend.Clear();
                // Raises the event even when the dictionary was already empty.
                this._container.RaiseCommandChanged();
            }

            public bool Contains(object key)
            {
                // Contains, CopyTo, the counts and the enumerators only forward to the backend and
                // raise no event.
                return this._backend.Contains(key);
            }

            public void Remove(object key)
            {
                this._backend.Remove(key);
                // The event is raised even when the key was absent, since Remove reports nothing
                // back.
                this._container.RaiseCommandChanged();
            }

            public void CopyTo(Array array, int index)
            {
                this._backend.CopyTo(array, index);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return (this._backend as IEnumerable).GetEnumerator();
            }

            public IDictionaryEnumerator GetEnumerator()
            {
                return this._backend.GetEnumerator();
            }
        }
    }
}
