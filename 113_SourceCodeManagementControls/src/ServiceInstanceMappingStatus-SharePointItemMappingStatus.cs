/*
 * Status enums for service instance and SharePoint item mappings, plus a one-member ServiceType.
 * Shared names can differ in value between the two enums: Bad is 1 in one and 3 in the other.
 */
using System;

namespace SourceCode.Management.Controls
{
    public enum ServiceInstanceMappingStatus
    {
        OK,
        Bad,
        Checking,
        Action,
        Loading,
        NotLoaded
    }

    public enum SharePointItemMappingStatus
    {
        OK,
        ActionRequired,
        Checking,
        Bad,
        Good
    }

    public enum ServiceType
    {
        SharePoint
    }
}
