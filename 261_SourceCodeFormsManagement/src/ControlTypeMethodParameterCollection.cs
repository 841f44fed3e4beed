/*
 * Holds a method's parameters in a KeyedCollection keyed by Name, reachable by position or by
 * name. Load and Save write a count followed by each parameter's fields. The constructor is
 * internal, so only code in this assembly can create the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ControlTypeMethodParameterCollection : IEnumerable<ControlTypeMethodParameter>
    {
        #region Classes

        /// <summary>
        /// Name is the only key. Adding a second parameter with an equal name throws
        /// ArgumentException.
        /// </summary>
        private class InnerCollection : KeyedCollection<string, ControlTypeMethodParameter>
        {
            protected override string GetKeyForItem(ControlTypeMethodParameter item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Name;
            }
        }

        #endregion Classes

        #region Constructors

        internal ControlTypeMethodParameterCollection()
        {
            this.Items = new InnerCollection();
        }

        #endregion Constructors

        #region Properties

        private InnerCollection Items { get; set; }

        #endregion Properties

        #region Methods

        public void Add(ControlTypeMethodParameter item)
        {
            ThrowHelper.CheckNull("item", item);

            this.Items.Add(item);
        }

        public bool Contains(string name)
        {
            return this.Items.Contains(name);
        }

        public void Clear()
        {
            this.Items.Clear();
        }

        /// <summary>
        /// KeyedCollection.Remove returns false for a missing name, and that result is discarded,
        /// so removing an absent name does nothing.
        /// </summary>
        public void Remove(string name)
        {
            this.Items.Remove(name);
        }

        /// <summary>
        /// Clears first so Load replaces the contents, then reads as many parameters as the stored
        /// count says.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();

            Int32 count = ax.GetInt32();

            for (Int32 i = 0; i < count; i++)
            {
                var parm = new ControlTypeMethodParameter();
                parm.Load(ax);

                this.Items.Add(parm);
            }
        }

        /// <summary>
        /// The count comes first so Load knows how many parameters follow.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(this.Count);

            foreach (ControlTypeMethodParameter parm in this)
            {
                parm.Save(ax);
            }
        }

        #endregion Methods

        #region IEnumerable<ControlTypeMethodParameter> Members

        public int Count
        {
            get { return this.Items.Count; }
        }

        public ControlTypeMethodParameter this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no parameter has the name.
        /// </summary>
        public ControlTypeMethodParameter this[string name]
        {
            get { return this.Items[name]; }
        }

        public IEnumerator<ControlTypeMethodParameter> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion IEnumerable<ControlTypeMethodParameter> Members

    }

}
