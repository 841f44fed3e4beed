/*
 * Builds a generated class for an activity escalation rule, adding only the base-supplied
 * ActivityInstance property.
 */
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal sealed class ActivityEscalationRuleCodeGenerator : EscalationRuleCodeGenerator
    {
        public ActivityEscalationRuleCodeGenerator(EscalationRule escalationRule)
            : base(escalationRule, "SourceCode.KO.ActivityEscalationRuleContext")
        {
            Class.Members.Add(ActivityInstanceProperty);
        }
    }
}
