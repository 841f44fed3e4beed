/*
 * Exposes a read-only text describing an escalation type.
 */
namespace SourceCode.Workflow.Design.Escalations
{
    public interface IEscalationTypeDescription
    {
        string TypeDescription { get; }
    }
}
