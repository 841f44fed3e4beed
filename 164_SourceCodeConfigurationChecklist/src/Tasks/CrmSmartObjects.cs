/*
 * Checks whether CRM SmartObjects exist for the configured service instance, and can create them,
 * by running an external register helper. The helper receives the CRM URL, organisation and host
 * connection string read from the task's XML attributes. OnLoad fills shared static settings that
 * RunServiceRegister reads. OnValidate and OnRepair first confirm the server is up through
 * ServerRunning and record that in _serviceRunning, which MyResult.GenerateView later reads to
 * choose its message. Validation passes "Validate" to the helper and repair passes "Create"; an
 * exit code of 0 counts as success.
 */
using System;
using System.Diagnostics;
using System.Xml;

using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using Services = SourceCode.Install.Windows.Services;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class CrmSmartObjects : Task
    {
        /// <summary>
        /// Static, so all instances share the values from the most recent OnLoad; the static
        /// RunServiceRegister depends on this.
        /// </summary>
        private static string _crmUrl;
        private static string _crmOrganization;
        private static string _hostConnectionString;
        /// <summary>
        /// Set by OnValidate and OnRepair before a result is shown; GenerateView uses it to tell a
        /// stopped server apart from missing SmartObjects.
        /// </summary>
        private bool _serviceRunning;

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
            _crmUrl = new Resolver((XmlAttribute)element.SelectSingleNode("@crmurl")).ToString();
            _crmUrl = _crmUrl.Trim('/') + "/";
            _crmOrganization = new Resolver((XmlAttribute)element.SelectSingleNode("@crmorganization")).ToString();
            _hostConnectionString = new Resolver((XmlAttribute)element.SelectSingleNode("@hostserverconnections")).ToString();
        }

        protected override void OnValidate()
        {
            bool hasObjects = false;
            // When the server is down the helper is not started and the result is a warning; the
            // early return skips WriteUnindent because WriteIndent has not run yet.
            if (!ServerRunning())
            {
                _serviceRunning = false;
                new MyResult(this, false);
                SC_Trace.Write("Unable to test, k2 service not running");
                return;
            }
            else
            {
                _serviceRunning = true;

                try
                {
                    SC_Trace.WriteIndent("Start Validate CrmSmartOjects");
                    hasObjects = RunServiceRegister("Validate");

                }
                catch (Exception ex)
                {
                    // Any failure, including the helper executable failing to start, leaves
                    // hasObjects false, so the result is a warning.
                    SC_Trace.Write("Exception trying to validate CRM smart objects: {0}", ex.ToString());
                }
            }

            SC_Trace.Write("Instance has smartObjects {0}", hasObjects);
            SC_Trace.WriteUnindent("End Validate CrmSmartOjects");
            new MyResult(this, hasObjects);
        }

        private bool ServerRunning()
        {
            try
            {
                // True when the named Windows service exists and is running, or when the named
                // host process is running; the && checks Exists first, so IsServiceRunning is only
                // asked about a service that is present.
                if ((Services.Exists(Environment.MachineName, "CALRELIO belbera Server") &&
                    Services.IsServiceRunning(Environment.MachineName, "CALRELIO belbera Server")) ||
                    Processes.IsProcessRunning("K2HostServer"))
                {
                    return true;
                }
                else return false;

            }
            catch
            {
                // Any exception from the service or process lookups counts as not running.
                return false;
            }
        }

        private sealed class MyResult : Result
        {
            /// <summary>
            /// The base always receives true; success is applied through the flags below, and
            /// Initialize runs after they are set.
            /// </summary>
            public MyResult(Task parent, bool success) : base(parent, true)
            {
                IsInformation = false;
                IsSuccess = success;
                IsWarning = !success;
                CanRepair = true;
                CanRepairAll = true;

                Initialize();
            }

            public override void GenerateView(View.IDataView view)
            {
                base.GenerateView(view);

                // Reads the parent's flag, so the task must have been validated or repaired before
                // the view is built; the CanRepair flags set here override those from the
                // constructor.
                if (!((CrmSmartObjects)Parent)._serviceRunning)
                {
                    view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
                    view.CreateText("The CALRELIO belbera server is not running.  Repair the CALRELIO belbera server service task to start the server or start the server in console mode via the Start Menu.");
                    view.CreateText("This task will not be able to repair until the CALRELIO belbera Server is running.").ForeColor = System.Drawing.Color.Red;
                    CanRepair = false;
                    CanRepairAll = false;
                }
                else
                {
                    if (IsWarning)
                    {
                        view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
                        view.CreateText("SmartObjects are not automatically generated due to performance reasons. Click Repair to generate SmartObjects for all CRM entities.");
                        CanRepair = true;
                        CanRepairAll = true;
                    }
                    else
                    {
                        view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                        view.CreateText("SmartObjects have been generated successfully for the service instance.SmartObjects are generated to work with the CRM  wizards that allow you to create, update and delete CRM Entity Items");
                        CanRepair = false;
                    }
                }
            }
        }

        protected override void OnRepair()
        {
            SC_Trace.Write("Start repair: CRM ");

            // With the server down nothing is run and no new result is made here; the cleared flag
            // makes the view explain why.
            if (!ServerRunning())
            {
                _serviceRunning = false;
                return;
            }
            else
            {
                SC_Trace.Write("Service is running");
                _serviceRunning = true;
            }

            try
            {
                SC_Trace.Write("Start register app, nodecount > 0");
                RunServiceRegister("Create");
                SC_Trace.Write("Validate after repair.");
                Validate();
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception trying to Repair task: {0}", ex.ToString());
            }
            // Runs whether or not the try block threw, so a failed create is still followed by a
            // fresh check.
            Validate();
            SC_Trace.WriteUnindent("End Repair CrmSmartOjects");
        }

        /// <summary>
        /// Starts the helper with URL, organisation, connection string and command as
        /// space-separated arguments and returns true when it exits with code 0. The values are
        /// quoted, so a value containing a space stays one argument.
        /// </summary>
        private static bool RunServiceRegister(string command)
        {
            var startInfo = new ProcessStartInfo("TeldaVel.Install.ServiceRegister.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = $"\"{_crmUrl}\" \"{_crmOrganization}\" \"{_hostConnectionString}\" {command}",
            };

            SC_Trace.Write("Instance arguments: {0}", startInfo.Arguments);

            var myServiceProcess = new Process()
            {
                StartInfo = startInfo,
            };
            // Start throws when the executable cannot be found; both callers catch this.
            myServiceProcess.Start();
            SC_Trace.WriteUnindent("Started Process SourceCode.Install.ServiceRegister.exe");
            // Output is read to the end before WaitForExit, so the helper cannot block on a full
            // output pipe while this method waits for it to exit.
            SC_Trace.Write(myServiceProcess.StandardOutput.ReadToEnd());
            myServiceProcess.WaitForExit();
            return myServiceProcess.ExitCode == 0;

        }
    }
}
