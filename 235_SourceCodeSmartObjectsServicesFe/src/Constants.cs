/*
 * Holds the names, GUIDs and patterns shared by the broker, the Dynamics 365 for Sales generator
 * and the service objects, so that system names written during DescribeSchema match the ones read
 * back at execution.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    /// <summary>
    /// Constants defined for Feature Settings
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Key of the service property under which DescribeSchema implementations store a class's
        /// full name, and which Broker.Execute reads to pick the class to run.
        /// </summary>
        internal const string TypeFullName = "typeFullName";

        #region Broker Properties

        /// <summary>
        /// Default system name given to the service when DescribeSchema finds Service.Name empty.
        /// </summary>
        internal static readonly string ServiceName = "FeatureSettings";

        internal static readonly Guid FromFieldIDGuid = new Guid("E7AAF510-A6B8-43AF-B026-7B72ED947D49"); // taken from 4.8.0 IMessageBusFields
 
        internal static readonly string ExchangeBrokerName = "SourceCode.SmartObjects.Services.Exchange.Broker";
        internal static readonly Guid ExchangeBrokerGuid = new Guid("7f3d9d53-c1e0-4e8d-b026-ca146da63adb");
        internal static readonly string MsGraphConnectionStringName = "[ExchangeMSGraphConnectionString]";
        internal static readonly string MsGraphEnableListenerName = "[ExchangeMSGraphEnableListener]";
        internal static readonly string MsGraphSmartActionFQN = "[ExchangeMSGraphSmartActionFQN]";
        internal static readonly string MsGraphSendMailFrom = "[ExchangeMSGraphSendMailFrom]";

        // Dynamics 365 for Sales
        internal static readonly Guid Dynamics365ForSalesServiceTypeGuid = new Guid("f8bd6030-557c-46dc-8f57-b2abb062b633");
        /// <summary>
        /// Format string whose {0} receives the destination service instance display name, giving a
        /// deployment category such as \Dynamics 365 for Sales\Sales East.
        /// </summary>
        internal static readonly string Dynamics365ForSalesSmartObjectCategory = @"\Dynamics 365 for Sales\{0}";

        #endregion Broker Properties

        #region SO Properties/Config Keys

        internal static readonly string ConfigKeyTenantDomain = "tenantDomain";

        #endregion SO Properties/Config Keys

        /// <summary>
        /// Matches each run of characters other than ASCII letters, digits and underscore;
        /// replacing the matches with "_" turns "CRM-East Sales" into "CRM_East_Sales", with one
        /// underscore per run.
        /// </summary>
        public static readonly Regex RegexNonAlphaNumericUnderscore = new Regex(@"[^0-9a-zA-Z_]+", RegexOptions.Compiled);

        /// <summary>
        /// System names of service objects and properties; values are looked up by these names, so
        /// schema description and execution must use the same strings.
        /// </summary>
        internal static class ServiceProps
        {
            internal static readonly string ServiceObjectExchangeSettings = "ExchangeSettings";
            internal static readonly string ServiceObjectCloudStorageSettings = "com_K2_System_Management_Features_CloudStorage_SmartObjects_CloudStorageSettings";
            internal static readonly string ServiceObjectDynamics365ForSalesSettings = "com_K2_System_Management_Features_Dynamics365forSales_SmartObjects_Dynamics365forSalesSettings";

            internal static readonly string PropAppId = "AppId";
            internal static readonly string PropMSGraphAppId = "MSGraphAppId";
            internal static readonly string PropTrustUrl = "TrustUrl";
            internal static readonly string PropTenantId = "TenantId";
            internal static readonly string PropTenantDomain = "TenantDomain";
            internal static readonly string PropServiceInstanceGuid = "ServiceInstanceGuid";
            internal static readonly string PropServiceTypeGuid = "com_K2_Feature_Settings_ServiceTypeGuid";
            internal static readonly string PropElementId = "com_K2_Feature_Settings_ElementId";
            internal static readonly string PropOAuthProxyName = "com_K2_Feature_Settings_OAuthProxyName";
            internal static readonly string PropKey = "com_K2_Feature_Settings_Key";
            internal static readonly string PropValue = "com_K2_Feature_Settings_Value";

            internal static readonly string PropIsSuccessful = "IsSuccessful";

            internal static readonly string PropOAuthResource = "OAuthResource";
            internal static readonly string PropOAuthResourceAudience = "OAuthResourceAudience";
            internal static readonly string PropUserID = "UserID";
        }
    }
}
