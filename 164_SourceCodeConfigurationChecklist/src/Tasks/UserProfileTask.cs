/*
 * Defines a checklist task whose validate and repair steps do nothing, plus a private result type
 * that reports the outcome it is given. That result turns off repair for the single item but
 * allows the repair-all action.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class UserProfileTask : Task
    {
        protected override void OnValidate()
        {
        }

        protected override void OnRepair()
        {
        }

        // Inner Class
        private class MyResult : Result
        {
            
            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                // Success comes straight from the flag passed to the constructor, and Initialize
                // runs last, after every flag is set.
                IsInformation = false;
                IsSuccess = success;
                CanRepair = false; 
                CanRepairAll = true;
                Initialize();
            }

            public override void GenerateView(Checklist.View.IDataView view)
            {
                base.GenerateView(view);
            }
        }
    }
}
