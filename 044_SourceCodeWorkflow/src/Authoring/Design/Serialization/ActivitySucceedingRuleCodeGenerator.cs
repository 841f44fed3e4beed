/*
 * Builds a generated class for a succeeding rule, with context type
 * SourceCode.KO.SucceedingRuleContext. It adds the base's ActivityInstance property and a
 * read-write boolean SucceedingRule forwarding to the context. SucceedingRule is built once and
 * cached statically.
 */
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal sealed class ActivitySucceedingRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        private static CodeMemberProperty _sucRuleProperty;

        public ActivitySucceedingRuleCodeGenerator(SucceedingRule succeedingRule)
            : base(succeedingRule, "SourceCode.KO.SucceedingRuleContext")
        {
            // Add ActivityInstance property.
            Class.Members.Add(ActivityInstanceProperty);

            // Add SucceedingRule property.
            if (_sucRuleProperty == null)
            {
                // The getter returns the context's SucceedingRule and the setter assigns ValueExp
                // to it, so generated rule code can read and set the result.
                _sucRuleProperty = CodeGenHelper.CreateProperty("SucceedingRule", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, true);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "SucceedingRule");
                _sucRuleProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _sucRuleProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_sucRuleProperty);
        }
    }
}
