/*
 * Describes the editable state of one process: identity, owner, JSON body, status, lock holder,
 * save date and version numbers. Every member is a settable property.
 */
using System;

namespace SourceCode.WebDesigner.Process.ProcessObjects.Interfaces
{
    public interface IProcess
    {
        int? DesignerVersion { get; set; }
        int? Status { get; set; }
        string ProcessJson { get; set; }
        string JsonId { get; set; }
        int? Limit { get; set; }
        string Owner { get; set; }
        int? ProcessId { get; set; }
        string ProcessName { get; set; }
        DateTime? SaveDate { get; set; }
        bool isSmartActionsEnabled { get; set; }
        byte[] Kprx { get; set; }
        string LockedBy { get; set; }
        Guid ClientIdentifier { get; set; }
        int MajorNo { get; set; }
        int MinorNo { get; set; }
        /// <summary>
        /// Version sits beside MajorNo and MinorNo. The interface does not tie them together, but
        /// Process derives Version from the two numbers.
        /// </summary>
        string Version { get; set; }
    }
}
