using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="MethodParameter"/> extensions.
    /// </summary>
    public static class MethodParameterExtensions
    {
        /// <summary>
        /// Sets the <see cref="System.Type"/> of the <see cref="MethodParameter"/> based on its <see cref="MethodParameter.SoType"/>.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        internal static void AddType(this MethodParameter parameter)
        {
            Requires.NotNull(parameter, "parameter");

            // Type is derived from SoType, so SoType must be set before this call.
            parameter.Type = SoFactory.GetValueType(parameter.SoType);
        }
    }
}
