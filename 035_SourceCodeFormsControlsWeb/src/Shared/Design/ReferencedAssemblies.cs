/*
 * Loads the two Visual Studio automation assemblies by their full strong names on first read and
 * caches each in a static field, so later reads return the same Assembly.
 */
namespace SourceCode.Forms.Controls.Web.Shared.Design
{
    using System.Reflection;

    /// <summary>
    /// The Visual Studio automation assemblies the late-bound code-model wrappers reflect on,
    /// loaded by name on first use.
    /// </summary>
    internal static class ReferencedAssemblies
    {
        private static Assembly _envDTE;
        private static Assembly _envDTE80;

        public static Assembly EnvDTE
        {
            get
            {
                if (_envDTE == null)
                {
                    // If Assembly.Load throws, the field stays null, so the next read tries the
                    // load again.
                    _envDTE = Assembly.Load("EnvDTE, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                }
                return _envDTE;
            }
        }

        public static Assembly EnvDTE80
        {
            get
            {
                if (_envDTE80 == null)
                {
                    _envDTE80 = Assembly.Load("EnvDTE80, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                }
                return _envDTE80;
            }
        }
    }
}
