/*
 * Binds an operation to one entity by adding a Where filter to the query for each property of the
 * service object that carries a KeyName and is among the method's input properties.
 */
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class IODataQueryExtensions
    {
        internal static void BindOperationToEntity(this IODataQuery odataQuery, ServiceObject serviceObject, Method method)
        {
            foreach (Property property in serviceObject.Properties.Where(x => !string.IsNullOrEmpty(x.MetaData.GetKeyName()) && method.InputProperties.Contains(x)))
            {
                object value = property.GetFormattedValue();
                string key = property.MetaData.GetKeyName();

                // A key property whose formatted value is null adds no filter, so an unset key is
                // skipped rather than filtered on null.
                if (value != null && !string.IsNullOrEmpty(key))
                {
                    odataQuery.Where(key, value);
                }
            }
        }
    }
}
