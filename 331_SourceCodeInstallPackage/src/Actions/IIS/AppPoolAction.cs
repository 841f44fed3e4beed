/*
 * Runs one IIS application-pool change for an install target. After variables are substituted into
 * the pool name, Execute dispatches on Type and, for "SetAppPoolSettings", passes the target's
 * first key and value to AppPool.SetAppPoolSetting.
 */
using System;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;
using SourceCode.Install;
using SourceCode.Install.Web;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.IIS
{
    public class AppPoolAction : ActionBase
    {
        [ActionProperty(true)]
        public string AppPoolName { get; set; }

        [ActionProperty(true)]
        public string Type { get; set; }

        public override bool Execute(ITarget target)
        {
            switch (Type)
            {
                case "SetAppPoolSettings":
                    if (target is Target)
                        return AppPool.SetAppPoolSetting(AppPoolName, ((Target)target).FirstKey, ((Target)target).FirstValue);
                    break;
            }

            // This is reached for any other Type, or for a target not of class Target; false
            // reports the action as failed.
            return false;
        }

        public override void UpdateVariables(VariableCollection variables)
        {
            AppPoolName = variables.ReplaceVariables(AppPoolName);
            base.UpdateVariables(variables);
        }
    }
}
