using System;
using System.Collections;
using System.Xml;

using SourceCode.Forms;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a global translation for a form.
    /// </summary>
    public sealed class Translation : BaseObject
    {
        #region Fields

        private string _key;
        private string _value;
        private string _direction;
        private string _templateValue;
        private string _templateDescription;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="Translation"/> instance.
        /// </summary>
        public Translation() { }

        /// <summary>
        /// Creates a new <see cref="Translation"/> instance using the provided <paramref name="key"/> and <paramref name="value"/>.
        /// </summary>
        /// <param name="key">The <see cref="Translation"/> key.</param>
        /// <param name="value">The <see cref="Translation"/> value.</param>
        public Translation(string key, string value, string direction)
            : this(key, value, direction, null, null)
        {
        }

        public Translation(string key, string value, string direction, string templateValue, string templateDescription)
        {
            // Key and value must be non-null but may be empty here; Validate reports empty ones.
            // Direction and the template fields may be null.
            if (key == null)
                throw new ArgumentNullException("key");

            if (value == null)
                throw new ArgumentNullException("value");

            this.Key = key;
            Value = value;
            Direction = direction;
            TemplateValue = templateValue;
            TemplateDescription = templateDescription;
            // Clears the modified flag raised by the setters above, so a new translation starts
            // out unchanged.
            SetModified(false);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="Translation" /> key.
        /// </summary>
        public string Key
        {
            get => _key;
            set => OnNotifyPropertyChanged(nameof(Key), ref _key, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="Translation" /> value.
        /// </summary>
        public string Value
        {
            get => _value;
            set => OnNotifyPropertyChanged(nameof(Value), ref _value, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="Translation" /> value direction.
        /// </summary>
        public string Direction
        {
            get => _direction;
            set => OnNotifyPropertyChanged(nameof(Direction), ref _direction, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="Translation" />'s Template Value.
        /// </summary>
        public string TemplateValue
        {
            get => _templateValue;
            set => OnNotifyPropertyChanged(nameof(TemplateValue), ref _templateValue, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="Translation" />'s Template Description.
        /// </summary>
        public string TemplateDescription
        {
            get => _templateDescription;
            set => OnNotifyPropertyChanged(nameof(TemplateDescription), ref _templateDescription, value);
        }

        #endregion

        #region PersitableObject Implementation

        /// <summary>
        /// Gets the <see cref="SourceCode.Framework.PersistableObject"/> instance's collection.
        /// </summary>
        /// <value>The <see cref="SourceCode.Framework.PersistableObject"/> instance's collection.</value>
        /// <remarks>	
        /// 	<para>This member overrides <see cref="SourceCode.Forms.Authoring.BaseObject.ContainedList"/>.</para>
        /// </remarks>
        protected override IEnumerable ContainedList =>
            (Container != null && Container is Form)
                ? ((Form)Container).Translations : null;

        /// <summary>
        /// Occurs when the <see cref="Translation"/> instance is being loaded.
        /// </summary>
        /// <param name="content">
        /// 	The <see cref="SourceCode.Framework.PersistableObject"/> serialization information.
        /// </param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Only properties present in the content are applied; missing ones keep their current
            // values.
            base.OnLoad(content);
            if (content.HasProperty("Key"))
                this.Key = content.GetPropertyAsString("Key");
            if (content.HasProperty("Value"))
                this.Value = content.GetPropertyAsString("Value");
            if (content.HasProperty("Direction"))
                this.Direction = content.GetPropertyAsString("Direction");
            if (content.HasProperty("TemplateValue"))
                this.TemplateValue = content.GetPropertyAsString("TemplateValue");
            if (content.HasProperty("TemplateDescription"))
                this.TemplateDescription = content.GetPropertyAsString("TemplateDescription");
        }

        /// <summary>
        /// Occurs when the <see cref="Translation"/> instance is being saved.
        /// </summary>
        /// <param name="content">The <see cref="SourceCode.Framework.PersistableObject"/> serialization information.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Null or empty values are left out, so they are not set on load.
            if (!string.IsNullOrEmpty(Key))
                content.SetProperty("Key", Key);
            if (!string.IsNullOrEmpty(Value))
                content.SetProperty("Value", Value);
            if (!string.IsNullOrEmpty(Direction))
                content.SetProperty("Direction", Direction);
            if (!string.IsNullOrEmpty(this.TemplateValue))
                content.SetProperty("TemplateValue", this.TemplateValue);
            if (!string.IsNullOrEmpty(this.TemplateDescription))
                content.SetProperty("TemplateDescription", this.TemplateDescription);
        }

        #endregion

        #region XmlPersistableObject Implementation

        /// <summary>
        /// Key, Direction and the template fields come from attributes, Value from the element's
        /// text. An ID attribute has no case of its own and goes to ReadXmlAttribute with the rest.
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
                        case "Key":
                            this.Key = reader.Value;
                            break;
                        case "Direction":
                            Direction = reader.Value;
                            break;
                        case "TemplateValue":
                            TemplateValue = reader.Value;
                            break;
                        case "TemplateDescription":
                            TemplateDescription = reader.Value;
                            break;
                        default:
                            ReadXmlAttribute(reader);
                            break;
                    }
                } while (
                    reader.MoveToNextAttribute()
                );
                // Back to the element so IsEmptyElement and ReadStartElement act on it rather than
                // on the last attribute.
                reader.MoveToElement();
            }
            // Read before ReadStartElement moves on; for a self-closing element Value is left as
            // it was, which on a new Translation is null.
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;
            // Reads the text content up to the end tag; a child element inside the translation
            // stops the read and then makes ReadEndElement throw.
            Value = reader.ReadContentAsString();
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes and text only; the caller writes the enclosing element. All attributes
        /// must precede the text, since XmlWriter throws on an attribute written after content.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (writer == null)
                throw new ArgumentNullException("writer");
            WriteXmlAttributes(writer);
            if (!String.IsNullOrEmpty(Key))
                writer.WriteAttributeString(nameof(Key), Key);
            if (!string.IsNullOrEmpty(Direction))
                writer.WriteAttributeString(nameof(Direction), Direction);
            if (!string.IsNullOrEmpty(TemplateValue))
                writer.WriteAttributeString(nameof(TemplateValue), TemplateValue);
            if (!string.IsNullOrEmpty(TemplateDescription))
                writer.WriteAttributeString(nameof(TemplateDescription), TemplateDescription);
            // An empty Value writes no text, so it reads back as null: Value "" is saved as a
            // self-closing element and ReadXml returns before reading any content.
            if (!string.IsNullOrEmpty(Value))
                writer.WriteString(Value);
        }

        #endregion

        #region Misc.

        /// <summary>
        /// Validates the current <see cref="Translation"/> instance.
        /// </summary>
        /// <returns>A collection of validation errors, if any were found.</returns>
        protected override ValidationErrorCollection Validate()
        {
            // An empty Key and an empty Value each add one error to those from the base class.
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);
            var errors = base.Validate();

            if (string.IsNullOrEmpty(Key))
                errors.Add(new ValidationError(Properties.Resources.ValidationFormParameterGuidNullOrEmpty, false, this, "ValidationFormTranslationKeyNullOrEmpty"));

            if (string.IsNullOrEmpty(Value))
                errors.Add(new ValidationError(Properties.Resources.ValidationFormParameterNameNullOrEmpty, false, this, "ValidationFormTranslationValueNullOrEmpty"));

            return errors;
        }

        /// <summary>
        /// Clones the current <see cref="Translation"/> instance with a new GUID.
        /// </summary>
        /// <typeparam name="T">The type of object being copied, which is inferred.</typeparam>
        /// <returns>The copy of the current <see cref="Translation"/> instance.</returns>
        public override T Clone<T>()
        {
            // The five strings are copied by reference, which is enough because strings are
            // immutable.
            var result = base.Clone<Translation>();

            result._key = _key;
            result._value = _value;
            result._direction = _direction;
            result._templateValue = _templateValue;
            result._templateDescription = _templateDescription;
            return result as T;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Translation"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Holds no disposable members, so disposing only drops the string references;
            // base.Dispose runs on every call.
            if (!IsDisposed)
            {
                _key = null;
                _value = null;
                _direction = null;
                _templateValue = null;
                _templateDescription = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
