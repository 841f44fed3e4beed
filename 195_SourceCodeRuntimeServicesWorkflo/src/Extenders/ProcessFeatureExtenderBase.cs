using SourceCode.ComponentModel;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders
{
  /// <summary>
  /// A feature that the process extender hands each shredded process to, and each process whose
  /// forced update is written back.
  /// </summary>
  public abstract class ProcessFeatureExtenderBase
  {
    /// <summary>
    /// Adds the feature's members to a process that has just been shredded.
    /// </summary>
    public abstract void ExtendProcess(PoShredInformation context, ComplexType process);

    /// <summary>
    /// Writes the feature's members back into the process document; a feature that keeps nothing
    /// there leaves it unchanged.
    /// </summary>
    public virtual void AlterProcess(PoAlterInformation context, ComplexType process)
    {
    }
  }
}
