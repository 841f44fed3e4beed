/*
 * Builds service methods and properties with a display name and adds them to a service object's
 * Methods or Properties collection. Each helper throws ArgumentNullException for a null service
 * object or an empty name before creating anything.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Definition
{
    internal static class DescribeExtensions
    {
        #region SmartObject creation helpers

        public static Method CreateMethod(this ServiceObject serviceObject, string name, string displayName, MethodType type)
        {
            if (serviceObject == null)
                throw new ArgumentNullException("serviceObject");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            Method method = new Method(name) { Type = type };
            // Falls back to the name when no display name is given, so a call with name "GetItems"
            // and displayName "" gets the display name "GetItems".
            method.MetaData.DisplayName = !string.IsNullOrEmpty(displayName) ? displayName : name;

            return serviceObject.Methods.Create(method);
        }

        public static Property CreateProperty(this ServiceObject serviceObject, string name, string displayName, SoType soType,  string type)
        {
            if (serviceObject == null)
                throw new ArgumentNullException("serviceObject");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            Property property = new Property(name) { SoType = soType, Type = type };
            // Same fallback as for methods; the soType and type arguments are stored as given.
            property.MetaData.DisplayName = !string.IsNullOrEmpty(displayName) ? displayName : name;

            return serviceObject.Properties.Create(property);
        }

        #endregion SmartObject creation helpers
    }
}
