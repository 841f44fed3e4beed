/*
 * Helpers for generated SmartObjects: finding the definition produced for a service object, and
 * choosing the default Read, List and report methods as methods are added.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ServiceBrokerStore;
    using ServiceBrokerStore.Extensions;
    using ServiceBrokerStore.Model;
    using Services.SmartBox.Management;

    public static class SmartObjectExtensions
    {
        /// <summary>
        /// Published definitions take priority and are matched by instance GUID and object name.
        /// The generated SmartObjects are searched only when no published definition matches, and
        /// null is returned when neither source has a match.
        /// </summary>
        public static SmartObjectDefinition GetSmartObjectDefinition(this IEnumerable<SmartObject> generatedSmartObjects, SmartObjectDefinitionsPublish smartObjectDefinitionsPublish, Guid serviceInstanceGuid, string serviceObjectName)
        {
            if (smartObjectDefinitionsPublish != null && smartObjectDefinitionsPublish.SmartObjects.Any())
            {
                var result = smartObjectDefinitionsPublish.SmartObjects.GetGeneratedSmartObject(serviceInstanceGuid, serviceObjectName);
                if (result != null)
                {
                    return result;
                }
            }

            if (generatedSmartObjects != null && generatedSmartObjects.Any())
            {
                // This fallback matches the serviceobject service key by exact name only. The
                // returned definition carries just the Name and Guid of the match.
                var result = generatedSmartObjects.FirstOrDefault(i => i.ServiceKeys.ContainsBaseServiceObject(serviceObjectName));
                if (result != null)
                {
                    return new SmartObjectDefinition { Name = result.Name, Guid = result.Guid, };
                }
            }

            return null;
        }

        public static void UpdateDefaultMethods(this SmartObject smartObject, SmartObjectMethod smartObjectMethod)
        {
            smartObject.ThrowIfNull("smartObject");
            smartObjectMethod.ThrowIfNull("smartObjectMethod");

            // Only an empty default is filled, so when methods are offered in order, the first
            // Read and the first List method win. A List method also becomes the report default,
            // and other method types change nothing.
            switch (smartObjectMethod.Type)
            {
                case MethodType.Read:
                    if (string.IsNullOrEmpty(smartObject.DefaultMethodRead))
                    {
                        smartObject.DefaultMethodRead = smartObjectMethod.Name;
                    }

                    break;
                case MethodType.List:
                    if (string.IsNullOrEmpty(smartObject.DefaultMethodList))
                    {
                        smartObject.DefaultMethodList = smartObjectMethod.Name;
                    }

                    if (string.IsNullOrEmpty(smartObject.DefaultMethodReport))
                    {
                        smartObject.DefaultMethodReport = smartObjectMethod.Name;
                    }

                    break;
            }
        }
    }
}
