/*
 * Extension helpers over the service SDK collections. Two of them find a property by its display
 * name, compared without case under the current culture. The other two choose a name that is not
 * yet used in a property or service-object collection by adding a rising number to it.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SQL
{
    public static class ServiceSDKHelper
    {
        /// <summary>
        /// Returns the first property whose display name matches, or null when none does. Throws
        /// when the collection is null or when the name is null or empty.
        /// </summary>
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

            return properties.FirstOrDefault(i => i.MetaData.DisplayName.Equals(displayName, StringComparison.CurrentCultureIgnoreCase));
        }
        /// <summary>
        /// Looks only at the first method's return properties. It resolves each returned name
        /// through the object's property collection and skips names that resolve to null. Returns
        /// null when no display name matches.
        /// </summary>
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

            foreach (string s in serviceObject.Methods[0].ReturnProperties)
            {
                Property property = serviceObject.Properties[s];
                if (property != null && property.MetaData.DisplayName.Equals(displayName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return property;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns name unchanged when it is free. Otherwise it tries name1, name2 and so on until
        /// one is missing. For example, with Amount and Amount1 already taken, the result is
        /// Amount2.
        /// </summary>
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

            if (!properties.Contains(name))
            {
                return name;
            }

            string tmp;
            int nbr = 1;
            do
            {
                tmp = name + nbr;
                nbr++;
            } while (properties.Contains(tmp));

            return tmp;
        }

        /// <summary>
        /// Runs the same suffix search as the property overload, against the service-object
        /// collection.
        /// </summary>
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

            if (!serviceObjects.Contains(name))
            {
                return name;
            }

            string tmp;
            int nbr = 1;
            do
            {
                tmp = name + nbr;
                nbr++;
            } while (serviceObjects.Contains(tmp));

            return tmp;
        }
    }
}
