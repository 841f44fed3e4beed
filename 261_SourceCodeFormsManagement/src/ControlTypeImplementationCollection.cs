/*
 * Keeps ControlTypeImplementation items keyed by Guid in a KeyedCollection created on first use.
 * Load and Save write a count followed by each implementation's own fields. ToXml builds a string
 * with an Implementations root, no XML declaration and entitized line breaks, filled by WriteXml
 * with one Implementation element per non-null item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    [DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public class ControlTypeImplementationCollection : IEnumerable<ControlTypeImplementation>
    {
        #region Classes

        /// <summary>
        /// KeyedCollection throws ArgumentException when an added item's Guid is already present,
        /// so Guids stay unique. A null item throws from CheckNull.
        /// </summary>
        private class InnerCollection : KeyedCollection<Guid, ControlTypeImplementation>
        {
            protected override Guid GetKeyForItem(ControlTypeImplementation item)
            {
                ThrowHelper.CheckNull("item", item);

                return item.Guid;
            }
        }

        #endregion Classes

        #region Properties

        /// <summary>
        /// Created lazily by Items.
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
        /// Clears first so Load replaces the contents. A Guid repeated in the archive throws
        /// partway through, leaving the items already read in place.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();

            Int32 count = ax.GetInt32();

            for (Int32 i = 0; i < count; i++)
            {
                var imp = new ControlTypeImplementation();
                imp.Load(ax);

                this.Items.Add(imp);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(this.Count);

            foreach (ControlTypeImplementation imp in this)
            {
                imp.Save(ax);
            }
        }

        /// <summary>
        /// The result has the shape
        /// &lt;Implementations&gt;&lt;Implementation&gt;&lt;Guid&gt;…&lt;/Guid&gt;…&lt;Files&gt;…&lt;/Files&gt;&lt;/Implementation&gt;&lt;/Implementations&gt;,
        /// with no XML declaration.
        /// </summary>
        internal String ToXml()
        {
            var sb = new StringBuilder();

            // To ensure we don't get the <?xml?> statement in the xml
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;

            // So line feeds are output in the xml with entities instead of actual line breaks
            settings.NewLineHandling = NewLineHandling.Entitize;

            // The using block must end before sb.ToString, since disposing the writer flushes its
            // buffered output into sb.
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb, settings))
            {
                writer.WriteStartElement("Implementations");
                this.WriteXml(writer);
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes only the Implementation elements. The caller supplies the enclosing element, as
        /// ToXml does with Implementations.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            if (this.Count > 0)
            {
                foreach (ControlTypeImplementation implementation in this)
                {
                    if (implementation != null)
                    {
                        writer.WriteStartElement("Implementation");

                        implementation.WriteXml(writer);

                        writer.WriteEndElement();
                    }
                }
            }
        }


        public void Add(ControlTypeImplementation item)
        {
            ThrowHelper.CheckNull("item", item);

            this.Items.Add(item);
        }

        /// <summary>
        /// Items are added one by one through Add. If one throws, those before it stay in the
        /// collection.
        /// </summary>
        public void AddRange(IEnumerable<ControlTypeImplementation> items)
        {
            ThrowHelper.CheckNull("items", items);

            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        public bool Contains(Guid guid)
        {
            return this.Items.Contains(guid);
        }

        public void Clear()
        {
            this.Items.Clear();
        }

        #endregion Methods

        #region IEnumerable<ControlTypeImplementation> Members

        public int Count
        {
            get { return this.Items.Count; }
        }

        public ControlTypeImplementation this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no implementation has the Guid.
        /// </summary>
        public ControlTypeImplementation this[Guid guid]
        {
            get { return this.Items[guid]; }
        }

        public IEnumerator<ControlTypeImplementation> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion IEnumerable<ControlTypeImplementation> Members
    }
}
