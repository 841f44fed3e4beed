namespace SourceCode.Runtime.Services.Workflow
{
    /// <summary>
    /// Defines the structure of a managed assembly.
    /// </summary>
    public interface IAssembly
    {
        /// <summary>
        /// Gets the assembly ID.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the assembly name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the name of the assembly's process.
        /// </summary>
        string ProcessName { get; }

        /// <summary>
        /// Gets the version of the assemblies process.
        /// </summary>
        int ProcessVersion { get; }
    }
}
