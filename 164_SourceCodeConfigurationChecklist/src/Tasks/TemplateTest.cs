/*
 * Skeleton checklist task whose validation always reports success, with a result type that picks
 * pass or warning text from that outcome. Repair does no work of its own and only validates again.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using System.Drawing;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class TemplateTest : Task
    {
        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start Validate {0}", GetType().Name);
            // The outcome is fixed: true here gives MyResult IsSuccess true and IsWarning false,
            // so the view takes the pass branch.
            var result = true;
            var r = new MyResult(this, result);
            SC_Trace.WriteUnindent("End Validate {0}", GetType().Name);
        }

        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start Repair {0}", GetType().Name);
            // Calls the base Validate, so repair changes nothing and the outcome is worked out
            // again.
            Validate();
            SC_Trace.WriteUnindent("End Repair {0}", GetType().Name);
        }

        private sealed class MyResult : Result
        {
            /// <summary>
            /// The base always receives true, and the success argument only sets IsSuccess and
            /// IsWarning, which are always opposites.
            /// </summary>
            public MyResult(Task parent, bool success)
                : base(parent, true)
            {
                IsInformation = false;
                IsSuccess = success;
                IsWarning = !success;
                CanRepair = true;
                CanRepairAll = true;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                if (IsWarning)
                {
                    view.CreateText(Properties.Resources.Line1Warning).ForeColor = Color.OrangeRed;
                    view.CreateText(@"Use TaskResources.Whatever for string to put here, do not use a hard coded string like this one");
                    // CanRepair is set again while drawing, so repair is offered on a warning and
                    // withdrawn on a pass.
                    CanRepair = true;
                }
                else // it passed
                {
                    view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;
                    view.CreateText(@"Use TaskResources.Whatever for string to put here, do not use a hard coded string like this one");
                    CanRepair = false;
                }
            }
        }
    }
}
