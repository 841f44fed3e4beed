/*
 * Builds a generated class for a preceding rule, with context type
 * SourceCode.KO.PrecedingRuleContext. It adds a read-write boolean PrecedingRule property
 * forwarding to the context, built once and cached statically.
 */
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal sealed class ActivityPrecedingRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        private static CodeMemberProperty _precRuleProperty;

        public ActivityPrecedingRuleCodeGenerator(PrecedingRule precedingRule)
            : base(precedingRule, "SourceCode.KO.PrecedingRuleContext")
        {
            // Add PrecedingRule property.
            if (_precRuleProperty == null)
            {
                _precRuleProperty = CodeGenHelper.CreateProperty("PrecedingRule", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, true);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "PrecedingRule");
                _precRuleProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _precRuleProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            // PrecedingRule is added before ActivityInstance here, the reverse of the sibling
            // generators, so it comes first in the generated class.
            Class.Members.Add(_precRuleProperty);

            // Add ActivityInstance property.
            Class.Members.Add(ActivityInstanceProperty);
        }
    }
}
