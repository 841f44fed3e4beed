/*
 * Holds one field mapping of an IPC event: a source field part, a destination field part with an
 * optional destination value, a store field part, their bind types and a data direction. The
 * mapping sits in the FieldMappings list of its parent IPCEventItem, which it reaches through
 * Container. OnLoad and OnSave move each value in and out of ISerializationInfo by property name.
 * Clone builds a copy through CopyPropertiesTo, which hands over each part through its Clone
 * method. The validation methods check that source and destination are the same kind of part and
 * that their data types are compatible, and CreateSourceField adds a hidden activity data field
 * when an input mapping needs one.
 */
using System;
using System.Collections;

using SourceCode.Framework;
using SourceCode.Framework.Design;

using SourceCode.Workflow.Common.IPC;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Design.IPC
{
    public class IPCFieldMapping : PersistableContainerObject
    {
        /// <summary>
        /// Starts empty but is replaced by a new Guid in the parameterless constructor; OnLoad and
        /// CopyPropertiesTo may overwrite it afterwards.
        /// </summary>
        private Guid _internalID = Guid.Empty;
        private DataDirections _dataDirections = DataDirections.Output;
        private K2FieldPart _sourceFieldName = null;
        private BindFieldTypes _sourceFieldType = BindFieldTypes.ProcInstId;
        private K2FieldPart _storeFieldName = null;
        private BindFieldTypes _storeFieldType = BindFieldTypes.ProcInstId;
        private K2FieldPart _destinationFieldName = null;
        private K2Field _destinationFieldValue = null;
        /// <summary>
        /// Kept outside change notification: its setter assigns the field directly, and neither
        /// OnSave nor CopyPropertiesTo writes it, so a loaded mapping starts unlocked from
        /// InitializeProperties.
        /// </summary>
        private bool _bIsLockedForEdit = false;

        #region Constructors
        public IPCFieldMapping()
            : base()
        {
            // A fresh ID is created for each instance before InitializeProperties sets the default
            // Output direction and the ValueTypePart placeholders.
            _internalID = Guid.NewGuid();
            InitializeProperties();
        }

        public IPCFieldMapping(IPCEventItem parent)
            : this()
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // Container is set only after this() has put the defaults in place; Parent and
            // ContainedList both read the container assigned here.
            this.Container = parent;
        }
        #endregion

        #region Properties

        public Guid InternalID
        {
            get
            {
                return _internalID;
            }
            set
            {
                base.OnNotifyPropertyChanged<Guid>("InternalID", ref _internalID, value);
            }
        }


        public DataDirections DataDirection
        {
            get
            {
                return _dataDirections;
            }
            set
            {
                base.OnNotifyPropertyChanged<DataDirections>("DataDirection", ref _dataDirections, value);
            }
        }

        public K2FieldPart SourceFieldName
        {
            get
            {
                // Reading the property while no part is set creates a ValueTypePart placeholder
                // through the setter, so the read itself runs the same change path as an edit.
                if (_sourceFieldName == null)
                {
                    this.SourceFieldName = new ValueTypePart();
                }

                return _sourceFieldName;
            }
            set
            {
                base.OnNotifyPropertyChanged<K2FieldPart>("SourceFieldName", ref _sourceFieldName, value, isReference: true);
            }
        }

        public K2FieldPart StoreFieldName
        {
            get
            {
                // Same lazy ValueTypePart default as SourceFieldName; InitializeProperties leaves
                // this part unset, so this getter is where a new mapping's store part first
                // appears.
                if (_storeFieldName == null)
                {
                    this.StoreFieldName = new ValueTypePart();
                }

                return _storeFieldName;
            }
            set
            {
                base.OnNotifyPropertyChanged<K2FieldPart>("StoreFieldName", ref _storeFieldName, value, isReference: true);
            }
        }

        public K2FieldPart DestinationFieldName
        {
            get
            {
                if (_destinationFieldName == null)
                {
                    this.DestinationFieldName = new ValueTypePart();
                }

                return _destinationFieldName;
            }
            set
            {
                base.OnNotifyPropertyChanged<K2FieldPart>("DestinationFieldName", ref _destinationFieldName, value, isReference: false);
            }
        }

        public K2Field DestinationFieldValue
        {
            get
            {
                // The lazily created K2Field is given this mapping as its owner, unlike the
                // parameterless K2Field that InitializeProperties assigns.
                if (_destinationFieldValue == null)
                {
                    this.DestinationFieldValue = new K2Field(this);
                }

                return _destinationFieldValue;
            }
            set
            {
                base.OnNotifyPropertyChanged<K2Field>("DestinationFieldValue", ref _destinationFieldValue, value);
            }
        }

        public BindFieldTypes SourceFieldType
        {
            get
            {
                return _sourceFieldType;
            }
            set
            {
                base.OnNotifyPropertyChanged<BindFieldTypes>("SourceFieldType", ref _sourceFieldType, value);
            }
        }

        public BindFieldTypes StoreFieldType
        {
            get
            {
                return _storeFieldType;
            }
            set
            {
                base.OnNotifyPropertyChanged<BindFieldTypes>("StoreFieldType", ref _storeFieldType, value);
            }
        }

        public IPCEventItem Parent
        {
            get
            {
                // Returns null when the mapping has no container or sits in something other than
                // an IPCEventItem; CreateSourceField checks for that null before touching the
                // event.
                if (this.Container != null && this.Container is IPCEventItem)
                {
                    return this.Container as IPCEventItem;
                }

                return null;
            }
        }

        public bool IsLockedForEdit
        {
            get
            {
                return _bIsLockedForEdit;
            }
            set
            {
                _bIsLockedForEdit = value;
            }
        }
        #endregion


        #region K2Persistence Members

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each property is optional in the stored content, so a missing one keeps the default
            // from InitializeProperties; values go through the property setters rather than the
            // backing fields.
            if (content.HasProperty("InternalID"))
            {
                // The ID is stored in its string form by OnSave and parsed back with the Guid
                // string constructor.
                this.InternalID = new Guid(content.GetPropertyAsString("InternalID"));
            }
            
            if (content.HasProperty("DataDirection"))
            {
                this.DataDirection = (DataDirections)content.GetPropertyAsEnum("DataDirection", typeof(DataDirections));
            }

            if (content.HasProperty("SourceFieldName"))
            {
                this.SourceFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("SourceFieldName");
            }

            if (content.HasProperty("DestinationFieldName"))
            {
                this.DestinationFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("DestinationFieldName");
            }

            if (content.HasProperty("DestinationFieldValue"))
            {
                this.DestinationFieldValue = (K2Field)content.GetPropertyAsPersistableObject("DestinationFieldValue");
            }

            if (content.HasProperty("SourceFieldType"))
            {
                this.SourceFieldType = (BindFieldTypes)content.GetPropertyAsEnum("SourceFieldType", typeof(BindFieldTypes));
            }

            if (content.HasProperty("StoreFieldName"))
            {
                this.StoreFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("StoreFieldName");
            }

            if (content.HasProperty("StoreFieldType"))
            {
                this.StoreFieldType = (BindFieldTypes)content.GetPropertyAsEnum("StoreFieldType", typeof(BindFieldTypes));
            }

        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Writes the backing fields rather than the properties, so saving never creates the
            // lazy placeholder parts; a part that was never read or set is written as it stands.
            content.SetProperty("InternalID", _internalID.ToString());
            content.SetProperty("DataDirection", _dataDirections);
            content.SetProperty("SourceFieldName", _sourceFieldName);
            content.SetProperty("DestinationFieldName", _destinationFieldName);

            // Only save this element if there is some contents in it!
            if (K2Field.IsNullOrEmpty(_destinationFieldValue) == false)
            {
                // When the value is skipped, OnLoad finds no DestinationFieldValue key and keeps
                // the default K2Field from InitializeProperties.
                content.SetProperty("DestinationFieldValue", _destinationFieldValue);
            }
            content.SetProperty("SourceFieldType", _sourceFieldType);

            content.SetProperty("StoreFieldName", _storeFieldName);
            content.SetProperty("StoreFieldType", _storeFieldType);
        }
        #endregion  //IPersistence Members

        #region ICloneableEx<IPCEventMapping> Members

        public override T Clone<T>()
        {
            // The base clone supplies the new instance, and CopyPropertiesTo then overwrites its
            // values from this mapping, including the same InternalID.
            IPCFieldMapping Clone = base.Clone<IPCFieldMapping>();

            // Copy the current values to the cloned event!
            this.CopyPropertiesTo(Clone);

            // If T is neither IPCFieldMapping nor one of its base types, the as cast yields null.
            return Clone as T;
        }
        #endregion  //ICloneableEx<IPCEventMapping> Members

        protected override IEnumerable ContainedList
        {
            get
            {
                // The sibling list handed to the base class is the parent's FieldMappings; without
                // an IPCEventItem container there is no list and null is returned.
                if (this.Container != null && this.Container is IPCEventItem)
                {
                    return (this.Container as IPCEventItem).FieldMappings;
                }

                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The is checks double as null checks, so parts that were never created are
                // skipped.
                if (_sourceFieldName is K2FieldPart)
                {
                    _sourceFieldName.Dispose();
                }
                if (_destinationFieldValue is K2Field)
                {
                    _destinationFieldValue.Dispose();
                }
                if (_storeFieldName is K2FieldPart)
                {
                    _storeFieldName.Dispose();
                }
            }
            // References are cleared whether disposing is true or false, before the base cleanup
            // runs.
            _sourceFieldName = null;
            _destinationFieldName = null;
            _destinationFieldValue = null;
            _storeFieldName = null;

            base.Dispose(disposing);
        }

        #region Member Methodss

        /// <summary>
        /// Sets the values every new mapping starts with: Output direction, ProcInstId source
        /// binding, ValueTypePart placeholders for source and destination names, an empty
        /// destination value and unlocked; StoreFieldName and StoreFieldType are left to their
        /// field initialisers and the lazy getter.
        /// </summary>
        private void InitializeProperties()
        {
            _dataDirections = DataDirections.Output;
            this.SourceFieldName = new ValueTypePart();
            _sourceFieldType = BindFieldTypes.ProcInstId;

            this.DestinationFieldName = new ValueTypePart();
            this.DestinationFieldValue = new K2Field();
            _bIsLockedForEdit = false;
        }

        public void CopyPropertiesTo(IPCFieldMapping item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The ID is copied unchanged, so the source and the target share one InternalID.
            item.InternalID = _internalID;
            item.DataDirection = _dataDirections;
            
            // These reads go through the lazy getters, so an unset part on this mapping is first
            // filled with a ValueTypePart or K2Field; each part is then handed over through its
            // Clone method rather than as the same reference.
            if (this.SourceFieldName != null)
            {
                item.SourceFieldName = this.SourceFieldName.Clone<K2FieldPart>();
            }
            
            if (this.StoreFieldName != null)
            {
                item.StoreFieldName = this.StoreFieldName.Clone<K2FieldPart>();
            }
            
            if (this.DestinationFieldName != null)
            {
                item.DestinationFieldName = this.DestinationFieldName.Clone<K2FieldPart>();
            }
            
            if (this.DestinationFieldValue != null)
            {
                item.DestinationFieldValue = this.DestinationFieldValue.Clone<K2Field>();
            }

            item.SourceFieldType = _sourceFieldType;
            item.StoreFieldType = _storeFieldType;
        }

        internal bool IsValueTypePartField(K2Field k2Field)
        {
            // True when every part is a ValueTypePart; a field with no parts also yields true
            // because the loop never runs.
            foreach (K2FieldPart part in k2Field.Parts)
            {
                if (part is ValueTypePart == false)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsValidFieldType()
        {
            // A mapping with no data direction carries nothing, so any combination of part kinds
            // is accepted.
            if (this.DataDirection == DataDirections.None)
            {
                return true;
            }

            // Otherwise both ends must be the same kind, DataFieldPart to DataFieldPart or
            // XmlFieldPart to XmlFieldPart; a data field mapped to an XML field, or the default
            // ValueTypePart placeholders on both ends, give false.
            bool bDataFieldCompatible = this.SourceFieldName is DataFieldPart && this.DestinationFieldName is DataFieldPart;
            bool bXmlFieldCompatible = this.SourceFieldName is XmlFieldPart && this.DestinationFieldName is XmlFieldPart;

            if (bDataFieldCompatible || bXmlFieldCompatible)
            {
                return true;
            }

            return false;
        }

        public bool IsValidDataType()
        {
            // An XML source skips the type check entirely, and this test runs even before the
            // direction test.
            if (this.SourceFieldName is XmlFieldPart)
            {
                return true;
            }

            if (this.DataDirection == DataDirections.None)
            {
                return true;
            }

            // Past the two checks above both parts are read as DataFieldPart, so callers are
            // expected to have passed IsValidFieldType first.
            DataTypes SourceType = (this.SourceFieldName as DataFieldPart).Type;
            DataTypes DestinationType = (this.DestinationFieldName as DataFieldPart).Type;

            return IsValidDataType(SourceType, DestinationType);
        }

        /// <summary>
        /// Derives the bind type from the part's kind and Scope string: a data field with Scope
        /// Destination gives DestinationField and with Process gives ProcInstId, and XML fields
        /// give DestinationXmlField or XmlProcInstId the same way; SmartObject and workflow context
        /// parts give DestinationField.
        /// </summary>
        public static BindFieldTypes GetBindFieldType(K2FieldPart part)
        {
            if (part != null && part is DataFieldPart)
            {
                switch((part as DataFieldPart).Scope)
                {
                    case "Destination":
                        return BindFieldTypes.DestinationField;
                    case "Process":
                        return BindFieldTypes.ProcInstId;
                }
            }
            else if (part != null && part is XmlFieldPart)
            {
                switch ((part as XmlFieldPart).Scope)
                {
                    case "Destination":
                        return BindFieldTypes.DestinationXmlField;
                    case "Process":
                        return BindFieldTypes.XmlProcInstId;
                }
            }
            else if (part != null && part is SmartObjectFieldPart)
            {
                //  Smartobject
                return BindFieldTypes.DestinationField;
            }
            else if (part != null && part is WorkflowContextFieldPart)
            {
                return BindFieldTypes.DestinationField;
            }

            // Null parts, other part kinds, and data or XML parts whose Scope is any other string,
            // including a differently cased one, end here with the enum cast of -1.
            return (BindFieldTypes)(-1);
        }

        public void CreateSourceField()
        {
            // Only input mappings get a generated source field; for any other direction
            // SourceFieldName stays as it is.
            if (this.DataDirection != DataDirections.Input)
            {
                return;
            }

            // Stops when there is no parent, event or activity to add to, or when the source
            // already names a field present in the activity's DataFields; a source with an empty
            // name, such as the default ValueTypePart, falls through and gets a new field.
            if (null == this.Parent ||
                null == this.Parent.Event ||
                null == this.Parent.Event.Activity ||
                (!String.IsNullOrEmpty(GetFieldName(SourceFieldName)) && this.Parent.Event.Activity.DataFields.Contains(GetFieldName(SourceFieldName))))
            {
                return;
            }

            // NameGenerationService builds the name from the IPCSourceFieldMappingName base,
            // checked against the activity's existing DataFields.
            DataField Datafield = new DataField(NameGenerationService.GenerateUniqueName(this.Parent.Event.Activity.DataFields, "IPCSourceFieldMappingName"), string.Empty);
            // The field is set up as a hidden, unaudited, unlogged String in the Configuration
            // category, scoped to the activity.
            Datafield.Audit = false;
            Datafield.Category = "Configuration";
            Datafield.Hidden = true;
            Datafield.Log = false;
            Datafield.Scope = FieldScope.Activity;
            Datafield.Type = DataTypes.String;

            this.Parent.Event.Activity.DataFields.Add(Datafield);

            // The field is added to the activity before the source part points at it, so a later
            // call finds the name in DataFields and returns early.
            this.SourceFieldName = new DataFieldPart(Datafield);
        }

        /// <summary>
        /// Returns the referenced name for data, XML and workflow context parts; null or any other
        /// part kind, including ValueTypePart, gives an empty string.
        /// </summary>
        public static string GetFieldName(K2FieldPart part)
        {
            if (part == null)
                return string.Empty;

            if (part is DataFieldPart)
            {
                return (part as DataFieldPart).DataFieldName;
            }
            else if (part is XmlFieldPart)
            {
                return (part as XmlFieldPart).XmlFieldName;
            }
            else if (part is WorkflowContextFieldPart)
            {
                return ((part as WorkflowContextFieldPart) as K2FieldPart).Text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Compatibility table keyed by source type: Binary goes only to Binary, String to anything
        /// but Binary, and the other listed types to themselves, to String and to a few related
        /// types. The table is not symmetric: Integer to Long is allowed but Long to Integer is
        /// not, Integer to Boolean is true, Double to Integer and Date to Long are false, and any
        /// unlisted source type returns false.
        /// </summary>
        internal static bool IsValidDataType(DataTypes sourceType, DataTypes destinationType)
        {
            switch (sourceType)
            {
                case DataTypes.Binary:
                    if (destinationType == DataTypes.Binary)
                        return true;
                    break;
                case DataTypes.Boolean:
                    switch (destinationType)
                    {
                        case DataTypes.Boolean:
                        case DataTypes.Integer:
                        case DataTypes.Long:
                        case DataTypes.String:
                            return true;
                    }
                    break;
                case DataTypes.Date:
                    switch (destinationType)
                    {
                        case DataTypes.Date:
                        case DataTypes.String:
                            return true;
                    }
                    break;
                case DataTypes.Decimal:
                    switch (destinationType)
                    {
                        case DataTypes.Decimal:
                        case DataTypes.Double:
                        case DataTypes.String:
                            return true;
                    }
                    break;
                case DataTypes.Double:
                    switch (destinationType)
                    {
                        case DataTypes.Double:
                        case DataTypes.String:
                            return true;
                    }
                    break;
                case DataTypes.Integer:
                    switch (destinationType)
                    {
                        case DataTypes.Integer:
                        case DataTypes.Long:
                        case DataTypes.Boolean:
                        case DataTypes.String:
                            return true;
                    }
                    break;
                case DataTypes.Long:
                    switch (destinationType)
                    {
                        case DataTypes.Long:
                        case DataTypes.Boolean:
                        case DataTypes.String:
                            return true;
                    }
                    break;
                case DataTypes.String:
                    if (destinationType != DataTypes.Binary)
                        return true;
                    break;
            }
            return false;
        }

        internal static bool CanAutoMapDataField(DataField sourceItem, DataField destinationItem)
        {
            // Auto-mapping pairs fields only when their names match exactly, with case-sensitive
            // ordinal comparison, and their types pass the IsValidDataType table.
            if (!sourceItem.Name.Equals(destinationItem.Name))
                return false;

            return IsValidDataType(sourceItem.Type, destinationItem.Type);
        }

        internal static bool CanAutoMapXmlField(XmlField sourceItem, XmlField destinationItem)
        {
            // XML fields are matched on name alone; their types are not compared.
            if (!sourceItem.Name.Equals(destinationItem.Name))
                return false;

            return true;
        }
        #endregion
    }
}
