/*
 * Checks through a PowerShell script that the user profile service holds enumerated users, and
 * reports the counts. Validation writes the embedded script text to a file beside the executable,
 * runs it and deletes it. It keeps the first returned Service object on the task's
 * PowerShellResultObject, which is the state the nested result type later reads. The result
 * constructor decides success from that object and its three user counts. GenerateView renders
 * status text, counts and help links from the same object, so EnumerateUserProfileService must run
 * before the result is built.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class UserProfileTaskEnumerate : PowerShellTask
    {
        private const string psFileName = "UserProfileTaskEnumerate.ps1";

        protected override void OnValidate()
        {
            // The script run stores its Service object on this task before the result is created,
            // because the MyResult constructor reads it.
            bool success = EnumerateUserProfileService(this);
            MyResult aRes = new MyResult(this, success);

            // ScriptPath is filled only after the constructor has returned. GenerateView reads it
            // for the script link.
            aRes.ScriptPath = Path.Combine(Common.GetExecutionDir(true), psFileName);
        }

        protected override void OnRepair()
        {
        }

        /// <summary>
        /// Returns true only when a result object carries a non-null Service whose
        /// UserProfileService member has a value. The Service object is stored on the task as soon
        /// as it is found, so it can be set even when false is returned, for example when
        /// UserProfileService is null. Any exception from writing or running the script is traced
        /// and becomes false.
        /// </summary>
        public static bool EnumerateUserProfileService(PowerShellTask task)
        {
            // Cleared first so that an object from an earlier run cannot carry over into this
            // result when the script yields nothing.
            task.PowerShellResultObject = null;
            SC_Trace.Write("Start UserProfileTaskEnumerate.ps1");
            // Path
            string aPath = Path.Combine(Common.GetExecutionDir(true), psFileName);

            try
            {
                // Any leftover file at the path is removed before the current script text is
                // written there.
                SourceCode.Install.IO.IOHelper.DeleteFile(aPath, false);
                // Write resource file to disk
                File.WriteAllText(aPath, SP2013AppDeploymentTasks.UserProfileTaskEnumerate);

                Collection<PSObject> results = Powershell.Runscript(aPath);
                // Removed once the run returns. If Runscript throws, control jumps to the catch
                // block and this delete is skipped.
                SourceCode.Install.IO.IOHelper.DeleteFile(aPath, false);

                // ENU: Build Action Script for User to run manually in DevOps - for PowerShell user account
                Common.OutputScriptForUserMode(aPath, SP2013AppDeploymentTasks.UserProfileTaskEnumerate);

                // Only the first result whose Service member exists and has a value is used. The
                // break below ends the scan after it even when UserProfileService is empty.
                foreach (PSObject result in results)
                {
                    // Members returns null for a name it does not hold, so both checks are needed
                    // before reading Value.
                    if (result.Members["Service"] != null && result.Members["Service"].Value != null)
                    {
                        var service = (PSObject)result.Members["Service"].Value;
                        if (service != null)
                        {
                            task.PowerShellResultObject = service;

                            var propInfo = (result.Members["Service"].Value as PSObject).Members["UserProfileService"];
                            if (propInfo != null)
                            {
                                if (propInfo.Value != null)
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // The full exception text goes to the trace, and false sends the result down its
                // warning path.
                SC_Trace.Write("Execution failed for UserProfileTaskEnumerate.ps1 {0}", ex.ToString());
                return false;
            }
            finally
            {
                // Runs on every exit, including the early return inside the loop.
                SC_Trace.Write("End UserProfileTaskEnumerate.ps1");
            }
        }

        // Inner Class
        private class MyResult : Result
        {
            /// <summary>
            /// Path of the script file, shown as a link in the view; OnValidate sets it after
            /// construction.
            /// </summary>
            public string ScriptPath { get; set; }

            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                // Flags start false. Success then needs both a true script result and at least one
                // non-zero user count; for example, counts 0, 0, 3 pass, while 0, 0, 0 fail.
                bool preSuccess = success;
                this.IsInformation = false;
                this.IsSuccess = false;
                this.IsWarning = false;

                if (preSuccess)
                {
                    // Parent is the PowerShellTask whose PowerShellResultObject
                    // EnumerateUserProfileService filled in.
                    var service = (Parent as PowerShellTask).PowerShellResultObject;
                    if (service != null)
                    {
                        this.IsSuccess = true;
                        // Each count is parsed from the member's text, and int.Parse throws
                        // FormatException for text that is not an integer.
                        int userCountWindows = int.Parse(service.Members["WindowsCount"].Value.ToString());
                        int userCountForms = int.Parse(service.Members["FormsCount"].Value.ToString());
                        int userCountTrusted = int.Parse(service.Members["TrustedCount"].Value.ToString());
                        if (userCountWindows == 0 && userCountForms == 0 && userCountTrusted == 0)
                        {
                            this.IsSuccess = false;
                        }
                    }
                }
                else
                {
                    // A false flag means an exception, no Service object, or a Service without
                    // UserProfileService, and all three are shown as a warning.
                    this.IsWarning = true;
                }

                // No repair is offered for this check, either singly or through repair-all.
                CanRepair = false;
                CanRepairAll = false;
                Initialize();
            }

            /// <summary>
            /// Writes the Windows, forms and trusted user counts as three bold lines, each put into
            /// its resource template with the invariant culture.
            /// </summary>
            private void ShowCounts(IDataView view, PSObject service)
            {
                int userCountWindows = int.Parse(service.Members["WindowsCount"].Value.ToString());
                view.CreateText(string.Format(CultureInfo.InvariantCulture, SP2013AppDeploymentTasks.UserProfileEnumerateTask_WindowsUserCount, userCountWindows)).IsBold = true;

                int userCountForms = int.Parse(service.Members["FormsCount"].Value.ToString());
                view.CreateText(string.Format(CultureInfo.InvariantCulture, SP2013AppDeploymentTasks.UserProfileEnumerateTask_FormsUserCount, userCountForms)).IsBold = true;

                int userCountTrusted = int.Parse(service.Members["TrustedCount"].Value.ToString());
                view.CreateText(string.Format(CultureInfo.InvariantCulture, SP2013AppDeploymentTasks.UserProfileEnumerateTask_TrustedUserCount, userCountTrusted)).IsBold = true;
            }

            public override void GenerateView(IDataView view)
            {
                var service = (Parent as PowerShellTask).PowerShellResultObject;
                base.GenerateView(view);

                // The warning block does not exclude the blocks below. For example, a Service
                // object without UserProfileService gives IsWarning true and IsSuccess false, so
                // the view shows the warning, then the error text and the counts.
                if (this.IsWarning)
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Warning).ForeColor = Color.Orange;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Error).IsBold = true;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Error_Help);
                }

                // With no Service object there is nothing more to show, so the script and help
                // links are left out as well.
                if (service == null)
                    return;

                if (this.IsSuccess)
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Success).ForeColor = Color.Green;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Success).IsBold = true;

                    ShowCounts(view, service);
                }
                else
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Error).ForeColor = Color.Red;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Warning).IsBold = true;

                    // The timeout hint appears when UPEnumTimeOutError parses to 1; any other
                    // integer leaves it out.
                    int timeoutPhotoString = int.Parse(service.Members["UPEnumTimeOutError"].Value.ToString());
                    int timeoutProfileString = int.Parse(service.Members["UPEnumTimeOutError"].Value.ToString());
                    if (timeoutPhotoString == 1 || timeoutProfileString == 1)
                    {
                        view.CreateText(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Timeout_Warning);
                    }

                    ShowCounts(view, service);
                }

                // Added after either branch: the script file, the trace log, three numbered help
                // links and the health-check script.
                view.CreateLink(ScriptPath, SP2013AppDeploymentTasks.ViewScriptLink);
                view.CreateLink(SC_Trace.TraceFile, SP2013AppDeploymentTasks.TaskLogFile);
                view.CreateLink(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Help, "1." + SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Help1, "2." + SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.UserProfileEnumerateTask_Help2, "3." + SP2013AppDeploymentTasks.MoreInfoTechNet);

                view.CreateLink(SP2013AppDeploymentTasks.HealthCheckScriptLink, SP2013AppDeploymentTasks.HealthCheckScriptLinkText);
            }
        }
    }
}
