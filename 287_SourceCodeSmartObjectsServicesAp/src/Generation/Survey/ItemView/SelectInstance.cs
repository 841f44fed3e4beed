/*
 * Builds an unbound item view for choosing a survey instance. The view is a grid with a label and
 * a picker list control bound to the Header SmartObject's GetList method and ID column. The picker
 * gets a SmartObject source, single selection, filtering over Title, Description and
 * ApplicationReference, and a display template. After the view details are stored, a
 * control-resolving rule fills the picker asynchronously from GetList, and missing on-change
 * system events are added for the view's controls.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using SourceCode.Framework.Design.Business;
using SourceCode.Framework.Design.General;
using SourceCode.Framework.Design.Rules;
using SourceCode.Framework.Serialization;
using SourceCode.HostClientAPI;
using SourceCode.Logging;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.AppWizard.Management;
using SourceCode.WebDesigner.Framework.ObjectModel;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView {
  class SelectInstance : ItemViewBase {
    internal SelectInstance(AppCreator appCreator) : base(appCreator) {
    }

    public override void Create() {
      var viewName = nameof(SelectInstance);
      ViewDefinition = NewUnboundItemView(viewName, RuleHelper.ConvertToFriendlyName(viewName));

      var header = _iApp.GetSmartObjectByObjectName("Header");
      var componentType = AppComponentType.AppSurveyOwner;
      // The intermediate view is linked to the Header SmartObject even though the view definition
      // itself has no bound source.
      var iView = CreateIntermediateView(ViewDefinition, componentType);
      iView.ISmartObject = header;

      // The grid is split 25%/75%; AddControlToGrid puts the label at position 0,0 and the picker
      // at 1,0, so the label sits in the narrow first column.
      var grid = ControlCreator.CreateGridControl(viewName, 2, 1, ViewDefinition.Controls, ((SectionLayout)ViewDefinition.Canvas.Layout).Body.Items);
      grid.Columns[0].Size = "25%";
      grid.Columns[1].Size = "75%";

      var instanceLabel = ControlCreator.CreateLabel("Label", "Select Survey Instance");
      ViewDefinition.Controls.Add(instanceLabel);
      ControlCreator.AddControlToGrid(0, 0, instanceLabel, grid);

      var pickerControl = ControlCreator.CreateListControl("Instance Picker", "Picker", "Text", header.Guid, "GetList", header.IDColumn);
      // Registering the picker under the key "Picker" lets code holding the intermediate view find
      // its control Guid through ControlDefinitionIds.
      iView.ControlDefinitionIds.Add("Picker", pickerControl.Guid);
      ViewDefinition.Controls.Add(pickerControl);
      ControlCreator.AddControlToGrid(1, 0, pickerControl, grid);

      var source = ControlCreator.CloneSource(header.SystemName, pickerControl.Guid);
      ViewDefinition.Sources.Add(source);
      // The picker's field is the ID column of the cloned Header source, the same column passed to
      // CreateListControl.
      pickerControl.Field = source.Fields.GetItemByFieldName(header.IDColumn);
      pickerControl.Properties.Add("DataSourceType", "SmartObject");
      RuleHelper.OverwriteProperty("AllowMultipleSelections", "false", pickerControl.Properties);
      RuleHelper.SetListControlFilterProperty(pickerControl.Properties, false, "Title", "Description", "ApplicationReference");

      // The template joins its parameters in order, so a row with Title "Q3 Feedback" and
      // ApplicationReference "SRV-12" is displayed as "Q3 Feedback (SRV-12)".
      var eval = new FunctionExpression("Template");
      // => displaying the value of the Title property
      eval.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.View, "Title", ExpressionType.String));
      // => then in brackets, display the concatenation of a couple of properties formatted in a specific way
      eval.Parameters.Add(RuleHelper.StringValueExpression(" ("));
      eval.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.View, "ApplicationReference", ExpressionType.String));
      eval.Parameters.Add(RuleHelper.StringValueExpression(")"));
      // The expression is stored as XML in the picker's DisplayTemplate property and replaces any
      // existing value.
      RuleHelper.OverwriteProperty("DisplayTemplate", eval.ToXml(), pickerControl.Properties);

      // items and details
      StoreDetailsNoSmartObject(ViewDefinition, iView, componentType, ViewType.Item, ViewSubType.ItemStandard,
        ViewDefinition.DisplayName, ViewDefinition.Name, viewName, new List<string>());

      var whenControlResolving = RuleHelper.WhenControlIsResolving(RuleType.View, pickerControl.Guid, pickerControl.Name,
        ViewDefinition.Guid, ViewDefinition.Name);
      ViewDefinition.Events.Add(whenControlResolving);
      // The If handler gets no condition, so the list is populated every time the control
      // resolves. No input mappings are passed to GetList, and the result mapping sends the Header
      // SmartObject's output to the picker.
      var ifEnabled = whenControlResolving.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
      var resultMappings = new List<Mapping>();
      resultMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.View, pickerControl.Guid.ToString(),
        MappingSourceType.SmartObjectProperty, header.Guid.ToString(), default(Guid)));
      var populateList = RuleHelper.PopulateListControl(RuleType.View, pickerControl.Guid, "GetList", header.Guid, ViewDefinition.Guid,
        new List<Mapping>(), resultMappings);
      // The population action is set to run asynchronously.
      populateList.ExecutionType = ActionExecutionType.Asynchronous;
      whenControlResolving.Handlers[ifEnabled].Actions.Add(populateList);
      RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

      // Files the view under the Views category for the survey owner.
      _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
    }
  }
}
