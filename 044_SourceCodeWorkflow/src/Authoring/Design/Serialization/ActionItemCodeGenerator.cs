/*
 * Builds the CodeDOM members of a generated class for an action item, with the base given the
 * context type name SourceCode.KO.ClientEventActionContext. Each generated property or method
 * forwards to the same-named member reached through the base class's ContextMemberFieldRefExp.
 * Every member object is built once, on the first construction, and kept in a static field. Later
 * constructions add those same instances to their own Class.Members instead of rebuilding them.
 * The three GotoActivity blocks share parameter declarations and one method reference, so they
 * must run in the order written.
 */
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal sealed class ActionItemCodeGenerator : ExecutableItemCodeGenerator
    {
        /// <summary>
        /// Static caches that stay null until the first constructor call fills them; from then on
        /// every class this generator produces receives these exact objects.
        /// </summary>
        private static CodeMemberProperty _actionNameProperty;
        private static CodeMemberProperty _eventProperty;
        private static CodeMemberMethod _updateMethod;
        private static CodeMemberMethod _finishMethod;
        private static CodeMemberMethod _releaseMethod;
        private static CodeMemberMethod _gotoActivityMethod;
        private static CodeMemberMethod _gotoActivityMethod2;
        private static CodeMemberMethod _gotoActivityMethod3;
        private static CodeMemberMethod _redirectMethod;
        private static CodeMemberProperty _wlSlotProperty;
        private static CodeMemberMethod _sleepMethod;
        /// <summary>
        /// These three are building blocks rather than members of the generated class: they are
        /// created while building the first GotoActivity overload and reused by the other two.
        /// </summary>
        private static CodeParameterDeclarationExpression _gotoNameArg;
        private static CodeParameterDeclarationExpression _gotoSyncArg;
        private static CodeMethodReferenceExpression _invokeGotoMethodExp;

        public ActionItemCodeGenerator(ActionItem item)
            : base(item, "SourceCode.KO.ClientEventActionContext")
        {
            // Members appear in the generated class in the order they are added, starting with the
            // two properties the base class supplies.
            Class.Members.Add(ActivityInstanceDestinationProperty);
            Class.Members.Add(SerialNumberProperty);

            // Add Event property.
            if (_eventProperty == null)
            {
                // Get-only Event property whose type is given by name as SourceCode.KO.Event
                // rather than by typeof; its getter returns the context's Event member.
                _eventProperty = CodeGenHelper.CreateProperty("Event", "SourceCode.KO.Event", MemberAttributes.Public | MemberAttributes.Final, true, false);
                _eventProperty.GetStatements.Add(
                    new CodeMethodReturnStatement(
                    new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "Event")));
            }
            Class.Members.Add(_eventProperty);

            // Add ActionName property.
            if (_actionNameProperty == null)
            {
                // Get-only string property whose getter returns the context's ActionName member.
                _actionNameProperty = CodeGenHelper.CreateProperty("ActionName", typeof(string), MemberAttributes.Public | MemberAttributes.Final, true, false);
                _actionNameProperty.GetStatements.Add(
                    new CodeMethodReturnStatement(
                    new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "ActionName")));
            }
            Class.Members.Add(_actionNameProperty);

            // Add Update method.
            if (_updateMethod == null)
            {
                // Update, Finish and Release are parameterless methods whose single statement
                // calls the context method of the same name; the call is emitted as an expression
                // statement, so any return value is discarded.
                _updateMethod = CodeGenHelper.CreateMethod("Update", MemberAttributes.Public | MemberAttributes.Final);
                _updateMethod.Statements.Add(
                    new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "Update")));
            }
            Class.Members.Add(_updateMethod);

            // Add Finish method.
            if (_finishMethod == null)
            {
                _finishMethod = CodeGenHelper.CreateMethod("Finish", MemberAttributes.Public | MemberAttributes.Final);
                _finishMethod.Statements.Add(
                    new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "Finish")));
            }
            Class.Members.Add(_finishMethod);

            // Add Release method.

            if (_releaseMethod == null)
            {
                _releaseMethod = CodeGenHelper.CreateMethod("Release", MemberAttributes.Public | MemberAttributes.Final);
                _releaseMethod.Statements.Add(
                    new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "Release")));
            }
            Class.Members.Add(_releaseMethod);

            // Add GotoActivity methods (3).

            // GotoActivity (string)
            if (_gotoActivityMethod == null)
            {
                // Created only in this block, so the two- and three-argument overloads below
                // depend on it having run first; the same declaration object sits in all three
                // parameter lists.
                _gotoNameArg = new CodeParameterDeclarationExpression(typeof(string), "name");
                _gotoActivityMethod = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { _gotoNameArg });
                // One reference to the context's GotoActivity serves all three overloads, so each
                // emits a call such as context.GotoActivity(name, sync) that differs only in its
                // arguments.
                _invokeGotoMethodExp = new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "GotoActivity");
                // The argument is referenced by the string "name", which must match the parameter
                // declared above for the generated code to compile.
                CodeMethodInvokeExpression invokeGotoExp = new CodeMethodInvokeExpression(_invokeGotoMethodExp,
                    new CodeArgumentReferenceExpression("name"));
                _gotoActivityMethod.Statements.Add(invokeGotoExp);
            }
            Class.Members.Add(_gotoActivityMethod);

            // GotoActivity (string, bool)
            if (_gotoActivityMethod2 == null)
            {
                // Kept in a static field because the three-argument overload below reuses it after
                // name.
                _gotoSyncArg = new CodeParameterDeclarationExpression(typeof(bool), "sync");
                _gotoActivityMethod2 = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { _gotoNameArg, _gotoSyncArg });
                _gotoActivityMethod2.Statements.Add(
                    new CodeMethodInvokeExpression(_invokeGotoMethodExp,
                    new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("sync")));
            }
            Class.Members.Add(_gotoActivityMethod2);

            // GotoActivity (string, bool, bool)
            if (_gotoActivityMethod3 == null)
            {
                // A local is enough here, since only this overload declares expireAll; the call
                // passes name, sync and expireAll in that order.
                CodeParameterDeclarationExpression expireAllArg = new CodeParameterDeclarationExpression(typeof(bool), "expireAll");
                _gotoActivityMethod3 = CodeGenHelper.CreateMethod("GotoActivity", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { _gotoNameArg, _gotoSyncArg, expireAllArg });
                _gotoActivityMethod3.Statements.Add(
                    new CodeMethodInvokeExpression(_invokeGotoMethodExp,
                    new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("sync"), new CodeArgumentReferenceExpression("expireAll")));
            }
            Class.Members.Add(_gotoActivityMethod3);

            // Add Redirect method.
            if (_redirectMethod == null)
            {
                // Redirect takes one string parameter, user, and passes it straight to the
                // context's Redirect.
                CodeParameterDeclarationExpression userArg = new CodeParameterDeclarationExpression(typeof(string), "user");

                _redirectMethod = CodeGenHelper.CreateMethod("Redirect", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { userArg });
                CodeMethodInvokeExpression invokeRedirectExp = new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "Redirect"),
                    new CodeArgumentReferenceExpression("user"));
                _redirectMethod.Statements.Add(invokeRedirectExp);
            }
            Class.Members.Add(_redirectMethod);

            // Add WorklistSlot property.
            if (_wlSlotProperty == null)
            {
                // Get-only property typed by name as SourceCode.KO.Slot, returning the context's
                // WorklistSlot member.
                _wlSlotProperty = CodeGenHelper.CreateProperty("WorklistSlot", "SourceCode.KO.Slot", MemberAttributes.Public | MemberAttributes.Final, true, false);
                _wlSlotProperty.GetStatements.Add(
                    new CodeMethodReturnStatement(
                    new CodeFieldReferenceExpression(ContextMemberFieldRefExp, "WorklistSlot")));
            }
            Class.Members.Add(_wlSlotProperty);

            // Add Sleep method.
            if (_sleepMethod == null)
            {
                // Sleep(bool flag, int seconds) forwards both arguments in declaration order, e.g.
                // Sleep(true, 30) emits context.Sleep(flag, seconds) with those values.
                CodeParameterDeclarationExpression flagArg = new CodeParameterDeclarationExpression(typeof(bool), "flag");
                CodeParameterDeclarationExpression secondsArg = new CodeParameterDeclarationExpression(typeof(int), "seconds");

                _sleepMethod = CodeGenHelper.CreateMethod("Sleep", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { flagArg, secondsArg });
                CodeMethodReferenceExpression sleepExp = new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "Sleep");
                CodeArgumentReferenceExpression flagRef = new CodeArgumentReferenceExpression("flag");
                CodeArgumentReferenceExpression secondsRef = new CodeArgumentReferenceExpression("seconds");

                _sleepMethod.Statements.Add(
                    new CodeMethodInvokeExpression(sleepExp,
                    flagRef, secondsRef));
            }
            Class.Members.Add(_sleepMethod);
        }
    }
}
