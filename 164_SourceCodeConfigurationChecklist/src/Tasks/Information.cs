/*
 * Adds a checklist item that always validates as a successful, informational result with nothing
 * to repair; its view shows only the information line in blue.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Install.Logging;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class Information : Task
    {
        protected override void OnValidate()
        {
            Log.WriteIndent("Start Validate {0}", GetType().Name);
            new MyResult(this, true);
            Log.WriteUnindent("End Validate {0}", GetType().Name);
        }

        /// <summary>
        /// Repair is empty because the result never allows it.
        /// </summary>
        protected override void OnRepair()
        {
        }
        
        private sealed class MyResult : Result
        {
            public MyResult(Task parent, bool success) : base(parent, true)
            {
                // IsInformation is set with IsSuccess true and IsWarning false, so this result has
                // no warning or repair state.
                IsInformation = true;
                IsSuccess = true;
                IsWarning = false;
                CanRepair = false;
                CanRepairAll = false;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);
                view.CreateText(Resources.Line1Information).ForeColor = System.Drawing.Color.Blue;
                CanRepair = false;
            }
        }
    }
}
