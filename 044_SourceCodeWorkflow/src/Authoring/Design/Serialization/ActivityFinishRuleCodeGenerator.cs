/*
 * Builds a generated class for an activity finish rule, with context type
 * SourceCode.KO.ActivityFinishRuleContext. It adds the base's ActivityInstance property and a
 * read-write boolean FinishRule forwarding to the context. FinishRule is built once and cached
 * statically.
 */
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal sealed class ActivityFinishRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        private static CodeMemberProperty _finishRuleProperty;

        public ActivityFinishRuleCodeGenerator(ActivityFinishRule actFinishRule)
            : base(actFinishRule, "SourceCode.KO.ActivityFinishRuleContext")
        {
            // Add ActivityInstance property.
            Class.Members.Add(ActivityInstanceProperty);

            // Add FinishRule property.
            if (_finishRuleProperty == null)
            {
                // Adding set statements gives the property a setter, so generated code can both
                // read the context's FinishRule and assign it through ValueExp.
                _finishRuleProperty = CodeGenHelper.CreateProperty("FinishRule", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, true);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "FinishRule");
                _finishRuleProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _finishRuleProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_finishRuleProperty);
        }
    }
}
