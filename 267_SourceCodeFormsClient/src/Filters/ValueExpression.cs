/*
 * Holds a literal operand, which is either one plain value such as a number, string, GUID or date,
 * or a nested list of expressions kept in _items. _hasItems decides which of the two is live.
 * _hasSourceValue remembers whether the XML wrapped the value in a SourceValue child, so WriteXml
 * writes back the same shape that ReadXml accepted. The binary ArchiveX form stores the same
 * flags, then either the collection or a presence flag followed by the object. Translate passes
 * string values, and a single nested value, through a caller-supplied mapping.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Filters
{
    [DebuggerDisplay("{Value} ({ExpressionType})")]
    public class ValueExpression : Expression
    {
        #region Fields

        /// <summary>
        /// Single value, used when _hasItems is false.
        /// </summary>
        private object _value;
        /// <summary>
        /// Created lazily by Items; Load and ReadXml leave it non-null whenever they set _hasItems.
        /// </summary>
        private ExpressionCollection _items;
        private bool _hasItems;
        /// <summary>
        /// True when the XML used a SourceValue child element rather than bare text.
        /// </summary>
        private bool _hasSourceValue;
        private string _nodeName = "Item";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Sets no type or value; Load or ReadXml fills them in.
        /// </summary>
        internal ValueExpression()
        {
        }
        public ValueExpression(bool value)
            : base(ExpressionType.Boolean)
        {
            _value = value;
        }
        public ValueExpression(DateTime value)
            : base(ExpressionType.DateTime)
        {
            _value = value;
        }
        /// <summary>
        /// Every numeric overload maps to Number but keeps its own CLR type in _value, so an int
        /// stays a boxed int and a decimal stays a boxed decimal.
        /// </summary>
        public ValueExpression(decimal value)
            : base(ExpressionType.Number)
        {
            _value = value;
        }
        public ValueExpression(double value)
            : base(ExpressionType.Number)
        {
            _value = value;
        }
        public ValueExpression(float value)
            : base(ExpressionType.Number)
        {
            _value = value;
        }
        public ValueExpression(Guid value)
            : base(ExpressionType.Guid)
        {
            _value = value;
        }
        public ValueExpression(int value)
            : base(ExpressionType.Number)
        {
            _value = value;
        }
        public ValueExpression(long value)
            : base(ExpressionType.Number)
        {
            _value = value;
        }
        public ValueExpression(short value)
            : base(ExpressionType.Number)
        {
            _value = value;
        }
        public ValueExpression(string text)
            : base(ExpressionType.Text)
        {
            _value = text;
        }
        /// <summary>
        /// The enum is stored as its ToString text and typed as Text, not kept as the enum value.
        /// </summary>
        public ValueExpression(Enum value)
            : base(ExpressionType.Text)
        {
            _value = value.ToString();
        }
        internal ValueExpression(object value, ExpressionType type)
            : base(type)
        {
            _value = value;
        }

        #endregion Constructors

        #region Properties

        internal string NodeName
        {
            get
            {
                return _nodeName;
            }
            set
            {
                _nodeName = value;
            }
        }

        public object Value
        {
            get
            {
                // With nested items, the getter returns their XML text instead of _value, and
                // builds that text fresh on each call.
                if(_hasItems)
                {
                    var sb = new StringBuilder();
                    using(var writer = XmlHelper.CreateXmlWriter(sb))
                    {
                        Items.WriteXml(writer);
                    }
                    return sb.ToString();
                }

                return _value;
            }
            set
            {
                // Setting a value always leaves item mode and empties any nested items.
                _value = value;
                _hasItems = false;

                if(_items != null)
                {
                    _items.Clear();
                }
            }
        }

        internal ExpressionCollection Items
        {
            get
            {
                // Reading Items creates an empty collection but does not set _hasItems.
                if(_items == null)
                {
                    _items = new ExpressionCollection();
                }

                return _items;
            }
        }

        #endregion Properties

        #region Methods

        internal override void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Fields are read in the order Save writes them after its version number, which is not
            // read here.
            ExpressionType = (ExpressionType) ax.GetInt32();
            _hasSourceValue = ax.GetBool();
            _hasItems = ax.GetBool();
            SourceTemplateId = ax.GetGuid();

            if(_hasItems)
            {
                _items = new ExpressionCollection();
                _items.Load(ax);
            }
            else
            {
                // A presence flag lets a null value round-trip without an object entry.
                var value = ax.GetBool();
                if(value)
                {
                    _value = ax.GetObject();
                }
                else
                {
                    _value = null;
                }
            }
        }

        internal override void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Format version 1 comes before the fields, and any change to the order below must be
            // mirrored in Load.
            ax.AddInt32(1); // Version
            ax.AddInt32((int)ExpressionType);
            ax.AddBool(_hasSourceValue);
            ax.AddBool(_hasItems);
            ax.AddGuid(SourceTemplateId);

            if(_hasItems)
            {
                _items.Save(ax);
            }
            else
            {
                if(_value != null)
                {
                    ax.AddBool(true);
                    ax.AddObject(_value);
                }
                else
                {
                    ax.AddBool(false);
                }
            }
        }

        internal override void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);
            // The element name is saved before the attributes are visited, and every flag and
            // value is cleared so nothing survives from an earlier read.
            _nodeName = reader.Name;
            _hasItems = false;
            _hasSourceValue = false;
            _value = null;

            if(_items != null)
            {
                _items.Clear();
            }

            if(reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    var name = reader.Name;
                    switch(name)
                    {
                        case "DataType":
                            // Gives the same text as reader.Value for this attribute; it is parsed
                            // case-insensitively and throws on an unknown name.
                            ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.GetAttribute("DataType"), true);
                            break;
                        case "SourceValue":
                            // Sets _value but not _hasSourceValue. If the element is not empty,
                            // the content read below always replaces this value.
                            _value = reader.Value;
                            break;
                        case "SourceTemplateId":
                            // Malformed GUID text throws.
                            SourceTemplateId = new Guid(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            var name2 = reader.Name;
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if(isEmptyElement)
            {
                return;
            }

            var sb = new StringBuilder();
            // isEmptyElement is reused inside the loop: an empty SourceValue child sets it and
            // ends the loop at once.
            while(!isEmptyElement && (reader.NodeType != XmlNodeType.EndElement || reader.Name != name2))
            {
                var name = reader.Name;
                switch(name)
                {
                    case "SourceValue":
                        _hasSourceValue = true;
                        // An empty SourceValue child therefore yields an empty string rather than
                        // null.
                        _value = String.Empty;
                        isEmptyElement = reader.IsEmptyElement;
                        reader.ReadStartElement();
                        if(!isEmptyElement)
                        {
                            while(reader.NodeType != XmlNodeType.EndElement)
                            {
                                bool treatAsUnknown = false;
                                name = reader.Name;
                                switch(name)
                                {
                                    case "Source":
                                    case "Item":
                                        // Source and Item children are parsed as nested
                                        // expressions, and once one has been added, text is no
                                        // longer gathered.
                                        var expression = FromXml(reader);
                                        if(expression != null)
                                        {
                                            Items.Add(expression);
                                            _hasItems = true;
                                        }
                                        break;
                                    default:
                                        // Text, CDATA and whitespace nodes are joined together, so
                                        // surrounding whitespace is kept as part of the value.
                                        if(!_hasItems
                                            && (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace))
                                        {
                                            sb.Append(reader.ReadString());
                                        }
                                        else
                                        {
                                            treatAsUnknown = true;
                                        }
                                        break;
                                }
                                if(treatAsUnknown)
                                {
                                    // skip unsupported content
                                    reader.Skip();
                                }
                            }
                            // Nested items take precedence over text: when any item is present,
                            // _value becomes null.
                            _value = _hasItems ? null : sb.ToString();
                            // Clearing sb tells the final check below that a SourceValue child has
                            // already set _value.
                            sb = null;
                            reader.ReadEndElement();
                        }
                        break;
                    default:
                        // Bare text directly in the element counts only until a SourceValue child
                        // has been seen; other nodes are skipped whole.
                        if(!_hasSourceValue
                            && (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.Whitespace))
                        {
                            sb.Append(reader.ReadString());
                        }
                        else
                        {
                            reader.Skip();
                        }
                        break;
                }
            }

            // Without a SourceValue child, the gathered text, possibly empty, becomes the value
            // and replaces any SourceValue attribute value.
            if(!_hasSourceValue && sb != null)
            {
                _value = sb.ToString();
            }

            reader.ReadEndElement();
        }

        internal override void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);
            // Marks the element as a literal, whereas PropertyExpression writes its own family
            // name in this attribute.
            writer.WriteAttributeString("SourceType", "Value");
            // Always written, including Unknown.
            writer.WriteAttributeString("DataType", ExpressionType.ToString());

            if(SourceTemplateId != Guid.Empty)
            {
                writer.WriteAttributeString("SourceTemplateId", SourceTemplateId.ToString());
            }

            // Mirrors ReadXml: writes a SourceValue child when one was read, and bare text content
            // otherwise.
            if(_hasSourceValue)
            {
                writer.WriteStartElement("SourceValue");
                // xml:space="preserve" tells readers to keep whitespace, which ReadXml gathers as
                // part of the value.
                writer.WriteAttributeString("xml", "space", null, "preserve");
                if(_hasItems)
                {
                    _items.WriteXml(writer);
                }
                else
                {
                    if(_value != null)
                    {
                        writer.WriteValue(_value.ToString());
                    }
                }
                writer.WriteEndElement();
            }
            else
            {
                if(_value != null)
                {
                    writer.WriteValue(_value.ToString());
                }
            }
        }

        internal override void Translate(Func<string, string> translate)
        {
            // When _hasSourceValue is set, the delegate is called even if _value is not a string;
            // it then receives null, and its result still replaces _value.
            var val = _value as string;
            if(_hasSourceValue || val != null)
            {
                _value = translate(val);
            }

            // Only a lone nested ValueExpression is translated; two or more items, or a single
            // item of another type, are left as they are.
            if(_hasItems && this._items.Count == 1)
            {
                var item = _items[0] as ValueExpression;
                if(item != null)
                {
                    item.Translate(translate);
                }
            }
        }

        #endregion Methods
    }
}
