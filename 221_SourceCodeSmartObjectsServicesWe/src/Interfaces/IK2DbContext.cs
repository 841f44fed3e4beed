using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.WebApiSettings.Data.Models;
using SourceCode.SmartObjects.Services.WebApiSettings.Security;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    /// <summary>
    /// Database operations for every stored web API setting.
    /// </summary>
    public interface IK2DbContext
    {
        int AddCorsSetting(CorsSetting corsSetting);

        /// <summary>
        /// Returns the ids created, one for each setting added.
        /// </summary>
        IEnumerable<int> AddCorsSettings(IEnumerable<CorsSetting> corsSettings);

        void AddPublishedObject(PublishedObject publishedObject);

        void AddPublishedObjects(IEnumerable<PublishedObject> publishedObjects);

        void DeleteCorsSetting(int id);

        void DeleteCorsSettings(IEnumerable<int> ids);

        void DeletePublishedObject(Guid smartObjectGuid);

        void DeletePublishedObjects(IEnumerable<Guid> ids);
        
        void DeletePublishedObjectsLists(IEnumerable<Guid> smartObjectGuids);

        CorsSetting GetCorsSetting(int id);

        IList<CorsSetting> GetCorsSettings();

        PublishedObject GetPublishedObject(Guid smartObjectGuid);

        IList<PublishedObject> GetPublishedObjects();

        Setting GetSetting(string name);

        IList<Setting> GetSettings();

        IList<PublishedObject> GetSmartObjectsWithPublishedObjects();

        void UpdateCorsSetting(CorsSetting corsSetting);

        void UpsertPublishedObject(PublishedObject publishedObject);

        void UpdateSetting(Setting setting);

        /// <summary>
        /// The checksum goes in and comes back out so that callers can skip work when nothing
        /// changed since the last check.
        /// </summary>
        bool TryGetSmartObjectChanges(IList<Guid> smartObjectsKnown, ref int? checksum,
            out IDictionary<Guid, DateTime> changes);

        /// <summary>
        /// Add or update the given GUIDs into the INCLUDE/EXCLUDE Tables.<br/>
        /// Explicit nulls will be applied/ignored depending on the parameter states.
        /// </summary>
        /// <remarks>
        /// The table type that supports this function only checks for DISTINCT. Please make sure your GUIDs are unique.
        /// </remarks>
        /// <param name="smartObjectGuids">SmartObject GUIDs to include or exclude</param>
        /// <param name="isIncluded">Value to be applied to ODataIsIncluded and RESTIsIncluded fields</param>
        /// <param name="isExcluded">Value to be applied to ODataIsExcluded and RESTIsExcluded fields</param>
        void UpsertPublishedObjectsLists(IEnumerable<Guid> smartObjectGuids, bool? isIncluded, bool? isExcluded);

        /// <summary>
        /// Checks the user against every named action on one service object.
        /// </summary>
        bool ValidateServiceObjectPermissions(string userName,
            string serviceObjectName, ActionName[] actionNames);
    }
}
