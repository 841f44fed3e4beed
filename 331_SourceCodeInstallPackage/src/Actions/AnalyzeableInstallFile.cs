/*
 * Install-file action whose target-based Execute hands over to
 * AnalyzableAction.PopulateValidateAndExecute. Subclasses supply Populate, Check and the
 * parameterless Execute.
 */
using SourceCode.Install.Package.Actions.IO;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
  public abstract class AnalyzeableInstallFile : InstallFile, IAnalyzableAction
  {
    public abstract bool Check();
    public abstract bool Execute();
    public override bool Execute(Target target)
    {
      return AnalyzableAction.PopulateValidateAndExecute(target);
    }
    public abstract bool Populate(Target target);
    public bool CanForceRepair { get; set; }
    public string CheckAdditionalInfoMessage { get; set; }
    public string CheckFailedMessage { get; set; }
    public string CheckSucceededMessage { get; set; }
    public string CheckTitle { get; set; }

    /// <summary>
    /// Fixed to false, so this action is never offered for analysis.
    /// </summary>
    public bool IsEnabledForAnalysis => false;
  }
}
