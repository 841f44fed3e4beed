/*
 * Builds a read-only landing list view over the first intermediate SmartObject of the primary app
 * component. The view shows the primary column, Stage (relabelled Status) and two computed
 * hyperlink columns. Create first generates the view definition and registers it with an
 * intermediate view. It then adds parameters, toolbar controls and column expressions, and lets
 * AddListViewRules create the standard list rules. After that it rewrites two of those rules: the
 * Load rule lists only the current user's submitted, uncompleted items, newest first, and the
 * read-only detail rule opens the application overview form as a subform.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using System.Collections.Generic;
using System.Linq;
using static SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase;
using static SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ListView {
  internal class Landing : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase {
    internal Landing(AppCreator appCreator) : base(appCreator) {
    }

    public override void Create() {
      // Every later step reads from this component and its first SmartObject, so both must exist
      // before Create runs.
      var iAppComponent = hn.GetAppComponent(AppComponentType.AppPrimary);
      var iSmartObject = iAppComponent.IntermediateSmartObjects.FirstOrDefault();
      // The display name is only prefixed when it differs from the SmartObject name, e.g.
      // "Leave"/"Leave" gives "Leave Landing List" while "HR"/"Leave" gives "HR Leave Landing
      // List".
      string listViewFriendlyName = (hn.DisplayName == iSmartObject.FriendlyName ? "" : hn.DisplayName + " ") + iSmartObject.FriendlyName + " Landing List";
      string listViewSystemName = hn.NameSpace + "." + hn.SystemName + ".ListView.Landing";
      var viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.CaptureList, ViewCreationOption.None, null);
      // Register the list of columns that must be included in the view. All missing columns for the view generator will be removed later below
      OptInProperties(viewGenerator, iSmartObject, new string[] { iSmartObject.PrimaryColumn, "Stage" });
      // ViewDefinition is assigned here and is the definition every following call mutates.
      ViewDefinition = GenerateView(viewGenerator, listViewFriendlyName, listViewSystemName, iSmartObject.SystemName);

      // The intermediate view keeps Guids under string keys; later code looks them up by the same
      // keys, e.g. "ID Data Label" when opening the subform.
      var iView = CreateIntermediateView(ViewDefinition, iAppComponent);
      StoreDetails(ViewDefinition, iView, iAppComponent.AppComponentType, iSmartObject, ViewType.ListReadonly, ViewSubType.ListLanding, listViewSystemName);

      // AppHost is read by name in the Reference link expression and passed on to the overview
      // subform, so these names must stay in step with those uses.
      iView.ParameterDefinitionIds.Add("AppHost", ViewDefinition.Parameters.Add("AppHost", ParameterDataType.Text).Guid);
      iView.ParameterDefinitionIds.Add("ApplicationTypeID", ViewDefinition.Parameters.Add("ApplicationTypeID", ParameterDataType.Text).Guid);

      SetStandardListViewProperties(ViewDefinition);

      // This hidden label carries the selected row's ID and is the value mapped to the subform's
      // InstanceID below.
      var iDLabel = ControlCreator.CreateDataLabel("hidden " + iSmartObject.IDColumn + "Data Label", false);
      iView.ControlDefinitionIds.Add("ID Data Label", iDLabel.Guid);
      // The row count is bound to the field of the first list column.
      var iRowCountL = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, iSmartObject.ListColumns[0]), ViewDefinition.Expressions);
      iView.ControlDefinitionIds.Add("hidden RowCount Data Label", iRowCountL.Guid);

      // Initialize the toolbar
      var toolbarControls = new List<Control> {
        ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh", true),
        ControlCreator.CreateToolbarButton(iView, "View", "load", false),
        iDLabel,
        iRowCountL,
      };
      AddToolbarControls(ViewDefinition, toolbarControls);

      #region Column logic
      // Reference
      FunctionExpression function1 = new FunctionExpression("Hyperlink");
      // Builds Hyperlink("Open", Concatenate(workspace URL, "/ViewFlow/ViewFlow.aspx?ProcessID=",
      // ProcessInstanceID)) as a named control expression.
      function1.Parameters.Add(RuleHelper.StringValueExpression("Open"));

      FunctionExpression function2 = new FunctionExpression("Concatenate");
      function1.Parameters.Add(function2);
      function2.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.EnvironmentField, _appCreator.GetEnvironmentField(Constants.workspaceUrlTypeId).FieldId.ToString(), ExpressionType.ExpressionBuilder));
      function2.Parameters.Add(RuleHelper.StringValueExpression("/ViewFlow/ViewFlow.aspx?ProcessID="));
      function2.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Property, RuleHelper.GetFieldID(ViewDefinition.Sources, "ProcessInstanceID").ToString(), ExpressionType.ExpressionBuilder));
      var expr1 = new ControlExpression("Generate Open Viewflow Link", function1);
      // expr1 is added to the view so the "Show Viewflow Link" expression can refer to it by Guid.
      ViewDefinition.Expressions.Add(expr1);

      // View Flow
      FunctionExpression function5 = new FunctionExpression("If");
      // If(Length(ProcessInstanceID) > "0", expr1, ""): a row with an empty ProcessInstanceID has
      // length 0 and shows an empty cell instead of a dead link.
      FunctionExpression function6 = new FunctionExpression("GreaterThan");
      function5.Parameters.Add(function6);
      FunctionExpression function7 = new FunctionExpression("Length");
      function6.Parameters.Add(function7);
      function7.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Property, RuleHelper.GetFieldID(ViewDefinition.Sources, "ProcessInstanceID").ToString(), ExpressionType.ExpressionBuilder));
      function6.Parameters.Add(RuleHelper.StringValueExpression("0"));
      function5.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.ControlExpression, expr1.Guid.ToString(), ExpressionType.ExpressionBuilder));
      function5.Parameters.Add(RuleHelper.StringValueExpression(""));
      var expr3 = new ControlExpression("Show Viewflow Link", function5);
      ViewDefinition.Expressions.Add(expr3);

      // Display Column
      FunctionExpression function3 = new FunctionExpression("Hyperlink");
      // The link text is the ApplicationReference field; the target is the overview form URL, e.g.
      // ID 42 gives ".../Form.aspx?_name=<overview
      // form>&InstanceID=42&OpenedAs=NewWindow&AppHost=<AppHost parameter>".
      function3.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Property, RuleHelper.GetFieldID(ViewDefinition.Sources, "ApplicationReference").ToString(), ExpressionType.ExpressionBuilder));

      FunctionExpression function4 = new FunctionExpression("Concatenate");
      function3.Parameters.Add(function4);
      function4.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.EnvironmentField, _appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).FieldId.ToString(), ExpressionType.ExpressionBuilder));
      function4.Parameters.Add(RuleHelper.StringValueExpression("/Form.aspx?_name=" + hn.GetAppFormByType(FormType.AppOverview).SystemName));
      function4.Parameters.Add(RuleHelper.StringValueExpression("&InstanceID="));
      function4.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Property, RuleHelper.GetFieldID(ViewDefinition.Sources, iSmartObject.IDColumn).ToString(), ExpressionType.ExpressionBuilder));
      function4.Parameters.Add(RuleHelper.StringValueExpression("&OpenedAs="));
      function4.Parameters.Add(RuleHelper.StringValueExpression("NewWindow"));
      function4.Parameters.Add(RuleHelper.StringValueExpression("&AppHost="));
      function4.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.ViewParameter, "AppHost", ExpressionType.ExpressionBuilder));
      var expr2 = new ControlExpression("Load Full Detail ReadOnly", function3);
      ViewDefinition.Expressions.Add(expr2);


      // Rebuild the expected list columns
      AddColumn("Reference", expr2, true, ViewDefinition);
      AddColumn("View Flow", expr3, true, ViewDefinition);

      SetColumnWidths(ViewDefinition);

      var pid = RuleHelper.GetFieldID(ViewDefinition.Sources, iSmartObject.PrimaryColumn);
      // The moves run in this order because the first one shifts positions: the column at index 2
      // goes to the front, then the primary column is placed second.
      MoveColumn(2, 0, ViewDefinition.Canvas);
      MoveColumn(pid, 1, ViewDefinition.Canvas);

      // write Status instead of Stage
      RuleHelper.OverwriteProperty("Text", "Status", RuleHelper.GetControl("Stage Label", ViewDefinition.Controls).Properties);
      #endregion

      RemoveDefaultGetListFromInit(ViewDefinition);

      // This creates the standard read-only rules, including "viewrule Load" and "viewrule Open
      // Read Only Detail", which the code below looks up by name and must therefore run after.
      AddListViewRules(iSmartObject.FriendlyName, ListViewType.ReadOnly, iAppComponent, ViewDefinition, iView);

      #region Final Fixes
      // fix OnLoadHandler to only List submitted items only, and list by newest
      var loadHandler = RuleHelper.GetEventByRuleName("viewrule Load", ViewDefinition.Events);
      // The GetList action is located through its Method property; it is filtered to rows whose
      // CompletedOn is blank and sorted by CreatedOn, newest first.
      var ruleGetList = RuleHelper.GetActionWithSpecificProperty("Method", "GetList", loadHandler);
      ruleGetList.ActionType = ActionType.View;
      var sourceProp = RuleHelper.GetFieldID(ViewDefinition.Sources, "CompletedOn");
      RuleHelper.SetListMethodFilterProperty(ruleGetList.Properties, true, new IsBlank(new PropertyExpression(PropertyExpressionSourceType.Property, sourceProp.ToString(), ExpressionType.ListLoad)));
      RuleHelper.SortBy(ruleGetList.Properties, PropertyExpressionSourceType.Environment, "CreatedOn", SortDirection.Descending);
      // Input parameters restrict the list to submitted items created by the current user.
      ruleGetList.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.InputParameter, "IsSubmitted", "Yes"));
      ruleGetList.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.InputParameter, "CreatedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString()));
      // With soft deletion, deleted rows are excluded through an IsDeleted = false mapping.
      if (!hn.IsDeletePhysical) {
				ruleGetList.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
			}

      // remove any existing handlers and open the application overview as a subform instead
      var openReadOnlyDetailFormHandlerEvent = RuleHelper.GetEventByRuleName("viewrule Open Read Only Detail", ViewDefinition.Events);
      // The generated handlers are cleared so that the only action this rule performs is opening
      // the overview subform.
      openReadOnlyDetailFormHandlerEvent.Handlers.Clear();
      // open application
      var applicationOpenHandler = RuleHelper.NewIfHandler(RuleType.View);
      openReadOnlyDetailFormHandlerEvent.Handlers.Add(applicationOpenHandler);
      var iLinkForm = hn.GetForm(FormType.AppOverview, "AppOverview");
      // The subform's InstanceID is fed from the hidden ID data label registered earlier under "ID
      // Data Label".
      var openApplicationAction = RuleHelper.OpenSubform(RuleType.View, iLinkForm.FriendlyName, iLinkForm.Guid, "InstanceID", iView.ControlDefinitionIds["ID Data Label"]);
      applicationOpenHandler.Actions.Add(openApplicationAction);

      // Each name is mapped from the view property of the same name to the subform parameter of
      // the same name; TargetSubFormGuid ties the mapping to this subform action.
      foreach (var pName in new List<string> { "AppHost", "ApplicationID", "SN" }) {
        var applicationParameter = RuleHelper.CreateBasicMapping(MappingTargetType.SubformParameter, pName, MappingSourceType.Property, pName);
        applicationParameter.TargetSubFormGuid = openApplicationAction.SubFormGuid;
        openApplicationAction.Parameters.Add(applicationParameter);
      }
      #endregion

      // Standards are applied only after all controls and rules exist, and OnChange events are
      // then added for the controls that still lack them.
      ApplyStandards(false, true, ViewDefinition, iView);
      RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

      _iView.Category = hn.Category + @"\Views";
    }
  }
}
