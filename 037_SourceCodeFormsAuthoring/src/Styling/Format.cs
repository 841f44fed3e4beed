/*
 * Holds a format pattern string plus optional Type, Culture, CurrencySymbol and NegativePattern
 * settings, which are kept by name in a lazily created PropertyCollection rather than in fields.
 * In XML the pattern travels as the element's text and the named settings as attributes; in the
 * serialization info the pattern is stored under "Value" and the settings as the "Properties"
 * list. ReadXml consumes a whole element including its end tag. WriteXml writes only attributes
 * and text, so the caller opens and closes the element. Clone and Dispose both work over the same
 * property collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Styling
{
    public sealed class Format : BaseObject
    {
        private string _pattern;
        private PropertyCollection _properties;

        public Format() : base()
        {

        }

        public string Pattern
        {
            get { return _pattern; }

            // The change notification is raised under "Value", the same key OnLoad and OnSave use
            // for the pattern.
            set { OnNotifyPropertyChanged("Value", ref _pattern, value); }
        }

        public string Type
        {
            get { return Properties["Type"]; }

            set { Properties["Type"] = value; }
        }

        public string Culture
        {
            get { return Properties["Culture"]; }

            set { Properties["Culture"] = value; }
        }

        public string CurrencySymbol
        {
            get { return Properties["CurrencySymbol"]; }

            set { Properties["CurrencySymbol"] = value; }
        }

        public string NegativePattern
        {
            get { return Properties["NegativePattern"]; }

            set { Properties["NegativePattern"] = value; }
        }

        internal PropertyCollection Properties
        {
            get
            {
                // The collection is created on first access with this format as its owner, so
                // merely reading Type or Culture allocates it.
                if (_properties == null) _properties = new PropertyCollection(this);

                return _properties;
            }
        }

        internal bool IsEmpty
        {
            // True only when the pattern is null or empty and no property collection exists or it
            // holds no entries.
            get { return String.IsNullOrEmpty(_pattern) && (_properties == null || _properties.Count == 0); }
        }

        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (reader == null) throw new ArgumentNullException("reader");

            //attributes are not order dependent
            if (reader.HasAttributes)
            {
                //read the attributes
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case "Type":
                            Type = reader.Value;
                            break;

                        case "Culture":
                            Culture = reader.Value;
                            break;

                        case "CurrencySymbol":
                            CurrencySymbol = reader.Value;
                            break;

                        case "NegativePattern":
                            NegativePattern = reader.Value;
                            break;

                        default:
                            // Any attribute other than the four named settings is handed to the
                            // base class.
                            base.ReadXmlAttribute(reader);
                            break;
                    }

                } while (reader.MoveToNextAttribute());

                // Returns the reader from the last attribute to the element, so Name and
                // IsEmptyElement below describe the element itself.
                reader.MoveToElement();
            }

            string typeName = reader.Name;
            bool emptyNode = reader.IsEmptyElement;

            reader.ReadStartElement();

            // For a self-closing element ReadStartElement has already consumed everything, so
            // there is no end tag to read.
            if (emptyNode) return;

            Pattern = reader.ReadString();

            // Any child nodes after the pattern text are skipped until the matching end tag, then
            // that tag is consumed.
            while (!(reader.NodeType == XmlNodeType.EndElement && (reader.Name == typeName)))
            {
                string name = reader.Name;

                reader.Skip();
            }

            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (writer == null) throw new ArgumentNullException("writer");

            // Emits the four named settings; this and the attribute call must come before
            // WriteString, because an XmlWriter accepts no attributes once text content has been
            // written.
            if (_properties != null) _properties.WriteXml(writer, true, new string[] { "Type", "Culture", "CurrencySymbol", "NegativePattern" }, null);

            //write the attributes
            WriteXmlAttributes(writer);
            writer.WriteString(Pattern);
        }

        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Value"))
            {
                Pattern = content.GetPropertyAsString("Value");
            }

            if (content.HasProperty("Properties"))
            {
                content.GetListProperty("Properties", Properties);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // An empty but non-null pattern is still saved; a null pattern leaves "Value" absent.
            if (_pattern != null) content.SetProperty("Value", Pattern);

            if (_properties != null && _properties.Count > 0) content.SetListProperty("Properties", Properties);
        }

        internal override void UpdateClonedGuids()
        {
            if (_properties != null && _properties.Count > 0) foreach (Property item in _properties) item.UpdateClonedGuids();
        }

        public override T Clone<T>()
        {
            Format clone = base.Clone<Format>();

            clone.Pattern = Pattern;

            // Each property is cloned separately, so the clone never shares Property instances
            // with the source.
            if (_properties != null && _properties.Count > 0) foreach (Property item in _properties) clone.Properties.Add(item.Clone<Property>());

            // Because of the as cast, a T that Format cannot convert to yields null rather than an
            // exception.
            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_properties != null) _properties.Dispose();
                }

                // The reference is cleared even when called from a finalizer, while Dispose on the
                // collection runs only for explicit disposal.
                _properties = null;
            }

            base.Dispose(disposing);
        }
    }
}
