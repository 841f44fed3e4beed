/*
 * Exposes published-object settings as a service object: each instance carries one record's
 * properties, and its attributed methods read or write those records through an IK2DbContext. The
 * single-record methods (Create, Delete, Load, Save) require SmartObjectGUID and throw when it is
 * missing. The bulk and list methods take a JSON array, deserialize it, report the outcome in
 * IsSuccessful and return the same instance. Records move between layers through paired
 * MapToDataModel and MapToServiceObject helpers, which copy the same property set in each
 * direction. On the way to the data model they stamp LastModified with the current UTC time, and
 * on the way back they build a fresh PublishedObject per record.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.WebApiSettings.Contexts;
using SourceCode.SmartObjects.Services.WebApiSettings.Extensions;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;
using SourceCode.SmartObjects.Services.WebApiSettings.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects
{
    /// <summary>
    /// The ServiceObject attribute registers the class under ServiceObjectName and
    /// ServiceObjectDisplayName, and the property and method attributes below reuse the same
    /// constant strings, so renaming a constant changes the name callers see.
    /// </summary>
    [ServiceObject(ServiceObjectName,
                 ServiceObjectDisplayName,
                 null)]
    public class PublishedObject : IPublishedObject
    {
        /// <summary>
        /// Data access for every method; assigned once in the constructor and shared by all calls
        /// made on this instance.
        /// </summary>
        private readonly IK2DbContext _k2DbContext;
        private const string GetSmartObjectsWithPublishedObjectsMethodDisplayName = "Get SmartObjects with Published Objects";
        /// <summary>
        /// Property-name constants, each used as both system and display name in its Property
        /// attribute and again in the Method attribute lists, so each must keep matching the
        /// property it names.
        /// </summary>
        private const string SmartObjectSourceGUIDProperty = "SmartObjectSourceGUID";
        private const string SmartObjectSystemNameProperty = "SmartObjectSystemName";
        private const string SmartObjectDisplayNameProperty = "SmartObjectDisplayName";
        private const string CategoryProperty = "Category";
        private const string SmartObjectGUIDProperty = "SmartObjectGUID";
        private const string SmartObjectDefaultMethodProperty = "SmartObjectDefaultMethod";
        private const string SmartObjectMethodProperty = "SmartObjectMethod";
        private const string SmartObjectFirstFieldKeyProperty = "SmartObjectFirstFieldKey";
        private const string SmartObjectPrimaryKeyProperty = "SmartObjectPrimaryKey";
        private const string ODataIsIncludedProperty = "ODataIsIncluded";
        private const string ODataIsExcludedProperty = "ODataIsExcluded";
        private const string RESTIsIncludedProperty = "RESTIsIncluded";
        private const string RESTIsExcludedProperty = "RESTIsExcluded";
        /// <summary>
        /// Backing field for LastModified, kept so the setter can pass the value through EnsureUtc
        /// before storing it.
        /// </summary>
        private DateTime _lastModified;

        internal const string ServiceObjectName = "com_K2_System_WebAPI_ServiceObject_PublishedObject";
        internal const string ServiceObjectDisplayName = "Published Object";

        /// <summary>
        /// Delegates with null, which the other constructor replaces with a new K2DbContext;
        /// MapToServiceObject builds results through this path, so every mapped result owns its own
        /// context.
        /// </summary>
        public PublishedObject()
            : this(null)
        {
        }

        /// <summary>
        /// Accepts an injected context; passing null falls back to a default K2DbContext, so
        /// _k2DbContext is never null after construction.
        /// </summary>
        public PublishedObject(IK2DbContext k2DbContext)
        {
            _k2DbContext = k2DbContext ?? new K2DbContext();
        }

        /// <summary>
        /// Read by MapToDataModel to supply ClearProperties; when it is null the data model
        /// receives null ClearProperties.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }


        #region Service Object Properties

        [Property(SmartObjectSourceGUIDProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Guid,
                    SmartObjectSourceGUIDProperty,
                    null)]
        public Guid? SmartObjectSourceGUID { get; set; }

        [Property(SmartObjectSystemNameProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Text,
                    SmartObjectSystemNameProperty,
                    null)]
        public string SmartObjectSystemName { get; set; }

        [Property(SmartObjectDisplayNameProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Text,
                    SmartObjectDisplayNameProperty,
                    null)]
        public string SmartObjectDisplayName { get; set; }

        [Property(CategoryProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Text,
                    CategoryProperty,
                    null)]
        public string Category { get; set; }

        [Property(SmartObjectGUIDProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Guid,
                    SmartObjectGUIDProperty,
                    null)]
        public Guid? SmartObjectGUID { get; set; }

        /// <summary>
        /// Derived, not stored: true when SmartObjectMethod is null, empty or whitespace, so "  "
        /// gives true and "List" gives false. It has no setter, so it can only change through
        /// SmartObjectMethod.
        /// </summary>
        [Property(SmartObjectDefaultMethodProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                    SmartObjectDefaultMethodProperty,
                    null)]
        public bool SmartObjectDefaultMethod => string.IsNullOrWhiteSpace(SmartObjectMethod);

        [Property(SmartObjectMethodProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Text,
                    SmartObjectMethodProperty,
                    null)]
        public string SmartObjectMethod { get; set; }

        /// <summary>
        /// Derived from SmartObjectPrimaryKey the same way: a blank key yields true, any non-blank
        /// key yields false.
        /// </summary>
        [Property(SmartObjectFirstFieldKeyProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                    SmartObjectFirstFieldKeyProperty,
                    null)]
        public bool SmartObjectFirstFieldKey => string.IsNullOrWhiteSpace(SmartObjectPrimaryKey);

        [Property(SmartObjectPrimaryKeyProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Text,
                    SmartObjectPrimaryKeyProperty,
                    null)]
        public string SmartObjectPrimaryKey { get; set; }

        /// <summary>
        /// Nullable so that "not set" stays distinct from false; these four flags are copied
        /// unchanged in both mapping directions.
        /// </summary>
        [Property(ODataIsIncludedProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                    ODataIsIncludedProperty,
                    null)]
        public bool? ODataIsIncluded { get; set; }

        [Property(ODataIsExcludedProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                    ODataIsExcludedProperty,
                    null)]
        public bool? ODataIsExcluded { get; set; }

        [Property(RESTIsIncludedProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                    RESTIsIncludedProperty,
                    null)]
        public bool? RESTIsIncluded { get; set; }

        [Property(RESTIsExcludedProperty,
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                    RESTIsExcludedProperty,
                    null)]
        public bool? RESTIsExcluded { get; set; }

        [Property("LastModified",
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.DateTime,
                    "LastModified",
                    null)]
        public DateTime LastModified
        {
            get
            {
                return _lastModified;
            }
            set
            {
                // Every assignment, including the one in MapToServiceObject, goes through
                // EnsureUtc, so reads return that extension's result rather than the raw input.
                _lastModified = value.EnsureUtc();
            }
        }

        /// <summary>
        /// Set only by BulkAdd, BulkDelete, DeleteLists and UpsertLists: true after a blank JSON
        /// input or a completed write, false when deserialization yields null.
        /// </summary>
        [Property("IsSuccessful",
                    SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                    "IsSuccessful",
                    null)]
        public bool IsSuccessful { get; private set; }

        #endregion

        #region Service Object Methods

        /// <summary>
        /// Create requires SmartObjectGUID and writes the current instance through
        /// AddPublishedObject.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("Create",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Create,
                "Create",
                null,
                new string[] { SmartObjectGUIDProperty },
                new string[] { SmartObjectGUIDProperty, SmartObjectMethodProperty, SmartObjectPrimaryKeyProperty, ODataIsIncludedProperty, ODataIsExcludedProperty, RESTIsIncludedProperty, RESTIsExcludedProperty },
                new string[] { })]
        public void Add()
        {
            // Guard shared by Add, Delete, Get and Update: the record key must be present before
            // any database call; the message is formatted from a resource with the property name
            // filled in.
            if (!SmartObjectGUID.HasValue)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorPropertyMustBeSetBeforeOperation, SmartObjectGUIDProperty));
            }

            // MapToDataModel() maps this instance, taking ClearProperties from
            // ServiceConfiguration and a fresh UTC LastModified.
            _k2DbContext.AddPublishedObject(MapToDataModel());
        }

        /// <summary>
        /// BulkCreate takes a JSON array of published objects and reports the outcome through
        /// IsSuccessful on the returned instance.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("BulkCreate",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Create,
                "BulkCreate",
                null,
                new string[] { },
                new string[] { },
                new string[] { "IsSuccessful" })]
        public IPublishedObject BulkAdd([Parameter("Json",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Memo,
                "Json",
                null,
                true)]
            string json)
        {
            // A null, empty or whitespace payload skips the database entirely and still counts as
            // success.
            if (!string.IsNullOrWhiteSpace(json))
            {
                // The null-conditional on Instance means a missing formatter yields null, handled
                // the same as a payload that deserializes to null, such as the JSON literal null.
                var publishedObjects = WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Deserialize<PublishedObject[]>(json);
                if (publishedObjects == null)
                {
                    // Returns this so the caller reads IsSuccessful from the same instance it
                    // called.
                    IsSuccessful = false;
                    return this;
                }

                // The array overload of MapToDataModel is a lazy Select, so each element is mapped
                // only when AddPublishedObjects enumerates it; each element takes ClearProperties
                // from its own ServiceConfiguration, not from this instance's.
                _k2DbContext.AddPublishedObjects(MapToDataModel(publishedObjects));
            }

            IsSuccessful = true;
            return this;
        }

        /// <summary>
        /// BulkDelete follows BulkAdd's JSON handling, but the payload is an array of SmartObject
        /// GUIDs passed to DeletePublishedObjects.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("BulkDelete",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Delete,
                "BulkDelete",
                null,
                new string[] { },
                new string[] { },
                new string[] { "IsSuccessful" })]
        public IPublishedObject BulkDelete([Parameter("Json",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Memo,
                "Json",
                null,
                true)]
            string json)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                var smartObjectsGuids = WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Deserialize<Guid[]>(json);
                if (smartObjectsGuids == null)
                {
                    IsSuccessful = false;
                    return this;
                }

                _k2DbContext.DeletePublishedObjects(smartObjectsGuids);
            }

            IsSuccessful = true;
            return this;
        }

        /// <summary>
        /// Delete removes one record by SmartObjectGUID; no other property is read.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("Delete",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Delete,
                "Delete",
                null,
                new string[] { SmartObjectGUIDProperty },
                new string[] { SmartObjectGUIDProperty },
                new string[] { })]
        public void Delete()
        {
            if (!SmartObjectGUID.HasValue)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorPropertyMustBeSetBeforeOperation, SmartObjectGUIDProperty));
            }

            _k2DbContext.DeletePublishedObject(SmartObjectGUID.Value);
        }

        /// <summary>
        /// DeleteLists follows the same JSON-of-GUIDs flow as BulkDelete but calls
        /// DeletePublishedObjectsLists instead of DeletePublishedObjects.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("DeleteLists",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Execute,
                "DeleteLists",
                null,
                new string[] { },
                new string[] { },
                new string[] { "IsSuccessful" })]
        public IPublishedObject DeleteLists([Parameter("Json",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Memo,
                "Json",
                null,
                true)]
            string json)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                var smartObjectsGuids = WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Deserialize<Guid[]>(json);
                if (smartObjectsGuids == null)
                {
                    IsSuccessful = false;
                    return this;
                }

                _k2DbContext.DeletePublishedObjectsLists(smartObjectsGuids);
            }

            IsSuccessful = true;
            return this;
        }

        /// <summary>
        /// Load returns a new PublishedObject built from the stored record rather than filling in
        /// this instance.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Read }, CheckServerAdmin = true)]
        [Method("Load",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read,
                "Load",
                null,
                new string[] { SmartObjectGUIDProperty },
                new string[] { SmartObjectGUIDProperty },
                new string[] { SmartObjectGUIDProperty, SmartObjectDefaultMethodProperty, SmartObjectMethodProperty, SmartObjectFirstFieldKeyProperty, SmartObjectPrimaryKeyProperty, ODataIsIncludedProperty, ODataIsExcludedProperty, RESTIsIncludedProperty, RESTIsExcludedProperty })]
        public IPublishedObject Get()
        {
            if (!SmartObjectGUID.HasValue)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorPropertyMustBeSetBeforeOperation, SmartObjectGUIDProperty));
            }

            // If GetPublishedObject returns null, MapToServiceObject returns null as well, so the
            // caller receives null rather than an exception.
            return MapToServiceObject(_k2DbContext.GetPublishedObject(SmartObjectGUID.Value));
        }

        /// <summary>
        /// Lists records from GetSmartObjectsWithPublishedObjects; unlike GetList, its returned
        /// properties also include the source GUID, system name, display name and category.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Read }, CheckServerAdmin = true)]
        [Method("GetSmartObjectsWithPublishedObjects",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List,
                "Get SmartObjects with Published Objects",
                null,
                new string[] { },
                new string[] { },
                new string[] { SmartObjectSourceGUIDProperty, SmartObjectSystemNameProperty, SmartObjectDisplayNameProperty, CategoryProperty, SmartObjectGUIDProperty, SmartObjectDefaultMethodProperty, SmartObjectMethodProperty, SmartObjectFirstFieldKeyProperty, SmartObjectPrimaryKeyProperty, ODataIsIncludedProperty, ODataIsExcludedProperty, RESTIsIncludedProperty, RESTIsExcludedProperty })]
        public IList<IPublishedObject> GetSmartObjectsWithPublishedObjects()
        {
            return MapToServiceObject(_k2DbContext.GetSmartObjectsWithPublishedObjects());
        }

        /// <summary>
        /// GetList returns every record from GetPublishedObjects, each mapped to a new
        /// PublishedObject.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Read }, CheckServerAdmin = true)]
        [Method("GetList",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List,
                "GetList",
                null,
                new string[] { },
                new string[] { },
                new string[] { SmartObjectGUIDProperty, SmartObjectDefaultMethodProperty, SmartObjectMethodProperty, SmartObjectFirstFieldKeyProperty, SmartObjectPrimaryKeyProperty, ODataIsIncludedProperty, ODataIsExcludedProperty, RESTIsIncludedProperty, RESTIsExcludedProperty })]
        public IList<IPublishedObject> List()
        {
            return MapToServiceObject(_k2DbContext.GetPublishedObjects());
        }

        /// <summary>
        /// Save differs from Create only in calling UpsertPublishedObject instead of
        /// AddPublishedObject.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("Save",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Update,
                "Save",
                null,
                new string[] { SmartObjectGUIDProperty },
                new string[] { SmartObjectGUIDProperty, SmartObjectMethodProperty, SmartObjectPrimaryKeyProperty, ODataIsIncludedProperty, ODataIsExcludedProperty, RESTIsIncludedProperty, RESTIsExcludedProperty },
                new string[] { })]
        public void Update()
        {
            if (!SmartObjectGUID.HasValue)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorPropertyMustBeSetBeforeOperation, SmartObjectGUIDProperty));
            }

            _k2DbContext.UpsertPublishedObject(MapToDataModel());
        }

        /// <summary>
        /// UpsertExcludeList sets only the exclude flag: UpsertLists receives null for isIncluded
        /// and the caller's value for isExcluded.
        /// </summary>
        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("UpsertExcludeList",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Execute,
                "UpsertExcludeList",
                null,
                new string[] { },
                new string[] { },
                new string[] { "IsSuccessful" })]
        public IPublishedObject UpsertExcludeList([Parameter("Json",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Memo,
                "Json",
                null,
                true)]
            string json, [Parameter(ODataIsExcludedProperty,
                SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                ODataIsExcludedProperty,
                null,
                true)]
            bool isExcluded)
        {
            // Passing null explicitly for isIncluded puts isExcluded in the third position; for
            // example, isExcluded true becomes UpsertPublishedObjectsLists(guids, null, true).
            return UpsertLists(json, null, isExcluded);
        }

        [AccessMethod(RequiredPermissions = new ActionName[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("UpsertIncludeList",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Execute,
                "UpsertIncludeList",
                null,
                new string[] { },
                new string[] { },
                new string[] { "IsSuccessful" })]
        public IPublishedObject UpsertIncludeList([Parameter("Json",
                SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Memo,
                "Json",
                null,
                true)]
            string json, [Parameter(ODataIsIncludedProperty,
                SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo,
                ODataIsIncludedProperty,
                null,
                true)]
            bool isIncluded)
        {
            // isExcluded keeps its default of null, so isIncluded false becomes
            // UpsertPublishedObjectsLists(guids, false, null).
            return UpsertLists(json, isIncluded);
        }
        #endregion

        /// <summary>
        /// Value equality over the stored and derived properties. LastModified, IsSuccessful and
        /// ServiceConfiguration are not compared, so two objects that differ only in timestamp are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Any object that is not a PublishedObject, including null, compares unequal.
            if (!(obj is PublishedObject item))
            {
                return false;
            }

            return item.Category == Category
                && item.ODataIsExcluded == ODataIsExcluded
                && item.ODataIsIncluded == ODataIsIncluded
                && item.RESTIsExcluded == RESTIsExcluded
                && item.RESTIsIncluded == RESTIsIncluded
                && item.SmartObjectDefaultMethod == SmartObjectDefaultMethod
                && item.SmartObjectDisplayName == SmartObjectDisplayName
                && item.SmartObjectFirstFieldKey == SmartObjectFirstFieldKey
                && item.SmartObjectGUID == SmartObjectGUID
                && item.SmartObjectMethod == SmartObjectMethod
                && item.SmartObjectPrimaryKey == SmartObjectPrimaryKey
                && item.SmartObjectSourceGUID == SmartObjectSourceGUID
                && item.SmartObjectSystemName == SmartObjectSystemName;
        }

        public override int GetHashCode()
        {
            // A constant hash keeps GetHashCode consistent with Equals for any pair of equal
            // instances, whatever property values they hold.
            return 0;
        }

        /// <summary>
        /// Shared body of UpsertExcludeList and UpsertIncludeList; both nullable flags pass
        /// unchanged to UpsertPublishedObjectsLists.
        /// </summary>
        private IPublishedObject UpsertLists(string json, bool? isIncluded = null, bool? isExcluded = null)
        {
            // As in BulkAdd, a blank payload skips the database and reports success.
            if (!string.IsNullOrWhiteSpace(json))
            {
                // A payload that deserializes to null sets IsSuccessful false and returns before
                // any write.
                var smartObjectsGuids = WebApiSettingsJsonSerializerEndpointFormatter.Instance.Deserialize<Guid[]>(json);
                if (smartObjectsGuids == null)
                {
                    IsSuccessful = false;
                    return this;
                }

                _k2DbContext.UpsertPublishedObjectsLists(smartObjectsGuids, isIncluded, isExcluded);
            }

            IsSuccessful = true;
            return this;
        }

        /// <summary>
        /// Maps a list of data records. A null list returns null, and null entries become null
        /// entries through the single-record overload. ToList makes the mapping eager, unlike the
        /// MapToDataModel sequence overload.
        /// </summary>
        private IList<IPublishedObject> MapToServiceObject(IList<Data.Models.PublishedObject> publishedObjects)
        {
            return publishedObjects?.Select(a => MapToServiceObject(a))?.ToList();
        }

        /// <summary>
        /// Copies each stored property into a new PublishedObject; the two derived flags need no
        /// copying because they follow from SmartObjectMethod and SmartObjectPrimaryKey.
        /// </summary>
        private IPublishedObject MapToServiceObject(Data.Models.PublishedObject publishedObject)
        {
            if (publishedObject == null)
            {
                return null;
            }

            // The parameterless constructor gives each result its own new K2DbContext, and the
            // LastModified assignment runs through the EnsureUtc setter.
            return new PublishedObject()
            {
                SmartObjectSourceGUID = publishedObject.SmartObjectSourceGUID,
                SmartObjectSystemName = publishedObject.SmartObjectSystemName,
                SmartObjectDisplayName = publishedObject.SmartObjectDisplayName,
                Category = publishedObject.Category,
                SmartObjectGUID = publishedObject.SmartObjectGUID,
                SmartObjectMethod = publishedObject.SmartObjectMethod,
                SmartObjectPrimaryKey = publishedObject.SmartObjectPrimaryKey,
                ODataIsIncluded = publishedObject.ODataIsIncluded,
                ODataIsExcluded = publishedObject.ODataIsExcluded,
                RESTIsIncluded = publishedObject.RESTIsIncluded,
                RESTIsExcluded = publishedObject.RESTIsExcluded,
                LastModified = publishedObject.LastModified
            };
        }

        /// <summary>
        /// Returns a deferred sequence. A null input gives null, which is handed as is to
        /// AddPublishedObjects.
        /// </summary>
        private IEnumerable<Data.Models.PublishedObject> MapToDataModel(IEnumerable<PublishedObject> publishedObjects)
        {
            return publishedObjects?.Select(a => MapToDataModel(a));
        }

        /// <summary>
        /// Maps this instance for Add and Update.
        /// </summary>
        private Data.Models.PublishedObject MapToDataModel()
        {
            return MapToDataModel(this);
        }

        /// <summary>
        /// A null input maps to null.
        /// </summary>
        private Data.Models.PublishedObject MapToDataModel(PublishedObject publishedObject)
        {
            if (publishedObject == null)
            {
                return null;
            }

            // LastModified is set to the current UTC time here, ignoring the object's own
            // LastModified, so each write stamps the record with the time of the call.
            // ClearProperties comes from the object's ServiceConfiguration and is null when that
            // is unset.
            return new Data.Models.PublishedObject()
            {
                ClearProperties = publishedObject.ServiceConfiguration?.GetClearProperties(),
                SmartObjectSourceGUID = publishedObject.SmartObjectSourceGUID,
                SmartObjectSystemName = publishedObject.SmartObjectSystemName,
                SmartObjectDisplayName = publishedObject.SmartObjectDisplayName,
                Category = publishedObject.Category,
                SmartObjectGUID = publishedObject.SmartObjectGUID,
                SmartObjectMethod = publishedObject.SmartObjectMethod,
                SmartObjectPrimaryKey = publishedObject.SmartObjectPrimaryKey,
                ODataIsIncluded = publishedObject.ODataIsIncluded,
                ODataIsExcluded = publishedObject.ODataIsExcluded,
                RESTIsIncluded = publishedObject.RESTIsIncluded,
                RESTIsExcluded = publishedObject.RESTIsExcluded,
                LastModified = DateTime.UtcNow,
            };
        }
    }
}
