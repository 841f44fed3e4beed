/*
 * Keeps one shared object for each property name and value pair. The constructor is private, and
 * GetInstance returns a cached match or stores a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties
{
    public class ServicePropertyDefinition : Interfaces.IServicePropertyDefinition
    {
        private static readonly ISet<ServicePropertyDefinition> Instances =
            new HashSet<ServicePropertyDefinition>();

        public string PropertyName { get; private set; }

        public string PropertyValue { get; private set; }

        private ServicePropertyDefinition(string propertyName, string propertyValue)
        {
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }

        public static ServicePropertyDefinition GetInstance(string propertyName, string propertyValue)
        {
            // Both strings are compared ignoring case. For example, ("type", "LIST") returns the
            // same object as ServicePropertyDefinitions.ListType.
            var instance = Instances.FirstOrDefault(i => StringComparer.OrdinalIgnoreCase.Equals(i.PropertyName, propertyName)
                                                        && StringComparer.OrdinalIgnoreCase.Equals(i.PropertyValue, propertyValue));
            if (instance == null)
            {
                var service = new ServicePropertyDefinition(propertyName, propertyValue);
                Instances.Add(service);
                return service;
            }

            return instance;
        }
    }
}
