/*
 * Describes one data source of a view. It holds a name; the type, ID, name, version and display
 * name of the object the data comes from; and a context type and ID that tie the source to the
 * view or to a control. Fields, properties, design properties and localized strings live in
 * collections that are created on first access. The state round-trips through two formats,
 * ISerializationInfo in OnLoad/OnSave and XML attributes plus child elements in ReadXml/WriteXml,
 * and the two differ in what they omit. Clone copies the raw fields, deep-copies each collection
 * and redirects a control context to the cloned control.
 */
using System;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents the source of data for one or more <see cref="View"/> instances.
    /// </summary>
    public sealed class Source : BaseObject, IPropertyContainer
    {
        /// <summary>
        /// Element names for the XML form; SourceCollection wraps each source in an ITEM_NODE_NAME
        /// element, and WriteXml writes only attributes and children inside it.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "Sources";
        internal const string ITEM_NODE_NAME = "Source";

        string _name;
        ViewSourceType _sourceType;
        string _sourceID;
        string _sourceName;
        /// <summary>
        /// Kept non-negative by the full constructor only; the setter and both readers accept any
        /// integer.
        /// </summary>
        int _sourceVersion;
        ViewSourceContextType _contextType;
        /// <summary>
        /// Holds the raw value; the ContextID getter hides an empty GUID as null, while Clone,
        /// UpdateGuids and Dispose work on this field directly.
        /// </summary>
        string _contextID;

        FieldCollection _fields;
        PropertyCollection _properties;
        PropertyCollection _designProperties;

        ResourceStringsCollection _resourceStrings;

        /// <summary>
        /// Leaves every field unset; SourceCollection.ReadXml creates sources this way and then
        /// fills them with ReadXml.
        /// </summary>
        public Source()
        {
        }

        /// <summary>
        /// Shortest form. For sourceID "Orders" the source is named "PrimarySource", with version
        /// 0, context type Primary and context ID "Orders", since the source ID doubles as the
        /// context ID.
        /// </summary>
        public Source(ViewSourceType sourceType, String sourceID)
            : this(@"PrimarySource", sourceType, sourceID, 0, ViewSourceContextType.Primary, sourceID)
            { 
            }

        public Source(String name, ViewSourceType sourceType, String sourceID)
            : this(name, sourceType, sourceID, 0, ViewSourceContextType.Primary, sourceID)
            { 
            }

        /// <summary>
        /// Like the overload above, but also carries the source name and display name through to
        /// the full constructor.
        /// </summary>
        public Source(String name, String sourceName, String sourceDisplayName, ViewSourceType sourceType, String sourceID)
            : this(name, sourceName, sourceDisplayName, sourceType, sourceID, 0, ViewSourceContextType.Primary, sourceID)
            { 
            }

        public Source(String name, ViewSourceType sourceType, String sourceID, int sourceVersion)
            : this(name, sourceType, sourceID, sourceVersion, ViewSourceContextType.Primary, sourceID)
            { 
            }

        public Source(String name, ViewSourceType sourceType, String sourceID, ViewSourceContextType contextType, String contextID)
            : this(name, sourceType, sourceID, 0, contextType, contextID)
            { 
            }

        /// <summary>
        /// Passes null for the source name and display name; the full constructor still sends both
        /// through their setters.
        /// </summary>
        public Source(String name, ViewSourceType sourceType, String sourceID, int sourceVersion, ViewSourceContextType contextType, String contextID)
            : this(name, null, null, sourceType, sourceID, sourceVersion, contextType, contextID)
            {  
            }

        /// <summary>
        /// Every overload ends here. Arguments are checked before any state changes: name, sourceID
        /// and contextID must be non-null and non-empty, and sourceVersion must be at least 0.
        /// Values are then assigned through the public setters, so name processing and change
        /// notification apply, and SetModified(false) is called only after all setters have run.
        /// </summary>
        public Source(String name, String sourceName, String sourceDisplayName, ViewSourceType sourceType, String sourceID, int sourceVersion, ViewSourceContextType contextType, String contextID)
        {
            if (name == null)
                throw new ArgumentNullException("name", SR.GetString("ErrorArgumentNull", "name"));
            if (name.Length == 0)
                throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "name"));

            if (sourceID == null)
                throw new ArgumentNullException("sourceID", SR.GetString("ErrorArgumentNull", "sourceID"));
            if (sourceID.Length == 0)
                throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "sourceID"));

            if (sourceVersion < 0)
                throw new ArgumentOutOfRangeException(SR.GetString("ErrorArgumentOutOfRange", "sourceVersion"));

            if (contextID == null)
                throw new ArgumentNullException("contextID", SR.GetString("ErrorArgumentNull", "contextID"));
            if (contextID.Length == 0)
                throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "contextID"));

            Name = name;
            SourceID = sourceID;
            SourceName = sourceName;
            SourceDisplayName = sourceDisplayName;
            SourceType = sourceType;
            SourceVersion = sourceVersion;
            ContextType = contextType;
            ContextID = contextID;

            SetModified(false);
        }

        /// <summary>
        /// Gets the <see cref="View"/> that inherits from this source.
        /// </summary>
        /// <returns>A <see cref="View"/>, or null if this source does not belong to a view.</returns>
        public View View
        {
            // Null when the container is anything other than a View, including when there is no
            // container.
            get { return Container as View; }
        }

        /// <summary>
        /// Gets or sets the name of this source.
        /// </summary>
        /// <remarks>
        /// The name must belong to the class of items that are valid C# identifiers. All alias names must be unique within the scope of a view.
        /// </remarks>
        /// <exception cref="ArgumentException">Thrown when value does not satisfy all identifier requirements.</exception>
        public String Name
        {
            get { return _name; }
            set
            {
                // Validate identifier format
                var name = NameHelper.ProcessName(value);

                // The processed name, not the raw value, is what gets stored; the backing field is
                // passed by reference so the helper can assign it.
                OnNotifyPropertyChanged("Name", ref _name, name);
            }
        }

        /// <summary>
        /// Gets or sets the type of object that this source is based on.
        /// </summary>
        public ViewSourceType SourceType
        {
            get { return _sourceType; }
            set { OnNotifyPropertyChanged("SourceType", ref _sourceType, value); }
        }

        /// <summary>
        /// Gets or sets the id of an object such as a view, table, process, control, or business entity.
        /// </summary>
        public String SourceID
        {
            get { return _sourceID; }
            set { OnNotifyPropertyChanged("SourceID", ref _sourceID, value); }
        }

        /// <summary>
        /// Gets or sets the name of an object such as a view, table, process, or business entity.
        /// </summary>
        /// <remarks>
        /// The Name must belong to the class of items that are valid C# identifiers.
        /// </remarks>
        public String SourceName
        {
            get { return _sourceName; }
            set
            {
                // Validate identifier format
                var name = NameHelper.ProcessName(value);

                OnNotifyPropertyChanged("SourceName", ref _sourceName, name);
            }
        }

        /// <summary>
        /// Gets or sets the friendly display name of an object such as a view, table, process, or business entity.
        /// </summary>
        public String SourceDisplayName
        {
            // Has no backing field. The display name is kept in ResourceStrings under the current
            // UI culture's name, so a value set under one culture can read back differently under
            // another. Using it on a disposed source throws, because ResourceStrings does.
            get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"]; }
            set 
            { 
                var name = NameHelper.ProcessDisplayName(value);
                
                ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"] = name;
            }
        }

        /// <summary>
        /// Gets or sets the version of an object such as a view, table, process, control, or business entity.
        /// </summary>
        public int SourceVersion
        {
            get { return _sourceVersion; }
            set { OnNotifyPropertyChanged("SourceVersion", ref _sourceVersion, value); }
        }

        public ViewSourceContextType ContextType
        {
            get { return _contextType; }
            set { OnNotifyPropertyChanged("ContextType", ref _contextType, value); }
        }

        public String ContextID
        {
            // An ID that GuidHelper.IsEmptyGuid reports as an empty GUID reads back as null, and
            // OnSave and WriteXml both see that null.
            get { return GuidHelper.IsEmptyGuid(_contextID) ? null : _contextID; }
            set { OnNotifyPropertyChanged("ContextID", ref _contextID, value); }
        }

        /// <summary>
        /// Gets whether this source is the Primary source in the <see cref="Sources"/> collection.
        /// </summary>
        public bool IsPrimary
        {
            // Decided by the context type alone, not by position in the collection.
            get { return _contextType == ViewSourceContextType.Primary; }
        }

        /// <summary>
        /// Gets the collection of fields that inherit from this source.
        /// </summary>
        public FieldCollection Fields
        {
            get
            {
                // Fields, Properties, DesignProperties and ResourceStrings follow one pattern:
                // they throw once disposed, and otherwise create the collection with this source
                // as owner on first use and return the same instance afterwards.
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

                if (_fields == null)
                    _fields = new FieldCollection(this);
                return _fields;
            }
        }

        /// <summary>
        /// Gets the collection of properties that are owned by this source.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

                if (_properties == null)
                    _properties = new PropertyCollection(this);
                return _properties;
            }
        }

        /// <summary>
        /// Gets the collection of design properties that are owned by this source.
        /// </summary>
        public PropertyCollection DesignProperties
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

                if (_designProperties == null)
                    _designProperties = new PropertyCollection(this);
                return _designProperties;
            }
        }

        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

                if (_resourceStrings == null)
                    _resourceStrings = new ResourceStringsCollection(this);
                return _resourceStrings;
            }
        }

        /// <summary>
        /// Identifies an <see cref="IEnumerable"/> to use as the "ContainedList" of this source.
        /// </summary>
        /// <returns>Returns null if source does not have a <see cref="View"/> as a container.</returns>
        protected override System.Collections.IEnumerable ContainedList
        {
            // Returns the owning view's Sources collection, or null when the source is not held by
            // a view.
            get { return Container is View ? (Container as View).Sources : null;}
        }

        #region IPersistable
        protected override void OnLoad(ISerializationInfo content)
        {
            // Each value is applied only when the content holds it, so missing properties keep
            // their current values. Values go through the setters, so names are processed again on
            // load, and list properties fill the collections that the getters create when needed.
            base.OnLoad(content);

            if (content.HasProperty("Name"))
                Name = content.GetPropertyAsString("Name");

            // Context/View relationship info
            if (content.HasProperty("ContextType"))
                ContextType = EnumParser<ViewSourceContextType>.Parse(content.GetPropertyAsString("ContextType"), true);
            if (content.HasProperty("ContextID"))
                ContextID = content.GetPropertyAsString("ContextID");

            // Source object info
            if (content.HasProperty("SourceType"))
                SourceType = EnumParser<ViewSourceType>.Parse(content.GetPropertyAsString("SourceType"), true);
            if (content.HasProperty("SourceID"))
                SourceID = content.GetPropertyAsString("SourceID");
            if (content.HasProperty("SourceName"))
                SourceName = content.GetPropertyAsString("SourceName");
            if (content.HasProperty("SourceDisplayName"))
                SourceDisplayName = content.GetPropertyAsString("SourceDisplayName");
            if (content.HasProperty("SourceVersion"))
                SourceVersion = content.GetPropertyAsInteger("SourceVersion");

            if (content.HasProperty("Properties"))
                content.GetListProperty("Properties", Properties);
            if (content.HasProperty("DesignProperties"))
                content.GetListProperty("DesignProperties", DesignProperties);
            if (content.HasProperty("Fields"))
                content.GetListProperty("Fields", Fields);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!String.IsNullOrEmpty(Name))
                content.SetProperty("Name", Name);

            // Save context/view relationship info
            content.SetProperty("ContextType", ContextType.ToString());
            // ContextType and SourceType are always written, and ContextID is written even when
            // the getter has turned an empty GUID into null.
            content.SetProperty("ContextID", ContextID);

            // Save source info
            content.SetProperty("SourceType", SourceType.ToString());
            if (!String.IsNullOrEmpty(SourceID))
                content.SetProperty("SourceID", SourceID);
            if (!String.IsNullOrEmpty(SourceName))
                content.SetProperty("SourceName", SourceName);
            if (!String.IsNullOrEmpty(SourceDisplayName))
                content.SetProperty("SourceDisplayName", SourceDisplayName);
            // Always true for versions set by the constructor, so version 0 is saved here, whereas
            // WriteXml omits it; version 3 would be saved by both.
            if (SourceVersion >= 0)
                content.SetProperty("SourceVersion", SourceVersion);

            // Lists are checked through the fields rather than the getters, so saving never
            // creates empty collections.
            if (_properties != null && _properties.Count > 0)
                content.SetListProperty("Properties", Properties);
            if (_designProperties != null && _designProperties.Count > 0)
                content.SetListProperty("DesignProperties", DesignProperties);
            if (_fields != null && _fields.Count > 0)
                content.SetListProperty("Fields", Fields);
        }

        /// <summary>
        /// Disposes of this source.
        /// </summary>
        /// <param name="disposing">Whether this source is being disposed of explicitly or by the CLR.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the first call does any work. String references are dropped in every case, but
            // the inner collections are disposed only when disposing is true; the fields,
            // properties and design properties references are then nulled either way.
            if (!IsDisposed)
            {
                // Release string fields held as references.
                _contextID = null;
                _sourceID = null;
                _sourceName = null;
                _name = null;

                if (disposing)
                {
                    // Release inner objects
                    if (_properties != null) _properties.Dispose();
                    if (_designProperties != null) _designProperties.Dispose();
                    if (_fields != null) _fields.Dispose();
                    if (_resourceStrings != null) _resourceStrings.Dispose();
                }
                _fields = null;
                _designProperties = null;
                _properties = null;
            } 

            base.Dispose(disposing);
        }
        #endregion

        #region IXmlSerializable

        internal void ReadXml(XmlReader reader)
        {
            // Attributes are read first, so the reader must be on the start element. Parse
            // failures propagate: an ID not in GUID form fails in the Guid constructor, and a
            // non-numeric SourceVersion fails in Convert.ToInt32. Unknown attributes go to
            // ReadXmlAttribute.
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            Guid = new Guid(reader.Value);
                            break;

                        // Context/view relationship info
                        case "ContextType":
                            ContextType = EnumParser<ViewSourceContextType>.Parse(reader.Value, true);
                            break;
                        case "ContextID":
                            ContextID = reader.Value;
                            break;

                        // Source info
                        case "SourceName":
                            SourceName = reader.Value;
                            break;
                        case "SourceDisplayName":
                            SourceDisplayName = reader.Value;
                            break;
                        case "SourceType":
                            SourceType = EnumParser<ViewSourceType>.Parse(reader.Value, true);
                            break;
                        case "SourceID":
                            SourceID = reader.Value;
                            break;
                        case "SourceVersion":
                            SourceVersion = Convert.ToInt32(reader.Value);
                            break;

                        default:
                            ReadXmlAttribute(reader);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Moves the reader from the last attribute back to the element, so IsEmptyElement
                // and ReadStartElement below act on the element itself.
                reader.MoveToElement();
            }

            // Capture the element name so that we only move beyond the end element when we are done reading.
            string elementName = reader.Name;
            // Checked before ReadStartElement. An empty element has no children and no end tag, so
            // the method stops right after the start tag.
            bool alreadyAtEndElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (alreadyAtEndElement)
                return;

            // Loops until the end tag whose name matches this element. Each case must move the
            // reader forward, either by reading the child or by skipping it, for the loop to end.
            while (!reader.NodeType.Equals(XmlNodeType.EndElement) || !reader.Name.Equals(elementName))
            {
                switch (reader.Name)
                {
                    case "Name":
                        Name = reader.ReadElementString();
                        break;
                    case "Fields":
                        // Each collection element replaces any existing collection with a new one
                        // rather than adding to it.
                        _fields = new FieldCollection(this);
                        _fields.ReadXml(reader);
                        break;
                    case "Properties":
                        _properties = new PropertyCollection(this);
                        _properties.ReadXml(reader);
                        break;
                    case "DesignProperties":
                        _designProperties = new PropertyCollection(this);
                        _designProperties.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes into an element that the caller has already opened and will close, as
        /// SourceCollection.WriteXml does. All attributes, including the extended ones from
        /// WriteXmlAttributes, must come before the first child element, because XmlWriter cannot
        /// add attributes once content has started.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (writer == null)
                throw new ArgumentNullException("writer");

            // Save the ID of the source
            writer.WriteAttributeString("ID", Guid.ToString());
            
            // Save the source info
            writer.WriteAttributeString("SourceType", SourceType.ToString());
            if (!String.IsNullOrEmpty(SourceID))
                writer.WriteAttributeString("SourceID", SourceID);
            if (!String.IsNullOrEmpty(SourceName))
                writer.WriteAttributeString("SourceName", SourceName);
            if (!String.IsNullOrEmpty(SourceDisplayName))
                writer.WriteAttributeString("SourceDisplayName", SourceDisplayName);
            // Version 0 is left out; a new Source filled by ReadXml then keeps its default of 0.
            if (SourceVersion != 0)
                writer.WriteAttributeString("SourceVersion", SourceVersion.ToString());

            // Save context-view relationship
            if (!String.IsNullOrEmpty(ContextID))
            {
                // ContextType is written only together with a non-empty ContextID. A source whose
                // context ID is empty or an empty GUID is written without it, and reading that XML
                // leaves ContextType at the reading object's current value.
                writer.WriteAttributeString("ContextType", ContextType.ToString());
                writer.WriteAttributeString("ContextID", ContextID);
            }

            // Write attributes for any extended properties. Content is written below
            WriteXmlAttributes(writer);

            // Uses the backing field and writes Name as a child element, not an attribute; ReadXml
            // reads it back with ReadElementString.
            if (!String.IsNullOrEmpty(_name))
                writer.WriteElementString("Name", _name);

            if (_properties != null && _properties.Count > 0)
            {
                writer.WriteStartElement("Properties");
                _properties.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_designProperties != null && _designProperties.Count > 0)
            {
                writer.WriteStartElement("DesignProperties");
                _designProperties.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_fields != null && _fields.Count > 0)
            {
                writer.WriteStartElement("Fields");
                _fields.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Gets a <see cref="ValidationErrorCollection"/> that caontains <see cref="ValidationError"/> instances that result from validation failures of this source.
        /// </summary>
        /// <returns>A <see cref="ValidationErrorCollection"/> with descriptive validation errors.</returns>
        protected override ValidationErrorCollection Validate()
        {
            // Adds two checks to the base errors: the source must have a non-empty Guid and a
            // non-empty Name.
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            ValidationErrorCollection errors = base.Validate();

            if (Guid.Equals(Guid.Empty))
                errors.Add(new ValidationError(Resources.ValidationSourceGuidNullOrEmpty, false, this, "ValidationSourceGuidNullOrEmpty"));

            if (String.IsNullOrEmpty(Name))
                errors.Add(new ValidationError(Resources.ValidationSourceNameNullOrEmpty, false, this, "ValidationSourceNameNullOrEmpty"));

            return errors;
        }

        private void UpdateGuids()
        {
            // Only Association and External contexts point at a control. Their context ID is
            // parsed as a GUID, which throws if it is null or not in GUID form. If
            // GetClonedInstance finds a control for it, the context ID is replaced with that
            // control's Guid; otherwise it is kept. Other context types keep their ID unchanged.
            switch (_contextType)
            {
                    // Source is bound to a control - point the context at the cloned control
                case ViewSourceContextType.Association:
                case ViewSourceContextType.External:
                {
                    Control control = GetClonedInstance<Control>(new Guid(_contextID));
                    if (control != null)
                        _contextID = control.Guid.ToString();
                    break;
                }
                default:
                    break;
            }
        }

        internal override void UpdateClonedGuids()
        {
            // Child fields, properties and design properties update their own references first,
            // and then the source redirects its context ID.
            if (_fields != null)
                foreach (Field field in _fields)
                    field.UpdateClonedGuids();

            if (_properties != null)
                foreach (Property prop in _properties)
                    prop.UpdateClonedGuids();

            if (_designProperties != null)
                foreach (Property designProp in DesignProperties)
                    designProp.UpdateClonedGuids();

            UpdateGuids();
        }

        public override T Clone<T>()
        {
            // Scalar fields are copied directly, bypassing the setters, so no name processing or
            // change notification runs, and the raw context ID is kept even when it is an empty
            // GUID.
            var source = base.Clone<Source>();
            source._name = _name;
            source._sourceType = _sourceType;
            source._sourceID = _sourceID;
            source._sourceName = _sourceName;
            source._sourceVersion = _sourceVersion;
            source._contextType = _contextType;
            source._contextID = _contextID;

            // Runs on the clone right away, so a clone of a control-bound source already points at
            // the cloned control whenever GetClonedInstance finds one.
            source.UpdateGuids();

            // Each collection is cloned only when the original has created it. The clone's
            // collection is cleared first and then filled with clones of each item, so the two
            // sources never share items.
            if (_fields != null)
            {
                source.Fields.Clear();
                foreach (Field field in _fields)
                    source.Fields.Add(field.Clone<Field>());
            }

            if (_properties != null)
            {
                source.Properties.Clear();
                foreach (Property p in _properties)
                    source.Properties.Add(p.Clone<Property>());
            }

            if (_designProperties != null)
            {
                source.DesignProperties.Clear();
                foreach (Property p in _designProperties)
                    source.DesignProperties.Add(p.Clone<Property>());
            }

            if (_resourceStrings != null)
            {
                source.ResourceStrings.Clear();
                foreach (PersistableObjectDictionaryEntry r in _resourceStrings)
                {
                    // Entries are cloned one per culture and keyed by each entry's Culture, so
                    // every localized display name carries over.
                    var rs = (ResourceStrings)r.Value;
                    source.ResourceStrings.Add(rs.Culture, rs.Clone<ResourceStrings>());
                }
            }

            return (source as T);
        }
    }
}
