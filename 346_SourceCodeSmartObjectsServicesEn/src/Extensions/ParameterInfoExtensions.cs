using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    /// <summary>
    /// Provides the class ParameterInfoExtensions with some useful extension methods.
    /// </summary>
    public static class ParameterInfoExtensions
    {
        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <param name="parameter">The parameter to retrieve display name for.</param>
        /// <returns></returns>
        public static string GetDisplayName(this ParameterInfo parameter)
        {
            // Out is checked before ref because out parameters also have a by-reference
            // ParameterType, and would otherwise be shown as ref.
            var prefix = string.Empty;

            if (parameter.IsOut)
                prefix = "out ";
            else if (parameter.ParameterType.IsByRef)
                prefix = "ref ";

            return string.Format("{0}{1} {2}", prefix, parameter.ParameterType.GetDisplayName(), parameter.Name);
        }

        /// <summary> 
        /// Determines if the supplied argument is a return property.
        /// </summary> 
        /// <param name="parameter">The parameter to analyze.</param>  
        /// <returns> 
        /// <see langword="true"/> if the supplied argument is a return property; otherwise <see langword="false"/>.
        /// </returns> 
        public static bool IsReturnProperty(this ParameterInfo parameter) => parameter.ParameterType.IsByRef || parameter.IsOut;
    }
}
