/*
 * Builds a generated class for an activity start rule, with context type
 * SourceCode.KO.StartRuleContext. It adds the base's ActivityInstance property and five
 * SetStartRule overloads. Each overload forwards its arguments, in the same order, to the
 * context's SetStartRule. All parameter declarations, argument references and the method reference
 * are created together in the first block. The remaining overloads reuse them, and the five
 * methods are cached in static fields after the first construction.
 */
using System;
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    internal sealed class ActivityStartRuleCodeGenerator : ExecutableItemCodeGenerator
    {
        /// <summary>
        /// Static caches, all null before the first constructor call and all filled during it.
        /// </summary>
        private static CodeMemberMethod _setStartMethod1;
        private static CodeMemberMethod _setStartMethod2;
        private static CodeMemberMethod _setStartMethod3;
        private static CodeMemberMethod _setStartMethod4;
        private static CodeMemberMethod _setStartMethod5;

        public ActivityStartRuleCodeGenerator(StartRule startRule)
            : base(startRule, "SourceCode.KO.StartRuleContext")
        {
            // Add ActivityInstance property.
            Class.Members.Add(ActivityInstanceProperty);

            // Add SetStartRule methods (5)

            // SetStartRule(date)
            CodeParameterDeclarationExpression dateParam = null,
                daysParam = null,
                hoursParam = null,
                minutesParam = null,
                secondsParam = null,
                zoneParam = null;
            CodeArgumentReferenceExpression dateArg = null,
                daysArg = null,
                hoursArg = null,
                minutesArg = null,
                secondsArg = null,
                zoneArg = null;
            CodeMethodReferenceExpression methodSnstance = null;

            if (_setStartMethod1 == null)
            {
                // The parameter objects are shared across overloads, so the date, days, hours,
                // minutes and seconds declarations appear in several generated signatures.
                dateParam = new CodeParameterDeclarationExpression(typeof(DateTime), "date");
                daysParam = new CodeParameterDeclarationExpression(typeof(int), "days");
                hoursParam = new CodeParameterDeclarationExpression(typeof(int), "hours");
                minutesParam = new CodeParameterDeclarationExpression(typeof(int), "minutes");
                secondsParam = new CodeParameterDeclarationExpression(typeof(int), "seconds");
                zoneParam = new CodeParameterDeclarationExpression(typeof(string), "availabilityZone");

                // Argument references are by name and must match the parameter names above, e.g.
                // "availabilityZone" for zoneParam.
                dateArg = new CodeArgumentReferenceExpression("date");
                daysArg = new CodeArgumentReferenceExpression("days");
                hoursArg = new CodeArgumentReferenceExpression("hours");
                minutesArg = new CodeArgumentReferenceExpression("minutes");
                secondsArg = new CodeArgumentReferenceExpression("seconds");
                zoneArg = new CodeArgumentReferenceExpression("availabilityZone");

                // One reference to the context's SetStartRule is used by all five overloads.
                methodSnstance = new CodeMethodReferenceExpression(ContextMemberFieldRefExp, "SetStartRule");

                _setStartMethod1 = CodeGenHelper.CreateMethod("SetStartRule", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { dateParam });

                _setStartMethod1.Statements.Add(new CodeMethodInvokeExpression(methodSnstance, dateArg));
            }
            Class.Members.Add(_setStartMethod1);

            // SetStartRule (date, days, hours, minutes, seconds)
            if (_setStartMethod2 == null)
            {
                // Full date-plus-offset form: SetStartRule(date, 1, 2, 0, 0) emits
                // context.SetStartRule(date, days, hours, minutes, seconds) with those values.
                _setStartMethod2 = CodeGenHelper.CreateMethod("SetStartRule", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { dateParam, daysParam, hoursParam, minutesParam, secondsParam });

                _setStartMethod2.Statements.Add(new CodeMethodInvokeExpression(methodSnstance, dateArg, daysArg, hoursArg, minutesArg, secondsArg));
            }
            Class.Members.Add(_setStartMethod2);

            // SetStartRule (days, hours, minutes, seconds)
            if (_setStartMethod3 == null)
            {
                // Offset-only form without a date: days, hours, minutes, seconds.
                _setStartMethod3 = CodeGenHelper.CreateMethod("SetStartRule", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { daysParam, hoursParam, minutesParam, secondsParam });

                _setStartMethod3.Statements.Add(new CodeMethodInvokeExpression(methodSnstance, daysArg, hoursArg, minutesArg, secondsArg));
            }
            Class.Members.Add(_setStartMethod3);

            // SetStartRule (date, days, hours, minutes, seconds, availability zone)
            if (_setStartMethod4 == null)
            {
                // Same as the five-argument date form with availabilityZone appended as a string
                // last.
                _setStartMethod4 = CodeGenHelper.CreateMethod("SetStartRule", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { dateParam, daysParam, hoursParam, minutesParam, secondsParam, zoneParam });

                _setStartMethod4.Statements.Add(new CodeMethodInvokeExpression(methodSnstance, dateArg, daysArg, hoursArg, minutesArg, secondsArg, zoneArg));
            }
            Class.Members.Add(_setStartMethod4);

            // SetStartRule (days, hours, minutes, seconds, availability zone)
            if (_setStartMethod5 == null)
            {
                // Offset-only form with availabilityZone appended, giving the fifth distinct
                // signature.
                _setStartMethod5 = CodeGenHelper.CreateMethod("SetStartRule", MemberAttributes.Public | MemberAttributes.Final,
                    new CodeParameterDeclarationExpression[] { daysParam, hoursParam, minutesParam, secondsParam, zoneParam });

                _setStartMethod5.Statements.Add(new CodeMethodInvokeExpression(methodSnstance, daysArg, hoursArg, minutesArg, secondsArg, zoneArg));
            }
            Class.Members.Add(_setStartMethod5);
        }
    }
}
