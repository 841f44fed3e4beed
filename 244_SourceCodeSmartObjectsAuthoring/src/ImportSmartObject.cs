/*
 * Wraps one smartobject definition from an import package and works out which of its dependencies
 * can be found. The constructor collects every service instance the definition uses, the first
 * service object of each, an extend service object for the base it extends and a name-deduplicated
 * set of its instances. The inconsistency lists are filled only when the owning collection's
 * Refresh calls the Get methods, and the Present properties and GetErrorReport read those lists.
 * Setters write into the definition, push changed names or guids into the associations of every
 * imported object, then call RefreshLocally so CanImport is re-evaluated.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.SmartObjects.Authoring
{
    public class ImportSmartObject
    {
        SmartObjectDefinition _smartObjectDef;
        ImportSmartObjectCollection _importSmartObjectCollection;
        bool _canImport;
        List<ServiceInstance> _inconsistentServiceInstances;
        List<ServiceObject> _inconsistentServiceObjects;
        List<AssociationDefinition> _inconsistentAssociations;
        List<ServiceInstance> _allServiceInstances;
        List<ServiceObject> _allServiceObjects;
        /// <summary>
        /// Every object starts selected for import.
        /// </summary>
        bool _import = true;
        /// <summary>
        /// Built by GetExtendServiceObject; null when the definition is not extendible.
        /// </summary>
        ServiceObject _extendServiceObject;
        List<ServiceInstance> _uniqueServiceInstances;

        /// <summary>
        /// Order matters: GetAllServiceObjects and GetUniqueServiceInstances read the list that
        /// GetAllServiceInstances builds.
        /// </summary>
        internal ImportSmartObject(SmartObjectDefinition smartObjectDef, ImportSmartObjectCollection importSmartObjectCollection)
        {
            _smartObjectDef = smartObjectDef;
            _importSmartObjectCollection = importSmartObjectCollection;
            GetAllServiceInstances();
            GetAllServiceObjects();
            GetExtendServiceObject();
            GetUniqueServiceInstances();
        }

        #region Properties

        public string Name
        {
            get
            {
                return _smartObjectDef.Name;
            }
            set
            {
                // The old name is captured before renaming so associations that still point at it
                // can be found.
                string oldName = this.Name;
                _smartObjectDef.SetNameForRedeploy(value);
                // The extend service object and the service-object list are rebuilt from the
                // definition after the rename, then associations in every imported object are
                // redirected from the old name to the new one.
                this.GetExtendServiceObject();
                this.GetAllServiceObjects();
                _importSmartObjectCollection.UpdateAssociationSmartObjectNames(oldName, this.Name);
                _importSmartObjectCollection.RefreshLocally();
            }
        }

        public string DisplayName
        {
            get
            {
                return _smartObjectDef.DisplayName;
            }
            set
            {
                _smartObjectDef.DisplayName = value;
                // Only associations whose target name matches this object's name get the new
                // display name.
                _importSmartObjectCollection.UpdateAssociationSmartObjectDisplayNames(this.Name, _smartObjectDef.DisplayName);
                _importSmartObjectCollection.RefreshLocally();
            }
        } 

        public string DeploymentCategory
        {
            get
            {
                return _smartObjectDef.DeploymentCategory;
            }
            set
            {
                _smartObjectDef.DeploymentCategory = value;
                _importSmartObjectCollection.RefreshLocally();
            }
        }

        public Guid Guid
        {
            get
            {
                return _smartObjectDef.Guid;
            }
            set
            {
                // In every imported object, associations whose target or composite guid equals the
                // old guid are moved to the new one before the lists are rebuilt.
                Guid oldGuid = _smartObjectDef.Guid;
                _smartObjectDef.Guid = value;
                _importSmartObjectCollection.UpdateAssociationSmartObjectGuids(oldGuid, _smartObjectDef.Guid);
                this.GetExtendServiceObject();
                this.GetAllServiceObjects();
                _importSmartObjectCollection.RefreshLocally();
            }
        }

        public bool Import
        {
            get
            {
                return _import;
            }
            set
            {
                // Refresh is needed because other objects' name, guid and association checks count
                // only objects that are still selected.
                _import = value;
                _importSmartObjectCollection.RefreshLocally();
            }
        }

        public bool IsSystemNameUnique
        {
            // False when the name matches an existing smartobject, case-insensitively, or another
            // import that is still importable and selected.
            get
            {
                return _importSmartObjectCollection.IsSmartObjectNameUnique(this);
            }
        }
        
        public bool IsGuidUnique
        {
            get
            {
                return _importSmartObjectCollection.IsSmartObjectGuidUnique(this);
            }
        }

        public bool IsServiceInstancesPresent
        {
            // Reads the list built by GetInconsistentServiceInstances, which the collection's
            // Refresh calls for each object.
            get
            {
                return (_inconsistentServiceInstances.Count == 0);
            }
        }

        public bool IsServiceObjectsPresent
        {
            get
            {
                return (_inconsistentServiceObjects.Count == 0);
            }
        }

        public bool IsDeploymentCategoryPresent
        {
            // A null category and an empty one both count as missing.
            get
            {
                return !string.IsNullOrEmpty(this.DeploymentCategory);
            }
        }

        public bool IsAssociationSmartObjectsPresent
        {
            get
            {
                return (_inconsistentAssociations.Count == 0);
            }
        }

        public List<ServiceInstance> InconsistentServiceInstances
        {
            get
            {
                return _inconsistentServiceInstances;
            }
        }

        public List<ServiceObject> InconsistentServiceObjects
        {
            get
            {
                return _inconsistentServiceObjects;
            }
        }

        public List<AssociationDefinition> InconsistentAssociations
        {
            get
            {
                return _inconsistentAssociations;
            }
        }

        public bool CanImport
        {
            // Set only by the collection's Refresh, which starts every object at true and clears
            // the flag on the first failed check.
            get
            {
                return _canImport;
            }
            internal set
            {
                _canImport = value;
            }
        }

        internal bool IsExtendible
        {
            get
            {
                return this._smartObjectDef.IsExtendible;
            }
        }

        internal List<ServiceInstance> UniqueServiceInstances
        {
            get
            {
                return _uniqueServiceInstances;
            }
        }

        internal ServiceObject ExtendServiceObject
        {
            get
            {
                return this._extendServiceObject;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Recomputes this object's association list right away so IsAssociationSmartObjectsPresent
        /// is current even when RefreshLocally does nothing because refresh is suspended.
        /// </summary>
        public void RemoveAssociation(AssociationDefinition association)
        {
            _smartObjectDef.RemoveAssociation(association);
            GetInconsistentAssociations();
            _importSmartObjectCollection.RefreshLocally();
        }

        #endregion

        #region Internal Methods

        internal void GetInconsistentServiceInstances()
        {
            // An instance counts as missing when no service explorer instance has the same guid;
            // names are not compared.
            _inconsistentServiceInstances = new List<ServiceInstance>();
            foreach (ServiceInstance serviceInstance in _allServiceInstances)
            {
                if (!_importSmartObjectCollection.IsServiceInstancePresent(serviceInstance))
                {
                    _inconsistentServiceInstances.Add(serviceInstance);
                }
            }
        }

        internal void GetInconsistentServiceObjects()
        {
            _inconsistentServiceObjects = new List<ServiceObject>();
            foreach (ServiceObject serviceObject in _allServiceObjects)
            {
                if (!_importSmartObjectCollection.IsServiceObjectPresent(serviceObject))
                {
                    // A missing object whose name equals this object's own extend service object
                    // is not counted, so an extendible definition is not held back by the base
                    // object it extends.
                    if (this._extendServiceObject != null)
                    {
                        if (serviceObject.Name == this._extendServiceObject.Name)
                        {
                            continue;
                        }
                    }
                    _inconsistentServiceObjects.Add(serviceObject);
                }
            }
        }

        internal void GetInconsistentAssociations()
        {
            // Checks run in this order: target name, composite name, target guid, composite guid.
            // The first failure adds the association and moves on, so each association appears at
            // most once. Names are matched case-insensitively against existing smartobjects and
            // against imports that are importable and selected. A reference to this object itself,
            // by target name or target guid, is accepted, but the composite checks have no such
            // exemption. For example, an association whose SmartObjectName is Customer fails when
            // neither the server nor any selected importable import is named Customer.
            _inconsistentAssociations = new List<AssociationDefinition>();
            foreach (AssociationDefinition association in _smartObjectDef.Associations)
            {
                if (!_importSmartObjectCollection.IsSmartObjectNamePresent(association.SmartObjectName) && string.Compare(association.SmartObjectName,this.Name,StringComparison.OrdinalIgnoreCase) != 0)
                {
                    _inconsistentAssociations.Add(association);
                    continue;
                }


                if (!string.IsNullOrEmpty(association.CompositeObject))
                {
                    if (!_importSmartObjectCollection.IsSmartObjectNamePresent(association.CompositeObject))
                    {
                        _inconsistentAssociations.Add(association);
                        continue;
                    }
                }


                if (!_importSmartObjectCollection.IsSmartObjectGuidPresent(association.Guid) && association.Guid != this.Guid)
                {
                    _inconsistentAssociations.Add(association);
                    continue;
                }

                if (association.CompositeObjectGuid != default(Guid))
                {
                    if (!_importSmartObjectCollection.IsSmartObjectGuidPresent(association.CompositeObjectGuid))
                    {
                        _inconsistentAssociations.Add(association);
                    }
                }
            }
        }

        internal void GetUniqueServiceInstances()
        {
            // Deduplicates by name with List.Contains, which compares ordinally and
            // case-sensitively, keeping the first instance of each name; each kept entry is a new
            // ServiceInstance built from the original's service explorer XML.
            List<string> uniqueNames = new List<string>();
            _uniqueServiceInstances = new List<ServiceInstance>();
            foreach (ServiceInstance serviceInstance in _allServiceInstances)
            {
                if (!uniqueNames.Contains(serviceInstance.Name))
                {
                    uniqueNames.Add(serviceInstance.Name);
                    _uniqueServiceInstances.Add(ServiceInstance.Create(serviceInstance.ToServiceExplorerServiceInstanceXml()));
                }
            }
        }

        internal void GetExtendServiceObject()
        {
            if (this._smartObjectDef.IsExtendible)
            {
                // Builds a separate service object named after the definition's base service
                // object and places it in a new service instance that carries only the base
                // instance guid. The collection gathers these in GetExtendServiceObjects, and
                // IsServiceObjectPresent matches them by instance guid and name.
                ServiceObject serviceObject = new ServiceObject();
                serviceObject.Name = this._smartObjectDef.GetBaseServiceObjectName();
                ServiceInstance serviceInstance = new ServiceInstance();
                serviceInstance.Guid = this._smartObjectDef.GetBaseServiceInstanceGuid();
                serviceInstance.ServiceObjects.Add(serviceObject);

                this._extendServiceObject = serviceObject;
            }
            else
            {
                this._extendServiceObject = null;
            }
        }

        internal void UpdateServiceInstance(ServiceInstance oldServiceInstance, ServiceInstance newServiceInstance)
        {
            // Every collected instance whose guid equals the old one is rewritten in place to the
            // new guid and name, along with its service guid and name when it has a service.
            foreach (ServiceInstance serviceInstance in _allServiceInstances)
            {
                if(oldServiceInstance.Guid == serviceInstance.Guid)
                {
                    serviceInstance.Guid = newServiceInstance.Guid;
                    serviceInstance.Name = newServiceInstance.Name;
                    if (serviceInstance.Service != null)
                    {
                        serviceInstance.Service.Guid = newServiceInstance.Service.Guid;
                        serviceInstance.Service.Name = newServiceInstance.Service.Name;
                    }
                }
            }

            // The extending object and each association extender are updated separately when they
            // refer to the old instance guid; an association extender is updated through its first
            // extend object only.
            if (this._smartObjectDef.ExtendingObject != null)
            {
                if (this._smartObjectDef.ExtendingObject.ServiceInstanceGuid == oldServiceInstance.Guid)
                {
                    this._smartObjectDef.ExtendingObject.UpdateServiceInstance(newServiceInstance);
                }
            }

            foreach (AssociationDefinition association in _smartObjectDef.Associations)
            {
                if (association.AssociationServiceObject != null)
                {
                    if (association.AssociationServiceObject.ServiceInstance.Guid == oldServiceInstance.Guid)
                    {
                        association.AssociationObjectExtender.ExtendObjects[0].UpdateServiceInstance(newServiceInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Both the target guid and the composite guid of each association are rewritten when they
        /// equal the old guid.
        /// </summary>
        internal void UpdateAssociationSmartObjectGuids(Guid oldGuid, Guid newGuid)
        {
            foreach (AssociationDefinition association in _smartObjectDef.Associations)
            {
                if (association.Guid == oldGuid)
                {
                    association.Guid = newGuid;
                }
                if (association.CompositeObjectGuid == oldGuid)
                {
                    association.CompositeObjectGuid = newGuid;
                }
            }
        }

        /// <summary>
        /// Names are compared ordinally and case-insensitively, so a rename from Customer also
        /// redirects associations that say customer.
        /// </summary>
        internal void UpdateAssociationSmartObjectNames(string oldName, string newName)
        {
            foreach (AssociationDefinition association in _smartObjectDef.Associations)
            {
                if (string.Compare(association.SmartObjectName, oldName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    association.SmartObjectName = newName;
                }
                if (string.Compare(association.CompositeObject, oldName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    association.CompositeObject = newName;
                }
            }
        }

        /// <summary>
        /// Only target names are matched; composite references are not touched here.
        /// </summary>
        internal void UpdateAssociationSmartObjectDisplayNames(string systemName, string newDisplayName)
        {
            foreach (AssociationDefinition association in _smartObjectDef.Associations)
            {
                if (string.Compare(association.SmartObjectName, systemName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    association.Metadata.DisplayName = newDisplayName;
                }
            }
        }

        internal SmartObjectDefinition CloneSmartObjectDefinition()
        {
            // Round-trips through XML so that ToPublishXml can reset Version on the result without
            // changing the definition being edited.
            return SmartObjectDefinition.Create(_smartObjectDef.ToXml());
        }

        internal string GetErrorReport()
        {
            // Returns string.Empty when every check passes, and the collection's GetErrorReport
            // then leaves the object out.
            if (IsSystemNameUnique && IsGuidUnique && IsDeploymentCategoryPresent && IsServiceInstancesPresent && IsServiceObjectsPresent && IsAssociationSmartObjectsPresent)
            {
                return string.Empty;
            }

            StringBuilder report = new StringBuilder();
            report.AppendLine("************************************************************************************************************");
            report.AppendLine(this.DisplayName);
            report.AppendLine("************************************************************************************************************");

            if (!IsSystemNameUnique)
            {
                report.AppendLine(string.Format("* Name Exists : \t\t[{0}]", Name));
            }
            if (!IsGuidUnique)
            {
                report.AppendLine(string.Format("* Guid Exists : \t\t[{0}]", Guid));
            }
            if (!IsDeploymentCategoryPresent)
            {
                report.AppendLine("* Missing Deployment Category");
            }
            if (!IsServiceInstancesPresent)
            {
                // Repeats are suppressed: instances by display name, and service objects and
                // associations by the full message text, since one instance can be collected
                // several times.
                List<string> temp = new List<string>();
                foreach (ServiceInstance serviceInstance in this.InconsistentServiceInstances)
                {
                    if (!temp.Contains(serviceInstance.DisplayName))
                    {
                        temp.Add(serviceInstance.DisplayName);
                        report.AppendLine(string.Format("* Missing ServiceInstance :\t[{0}]", serviceInstance.DisplayName));
                    }
                }
            }
            if (!IsServiceObjectsPresent)
            {
                List<string> temp = new List<string>();
                foreach (ServiceObject serviceObject in this.InconsistentServiceObjects)
                {
                    string message = string.Format("* Missing ServiceObject :\tServiceObject [{0}] : ServiceInstance [{1}]", serviceObject.DisplayName, serviceObject.ServiceInstance.Name);
                    if (!temp.Contains(message))
                    {
                        temp.Add(message);
                        report.AppendLine(message);
                    }
                }
            }
            if (!IsAssociationSmartObjectsPresent)
            {
                List<string> temp = new List<string>();
                foreach (AssociationDefinition association in this.InconsistentAssociations)
                {
                    string message = string.Format("* Missing Association :\tAssociation [{0}] : SmartObject [{1}]", association.AssociationDisplay.DisplayName, association.DisplayName);
                    if (!temp.Contains(message))
                    {
                        temp.Add(message);
                        report.AppendLine(message);
                    }
                }
            }
            return report.ToString();
        }

        #endregion

        #region Private Methods

        void GetAllServiceInstances()
        {
            // Duplicates are kept: one instance per execution block of every method, one for the
            // extending object, and one from the first extend object of each association extender.
            _allServiceInstances = new List<ServiceInstance>();
            foreach (SmartMethodDefinition methodDefinition in _smartObjectDef.Methods)
            {
                foreach (ExecutionBlock executionBlock in methodDefinition.ExecutionBlocks)
                {
                    this._allServiceInstances.Add(executionBlock.ServiceInstance);
                }
            }

            if (this._smartObjectDef.ExtendingObject != null)
            {
                this._allServiceInstances.Add(this._smartObjectDef.ExtendingObject.GetServiceInstance());
            }

            foreach (AssociationDefinition associationDefinition in _smartObjectDef.Associations)
            {
                if (associationDefinition.AssociationObjectExtender != null)
                {
                    if (associationDefinition.AssociationObjectExtender.ExtendObjects.Count > 0)
                    {
                        this._allServiceInstances.Add(associationDefinition.AssociationObjectExtender.ExtendObjects[0].GetServiceInstance());
                    }
                }
            }
        }

        void GetAllServiceObjects()
        {
            // Only the first service object of each instance is taken; instances without any are
            // skipped.
            _allServiceObjects = new List<ServiceObject>();
            foreach (ServiceInstance serviceInstance in _allServiceInstances)
            {
                if (serviceInstance.ServiceObjects.Count > 0)
                {
                    ServiceObject serviceObject = serviceInstance.ServiceObjects[0];
                    _allServiceObjects.Add(serviceObject);
                }
            }
        }

        #endregion
    }
}
