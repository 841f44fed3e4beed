/*
 * Runs a group's sub actions in list order and, for each one, executes all of its targets after
 * the calling target's properties are exposed to them. A failed target has one of three outcomes.
 * It terminates the whole install when BreakOnError is set, or when the calling target is critical
 * and BreakOnCritical is set. Otherwise, if StopOnFailure is set, it aborts the rest of the group.
 * If neither applies, it is only logged. TerminateInstallException is rethrown to the caller; any
 * other exception makes Execute return false.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
  public class ActionGroup : ActionBase, IInstallActionGroup
  {
    public List<IInstallAction> SubActions { get; set; }
    [ActionProperty(false, DefaultValue = false)]
    public bool StopOnFailure { get; set; }

    public override bool Execute(Target target)
    {
      // SubActions is read here, outside the try block, so it must be set before Execute is
      // called.
      Log.WriteImportant($"Start Action Group: {Name}, sub actions: {SubActions.Count}", ConsoleColor.Cyan);
      var success = true;
      try
      {
        // An empty or null Condition runs the group unconditionally.
        var passed = string.IsNullOrEmpty(Condition) || PackageHelper.ConditionValid(Condition);
        Log.Write($"ActionCondition Valid = {passed}");
        if (passed)
        {
          foreach (var action in SubActions)
          {
            Log.Write($"Running sub action: {action.Name}");
            foreach (var groupTarget in action.Targets)
            {
              target.ExposeProperties(groupTarget);
              if (!groupTarget.Execute())
              {
                var msg = $"Target failed to execute: {groupTarget.ID}";
                //we need to stop the entire installation
                if (Settings.BreakOnError || (target.Critical && Settings.BreakOnCritical))
                {
                  // The failed target is taken out of the installed-targets tally before the
                  // install is terminated.
                  ProgressCounter.InstalledTargets.Remove(groupTarget);
                  throw new TerminateInstallException("", groupTarget);
                }
                // This exception is caught below, so StopOnFailure skips the remaining sub actions
                // and returns false but does not end the install.
                if (StopOnFailure)
                  throw new Exception(msg);
                Log.WriteError(msg);
              }
            }
          }
        }
        else Log.Write("Skipping group action, condition is not valid");
      }
      catch (TerminateInstallException) { throw; }
      catch (Exception tex)
      {
        Log.WriteError($"Group run failed with exception: {tex}");
        success = false;
      }
      Log.WriteImportant($"End Action Group: {Name}, Run Passed: {success}", ConsoleColor.Cyan);
      return success;
    }

    public override string ToString() => Name;
  }
}
