using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// Extension methods for SDK types.
    /// </summary>
    public static class ServiceSDKHelper
    {
        /// <summary>
        /// Gets a property by its display name.
        /// </summary>
        /// <param name="properties">Collection of properties.</param>
        /// <param name="displayName">The display name of the property.</param>
        /// <returns>Property instance</returns>
        public static Property GetProperty(this Properties properties, string displayName)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }

            // Returns null when no display name matches; the match is exact and case-sensitive,
            // and the first of any duplicates wins.
            return properties.FirstOrDefault(i => i.MetaData.DisplayName == displayName);
        }

        /// <summary>
        /// Gets a return property of the first method of the service object by its display name.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="displayName">The display name of the property.</param>
        /// <returns>Property instance</returns>
        public static Property GetReturnProperty(this ServiceObject serviceObject, string displayName)
        {
            if (serviceObject == null)
            {
                throw new ArgumentNullException("serviceObject");
            }

            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }
            List<Property> returnServiceObjectProperties = new List<Property>();
            
            // Only the first method is read, so a service object without methods throws here.
            foreach (string returnProperty in serviceObject.Methods[0].ReturnProperties)
            {
                // Every return property name must exist in Properties; a missing one fails here or
                // adds null, which then throws in the lookup below.
                returnServiceObjectProperties.Add(serviceObject.Properties[returnProperty]);
            }

            // Returns null when no return property has this display name.
            return returnServiceObjectProperties.FirstOrDefault(i => i.MetaData.DisplayName == displayName);
        }
        /// <summary>
        /// Gets a unique property name by suffixing the name with a number if it already exists.
        /// </summary>
        /// <param name="properties">Collection of properties.</param>
        /// <param name="name">Desired name.</param>
        /// <returns>A unique name.</returns>
        public static string GetUniqueName(this Properties properties, string name)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // The name is returned unchanged when it is free, so suffixes only start at 1 when a
            // clash exists.
            if (!properties.Contains(name))
            {
                return name;
            }

            string uniqueName;
            int suffixNo = 1;

            // Tries name1, name2 and so on until one is free, e.g. "Id" with "Id" and "Id1" taken
            // gives "Id2".
            do
            {
                uniqueName = name + suffixNo;
                suffixNo++;
            }
            while (properties.Contains(uniqueName));

            return uniqueName;
        }

        /// <summary>
        /// Gets a unique service object name by suffixing the name with a number if it already exists.
        /// </summary>
        /// <param name="serviceObjects">Collection of service objects.</param>
        /// <param name="name">Desired name.</param>
        /// <returns>A unique name</returns>
        public static string GetUniqueName(this ServiceObjects serviceObjects, string name)
        {
            if (serviceObjects == null)
            {
                throw new ArgumentNullException("serviceObjects");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Same suffix scheme as for properties, applied to service object names.
            if (!serviceObjects.Contains(name))
            {
                return name;
            }

            string uniqueName;
            int suffixNo = 1;

            do
            {
                uniqueName = name + suffixNo;
                suffixNo++;
            }
            while (serviceObjects.Contains(uniqueName));

            return uniqueName;
        }
        
    }
}
