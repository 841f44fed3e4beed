/*
 * Builds a MethodParameter from a name, SoType, required flag, display name and description, and
 * hands it to the collection's Create method. Both Type and SoType come from the one type
 * argument, with Type set to the .NET type name string from the GetNetType extension.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Extensions
{
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    /// <summary>
    /// Extension methods for <see cref="MethodParameter"/>.
    /// </summary>
    internal static class MethodParameterExtensions
    {
        /// <summary>
        /// Extension method to add a parameter to a <see cref="MethodParameters" /> collection.
        /// </summary>
        public static void AddParameter(this MethodParameters methodParameters, string parameterName, SoType type, bool required, string displayName, string description = "")
        {
            // Description defaults to an empty string when the caller omits it.
            var parameter = new MethodParameter(parameterName)
            {
                Type = type.GetNetType(),
                SoType = type,
                MetaData = new MetaData
                {
                    DisplayName = displayName,
                    Description = description,
                },
                IsRequired = required,
            };

            methodParameters.Create(parameter);
        }
    }
}
