/*
 * Shows a fixed, information-only checklist entry listing the permissions needed for SharePoint
 * 2013 app deployment. Validation inspects nothing on the system: it always builds a successful
 * result, and that result has repair turned off. All content comes from SP2013AppDeploymentTasks
 * resource strings, written into the view when the result is asked to render.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Install.Common.Classes;
using System.Management.Automation.Runspaces;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class ExecutionPermissionInfo : Task
    {       
        protected override void OnValidate()
        {
                // The result is built with this task as its parent and is not kept in a local.
                // Success is hard-coded to true because nothing is checked.
                new MyResult(this, true);
        }
        
        protected override void OnRepair()
        {
            
        }
        
        private class MyResult : Result
        {
            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                // Marking the result as information, with both repair flags off, keeps the entry
                // from being shown as passed or failed and from being offered for repair.
                IsInformation = true;
                CanRepair = false; // disable repair for this task
                CanRepairAll = false; // disable repair for this task
                Initialize();
            }
            
            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);
                


                // The base view is generated first. Then the seven permission strings go into one
                // data list, each added with its own resource name as the second argument.
                var SubscriptionSettingsTaskPermList = view.CreateDataList();
                SubscriptionSettingsTaskPermList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Perm1, "ExecutionPermissionInfo_Perm1");
                SubscriptionSettingsTaskPermList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Perm2, "ExecutionPermissionInfo_Perm2");
                SubscriptionSettingsTaskPermList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Perm3, "ExecutionPermissionInfo_Perm3");
                SubscriptionSettingsTaskPermList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Perm4, "ExecutionPermissionInfo_Perm4");
                SubscriptionSettingsTaskPermList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Perm5, "ExecutionPermissionInfo_Perm5");
                SubscriptionSettingsTaskPermList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Perm6, "ExecutionPermissionInfo_Perm6");

                SubscriptionSettingsTaskPermList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Perm7, "ExecutionPermissionInfo_Perm7");
                view.CreateHeader(SP2013AppDeploymentTasks.ExecutionPermissionInfo_ShellAdmin_Header);
                view.CreateText(SP2013AppDeploymentTasks.ExecutionPermissionInfo_ShellAdmin_info);


                // This second data list, with four database role entries, is created after the
                // shell admin header and text. The calls therefore run list, header, text, list,
                // text in that order.
                var SubscriptionSettingsTask2DummyList = view.CreateDataList();
                SubscriptionSettingsTask2DummyList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Shell_DBRole1, "ExecutionPermissionInfo_Shell_DBRole1");
                SubscriptionSettingsTask2DummyList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Shell_DBRole2, "ExecutionPermissionInfo_Shell_DBRole2");
                SubscriptionSettingsTask2DummyList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Shell_DBRole3, "ExecutionPermissionInfo_Shell_DBRole3");
                SubscriptionSettingsTask2DummyList.Add(SP2013AppDeploymentTasks.ExecutionPermissionInfo_Shell_DBRole4, "ExecutionPermissionInfo_Shell_DBRole4");
                
                view.CreateText(SP2013AppDeploymentTasks.ExecutionPermissionInfo_ShellAdmin_info2);
                

                // Both links use the same MoreInfoTechNet text, so the "1. " and "2. " prefixes
                // are what tell them apart.
                view.CreateLink(SP2013AppDeploymentTasks.TestAppCatalogTaskInfoAdminShell2, "1. "+SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.TestAppCatalogTaskInfoAdminShell, "2. " + SP2013AppDeploymentTasks.MoreInfoTechNet);

                view.CreateHeader(SP2013AppDeploymentTasks.ExecutionPermissionInfo_SiteOwner_Header);

                view.CreateText(SP2013AppDeploymentTasks.ExecutionPermissionInfo_SiteOwner_Info1);
            }
        }
    }
}
