/*
 * Defines an artefact tree whose nodes hold named, numbered children, and a runtime result
 * extending it with folio, line and activity results.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    public interface IViewflowArtefact
    {
        string Name { get; set; }

        int InternalId { get; set; }

        List<IViewflowArtefact> Children { get; }
    }

    public interface IViewflowResult : IRuntimeResult
    {
        string Folio { get; }

        List<LineResult> LineResults { get; }

        List<ActivityResult> ActivityResults { get; }
    }
}
