// Stand-in: the Microsoft account device registration the CRM functions broker calls for Live ID
// sign-in. The sign-in service is not available here, so registering a device always fails.
using System;
using System.ServiceModel.Description;

namespace Microsoft.Crm.Services.Utility
{
    public static class DeviceIdManager
    {
        public static ClientCredentials LoadOrRegisterDevice()
        {
            return LoadOrRegisterDevice(null);
        }

        public static ClientCredentials LoadOrRegisterDevice(Uri issuerUri)
        {
            throw new NotSupportedException("Microsoft account device registration is not available on this machine.");
        }
    }
}
