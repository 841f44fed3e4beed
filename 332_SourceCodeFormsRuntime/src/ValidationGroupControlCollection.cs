#region Using Directives

using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Xml;

using SourceCode.Serialization;

#endregion

namespace SourceCode.Forms.Runtime {

    /// <summary>
    /// Represents a keyed collection of <see cref="ValidationGroupControl"/> instances.
    /// </summary>
    sealed class ValidationGroupControlCollection : KeyedCollection<Guid, ValidationGroupControl> {

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationGroupControlCollection"/> class.
        /// </summary>
        internal ValidationGroupControlCollection() {}

        #region KeyedCollection<Guid,ValidationGroupControl> Members

        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>
        /// The key for the specified element.
        /// </returns>
        protected override Guid GetKeyForItem(ValidationGroupControl item)
            => item.Guid;

        #endregion

        #region Methods

        /// <summary>
        /// Writes the contents of this instance to the specified <see cref="ArchiveX"/>.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX"/> to save the contents of this
        /// instance to.</param>
        internal void Save(ArchiveX ax) {
            if (ax == null) {
                throw new ArgumentNullException(nameof(ax));
            }

            // The count is written before the items so a reader knows how many entries to load.
            ax.AddInt32(Count);
            foreach (var item in Items) {
                item.Save(ax);
            }
        }

        /// <summary>
        /// Reads in and converts the corresponding object graph from the specified
        /// <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> to deserialize from.</param>
        /// <param name="parent">The parent <see cref="ValidationGroup"/>.</param>
        internal void ReadXml(XmlReader reader, ValidationGroup parent) {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader), SR.GetString("ErrorArgumentNull", nameof(reader)));

            // Clears existing items first, so reading replaces the contents instead of merging
            // with them.
            Clear();

            bool isEmptyElement = reader.IsEmptyElement;
            // Consumes the collection element. A self-closing element holds no items and has no
            // end tag to read.
            reader.ReadStartElement();
            if (isEmptyElement) {
                return;
            }

            // Stops at the first end tag. Each item read must leave the reader past its own
            // element.
            while (reader.NodeType != XmlNodeType.EndElement) {
                if (reader.Name.Equals(ValidationGroupControl.ITEM_NODE_NAME)) {
                    var item = new ValidationGroupControl(parent);
                    item.ReadXml(reader);
                    // The key is the ID attribute; a repeated ID throws, and an item with no ID
                    // uses Guid.Empty, so two such items also collide.
                    Add(item);
                }
                else {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Converts the current state of this instance to the equivalent Xml
        /// representation and writes in the specified <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to serialize this instance to.</param>
        internal void WriteXml(XmlWriter writer) {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer), SR.GetString("ErrorArgumentNull", nameof(writer)));

            // Writes only the item elements. The caller writes the enclosing collection element.
            foreach (var item in this) {
                writer.WriteStartElement(ValidationGroupControl.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
