/*
 * Holds the import candidates built from a publish package and decides which of them can be
 * imported, checking each against existing smartobjects, the instances known to the service
 * explorer and the other candidates. Refresh is the core: it marks every candidate importable,
 * then repeats a series of checks until a pass clears no further CanImport flag, because clearing
 * one candidate can break names, guids or extend service objects that others depend on. Candidate
 * setters call RefreshLocally, which re-runs Refresh only when a Refresh has run and
 * SuspendRefresh has not been called since. ToPublishXml refreshes, then writes out the candidates
 * that are both importable and selected.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace SourceCode.SmartObjects.Authoring
{
    public class ImportSmartObjectCollection : IEnumerable<ImportSmartObject>
    {
        List<ImportSmartObject> _importSmartObjecs = new List<ImportSmartObject>();
        CompareSmartObjectCollection _smartObjects;
        ServiceExplorer _serviceExplorer;
        List<ServiceObject> _extendServiceObjects;
        /// <summary>
        /// False until the first Refresh, and again after SuspendRefresh.
        /// </summary>
        bool _canRefresh;

        #region Constructors

        public ImportSmartObjectCollection(SmartObjectDefinitionsPublish smartObjectsPublish, CompareSmartObjectCollection smartObjectCollection, ServiceExplorer serviceExplorer)
        {
            _smartObjects = smartObjectCollection;
            _serviceExplorer = serviceExplorer;

            // Candidates are only constructed here; the single Refresh below fills their
            // inconsistency lists and CanImport flags.
            foreach (SmartObjectDefinition smartObjectDef in smartObjectsPublish.SmartObjects)
            {
                _importSmartObjecs.Add(new ImportSmartObject(smartObjectDef, this));
            }

            Refresh();
        }

        #endregion

        #region Properties

        IList<ImportSmartObject> ImportSmartObjectList
        {
            // Enumeration goes through this read-only wrapper rather than through the list itself.
            get
            {
                return _importSmartObjecs.AsReadOnly();
            }
        }
        #endregion

        #region Public Methods

        public void UpdateServiceExplorer(ServiceExplorer serviceExplorer)
        {
            _serviceExplorer = serviceExplorer;
            Refresh();
        }

        public void UpdateCompareSmartObjectCollection(CompareSmartObjectCollection smartObjects)
        {
            _smartObjects = smartObjects;
            Refresh();
        }

        public List<ServiceInstance> GetServiceInstances()
        {
            // Merges the candidates' name-deduplicated instances and drops repeats by guid,
            // returning new instances built from service explorer XML. Each candidate's list is
            // rebuilt first, because an earlier update may have renamed instances.
            List<ServiceInstance> serviceInstances = new List<ServiceInstance>();
            List<Guid> uniqueGuids = new List<Guid>();
            foreach (ImportSmartObject importSmartObject in this)
            {
                importSmartObject.GetUniqueServiceInstances();
                foreach (ServiceInstance serviceInstance in importSmartObject.UniqueServiceInstances)
                {
                    if (!uniqueGuids.Contains(serviceInstance.Guid))
                    {
                        serviceInstances.Add(ServiceInstance.Create(serviceInstance.ToServiceExplorerServiceInstanceXml()));
                        uniqueGuids.Add(serviceInstance.Guid);
                    }
                }
            }

            return serviceInstances;
        }

        public void UpdateServiceInstances(Dictionary<ServiceInstance, ServiceInstance> serviceInstances)
        {
            // Every mapping is applied to every candidate, which matches on the key's guid, and
            // then the checks are re-run.
            foreach (ImportSmartObject importSmartObject in this)
            {
                foreach (KeyValuePair<ServiceInstance, ServiceInstance> kVP in serviceInstances)
                {
                    importSmartObject.UpdateServiceInstance(kVP.Key, kVP.Value);
                }
            }
            Refresh();
        }

        public string ToPublishXml()
        {
            // Refresh runs first so that CanImport reflects the current state.
            Refresh();
            SmartObjectDefinitionsPublish publish = new SmartObjectDefinitionsPublish();
            // Iterating a ToArray snapshot lets the list be changed inside the loop. Each
            // non-extendible candidate is moved to the end, so extendible ones come first and each
            // group keeps its order: [A plain, B extendible, C plain] becomes [B, A, C]. The new
            // order also stays in place for later enumeration.
            foreach (ImportSmartObject importSmartObject in this._importSmartObjecs.ToArray())
            {
                if (!importSmartObject.IsExtendible)
                {
                    _importSmartObjecs.Remove(importSmartObject);
                    _importSmartObjecs.Add(importSmartObject);
                }
            }

            foreach (ImportSmartObject importSmartObject in this)
            {
                if (importSmartObject.CanImport)
                {
                    if (importSmartObject.Import)
                    {
                        SmartObjectDefinition def = importSmartObject.CloneSmartObjectDefinition();
                        // The clone's Version is set to 0, and the candidate's own definition
                        // keeps its value.
                        def.Version = 0;
                        publish.SmartObjects.Add(def);
                    }
                }
            }
            return publish.ToPublishXml();
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Called by candidate setters and RemoveAssociation; it does nothing while refresh is off.
        /// </summary>
        internal void RefreshLocally()
        {
            if (_canRefresh)
            {
                Refresh();
            }
        }

        public void Refresh()
        {
            // Turning refresh on here also re-enables RefreshLocally after SuspendRefresh.
            _canRefresh = true;
            bool elementsMissing;
            foreach (ImportSmartObject importSmartObject in this)
            {
                // Every flag is reset first, so a candidate cleared in an earlier Refresh gets
                // another chance after edits.
                importSmartObject.CanImport = true;
            }

            // Each pass rebuilds the extend service objects from candidates that are still
            // importable and selected, then runs the checks in a fixed order. Any flag cleared in
            // a pass means the next pass must check again, because the name, guid, association and
            // service-object checks see only importable candidates. Flags only go from true to
            // false inside the loop, so with n candidates the loop ends after at most n+1 passes.
            do
            {
                GetExtendServiceObjects();
                elementsMissing = false;

                foreach (ImportSmartObject importSmartObject in this)
                {
                    if (!importSmartObject.IsDeploymentCategoryPresent)
                    {
                        if (importSmartObject.CanImport)
                        {
                            importSmartObject.CanImport = false;
                            elementsMissing = true;
                        }
                    }
                }

                foreach (ImportSmartObject importSmartObject in this)
                {
                    importSmartObject.GetInconsistentServiceInstances();
                    if (!importSmartObject.IsServiceInstancesPresent)
                    {
                        if (importSmartObject.CanImport)
                        {
                            importSmartObject.CanImport = false;
                            elementsMissing = true;
                        }
                    }
                }

                foreach (ImportSmartObject importSmartObject in this)
                {
                    // With two candidates both named Orders, the one checked first sees the other
                    // still importable and loses its flag. The second then sees the first excluded
                    // and passes, so only one of a clashing pair stays importable.
                    if (!this.IsSmartObjectNameUnique(importSmartObject))
                    {
                        if (importSmartObject.CanImport)
                        {
                            importSmartObject.CanImport = false;
                            elementsMissing = true;
                        }
                    }
                }

                foreach (ImportSmartObject importSmartObject in this)
                {
                    if (!this.IsSmartObjectGuidUnique(importSmartObject))
                    {
                        if (importSmartObject.CanImport)
                        {
                            importSmartObject.CanImport = false;
                            elementsMissing = true;
                        }
                    }
                }

                foreach (ImportSmartObject importSmartObject in this)
                {
                    // The extend service objects used here were gathered at the start of the pass,
                    // so a candidate cleared earlier in this pass still counts until the next
                    // pass.
                    importSmartObject.GetInconsistentServiceObjects();
                    if (!importSmartObject.IsServiceObjectsPresent)
                    {
                        if (importSmartObject.CanImport)
                        {
                            importSmartObject.CanImport = false;
                            elementsMissing = true;
                        }
                    }
                }


                foreach (ImportSmartObject importSmartObject in this)
                {
                    importSmartObject.GetInconsistentAssociations();
                    if (!importSmartObject.IsAssociationSmartObjectsPresent)
                    {
                        if (importSmartObject.CanImport)
                        {
                            importSmartObject.CanImport = false;
                            elementsMissing = true;
                        }
                    }
                }
            }
            while (elementsMissing);
        }

        public void SuspendRefresh()
        {
            // Until Refresh is called again, candidate edits update their own values but leave
            // every CanImport flag as it was.
            _canRefresh = false;
        }

        public string GetErrorReport()
        {
            // Reports are built for every candidate, whether or not it is selected; candidates
            // with nothing to report are left out.
            StringBuilder report = new StringBuilder();

            foreach (ImportSmartObject importSmartObject in this)
            {
                string individualReport = importSmartObject.GetErrorReport();

                if (!string.IsNullOrEmpty(individualReport))
                {
                    report.AppendLine(individualReport);
                }
            }

            return report.ToString();
        }

        #endregion

        #region Helper Methods

        internal void UpdateAssociationSmartObjectGuids(Guid oldGuid, Guid newGuid)
        {
            // Fans out to each candidate's associations; this is used when a candidate's guid
            // changes.
            foreach (ImportSmartObject importSmartObject in this)
            {
                importSmartObject.UpdateAssociationSmartObjectGuids(oldGuid, newGuid);
            }
        }

        internal void UpdateAssociationSmartObjectNames(string oldName, string newName)
        {
            foreach (ImportSmartObject importSmartObject in this)
            {
                importSmartObject.UpdateAssociationSmartObjectNames(oldName, newName);
            }
        }

        internal void UpdateAssociationSmartObjectDisplayNames(string systemName, string newDisplayName)
        {
            foreach (ImportSmartObject importSmartObject in this)
            {
                importSmartObject.UpdateAssociationSmartObjectDisplayNames(systemName, newDisplayName);
            }
        }
        #endregion

        #region Helper Methods

        internal bool IsServiceObjectPresent(ServiceObject serviceObject)
        {
            // Finds the explorer instance with the same guid, where the last one wins if several
            // match, and looks in it for the service object by name, case-insensitively. Failing
            // that, an extend service object from an importable, selected, extendible candidate
            // with the same instance guid and name also counts, so one candidate can satisfy
            // another's dependency on a base object.
            ServiceInstance serviceInstance = null;
            foreach (ServiceInstance si in _serviceExplorer.ServiceInstances)
            {
                if (si.Guid == serviceObject.ServiceInstance.Guid)
                {
                    serviceInstance = si;
                }
            }
            if (serviceInstance != null)
            {
                foreach (ServiceObject so in serviceInstance.ServiceObjects)
                {
                    if (string.Compare(so.Name, serviceObject.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            foreach (ServiceObject so in this._extendServiceObjects)
            {
                if (so.ServiceInstance.Guid == serviceObject.ServiceInstance.Guid)
                {
                    if (string.Compare(so.Name, serviceObject.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal bool IsServiceInstancePresent(ServiceInstance serviceInstance)
        {
            // Matches on guid alone.
            foreach (ServiceInstance si in _serviceExplorer.ServiceInstances)
            {
                if (si.Guid == serviceInstance.Guid)
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsSmartObjectNameUnique(ImportSmartObject importSmartObject)
        {
            // A candidate with a null name always fails this check and so can never be imported.
            if (importSmartObject.Name == null) return false;

            foreach (CompareSmartObject smartObject in _smartObjects)
            {
                if (string.Compare(smartObject.Name, importSmartObject.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
            }

            // Other candidates block this one only while they are importable and selected; the
            // candidate itself is skipped by reference.
            foreach (ImportSmartObject smartObject in this)
            {
                if (smartObject != importSmartObject)
                {
                    if (string.Compare(smartObject.Name, importSmartObject.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (smartObject.CanImport)
                        {
                            if (smartObject.Import)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        internal bool IsSmartObjectNamePresent(string smartObjectName)
        {
            // Unlike the uniqueness check, no candidate is skipped here, so an importable,
            // selected candidate finds its own name.
            foreach (CompareSmartObject smartObject in _smartObjects)
            {
                if (string.Compare(smartObject.Name, smartObjectName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            foreach (ImportSmartObject smartObject in this)
            {
                if (string.Compare(smartObject.Name, smartObjectName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (smartObject.CanImport)
                    {
                        if (smartObject.Import)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal bool IsSmartObjectGuidPresent(Guid smartObjectGuid)
        {
            // Guids are compared exactly against existing smartobjects and against importable,
            // selected candidates.
            foreach (CompareSmartObject smartObject in _smartObjects)
            {
                if (smartObject.Guid == smartObjectGuid)
                {
                    return true;
                }
            }
            foreach (ImportSmartObject smartObject in this)
            {
                if (smartObject.Guid == smartObjectGuid)
                {
                    if (smartObject.CanImport)
                    {
                        if (smartObject.Import)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal bool IsSmartObjectGuidUnique(ImportSmartObject importSmartObject)
        {
            // Mirrors IsSmartObjectNameUnique but compares guids, and has no null case because
            // Guid is a value type.
            foreach (CompareSmartObject smartObject in _smartObjects)
            {
                if (smartObject.Guid == importSmartObject.Guid)
                {
                    return false;
                }
            }

            foreach (ImportSmartObject smartObject in this)
            {
                if (smartObject != importSmartObject)
                {
                    if (smartObject.Guid == importSmartObject.Guid)
                    {
                        if (smartObject.CanImport)
                        {
                            if (smartObject.Import)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        private void GetExtendServiceObjects()
        {
            // Rebuilt at the start of every Refresh pass from candidates that are importable,
            // selected and extendible and that have an extend service object.
            this._extendServiceObjects = new List<ServiceObject>();
            foreach (ImportSmartObject smartObject in this)
            {
                if (smartObject.CanImport && smartObject.Import)
                {
                    if (smartObject.IsExtendible)
                    {
                        if (smartObject.ExtendServiceObject != null)
                        {
                            this._extendServiceObjects.Add(smartObject.ExtendServiceObject);
                        }
                    }
                }
            }
        }

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<ImportSmartObject> GetEnumerator()
        {
            // Order follows the internal list, which ToPublishXml reorders.
            return this.ImportSmartObjectList.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.ImportSmartObjectList.GetEnumerator();
        }

        #endregion
    }
}
