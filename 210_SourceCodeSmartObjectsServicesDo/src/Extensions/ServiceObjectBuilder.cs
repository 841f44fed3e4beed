/*
 * Declares ServiceSDK properties and method parameters, deriving each .NET type name from its
 * SoType through GetNetType so the two stay consistent. AddProperty registers a property on a
 * service object. The two AddParameter overloads build the same MethodParameter, with display
 * name, description and required flag. They differ only in whether they add it to a Method or
 * directly to a MethodParameters collection.
 */
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using System;

namespace SourceCode.SmartObjects.Services.DocuSign.Extensions
{
    public static class ServiceObjectBuilder
    {
        public static void AddProperty(this ServiceSDK.Objects.ServiceObject svcObj, string propertyName, ServiceSDK.Types.SoType type, string displayName, string description = "")
        {
            // The description defaults to an empty string and is stored with the display name in
            // MetaData.
            svcObj.Properties.Create(new ServiceSDK.Objects.Property(propertyName, type.GetNetType(), type, 
                new ServiceSDK.Objects.MetaData(displayName, description)));
        }

        public static void AddParameter(this ServiceSDK.Objects.Method method, string parameterName, ServiceSDK.Types.SoType type, bool required, string displayName, string description = "")
        {
            var parameter = new ServiceSDK.Objects.MethodParameter(parameterName)
            {
                Type = type.GetNetType(),
                SoType = type,
                MetaData = new ServiceSDK.Objects.MetaData()
                {
                    DisplayName = displayName,
                    Description = description
                },
                IsRequired = required
            };

            // Adds the parameter to the method's own MethodParameters collection.
            method.MethodParameters.Create(parameter);
        }

        public static void AddParameter(this ServiceSDK.Objects.MethodParameters methodParameters, string parameterName, ServiceSDK.Types.SoType type, bool required, string displayName, string description = "")
        {
            // The same construction as the Method overload, for callers that already hold the
            // parameter collection.
            var parameter = new ServiceSDK.Objects.MethodParameter(parameterName)
            {
                Type = type.GetNetType(),
                SoType = type,
                MetaData = new ServiceSDK.Objects.MetaData()
                {
                    DisplayName = displayName,
                    Description = description
                },
                IsRequired = required
            };

            methodParameters.Create(parameter);
        }
    }
}
