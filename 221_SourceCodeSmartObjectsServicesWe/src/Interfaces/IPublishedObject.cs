/*
 * Contract for a published object that carries a service configuration, SmartObject details and
 * nullable OData and REST include or exclude flags. It offers single add, update, get and delete,
 * bulk add and delete from JSON text, list upserts and deletes, and listing operations.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface IPublishedObject : ISettingBase
    {
        ServiceConfiguration ServiceConfiguration { get; set; }

        // SmartObject Properties
        Guid? SmartObjectSourceGUID { get; set; }

        string SmartObjectSystemName { get; set; }

        string SmartObjectDisplayName { get; set; }

        string Category { get; set; }

        // PublishedObject Properties
        Guid? SmartObjectGUID { get; set; }

        /// <summary>
        /// Read-only flag, with no setter, unlike the SmartObjectMethod string beside it.
        /// </summary>
        bool SmartObjectDefaultMethod { get; }

        string SmartObjectMethod { get; set; }

        bool SmartObjectFirstFieldKey { get; }

        string SmartObjectPrimaryKey { get; set; }

        /// <summary>
        /// All four flags are nullable, so an unset flag is distinct from false.
        /// </summary>
        bool? ODataIsIncluded { get; set; }

        bool? ODataIsExcluded { get; set; }

        bool? RESTIsIncluded { get; set; }

        bool? RESTIsExcluded { get; set; }

        bool IsSuccessful { get; }

        void Add();

        IPublishedObject BulkAdd(string json);

        IPublishedObject BulkDelete(string json);

        void Delete();

        IPublishedObject DeleteLists(string json);

        IPublishedObject Get();

        IList<IPublishedObject> GetSmartObjectsWithPublishedObjects();

        IList<IPublishedObject> List();

        void Update();

        /// <summary>
        /// Each upsert takes JSON text together with the flag value to apply.
        /// </summary>
        IPublishedObject UpsertIncludeList(string json, bool isIncluded);

        IPublishedObject UpsertExcludeList(string json, bool isExcluded);
    }
}
