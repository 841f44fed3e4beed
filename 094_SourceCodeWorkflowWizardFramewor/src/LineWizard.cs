namespace SourceCode.Workflow.WizardFramework
{
  /// <summary>
  /// This class defines a wizard that can be executed against a workflow line.
  /// </summary>
  public abstract class LineWizard : Wizard
  {
     /// <summary>
     /// Initializes a new instance of the F:LineWizard class.
     /// </summary>
     public LineWizard()
     {
     }
  }
}
