namespace SourceCode.Workflow.Design.SmartObjectServices
{
    using SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices;
    using SourceCode.Workflow.Design.Associations;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Represents a service for exposing a SmartObject.
    /// </summary>
    public abstract class ServiceBase : IDisposable
    {
        private SourceCode.Framework.PersistableObjectList<Association> _association;
        private SmartObjectServicesDesignerMappingCollection _mappings;
        private bool _basicSmartObjectInfoOnly;
        private SmartObjectCreation _smartObjectCreation;
        private bool _isDisposed;


        /// <summary>
        /// Kind of SmartObject a designer item produces; CreateSmartObject applies the exclusion
        /// list only to Activity and Event.
        /// </summary>
        internal enum SmartObjectType
        {
            Process,
            Activity,
            Event
        }

        #region protected

        /// <summary>
        /// Key looked up in configuration settings to read the service instance guid; each derived
        /// service supplies its own.
        /// </summary>
        internal abstract string ServiceInstanceGuidConfigName { get; }
        internal abstract string RootCategoryName { get; }

        /// <summary>
        /// Derived services decide how a data field becomes a property name; SetProperties passes
        /// the result through FixStringForService, and SetAssociations uses it raw as the
        /// referenced property.
        /// </summary>
        internal abstract string GetPropertyNameForDataField(SourceCode.Workflow.Authoring.DataField df);
        /// <summary>
        /// Unlike data field names, the xml field name returned here is used as is, without
        /// FixStringForService.
        /// </summary>
        internal abstract string GetPropertyNameForXmlField(SourceCode.Workflow.Authoring.XmlField xmlf);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBase"/> class.
        /// </summary>
        public ServiceBase()
        {
        }

        /// <summary>
        /// Gets or sets a reference to the list of associations contained in these mappings.
        /// </summary>
        public SourceCode.Framework.PersistableObjectList<Association> Association
        {
            get { return _association; }
            internal set { _association = value; }

        }

        /// <summary>
        /// Gets or sets mappings to the designer items needed to generate the service.
        /// </summary>
        public SmartObjectServicesDesignerMappingCollection Mappings
        {
            get { return _mappings; }
            internal set { _mappings = value; }
        }

