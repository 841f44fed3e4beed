namespace SourceCode.SmartObjects.Services.K2Management
{
    using System;

    /// <summary>
    /// Constants for Management Service
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// URMServiceInstanceGuid constant.
        /// </summary>
        public static readonly Guid URMServiceInstanceGuid = new Guid("4c2f62ea-be8d-4600-a2b5-185902bdd20a");

        /// <summary>
        ///Group constant.
        /// </summary>
        public const string Group = "Group";

        /// <summary>
        /// Role constant.
        /// </summary>
        public const string Role = "Role";

        /// <summary>
        /// CategoryRootSystemName constant.
        /// </summary>
        public const string CategoryRootSystemName = "root";

        /// <summary>
        /// AuthorizationEntityTypeClass constant.
        /// </summary>
        public const string AuthorizationEntityTypeClass = "Class";

        /// <summary>
        /// AuthorizationEntityTypeObject constant.
        /// </summary>
        public const string AuthorizationEntityTypeObject = "Object";

        /// <summary>
        ///AuthorizationCategoryClassName constant.
        /// </summary>
        public const string AuthorizationCategoryClassName = "Category";

        /// <summary>
        ///AuthorizationCategoryItemClassName constant.
        /// </summary>
        public const string AuthorizationCategoryItemClassName = "Category Item";

        /// <summary>
        /// Retain Password constant.
        /// </summary>
        public const string RetainPassword = "e5e3170f-b235-479b-b363-ee5c02d0a8d1";

        /// <summary>
        /// RpcMaximumParameters constant.
        /// </summary>
        public const int RpcMaximumParameters = 2000;

        /// <summary>
        /// SerializeRemoveFromArray constant.
        /// </summary>
        public const string SerializeRemoveFromArray = "SerializeRemoveFromArray";

        /// <summary>
        ///ThinClientProcess constant.
        /// </summary>
        public const string ThinClientProcess = "ThinClientProcess";

        /// <summary>
        /// User constant.
        /// </summary>
        public const string User = "User";

        /// <summary>
        /// GetFormViewBatchSize constant.
        /// </summary>
        public const int GetFormViewBatchSize = 2000;

        /// <summary>
        /// AllowRight constant.
        /// </summary>
        public const string AllowRight = "Allow";

        /// <summary>
        /// DenyRight constant.
        /// </summary>
        public const string DenyRight = "Deny";

        /// <summary>
        /// InheritAllowRight constant.
        /// </summary>
        public const string InheritAllowRight = "Inherited Allow";

        /// <summary>
        /// InheritDenyRight constant.
        /// </summary>
        public const string InheritDenyRight = "Inherited Deny";

        /// <summary>
        /// BrokerName constant.
        /// </summary>
        public const string BrokerName = "K2ManagementBroker";

        #region Sub Classes

        /// <summary>
        /// Workspace constant.
        /// </summary>
        public static class Workspace
        {
            /// <summary>
            /// DescribePrefix is "Workspace-" followed by ObjectPrefix, giving
            /// "Workspace-WorkspaceSite_". Keep the two in step.
            /// </summary>
            public const string DescribePrefix = "Workspace-WorkspaceSite_";
            public const string ObjectPrefix = "WorkspaceSite_";
            public const string SqlSchema = "Workspace";
        }
        /// <summary>
        /// Management constant.
        /// </summary>
        public static class Management
        {
            /// <summary>
            /// This follows the same pattern: "Workspace-" plus "ManagementSite_".
            /// </summary>
            public const string DescribePrefix = "Workspace-ManagementSite_";
            public const string ObjectPrefix = "ManagementSite_";
            /// <summary>
            /// Management objects share the "Workspace" schema, which matches the [Workspace]
            /// procedures the repositories call.
            /// </summary>
            public const string SqlSchema = "Workspace";
        }
        /// <summary>
        /// WebDesigner constant.
        /// </summary>
        public static class WebDesigner
        {
            public const string Deployed = "Deployed";
        }
        /// <summary>
        /// Security constant.
        /// </summary>
        public static class Security
        {
            /// <summary>
            /// These are consts, so their values are compiled into every assembly that reads them.
            /// Changing one needs those callers rebuilt.
            /// </summary>
            public const bool ImpersonateServiceAccount = true;
        }

        /// <summary>
        /// Site constant.
        /// </summary>
        public static class Site
        {
            /// <summary>
            /// This is fixed at five entries and, being a const, is copied into referencing code.
            /// </summary>
            public const int RecentlyUsedListSize = 5;
        }

        public static class Data
        {
            public const string SmartBoxDB = "SmartBoxDB";
        }
        #endregion Sub Classes
    }
}
