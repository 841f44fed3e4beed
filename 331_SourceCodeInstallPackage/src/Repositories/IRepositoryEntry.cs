using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Install.Package.Repositories
{
    /// <summary>
    /// An Entry in the Registry.
    /// It loosly represents a component in the package.
    /// </summary>
    public interface IRepositoryEntry
    {
        /// <summary>
        /// Name of this entry.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Maps to an XmlNode
        /// </summary>
        /// <returns>XmlNode representing a repostory entry Node.</returns>
        object Save();

        /// <summary>
        /// The execution history of this entry.
        /// </summary>
        EntryHistory EntryHistory { get; set; }

        /// <summary>
        /// Install owners that installed that entry by executing this component.
        /// </summary>
        List<string> EntryOwners { get; set; }

        /// <summary>
        /// Updates the history of the entry.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="version"></param>
        /// <param name="success"></param>
        void UpdateHistory(object item, string version, bool success);
    }
}
