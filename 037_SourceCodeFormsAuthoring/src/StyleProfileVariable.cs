using System;
using System.Text;
using System.Collections;
using System.Xml;

using SourceCode.Forms;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Json;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a variable associated with a style profile.
    /// </summary>
    public sealed class StyleProfileVariable : BaseObject
    {
        internal const string COLLECTION_NODE_NAME = "Variables";
        /// <summary>
        /// Element name the collection wraps around each variable when writing and looks for when
        /// reading.
        /// </summary>
        internal const string ITEM_NODE_NAME = "Variable";

        private string _name;
        private string _value;
        private StyleProfileVariableType _type;
        private ResourceStringsCollection _resourceStrings;

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="StyleProfileVariable"/> instance.
        /// </summary>
        public StyleProfileVariable() { }

        /// <summary>
        /// Creates a new <see cref="StyleProfileVariable"/> instance using the provided <paramref name="name"/>, <paramref name="value"/>, and <paramref name="type"/>.
        /// </summary>
        /// <param name="name">The new variable's name.</param>
        /// <param name="value">The new variable's value.</param>
        /// <param name="type">The new variable's type.</param>
        public StyleProfileVariable(string name, string value, StyleProfileVariableType type)
        {
            // Name must be non-null and non-empty; value may be null and type may be any enum
            // value.
            if (name == null)
                throw new ArgumentNullException("name");

            if (name.Equals(String.Empty))
                throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "name"));

            this.Name = name;
            this.Value = value;
            this.Type = type;
            // The values were set through the notifying setters, so the modified flag is cleared
            // to make a newly built variable start out unchanged.
            SetModified(false);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="StyleProfileVariable"/> instance name.
        /// </summary>
        public string Name
        {
            get => _name;
            set => OnNotifyPropertyChanged(nameof(Name), ref _name, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="StyleProfileVariable"/> instance value.
        /// </summary>
        public string Value
        {
            get => _value;
            set => OnNotifyPropertyChanged(nameof(Value), ref _value, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="StyleProfileVariable"/> instance's <see cref="StyleProfileVariableType"/>.
        /// </summary>
        public StyleProfileVariableType Type
        {
            get => _type;
            set => OnNotifyPropertyChanged(nameof(Type), ref _type, value);
        }

        /// <summary>
        /// Created on first access, so reading this property on an instance that never had resource
        /// strings gives it an empty collection. Throws once the instance is disposed.
        /// </summary>
        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().FullName);

                if (_resourceStrings == null)
                    _resourceStrings = new ResourceStringsCollection(this);
                return _resourceStrings;
            }
        }

        #endregion

        #region PersitableObject Implementation

        /// <summary>
        /// Gets the <see cref="PersistableObject"/> instance's collection.
        /// </summary>
        /// <value>The <see cref="PersistableObject"/> instance's collection.</value>
        /// <remarks>	
        /// 	<para>This member overrides <see cref="BaseObject.ContainedList"/>.</para>
        /// </remarks>
        protected override IEnumerable ContainedList =>
            (Container != null && Container is StyleProfile)
                ? ((StyleProfile)Container).Variables : null;

        /// <summary>
        /// Occurs when the <see cref="StyleProfileVariable"/> instance is being loaded.
        /// </summary>
        /// <param name="content">
        /// 	The <see cref="SourceCode.Framework.PersistableObject"/> serialization information.
        /// </param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Only properties present in the content are applied; a missing Name or Value keeps
            // whatever the instance already holds.
            base.OnLoad(content);
            if (content.HasProperty("Name"))
                Name = content.GetPropertyAsString("Name");
            if (content.HasProperty("Value"))
                Value = content.GetPropertyAsString("Value");
        }

        /// <summary>
        /// Occurs when the <see cref="StyleProfileVariable"/> instance is being saved.
        /// </summary>
        /// <param name="content">The <see cref="SourceCode.Framework.PersistableObject"/> serialization information.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Null or empty Name and Value are left out, so loading them back keeps the target's
            // existing values instead of clearing them.
            if (!string.IsNullOrEmpty(Name))
                content.SetProperty("Name", Name);
            if (!string.IsNullOrEmpty(Value))
                content.SetProperty("Value", Value, true);
        }

        #endregion

        #region XmlPersistableObject Implementation

        /// <summary>
        /// Expects the reader on the variable's own element and leaves it after the matching end
        /// tag. An ID attribute that is not a valid GUID throws FormatException; other attributes
        /// go to ReadXmlAttribute.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);

            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    var attributeName = reader.Name;
                    switch (attributeName)
                    {
                        case "ID":
                            Guid = new Guid(reader.Value);
                            break;
                        default:
                            ReadXmlAttribute(reader);
                            break;
                    }
                } while (
                    reader.MoveToNextAttribute()
                );
                // Return from the attributes to the element, since IsEmptyElement and
                // ReadStartElement must act on the element node.
                reader.MoveToElement();
            }
            var elementName = reader.Name;
            // Taken before ReadStartElement moves past the start tag; a self-closing element has
            // no end tag, so reading must stop here.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;
            // The loop stops only at the end tag carrying this element's name, so every child must
            // be consumed by its own case.
            while (
                reader.NodeType != XmlNodeType.EndElement
                || reader.Name != elementName
            )
            {
                switch (reader.Name)
                {
                    case "Name":
                        // Fields are written directly, bypassing the setters and
                        // OnNotifyPropertyChanged while loading.
                        _name = reader.ReadElementString();
                        break;
                    case "Value":
                        _value = reader.ReadElementString();
                        break;
                    case "Type":
                        // Matching ignores case, so any casing of a member name loads; text that
                        // names no member throws ArgumentException.
                        _type = (StyleProfileVariableType)Enum.Parse(typeof(StyleProfileVariableType), reader.ReadElementString(), true);
                        break;
                    default:
                        // Unknown elements are skipped with their whole subtree, so extra content
                        // does not stop the load.
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only attributes and children; the caller writes the enclosing element. Attributes
        /// must come before the first child element, which is why ID and the base attributes go
        /// first.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.WriteAttributeString("ID", Guid.ToString());
            WriteXmlAttributes(writer);
            if (!String.IsNullOrEmpty(_name))
                writer.WriteElementString("Name", _name);
            // Only a null Value is left out; an empty one is written as an empty element and reads
            // back as an empty string, whereas an empty Name is omitted and stays null.
            if (Value != null)
                writer.WriteElementString("Value", Value);
            // Type is always written, so a read always restores it, including the default member.
            writer.WriteElementString("Type", Type.ToString());
        }

        #endregion

        #region JsonSerialization

        /// <summary>
        /// Reads json data into the current <see cref="StyleProfileVariable" />.
        /// </summary>
        /// <param name="reader">The json reader.</param>
        internal void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Expects the reader at the start of the object; property names are matched ignoring
            // case.
            reader.ReadStartObject();
            while (reader.JsonType != JsonReaderTypes.ObjectEnd)
            {
                switch (reader.ReadName().ToUpperInvariant())
                {
                    case "NAME":
                        Name = reader.ReadString();
                        break;
                    case "VALUE":
                        Value = reader.ReadString();
                        break;
                    case "TYPE":
                        Type = (StyleProfileVariableType)Enum.Parse(typeof(StyleProfileVariableType), reader.ReadString(), true);
                        break;
                }
            }
            reader.ReadEndObject();
        }

        /// <summary>
        /// Writes JSON data for the current <see cref="StyleProfileVariable" />.
        /// </summary>
        /// <param name="writer">The JSON writer.</param>
        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.WriteStartObject();
            // Null or empty Name and Value are not written, so a read leaves them unset.
            if (!string.IsNullOrEmpty(Name))
                writer.WriteNameValue("Name", Name);
            if (!string.IsNullOrEmpty(Value))
                writer.WriteNameValue("Value", Value);
            if (!string.IsNullOrEmpty(Type.ToString()))
                writer.WriteNameValue("Type", Type.ToString());
            writer.WriteEndObject();
        }
        #endregion

        #region Misc.
        /// <summary>
        /// Validates the current <see cref="StyleProfileVariable"/> instance.
        /// </summary>
        /// <returns>A collection of validation errors, if any were found.</returns>
        protected override ValidationErrorCollection Validate()
        {
            // An empty GUID and a null or empty name each add one error to those found by the base
            // class.
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);
            var errors = base.Validate();

            if (Guid.Equals(Guid.Empty))
                errors.Add(new ValidationError(Properties.Resources.ValidationStyleProfileVariableGuidNullOrEmpty, false, this, nameof(Properties.Resources.ValidationStyleProfileVariableGuidNullOrEmpty)));
            if (string.IsNullOrEmpty(Name))
                errors.Add(new ValidationError(Properties.Resources.ValidationStyleProfileVariableNameNullOrEmpty, false, this, nameof(Properties.Resources.ValidationStyleProfileVariableNameNullOrEmpty)));
            return errors;
        }

        /// <summary>
        /// Clones the current <see cref="StyleProfileVariable"/> instance with a new GUID.
        /// </summary>
        /// <typeparam name="T">The type of object being copied, which is inferred.</typeparam>
        /// <returns>The copy of the current <see cref="StyleProfileVariable"/> instance.</returns>
        public override T Clone<T>()
        {
            var result = base.Clone<StyleProfileVariable>();
            result._name = _name;
            result._value = _value;
            // Resource strings are copied per culture as separate clones, so editing the copy's
            // translations leaves this instance's untouched. Skipped when this instance never
            // created them, which avoids creating an empty collection here.
            if (_resourceStrings != null)
            {
                // Cleared first so the copy holds exactly this instance's cultures.
                result.ResourceStrings.Clear();
                foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
                {
                    var value = (ResourceStrings)entry.Value;
                    result.ResourceStrings.Add(value.Culture, value.Clone<ResourceStrings>());
                }
            }
            // as T yields null when T is not compatible with StyleProfileVariable.
            return result as T;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="StyleProfileVariable"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The guard keeps a second call from disposing the resource strings again;
            // base.Dispose still runs on every call.
            if (!IsDisposed)
            {
                // Owned resource strings are disposed only on an explicit dispose; the references
                // are dropped either way.
                if (disposing && _resourceStrings != null)
                    _resourceStrings.Dispose();

                _resourceStrings = null;
                _name = null;
                _value = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
