/*
 * Describes the summary of a process as listed for users: category, prefix, owner, checkout
 * holder, modification details and version numbers.
 */
using System;

namespace SourceCode.WebDesigner.Process.ProcessObjects.Interfaces
{
    public interface IProcessInfo
    {
        string categoryName { get; set; }
        string projectPrefix { get; set; }
        string FullName { get; set; }
        int ProcessId { get; set; }
        DateTime DateModified { get; set; }
        string Owner { get; set; }
        string CheckedOutBy { get; set; }
        /// <summary>
        /// JsonId is a Guid here, while IProcess exposes JsonId as a string, so values must be
        /// converted when moving between the two.
        /// </summary>
        Guid JsonId { get; set; }
        Guid ClientIdentifier { get; set; }
        int DesignerVersion { get; set; }
        string Json { get; set; }
        string LastModifiedBy { get; set; }
        int MajorNo { get; set; }
        int MinorNo { get; set; }
        string Version { get; set; }
        int CategoryId { get; set; }
        /// <summary>
        /// CategoryId and CategoryFullPath sit alongside categoryName. Nothing in the interface
        /// keeps the three consistent.
        /// </summary>
        string CategoryFullPath { get; set; }
    }
}
