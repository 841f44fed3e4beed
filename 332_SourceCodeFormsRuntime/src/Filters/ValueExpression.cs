using System;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a constant comparison value expression.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{Value} ({ExpressionType})")]
    public class ValueExpression : Expression {
        /// <summary>
        /// Either m_value or m_items carries the content, as chosen by m_hasItems. m_hasSourceValue
        /// selects whether the XML wraps the content in a SourceValue element.
        /// </summary>
        private object m_value;
        private ExpressionCollection m_items;
        private bool m_hasItems;
        private bool m_hasSourceValue;
        private string m_nodeName = "Item";

        /// <summary>
        /// The template a designer built this value from; Guid.Empty when it was typed in.
        /// </summary>
        internal Guid SourceTemplateId { get; set; }

        internal ValueExpression() {
            // needed for serialization
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A Boolean value.</param>
        public ValueExpression(bool value) : base(ExpressionType.Boolean) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A <see cref="DateTime"/> value.</param>
        public ValueExpression(DateTime value) : base(ExpressionType.DateTime) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A numeric value.</param>
        public ValueExpression(decimal value) : base(ExpressionType.Number) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A numeric value.</param>
        public ValueExpression(double value) : base(ExpressionType.Number) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A numeric value.</param>
        public ValueExpression(float value) : base(ExpressionType.Number) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A GUID value.</param>
        public ValueExpression(Guid value) : base(ExpressionType.Guid) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A numeric value.</param>
        public ValueExpression(int value) : base(ExpressionType.Number) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A numeric value.</param>
        public ValueExpression(long value) : base(ExpressionType.Number) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A numeric value.</param>
        public ValueExpression(short value) : base(ExpressionType.Number) {
            m_value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="text">A text value.</param>
        public ValueExpression(string text) : base(ExpressionType.Text) {
            m_value = text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueExpression"/> class.
        /// </summary>
        /// <param name="value">A text value.</param>
        public ValueExpression(Enum value) : base(ExpressionType.Text) {
            m_value = value.ToString();
        }

        internal ValueExpression(object value, ExpressionType type) : base(type) {
            m_value = value;
        }

        /// <summary>
        /// The leading version number written by Save is not read here. The remaining fields follow
        /// Save's order, with an optional collection or a presence flag followed by an object.
        /// </summary>
        internal override void Load(SourceCode.Serialization.ArchiveX ax) {
            ThrowHelper.CheckNull("ax", ax);

            this.ExpressionType = (ExpressionType)ax.GetInt32();
            m_hasSourceValue = ax.GetBool();
            m_hasItems = ax.GetBool();
            if (m_hasItems) {
                m_items = new ExpressionCollection();
                m_items.Load(ax);
            }
            else {
                if (ax.GetBool())
                    m_value = ax.GetObject();
                else
                    m_value = null;
            }
        }

        internal override void Save(SourceCode.Serialization.ArchiveX ax) {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(1); // Version
            ax.AddInt32((int)this.ExpressionType);

            ax.AddBool(m_hasSourceValue);
            ax.AddBool(m_hasItems);

            if (m_hasItems)
                m_items.Save(ax);
            else {
                // A presence flag comes first because a null value is not written as an object.
                if (m_value != null) {
                    ax.AddBool(true);
                    ax.AddObject(m_value);
                }
                else
                    ax.AddBool(false);
            }
        }

        internal override void ReadXml(XmlReader reader) {
            ThrowHelper.CheckNull("reader", reader);

            // The element name is recorded so that the read loop can find its own end tag.
            m_nodeName = reader.Name;

            m_hasItems = false;
            m_hasSourceValue = false;
            m_value = null;
            if (m_items != null)
                m_items.Clear();

            if (reader.HasAttributes) {
                reader.MoveToFirstAttribute();
                do {
                    string attributeName = reader.Name;

                    switch (attributeName) {
                        case "DataType":
                            // Enum.Parse throws on an unknown name, in the same way as the
                            // property reader.
                            this.ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.GetAttribute("DataType"), true);
                            break;
                        case "SourceValue":
                            // A SourceValue attribute only seeds the value. Text or a SourceValue
                            // child found below replaces it.
                            m_value = reader.Value;
                            break;
                        case "SourceTemplateId":
                            SourceTemplateId = new Guid(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            var nodeName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (isEmpty)
                return;

            StringBuilder text = new StringBuilder();
            while (!isEmpty && (reader.NodeType != System.Xml.XmlNodeType.EndElement || reader.Name != nodeName)) {
                var name = reader.Name;

                if (name == "SourceValue") {
                    m_hasSourceValue = true;
                    // A SourceValue element that is present but empty yields an empty string
                    // rather than null.
                    m_value = string.Empty;

                    isEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement();
                    if (!isEmpty) {
                        while (reader.NodeType != System.Xml.XmlNodeType.EndElement) {
                            name = reader.Name;
                            // Child Source or Item elements become nested expressions, and once
                            // any are found the plain text is discarded.
                            if (name == "Source" || name == "Item") {
                                var expression = Expression.FromXml(reader);
                                if (expression != null) {
                                    Items.Add(expression);
                                    m_hasItems = true;
                                }
                            } else {
                                // Backwards compatibility if no Source or Item elements is found within the SourceValue element
                                if (!m_hasItems && (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == System.Xml.XmlNodeType.SignificantWhitespace)) {
                                    text.Append(reader.ReadString());
                                } else {
                                    // Skip unknown elements...
                                    reader.Skip();
                                }
                            }
                        }
                        // StringBuilder is set to null so that the fallback after the loop does
                        // not overwrite the value with the older text format.
                        m_value = m_hasItems ? null : text.ToString();
                        text = null;
                        reader.ReadEndElement();
                    }
                } else {
                    // Backwards compatibility if no SourceValue element is found
                    if (!m_hasSourceValue && (reader.NodeType == System.Xml.XmlNodeType.CDATA || reader.NodeType == System.Xml.XmlNodeType.Text || reader.NodeType == XmlNodeType.Whitespace)) {
                        text.Append(reader.ReadString());
                    } else {
                        // Skip unknown elements...
                        reader.Skip();
                    }
                }
            }
            if (!m_hasSourceValue && text != null) {
                // Backwards compatibility if no SourceValue element is found
                m_value = text.ToString();
            }
            reader.ReadEndElement();
        }

        internal override void WriteXml(XmlWriter writer) {
            ThrowHelper.CheckNull("writer", writer);

            writer.WriteAttributeString("SourceType", "Value");
            writer.WriteAttributeString("DataType", this.ExpressionType.ToString());

            if (m_hasSourceValue) {
                writer.WriteStartElement("SourceValue");
                // xml:space="preserve" keeps leading and trailing whitespace of the value intact
                // on the next read.
                writer.WriteAttributeString("xml", "space", null, "preserve");
                if (m_hasItems)
                    m_items.WriteXml(writer);
                else if (m_value != null)
                    writer.WriteValue(m_value.ToString());
                writer.WriteEndElement();
            } else {
                if (m_value != null)
                    writer.WriteValue(m_value.ToString());
            }
        }

        internal override void Translate( Func<string, string> translate ) {
            var stringValue = m_value as string;

            // Values that are not strings pass null to the translate delegate only when
            // m_hasSourceValue is set. The result replaces m_value even if the value was held in
            // items.
            if ( m_hasSourceValue || stringValue != null ) {
                m_value = translate( stringValue );
            }

            // No need to go deeper if there is more than one item, as the result is treated as System.String
            // and is translated as a whole.
            if ( m_hasItems && m_items.Count == 1 && m_items[0] is ValueExpression itemAsValue ) {
                itemAsValue.Translate( translate );
            }
        }

        internal string NodeName
        {
            get { return m_nodeName; }
            set { m_nodeName = value; }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value
        {
            // When items are present the value is their serialized XML and not m_value. As a
            // result, reading it back through the setter produces a plain string.
            get
            {
                if (m_hasItems) {
                    StringBuilder sb = new StringBuilder();
                    using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
                        this.Items.WriteXml(writer);
                    return sb.ToString();
                }
                return m_value;
            }
            set
            {
                // Setting a value always drops any item collection, so the value and the items
                // never coexist.
                m_value = value;
                m_hasItems = false;
                if (m_items != null)
                    m_items.Clear();
            }
        }

        internal ExpressionCollection Items
        {
            get
            {
                // The collection is created lazily. Reading this property therefore allocates it,
                // but it does not set m_hasItems.
                if (m_items == null) {
                    m_items = new ExpressionCollection();
                }
                return m_items;
            }
        }
    }
}
