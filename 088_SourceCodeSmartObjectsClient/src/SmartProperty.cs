using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.HelperClasses;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Represents framework defined dynamic SmartProperty. SmartObject class has builtin SmartPropertys and any number of custom SmartPropertys.
    /// </summary>
    [Serializable]
    public class SmartProperty : BaseContainer
    {
        #region Constants (4)
        /// <summary>
        /// Marker sent in place of a null or empty value. GetRuntimeData turns it back into an
        /// empty string.
        /// </summary>
        private const string SCNULL = "scnull";
        /// <summary>
        /// Key looked up in the service elements of the metadata to decide IsArray.
        /// </summary>
        private const string ISARRAY = "isarray";
        #endregion

        #region Fields (17)

        /// <summary>
        /// Represents the type of the property.
        /// </summary>
        protected PropertyType _type;

        /// <summary>
        /// Represents the whether the property should be unique or not.
        /// </summary>
        protected bool _isUnique;

        /// <summary>
        /// Represents the whether the property is system or not.
        /// </summary>
        protected bool _isSystem;

        /// <summary>
        /// Represents the value behaviour.
        /// </summary>
        protected ValueBehaviour _valueBehaviour;

        /// <summary>
        /// Represents the default value for the property.
        /// </summary>
        protected string _defaultValue;

        /// <summary>
        /// Represents the Meta data.
        /// </summary>
        protected MetaData _metaData;
        /// <summary>
        /// Represents the property value.
        /// </summary>
        protected string _value;
        /// <summary>
        /// Represents the property name.
        /// </summary>
        protected string _name = String.Empty;
        /// <summary>
        /// Represents the SmartObject name.
        /// </summary>
        protected string _joinedSmartObjectName = String.Empty;

        /// <summary>
        /// Represents the result name.
        /// </summary>
        protected string _resultName = String.Empty;

        /// <summary>
        /// Represents the SmartObject GUID.
        /// </summary>
        protected string _joinedSmartObjectGuid = String.Empty;

        #endregion Fields

        /// <summary>
        /// Used by serialization
        /// </summary>
        internal SmartProperty()
        {
            _metaData = new MetaData();
        }

        #region Properties (11)

        /// <summary>
        /// Gets and sets the property name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            internal set { _name = value; }
        }

        /// <summary>
        /// Gets and sets the property type.
        /// </summary>
        /// <value>The type.</value>
        public PropertyType Type
        {
            get { return _type; }
            internal set { _type = value; }
        }

        /// <summary>
        /// Gets and sets whether the property is unique or not.
        /// </summary>
        public bool IsUnique
        {
            get { return _isUnique; }
            internal set { _isUnique = value; }
        }

        /// <summary>
        /// Gets and sets whether the property is system or not.
        /// </summary>
        public bool IsSystem
        {
            get { return _isSystem; }
            internal set { _isSystem = value; }
        }

        /// <summary>
        /// Gets and sets the metadata.
        /// </summary>
        public MetaData Metadata
        {
            get { return _metaData; }
            internal set { _metaData = value; }
        }

        /// <summary>
        /// Gets and sets the default value.
        /// </summary>
        internal string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Gets and sets the property value.
        /// </summary>
        public virtual string Value
        {
            get { return _value; }
            set
            {
                // When the owning collection is bound to a result table and positioned on a row
                // (Index above -1), the value is written into that row instead of this field. In
                // that case _value is left unchanged.
                SmartPropertyCollection collection = ContainedList as SmartPropertyCollection;
                if (collection != null && collection.ResultTable != null && collection.Index > -1)
                {
                    collection.ResultTable.SetPropertyValue(collection.Index, this, value);
                }
                else
                {
                    _value = value;
                }
            }
        }

        /// <summary>
        /// Gets the AssociationsTo for this property
        /// </summary>
        public List<string> AssociationsTo
        {
            get
            {
                List<string> names = new List<string>();
                // Each association name is listed once, even if several of its mapped properties
                // point at this property.
                if (this.SmartObject != null && this.SmartObject.Associations.Count > 0)
                {
                    foreach (Association association in this.SmartObject.Associations)
                    {
                        if ((association.AssociatedProperties.GetIndexOfItemByMapToName(_name) != -1) && (!names.Contains(association.Name)))
                        {
                            names.Add(association.Name);
                        }
                    }
                }
                return names;
            }
        }

        /// <summary>
        /// Gets the SmartObject to which the current Property belongs to.
        /// </summary>
        public SmartObject SmartObject
        {
            get { return Container as SmartObject; }
        }

        /// <summary>
        /// Gets and sets the joined smart object name.
        /// </summary>
        public string JoinedSmartObjectName
        {
            get { return _joinedSmartObjectName; }
            internal set { _joinedSmartObjectName = value; }
        }

        /// <summary>
        /// Gets and sets the name of the result.
        /// </summary>
        public string ResultName
        {
            get { return _resultName; }
            internal set { _resultName = value; }
        }

        /// <summary>
        /// Gets and sets the joined smart object GUID.
        /// </summary>
        /// <value>The joined smart object GUID.</value>
        public string JoinedSmartObjectGuid
        {
            get { return _joinedSmartObjectGuid; }
            internal set { _joinedSmartObjectGuid = value; }
        }

        /// <summary>
        /// Gets or sets the value behaviour.
        /// </summary>
        /// <value>The value behaviour.</value>
        public ValueBehaviour ValueBehaviour
        {
            get { return _valueBehaviour; }
            set { _valueBehaviour = value; }
        }

        /// <summary>
        /// Gets the name of the service object.
        /// </summary>
        /// <value>The name of the service object.</value>
        public string ServiceObjectName
        {
            get
            {
                // Returns null rather than throwing when the metadata has no "serviceobject"
                // element.
                int index = Metadata.ServiceElements.GetIndexByName("serviceobject");
                if (index < 0)
                {
                    return null;
                }

                return Metadata.ServiceElements[index].Value;
            }
        }

        /// <summary>
        /// Gets an indication of whether the service object property is an array.
        /// </summary>
        /// <value>The Flag Array whether the property is an array or not.</value>
        public bool IsArray
        {
            get
            {
                int index = Metadata.ServiceElements.GetIndexByName(ISARRAY);
                
                // A missing element or an unparsable value such as "yes" both yield false.
                if (index>=0)
                {
                    bool isArray;
                    if (Boolean.TryParse(Metadata.ServiceElements[index].Value, out isArray))
                        return isArray;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the list of SmartProperty objects in which the the SmartProperty belongs to
        /// </summary>
        /// <value>The containing list.</value>
        protected internal override IEnumerable ContainedList
        {
            get
            {
                if (this.SmartObject != null)
                    return this.SmartObject.Properties;
                else
                    return null;
            }
        }

        #endregion Properties

        #region Methods (18)

        /// <summary>
        /// Returns a System.String that represents the current System.Object.
        /// </summary>
        /// <returns>A System.String that represents the current System.Object.</returns>
        public override string ToString()
        {
            return _metaData.DisplayName;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public virtual SmartProperty Clone()
        {
            // Cloning goes through an archive round trip, so only the fields SaveInstance writes
            // are copied. Value, default value, value behaviour and joined names are not carried
            // over. A derived instance also comes back as a plain SmartProperty.
            SmartProperty property = new SmartProperty();
            ArchiveX ax = new ArchiveX();
            this.SaveInstance(ax);
            ArchiveX ax1 = new ArchiveX(ax.Buffer);
            property.LoadInstance(ax1);
            return property;
        }

        /// <summary>
        /// Clears the Property to its default valule and type.
        /// </summary>
        public void Clear()
        {
            // This goes through the Value setter, so a bound result row is cleared rather than the
            // local field.
            Value = null;
            ValueBehaviour = Client.ValueBehaviour.None;
        }

        /// <summary>
        /// Returns the xml defining this property. Names used are the same as the tags used in the X Archive.
        /// </summary>
        /// <returns>A <see cref="System.String"/> which contains the XML.</returns>
        public virtual string ToXml()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            StringBuilder builder = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(builder, settings);

            //Write out the property
            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", _name);
            writer.WriteAttributeString("type", _type.ToString());
            writer.WriteAttributeString("unique", _isUnique.ToString().ToLowerInvariant());
            writer.WriteAttributeString("system", _isSystem.ToString().ToLowerInvariant());

            // Metadata is serialized to its own XML string and then copied node by node into this
            // writer, so it nests inside the property element.
            XmlReader reader = XmlReader.Create(new StringReader(_metaData.ToXml()));
            writer.WriteNode(reader, false);
            reader.Close();

            writer.WriteStartElement("value");
            // A null value writes no text, which gives an empty value element.
            writer.WriteString(_value);
            writer.WriteEndElement();  //</value>
            writer.WriteEndElement(); //</property>
            writer.Flush();
            return builder.ToString();
        }


        #region ArchiveX Serialization

        /// <summary>
        /// Creates a new SmartProperty object that is copied shallowly from the current instance.
        /// </summary>
        /// <returns>A new SmartProperty object that is copied shallowly from the current instance.</returns>
        internal SmartProperty ShallowClone()
        {
            return (SmartProperty)this.MemberwiseClone();
        }

        /// <summary>
        /// Loads the definition.
        /// </summary>
        /// <param name="xmlDefinition">The XML definition.</param>
        internal virtual void LoadDefinition(string xmlDefinition)
        {
            XPathDocument doc = XmlHelper.CreateXPathDocument(xmlDefinition);
            // Expects a root element named "property". If it is absent, navigator is null and the
            // next line throws.
            XPathNavigator navigator = doc.CreateNavigator().SelectSingleNode("property");

            _name = navigator.GetAttribute("name", String.Empty);
            // Both the unique and system attributes must be present and read "true" or "false".
            // Otherwise Boolean.Parse throws.
            _type = (PropertyType)Enum.Parse(typeof(PropertyType), navigator.GetAttribute("type", String.Empty), true);
            _isUnique = Boolean.Parse(navigator.GetAttribute("unique", String.Empty));
            _isSystem = Boolean.Parse(navigator.GetAttribute("system", String.Empty));

            MetaData md = new MetaData();
            md.LoadDefinition(
                navigator.SelectSingleNode("metadata").OuterXml);
            _metaData = md;
        }

        internal virtual void SaveInstance(ArchiveX ax)
        {
            // The parameterless form uses the oldest archive layout, with no default value and no
            // value. LoadInstance() must use the same settings to read it back.
            SaveInstance(ax, SmartObjectVersion.SP1_807, false);
        }

        internal virtual void SaveInstance(ArchiveX ax, SmartObjectVersion serverVersion, bool includePropertyValues)
        {
            ax.AddString(_name);
            ax.AddString(_type.ToString());
            ax.AddBool(_isUnique);
            ax.AddBool(_isSystem);
            // The default value is only part of the layout for servers at SP2_1009 or later.
            // Writer and reader must be given the same version and flag, or all later fields
            // misalign.
            if (serverVersion >= SmartObjectVersion.SP2_1009) ax.AddString(DefaultValue);
            if (includePropertyValues)
                ax.AddString(Value);
            _metaData.SaveInstance(ax);
        }

        /// <summary>
        /// Loads the instance.
        /// </summary>
        protected internal virtual void LoadInstance(ArchiveX ax)
        {
            LoadInstance(ax, SmartObjectVersion.SP1_807, false);
        }

        protected internal virtual void LoadInstance(ArchiveX ax,  SmartObjectVersion serverVersion, bool includePropertyValues)
        {
            // Reads fields in exactly the order the matching SaveInstance overload writes them.
            _name = ax.GetString();
            _type = (PropertyType)Enum.Parse(typeof(PropertyType), ax.GetString(), true);
            _isUnique = ax.GetBool();
            _isSystem = ax.GetBool();
            if (serverVersion >= SmartObjectVersion.SP2_1009) DefaultValue = ax.GetString();
            if (includePropertyValues)
                Value = ax.GetString();
            _metaData.LoadInstance(ax);
        }

        /// <summary>
        /// Sets the runtime data.
        /// </summary>
        /// <param name="ax">The ax.</param>
        /// <param name="methodToExec">The method type.</param>
        protected internal virtual void SetRuntimeData(ArchiveX ax, SmartMethodBase methodToExec)
        {
            // Fields are emitted only if a value or a value behaviour is set. Otherwise a default
            // value is sent, and only for create, update and execute methods. When neither
            // applies, nothing is written, and HasValue relies on that.
            bool AddDefaultValue = SmartProperty.AddDefaultValue(methodToExec);

            if (_value != null || ValueBehaviour != ValueBehaviour.None)
            {
                //If the Type is a datetime, then it should be passed to server as xml time format (not, the system specific format)
                DateTime dt;
                // A DateTime parsed with the current culture is rewritten in sortable form. For
                // example, "3/4/2021 1:05 PM" in en-US becomes "2021-03-04T13:05:00". This
                // overwrites _value itself, not just the copy sent. An unparsable value is sent as
                // is.
                if (Type == PropertyType.DateTime && _value != null && DateTime.TryParse(_value.ToString(), DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out dt))
                    _value = string.Format("{0:s}", dt);

                ax.AddString(this.GetType().ToString());
                ax.AddString(_name);
                ax.AddString(_type.ToString());
                // Both null and empty values go out as the scnull marker, so the server cannot
                // tell them apart.
                if (string.IsNullOrEmpty(_value))
                    ax.AddString(SCNULL);
                else
                    ax.AddString(_value);

                ax.AddString(ValueBehaviour.ToString().ToLowerInvariant());
            }
            else if (DefaultValue != null & AddDefaultValue)
            {
                ax.AddString(this.GetType().ToString());
                ax.AddString(_name);
                ax.AddString(_type.ToString());
                ax.AddString(DefaultValue);
                ax.AddString(ValueBehaviour.ToString().ToLowerInvariant());
            }
        }

        internal bool HasValue(SmartMethodBase method)
        {
            // Serializes into a scratch archive only to see whether SetRuntimeData wrote anything.
            // Note that a DateTime value may be reformatted as a side effect.
            ArchiveX ax = new ArchiveX();
            SetRuntimeData(ax, method);
            return (ax.Count > 0);
        }

        /// <summary>
        /// Add Default value to the Archive X
        /// </summary>
        /// <param name="methodToExec"></param>
        /// <returns></returns>
        internal static bool AddDefaultValue(SmartMethodBase methodToExec)
        {
            //By default, don't add default value
            bool AddDefaultValue = false;
            // Read, and any method type not listed, leave the result false.
            switch (methodToExec.Type)
            {
                //For create, add default value
                case MethodType.create:
                    AddDefaultValue = true;
                    break;
                //For update, add default value
                case MethodType.update:
                    AddDefaultValue = true;
                    break;
                //For execute, add default value
                case MethodType.execute:
                    AddDefaultValue = true;
                    break;
                //For read, don't add default value
                case MethodType.read:
                    break;
            }

            return AddDefaultValue;
        }

        /// <summary>
        /// Gets runtime data from server
        /// </summary>
        /// <param name="value"></param>
        protected internal virtual void GetRuntimeData(string value)
        {
            // The scnull marker, null and empty all become an empty string, never null.
            if (value == SCNULL || string.IsNullOrEmpty(value))
            {
                _value = string.Empty;
                return;
            }

            if (_type == PropertyType.DateTime)
            {
                DateTime dt;
                // Server dates are normalized to sortable form. For example, "2021-03-04 13:05"
                // becomes "2021-03-04T13:05:00". For Date, the time is dropped, giving
                // "2021-03-04".
                if (DateTime.TryParse(value.ToString(), DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out dt))
                {
                    _value = string.Format("{0:s}", dt);
                    return;
                }

            }
            else if (_type == PropertyType.Date)
            {
                DateTime dt;
                if (DateTime.TryParse(value.ToString(), DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out dt))
                {
                    _value = string.Format("{0:yyyy-MM-dd}", dt);
                    return;
                }

            }
            else
            {
                TimeSpan tswp;//.TryParse(string input, out result) will return true if the input is a valid TimeSpan representation
                if (_type == PropertyType.Time && TimeSpan.TryParse(value.ToString(), out tswp))
                {
                    //Timespan will not contain any date
                    _value = string.Format("{0:c}", tswp);
                    return;
                }

            }

            // Values that fail to parse as their declared type are kept verbatim.
            _value = value;
            return;
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected internal virtual void WriteXml(XmlWriter writer)
        {
            //Write out the property
            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", _name);
            writer.WriteAttributeString("type", _type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("unique", _isUnique.ToString().ToLowerInvariant());
            writer.WriteAttributeString("system", _isSystem.ToString().ToLowerInvariant());

            //Write the metadata information
            _metaData.WriteXml(writer);

            //Write out the associations
            writer.WriteStartElement("associations");
            if (this.SmartObject != null && this.SmartObject.Associations.Count > 0)
            {
                List<string> addedNames = new List<string>();
                // Each association name is written once, even when several of its mapped
                // properties match this property.
                foreach (Association association in this.SmartObject.Associations)
                {
                    if ((association.AssociatedProperties.GetIndexOfItemByMapToName(_name) != -1) && (!addedNames.Contains(association.Name)))
                    {
                        writer.WriteStartElement("association");
                        writer.WriteAttributeString("name", association.Name);
                        writer.WriteEndElement(); //</association>
                        addedNames.Add(association.Name);
                    }
                }
            }
            writer.WriteEndElement(); //</associations>

            //Write out the defaultvalue if present
            if (DefaultValue != null)
            {
                writer.WriteStartElement("defaultvalue");
                writer.WriteString(DefaultValue);
                writer.WriteEndElement();
            }
            

            writer.WriteEndElement(); //</property>

        }

        #endregion ArchiveX Serialization

        /// <summary>
        /// Releases all resources used by the <see cref="SmartProperty"/> object.
        /// </summary>
        public override void Dispose()
        {
            _name = string.Empty;
            _value = null;
            _joinedSmartObjectName = string.Empty;
            _resultName = string.Empty;
            _joinedSmartObjectGuid = string.Empty;

            if (_metaData != null)
            {
                _metaData.Dispose();
            }
        }


        /// <summary>
        /// Creates a deep clone of the object.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            // This is a shallow copy except for metadata, which gets its own deep clone. Other
            // reference fields are shared strings.
            SmartProperty p = (SmartProperty)this.MemberwiseClone();
            if (Metadata != null)
                p._metaData = (MetaData)Metadata.DeepClone();
            return p;
        }

        #endregion Methods

    }
}
