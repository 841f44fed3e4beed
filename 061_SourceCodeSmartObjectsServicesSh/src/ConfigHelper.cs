/*
 * Reads one named entry from a service broker's configuration as a string, and either throws or
 * returns an empty string when that entry is null.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;


namespace SourceCode.SmartObjects.Services.SharePoint.Common
{
    public class ConfigHelper
    {

        public static string GetServiceConfigurationValue(ServiceAssemblyBase broker, string serviceConfigObjectName, bool throwExceptionIfNull)
        {
            // The entry is looked up twice. A present entry is converted with ToString.
            if (broker.Service.ServiceConfiguration[serviceConfigObjectName] == null)
            {
                if (throwExceptionIfNull)
                    throw new System.ArgumentNullException(serviceConfigObjectName);
                return string.Empty;
            }
            return broker.Service.ServiceConfiguration[serviceConfigObjectName].ToString();
        }
    }
}
