/*
 * Checks through a PowerShell script that a user profile service application exists and that its
 * service instances are online, then lists them. CheckUserProfileService writes the embedded
 * script text to a file, runs it and deletes it, then stores the first non-null Service object on
 * the task's PowerShellResultObject. The nested result type reads that shared object twice. Its
 * constructor sets the success and warning flags from the object, and GenerateView prints each
 * application and the instance statuses. Repair performs the base step and then reruns validation
 * to rebuild the result.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class UserProfileTaskServiceApplication : PowerShellTask
    {
        private const string psFileName = "UserProfileTaskServiceApplication.ps1";

        protected override void OnValidate()
        {
            // The script must run first, since the MyResult constructor reads the Service object
            // that this call stores on the task.
            bool success = CheckUserProfileService(this);
            MyResult aRes = new MyResult(this, success);

            // Assigned after construction; GenerateView later turns it into the view-script link.
            aRes.ScriptPath = Path.Combine(Common.GetExecutionDir(true), psFileName);
        }

        protected override void OnRepair()
        {
            // No repair logic of its own: after the base step, validation reruns so that the shown
            // result matches the current state.
            base.OnRepair();

            OnValidate();
        }

        /// <summary>
        /// Returns true once any result object carries a non-null Service value, which it keeps on
        /// the task. Whether that object holds a service application is decided later by the result
        /// constructor. With no such value, or after an exception, it returns false and the stored
        /// object stays null.
        /// </summary>
        public static bool CheckUserProfileService(PowerShellTask task)
        {
            SC_Trace.Write("Start UserProfileTaskServiceApplication.ps1");
            // Path
            string path = Path.Combine(Common.GetExecutionDir(true), psFileName);
            // Cleared before the run so that a failure cannot leave an object from a previous
            // validation.
            task.PowerShellResultObject = null;

            try
            {
                // Removes any file left at the path before the current script text is written.
                SourceCode.Install.IO.IOHelper.DeleteFile(path, false);
                // Write resource file to disk
                File.WriteAllText(path, SP2013AppDeploymentTasks.UserProfileTaskServiceApplication);

                Collection<PSObject> results = Powershell.Runscript(path);
                // Deleted as soon as the run returns. An exception from Runscript skips this
                // delete and goes to the catch block.
                SourceCode.Install.IO.IOHelper.DeleteFile(path, false);

                // ENU: Build Action Script for User to run manually in DevOps - for PowerShell user account
                Common.OutputScriptForUserMode(path, SP2013AppDeploymentTasks.UserProfileTaskServiceApplication);

                // Scanning stops at the first result with a Service value; any later objects are
                // not looked at.
                foreach (PSObject result in results)
                {
                    // A missing member comes back as null, so it is checked before its Value is
                    // read.
                    if (result.Members["Service"] != null && result.Members["Service"].Value != null)
                    {
                        var service = (PSObject)result.Members["Service"].Value;
                        if (service != null)
                        {
                            task.PowerShellResultObject = service;
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // The exception is traced in full and turned into false, and the finally block
                // still logs the end marker.
                SC_Trace.Write("Execution failed forUserProfileTaskServiceApplication.ps1.ps1 {0}", ex.ToString());
                return false;
            }
            finally
            {
                SC_Trace.Write("End UserProfileTaskServiceApplication.ps1");
            }
        }

        // Inner Class
        private class MyResult : Result
        {
            public string ScriptPath { get; set; }

            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                // If no Service object was stored, IsSuccess and IsWarning stay as the base
                // constructor left them.
                this.IsInformation = false;

                var service = (Parent as PowerShellTask).PowerShellResultObject;

                if (service != null)
                {
                    // A non-null ServiceApplication means success, and offline instances can only
                    // add a warning on top of it.
                    if (service.Members["ServiceApplication"].Value != null)
                    {
                        this.IsSuccess = true;

                        if (service.Members["ServiceInstances"].Value != null)
                        {
                            // Instances come back either as one PSObject or as an array of them,
                            // and each shape gets its own status check.
                            object serviceInstances = service.Members["ServiceInstances"].Value;
                            if (serviceInstances is Array)
                            {
                                foreach (PSObject si in serviceInstances as Array)
                                {
                                    // Null elements are skipped by the is test. For example,
                                    // statuses Online, Online, Stopped set the warning at the
                                    // third entry and end the loop.
                                    if (si is PSObject == false) continue;
                                    // The check uses ordinal comparison that ignores case, so any
                                    // spelling of Online in any case counts as online.
                                    if (!((PSObject)si).Members["Status"].Value.ToString().Equals("Online", StringComparison.OrdinalIgnoreCase))
                                    {
                                        this.IsWarning = true;
                                        break;
                                    }
                                }
                            }
                            else if (serviceInstances is PSObject)
                            {
                                if (!((PSObject)serviceInstances).Members["Status"].Value.ToString().Equals("Online", StringComparison.OrdinalIgnoreCase))
                                {
                                    this.IsWarning = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        this.IsSuccess = false;
                    }
                }

                // This result offers no repair, either for the item alone or for repair-all.
                CanRepair = false;
                CanRepairAll = false;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                // The same shared object as in the constructor; the success branch below uses its
                // members with no null check.
                var service = (Parent as PowerShellTask).PowerShellResultObject;

                base.GenerateView(view);

                // On failure only the error text is written, followed by the links.
                if (this.IsSuccess == false)
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Error).ForeColor = Color.Red;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Error);
                }
                else
                {
                    // With every instance online, the green success line and the success text are
                    // shown; otherwise an orange warning names the offline instances.
                    if (this.IsWarning == false)
                    {
                        view.CreateText(SP2013AppDeploymentTasks.General_Success).ForeColor = Color.Green;
                        view.CreateText(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Success);
                    }
                    else
                    {
                        view.CreateText(SP2013AppDeploymentTasks.General_Warning).ForeColor = Color.Orange;
                        view.CreateText(SP2013AppDeploymentTasks.General_ServiceInstancesOffLine).ForeColor = Color.Orange;
                    }

                    Array serviceApplications = null;

                    // A lone service application is placed in a one-element array so the loop
                    // below covers one or many.
                    if (service.Members["ServiceApplication"].Value is Array)
                    {
                        serviceApplications = service.Members["ServiceApplication"].Value as Array;
                    }
                    else
                    {
                        var item = service.Members["ServiceApplication"].Value as PSObject;
                        serviceApplications = Array.CreateInstance(typeof(PSObject), 1);
                        serviceApplications.SetValue(item, 0);
                    }

                    // The bold success text is repeated at the head of each application block.
                    // Every block then prints the full instance list, so two applications and two
                    // instances give four instance entries.
                    foreach (PSObject serviceApp in serviceApplications)
                    {
                        view.CreateText(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Success).IsBold = true;
                        view.CreateText(string.Format("DisplayName: {0}", serviceApp.Members["DisplayName"].Value));
                        view.CreateText(string.Format("Id: {0}", serviceApp.Members["Id"].Value));
                        view.CreateText(string.Format("Status: {0}", serviceApp.Members["Status"].Value));
                        view.CreateText(string.Empty);
                        view.CreateText("Service Instance Status:").IsBold = true;

                        // An array prints each PSObject element, a single PSObject prints once,
                        // and any other value prints no instance lines.
                        object serviceInstances = service.Members["ServiceInstances"].Value; ;
                        if (serviceInstances is Array)
                        {
                            foreach (PSObject result in serviceInstances as Array)
                            {
                                if (result is PSObject)
                                {
                                    object value = ((PSObject)result).Members["Status"].Value;
                                    view.CreateText(string.Format("Id: {0}", ((PSObject)result).Members["Id"].Value));
                                    view.CreateText(string.Format("Status: {0}", value));
                                    view.CreateText(string.Format("Server: {0}", ((PSObject)result).Members["Server"].Value));
                                }
                            }
                        }
                        else if (serviceInstances is PSObject)
                        {
                            object value = ((PSObject)serviceInstances).Members["Status"].Value;
                            view.CreateText(string.Format("Id: {0}", ((PSObject)serviceInstances).Members["Id"].Value));
                            view.CreateText(string.Format("Status: {0}", value));
                            view.CreateText(string.Format("Server: {0}", ((PSObject)serviceInstances).Members["Server"].Value));
                        }
                    }
                }

                // Links are added whatever the outcome: the script, the trace log, four numbered
                // help pages and the health-check script.
                view.CreateLink(ScriptPath, SP2013AppDeploymentTasks.ViewScriptLink);
                view.CreateLink(SC_Trace.TraceFile, SP2013AppDeploymentTasks.TaskLogFile);
                view.CreateLink(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Help, "1." + SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Help1, "2." + SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Help2, "3." + SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Help3, "4." + SP2013AppDeploymentTasks.MoreInfoTechNet);

                view.CreateLink(SP2013AppDeploymentTasks.HealthCheckScriptLink, SP2013AppDeploymentTasks.HealthCheckScriptLinkText);
            }
        }
    }
}
