/*
 * Four port directions numbered 1 to 4, starting from bottomPorts.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    public enum PortDirections
    {
        bottomPorts = 1,
        topPorts = 2,
        rightPorts = 3,
        leftPorts = 4
    }
}
