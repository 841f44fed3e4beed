#region Using Directives

using System.Linq;
using System.Reflection;
using System.IO;
using System.Web;
using System.Web.Compilation;

#endregion

namespace SourceCode.Reflection
{
    /// <summary>
    /// Defines storage, where assemblies are stored.
    /// </summary>
    internal interface IAssemblyStore
    {
        /// <summary>
        /// Determines whether the specified path represents a directory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <returns>
        /// 	<c>true</c> if the specified path represents a directory; otherwise, <c>false</c>.
        /// </returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// Pulls list of directories that are relative to path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="searchPattern">The search pattern to use.</param>
        /// <param name="recursive">if set to <c>true</c> then subdirectories are checked as well.</param>
        string[] GetDirectories(string path, string searchPattern, bool recursive);

        /// <summary>
        /// Pulls list of files that are relative to path.
        /// </summary>
        /// <param name="path">Storage path.</param>
        /// <param name="searchPattern">The search pattern to use.</param>
        /// <param name="recursive">if set to <c>true</c> then subdirectories are checked as well.</param>
        string[] GetFiles(string path, string searchPattern, bool recursive);

        /// <summary>
        /// Gets the name of the assembly from assembly that sits in the specified directory path.
        /// </summary>
        /// <param name="path">The assembly path (including the file name).</param>
        /// <returns>The assembly name.</returns>
        AssemblyName GetAssemblyName(string path);

        /// <param name="path">The assembly path (including the file name).</param>
        Assembly GetAssembly(string path); 
    }
}
