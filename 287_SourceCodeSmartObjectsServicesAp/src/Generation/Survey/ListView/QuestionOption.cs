/*
 * Builds, deploys and then patches a list view of question options that the app places under its
 * administrator component and scopes to one question through a view parameter. Create gathers the
 * two smart objects and names, generates the base list view, adds a hidden ID data label, toolbar
 * buttons, extra grid cells and Yes/No labels, and wires rules that tie the parameter, the data
 * label and the update subform together. It ends by calling Deploy and then Update. Update reloads
 * the deployed definition from the forms manager and makes the update form's close event run the
 * view's refresh rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Expression = SourceCode.Forms.Authoring.Filters.Expression;
using Handler = SourceCode.Forms.Authoring.Eventing.Handler;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using Mapping = SourceCode.Forms.Authoring.Eventing.Mapping;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
  /// <summary>
  /// List view generator for QuestionOption records; it fills ViewDefinition, _iView and the
  /// intermediate view record kept by ListViewBase.
  /// </summary>
  internal class QuestionOption : ListViewBase
  {
    internal QuestionOption(AppCreator appCreator) : base(appCreator)
    {}

    /// <summary>
    /// Expects the "Question" and "QuestionOption" smart objects and the QuestionOption update form
    /// to exist already in _iApp, because it reads their ID columns, list columns and form Guid.
    /// </summary>
    public override void Create()
    {
      var adminComponent = _iApp.GetAppComponent(AppComponentType.AppAdministrator);
      IntermediateSmartObject soQuestion = _iApp.GetSmartObjectByObjectName("Question");
      IntermediateSmartObject soQuestionOption = _iApp.GetSmartObjectByObjectName("QuestionOption");
      // The app display name is prefixed only when it differs from the friendly name, e.g.
      // "Survey" + "Question Option" gives "Survey Question Option List", while equal names give
      // "Question Option List".
      string friendlyName = (_iApp.DisplayName != soQuestionOption.FriendlyName ? _iApp.DisplayName + " " : "") + soQuestionOption.FriendlyName + " List";
      // Built as NameSpace.SystemName.ListView. followed by the friendly name with the matches of
      // Constants.RegexWhiteSpace removed.
      string viewDefinitionName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + Constants.RegexWhiteSpace.Replace(soQuestionOption.FriendlyName, "");

      var generator = new ViewGenerator(ViewType.List, ViewCreationOption.None);
      var standardListColumns = new List<string>();
      foreach (string soListColumn in soQuestionOption.ListColumns)
      {
        standardListColumns.Add(soListColumn);
      }

      standardListColumns.AddRange(new List<string>() 
      {
        "Title",
        "Title"
      });
      // The smart object's own list columns plus the two appended "Title" entries are the
      // properties opted into the generated view.
      OptInProperties(generator, soQuestionOption, standardListColumns.ToArray());

      ViewDefinition = GenerateView(generator, friendlyName, viewDefinitionName, soQuestionOption.SystemName);

      IntermediateView intermediateView = CreateIntermediateView(ViewDefinition, adminComponent);
      // Registered as an editable standard list, although the generator above was created with
      // ViewType.List.
      StoreDetails(ViewDefinition, intermediateView, adminComponent.AppComponentType, soQuestionOption, ViewType.ListEditable, ViewSubType.ListStandard, viewDefinitionName);

      // The default GetList is taken out of initialization; the load rule below runs GetList under
      // a Question ID condition instead.
      RemoveDefaultGetListFromInit(ViewDefinition);

      //parameters
      intermediateView.ParameterDefinitionIds.Add(soQuestion.IDColumn, ViewDefinition.Parameters.Add(soQuestion.IDColumn, ParameterDataType.Default).Guid);

      SetStandardListViewProperties(ViewDefinition);

      //Create ID holder
      Control ctrlDataLabelID = ControlCreator.CreateDataLabel("hidden " + soQuestionOption.IDColumn + " Data Label", false);
      // The hidden data label holds the selected option's ID. Item click fills it, Add clears it,
      // the Open Detail rule passes it on, and changes to it switch the Edit button.
      intermediateView.ControlDefinitionIds.Add("ID Data Label", ctrlDataLabelID.Guid);

      //Add Toolbar items
      Control ctrlRefresh = ControlCreator.CreateToolbarButton(intermediateView, "Refresh", "refresh", true);
      Control ctrlAdd = ControlCreator.CreateToolbarButton(intermediateView, "Add", "add", true);
      // Edit is the only button that the enable and disable rules below act on.
      Control ctrlEdit = ControlCreator.CreateToolbarButton(intermediateView, "Edit", "edit", false);

      // Controls are added to the toolbar in this order. The row count is bound to the first list
      // column's field, so ListColumns must contain at least one entry.
      var buttonList = new List<Control>
      {
        ctrlRefresh,
        ctrlAdd,
        ctrlEdit,
        ctrlDataLabelID,
        ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, soQuestionOption.ListColumns[0]), ViewDefinition.Expressions)
      };

      AddToolbarControls(ViewDefinition, buttonList);

      GridLayout gridLayout = GetBodyGridLayout(ViewDefinition.Canvas);
      // Widths sum to 100%: 6 + 55 + 19.5 + 19.5. The body grid needs at least four columns and
      // three rows for these assignments and the cell loop.
      gridLayout.Columns[0].Size = "6%";
      gridLayout.Columns[1].Size = "55%";
      gridLayout.Columns[2].Size = gridLayout.Columns[3].Size = "19.5%";

      var columnNames = new[] { "Available", "IncludeOther" };

      // Adds one new cell to each of rows 0 to 2 per name, six cells in all. Each cell gets a
      // "Cell" control that shares its Guid, named e.g. "Available Cell 1.4" when the new cell
      // lands at index 4 of row 1.
      for (int i = 0; i < columnNames.Count(); i++)
      {
        for (int x = 0; x < 3; x++)
        {
          GridCell gridCell8 = gridLayout.Rows[x].Cells.Add();
          gridCell8.Layout = new FlowLayout();
          var control = new Control(columnNames[i] + " Cell " + x + "." + gridLayout.Rows[x].Cells.IndexOf(gridCell8), "Cell");
          control.DisplayName = control.Name;
          control.Properties.Add("ControlName", control.Name);
          control.SetGuid(gridCell8.Guid);

          ViewDefinition.Controls.Add(control);
        }
      }

      //Add the controls to the layout
      FunctionExpression expressionStatus = new FunctionExpression("If");
      // IsDeleted equal to "true" shows "No", otherwise "Yes", so the availability text is the
      // inverse of the deleted flag.
      expressionStatus.Parameters.Add(new Equals(new PropertyExpression(PropertyExpressionSourceType.Variable, RuleHelper.GetFieldID(ViewDefinition.Sources, "IsDeleted").ToString(), ExpressionType.Source), RuleHelper.StringValueExpression("true")));
      expressionStatus.Parameters.Add(RuleHelper.StringValueExpression("No"));
      expressionStatus.Parameters.Add(RuleHelper.StringValueExpression("Yes"));
      var controlExpressionStatus = new ControlExpression("Set Available For Selection Text", expressionStatus);
      ViewDefinition.Expressions.Add(controlExpressionStatus);

      FunctionExpression expressionIsOther = new FunctionExpression("If");
      // IsSystemOther equal to "true" shows "Yes", otherwise an empty string rather than "No".
      expressionIsOther.Parameters.Add(new Equals(new PropertyExpression(PropertyExpressionSourceType.Variable, RuleHelper.GetFieldID(ViewDefinition.Sources, "IsSystemOther").ToString(), ExpressionType.Source), RuleHelper.StringValueExpression("true")));
      expressionIsOther.Parameters.Add(RuleHelper.StringValueExpression("Yes"));
      expressionIsOther.Parameters.Add(RuleHelper.StringValueExpression(""));
      var controlExpressionIsOther = new ControlExpression("Set Is 'Other' Text", expressionIsOther);
      ViewDefinition.Expressions.Add(controlExpressionIsOther);

      Control ctrlAvailableFor = ControlCreator.CreateLabel("Available Label", "Available For Selection", "Text");
      ViewDefinition.Controls.Add(ctrlAvailableFor);
      // Caption labels are placed at (2, 0) and (3, 0) of the grid, and their expression-driven
      // data labels at (2, 1) and (3, 1).
      ControlCreator.AddControlToGrid(2, 0, ctrlAvailableFor, gridLayout);

      Control ctrlAvailableForValue = ControlCreator.CreateDataLabel("Available Data Label", true);
      ctrlAvailableForValue.Expression = controlExpressionStatus;
      ViewDefinition.Controls.Add(ctrlAvailableForValue);
      ControlCreator.AddControlToGrid(2, 1, ctrlAvailableForValue, gridLayout);
      
      Control ctrlIncludeOther = ControlCreator.CreateLabel("IncludeOther Label", "Includes 'Other' text area", "Text");
      ViewDefinition.Controls.Add(ctrlIncludeOther);
      ControlCreator.AddControlToGrid(3, 0, ctrlIncludeOther, gridLayout);

      Control ctrlIncludesOtherValue = ControlCreator.CreateDataLabel("IncludeOther Data Label", true);
      ctrlIncludesOtherValue.Expression = controlExpressionIsOther;
      ViewDefinition.Controls.Add(ctrlIncludesOtherValue);
      ControlCreator.AddControlToGrid(3, 1, ctrlIncludesOtherValue, gridLayout);
      
      //*** Load

      //if question is not specified - don't fetch (don't clear off records on the page when moving to another question)
      Event eventViewLoad = AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
      // The load rule's first handler gets the parameter condition, so every action added to that
      // handler depends on it.
      eventViewLoad.Handlers[0].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, soQuestion.IDColumn));

      // GetList receives the view's Question ID parameter as its filter and sorts ascending on the
      // page's SortBy property.
      Action executeGetList = RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", ViewDefinition.Guid);
      executeGetList.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ParameterValue, soQuestion.IDColumn, MappingSourceType.ParameterMapping, soQuestion.IDColumn, Guid.Empty));
      RuleHelper.SortBy(executeGetList.Properties, PropertyExpressionSourceType.Page, "SortBy", SortDirection.Ascending);

      eventViewLoad.Handlers[0].Actions.Add(executeGetList);

      //*** VIEWRULE Refresh
      Event eventRefresh = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> { ctrlDataLabelID.Guid });
      // The refresh rule is recorded by its RuleName; Update later finds it by the name "viewrule
      // Refresh" in the reloaded events.
      intermediateView.EventDefinitionIds.Add(eventRefresh.Properties["RuleName"], eventRefresh.DefinitionGuid);

      //*** if QuestionID is not specified - disable everything
      Event eventDisableItems = AddEnableOrDisableItems(false, new List<Guid> { ctrlEdit.Guid }, ViewDefinition.Name, ViewDefinition.Guid);
      // The disable and enable rules are not triggered on their own; the ID data label change rule
      // below calls one or the other.
      ViewDefinition.Events.Add(eventDisableItems);

      Event eventEnableItems = AddEnableOrDisableItems(true, new List<Guid> { ctrlEdit.Guid }, ViewDefinition.Name, ViewDefinition.Guid);
      ViewDefinition.Events.Add(eventEnableItems);
      
      //VIEWRULE Open Detail
      Event eventDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", ViewDefinition.Name, ViewDefinition.Guid);
      // Add and Edit both call this single rule, so the subform action is defined once and reads
      // whatever the ID data label holds when it runs.
      ViewDefinition.Events.Add(eventDetail);

      IntermediateForm formUpdateOption = _iApp.GetForm(FormType.Update, "QuestionOption");
      // Opens the QuestionOption update form as a subform, fed by the ID data label's value as
      // QuestionOptionID, at a fixed height of 350.
      Action executeOpenSubForm = RuleHelper.OpenSubform(RuleType.View, "Question Option", formUpdateOption.Guid, "QuestionOptionID", ctrlDataLabelID.Guid);
      RuleHelper.OverwriteProperty("SubformHeight", "350", executeOpenSubForm.Properties);

      // The view's Question ID parameter is also mapped into the subform's data, bound to this
      // subform action through its SubFormGuid.
      Mapping mapping = RuleHelper.CreateBasicMapping(MappingTargetType.SubformDataId, soQuestion.IDColumn, MappingSourceType.ParameterMapping, soQuestion.IDColumn);
      mapping.TargetSubFormGuid = executeOpenSubForm.SubFormGuid;
      executeOpenSubForm.Parameters.Add(mapping);

      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, eventDetail).Actions.Add(executeOpenSubForm);
      
      //WHEN ADD CLICKED - Open new blank record
      Event eventWhenAddClicked = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, ctrlAdd);
      ViewDefinition.Events.Add(eventWhenAddClicked);
      intermediateView.EventDefinitionIds.Add(eventWhenAddClicked.Properties["RuleName"], eventWhenAddClicked.DefinitionGuid);

      var handlerAdd = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, eventWhenAddClicked);

      // Sets the ID data label to an empty string before the detail rule runs, so the subform gets
      // no QuestionOptionID.
      handlerAdd.Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.ControlField, ctrlDataLabelID.Guid.ToString(), "")));

      //add call to detail view
      handlerAdd.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventDetail.DefinitionGuid));

      //WHEN EDIT CLICKED - Open detail - must be added before the 'items clicked' event to get the correct record
      Event eventWhenEditClicked = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, ctrlEdit);
      ViewDefinition.Events.Add(eventWhenEditClicked);
      intermediateView.EventDefinitionIds.Add(eventWhenEditClicked.Properties["RuleName"], eventWhenEditClicked.DefinitionGuid);

      // Edit calls the detail rule with the ID that the last item click left in the data label.
      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, eventWhenEditClicked).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventDetail.DefinitionGuid));

      //WHEN REFRESH CLICKED - Refresh
      Event eventWhenRefreshClicked = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, ctrlRefresh);
      ViewDefinition.Events.Add(eventWhenRefreshClicked);

      // The Refresh button only calls the refresh rule, which shares its data label list with the
      // other refresh paths.
      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, eventWhenRefreshClicked).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventRefresh.DefinitionGuid));

      Event eventWhenViewItemClicked = AddWhenViewIsClicked(intermediateView, RuleHelper.GetFieldID(ViewDefinition.Sources, soQuestionOption.IDColumn));
      // Extends the first action of the item-click rule's first handler, so AddWhenViewIsClicked
      // must return at least one of each; the clicked row's ID field is copied into the data
      // label.
      eventWhenViewItemClicked.Handlers[0].Actions[0].Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ControlField, ctrlDataLabelID.Guid.ToString(), MappingSourceType.ViewItem, RuleHelper.GetFieldID(ViewDefinition.Sources, soQuestionOption.IDColumn).ToString()));

      ViewDefinition.Events.Add(eventWhenViewItemClicked);
      
      // Double-click is built from the item-click rule and the Edit rule, in that order.
      ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked(eventWhenViewItemClicked.DefinitionGuid, eventWhenEditClicked.DefinitionGuid, ViewDefinition.Guid, ViewDefinition.Name));

      Event eventIfQuestionIDChange = RuleHelper.WhenXIsChanged(RuleType.View, "When " + ctrlDataLabelID.Name + " is Changed", RuleType.View, ViewDefinition.Name, EventSourceType.Control, ctrlDataLabelID.Guid);
      ViewDefinition.Events.Add(eventIfQuestionIDChange);

      // Handlers are added as an if/else pair: a non-empty data label runs the enable rule, an
      // empty one runs the disable rule, both acting only on Edit.
      int newHandlerNumber = eventIfQuestionIDChange.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
      eventIfQuestionIDChange.Handlers[newHandlerNumber].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, ctrlDataLabelID.Guid));
      eventIfQuestionIDChange.Handlers[newHandlerNumber].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventEnableItems.DefinitionGuid));
      
      newHandlerNumber = eventIfQuestionIDChange.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
      eventIfQuestionIDChange.Handlers[newHandlerNumber].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventDisableItems.DefinitionGuid));

      Event eventQuestionIDChanged = RuleHelper.WhenXIsChanged(RuleType.View, "When " + soQuestion.IDColumn + " parameter is Changed", RuleType.View, ViewDefinition.Name, EventSourceType.Parameter, intermediateView.ParameterDefinitionIds[soQuestion.IDColumn]);
      ViewDefinition.Events.Add(eventQuestionIDChanged);

      // Three handlers run in order: enable the view when the parameter is set, disable it when it
      // is not, then a condition-free handler that always runs the load rule, whose own condition
      // decides whether GetList executes.
      newHandlerNumber = eventQuestionIDChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
      eventQuestionIDChanged.Handlers[newHandlerNumber].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, soQuestion.IDColumn));
      eventQuestionIDChanged.Handlers[newHandlerNumber].Actions.Add(RuleHelper.EnableDisableArtifact(RuleType.View, RuleType.View, ViewDefinition.Guid, true));
      
      newHandlerNumber = eventQuestionIDChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
      eventQuestionIDChanged.Handlers[newHandlerNumber].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, soQuestion.IDColumn));
      eventQuestionIDChanged.Handlers[newHandlerNumber].Actions.Add(RuleHelper.EnableDisableArtifact(RuleType.View, RuleType.View, ViewDefinition.Guid, false));

      newHandlerNumber = eventQuestionIDChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
      eventQuestionIDChanged.Handlers[newHandlerNumber].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, eventViewLoad.DefinitionGuid));

      //Apply standards
      ApplyStandards(false, false, ViewDefinition, intermediateView);
      
      //Add OnChange Event for all controls needed
      RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

      // The category is set on _iView, not on ViewDefinition.
      _iView.Category = _iApp.FormatCategory(CategoryType.Administration, CategoryType.Views);

      // Deploy must come first, because Update reads the view definition back from the server by
      // its Guid.
      Deploy();

      Update();
    }

    public override void Update()
    {
      // Rebuilds ViewDefinition from the deployed definition held by the forms manager, replacing
      // the in-memory object that Create built.
      ViewDefinition = new View(ConnectionSettings.FormsManager.GetViewDefinition(ViewDefinition.Guid));

      var formUpdateOption = _iApp.GetForm(FormType.Update, "QuestionOption");
      // Looks up the event whose definition Guid matches the "formrule Close" entry that the
      // QuestionOption update form recorded.
      Event eventFormClosed = ViewDefinition.Events.Cast<Event>().FirstOrDefault(ev => ev.DefinitionGuid == formUpdateOption.EventDefinitionIds["formrule Close"]);
      Handler handler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, eventFormClosed);
      // After the subform closes, the view runs its "viewrule Refresh" rule.
      handler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, RuleHelper.GetEventByRuleName("viewrule Refresh", ViewDefinition.Events).DefinitionGuid));
    }
  }
}
