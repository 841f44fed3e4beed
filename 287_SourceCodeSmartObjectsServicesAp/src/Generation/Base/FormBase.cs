/*
 * Generates, wires and deploys form definitions for the app wizard, recording what it builds in a
 * shared intermediate app model. Derived classes override Configure, Create and Update. DeployNew
 * and DeployWithUpdate call Create, then Deploy, which logs the form XML, normalises area
 * collapsibility, records named form rules into the intermediate form and sends the XML to the
 * forms server. Generate has the auto generator lay out framework views, then hides them, styles
 * the form and adds its standard parameters. The remaining helpers find area items by view or
 * instance guid and build rules (events holding If/Else handlers with conditions and actions)
 * through RuleHelper. Most helpers work on the form's first panel only.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
  using SourceCode.Forms.Authoring;
  using SourceCode.Forms.Authoring.Eventing;
  using SourceCode.Forms.Utilities;
  using SourceCode.SmartObjects.Services.AppWizard.Eventing;
  using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView;
  using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using FormEvent = SourceCode.Forms.Authoring.Eventing.Event;

  /// <summary>
  /// Base for every generated form. The instance state it keeps is the app creator, the
  /// intermediate app, the authoring form being built and the intermediate record describing that
  /// form; the static helpers work only on what is passed to them.
  /// </summary>
  internal class FormBase : IArtifactBase, IDisposable
  {
    /// <summary>
    /// Set once by Dispose(bool), so a second Dispose call or the finalizer does nothing more.
    /// </summary>
    protected bool _disposed;

    /// <summary>
    /// Supplies DebugOutput for logging and stopwatches. It is set to null on dispose, so Deploy
    /// and Generate must not be called after Dispose.
    /// </summary>
    protected AppCreator _appCreator;

    /// <summary>
    /// Taken from the app creator's IApp. It holds the framework objects, views, SmartObjects and
    /// the AppSettings list that every form adds to.
    /// </summary>
    protected IntermediateApp hm; // Helper Methods shortcut

    /// <summary>
    /// Null until Create runs. Deploy, the comment helpers and AddCommentStatusTransfer dereference
    /// it, so Create must come first.
    /// </summary>
    internal Form FormDefinition;

    /// <summary>
    /// Starts with a fresh guid so Generate has a non-empty guid to stamp onto the generated form.
    /// StoreDetails later copies the final form's guid, names and type into it.
    /// </summary>
    protected IntermediateForm _iForm;

    protected bool _isDeployed = false;

    internal FormBase(AppCreator appCreator)
    {
      this._appCreator = appCreator;
      this.hm = appCreator.IApp;
      this._iForm = new IntermediateForm();
      this._iForm.Guid = Guid.NewGuid();
    }
    
    /// <summary>
    /// Hook with an empty default; derived forms put preparation work here.
    /// </summary>
    public virtual void Configure() {}

    /// <summary>
    /// The base version makes an empty form; derived forms replace it, typically through Generate.
    /// DeployNew and DeployWithUpdate always call Create before Deploy.
    /// </summary>
    public virtual void Create()
    {
      this.FormDefinition = new Form();
    }

    /// <summary>
    /// Hook with an empty default. DeployWithUpdate runs it after the first deployment, and its
    /// changes reach the server only through the second Deploy that follows.
    /// </summary>
    public virtual void Update() {}

    /// <summary>
    /// Records the definition guid of each top-level form rule, keyed by its friendly name, so
    /// other code can refer to rules such as "formrule Close" by name. An event qualifies only when
    /// it has a RuleFriendlyName containing "formrule" (case-sensitive), has no subform guid and
    /// has EventType.Event.
    /// </summary>
    protected static void StoreDetails(Form formDefinition, IntermediateForm iForm)
    {
      // Store any custom events
      var customEvents = formDefinition.Events.Cast<FormEvent>().Where(e => e.Properties.Contains("RuleFriendlyName") && e.Properties["RuleFriendlyName"].Contains("formrule") && e.SubFormGuid == Guid.Empty && e.EventType == EventType.Event);
      foreach (FormEvent formRuleEvent in customEvents)
      {
        var name = formRuleEvent.Properties["RuleFriendlyName"];
        // Names already present keep their first guid, so repeat deployments of the same form do
        // not throw on duplicate keys.
        if (!iForm.EventDefinitionIds.Keys.Contains(name))
          iForm.EventDefinitionIds.Add(name, formRuleEvent.DefinitionGuid);
      }
    }

    /// <summary>
    /// Registers this form's intermediate record with the app component once; the reference check
    /// makes repeat calls do nothing. It must run after FormDefinition has its final guid and
    /// names, because those values are copied from it.
    /// </summary>
    protected void StoreDetails(FormType type, string objectName, string category, IntermediateAppComponent iAppComponent)
    {
      // Check if form has already been stored
      if (iAppComponent.IntermediateForms.Contains(this._iForm)) return;

      // Store form
      this._iForm.Category = category;
      // Overwrites the guid set in the constructor with the deployed form's own guid.
      this._iForm.Guid = this.FormDefinition.Guid;
      this._iForm.FriendlyName = FormDefinition.DisplayName;
      this._iForm.SystemName = FormDefinition.Name;
      this._iForm.ObjectName = objectName;
      this._iForm.FormType = type;
      // Only Landing, Report and Submit map to a registered form type id; any other type leaves
      // RegisteredFormTypeId unchanged.
      switch (type)
      {
        case FormType.Landing:
          this._iForm.RegisteredFormTypeId = Constants.FormTypeIdLanding;
          break;
        case FormType.Report:
          this._iForm.RegisteredFormTypeId = Constants.FormTypeIdReport;
          break;
        case FormType.Submit:
          this._iForm.RegisteredFormTypeId = Constants.FormTypeIdSubmit;
          break;
      }

      // From here the component shares the same _iForm instance, so later changes to _iForm are
      // seen through the component too.
      iAppComponent.IntermediateForms.Add(this._iForm);
    }

    /// <summary>
    /// Single pass: build the form through the overridable Create, then deploy it.
    /// </summary>
    public void DeployNew()
    {
      this.Create();
      this.Deploy();
    }

    /// <summary>
    /// Two-phase deployment: Update sees a form that has already been deployed once, and the second
    /// Deploy publishes whatever Update changed.
    /// </summary>
    public void DeployWithUpdate()
    {
      this.Create();
      this.Deploy();
      this.Update();
      this.Deploy();
    }

    /// <summary>
    /// Order matters. Collapsibility is normalised and the rule ids are stored before ToXml is
    /// called, so the serialised form carries the final IsCollapsible values. The category sent to
    /// the server is iForm.Category.
    /// </summary>
    protected static void Deploy(Form definition, IntermediateForm iForm, string category)
    {
      SetViewCollapsibility(definition);

      StoreDetails(definition, iForm);

      // Deploy the view
      ConnectionSettings.FormsManager.DeployForms(definition.ToXml(), iForm.Category, false);
    }

    /// <summary>
    /// Writes the form XML to the debug log before deploying and the deployed definition after,
    /// then logs the elapsed time under "Deployment". FormDefinition must be set.
    /// </summary>
    public void Deploy()
    {
      var sw = this._appCreator.DebugOutput.NewStopwatch();
      this._appCreator.DebugOutput.WriteStringToDebugLog(AppWizard.Debugging.ArtifactType.Artefact_Form, this.FormDefinition.ToXml(), AppWizard.Debugging.DebugOutput.GetCurrentMethod(), this.FormDefinition.Name, AppWizard.Debugging.DebugOutput.GetLineNumber(), true);
      Deploy(this.FormDefinition, this._iForm, this._iForm.Category);
      this._appCreator.DebugOutput.WriteDefinitionToDebugLog(AppWizard.Debugging.ArtifactType.Artefact_Form, this.FormDefinition.Guid, AppWizard.Debugging.DebugOutput.GetCurrentMethod(), this.FormDefinition.Name, AppWizard.Debugging.DebugOutput.GetLineNumber(), false);
      this._appCreator.DebugOutput.WriteStopwatch("Deployment", this.FormDefinition.Name, sw);
    }

    // Use C# destructor syntax for finalization code.
    // This destructor will run only if the Dispose method
    // does not get called.
    // It gives your base class the opportunity to finalize.
    // Do not provide destructors in types derived from this class.
    ~FormBase()
    {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(false) is optimal in terms of
      // readability and maintainability.
      Dispose(false);
    }

    // Implement IDisposable.
    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    public void Dispose()
    {
      // Disposes managed state; the finalizer calls the same method with false.
      Dispose(true);
    }

    // Dispose(bool disposing) executes in two distinct scenarios.
    // If disposing equals true, the method has been called directly
    // or indirectly by a user's code. Managed and unmanaged resources
    // can be disposed.
    // If disposing equals false, the method has been called by the 
    // runtime from inside the finalizer and you should not reference 
    // other objects. Only unmanaged resources can be disposed.
    protected virtual void Dispose(bool disposing)
    {
      // Check to see if Dispose has already been called.
      if (!this._disposed)
      {
        // Both the explicit and the finalizer path only drop these references; nothing else is
        // released.
        this._appCreator = null;
        this.hm = null;

        this._disposed = true;
      }
    }

    /// <summary>
    /// Adds two app settings (title and detail) for this form to the shared settings list, then
    /// prefixes the load rule with a handler that, when no FormTitle parameter was passed, loads
    /// both settings through the AppSetting SmartObject into the FormTitle and FormDetail
    /// parameters. SortBy is computed after each Add, so with 4 existing settings the title gets 5
    /// and the detail gets 6.
    /// </summary>
    protected void StoreFormTitleDetail(string title, string detail, string objectName, string formName, FormEvent formruleLoad)
    {
      IntermediateAppSetting iasTitle = new IntermediateAppSetting();
      iasTitle.Guid = Guid.NewGuid();
      iasTitle.Title = "Title: " + objectName;
      iasTitle.Value = title;
      iasTitle.Detail = formName;
      iasTitle.SortBy = hm.AppSettings.Count + 1;
      iasTitle.AppSettingType = AppSettingType.FormTitleAndDetail;
      iasTitle.AppSettingGroup = AppSettingGroup.TitleAndDetail;
      hm.AppSettings.Add(iasTitle);

      IntermediateAppSetting iasDetail = new IntermediateAppSetting();
      iasDetail.Guid = Guid.NewGuid();
      iasDetail.Title = "Detail: " + objectName;
      iasDetail.Value = detail;
      iasDetail.Detail = formName;
      iasDetail.SortBy = hm.AppSettings.Count + 1;
      iasDetail.AppSettingType = AppSettingType.FormTitleAndDetail;
      iasDetail.AppSettingGroup = AppSettingGroup.TitleAndDetail;
      hm.AppSettings.Add(iasDetail);

      // Requires the app to contain a SmartObject of type AppSetting; its guid and ID column are
      // used to load each setting by the setting's guid.
      IntermediateSmartObject appSettingSmartObject = hm.GetSmartObjectByType(AppComponentType.AppSetting);

      // Inserted at index 0 so the title lookup runs before any handler already in the load rule;
      // the next three lines rely on it being at index 0.
      formruleLoad.Handlers.Insert(0, RuleHelper.NewIfHandler(RuleType.Form));
      formruleLoad.Handlers[0].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.Form, "FormTitle"));
      formruleLoad.Handlers[0].Actions.Add(RuleHelper.ExecuteSmartObjectLoad(RuleType.Form, appSettingSmartObject.Guid, appSettingSmartObject.IDColumn, iasTitle.Guid.ToString(), "FormTitle", MappingTargetType.Parameter));
      formruleLoad.Handlers[0].Actions.Add(RuleHelper.ExecuteSmartObjectLoad(RuleType.Form, appSettingSmartObject.Guid, appSettingSmartObject.IDColumn, iasDetail.Guid.ToString(), "FormDetail", MappingTargetType.Parameter));
    }

    /// <summary>
    /// Builds the standard form-level rules for a generated form and returns the new "formrule
    /// Load" rule. The first panel must contain the form behaviour, full header and footer
    /// framework views, because their area item guids are read without a null check. When the form
    /// has a "formrule Close" event, header logo clicks and the action bar Cancel are wired to it.
    /// Load is registered to run from the init rule, and a "formrule Check State" rule is added for
    /// every form type except Registration.
    /// </summary>
    protected FormEvent FormruleLoadWithFramework(FormType type, bool isReadOnly, Form generatedForm)
    {
      // Create the Form Level Rules
      IntermediateView actionBarView = GetActionBar(generatedForm.Panels[0].Areas);
      // The action bar is optional: with neither a submit nor a review action bar present, both
      // the guid and the area item stay empty, and the Cancel, review and Check State wiring below
      // is skipped.
      Guid actionBarAreaItemId = actionBarView != null ? actionBarView.Guid : Guid.Empty;
      Forms.Authoring.AreaItem actionBarAreaItem = actionBarView != null ? GetAreaItem(generatedForm.Panels[0].Areas, actionBarAreaItemId) : null;
      // Each of these three lookups throws if the view is absent from the first panel.
      Guid formBehaviourView = GetAreaItem(generatedForm.Panels[0].Areas, this.hm.GetFrameworkObject(FrameworkType.FormBehaviour).Guid).Guid;
      Guid formHeaderFullView = GetAreaItem(generatedForm.Panels[0].Areas, this.hm.GetFrameworkObject(FrameworkType.FormHeaderFull).Guid).Guid;
      Guid formFooterView = GetAreaItem(generatedForm.Panels[0].Areas, this.hm.GetFrameworkObject(FrameworkType.FormFooter).Guid).Guid;

      // Add Form Rule Close
      var defaultcloseRule = RuleHelper.GetEventByRuleName("formrule Close", generatedForm.Events);
      // The close rule exists only if the caller added it earlier, for example through
      // AddFormruleClose.
      if (defaultcloseRule != null)
      {
        var rulePair = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.FormHeaderFull);
        // Landing forms never get the close-on-logo behaviour, even when the full header is
        // present.
        if (GetAreaItems(rulePair.Guid, generatedForm.Panels[0].Areas).FirstOrDefault() != null && type != FormType.Landing) //only enable when form header full is in the form
          CloseOnFullHeaderLogoClick(defaultcloseRule.DefinitionGuid, rulePair, formHeaderFullView, generatedForm);

        // Redirects the base Cancel button rule to the form's close rule.
        if (actionBarAreaItem != null)
          ActionBarCancel(defaultcloseRule.DefinitionGuid, generatedForm);
      }


      //Set default values for framework views
      var formBehaviourR = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.FormBehaviour);
      // Adds the rules that push the form's max width and page colour settings from the form
      // behaviour view.
      generatedForm.Events.Add(ItemView.FormBehaviour.FormLevelMaxWidthChanged(generatedForm.Guid, formBehaviourView, formBehaviourR));
      generatedForm.Events.Add(ItemView.FormBehaviour.FormLevelPageColorChanged(generatedForm.Panels[0].Areas, generatedForm.Events, generatedForm.Guid, formBehaviourView, formBehaviourR));

      // Add the Form Rule Load
      var formRuleLoad = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Load", generatedForm.Name, generatedForm.Guid);
      // Added to Events before ReorderInitRules runs, so the init rule can call it by definition
      // guid.
      generatedForm.Events.Add(formRuleLoad);

      // Only the review action bar gets its InstanceID passed on to the other views on load.
      if (actionBarAreaItem != null && actionBarView.FrameworkType == FrameworkType.ActionBarReview)
        MapActionBarReviewOnFormruleLoad(formRuleLoad, actionBarAreaItem.Guid, generatedForm);

      // Puts the call to Load into the init rule, after the form behaviour and review action bar
      // inits.
      ReorderInitRules(generatedForm, formRuleLoad);

      // Set Form Permissions
      if (type != FormType.Registration)
        if (actionBarAreaItem == null)
          FormruleCheckState(formRuleLoad, generatedForm);
        else
          FormruleCheckState(formRuleLoad, generatedForm, isReadOnly, actionBarView, actionBarAreaItem.Guid);

      // Runs last so it sees all the rules added above.
      RuleHelper.AddMissingFormDetail(this._appCreator.DebugOutput, generatedForm);

      return formRuleLoad;
    }

    /// <summary>
    /// Returns the action bar framework view used on these areas. The submit bar is checked first,
    /// so it wins when both are present; the method returns null when neither is placed.
    /// </summary>
    protected IntermediateView GetActionBar(AreaCollection areas)
    {
      var ab = hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);
      if (GetAreaItems(ab.Guid, areas).Count > 0)
        return (IntermediateView)ab;

      ab = hm.GetFrameworkObject(FrameworkType.ActionBarReview);
      if (GetAreaItems(ab.Guid, areas).Count > 0)
        return (IntermediateView)ab;

      return null;
    }

    /// <summary>
    /// Creates "formrule Close" with two handlers: the first closes the subform when the OpenedAs
    /// parameter equals "SubForm", and the Else handler runs the supplied action. The code indexes
    /// Handlers[0] right after GetOrAddLastConditionlessHandler, so it expects that call to leave a
    /// single handler at index 0.
    /// </summary>
    protected static FormEvent AddFormruleClose(SourceCode.Forms.Authoring.Eventing.Action notSubformCloseAction, Form generatedForm)
    {
      FormEvent formruleClose = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Close", generatedForm.Name, generatedForm.Guid);
      generatedForm.Events.Add(formruleClose);
      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, formruleClose);

      formruleClose.Handlers[0].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "OpenedAs", "SubForm"));
      formruleClose.Handlers[0].Actions.Add(RuleHelper.CloseASubviewOrSubform(RuleType.Form));
      formruleClose.Handlers.Add(RuleHelper.NewElseHandler(RuleType.Form));
      formruleClose.Handlers[1].Actions.Add(notSubformCloseAction);

      return formruleClose;
    }

    /// <summary>
    /// Finds the base form's Cancel rule by its fixed caption, disables its first inherited action
    /// and appends a call to the close rule. It returns null and changes nothing when no top-level
    /// event has that caption; it assumes the rule it finds already has at least one handler and
    /// action.
    /// </summary>
    protected static FormEvent ActionBarCancel(Guid formruleCloseDefinitionGuid, Form generatedForm)
    {
      var abCancelClick = generatedForm.Events.Cast<FormEvent>().FirstOrDefault(e => e.SubFormGuid == Guid.Empty && e.Properties.Cast<Forms.Authoring.Property>().Any(prop => prop.Value == "When Cancel Button is Clicked")); //search by caption since the caption is always the same on the base form
      if (abCancelClick != null)
      {
        abCancelClick.Handlers[0].Actions[0].IsInherited = false;
        abCancelClick.Handlers[0].Actions[0].IsEnabled = false;
        RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, abCancelClick).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleCloseDefinitionGuid));
      }

      return abCancelClick;
    }

    /// <summary>
    /// Adds a rule that runs the close rule when the full header's logo picture is clicked, then
    /// does the same for every thin header. Control ids come from the framework full header, while
    /// the view guid and system name come from the formHeaderFull argument.
    /// </summary>
    protected void CloseOnFullHeaderLogoClick(Guid formruleCloseDefinitionGuid, IntermediateView formHeaderFull, Guid formHeaderFullAreaItemId, Form generatedForm)
    {
      IntermediateView originalFormHeaderFull = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.FormHeaderFull);
      string controlCaption = "HeaderLogo Picture";
      FormEvent defaultFormFullLogoClick = RuleHelper.WhenControlClicked(formHeaderFull.Guid, formHeaderFull.SystemName, originalFormHeaderFull.ControlDefinitionIds[controlCaption], controlCaption, formHeaderFullAreaItemId);
      generatedForm.Events.Add(defaultFormFullLogoClick);
      defaultFormFullLogoClick.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      defaultFormFullLogoClick.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleCloseDefinitionGuid));

      // Add the On Thin HeaderLogo Click to Call the Form close Rule
      CloseOnThinHeaderLogoClick(formruleCloseDefinitionGuid, generatedForm);
    }

    /// <summary>
    /// Adds one logo-click rule per thin header instance, across every panel, so tabs that each
    /// hold a thin header all close the form.
    /// </summary>
    protected void CloseOnThinHeaderLogoClick(Guid formruleCloseDefinitionGuid, Form generatedForm)
    {
      IntermediateView formHeaderThin = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.FormHeaderThin);
      string controlCaption = "HeaderLogo Picture";
      foreach (Forms.Authoring.Panel item in generatedForm.Panels)
        foreach (Forms.Authoring.AreaItem areaItem in GetAreaItems(formHeaderThin.Guid, item.Areas))
        {
          FormEvent defaultFormThinLogoClick = RuleHelper.WhenControlClicked(areaItem.ViewGuid, formHeaderThin.SystemName, formHeaderThin.ControlDefinitionIds[controlCaption], controlCaption, areaItem.Guid);
          generatedForm.Events.Add(defaultFormThinLogoClick);
          defaultFormThinLogoClick.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
          defaultFormThinLogoClick.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleCloseDefinitionGuid));
        }
    }

    /// <summary>
    /// Creates "formrule Check State" and has the load rule call it from its last conditionless
    /// handler. Handler 0, when OpenedAs is "SubForm", hides every full header, thin header and
    /// footer instance in all panels; handler 1, the Else, shows the same instances again. The
    /// overload below appends to both handlers by index, so they must stay at 0 and 1.
    /// </summary>
    protected FormEvent FormruleCheckState(FormEvent formruleLoad, Form generatedForm)
    {
      // Add View actions to Form Rule Check State
      FrameworkType[] frameworks = new[] { FrameworkType.FormHeaderFull, FrameworkType.FormHeaderThin, FrameworkType.FormFooter };
      List<Forms.Authoring.AreaItem> frameworkAreaItems = new List<Forms.Authoring.AreaItem>();
      foreach (Forms.Authoring.Panel p in generatedForm.Panels)
        foreach (FrameworkType type in frameworks)
          frameworkAreaItems.AddRange(GetAreaItems(hm.GetFrameworkObject(type).Guid, p.Areas));

      var formruleCheckState = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Check State", generatedForm.Name, generatedForm.Guid);
      generatedForm.Events.Add(formruleCheckState);

      // The If handler must be added before the condition and hide actions that index Handlers[0].
      formruleCheckState.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));

      // Execute the formruleCheckState when the view is embedded as a subform
      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, formruleLoad).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleCheckState.DefinitionGuid));
      formruleCheckState.Handlers[0].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "OpenedAs", "SubForm"));

      // Hide the framework views
      foreach (Forms.Authoring.AreaItem aItem in frameworkAreaItems)
        formruleCheckState.Handlers[0].Actions.Add(RuleHelper.ShowOrHideView(false, aItem.ViewGuid, aItem.Guid));

      // Else branch at index 1 receives the matching show actions.
      formruleCheckState.Handlers.Add(RuleHelper.NewElseHandler(RuleType.Form));

      // Unhide the framework views
      foreach (Forms.Authoring.AreaItem aItem in frameworkAreaItems)
        formruleCheckState.Handlers[1].Actions.Add(RuleHelper.ShowOrHideView(true, aItem.ViewGuid, aItem.Guid));

      return formruleCheckState;
    }

    /// <summary>
    /// Adds action bar handling to the basic Check State rule. As a subform, a read-only form hides
    /// the whole action bar and an editable form hides only its Cancel button. Otherwise a
    /// read-only form shows the bar again, and the Cancel button is always shown, so an editable
    /// form outside a subform shows the Cancel button only.
    /// </summary>
    protected FormEvent FormruleCheckState(FormEvent formruleLoad, Form generatedForm, bool isReadOnly, IntermediateView actionBarView, Guid actionBarAreaItemId)
    {
      var formruleCheckState = this.FormruleCheckState(formruleLoad, generatedForm);

      // Hide the Cancel Button
      if (isReadOnly)
        formruleCheckState.Handlers[0].Actions.Add(RuleHelper.ShowOrHideView(false, actionBarView.Guid, actionBarAreaItemId));
      else
        formruleCheckState.Handlers[0].Actions.Add(RuleHelper.ShowOrHideControl(actionBarView.Guid, false, actionBarView.ControlDefinitionIds["Cancel Button"], actionBarAreaItemId));

      // Unhide the Cancel Button
      if (isReadOnly)
        formruleCheckState.Handlers[1].Actions.Add(RuleHelper.ShowOrHideView(true, actionBarView.Guid, actionBarAreaItemId));
      // Runs for both read-only and editable forms.
      formruleCheckState.Handlers[1].Actions.Add(RuleHelper.ShowOrHideControl(actionBarView.Guid, true, actionBarView.ControlDefinitionIds["Cancel Button"], actionBarAreaItemId));

      return formruleCheckState;
    }

    /// <summary>
    /// Adds a transfer to the load rule's last conditionless handler that copies the review action
    /// bar's InstanceID view parameter to the form's InstanceID parameter and to the InstanceID
    /// parameter of every area item that hosts a view. The action bar itself hosts a view, so it is
    /// also mapped to itself. With three views on one panel, for example, the transfer holds 1 + 3
    /// = 4 mappings.
    /// </summary>
    protected static void MapActionBarReviewOnFormruleLoad(FormEvent formruleLoad, Guid actionBarAreaItemId, Form generatedForm)
    {
      var orAddLastConditionlessHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, formruleLoad);

      List<Forms.Authoring.Eventing.Mapping> mappings = new List<Forms.Authoring.Eventing.Mapping>()
      {
        RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", MappingSourceType.ViewParameter, "InstanceID", actionBarAreaItemId)
      };

      foreach (Forms.Authoring.Panel panel in generatedForm.Panels)
      {
        foreach (Forms.Authoring.Area area in panel.Areas)
        {
          foreach (Forms.Authoring.AreaItem areaItem in area.Items)
          {
            // Area items without a view guid (such as non-view items) are skipped.
            if (areaItem.ViewGuid != Guid.Empty)
              mappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ViewParameter, "InstanceID", areaItem.Guid, MappingSourceType.ViewParameter, "InstanceID", actionBarAreaItemId));
          }
        }
      }

      orAddLastConditionlessHandler.Actions.Add(RuleHelper.TransferData(RuleType.Form, generatedForm.Guid, mappings));
    }

    /// <summary>
    /// Mapping that sets the footer's hidden validation message label to null, clearing messages
    /// from a previous validation run.
    /// </summary>
    protected Forms.Authoring.Eventing.Mapping ClearValidationMapping(Guid formFooterAreaItemId)
    {
      IntermediateView formFooter = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.FormFooter);
      return RuleHelper.CreateValueMapping(MappingTargetType.EventInstance, formFooter.ControlDefinitionIds["hidden ValidationMessage Data Label"].ToString(), formFooterAreaItemId, (string)null);
    }

    /// <summary>
    /// Builds a mapping that appends to the footer's hidden validation label. The label's current
    /// value is inserted at the front of the sources, so if the label holds "A" and the new source
    /// gives "B", the label ends up as "AB". The collection passed in is changed in place.
    /// </summary>
    public Forms.Authoring.Eventing.Mapping CreateValidationMapping(Guid formFooterAreaItemId, SourceMappingCollection smc)
    {
      IntermediateView formFooter = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.FormFooter);
      smc.Insert(0, RuleHelper.CreateBasicSourceMapping(MappingSourceType.EventInstance, formFooter.ControlDefinitionIds["hidden ValidationMessage Data Label"].ToString(), formFooterAreaItemId));
      return RuleHelper.CreateRawValueMapping(MappingTargetType.EventInstance, formFooter.ControlDefinitionIds["hidden ValidationMessage Data Label"].ToString(), formFooterAreaItemId, RuleHelper.SourceMappingToXml(smc));
    }

    /// <summary>
    /// Wraps a single source in a new collection and delegates to the overload above.
    /// </summary>
    public Forms.Authoring.Eventing.Mapping CreateValidationMapping(Guid formFooterAreaItemId, SourceMapping sourceMapping)
    {
      Forms.Authoring.Eventing.SourceMappingCollection collection = new Forms.Authoring.Eventing.SourceMappingCollection(new Forms.Authoring.Eventing.Mapping());
      collection.Add(sourceMapping);
      return CreateValidationMapping(formFooterAreaItemId, collection);
    }

    /// <summary>
    /// Lets RuleHelper build the validation group handlers, then adds to the last handler a
    /// transfer that appends the returned validation message source to the footer label.
    /// </summary>
    public void CreateValidationGroupActionHandlers(Forms.Authoring.Eventing.HandlerCollection handlers, Guid artifactId, string validationTargetName, Forms.Authoring.ValidationGroup validationGroup, ValidationGroupCollection validationGroups, Guid formFooterAreaItemId)
    {
      Forms.Authoring.Eventing.SourceMapping rule = RuleHelper.CreateValidationGroupActionHandlers(RuleType.Form, handlers, artifactId, validationTargetName, validationGroup, validationGroups);
      // Handlers must not be empty after the RuleHelper call, or the index Count - 1 is invalid.
      handlers[handlers.Count - 1].Actions.Add(RuleHelper.TransferData(RuleType.Form, artifactId, CreateValidationMapping(formFooterAreaItemId, rule)));
    }

    /// <summary>
    /// Creates "formrule Validate For Save", whose If handler starts by clearing the footer
    /// validation label; callers add their checks to it and must add the rule to the form's Events
    /// themselves.
    /// </summary>
    protected FormEvent AddFormruleValidateForSave(Guid formId, string formName, Guid formFooterAreaItemId)
    {
      var formruleValidateForSave = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate For Save", formName, formId);
      // Handlers.Add returns the new handler's index, used on the next line.
      var rule = formruleValidateForSave.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      formruleValidateForSave.Handlers[rule].Actions.Add(RuleHelper.TransferData(RuleType.Form, formId, this.ClearValidationMapping(formFooterAreaItemId)));
      return formruleValidateForSave;
    }

    /// <summary>
    /// Creates a rule with three handlers: 0 runs the validate-for-save rule, 1 continues when the
    /// footer's validation label is empty, and 2 (Else) shows a warning built from the label's
    /// text. Callers add the success actions to handler 1 and add the rule to the form's Events
    /// themselves.
    /// </summary>
    protected FormEvent AddFormruleWithFooterValidation(string ruleName, string validationFailedForX, Guid formId, string formName, Guid formFooterAreaItemId, Guid formruleValidateForSaveDefId)
    {
      var formFooter = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.FormFooter);
      var formRule = RuleHelper.NewUnboundRule(RuleType.Form, ruleName, formName, formId);

      formRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      formRule.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleValidateForSaveDefId));

      formRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      formRule.Handlers[1].Conditions.Add(RuleHelper.IfControlNotSpecified(formFooter.ControlDefinitionIds["hidden ValidationMessage Data Label"], formFooterAreaItemId));

      formRule.Handlers.Add(RuleHelper.NewElseHandler(RuleType.Form));
      string rawValue = RuleHelper.SourceMappingToXml(MappingSourceType.EventInstance, formFooter.ControlDefinitionIds["hidden ValidationMessage Data Label"].ToString(), formFooterAreaItemId);
      // The message title becomes "Validation Failed For " plus the given text, so "Order" yields
      // "Validation Failed For Order".
      formRule.Handlers[2].Actions.Add(RuleHelper.ShowMessageRaw(RuleType.Form, RuleHelper.MessageBoxSize.Medium, RuleHelper.MessageBoxType.Warning, "Form Validation", "Validation Failed For " + validationFailedForX, rawValue));

      return formRule;
    }

    /// <summary>
    /// Creates a tab panel plus its matching Panel control (both with the same guid) and fills it
    /// with framework views in order. Tab 0 gets the record-tab behaviour at index 0, form
    /// behaviour at 1 and the footer at 2; any other tab gets the subform-tab behaviour at 0 and
    /// the footer at 1. Each view also gets an Init action in the form's init rule.
    /// </summary>
    protected Forms.Authoring.Panel CreateNewTab(string title, int tabIndex, Guid formId, string formName, ControlCollection controls, Forms.Authoring.Eventing.EventCollection events)
    {
      var newTab = new Forms.Authoring.Panel(title + " Panel");
      var newTabControl = new Forms.Authoring.Control(title + " Panel", "Panel");
      newTabControl.SetGuid(newTab.Guid);
      controls.Add(newTabControl);
      RuleHelper.OverwriteProperty("ControlName", newTabControl.Name, newTabControl.Properties);
      RuleHelper.OverwriteProperty("Title", title, newTabControl.Properties);

      int index = 0;

      // Add the tab's form behaviour view
      FrameworkType itemFrameworkType = tabIndex == 0 ? FrameworkType.FormBehaviourInRecordTab : FrameworkType.FormBehaviourInSubformTab;
      IntermediateObject specialStatus = this.hm.GetFrameworkObject(itemFrameworkType);
      // The title adds the tab index to the system name, so area items of the same framework view
      // on different tabs stay distinct.
      this.AddViewToFormTab(specialStatus.SystemName + " " + tabIndex, false, false, index++, specialStatus.Guid, newTab, formId, formName, controls, events);

      // Add Framework Form Behaviour
      if (tabIndex == 0)
      {
        IntermediateObject formBehaviour = this.hm.GetFrameworkObject(FrameworkType.FormBehaviour);
        this.AddViewToFormTab(formBehaviour.SystemName + " " + tabIndex, false, false, index++, formBehaviour.Guid, newTab, formId, formName, controls, events);
      }

      IntermediateObject footer = this.hm.GetFrameworkObject(FrameworkType.FormFooter);
      this.AddViewToFormTab(footer.SystemName + " " + tabIndex, false, false, index++, footer.Guid, newTab, formId, formName, controls, events);

      return newTab;
    }

    protected Forms.Authoring.Panel CreateCommentsTab(bool isReadOnly, int tabIndex, Guid formId, string formName, ControlCollection controls, Forms.Authoring.Eventing.EventCollection events)
    {
      // Comment tabs are normally created with a non-zero index, giving behaviour at 0 and footer
      // at 1 before the comment views are inserted.
      var newTab = this.CreateNewTab("Comments", tabIndex, formId, formName, controls, events);

      // Inserting at 1 and 2 places the comment views between the behaviour view and the footer:
      // an editable tab ends as behaviour, add comment, comment list, footer; a read-only tab as
      // behaviour, comment list, footer.
      int i = 1; //status items are index 1, 2
      if (!isReadOnly)
      {
        IntermediateView addComment = this.hm.GetView(typeof(CommentSpecific));
        // These comment views register their controls and init actions on FormDefinition rather
        // than on the collections passed in, so FormDefinition must be the form that receives this
        // tab.
        AddViewToFormTab(addComment.AreaItemControlTitle, true, true, i++, addComment.Guid, newTab, this.FormDefinition.Guid, this.FormDefinition.Name, this.FormDefinition.Controls, this.FormDefinition.Events);
      }

      // Add View Items
      IntermediateView viewComments = this.hm.GetView(typeof(ListView.Comment));
      AddViewToFormTab(viewComments.AreaItemControlTitle, true, true, i++, viewComments.Guid, newTab, this.FormDefinition.Guid, this.FormDefinition.Name, this.FormDefinition.Controls, this.FormDefinition.Events);

      return newTab;
    }

    /// <summary>
    /// Places a view on a panel at the given area position and returns the new area item's guid. It
    /// creates an AreaItem control and an Area control, gives the authoring AreaItem and Area the
    /// same guids as those controls, and adds a synchronous Init action for the view instance to
    /// the first handler of the form's init rule. The index must lie between 0 and the panel's
    /// current area count.
    /// </summary>
    protected static Guid AddViewToFormTab(string title, bool showTitle, bool isVisible, int index, Guid viewGuid, Forms.Authoring.Panel panel, Guid formId, string formSystemName, ControlCollection controls, Forms.Authoring.Eventing.EventCollection events)
    {
      var newAreaItem = new Forms.Authoring.Control();
      newAreaItem.Type = "AreaItem";
      newAreaItem.Name = newAreaItem.Guid.ToString() + " AreaItem";
      newAreaItem.DisplayName = title + " AreaItem";
      if (showTitle)
        newAreaItem.Properties.Add("Title", title);
      // Writes "true" or "false" in lower case.
      RuleHelper.OverwriteProperty("IsVisible", isVisible.ToString().ToLower(), newAreaItem.Properties);
      controls.Add(newAreaItem);

      var newArea = new Forms.Authoring.Control();
      newArea.Type = "Area";
      newArea.Name = newArea.Guid.ToString() + "Area";
      newArea.DisplayName = title + "Area";
      controls.Add(newArea);

      var item = new Forms.Authoring.AreaItem(viewGuid);
      item.SetGuid(newAreaItem.Guid);

      var area = new Forms.Authoring.Area();
      area.SetGuid(newArea.Guid);
      area.Items.Add(item);

      // Insert shifts later areas right, so callers that insert several views must increase the
      // index themselves.
      panel.Areas.Insert(index, area);

      var initAction = new Forms.Authoring.Eventing.Action() { ActionType = Forms.Authoring.Eventing.ActionType.View, ExecutionType = Forms.Authoring.Eventing.ActionExecutionType.Synchronous, InstanceGuid = item.Guid, };
      initAction.Properties.Add("Location", "Form");
      initAction.Properties.Add("Method", "Init");
      initAction.Properties.Add("ViewID", viewGuid.ToString());

      // The init action runs when the form initialises; ReorderInitRules can later move some of
      // these actions ahead of the others.
      RuleHelper.GetOrCreateInitEvent(RuleType.Form, formSystemName, formId, events).Handlers[0].Actions.Add(initAction);

      return newAreaItem.Guid;
    }

    /// <summary>
    /// Moves the area holding the named view to a new position in the first panel. The view must be
    /// present there; the index is applied after removal, so it counts positions among the
    /// remaining areas.
    /// </summary>
    protected static void MoveView(string viewName, int index, Form generatedForm)
    {
      AreaCollection areas = generatedForm.Panels[0].Areas;
      Forms.Authoring.Area u = GetArea(viewName, generatedForm);
      areas.Remove(u);
      areas.Insert(index, u);
    }

    /// <summary>
    /// Moves several views as a block to one position while keeping their given order. With views
    /// [A, B], removed becomes [B, A]; inserting B at the index and then A at the same index leaves
    /// A before B. Each named view must be present in the first panel.
    /// </summary>
    protected static void MoveViews(string[] viewNames, int index, Form generatedForm)
    {
      AreaCollection areas = generatedForm.Panels[0].Areas;
      List<Forms.Authoring.Area> removed = new List<Forms.Authoring.Area>();
      int destinationIndex = index;
      foreach (string viewName in viewNames)
      {
        Forms.Authoring.Area u = GetArea(viewName, generatedForm);
        removed.Insert(0, u);
        areas.Remove(u);
      }

      foreach (Forms.Authoring.Area u in removed)
      {
        areas.Insert(index, u);
        destinationIndex++;
      }
    }

    /// <summary>
    /// Same block move as the string overload, taking each view's SystemName as the name to look
    /// up.
    /// </summary>
    protected static void MoveViews(List<IntermediateView> iViews, int index, Form generatedForm)
    {
      var areas = generatedForm.Panels[0].Areas;
      List<Forms.Authoring.Area> removed = new List<Forms.Authoring.Area>();
      int destinationIndex = index;
      foreach (IntermediateView iView in iViews)
      {
        Forms.Authoring.Area u = GetArea(iView.SystemName, generatedForm);
        removed.Insert(0, u);
        areas.Remove(u);
      }

      foreach (Forms.Authoring.Area u in removed)
      {
        areas.Insert(index, u);
        destinationIndex++;
      }
    }

    /// <summary>
    /// Sets or replaces the Title property of the named view's area item on the first panel; the
    /// view must be present there or the area lookup returns null.
    /// </summary>
    protected static void SetViewTitle(string viewName, string title, Form generatedForm)
    {
      var area = GetArea(viewName, generatedForm);
      var areaItem = area.Items.Cast<Forms.Authoring.AreaItem>().FirstOrDefault(ai => ai.ViewName == viewName);
      if (areaItem.Properties.Cast<Forms.Authoring.Property>().Any(prop => prop.Name == "Title"))
        areaItem.Properties.Cast<Forms.Authoring.Property>().FirstOrDefault(prop => prop.Name == "Title").Value = title;
      else
        areaItem.Properties.Add("Title", title);
    }

    /// <summary>
    /// Titles each view as its object name plus " Detail", for example "Order Detail".
    /// </summary>
    protected static void SetDefaultViewTitles(List<IntermediateView> iViews, Form generatedForm)
    {
      foreach (var iView in iViews)
        SetViewTitle(iView.SystemName, iView.ObjectName + " Detail", generatedForm);
    }

    /// <summary>
    /// Returns the first area on the first panel holding an item for the named view, or null when
    /// there is none.
    /// </summary>
    protected static Forms.Authoring.Area GetArea(string viewName, Form generatedForm)
    {
      return generatedForm.Panels[0].Areas.Cast<Forms.Authoring.Area>().FirstOrDefault(a => a.Items.Cast<Forms.Authoring.AreaItem>().Any(areaItem => areaItem.ViewName == viewName));
    }

    /// <summary>
    /// Returns the area containing the given area item instance, or null.
    /// </summary>
    protected static Forms.Authoring.Area GetArea(Guid areaItemId, AreaCollection areas)
    {
      return areas.Cast<Forms.Authoring.Area>().FirstOrDefault(a => a.Items.Cast<Forms.Authoring.AreaItem>().Any(areaItem => areaItem.Guid == areaItemId));
    }

    /// <summary>
    /// Hides every instance of both the submit and the review action bars by setting their area
    /// items' IsVisible to false.
    /// </summary>
    protected void HideActionBar(AreaCollection areas)
    {
      HideAreaItems(new List<Guid> { this.hm.GetFrameworkObject(FrameworkType.ActionBarSubmit).Guid, this.hm.GetFrameworkObject(FrameworkType.ActionBarReview).Guid }, areas);
    }

    /// <summary>
    /// Sets IsVisible to "false" on every area item that hosts any of the given views.
    /// </summary>
    protected static void HideAreaItems(List<Guid> viewIds, AreaCollection areas)
    {
      foreach (Guid viewId in viewIds)
        foreach (Forms.Authoring.AreaItem areaItem in GetAreaItems(viewId, areas))
          RuleHelper.OverwriteProperty("IsVisible", "false", areaItem.Properties);
    }

    /// <summary>
    /// Same as above, but across every panel rather than one area collection.
    /// </summary>
    protected static void HideAreaItems(List<Guid> viewIds, PanelCollection panels)
    {
      foreach (Guid viewId in viewIds)
        foreach (Forms.Authoring.Panel p in panels)
          foreach (Forms.Authoring.AreaItem areaItem in GetAreaItems(viewId, p.Areas))
            RuleHelper.OverwriteProperty("IsVisible", "false", areaItem.Properties);
    }

    /// <summary>
    /// Adds a form parameter of the given data type with a default value.
    /// </summary>
    protected static void AddParameter(Form generatedForm, string Name, ParameterDataType type, string DefaultValue)
    {
      generatedForm.Parameters.Add(Name, type, DefaultValue);
    }

    /// <summary>
    /// Only for secondary app components: adds a Text parameter for each parent mapping name except
    /// InstanceID, plus one named after the view's object, so object "Order" yields "OrderID".
    /// Other component types get no parameters.
    /// </summary>
    protected static void AddRelativeParameters(Form generatedForm, IntermediateAppComponent iAppCompontent, Base.IntermediateView intermediateView, bool parent)
    {
      if (iAppCompontent.AppComponentType == AppComponentType.AppSecondary)
      {
        //Only match to inner SOs
        foreach (string k in intermediateView.ParentObjectMappingNames)
          if (k != "InstanceID")
            generatedForm.Parameters.Add(k, ParameterDataType.Text, "");
        generatedForm.Parameters.Add(intermediateView.ObjectName + "ID", ParameterDataType.Text, "");
      }
    }

    /// <summary>
    /// Adds two rules for a worklist control: "Refreshed" with an If handler holding an empty data
    /// transfer, and "Double-Clicked" with a synchronous SSO action opening, in a new window, a URL
    /// built from the worklist's item data. Only the Refreshed rule is returned;
    /// FormruleRefreshLists later finds it by name and source guid.
    /// </summary>
    protected FormEvent AddWorklistRules(Guid worklistControlId, Form generatedForm)
    {
      // Rule for when the worklist is refreshed
      var whenWorklistRefreshed = new FormEvent
      {
        EventType = EventType.Event,
        SourceType = EventSourceType.Control,
        SourceGuid = worklistControlId,
        Name = "Refreshed",
      };
      // RuleName copies the friendly name, so the rule can be found by either property.
      whenWorklistRefreshed.Properties.Add("RuleFriendlyName", "When Worklist is Refreshed");
      whenWorklistRefreshed.Properties.Add("RuleName", whenWorklistRefreshed.Properties["RuleFriendlyName"]);
      whenWorklistRefreshed.Properties.Add("Location", generatedForm.Name);
      generatedForm.Events.Add(whenWorklistRefreshed);
      // Handlers.Add returns the new handler's index.
      int index = whenWorklistRefreshed.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      whenWorklistRefreshed.Handlers[index].Actions.Add(RuleHelper.TransferData(RuleType.Form, generatedForm.Guid, new List<Forms.Authoring.Eventing.Mapping>()));

      // Navigate to config when double-clicked
      var whenWorksitDoubleClicked = new FormEvent
      {
        EventType = EventType.Event,
        SourceType = EventSourceType.Control,
        SourceGuid = worklistControlId,
        Name = "Double-Clicked",
      };
      whenWorksitDoubleClicked.Properties.Add("RuleFriendlyName", "When Worklist is Double-Clicked");
      whenWorksitDoubleClicked.Properties.Add("Location", generatedForm.Name);
      generatedForm.Events.Add(whenWorksitDoubleClicked);
      var ifHandlerWorksitDbClick = RuleHelper.NewIfHandler(RuleType.Form);
      whenWorksitDoubleClicked.Handlers.Add(ifHandlerWorksitDbClick);

      var sso = new Forms.Authoring.Eventing.Action() { ActionType = Forms.Authoring.Eventing.ActionType.SSO, ExecutionType = Forms.Authoring.Eventing.ActionExecutionType.Synchronous };
      sso.Properties.Add("Url", "baseURL");
      sso.Properties.Add("Target", "_blank");
      sso.Properties.Add("Location", "Form");
      // new Guid() is Guid.Empty; the worklist control is identified through SourcePath on the
      // next line instead.
      var sourceMapping = RuleHelper.CreateBasicSourceMapping(MappingSourceType.SSO, "data", new Guid());
      sourceMapping.SourcePath = worklistControlId.ToString();
      sso.Parameters.Add(RuleHelper.CreateRawValueMapping(MappingTargetType.ActionProperty, "BaseURL", RuleHelper.SourceMappingToXml(sourceMapping))); // Target = how to b construct the URL
      ifHandlerWorksitDbClick.Actions.Add(sso);

      return whenWorklistRefreshed;
    }

    /// <summary>
    /// Builds "formrule Refresh Lists", which refreshes worklists one at a time and then the child
    /// views. Each worklist gets a hidden "No"/"Yes" label and an If handler: when its label is
    /// "No" the worklist is refreshed and the rule stops. The worklist's Refreshed event sets its
    /// label to "Yes" and reruns this rule. With two worklists, the first run refreshes worklist 1,
    /// the rerun refreshes worklist 2, and the third run passes both checks, refreshes the child
    /// views and resets both labels to "No". The rule is returned without being added to Events.
    /// </summary>
    protected static FormEvent FormruleRefreshLists(GridLayout grid, IntermediateApp iApp, Form generatedForm)
    {
      var refreshList = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Refresh Lists", generatedForm.Name, generatedForm.Guid);

      // Get the worklist item Ids
      List<Guid> worklistIds = new List<Guid>();
      // Worklist control guids are compared with area item guids below, so only worklists placed
      // as area items are handled.
      foreach (var control in generatedForm.Controls.Cast<Forms.Authoring.Control>().Where(c => c.Type == "Worklist").Select(p => p.Guid))
        worklistIds.Add(control);

      // Create an IsWorklistRefreshed Label for each worklist
      List<Forms.Authoring.Control> refreshCheckersList = new List<Forms.Authoring.Control>();
      int ifRefreshWorklistIndex;
      foreach (Forms.Authoring.Panel panel in generatedForm.Panels)
        foreach (Forms.Authoring.Area area in panel.Areas)
          foreach (Forms.Authoring.AreaItem areaItem in area.Items)
            foreach (Guid worklistId in worklistIds)
              if (areaItem.Guid == worklistId)
              {
                // The counter suffix keeps each hidden label name unique: the first worklist gets
                // "... Label 0", the second "... Label 1".
                var IsWorklistRefreshed = ControlCreator.CreateDataLabel("hidden IsWorklistRefreshed Data Label " + refreshCheckersList.Count, false);
                RuleHelper.OverwriteProperty("Text", "No", IsWorklistRefreshed.Properties);
                generatedForm.Controls.Add(IsWorklistRefreshed);
                refreshCheckersList.Add(IsWorklistRefreshed);
                ControlCreator.AddControlToGrid(0, 0, IsWorklistRefreshed, grid);

                // If IsWorklistRefreshed No => ExecuteControlMethod RefreshControl
                ifRefreshWorklistIndex = refreshList.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                refreshList.Handlers[ifRefreshWorklistIndex].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.Form, RuleType.Form, IsWorklistRefreshed.Guid, "No"));
                refreshList.Handlers[ifRefreshWorklistIndex].Actions.Add(RuleHelper.ExecuteControlMethod(RuleType.Form, "RefreshControl", worklistId, generatedForm.Guid));
                refreshList.Handlers[ifRefreshWorklistIndex].Actions.Add(RuleHelper.StopRuleExecution(RuleType.Form));

                // Overwrite existing rules
                var refreshed = generatedForm.Events.Cast<Forms.Authoring.Eventing.Event>().FirstOrDefault(ev => ev.Name == "Refreshed" && ev.SourceGuid == worklistId);
                RuleHelper.DisableActions(refreshed);
                ifRefreshWorklistIndex = refreshed.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                refreshed.Handlers[ifRefreshWorklistIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, generatedForm.Guid, RuleHelper.CreateValueMapping(MappingTargetType.EventInstance, IsWorklistRefreshed.Guid.ToString(), "Yes")));
                refreshed.Handlers[ifRefreshWorklistIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, refreshList.DefinitionGuid));
              }

      // Call Refresh for all active Child Views
      ifRefreshWorklistIndex = refreshList.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      foreach (Forms.Authoring.Panel panel in generatedForm.Panels)
        foreach (Forms.Authoring.Area area in panel.Areas)
          foreach (Forms.Authoring.AreaItem areaItem in area.Items)
            if (areaItem.ViewGuid != Guid.Empty)
            {
              // Every area item with a view guid must resolve to a view in the intermediate app.
              IntermediateView childView = iApp.GetView(areaItem.ViewGuid);
              if (childView.EventDefinitionIds.Keys.Contains("viewrule Refresh"))
              {
                refreshList.Handlers[ifRefreshWorklistIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, childView.EventDefinitionIds["viewrule Refresh"], areaItem.Guid));
                // Views with a refresh rule must also define a "Refresh ToolBar Button" and have
                // its OnClick event on this form, because the lookups are not null-checked.
                Guid btnRefreshId = childView.ControlDefinitionIds["Refresh ToolBar Button"];
                var onClickRule = generatedForm.Events.Cast<Forms.Authoring.Eventing.Event>().FirstOrDefault(ev => ev.Name == "OnClick" && ev.SourceGuid == btnRefreshId && ev.InstanceGuid == areaItem.Guid);

                // Overwrite existing rules
                RuleHelper.DisableActions(onClickRule);
                int index = onClickRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                onClickRule.Handlers[index].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, refreshList.DefinitionGuid));
              }
            }

      // The reset is added only when worklists exist, as the last conditionless handler, so labels
      // return to "No" after a full pass.
      if (refreshCheckersList.Count > 0)
      {
        var mappings = new List<Forms.Authoring.Eventing.Mapping>();
        foreach (var item in refreshCheckersList)
          mappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.EventInstance, item.Guid.ToString(), "No"));

        // Reset IsWorklistRefreshed on formRuleRefreshLists load
        RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, refreshList).Actions.Add(RuleHelper.TransferData(RuleType.Form, generatedForm.Guid, mappings));
      }

      return refreshList;
    }

    /// <summary>
    /// Turns every area item's IsCollapsible into a plain boolean: "override" becomes "true", and
    /// any other value, or none, becomes "false". Deploy runs this before serialising the form.
    /// </summary>
    protected static void SetViewCollapsibility(Form generatedForm)
    {
      // Area items marked as override are collapsible, all others are not
      foreach (Forms.Authoring.Control item in generatedForm.Controls)
      {
        if (item.Type == "AreaItem")
          if (item.Properties.Cast<Forms.Authoring.Property>().Any(p => p.Name == "IsCollapsible" && p.Value == "override"))
            RuleHelper.OverwriteProperty("IsCollapsible", "true", item.Properties);
          else
            RuleHelper.OverwriteProperty("IsCollapsible", "false", item.Properties);
      }
    }

    /// <summary>
    /// Auto-generates a submit form from an ordered list of views: full header, the given framework
    /// views, footer, then form behaviour. It then gives the form this instance's intermediate
    /// guid, hides the header, thin header, behaviour and footer instances, applies the standard
    /// modal styling and adds the standard parameters.
    /// </summary>
    protected Form Generate(string name, string displayName, Guid[] frameworkViews, bool isSubform)
    {
      var sw = this._appCreator.DebugOutput.NewStopwatch();
      const FormGenerationOption formType = FormGenerationOption.Submit;
      const FormBehaviorOption behaviorOption = FormBehaviorOption.PostbackToTarget;
      var generator = new Forms.Utilities.FormGenerator(formType, behaviorOption, this.hm.AppStyle.FormTheme);
      var autoGen = new Forms.Utilities.AutoGenerator(ConnectionSettings.CategoryServer.Connection);

      List<Guid> newViewOrder = new List<Guid>();
      newViewOrder.Add(this.hm.GetFrameworkObject(FrameworkType.FormHeaderFull).Guid); // Add full form header
      foreach (var vg in frameworkViews) // Add in predetermined framework items (iteration purposes)
        newViewOrder.Add(vg);
      newViewOrder.Add(this.hm.GetFrameworkObject(FrameworkType.FormFooter).Guid); // Add in form footer
      newViewOrder.Add(this.hm.GetFrameworkObject(FrameworkType.FormBehaviour).Guid);

      // A name starting with ".Form." is prefixed with the app namespace and system name, so
      // namespace "Ns", system name "App" and ".Form.Edit" give "Ns.App.Form.Edit"; other names
      // are used as given.
      string systemName = name.IndexOf(".Form.") == 0 ? this.hm.NameSpace + "." + this.hm.SystemName + name : name;

      var generatedForm = autoGen.Generate(generator, newViewOrder.ToArray(), systemName);
      generatedForm.DisplayName = displayName;

      // Replace the Guids
      if (this._iForm.Guid != Guid.Empty)
        generatedForm.FromXml(generatedForm.ToXml().Replace(generatedForm.Guid.ToString(), this._iForm.Guid.ToString()));

      // Hide the framework views by default
      HideAreaItems(new List<IntermediateObject>() { this.hm.GetFrameworkObject(FrameworkType.FormHeaderFull), this.hm.GetFrameworkObject(FrameworkType.FormHeaderThin), this.hm.GetFrameworkObject(FrameworkType.FormBehaviour), this.hm.GetFrameworkObject(FrameworkType.FormFooter) }.Select(o => o.Guid).ToList(), generatedForm.Panels);

      // Not full width: 70 percent with the 1000 px maximum and 550 px minimum.
      this.StyleFormStandards(generatedForm, false);

      // Set how the form is opened
      SetFormParameters(generatedForm);

      this._appCreator.DebugOutput.WriteStopwatch("Generation", systemName, sw);

      return generatedForm;
    }

    /// <summary>
    /// Styles the form control as a modal-looking window: zero-width solid border, the app's form
    /// colour, 12 px padding, and either 100 percent up to 1100 px or 70 percent between 550 and
    /// 1000 px. The form must contain a control of type "Form", since First throws otherwise.
    /// </summary>
    protected void StyleFormStandards(Form formDefinition, bool fullWidth)
    {
      var formControl = formDefinition.Controls.Cast<Forms.Authoring.Control>().First(c => c.Type == "Form");
      var defaultStyle = RuleHelper.GetDefaultStyle(formControl.Styles);
      defaultStyle.Border.Default = new Forms.Authoring.Styling.Border();
      defaultStyle.Border.Default.Style = Forms.Authoring.Styling.BorderStyle.Solid;
      defaultStyle.Border.Default.Width = new Forms.Authoring.Styling.Unit(0, Forms.Authoring.Styling.UnitType.Pixel);
      defaultStyle.BackgroundColor = hm.AppStyle.FormColor;
      defaultStyle.Padding.Default = new Forms.Authoring.Styling.Unit(12, Forms.Authoring.Styling.UnitType.Pixel);
      int modalWidthPercent = fullWidth ? 100 : 70;
      int modalMaximumWidth = fullWidth ? 1100 : 1000;
      defaultStyle.Width = new Forms.Authoring.Styling.Unit(modalWidthPercent, Forms.Authoring.Styling.UnitType.Percentage);
      defaultStyle.MaxWidth = new Forms.Authoring.Styling.Unit(modalMaximumWidth, Forms.Authoring.Styling.UnitType.Pixel);

      if (!fullWidth)
        defaultStyle.MinWidth = new Forms.Authoring.Styling.Unit(550, Forms.Authoring.Styling.UnitType.Pixel);

      // Set the form to look like a modal window
      RuleHelper.OverwriteProperty("OverlayOpacity", "0",
                                   formControl.Properties);
      RuleHelper.OverwriteProperty("InitializeIndicatorMode", "NONE",
                                   formControl.Properties);

      // When the review action bar is not on the first panel, the lookup inside the try throws and
      // the exception is swallowed, so such forms keep their styling without the title change.
      IntermediateView actionBar = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.ActionBarReview);
      try
      {
        Forms.Authoring.Control actionBarControl = RuleHelper.GetControl(GetAreaItem(formDefinition.Panels[0].Areas, actionBar.Guid).Guid, formDefinition.Controls);
        RuleHelper.OverwriteProperty("Title", actionBar.AreaItemControlTitle, actionBarControl.Properties);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Adds the seven standard Text parameters, all defaulting to empty. OpenedAs is what the close
    /// and Check State rules test against "SubForm", and FormTitle and FormDetail are filled by the
    /// title rule.
    /// </summary>
    protected static void SetFormParameters(Form generatedForm)
    {
      generatedForm.Parameters.Add("InstanceID", Forms.Authoring.ParameterDataType.Text, "");
      generatedForm.Parameters.Add("ApplicationID", Forms.Authoring.ParameterDataType.Text, "");
      generatedForm.Parameters.Add("SN", Forms.Authoring.ParameterDataType.Text, "");
      generatedForm.Parameters.Add("FormTitle", Forms.Authoring.ParameterDataType.Text, "");
      generatedForm.Parameters.Add("FormDetail", Forms.Authoring.ParameterDataType.Text, "");
      generatedForm.Parameters.Add("AppHost", Forms.Authoring.ParameterDataType.Text, "");
      generatedForm.Parameters.Add("OpenedAs", Forms.Authoring.ParameterDataType.Text, "");
    }

    /// <summary>
    /// Finds the top-level event that has one property equal to the action bar view id and another
    /// equal to eventName, then disables its first inherited action. Unlike ActionBarCancel it does
    /// not check for null, so the event must exist.
    /// </summary>
    protected static FormEvent DisableDefaultActionBarRules(string eventName, SourceCode.Forms.Authoring.Eventing.EventCollection events, Guid actionBarViewId)
    {
      var formruleCancel = events.Cast<FormEvent>().FirstOrDefault(e => e.SubFormGuid == Guid.Empty && e.Properties.Cast<Forms.Authoring.Property>().Any(prop => prop.Value == actionBarViewId.ToString()) && e.Properties.Cast<Forms.Authoring.Property>().Any(prop => prop.Value == eventName));
      formruleCancel.Handlers[0].Actions[0].IsInherited = false;
      formruleCancel.Handlers[0].Actions[0].IsEnabled = false;
      return formruleCancel;
    }

    /// <summary>
    /// Builds one transfer that writes input values into the primary view's controls, matching
    /// names against the field definition ids. With inputs {State: "Open", Note: "x"} and only a
    /// State field defined, one mapping sets the State control to "Open" and Note is ignored.
    /// </summary>
    protected static Forms.Authoring.Eventing.Action MapPrimaryStatusFields(Dictionary<string, string> inputValues, Guid formId, Guid primaryUpdateViewAreaItemId, Dictionary<string, Guid> fieldDefinitionIds)
    {
      List<Forms.Authoring.Eventing.Mapping> mappings = new List<Forms.Authoring.Eventing.Mapping>();
      foreach (var kvp in inputValues)
      {
        foreach (var kvp2 in fieldDefinitionIds)
        {
          if (kvp2.Key == kvp.Key)
            mappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.ViewControl, kvp2.Value.ToString(), primaryUpdateViewAreaItemId, kvp.Value));
        }
      }
      return RuleHelper.TransferData(RuleType.Form, formId, mappings);
    }

    /// <summary>
    /// Returns the first area item hosting the given view across these areas, or null when none
    /// does.
    /// </summary>
    protected static Forms.Authoring.AreaItem GetAreaItem(AreaCollection areas, Guid viewId)
    {
      Forms.Authoring.AreaItem areaItem = null;
      foreach (var area in areas.Cast<Forms.Authoring.Area>())
      {
        if (area.Items.Cast<Forms.Authoring.AreaItem>().Any(i => i.ViewGuid == viewId))
        {
          areaItem = area.Items.Cast<Forms.Authoring.AreaItem>().FirstOrDefault(i => i.ViewGuid == viewId);
          break;
        }
      }

      return areaItem;
    }

    /// <summary>
    /// Finds an area item by its instance guid across all panels. The break leaves only the area
    /// loop, so later panels are still searched and a later match would replace the result; null
    /// means no match.
    /// </summary>
    protected static Forms.Authoring.AreaItem GetAreaItem(System.Guid instanceId, PanelCollection panels)
    {
      Forms.Authoring.AreaItem areaItem = null;
      foreach (Forms.Authoring.Panel panel in panels)
      {
        foreach (Forms.Authoring.Area area in panel.Areas.Cast<Forms.Authoring.Area>())
        {
          if (area.Items.Cast<Forms.Authoring.AreaItem>().Any(i => i.Guid == instanceId))
          {
            areaItem = area.Items.Cast<Forms.Authoring.AreaItem>().FirstOrDefault(i => i.Guid == instanceId);
            break;
          }
        }
      }

      return areaItem;
    }

    /// <summary>
    /// Returns every area item hosting the view, in area order; the list is empty when none do.
    /// </summary>
    protected static List<Forms.Authoring.AreaItem> GetAreaItems(Guid viewId, AreaCollection areas)
    {
      List<Forms.Authoring.AreaItem> areaItems = new List<Forms.Authoring.AreaItem>();
      foreach (var area in areas.Cast<Forms.Authoring.Area>())
        foreach (Forms.Authoring.AreaItem i in area.Items)
          if (i.ViewGuid == viewId)
            areaItems.Add(i);

      return areaItems;
    }

    /// <summary>
    /// Collects area items whose view is any intermediate view of the given type.
    /// </summary>
    protected List<Forms.Authoring.AreaItem> GetAreaItems(ViewType type, AreaCollection areas)
    {
      List<IntermediateView> intermediateViews = hm.GetViewsByType(type);
      List<Forms.Authoring.AreaItem> areaItems = new List<Forms.Authoring.AreaItem>();
      foreach (var area in areas.Cast<Forms.Authoring.Area>())
        foreach (Forms.Authoring.AreaItem i in area.Items)
          foreach (var iview in intermediateViews)
            if (i.ViewGuid == iview.Guid)
              areaItems.Add(i);

      return areaItems;
    }

    /// <summary>
    /// Maps each area item hosting a view of the given type to that view.
    /// </summary>
    protected Dictionary<Forms.Authoring.AreaItem, IntermediateView> GetAreaViews(ViewType type, AreaCollection areas)
    {
      return GetAreaViewPairs(hm.GetViewsByType(type), areas);
    }

    /// <summary>
    /// Same pairing as above, selected by view subtype.
    /// </summary>
    protected Dictionary<Forms.Authoring.AreaItem, IntermediateView> GetAreaViews(ViewSubType subType, AreaCollection areas)
    {
      return GetAreaViewPairs(hm.GetViewsByType(subType), areas);
    }

    /// <summary>
    /// Pairs area items with their views. Dictionary.Add throws if the same area item is matched
    /// twice, which happens only when typeViews holds the same view guid more than once.
    /// </summary>
    private Dictionary<Forms.Authoring.AreaItem, IntermediateView> GetAreaViewPairs(IEnumerable<IntermediateView> typeViews, AreaCollection areas)
    {
      Dictionary<Forms.Authoring.AreaItem, IntermediateView> foundItems = new Dictionary<Forms.Authoring.AreaItem, IntermediateView>();
      foreach (var area in areas.Cast<Forms.Authoring.Area>())
        foreach (Forms.Authoring.AreaItem i in area.Items)
          foreach (var iview in typeViews)
            if (i.ViewGuid == iview.Guid)
              foundItems.Add(i, iview);

      return foundItems;
    }

    /// <summary>
    /// Builds a synchronous control action that sets the given control's isenabled property to the
    /// value "false" on one view instance.
    /// </summary>
    protected static Forms.Authoring.Eventing.Action AddGenericDisableControl(Guid ViewAreaID, Guid ViewID, Guid ControlID)
    {
      Forms.Authoring.Eventing.Action formClosingAction = new Forms.Authoring.Eventing.Action()
      {
        Properties = {
              {"Location", "Form" },
              {"ViewID", ViewID.ToString() },
              {"ControlID", ControlID.ToString() } },
        InstanceGuid = ViewAreaID,
        ActionType = Forms.Authoring.Eventing.ActionType.Control,
        ExecutionType = Forms.Authoring.Eventing.ActionExecutionType.Synchronous
      };

      formClosingAction.Parameters.Add(new Forms.Authoring.Eventing.Mapping()
      {
        SourceValue = "false",
        SourceType = Forms.Authoring.Eventing.MappingSourceType.Value,
        TargetID = "isenabled",
        TargetType = Forms.Authoring.Eventing.MappingTargetType.ControlProperty,
      });

      return formClosingAction;
    }

    /// <summary>
    /// Creates "formrule Validate Decision", whose single If handler, when the review action bar's
    /// decision drop-down is blank, appends a "Task Decision Missing" message to the footer
    /// validation label. The rule is not added to the form's Events here.
    /// </summary>
    protected FormEvent AddFormruleValidateDecision(Guid formID, string formSystemName, Guid formFooterAreaGuid, Guid actionBarReviewAreaGuid, Guid dropDownId)
    {
      var form_Rule_Validate_Decision = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate Decision", formSystemName, formID);
      var ifHandler = RuleHelper.NewIfHandler(RuleType.Form);
      form_Rule_Validate_Decision.Handlers.Add(ifHandler);

      // If Decision Is Blank, Then Show Validation (if in editMode) and Do Not Submit Task
      var decisionDropDownExpression = new Forms.Authoring.Filters.PropertyExpression()
      {
        SourceID = dropDownId.ToString(),
        SourceType = Forms.Authoring.Filters.PropertyExpressionSourceType.ViewControl,
        ExpressionType = Forms.Authoring.Filters.ExpressionType.PropertyExpression,
        SourceInstanceGuid = actionBarReviewAreaGuid,
      };
      var decisionBlankExpression = new Forms.Authoring.Filters.IsBlank();
      decisionBlankExpression.Operands.Add(decisionDropDownExpression);
      var conditionalDecisionBlank = RuleHelper.IfAdvancedCondition(RuleType.Form, decisionBlankExpression);
      ifHandler.Conditions.Add(conditionalDecisionBlank);
      var decisionBlankMessage = RuleHelper.CreateValueSourceMapping("<b>Task Decision Missing</b><br><i>Decision - </i>You must select a Decision before you can submit this Task.<br><br>");
      ifHandler.Actions.Add(RuleHelper.TransferData(RuleType.Form, formID, this.CreateValidationMapping(formFooterAreaGuid, decisionBlankMessage)));

      return form_Rule_Validate_Decision;
    }

    /// <summary>
    /// Builds the mappings that, after a save, copy the primary view's InstanceID to the form
    /// parameter and to every qualifying view instance. A view qualifies when it is the full
    /// header, form behaviour or either action bar, or is an item or editable list view, and it
    /// defines an InstanceID parameter. Area items whose view is not found are skipped.
    /// </summary>
    protected System.Collections.Generic.List<Forms.Authoring.Eventing.Mapping> PostSaveInstanceIDMappings(PanelCollection panels, Guid primaryAreaItemId)
    {
      List<Forms.Authoring.Eventing.Mapping> postSaveMappings = new List<Forms.Authoring.Eventing.Mapping>();
      postSaveMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", MappingSourceType.ViewParameter, "InstanceID", primaryAreaItemId));
      foreach (Forms.Authoring.Panel panel in panels)
      {
        foreach (Forms.Authoring.Area area in panel.Areas)
        {
          foreach (Forms.Authoring.AreaItem areaItem in area.Items)
          {
            IntermediateView iView = hm.GetView(areaItem.ViewGuid);
            if (iView != null)
            {
              var include = (iView.FrameworkType == FrameworkType.FormHeaderFull || iView.FrameworkType == FrameworkType.FormBehaviour || iView.FrameworkType == FrameworkType.ActionBarReview || iView.FrameworkType == FrameworkType.ActionBarSubmit || iView.ViewType == ViewType.ListEditable || iView.ViewType == ViewType.Item);
              if (include)
                if (iView.ParameterDefinitionIds.Keys.Contains("InstanceID"))
                  postSaveMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ViewParameter, "InstanceID", areaItem.Guid, MappingSourceType.ViewParameter, "InstanceID", primaryAreaItemId));
            }
          }
        }
      }
      return postSaveMappings;
    }

    /// <summary>
    /// Reorders formRuleInit to have the following actionOrder : ViewActions@Load => formruleLoad => ViewActions@User-Defined
    /// </summary>
    /// <param name="generatedForm"></param>
    protected void ReorderInitRules(Form generatedForm, FormEvent formruleLoad)
    {
      // The resulting order of the first conditionless init handler is the form behaviour init,
      // then the review action bar init, then the call to Load, then the remaining actions in
      // their earlier order. Load is inserted at 0 first; the review action and then the behaviour
      // action are each moved to 0, pushing Load to position 2.
      var initRule = RuleHelper.GetOrCreateInitEvent(RuleType.Form, generatedForm.Name, generatedForm.Guid, generatedForm.Events);
      var conLessHandler = RuleHelper.GetOrAddFirstConditionlessHandler(RuleType.Form, initRule);
      conLessHandler.Actions.Insert(0, RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleLoad.DefinitionGuid));
      Forms.Authoring.Eventing.Action formBehaviourAction = null;
      Forms.Authoring.AreaItem formBehaviourAreaItem = GetAreaItem(generatedForm.Panels[0].Areas, this.hm.GetFrameworkObject(FrameworkType.FormBehaviour).Guid);
      Forms.Authoring.Eventing.Action actionBarReviewAction = null;
      Forms.Authoring.AreaItem actionBarReviewAreaItem = GetAreaItem(generatedForm.Panels[0].Areas, this.hm.GetFrameworkObject(FrameworkType.ActionBarReview).Guid);
      // Missing framework views leave their area item null, and the matching action then stays
      // null and is not moved.
      foreach (Forms.Authoring.Eventing.Action a in conLessHandler.Actions)
      {
        if (formBehaviourAreaItem != null && a.InstanceGuid == formBehaviourAreaItem.Guid)
          formBehaviourAction = a;
        else if (actionBarReviewAreaItem != null && a.InstanceGuid == actionBarReviewAreaItem.Guid)
          actionBarReviewAction = a;
      }

      if (actionBarReviewAction != null)
      {
        conLessHandler.Actions.Remove(actionBarReviewAction);
        conLessHandler.Actions.Insert(0, actionBarReviewAction);
      }
      if (formBehaviourAction != null)
      {
        conLessHandler.Actions.Remove(formBehaviourAction);
        conLessHandler.Actions.Insert(0, formBehaviourAction);
      }
    }

    // Updates form Guid and all events with that new Guid
    protected static void SetFormGuid(Form form, Guid newGuid)
    {
      // Set all events to new guid
      foreach (FormEvent ev in form.Events)
        if (ev.SourceGuid == form.Guid)
          ev.SourceGuid = newGuid;

      // The event loop runs first because it compares against the old form.Guid; the Form control
      // and the form are re-keyed only afterwards. The form must contain a control of type "Form".
      form.Controls.Cast<Forms.Authoring.Control>().FirstOrDefault(c => c.Type == "Form").SetGuid(newGuid);
      form.SetGuid(newGuid);
    }

    /// <summary>
    /// Changes the comment view's Add button rule: its first action sets the Status view parameter
    /// to "State - Stage" from the status bar labels, and its last action refreshes the comment
    /// list. The OnClick event must exist for that instance, and its handler 0 is used.
    /// </summary>
    protected void AddCommentTabStatusRefreshRules(Form formDefinition, Guid areaItemIdStatusBar, Guid areaItemIdCommentSpecific, Guid areaItemIdCommentList)
    {
      var iViewAddComment = this.hm.GetView(typeof(CommentSpecific));
      var iViewStatusBar = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.StatusBar);
      var iViewCommentList = this.hm.GetView(typeof(ListView.Comment));

      var btnAddId = iViewAddComment.ControlDefinitionIds["Add ToolBar Button"];
      var onClickAdd = formDefinition.Events.Cast<FormEvent>().FirstOrDefault(ev => ev.SourceGuid == btnAddId && ev.Name == "OnClick" && ev.InstanceGuid == areaItemIdCommentSpecific);
      int ifHandler2 = 0;

      // The collection's parts are joined in order, so state "Open" and stage "Review" give "Open
      // - Review".
      var transferMap2 = new Forms.Authoring.Eventing.SourceMappingCollection(new Forms.Authoring.Eventing.Mapping());
      transferMap2.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.EventInstance, iViewStatusBar.ControlDefinitionIds["AppState Data Label"].ToString(), areaItemIdStatusBar));
      transferMap2.Add(RuleHelper.CreateValueSourceMapping(" - "));
      transferMap2.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.EventInstance, iViewStatusBar.ControlDefinitionIds["AppStage Data Label"].ToString(), areaItemIdStatusBar));

      onClickAdd.Handlers[ifHandler2].Actions.Insert(0, RuleHelper.TransferData(RuleType.Form, formDefinition.Guid, RuleHelper.CreateRawValueMapping(MappingTargetType.ViewParameter, "Status", areaItemIdCommentSpecific, RuleHelper.SourceMappingToXml(transferMap2))));
      onClickAdd.Handlers[ifHandler2].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, iViewCommentList.EventDefinitionIds["viewrule Refresh"], areaItemIdCommentList));
    }

    /// <summary>
    /// Same Add button changes as above, but Status is fixed to "Draft - Draft" rather than read
    /// from a status bar.
    /// </summary>
    protected void AddCommentDraftRefreshRules(Form formDefinition, Guid areaItemIdCommentSpecific, Guid areaItemIdCommentList)
    {
      var iViewAddComment = this.hm.GetView(typeof(CommentSpecific));
      var iViewCommentList = this.hm.GetView(typeof(ListView.Comment));

      var btnAddId = iViewAddComment.ControlDefinitionIds["Add ToolBar Button"];
      var onClickAdd = formDefinition.Events.Cast<FormEvent>().FirstOrDefault(ev => ev.SourceGuid == btnAddId && ev.Name == "OnClick" && ev.InstanceGuid == areaItemIdCommentSpecific);
      int ifHandler2 = 0;

      onClickAdd.Handlers[ifHandler2].Actions.Insert(0, RuleHelper.TransferData(RuleType.Form, formDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.ViewParameter, "Status", areaItemIdCommentSpecific, "Draft - Draft")));
      onClickAdd.Handlers[ifHandler2].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, iViewCommentList.EventDefinitionIds["viewrule Refresh"], areaItemIdCommentList));
    }

    /// <summary>
    /// Adds to the given handler a transfer that sets the comment view's Status parameter to "State
    /// - Stage". It does nothing unless the comment item view is on the first panel. The status bar
    /// labels are used when a status bar is there; otherwise the values come from the first item
    /// view having both State and Stage fields, which must then exist.
    /// </summary>
    protected void AddCommentStatusTransfer(Forms.Authoring.Eventing.Handler handler)
    {
      var iComment = this.hm.GetView(typeof(ItemView.Comment));
      if (iComment != null)
      {
        var areaComments = GetAreaItem(FormDefinition.Panels[0].Areas, iComment.Guid);
        if (areaComments != null)
        {
          var iStatusBar = (IntermediateView)this.hm.GetFrameworkObject(FrameworkType.StatusBar);
          SourceCode.Forms.Authoring.AreaItem areaSearch;
          if (iStatusBar != null && (areaSearch = GetAreaItem(FormDefinition.Panels[0].Areas, iStatusBar.Guid)) != null)
          {
            //Status Transfer from Status Bar --> Comments
            var transferMap2 = new Forms.Authoring.Eventing.SourceMappingCollection(new Forms.Authoring.Eventing.Mapping());
            transferMap2.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.EventInstance, iStatusBar.ControlDefinitionIds["AppState Data Label"].ToString(), areaSearch.Guid));
            transferMap2.Add(RuleHelper.CreateValueSourceMapping(" - "));
            transferMap2.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.EventInstance, iStatusBar.ControlDefinitionIds["AppStage Data Label"].ToString(), areaSearch.Guid));
            handler.Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateRawValueMapping(MappingTargetType.ViewParameter, "Status", areaComments.Guid, RuleHelper.SourceMappingToXml(transferMap2))));
          }
          else
          {
            //if no status bar, find status fields and transfer info to comments
            var matches = GetAreaViews(ViewType.Item, FormDefinition.Panels[0].Areas).FirstOrDefault(v => v.Value.FieldDefinitionIds.ContainsKey("State") && v.Value.FieldDefinitionIds.ContainsKey("Stage"));
            var transferMap2 = new Forms.Authoring.Eventing.SourceMappingCollection(new Forms.Authoring.Eventing.Mapping());
            transferMap2.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.ViewControl, matches.Value.FieldDefinitionIds["State"].ToString(), matches.Key.Guid));
            transferMap2.Add(RuleHelper.CreateValueSourceMapping(" - "));
            transferMap2.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.ViewControl, matches.Value.FieldDefinitionIds["Stage"].ToString(), matches.Key.Guid));
            handler.Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateRawValueMapping(MappingTargetType.ViewParameter, "Status", areaComments.Guid, RuleHelper.SourceMappingToXml(transferMap2))));
          }
        }
      }
    }

    /// <summary>
    /// Returns the first panel whose Title property contains "Comments" (case-sensitive), or null
    /// when there is none.
    /// </summary>
    protected static Forms.Authoring.Panel GetCommentsTab(PanelCollection panels)
    {
      return panels.Cast<Forms.Authoring.Panel>().FirstOrDefault(p => p.Properties.Cast<Forms.Authoring.Property>().Any(prop => prop.Name == "Title" && prop.Value.Contains("Comments")));
    }
  }
}
