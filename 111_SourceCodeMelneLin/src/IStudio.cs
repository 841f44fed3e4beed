/*
 * Contract for a host holding a settable K2ApplicationManager instance.
 */
using SourceCode.Workflow.Design;

namespace SourceCode.MelneLin
{
    public interface IStudio
    {
        K2ApplicationManager ApplicationManager { get; set; }
    }
}
