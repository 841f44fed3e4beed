/*
 * Builds a generated class for an escalation action on an activity, with the base given the
 * context type name SourceCode.KO.ActivityEscalationActionContext. It adds the base's
 * ActivityInstance property, then a get-only Destinations and a read-write Redirect, then
 * ExpireActivity and two GotoActivity overloads. All of them forward to same-named members of the
 * context reached through ContextMemberFieldRefExp. Member objects are built on the first
 * construction and cached in static fields for reuse by later generated classes.
 */
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal sealed class ActivityEscalationActionCodeGenerator : EscalationActionCodeGenerator
    {
        /// <summary>
        /// These static fields belong to this class alone, so _gotoNameArg here is a separate
        /// object from the field of the same name in other generators.
        /// </summary>
        private static CodeMemberProperty _destinationsProperty;
        private static CodeMemberProperty _redirectProperty;
        private static CodeMemberMethod _expireActivityMethod;
        private static CodeMemberMethod _gotoActivityMethod;
        private static CodeMemberMethod _gotoActivityMethod2;
        private static CodeMethodReferenceExpression _gotoActivityMetExpression;
        private static CodeParameterDeclarationExpression _gotoNameArg;

        public ActivityEscalationActionCodeGenerator(EscalationAction escalationAction)
            : base(escalationAction, "SourceCode.KO.ActivityEscalationActionContext")
        {
            // Add Activity Instance Property
            Class.Members.Add(ActivityInstanceProperty);

            // Add Destinations property.
            if (_destinationsProperty == null)
            {
                // Get-only Destinations property: only a getter statement is added, returning the
                // context's Destinations.
                _destinationsProperty = CodeGenHelper.CreateProperty("Destinations", "SourceCode.KO.Destinations", MemberAttributes.Public | MemberAttributes.Final, true, false);
                CodeMethodReturnStatement returnStmt = new CodeMethodReturnStatement(
                    new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Destinations"));

                _destinationsProperty.GetStatements.Add(returnStmt);
            }
            Class.Members.Add(_destinationsProperty);

            // Add Redirect property.
            if (_redirectProperty == null)
            {
                // Redirect is a boolean property here; one field reference serves both the getter
                // and the setter, which assigns ValueExp.
                _redirectProperty = CodeGenHelper.CreateProperty("Redirect", typeof(bool), MemberAttributes.Public | MemberAttributes.Final, true, false);
                CodeFieldReferenceExpression fieldExp = new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Redirect");
                _redirectProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldExp));
                _redirectProperty.SetStatements.Add(new CodeAssignStatement(fieldExp, ValueExp));
            }
            Class.Members.Add(_redirectProperty);

            // Add ExpireActivity method.
            if (_expireActivityMethod == null)
            {
                // ExpireActivity(string name) emits a single call to context.ExpireActivity(name).
                CodeParameterDeclarationExpression nameArg = new CodeParameterDeclarationExpression(typeof(string), "name");

                _expireActivityMethod = CodeGenHelper.CreateMethod("ExpireActivity", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { nameArg });
                CodeMethodReferenceExpression methodExp = new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "ExpireActivity");
                _expireActivityMethod.Statements.Add(new CodeMethodInvokeExpression(methodExp,
                    new CodeArgumentReferenceExpression("name")));
            }
            Class.Members.Add(_expireActivityMethod);

            // Add GotoActivity methods (2)
            // GotoActivity (string)
            if (_gotoActivityMethod == null)
            {
                // Only reached while _gotoActivityMethod is still null; the second overload below
                // reuses this declaration as its first parameter.
                if (_gotoNameArg == null)
                {
                    _gotoNameArg = new CodeParameterDeclarationExpression(typeof(string), "name");
                }
                _gotoActivityMethod = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { _gotoNameArg });
                // Stored statically because the two-argument overload reuses it, so that block
                // must run after this one.
                _gotoActivityMetExpression = new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "GotoActivity");
                _gotoActivityMethod.Statements.Add(
                    new CodeMethodInvokeExpression(_gotoActivityMetExpression,
                    new CodeArgumentReferenceExpression("name")));
            }
            Class.Members.Add(_gotoActivityMethod);

            // GotoActivity (string, bool)
            if (_gotoActivityMethod2 == null)
            {
                // The second parameter is expireAll, so GotoActivity(name, true) emits
                // context.GotoActivity(name, expireAll).
                CodeParameterDeclarationExpression expireAllArg = new CodeParameterDeclarationExpression(typeof(bool), "expireAll");
                _gotoActivityMethod2 = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { _gotoNameArg, expireAllArg });
                _gotoActivityMethod2.Statements.Add(
                    new CodeMethodInvokeExpression(_gotoActivityMetExpression,
                    new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("expireAll")));
            }
            Class.Members.Add(_gotoActivityMethod2);
        }
    }
}
