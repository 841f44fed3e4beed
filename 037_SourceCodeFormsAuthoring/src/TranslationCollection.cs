/*
 * Holds a parent object's translations and converts them to and from XML. Attributes on each
 * Translation element carry the key, direction and template text, and the element's text content
 * is the value. ToXml wraps the items in a Translations element and returns the text. FromXml
 * parses a string and hands each Translations child of its root to ReadXml. Lookups by key ignore
 * case.
 */
using System;
using System.Xml;

using SourceCode.Forms;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a collection of <see cref="Translation"/> objects.
    /// </summary>
    public sealed class TranslationCollection : BaseCollection<BaseObject, Translation>
    {
        internal const string COLLECTION_NODE_NAME = "Translations";
        internal const string ITEM_NODE_NAME = "Translation";

        internal TranslationCollection(BaseObject parent)
            : base(parent) { }

        /// <summary>
        /// Adds a <see cref="Translation"/> with the provided key and value to the collection.
        /// </summary>
        /// <param name="key">The <see cref="Translation"/> key.</param>
        /// <param name="value">The <see cref="Translation"/> value.</param>
        /// <returns>The added <see cref="Translation"/>.</returns>
        public Translation Add(string key, string value, string direction, string templateValue = null, string templateDescription = null)
        {
            // The constructor rejects a null key or value before anything is added, and the new
            // item starts unmodified.
            var input = new Translation(key, value, direction, templateValue, templateDescription);
            Add(input);
            return input;
        }

        #region IPersistableList Members

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // Reading replaces the contents, so existing translations are removed first.
            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // The new item consumes each Translation element whole, end tag included. Other
                // nodes are skipped.
                if (reader.NodeType == XmlNodeType.Element
                    && reader.Name.Equals(ITEM_NODE_NAME))
                {
                    var translation = new Translation();
                    translation.ReadXml(reader);
                    Add(translation);
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        internal void FromXml(string xml)
        {
            using (System.IO.TextReader stringReader = new System.IO.StringReader(xml))
            using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
            {
                var isEmpty = reader.IsEmptyElement;
                // This enters the root element, whatever its name. The Translations element is
                // expected one level below it.
                reader.ReadStartElement();
                if (isEmpty)
                    return;

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    // ReadXml clears the collection each time, so when the root holds two
                    // Translations elements only the items of the second remain.
                    if (reader.NodeType == XmlNodeType.Element
                        && reader.Name.Equals(COLLECTION_NODE_NAME))
                        ReadXml(reader);
                    else
                        reader.Skip();
                }
                // The loop stops only on an end element, so this closes the root.
                if (reader.NodeType == XmlNodeType.EndElement)
                    reader.ReadEndElement();
            }
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (var input in this)
            {
                // The item writes only attributes and then its value as text, so it needs an open
                // element of its own.
                writer.WriteStartElement(ITEM_NODE_NAME);
                input.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Serializes the <see cref="TranslationCollection"/> instance's XML to a string.
        /// </summary>
        /// <returns>The XML document's string representation.</returns>
        public string ToXml()
        {
            using (var writer = new System.IO.StringWriter())
            {
                using (var xmlWriter = XmlHelper.CreateXmlWriter(writer))
                {
                    xmlWriter.WriteStartElement(COLLECTION_NODE_NAME);
                    WriteXml(xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                // The XML writer has been disposed by this point, so its output is flushed into
                // the string.
                return writer.ToString();
            }
        }
        #endregion

        #region BaseCollection members

        /// <summary>
        /// Gets the index of an item in the current collection.
        /// </summary>
        /// <param name="key">The key of the <see cref="Translation"/> instance.</param>
        /// <returns>The index of the item.</returns>
        protected override int GetItemIndexByName(string key)
        {
            for (var i = 0; i < Count; i++)
            {
                // Keys match by ordinal comparison ignoring case, and the first match wins, so
                // "Title" finds "TITLE". -1 means no match. Each key checked must be non-null,
                // since Equals is called on it.
                if (this[i].Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
