/*
 * Return types for smart object escalation; None is 0 and is the default value.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum SmartObjectEscalationActionReturnTypes { None = 0, DataFields = 1, Reference = 2 }
}
