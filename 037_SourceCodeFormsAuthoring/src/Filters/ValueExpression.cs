/*
 * Literal value in a filter expression: either one typed value, such as a number, GUID or text, or
 * a list of nested expressions that together make up the value. The typed constructors choose the
 * ExpressionType from the CLR type. The Value setter discards any nested items, and the getter
 * serializes the items to XML text when they are present. ReadXml accepts bare text, or a
 * SourceValue element holding text or Source and Item child expressions, and WriteXml produces the
 * matching form. Cloning deep-copies the items, and UpdateClonedGuids remaps GUID-typed values to
 * cloned objects.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Utilities;
using System.Text;

namespace SourceCode.Forms.Authoring.Filters
{
    [Serializable]
    [DebuggerDisplay("{Value}")]
    public class ValueExpression : Expression
    {
        #region Fields

        /// <summary>
        /// Defaults to Item, and ReadXml replaces it with the name of the element it reads.
        /// </summary>
        private string _nodeName = "Item";
        /// <summary>
        /// The plain value when there are no items. ReadXml sets it to null once items are read
        /// inside SourceValue.
        /// </summary>
        private object _value;
        private ExpressionCollection _items;
        /// <summary>
        /// True when the value comes from nested expressions in Items. It switches the Value getter
        /// to serialized output.
        /// </summary>
        private bool _hasItems;
        /// <summary>
        /// True when the value was read from a SourceValue element and will be written back as one,
        /// rather than as bare content.
        /// </summary>
        private bool _hasSourceValue;

        #endregion

        #region Constructors

        public ValueExpression()
            : base()
        {
        }

        public ValueExpression(bool value)
            : base(ExpressionType.Boolean)
        {
            this.Value = value;
        }

        public ValueExpression(DateTime value)
            : base(ExpressionType.DateTime)
        {
            this.Value = value;
        }

        /// <summary>
        /// Every numeric constructor, from decimal through short, gives ExpressionType.Number and
        /// keeps the CLR value boxed as given.
        /// </summary>
        public ValueExpression(decimal value)
            : base(ExpressionType.Number)
        {
            this.Value = value;
        }

        public ValueExpression(double value)
            : base(ExpressionType.Number)
        {
            this.Value = value;
        }

        public ValueExpression(float value)
            : base(ExpressionType.Number)
        {
            this.Value = value;
        }

        public ValueExpression(Guid value)
            : base(ExpressionType.Guid)
        {
            this.Value = value;
        }

        public ValueExpression(int value)
            : base(ExpressionType.Number)
        {
            this.Value = value;
        }

        public ValueExpression(long value)
            : base(ExpressionType.Number)
        {
            this.Value = value;
        }

        public ValueExpression(short value)
            : base(ExpressionType.Number)
        {
            this.Value = value;
        }

        public ValueExpression(string text)
            : base(ExpressionType.Text)
        {
            this.Value = text;
        }

        /// <summary>
        /// Stores the enum's name as text, assigning the field directly so that no change
        /// notification is raised.
        /// </summary>
        public ValueExpression(Enum value)
            : base(ExpressionType.Text)
        {
            _value = value.ToString();
        }

        /// <summary>
        /// Lets internal callers pair any value with any type; nothing ties the two together.
        /// </summary>
        internal ValueExpression(object value, ExpressionType type)
            : base(type)
        {
            this.Value = value;
        }

        #endregion

        #region Properties

        internal string NodeName
        {
            get
            {
                return _nodeName;
            }
            set
            {
                OnNotifyPropertyChanged<string>("NodeName", ref _nodeName, value);
            }
        }

        public object Value
        {
            get
            {
                // With items present, the result is their XML as a string rather than the stored
                // field, so callers get a string whatever the ExpressionType.
                if (_hasItems)
                {
                    StringBuilder output = new StringBuilder();
                    using (XmlWriter writer = XmlHelper.CreateXmlWriter(output))
                    {
                        this.Items.WriteXml(writer);
                    }
                    return output.ToString();
                }
                else
                {
                    return _value;
                }
            }
            // Clears the items and HasItems, so the getter returns the new value.
            set
            {
                // The collection object is kept and only emptied, so later reads of Items return
                // the same instance.
                OnNotifyPropertyChanged<object>("Value", ref _value, value);
                HasItems = false;
                if (_items != null)
                {
                    _items.Clear();
                }
            }
        }

        public ExpressionCollection Items
        {
            get
            {
                // Throws once disposed. Otherwise the collection is created on first use, which by
                // itself does not set HasItems.
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().FullName);
                }
                if (_items == null)
                {
                    _items = new ExpressionCollection(this);
                }
                return _items;
            }
        }

        internal bool HasSourceValue
        {
            get
            {
                return _hasSourceValue;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("HasSourceValue", ref _hasSourceValue, value);
            }
        }

        internal bool HasItems
        {
            get
            {
                return _hasItems;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("HasItems", ref _hasItems, value);
            }
        }

        #endregion

        #region Methods

        #region Protected Methods

        /// <summary>
        /// The value, when it is disposable, and the items are disposed only on an explicit
        /// dispose. The fields are cleared either way, and the IsDisposed guard stops a second run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed)
            {
                if (disposing)
                {
                    if (_value != null && _value is IDisposable)
                    {
                        (_value as IDisposable).Dispose();
                    }

                    if (_items != null)
                    {
                        _items.Dispose();
                    }
                }

                _nodeName = null;
                _value = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Resets every part of the state first, so nothing from a previous value or item list
        /// survives a read.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            _nodeName = reader.Name;
            _hasItems = false;
            _hasSourceValue = false;
            _value = null;
            if (_items != null)
            {
                _items.Clear();
            }

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    // Only DataType is handled here. Every other attribute, including the
                    // SourceType that WriteXml emits, goes to the base reader.
                    switch (reader.Name)
                    {
                        case "DataType":
                            this.ExpressionType = EnumHelper.TryParseExpressionType(reader.Value);
                            break;
                        default:
                            base.ReadXmlAttribute(reader);
                            break;
                    }

                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // Kept so the content loop ends at this element's own end tag.
            string elementName = reader.Name;
            bool skip = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (skip)
            {
                return;
            }

            StringBuilder text = new StringBuilder();
            // The skip flag is reused below: an empty SourceValue sets it and so ends this loop,
            // leaving the value as an empty string.
            while (!skip && (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName))
            {
                // Text nodes have no name, so they fall to the default branch, where they build up
                // the bare value.
                switch (reader.Name)
                {
                    case "SourceValue":
                        // Text seen before SourceValue is dropped, and the value starts as an
                        // empty string, so even an empty SourceValue gives a non-null value.
                        text.Length = 0;
                        _hasSourceValue = true;
                        _value = string.Empty;

                        skip = reader.IsEmptyElement;
                        reader.ReadStartElement();

                        if (!skip)
                        {
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                switch (reader.Name)
                                {
                                    // Source and Item children become nested expressions, and the
                                    // first one switches the value into item mode.
                                    case "Source":
                                    case "Item":
                                        Expression operand = Expression.FromXml(reader);
                                        if (operand != null)
                                        {
                                            this.Items.Add(operand);
                                            _hasItems = true;
                                        }
                                        break;
                                    default:
                                        // Text counts only until the first item. For example, text
                                        // a, then an Item, then text b gives the item alone and a
                                        // null value.
                                        if (!_hasItems)
                                        {
                                            switch (reader.NodeType)
                                            {
                                                case XmlNodeType.CDATA:
                                                case XmlNodeType.Text:
                                                // SignificantWhitespace is collected here because
                                                // WriteXml marks SourceValue with xml:space
                                                // preserve, and readers report whitespace inside it
                                                // that way.
                                                case XmlNodeType.Whitespace:
                                                case XmlNodeType.SignificantWhitespace:
                                                    text.Append(reader.ReadString());
                                                    break;
                                                default:
                                                    reader.Skip();
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            reader.Skip();
                                        }
                                        break;
                                }
                            }

                            // Items take precedence: if any were read, the value is null. Clearing
                            // the builder also keeps the text from being reused after the loop.
                            _value = _hasItems ? null : text.ToString();
                            text = null;
                            reader.ReadEndElement();
                        }
                        break;
                    default:
                        // Once a SourceValue has been read, other content of the element is
                        // skipped. SignificantWhitespace is not collected in this branch.
                        if (!_hasSourceValue)
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.CDATA:
                                case XmlNodeType.Text:
                                case XmlNodeType.Whitespace:
                                    text.Append(reader.ReadString());
                                    break;
                                default:
                                    reader.Skip();
                                    break;
                            }
                        }
                        else
                        {
                            reader.Skip();
                        }
                        break;
                }
            }

            // Without a SourceValue, the bare text accumulated above becomes the value.
            if (!_hasSourceValue)
            {
                if (text != null)
                {
                    _value = text.ToString();
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes and then content into the currently open element. SourceType is always
        /// written as Value, and DataType is written even when it is Unknown.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteAttributeString("SourceType", "Value");
            writer.WriteAttributeString("DataType", this.ExpressionType.ToString());
            base.WriteXmlAttributes(writer);

            if (_hasSourceValue)
            {
                writer.WriteStartElement("SourceValue");
                writer.WriteAttributeString("xml", "space", null, "preserve");
                if (_hasItems)
                {
                    _items.WriteXml(writer);
                }
                else if (_value != null)
                {
                    // The value is written through ToString, so ReadXml gets it back as a string;
                    // a GUID or a number does not return as its original type.
                    writer.WriteValue(_value.ToString());
                }
                writer.WriteEndElement();
            }
            else if (_value != null)
            {
                writer.WriteValue(_value.ToString());
            }
        }

        /// <summary>
        /// When an item collection exists, even an empty one, only the items are remapped.
        /// Otherwise a Guid-typed value naming an original object is swapped for its clone's GUID.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            if (_items != null)
            {
                foreach (Expression item in _items)
                {
                    item.UpdateClonedGuids();
                }
            }
            else
            {
                Guid tmpGuid;
                if (_value != null && this.ExpressionType == ExpressionType.Guid)
                {
                    // Guid.Empty and unparsable text stay as they are. A remapped value is stored
                    // as a Guid, not as text.
                    if (GuidHelper.TryParse(_value.ToString(), out tmpGuid) && tmpGuid != Guid.Empty)
                    {
                        BaseObject clonedInstance = GetClonedInstance<BaseObject>(tmpGuid);
                        if (clonedInstance != null)
                        {
                            _value = clonedInstance.Guid;
                        }
                    }
                }
            }
        }

        #region ICloneable Members

        /// <summary>
        /// The value reference is shared rather than copied, while the items are cloned one by one
        /// into the clone's own collection.
        /// </summary>
        public override T Clone<T>()
        {
            ValueExpression clone = base.Clone<ValueExpression>();

            clone._value = _value;
            clone._hasItems = _hasItems;
            clone._hasSourceValue = _hasSourceValue;

            if (_items != null)
            {
                clone.Items.Clear();

                foreach (Expression item in _items)
                {
                    clone.Items.Add(item.Clone<Expression>());
                }
            }

            return clone as T;
        }

        #endregion

        /// <summary>
        /// The visitor's return value decides the descent: false stops here, and true walks the
        /// items only when HasItems is set.
        /// </summary>
        internal override void Traverse(IExpressionVisitor visitor)
        {
            if (visitor.Visit(this))
            {
                if (!this.HasItems)
                {
                    return;
                }
                foreach (Expression e in this.Items)
                {
                    e.Traverse(visitor);
                }
            }
        }

        #endregion
    }
}
