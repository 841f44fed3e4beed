/*
 * Shared helpers the setup panels call around an update: setting control properties from worker
 * threads, preparing configuration variables before installation, checking for running product
 * programs, and stopping or starting IIS and a named service. SetDefaultVariablesIfNeeded copies
 * values between the persisted configuration (Config), the in-memory VariableStore and the host
 * server database, and finishes by refreshing the install directory. The service and IIS helpers
 * report progress through a label by way of the thread-safe setter and log failures as warnings
 * instead of throwing.
 */
using SourceCode.Install;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IO;
using SourceCode.Install.Licensing;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Actions.IIS;
using SourceCode.Install.Package.Actions.Windows;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;
using SourceCode.SetupManager.Events;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.UI.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VariableStore = SourceCode.Install.VariableStore;

namespace SourceCode.SetupManager.UI.Panels
{
    public class UIHelper
    {
        public delegate void SetImageIndexDelegate(TreeNode node, int index);

        public delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);

        /// <summary>
        /// Sets a property by name through reflection, re-entering itself on the control's UI
        /// thread through a synchronous Invoke when called from another thread. A property name
        /// that does not exist fails at run time, not at compile time.
        /// </summary>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            if (control.InvokeRequired)
            {
                var d = new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe);
                control.Invoke(d, new object[] { control, propertyName, propertyValue });
            }
            else
                control.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty, null, control, new[] { propertyValue });
        }

        /// <summary>
        /// Runs in a fixed order: derive password-free connection strings, check whether the
        /// database is read-only, settle the issuer ID, then refresh the install directory.
        /// </summary>
        public static void SetDefaultVariablesIfNeeded(string connection, Main parentForm)
        {
            if (Install.ComponentData.AnyServerComponentInstalled())
            {
                if (Config.VariableEmpty("[K2HOSTCONNECTIONSTRING_NOPASS]"))
                {
                    // The password-free variant is built only when Config lacks it, and is then
                    // copied into the VariableStore so later token replacement sees it.
                    Files.Configuration.CreateUserFreeConnectionString("[K2HOSTCONNECTIONSTRING]", "[K2HOSTCONNECTIONSTRING_NOPASS]", true);
                }
                if (Config.VariableEmpty("[K2WFCONNECTIONSTRING_NOPASS]"))
                {
                    Files.Configuration.CreateUserFreeConnectionString("[K2WFCONNECTIONSTRING]", "[K2WFCONNECTIONSTRING_NOPASS]", true);
                }
                VariableStore.Store.SetVariable("[K2WFCONNECTIONSTRING_NOPASS]", Config.GetVariable("[K2WFCONNECTIONSTRING_NOPASS]"));
                VariableStore.Store.SetVariable("[K2HOSTCONNECTIONSTRING_NOPASS]", Config.GetVariable("[K2HOSTCONNECTIONSTRING_NOPASS]"));
            }

            if (!VersionData.ClientComponentsOnlyInstalled)
                CommonMessages.CheckDatabaseReadonlyState(connection, Config.GetVariable("[HOSTSERVERDBNAME]"), parentForm);

            // The issuer ID is generated once and persisted in Config, so later runs reuse the
            // same GUID in the store and the host server database.
            if (ComponentManager.InstallPackageComponents.Keys.Any(comp => comp.Name.EqualsIgnoreCase("CALRELIO belbera Server")))
            {
                string issuerId;
                if (Config.VariableEmpty("[SHAREPOINT_HIGHTRUST_ISSUER_ID]"))
                {
                    issuerId = Guid.NewGuid().ToString();
                    Config.SetVariable("[SHAREPOINT_HIGHTRUST_ISSUER_ID]", issuerId);
                }
                else
                {
                    issuerId = Config.GetVariable("[SHAREPOINT_HIGHTRUST_ISSUER_ID]");
                }

                VariableStore.Store.SetVariable("[SHAREPOINT_HIGHTRUST_ISSUER_ID]", issuerId);
                DatabaseVariableHelper.UpdateVariableInHostServerDb("[SHAREPOINT_HIGHTRUST_ISSUER_ID]", issuerId, connection);
            }

            // Logs the old value, if one exists, and again after the refresh, so the log records
            // both.
            if (VariableStore.Store.VariableExists("[INSTALLDIR]"))
            {
                Log.Write("InstallDir: {0}", VariableStore.Store.GetVariable("[INSTALLDIR]"));
            }
            UpdateInstallDir();
            Log.Write("InstallDir: {0}", VariableStore.Store.GetVariable("[INSTALLDIR]"));
        }

        /// <summary>
        /// Pushes the machine's install directory into the store, Config and ProductConfig, and
        /// sets the configuration folder to InstallDir plus "Configuration", e.g. C:\App becomes
        /// C:\App\Configuration. Any exception is only logged as a warning.
        /// </summary>
        private static void UpdateInstallDir()
        {
            try
            {
                VariableStore.Store.SetVariable("[INSTALLDIR]", UpdateHelper.GetMachineInstallDir());
                Config.SetVariable("[INSTALLDIR]", VariableStore.Store.GetVariable("[INSTALLDIR]"));
                Global.ProductConfig.InstallDir = VariableStore.Store.GetVariable("[INSTALLDIR]");

                VariableStore.Store.SetVariable("[CONFIGURATIONFOLDER]", Path.Combine(VariableStore.Store.GetVariable("[INSTALLDIR]"), "Configuration"));
                Config.SetVariable("[CONFIGURATIONFOLDER]", VariableStore.Store.GetVariable("[CONFIGURATIONFOLDER]"));
            }
            catch (Exception ex)
            {
                Log.WriteWarning("Could not update INSTALLDIR: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Only reports running product programs and returns false after showing them in a failure
        /// box; it does not end any process itself.
        /// </summary>
        public static bool TerminateProcesses(Main parentForm)
        {
            bool result = true;
            Log.WriteIndent("Start terminate processes");
            string message = string.Empty;
            foreach (SC_Processes p in Global.ProductConfig.ProductProcesses)
            {
                // The host server process is never listed.
                if (p.ProcessName == "K2HostServer")
                {
                    Log.Write($"Skip process check for: {p.ProcessName}");
                }
                else if (System.Diagnostics.Process.GetProcessesByName(p.ProcessName).Length > 0)
                {
                    // A management console counts only when the product snap-in DLL exists and is
                    // locked, so unrelated consoles do not block the update.
                    if (p.ProcessName == "mmc")
                    {
                        string snapInUsed = Path.Combine(Global.ProductConfig.InstallDir, "Bin\\Snapins\\SourceCode.Management.SnapIns.K2Management.dll");
                        if (System.IO.File.Exists(snapInUsed) && IOHelper.IsFileLocked(snapInUsed))
                        {
                            message += "\n\t- " + p.DisplayName;
                        }
                    }
                    else
                    {
                        message += "\n\t- " + p.DisplayName;
                    }
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                MsgBox.Show(parentForm, $"The following programs need to be closed before applying this update: \n{message}", MsgBoxType.Failure);
                result = false;
            }

            Log.WriteUnindent("End terminate processes: {0}", result);

            return result;
        }

        /// <summary>
        /// When condition is true, the cancel button's normal handler is swapped for one that shows
        /// the older launcher. Each such call adds another handler, and the lambda cannot be
        /// removed later.
        /// </summary>
        public static void LaunchOldOnUmetRequirements(bool condition, Main parentForm)
        {
            if (condition)
            {
                parentForm.btnCancel.SC_Button_Clicked -= parentForm.btnCancel_Click;
                parentForm.btnCancel.SC_Button_Clicked += (object sender, EventArgs e) =>
                {
                    Global.ShowLaunchOld();
                };
            }
        }

        /// <summary>
        /// Does nothing unless some web component is installed.
        /// </summary>
        public static void ManageIis(bool stop, Label progressLabel)
        {
            if (!Install.ComponentData.AnyWebComponentInstalled())
            {
                return;
            }

            if (stop)
            {
                SetControlPropertyThreadSafe(progressLabel, "Text", "Stop IIS");
                DoIISReset.Stop();
            }
            else
            {
                SetControlPropertyThreadSafe(progressLabel, "Text", "Start IIS");
                DoIISReset.Start();
            }
        }

        /// <summary>
        /// Under a developer license the server is only made sure to be stopped, even when a start
        /// was asked for, and the method returns early.
        /// </summary>
        public static void StartOrStopService(bool stopService, string serviceName, Label progressLabel)
        {
            if (Licensing.GetLicenseTypeFromDb(Path.Combine(Config.GetVariable("[INSTALLDIR]"), "host server\\bin"), Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]")) == "DEVELOPER")
            {
                Services.EnsureServerIsStopped();
                Log.Write("Developer license detected, kill process exe.");
                return;
            }
            string stopStart = stopService ? "Stop " : "Start ";
            SetControlPropertyThreadSafe(progressLabel, "Text", stopStart + serviceName);
            try
            {
                // A start action is built first and replaced by a stop action when stopping; its
                // single target is linked back to its action before it runs.
                IInstallAction action = new StartService()
                {
                    Targets = new List<Target>() { new Target($"StartService {serviceName}", serviceName) }
                };

                if (stopService)
                {
                    action = new StopService()
                    {
                        Targets = new List<Target>() { new Target($"StopService {serviceName}", serviceName) }
                    };
                }

                action.Targets.First().Action = action;
                // The run condition is set to Install so that Execute acts on the target.
                action.Run = RunCondition.Install;
                action.Execute(action.Targets.First());
            }
            catch (Exception ex)
            {
                Log.WriteWarning("Could not {0} {1} service: {2}", stopStart, serviceName, ex.ToString());
            }
        }
    }
}
