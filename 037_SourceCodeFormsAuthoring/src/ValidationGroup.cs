using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a group of controls that share the same set of validation rules on a form.
    /// </summary>
    public sealed class ValidationGroup : BaseObject
    {
        #region Class Members

        internal const string COLLECTION_NODE_NAME = "ValidationGroups";
        /// <summary>
        /// Element name the collection wraps around each group when writing and looks for when
        /// reading.
        /// </summary>
        internal const string ITEM_NODE_NAME = "ValidationGroup";
        #endregion

        #region Instance Members
        private LogicalExpressionCollection _conditions;
        private ValidationGroupControlCollection _controls;
        private ResourceStringsCollection _resourceStrings;
        private string _name;

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new <see cref="ValidationGroup"/> instance.
        /// </summary>
        public ValidationGroup(){}

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="ValidationGroup"/> name.
        /// </summary>
        public string Name
        {
            get => _name;
            set => OnNotifyPropertyChanged(nameof(Name), ref _name, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="ValidationGroup"/> message.
        /// </summary>
        public string Message
        {
            // The message is stored per culture in the resource strings, keyed by the current UI
            // culture name, so the same group can return a different message on a thread with
            // another UI culture; setting it changes only that culture's entry.
            get => ResourceStrings[CultureInfo.CurrentUICulture.Name, nameof(Message)];
            set => ResourceStrings[CultureInfo.CurrentUICulture.Name, nameof(Message)] = value;
        }

        /// <summary>
        /// Gets a <see cref="LogicalExpressionCollection"/> of conditions that must be met before validation takes affect.
        /// </summary>
        public LogicalExpressionCollection Conditions
        {
            get
            {
                // Created on first access, so reading Conditions gives an empty collection rather
                // than null; save and clone code checks the field to avoid creating one.
                if (_conditions == null)
                    _conditions = new LogicalExpressionCollection(this);
                return _conditions;
            }
        }

        /// <summary>
        /// Gets a <see cref="ValidationGroupControlCollection"/> of controls that use the current validation group for validating their values.
        /// </summary>
        public ValidationGroupControlCollection Controls
        {
            get
            {
                // Same lazy creation as Conditions; Validate reads Controls.Count and so creates
                // an empty collection when none exists.
                if (_controls == null)
                    _controls = new ValidationGroupControlCollection(this);
                return _controls;
            }
        }

        /// <summary>
        /// Gets the parent <see cref="Form"/> containing the current <see cref="ValidationGroup"/> instance.
        /// </summary>
        public Form Form =>
            Container != null ? Container as Form : null;

        /// <summary>
        /// Gets the parent <see cref="View"/> containing the current <see cref="ValidationGroup"/> instance.
        /// </summary>
        public View View =>
            Container != null ? Container as View : null;

        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                // Throws once disposed; otherwise created on first access, which includes any read
                // of Message.
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().FullName);
                if (_resourceStrings == null)
                    _resourceStrings = new ResourceStringsCollection(this);
                return _resourceStrings;
            }
        }

        #endregion

        #region PersistableObject members

        /// <summary>
        /// Creates an instance of a non-public <see cref="PersistableObject"/>.
        /// </summary>
        /// <param name="name">The name of the <see cref="PersistableObject"/> being created.</param>
        /// <returns>The new <see cref="PersistableObject"/> instance.</returns>
        /// <remarks>	
        /// 	<para>This member overrides <see cref="PersistableObject.CreateNonPublicInstance"/>.</para>
        /// </remarks>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            return base.CreateNonPublicInstance(name);
        }

        /// <summary>
        /// Gets the <see cref="PersistableObject"/> container.
        /// </summary>
        /// <value>The <see cref="PersistableObject"/> container.</value>
        /// <remarks>	
        /// 	<para>This member overrides <see cref="SourceCode.Forms.Authoring.BaseObject.ContainedList"/>.</para>
        /// </remarks>
        protected override IEnumerable ContainedList
        {
            get
            {
                // A Form container is tried before a View; any other container, or none, yields
                // null.
                if (Container != null)
                {
                    var form = Container as Form;
                    if (form != null)
                        return form.ValidationGroups;
                    var view = Container as View;
                    if (view != null)
                        return view.ValidationGroups;
                }
                return null;
            }
        }

        /// <summary>
        /// Occurs when the <see cref="ValidationGroup"/> instance is being loaded.
        /// </summary>
        /// <param name="content">
        /// 	The <see cref="SourceCode.Framework.PersistableObject"/> serialization information.
        /// </param>
        /// <remarks>	
        /// 	<para>This member overrides <see cref="PersistableObject.OnLoad"/>.</para>
        /// </remarks>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Name"))
                Name = content.GetPropertyAsString("Name");
            // Loaded after Name; the message goes into the current UI culture's entry only.
            if (content.HasProperty("Message"))
                Message = content.GetPropertyAsString("Message");
            if (content.HasProperty("Conditions"))
                content.GetListProperty("Conditions", Conditions);
            if (content.HasProperty("Controls"))
                content.GetListProperty("Controls", Controls);
        }

        /// <summary>
        /// Occurs when the <see cref="ValidationGroup"/> instance is being saved.
        /// </summary>
        /// <param name="content">The <see cref="SourceCode.Framework.PersistableObject"/> serialization information.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!string.IsNullOrEmpty(Name))
                content.SetProperty("Name", Name);
            // Only the current UI culture's message is saved in this format; other cultures'
            // entries are not written.
            if (!string.IsNullOrEmpty(Message))
                content.SetProperty("Message", Message);
            // The fields are checked rather than the properties so saving does not create empty
            // collections, and empty ones are not written.
            if (_conditions != null && _conditions.Count > 0)
                content.SetListProperty("Conditions", Conditions);
            if (_controls != null && _controls.Count > 0)
                content.SetListProperty("Controls", Controls);
        }

        #endregion

        #region XmlPersistableObject Implementation

        /// <summary>
        /// Expects the reader on the group's own element and leaves it after the end tag. An ID
        /// that is not a valid GUID throws FormatException; unlisted attributes go to
        /// ReadXmlAttribute.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    string attributeName = reader.Name;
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
                reader.MoveToElement();
            }
            // Taken before ReadStartElement moves on; a self-closing group has no children or end
            // tag to read.
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;
            // The loop ends at the first end tag at this level, so each child reader must consume
            // its own end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "Name":
                        // Name and Message go through their setters; Message lands in the current
                        // UI culture's entry.
                        Name = reader.ReadElementString();
                        break;
                    case "Message":
                        Message = reader.ReadElementString();
                        break;
                    case "Conditions":
                        // A new collection replaces the current one, so if the element repeats
                        // only the last is kept.
                        _conditions = new LogicalExpressionCollection(this);
                        _conditions.ReadXml(reader);
                        break;
                    case "ValidationGroupControls":
                        _controls = new ValidationGroupControlCollection(this);
                        _controls.ReadXml(reader);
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
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
            // Attributes go first because XmlWriter does not allow them after a child element has
            // been written.
            writer.WriteAttributeString("ID", Guid.ToString());
            WriteXmlAttributes(writer);
            // Name and Message are written when non-null, even when empty, unlike OnSave. Reading
            // Message creates the resource strings collection if it was missing.
            if (Name != null) writer.WriteElementString("Name", Name);
            if (Message != null) writer.WriteElementString("Message", Message);
            if (_conditions != null && _conditions.Count > 0)
            {
                writer.WriteStartElement("Conditions");
                _conditions.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (_controls != null && _controls.Count > 0)
            {
                // Written as ValidationGroupControls, the name ReadXml looks for, not "Controls"
                // as in the property format.
                writer.WriteStartElement("ValidationGroupControls");
                _controls.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Misc.
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ValidationGroup"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Owned collections are disposed only on an explicit dispose; references are
                // dropped either way, and base.Dispose runs on every call.
                if (disposing)
                {
                    if (_conditions != null)
                        _conditions.Dispose();
                    if (_controls != null)
                        _controls.Dispose();
                    if (_resourceStrings != null)
                        _resourceStrings.Dispose();
                }
                _name = null;
                _resourceStrings = null;
                _controls = null;
                _conditions = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Validates the current <see cref="ValidationGroup"/> instance.
        /// </summary>
        /// <returns>A collection of validation errors, if any were found.</returns>
        protected override ValidationErrorCollection Validate()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);
            var errors = base.Validate();

            // Each check adds one error: an empty GUID, a null or empty name, and a group with no
            // controls.
            if (Guid.Equals(Guid.Empty))
                errors.Add(new ValidationError(Resources.ValidationValidationGroupGuidNullOrEmpty, false, this, nameof(Resources.ValidationValidationGroupGuidNullOrEmpty)));
            if (string.IsNullOrEmpty(Name))
                errors.Add(new ValidationError(Resources.ValidationValidationGroupNameNullOrEmpty, false, this, nameof(Resources.ValidationValidationGroupNameNullOrEmpty)));
            if (Controls.Count == 0)
                errors.Add(new ValidationError(Resources.ValidationValidationGroupHasNoControls, true, this, nameof(Resources.ValidationValidationGroupHasNoControls)));
            return errors;
        }

        /// <summary>
        /// Updates a cloned <see cref="ValidationGroup"/> instance's references to other cloned <see cref="BaseObject"/> instances.
        /// </summary>
        /// <remarks><para>Called by the <see cref="BaseObjectCollection{T}"/> instance containing the cloned <see cref="ValidationGroup"/>.</para></remarks>
        internal override void UpdateClonedGuids()
        {
            // Updates Conditions
            if (_conditions != null)
                foreach (LogicalExpression item in _conditions)
                    item.UpdateClonedGuids();

            // Update references to cloned controls
            if (_controls != null)
                foreach (ValidationGroupControl item in _controls)
                    item.UpdateClonedGuids();
        }

        /// <summary>
        /// Clones the current <see cref="ValidationGroup"/> instance with a new GUID.
        /// </summary>
        /// <typeparam name="T">The type of object being copied, which is inferred.</typeparam>
        /// <returns>The copy of the current <see cref="ValidationGroup"/> instance.</returns>
        public override T Clone<T>()
        {
            var result = base.Clone<ValidationGroup>();

            // begin clone properties

            result._name = _name;

            // clone collections
            if (_conditions != null)
            {
                // The copy's collection is cleared and refilled with clones of each item, so the
                // two groups share no conditions, controls or resource strings. Source collections
                // that were never created are skipped and so stay uncreated.
                result.Conditions.Clear();
                foreach (LogicalExpression child in _conditions)
                    result.Conditions.Add(child.Clone<LogicalExpression>());
            }

            if (_controls != null)
            {
                result.Controls.Clear();
                foreach (ValidationGroupControl child in _controls)
                    result.Controls.Add(child.Clone<ValidationGroupControl>());
            }

            if (_resourceStrings != null)
            {
                result.ResourceStrings.Clear();
                foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
                {
                    var value = (ResourceStrings)entry.Value;
                    result.ResourceStrings.Add(value.Culture, value.Clone<ResourceStrings>());
                }
            }

            // end clone properties

            return result as T;
        }
        #endregion
    }
}
