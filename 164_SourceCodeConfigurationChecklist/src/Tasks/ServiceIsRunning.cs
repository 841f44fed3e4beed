/*
 * Checks whether a Windows service named in the checklist XML is running, and can try to bring it
 * up. OnLoad reads the service name and an optional process name. OnValidate searches the
 * installed services and waits once on a service stuck starting. If the service is not running, it
 * accepts a matching executable running outside the service manager. It records what it finds in
 * _controller, _starting and _tried, which MyResult.GenerateView reads to choose the message and
 * whether repair is offered. OnRepair kills a process stuck in StartPending, starts a stopped
 * service, and then runs validation again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;
using System.Management;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Properties;
using System.Security.Principal;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class ServiceIsRunning : Task
    {
        /// <summary>
        /// Turns the task's recorded state into pass, warning or fail text; the success flag comes
        /// straight from the caller.
        /// </summary>
        private class MyResult : Result
        {
            public MyResult(Model.Task parent, bool success)
                : base(parent, success)
            {
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                ServiceIsRunning task = (ServiceIsRunning)Parent;

                if (IsSuccess)
                {
                    view.CreateText(Resources.Line1Pass).ForeColor = Color.Green;
                    view.CreateText(string.Format(TaskResources.ServiceIsRunning_Started, task._serviceName));
                }
                else
                {
                    if (IsWarning)
                        view.CreateText(Resources.Line1Warning).ForeColor = Color.OrangeRed;
                    else
                        view.CreateText(Resources.Line1Fail).ForeColor = Color.Red;

                    // The checks run in a fixed order: a stuck start comes before a repair error,
                    // which comes before a missing service. Only the last case, a service that
                    // exists but is not running, gets a Repair button.
                    if (task._starting)
                    {
                        view.CreateText(string.Format("The CALRELIO belbera Server Service did not start properly. Repair the task to terminate the service and attempt to restart it.", task._serviceName));
                        CanRepair = true;
                    }
                    else if (task._tried != null)
                    {
                        // A non-null _tried means the last OnRepair threw, and its message is what
                        // that call stored.
                        view.CreateText(string.Format(TaskResources.ServiceIsRunning_Disabled, task._serviceName));
                        CanRepair = false;
                    }
                    else if (task._controller == null)
                    {
                        view.CreateText(string.Format(TaskResources.ServiceIsRunning_NotPresent, task._serviceName));
                        CanRepair = false;
                    }
                    else
                    {
                        view.CreateText(string.Format(TaskResources.ServiceIsRunning_NotStarted, task._serviceName));
                        view.CreateButtonList().Add(Resources.Repair, task.Repair);
                        CanRepair = true;
                    }
                }
            }
        }

        /// <summary>
        /// Comes from the name attribute and is compared case-insensitively against each installed
        /// service name.
        /// </summary>
        protected Resolver _serviceName;
        /// <summary>
        /// Null unless orProcess was given. When set, it enables the console-mode fallback in
        /// validation and makes repair find the process by file name instead of by the service's
        /// process id.
        /// </summary>
        protected Resolver _processName;
        /// <summary>
        /// Holds the matching service, or null when none was found; GenerateView treats null as a
        /// service that is not installed.
        /// </summary>
        protected ServiceController _controller;
        /// <summary>
        /// Holds the exception message from the last failed repair, otherwise null. It is cleared
        /// only when a repair starts.
        /// </summary>
        protected string _tried;
        /// <summary>
        /// True only when validation found the service still StartPending after its five-second
        /// wait.
        /// </summary>
        private bool _starting;

        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start ServiceIsRunning Validate");
            
             // Reset so a stuck-start flag from an earlier run does not carry into this result.
             _starting = false;

            ServiceController[] services = ServiceController.GetServices();
            // Cleared so that a service removed since the last run reads as not present.
            this._controller = null;
            foreach (ServiceController controller in services)
            {
                // An exception while reading one service is logged, and the loop moves on to the
                // next service.
                try 
                {
                    // Both sides are lowered with the invariant culture, so "MyService" matches
                    // "myservice".
                    if (controller.ServiceName.ToLowerInvariant() == _serviceName.ToString().ToLowerInvariant())
                    {
                        SC_Trace.Write("Check if '{0}' is running as a service.", _serviceName.ToString().ToLowerInvariant());
                        _controller = controller;
                        // Refresh makes Status re-read the live state instead of a cached value.
                        _controller.Refresh();
                        if (controller.Status == ServiceControllerStatus.Running)
                        {
                            new MyResult(this, true);
                            SC_Trace.Write("Result: '{0}' is running as a service.", _serviceName.ToString().ToLowerInvariant());
                            return;
                        }
                        else if (controller.Status == ServiceControllerStatus.StartPending) //Adding logic to check if the services is possibly stuck, hence repair task needs it.
                        {
                            System.Threading.Thread.Sleep(5000);     // Wait 5 seconds.
                            controller.Refresh();      //Refresh controller.


                            if (controller.Status == ServiceControllerStatus.Running) //Check status again to see if started
                            {
                                new MyResult(this, true);
                                SC_Trace.Write("Result: '{0}' is running as a service.", _serviceName.ToString().ToLowerInvariant());
                                return;
                            }

                            // Still not Running after the wait, so the flag is set and the result
                            // offers the kill-and-restart repair.
                            _starting = true;
                            new MyResult(this, false);
                            SC_Trace.Write("Server is stuck in StartPending state (Starting)");                       
                            return;
                        }

                        SC_Trace.Write("Result: '{0}' is not running as a service.", _serviceName.ToString().ToLowerInvariant());
                        // Any other state, such as Stopped or Paused, ends the search but not the
                        // check. Control falls to the console-process test below, and _controller
                        // keeps the found service for repair.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Exception trying to check if '{0}' is running as a service.", _serviceName.ToString().ToLowerInvariant());
                    SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                }
            }

            if (_processName != null)
            {
                SC_Trace.Write("Check if '{0}' is running in console mode.", _processName.ToString().ToUpperInvariant());

                // Reading MainModule throws for processes this account cannot open; those are
                // logged and skipped.
                foreach (Process process in Process.GetProcesses())
                {
                    try
                    {
                        // Only the file name is compared, upper-cased on both sides, so a module
                        // path ending in Host.exe matches an orProcess of host.exe.
                        if (Path.GetFileName(process.MainModule.FileName).ToUpperInvariant() == _processName.ToString().ToUpperInvariant())
                        {
                            SC_Trace.Write("'{0}' is running in console mode.", _processName.ToString().ToUpperInvariant());
                            new MyResult(this, true);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Exception trying to check if '{0}' is running in console mode", _processName.ToString().ToUpperInvariant());
                        SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                    }
                }
            }

            // Reached when neither a running service nor a matching process was found.
            new MyResult(this, false);
            SC_Trace.WriteUnindent("End ServiceIsRunning Validate.");
        }

        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start ServiceIsRunning Repair.");
            // Any exception that escapes the inner block, including a timeout from WaitForStatus,
            // is stored in _tried. Repair then ends with a failed result and does not validate
            // again.
            try
            {
                // Cleared first so a previous failure message does not outlive a successful
                // repair.
                _tried = null;

                try
                {
                    _controller.Refresh();
                    if (_controller.Status == ServiceControllerStatus.StartPending)
                    {
                        // The WMI lookup runs only when no process name is configured; otherwise 0
                        // is used and never compared.
                        int serviceProcessId = _processName != null ? 0 : GetServiceProcessId();
                        foreach (Process process in Process.GetProcesses())
                        {

                            try
                            {
                                // Matches by executable file name using _processName when orProcess
                                // was configured, otherwise by the service's process id.
                                if (_processName != null ? Path.GetFileName(process.MainModule.FileName).ToUpperInvariant() == _processName.ToString().ToUpperInvariant() : process.Id == serviceProcessId)
                                {
                                    // Only the first matching process is killed.
                                    process.Kill();
                                    SC_Trace.Write("Killed K2Hostserver.exe process");
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        SC_Trace.Write("Service is not in a StartPending (Starting) state, therfore it will not be killed. Service Status: {0}", _controller.Status.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are only logged, so the start attempt below still runs. If
                    // _controller is null, the refresh below throws and the outer handler records
                    // the error.
                    SC_Trace.Write("Could not terminate process: {0}", ex.ToString());
                }


                // Refreshed again because the kill above can move the service to Stopped, and only
                // a Stopped service is started.
                _controller.Refresh();
                if (_controller.Status == ServiceControllerStatus.Stopped)
                {
                    SC_Trace.Write("The service is stopped. Starting the service now.");
                    _controller.Start();
                    // Waits at most one minute (0 hours, 1 minute, 0 seconds) for Running. On a
                    // timeout the exception goes to the outer handler.
                    _controller.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 1, 0));
                }
                else
                {
                    SC_Trace.Write("The service is not stopped, therefore it will not be started. Service Status: {0}", _controller.Status.ToString());
                }
            }
            catch (Exception ex)
            {
                _tried = ex.Message;
                new MyResult(this, false);
                SC_Trace.Write("An error occurred repairing task 'ServiceIsRunning'.");
                SC_Trace.Write("Exception Message: {0}", ex.Message);
                return;
            }

            // Runs validation again so the shown result reflects the state after repair.
            Validate();
            SC_Trace.WriteUnindent("End ServiceIsRunning Repair.");
        }

        /// <summary>
        /// Asks WMI for the Win32_Service instance named after the service found during validation
        /// and returns its ProcessId. It needs _controller to be set first.
        /// </summary>
        private int GetServiceProcessId()
        {
            using (var service = new ManagementObject(string.Format("Win32_Service.Name='{0}'", _controller.ServiceName)))
            {
                service.Get();
                return Convert.ToInt32(service["ProcessId"]);
            }
        }

        /// <summary>
        /// The name attribute is cast directly, so every element is expected to have it. orProcess
        /// is optional and leaves _processName null when absent.
        /// </summary>
        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);

            _serviceName = new Resolver((XmlAttribute)element.SelectSingleNode("@name"));
            XmlAttribute attrProcess = element.SelectSingleNode("@orProcess") as XmlAttribute;
            if (attrProcess != null)
            {
                _processName = new Resolver(attrProcess);
            }
        }
    }
}
