namespace SourceCode.Forms.Management
{
    using System;
    using System.Text;
    using System.Xml;

    using SourceCode.Serialization;

    /// <summary>
    /// Represents the translation object of a view or form.
    /// <para>Informs the business process designer about which status text or description to show when a view or form is used within a process execution.</para>
    /// <para>A key-value relationship is used to store which key (GUID in the system) is represented by which value in a certain language.</para>
    /// </summary>
    public sealed class Translation
    {
        #region Fields

        /// <summary>
        /// These fields are set only by Load and ReadXml, and the public properties are read-only.
        /// </summary>
        private string _key;
        private string _value;
        private string _direction;
        private string _templateValue;
        private string _templateDescription;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the key or unique GUID of this translation.
        /// <para>The key refers to a status or description within the business process.</para>
        /// </summary>        
        /// <value>The language key reference.</value>
        public String Key
        {
            get
            {
                return _key;
            }
        }

        /// <summary>
        /// Gets the translation value, for the specified key in a certain language.
        /// </summary>        
        /// <value>The human-readable translation.</value>
        public String Value
        {
            get
            {
                return _value;
            }
        }
        /// <summary>
        /// Gets the direction of the language.
        /// </summary>        
        /// <value>The language direction</value>
        public String Direction
        {
            get
            {
                return _direction;
            }
        }
        /// <summary>
        /// Gets the translation value for the template.
        /// </summary>
        /// <value>The human-readable template text.</value>
        public String TemplateValue
        {
            get
            {
                return _templateValue;
            }
        }
        /// <summary>
        /// Gets the translation description value for the template.
        /// </summary>
        /// <value>The human-readable template description.</value>
        public String TemplateDescription
        {
            get
            {
                return _templateDescription;
            }
        }

        #endregion Properties

        #region Load and Save Binary methods

        /// <summary>
        /// Loads the current translation his information from an <see cref="ArchiveX" /> instance.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> object.</param>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            // The order must match Save: key, value, direction, template value, template
            // description.
            _key = ax.GetString();
            _value = ax.GetString();
            _direction = ax.GetString();
            _templateValue = ax.GetString();
            _templateDescription = ax.GetString();
        }
        /// <summary>
        /// Saves the current translation his information to an <see cref="ArchiveX" /> instance.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX" /> object.</param>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull(nameof(ax), ax);

            ax.AddString(_key);
            ax.AddString(_value);
            ax.AddString(_direction);
            ax.AddString(_templateValue);
            ax.AddString(_templateDescription);
        }
        #endregion Load and Save Binary methods

        #region Load and Save Xml methods
        /// <summary>
        /// Loads the current translation his information from an <see cref="XmlReader" /> instance.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader" /> object.</param>
        internal void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull(nameof(reader), reader);

            // Attributes are read while the reader is on the start tag. Value is not an attribute;
            // it comes from the element text further down.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case "Key":
                            _key = reader.Value;
                            break;
                        case "Direction":
                            _direction = reader.Value;
                            break;
                        case "TemplateValue":
                            _templateValue = reader.Value;
                            break;
                        case "TemplateDescription":
                            _templateDescription = reader.Value;
                            break;
                        default:
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                // This moves back from the last attribute to the element node, which
                // ReadStartElement requires.
                reader.MoveToElement();
            }

            // IsEmptyElement must be captured before ReadStartElement moves past the start tag.
            // For <Translation Key="k"/> there is no text or end tag, so Value keeps its previous
            // value.
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (empty) return;

            // The text content becomes Value. The end tag is then consumed so the reader sits
            // after this element, as the collection readers expect.
            _value = reader.ReadContentAsString();
            reader.ReadEndElement();
        }
        /// <summary>
        /// Saves the current translation his information to an <see cref="XmlWriter" /> instance.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter" /> object.</param>
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull(nameof(writer), writer);

            // Null or empty fields are not written at all. On reading back, their fields stay
            // null, so an empty string round-trips as null.
            if (!String.IsNullOrEmpty(this.Key))
                writer.WriteAttributeString("Key", this.Key);
            if (!String.IsNullOrEmpty(this.Direction))
                writer.WriteAttributeString("Direction", this.Direction);
            if (!String.IsNullOrEmpty(this.TemplateValue))
                writer.WriteAttributeString("TemplateValue", this.TemplateValue);
            if (!String.IsNullOrEmpty(this.TemplateDescription))
                writer.WriteAttributeString("TemplateDescription", this.TemplateDescription);
            // The caller writes the enclosing element. Attributes must be written before the text,
            // which is why Value comes last.
            if (!String.IsNullOrEmpty(this.Value))
                writer.WriteString(this.Value);
        }
        #endregion Load and Save Xml methods
    }
}
