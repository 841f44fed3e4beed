/*
 * Holds the metadata for one control that takes part in a validation group: the referenced
 * control's guid and name, an instance guid, a required flag, a display name stored per UI
 * culture, and a lazily created collection of condition expressions. The object is persisted in
 * two ways, through the ISerializationInfo hooks OnLoad and OnSave and through the XML methods
 * ReadXml and WriteXml, and these two paths treat empty values differently. Clone and
 * UpdateClonedGuids copy the data and then remap the control and instance guids to their cloned
 * Control counterparts. The collection class creates items, reads and writes each item as a
 * ValidationGroupControl element, and finds items by their guid string.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// This object is contained by a <see cref="ValidationGroup"/> instance and serves as metadata about the 
    /// type of control in an infopath form that has validation requirements.
    /// </summary>
    public sealed class ValidationGroupControl : BaseObject
    {
        internal const string COLLECTION_NODE_NAME = "ValidationGroupControls";
        /// <summary>
        /// Element name used by the collection for each item, both when writing and when matching
        /// elements during reading.
        /// </summary>
        internal const string ITEM_NODE_NAME = "ValidationGroupControl";

        /// <summary>
        /// Null means no control is referenced; OnSave and UpdateGuids treat null and Guid.Empty
        /// alike, but WriteXml writes any non-null value, even Empty.
        /// </summary>
        private Guid? _controlGuid;
        private string _controlName;
        /// <summary>
        /// Created on first access through ResourceStrings; Clone checks this field directly so
        /// that cloning does not create an empty collection on the source.
        /// </summary>
        private ResourceStringsCollection _resourceStrings;
        /// <summary>
        /// Stays null until Conditions is read or ReadXml finds a Conditions element; OnSave,
        /// WriteXml and UpdateClonedGuids skip a null field.
        /// </summary>
        private SourceCode.Forms.Authoring.Filters.LogicalExpressionCollection _conditions;
        private bool _isRequired;
        /// <summary>
        /// Guid.Empty means unset; OnSave, WriteXml and UpdateGuids all skip it.
        /// </summary>
        private Guid _instanceGuid;

        /// <summary>
        /// Initializes an instance of <see cref="ValidationGroupControl"/>.
        /// </summary>
        public ValidationGroupControl()
        {
        }

        /// <summary>
        /// Gets or sets the system guid of the control (e.g. ManagedControl, InfoPathControl, and/or SmartForms Control)
        /// </summary>
        /// <value>The unique identifier.</value>
        public Guid? ControlGuid
        {
            get
            {
                return _controlGuid;
            }

            set
            {
                OnNotifyPropertyChanged(PropertyNames.ControlGuid, ref _controlGuid, (Guid?)value);
            }
        }

        /// <summary>
        /// Gets or sets the control's type name as supplied by the subsystem string. 
        /// </summary>
        /// <remarks>e.g. ManagedControl, InfoPathControl, and/or SmartForms Control</remarks>
        public string ControlName
        {
            get
            {
                return _controlName;
            }

            set
            {
                OnNotifyPropertyChanged(PropertyNames.ControlName, ref _controlName, value);
            }
        }

        /// <summary>
        /// Gets or sets the display name of the control (CurrentUICulture).
        /// </summary>
        /// <value>The display name.</value>
        public string ControlDisplayName
        {
            get
            {
                // The value is keyed by the current UI culture name, so a value set while
                // CurrentUICulture.Name is "en-US" is stored in the "en-US" slot and is not the
                // value read under another culture.
                return ResourceStrings[CultureInfo.CurrentUICulture.Name, "ControlDisplayName"];
            }

            set
            {
                ResourceStrings[CultureInfo.CurrentUICulture.Name, "ControlDisplayName"] = value;
            }
        }

        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                // Fails fast after disposal rather than building a new collection on a disposed
                // owner.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (_resourceStrings == null)
                {
                    // Created on demand with this object as its owner.
                    _resourceStrings = new ResourceStringsCollection(this);
                }

                return _resourceStrings;
            }
        }

        /// <summary>
        /// This guid represents the 1st instance of the control. used to identify which control should be used when filtering
        /// validation group execution. user's role's favor the 1st instance if one exists.
        /// </summary>
        public Guid InstanceGuid
        {
            get
            {
                return _instanceGuid;
            }

            set
            {
                OnNotifyPropertyChanged(PropertyNames.InstanceGuid, ref _instanceGuid, value);
            }
        }

        /// <summary>
        /// Gets or sets if the control should be required.
        /// </summary>
        public bool IsRequired
        {
            get
            {
                return _isRequired;
            }

            set
            {
                OnNotifyPropertyChanged(PropertyNames.IsRequired, ref _isRequired, value);
            }
        }

        /// <summary>
        /// Gets a collection of validation conditions.
        /// </summary>
        /// <seealso cref="SourceCode.Forms.Authoring.Filters.Where"/>
        public SourceCode.Forms.Authoring.Filters.LogicalExpressionCollection Conditions
        {
            get
            {
                // Any read of this property creates the collection, so merely reading Conditions
                // makes OnSave write an empty list afterwards.
                if (_conditions == null)
                {
                    _conditions = new SourceCode.Forms.Authoring.Filters.LogicalExpressionCollection(this);
                }

                return _conditions;
            }
        }

        /// <summary>
        /// Gets a <see cref="ValidationGroup"/> that this object is contained by.
        /// </summary>
        public ValidationGroup ValidationGroup
        {
            // The as-cast yields null when there is no container or the container is not a
            // ValidationGroup.
            get { return Container as ValidationGroup; }
        }

        /// <summary>
        /// returns the container's list if the container is of a valid type, otherwise returns null.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Exposes the owning group's Controls as the list this item belongs to; for any
                // other kind of container the result is null.
                if (Container != null && Container is ValidationGroup)
                    return (Container as ValidationGroup).Controls;
                else
                    return null;
            }
        }

        #region Persistance

        /// <summary>
        /// Called when the object is deserialized. Populates the object with data.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> interface to get the content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Base data is loaded first, then each property is assigned only when present, so
            // missing properties keep their current values.
            base.OnLoad(content);

            if (content.HasProperty(PropertyNames.IsRequired))
            {
                IsRequired = content.GetPropertyAsBoolean(PropertyNames.IsRequired);
            }

            if (content.HasProperty(PropertyNames.ControlGuid))
            {
                ControlGuid = content.GetPropertyAsGuid(PropertyNames.ControlGuid);
            }

            if (content.HasProperty(PropertyNames.ControlName))
            {
                ControlName = content.GetPropertyAsString(PropertyNames.ControlName);
            }

            if (content.HasProperty(PropertyNames.ControlDisplayName))
            {
                // Goes through the property, so the loaded name lands in the current UI culture
                // slot only.
                ControlDisplayName = content.GetPropertyAsString(PropertyNames.ControlDisplayName);
            }

            if (content.HasProperty(PropertyNames.Conditions))
            {
                // Reading Conditions here creates the collection if needed before it is filled.
                content.GetListProperty(PropertyNames.Conditions, Conditions);
            }

            if (content.HasProperty(PropertyNames.InstanceGuid))
            {
                InstanceGuid = content.GetPropertyAsGuid(PropertyNames.InstanceGuid);
            }
        }

        /// <summary>
        /// Called when the object is being saved or cloned. Populates the content object with data.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> interface to save content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // Base content is written before this object's own properties.
            base.OnSave(content);

            // Guid.Empty is treated as absent, so a ControlGuid of Guid.Empty is not saved, OnLoad
            // then skips it, and it comes back as null.
            if ((ControlGuid != null) && (ControlGuid != Guid.Empty))
            {
                content.SetProperty(PropertyNames.ControlGuid, ControlGuid.Value);
            }

            if (!string.IsNullOrEmpty(ControlName))
            {
                content.SetProperty(PropertyNames.ControlName, ControlName);
            }

            if (!string.IsNullOrEmpty(ControlDisplayName))
            {
                content.SetProperty(PropertyNames.ControlDisplayName, ControlDisplayName);
            }

            // Written unconditionally, so false is saved too.
            content.SetProperty(PropertyNames.IsRequired, IsRequired);

            if (_conditions != null)
            {
                // Saved whenever the collection exists, even if it is empty.
                content.SetListProperty(PropertyNames.Conditions, Conditions);
            }

            if (InstanceGuid != Guid.Empty)
            {
                content.SetProperty(PropertyNames.InstanceGuid, InstanceGuid);
            }
        }

        /// <summary>
        /// Called when the object is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guards against disposing twice; the fields are cleared only on the first call.
            if (!IsDisposed)
            {
                _controlGuid = null;
                _controlName = null;

                // Child conditions are disposed only on the managed path, but the reference is
                // dropped in both paths.
                if (disposing)
                {
                    if (_conditions != null)
                    {
                        _conditions.Dispose();
                    }
                }

                _conditions = null;
            }

            // The base is called even when already disposed, leaving repeat handling to it.
            base.Dispose(disposing);
        }

        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (reader == null)
            {
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            }

            // Attributes are read one by one; fields are set directly, so no change notification
            // is raised while loading.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case PropertyNames.ID:
                            // Sets this object's own identifier, which is separate from the
                            // referenced control's guid.
                            Guid = new Guid(reader.Value);
                            break;

                        case "ControlID":
                            // The XML attribute name differs from the property name used by
                            // OnSave; a malformed value makes the Guid constructor throw
                            // FormatException.
                            _controlGuid = new Guid(reader.Value);
                            break;

                        case PropertyNames.ControlName:
                            _controlName = reader.Value;
                            break;

                        case PropertyNames.ControlDisplayName:
                            // Uses the property, so the value is stored under the current UI
                            // culture.
                            ControlDisplayName = reader.Value;
                            break;

                        case PropertyNames.IsRequired:
                            // Lowercasing lets the "True" or "False" written by WriteXml parse:
                            // "True" becomes "true", which XmlConvert.ToBoolean accepts as true.
                            _isRequired = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;

                        case PropertyNames.InstanceID:
                            _instanceGuid = new Guid(reader.Value);
                            break;

                        default:
                            // Any unrecognised attribute is handed to the base class.
                            ReadXmlAttribute(reader);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                // Returns to the element node so that Name and IsEmptyElement below describe the
                // element, not the last attribute.
                reader.MoveToElement();
            }

            // The element name is kept to recognise the matching end tag among nested content.
            string end = reader.Name;
            // Captured before ReadStartElement, which moves the reader past the element.
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();

            // A self-closing element has no content and no end tag, so reading stops here.
            if (empty)
            {
                return;
            }

            // Loops until the end tag of this element; unknown children are skipped whole so the
            // loop always advances.
            while (!((reader.NodeType == XmlNodeType.EndElement) && reader.Name.Equals(end)))
            {
                switch (reader.Name)
                {
                    case PropertyNames.Conditions:
                        // A fresh collection replaces any existing one, so XML content is not
                        // merged with earlier conditions.
                        _conditions = new SourceCode.Forms.Authoring.Filters.LogicalExpressionCollection(this);
                        _conditions.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Consumes this element's end tag, leaving the reader on the next sibling for the
            // collection loop.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only attributes and child content; the caller writes the enclosing element, as
        /// the collection's WriteXml does.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (writer == null)
            {
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
            }

            // The object's own identifier is always written, even when empty.
            writer.WriteAttributeString(PropertyNames.ID, Guid.ToString());

            if (_controlGuid != null)
            {
                // Any non-null value is written, including Guid.Empty, unlike OnSave.
                writer.WriteAttributeString("ControlID", _controlGuid.ToString());
            }

            if (!string.IsNullOrEmpty(_controlName))
            {
                writer.WriteAttributeString(PropertyNames.ControlName, _controlName);
            }

            if (!string.IsNullOrEmpty(ControlDisplayName))
            {
                writer.WriteAttributeString(PropertyNames.ControlDisplayName, ControlDisplayName);
            }

            if (_instanceGuid != Guid.Empty)
            {
                writer.WriteAttributeString(PropertyNames.InstanceID, _instanceGuid.ToString());
            }

            // bool.ToString yields "True" or "False", which ReadXml lowercases before parsing.
            writer.WriteAttributeString(PropertyNames.IsRequired, _isRequired.ToString());

            // Base attributes follow this object's own attributes, still before any child element
            // is written.
            WriteXmlAttributes(writer);

            // An empty conditions collection is omitted here, whereas OnSave writes it.
            if ((_conditions != null) && (_conditions.Count > 0))
            {
                writer.WriteStartElement(PropertyNames.Conditions);
                _conditions.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Called to inspect the object and validate its property constraints.
        /// </summary>
        /// <returns>A collection of <see cref="ValidationError"/>s.</returns>
        protected override ValidationErrorCollection Validate()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            ValidationErrorCollection errors = base.Validate();

            // Checks this object's own identifier, not ControlGuid; an empty one adds an error
            // alongside any from the base.
            if (Guid.Equals(Guid.Empty))
            {
                errors.Add(new ValidationError(Resources.ValidationValidationGroupControlGuidNullOrEmpty, false, this, "ValidationValidationGroupControlGuidNullOrEmpty"));
            }

            return errors;
        }

        /// <summary>
        /// Each guid is mapped to its cloned counterpart: when GetClonedInstance returns a Control
        /// for the old guid, the field takes that control's Guid, and a null result leaves the
        /// field unchanged.
        /// </summary>
        private void UpdateGuids()
        {
            if ((_controlGuid != null) && (_controlGuid != Guid.Empty))
            {
                Control control = GetClonedInstance<Control>(_controlGuid.Value);

                if (control != null)
                {
                    _controlGuid = control.Guid;
                }
            }

            if (_instanceGuid != Guid.Empty)
            {
                Control control = GetClonedInstance<Control>(_instanceGuid);

                if (control != null)
                {
                    _instanceGuid = control.Guid;
                }
            }
        }

        /// <summary>
        /// Called by the Importer after the object has been cloned.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            // Condition expressions are remapped first, then this object's own control and
            // instance guids.
            if (_conditions != null)
            {
                foreach (SourceCode.Forms.Authoring.Filters.LogicalExpression expression in _conditions)
                {
                    expression.UpdateClonedGuids();
                }
            }

            UpdateGuids();
        }

        /// <summary>
        /// altered to perform a deep clone of the control, including sub-collections.
        /// </summary>
        public override T Clone<T>()
        {
            // The base clone is extended field by field, because the private fields and child
            // collections need explicit copying.
            ValidationGroupControl clone = base.Clone<ValidationGroupControl>();

            clone._isRequired = IsRequired;
            clone._controlGuid = _controlGuid;
            clone._controlName = _controlName;

            // Resource strings are copied only if the source created them; the clone's set is
            // cleared and each culture entry is cloned so the two objects share no entries.
            if (_resourceStrings != null)
            {
                clone.ResourceStrings.Clear();

                foreach (PersistableObjectDictionaryEntry item in _resourceStrings)
                {
                    ResourceStrings resourceString = (ResourceStrings) item.Value;

                    clone.ResourceStrings.Add(resourceString.Culture, resourceString.Clone<ResourceStrings>());
                }
            }
            
            clone._instanceGuid = _instanceGuid;

            // Runs after both guids are copied so that the clone points at cloned controls where
            // such controls can be found.
            clone.UpdateGuids();

            if (_conditions != null)
            {
                // The clone's conditions are cleared and then filled with cloned expressions, so
                // edits to the copy do not affect the source.
                clone.Conditions.Clear();

                foreach (SourceCode.Forms.Authoring.Filters.LogicalExpression expression in _conditions)
                {
                    clone.Conditions.Add(expression.Clone<SourceCode.Forms.Authoring.Filters.LogicalExpression>());
                }
            }

            return clone as T;
        }
    }

    /// <summary>
    /// This object is a collection of <see cref="ValidationGroupControl"/>s.
    /// </summary>
    public sealed class ValidationGroupControlCollection : PersistableObjectCollectionBase<ValidationGroup, ValidationGroupControl>
    {
        /// <summary>
        /// Internal ctor to prevent manual instantiation.
        /// </summary>
        /// <param name="parent">The parent type.</param>
        internal ValidationGroupControlCollection(ValidationGroup parent) : base(parent) { }

        /// <summary>
        /// Creates a new <see cref="ValidationGroupControl"/>.
        /// </summary>
        public ValidationGroupControl Add()
        {
            // The new item is added before it is returned, so the caller gets an instance that is
            // already in the collection.
            ValidationGroupControl item = new ValidationGroupControl();

            Add(item);

            return item;
        }

        #region Persistance

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            }

            // Existing items are removed first, so reading replaces the contents rather than
            // appending to them.
            Clear();

            // Captured before ReadStartElement, which moves past the wrapper element.
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (empty)
            {
                return;
            }

            // Each item's ReadXml consumes its own end tag, so the first end element reached here
            // is the wrapper's.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(ValidationGroupControl.ITEM_NODE_NAME))
                {
                    ValidationGroupControl control = new ValidationGroupControl();
                    control.ReadXml(reader);
                    Add(control);
                }
                else
                {
                    // Other nodes, including any unrecognised elements, are skipped whole so the
                    // loop keeps advancing.
                    reader.Skip();
                }
            }

            // Consumes the wrapper's end tag.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes one element per item; the wrapper element is left to the caller.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
            }

            foreach (ValidationGroupControl item in this)
            {
                writer.WriteStartElement(ValidationGroupControl.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        /// <summary>
        /// overriden to match controls based upon their Guids, as supplied.
        /// </summary>
        /// <param name="name">a string
        /// encoding of another guid to identify a control based upon.</param>
        /// <returns>a INDEX value iff found. otherwise a -1 to indicate it wasn't.</returns>
        protected override int GetItemIndexByName(string name)
        {
            // Linear scan that returns the first match, so with duplicate guids the lowest index
            // wins.
            for (int i = 0; i < Count; ++i)
            {
                // Matches on the item's own Guid, not ControlGuid; the comparison ignores case, so
                // an uppercase form of the guid still matches the lowercase text that
                // Guid.ToString produces.
                if (this[i].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
