/*
 * Fills a ServiceConfigInfo in place and returns the same instance: the authentication info is
 * written into its private _serviceAuthentication field by reflection, then matching config
 * settings get new values.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.Management;

#endregion

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class ServiceConfigInfoExtensions
    {
        /// <summary>
        /// Sets the specified service authentication info.
        /// </summary>
        /// <param name="serviceConfigInfo">The service config info.</param>
        /// <param name="serviceAuthenticationInfo">The service authentication info.</param>
        /// <param name="settingKeyInfoList">The setting key info list.</param>
        public static ServiceConfigInfo Set(this ServiceConfigInfo serviceConfigInfo, ServiceAuthenticationInfo serviceAuthenticationInfo, IEnumerable<SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.Management.SettingKeyInfo> settingKeyInfoList)
        {
            // Goes through SetPrivateFieldValue, which throws ArgumentOutOfRangeException if the
            // field is not found and ArgumentNullException when serviceConfigInfo is null.
            TypeExtensions.SetPrivateFieldValue(typeof(ServiceConfigInfo), serviceConfigInfo, "_serviceAuthentication", serviceAuthenticationInfo);
            foreach (var setting in settingKeyInfoList)
            {
                // Only settings whose name already exists are updated; unknown names are skipped,
                // and a name listed twice ends with its last value.
                if (serviceConfigInfo.ConfigSettings.Contains(setting.Name))
                {
                    serviceConfigInfo.ConfigSettings[setting.Name].Value = setting.Value;
                }
            }

            return serviceConfigInfo;
        }
    }
}
