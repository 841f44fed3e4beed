/*
 * Shared constants: service object names, the comma that splits and joins list values, and the
 * status a subscribed SKU must have.
 */
namespace SourceCode.SmartObjects.Services.AzureActiveDirectory
{
    internal static class Constants
    {
        internal const string GroupServiceObjectName = "Group";
        /// <summary>
        /// Used to split comma-separated inputs and to join list outputs.
        /// </summary>
        internal const char SplitDelimeter = ',';
        internal const string UserGroupSvcObjName = "UserGroups";
        internal const string UserServiceObjectName = "User";

        internal struct SubscriptionSku
        {
            internal const string EnabledStatus = "Enabled";
        }
    }
}