        /// <summary>
        /// Gets the service instance guid, registered in the configuration settings.
        /// </summary>
        public Guid ServiceInstanceGuid
        {
            get
            {
                // A missing setting yields Guid.Empty rather than throwing; a present but
                // malformed value makes the Guid constructor throw FormatException.
                if (SourceCode.Configuration.ConfigurationManager.Settings[ServiceInstanceGuidConfigName] != null)
                    return new Guid(SourceCode.Configuration.ConfigurationManager.Settings[ServiceInstanceGuidConfigName].Value);
                else
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether only basic smartobject info is required to generate a ServiceItem.
        /// This must be set before the service is generated.
        /// </summary>
        public bool BasicSmartObjectInfoOnly
        {
            get { return _basicSmartObjectInfoOnly; }
            set { _basicSmartObjectInfoOnly = value; }
        }

        /// <summary>
        /// Null means no creation preferences, and CreateSmartObject then allows every SmartObject
        /// type.
        /// </summary>
        public SmartObjectCreation SmartObjectCreation
        {
            get { return _smartObjectCreation; }
            internal set { _smartObjectCreation = value; }
        }

        /// <summary>
        /// Converts a source process and a list of its associations into an intermediary ServiceItem object, ready for seralization.
        /// </summary>
        /// <param name="process">The process to represent.</param>
        /// <param name="association">The list of associations in the process.</param>
        /// <param name="mappings">Mappings required for converting to a service item</param>
        /// <returns></returns>
        public virtual ServiceItem BuildServiceItemObject(SourceCode.Workflow.Authoring.Process process, SourceCode.Framework.PersistableObjectList<Association> association, SmartObjectServicesDesignerMappingCollection mappings, bool useSmartObjectServicesDesignerMapping, SmartObjectCreation smartObjectCreation)
        {
            // Stores the inputs on this instance before returning, so derived overrides that call
            // this base first can read Association, Mappings and SmartObjectCreation while filling
            // the item.
            ServiceItem service;
            service = new ServiceItem();
            Association = association;
            this.Mappings = mappings;
            this.SmartObjectCreation = smartObjectCreation;
            // Guid.Empty is copied through when the configuration setting is absent.
            service.ServiceInstanceGuid = ServiceInstanceGuid;
            service.UseSmartObjectServicesDesignerMapping = useSmartObjectServicesDesignerMapping;
            return service;
        }

        /// <summary>
        /// Changes the sting to facilitate service naming. Dots, spaces and hypens are replaced with underscores.
        /// </summary>
        /// <param name="inputval">The input string, to be changed for the service name, type, method, or parameter.</param>
        /// <returns></returns>
        internal string FixStringForService(string inputval)
        {
            // Every generated service, type, method and parameter name goes through this single
            // formatter, so names stay consistent with those the server resolves.
            return SourceCode.Common.FormatSmartObject.FormatSystemName(inputval);
        }

        /// <summary>
        /// We could use the ISmartFormat and HasReferenceField function to get the dictionary, but we dont yet have the ISMartFormat interface (object) in our GDK
        /// Its quicker (simpler) to just use reflection to call the property and get the dictionary for our use.
        /// </summary>
        /// <param name="objdictionaryitem"></param>
        /// <returns></returns>
        private SourceCode.Workflow.Authoring.K2Field GetISmartFormatDictionaryInputValueK2Field(object objdictionaryitem)
        {

            // Reads Values by reflection and takes its first item through the Item indexer with
            // index 0, so the dictionary item must expose a Values collection holding at least one
            // K2Field.
            object value = objdictionaryitem.GetType().GetProperty("Values").GetGetMethod().Invoke(objdictionaryitem, null);
            return (SourceCode.Workflow.Authoring.K2Field)value.GetType().GetProperty("Item").GetGetMethod().Invoke(value, new object[] { 0 });
        }

        /// <summary>
        /// Retrieve the name of the key in the dictionary using the ISmartFormatDictionary object (k2field part)
        /// </summary>
        /// <param name="objdictionaryitem"></param>
        /// <returns></returns>
        private string GetISmartFormatDictionaryValueName(object objdictionaryitem)
        {
            // Property lookups by name return null when absent, so a missing Name property throws
            // NullReferenceException here.
            return (string)objdictionaryitem.GetType().GetProperty("Name").GetGetMethod().Invoke(objdictionaryitem, null);
        }

        /// <summary>
        /// Use to retrieve the k2Field Object from the dictionary value using the ISmartFormatDictionary item
        /// </summary>
        /// <param name="objdictionaryitem"></param>
        /// <returns></returns>
        private SourceCode.Workflow.Authoring.K2Field GetISmartFormatDictionaryLocalValueK2Field(object objdictionaryitem)
        {
            // The Value property must hold a K2Field or the cast throws InvalidCastException.
            return (SourceCode.Workflow.Authoring.K2Field)objdictionaryitem.GetType().GetProperty("Value").GetGetMethod().Invoke(objdictionaryitem, null);
                    
        }
        /// <summary>
        /// Member names must match property names on SmartFormatProperties exactly, because
        /// GetISmartFormatDictionary looks them up with ToString().
        /// </summary>
        internal enum DictionaryType
        {
            Locals,
            Inputs,
            Returns
        }

        /// <summary>
        /// Returns null rather than throwing whenever the part is not ISmartFormat, its Properties
        /// is not a SmartFormatProperties, or the requested dictionary is absent or not an
        /// IDictionary.
        /// </summary>
        private IDictionary GetISmartFormatDictionary(SourceCode.Workflow.Authoring.K2FieldPart part, Type smartobjectfieldpart, DictionaryType dictionarytype)
        {
            IDictionary dictionary = null;
            PropertyInfo pi = null;
            MethodInfo mi = null;
            object propertiesobj = null;
            object dictionaryobj = null;
            try
            {
                // The interface is matched by full name, so the check holds without a compile-time
                // reference to the designer assembly.
                if (((Type)((object)(part)).GetType().GetInterface("SourceCode.Workflow.Design.ISmartFormat")) != null)
                {
                    // The getter comes from the given smartobjectfieldpart type but is invoked on
                    // part, so part must be an instance of that type.
                    mi = smartobjectfieldpart.GetProperty("Properties").GetGetMethod();
                    if (mi != null)
                    {
                        propertiesobj = mi.Invoke(part, null);
                        // The type is compared by full name string, so a derived properties type
                        // is not accepted.
                        if (propertiesobj != null && propertiesobj.GetType().FullName == "SourceCode.Workflow.Design.SmartFormatProperties")
                        {
                            pi = propertiesobj.GetType().GetProperty(dictionarytype.ToString());
                            if (pi != null)
                            {
                                dictionaryobj = pi.GetGetMethod().Invoke(propertiesobj, null);
                                if (dictionaryobj != null)
                                {
                                    dictionary = dictionaryobj as System.Collections.IDictionary;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                pi = null;
                mi = null;
                propertiesobj = null;
                dictionaryobj = null;
            }
            return dictionary;

        }


        /// <summary>
        /// Converts the association collection in the source process to an association collection ready for serialization.
        /// </summary>
        /// <param name="association">The association collection in the source process.</param>
        /// <returns>An association collection ready for serialization.</returns>
        internal AssociationCollection SetAssociations(SourceCode.Framework.PersistableObjectList<Association> association, string smartobjectName)
        {
            AssociationCollection associationCollection;
            associationCollection = new AssociationCollection();

            try
            {
                foreach (Association item in association)
                {
                    // An index is used instead of foreach because the position suffixes alias
                    // names for the second and later properties.
                    for (int i = 0; i < item.AssociationProperties.Count; i++)
                    {
                        Associations.AssociationProperty ap = item.AssociationProperties[i];
                        
                        // Properties without a binding produce no association item, yet they still
                        // consume an index, so later suffixes can skip numbers.
                        if (!string.IsNullOrEmpty(ap.BindingProperty))
                        {
                            AssociationItem a = new AssociationItem();
                            a.Deleted = item.Deleted;
                            a.soGuid = item.BindingObject.SmartObjectGuid;
                            // Alias names are prefixed with the SmartObject name so two
                            // SmartObjects with the same association alias get distinct system
                            // names.
                            a.soAliasName = SourceCode.Common.FormatSmartObject.FormatSystemName(smartobjectName + "_" + item.AliasName);
                            a.soAliasDisplayName = item.AliasName;
                            // The first bound property keeps the plain alias; later ones add their
                            // index, e.g. alias Customer gives Customer, Customer1, Customer2.
                            if (i > 0)
                            {
                                a.soAliasName += i.ToString();
                                a.soAliasDisplayName += i.ToString();
                            }
                            a.soProperty = ap.BindingProperty;
                            a.soPropertyReferenced = GetPropertyNameForDataField(ap.ProcessDataField);
                            a.soType = item.SOAssociationType.ToString();

                            associationCollection.Add(a);
                        }
                    }
                }
            }
            catch (Exception ex) { throw ex; }

            return associationCollection;
        }

        /// <summary>
        /// Converts a collection of data fields to a collection of service properties.
        /// </summary>
        /// <param name="dfCollection">The collections containing the data fields.</param>
        /// <param name="propertycollection">The collection of service properties.</param>
        /// <returns>A collection of service properties.</returns>
        internal SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyCollection SetProperties(
            SourceCode.Workflow.Authoring.DataFieldCollection[] dfCollection,
            SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyCollection propertycollection)
        {
            PropertyCollection propertyCollection;
            // Items are appended to the caller's collection, which is also returned, so several
            // calls can build one list.
            propertyCollection = propertycollection;

            foreach (Authoring.DataFieldCollection coll in dfCollection)
            {
                foreach (Authoring.DataField df in coll)
                {
                    PropertyItem property = new PropertyItem();
                    property.Name = FixStringForService(GetPropertyNameForDataField(df));
                    property.DisplayName = df.Name;
                    property.DisplayNamePostFix = GetPropertyDisplayNamePostFixForDataField(df);
                    property.Description = df.Description;

                    // Types with no case here keep the PropertyItem default DataType. Binary maps
                    // to Text, Double to Decimal, and Integer and Long both map to Number.
                    switch (df.Type)
                    {
                        case Authoring.DataTypes.Binary:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Text;
                            break;
                        case Authoring.DataTypes.Boolean:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Yesno;
                            break;
                        case Authoring.DataTypes.Date:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Datetime;
                            break;
                        case Authoring.DataTypes.Decimal:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Decimal;
                            break;
                        case Authoring.DataTypes.Double:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Decimal;
                            break;
                        case Authoring.DataTypes.Integer:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Number;
                            break;
                        case Authoring.DataTypes.Long:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Number;
                            break;
                        case Authoring.DataTypes.String:
                            property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Text;
                            break;
                    }

                    // Hidden data fields become system properties.
                    if (df.Hidden)
                    {
                        property.IsSystem = true;
                    }
                    else
                    {
                        property.IsSystem = false;
                    }
                    propertyCollection.Add(property);
                }
            }
            return propertyCollection;
        }

        /// <summary>
        /// Converts a collection of xml fields to a collection of service properties.
        /// </summary>
        /// <param name="xmlCollection">The collections containing the xml fields.</param>
        /// <param name="propertycollection">The collection of service properties.</param>
        /// <returns>A collection of service properties.</returns>
        internal SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyCollection SetProperties(
            SourceCode.Workflow.Authoring.XmlFieldCollection[] xmlCollection,
            SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyCollection propertycollection)
        {
            PropertyCollection propertyCollection;
            propertyCollection = propertycollection;

            foreach (Authoring.XmlFieldCollection coll in xmlCollection)
            {
                foreach (Authoring.XmlField xmlf in coll)
                {
                    PropertyItem property = new PropertyItem();
                    // No FixStringForService here, unlike the data field overload.
                    property.Name = GetPropertyNameForXmlField(xmlf);
                    property.DisplayName = xmlf.Name;
                    property.DisplayNamePostFix = GetPropertyDisplayNamePostFixForXmlField(xmlf);
                    property.Description = xmlf.Description;

                    property.DataType = Workflow.Common.DeploymentDataObjects.SmartObjectServices.PropertyItem.PropertyDataType.Xml;
                    // The schema URI travels in MetaData so the Xml property keeps its schema
                    // reference.
                    property.MetaData = xmlf.SchemaURI;
                    propertyCollection.Add(property);
                }
            }
            return propertyCollection;
        }

        /// <summary>
        /// Returns postfix for display names having the same name.
        /// </summary>
        /// <param name="df">CALRELIO field</param>
        /// <returns>Postfix display name</returns>
        internal string GetPropertyDisplayNamePostFixForDataField(Authoring.DataField df)
        {
            // Returns an empty postfix for any scope other than Activity, Destination or Process.
            string returnValue = string.Empty;
            switch (df.Scope)
            {
                case Authoring.FieldScope.Activity:
                    returnValue = Resources.Resource.PropertyDisplayNamePostFixForDataField_Activity;
                    break;
                case Authoring.FieldScope.Destination:
                    returnValue = Resources.Resource.PropertyDisplayNamePostFixForDataField_Destination;
                    break;
                case Authoring.FieldScope.Process:
                    returnValue = Resources.Resource.PropertyDisplayNamePostFixForDataField_Process;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns postfix for display names having the same name.
        /// </summary>
        /// <param name="xmlf">CALRELIO field</param>
        /// <returns>Postfix display name</returns>
        internal string GetPropertyDisplayNamePostFixForXmlField(Authoring.XmlField xmlf)
        {
            // Returns an empty postfix for any scope other than Activity, Destination or Process.
            string returnValue = string.Empty;
            switch (xmlf.Scope)
            {
                case Authoring.FieldScope.Activity:
                    returnValue = Resources.Resource.PropertyDisplayNamePostFixForXmlField_Activity;
                    break;
                case Authoring.FieldScope.Destination:
                    returnValue = Resources.Resource.PropertyDisplayNamePostFixForXmlField_Destination;
                    break;
                case Authoring.FieldScope.Process:
                    returnValue = Resources.Resource.PropertyDisplayNamePostFixForXmlField_Process;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Creates the smart object service types.
        /// </summary>
        /// <param name="type">The type of the SmartObject.</param>
        /// <returns>A boolean value indicating the creation.</returns>
        internal bool CreateSmartObject(SmartObjectType type, Guid guid)
        {
            // With no creation preferences every type is created.
            if (SmartObjectCreation != null)
            {
                switch (type)
                {
                    case SmartObjectType.Process:
                        // Process SmartObjects ignore the exclusion list; only the process flag
                        // counts.
                        return SmartObjectCreation.CreateProcessSmartObjects;
                    case SmartObjectType.Activity:
                        return SmartObjectCreation.CreateActivitySmartObjects && !CheckIfExcludedForSmartObjectCreation(SmartObjectCreation.ExcludedDesignerItems, guid);
                    case SmartObjectType.Event:
                        return SmartObjectCreation.CreateEventSmartObjects && !CheckIfExcludedForSmartObjectCreation(SmartObjectCreation.ExcludedDesignerItems, guid);
                }
            }
            return true;
        }

        /// <summary>
        /// Linear search of the excluded designer items; an empty list excludes nothing.
        /// </summary>
        private bool CheckIfExcludedForSmartObjectCreation(SourceCode.Framework.PersistableObjectList<SmartObjectCreationExcluded> excludedList, Guid guid)
        {
            foreach (SmartObjectCreationExcluded exc in excludedList)
            {
                if (exc.ExcludedItemGuid == guid) return true;
            }
            return false;
        }

        #region Dispose

        /// <summary>
        /// Releases the object when it is finalized.
        /// </summary>
        ~ServiceBase()
        {
            // The finalizer passes false so that only references are released, never managed
            // objects that may already be finalized.
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases the object.
        /// </summary>
        public void Dispose()
        {
            // Guarding on the flag makes repeated Dispose calls harmless.
            if (_isDisposed) return;
            Dispose(true);
            System.GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases the object.
        /// </summary>
        /// <param name="disposing">A boolean defining whether to dispose or not.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only drops references to caller-owned objects; the lists themselves are not disposed
            // here, so their owners still hold them.
            this._association = null;
            this._mappings = null;
            this._smartObjectCreation = null;
        }

        /// <summary>
        /// Gets a value indicating whether this object has been disposed.
        /// </summary>
        /// <value>A boolean value indicating whether this object has been releases, or not.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
