/*
 * Common runtime result fields: identity, names, completion flag, integer status, and start and
 * finish times.
 */
using System;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    public interface IRuntimeResult
    {
        string Id { get; set; }
        string Name { get; set; }
        string DisplayName { get; set; }
        bool Complete { get; set; }
        int Status { get; set; }
        DateTime StartDate { get; set; }
        DateTime FinishDate { get; set; }
    }
}
