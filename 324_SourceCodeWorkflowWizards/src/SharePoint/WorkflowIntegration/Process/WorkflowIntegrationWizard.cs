/*
 * Configures SharePoint workflow integration for a process as a designer wizard. Each Initialize
 * override records whether this is a re-execution and calls InitializeWizard. InitializeWizard
 * rebuilds WizardData from the parent, reuses or creates a WFIntegrationPropertyWizardDefinition
 * on the process, and passes both to a new ProcessCommon, which builds the pages. Navigation,
 * finishing and mode changes all go through that ProcessCommon, so InitializeWizard must run
 * before any of them. On finish the definition is filled from the pages and executed against the
 * process, and a client event wizard may follow. Cancelling before a finish removes the definition
 * from the process again.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Text;
  using System.Windows.Forms;
  using System.Globalization;

  using SourceCode.Workflow.Authoring;
  using SourceCode.Framework;

  using SCConfig = SourceCode.Configuration;
  using Design = SourceCode.Workflow.Design;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.WizardFramework.Localization;
  using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
  using SourceCode.Workflow.Wizards.SharePoint.Common;
  using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent;
  using SourceCode.Workflow.Wizards.SharePoint.Resources;
  using System.Resources;

  [SCConfig.ConfigurationName("A056A6B3-8EEE-4b42-9D2A-6E55FE509A9D")]
  [DisplayName("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource", "labelProcessWizardDisplayName", typeof(WorkflowIntegrationWizard))]
  [Description("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource", "labelProcessWizardDescription", typeof(WorkflowIntegrationWizard))]
  [ToolboxBitmap(typeof(WorkflowIntegrationWizard), "Resources.sharepoint_workflow_integration_process_wizard.ico")]
  public class WorkflowIntegrationWizard : Wizard
  {
    #region Public Fields

    public SPIntegrationClientPropertyWizard ClientEvent;
    public WizardData WizardData = new WizardData();

    #endregion

    #region Private Fields

    private ProcessCommon _processCommon;    
    /// <summary>
    /// True after InitializeForNewDelayedExecution and InitializeForReExecution, and false after
    /// the other two Initialize overrides. Other code can read or override it through
    /// _InitializeForReExecution.
    /// </summary>
    private bool isInitializeForReExecution = false;
    /// <summary>
    /// Comma-separated list of wizard names; if the process already has any of them registered,
    /// this wizard cannot configure it.
    /// </summary>
    private const string _processWizardsDenied = "Forms Process Property Wizard";
    private List<string> wizardsDenied = new List<string>();
    /// <summary>
    /// Either reused from the process by CheckForExistingWizardDefinition or newly created and
    /// added to it by InitializePropertyWizardDefinition.
    /// </summary>
    private WFIntegrationPropertyWizardDefinition _propertyWizardDefinition;
    private ResManager _resMngr;
    public bool _showConfigureClientEvent;

    #endregion

    #region Public Properties

    public WFIntegrationPropertyWizardDefinition PropertyWizardDefinition
    {
      get
      {
        return _propertyWizardDefinition;
      }
    }

    public ResManager ResMngr
    {
      get
      {
        if (_resMngr == null)
        {
          _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
        }

        return _resMngr;
      }
    }

    public CultureInfo CI
    {
      get
      {
        return CultureInfo.CurrentUICulture;
      }
    }

    public bool ShowConfigureClientEvent
    {
      get { return this._showConfigureClientEvent; }
      set { this._showConfigureClientEvent = value; }
    }

    internal ProcessCommon ProcessCommon
    {
      get
      {
        return this._processCommon;
      }
    }


    #endregion

    #region Constructors

    public WorkflowIntegrationWizard()
    {
      this.Definition = new WFIntegrationWizardDefinition();
      WizardModeChanged += Wizard_WizardModeChanged;
    }

    #endregion

    #region PropertyWizard override methods

    public override void InitializeForNewExecution(WizardInitializeArgs e)
    {
      base.InitializeForNewExecution(e);
      isInitializeForReExecution = false;
      this.InitializeWizard(e);
    }

    public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
    {
      base.InitializeForNewDelayedExecution(e);
      isInitializeForReExecution = true;
      this.InitializeWizard(e);
    }

    public override void InitializeForDelayedExecution(WizardInitializeArgs e)
    {
      base.InitializeForDelayedExecution(e);
      isInitializeForReExecution = false;
      this.InitializeWizard(e);
    }

    public override void InitializeForReExecution(WizardInitializeArgs e)
    {
      base.InitializeForReExecution(e);
      isInitializeForReExecution = true;
      this.InitializeWizard(e);
    }

    public override void Execute(IWizardHostService host)
    {
      base.Execute(host);
    }

    #endregion

    #region Wizard override methods

    protected override bool OnCanConfigureInstance(object parent)
    {
      // The parent may be a Process or an Activity, which supplies its own Process. Any other
      // parent leaves process null, and the method then allows configuration.
      Process process = null;
      if (parent is Process)
        process = parent as Process;
      if (parent is Activity)
        process = (parent as Activity).Process;

      if (process != null)
      {
        // The denied list is filled on the first call only. The constant has no comma, so Split
        // yields one entry.
        if (wizardsDenied.Count.Equals(0))
          wizardsDenied.AddRange(_processWizardsDenied.Split(','));

        if (WizardHelper.RegisteredItemExists(process, wizardsDenied))
          return false;
      }

      return true;
    }

    protected override bool OnWizardDroppedMustContinue(object parent, IWizardHostService wizardHost)
    {
      return true;
    }

    protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
    {
      // currentPage holds the same reference as destinationPage and is the page handed to the base
      // class. Only forward moves ask ProcessCommon about the next page; backward moves go
      // straight to the base.
      WizardPage currentPage = destinationPage;

      if (direction == Direction.Forwards)
      {
        _processCommon.GetNextPage(destinationPage, currentPage);
      }

      return base.OnNavigateToPage(currentPage, direction);
    }

    protected override bool OnFinish(IWizardHostService host)
    {
      try
      {
        WizardPage errorPage;
        // A null result means no page in the property wizard reported an error.
        errorPage = WizardHelper.GetErrorPage(Host, _processCommon.PropertyWizard.Pages);

        if (errorPage == null)
        {
          // The server and management server fields come from the advanced settings page's
          // RequiredSettings, keyed by field type. They are cloned, so the definition holds its
          // own copies.
          _propertyWizardDefinition.K2ServerName = ((SourceCode.Workflow.Design.EnvironmentSettings.WorkflowServerField)(_processCommon.ManageAdvancedSettingPage.Page.RequiredSettings[typeof(SourceCode.Workflow.Design.EnvironmentSettings.WorkflowServerField)])).Clone<SourceCode.Workflow.Authoring.K2Field>();
          _propertyWizardDefinition.K2ManagementServerName = ((SourceCode.Workflow.Design.EnvironmentSettings.WorkflowManagementServerField)(_processCommon.ManageAdvancedSettingPage.Page.RequiredSettings[typeof(SourceCode.Workflow.Design.EnvironmentSettings.WorkflowManagementServerField)])).Clone<SourceCode.Workflow.Authoring.K2Field>();

          // An empty design-time server name stops the finish with an error message, and the
          // wizard stays open.
          if (((SourceCode.Workflow.Authoring.K2FieldPart)(_propertyWizardDefinition.K2ServerName)).DesignTimeValue == string.Empty)
          {
            SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, "Advanced Settings", "Please provide advanced settings for K2server and Integration Service URL", SourceCode.Workflow.Wizards.Mail.Resources.Resource.PagesNotAllValid, ModalWindowButtonTypes.OK);
            return false;
          }
          else
          {
            _propertyWizardDefinition.IsModeration = (_propertyWizardDefinition.SelectedAction == IntegrationAction.Moderation ? true : false);
            _propertyWizardDefinition.GenerateFormsFlag = _processCommon.GenerateForms;
            // When forms come from the client, the association form's default type is forced to
            // PopOut, whatever was chosen on the pages.
            if ((_propertyWizardDefinition.AssociationForm.FormsSource == SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.UseClient) && (_propertyWizardDefinition.AssociationForm.DefaultFormType != SourceCode.Workflow.Common.WorkflowIntegration.DefaultFormTypes.PopOut))
            {
              _propertyWizardDefinition.AssociationForm.DefaultFormType = SourceCode.Workflow.Common.WorkflowIntegration.DefaultFormTypes.PopOut;
            }
            // The finish rule is configured before Execute runs against the current process and
            // the global credential cache.
            _propertyWizardDefinition.ConfigureProcessFinishRule(WizardData.CurrentProcess, _processCommon.MustConfigureProcessFinishRule);
            _propertyWizardDefinition.Execute(WizardData.CurrentProcess, WizardData.GlobalCredentialCache);
            // If the host already holds a second wizard, it is enabled. Otherwise a client event
            // wizard may be created and added by ConfigureClientEvent.
            if (host.GetWizards().Count > 1)
              host.GetWizards()[1].Enabled = true;
            else
              ConfigureClientEvent();
            
            // Marks the definition as executed so a later OnCancel leaves it on the process.
            _propertyWizardDefinition.WizardHasExecuted = true;
            return true;
          }
        }
        else if (errorPage is Wizards.AdvancedSettings.AdvancedSettingsPage)
        {
          // An invalid advanced settings page must be enabled before navigating to it.
          _processCommon.EnableAdvancedPage();
        }

        // Moves backwards to the first page with an error so the user can correct it, and the
        // finish fails.
        OnNavigateToPage(errorPage, Direction.Backwards);

        return false;
      }
      catch (Exception ex)
      {
        // Any exception during finishing is reported as a localized title and message with the
        // exception text appended, and the finish fails.
        string caption = ResMngr.GetString("errorMessageBoxTitle", CI);
        string message = ResMngr.GetString("errorCouldNotCompleteConfiguration", CI);



        message += Environment.NewLine + ex.Message;

        SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Host.WindowHandle, caption, message, ModalWindowButtonTypes.OK);
        return false;
      }
    }

    protected override bool OnCancel(IWizardHostService host)
    {
      // Only a definition that never executed is removed. For example, one created by
      // InitializePropertyWizardDefinition and then cancelled is taken off the process again.
      if (!_propertyWizardDefinition.WizardHasExecuted)
        WizardData.CurrentProcess.WizardDefinition.PropertyWizardDefinitions.Remove(_propertyWizardDefinition as PropertyWizardDefinition);

      return base.OnCancel(host);
    }

    #endregion

    #region private methods

    public bool _InitializeForReExecution
    {
      get { return this.isInitializeForReExecution; }
      set { this.isInitializeForReExecution = value; }
    }

    public void InitializeWizard(WizardInitializeArgs e)
    {
      try
      {
        // WizardData is rebuilt on every initialization, so CurrentProcess always reflects the
        // latest parent.
        InitWizardData(e.Parent); // Parent can either be a Process or Activity

        // An existing integration definition on the process is reused, so the process keeps a
        // single one instead of gaining a new one on each run.
        if (!this.CheckForExistingWizardDefinition(WizardData.CurrentProcess))
        {
          this.InitializePropertyWizardDefinition();
        }

        // ProcessCommon shares the definition, WizardData, this wizard and its Status, and it owns
        // the pages used by navigation and finishing.
        _processCommon = new ProcessCommon(_propertyWizardDefinition, WizardData, this, Status);
        _processCommon.InitializePages();
        SetWizardMode(WizardModes.Production);
        // The handler is called directly so the newly created pages are toggled for Production
        // mode right away.
        Wizard_WizardModeChanged(this, new EventArgs());
      }
      catch (Exception ex)
      {
        // Any failure during initialization is shown as a message rather than thrown to the host.
        SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Resource.errorWindowTitle, ex.Message,  ModalWindowButtonTypes.OK);
      }
    }

    /// <summary>
    /// Check for existing WorkflowIntegrationEventPropertyWizardDefinition 
    /// On the process.
    /// </summary>
    /// <param name="process"></param>
    /// <returns></returns>
    private bool CheckForExistingWizardDefinition(SourceCode.Workflow.Authoring.Process process)
    {
      if (process != null)
      {
        // The first WFIntegrationPropertyWizardDefinition found wins. A null process, or one with
        // no such definition, returns false.
        foreach (PropertyWizardDefinition definition in ((Process)process).WizardDefinition.PropertyWizardDefinitions)
        {
          if (definition is WFIntegrationPropertyWizardDefinition)
          {
            _propertyWizardDefinition = definition as WFIntegrationPropertyWizardDefinition;
            return true;
          }
        }
      }

      return false;
    }

    private void InitializePropertyWizardDefinition()
    {
      // The property wizard configuration is looked up by its registered key. If it is absent, an
      // error is shown and no definition is added.
      var element = (SCConfig.PropertyWizardElement)(SCConfig.ConfigurationManager.PropertyWizards["B8826726-A777-4272-B3F2-7DCBD461B693"]);
      if (element != null)
      {
        // create the event property wizard definition        
        this._propertyWizardDefinition = new WFIntegrationPropertyWizardDefinition(element);
        WizardData.CurrentProcess.WizardDefinition.PropertyWizardDefinitions.Add(this._propertyWizardDefinition);
      }
      else
      {
        SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Host.WindowHandle, Resource.errorWindowTitle, Resource.errorPropertyWizardNotFound, ModalWindowButtonTypes.OK);
      }
    }

    private bool CheckForClientEvents(SourceCode.Workflow.Authoring.Process process)
    {
      foreach (Activity activity in ((SourceCode.Workflow.Authoring.Process)process).Activities)
      {
        foreach (SourceCode.Workflow.Authoring.Event wdEvent in activity.Events)
        {
        }
      }
      return false;
    }

    /// <summary>
    /// Stores the parent for later use.
    /// </summary>
    /// <param name="parent">the activity or event that the wizard should configure</param>
    private void InitWizardData(object parent)
    {
      // The parent is kept inside WizardData, which exposes the process that later steps read as
      // CurrentProcess.
      this.WizardData = new WizardData(parent);
    }

    private void ConfigureClientEvent()
    {
      // Runs only when ProcessCommon reports that the client event should be configured. The
      // client wizard is created from configuration, initialized and executed against the current
      // process, and then added to the host. DropNext is set as the host's finish behaviour.
      if (_processCommon.ConfigureClientEvent)
      {
        SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.SPIntegrationClientWizard SPIntegrationClientPropertyWizard = SourceCode.Configuration.ConfigurationManager.Wizards["ACD8A8B9-2481-4384-BA5C-C27A160DCB4F"].CreateInstance() as SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.SPIntegrationClientWizard;
        SPIntegrationClientPropertyWizard.Initialize(new WizardInitializeArgs(WizardData.CurrentProcess));
        SPIntegrationClientPropertyWizard.Execute(Host);
        Host.AddWizard(SPIntegrationClientPropertyWizard, WizardData.CurrentProcess);
        Host.FinishButtonBehaviour = WizardHostFinishBehaviour.DropNext;
      }
    }
    #endregion
    
    #region event handlers

    private void Wizard_WizardModeChanged(object sender, EventArgs e)
    {
      // Delegates to ProcessCommon, so this needs the ProcessCommon created in InitializeWizard.
      this._processCommon.TogglePagesForWizardMode();
    }   

    #endregion

  }
}
