// Stand-in for the managed package framework's names of the project file's properties.
namespace Microsoft.VisualStudio.Project
{
    public static class ProjectFileConstants
    {
        public const string AssemblyName = "AssemblyName";
    }
}
