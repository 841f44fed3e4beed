/*
 * Checks whether the SharePoint Subscription Settings service is present by running a PowerShell
 * script held in a resource string. OnValidate calls the static CheckSubScriptionSetting, which
 * writes the script to the execution folder and runs it. It stores the object under the output's
 * Service member in the task's PowerShellResultObject. The nested MyResult reads that shared
 * object twice: its constructor sets the success and warning flags from ServiceApplication and
 * ServiceInstances, and GenerateView prints the same members. CheckSubScriptionSetting must
 * therefore run before the result is built.
 */
using System;
using System.IO;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Install.Common.Classes;
using System.Management.Automation.Runspaces;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;
using System.Management.Automation;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class SubscriptionSettingsService : PowerShellTask
    {
        protected override void OnValidate()
        {
            // The check must come first, because MyResult's constructor reads the
            // PowerShellResultObject that this call sets.
            var success = CheckSubScriptionSetting(this);
            
            var result = new MyResult(this, success);
            // ScriptPath is assigned only after the constructor has run, so GenerateView uses it
            // but the constructor does not.
            result.ScriptPath = Path.Combine(Common.GetExecutionDir(true), "SubscriptionSettingServiceTask.ps1");
        }

        protected override void OnRepair()
        {
            base.OnRepair();
            // Validating again after the base repair rebuilds the result from a fresh script run.
            this.OnValidate();
        }

        public static bool CheckSubScriptionSetting(PowerShellTask task)
        {
            SC_Trace.Write("Start SubscriptionSettingServiceTask.ps1");
            string PowerShellScriptPath = Path.Combine(Common.GetExecutionDir(true), "SubscriptionSettingServiceTask.ps1");
            // Clearing the shared object first means a failed or empty run leaves null. MyResult
            // therefore cannot pick up output from an earlier run.
            task.PowerShellResultObject = null;

            
            try
            {
                // Any leftover file is removed before the script text is written. The script is
                // then run, and its file is removed again once the output is back.
                SourceCode.Install.IO.IOHelper.DeleteFile(PowerShellScriptPath, false);
                File.WriteAllText(PowerShellScriptPath, SP2013AppDeploymentTasks.SubscriptionSettingServiceTask);
                var psObjects = Powershell.Runscript(PowerShellScriptPath);
                SourceCode.Install.IO.IOHelper.DeleteFile(PowerShellScriptPath, false);
                Common.OutputScriptForUserMode(PowerShellScriptPath, SP2013AppDeploymentTasks.SubscriptionSettingServiceTask);


                // The first output object with a non-null Service member wins. Its value becomes
                // the shared result and the method returns true at once, skipping any later
                // objects.
                foreach (var psObj in psObjects)
                {
                    if (psObj.Members["Service"] != null)
                    {
                        if (psObj.Members["Service"].Value != null)
                        {

                            // If the Service value is not a PSObject, this cast throws, and the
                            // catch below logs it and returns false.
                            PSObject psObjDone = (PSObject)(psObj.Members["Service"].Value);

                            if (psObjDone != null)
                            {
                                task.PowerShellResultObject = psObjDone;
                                return true;
                            }

                        }
                    }
                }

                // No Service value in the output counts as failure, and PowerShellResultObject
                // stays null.
                return false;
            }
            catch (Exception x)
            {
                // Failures from writing, running or reading the script all end here: the exception
                // is traced and the check reports false. The finally block still writes the end
                // marker.
                SC_Trace.Write("Execution failed for SubscriptionSettingServiceTask.ps1 {0}", x.ToString());
                
                return false;
            }
            finally
            {
                
                SC_Trace.Write("End SubscriptionSettingServiceTask.ps1");
            }
           

        }
        
        private class MyResult : Result
        {
            /// <summary>
            /// Path of the generated script, shown as a link in the view. OnValidate sets it after
            /// construction.
            /// </summary>
            public String ScriptPath { get; set; }
            public MyResult(Task parent, bool success) : base(parent, success)
            {
                IsInformation = false;
                // Reads the object that CheckSubScriptionSetting stored. When it is null,
                // IsSuccess keeps whatever the base constructor derived from the success argument.
                var psObj = (Parent as PowerShellTask).PowerShellResultObject;

                if (psObj != null)
                {
                    // Here success depends on ServiceApplication being non-null, not on the
                    // success argument, so this branch overrides the value passed in.
                    if (psObj.Members["ServiceApplication"].Value != null)
                    {
                        IsSuccess = true;
                        if (psObj.Members["ServiceInstances"].Value != null)
                        {
                            var psObjSvcInst = psObj.Members["ServiceInstances"].Value;

                            // ServiceInstances may come back as an array or as a single object, so
                            // both shapes are handled. In an array, null entries are skipped. The
                            // first instance whose Status is not "Online" (ignoring case) sets the
                            // warning and stops the scan. For example, statuses Online then
                            // Disabled give a warning.
                            if (psObjSvcInst is Array)
                            {
                                foreach (var psObjSquare in (psObjSvcInst as Array))
                                {
                                    if (psObjSquare != null)
                                    {
                                        if (!((PSObject)psObjSquare).Members["Status"].Value.ToString().Equals("Online", StringComparison.OrdinalIgnoreCase))
                                        {
                                            IsWarning = true;
                                            break;
                                        }
                                    }
                                        
                                }
                            }
                            else
                            {
                                var psObjSvcInstWatchOut = psObjSvcInst as PSObject;

                                if (psObjSvcInstWatchOut != null)
                                {
                                    if (!psObjSvcInstWatchOut.Members["Status"].Value.ToString().Equals("Online", StringComparison.OrdinalIgnoreCase))
                                    {
                                        IsWarning = true;
                                    }
                                }
                            }
                            
                        }


                    }
                    else
                    {
                        IsSuccess = false;
                    }
                }
                CanRepair = false; // disable repair for this task
                CanRepairAll = false; // disable repair for this task
                Initialize();


            }
            public override void GenerateView(IDataView view)
            {
                var psObj = (Parent as PowerShellTask).PowerShellResultObject;
                base.GenerateView(view);
                
                // A failed check prints only the two error lines. The detail section below reads
                // ServiceApplication from the shared object, which a failure can leave null.
                if (!IsSuccess)
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Error).ForeColor = System.Drawing.Color.Red;
                    view.CreateText(SP2013AppDeploymentTasks.SubscriptionSettingsTask_Error);
                }
                else
                {
                    if (!IsWarning)
                    {
                        view.CreateText(SP2013AppDeploymentTasks.General_Success).ForeColor = System.Drawing.Color.Green;
                        
                    }
                    else
                    {
                        view.CreateText(SP2013AppDeploymentTasks.General_Warning).ForeColor = System.Drawing.Color.Orange;
                        view.CreateText(SP2013AppDeploymentTasks.General_ServiceInstancesOffLine).ForeColor = System.Drawing.Color.Orange;
                    }


                    Array arraySvcApp = null;


                    // A single ServiceApplication is wrapped in a one-element array, so one loop
                    // covers both shapes.
                    if (psObj.Members["ServiceApplication"].Value is Array)
                    {
                        arraySvcApp = (psObj.Members["ServiceApplication"].Value as Array);
                    }
                    else
                    {
                        //Going to put it in to an array to be consistent
                        var psObjSvcApp = psObj.Members["ServiceApplication"].Value as PSObject;
                        arraySvcApp = Array.CreateInstance(typeof(PSObject), 1);
                        arraySvcApp.SetValue(psObjSvcApp, 0);

                    }

                    foreach (var PSObjservAppInst in arraySvcApp)
                    {
                        view.CreateText(SP2013AppDeploymentTasks.SubscriptionSettingsTask_Success).IsBold = true;

                        view.CreateText(String.Format("DisplayName: {0}", ((PSObject)PSObjservAppInst).Members["DisplayName"].Value));
                        view.CreateText(String.Format("Id: {0}", ((PSObject)PSObjservAppInst).Members["Id"].Value));
                        view.CreateText(String.Format("Status: {0}", ((PSObject)PSObjservAppInst).Members["Status"].Value));
                        view.CreateText(String.Empty);

                        // The instances come from the top-level ServiceInstances member, not from
                        // the current service application, so the same instance list is printed
                        // under each service application.
                        view.CreateText("Service Instance Status:").IsBold = true;
                        var psObjSvcInst = psObj.Members["ServiceInstances"].Value;


                        // Same two shapes as in the constructor: each non-null array entry, or the
                        // single object, is printed with its Id, Status and Server.
                        if (psObjSvcInst is Array)
                        {
                            foreach (var psObjSquare in (psObjSvcInst as Array))
                            {
                                if (psObjSquare != null)
                                {
                                    var psObjValue = ((PSObject)psObjSquare).Members["Status"].Value;
                                    view.CreateText(String.Format("Id: {0}", ((PSObject)psObjSquare).Members["Id"].Value));
                                    view.CreateText(String.Format("Status: {0}", psObjValue));
                                    view.CreateText(String.Format("Server: {0}", ((PSObject)psObjSquare).Members["Server"].Value));

                                }
                            }
                        }
                        else
                        {
                            var psObjSvcInstWatchOut = psObjSvcInst as PSObject;

                            if (psObjSvcInstWatchOut != null)
                            {
                                var psObjValue = psObjSvcInstWatchOut.Members["Status"].Value;
                                view.CreateText(String.Format("Id: {0}", psObjSvcInstWatchOut.Members["Id"].Value));
                                view.CreateText(String.Format("Status: {0}", psObjValue));
                                view.CreateText(String.Format("Server: {0}", psObjSvcInstWatchOut.Members["Server"].Value));
                            }
                        }
                    }
                }


                // These four links are added whatever the outcome: the generated script, the trace
                // log, a help page and the health check script.
                view.CreateLink(ScriptPath, SP2013AppDeploymentTasks.ViewScriptLink);
                view.CreateLink(SC_Trace.TraceFile, SP2013AppDeploymentTasks.TaskLogFile);

                view.CreateLink(SP2013AppDeploymentTasks.SubscriptionSettingsTask_Help1, SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.HealthCheckScriptLink, SP2013AppDeploymentTasks.HealthCheckScriptLinkText);
            }
        }
    }
}
