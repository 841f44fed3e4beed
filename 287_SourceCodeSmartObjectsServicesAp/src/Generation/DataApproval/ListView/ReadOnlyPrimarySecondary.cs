/*
 * Builds a read-only list view for one SmartObject of a given app component, with every list
 * column, only Refresh and View toolbar buttons, relative parameters and the standard read-only
 * rules. Create generates the view definition and registers it with an intermediate view under the
 * ListReadonly/ListStandardReadOnly type. It then adds the toolbar, hidden ID and row-count labels
 * and the rules, applies standards and sets the category. It does not deploy the view.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using System.Collections.Generic;
using static SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase;
using static SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ListView {
  internal class ReadOnlyPrimarySecondary : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase {
    /// <summary>
    /// These are set once by the constructor and identify the component and SmartObject the list is
    /// built for.
    /// </summary>
    protected IntermediateAppComponent _iAppComponent;
    protected IntermediateSmartObject _iSmartObject;

    internal ReadOnlyPrimarySecondary(AppCreator appCreator, IntermediateAppComponent iAppComponent, IntermediateSmartObject iSmartObject) : base(appCreator) {
      _iAppComponent = iAppComponent;
      _iSmartObject = iSmartObject;
    }

    public override void Create() {
      string listViewFriendlyName = (hn.DisplayName == _iSmartObject.FriendlyName ? "" : hn.DisplayName + " ") + _iSmartObject.FriendlyName + " Read Only List";
      // The "ReadOnly" suffix keeps this system name apart from the editable list view of the same
      // SmartObject.
      string listViewSystemName = hn.NameSpace + "." + hn.SystemName + ".ListView." + Constants.RegexWhiteSpace.Replace(_iSmartObject.FriendlyName, "") + "ReadOnly";
      var viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.CaptureList, ViewCreationOption.None, null);
      // Register the list of columns that must be included in the view. All missing columns for the view generator will be removed later below
      OptInProperties(viewGenerator, _iSmartObject, _iSmartObject.ListColumns.ToArray());

      ViewDefinition = GenerateView(viewGenerator, listViewFriendlyName, listViewSystemName, _iSmartObject.SystemName);

      var iView = CreateIntermediateView(ViewDefinition, _iAppComponent);
      StoreDetails(ViewDefinition, iView, _iAppComponent.AppComponentType, _iSmartObject, ViewType.ListReadonly, ViewSubType.ListStandardReadOnly, listViewSystemName);

      // The default GetList is removed from the init rule before the standard read-only rules are
      // added.
      RemoveDefaultGetListFromInit(ViewDefinition);

      SetStandardListViewProperties(ViewDefinition);

      // The ID label and row count are registered under the same keys the rules and other views
      // use to find them.
      var iDLabel = ControlCreator.CreateDataLabel("hidden " + _iSmartObject.IDColumn + "Data Label", false);
      iView.ControlDefinitionIds.Add("ID Data Label", iDLabel.Guid);
      var iRowCountL = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, _iSmartObject.ListColumns[0]), ViewDefinition.Expressions);
      iView.ControlDefinitionIds.Add("hidden RowCount Data Label", iRowCountL.Guid);
      // Initialize the toolbar
      var toolbarControls = new List<Control>
      {
        ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh", true),
        ControlCreator.CreateToolbarButton(iView, "View", "load", false),
        iDLabel,
        iRowCountL,
      };
      AddToolbarControls(ViewDefinition, toolbarControls);

      AddRelativeParameters(ViewDefinition, _iAppComponent.AppComponentType, iView, _iSmartObject);
      // ListViewType.ReadOnly generates rules for the read-only toolbar only, without add, edit or
      // delete behaviour.
      AddListViewRules(_iSmartObject.FriendlyName, ListViewType.ReadOnly, _iAppComponent, ViewDefinition, iView);

      // Standards are applied only after all controls and rules exist, and OnChange events are
      // then added for the controls that still lack them.
      ApplyStandards(false, true, ViewDefinition, iView);
      RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

      _iView.Category = hn.Category + @"\Views";
    }
  }
}
