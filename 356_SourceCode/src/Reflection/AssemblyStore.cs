/*
 * Implements IAssemblyStore over System.IO.Directory and reflection loading; the constructor is
 * private, so the single Default instance is shared.
 */
#region Imports

using System.IO;
using System.Reflection;

#endregion

namespace SourceCode.Reflection
{
    internal class AssemblyStore : IAssemblyStore
    {
        public static IAssemblyStore Default { get; } = new AssemblyStore();

        private AssemblyStore()
        {
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public string[] GetDirectories(string path, string searchPattern, bool recursive)
        {
            // The recursive flag chooses between searching all subdirectories and the top level
            // only.
            return Directory.GetDirectories(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public string[] GetFiles(string path, string searchPattern, bool recursive)
        {
            return Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public AssemblyName GetAssemblyName(string path)
        {
            return AssemblyName.GetAssemblyName(path);
        }

        public Assembly GetAssembly(string path)
        {
            // Assembly.LoadFrom loads the file by its path into the load-from context.
            return Assembly.LoadFrom(path);
        }
    }
}
