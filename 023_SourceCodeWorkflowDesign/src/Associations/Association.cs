/*
 * Models one association between process data fields and a SmartObject binding. Each association
 * sits inside an AssociationsPropertyDefinition container and owns a list of AssociationProperty
 * entries. Two separate one-to-one/one-to-many settings, one for the process side and one for the
 * SmartObject side, are combined by SOAssociationType into a four-valued AssociationType. OnSave
 * writes only values that differ from the constructor defaults, and OnLoad keeps a default when
 * its key is absent, so defaults survive a round trip without being stored. Loading and cloning
 * both point each entry's Parent at the owning Association, which entries need in order to resolve
 * their data field.
 */
using System;
using System.Collections;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Associations
{
    public class Association : PersistableContainerObject
    {
        private String _aliasName;
        private SmartObjectFieldPart _bindingObject;
        private PersistableObjectList<AssociationProperty> _associationProperties;
        /// <summary>
        /// Cardinality of the SmartObject side; SOAssociationType pairs it with the process side
        /// below.
        /// </summary>
        private AssociationTypes _smartObjectAssociationType;
        private AssociationTypes _processAssociationType;
        /// <summary>
        /// Soft-delete flag, persisted only when true.
        /// </summary>
        private bool _deleted;

        #region Constructor
        /// <summary>
        /// Both sides start as OneToOne, the same value OnSave treats as the default and leaves
        /// unwritten.
        /// </summary>
        public Association()
        {
            _smartObjectAssociationType = AssociationTypes.OneToOne;
            _processAssociationType = AssociationTypes.OneToOne;
        }

        public Association(AssociationsPropertyDefinition parent) : this()
        {
            // The parent is kept as the Container, which ParentDefinition reads back with a type
            // check.
            ParentDefinition = parent;
        }

        public Association(AssociationsPropertyDefinition parent, String aliasName) : this(parent)
        {
            _aliasName = aliasName;
        }
        #endregion

        #region Properties
        public AssociationsPropertyDefinition ParentDefinition
        {
            get
            {
                // Returns null instead of throwing when the container is absent or of another
                // type, so a default-constructed Association has no definition.
                if (Container is AssociationsPropertyDefinition)
                {
                    return Container as AssociationsPropertyDefinition;
                }
                return null;
            }
            internal set
            {
                Container = value;
            }
        }

        public PersistableObjectList<AssociationProperty> AssociationProperties
        {
            get
            {
                // Created on first read through the internal setter, so the new list also passes
                // through OnNotifyPropertyChanged.
                if (_associationProperties == null)
                    AssociationProperties = new PersistableObjectList<AssociationProperty>();
                return _associationProperties;
            }
            internal set
            {
                OnNotifyPropertyChanged("AssociationProperties", ref _associationProperties, value);
            }
        }

        public String AliasName
        {
            get
            {
                return _aliasName;
            }
            set
            {
                OnNotifyPropertyChanged("AliasName", ref _aliasName, value);
            }
        }

        public SmartObjectFieldPart BindingObject
        {
            get { return _bindingObject; }
            set { OnNotifyPropertyChanged("BindingObject", ref _bindingObject, value); }
        }

        public AssociationTypes SmartObjectAssociationType
        {
            get { return _smartObjectAssociationType; }
            set { OnNotifyPropertyChanged("SmartObjectAssociationType", ref _smartObjectAssociationType, value); }
        }

        public AssociationTypes ProcessAssociationType
        {
            get { return _processAssociationType; }
            set { OnNotifyPropertyChanged("ProcessAssociationType", ref _processAssociationType, value); }
        }
        
        public AssociationType SOAssociationType
        {
            get
            {
                // Maps (process side, SmartObject side) to one value: (OneToOne, OneToOne) gives
                // OneToOne, (OneToMany, OneToOne) gives OneToMany, (OneToOne, OneToMany) gives
                // ManyToOne and (OneToMany, OneToMany) gives ManyToMany. These four checks cover
                // every pair of named AssociationTypes members, so the initial OneToOne is only a
                // fallback.
                var type = AssociationType.OneToOne;
                if (_processAssociationType == AssociationTypes.OneToOne &&
                    _smartObjectAssociationType == AssociationTypes.OneToOne)
                {
                    type = AssociationType.OneToOne;
                }
                if (_processAssociationType == AssociationTypes.OneToMany &&
                    _smartObjectAssociationType == AssociationTypes.OneToOne)
                {
                    type = AssociationType.OneToMany;
                }
                if (_processAssociationType == AssociationTypes.OneToOne &&
                    _smartObjectAssociationType == AssociationTypes.OneToMany)
                {
                    type = AssociationType.ManyToOne;
                }
                if (_processAssociationType == AssociationTypes.OneToMany &&
                    _smartObjectAssociationType == AssociationTypes.OneToMany)
                {
                    type = AssociationType.ManyToMany;
                }

                return type;
            }
        }

        public bool Deleted
        {
            get { return _deleted; }
            set { OnNotifyPropertyChanged("Deleted", ref _deleted, value); }
        }
        #endregion

        #region Methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // AliasName and the enum and flag fields are written straight to their fields without
            // change notification; BindingObject goes through its setter.
            if (content.HasProperty("AliasName"))
                _aliasName = content.GetPropertyAsString("AliasName");

            if (content.HasProperty("BindingObject"))
                BindingObject = content.GetPropertyAsPersistableObject("BindingObject") as SmartObjectFieldPart;

            if (content.HasProperty("AssociationProperties"))
            {
                // The getter creates the list if needed and GetListProperty fills it. Each loaded
                // entry then gets Parent set to this association, so its ProcessDataField lookup
                // can reach the process through ParentDefinition.
                content.GetListProperty("AssociationProperties", AssociationProperties);
                foreach (var association in _associationProperties)
                    association.Parent = this;
            }

            if (content.HasProperty("SmartObjectAssociationType"))
                _smartObjectAssociationType = (AssociationTypes)Enum.Parse(typeof(AssociationTypes), content.GetPropertyAsString("SmartObjectAssociationType"), true);

            if (content.HasProperty("ProcessAssociationType"))
                _processAssociationType = (AssociationTypes)Enum.Parse(typeof(AssociationTypes), content.GetPropertyAsString("ProcessAssociationType"), true);

            if (content.HasProperty("Deleted"))
                _deleted = content.GetPropertyAsBoolean("Deleted");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Each value is written only when it differs from its default (empty alias, no
            // binding, OneToOne, empty list, false), which matches the fallbacks OnLoad keeps when
            // a key is missing.
            if (!String.IsNullOrEmpty(_aliasName))
                content.SetProperty("AliasName", _aliasName);

            if (_bindingObject != null)
                content.SetProperty("BindingObject", _bindingObject);

            if (_smartObjectAssociationType != AssociationTypes.OneToOne)
                content.SetProperty("SmartObjectAssociationType", _smartObjectAssociationType.ToString());
            if (_processAssociationType != AssociationTypes.OneToOne)
                content.SetProperty("ProcessAssociationType", _processAssociationType.ToString());

            if (_associationProperties != null && _associationProperties.Count > 0)
                content.SetListProperty("AssociationProperties", _associationProperties);

            if (_deleted)
                content.SetProperty("Deleted", _deleted);
        }

        public override T Clone<T>()
        {
            var association = base.Clone<Association>();
            association.BindingObject = _bindingObject != null ? _bindingObject.Clone<SmartObjectFieldPart>() : null;
            // A source with no list gives a copy with a null list, which the getter recreates on
            // demand. Otherwise every entry is cloned and reparented to the copy rather than to
            // this association.
            var properties = _associationProperties != null ? new PersistableObjectList<AssociationProperty>() : null;
            if (properties != null)
            {
                foreach (var property in _associationProperties)
                {
                    var copy = property.Clone<AssociationProperty>();
                    copy.Parent = association;
                    properties.Add(copy);
                }
            }
            association.AssociationProperties = properties;
            // Scalar fields are copied directly, so the copy raises no change notifications for
            // them.
            association._aliasName = _aliasName;
            association._smartObjectAssociationType = _smartObjectAssociationType;
            association._processAssociationType = _processAssociationType;
            association._deleted = _deleted;
            return association as T;
        }

        protected override IEnumerable ContainedList
        {
            get { return null; }
        }


        protected override void Dispose(bool disposing)
        {
            // Owned children are disposed only on explicit disposal; the references are cleared in
            // both cases.
            if (disposing)
            {
                if (_bindingObject != null)
                    _bindingObject.Dispose();
                if (_associationProperties != null)
                    _associationProperties.Dispose();
            }
            _aliasName = null;
            _bindingObject = null;
            _associationProperties = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the first entry whose resolved process data field has dataField's name, compared
        /// ignoring case under the invariant culture. Returns null when nothing matches or the list
        /// was never created. Entries whose stored GUID no longer resolves to a process field are
        /// skipped.
        /// </summary>
        public AssociationProperty FindAssociationProperty(DataField dataField)
        {
            try
            {
                AssociationProperty association = null;
                if (_associationProperties != null)
                {
                    foreach (var existing in _associationProperties)
                    {
                        if (existing.ProcessDataField != null &&
                            existing.ProcessDataField.Name.Equals(dataField.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            association = existing;
                            break;
                        }
                    }
                }
                return association;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Cardinality of a single side; SOAssociationType combines a process-side value with a
        /// SmartObject-side value.
        /// </summary>
        public enum AssociationTypes
        {
            OneToOne,
            OneToMany,
        }
    }
}
