/*
 * Pairs a name and an Expression condition with a collection of styles, kept as one entry in a
 * parent Control's conditional style list. The same three pieces of state, name, condition and
 * styles, flow through property-bag persistence (OnLoad/OnSave), XML (ReadXml/WriteXml), cloning
 * and disposal. The styles collection is created lazily on first access, with this object as its
 * parent. WriteXml emits only attributes and child elements and leaves the enclosing element to
 * the caller, while ReadXml consumes the whole element including its end tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Authoring.Styling
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class ConditionalStyle : BaseObject
    {
        internal const string COLLECTION_NODE_NAME = "ConditionalStyles";
        internal const string ITEM_NODE_NAME = "ConditionalStyle";

        string _name;
        Expression _condition;
        StyleCollection _styles;

        public ConditionalStyle() { }
        /// <summary>
        /// Sets Container so that ContainedList can find the parent Control's list.
        /// </summary>
        internal ConditionalStyle(BaseObject parent)
            : this()
        {
            Container = parent;
        }

        #region Properties

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        public Expression Condition
        {
            get { return _condition; }
            set { OnNotifyPropertyChanged("Condition", ref _condition, value); }
        }

        /// <summary>
        /// Creates the collection on first read, owned by this object, and throws once the object
        /// has been disposed.
        /// </summary>
        public StyleCollection Styles
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
                if (_styles == null) _styles = new StyleCollection(this);
                return _styles;
            }
        }

        #endregion

        #region PersistableObject

        /// <summary>
        /// Returns null when the container is not a Control.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                var composite = Container as Control;
                return composite != null ? composite.ConditionalStyles : null;
            }
        }

        /// <summary>
        /// Loads each part only when it is present. The condition is read back as a
        /// LogicalExpression, and the styles are loaded into the lazily created collection.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Name")) Name = content.GetPropertyAsString("Name");
            if (content.HasProperty("Condition")) Condition = (LogicalExpression)content.GetPropertyAsPersistableObject("Condition");
            if (content.HasProperty("Styles")) content.GetListProperty("Styles", Styles);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Checks the fields rather than the properties, so saving does not create an empty
            // styles collection. An empty name, a null condition and an empty styles list are all
            // left out.
            if (!string.IsNullOrEmpty(_name)) content.SetProperty("Name", Name);
            if (_condition != null) content.SetProperty("Condition", Condition);
            if (_styles != null && _styles.Count > 0) content.SetListProperty("Styles", Styles);
        }

        /// <summary>
        /// Condition and styles are disposed only when disposing, but their fields are cleared
        /// either way, and the IsDisposed guard makes repeat calls skip this work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Managed Objects
                _name = null;

                // Member Variables
                if (disposing)
                {
                    if (_condition != null) _condition.Dispose();
                    if (_styles != null) _styles.Dispose();
                }

                // Properties
                _condition = null;
                _styles = null;
            }

            base.Dispose(disposing);
        }
        #endregion

        #region XML Serialization

        /// <summary>
        /// Expects the reader on this item's element. It reads an ID attribute into Guid, then
        /// Name, Condition and Styles children in any order, skips unknown children, and leaves the
        /// reader after the end tag.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
            if (reader == null) throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    var name = reader.Name;
                    switch (name)
                    {
                        // An ID that is not a valid Guid string makes the Guid constructor throw
                        // FormatException.
                        case "ID": Guid = new Guid(reader.Value); break;
                        default: ReadXmlAttribute(reader); break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            var xmlNodeName = reader.Name;
            var xmlIsEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            // A self-closing element carries only attributes.
            if (xmlIsEmptyElement) return;

            // Ends at this element's own end tag, so each case must consume its whole child for
            // the loop to move on.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != xmlNodeName)
            {
                var xmlNodeType = reader.Name;
                switch (xmlNodeType)
                {
                    case "Name":
                        Name = reader.ReadElementString();
                        break;
                    case "Condition":
                        // Steps inside the Condition wrapper so that FromXml sees the expression
                        // element itself, then closes the wrapper.
                        reader.ReadStartElement();
                        Condition = Expression.FromXml(reader);
                        reader.ReadEndElement();
                        break;
                    case "Styles":
                        // Replaces any existing collection rather than appending to it.
                        _styles = new StyleCollection(this);
                        _styles.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
            if (writer == null) throw new ArgumentNullException("writer");

            // Attributes are written before any child element, as XmlWriter requires.
            writer.WriteAttributeString("ID", Guid.ToString());
            WriteXmlAttributes(writer);

            if (!string.IsNullOrEmpty(_name))
                writer.WriteElementString("Name", _name);

            if (_condition != null)
            {
                writer.WriteStartElement("Condition");
                _condition.ToXml(writer);
                writer.WriteEndElement();
            }

            if (_styles != null && _styles.Count > 0)
            {
                writer.WriteStartElement("Styles");
                _styles.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        /// <summary>
        /// Forwards only to the condition; this method changes neither the item's own Guid nor its
        /// styles.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            if (_condition != null) _condition.UpdateClonedGuids();
        }

        /// <summary>
        /// Copies the name, deep-clones the condition, and fills the clone's Styles, created with
        /// the clone as parent, with a clone of each style.
        /// </summary>
        public override T Clone<T>()
        {
            var clone = (ConditionalStyle)base.Clone<ConditionalStyle>();
            clone._name = _name;

            if (_condition != null) clone._condition = (Expression)_condition.Clone<Expression>();
            if (_styles != null)
            {
                // Cleared first so the clone holds only copies of this object's styles.
                clone.Styles.Clear();
                foreach (Style style in _styles) clone.Styles.Add(style.Clone<Style>());
            }

            return clone as T;
        }
    }
}
