/*
 * Collects, as a set, the names of the properties flagged IsClear on the first service object of
 * the configuration's parent, reached through Parent.ServiceObjects[0].
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Extensions
{
    internal static class ServiceConfigurationExtensions
    {
        internal static HashSet<String> GetClearProperties(this ServiceConfiguration serviceConfiguration)
        {
            return serviceConfiguration.Parent.ServiceObjects[0].Properties.Where(a => a.IsClear).Select(a => a.Name).ToHashSet();
        }
    }
}
