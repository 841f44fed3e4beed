/*
 * Checks that the user profile configuration is reachable and lists its synchronization
 * connections by writing a PowerShell script from a resource string to the execution directory,
 * running it, and reading the returned objects. The display names it finds go into a static list
 * that is shared by the check and the nested result. That list is reset and filled by
 * CheckSynchronizationConnection, and the MyResult constructor then reads it to choose between
 * success, error and warning. OnValidate therefore has to run the check before it builds the
 * result. GenerateView shows the matching status text, the connections and help links.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Helpers;
using System.Drawing;
using SourceCode.Install.Common;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class UserProfileSyncConnectionTask : PowerShellTask
    {
        /// <summary>
        /// Static, so every instance and the nested result share it; each call to
        /// CheckSynchronizationConnection replaces it with a new empty list.
        /// </summary>
        private static List<string> _profileSyncConnections;

        protected override void OnValidate()
        {
            // This call must come before MyResult is constructed, because that constructor reads
            // the list this call fills.
            bool b = CheckSynchronizationConnection(this);
            var result = new MyResult(this, b);
            result.ScriptPath = System.IO.Path.Combine(Common.GetExecutionDir(true), "UserProfileSyncConnectionTasks.ps1");
        }

        protected override void OnRepair()
        {
        }

        public static bool CheckSynchronizationConnection(PowerShellTask task)
        {
            // Cleared first so a run that fails or finds no connections leaves no object behind
            // from an earlier run.
            task.PowerShellResultObject = null;
            _profileSyncConnections = new List<string>();
            SC_Trace.Write("Start UserProfileSyncConnectionTasks.ps1");
            string scriptPath = System.IO.Path.Combine(Common.GetExecutionDir(true), "UserProfileSyncConnectionTasks.ps1");
            try
            {
                // Any file already at the path is removed before the script is written, and the
                // file is deleted again once the script has run.
                SourceCode.Install.IO.IOHelper.DeleteFile(scriptPath, false);
                File.WriteAllText(scriptPath, SP2013AppDeploymentTasks.UserProfileSyncConnectionTasks);
                Collection<PSObject> results = Powershell.Runscript(scriptPath);
                SourceCode.Install.IO.IOHelper.DeleteFile(scriptPath, false);
                Common.OutputScriptForUserMode(scriptPath, SP2013AppDeploymentTasks.UserProfileSyncConnectionTasks);
                foreach (PSObject psObject in results)
                {
                    // If any result object lacks the access flag, holds null for it, or parses to
                    // false, the check returns false at once, even when earlier objects have
                    // already added names. A value that is neither "True" nor "False" makes
                    // bool.Parse throw, and the catch below turns that into false.
                    if (!(psObject.Members["UserProfileConfigManagerAccess"] != null && psObject.Members["UserProfileConfigManagerAccess"].Value != null && bool.Parse(psObject.Members["UserProfileConfigManagerAccess"].Value.ToString())))
                    {
                        return false;
                    }
                    // Objects without a connection list are skipped, so PowerShellResultObject
                    // ends up holding the last object that had one.
                    if (psObject.Members["ProfileSyncConnections"] != null && psObject.Members["ProfileSyncConnections"].Value != null)
                    {
                        PSObject result = psObject;
                        task.PowerShellResultObject = result;
                        // Two shapes are handled: an array of connection objects, or a single
                        // connection object that is not wrapped in an array. Any other non-null
                        // value adds nothing.
                        if (result.Members["ProfileSyncConnections"].Value is System.Array)
                        {
                            foreach (PSObject psOT in result.Members["ProfileSyncConnections"].Value as System.Array)
                            {
                                var profileSyncConnection = new ProfileSyncConnection
                                {
                                    IsDirectoryService = bool.Parse(psOT.Members["IsDirectoryService"].Value.ToString()),
                                    ConnectionType = psOT.Members["ConnectionType"].Value.ToString(),
                                    DisplayName = psOT.Members["DisplayName"].Value.ToString()
                                };
                                // Only the display name is kept. A connection member that is
                                // missing or null throws on .Value, and the check then returns
                                // false through the catch.
                                _profileSyncConnections.Add(profileSyncConnection.DisplayName);
                            }
                        }
                        else
                        {
                            PSObject prop = result.Members["ProfileSyncConnections"].Value as PSObject;
                            if (prop != null)
                            {
                                var profileSyncConnection = new ProfileSyncConnection
                                {

                                    IsDirectoryService = bool.Parse(prop.Members["IsDirectoryService"].Value.ToString()),
                                    ConnectionType = prop.Members["ConnectionType"].Value.ToString(),
                                    DisplayName = prop.Members["DisplayName"].Value.ToString()
                                };
                                _profileSyncConnections.Add(profileSyncConnection.DisplayName);
                            }
                        }
                    }
                }
                // True here means only that the access check passed; with zero connections the
                // result constructor still reports an error.
                return true;
            }
            catch (Exception ex)
            {
                // Every exception, including parse failures and script errors, is logged and
                // reported as a failed check. The finally block logs the end in every case.
                SC_Trace.Write("Execution failed for UserProfileSyncConnectionTasks.ps1 {0}", ex.ToString());
                return false;
            }
            finally
            {
                SC_Trace.Write("End UserProfileSyncConnectionTasks.ps1");
            }
        }

        private class MyResult : Model.Result
        {
            public string ScriptPath { get; set; }
            /// <summary>
            /// How the outcome is decided: success with at least one connection gives IsSuccess.
            /// Success with zero connections leaves both flags false, which shows the error view.
            /// Failure sets IsWarning. For example, success with 2 names is a success, and success
            /// with 0 names is an error.
            /// </summary>
            public MyResult(Model.Task parent, bool success) : base(parent, success)
            {
                this.IsInformation = false;
                this.IsSuccess = false;
                this.IsWarning = false;
                if (success)
                {
                    if (_profileSyncConnections.Count > 0)
                    {
                        this.IsSuccess = true;
                    }
                }
                else
                {
                    this.IsWarning = true;
                }
                this.CanRepair = false;
                this.CanRepairAll = false;
                this.Initialize();
            }

            private void ShowConnections(View.IDataView view)
            {
                foreach (string connection in _profileSyncConnections)
                {
                    view.CreateText(string.Format("Synchronization Connection: {0}", connection));
                }
            }

            public override void GenerateView(View.IDataView view)
            {
                base.GenerateView(view);

                // A failed check sets IsWarning and leaves IsSuccess false, so both this warning
                // block and the error block below are rendered.
                if (this.IsWarning)
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Warning).ForeColor = System.Drawing.Color.Orange;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileSyncConnectionTask_Warning).IsBold = true;
                    view.CreateText(string.Format(SP2013AppDeploymentTasks.UserProfileSyncConnectionTaskInfoEnsure, Environment.NewLine, Environment.NewLine));
                    view.CreateLink(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Help1, SP2013AppDeploymentTasks.MoreInfoTechNet);
                }
                if (this.IsSuccess)
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Success).ForeColor = System.Drawing.Color.Green;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileSyncConnectionTask_Success).IsBold = true;
                    ShowConnections(view);
                }
                else
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Error).ForeColor = System.Drawing.Color.Red;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileSyncConnectionTask_Error).IsBold = true;
                    view.CreateText(SP2013AppDeploymentTasks.UserProfileSyncConnectionTaskInfoCreate);
                    view.CreateLink(SP2013AppDeploymentTasks.UserProfileServiceApplicationTask_Help1, SP2013AppDeploymentTasks.MoreInfoTechNet);
                    // After a failure the list may still hold names that were added before the
                    // failing object was reached.
                    ShowConnections(view);
                }
                // ScriptPath is assigned by OnValidate only after the constructor has run, so it
                // is available here but not during Initialize.
                view.CreateLink(ScriptPath, SP2013AppDeploymentTasks.ViewScriptLink);
                view.CreateLink(SC_Trace.TraceFile, SP2013AppDeploymentTasks.TaskLogFile);
                view.CreateLink(SP2013AppDeploymentTasks.TestAppCatalogTask_Help1, SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.HealthCheckScriptLink, SP2013AppDeploymentTasks.HealthCheckScriptLinkText);
            }
        }
    }

    /// <summary>
    /// Holds the fields parsed from one connection object in the script output.
    /// </summary>
    class ProfileSyncConnection
    {
       public string DisplayName { get; set; }
       public string ConnectionType { get; set; }
       public bool IsDirectoryService { get; set; }
    }
}
