namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Locates the embedded filter definition resource.
    /// </summary>
    public class RoleCriteria
    {
        /// <summary>
        /// Get from the local manifest.
        /// </summary>
        public static Stream GetManifestResourceStream()
        {
            // Returns null if no resource has this name.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName());
        }

        /// <summary>
        /// Name of the embedded filter definition resource.
        /// </summary>
        public static string GetAssemblyName()
        {
            // The resource name is the default namespace followed by the folder path. Moving or
            // renaming the XML file changes it.
            return ("SourceCode.Security.UserRoleManager.Management.UserRoleFields.Xml.UserRoleFilters.xml");
        }
    }
}
