/*
 * Builds the editable list view for one SmartObject of a given app component, with every list
 * column and Refresh, Add, Edit, Delete and View toolbar buttons. Create generates and registers
 * the view, adds relative parameters and standard rules, and then deploys it. It reads the
 * deployed definition back from the Forms server and logs its XML. On that copy it appends a call
 * to the Refresh rule in the "formrule Save" event, and the copy then becomes ViewDefinition.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using System.Collections.Generic;
using System.Linq;
using static SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase;
using static SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ListView
{
  internal class PrimarySecondary : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase
  {
    /// <summary>
    /// The component and SmartObject are supplied by the caller, so one instance builds the list
    /// view of one SmartObject.
    /// </summary>
    protected IntermediateAppComponent _iAppComponent;
    protected IntermediateSmartObject _iSmartObject;

    internal PrimarySecondary(AppCreator appCreator, IntermediateAppComponent iAppComponent, IntermediateSmartObject iSmartObject) : base(appCreator)
    {
      _iAppComponent = iAppComponent;
      _iSmartObject = iSmartObject;
    }

    public override void Create()
    {
      string listViewFriendlyName = (hn.DisplayName == _iSmartObject.FriendlyName ? "" : hn.DisplayName + " ") + _iSmartObject.FriendlyName + " List";
      // The system name appends the friendly name with all matches of Constants.RegexWhiteSpace
      // removed.
      string listViewSystemName = hn.NameSpace + "." + hn.SystemName + ".ListView." + Constants.RegexWhiteSpace.Replace(_iSmartObject.FriendlyName, "");
      var viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.CaptureList, ViewCreationOption.None, null);
      // Register the list of columns that must be included in the view. All missing columns for the view generator will be removed later below
      OptInProperties(viewGenerator, _iSmartObject, _iSmartObject.ListColumns.ToArray());
      ViewDefinition = GenerateView(viewGenerator, listViewFriendlyName, listViewSystemName, _iSmartObject.SystemName);

      var iView = CreateIntermediateView(ViewDefinition, _iAppComponent);
      StoreDetails(ViewDefinition, iView, _iAppComponent.AppComponentType, _iSmartObject, ViewType.ListEditable, ViewSubType.ListStandard, listViewSystemName);

      RemoveDefaultGetListFromInit(ViewDefinition);

      SetStandardListViewProperties(ViewDefinition);

      var iDLabel = ControlCreator.CreateDataLabel("hidden " + _iSmartObject.IDColumn + "Data Label", false);
      iView.ControlDefinitionIds.Add("ID Data Label", iDLabel.Guid);
      // The row count is bound to the field of the first list column.
      var iRowCountL = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, _iSmartObject.ListColumns[0]), ViewDefinition.Expressions);
      iView.ControlDefinitionIds.Add("hidden RowCount Data Label", iRowCountL.Guid);
      // Initialize the toolbar
      var toolbarControls = new List<Control>
      {
        ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh", true),
        ControlCreator.CreateToolbarButton(iView, "Add", "add", true),
        ControlCreator.CreateToolbarButton(iView, "Edit", "edit", false),
        ControlCreator.CreateToolbarButton(iView, "Delete", "delete", false),
        ControlCreator.CreateToolbarButton(iView, "View", "load", false),
        iDLabel,
        iRowCountL,
      };
      AddToolbarControls(ViewDefinition, toolbarControls);

      // Relative parameters are added before the list rules are generated.
      AddRelativeParameters(ViewDefinition, _iAppComponent.AppComponentType, iView, _iSmartObject);
      AddListViewRules(_iSmartObject.FriendlyName, ListViewType.Standard, _iAppComponent, ViewDefinition, iView);

      ApplyStandards(false, true, ViewDefinition, iView);
      RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

      _iView.Category = hn.Category + @"\Views";

      // The rule edits below are made on the definition read back after deployment, not on the
      // in-memory ViewDefinition.
      Deploy();
      var dismembered = new SourceCode.Forms.Authoring.View(ConnectionSettings.FormsManager.GetViewDefinition(ViewDefinition.Guid));
      _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, dismembered.ToXml(), DebugOutput.GetCurrentMethod(), dismembered.Name, DebugOutput.GetLineNumber());

      // Find the When Refresh Button Is Clicked rule
      Event onClickRefreshEvent = dismembered.Events.Cast<Event>().FirstOrDefault(ev => ev.Name == "OnClick" && ev.Properties["RuleFriendlyName"].ToLower().Contains("When Refresh ToolBar Button is Clicked".ToLower()));

      // Find the save button rule
      Event saveButtonEvent = dismembered.Events.Cast<Event>().FirstOrDefault(ev => ev.Properties["RuleFriendlyName"] == "formrule Save");

      // Create an action to run the refresh rule on top of the save
      Action onRefreshAction = RuleHelper.ExecuteAnotherRule(RuleType.View, onClickRefreshEvent.DefinitionGuid);

      // Add the refresh
      try
      {
        // The action goes into the second-to-last handler, e.g. index 1 when there are three
        // handlers. A missing event gives a NullReferenceException, and any exception here is
        // replaced by one naming the Save rule.
        saveButtonEvent.Handlers[saveButtonEvent.Handlers.Count - 2].Actions.Add(onRefreshAction);
      }
      catch (System.Exception)
      {
        throw new System.Exception("Update Form 'formrule Save' missing expected handler when adding List View level refresh.");
      }

      // ViewDefinition now refers to the read-back copy that holds the added refresh action.
      ViewDefinition = dismembered;
    }
  }
}
