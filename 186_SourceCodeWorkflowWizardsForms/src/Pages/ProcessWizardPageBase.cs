namespace SourceCode.Workflow.Wizards.Forms.Pages
{
  using SourceCode.Design;
  using SourceCode.Design.Core;
  using SourceCode.Framework;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Design.Forms;
  using SourceCode.Workflow.Wizards.Forms.Extensions;
  using SourceCode.Workflow.Wizards.Forms.Interfaces;
  using SourceCode.Workflow.WizardFramework.Controls;

  /// <summary>
  /// Provides the base for the forms wizard pages.
  /// </summary>
  public class ProcessWizardPageBase : FormsPage
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessWizardPageBase"/> class.
    /// </summary>
    public ProcessWizardPageBase()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessWizardPageBase"/> class.
    /// </summary>
    /// <param name="dataObject">The data object.</param>
    /// <param name="formsWizard">The forms wizard.</param>
    internal ProcessWizardPageBase(ProcessPropertyWizardDefinition dataObject, IFormsWizard formsWizard)
      : base(dataObject, formsWizard)
    {
    }

    /// <summary>
    /// Gets the forms process wizard.
    /// </summary>
    /// <value>The forms process wizard.</value>
    internal IFormsProcessWizard ProcessWizard
    {
      // The cast throws if the page was built with a wizard that is not a process wizard.
      get { return (IFormsProcessWizard)this.FormsWizard; }
    }

    /// <summary>
    /// Gets the process property wizard definition.
    /// </summary>
    /// <value>The process property wizard definition.</value>
    protected ProcessPropertyWizardDefinition PropertyWizardDefinition
    {
      get
      {
        // Returns null both when no data object was given and when it is of another type, so
        // callers must check for null.
        if (this.DataObject != null && this.DataObject is ProcessPropertyWizardDefinition)
        {
          return (ProcessPropertyWizardDefinition)this.DataObject;
        }

        return null;
      }
    }
  }
}
