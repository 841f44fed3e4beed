/*
 * Gathers the fixed values the catalog service needs: its system and display names, the labels of
 * its configuration settings, and the names of its service objects. It also holds the connection
 * string names, timeout and SQL text for reading host server configuration, plus labels for
 * groups, roles and users. The platform, type, key and version identifiers are GUID strings, and
 * the last entries are settings for error logging. As const values they are copied into each use
 * when compiled, so callers share no runtime state through this class.
 */
namespace SourceCode.SmartObjects.Services.Apps.Catalog.Utilities
{
    /// <summary>
    /// Group, Role and User are declared public, but the class itself is internal, so they are
    /// still reachable only within this assembly. sqlQuery_EnvironmentDetails returns at most three
    /// rows, ordered ascending by token text, so a reader walking them in order meets
    /// [INSTALLTYPE], then [LICENSEDPRODUCT], then [PRODUCTVERSION]. A token missing from the table
    /// is simply absent from the results. sqlQuery_InstallDir matches a single token with equality.
    /// ErrorLogging_MessageFormat is a verbatim string, so each doubled quote becomes one quote in
    /// the XML declaration. It also keeps the literal text [{StackTrace}] inside the trace element.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// App Catalog Service System Name
        /// </summary>
        internal const string service_SystemName = "AppCatalogInstaller";

        /// <summary>
        /// App Catalog Service Display Name
        /// </summary>
        internal const string service_DisplayName = "App Catalog";

        /// <summary>
        /// App Catalog Service Config (BaseURI)
        /// </summary>
        internal const string serviceConfiguration_BaseURI = "Base URI";

        /// <summary>
        /// App Catalog Service Config (Thumbprint)
        /// </summary>
        internal const string serviceConfiguration_Thumbprint = "Thumbprint";

        /// <summary>
        /// App Catalog Service Config (CDNEndpoint)
        /// </summary>
        internal const string serviceConfiguration_CDNEndpoint = "CDN Endpoint";

        /// <summary>
        /// App Catalog Service Config (AccessKey)
        /// </summary>
        internal const string serviceConfiguration_AccessKey = "AccessKey";

        /// <summary>
        /// App Catalog Service Config (AccessKey)
        /// </summary>
        internal const string serviceConfiguration_AccessKey_Value = "YOUR_ACCESS_KEY";

        /// <summary>
        /// App Catalog Service Object
        /// </summary>
        internal const string serviceObjects_App_SystemName = "AppCatalog.App";

        /// <summary>
        /// App Catalog Service Object
        /// </summary>
        internal const string serviceObjects_App_DisplayName = "App";

        /// <summary>
        /// App Catalog Service Object
        /// </summary>
        internal const string serviceObjects_Deployment_SystemName = "AppCatalog.Deployment";

        /// <summary>
        /// App Catalog Service Object
        /// </summary>
        internal const string serviceObjects_Deployment_DisplayName = "Deployment";

        /// <summary>
        /// HostServer Database Connectionstring
        /// </summary>
        internal const string connectionStrings_HostServer = "HostServer";

        /// <summary>
        /// HostServer Database Connectionstring
        /// </summary>
        internal const string connectionStrings_HostServerDatabase = "HostServerDB";

        /// <summary>
        /// SQL TimeOut
        /// </summary>
        internal const int connectionStrings_TimeOut = 30;

        /// <summary>
        /// Environment Details Query
        /// </summary>
        internal const string sqlQuery_EnvironmentDetails = "SELECT [VariableToken], [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] IN ('[INSTALLTYPE]', '[LICENSEDPRODUCT]', '[PRODUCTVERSION]') ORDER BY [VariableToken] ASC;";

        /// <summary>
        /// Install Directory Query
        /// </summary>
        internal const string sqlQuery_InstallDir = "SELECT [VariableToken], [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '[INSTALLDIR]';";

        /// <summary>
        /// P&D Role
        /// </summary>
        internal const string PnDRoleName = "Package and Deployment";

        /// <summary>
        /// Security Label (Group)
        /// </summary>
        public const string Group = "Group";

        /// <summary>
        /// Security Label (Role)
        /// </summary>
        public const string Role = "Role";

        /// <summary>
        /// Security Label (User)
        /// </summary>
        public const string User = "User";

        /// <summary>
        /// K2Cloud Platform Id
        /// </summary>
        internal const string K2CloudPlatformId = "8c389291-d26c-44f8-8cd6-9218b28d6382";

        /// <summary>
        /// K2Five Platform Id
        /// </summary>
        internal const string K2FivePlatformId = "439dc87f-02d8-4f7a-b9af-7dc0e7692662";

        /// <summary>
        /// K2Cloud SmartStarter Platform Type Id
        /// </summary>
        internal const string K2CloudSmartStarterPlatformTypeId = "a3eac547-1427-45da-ad32-dbeb4f2c6774";

        /// <summary>
        /// K2Cloud SharePoint Platform Type Id
        /// </summary>
        internal const string K2CloudSharePointPlatformTypeId = "ad3c3957-a521-4f8f-84b6-01cd6d5286bb";

        /// <summary>
        /// K2Five SmartStarter Platform Type Id
        /// </summary>
        internal const string K2FiveSmartStarterPlatformTypeId = "00a553f0-9c4e-478b-8c3b-8c4eba82eeb6";

