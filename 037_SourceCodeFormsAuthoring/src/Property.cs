using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a name/value design property object that is contained in a <see cref="PropertyCollection"/>.
    /// </summary>
    [DebuggerDisplay("{Name} = {Value}, Container={Container}")]
    public sealed class Property : BaseObject
    {
        #region Consts

        /// <summary>
        /// Element names for property collections and items. DesignProperties and Properties are
        /// the two collection wrappers.
        /// </summary>
        internal const string COLLECTION_NODE_NAME_DESIGN = "DesignProperties";
        internal const string COLLECTION_NODE_NAME = "Properties";
        internal const string ITEM_NODE_NAME = "Property";
        internal const string NAME_NODE_NAME = "Name";
        internal const string VALUE_NODE_NAME = "Value";
        internal const string SOURCE_PROPERTY_VALUE = "Source";
        /// <summary>
        /// Together with SOURCE_PROPERTY_VALUE and SPACE, this forms the prefix that marks a value
        /// holding source mapping XML.
        /// </summary>
        internal const string LESS_THAN_ENCODED_TAG = "<";
        internal const string SPACE = " ";

        #endregion

        private string _name;
        private string _displayValue;
        private string _nameValue;
        private string _value;

        /// <summary>
        /// Creates a new instance of a <see cref="Property"/> value/pair collection object.
        /// </summary>
        public Property()
        {
        }

        /// <summary>
        /// Creates a new instance of a <see cref="Property"/> value/pair with the specified <i>name</i> and <i>value</i>.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property to be stored in that name.</param>
        /// <exception cref="ArgumentNullException">If <b>name</b> is null</exception>
        /// <exception cref="ArgumentException">If name is empty.</exception>
        public Property(string name, string value)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            // An empty name is rejected here. The parameterless constructor and the Name setter do
            // not check it; Validate reports it instead.
            if (name.Equals(string.Empty))
                throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "name"));

            this.Name = name;
            this.Value = value;

            // A newly constructed property starts unmodified, even though setting Name and Value
            // above raised change notifications.
            this.SetModified(false);
        }

        /// <summary>
        /// Creates a new instance of a <see cref="Property"/> with the specified parameters.
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <param name="value">The value of the property to be stored in that name.</param>
        /// <param name="nameValue">The (optional) string value that relates to the actual value this eventing property contains.</param>
        /// <param name="displayValue">The (optional) 'label' text that can be displayed instead of the actual value when there is a live database connection. For example when a <see cref="Field"/>
        /// is referenced, the <i>displayValue</i> will be the text of the field display label as opposed to its numeric FieldID value.</param>
        public Property(string name, string value, string nameValue, string displayValue)
            : this(name, value)
        {
            // Set after the base constructor has already marked the property unmodified, so a
            // non-null displayValue or nameValue may mark it modified again.
            this.DisplayValue = displayValue;
            this.NameValue = nameValue;
        }

        /// <summary>
        /// The name of the property value.
        /// </summary>
        /// <remarks>
        /// <para>Use the name property to identify the property using a meaningful non-case sensitive name. This allows you to
        /// group properties together or create ones which are of different data types, eg. Name = &quot;age&quot; Value = &quot;25&quot;</para>
        /// </remarks>
        public string Name
        {
            get { return _name; }
            set
            {
                this.OnNotifyPropertyChanged(NAME_NODE_NAME, ref _name, value);
            }
        }

        /// <summary>
        /// The value stored in the name
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                this.OnNotifyPropertyChanged(VALUE_NODE_NAME, ref _value, value);
            }
        }

        /// <summary>
        /// The (optional) string value that relates to the actual value this property contains.
        /// </summary>
        public string NameValue
        {
            get { return _nameValue; }

            set
            {
                this.OnNotifyPropertyChanged("NameValue", ref _nameValue, value);
            }
        }

        /// <summary>
        /// The (optional) 'label' text that can be displayed instead of the actual value when there is a 
        /// live database connection. For example when a <see cref="Field"/> is referenced, the <i>displayValue</i> 
        /// will be the text of the field display label as opposed to its numeric FieldID value.
        /// </summary>
        public string DisplayValue
        {
            get { return _displayValue; }
            set
            {
                this.OnNotifyPropertyChanged("DisplayValue", ref _displayValue, value);
            }
        }

        /// <summary>
        /// The immediate container list items enumeration for the <see cref="Property"/> value pair.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (Container != null)
                {
                    if (Container is Eventing.Event)
                        return (Container as Eventing.Event).Properties;
                    else if (Container is Eventing.State)
                        return (Container as Eventing.State).Properties;
                    else if (Container is Control)
                        return (Container as Control).Properties;
                }

                return null;
            }
        }

        /// <summary>
        /// Populates the object with specific serialization data.
        /// </summary>
        /// <param name="content">The serialization information to retrieve data from.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty(NAME_NODE_NAME))
                this.Name = content.GetPropertyAsString(NAME_NODE_NAME);

            if (content.HasProperty("DisplayValue"))
                this.DisplayValue = content.GetPropertyAsString("DisplayValue");

            if (content.HasProperty("NameValue"))
                this.NameValue = content.GetPropertyAsString("NameValue");

            if (content.HasProperty(VALUE_NODE_NAME))
                this.Value = content.GetPropertyAsString(VALUE_NODE_NAME);
        }

        /// <summary>
        /// Persists the object to the specified <see cref="ISerializationInfo"/> implementation.
        /// </summary>
        /// <param name="content">The serialization information to populate.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty strings are treated like null and are not saved, so they load back as null.
            if (!string.IsNullOrEmpty(Name))
                content.SetProperty(NAME_NODE_NAME, Name);

            if (!string.IsNullOrEmpty(DisplayValue))
                content.SetProperty("DisplayValue", DisplayValue);

            if (!string.IsNullOrEmpty(NameValue))
                content.SetProperty("NameValue", NameValue);

            if (!string.IsNullOrEmpty(Value))
                content.SetProperty(VALUE_NODE_NAME, Value, true);
        }

        #region Xml Methods

        internal void ReadXml(XmlReader reader)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Each field can come from an attribute or from a child element. When both are
            // present, the child element is read later and wins.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case NAME_NODE_NAME:
                            this.Name = reader.Value;
                            break;
                        case "DisplayValue":
                            this.DisplayValue = reader.Value;
                            break;
                        case "NameValue":
                            this.NameValue = reader.Value;
                            break;
                        case VALUE_NODE_NAME:
                            this.Value = reader.Value;
                            break;
                        default:
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // The property element's name is captured so the loop stops at its own end tag.
            string containerNodeName = reader.Name;
            bool emptyContainer = reader.IsEmptyElement;
            reader.ReadStartElement(); // Read past the container element

            // A self-closing element carries only attributes, so there is no end tag to consume.
            if (emptyContainer)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != containerNodeName)
            {
                switch (reader.Name)
                {
                    case NAME_NODE_NAME:
                        // ReadElementString reads simple text content only; it throws if the
                        // element contains child elements.
                        this.Name = reader.ReadElementString();
                        break;
                    case "DisplayValue":
                        this.DisplayValue = reader.ReadElementString();
                        break;
                    case "NameValue":
                        this.NameValue = reader.ReadElementString();
                        break;
                    case VALUE_NODE_NAME:
                        this.Value = reader.ReadElementString();
                        break;
                    default:
                        // Unknown child elements are skipped whole, so newer content does not stop
                        // the read.
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement(); // consume the end tag
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Base attributes are written first, because XmlWriter rejects attributes once child
            // elements have been written.
            base.WriteXmlAttributes(writer);

            // Null or empty values are omitted, so they read back as null.
            if (!string.IsNullOrEmpty(Name))
                writer.WriteElementString(NAME_NODE_NAME, Name);

            if (!string.IsNullOrEmpty(DisplayValue))
                writer.WriteElementString("DisplayValue", DisplayValue);

            if (!string.IsNullOrEmpty(NameValue))
                writer.WriteElementString("NameValue", NameValue);

            if (!string.IsNullOrEmpty(Value))
            {
                // A value made only of whitespace gets xml:space="preserve" so XML readers keep
                // it. For example, "  " still reads back as "  ".
                if (!string.IsNullOrEmpty(Value.Trim()))
                    writer.WriteElementString(VALUE_NODE_NAME, Value);
                else
                {
                    writer.WriteStartElement(VALUE_NODE_NAME);
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                    writer.WriteString(Value);
                    writer.WriteEndElement();
                }
            }
        }

        #endregion

        /// <summary>
        /// Use this method to check the <see cref="PropertyCollection"/> and all valid sub objects.
        /// </summary>
        /// <returns>If the object is valid, the static <see cref="ValidationErrorCollection.Empty"/> collection
        /// is returned when parameter <b>recursive</b> is false; when <b>recursive</b> is true, a non-empty collection contains
        /// all the validation errors relating to this object and sub ojects</returns>
        protected override ValidationErrorCollection Validate()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);

            var errors = base.Validate();

            // A property needs a non-empty Guid and a name to be valid. Both are reported as
            // errors rather than thrown.
            if (Guid.Equals(Guid.Empty))
                errors.Add(new ValidationError(Resources.ValidationPropertyGuidNullOrEmpty, false, this, "ValidationPropertyGuidNullOrEmpty"));

            if (string.IsNullOrEmpty(Name))
                errors.Add(new ValidationError(Resources.ValidationPropertyNameNullOrEmpty, false, this, "ValidationPropertyNameNullOrEmpty"));

            return errors;
        }

        private void UpdateGuids()
        {
            // The upper-cased Name decides how the value is remapped. Values that fail to parse as
            // a Guid are left unchanged.
            if (!string.IsNullOrEmpty(Value))
            {
                BaseObject clone = null;
                Guid guid = Guid.Empty;

                switch (Name.ToUpperInvariant())
                {
                    case "FORMID":
                    case "VIEWID":
                    case "PANELID":
                    case "CONTROLID":
                    case "ASSOCIATEDCONTROL":
                    case "PARENTCONTROL":
                    case "GROUP":
                        // The value is treated as a Guid reference. It is replaced below with the
                        // Guid of the matching cloned instance, when one is found.
                        if (GuidHelper.TryParse(Value, out guid))
                            clone = GetClonedInstance<Control>(guid);
                        break;
                    case "EVENTID":
                    case "WFAFTERSUBMITEVENTID":
                        if (GuidHelper.TryParse(Value, out guid))
                            clone = GetClonedInstance<DefinitionReference>(guid);
                        break;
                    case "GROUPID":
                        if (GuidHelper.TryParse(Value, out guid))
                            clone = GetClonedInstance<ValidationGroup>(guid);
                        break;
                    case "CONTROLEXPRESSION":
                        if (GuidHelper.TryParse(Value, out guid))
                            clone = GetClonedInstance<ControlExpression>(guid);
                        break;
                    case "FIELD":
                    case "DISPLAYFIELD":
                        if (GuidHelper.TryParse(Value, out guid))
                            clone = GetClonedInstance<SourceCode.Forms.Authoring.Field>(guid);
                        break;
                    case "EVENTINSTANCEID":
                    case "WFAFTERSUBMITINSTANCEID":
                        if (GuidHelper.TryParse(Value, out guid))
                            clone = GetClonedInstance<AreaItem>(guid);
                        break;
                    case "FILTER":
                        {
                            // Filter, order and source mapping values hold XML with embedded
                            // references. They are parsed, remapped in place, and written back as
                            // XML.
                            Filter f = Filter.FromXml(Value);
                            if (f != null)
                            {
                                f.UpdateClonedGuids();
                                Value = f.ToXml();
                            }
                            break;
                        }
                    case "ORDER":
                        {
                            SorterCollection sorters = SorterCollection.FromXml(Value);
                            if (sorters != null && sorters.Count > 0)
                            {
                                foreach (Sorter item in sorters)
                                    item.UpdateClonedGuids();
                                Value = sorters.ToXml();
                            }
                            break;
                        }
                    case "HEADING":
                    case "SUBFORMWIDTH":
                    case "SUBFORMHEIGHT":
                    case "SUBFORMVERTICALALIGN":
                    case "SERIALNUMBER":
                        // Only values that start with the source mapping prefix (case-insensitive)
                        // are parsed; plain text values are left as they are.
                        if (Value != null
                            && Value.StartsWith(LESS_THAN_ENCODED_TAG + SOURCE_PROPERTY_VALUE + SPACE, StringComparison.OrdinalIgnoreCase))
                        {
                            var mappings = new SourceMappingCollection();
                            mappings.FromXml(Value);
                            if (mappings != null && mappings.Count > 0)
                            {
                                foreach (SourceMapping item in mappings)
                                    item.UpdateClonedGuids();
                                Value = mappings.ToXml();
                            }
                        }
                        break;
                }

                // Without a cloned instance for the Guid, the original reference is kept.
                if (clone != null)
                    this.Value = clone.Guid.ToString();
            }
        }

        internal override void UpdateClonedGuids()
        {
            UpdateGuids();
        }

        /// <summary>
        /// Creates a clone copy of the <see cref="Property"/>.
        /// </summary>
        /// <returns>The clone.</returns>
        public override T Clone<T>()
        {
            return Clone<T>(true);
        }

        /// <summary>
        /// Creates a clone copy of the <see cref="Property"/>.
        /// </summary>
        /// <param name="cloneGuids">Clone the <see cref="Guid"/> of the <see cref="Property"/> when set to <c>True</c>.</param>
        /// <returns>The clone.</returns>
        public T Clone<T>(bool cloneGuids) where T : PersistableObject
        {
            Property clone = base.Clone<Property>();
            // With cloneGuids false, the clone keeps this property's Guid instead of the new one
            // from the base clone.
            if (!cloneGuids)
                clone.SetGuid(this.Guid);

            clone.Name = this.Name;
            clone.DisplayValue = this.DisplayValue;
            clone.NameValue = this.NameValue;
            clone.Value = this.Value;

            // With cloneGuids true, the nested filter, order and target structures are deep-cloned
            // so that they get their own identifiers. References are then remapped by UpdateGuids.
            if (cloneGuids)
            {
                // Some special handling on certain properties
                switch (Name.ToUpperInvariant())
                {
                    case "FILTER":
                        var f = Filter.FromXml(Value);
                        if (f != null)
                        {
                            var fClone = f.Clone<Filter>();
                            clone.Value = fClone.ToXml();
                        }
                        break;
                    case "ORDER":
                        var sortersOriginal = SorterCollection.FromXml(Value);
                        // A new collection is created even when nothing is copied; clone.Value
                        // then keeps the original text.
                        var sortersClone = new SorterCollection(null);
                        if (sortersOriginal != null && sortersOriginal.Count > 0)
                        {
                            foreach (Sorter item in sortersOriginal)
                            {
                                var styleClone = item.Clone<Sorter>();
                                sortersClone.Add(styleClone);
                            }
                            clone.Value = sortersClone.ToXml();
                        }
                        break;
                    case "TARGET":
                        var targetMappingsOriginal = new SourceMappingCollection();
                        targetMappingsOriginal.FromXml(Value);
                        // An empty or unparsed mapping list leaves the copied value unchanged.
                        if (targetMappingsOriginal.Count > 0)
                        {
                            var targetMappings = new SourceMappingCollection();
                            foreach (SourceMapping item in targetMappingsOriginal)
                            {
                                var targetMapping = item.Clone<SourceMapping>();
                                targetMappings.Add(targetMapping);
                            }
                            clone.Value = targetMappings.ToXml();
                        }
                        break;
                }
                // This runs after the nested clones, so references inside the value point at
                // cloned instances wherever they exist.
                clone.UpdateGuids();
            }
            return clone as T;
        }
    }
}
