/*
 * Builds a single install action from a type name and writes it to the pipeline, either as the
 * object or as the outer XML of its saved form. GetAction resolves the type through ActionFactory,
 * names the action, attaches one target that points back to it, and copies any hashtable entries
 * into that target's parameters. InvokeK2Action reuses GetAction and runs that target.
 */
using System;
using System.Collections;
using System.Management.Automation;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.Get, "K2Action")]
    [OutputType(typeof(Package.InstallPackage))]
    public class GetK2Action : Cmdlet
    {
        [Parameter(ValueFromPipeline = true, Position = 0), Alias("a", "action")]
        public string ActionName { get; set; }

        [Parameter(Mandatory = false), Alias("p")]
        public Hashtable Parameters { get; set; }

        [Parameter(Mandatory = false), Alias("xml")]
        public SwitchParameter OutputXml { get; set; }

        protected override void ProcessRecord()
        {
            var action = GetAction(ActionName, Parameters);
            if (OutputXml)
                WriteObject(ActionFactory.SaveActionToXml(action).OuterXml);
            else
                WriteObject(action);

        }

        public static IInstallAction GetAction(string name, Hashtable parameters)
        {
            var action = ActionFactory.GetActionFromType(ActionFactory.GetActionType(name));
            action.Name = "Test Action";
            var target = new Target("Test Target")
            {
                Action = action
            };
            // The target is linked to the action and added to its Targets, so Targets[0] is this
            // target.
            action.Targets.Add(target);
            if (parameters != null)
            {
                foreach (var key in parameters.Keys)
                {
                    // Each key and value is stored as its ToString text, so @{Port=81} becomes
                    // "Port" mapped to "81".
                    target.Parameters.Add(key.ToString(), parameters[key].ToString());
                }
            }

            return action;
        }
    }
}
