/*
 * Three data field scopes numbered 1 to 3; none of them is 0.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum DataFieldScope
    {
        process = 1,
        environment = 2,
        destination = 3
    }
}
