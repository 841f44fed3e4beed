/*
 * A checklist task whose validate and repair hooks do nothing, plus a nested result type that
 * records a supplied success flag as a non-informational outcome that offers no repair.
 */
using SourceCode.Install.Common.Helpers;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;


namespace SourceCode.Configuration.Checklist.Tasks
{
    class Server2ServerHighTrust : Model.Task
    {
        protected override void OnValidate() { }
        protected override void OnRepair() { }

        private class MyResult : Model.Result
        {
            /// <summary>
            /// The success flag goes to the base constructor and is then set again on IsSuccess
            /// before Initialize runs.
            /// </summary>
            public MyResult(Model.Task parent, bool success) : base(parent, success)
            {
                this.IsInformation = false;
                base.IsSuccess = success;
                this.CanRepair = false;
                this.CanRepairAll = false;
                this.Initialize();
            }

            public override void GenerateView(View.IDataView view)
            {
                base.GenerateView(view);
            }
        }
    }
}
