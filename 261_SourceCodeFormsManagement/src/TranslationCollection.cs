namespace SourceCode.Forms.Management
{
    using System;
    using System.Text;
    using System.Collections.ObjectModel;
    using System.Xml;
    using System.IO;

    using SourceCode.Serialization;

    /// <summary>
    /// Represents a collection of language translations of views and forms.
    /// <para>Informs the business process designer about which status text or description to show when a view or form is used within a process execution.</para>
    /// <para>A key-value relationship is used to store which key (GUID in the system) is represented by which value in a certain language.</para>
    /// </summary>
    public sealed class TranslationCollection : Collection<Translation>
    {
        #region Fields

        /// <summary>
        /// Represents the name of the translations collection xml element.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "Translations";
        /// <summary>
        /// Represents the name of the translation xml element.
        /// </summary>
        internal const string ITEM_NODE_NAME = "Translation";

        #endregion Fields

        #region Load and Save Binary methods

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationCollection"/> class from an <see cref="ArchiveX" /> instance.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX"/> object.</param>
        internal static TranslationCollection Create(ArchiveX ax)
        {
            // This builds a new collection filled from the archive's current position.
            ThrowHelper.CheckNull(nameof(ax), ax);

            TranslationCollection instance = new TranslationCollection();
            instance.Load(ax);
            return instance;
        }
        /// <summary>
        /// Loads all the translations from an <see cref="ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> object.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="ax" /> is a null reference (Nothing in Visual Basic).</exception>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // Load replaces the contents. The layout is a 32-bit count followed by that many
            // translations.
            Items.Clear();
            int translationCount = ax.GetInt32();

            for (int i = 0; i < translationCount; i++)
            {
                Translation translation = new Translation();
                translation.Load(ax);
                Items.Add(translation);
            }
        }
        /// <summary>
        /// Saves all the translations to an <see cref="ArchiveX" />.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> object.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="ax" /> is a null reference (Nothing in Visual Basic).</exception>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // The count is written first so that Load knows how many translations follow.
            ax.AddInt32(Count);

            foreach (Translation translation in Items)
                translation.Save(ax);
        }
        #endregion Load and Save Binary methods

        #region Load and Save Xml methods

        #region ToXml
        /// <summary>
        /// Returns the specified field value collection as a xml string value.
        /// </summary>
        /// <param name="writeCollectionNode">if set to <c>true</c> the start and end collection node will be written.</param>
        /// <returns>The <see cref="TranslationCollection" /> xml representation.</returns>
        public String ToXml(bool writeCollectionNode = true)
        {
            // With writeCollectionNode false, only sibling Translation elements are written,
            // without a Translations wrapper.
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(xml))
            {
                if (writeCollectionNode)
                    writer.WriteStartElement(COLLECTION_NODE_NAME);
                WriteXml(writer);
                if (writeCollectionNode)
                    writer.WriteEndElement();
            }
            return xml.ToString();
        }
        /// <summary>
        /// Gets a <see cref="TranslationCollection" /> object from a xml string.
        /// </summary>
        /// <param name="definition">The definition.</param>
        internal static TranslationCollection FromXml(String definition)
        {
            // Null or empty input yields null, not an empty collection. Input without any
            // Translation element yields an empty collection.
            if (String.IsNullOrEmpty(definition))
                return null;

            TranslationCollection c = new TranslationCollection();

            using (StringReader sr = new StringReader(definition))
            {
                using (XmlReader reader = XmlHelper.CreateXmlReader(sr))
                {
                    // ReadToFollowing finds the first Translation element at any depth, so wrapped
                    // and unwrapped input are both accepted. Each Translation.ReadXml leaves the
                    // reader after its element, and other nodes are skipped. The loop stops at the
                    // first end tag or at end of input.
                    if (reader.ReadToFollowing(ITEM_NODE_NAME))
                        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                        {
                            if (reader.Name.Equals(ITEM_NODE_NAME))
                            {
                                Translation translation = new Translation();
                                translation.ReadXml(reader);
                                c.Add(translation);
                            }
                            else
                                reader.Skip();
                        }
                }
            }

            return c;
        }
        #endregion ToXml

        #region ReadXml/WriteXml
        /// <summary>
        /// Loads the current translations his information from an <see cref="XmlReader" /> instance.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader" /> object.</param>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader), SR.GetString("ErrorArgumentNull", "reader"));

            // The reader must be on the collection element. Existing items are cleared before
            // reading.
            this.Clear();

            // This must be captured before ReadStartElement. An empty <Translations/> has no end
            // tag to consume.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (empty) return;

            // Whitespace, comments and elements other than Translation are skipped until the
            // collection's end tag is reached.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(ITEM_NODE_NAME))
                {
                    Translation translation = new Translation();
                    translation.ReadXml(reader);
                    this.Add(translation);
                }
                else reader.Skip();
            }

            reader.ReadEndElement();
        }
        /// <summary>
        /// Saves the current translations his information to an <see cref="XmlWriter" /> instance.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter" /> object.</param>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer), SR.GetString("ErrorArgumentNull", "writer"));

            foreach (Translation translation in this)
            {
                // Each translation gets its own element. Translation.WriteXml writes only the
                // attributes and text inside it.
                writer.WriteStartElement(ITEM_NODE_NAME);
                translation.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion ReadXml/WriteXml
        #endregion Load and Save Xml methods
    }
}
