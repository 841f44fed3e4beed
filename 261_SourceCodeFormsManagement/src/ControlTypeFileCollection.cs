/*
 * Keeps ControlTypeFile items reachable by position, by Guid and by Hash through a dual-keyed
 * inner collection created on first use. Load and Save write a count followed by each file's own
 * fields. WriteXml emits a Files element with one File child per non-null item. Every member
 * reaches the items through the Items property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public class ControlTypeFileCollection : IEnumerable<ControlTypeFile>
    {
        #region Classes

        /// <summary>
        /// Guid is the primary key and Hash the secondary key, so lookups by string search hashes,
        /// not file names. A null item throws from CheckNull when a key is taken from it.
        /// </summary>
        private class InnerCollection : DualKeyedCollection<Guid, String, ControlTypeFile>
        {
            protected override Guid GetPrimaryKeyForItem(ControlTypeFile item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Guid;
            }

            protected override String GetSecondaryKeyForItem(ControlTypeFile item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Hash;
            }
        }

        #endregion Classes

        #region Properties

        /// <summary>
        /// Created lazily by Items. Callers go through that property, so the field is never read
        /// while null.
        /// </summary>
        private InnerCollection _items = null;

        private InnerCollection Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new InnerCollection();
                }

                return _items;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clearing first makes Load replace the contents instead of appending to them.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();

            Int32 count = ax.GetInt32();

            for (Int32 i = 0; i < count; i++)
            {
                var file = new ControlTypeFile();
                file.Load(ax);

                this.Items.Add(file);
            }
        }

        /// <summary>
        /// The count comes first so Load knows how many file records follow.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(this.Count);

            foreach (ControlTypeFile file in this)
            {
                file.Save(ax);
            }
        }

        /// <summary>
        /// The Files element is written even when there are no items, so the XML holds an empty
        /// Files element in that case.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            writer.WriteStartElement("Files");

            if (this.Count > 0)
            {
                foreach (ControlTypeFile file in this)
                {
                    // Null entries are skipped, leaving no empty File element.
                    if (file != null)
                    {
                        writer.WriteStartElement("File");

                        file.WriteXml(writer);

                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();
        }

        public void Add(ControlTypeFile item)
        {
            ThrowHelper.CheckNull("item", item);

            this.Items.Add(item);
        }

        public void AddRange(IEnumerable<ControlTypeFile> items)
        {
            ThrowHelper.CheckNull("items", items);

            this.Items.AddRange(items);
        }

        public bool Contains(Guid guid)
        {
            return this.Items.Contains(guid);
        }

        /// <summary>
        /// Looks up by hash, not by file name.
        /// </summary>
        public bool Contains(String hash)
        {
            return this.Items.Contains(hash);
        }

        public void Clear()
        {
            this.Items.Clear();
        }

        #endregion Methods

        #region IEnumerable<ControlTypeFile> Members

        public int Count
        {
            get { return this.Items.Count; }
        }

        public ControlTypeFile this[int index]
        {
            get { return this.Items[index]; }
        }

        public ControlTypeFile this[Guid guid]
        {
            get { return this.Items[guid]; }
        }

        /// <summary>
        /// The string key is the hash, as set by GetSecondaryKeyForItem.
        /// </summary>
        public ControlTypeFile this[String hash]
        {
            get { return this.Items[hash]; }
        }

        public IEnumerator<ControlTypeFile> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion IEnumerable<ControlTypeFile> Members

    }
}
