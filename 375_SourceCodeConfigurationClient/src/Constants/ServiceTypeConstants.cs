/*
 * Pairs two fixed service type IDs, stored as GUID text, with their display names, for passing
 * where a serviceTypeId string is taken.
 */
namespace SourceCode.Configuration.Client.Constants
{
    public static class ServiceTypeConstants
    {
        public const string HostserverTypeID = "7edad177-ae8b-4bb5-9f41-bb48089149f8";
        public const string HostserverTypeName = "HostServer";
        public const string ConfigurationTypeID = "fa9b6662-13bb-457b-a421-2f10d03f2bef";
        public const string ConfigurationTypeName = "Configuration Service";
    }
}
