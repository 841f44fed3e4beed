/*
 * Holds the state of one association between a current SmartObject and an associated one: keys,
 * internal and display names for both sides, whether each side is a many side, composite-object
 * names, the tables of mapped properties and methods, alias names and a set of flags. Every public
 * property reads its own private field directly and writes through the inherited
 * OnNotifyPropertyChanged, passing its own name as a string and the field by reference. The class
 * has no logic of its own, so callers decide what the values mean and in what order they are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using SourceCode.Framework;


namespace SourceCode.SmartObjects.Wizards
{
    public class AssociationItem : PersistableObject
    {
        /// <summary>
        /// These two flags are nullable, unlike the plain Boolean fields below. They start as null,
        /// so a caller can tell a side that was never set apart from one set to false.
        /// </summary>
        private Boolean? _isCurrentObjectManyAssociation;
        private Boolean? _isAssociatedObjectManyAssociation;
        private String _currentObjectKey;
        private String _associatedObjectKey;
        private String _currentSmartObjectName;
        private String _associatedSmartObjectName;
        private String _currentSmartObjectDisplayName;
        private String _associatedSmartObjectDisplayName;
        /// <summary>
        /// The four DataTable fields start as null until a setter supplies a table. Nothing in this
        /// class creates, fills or clears them.
        /// </summary>
        private DataTable _compositeProperties;
        private DataTable _mappedProperties;
        private DataTable _mappedMethods;
        private String _compositeObjectDisplayName;
        private String _compositeSmartObjectName;
        private Boolean _isManualAssociation;
        private Boolean _associationHasChanged;
        private Boolean _isCompositeVisisble;
        private DataTable _propertyTypes;
        /// <summary>
        /// Starts at zero, and no range is checked anywhere in this class.
        /// </summary>
        private Int32 _editPosition;
        private String _assocAliasName;
        private String _AssocAliasDisplayName;
        private String _assocNewProperty;
        
        private Boolean _isAssocOnCurrent;
        private Boolean _isPropertyJustExtended;

        #region Constructors

        /// <summary>
        /// Leaves every field at its default: null for strings, tables and the nullable flags,
        /// false for the plain flags and zero for EditPosition.
        /// </summary>
        public AssociationItem()
        { }

        #endregion

        #region Public properties

        public Boolean? IsCurrentObjectManyAssociation
        {
            get { return _isCurrentObjectManyAssociation; }
            // The setter never assigns the field itself. The field is passed by reference, so
            // OnNotifyPropertyChanged from PersistableObject is the only code here that can change
            // it, and the string tells that method which property is involved.
            set { OnNotifyPropertyChanged("IsCurrentObjectManyAssociation", ref _isCurrentObjectManyAssociation, value); }
        }

        public Boolean? IsAssociatedObjectManyAssociation
        {
            get { return _isAssociatedObjectManyAssociation; }
            set { OnNotifyPropertyChanged("IsAssociatedObjectManyAssociation", ref _isAssociatedObjectManyAssociation, value); }
        }

        public String CurrentObjectKey
        {
            get { return _currentObjectKey; }
            // Each name string repeats its property's name exactly, because it is the only thing
            // passed that identifies the property. Renaming a property without updating its string
            // puts the two out of step.
            set { OnNotifyPropertyChanged("CurrentObjectKey", ref _currentObjectKey, value); }
        }

        public String AssociatedObjectKey
        {
            get { return _associatedObjectKey; }
            set { OnNotifyPropertyChanged("AssociatedObjectKey", ref _associatedObjectKey, value); }
        }

        public String CurrentSmartObjectName
        {
            get { return _currentSmartObjectName; }
            set { OnNotifyPropertyChanged("CurrentSmartObjectName", ref _currentSmartObjectName, value); }
        }

        public String AssociatedSmartObjectName
        {
            get { return _associatedSmartObjectName; }
            set { OnNotifyPropertyChanged("AssociatedSmartObjectName", ref _associatedSmartObjectName, value); }
        }

        public String CurrentSmartObjectDisplayName
        {
            get { return _currentSmartObjectDisplayName; }
            set { OnNotifyPropertyChanged("CurrentSmartObjectDisplayName", ref _currentSmartObjectDisplayName, value); }
        }

        public String AssociatedSmartObjectDisplayName
        {
            get { return _associatedSmartObjectDisplayName; }
            set { OnNotifyPropertyChanged("AssociatedSmartObjectDisplayName", ref _associatedSmartObjectDisplayName, value); }
        }

        public DataTable CompositeProperties
        {
            get { return _compositeProperties; }
            set { OnNotifyPropertyChanged("CompositeProperties", ref _compositeProperties, value); }
        }

        public DataTable MappedProperties
        {
            get { return _mappedProperties; }
            set { OnNotifyPropertyChanged("MappedProperties", ref _mappedProperties, value); }
        }

        public DataTable MappedMethods
        {
            get { return _mappedMethods; }
            set { OnNotifyPropertyChanged("MappedMethods", ref _mappedMethods, value); }
        }

        public String CompositeObjectDisplayName
        {
            get { return _compositeObjectDisplayName; }
            set { OnNotifyPropertyChanged("CompositeObjectDisplayName", ref _compositeObjectDisplayName, value); }
        }

        public String CompositeSmartObjectName
        {
            get { return _compositeSmartObjectName; }
            set { OnNotifyPropertyChanged("CompositeSmartObjectName", ref _compositeSmartObjectName, value); }
        }

        public Boolean IsManualAssociation
        {
            get { return _isManualAssociation; }
            set { OnNotifyPropertyChanged("IsManualAssociation", ref _isManualAssociation, value); }
        }

        public Boolean AssociationHasChanged
        {
            get { return _associationHasChanged; }
            set { OnNotifyPropertyChanged("AssociationHasChanged", ref _associationHasChanged, value); }
        }

        public Boolean IsCompositeVisisble
        {
            get { return _isCompositeVisisble; }
            set { OnNotifyPropertyChanged("IsCompositeVisisble", ref _isCompositeVisisble, value); }
        }

        public DataTable PropertyTypes
        {
            get { return _propertyTypes; }
            set { OnNotifyPropertyChanged("PropertyTypes", ref _propertyTypes, value); }
        }

        public Int32 EditPosition
        {
            get { return _editPosition; }
            set { OnNotifyPropertyChanged("EditPosition", ref _editPosition, value); }
        }

        public string AssocAliasName
        {
            get { return _assocAliasName; }
            set { OnNotifyPropertyChanged("AssocAliasName", ref _assocAliasName, value); }
        }

        public string AssocAliasDisplayName
        {
            get { return _AssocAliasDisplayName; }
            set { OnNotifyPropertyChanged("AssocAliasDisplayName", ref _AssocAliasDisplayName, value); }
        }

        public string AssocNewProperty
        {
            get { return _assocNewProperty; }
            set { OnNotifyPropertyChanged("AssocNewProperty", ref _assocNewProperty, value); }
        }

        public bool IsAssocOnCurrent
        {
            get { return _isAssocOnCurrent; }
            set { OnNotifyPropertyChanged("IsAssocOnCurrent", ref _isAssocOnCurrent, value); }
        }

        public Boolean IsPropertyJustExtended
        {
            get { return _isPropertyJustExtended; }
            set { OnNotifyPropertyChanged("IsPropertyJustExtended", ref _isPropertyJustExtended, value); }
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Returns null rather than an empty collection, so any base-class code that reads this
        /// list gets null for this item.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        #endregion

    }
}
