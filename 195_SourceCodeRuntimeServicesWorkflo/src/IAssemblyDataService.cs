using System.Collections.Generic;
using System.IO;

namespace SourceCode.Runtime.Services.Workflow
{
    /// <summary>
    /// Defines a service that handles assembly searching and retrieval.
    /// </summary>
    public interface IAssemblyDataService
    {
        /// <summary>
        /// Searches for assemblies that match the specified search criteria.
        /// </summary>
        /// <param name="procName">The fully qualified process name that references the assembly.</param>
        /// <param name="assemblyName">The assembly name.</param>
        /// <param name="version">The assembly version.</param>
        /// <returns>An assembly collection; otherwise <see langword="null"/> if the retrival process failed.</returns>
        IEnumerable<IAssembly> SearchAssemblies(string procName, string assemblyName, string version);

        /// <summary>
        /// Returns a the specified assembly.
        /// </summary>
        /// <param name="assemblyId">The assembly ID.</param>
        /// <returns>A <see cref="Stream"/>; otherwise <see langword="null"/> if the retrival process failed.</returns>
        Stream GetAssembly(int assemblyId);
    }
}
