/*
 * Keeps an ordered set of Style objects keyed by name, reads and writes it through the binary
 * archive and XML, and builds a merged set from a default and a custom collection. KeyedCollection
 * indexes only non-null keys, so styles with a null name, the default style among them, are stored
 * but have to be found by scanning the items, which FindStyle and DefaultStyle do. Adding a second
 * style with an existing non-null name throws ArgumentException.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    internal sealed class StyleCollection : KeyedCollection<string, Style>
    {
        #region Constructors

        internal StyleCollection()
            : base()
        {
        }

        #endregion
        #region Base Overloaded Methods

        protected override string GetKeyForItem(Style item)
        {
            return item.Name;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Replaces the contents with a count written by Save followed by that many Style records;
        /// a zero count leaves the collection empty.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            Clear();

            int moc = ax.GetInt32();
            for (int i = 0; i < moc; i++)
            {
                Style newStyle = new Style();
                newStyle.Load(ax);

                Add(newStyle);
            }
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            // The count goes first so Load knows how many records follow.
            ax.AddInt32(this.Count);

            foreach (Style style in this)
            {
                style.Save(ax);
            }
        }

        public string ToXml()
        {
            return ToXml(true);
        }

        /// <summary>
        /// With writeCollectionNode false the output is just the Style elements side by side, with
        /// no Styles element around them.
        /// </summary>
        public string ToXml(bool writeCollectionNode)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                if (writeCollectionNode)
                    writer.WriteStartElement(Style.COLLECTION_NODE_NAME);

                WriteXml(writer);

                if (writeCollectionNode)
                    writer.WriteEndElement();
            }

            // Removes the space the writer puts before the slash of self-closing tags, so <Style
            // /> becomes <Style/>.
            return sb.ToString().Replace(" />", "/>");
        }

        /// <summary>
        /// Returns null for null or empty text, and an empty collection when no Style element
        /// exists. Reading starts at the first Style element and goes on over its siblings,
        /// skipping other elements, until an end tag, normally the enclosing element's, or the end
        /// of input.
        /// </summary>
        public static StyleCollection FromXml(String definition)
        {
            if (String.IsNullOrEmpty(definition))
                return null;

            StyleCollection styleCollection = new StyleCollection();

            using (System.IO.StringReader stringReader = new System.IO.StringReader(definition))
            using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
            {
                if (xmlReader.ReadToFollowing(Style.ITEM_NODE_NAME))
                {
                    while (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.NodeType != XmlNodeType.None)
                    {
                        if (xmlReader.Name.Equals(Style.ITEM_NODE_NAME))
                        {
                            Style style = new Style();
                            style.ReadXml(xmlReader);
                            styleCollection.Add(style);
                        }
                        else
                        {
                            xmlReader.Skip();
                        }
                    }
                }
            }

            return styleCollection;
        }

        /// <summary>
        /// Expects the reader on the collection's start tag and leaves it past the end tag;
        /// clearing first means the result holds only what this element contains.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

            this.Clear();

            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Style.ITEM_NODE_NAME))
                {
                    Style style = new Style();
                    style.ReadXml(reader);
                    this.Add(style);
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the item elements; the caller opens and closes any Styles element around
        /// them, as ToXml does.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            foreach (Style styleDefinition in this)
            {
                writer.WriteStartElement(Style.ITEM_NODE_NAME);
                styleDefinition.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The result holds one merged style per default style, in default order, each combined
        /// with the custom style of the same name, followed by each custom style whose name did not
        /// appear, merged alone. For example, defaults A and B with customs B and C give A, B
        /// (custom B over default B), then C.
        /// </summary>
        internal void MergeStyles(StyleCollection defaultCollection, StyleCollection customCollection)
        {
            this.Clear();
            if (defaultCollection != null)
            {
                foreach (Style defaultStyle in defaultCollection)
                {
                    Style mergedStyle = new Style();
                    if (customCollection != null)
                    {
                        mergedStyle.MergeStyles(defaultStyle, FindStyle(customCollection, defaultStyle.Name));
                    }
                    else
                    {
                        mergedStyle.MergeStyles(defaultStyle, null);
                    }

                    this.Add(mergedStyle);
                }
            }

            if (customCollection != null)
            {
                foreach (Style style in customCollection)
                {
                    // Checked against the merged result built so far, whose names come from the
                    // matched custom styles or from the defaults.
                    if (FindStyle(this, style.Name) == null)
                    {
                        Style mergedStyle = new Style();
                        mergedStyle.MergeStyles(style, null);
                        this.Add(mergedStyle);
                    }
                }
            }
        }

        /// <summary>
        /// Linear, ordinal, case-sensitive match that treats two null names as equal and returns
        /// the first hit; null names cannot be looked up by key.
        /// </summary>
        private static Style FindStyle(StyleCollection collection, string name)
        {
            foreach (Style style in collection)
            {
                if (string.Equals(style.Name, name))
                {
                    return style;
                }
            }
            return null;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Returns the first style whose name is null or empty. When there is none, the getter adds
        /// a new unnamed Style and returns it, so reading this property can grow the collection by
        /// one.
        /// </summary>
        public Style DefaultStyle
        {
            get
            {
                // Get the style which has the default name.
                foreach (Style style in this)
                {
                    if (String.IsNullOrEmpty(style.Name))
                    {
                        return style;
                    }
                }
                // Only if there is no default style should we create one.
                Style newStyle = new Style();
                this.Add(newStyle);
                return newStyle;
             }
        }

        #endregion
    }
}
