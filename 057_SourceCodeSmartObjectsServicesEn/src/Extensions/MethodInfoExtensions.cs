using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    /// <summary>
    /// Represents extension methods for the <see cref="MethodInfo" /> class.
    /// </summary>
    public static class MethodInfoExtensions
    {
        /// <summary>
        /// Determines whether this <see cref="MethodInfo" /> is supported as an assembly method.
        /// </summary>
        /// <param name="method">The source <see cref="MethodInfo" />.</param>
        /// <param name="endpointFormatter">The source <see cref="IEndpointFormatter" />.</param>
        /// <returns><see langword="true" /> if this <see cref="MethodInfo" /> is supported as an assembly method, otherwise <see langword="false" />.</returns>
        public static bool IsSupportedAssemblyMethod(this MethodInfo method, IEndpointFormatter endpointFormatter)
        {
            // non-public methods and methods that are not valid should be skipped
            if (!method.IsPublic)
            {
                // Non-public methods are rejected before the formatter is consulted, so IsValid
                // only ever sees public methods.
                return false;
            }

            // Whether a public method is supported depends entirely on the formatter's rules, so
            // the same method can pass for one formatter and fail for another.
            return method.IsValid(endpointFormatter);
        }
    }
}
