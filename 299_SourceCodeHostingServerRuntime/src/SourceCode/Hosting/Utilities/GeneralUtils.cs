using System.Reflection;
using SourceCode.Licensing;

namespace SourceCode.Hosting.Utilities
{
    /// <summary>
    /// Checks shared by the hosting runtime.
    /// </summary>
    internal static class GeneralUtils
    {
        /// <summary>
        /// True when both assemblies carry the same public key token.
        /// </summary>
        internal static bool ComparePublicKeys(Assembly executingAssembly, Assembly callingAssembly)
        {
            return K2LicenseValidator.ComparePublicKeys(executingAssembly, callingAssembly);
        }
    }
}
