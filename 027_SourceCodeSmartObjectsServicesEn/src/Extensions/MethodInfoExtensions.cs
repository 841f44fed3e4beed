/*
 * Keeps only public static methods that are neither abstract nor generic, then leaves the final
 * decision to the formatter-aware IsValid check.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.AssemblyService.Extensions
{
    using Common;
    using System.Reflection;
    using SourceCode.SmartObjects;
    using Common.Extensions;

    public static class MethodInfoExtensions
    {
        public static bool IsSupportedAssemblyMethod(this MethodInfo method, IEndpointFormatter endpointFormatter)
        {
            // The reflection flags are checked first, so IsValid runs only for methods that
            // already pass them.
            if (method.IsAbstract ||
                method.IsGenericMethod ||
                method.IsConstructor ||
                method.IsGenericMethodDefinition ||
                !method.IsStatic ||
                !method.IsPublic)
            {
                return false;
            }

            return method.IsValid(endpointFormatter);
        }
    }
}
