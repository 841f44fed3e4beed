/*
 * Holds a control type's methods, reachable by position, by Guid and by Name through a dual-keyed
 * inner collection. Guid lookup and removal are internal; public callers use names. Load and Save
 * write a count followed by each method, whose own data includes its parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ControlTypeMethodCollection : IEnumerable<ControlTypeMethod>
    {
        #region Classes

        /// <summary>
        /// Guid is the primary key and Name the secondary key.
        /// </summary>
        private class InnerCollection : DualKeyedCollection<Guid, String, ControlTypeMethod>
        {
            protected override Guid GetPrimaryKeyForItem(ControlTypeMethod item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Guid;
            }

            protected override String GetSecondaryKeyForItem(ControlTypeMethod item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Name;
            }
        }

        #endregion Classes

        #region Constructors

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create the collection.
        /// </summary>
        internal ControlTypeMethodCollection()
        {
            this.Items = new InnerCollection();
        }

        #endregion Constructors

        #region Properties

        private InnerCollection Items { get; set; }

        #endregion Properties

        #region Methods

        public void Add(ControlTypeMethod item)
        {
            ThrowHelper.CheckNull("item", item);

            this.Items.Add(item);
        }

        internal bool Contains(Guid guid)
        {
            return this.Items.Contains(guid);
        }

        public bool Contains(String name)
        {
            return this.Items.Contains(name);
        }

        public void Clear()
        {
            this.Items.Clear();
        }

        /// <summary>
        /// Whatever the inner Remove reports is discarded, so callers cannot tell whether anything
        /// was removed. The same holds for the Remove by name below.
        /// </summary>
        internal void Remove(Guid guid)
        {
            this.Items.Remove(guid);
        }

        public void Remove(String name)
        {
            this.Items.Remove(name);
        }

        /// <summary>
        /// Clears first so Load replaces the contents. Each method reads its own fields and then
        /// its parameters.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();

            Int32 count = ax.GetInt32();

            for (Int32 i = 0; i < count; i++)
            {
                var parm = new ControlTypeMethod();
                parm.Load(ax);

                this.Items.Add(parm);
            }
        }

        /// <summary>
        /// The count comes first so Load knows how many methods follow.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(this.Count);

            foreach (ControlTypeMethod parm in this)
            {
                parm.Save(ax);
            }
        }

        #endregion Methods

        #region IEnumerable<ControlTypeMethod> Members

        public int Count
        {
            get { return this.Items.Count; }
        }
        public ControlTypeMethod this[int index]
        {
            get { return this.Items[index]; }
        }

        public ControlTypeMethod this[Guid guid]
        {
            get { return this.Items[guid]; }
        }

        /// <summary>
        /// The string key is the method name.
        /// </summary>
        public ControlTypeMethod this[String name]
        {
            get { return this.Items[name]; }
        }

        public IEnumerator<ControlTypeMethod> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion IEnumerable<ControlTypeMethod> Members
    }
}
