namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    /// <summary>
    /// Class Constants.
    /// </summary>
    static class Constants
    {
        /// <summary>
        /// Class Schema.
        /// </summary>
        public static class Schema
        {
            /// <summary>
            /// The smart broker
            /// </summary>
            public const string SmartBroker = "SmartBroker";
        }

        /// <summary>
        /// Class Table.
        /// </summary>
        public static class Table
        {
            /// <summary>
            /// The service objects
            /// </summary>
            public const string ServiceObjects = "ServiceObjects";

            /// <summary>
            /// The meta data
            /// </summary>
            public const string MetaData = "MetaData";

            /// <summary>
            /// The meta data service properties
            /// </summary>
            public const string MetaDataServiceProperties = "MetaDataServiceProperties";
        }

        /// <summary>
        /// Class FullTable.
        /// </summary>
        public static class FullTable
        {
            /// <summary>
            /// The service objects
            /// </summary>
            public static readonly string ServiceObjects = $"[{Schema.SmartBroker}].[{Table.ServiceObjects}]";

            /// <summary>
            /// The meta data
            /// </summary>
            public static readonly string MetaData = $"[{Schema.SmartBroker}].[{Table.MetaData}]";

            /// <summary>
            /// The meta data service properties
            /// </summary>
            public static readonly string MetaDataServiceProperties = $"[{Schema.SmartBroker}].[{Table.MetaDataServiceProperties}]";
        }

        /// <summary>
        /// Class TableType.
        /// </summary>
        public static class TableType
        {
            /// <summary>
            /// The publish service object
            /// </summary>
            public const string PublishServiceObject = "PublishServiceObjectTableType";

            /// <summary>
            /// The publish meta data
            /// </summary>
            public const string PublishMetaData = "PublishMetaDataTableType";

            /// <summary>
            /// The publish meta data service property
            /// </summary>
            public const string PublishMetaDataServiceProperty = "PublishMetaDataServicePropertyTableType";
        }

        /// <summary>
        /// Class FullTableType.
        /// </summary>
        public static class FullTableType
        {
            /// <summary>
            /// The publish service object
            /// </summary>
            public static readonly string PublishServiceObject = $"[{Schema.SmartBroker}].[{TableType.PublishServiceObject}]";

            /// <summary>
            /// The publish meta data
            /// </summary>
            public static readonly string PublishMetaData = $"[{Schema.SmartBroker}].[{TableType.PublishMetaData}]";

            /// <summary>
            /// The publish meta data service property
            /// </summary>
            public static readonly string PublishMetaDataServiceProperty = $"[{Schema.SmartBroker}].[{TableType.PublishMetaDataServiceProperty}]";
        }

        /// <summary>
        /// Class TableColumnName.
        /// </summary>
        public static class TableColumnName
        {
            /// <summary>
            /// The service object XML
            /// </summary>
            public const string ServiceObjectXML = "ServiceObjectXML";

            /// <summary>
            /// The systemname
            /// </summary>
            public const string SystemName = "SystemName";

            /// <summary>
            /// The version
            /// </summary>
            public const string Version = "Version";

            /// <summary>
            /// The active
            /// </summary>
            public const string Active = "Active";

            /// <summary>
            /// The display name
            /// </summary>
            public const string DisplayName = "DisplayName";

            /// <summary>
            /// The description
            /// </summary>
            public const string Description = "Description";

            /// <summary>
            /// The key
            /// </summary>
            public const string Key = "Key";

            /// <summary>
            /// The type
            /// </summary>
            public const string Type = "Type";

            /// <summary>
            /// The value
            /// </summary>
            public const string Value = "Value";

            /// <summary>
            /// The internal identifier
            /// </summary>
            public const string InternalID = "InternalIdentifier";

            /// <summary>
            /// The internal parent identifier
            /// </summary>
            public const string InternalParentID = "InternalParentIdentifier";
        }
    }
}
