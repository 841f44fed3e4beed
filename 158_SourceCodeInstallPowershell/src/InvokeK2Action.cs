/*
 * Runs one install action by name. A trace log named after the action is started in the current
 * directory. The action is built by GetK2Action.GetAction with the given parameters, its single
 * target is executed, and the log is finished.
 */
using SourceCode.Install.Logging;
using System.Management.Automation;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsLifecycle.Invoke, "K2Action")]
    [OutputType(typeof(Package.InstallPackage))]
    public class InvokeK2Action : Cmdlet
    {
        [Parameter(ValueFromPipeline = true, Position = 0), Alias("a", "action")]
        public string ActionName { get; set; }

        [Parameter(Mandatory = false), Alias("p")]
        public global::System.Collections.Hashtable Parameters { get; set; }

        protected override void ProcessRecord()
        {
            Log.Instantiate(new InstallTrace(global::System.Environment.CurrentDirectory, ActionName));
            var action = GetK2Action.GetAction(ActionName, Parameters);
            action.Targets[0].Execute();
            Log.Finish();
        }
    }
}
