/*
 * Read-only name, Guid and numeric id of one wizard step.
 */
using System;

namespace SourceCode.Designer.Client
{
  public interface IWizardStepInfo
  {
    string Name { get; }
    Guid Guid { get; }
    int Id { get; }
  }
}
