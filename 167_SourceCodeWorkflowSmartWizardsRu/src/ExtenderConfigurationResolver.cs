/*
 * Reads one named value from an extender configuration object and returns null when the value is
 * absent. A Dictionary<string, object> is read by key through TryGetValue. Any other object is
 * read through reflection from a property of that name, so a typed configuration object is read
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    public static class ExtenderConfigurationResolver
    {
        public static object GetConfigurationValue(object configuration, string propertyName)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            if (String.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException("propertyName");

            var configurationDictionary = configuration as Dictionary<string, object>;

            if (configurationDictionary != null)
            {
                object result = null;

                // TryGetValue leaves result null when the key is absent, so a missing key returns
                // null rather than throwing.
                configurationDictionary.TryGetValue(propertyName, out result);

                return result;
            }

            // Any object that is not a Dictionary<string, object> lands here, including other
            // dictionary types, and is read by public property name.
            var configurationProperty = configuration.GetType().GetProperty(propertyName);

            if (configurationProperty != null)
                return configurationProperty.GetValue(configuration, null);

            return null;
        }
    }
}
