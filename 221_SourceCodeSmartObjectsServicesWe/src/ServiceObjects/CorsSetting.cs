using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.WebApiSettings.Data.Models;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;
using SourceCode.SmartObjects.Services.WebApiSettings.Contexts;
using SourceCode.SmartObjects.Services.WebApiSettings.Extensions;
using SourceCode.SmartObjects.Services.WebApiSettings.Security;

namespace SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects
{
    /// <summary>
    /// Contains the CORS setting service object.
    /// </summary>
    [ServiceObject(ServiceObjectName, ServiceObjectDisplayName, null)]
    public class CorsSetting : ICorsSetting, ISettingBase
    {
        #region Constants

        private const string IdProperty = "Id";
        private const string OriginProperty = "Origin";

        #endregion

        private readonly IK2DbContext _k2DbContext;

        internal const String ServiceObjectName = "com_K2_System_WebAPI_ServiceObject_CORSSetting";

        internal const String ServiceObjectDisplayName = "CORS Setting";

        private DateTime _lastModified;

        #region  Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CorsSetting"/> class.
        /// </summary>
        public CorsSetting() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CorsSetting"/> class.
        /// </summary>
        /// <param name="k2DbContext"></param>
        public CorsSetting(IK2DbContext k2DbContext)
        {
            // The parameterless constructor, which the host uses, passes null here, so a new
            // K2DbContext is created; tests can inject another IK2DbContext.
            _k2DbContext = k2DbContext ?? new K2DbContext();
        }
        #endregion

        #region  Public Methods

        /// <summary>
        /// Gets or sets the service configuration.
        /// </summary>
        /// <value>
        /// The service configuration.
        /// </value>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        /// <summary>
        /// The Id of the CORS Setting.
        /// </summary>
        [Property(IdProperty, SoType.Number, IdProperty, null)]
        public int Id { get; set; }

        /// <summary>
        /// The Origin of the CORS Setting.
        /// </summary>
        [Property(OriginProperty, SoType.Text, OriginProperty, null)]
        public string Origin { get; set; }

        /// <summary>
        /// Determines whether the operation was successful.
        /// </summary>
        [Property("IsSuccessful", SoType.YesNo, "IsSuccessful", null)]
        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// The last modified DateTime of the CORS Setting.
        /// </summary>
        [Property("LastModified", SoType.DateTime, "LastModified", null)]
        public DateTime LastModified
        {
            get => _lastModified;
            // Stored values are normalised to UTC, so a local time given by a caller is converted,
            // not kept with its local offset.
            set => _lastModified = value.EnsureUtc();
        }

