/*
 * Models one smart object for authoring. It holds its properties, its methods (each runs execution
 * blocks that wrap a service instance and its first service object), its associations, its default
 * methods, a lookup, views and an optional extending object. The Create overloads and
 * GetSmartObjectDefForServiceObject fill properties and methods from a service object or an
 * extender's preview. The Map* methods attach Mapping records to block-local copies of service
 * properties and parameters, and Build checks the result and throws the collected findings.
 * Renaming flows through SetExtendObjectName into the extender, the block service objects and the
 * method mappings. Two formats are kept: OnLoad/OnSave for the project file, and ReadXml/WriteXml
 * for the "smartobjectroot" publish XML that deployment packages carry.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text.RegularExpressions;

using SourceCode.Xml;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Interfaces;
using SourceCode.Framework.Deployment;
using SourceCode.ProjectSystem;
using SourceCode.SmartObjects.Authoring.Properties;
using SourceCode.Framework.Collections;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// Most child collections are created lazily by their getters, so the backing fields stay null
    /// until first read. OnSave and Dispose test the raw fields, so a collection that was never
    /// touched is neither written nor disposed.
    /// </summary>
    public class SmartObjectDefinition : PersistableContainerObjectXmlTextSerializable, IProjectFileContent, IServiceProvider, IValidationContainer,
        IDeploymentContainer, IDeployable, IRepairValidationError, ISupportViews<SmartObjectView>
    {
        #region Variables
        /// <summary>
        /// Set to true by ReadXml and cleared by Clone and SetNameForRedeploy. While it is true,
        /// the Name setter keeps the current system name.
        /// </summary>
        private bool _published;
        private bool _isExtendible;
        private bool _createdFromLocal;
        /// <summary>
        /// Only stored, persisted by OnSave and restored by OnLoad in the code shown here.
        /// </summary>
        private bool _doPropertyUpdate;
        /// <summary>
        /// The Inconsistent setter writes this field and OnSave persists it, but the Inconsistent
        /// getter does not read it; the getter recomputes its answer from the methods.
        /// </summary>
        private bool _inConsistent;
        private int _version;
        /// <summary>
        /// Entries are appended without a duplicate check by AssignTypes, Create and both loaders.
        /// </summary>
        private List<SmartObjectDefinitionType> _types;
        private MetaDataDefinition _metadata;
        private SmartObjectDefault _default;
        private SmartPropertyDefinitionCollection _properties;
        private SmartMethodDefinitionCollection _methods;
        private AssociationDefinitionCollection _associations;
        /// <summary>
        /// Null means the definition has no extender. SetExtendObjectName and the property sync
        /// helpers test it before doing any work.
        /// </summary>
        private ExtendObject _extendingObject;
        private LookupDefinition _lookup;
        private SmartObjectDefinitionMode _mode;
        /// <summary>
        /// The names of service elements kept in Metadata. They are read by the DeploymentCategory
        /// and UseDeploymentCategory properties.
        /// </summary>
        internal const string DEPLOYMENTCATEGORY = "deploymentcategory";
        internal const string USEDEPLOYMENTCATEGORY = "usecategory";

        //Version 2 items
        private SourceCode.Framework.Collections.ViewCollection<SmartObjectView> _views;
        /// <summary>
        /// Null until it is set or until the CurrentView getter falls back to the first view.
        /// </summary>
        private SmartObjectView _currentView;

        /// <summary>
        /// Passed to package.Execute by Deploy(DeploymentPackage). It stays null unless
        /// SetOutputLogger is called.
        /// </summary>
        private IEngineProxy BuildLogger;
        #endregion

        #region Constructors
        /// <summary>
        /// Simple mode is the default; the static Create(ServiceObject) switches to Advanced. The
        /// view collection is created here with this object as its owner, so Views is non-null
        /// until Dispose.
        /// </summary>
        public SmartObjectDefinition()
        {
            _mode = SmartObjectDefinitionMode.Simple;
            _views = new SourceCode.Framework.Collections.ViewCollection<SmartObjectView>(this);
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Guarded by IsDisposed, so a second call returns at once. Owned children are disposed
        /// only when disposing is true, but the fields and event handlers are cleared in both cases
        /// so that nothing keeps subscribers or children reachable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
                return;

            if (disposing)
            {
                // The type list holds enum values, so it is cleared rather than disposed.
                if (_types != null)
                    _types.Clear();

                if (_metadata != null)
                    _metadata.Dispose();

                if (_default != null)
                    _default.Dispose();

                if (_properties != null)
                    _properties.Dispose();

                if (_methods != null)
                    _methods.Dispose();

                if (_associations != null)
                    _associations.Dispose();

                if (_extendingObject != null)
                    _extendingObject.Dispose();

                if (_lookup != null)
                    _lookup.Dispose();

                if (_views != null)
                    _views.Dispose();
            }

            // After this the lazy getters would quietly build new empty children. Build therefore
            // checks IsDisposed before it reads anything.
            _types = null;
            _metadata = null;
            _default = null;
            _properties = null;
            _methods = null;
            _associations = null;
            _extendingObject = null;
            _lookup = null;

            _currentView = null;
            _views = null;

            // Dropping the event delegates releases every subscriber that RepairError and
            // CurrentViewChanged still hold.
            BuildLogger = null;
            RepairError = null;
            CurrentViewChanged = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The unique smartobject name.  Since this will also be the name of the extending object - this is setting the SO name and using the SO name to set the extending object name.
        /// This is a readonly property when this object is used for publish - because we dont permit names to be changed when deployed.
        /// </summary>
        /// <value>The unique smartobject name.</value>
        public override string Name
        {
            get { return this._name; }
            set
            { 
                // The raw input is compared, not its normalized form. So "Order Item" differs from
                // a stored "Order_Item" and still re-runs SetExtendObjectName, even though the
                // name it normalizes to is the same.
                if (this._name != value)
                {
                    // A published definition keeps its system name, but the extender sync below
                    // still runs and pushes the unchanged name and metadata out.
                    if (!_published)
                        base.OnNotifyPropertyChanged<string>("Name", ref this._name, GetNameFromDisplay(value));
                    SetExtendObjectName();
                }
            }
        }

        public bool IsExtendible
        {
            get { return this._isExtendible; }
            set 
            {
                // Turning extensibility off strips the "serviceinstance" and "serviceobject"
                // service elements and drops the extender. After that GetBaseServiceInstanceGuid
                // returns Guid.Empty and the extender sync helpers do nothing. Turning it on adds
                // nothing; SetBaseServiceInstance writes those elements before it sets the flag.
                if (!value){
                    // The lookup goes through the Metadata getter, which creates _metadata if
                    // needed, so the following lines can use the field directly.
                    int index = Metadata.ServiceElements.GetIndexByName("serviceinstance");
                    if (index != -1)
                        _metadata.ServiceElements.Remove(_metadata.ServiceElements[index]);
                    index = _metadata.ServiceElements.GetIndexByName("serviceobject");
                    if (index != -1)
                        _metadata.ServiceElements.Remove(_metadata.ServiceElements[index]);
                    this._extendingObject = null;
                }

                base.OnNotifyPropertyChanged<bool>("IsExtendible", ref this._isExtendible, value);
            }
        }

        public bool Inconsistent
        {
            get
            {
                // The result is true as soon as any method reports Inconsistent. With no methods
                // it is false.
                foreach (SmartMethodDefinition methodDefinition in this.Methods)
                {
                    if (methodDefinition.Inconsistent)
                        return true;
                }

                return false; 
            }
            set { base.OnNotifyPropertyChanged<bool>("Inconsistent", ref this._inConsistent, value); }
        }

        /// <summary>
        /// Created on first read with this object as its owner. Callers get the live instance, so
        /// edits to it change this definition.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get
            {
                if (null == this._metadata)
                {
                    this._metadata = new MetaDataDefinition(this);
                }

                return this._metadata;
            }
            set { base.OnNotifyPropertyChanged<MetaDataDefinition>("Metadata", ref this._metadata, value); }
        }

        public int Version
        {
            get { return this._version; }
            // Internal set: it is assigned from the publish XML and the project file loaders.
            internal set { base.OnNotifyPropertyChanged<int>("Version", ref this._version, value); }
        }

        /// <summary>
        /// There is no setter, so callers and loaders change this one list in place.
        /// </summary>
        public List<SmartObjectDefinitionType> Types
        {
            get
            {
                if (this._types == null)
                {
                    this._types = new List<SmartObjectDefinitionType>();
                }

                return this._types;
            }
        }

        /// <summary>
        /// Holds the default method entries. SetSmartMethodsWithServiceObject fills them and
        /// ResetDefaultMethodRefs relinks them after loading.
        /// </summary>
        public SmartObjectDefault Default
        {
            get
            {
                if (null == this._default)
                {
                    this._default = new SmartObjectDefault(this);
                }

                return this._default;
            }
        }

        /// <summary>
        /// Created on first read, owned by this object. Properties are looked up by system name
        /// throughout this class.
        /// </summary>
        public SmartPropertyDefinitionCollection Properties
        {
            get
            {
                if (null == this._properties)
                {
                    this._properties = new SmartPropertyDefinitionCollection(this);
                }

                return this._properties;
            }
        }

        /// <summary>
        /// Created on first read. Method lookups by name (Methods[name]) are used by all the
        /// mapping methods, which check existence first with CheckMethodName.
        /// </summary>
        public SmartMethodDefinitionCollection Methods
        {
            get
            {
                if (null == this._methods)
                {
                    this._methods = new SmartMethodDefinitionCollection(this);
                }

                return this._methods;
            }
        }

        /// <summary>
        /// Created on first read. Loading also fills its AllAssociations list, which keeps entries
        /// marked for deletion so that OnSave can write them back.
        /// </summary>
        public AssociationDefinitionCollection Associations
        {
            get
            {
                if (null == this._associations)
                {
                    this._associations = new AssociationDefinitionCollection(this);
                }

                return this._associations;
            }
        }

        public bool CreatedFromLocal
        {
            get { return this._createdFromLocal; }
            // The change notice uses the name "CreatedLocal", which is also the key that OnSave
            // writes and OnLoad reads.
            internal set { base.OnNotifyPropertyChanged<bool>("CreatedLocal", ref this._createdFromLocal, value); }
        }

        public ExtendObject ExtendingObject
        {
            get { return this._extendingObject; }
            // Internal set: only the Create paths, SetExtendObjectName(ExtendObject) and the two
            // loaders assign it. The IsExtendible setter clears the field directly.
            internal set { base.OnNotifyPropertyChanged<ExtendObject>("ExtendingObject", ref this._extendingObject, value); }
        }

        public LookupDefinition Lookup
        {
            // The getter always returns an instance, creating an empty one if needed. That is why
            // WriteXml tests Lookup.Method rather than Lookup for null.
            get
            {
                if (null == _lookup)
                {
                    _lookup = new LookupDefinition(this);
                }

                return _lookup;
            }
            set 
            {
                // Assigning null also removes the LookUp type, so the type list stops claiming a
                // lookup that no longer exists. The next read of Lookup creates a new empty
                // instance.
                if (value == null && this.Types.Contains(SmartObjectDefinitionType.LookUp))
                {
                    this.Types.Remove(SmartObjectDefinitionType.LookUp);
                }
                this.OnNotifyPropertyChanged<LookupDefinition>("Lookup", ref this._lookup, value); 
            }
        }

        public SmartObjectDefinitionMode Mode
        {
            get { return _mode; }
            set { base.OnNotifyPropertyChanged<SmartObjectDefinitionMode>("Mode", ref this._mode, value); }
        }

        /// <summary>
        /// Internal set: ReadXml sets it to true and Clone sets it to false on the copy. The Name
        /// setter reads it.
        /// </summary>
        public bool Published
        {
            get { return this._published; }
            internal set { base.OnNotifyPropertyChanged<bool>("Published", ref this._published, value); }
        }

        /// <summary>
        /// Returns the DeploymentCategory if set - otherwise null.  The corresponding method AddDeploymentCategory must be called to set the category
        /// </summary>
        /// <value>The deployment category.</value>
        public string DeploymentCategory
        {
            get 
            {
                // Returns null when no "deploymentcategory" element exists. An element with a null
                // value also yields null.
                ServiceElementDefinition definition = this.Metadata.GetServiceElement(SmartObjectDefinition.DEPLOYMENTCATEGORY);
                if (null == definition)
                    return null;

                return definition.Value;
            }
            // Routes through AddDeploymentCategory, which creates the element on first use.
            set { this.AddDeploymentCategory(value); }
        }

        public bool UseDeploymentCategory
        {
            get
            {
                // Only the presence of the "usecategory" element counts, not its value. No element
                // means true; any element means false.
                ServiceElementDefinition definition = this.Metadata.GetServiceElement(SmartObjectDefinition.USEDEPLOYMENTCATEGORY);
                if (null == definition)
                    return true;

                return false;
            }
            set { this.SetUseDeploymentCategory(value); }
        }
        #endregion

        #region V2 Properties
        /// <summary>
        /// When nothing is selected and views exist, the first view is chosen and cached, so later
        /// reads return the same view. With no views the result is null.
        /// </summary>
        public SmartObjectView CurrentView
        {
            get 
            {
                if (this._currentView == null && this.Views != null && this.Views.Count > 0)
                {
                    this._currentView = this.Views[0];
                }
                return this._currentView; 
            }
            set 
            {
                // The difference is taken before the base call assigns the field, so
                // CurrentViewChanged fires only for a new reference.
                bool isChanged = this._currentView != value;
                base.OnNotifyPropertyChanged<SmartObjectView>("CurrentView", ref this._currentView, value, true);
                if (isChanged) this.OnViewChanged();
            }
        }

        private void OnViewChanged()
        {
            // The event is raised only if someone has subscribed and events are enabled on this
            // object.
            if (this.CurrentViewChanged != null && this.IsEventsEnabled)
            {
                this.CurrentViewChanged(this, EventArgs.Empty);
            }
        }

        public SourceCode.Framework.Collections.ViewCollection<SmartObjectView> Views
        {
            // Created in the constructor and set to null by Dispose.
            get { return this._views; }
        }
        #endregion

        #region V3 Properties

        internal bool DoPropertyUpdate
        {
            get { return _doPropertyUpdate; }
            set { base.OnNotifyPropertyChanged<bool>("DoPropertyUpdate", ref this._doPropertyUpdate, value); }
        }
        #endregion

        #region Methods
        #region Association Methods
        /// <summary>
        /// Adds or updates this smartobject with an association to a smartobject in the Management DB or Local SmartObject Project- using the SmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject.</param>
        /// <param name="associatedSmartProperty">The associated smart property on the associated smartobject.</param>
        /// <param name="mapToProperty">Map to property on this smartobject.</param>
        /// <param name="associationName">Name of the association.</param>
        /// <param name="associationDisplay">The association display.</param>
        public void AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            string associationName, Display associationDisplay)
        {
            // Uses OneToMany and drops the returned definition. The core overload below does the
            // checks and the upsert.
            this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, AssociationType.OneToMany, associationName, associationDisplay);
        }

        public void AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            string associationName, Display associationDisplay, string compositeAssociationName)
        {
            // The composite association name is set after the core call returns. This includes the
            // case where the core call returned early on a matching existing property pair.
            AssociationDefinition associationDef = this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, AssociationType.OneToMany, associationName, associationDisplay);
            associationDef.CompositeAssociation = compositeAssociationName;
        }
        /// <summary>
        /// Adds or updates this smartobject with an association to a smartobject in the Management DB or Local SmartObject Project- using the SmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject.</param>
        /// <param name="associatedSmartProperty">The associated smart property on the associated smartobject.</param>
        /// <param name="mapToProperty">Map to property on this smartobject.</param>
        /// <param name="associationDisplayName">Display name of the association - this will be used to create the association name by removing spaces and non valid chars</param>
        public void AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            string associationDisplayName)
        {
            // The system name comes from the display text, e.g. "Order Lines" gives the name
            // "Order_Lines" and the display "Order Lines".
            this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, AssociationType.OneToMany,
                GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
        }

        public void AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            string associationDisplayName, string compositeAssociationName)
        {
            AssociationDefinition associationDef = this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, AssociationType.OneToMany,
                GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
            associationDef.CompositeAssociation = compositeAssociationName;
        }


        /// <summary>
        /// Adds or updates this smartobject with an association to a smartobject in the Management DB or Local SmartObject Project- using the SmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject.</param>
        /// <param name="associatedSmartProperty">The associated smart property on the associated smartobject.</param>
        /// <param name="mapToProperty">Map to property on this smartobject.</param>
        /// <param name="associationType">The association type.</param>
        /// <param name="associationDisplayName">Display name of the association - this will be used to create the association name by removing spaces and non valid chars</param>
        public AssociationDefinition AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            AssociationType associationType, string associationDisplayName)
        {
            // Same derivation of the name from the display text, with the association type passed
            // through and the definition returned.
            return this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, associationType, GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
        }

        /// <summary>
        /// Adds or updates this smartobject with an association to a smartobject in the Management DB or Local SmartObject Project- using the SmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The built smartobject for the associated smart object.</param>
        /// <param name="associatedSmartProperty">The associated smart property on the associated smartobject.</param>
        /// <param name="mapToProperty">Map to property on this smartobject.</param>
        /// <param name="associationName"></param>
        /// <param name="associationDisplay">The association display.</param>
        /// <returns></returns>
        public AssociationDefinition AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            AssociationType associationType, string associationName, Display associationDisplay)
        {
            // Preconditions: the associated property must exist by name on the associated object,
            // and mapToProperty must exist on this object. Otherwise an Exception with the
            // resource message is thrown before anything changes.
            if (associatedSmartObject.Properties.GetIndexByName(associatedSmartProperty.Name) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorAssociationPropMapping,
                    associatedSmartObject.DisplayName, associatedSmartProperty.DisplayName));
            }

            if (Properties.GetIndexByName(mapToProperty.Name) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartPropertyNotFound,
                    associatedSmartObject.DisplayName));
            }

            AssociationDefinition associationDef;
            // Associations are matched by name only. A known name updates that entry in place,
            // even if it pointed at a different smart object.
            int existAssociateIndex = Associations.FindItemIndexByName(associationName);
            if (existAssociateIndex == -1)
            {
                // A new association copies the associated object's name, guid and version. Its
                // metadata and display are cloned, so later edits to the source do not leak into
                // the stored association.
                associationDef = new AssociationDefinition();
                associationDef.SmartObjectName = associatedSmartObject.Name;
                associationDef.Name = associationName;
                associationDef.Guid = associatedSmartObject.Guid;
                associationDef.Version = associatedSmartObject.Version;

                MetaDataDefinition tmp1 = associatedSmartObject.Metadata.Clone<MetaDataDefinition>();
                associationDef.Metadata = tmp1;
                associationDef.AssociationType = associationType;
                Display tmp2 = associationDisplay.Clone<Display>();
                associationDef.AssociationDisplay = tmp2;

                // Name is the property on the associated object and MapTo is the property on this
                // object. RemoveAssociation relies on MapTo when it deletes the local properties.
                AssociatedProperty associatedProperty = new AssociatedProperty();
                associatedProperty.Name = associatedSmartProperty.Name;
                MetaDataDefinition tmp3 = associatedSmartProperty.Metadata.Clone<MetaDataDefinition>();
                associatedProperty.Metadata = tmp3;
                associatedProperty.MapTo = mapToProperty.Name;
                associationDef.AssociatedProperties.Add(associatedProperty);
                associationDef.AssociationType = associationType;

                // The definition is added only after it is fully filled.
                Associations.Add(associationDef);
            }
            else
            {
                associationDef = Associations[existAssociateIndex];
                // When the stored association already refers to the same name, guid and version,
                // its property list is scanned for a pair that lets the call return without any
                // change.
                if (associationDef.Name == associationName && associationDef.Guid == associatedSmartObject.Guid && associationDef.Version == associatedSmartObject.Version)
                {
                    foreach (AssociatedProperty prop in associationDef.AssociatedProperties)
                    {
                        if (prop.MapTo == associatedSmartProperty.Name && prop.Name == mapToProperty.Name)
                            return associationDef;
                    }
                }

                // Otherwise the identity, metadata, type and display are overwritten. Re-adding
                // under an existing name can therefore retarget the association to another object
                // or version.
                associationDef.SmartObjectName = associatedSmartObject.Name;
                associationDef.Name = associationName;
                associationDef.Guid = associatedSmartObject.Guid;
                associationDef.Version = associatedSmartObject.Version;
                MetaDataDefinition tmp1 = associatedSmartObject.Metadata.Clone<MetaDataDefinition>();
                associationDef.Metadata = tmp1;
                associationDef.AssociationType = associationType;
                Display tmp2 = associationDisplay.Clone<Display>();
                associationDef.AssociationDisplay = tmp2;

                // A new associated property is appended unless the other-side name and the local
                // MapTo both already occur. They need not occur on the same entry. Example: with
                // the pair ID→CustomerID stored, adding ID→OrderCustomer finds "ID" but not
                // "OrderCustomer", so a second entry is appended.
                int indexPropertyAssociation = associationDef.AssociatedProperties.GetIndexByMapToName(mapToProperty.Name);

                if (associationDef.AssociatedProperties.GetIndexByName(associatedSmartProperty.Name) == -1 || indexPropertyAssociation == -1)
                {
                    // Adding a new associated property
                    AssociatedProperty associatedProperty = new AssociatedProperty();
                    associatedProperty.Name = associatedSmartProperty.Name;
                    associatedProperty.MapTo = mapToProperty.Name;
                    MetaDataDefinition tmp3 = associatedSmartProperty.Metadata.Clone<MetaDataDefinition>();
                    associatedProperty.Metadata = tmp3;
                    associationDef.AssociatedProperties.Add(associatedProperty);
                }
            }
            return associationDef;
        }
        /// <summary>
        /// Adds an association from management or local project to the SmartObject - using the AssociatedSmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject.</param>
        /// <param name="associatedSmartProperty">The associated smartobject smart property.</param>
        /// <param name="mapToProperty">A smartobject smartproperty to map to the associated smartobject</param>
        /// <param name="associationName">Name of the association - the association name must be unique.</param>
        /// <param name="compositeServiceInstance">The composite service instance.</param>
        /// <param name="compositeObjectName">Name of the composite object.</param>
        /// <param name="compositeProperties">The composite properties.</param>
        /// <returns></returns>
        public AssociationDefinition AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            AssociationType associationType, string associationName, ServiceInstance compositeServiceInstance, string compositeObjectName, ExtendObjectProperty[] compositeProperties, Display associationDisplay)
        {
            // Builds or updates the association through the core overload, then attaches an
            // extender for the composite object built from the given properties and service
            // instance.
            AssociationDefinition associationDef = AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, associationType, associationName,
                associationDisplay);

            associationDef.CreateAssociatedExtender(compositeObjectName, compositeProperties, compositeServiceInstance);
            return associationDef;
        }

        public AssociationDefinition AddAssociation(SmartObjectDefinition associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            AssociationType associationType, string associationDisplayName, ServiceInstance compositeServiceInstance, string compositeObjectName, ExtendObjectProperty[] compositeProperties)
        {
            // Derives the system name from the display text and delegates to the composite
            // overload above.
            return this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, associationType, GetNameFromDisplay(associationDisplayName),
                compositeServiceInstance, compositeObjectName, compositeProperties, new Display(associationDisplayName));
        }

        /// <summary>
        /// Adds an association from management or local project to the SmartObject - using the AssociatedSmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject - base info will come from this - ie. name, guid, version.</param>
        /// <param name="associatedSmartProperty">The associated smartobject smart property.</param>
        /// <param name="thisSmartProperty">A smartobject smartproperty to map to the associated smartobject</param>
        /// <param name="associationName">Name of the that will represent this association in the SmartObject.</param>
        public void AddAssociation(SmartObjectDefinition associatedSmartObject, SmartObjectDefinition compositeSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition thisSmartProperty, 
            SmartPropertyDefinition compositeSmartPropery, AssociationType associationType, string associationName, Display associationDisplay)
        {
            // These new instances are used only when no association has this name. The
            // existing-name branch below replaces both of them.
            AssociationDefinition associationDef = new AssociationDefinition();
            AssociatedProperty property = new AssociatedProperty();
            int existAssociateIndex = Associations.FindItemIndexByName(associationName);
            // The composite object must already carry the Composite type. Otherwise the call
            // throws before anything is changed.
            if (!compositeSmartObject.Types.Contains(SmartObjectDefinitionType.Composite))
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorCompositeObject,
                    compositeSmartObject.Name));
            }

            // Check if properties is in the right smartobjects
            this.CheckIfSmartPropertyInSmartObject(compositeSmartPropery, compositeSmartObject);
            // Each property must belong to the object it is paired with, so a swapped argument
            // fails here before any change is made.
            this.CheckIfSmartPropertyInSmartObject(associatedSmartProperty, associatedSmartObject);
            this.CheckIfSmartPropertyInSmartObject(thisSmartProperty, this);

            if (existAssociateIndex != -1)
            {
                associationDef = Associations[existAssociateIndex];
                // Index of the entry whose MapTo is this object's property, and index of the entry
                // whose Name is the associated property.
                int index = associationDef.AssociatedProperties.GetIndexByMapToName(thisSmartProperty.Name);
                int associateindex = associationDef.AssociatedProperties.GetIndexByName(associatedSmartProperty.Name);
                // Unless one associated property already pairs both names, a new associated
                // property is appended instead of overwriting an existing one.
                if ( associateindex == -1 || index != associateindex)
                {
                    // Use New associated property
                    property = new AssociatedProperty();
                    // The new empty entry is filled with the names at the end of the method.
                    associationDef.AssociatedProperties.Add(property);
                }
                else
                {
                    // Use existing associated property
                    property = associationDef.AssociatedProperties[associateindex];
                }
            }

            // The identity and composite fields are written in both branches, so an existing
            // association is retargeted to the objects passed in now.
            associationDef.SmartObjectName = associatedSmartObject.Name;
            associationDef.Name = associationName;
            associationDef.Guid = associatedSmartObject.Guid;
            associationDef.Version = associatedSmartObject.Version;
            associationDef.CompositeObject = compositeSmartObject.Name;
            associationDef.CompositeObjectGuid = compositeSmartObject.Guid;
            associationDef.AssociationType = associationType;
            associationDef.Metadata = associatedSmartObject.Metadata.Clone<MetaDataDefinition>();
            Display tmp = associationDisplay.Clone<Display>();
            associationDef.AssociationDisplay = tmp;

            // For a new association the definition is registered first and its first (still empty)
            // property is attached. The property's fields are filled just below.
            if (existAssociateIndex == -1)
            {
                Associations.Add(associationDef);
                associationDef.AssociatedProperties.Add(property);
            }

            if (property != null)
            {
                // The chosen entry (new, reused or freshly appended) gets the associated
                // property's name, a clone of its metadata, the local MapTo and the composite
                // property name.
                property.Name = associatedSmartProperty.Name;
                MetaDataDefinition tmpMeta = associatedSmartProperty.Metadata.Clone<MetaDataDefinition>();
                property.Metadata = tmpMeta;
                property.MapTo = thisSmartProperty.Name;
                property.CompositeProperty = compositeSmartPropery.Name;
            }


        }

        public void AddAssociation(SmartObjectDefinition associatedSmartObject, SmartObjectDefinition compositeSmartObject, SmartPropertyDefinition associatedSmartProperty, 
            SmartPropertyDefinition thisSmartProperty, SmartPropertyDefinition compositeSmartPropery, AssociationType associationType, string associationDisplayName)
        {
            // Derives the system name from the display text, e.g. "Order Lines" becomes
            // "Order_Lines".
            this.AddAssociation(associatedSmartObject, compositeSmartObject, associatedSmartProperty, thisSmartProperty, compositeSmartPropery, associationType, GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
        }
        /// <summary>
        /// Adds an association from local object to this SmartObject - using the AssociatedSmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject - base info will come from this - ie. name, guid, version.</param>
        /// <param name="associatedSmartProperty">The associated smartobject smart property.</param>
        /// <param name="mapToProperty">A smartobject smartproperty to map to the associated smartobject</param>
        /// <param name="associationName">Name of that will represent this association in the SmartObject.</param>
        public void AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            string associationName, Display associationDisplay)
        {
            // Same as the SmartObjectDefinition overload, but the associated object is an
            // AssociationSmartObject. It defaults to OneToMany and drops the returned definition.
            this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, AssociationType.OneToMany, associationName, associationDisplay);
        }

        public void AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            string associationName, Display associationDisplay, string compositeAssociationName)
        {
            // As in the other overload, the composite association name is set after the core call,
            // even when that call returned early.
            AssociationDefinition associationDef = this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, AssociationType.OneToMany, associationName, associationDisplay);
            associationDef.CompositeAssociation = compositeAssociationName;
        }
        /// <summary>
        /// Adds an association from management or local project to the SmartObject - using the AssociatedSmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject - base info will come from this - ie. name, guid, version.</param>
        /// <param name="associatedSmartProperty">The associated smartobject smart property.</param>
        /// <param name="mapToProperty">A smartobject smartproperty to map to the associated smartobject</param>
        /// <param name="associationDisplayName">Name of that will represent this association in the SmartObject.  The association name is required, this attempts to remove any characters that are not allowed</param>
        public void AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, 
            SmartPropertyDefinition mapToProperty, string associationDisplayName)
        {
            // Derives the name from the display text and defaults to OneToMany.
            this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, AssociationType.OneToMany,
                GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
        }

        public void AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty,
            SmartPropertyDefinition mapToProperty, string associationDisplayName, string compositeAssociationName)
        {
            // Derives the name from the display text, then records the composite association name
            // on the result.
            AssociationDefinition associationDef = this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty,
                AssociationType.OneToMany, GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
            associationDef.CompositeAssociation = compositeAssociationName;
        }

        /// <summary>
        /// Adds an association from management or local project to the SmartObject - using the AssociatedSmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject - base info will come from this - ie. name, guid, version.</param>
        /// <param name="associatedSmartProperty">The associated smartobject smart property.</param>
        /// <param name="mapToProperty">A smartobject smartproperty to map to the associated smartobject</param>
        /// <param name="associationType">The association type.</param>
        /// <param name="associationDisplayName">DisplayName of the association - the association name must be unique.</param>
        /// <returns></returns>
        public AssociationDefinition AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            AssociationType associationType, string associationDisplayName)
        {
            // Derives the name from the display text and keeps the association type given by the
            // caller.
            return this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, associationType, GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
        }

        public AssociationDefinition AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            AssociationType associationType, string associationName, Display associationDisplay)
        {
            // Same checks as the SmartObjectDefinition overload: both properties must exist by
            // name on their objects, or the call throws before any change.
            if (associatedSmartObject.Properties.GetIndexByName(associatedSmartProperty.Name) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorAssociationPropMapping,
                    associatedSmartObject.DisplayName, associatedSmartProperty.DisplayName));
            }

            if (Properties.GetIndexByName(mapToProperty.Name) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartPropertyNotFound,
                    associatedSmartObject.DisplayName));
            }

            AssociationDefinition associationDef;
            // Associations are matched by name only. An existing entry is updated rather than
            // duplicated.
            int existAssociateIndex = Associations.FindItemIndexByName(associationName);
            if (existAssociateIndex == -1)
            {
                // A new entry copies the name, guid and version of the AssociationSmartObject and
                // clones its metadata and the display.
                associationDef = new AssociationDefinition();
                associationDef.SmartObjectName = associatedSmartObject.Name;
                associationDef.Name = associationName;
                associationDef.Guid = associatedSmartObject.Guid;
                associationDef.Version = associatedSmartObject.Version;

                MetaDataDefinition tmp1 = associatedSmartObject.Metadata.Clone<MetaDataDefinition>();
                associationDef.Metadata = tmp1;
                associationDef.AssociationType = associationType;
                Display tmp2 = associationDisplay.Clone<Display>();
                associationDef.AssociationDisplay = tmp2;

                // Name holds the other object's property and MapTo holds this object's property.
                AssociatedProperty associatedProperty = new AssociatedProperty();
                associatedProperty.Name = associatedSmartProperty.Name;
                MetaDataDefinition tmp3 = associatedSmartProperty.Metadata.Clone<MetaDataDefinition>();
                associatedProperty.Metadata = tmp3;
                associatedProperty.MapTo = mapToProperty.Name;
                associationDef.AssociatedProperties.Add(associatedProperty);
                associationDef.AssociationType = associationType;

                Associations.Add(associationDef);
            }
            else
            {
                associationDef = Associations[existAssociateIndex];
                // When the name, guid and version already match, a matching property pair returns
                // the association unchanged.
                if (associationDef.Name == associationName && associationDef.Guid == associatedSmartObject.Guid && associationDef.Version == associatedSmartObject.Version)
                {
                    foreach (AssociatedProperty prop in associationDef.AssociatedProperties)
                    {
                        if (prop.MapTo == associatedSmartProperty.Name && prop.Name == mapToProperty.Name)
                            return associationDef;
                    }
                }

                // Otherwise the stored identity, metadata, type and display are replaced by the
                // current arguments.
                associationDef.SmartObjectName = associatedSmartObject.Name;
                associationDef.Name = associationName;
                associationDef.Guid = associatedSmartObject.Guid;
                associationDef.Version = associatedSmartObject.Version;
                MetaDataDefinition tmp1 = associatedSmartObject.Metadata.Clone<MetaDataDefinition>();
                associationDef.Metadata = tmp1;
                associationDef.AssociationType = associationType;
                Display tmp2 = associationDisplay.Clone<Display>();
                associationDef.AssociationDisplay = tmp2;

                int indexPropertyAssociation = associationDef.AssociatedProperties.GetIndexByMapToName(mapToProperty.Name);

                // Appends a pair unless both names are already present somewhere in the list.
                if (associationDef.AssociatedProperties.GetIndexByName(associatedSmartProperty.Name) == -1 || indexPropertyAssociation == -1)
                {
                    // Adding a new associated property
                    AssociatedProperty associatedProperty = new AssociatedProperty();
                    associatedProperty.Name = associatedSmartProperty.Name;
                    associatedProperty.MapTo = mapToProperty.Name;
                    MetaDataDefinition tmp3 = associatedSmartProperty.Metadata.Clone<MetaDataDefinition>();
                    associatedProperty.Metadata = tmp3;
                    associationDef.AssociatedProperties.Add(associatedProperty);
                }
            }
            return associationDef;
        }

        /// <summary>
        /// Adds an association from local project object to the SmartObject - using the AssociatedSmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject - base info will come from this - ie. name, guid, version.</param>
        /// <param name="associatedSmartProperty">The associated smartobject smart property.</param>
        /// <param name="mapToProperty">A smartobject smartproperty to map to the associated smartobject</param>
        /// <param name="associationName">Name of the that will represent this association in the SmartObject.</param>
        /// <param name="compositeServiceInstance">The composite service instance.</param>
        /// <param name="compositeObjectName">Name of the composite object.</param>
        /// <param name="compositeProperties">The composite properties.</param>
        /// <param name="associationDisplay">The association display.</param>
        /// <returns></returns>
        public AssociationDefinition AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty,
            AssociationType associationType, string associationName, ServiceInstance compositeServiceInstance, string compositeObjectName, ExtendObjectProperty[] compositeProperties, Display associationDisplay)
        {
            // Core upsert followed by attaching the composite extender, as in the
            // SmartObjectDefinition form.
            AssociationDefinition associationDef = AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, associationType, associationName, associationDisplay);
            associationDef.CreateAssociatedExtender(compositeObjectName, compositeProperties, compositeServiceInstance);

            return associationDef;
        }

        public AssociationDefinition AddAssociation(AssociationSmartObject associatedSmartObject, SmartPropertyDefinition associatedSmartProperty, SmartPropertyDefinition mapToProperty, 
            AssociationType associationType, string associationDisplayName, ServiceInstance compositeServiceInstance, string compositeObjectName, ExtendObjectProperty[] compositeProperties)
        {
            // Derives the system name from the display text and delegates to the
            // composite-extender overload.
            return this.AddAssociation(associatedSmartObject, associatedSmartProperty, mapToProperty, associationType, GetNameFromDisplay(associationDisplayName), compositeServiceInstance, compositeObjectName, compositeProperties, new Display(associationDisplayName));
        }
        /// <summary>
        /// Adds an association from local object to the SmartObjectDefinition - using the AssociatedSmartObjectDefinition object
        /// </summary>
        /// <param name="associatedSmartObject">The associated smartobject - base info will come from this - ie. name, guid, version.</param>
        /// <param name="associatedSmartProperty">The associated smartobject smart property.</param>
        /// <param name="thisSmartProperty">A smartobject smartproperty to map to the associated smartobject</param>
        /// <param name="associationName">Name of that will represent this association in the SmartObject.</param>
        public void AddAssociation(AssociationSmartObject associatedSmartObject, SmartObjectDefinition compositeSmartObject, SmartPropertyDefinition associatedSmartProperty,
            SmartPropertyDefinition thisSmartProperty, SmartPropertyDefinition compositeSmartPropery, AssociationType associationType, string associationName, Display associationDisplay)
        {
            // Used only when the name is new. The existing-name branch replaces both objects.
            AssociationDefinition associationDef = new AssociationDefinition();
            AssociatedProperty property = new AssociatedProperty();
            int existAssociateIndex = Associations.FindItemIndexByName(associationName);
            // The composite object must be typed Composite, or an Exception is thrown before any
            // change.
            if (!compositeSmartObject.Types.Contains(SmartObjectDefinitionType.Composite))
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorCompositeObject,
                    compositeSmartObject.Name));
            }

            // Check if properties is in the right smartobjects
            this.CheckIfSmartPropertyInSmartObject(compositeSmartPropery, compositeSmartObject);
            // Each property is checked against its own object, using the AssociationSmartObject
            // overload of the check for the associated side.
            this.CheckIfSmartPropertyInSmartObject(associatedSmartProperty, associatedSmartObject);
            this.CheckIfSmartPropertyInSmartObject(thisSmartProperty, this);

            if (existAssociateIndex != -1)
            {
                // Reuses the existing entry only when one associated property already links both
                // names. Otherwise a new entry is appended, as in the SmartObjectDefinition
                // overload.
                associationDef = Associations[existAssociateIndex];
                int index = associationDef.AssociatedProperties.GetIndexByMapToName(thisSmartProperty.Name);
                int associateindex = associationDef.AssociatedProperties.GetIndexByName(associatedSmartProperty.Name);
                if (associateindex == -1 || index != associateindex)
                {
                    // We found the associated smartproperty, but it is used for another property - so lets add a new one
                    property = new AssociatedProperty();
                    associationDef.AssociatedProperties.Add(property);
                }
                else
                {
                    property = associationDef.AssociatedProperties[associateindex];
                }
            }

            // Identity, composite object name and guid, type, metadata and display are refreshed
            // in both branches.
            associationDef.SmartObjectName = associatedSmartObject.Name;
            associationDef.Name = associationName;
            associationDef.Guid = associatedSmartObject.Guid;
            associationDef.Version = associatedSmartObject.Version;
            associationDef.CompositeObject = compositeSmartObject.Name;
            associationDef.CompositeObjectGuid = compositeSmartObject.Guid;
            associationDef.AssociationType = associationType;
            associationDef.Metadata = associatedSmartObject.Metadata.Clone<MetaDataDefinition>();
            Display tmp = associationDisplay.Clone<Display>();
            associationDef.AssociationDisplay = tmp;

            if (existAssociateIndex == -1)
            {
                //Add new association
                Associations.Add(associationDef);
                associationDef.AssociatedProperties.Add(property);
            }

            if (property != null)
            {
                // The chosen entry receives the names, cloned metadata and composite property
                // name.
                property.Name = associatedSmartProperty.Name;
                MetaDataDefinition tmpMeta = associatedSmartProperty.Metadata.Clone<MetaDataDefinition>();
                property.Metadata = tmpMeta;
                property.MapTo = thisSmartProperty.Name;
                property.CompositeProperty = compositeSmartPropery.Name;
            }


        }

        public void AddAssociation(AssociationSmartObject associatedSmartObject, SmartObjectDefinition compositeSmartObject, SmartPropertyDefinition associatedSmartProperty,
            SmartPropertyDefinition thisSmartProperty, SmartPropertyDefinition compositeSmartPropery, AssociationType associationType, string associationDisplayName)
        {
            // Derives the name from the display text and delegates.
            this.AddAssociation(associatedSmartObject, compositeSmartObject, associatedSmartProperty, thisSmartProperty, compositeSmartPropery, associationType, GetNameFromDisplay(associationDisplayName), new Display(associationDisplayName));
        }
        #endregion

        /// <summary>
        /// When used will add  a new smartproperty - for local project objects.
        /// </summary>
        /// <param name="smartObjectProperties">The smart object properties.</param>
        public SmartObjectDefinition AddSmartObjectProperties(SmartPropertyDefinition[] smartObjectProperties)
        {
            // Requires an extender, because the properties are pushed into it. Returns this
            // definition so calls can be chained.
            if (this.ExtendingObject == null)
                throw new Exception("SmartObject is not extendible.  Can not add a property.");

            this.AddSmartObjectPropertiesFromLocal(smartObjectProperties);
            return this;
        }

        /// <summary>
        /// Requires ExtendingObject to be set. AddSmartObjectProperties checks this, but a direct
        /// caller must make sure of it.
        /// </summary>
        public void AddSmartObjectPropertiesFromLocal(SmartPropertyDefinition[] newProperties)
        {
            foreach (SmartPropertyDefinition property in newProperties)
            {
                // A property already in the collection is not added again, but it is still synced
                // into the extender below.
                if (!this.Properties.Contains(property))
                    this.Properties.Add(property);
            }
            
            // The order matters. The extender's properties are updated first, so the preview
            // service object read by UpdateSmartPropertiesWithExtendObject already contains them.
            // SetExtendObjectName then syncs names, block service objects and method mappings.
            SetExtendObjectPropertiesWithSmartProperties(newProperties);
            UpdateSmartPropertiesWithExtendObject();
            SetExtendObjectName();
        }

        /// <summary>
        /// Adds the deployment category to the Metadata - this is used to set the directory structure in the K2 Explorer
        /// </summary>
        /// <param name="category">The category - ie. 'SmartObjects' or 'SmartObjects\Finance'.</param>
        public void AddDeploymentCategory(string category)
        {
            // Creates the "deploymentcategory" element on first use. Later calls only overwrite
            // its value, so there is at most one such element.
            ServiceElementDefinition definitionElement = this.Metadata.GetServiceElement(SmartObjectDefinition.DEPLOYMENTCATEGORY);
            if (null == definitionElement)
            {
                definitionElement = new ServiceElementDefinition();
                definitionElement.Name = SmartObjectDefinition.DEPLOYMENTCATEGORY;
                this.Metadata.ServiceElements.AddSilent(definitionElement);
            }

            // The value is stored as given, e.g. "SmartObjects\Finance". A null category leaves
            // DeploymentCategory returning null.
            definitionElement.Value = category;
        }

        /// <summary>
        /// Used when creating a local project - if set to false - it will not add a Deployment Category
        /// </summary>
        /// <param name="use">Whether the deployment category is used.</param>
        public void SetUseDeploymentCategory(bool use)
        {
            ServiceElementDefinition definitionElement = this.Metadata.GetServiceElement(SmartObjectDefinition.USEDEPLOYMENTCATEGORY);
            // Passing true removes the marker element if there is one. Since the getter only tests
            // presence, that makes UseDeploymentCategory true again.
            if (use)
            {
                if (null == definitionElement)
                    return;

                this.Metadata.ServiceElements.RemoveSilent(definitionElement);
            }
            else
            {
                // Passing false creates the marker when it is missing and stores "False". The
                // getter then reports false.
                if (null == definitionElement)
                {
                    definitionElement = new ServiceElementDefinition();
                    definitionElement.Name = SmartObjectDefinition.USEDEPLOYMENTCATEGORY;
                    this.Metadata.ServiceElements.AddSilent(definitionElement);
                }

                definitionElement.Value = use.ToString();
            }
        }

        public void AddDeploymentGuid(Guid guid)
        {
            // Stores the guid's default text form under "deploymentguid" through
            // Metadata.AddServiceElement.
            this.Metadata.AddServiceElement("deploymentguid", guid.ToString());
        }

        /// <summary>
        /// Builds the SmartObject Definition from the defined inputs and throws a SmartObjectDefinitionException if there are validiation failures
        /// </summary>
        /// <exception cref="SmartObjectDefinitionException">SmartObjectDefinitionException - contains a list of validation errors</exception>
        public void Build()
        {
            // The lazy getters would quietly rebuild empty collections on a disposed object, so
            // the check comes first.
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().Name);

            // Findings are collected rather than thrown one by one. A single
            // SmartObjectDefinitionException carries all of them at the end.
            SmartObjectDefinitionExceptionDataCollection exceptions = new SmartObjectDefinitionExceptionDataCollection();

            //we are going to validate all the information contained in this SmartObjectDefinition - creating an exception if we have errors
            SmartObjectDefinitionExceptionData soData = this.ValidateObjectSystemName(this.Name, this.Metadata, "SmartObjectDefinition");
            if (soData != null)
                exceptions.Add(soData);

            foreach (SmartPropertyDefinition property in this.Properties)
            {
                SmartObjectDefinitionExceptionData propData = this.ValidateObjectSystemName(property.Name, property.Metadata, "SmartPropertyDefinition");
                if (propData != null)
                    exceptions.Add(propData);

                // A property that no method maps gives a warning, not an error.
                if (!property.IsMapped())
                {
                    SmartObjectDefinitionExceptionData unusedData = new SmartObjectDefinitionExceptionData();
                    unusedData.Description = string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.WarningSmartPropertyNotUsed, property.DisplayName);
                    unusedData.Category = Resources.CategoryProperties;
                    unusedData.ObjectName = property.DisplayName;
                    unusedData.Type = SmartObjectDefinitionExceptionType.Warning;
                    exceptions.Add(unusedData);
                }
            }

            // A definition without methods is an error.
            if (this.Methods.Count == 0)
            {
                SmartObjectDefinitionExceptionData noMethodData = new SmartObjectDefinitionExceptionData();
                noMethodData.Description = SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartObjectMethod;
                noMethodData.Category = Resources.CategorySmartObjectRoot;
                noMethodData.ObjectName = this.Name;
                noMethodData.Type = SmartObjectDefinitionExceptionType.Error;
                exceptions.Add(noMethodData);
            }

            foreach (SmartMethodDefinition method in this.Methods)
            {
                SmartObjectDefinitionExceptionData methodData = this.ValidateObjectSystemName(method.Name, method.Metadata, "SmartMethodDefinition");
                if (methodData != null)
                    exceptions.Add(methodData);

                // A method with no execution block is an error, reported under this object's name.
                if (method.ExecutionBlocks.Count == 0)
                {
                    SmartObjectDefinitionExceptionData noServiceData = new SmartObjectDefinitionExceptionData();
                    noServiceData.Description = String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartMethodServiceMethod, method.Name);
                    noServiceData.Category = Resources.CategorySmartObjectRoot;
                    noServiceData.ObjectName = this.Name;
                    noServiceData.Type = SmartObjectDefinitionExceptionType.Error;
                    exceptions.Add(noServiceData);
                }
                foreach (ExecutionBlock executionBlock in method.ExecutionBlocks)
                {
                    // Only the first service object of each block is checked. Its mapped
                    // properties must point at existing smart properties when the mapping type is
                    // Property.
                    foreach (ServiceObjectProperty prop in executionBlock.ServiceInstance.ServiceObjects[0].Properties)
                    {
                        if (prop.HasMapping)
                        {
                            // The exact-type tests tell plain properties from XML ones. A subclass
                            // of either type matches neither branch and is not checked.
                            if (prop.GetType() == typeof(ServiceObjectProperty))
                            {
                                if (this.Properties.GetIndexByName(prop.Map.Name) == -1 && prop.Map.MappingType == PropertyMappingType.Property)
                                {
                                    SmartObjectDefinitionExceptionData propMappingData = new SmartObjectDefinitionExceptionData();
                                    propMappingData.Description = Resources.ErrorSvcPropMappedToNonSoProp;
                                    propMappingData.Category = Resources.CategoryMethods;
                                    propMappingData.ObjectName = prop.Name;
                                    propMappingData.Type = SmartObjectDefinitionExceptionType.Error;
                                    exceptions.Add(propMappingData);
                                }
                            }
                            else if (prop.GetType() == typeof(XmlServiceObjectProperty))
                            {
                                XmlServiceObjectProperty xmlProperty = (XmlServiceObjectProperty)prop;
                                // Every mapping of an XML property is checked. The finding names
                                // the owning XML property, not the mapping.
                                foreach (Mapping xmlMap in xmlProperty.Mappings)
                                {
                                    if (this.Properties.GetIndexByName(xmlMap.Name) == -1 && xmlMap.MappingType == PropertyMappingType.Property)
                                    {
                                        SmartObjectDefinitionExceptionData propMappingData = new SmartObjectDefinitionExceptionData();
                                        propMappingData.Description = Resources.ErrorSvcPropMappedToNonSoProp;
                                        propMappingData.Category = Resources.CategoryMethods;
                                        propMappingData.ObjectName = xmlMap.XmlServiceObjectProperty.Name;
                                        propMappingData.Type = SmartObjectDefinitionExceptionType.Error;
                                        exceptions.Add(propMappingData);
                                    }
                                }
                            }
                        }
                    }

                    // Only the first method of the first service object is checked. An unmapped
                    // required property gives a warning, and an unmapped method parameter gives an
                    // error.
                    ServiceObjectMethod currentMethod = executionBlock.ServiceInstance.ServiceObjects[0].Methods[0];
                    foreach (ServiceObjectProperty prop in currentMethod.Validation.RequiredProperties)
                    {
                        if (!prop.HasMapping)
                        {
                            SmartObjectDefinitionExceptionData requiredPropData = new SmartObjectDefinitionExceptionData();
                            requiredPropData.Description = Resources.ErrorServiceObjectMethodProp;
                            requiredPropData.Category = Resources.CategoryMethods;
                            requiredPropData.ObjectName = prop.Name;
                            requiredPropData.Type = SmartObjectDefinitionExceptionType.Warning;
                            exceptions.Add(requiredPropData);
                        }
                    }

                    foreach (ServiceObjectMethodParameter parameter in currentMethod.Parameters)
                    {
                        if (!parameter.HasMapping)
                        {
                            SmartObjectDefinitionExceptionData paramMapData = new SmartObjectDefinitionExceptionData();
                            paramMapData.Description = Resources.ErrorMapServiceObjectMethodParameter;
                            paramMapData.Category = Resources.CategoryMethods;
                            paramMapData.ObjectName = parameter.Name;
                            paramMapData.Type = SmartObjectDefinitionExceptionType.Error;
                            exceptions.Add(paramMapData);
                        }
                    }
                }
                // The join check applies to list methods that run more than one block. It counts
                // the list-type service methods across every service object of every block.
                if ((method.Type == MethodDefinitionType.list) && (method.ExecutionBlocks.Count > 1))
                {
                    int count = 0;
                    foreach (ExecutionBlock block in method.ExecutionBlocks)
                    {
                        foreach (ServiceObject service in block.ServiceInstance.ServiceObjects)
                        {
                            foreach (ServiceObjectMethod mtd in service.Methods)
                            {
                                if (mtd.Type == MethodDefinitionType.list)
                                    count++;
                            }
                        }
                    }

                    // With no join details at all, two or more list service methods give a
                    // warning. Example: two blocks each with a List method give count 2.
                    if (method.JoinDetails == null && count > 1)
                    {
                        SmartObjectDefinitionExceptionData joinData = new SmartObjectDefinitionExceptionData();
                        joinData.Description = string.Format(Resources.ErrorServiceJoinList, method.Metadata.DisplayName);
                        joinData.Category = Resources.CategoryMethods;
                        joinData.ObjectName = method.Metadata.DisplayName;
                        joinData.Type = SmartObjectDefinitionExceptionType.Warning;
                        exceptions.Add(joinData);
                    }
                    else if (method.JoinDetails != null)
                    {
                        List<string> joinsFound = new List<string>();
                        foreach (ExecutionBlock executionBlock in method.ExecutionBlocks)
                        {
                            // One key per block in the form "<instance>_<object>". A key is
                            // removed when any join names that block at either end, so what is
                            // left are blocks no join references.
                            joinsFound.Add(executionBlock.ServiceInstance.Name + "_" + executionBlock.ServiceInstance.ServiceObjects[0].Name);
                        }

                        foreach (ServiceJoin join in method.JoinDetails.ServiceJoins)
                        {
                            if (join.From != null)
                            {
                                string fromKey = join.From.ServiceInstance.Name + "_" + join.From.ServiceInstance.ServiceObjects[0].Name;
                                // Remove drops only one occurrence. Two blocks with the same
                                // instance and object produce the key twice, and each needs its
                                // own join end to clear it.
                                if (joinsFound.Contains(fromKey))
                                    joinsFound.Remove(fromKey);
                            }

                            if (join.To != null)
                            {
                                string toKey = join.To.ServiceInstance.Name + "_" + join.To.ServiceInstance.ServiceObjects[0].Name;
                                if (joinsFound.Contains(toKey))
                                    joinsFound.Remove(toKey);
                            }
                        }

                        // Example: blocks A_Orders, B_Lines and C_Notes with a single join A→B
                        // leave C_Notes. With count above 1 that gives a warning.
                        if (joinsFound.Count > 0 && count > 1)
                        {
                            SmartObjectDefinitionExceptionData joinData = new SmartObjectDefinitionExceptionData();
                            joinData.Description = string.Format(Resources.ErrorServiceJoinList, method.Metadata.DisplayName);
                            joinData.Category = Resources.CategoryMethods;
                            joinData.ObjectName = method.Metadata.DisplayName;
                            joinData.Type = SmartObjectDefinitionExceptionType.Warning;
                            exceptions.Add(joinData);
                        }
                    }
                }

                foreach (SmartMethodParameterDefinition parameter in method.Parameters)
                {
                    // An unmapped smart method parameter gives a warning naming both the parameter
                    // and the method.
                    if (!parameter.IsMapped())
                    {
                        SmartObjectDefinitionExceptionData unusedData = new SmartObjectDefinitionExceptionData();
                        unusedData.Description = string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.WarningSmartMethodParameter, parameter.DisplayName, method.DisplayName);
                        unusedData.Category = Resources.CategoryMethods;
                        unusedData.ObjectName = parameter.DisplayName;
                        unusedData.Type = SmartObjectDefinitionExceptionType.Warning;
                        exceptions.Add(unusedData);
                    }
                }
            }

            // An extender with no properties is an error.
            if ((this._extendingObject != null) && (this._extendingObject.Properties.Count == 0))
            {
                SmartObjectDefinitionExceptionData extPropData = new SmartObjectDefinitionExceptionData();
                extPropData.Description = String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorExtendObjProps,
                    this._extendingObject.Metadata.DisplayName, this._extendingObject.ServiceInstanceName);
                extPropData.Category = Resources.CategoryExtendObject;
                extPropData.ObjectName = this._extendingObject.Metadata.DisplayName;
                extPropData.Type = SmartObjectDefinitionExceptionType.Error;
                exceptions.Add(extPropData);
            }

            if ((this.Lookup != null) && (this.Lookup.Method != null))
            {
                if (this.Lookup.LookupKeyProperties.Count == 0)
                {
                    SmartObjectDefinitionExceptionData lookupKeyData = new SmartObjectDefinitionExceptionData();
                    lookupKeyData.Description = Resources.ErrorLookupKey;
                    lookupKeyData.Category = Resources.CategoryLookup;
                    lookupKeyData.ObjectName = this.Lookup.Method.Name;
                    lookupKeyData.Type = SmartObjectDefinitionExceptionType.Logic;
                }

                if (this.Lookup.LookupDisplayProperties.Count == 0)
                {
                    SmartObjectDefinitionExceptionData lookupDisplayData = new SmartObjectDefinitionExceptionData();
                    lookupDisplayData.Description = Resources.ErrorLookupDisplay;
                    lookupDisplayData.Category = Resources.CategoryLookup;
                    lookupDisplayData.ObjectName = this.Lookup.Method.Name;
                    lookupDisplayData.Type = SmartObjectDefinitionExceptionType.Logic;
                }
            }

            // Warnings alone also cause the throw. IValidationContainer.Validate catches it and
            // turns each entry into a validation error or warning.
            if (exceptions.Count > 0)
                throw new SmartObjectDefinitionException(exceptions);
        }

        /// <summary>
        /// Creates a copy of this SmartObjectDefinition that is marked as not published.
        /// </summary>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // The cast to T is done with "as", so a T that SmartObjectDefinition cannot convert to
            // gives null. Clearing Published lets the copy be renamed through the Name setter.
            SmartObjectDefinition clonedSmartObject = base.Clone<SmartObjectDefinition>();
            clonedSmartObject.Published = false;
            return clonedSmartObject as T;
        }

        /// <summary>
        /// Used to create a composite SmartObject from a list of smartproperties and an extending object
        /// </summary>
        /// <param name="compositeObjectName">Display name of the composite object.</param>
        /// <param name="smartProperties">The smart properties to copy.</param>
        /// <param name="extendObject">The extend object.</param>
        /// <param name="isVisible">if set to <c>true</c> the SmartObject is a user object, otherwise a system object.</param>
        public void Create(string compositeObjectName, List<SmartPropertyDefinition> smartProperties, ExtendObject extendObject, bool isVisible)
        {
            // A composite object always gets two types: Composite, plus User when visible or
            // System when hidden.
            SmartObjectDefinitionType[] soTypes = new SmartObjectDefinitionType[2];
            // The extender's system name comes from the display text, e.g. "Order Summary" becomes
            // "Order_Summary".
            extendObject.Name = GetNameFromDisplay(compositeObjectName);
            extendObject.Metadata.DisplayName = compositeObjectName;
            soTypes[0] = SmartObjectDefinitionType.Composite;
            if (isVisible)
                soTypes[1] = SmartObjectDefinitionType.User;
            else
                soTypes[1] = SmartObjectDefinitionType.System;

            foreach (SmartPropertyDefinition property in smartProperties)
            {
                // The properties are cloned, so the composite object does not share property
                // instances with their source.
                SmartPropertyDefinition newProperty = property.Clone<SmartPropertyDefinition>();
                this.Properties.Add(newProperty);
            }

            foreach (SmartObjectDefinitionType type in soTypes)
                this.Types.Add(type);

            // The extender's properties are built from every smart property before the preview is
            // taken. The preview service object therefore already holds them when it fills the
            // methods.
            this.CreatedFromLocal = true;
            this.ExtendingObject = extendObject;
            SetExtendObjectPropertiesWithSmartProperties();
            ServiceObject serviceObject = extendObject.GetPreviewServiceObject();
            // Types are passed as null here because they were already added above; passing them
            // again would add them a second time.
            this.GetSmartObjectDefForServiceObject(serviceObject, null, extendObject.ServiceInstanceGuid, extendObject.ServiceInstanceName, null);
        }

        public void Create(ExtendObject extendObject, SmartObjectDefinitionType soType)
        {
            // Wraps the single type in a one-element array for the array overload.
            SmartObjectDefinitionType[] soTypes = new SmartObjectDefinitionType[1];
            soTypes[0] = soType;
            this.Create(extendObject, soTypes);
        }

        public void Create(ExtendObject extendObject, SmartObjectDefinitionType[] soTypes)
        {
            // A null or empty type array is rejected before the definition is touched.
            if (soTypes == null)
                throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartObjectTypeNotDefined);

            if (soTypes.Length < 1)
                throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartObjectTypeNotDefined);

            // The definition is filled from the extender first, and the types are appended
            // afterwards.
            this.Create(extendObject);
            this.AssignTypes(soTypes);
        }

        public void Create(ServiceInstance serviceInstance, string displayName)
        {
            // A null object type selects the instance's default extender in the overload below.
            this.Create(serviceInstance, null, displayName);
        }

        public void Create(ServiceInstance serviceInstance, string objectType, string displayName)
        {
            // Uses ApplicationException, unlike the plain Exception thrown elsewhere in this
            // class.
            if (serviceInstance == null)
                throw new ApplicationException("Serviceinstance can not be null");

            ExtendObject extendObject;
            if (objectType == null)
                extendObject = serviceInstance.GetCreateExtender();
            else
                extendObject = serviceInstance.GetCreateExtender(objectType);

            // The extender's system name comes from the display text, e.g. "Sales Order" becomes
            // "Sales_Order".
            extendObject.Name = GetNameFromDisplay(displayName);
            extendObject.DisplayName = displayName;
            this.Create(extendObject);
        }

        public void Create(ExtendObject extendObject)
        {
            // Marks the definition as created locally, attaches the extender and fills properties
            // and methods from the extender's preview service object.
            this.CreatedFromLocal = true;
            this.ExtendingObject = extendObject;
            ServiceObject serviceObject = extendObject.GetPreviewServiceObject();
            this.GetSmartObjectDefForServiceObject(serviceObject, null, extendObject.ServiceInstanceGuid, extendObject.ServiceInstanceName, null);
        }

        /// <summary>
        ///  Used to create a SmartObject from a ServiceObject after adding the ServiceObject to the service instance.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="serviceInstance">The service instance.</param>
        /// <returns></returns>
        public static SmartObjectDefinition Create(ServiceObject serviceObject, ServiceInstance serviceInstance)
        {
            // The service object is added to the given instance before the definition is built
            // from it.
            serviceInstance.ServiceObjects.Add(serviceObject);
            return Create(serviceObject);
        }

        /// <summary>
        /// Used to create a SmartObjectDefinition from a ServiceObject
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <returns></returns>
        public static SmartObjectDefinition Create(ServiceObject serviceObject)
        {
            SmartObjectDefinition smartObjectDef = new SmartObjectDefinition();
            // The object's ServiceInstance must be set, or the call throws before any work is
            // done.
            if (serviceObject.ServiceInstance == null)
                throw new Exception("To create a SmartObject from a ServiceObject, the ServiceObject must have a ServiceInstance");

            // Guid.Empty makes both SetBaseServiceInstance calls do nothing, so no base instance
            // is recorded. Setting IsExtendible to false then strips any such elements and drops
            // the extender.
            smartObjectDef.GetSmartObjectDefForServiceObject(serviceObject, null, Guid.Empty, null, null);
            smartObjectDef.IsExtendible = false;
            smartObjectDef.Mode = SmartObjectDefinitionMode.Advanced;
            return smartObjectDef;
        }

        /// <summary>
        /// Used to check if a parameter with the same system name has already been created for any method in this SmartObject
        /// </summary>
        /// <param name="systemName">The system name.</param>
        /// <returns><c>true</c> if the specified system name contains parameter; otherwise, <c>false</c>.</returns>
        public bool CheckForParameterName(string systemName)
        {
            // True as soon as any method already has a parameter with this system name. With no
            // methods the result is false.
            foreach (SmartMethodDefinition method in this.Methods)
            {
                if (method.Parameters.ContainsName(systemName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Used to check if a parameter with the same Display name has already been created for any method in this SmartObject
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <returns><c>true</c> if the specified display name contains parameter; otherwise, <c>false</c>.</returns>
        public bool CheckForParameterDisplayName(string displayName)
        {
            // The same scan as CheckForParameterName, comparing display names instead.
            foreach (SmartMethodDefinition method in this.Methods)
            {
                if (method.Parameters.ContainsDisplayName(displayName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Used to create a SmartObjectDefinition from the extending object of a service instance.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        public void GetSmartObjectDefinitionWithSmartObjectDefinition(ServiceInstance serviceInstance)
        {
            // Uses the "default" object type.
            GetSmartObjectDefinitionWithSmartObjectDefinition(serviceInstance, "default");
        }
        public void GetSmartObjectDefinitionWithSmartObjectDefinition(ServiceInstance serviceInstance, string objectType)
        {
            // GetExtendObject throws when the instance is not extendible, so nothing changes in
            // that case.
            ExtendObject xObj = this.GetExtendObject(serviceInstance, objectType);
            this.GetSmartObjectDefinitionWithSmartObjectDefinition(xObj);
        }
        public void GetSmartObjectDefinitionWithSmartObjectDefinition(ExtendObject extendObject)
        {
            // Attaches the extender and pushes all current smart properties into it before the
            // preview is taken, so the preview reflects them.
            this.SetExtendObjectName(extendObject);
            ServiceObject serviceObject = extendObject.GetPreviewServiceObject();
            this.GetSmartObjectDefForServiceObject(serviceObject, null, extendObject.ServiceInstanceGuid, extendObject.ServiceInstanceName, null);
        }

        /// <summary>
        /// Used to fill this SmartObjectDefinition from a ServiceObject
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="soTypes">The so types.</param>
        /// <param name="baseInstanceGuid">The base service instance guid.</param>
        /// <param name="baseInstanceName">The base service instance name.</param>
        /// <param name="addProperties">Additional properties.</param>
        public void GetSmartObjectDefForServiceObject(ServiceObject serviceObject, SmartObjectDefinitionType[] soTypes, Guid baseInstanceGuid, string baseInstanceName, SmartPropertyDefinition[] addProperties)
        {
            // Name goes through its setter, so it is normalized and left unchanged when published.
            // The display name and description are copied from the service object.
            this.UpdateNameWithServiceObject(serviceObject);
            // Null types add nothing.
            this.AssignTypes(soTypes);

            if (serviceObject.Name == String.Empty)
            {
                // The Object was created with a serviceinstance object
                this.SetBaseServiceInstance(baseInstanceGuid);
            }

            // GetBaseServiceInstanceGuid returns Guid.Empty when the definition is not extendible
            // or has no "serviceinstance" element. Both the guid and the object name are then
            // recorded, but only if the guid is non-empty and the name is not blank.
            if (this.GetBaseServiceInstanceGuid() == Guid.Empty)
            {
                // The Object was created with a serviceobject - lets set the baseserviceinstance
                this.SetBaseServiceInstance(baseInstanceGuid, serviceObject.Name);
            }

            // Properties come first, so that the method step can find smart properties by name
            // when it maps inputs, returns and parameters.
            this.SetSmartPropertiesWithServiceObject(serviceObject);
            this.SetSmartMethodsWithServiceObject(serviceObject);
            this.SetExtendObjectName();
            // The flag is set even when this method is called on a definition loaded from
            // elsewhere.
            this.CreatedFromLocal = true;
        }

        public Guid GetBaseServiceInstanceGuid()
        {
            Guid guid = Guid.Empty;
            // Reports Guid.Empty unless the object is extendible and has a "serviceinstance"
            // element. The stored text must be a valid GUID, or the Guid constructor throws
            // FormatException.
            if (this.IsExtendible)
            {
                int index = Metadata.ServiceElements.GetIndexByName("serviceinstance");
                if (index != -1)
                {
                    guid = new Guid(Metadata.ServiceElements[index].Value);
                }
            }

            return guid;
        }

        public string GetBaseServiceObjectName()
        {
            // Returns null for a non-extendible object; otherwise the value of the "serviceobject"
            // element is read by name.
            if (this.IsExtendible)
            {
                return Metadata.ServiceElements["serviceobject"].Value;
            }
            return null;
        }

        public SmartMethodDefinition[] GetSmartMethodsForServiceObject(ServiceObject serviceObject)
        {
            return GetSmartMethodsForServiceObject(serviceObject.Name);
        }

        /// <summary>
        /// Only each block's first service object is compared. A method is added once per matching
        /// block, so a method with two matching blocks appears twice.
        /// </summary>
        public SmartMethodDefinition[] GetSmartMethodsForServiceObject(string serviceObjectName)
        {
            ArrayList methods = new ArrayList();
            foreach (SmartMethodDefinition method in Methods)
            {
                foreach (ExecutionBlock execBlock in method.ExecutionBlocks)
                {
                    if (execBlock.ServiceInstance.ServiceObjects[0].Name == serviceObjectName)
                        methods.Add(method);
                }
            }
            return methods.ToArray(typeof(SmartMethodDefinition)) as SmartMethodDefinition[];
        }

        /// <summary>
        /// Used to create a SmartObjectDefinition from a ServiceObject
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <returns></returns>
        public Dictionary<string, List<string>> Import(ServiceObject serviceObject, bool throwFirstException)
        {
            throw new System.NotImplementedException("Method or operation not implemented!");
        }

        /// <summary>
        /// Used to create a SmartObjectDefinition from a ServiceInstance
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <returns></returns>
        public Dictionary<string, List<string>> Import(ServiceInstance serviceInstance, bool throwFirstException)
        {
            throw new System.NotImplementedException("Method or operation not implemented!");
        }

        /// <summary>
        /// Used to create a SmartObjectDefinition  from a ServicerExplorer
        /// </summary>
        /// <param name="serviceExplorer">The service explorer.</param>
        /// <returns></returns>
        public Dictionary<string, List<string>> Import(ServiceExplorer serviceExplorer, bool throwFirstException)
        {
            throw new System.NotImplementedException("Method or operation not implemented!");
        }

        /// <summary>
        /// Will map any service method parameter to a smartobject smartproperty
        /// </summary>
        /// <param name="smartProperty">The smart property.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapParameter(SmartPropertyDefinition smartProperty, ServiceObjectMethodParameter parameter, string executionBlockName, string methodName)
        {
            // The smart property must belong to this object, or the call throws before the mapping
            // is located.
            if (!Properties.ContainsName(smartProperty.Name))
            {
                throw new Exception(String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartPropertyNotFound, smartProperty.Name));
            }

            MapParameter(parameter, executionBlockName, methodName, smartProperty.Name, PropertyMappingType.Property);
        }

        /// <summary>
        /// Maps the parameter to a system variable.
        /// </summary>
        /// <param name="systemType">Type of the system.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapParameter(SystemType systemType, ServiceObjectMethodParameter parameter, string executionBlockName, string methodName)
        {
            // The system type's enum name becomes the mapping name.
            MapParameter(parameter, executionBlockName, methodName, systemType.ToString(), PropertyMappingType.System);
        }

        /// <summary>
        /// Maps the parameter to a specific value
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapParameterValue(string value, ServiceObjectMethodParameter parameter, string executionBlockName, string methodName)
        {
            // The literal value is stored as the mapping name with the Value type.
            MapParameter(parameter, executionBlockName, methodName, value, PropertyMappingType.Value);
        }
 
        private void MapParameter(ServiceObjectMethodParameter parameter, string executionBlockName, string methodName, string mapName, PropertyMappingType mappingType)
        {
            // The method is checked before the block, because CheckExecutionName indexes
            // Methods[methodName].
            CheckMethodName(methodName);
            CheckExecutionName(executionBlockName, methodName);

            ServiceObject serviceObject = parameter.ServiceObjectMethod.ServiceObject;
            ServiceObjectMethod serviceObjectMethod = parameter.ServiceObjectMethod;
            ServiceObjectMethod currentSoMethod;

            // The parameter's own service object and method name must exist inside the named
            // block. The mapping is written to the block's copy, not to the parameter passed in.
            if (Methods[methodName].ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects.ContainsName(serviceObject.Name) 
                && Methods[methodName].ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[serviceObject.Name].Methods.ContainsName(serviceObjectMethod.Name))
            {
                currentSoMethod = Methods[methodName].ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[serviceObject.Name].Methods[serviceObjectMethod.Name];
            }
            else
            {
                throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNotMapped);
            }

            ServiceObjectMethodParameter newParam;
            bool modifiedMethod;
            // A parameter the block already has is updated in place. Otherwise a clone is mapped
            // and appended, so the caller's parameter object is not changed.
            if (currentSoMethod.Parameters.Contains(parameter.Name))
            {
                newParam = currentSoMethod.Parameters[parameter.Name];
                modifiedMethod = true;
            }
            else
            {
                newParam = parameter.Clone<ServiceObjectMethodParameter>();
                modifiedMethod = false;
            }

            // The mapping target is written into the parameter's existing Map object.
            newParam.Map.Name = mapName;
            newParam.Map.MappingType = mappingType;
            newParam.HasMapping = true;

            // For XML parameters, the same Map is also added to Mappings with XPath ".", so the
            // whole value maps to the target.
            if (newParam is XmlServiceObjectMethodParameter)
            {
                XmlServiceObjectMethodParameter xmlParam = (XmlServiceObjectMethodParameter)newParam;
                xmlParam.Mappings.Add(newParam.Map);
                newParam.Map.XPath = ".";
            }

            if (!modifiedMethod)
            {
                currentSoMethod.Parameters.Add(newParam);
            }
        }

        /// <summary>
        /// Maps the service property to a system variable
        /// </summary>
        /// <param name="systemType">Type of the system.</param>
        /// <param name="serviceObjectProperty">The service object property.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapProperty(SystemType systemType, ServiceObjectProperty serviceObjectProperty, string executionBlockName, string methodName)
        {
            CheckMethodName(methodName);
            CheckExecutionName(executionBlockName, methodName);

            // CompareServiceObjects checks that the property's service object is the block's first
            // service object and returns that block-local object.
            ServiceObject serviceObjectmXproperty = CompareServiceObjects(serviceObjectProperty, methodName, executionBlockName);
            // A clone carries the mapping, so the source property stays unmapped.
            ServiceObjectProperty prop = (ServiceObjectProperty)serviceObjectProperty.Clone();
            prop.Map.Name = systemType.ToString();
            prop.Map.MappingType = PropertyMappingType.System;
            prop.HasMapping = true;
            serviceObjectmXproperty.Properties.Add(prop);
        }

        /// <summary>
        /// Maps the service property to a smartobject property
        /// </summary>
        /// <param name="smartProperty">The smartobject object property.</param>
        /// <param name="serviceObjectProperty">The service object property.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapProperty(SmartPropertyDefinition smartProperty, ServiceObjectProperty serviceObjectProperty, string executionBlockName, string methodName)
        {
            CheckMethodName(methodName);
            CheckExecutionName(executionBlockName, methodName);

            ServiceObject curOb = CompareServiceObjects(serviceObjectProperty, methodName, executionBlockName);
            ServiceObject serviceObject = serviceObjectProperty.ServiceObject;
            // The clone gets a fresh Mapping object before it is filled in.
            ServiceObjectProperty prop = (ServiceObjectProperty)serviceObjectProperty.Clone();
            Mapping map = new Mapping();
            prop.Map = map;
            prop.Map.Name = smartProperty.Name;
            prop.Map.MappingType = PropertyMappingType.Property;
            prop.HasMapping = true;

            // For XML properties the same mapping is added to Mappings with XPath ".", mapping the
            // whole value.
            if (prop is XmlServiceObjectProperty)
            {
                XmlServiceObjectProperty xmlProperty = (XmlServiceObjectProperty)prop;
                xmlProperty.Mappings.Add(map);
                map.XPath = ".";
            }

            curOb.Properties.Add(prop);

            // The block's first method is aligned with the same-named method of the source object.
            // For each of the required, input and return lists, the clone is added when the source
            // lists the property and removed from the block's list when the source does not.
            // Example: if source Read lists ID as input only, ID is added to the block's inputs
            // and dropped from its returns.
            ServiceObjectMethod newMethod = curOb.Methods[0];
            ServiceObjectMethod oldMethod = serviceObject.Methods[newMethod.Name];
            if (oldMethod.Validation.RequiredProperties.GetItemIndexByName(prop.Name) != -1)
            {
                newMethod.Validation.RequiredProperties.Add(prop);
            }
            else
            {
                int it = newMethod.Validation.RequiredProperties.GetItemIndexByName(prop.Name);
                if (it != -1)
                    newMethod.Validation.RequiredProperties.RemoveAt(it);
            }
            if (oldMethod.InputProperties.GetItemIndexByName(prop.Name) != -1)
            {
                newMethod.InputProperties.Add(prop);
            }
            else
            {
                int it = newMethod.InputProperties.GetItemIndexByName(prop.Name);
                if (it != -1)
                    newMethod.InputProperties.RemoveAt(it);
            }
            if (oldMethod.ReturnProperties.GetItemIndexByName(prop.Name) != -1)
            {
                newMethod.ReturnProperties.Add(prop);
            }
            else
            {
                int it = newMethod.ReturnProperties.GetItemIndexByName(prop.Name);
                if (it != -1)
                    newMethod.ReturnProperties.RemoveAt(it);
            }
        }

        /// <summary>
        /// Maps the service property to a specific value
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="serviceObjectProperty">The service object property.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapProperty(string value, ServiceObjectProperty serviceObjectProperty, string executionBlockName, string methodName)
        {
            CheckMethodName(methodName);
            CheckExecutionName(executionBlockName, methodName);

            ServiceObject serviceObjectmXproperty = CompareServiceObjects(serviceObjectProperty, methodName, executionBlockName);
            // A clone of the property carries the literal as its mapping name with the Value type.
            ServiceObjectProperty prop = (ServiceObjectProperty)serviceObjectProperty.Clone();
            prop.Map.Name = value;
            prop.Map.MappingType = PropertyMappingType.Value;
            prop.HasMapping = true;
            serviceObjectmXproperty.Properties.Add(prop);
        }

        /// <summary>
        /// Maps the XML field in a Service Property to a corresponding Smartobject Property
        /// </summary>
        /// <param name="smartProperty">The smart property.</param>
        /// <param name="xmlServiceObjectProperty">The XML service object property.</param>
        /// <param name="xpath">The xpath.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapXmlField(SmartPropertyDefinition smartProperty, XmlServiceObjectProperty xmlServiceObjectProperty, string xpath, string executionBlockName, string methodName)
        {
            // Defaults the XML mapping type to Text.
            MapXmlField(smartProperty, xmlServiceObjectProperty, xpath, executionBlockName, methodName, XmlMappingType.Text);
        }

        public void MapXmlField(SmartPropertyDefinition smartProperty, XmlServiceObjectProperty xmlServiceObjectProperty, string xpath, string executionBlockName, string methodName, XmlMappingType xmlMappingType)
        {
            // These are the same checks as CheckMethodName and CheckExecutionName, written out
            // inline.
            if (Methods.GetIndexByName(methodName) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartMethodDefinitionNotInContext, methodName));
            }

            if (Methods[methodName].ExecutionBlocks.GetIndexByName(executionBlockName) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorExecutionBlockNotExist, executionBlockName));
            }

            // An XPath is required, because mappings are keyed by it below.
            if (string.IsNullOrEmpty(xpath))
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorXpathEmpty, smartProperty.Metadata.DisplayName, xmlServiceObjectProperty.Metadata.DisplayName));
            }
            

            Guid selectedServiceInstanceGuid = xmlServiceObjectProperty.ServiceObject.ServiceInstance.Guid;
            ServiceObject serviceObject = xmlServiceObjectProperty.ServiceObject;
            ServiceObject currentServiceObject = Methods[methodName].ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[0];
            // Only the block's first service object is accepted, and it must have the same name as
            // the property's owner.
            if (currentServiceObject.Name != serviceObject.Name)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSvcMethodNotInExecBlock, xmlServiceObjectProperty.Name));
            }

            XmlServiceObjectProperty newXmlProperty;
            // The block's existing XML property of this name is reused so that its other mappings
            // survive. Otherwise the source is cloned. The cast throws InvalidCastException if a
            // same-named property there is not an XML one.
            int it = currentServiceObject.Properties.GetIndexByName(xmlServiceObjectProperty.Name);
            if (it != -1)
                newXmlProperty = (XmlServiceObjectProperty)currentServiceObject.Properties[it];
            else
                newXmlProperty = (XmlServiceObjectProperty)xmlServiceObjectProperty.Clone();
            Mapping map = new Mapping();
            map.Name = smartProperty.Name;
            map.MappingType = PropertyMappingType.Property;
            map.XmlMappingType = xmlMappingType;
            map.XPath = xpath;
            // After this step each XPath has at most one mapping. Example: with /a→X and /b→Y
            // stored, mapping /a to Z leaves /b→Y and /a→Z.
            List<Mapping> eliminateMaps = new List<Mapping>();
            foreach (Mapping currentMap in newXmlProperty.Mappings)
            {
                if (currentMap.XPath == xpath)
                    eliminateMaps.Add(currentMap);
            }

            foreach (Mapping removeMap in eliminateMaps)
            {
                newXmlProperty.Mappings.Remove(removeMap);
            }
            newXmlProperty.Mappings.Add(map);
            newXmlProperty.HasMapping = true;
            currentServiceObject.Properties.Add(newXmlProperty);


            // Unlike MapProperty, this only adds the property to the block method's required,
            // input and return lists; it never removes it from them.
            ServiceObjectMethod newMethod = currentServiceObject.Methods[0];
            ServiceObjectMethod oldMethod = serviceObject.Methods[newMethod.Name];
            if (oldMethod.Validation.RequiredProperties.GetItemIndexByName(newXmlProperty.Name) != -1)
            {
                newMethod.Validation.RequiredProperties.Add(newXmlProperty);
            }
            if (oldMethod.InputProperties.GetItemIndexByName(newXmlProperty.Name) != -1)
            {
                newMethod.InputProperties.Add(newXmlProperty);
            }
            if (oldMethod.ReturnProperties.GetItemIndexByName(newXmlProperty.Name) != -1)
            {
                newMethod.ReturnProperties.Add(newXmlProperty);
            }
        }

        /// <summary>
        /// Maps the XML field in a Service Property to a corresponding Smartobject Property
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="xmlServiceObjectProperty">The XML service object property.</param>
        /// <param name="xpath">The xpath.</param>
        /// <param name="executionBlockName">Name of the execution block.</param>
        /// <param name="methodName">Name of the method.</param>
        public void MapXmlField(string value, XmlServiceObjectProperty xmlServiceObjectProperty, string xpath, string executionBlockName, string methodName)
        {
            MapXmlField(value, xmlServiceObjectProperty, xpath, executionBlockName, methodName, XmlMappingType.Text);
        }

        public void MapXmlField(string value, XmlServiceObjectProperty xmlServiceObjectProperty, string xpath, string executionBlockName, string methodName, XmlMappingType xmlMappingType)
        {
            // The method is checked first, because the block check indexes Methods[methodName].
            CheckMethodName(methodName);
            CheckExecutionName(executionBlockName, methodName);
            if (string.IsNullOrEmpty(xpath))
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorXpathEmpty, value, xmlServiceObjectProperty.Metadata.DisplayName));
            }
            
            ServiceObject curOb = CompareServiceObjects(xmlServiceObjectProperty, methodName, executionBlockName);
            XmlServiceObjectProperty newXmlProperty;
            // Reuses the block's XML property so that mappings at other XPaths are kept.
            int it = curOb.Properties.GetIndexByName(xmlServiceObjectProperty.Name);
            if (it != -1)
                newXmlProperty = (XmlServiceObjectProperty)curOb.Properties[it];
            else
                newXmlProperty = (XmlServiceObjectProperty)xmlServiceObjectProperty.Clone();
            // A value mapping carries the literal in Name.
            Mapping map = new Mapping();
            map.Name = value;
            map.MappingType = PropertyMappingType.Value;
            map.XmlMappingType = xmlMappingType;
            map.XPath = xpath;
            // Any mapping at the same XPath is dropped first, so the value replaces it.
            List<Mapping> eliminateMaps = new List<Mapping>();
            foreach (Mapping currentMap in newXmlProperty.Mappings)
            {
                if (currentMap.XPath == xpath)
                    eliminateMaps.Add(currentMap);
            }

            foreach (Mapping removeMap in eliminateMaps)
            {
                newXmlProperty.Mappings.Remove(removeMap);
            }
            newXmlProperty.Mappings.Add(map);
            newXmlProperty.HasMapping = true;
            curOb.Properties.Add(newXmlProperty);
        }

        public void MapXmlField(SmartPropertyDefinition smartProperty, XmlServiceObjectMethodParameter xmlParameter, string xpath, string executionBlockName, string methodName)
        {
            CheckMethodName(methodName);
            CheckExecutionName(executionBlockName, methodName);
            ServiceObject serviceObject = xmlParameter.ServiceObjectMethod.ServiceObject;
            ServiceObjectMethod serviceObjectMethod = xmlParameter.ServiceObjectMethod;
            ServiceObjectMethod currentSoMethod = null;

            // Any failure while looking up the block's service object or method becomes the single
            // ErrorParameterNotMapped exception.
            try
            {
                currentSoMethod = Methods[methodName].ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[serviceObject.Name].Methods[serviceObjectMethod.Name];
            }
            catch
            {
                throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNotMapped);
            }
            
            XmlServiceObjectMethodParameter newParam;
            // The block's own parameter is reused when it exists by name, so that its mappings at
            // other XPaths are kept. Otherwise the caller's parameter is cloned.
            if (currentSoMethod.Parameters.Count > 0)
            {
                if (currentSoMethod.Parameters.GetIndexByName(xmlParameter.Name) != -1)
                {
                    newParam = (XmlServiceObjectMethodParameter)currentSoMethod.Parameters[xmlParameter.Name];
                }
                else
                {
                    newParam = xmlParameter.Clone<XmlServiceObjectMethodParameter>();
                }
            }
            else
            {
                newParam = xmlParameter.Clone<XmlServiceObjectMethodParameter>();
            }

            Mapping map = new Mapping();
            map.Name = smartProperty.Name;
            map.MappingType = PropertyMappingType.Property;
            map.XPath = xpath;
            // Mappings at the same XPath are replaced, so each XPath keeps one mapping.
            List<Mapping> eliminateMaps = new List<Mapping>();
            foreach (Mapping currentMap in newParam.Mappings)
            {
                if (currentMap.XPath == xpath)
                    eliminateMaps.Add(currentMap);
            }

            foreach (Mapping removeMap in eliminateMaps)
            {
                newParam.Mappings.Remove(removeMap);
            }
            newParam.Mappings.Add(map);
            newParam.HasMapping = true;
            currentSoMethod.Parameters.Add(newParam);
        }

        public void MapXmlField(string value, XmlServiceObjectMethodParameter xmlParameter, string xpath, string executionBlockName, string methodName)
        {
            CheckMethodName(methodName);
            CheckExecutionName(executionBlockName, methodName);
            ServiceObject serviceObject = xmlParameter.ServiceObjectMethod.ServiceObject;
            ServiceObjectMethod serviceObjectMethod = xmlParameter.ServiceObjectMethod;
            ServiceObjectMethod currentSoMethod = null;

            // The block-local method lookup is wrapped, so any missing name becomes
            // ErrorParameterNotMapped.
            try
            {
                currentSoMethod = Methods[methodName].ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[serviceObject.Name].Methods[serviceObjectMethod.Name];
            }
            catch
            {
                throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNotMapped);
            }

            XmlServiceObjectMethodParameter newParam;
            // Reuses the block's parameter when present, otherwise clones the one passed in.
            if (currentSoMethod.Parameters.Count > 0)
            {
                if (currentSoMethod.Parameters.GetIndexByName(xmlParameter.Name) != -1)
                {
                    newParam = (XmlServiceObjectMethodParameter)currentSoMethod.Parameters[xmlParameter.Name];
                }
                else
                {
                    newParam = (XmlServiceObjectMethodParameter)xmlParameter.Clone<ServiceObjectMethodParameter>();
                }
            }
            else
            {
                newParam = (XmlServiceObjectMethodParameter)xmlParameter.Clone<ServiceObjectMethodParameter>();
            }

            // The literal is kept as the mapping name with the Value type.
            Mapping map = new Mapping();
            map.Name = value;
            map.MappingType = PropertyMappingType.Value;
            List<Mapping> eliminateMaps = new List<Mapping>();
            foreach (Mapping currentMap in newParam.Mappings)
            {
                if (currentMap.XPath == xpath)
                    eliminateMaps.Add(currentMap);
            }

            foreach (Mapping removeMap in eliminateMaps)
            {
                newParam.Mappings.Remove(removeMap);
            }
            newParam.Mappings.Add(map);
            newParam.HasMapping = true;
            currentSoMethod.Parameters.Add(newParam);
        }
        /// <summary>
        /// Deletes the association from the SmartObject only.
        /// </summary>
        /// <param name="association">The association.</param>
        public void RemoveAssociation(AssociationDefinition association)
        {
            bool deleteFromMethod = false;
            bool deleteSmartProperty = false;
            // An association whose extender holds extend objects also has its blocks and mapped
            // local properties removed. Otherwise only the association entry goes.
            if (association.AssociationObjectExtender.ExtendObjects.Count > 0)
            {
                //This association is related to Extended Object and not to a split object.
                deleteFromMethod = true;
                deleteSmartProperty = true;
            }
            this.RemoveAssociation(association,deleteFromMethod, deleteSmartProperty);
        }

        /// <summary>
        /// Removes association from smart property and optionally removes composite and association from methods
        /// </summary>
        /// <param name="association">The association.</param>
        /// <param name="deleteFromMethods">if set to <c>true</c> [delete from methods].</param>
        /// <param name="deleteSmartProperty">if set to <c>true</c> [delete smart property].</param>
        public void RemoveAssociation(AssociationDefinition association, bool deleteFromMethods, bool deleteSmartProperty)
        {
            if (deleteFromMethods)
            {
                // The first extend object's name serves as the service object name for finding the
                // affected methods and blocks.
                SmartMethodDefinition[] soDef = GetSmartMethodsForServiceObject(association.AssociationObjectExtender.ExtendObjects[0].Name);
                foreach (SmartMethodDefinition soMethod in soDef)
                {
                    ExecutionBlock[] execBlock = soMethod.GetExecutionBlocksForServiceObject(association.AssociationObjectExtender.ExtendObjects[0].Name);
                    foreach (ExecutionBlock block in execBlock)
                    {
                        //Remove joins first.
                        foreach (ServiceJoin join in soMethod.JoinDetails.ServiceJoins.ToArray())
                        {
                            // Each method must have JoinDetails. Joins that point at the block are
                            // removed before the block itself, so no join refers to a missing
                            // block; the ToArray copy lets them be removed while iterating.
                            if (join.ToExecutionBlockNo == block.Name)
                                soMethod.JoinDetails.ServiceJoins.Remove(join);
                        }
                        soMethod.ExecutionBlocks.Remove(block);
                    }
                }
            }
            if (deleteSmartProperty)
            {
                // Deletes each local property that an associated property maps to through MapTo. A
                // name that is not found is skipped.
                foreach (AssociatedProperty prop in association.AssociatedProperties)
                {
                    int index = Properties.GetIndexByName(prop.MapTo);
                    if (index != -1)
                        Properties.RemoveAt(index);
                }
            }
            // The association is removed last, after the methods and properties that used it.
            Associations.Remove(association);
        }

        /// <summary>
        /// Removes the base service instance from this SO - and sets the ExtendibleObject = false
        /// </summary>
        public void RemoveBaseServiceInstance()
        {
            // Does nothing unless a base instance is recorded. Both elements are removed, and
            // setting IsExtendible to false also drops the extender.
            if (Metadata.ServiceElements.GetIndexByName("serviceinstance") != -1)
            {
                ServiceElementDefinition si = Metadata.ServiceElements["serviceinstance"];
                ServiceElementDefinition so = Metadata.ServiceElements["serviceobject"];
                Metadata.RemoveServiceElement(si);
                Metadata.RemoveServiceElement(so);
                IsExtendible = false;
            }
        }

        public void SetBaseServiceInstance(Guid serviceInstanceGuid, string serviceObjectName)
        {
            // Ignored unless both the guid and the object name are given. Then the two elements
            // are added and the object becomes extendible.
            if ((serviceInstanceGuid != Guid.Empty) && (!String.IsNullOrEmpty(serviceObjectName)))
            {
                Metadata.AddServiceElement("serviceinstance", serviceInstanceGuid.ToString());
                Metadata.AddServiceElement("serviceobject", serviceObjectName);
                IsExtendible = true;
            }
        }

        public void SetBaseServiceInstance(Guid serviceInstanceGuid)
        {
            // Records only the instance guid, which is used when the object was built from a
            // service instance rather than from a service object.
            if ((serviceInstanceGuid != Guid.Empty))
            {
                Metadata.AddServiceElement("serviceinstance", serviceInstanceGuid.ToString());
                IsExtendible = true;
            }
        }

        public void SetExtendObjectName()
        {
            // Does nothing without an extender. Otherwise it copies the name, display name and
            // description to the extender, then runs three syncs in order: extender properties
            // from smart properties, block service object names, and method mappings from the
            // extender's preview.
            if (this._extendingObject != null)
            {
                this._extendingObject.Name = this.Name;
                this._extendingObject.Metadata.DisplayName = this.Metadata.DisplayName;
                this._extendingObject.Metadata.Description = this.Metadata.Description;

                UpdateExtendObjectPropertiesWithSmartProperties();
                UpdateServiceObjects();
                UpdateSmartMethodsWithExtendingObject();
            }
        }

        internal void SetNameForRedeploy(string systemName)
        {
            // Writes the field directly, skipping the setter's normalization, change notice and
            // published guard. Then it clears Published and re-syncs the extender.
            this._name = systemName;
            this._published = false;
            this.SetExtendObjectName();
        }

        #region Write XML
        public override string ToXml()
        {
            return base.ToXml();
        }

        public override string ToString()
        {
            // Returns the display name, not the system name.
            return Metadata.DisplayName;
        }
        #endregion
        
        internal void AssignTypes(SmartObjectDefinitionType[] soTypes)
        {
            // Null means no change. Otherwise the types are appended as given.
            if (soTypes != null)
            {
                foreach (SmartObjectDefinitionType type in soTypes)
                    this.Types.Add(type);
            }
        }

        internal void UpdateFileName(string displayName)
        {
            if (this.ProjectFile != null)
            {
                // Example: "Customer" becomes "Customer.sodx". Nothing happens when the object is
                // not in a project file.
                this.ProjectFile.FileName = displayName + ".sodx";
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            // Every key is optional; a missing key keeps the current or lazily created default.
            base.OnLoad(content);

            if (content.HasProperty("Version"))
                this.Version = content.GetPropertyAsInteger("Version");

            if (content.HasProperty("IsExtendible"))
                this.IsExtendible = content.GetPropertyAsBoolean("IsExtendible");

            if (content.HasProperty("Inconsistent"))
                this.Inconsistent = content.GetPropertyAsBoolean("Inconsistent");

            if (content.HasProperty("Metadata"))
                content.GetPropertyAsPersistableObject("Metadata", this.Metadata);

            // Types are stored as the XML fragment built by GetSoTypePersisted.
            if (content.HasProperty("Types"))
                this.SetSoTypePersisted(content.GetPropertyAsString("Types"));

            if (content.HasProperty("Properties"))
                content.GetListProperty("Properties", this.Properties);

            if (content.HasProperty("Methods"))
                content.GetListProperty("Methods", this.Methods);

            if (content.HasProperty("CreatedLocal"))
                this.CreatedFromLocal = content.GetPropertyAsBoolean("CreatedLocal");

            // A new extender owned by this object is created and filled. When the key is absent
            // the field is cleared directly, without a change notice.
            if (content.HasProperty("ExtendingObject"))
            {
                this.ExtendingObject = new ExtendObject(this);
                content.GetPropertyAsPersistableObject("ExtendingObject", this.ExtendingObject);
            }
            else
            {
                _extendingObject = null;
            }

            if (content.HasProperty("Default"))
                content.GetPropertyAsPersistableObject("Default", this.Default);

            // Runs after Methods and Default are loaded, so each default entry can be relinked to
            // a loaded method by name.
            ResetDefaultMethodRefs();

            if (content.HasProperty("Associations"))
            {
                // Every loaded association goes into AllAssociations. Those flagged Delete are
                // then taken out of the visible collection, so OnSave still writes them back; the
                // ToArray copy lets them be removed during the loop.
                content.GetListProperty("Associations", this.Associations);

                foreach (AssociationDefinition association in this.Associations.ToArray())
                {
                    Associations.AllAssociations.Add(association);

                    if (association.Delete)
                        Associations.Remove(association);
                }

            }

            if (content.HasProperty("Lookup"))
                content.GetPropertyAsPersistableObject("Lookup", this.Lookup);

            if (content.HasProperty("DoPropertyUpdate"))
                this.DoPropertyUpdate = content.GetPropertyAsBoolean("DoPropertyUpdate");

            if (content.HasProperty("Published"))
                this.Published = content.GetPropertyAsBoolean("Published");

            if (content.HasProperty("Mode"))
                this.Mode = (SmartObjectDefinitionMode)content.GetPropertyAsEnum("Mode", typeof(SmartObjectDefinitionMode));

            // Inside a project file, the file name wins as the display name, and the extender is
            // re-synced to match it.
            if (content.CurrentContainer != null && content.CurrentContainer is ProjectFile)
            {
                ProjectFile pFile = content.CurrentContainer as ProjectFile;
                if (this.Metadata.DisplayName != pFile.Name)
                {
                    this.Metadata.DisplayName = pFile.Name;
                    SetExtendObjectName();
                }
            }


            // Views load before CurrentView, so the CurrentView getter can fall back to the first
            // loaded view as the object to fill.
            if(content.HasProperty("Views"))
                content.GetListProperty("Views", this.Views);

            if (content.HasProperty("CurrentView"))
                content.GetPropertyAsPersistableObject("CurrentView", this.CurrentView);

            // Loading itself does not leave the object marked as modified.
            this.SetModified(false);
        }

        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // AssociationDefinition instances are created here by name.
            if (name == "AssociationDefinition")
            {
                return new AssociationDefinition();
            }

            return base.CreateNonPublicInstance(name);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only non-default values are written: zero version, false flags and empty collections
            // are left out. Mode is always written.
            if (_version != 0)
                content.SetProperty("Version", _version);

            if (this._isExtendible)
                content.SetProperty("IsExtendible", this._isExtendible);

            if (this._inConsistent)
                content.SetProperty("Inconsistent", this._inConsistent);

            if (this._metadata != null)
                content.SetProperty("Metadata", this._metadata);

            if (this._types != null && this._types.Count > 0)
                content.SetProperty("Types", GetSoTypePersisted());

            if (this._properties != null && this._properties.Count > 0)
                content.SetListProperty("Properties", this._properties);

            if (this._methods != null && this._methods.Count > 0)
                content.SetListProperty("Methods", this._methods);

            // AllAssociations is written rather than the visible list, so associations marked
            // Delete are kept in the file.
            if (this._associations != null && this._associations.AllAssociations.Count > 0)
                content.SetListProperty("Associations", this._associations.AllAssociations);

            if (_createdFromLocal)
                content.SetProperty("CreatedLocal", _createdFromLocal);

            if (this._extendingObject != null)
                content.SetProperty("ExtendingObject", this._extendingObject);

            if (this._default != null)
                content.SetProperty("Default", this._default);

            if (this._lookup != null)
                content.SetProperty("Lookup", this._lookup);

            if (this._doPropertyUpdate)
                content.SetProperty("DoPropertyUpdate", this._doPropertyUpdate);

            if (this._published)
                content.SetProperty("Published", this._published);

            content.SetProperty("Mode", this._mode);

            //v2 stuff:
            if (this._views != null && this._views.Count > 0)
                content.SetListProperty("Views", this._views);

            // Reading CurrentView here can select and cache the first view before it is written.
            if(this.CurrentView != null)
                content.SetProperty("CurrentView", this.CurrentView);

            // Saving clears the modified flag.
            this.SetModified(false);
        }

        private string GetSoTypePersisted()
        {
            StringBuilder builder = new StringBuilder();
            // Example: Composite and User give
            // "<types><type>composite</type><type>user</type></types>". An empty list gives
            // String.Empty.
            if (this.Types.Count > 0)
            {
                builder.Append("<types>");
                foreach (SmartObjectDefinitionType type in this._types)
                {
                    builder.Append("<type>");
                    builder.Append(type.ToString().ToLowerInvariant());
                    builder.Append("</type>");
                }
                builder.Append("</types>");

                return builder.ToString();
            }

            return String.Empty;
        }
        #endregion

        #region Static Methods
        public static string GetNameFromDisplay(string displayName)
        {
            // \W matches any character that is not a letter, digit or underscore. Each such
            // character becomes "_", and leading underscores are then stripped. Example: " Sales
            // Order (EU)" gives "_Sales_Order__EU_", then "Sales_Order__EU_". A null display name
            // makes Regex.Matches throw ArgumentNullException.
            string regExp = @"\W";
            MatchCollection matches = Regex.Matches(displayName, regExp);
            foreach (Match match in matches)
            {
                displayName = displayName.Replace(match.Value, "_");
            }

            return GetCLSCompliantName(displayName);
        }
        private static string GetCLSCompliantName(string value)
        {
            // Counts the run of leading underscores and removes it, e.g. "__Total" gives "Total".
            // A string made only of underscores becomes empty.
            if (value.Contains("_") && value.StartsWith("_"))
            {
                int underscoreCount = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    string sVal = value.Substring(i, 1);
                    if (sVal == "_")
                        underscoreCount++;
                    else
                        break;
                }

                value = value.Remove(0, underscoreCount);
            }

            return value;
        }

        public static SmartObjectDefinition Create(string XmlString)
        {
            SmartObjectDefinition def = new SmartObjectDefinition();
            // Fills a new definition from an XML string through the base FromXml.
            def.FromXml(XmlString);
            return def;
        }

        public static SmartObjectDefinition Create(Stream persistedStream)
        {
            SmartObjectDefinition def = new SmartObjectDefinition();
            // Loads a new definition from a serialized stream with SerializationInfoProvider.
            SerializationInfoProvider provider = new SerializationInfoProvider();
            provider.Load(def, persistedStream);
            return def;
        }
        #endregion

        #region Private Methods
        
        private ExtendObject GetExtendObject(ServiceInstance serviceInstance, string objectType)
        {
            // A non-extendible instance throws. A null object type falls back to "default".
            if (!serviceInstance.IsExendible) throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSINotExtendible);

            if (null == objectType)
                objectType = "default";

            return serviceInstance.GetCreateExtender(objectType);
        }

        private void UpdateBaseServiceObjectName()
        {
            // Sets the "serviceobject" element to the current system name, adding it if it is
            // missing.
            if (this.Metadata.ServiceElements.GetIndexByName("serviceobject") != -1)
            {
                this.Metadata.ServiceElements["serviceobject"].Value = this.Name;
            }
            else
            {
                this.Metadata.AddServiceElement("serviceobject", this.Name);
            }
        }

        private void UpdateServiceObjects()
        {
            string serviceObjectName = string.Empty;
            // The old service object name must be read before UpdateBaseServiceObjectName
            // overwrites the element; it is the key used to find the blocks to rename.
            int index = Metadata.ServiceElements.GetIndexByName("serviceobject");
            if (index != -1)
            {
                serviceObjectName = Metadata.ServiceElements[index].Value;
            }

            // Need to get name of ServiceObject to update.
            if (serviceObjectName != string.Empty)
            {
                UpdateBaseServiceObjectName();

                foreach (SmartMethodDefinition method in Methods)
                {
                    // Finds each method's block by the base instance guid and the old object name,
                    // then renames that block's first service object and copies the display name
                    // and description.
                    ServiceInstance si = method.ExecutionBlocks.GetServiceInstanceByGuidandName(GetBaseServiceInstanceGuid(), serviceObjectName);
                    if (si != null)
                    {
                        si.ServiceObjects[0].Name = Name;
                        si.ServiceObjects[0].Metadata.DisplayName = Metadata.DisplayName;
                        si.ServiceObjects[0].Metadata.Description = Metadata.Description;
                    }
                }
            }
        }

        private void UpdateExtendObjectPropertiesWithSmartProperties()
        {
            // Updates extender properties only where the name matches. Unlike
            // SetExtendObjectPropertiesWithSmartProperties it adds nothing. The caller must make
            // sure an extender exists.
            foreach (SmartPropertyDefinition smartProperty in Properties)
            {
                int propIndex = ExtendingObject.Properties.GetIndexByName(smartProperty.Name);
                if (propIndex != -1)
                {
                    ExtendingObject.Properties[propIndex].UpdatePropertyWithSmartProperty(smartProperty);
                }
            }
        }

        private void UpdateNameWithServiceObject(ServiceObject serviceObject)
        {
            // Goes through the Name setter, so the value is normalized and a published name is
            // kept.
            Name = serviceObject.Name;
            Metadata.DisplayName = serviceObject.Metadata.DisplayName;
            Metadata.Description = serviceObject.Metadata.Description;
        }

        private void UpdateSmartPropertiesWithExtendObject()
        {
            // Only for extendible objects, whose extender supplies the preview service object.
            if (IsExtendible)
            {
                ServiceObject serviceObject = ExtendingObject.GetPreviewServiceObject();
                UpdateSmartPropertiesWithServiceObject(serviceObject);
            }
        }

        private void UpdateSmartPropertiesWithServiceObject(ServiceObject serviceObject)
        {

            // Only existing smart properties are updated. An ID property (UniqueID or
            // UniqueIdAuto) sets IsUnique, and any other kind clears it.
            foreach (ServiceObjectProperty prop in serviceObject.Properties)
            {
                int index = Properties.GetIndexByName(prop.Name);
                if (index != -1)
                {
                    SmartPropertyDefinition smartProperty = Properties[index];
                    smartProperty.Name = prop.Name;
                    smartProperty.Type = prop.Type;
                    smartProperty.Metadata.DisplayName = prop.Metadata.DisplayName;
                    smartProperty.Metadata.Description = prop.Metadata.Description;
                    if (prop.ExtendType == ExtendPropertyType.UniqueIdAuto || prop.ExtendType == ExtendPropertyType.UniqueID)
                    {
                        smartProperty.IsUnique = true;
                    }
                    else
                    {
                        smartProperty.IsUnique = false;
                    }
                }
            }
        }

        private void UpdateSmartMethodsWithExtendingObject()
        {
            // Only for extendible objects; the preview service object drives the remapping.
            if (IsExtendible)
            {
                ServiceObject serviceObject = ExtendingObject.GetPreviewServiceObject();
                UpdateSmartMethodsWithServiceObject(serviceObject);
            }
        }

        private void UpdateSmartMethodsWithServiceObject(ServiceObject serviceObject)
        {
            // Need to see if methods match up with current methods and update the map if so.
            foreach (ServiceObjectMethod method in serviceObject.Methods)
            {
                // Finds the first smart method with a block whose first object matches by name and
                // instance guid and contains this service method. It also remembers that block's
                // name. Service methods with no match are skipped.
                SmartMethodDefinition smartMethod = null;
                string sName = String.Empty;
                foreach (SmartMethodDefinition method2 in Methods)
                {
                    if (smartMethod != null)
                        break;
                    foreach (ExecutionBlock exB in method2.ExecutionBlocks)
                    {
                        if (smartMethod != null)
                            break;
                        ServiceObject sO = exB.ServiceInstance.ServiceObjects[0];
                        if ((sO.Name == serviceObject.Name) && (sO.ServiceInstance.Guid == serviceObject.ServiceInstance.Guid))
                        {
                            foreach (ServiceObjectMethod soMethod in sO.Methods)
                            {
                                if (soMethod.Name == method.Name)
                                {
                                    smartMethod = method2;
                                    sName = exB.Name;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (smartMethod != null)
                {
                    if (sName == String.Empty)
                    {
                        sName = smartMethod.Map(method);
                    }
                    // Every service property that also exists as a smart property is mapped into
                    // the block.
                    foreach (ServiceObjectProperty soProp in serviceObject.Properties)
                    {
                        if (Properties.GetIndexByName(soProp.Name) != -1)
                        {
                            SmartPropertyDefinition smProp = Properties[soProp.Name];
                            MapProperty(smProp, soProp, sName, smartMethod.Name);
                        }
                    }

                    foreach (ServiceObjectProperty inputProp in method.InputProperties)
                    {
                        // The input properties are mapped again, so MapProperty aligns the block
                        // method's lists with them.
                        ServiceObjectProperty soProp = serviceObject.Properties[inputProp.Name];
                        if (Properties.GetIndexByName(inputProp.Name) != -1)
                        {
                            SmartPropertyDefinition smProp = Properties[inputProp.Name];
                            MapProperty(smProp, soProp, sName, smartMethod.Name);
                        }
                    }

                    foreach (ServiceObjectProperty retProp in method.ReturnProperties)
                    {
                        // Return properties are mapped only when the block's object does not hold
                        // them yet.
                        if (Methods[smartMethod.Name].ExecutionBlocks[sName].ServiceInstance.ServiceObjects[0].Properties.GetIndexByName(retProp.Name) == -1)
                        {
                            ServiceObjectProperty soProp = serviceObject.Properties[retProp.Name];
                            if (Properties.GetIndexByName(retProp.Name) != -1)
                            {
                                SmartPropertyDefinition smProp = Properties[retProp.Name];
                                MapProperty(smProp, soProp, sName, smartMethod.Name);
                            }
                        }
                    }

                    // Need to see if parameters match up with current methods and update the map if so.
                    foreach (ServiceObjectMethodParameter soParam in method.Parameters)
                    {
                        // Parameters are matched to smart parameters by the same name.
                        if (smartMethod.Parameters.Contains(soParam.Name))
                        {
                            SmartMethodParameterDefinition smParam = smartMethod.Parameters[soParam.Name];
                            smartMethod.MapParameter(soParam, smParam, sName);
                        }
                    }

                    // Check default
                    switch (smartMethod.Type)
                    {
                        // The first read method becomes the default Read, and the first list
                        // method becomes both the default List and the default Report. Existing
                        // defaults are kept.
                        case MethodDefinitionType.read:
                            if (Default.DefaultMethods.GetIndexbyType(DefaultMethodType.Read) == -1)
                            {
                                Default.AddDefaultMethod(DefaultMethodType.Read, smartMethod);
                            }
                            break;
                        case MethodDefinitionType.list:
                            if (Default.DefaultMethods.GetIndexbyType(DefaultMethodType.List) == -1)
                            {
                                Default.AddDefaultMethod(DefaultMethodType.List, smartMethod);
                            }
                            if (Default.DefaultMethods.GetIndexbyType(DefaultMethodType.Report) == -1)
                            {
                                Default.AddDefaultMethod(DefaultMethodType.Report, smartMethod);
                            }
                            break;
                    }
                }
            }
        }

        private void SetExtendObjectName(ExtendObject extendObject)
        {
            // Attaches the extender, pushes every smart property into it, then runs the full name
            // and mapping sync.
            this.ExtendingObject = extendObject;
            SetExtendObjectPropertiesWithSmartProperties();
            SetExtendObjectName();
        }

        private void SetSmartPropertiesWithExtendingObject()
        {
            // Does nothing without an extender.
            if (ExtendingObject != null)
            {
                ServiceObject serviceObject = ExtendingObject.GetPreviewServiceObject();
                SetSmartPropertiesWithServiceObject(serviceObject);
            }
        }

        private void SetSmartPropertiesWithServiceObject(ServiceObject serviceObject)
        {
            // Creates or updates a smart property for every service property, matched by name. XML
            // properties become Text, and other properties copy the service type.
            foreach (ServiceObjectProperty prop in serviceObject.Properties)
            {
                int index = Properties.GetIndexByName(prop.Name);
                SmartPropertyDefinition smartProp;
                if (index == -1)
                {
                    smartProp = new SmartPropertyDefinition();
                    this.Properties.Add(smartProp);
                }
                else
                {
                    smartProp = Properties[index];
                }

                smartProp.Name = prop.Name;
                if (prop is XmlServiceObjectProperty)
                {
                    smartProp.Type = PropertyDefinitionType.Text;
                }
                else
                {
                    smartProp.Type = prop.Type;
                }

                smartProp.Metadata.DisplayName = prop.Metadata.DisplayName;
                smartProp.Metadata.Description = prop.Metadata.Description;
                // IsUnique follows the service property's extend type: UniqueID or UniqueIdAuto
                // gives true, and anything else gives false.
                if (prop.ExtendType == ExtendPropertyType.UniqueIdAuto || prop.ExtendType == ExtendPropertyType.UniqueID)
                {
                    smartProp.IsUnique = true;
                }
                else
                {
                    smartProp.IsUnique = false;
                }
            }
        }

        private void SetSmartMethodsWithExtendingObject()
        {
            // Only for extendible objects.
            if (IsExtendible)
            {
                ServiceObject serviceObject = ExtendingObject.GetPreviewServiceObject();
                SetSmartMethodsWithServiceObject(serviceObject);
            }
        }

        private void SetSmartMethodsWithServiceObject(ServiceObject serviceObject)
        {
            foreach (ServiceObjectMethod method in serviceObject.Methods)
            {
                // Search as in UpdateSmartMethodsWithServiceObject, but a service method with no
                // match produces a new smart method instead of being skipped.
                SmartMethodDefinition smartMethod = null;
                bool newMethod = true;
                string sName = String.Empty;
                foreach (SmartMethodDefinition method2 in Methods)
                {
                    if (smartMethod != null)
                        break;
                    foreach (ExecutionBlock exB in method2.ExecutionBlocks)
                    {
                        if (smartMethod != null)
                            break;
                        ServiceObject sO = exB.ServiceInstance.ServiceObjects[0];
                        if ((sO.Name == serviceObject.Name) && (sO.ServiceInstance.Guid == serviceObject.ServiceInstance.Guid))
                        {
                            foreach (ServiceObjectMethod soMethod in sO.Methods)
                            {
                                if (soMethod.Name == method.Name)
                                {
                                    smartMethod = method2;
                                    sName = exB.Name;
                                    newMethod = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (newMethod)
                {
                    smartMethod = new SmartMethodDefinition();
                    // The new method is filled from the service method before Map creates its
                    // block and returns the block name.
                    smartMethod.UpdateWithServiceMethod(method, this);
                }

                if (sName == String.Empty)
                {
                    sName = smartMethod.Map(method);
                }
                else
                {
                    // For an existing method, the block is looked up again by a service object
                    // named like this definition. The break leaves only the inner loop, so the
                    // last matching block wins.
                    foreach (ExecutionBlock execBlock in smartMethod.ExecutionBlocks)
                    {
                        foreach (ServiceObject serviceOb in execBlock.ServiceInstance.ServiceObjects)
                        {
                            if (serviceOb.Name == Name)
                            {
                                sName = execBlock.Name;
                                break;
                            }
                        }
                    }
                }
                if (newMethod)
                {
                    // The new method joins Methods only after its block exists, because the
                    // mapping below indexes Methods[smartMethod.Name].
                    Methods.Add(smartMethod);
                    smartMethod.UpdateWithServiceMethod(method, this);
                }

                // added 03/08/08 to fix issue with adding a Method with a Input/Return property
                foreach (ServiceObjectProperty inputProp in method.InputProperties)
                {
                    // Input and return properties that exist as smart properties are mapped into
                    // the block. Return properties already on the block's object are skipped.
                    ServiceObjectProperty soProp = serviceObject.Properties[inputProp.Name];
                    if (Properties.GetIndexByName(inputProp.Name) != -1)
                    {
                        SmartPropertyDefinition smProp = Properties[inputProp.Name];
                        MapProperty(smProp, soProp, sName, smartMethod.Name);
                    }
                }

                foreach (ServiceObjectProperty retProp in method.ReturnProperties)
                {
                    if (Methods[smartMethod.Name].ExecutionBlocks[sName].ServiceInstance.ServiceObjects[0].Properties.GetIndexByName(retProp.Name) == -1)
                    {
                        ServiceObjectProperty soProp = serviceObject.Properties[retProp.Name];
                        if (Properties.GetIndexByName(retProp.Name) != -1)
                        {
                            SmartPropertyDefinition smProp = Properties[retProp.Name];
                            MapProperty(smProp, soProp, sName, smartMethod.Name);
                        }
                    }
                }

                // Need to see if parameters match up with current methods and update the map if so.
                foreach (ServiceObjectMethodParameter soParam in method.Parameters)
                {
                    // A "smartmethodparameter" service element can name the smart parameter to map
                    // to. It is removed once read, so it applies only once. Example: the service
                    // parameter custId with the value "CustomerID" maps to the smart parameter
                    // CustomerID.
                    string sParamName = soParam.Name;
                    ServiceElementDefinition smartMethodParameter = soParam.Metadata.GetServiceElement("smartmethodparameter");
                    if (smartMethodParameter != null)
                    {
                        sParamName = smartMethodParameter.Value;
                        soParam.Metadata.ServiceElements.RemoveSilent(smartMethodParameter);
                    }
                    if (smartMethod.Parameters.Contains(sParamName))
                    {
                        SmartMethodParameterDefinition smParam = smartMethod.Parameters[sParamName];
                        smartMethod.MapParameter(soParam, smParam, sName);
                    }
                }
                // Default methods are assigned as in UpdateSmartMethodsWithServiceObject, keeping
                // any existing ones.
                switch (smartMethod.Type)
                {
                    case MethodDefinitionType.read:
                        if (Default.DefaultMethods.GetIndexbyType(DefaultMethodType.Read) == -1)
                        {
                            Default.AddDefaultMethod(DefaultMethodType.Read, smartMethod);
                        }
                        break;
                    case MethodDefinitionType.list:
                        if (Default.DefaultMethods.GetIndexbyType(DefaultMethodType.List) == -1)
                        {
                            Default.AddDefaultMethod(DefaultMethodType.List, smartMethod);
                        }
                        if (Default.DefaultMethods.GetIndexbyType(DefaultMethodType.Report) == -1)
                        {
                            Default.AddDefaultMethod(DefaultMethodType.Report, smartMethod);
                        }
                        break;
                }
            }
        }

        private void SetSoTypePersisted(string typeString)
        {
            // Reads every types/type node and parses its text without regard to case. Text that
            // does not name a type makes Enum.Parse throw ArgumentException.
            if (!String.IsNullOrEmpty(typeString))
            {
                using (XmlReader reader = typeString.CreateXmlReader(true))
                {
                    XPathDocument doc = new XPathDocument(reader);
                    XPathNavigator nav = doc.CreateNavigator();
                    foreach (XPathNavigator xNav in nav.Select(string.Format("{0}/{1}", "types", "type")))
                    {
                        this.Types.Add((SmartObjectDefinitionType)Enum.Parse(typeof(SmartObjectDefinitionType), xNav.InnerXml, true));
                    }
                }
            }
        }

        private void SetExtendObjectPropertiesWithSmartProperties(SmartPropertyDefinition[] newProperties)
        {
            // Upsert by name: an existing extender property is updated, and a missing one is
            // created and added first.
            foreach (SmartPropertyDefinition property in newProperties)
            {
                ExtendObjectProperty xProperty;
                int index = this.ExtendingObject.Properties.GetIndexByName(property.Name);
                if (index != -1)
                {
                    xProperty = ExtendingObject.Properties[index];
                }
                else
                {
                    xProperty = new ExtendObjectProperty();
                    ExtendingObject.Properties.Add(xProperty);
                }

                xProperty.UpdatePropertyWithSmartProperty(property);
            }
        }

        private void SetExtendObjectPropertiesWithSmartProperties()
        {
            // Copies all smart properties into an array for the array overload.
            ArrayList sList = new ArrayList();
            foreach (SmartPropertyDefinition sP in this.Properties)
            {
                sList.Add(sP);
            }
            SetExtendObjectPropertiesWithSmartProperties((SmartPropertyDefinition[])sList.ToArray(typeof(SmartPropertyDefinition)));
        }

        private void CheckExecutionName(string executionBlockName, string methodName)
        {
            // Indexes Methods[methodName], so CheckMethodName must have passed first.
            if (Methods[methodName].ExecutionBlocks.GetIndexByName(executionBlockName) == -1)
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorExecutionBlockNotExist, executionBlockName));
        }

        private void CheckMethodName(string methodName)
        {
            if (Methods.GetIndexByName(methodName) == -1)
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSmartMethodDefinitionNotInContext, methodName));
        }

        private void CheckIfSmartPropertyInSmartObject(SmartPropertyDefinition smartProperty, SmartObjectDefinition smartObject)
        {
            // Throws an Exception with the resource message when the property's name is not on the
            // given object.
            if (smartObject.Properties.GetIndexByName(smartProperty.Name) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorAssociationPropMapping,
                    smartObject.Name, smartObject));
            }
        }

        private void CheckIfSmartPropertyInSmartObject(SmartPropertyDefinition smartProperty, AssociationSmartObject smartObject)
        {
            if (smartObject.Properties.GetIndexByName(smartProperty.Name) == -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorAssociationPropMapping,
                    smartObject.Name, smartObject));
            }
        }

        private void ResetDefaultMethodRefs()
        {
            // After loading, each default entry is pointed back at the method object with the same
            // name. Names that match no method keep their current reference.
            foreach (DefaultMethod dM in this.Default.DefaultMethods)
            {
                int index = this.Methods.GetIndexByName(dM.MethodName);
                if (index != -1)
                    dM.Method = this.Methods[index];
            }
        }

        private string RemoveSODX(string displayName)
        {
            if (displayName != null)
            {
                // Cuts from the last dot, e.g. "Orders.sodx" gives "Orders". A name with no dot
                // makes Remove throw ArgumentOutOfRangeException, and null gives an empty string.
                return displayName.Remove(displayName.LastIndexOf("."));
            }

            return String.Empty;
        }

        private SmartObjectDefinitionExceptionData ValidateObjectSystemName(string objectSystemName, MetaDataDefinition metaData, string objectType)
        {
            Regex rgx = new Regex(@"\W");

            SmartObjectDefinitionExceptionData exception = null;
            // Each later check replaces the earlier result, so the last one that matches is
            // returned. A space also matches \W, so "Order Item" gets the ErrorValidName text
            // rather than ErrorNameSpaces.
            if (string.IsNullOrEmpty(objectSystemName))
            {
                exception = new SmartObjectDefinitionExceptionData();
                exception.Description = String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorValidName, objectType);                
                exception.Category = Resources.CategoryNaming;
                exception.ObjectName = objectType;
                exception.Type = SmartObjectDefinitionExceptionType.Error;
            }

            if (!String.IsNullOrEmpty(objectSystemName) && objectSystemName.Contains(" "))
            {
                exception = new SmartObjectDefinitionExceptionData();
                exception.Description = String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorNameSpaces, objectType);
                exception.Category = Resources.CategoryNaming;
                exception.ObjectName = objectType;
                exception.Type = SmartObjectDefinitionExceptionType.Error;
            }

            if (!String.IsNullOrEmpty(objectSystemName) && rgx.IsMatch(objectSystemName))
            {
                exception = new SmartObjectDefinitionExceptionData();
                exception.Description = String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorValidName, objectType);
                exception.Category = Resources.CategoryNaming;
                exception.ObjectName = objectType;
                exception.Type = SmartObjectDefinitionExceptionType.Error;
            }

            // Side effect: an empty display name is filled from the system name. A null display
            // name is left as it is.
            if (!String.IsNullOrEmpty(objectSystemName) && metaData.DisplayName == string.Empty)
            {
                metaData.DisplayName = objectSystemName;
            }

            return exception;
        }

        private ServiceObject CompareServiceObjects(ServiceObjectProperty serviceObjectProperty, string methodName, string executionBlockName)
        {
            ServiceObject serviceObject = serviceObjectProperty.ServiceObject;
            // Only the block's first service object is accepted, and it is matched by name. It is
            // returned so that the callers can add the mapped clone to it.
            ServiceObject currentServiceObject = Methods[methodName].ExecutionBlocks[executionBlockName].ServiceInstance.ServiceObjects[0];
            if (currentServiceObject.Name != serviceObject.Name)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorSvcMethodNotInExecBlock, serviceObjectProperty.Name));
            }
            return currentServiceObject;
        }
        #endregion

        #region Publish - Deploy SmartObject

        #region IRepairValidationError Members

        /// <summary>
        /// Raised by RepairValidationError after the erroring object has been selected. Subscribers
        /// report success through Handled.
        /// </summary>
        public event EventHandler<RepairValidationErrorEventArgs> RepairError;

        bool IRepairValidationError.RepairValidationError(ValidationError error)
        {
            // When the object is hosted in a designer that offers ISelectionService, the error's
            // owner is selected before subscribers run.
            if (base.Site != null)
            {
                ISelectionService selService = base.Site.GetService(typeof(ISelectionService)) as ISelectionService;
                if (selService != null)
                {
                    selService.SetSelectedComponents(new object[]{error.Owner});
                }
            }

            RepairValidationErrorEventArgs e = new RepairValidationErrorEventArgs(error);
            if (RepairError != null)
                RepairError(this, e);

            return e.Handled;
        }

        #endregion

        #region IValidationContainer Members

        ValidationErrorCollection IValidationContainer.Validate()
        {
            // Build's exception is turned into results. Errors become non-warning items and
            // warnings become warning items, while other finding types are left out. Any other
            // exception is not caught.
            ValidationErrorCollection errors = new ValidationErrorCollection(this);
            SmartObjectDefinitionExceptionDataCollection collection = null;
            try
            {
                this.Build();
            }
            catch (SmartObjectDefinitionException e)
            {
                collection = e.DefinitionData;
            }

            if (collection != null)
            {
                foreach (SmartObjectDefinitionExceptionData exData in collection)
                {
                    switch (exData.Type)
                    {
                        case SmartObjectDefinitionExceptionType.Error:
                            errors.Add(new ValidationError(exData.Description, false, this));
                            break;
                        case SmartObjectDefinitionExceptionType.Warning:
                            errors.Add(new ValidationError(exData.Description, true, this));
                            break;
                    }
                }
            }

            return errors;
        }

        #endregion

        #region IDeployable Members

        public void CreateDeploymentPackage(DeploymentPackage package)
        {
            ((IDeployable)this).PrepareForDeployment(package);
        }

        public DeploymentPackage CreateDeploymentPackage()
        {
            // A new package is created and prepared in the same way as the overload that takes a
            // package.
            DeploymentPackage package = new DeploymentPackage();
            this.CreateDeploymentPackage(package);
            return package;
        }

        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            // Adds the publish target, task and resource, then the assembly dependencies.
            this.CreatePublishTask(package);
            this.CreatePackageDependancies(package);
        }

        private void CreatePublishTask(DeploymentPackage package)
        {
            DeploymentTarget target = null;
            string targetName = Resources.InfoDeploySmartObject;
            // The target and its first task are shared by name. When several objects go into one
            // package, each one only adds its own resource.
            if (!package.Targets.Contains(targetName))
            {
                target = new DeploymentTarget(this);
                target.Text = targetName;
                target.Description = Resources.InfoSmartObjectTarget;
                target.ExecutionOrder = 20; 
                package.Targets.Add(target);
            }
            else
            {
                target = package.Targets[targetName];
            }

            DeploymentTask task = null;
            string taskName = Resources.InfoSmartObjectPublish;
            if(target.Tasks.Count == 0)
            {
                task = new DeploymentTask();
                task.Text = taskName;
                task.Description = Resources.InfoSmartObjectTarget;
                // The task runs a type loaded from an assembly in the configuration folder.
                task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.DeploymentTasks.dll");
                task.Type = "SourceCode.DeploymentTasks.SmartObjects.SmartObjectDeployTask";
                task.ExecutionOrder = 20;
                target.Tasks.Add(task);
            }
            else
            {
                task = target.Tasks[0];
            }


            string soDeployXml;
            // The category is computed from the project folder layout. A non-empty category is
            // written into this object's metadata before the XML is produced, so the published XML
            // carries it.
            string category = this.GetCategory();
            soDeployXml = ToSmartObjectDeployXml(category);

            // Example: a category "Sales\Finance" and the display name "Orders" give
            // "<guid>-Sales-Finance-Orders" once the backslash is replaced. The result is cut to
            // at most 245 characters.
            string resourceName = this.Guid + "-" + category + "-" +  Metadata.DisplayName;

            resourceName = resourceName.Replace("\\", "-");
            if (resourceName.Length > 245)
                resourceName = resourceName.Substring(0, 245);

            package.Resources.Add(new DeploymentPackageResource(ResourceGroups.SmartObjects, resourceName, soDeployXml));
        }

        private string ToSmartObjectDeployXml(string category)
        {
            // An empty category leaves the existing metadata as it is.
            if (!String.IsNullOrEmpty(category))
            {
                AddDeploymentCategory(category);
            }

            return this.ToSmartObjectDeployXml();
        }

        public string ToAssociationDeployXml()
        {
            StringWriter strWriter = null;
            XmlTextWriter writer = null;
            // Writes the root attributes and the associations only, producing the association
            // document.
            try
            {
                strWriter = new StringWriter();
                writer = new XmlTextWriter(strWriter);
                this.WriteAssociationsPublishXml(writer);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (strWriter != null)
                {
                    strWriter.Close();
                }
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }

            return strWriter.ToString();
        }

        public string ToSmartObjectDeployXml()
        {
            StringWriter strWriter = null;
            XmlTextWriter writer = null;
            // Writes the full publish XML through WriteSmartObjectPublishXml.
            try
            {
                strWriter = new StringWriter();
                writer = new XmlTextWriter(strWriter);
                this.WriteSmartObjectPublishXml(writer);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (strWriter != null)
                {
                    strWriter.Close();
                }
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }

            return strWriter.ToString();
        }

        /// <summary>
        /// Adds three assemblies from the configuration folder as package dependencies.
        /// </summary>
        private void CreatePackageDependancies(DeploymentPackage package)
        {
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Management.dll")));
            package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.DeploymentTasks.dll")));
        }
        #endregion

        #region IProjectFileContent

        void IProjectFileContent.ExcludedChanged(bool excluded)
        {
        }

        /// <summary>
        /// The project file name maps to DisplayName, not to the system Name.
        /// </summary>
        string IProjectFileContent.Name
        {
            get { return DisplayName; }
            set { DisplayName = value; }
        }

        void IProjectFileContent.Delete()
        {
        }

        #endregion

        #region IDeploymentContainer Members

        public DeploymentResults Compile()
        {
            return new DeploymentResults();
        }

        public DeploymentResults Deploy()
        {
            // Builds a fresh package and deploys it.
            DeploymentPackage package = this.CreateDeploymentPackage();
            return this.Deploy(package);
        }

        public DeploymentResults Deploy(DeploymentPackage package)
        {
            // The package is saved under "<folder>\Deployment\<display name>" and then executed
            // with the logger set by SetOutputLogger. Without a project file FolderPath is null,
            // and Path.Combine throws.
            string deployPath = Path.Combine(FolderPath, "Deployment");
            deployPath = Path.Combine(deployPath, Metadata.DisplayName);
            package.Save(deployPath, Metadata.DisplayName);
            return package.Execute(BuildLogger);
        }

        public void SetOutputLogger(IEngineProxy logger)
        {
            // Kept for the next Deploy call.
            this.BuildLogger = logger;
        }
        #endregion

        #endregion

        #region ISmartObjectProjectFileContainer Members

        public bool ContainedByProjectFile
        {
            get { return true; }
        }

        public string FileName
        {
            get
            {
                // Every path and folder property here is derived from the container cast to
                // IProjectFile, and each returns null when the object is not in a project file.
                if (this.ProjectFile != null)
                    return this.ProjectFile.FileName;
                return null;
            }
        }

        public IProjectFolder Folder
        {
            get 
            {
                if (this.ProjectFile != null)
                    return this.ProjectFile.ParentFolder;
                return null;
            }
        }

        public string FolderPath
        {
            get 
            { 
                if (this.ProjectFile != null)
                    return this.ProjectFile.FolderPath;
                return null;
            }
        }

        public string FullFileName
        {
            get 
            {
                if (this.ProjectFile != null)
                    return this.ProjectFile.FullFileName;
                return null;
            }
        }

        public IBuildProject Project
        {
            get 
            {
                // Returns the build project that owns the project file, or null.
                IProjectFile file = ProjectFile;
                if (file != null)
                    return file.Project;

                return null;
            }
        }

        public IProjectFile ProjectFile
        {
            // The container doubles as the project file. A value of the wrong type becomes a null
            // container.
            get { return this.Container as IProjectFile; }
            set { this.Container = value as PersistableContainerObjectXmlTextSerializable; }
        }

        public void Save(TextWriter writer)
        {
            // Serializes to memory, rewinds, and copies the text. The Seek is needed because the
            // write leaves the position at the end, and reading from there would copy nothing.
            using (MemoryStream mem = new MemoryStream())
            {
                SerializationInfoProvider spi = new SerializationInfoProvider();
                spi.Save(this, mem);

                mem.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(mem))
                {
                    writer.Write(reader.ReadToEnd());
                }

                this.SetModified(false);
            }
        }

        public void Save()
        {
            // Needs a project file; without one FolderPath and FileName are null and Path.Combine
            // throws.
            this.SaveAs(Path.Combine(FolderPath, FileName));
        }

        public void SaveAs(string fileName)
        {
            // Rejects a null or empty path. An existing file is overwritten, because append is
            // false.
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                this.Save(writer);
            }
        }

        #endregion

        #region IProjectObject Members

        public ObjectLoadException[] LoadErrors
        {
            // Always an empty array here.
            get { return new ObjectLoadException[0]; }
        }

        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            // Forwards to the designer site when one exists, and returns null otherwise.
            if (base.Site != null)
                return base.Site.GetService(serviceType);

            return null;
        }

        #endregion

        #region Sited Children

        public override ComponentCollection SitedChildren
        {
            get
            {
                // Only the views are exposed as sited child components.
                ArrayList children = new ArrayList();
                children.AddRange(this.Views);
                return new ComponentCollection((IComponent[])children.ToArray(typeof(IComponent)));
            }
        }

        #endregion

        #region Read XML
        public override void ReadXml(XmlTextReader reader)
        {
            // Returns without reading when the reader is not on a smartobjectroot element. An
            // empty element is skipped whole.
            if (!reader.IsStartElement("smartobjectroot"))
                return;

            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // The name goes through the setter before Published is set below, so it is normalized
            // and applied. The guid and version attributes are required; a missing one throws.
            this.Name = reader.GetAttribute("name");
            this.Guid = new Guid(reader.GetAttribute("guid"));
            this.Version = Convert.ToInt32(reader.GetAttribute("version").ToString());
            this.IsExtendible = Convert.ToBoolean(reader.GetAttribute("isextendible"));
            if (reader.GetAttribute("mode") != null)
                this.Mode = (SmartObjectDefinitionMode)Enum.Parse(typeof(SmartObjectDefinitionMode), reader.GetAttribute("mode"), true);

            if (reader.GetAttribute("inconsistent") != null)
                this.Inconsistent = Convert.ToBoolean(reader.GetAttribute("inconsistent"));

            this.ReadXmlAttributes(reader);
            // Marks the object as coming from published XML, which locks the name against the Name
            // setter.
            this.Published = true;

            reader.ReadStartElement("smartobjectroot");
            // Reads child elements until the closing smartobjectroot. Each pass tries every known
            // child in turn.
            while (reader.Name != "smartobjectroot")
            {
                int linePosition = reader.LinePosition;
                int lineNumber = reader.LineNumber;

                if (reader.IsStartElement("metadata"))
                    this.Metadata.ReadXml(reader);

                // Types are read from the name attribute without regard to case, matching the
                // lower-case form WriteXml writes.
                if (reader.IsStartElement("types"))
                {
                    reader.ReadStartElement("types");
                    while (reader.IsStartElement("type"))
                    {
                        this.Types.Add((SmartObjectDefinitionType)Enum.Parse(typeof(SmartObjectDefinitionType), reader.GetAttribute("name"), true));
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }

                if (reader.IsStartElement("properties"))
                    this.Properties.ReadXml(reader);

                if (reader.IsStartElement("methods"))
                    this.Methods.ReadXml(reader);

                if (reader.IsStartElement("defaults"))
                {
                    // Repeated defaults or lookup elements are all read into the same object.
                    while (reader.IsStartElement("defaults"))
                        this.Default.ReadXml(reader);
                }

                if (reader.IsStartElement("lookup"))
                {
                    while (reader.IsStartElement("lookup"))
                        this.Lookup.ReadXml(reader);
                }

                if (reader.IsStartElement("associations"))
                    this.Associations.ReadXml(reader);

                // Category elements are consumed and ignored.
                if (reader.IsStartElement("categories") || reader.IsStartElement("category"))
                    reader.Skip();

                if (reader.IsStartElement("extendingobject"))
                {
                    // The extender content sits inside an extendingobject wrapper. An empty
                    // wrapper is skipped and leaves the current extender in place.
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("extendingobject");
                        this.ExtendingObject = new ExtendObject(this);
                        this.ExtendingObject.ReadXml(reader);
                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.Skip();
                    }
                }

                // If no branch moved the reader, for example on an unknown child element, this
                // throws instead of looping forever.
                if (linePosition == reader.LinePosition && lineNumber == reader.LineNumber)
                    throw new Exception(string.Format("Error intenal loop: {0}", "SmartObjectDefinition"));
            }
            // Consumes the closing smartobjectroot tag.
            reader.ReadEndElement();
        }
        #endregion

        #region Write XML
        public override void WriteXml(XmlTextWriter writer)
        {
            // WriteAttributes opens smartobjectroot and the final WriteEndElement closes it, so
            // each call writes one complete element.
            WriteAttributes(writer);
            Metadata.WriteXml(writer);
            if (Types.Count > 0)
            {
                writer.WriteStartElement("types");
                foreach (SmartObjectDefinitionType type in Types)
                {
                    writer.WriteStartElement("type");
                    // Types are written in lower case, and ReadXml parses them back without regard
                    // to case.
                    writer.WriteAttributeString("name", type.ToString().ToLowerInvariant());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            this.Properties.WriteXml(writer);
            this.Methods.WriteXml(writer);
            this.Default.WriteXml(writer);
            // The lookup is written only when it has a method, because the getter always supplies
            // an instance.
            if (Lookup.Method != null)
                this.Lookup.WriteXml(writer);
            this.Associations.WriteXml(writer);
            if (ExtendingObject != null)
            {
                writer.WriteStartElement("extendingobject");
                ExtendingObject.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        internal void WriteSmartObjectPublishXml(XmlTextWriter writer)
        {            
            // The publish XML is the same document that WriteXml produces.
            this.WriteXml(writer);            
        }

        internal string GetCategory()
        {
            string category = string.Empty;
            // Example: a project named Sales at folder P, with this file under P\Finance, gives
            // "Sales\Finance". A file at the project root gives "Sales". Outside a project the
            // result is empty.
            if (this.Project != null && this.ProjectFile != null)
            {
                string parentFolderPath = this.ProjectFile.FolderPath.Replace(((IProjectFoldersContainer)Project).FolderPath, string.Empty);
                
                if (string.IsNullOrEmpty(parentFolderPath))
                {
                    category = this.Project.Name;
                }
                else
                {
                    category = String.Format("{0}{1}", this.Project.Name, parentFolderPath);
                }
            }
            return category;
        }

        internal void WriteAssociationsPublishXml(XmlTextWriter writer)
        {
            this.WriteAttributes(writer);
            // Adds the display name and, for composite objects, a type attribute of "composite",
            // then the associations, then closes the root.
            writer.WriteAttributeString("displayname", this.Metadata.DisplayName);
            foreach (SmartObjectDefinitionType type in this.Types)
            {
                if (type == SmartObjectDefinitionType.Composite)
                {
                    writer.WriteAttributeString("type", type.ToString().ToLowerInvariant());
                }
            }
            this.Associations.WriteXml(writer);
            writer.WriteEndElement();
        }

        private void WriteAttributes(XmlTextWriter writer)
        {
            // Opens smartobjectroot and leaves it open for the caller to close.
            writer.WriteStartElement("smartobjectroot");
            writer.WriteAttributeString("name", this.Name);
            // Writing assigns a new guid to an object that has none. Later writes and the
            // deployment resource name reuse that same guid.
            if (Guid == Guid.Empty) Guid = Guid.NewGuid();
            writer.WriteAttributeString("guid", this.Guid.ToString());
            writer.WriteAttributeString("version", this.Version.ToString());
            writer.WriteAttributeString("isextendible", this.IsExtendible.ToString().ToLowerInvariant());
            writer.WriteAttributeString("mode", this.Mode.ToString().ToLowerInvariant());
            writer.WriteAttributeString("createdfromlocal", this.CreatedFromLocal.ToString().ToLowerInvariant());

            // The inconsistent attribute is written only when some method is inconsistent.
            if (this.Inconsistent)
                writer.WriteAttributeString("inconsistent", this.Inconsistent.ToString().ToLowerInvariant());

            this.WriteXmlAttributes(writer);
        }
        #endregion

        #region ISupportViews<SmartObjectView> Members

        #region events

        /// <summary>
        /// Raised by OnViewChanged when CurrentView is set to a different view, and cleared by
        /// Dispose.
        /// </summary>
        public event EventHandler CurrentViewChanged;
        #endregion

        #endregion       
    }
}
