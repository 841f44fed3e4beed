namespace SourceCode.Workflow.Wizards.Forms.Pages
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using SourceCode.Design;
  using SourceCode.Design.Core;
  using SourceCode.Design.UI;
  using SourceCode.Forms.Client;
  using SourceCode.Framework;
  using SourceCode.Workflow.Client;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Design.Forms;
  using SourceCode.Workflow.Design.Forms.Interfaces;
  using SourceCode.Workflow.Functions.Design;
  using SourceCode.Workflow.Plugins.Forms;
  using SourceCode.Workflow.Plugins.Forms.Design.Interfaces;
  using SourceCode.Workflow.Wizards.Forms.Extensions;
  using SourceCode.Workflow.Wizards.Forms.Interfaces;
  using SourceCode.Workflow.Wizards.Forms.Resources;
  using SourceCode.Workflow.WizardFramework.Controls;
  using SourceCode.Workflow.WizardFramework.Localization;
  using SourceCode.Workflow.WizardFramework.Pages;

  /// <summary>
  /// Provides the base for the forms wizard pages.
  /// </summary>
  public class FormsPage : BasePage
  {
    #region Properties

    /// <summary>
    /// Gets the Forms wizard.
    /// </summary>
    /// <value>The forms wizard.</value>
    internal IFormsWizard FormsWizard { get; private set; }
    #endregion

    #region Constructors and destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FormsPage" /> class.
    /// </summary>
    public FormsPage()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FormsPage" /> class.
    /// </summary>
    /// <param name="dataObject">The data object.</param>
    /// <param name="formsWizard">The forms wizard.</param>
    internal FormsPage(PersistableContainerObject dataObject, IFormsWizard formsWizard)
      : base(dataObject)
    {
      // Pages built with the parameterless constructor keep a null wizard, so members that use it
      // need this constructor.
      this.FormsWizard = formsWizard;
      // Set DataContext to make all context buttons find the wizard.
      this.DataContext = formsWizard;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Called when [set plugin context].
    /// </summary>
    protected override void OnSetPluginContext()
    {
      // Only text boxes with a context button get the broad filter and a context service; a
      // derived page that calls this first can then change them.
      ICollection<K2TextBox> txtBoxs = WpfExtensions.GetLocigalChildElements<K2TextBox>(this);
      foreach (K2TextBox txtBox in txtBoxs)
      {
        System.Windows.Controls.Button cBtn = txtBox.FindContextButton(this);
        if (cBtn != null)
        {
          txtBox.ContextBrowserButton = cBtn;
          txtBox.FieldPartFilter = new Type[] { typeof(ValueTypePart), typeof(DataFieldPart), typeof(XmlFieldPart), typeof(FunctionFieldPart), typeof(WorkflowContextFieldPart), typeof(SourceCode.Workflow.Design.SmartObjectFieldPart), typeof(ArtifactLibraryFieldPart), typeof(FormPart) };
          txtBox.AddContextService(this.Wizard);
        }
      }
      // The base is called after the boxes are set up, so any base handling sees the buttons and
      // filters already wired.
      base.OnSetPluginContext();
    }

    /// <summary>
    /// Initializes the resources.
    /// </summary>
    protected override void InitializeResources()
    {
      base.InitializeResources();

      // The resource manager is created after the base call, and the page's resources are loaded
      // only through it.
      ResManager = new ResManager(typeof(Strings).FullName);

      ResManager.InitializeResources(this);
    } 
    #endregion
  }
}
