/*
 * Holds a literal operand of a filter, either a single value of a given expression type or, when
 * read from a SourceValue element, a list of nested expressions. _hasItems chooses between the two
 * forms: the Value getter, Save and WriteXml each check it first. _hasSourceValue records that the
 * XML carried a SourceValue element, so WriteXml reproduces that wrapper. Load and Save use the
 * same field order, and ReadXml rebuilds state from attributes, a SourceValue child or plain text
 * content.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management.Filters
{
    [DebuggerDisplay("{Value} ({ExpressionType})")]
    public class ValueExpression :
        Expression
    {
        #region Fields

        private object _value;
        private ExpressionCollection _items;
        /// <summary>
        /// When true, the value is the contents of _items and _value is not used by the Value
        /// getter, Save or WriteXml.
        /// </summary>
        private bool _hasItems;
        private bool _hasSourceValue;
        private string _nodeName = "Item";

        #endregion Fields

        #region Constructors

        internal ValueExpression() {}

        /// <summary>
        /// Each typed constructor fixes the expression type from the CLR type. All integral and
        /// floating types, as well as decimal, map to Number.
        /// </summary>
        public ValueExpression(bool value) : base(ExpressionType.Boolean) { _value = value; }

        public ValueExpression(DateTime value) : base(ExpressionType.DateTime) { _value = value; }

        public ValueExpression(decimal value) : base(ExpressionType.Number) { _value = value; }

        public ValueExpression(double value) : base(ExpressionType.Number) { _value = value; }

        public ValueExpression(float value) : base(ExpressionType.Number) { _value = value; }

        public ValueExpression(Guid value) : base(ExpressionType.Guid) { _value = value; }

        public ValueExpression(int value) : base(ExpressionType.Number) { _value = value; }

        public ValueExpression(long value) : base(ExpressionType.Number) { _value = value; }

        public ValueExpression(short value) : base(ExpressionType.Number) { _value = value; }

        public ValueExpression(string text) : base(ExpressionType.Text) { _value = text; }

        /// <summary>
        /// Stores only the enum member's name as text, so an enum value named Red is kept as "Red"
        /// with type Text.
        /// </summary>
        public ValueExpression(Enum value) : base(ExpressionType.Text) { _value = value.ToString(); }

        internal ValueExpression(object value, ExpressionType type) : base(type) { _value = value; }

        #endregion Constructors

        #region Properties

        internal string NodeName { get { return _nodeName; } set { _nodeName = value; } }

        public object Value
        {
            get
            {
                // With nested items, Value returns them serialized as an XML fragment string
                // instead of the stored object.
                if (_hasItems)
                {
                    var builder = new StringBuilder();
                    using (var writer = XmlHelper.CreateXmlWriter(builder)) { this.Items.WriteXml(writer); }
                    return builder.ToString();
                }
                else
                {
                    return _value;
                }
            }
            // Clears the items and the items flag, so the getter returns the new value.
            set
            {
                _value = value;
                _hasItems = false;
                if (_items != null) { _items.Clear(); }
            }
        }

        internal ExpressionCollection Items
        {
            get
            {
                if (_items == null) { _items = new ExpressionCollection(); }

                return _items;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// After the type, the two flags decide what follows: an item collection when items exist,
        /// otherwise a presence flag, then the object only if that flag is true. This matches Save
        /// field for field.
        /// </summary>
        internal override void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.ExpressionType = (ExpressionType)ax.GetInt32();
            _hasSourceValue = ax.GetBool();
            _hasItems = ax.GetBool();

            if (_hasItems)
            {
                _items = new ExpressionCollection();
                _items.Load(ax);
            }
            else
            {
                if (ax.GetBool()) { _value = ax.GetObject(); }
                else { _value = null; }
            }
        }

        internal override void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(1); // Version
            ax.AddInt32((int)this.ExpressionType);
            ax.AddBool(_hasSourceValue);
            ax.AddBool(_hasItems);

            // The presence flag lets Load return null for a missing value without reading an
            // object.
            if (_hasItems) { _items.Save(ax); }
            else
            {
                if (_value != null)
                {
                    ax.AddBool(true);
                    ax.AddObject(_value);
                }
                else { ax.AddBool(false); }
            }
        }

        /// <summary>
        /// Clears all state first, so a reused instance keeps nothing from an earlier read except
        /// its expression type when no DataType attribute appears.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            _nodeName = reader.Name;
            _hasItems = false;
            _hasSourceValue = false;
            _value = null;

            if (_items != null) { _items.Clear(); }

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "DataType":
                            this.ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.GetAttribute("DataType"), true);
                            break;

                        // The attribute form sets _value but not _hasSourceValue. If the element
                        // has content, the text read below replaces it; only an empty element
                        // keeps the attribute's value.
                        case "SourceValue":
                            _value = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            string name = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty) { return; }

            var builder = new StringBuilder();
            while (!isEmpty && (reader.NodeType != XmlNodeType.EndElement || reader.Name != name))
            {
                string n = reader.Name;

                // A SourceValue child starts with an empty string, so <SourceValue/> still gives
                // an empty value instead of null.
                if (n == "SourceValue")
                {
                    _hasSourceValue = true;
                    _value = String.Empty;

                    isEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement();

                    if (!isEmpty)
                    {
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            n = reader.Name;
                            // Nested Source or Item elements become expressions in Items. Once one
                            // exists, text in the same SourceValue element is no longer collected.
                            if (n == "Source" || n == "Item")
                            {
                                var e = Expression.FromXml(reader);
                                if (e != null)
                                {
                                    this.Items.Add(e);
                                    _hasItems = true;
                                }
                            }
                            else
                            {
                                if (!_hasItems
                                    && (reader.NodeType == XmlNodeType.CDATA
                                        || reader.NodeType == XmlNodeType.Text
                                        || reader.NodeType == XmlNodeType.Whitespace
                                        || reader.NodeType == XmlNodeType.SignificantWhitespace))
                                {
                                    builder.Append(reader.ReadString());
                                }
                                else { reader.Skip(); }
                            }
                        }

                        // Setting builder to null keeps the final assignment after the loop from
                        // overwriting the value taken from SourceValue.
                        _value = _hasItems ? null : builder.ToString();
                        builder = null;

                        reader.ReadEndElement();
                    }
                }
                else
                {
                    if (!_hasSourceValue
                        && (reader.NodeType == XmlNodeType.CDATA
                            || reader.NodeType == XmlNodeType.Text
                            || reader.NodeType == XmlNodeType.Whitespace))
                    {
                        builder.Append(reader.ReadString());
                    }
                    else { reader.Skip(); }
                }
            }

            // Plain text directly inside the element becomes the value. For <Item
            // DataType="Text">abc</Item> the value is "abc" and _hasSourceValue stays false.
            if (!_hasSourceValue && builder != null) { _value = builder.ToString(); }

            reader.ReadEndElement();
        }

        internal override void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            // The element's own name is not written here. These attributes require the caller to
            // have opened the element already.
            writer.WriteAttributeString("SourceType", "Value");
            writer.WriteAttributeString("DataType", this.ExpressionType.ToString());

            if (_hasSourceValue)
            {
                writer.WriteStartElement("SourceValue");
                // xml:space="preserve" is written so that leading and trailing whitespace in the
                // value survives the next read.
                writer.WriteAttributeString("xml", "space", null, "preserve");

                if (_hasItems) { _items.WriteXml(writer); }
                else { if (_value != null) { writer.WriteValue(_value.ToString()); } }

                writer.WriteEndElement();
            }
            else
            {
                if (_value != null) { writer.WriteValue(_value.ToString()); }
            }
        }

        internal override void Translate(Func<string, string> translate)
        {
            var itemText = _value as string;

            // Only string values, or anything inside a SourceValue element, go through the
            // translator. When items exist, itemText is null, so translate receives null and its
            // result replaces _value.
            if (_hasSourceValue || itemText != null) { _value = translate(itemText); }

            // Nested items are translated only when there is exactly one and it is itself a
            // ValueExpression. With two or more items, none are translated.
            if (_hasItems && _items.Count == 1)
            {
                var nestedItemValueExpression = _items[0] as ValueExpression;
                if(nestedItemValueExpression != null)
                    nestedItemValueExpression.Translate(translate);
            }
        }

        #endregion Methods
    }
}