        /// <summary>
        /// K2Cloud SmartStarter Platform Type Key Id
        /// </summary>
        internal const string K2CloudSmartStarterPlatformTypeKeyId = "e9400f78-7e34-4f7f-a0ca-4d7d8bac4ee2";

        /// <summary>
        /// K2Cloud Non-SmartStarter Platform Type Key Id
        /// </summary>
        internal const string K2CloudSPListKeyId = "4db09892-03c7-4f6e-b572-b31ed520b014";

        /// <summary>
        /// K2Cloud Non-SmartStarter Platform Type Key Id
        /// </summary>
        internal const string K2CloudSPDocLibKeyId = "ad34f7d3-9b4a-44f3-b851-c0a1c512b2fc";

        /// <summary>
        /// K2Five SmartStarter Platform Type Key Id
        /// </summary>
        internal const string K2FiveSmartStarterPlatformTypeKeyId = "24691148-cb4b-4736-9399-a2f43c9110fc";

        /// <summary>
        /// K2Cloud v Update2 Platform Version Id
        /// </summary>
        internal const string K2Cloud_v_Update2 = "684e6886-e2b9-4a7d-b5dc-484da1788b72";

        /// <summary>
        /// K2Cloud v Update3 Platform Version Id
        /// </summary>
        internal const string K2Cloud_v_Update3 = "c188fdf0-f0dd-4ddd-9072-604f5217c793";

        /// <summary>
        /// K2Cloud v Update4 Platform Version Id
        /// </summary>
        internal const string K2Cloud_v_Update4 = "c33faf56-289c-43f2-a368-95e3954d2ab9";

        /// <summary>
        /// K2Cloud v Update5 Platform Version Id
        /// </summary>
        internal const string K2Cloud_v_Update5 = "35d01c54-46bc-4402-9fa6-5bb8dccaa4cf";

        /// <summary>
        /// K2Cloud v Update6 Platform Version Id
        /// </summary>
        internal const string K2Cloud_v_Update6 = "b2ae8dff-48c5-4a8f-ae05-68aba5f704ec";

        /// <summary>
        /// K2Cloud v Update7 Platform Version Id
        /// </summary>
        internal const string K2Cloud_v_Update7 = "7ffa925a-f6ad-4604-a38d-9f5d139a5647";

        /// <summary>
        /// K2Cloud v Update8 Platform Version Id
        /// </summary>
        internal const string K2Cloud_v_Update8 = "9bc300bf-4e71-4558-ba20-1226a41b3662";

        /// <summary>
        /// K2Five v5.0 Platform Version Id
        /// </summary>
        internal const string K2Five_v_5_0 = "d76a982d-f12f-4938-8a8f-aa0d63274f93";

        /// <summary>
        /// K2Five v5.1 Platform Version Id
        /// </summary>
        internal const string K2Five_v_5_1 = "e120c4b1-f1be-4617-a9b3-6f0a4038f10f";

        /// <summary>
        /// K2Five v5.2 Platform Version Id
        /// </summary>
        internal const string K2Five_v_5_2 = "87284e42-ee21-4ebe-adfa-14ceb7891f25";

        /// <summary>
        /// SmartStarter Empty Platform Type Id
        /// </summary>
        internal const string SmartStarterPlatformTypeId = "da22d5a4-1946-441b-bf91-9c5cce4c8d6b";

        /// <summary>
        /// SharePoint Empty Platform Type Id
        /// </summary>
        internal const string SharePointPlatformTypeId = "4d022d7f-2f95-4173-ac16-76544dfe51f5";

        /// <summary>
        /// SmartStarter Empty Platform Type Key Id
        /// </summary>
        internal const string SmartStarterPlatformTypeKeyId = "a7d123b7-1d59-4a4a-92dc-92ea37d2787d";

        /// <summary>
        /// SharePoint List Platform Type Key Id
        /// </summary>
        internal const string SPListPlatformTypeKeyId = "a6a3af92-2f27-4ac0-b44f-fcbd71cda750";

        /// <summary>
        /// SharePoint Document Library Platform Type Key Id
        /// </summary>
        internal const string SPDocLibPlatformTypeKeyId = "8fdb31c1-835b-402a-8112-2816c11233bc";

        /// <summary>
        /// AppCatalog ErrorLogging AppName
        /// </summary>
        internal const string ErrorLogging_AppName = "App Catalog";

        /// <summary>
        /// AppCatalog ErrorLogging FileName
        /// </summary>
        internal const string ErrorLogging_FileName = "_EXCEPTION.com.K2.App.Catalog.Installer.xml";

        /// <summary>
        /// AppCatalog ErrorLogging ArtifactType
        /// </summary>
        internal const string ErrorLogging_ArtifactType = "AppCatalogException";

        /// <summary>
        /// AppCatalog ErrorLogging Format
        /// </summary>
        internal const string ErrorLogging_MessageFormat = @"<?xml version=""1.0"" encoding=""utf-16""?><XmlExceptionApp><exception><message>An app catalog exception has occurred</message><detail>Please review the following article for debugging suggestions: https://docs.example/help/apps/catalog/installerror</detail><trace>[{StackTrace}]</trace></exception></XmlExceptionApp>";
    }
}