        /// <summary>
        /// Adds the CORS Setting to DB Server.
        /// </summary>
        /// <returns>
        /// Returns the CORS Setting object.
        /// </returns>
        [AccessMethod(RequiredPermissions = new[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("Create", MethodType.Create, "Create", null, new[] { OriginProperty }, new[] { OriginProperty }, new[] { IdProperty })]
        public ICorsSetting Add()
        {
            // The new row's Id comes back from the database and is copied onto this object, which
            // is why Id is the return property of Create.
            var orgain = _k2DbContext.AddCorsSetting(MapToDataModel());
            Id = orgain;
            return this;
        }

        /// <summary>
        /// Adds the CORS Settings in JSON format to DB Server.
        /// </summary>
        /// <returns>
        /// Returns the CORS Setting object.
        /// </returns>
        [AccessMethod(RequiredPermissions = new[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("BulkCreate", MethodType.Create, "BulkCreate", null, new string[] { }, new string[] { }, new[] { "IsSuccessful" })]
        public ICorsSetting BulkAdd([Parameter("Json", SoType.Memo, "Json", null, true)]string json)
        {
            // Empty or whitespace JSON writes nothing yet still reports success.
            if (!String.IsNullOrWhiteSpace(json))
            {
                // Each array element becomes a new CorsSetting through the parameterless
                // constructor, so each gets its own K2DbContext; only its Origin and Id are used
                // when mapping.
                var api = WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Deserialize<CorsSetting[]>(json);
                // Check to see if we failed to parse the JSON
                if (api == null)
                {
                    // Only a null result is treated as a parse failure; an empty array "[]" passes
                    // and adds nothing.
                    IsSuccessful = false;
                    return this;
                }

                _k2DbContext.AddCorsSettings(MapToDataModel(api));
            }
            IsSuccessful = true;
            return this;
        }

        /// <summary>
        /// Deletes the CORS Settings using a JSON array for DB Server.
        /// </summary>
        /// <returns>
        /// Returns the CORS Setting object.
        /// </returns>
        [AccessMethod(RequiredPermissions = new[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("BulkDelete", MethodType.Delete, "BulkDelete", null, new string[] { }, new string[] { }, new[] { "IsSuccessful" })]
        public ICorsSetting BulkDelete([Parameter("Json", SoType.Memo, "Json", null, true)]string json)
        {
            if (!String.IsNullOrWhiteSpace(json))
            {
                // The JSON must be a plain array of ids, for example "[3, 7]"; objects with an Id
                // field do not match int[].
                var ids = WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Deserialize<int[]>(json);
                // Check to see if we failed to parse the JSON
                if (ids == null)
                {
                    IsSuccessful = false;
                    return this;
                }

                _k2DbContext.DeleteCorsSettings(ids);
            }

            IsSuccessful = true;
            return this;
        }

        /// <summary>
        /// Deletes the CORS Setting from DB Server.
        /// </summary>
        [AccessMethod(RequiredPermissions = new[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("Delete", MethodType.Delete, "Delete", null, new[] { IdProperty }, new[] { IdProperty }, new string[] { })]
        public void Delete()
        {
            // Deletes by Id alone; Origin is not an input of this method.
            _k2DbContext.DeleteCorsSetting(Id);
        }

        /// <summary>
        /// Gets the CORS Settings on DB Server.
        /// </summary>
        /// <returns>
        /// Returns the CORS Setting object.
        /// </returns>
        [AccessMethod(RequiredPermissions = new[] { ActionName.Read }, CheckServerAdmin = true)]
        [Method("Load", MethodType.Read, "Load", null, new[] { IdProperty }, new[] { IdProperty }, new[] { IdProperty, OriginProperty })]
        public ICorsSetting Get()
        {
            var corsSetting = _k2DbContext.GetCorsSetting(Id);

            // An unknown Id gives null from the mapper rather than an exception.
            return MapToServiceObject(corsSetting);
        }

        /// <summary>
        /// Gets the CORS Settings on DB Server.
        /// </summary>
        /// <returns>
        /// Returns the CORS Setting object.
        /// </returns>
        [AccessMethod(RequiredPermissions = new[] { ActionName.Read }, CheckServerAdmin = true)]
        [Method("GetList", MethodType.List, "GetList", null, new string[] { }, new string[] { }, new[] { IdProperty, OriginProperty })]
        public IList<ICorsSetting> List()
        {
            var corsSettings = _k2DbContext.GetCorsSettings();
            return MapToServiceObject(corsSettings);
        }

        /// <summary>
        /// Updates the CORS Setting on DB Server.
        /// </summary>
        [AccessMethod(RequiredPermissions = new[] { ActionName.Write }, CheckServerAdmin = true)]
        [Method("Save", MethodType.Update, "Save", null, new[] { IdProperty }, new[] { IdProperty, OriginProperty }, new string[] { })]
        public void Update()
        {
            _k2DbContext.UpdateCorsSetting(MapToDataModel());
        }
        #endregion

        #region Object Method Overrides

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality uses Id and Origin only; LastModified and IsSuccessful are ignored.
            if (!(obj is CorsSetting cors))
                return false;

            return cors.Id == Id && cors.Origin == Origin;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // A constant hash keeps equal objects on equal hashes whatever their fields, at the
            // cost of every instance sharing one bucket in hash sets and dictionaries.
            return 0;
        }

        #endregion

        #region Private Methods

        private IList<ICorsSetting> MapToServiceObject(IList<Data.Models.CorsSetting> corsSetting)
        {
            // Null from the database passes through as null, not as an empty list.
            if (corsSetting == null) return null;
            var list = corsSetting
                .Select(a => MapToServiceObject(a))
                .ToList();
            return list;
        }

        private ICorsSetting MapToServiceObject(Data.Models.CorsSetting corsSetting)
        {
            if (corsSetting == null) return null;
            // The new object does not receive ServiceConfiguration, so results carry no
            // clear-properties state.
            var paramInDeleteList = new CorsSetting()
            {
                Id = corsSetting.Id,
                Origin = corsSetting.Value,
                LastModified = corsSetting.LastModified
            };

            return paramInDeleteList;
        }

        private IEnumerable<Data.Models.CorsSetting> MapToDataModel(IEnumerable<CorsSetting> corsSettings)
        {
            if (corsSettings == null) return null;
            // The sequence is lazy; the mapping runs only when the data context enumerates it.
            return corsSettings
                .Select(a => MapToDataModel(a));
        }

        private Data.Models.CorsSetting MapToDataModel()
        {
            return MapToDataModel(this);
        }

        private Data.Models.CorsSetting MapToDataModel(CorsSetting corsSetting)
        {
            if (corsSetting == null) return null;
            // ClearProperties lists the properties the caller cleared, so the data layer can tell
            // a cleared value from one that was not sent.
            return new Data.Models.CorsSetting()
            {
                ClearProperties = corsSetting.ServiceConfiguration?.GetClearProperties(),
                Id = corsSetting.Id,
                Value = corsSetting.Origin,
                LastModified = DateTime.UtcNow
            };
        }
        #endregion
    }
}
