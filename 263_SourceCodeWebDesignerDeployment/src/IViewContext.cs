/*
 * Exposes a shapes view and a process view, both readable and writable.
 */
using SourceCode.Workflow.Design;
using System.Net.Http;

namespace SourceCode.WebDesigner.Deployment
{
    public interface IViewContext
    {
        ShapesView ShapesView { get; set; }
        ProcessView ProcessView { get; set; }
    }
}
