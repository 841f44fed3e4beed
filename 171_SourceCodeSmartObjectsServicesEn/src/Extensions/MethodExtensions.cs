/*
 * Adds a fixed set of ten file-metadata return properties to a service-object method. Each
 * property is named through ToK2SystemName, which puts the system-name prefix before the bare
 * name. Search in ServiceServiceObject uses this, so any method calling it shares the same return
 * columns.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions
{
    internal static class MethodExtensions
    {
        public static void AddFileMetadataReturnProperties(this Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            // The properties are added in this order, and each is prefixed, so "Path" becomes the
            // prefix followed by "Path".
            method.ReturnProperties.Add("Path".ToK2SystemName());
            method.ReturnProperties.Add("Size".ToK2SystemName());
            method.ReturnProperties.Add("ParentFolderId".ToK2SystemName());
            method.ReturnProperties.Add("Name".ToK2SystemName());
            method.ReturnProperties.Add("ModifiedDate".ToK2SystemName());
            method.ReturnProperties.Add("Id".ToK2SystemName());
            method.ReturnProperties.Add("RefId".ToK2SystemName());
            method.ReturnProperties.Add("Directory".ToK2SystemName());
            method.ReturnProperties.Add("Properties".ToK2SystemName());
            method.ReturnProperties.Add("Tags".ToK2SystemName());
        }
    }
}
