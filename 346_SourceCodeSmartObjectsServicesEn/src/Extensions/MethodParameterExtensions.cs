/*
 * Stores extra facts about a method parameter in its metadata property bag and converts the
 * parameter's raw value for use. The reflected parameter name is stored and read under
 * "parameterInfoName", and an endpoint property type is parsed from "endpointPropertyType". Values
 * become null, a Guid or a bool depending on the parameter's SoType.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    using System;
    using System.Reflection;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    public static class MethodParameterExtensions
    {
        public static void AddParameterInfoName(
            this MethodParameter methodParameter,
            ParameterInfo parameterInfo)
        {
            methodParameter.MetaData.ServiceProperties.Add("parameterInfoName", parameterInfo.Name);
        }

        public static EndpointPropertyType? GetEndpointPropertyType(this MethodParameter methodParameter)
        {
            // ItemValue is only a seed for TryParse; on failure the method returns null, not
            // ItemValue.
            var type = EndpointPropertyType.ItemValue;
            // Because TryParse accepts a name or an underlying number, the stored property may
            // hold "ItemValue" or a non-string numeric value.
            if (type.TryParse(methodParameter.MetaData.ServiceProperties["endpointPropertyType"], out type))
            {
                return type;
            }

            return null;
        }

        /// <summary>
        /// Treats an empty string and the literal "scnull" (any case) as null. A non-string value
        /// such as a boxed number is compared by its string form.
        /// </summary>
        public static object GetFormattedValue(this MethodParameter methodParameter)
        {
            if (methodParameter == null)
            {
                throw new ArgumentNullException("methodParameter");
            }

            object originalValue = methodParameter.Value;
            var originalValueString = originalValue?.ToString();
            if (String.IsNullOrEmpty(originalValueString) ||
                originalValueString.Equals("scnull", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            switch (methodParameter.SoType)
            {
                case ServiceSDK.Types.SoType.Guid:
                    // The Guid constructor throws FormatException when the text is not in a Guid
                    // format.
                    return new Guid(originalValueString);
                case ServiceSDK.Types.SoType.YesNo:
                    // For example, "Yes" lowers to "yes" and gives true, while "2" or "maybe"
                    // reach the default case and give false.
                    string value = methodParameter.Value.ToString().ToLower();
                    switch (value)
                    {
                        case "1":
                        case "yes":
                        case "true":
                            return true;
                        case "0":
                        case "no":
                        case "false":
                        default:
                            return false;
                    }
            }

            // Other SoTypes return the original object, not its string form.
            return originalValue;
        }

        public static string GetParameterInfoName(this MethodParameter methodParameter)
        {
            return methodParameter.MetaData.ServiceProperties["parameterInfoName"] as string;
        }
    }
}
