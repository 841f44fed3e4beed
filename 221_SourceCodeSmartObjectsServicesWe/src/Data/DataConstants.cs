/*
 * Holds the SQL Server object names the data layer uses, as string constants grouped by kind:
 * stored procedures and their parameter names under Programmabilitiy, table columns under Tables,
 * and user-defined table types under Types. Procedure and type names are schema-qualified and
 * bracketed, as [WebAPI].[Name]. Parameter and column names are bare, with no @ prefix. Each
 * nested class gathers the names for one procedure, table or type, so a caller reaches a value by
 * path, such as Programmabilitiy.WebApiGetSetting.NameInput. HostServerDb is the value DacFactory
 * hands to DacSettings when it is given no settings.
 */
using System;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data
{
    internal static class DataConstants
    {
        /// <summary>
        /// Earliest value of SQL Server's datetime type, midnight on 1 January 1753. SpecifyKind
        /// labels the parsed value as UTC without shifting its clock time, so ToUniversalTime
        /// treats it as already UTC and leaves it unchanged.
        /// </summary>
        internal static readonly DateTime SqlMinDateTime = DateTime.SpecifyKind(DateTime.Parse("1/1/1753 12:00:00 AM"), DateTimeKind.Utc);
        /// <summary>
        /// nameof yields the literal "ReturnValue", so the constant equals its own member name.
        /// </summary>
        internal const string ReturnValue = nameof(ReturnValue);
        /// <summary>
        /// DacFactory.CreateDacSettings passes this to the DacSettings constructor when no settings
        /// were supplied.
        /// </summary>
        internal const string HostServerDb = "HostServerDB";
        /// <summary>
        /// In each group, Name is the bracketed procedure name to execute, and the other constants
        /// are plain names without the @ prefix.
        /// </summary>
        internal static class Programmabilitiy
        {
            internal static class WebApiAddCorsSetting
            {
                public const string Name = "[WebAPI].[AddCORSSetting]";
                public const string ValueInput = "Value";
            }
            internal static class WebApiAddCorsSettings
            {
                public const string Name = "[WebAPI].[AddCORSSettings]";
                /// <summary>
                /// Several procedures share the parameter name TableType, so the string alone does
                /// not say which table type a call carries.
                /// </summary>
                public const string TableTypeInput = "TableType";
                public const string IdReturn = "ID";
            }
            internal static class WebApiAddPublishedObject
            {
                public const string Name = "[WebAPI].[AddPublishedObject]";
            }
            internal static class WebApiAddPublishedObjects
            {
                public const string Name = "[WebAPI].[AddPublishedObjects]";
                public const string TableTypeInput = "TableType";
            }
            internal static class WebApiAddToken
            {
                public const string Name = "[WebAPI].[AddToken]";
                public const string TokenInput = "Token";
            }
            internal static class WebApiDeleteCorsSetting
            {
                public const string Name = "[WebAPI].[DeleteCORSSetting]";
                public const string IdInput = "ID";
            }
            internal static class WebApiDeleteCorsSettings
            {
                public const string Name = "[WebAPI].[DeleteCORSSettings]";
                /// <summary>
                /// The plural Ids here differs from ID in the single-row delete above, because each
                /// constant must equal its own procedure's parameter name.
                /// </summary>
                public const string IdsInput = "Ids";
            }
            internal static class WebApiDeletePublishedObject
            {
                public const string Name = "[WebAPI].[DeletePublishedObject]";
                public const string SmartObjectGuidInput = "SmartObjectGUID";
            }
            internal static class WebApiDeletePublishedObjects
            {
                public const string Name = "[WebAPI].[DeletePublishedObjects]";
                public const string SmartObjectGuidsInput = "SmartObjectGuids";
            }
            internal static class WebApiDeletePublishedObjectsLists
            {
                public const string Name = "[WebAPI].[DeletePublishedObjectsLists]";
                public const string SmartObjectGuidsInput = "SmartObjectGuids";
            }
            internal static class WebApiGetCorsSetting
            {
                public const string Name = "[WebAPI].[GetCORSSetting]";
                public const string IdInput = "ID";
            }
            internal static class WebApiGetCorsSettings
            {
                public const string Name = "[WebAPI].[GetCORSSettings]";
            }
            internal static class WebApiGetPublishedObject
            {
                public const string Name = "[WebAPI].[GetPublishedObject]";
                public const string SmartObjectGUIDInput = "SmartObjectGUID";
            }
            internal static class WebApiGetPublishedObjects
            {
                public const string Name = "[WebAPI].[GetPublishedObjects]";
            }
            internal static class WebApiGetSetting
            {
                public const string Name = "[WebAPI].[GetSetting]";
                public const string NameInput = "Name";
            }
            internal static class WebApiGetSettings
            {
                public const string Name = "[WebAPI].[GetSettings]";
                public const string OptionalTimestampInput = "Timestamp";
            }
            internal static class WebApiGetSmartObjectsWithPublishedObjects
            {
                public const string Name = "[WebAPI].[GetSmartObjectsWithPublishedObjects]";
            }
            internal static class WebApiUpdateCorsSetting
            {
                public const string IdInput = "ID";
                public const string ValueInput = "Value";
            }
            /// <summary>
            /// SmartObjectMethod, SmartObjectPrimaryKey and the four OData and REST flag names
            /// equal the names UpsertPublishedObject looks for in its column set and writes as @
            /// parameters. SmartObjectDefaultMethod and SmartObjectFirstFieldKey are not among
            /// them.
            /// </summary>
            internal static class WebApiUpdatePublishedObject
            {
                public const string SmartObjectGUIDInput = "SmartObjectGUID";
                public const string SmartObjectDefaultMethodInput = "SmartObjectDefaultMethod";
                public const string SmartObjectMethodInput = "SmartObjectMethod";
                public const string SmartObjectFirstFieldKeyInput = "SmartObjectFirstFieldKey";
                public const string SmartObjectPrimaryKeyInput = "SmartObjectPrimaryKey";
                public const string ODataIsIncludedInput = "ODataIsIncluded";
                public const string ODataIsExcludedInput = "ODataIsExcluded";
                public const string RESTIsIncludedInput = "RESTIsIncluded";
                public const string RESTIsExcludedInput = "RESTIsExcluded";
            }
            /// <summary>
            /// Name, Description and Value are the @ parameters in the SQL built by the
            /// UpdateSetting query class. Description and Value are also the only names its column
            /// set is tested for.
            /// </summary>
            internal static class WebApiUpdateSetting
            {
                public const string NameInput = "Name";
                public const string DescriptionInput = "Description";
                public const string ValueInput = "Value";
            }
            /// <summary>
            /// The GUID list uses the parameter name SmartObjectGuids, the same name
            /// UpsertPublishedObject reads as the source of its MERGE.
            /// </summary>
            internal static class WebApiUpsertPublishedObjectsLists
            {
                public const string Name = "[WebAPI].[UpsertPublishedObjectsLists]";
                public const string SmartObjectGuidsInput = "SmartObjectGuids";
                public const string IsIncludedInput = "IsIncluded";
                public const string IsExcludedInput = "IsExcluded";
            }
            internal static class WebApiValidateServiceObjectPermissions
            {
                public const string Name = "[WebAPI].[ValidateServiceObjectPermissions]";
                public const string ServiceObjectNameInput = "ServiceObjectName";
                public const string UserNameInput = "UserName";
                public const string ActionNamesInput = "ActionNames";
            }
            internal static class WebApiValidateToken
            {
                public const string Name = "[WebAPI].[ValidateToken]";
                public const string TokenInput = "Token";
            }
        }
        /// <summary>
        /// Column names as they appear in tables and result rows; unlike the procedure and type
        /// names, these carry no brackets.
        /// </summary>
        internal static class Tables
        {
            internal static class WebApiCorsSetting
            {
                public const string IdColumn = "ID";
                public const string CorsTypeIdColumn = "CORSTypeID";
                public const string ValueColumn = "Value";
            }
            /// <summary>
            /// Most constants here come from nameof, so each equals its own member name.
            /// SmartObjectGuid is the exception and holds SmartObjectGUID, with GUID in capitals.
            /// </summary>
            internal static class WebApiPublishedObject
            {
                public const string SmartObjectGuid = "SmartObjectGUID";
                public const string SmartObjectMethod = nameof(SmartObjectMethod);
                public const string SmartObjectPrimaryKey = nameof(SmartObjectPrimaryKey);
                public const string ODataIsIncluded = nameof(ODataIsIncluded);
                public const string ODataIsExcluded = nameof(ODataIsExcluded);
                public const string RestIsIncluded = nameof(RestIsIncluded);
                public const string RestIsExcluded = nameof(RestIsExcluded);
            }
        }
        /// <summary>
        /// User-defined table types for table-valued parameters: Name is the schema-qualified type,
        /// and the Column or Input constants name its columns.
        /// </summary>
        internal static class Types
        {
            /// <summary>
            /// Has the same CORSTypeID and Value columns as Tables.WebApiCorsSetting, without the
            /// ID column.
            /// </summary>
            internal static class WebApiCorsSettingTableType
            {
                public const string Name = "[WebAPI].[CorsSettingTableType]";
                public const string CorsTypeIdColumn = "CORSTypeID";
                public const string ValueColumn = "Value";
            }
            /// <summary>
            /// Each of the three array types has a single column named Value. That fits the
            /// [source].[Value] join in UpsertPublishedObject, which reads its source as a
            /// one-column list.
            /// </summary>
            internal static class WebApiGuidArray
            {
                public const string Name = "[WebAPI].[GuidArray]";
                public const string ValueColumn = "Value";
            }
            internal static class WebApiIntArray
            {
                public const string Name = "[WebAPI].[IntArray]";
                public const string ValueColumn = "Value";
            }
            internal static class WebApiNVarcharArray
            {
                public const string Name = "[WebAPI].[NVarcharArray]";
                public const string ValueColumn = "Value";
            }
            /// <summary>
            /// Names the same seven published-object columns as Tables.WebApiPublishedObject, but
            /// with an Input suffix and with REST spelled in capitals.
            /// </summary>
            internal static class WebApiPublishedObjectTableType
            {
                public const string Name = "[WebAPI].[PublishedObjectTableType]";
                public const string SmartObjectGUIDInput = "SmartObjectGUID";
                public const string SmartObjectMethodInput = "SmartObjectMethod";
                public const string SmartObjectPrimaryKeyInput = "SmartObjectPrimaryKey";
                public const string ODataIsIncludedInput = "ODataIsIncluded";
                public const string ODataIsExcludedInput = "ODataIsExcluded";
                public const string RESTIsIncludedInput = "RESTIsIncluded";
                public const string RESTIsExcludedInput = "RESTIsExcluded";
            }
        }
    }
}
