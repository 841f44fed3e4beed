/*
 * Builds the read-only landing list view for a survey app, over the smart object named "Header".
 * Create generates the view definition, then adds hidden data labels and toolbar buttons. It
 * builds the calculated expressions, including the invite link and the invite text, sizes the grid
 * columns and wires the rules: load, refresh, open detail and invite users. It also narrows the
 * load rule's GetList call with a filter, a sort and input mappings. The three protected helpers
 * each return a hyperlink or conditional ControlExpression that Create adds to
 * ViewDefinition.Expressions. ExpressionShowViewFlowLink points at the open-view-flow expression
 * by Guid, so that expression has to be built first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Resources;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
  /// <summary>
  /// Holds no state of its own; it works through the inherited _iApp, _appCreator, _iView and
  /// ViewDefinition members.
  /// </summary>
  internal class Landing : ListViewBase
  {
    /// <summary>
    /// Only forwards the app creator to the base class.
    /// </summary>
    internal Landing(AppCreator appCreator)
      : base(appCreator)
    {
    }

    /// <summary>
    /// Order matters here: ViewDefinition is assigned by GenerateView before any step reads its
    /// Sources, Parameters, Controls or Events, and several later rules refer to earlier controls,
    /// expressions and rules by Guid or by rule name.
    /// </summary>
    public override void Create()
    {
      IntermediateAppComponent appOwner = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);
      IntermediateSmartObject appStatus = _iApp.GetSmartObjectByObjectName("Header");
      // With DisplayName "Staff Survey" and FriendlyName "Header" this gives "Staff Survey
      // Landing List", with two spaces because the literal starts with one. When the two names are
      // equal, the result is " Landing List".
      string landingTitle = (_iApp.DisplayName != appStatus.FriendlyName ? _iApp.DisplayName + " " : "") + " Landing List";
      // For NameSpace "Ns" and SystemName "Sys" the view name is "Ns.Sys.ListView.Landing".
      string landingName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView.Landing";
      ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.List, default(ViewCreationOption), null);
      // Only the primary column and Stage are opted in as view fields.
      OptInProperties(viewGenerator, appStatus, new[] { appStatus.PrimaryColumn, "Stage" });
      ViewDefinition = GenerateView(viewGenerator, landingTitle, landingName, appStatus.SystemName);
      IntermediateView listView = CreateIntermediateView(ViewDefinition, appOwner);
      StoreDetails(ViewDefinition, listView, appOwner.AppComponentType, appStatus, ViewType.ListReadonly, ViewSubType.ListLanding, landingName);
      listView.ObjectName = "Landing";
      // The Guid of each new view parameter is stored under the same name in
      // ParameterDefinitionIds, so later lookups by "AppHost" or "ApplicationTypeID" find the
      // parameter. Both parameters default to an empty string.
      listView.ParameterDefinitionIds.Add("AppHost", ViewDefinition.Parameters.Add("AppHost", ParameterDataType.Text, "").Guid);
      listView.ParameterDefinitionIds.Add("ApplicationTypeID", ViewDefinition.Parameters.Add("ApplicationTypeID", ParameterDataType.Text, "").Guid);
      SetStandardListViewProperties(ViewDefinition);

      // This hidden label carries the selected row's ID. It feeds the invite link, the InstanceID
      // mapping of the open-detail rule and the refresh rule.
      Control landingViewPrimaryIdControl = ControlCreator.CreateDataLabel("hidden " + appStatus.IDColumn + " Data Label", false);
      listView.ControlDefinitionIds.Add("ID Data Label", landingViewPrimaryIdControl.Guid);
      // Receives its text from the "Build Invite Link" expression attached further down.
      Control newLinkControl = ControlCreator.CreateDataLabel("hidden InviteLink Data Label", false);
      // Filled on load from the "Response Form Link" app setting by the Load call added to OnLoad.
      Control newResponseFormLinkControl = ControlCreator.CreateDataLabel("hidden ResponseForm Data Label", false);
      Control landingRefreshButton = ControlCreator.CreateToolbarButton(listView, "Refresh", "refresh", true);
      Control landingViewButton = ControlCreator.CreateToolbarButton(listView, "View", "load", false);
      // The Invite button starts hidden and is relabelled "Invite Users". It is registered as
      // "btnInvite" so other code can find its Guid.
      Control landingInviteButton = ControlCreator.CreateToolbarButton(listView, "InviteUser", "checkin", false);
      listView.ControlDefinitionIds.Add("btnInvite", landingInviteButton.Guid);
      RuleHelper.OverwriteProperty("IsVisible", "false", landingInviteButton.Properties);
      RuleHelper.OverwriteProperty("Text", "Invite Users", landingInviteButton.Properties);
      // Hidden labels and the row count, which counts the Title field, go into the toolbar
      // together with the three buttons, in this order.
      List<Control> toolBarButtonControls = new List<Control>
                                                  {
                                                      landingRefreshButton,
                                                      landingViewButton,
                                                      landingInviteButton,
                                                      landingViewPrimaryIdControl,
                                                      ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, "Title"), ViewDefinition.Expressions),
                                                      newLinkControl,
                                                      newResponseFormLinkControl
                                                  };
      AddToolbarControls(ViewDefinition, toolBarButtonControls);
      ControlExpression expOpenViewFlowLink = ExpressionGenerateOpenViewFlowLink(ViewDefinition.Sources);
      ViewDefinition.Expressions.Add(expOpenViewFlowLink);
      ControlExpression expFullViewFields = ExpressionLoadFullDetailReadOnly(ViewDefinition.Sources, appStatus.IDColumn);
      ViewDefinition.Expressions.Add(expFullViewFields);
      // Takes the Guid of expOpenViewFlowLink, so that expression has to exist first. All three
      // expressions must be in Expressions before they are used as columns.
      ControlExpression expShowViewFlowLink = ExpressionShowViewFlowLink(ViewDefinition.Sources, expOpenViewFlowLink.Guid);
      ViewDefinition.Expressions.Add(expShowViewFlowLink);

      // Produces an anchor tag. With response-form value L, ID 42 and reference S-7, the result is
      // <a href="L&InstanceID=42&SurveyUniqueRef=S-7">Survey Response</a>. The query part starts
      // with "&", so L is expected to already hold a query string.
      FunctionExpression expFunctionConcat1 = new FunctionExpression("Concatenate");
      expFunctionConcat1.Parameters.Add(RuleHelper.StringValueExpression("<a href=\""));
      expFunctionConcat1.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.InfoPath, newResponseFormLinkControl.Guid.ToString(), ExpressionType.Any));
      expFunctionConcat1.Parameters.Add(RuleHelper.StringValueExpression("&InstanceID="));
      expFunctionConcat1.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.InfoPath, landingViewPrimaryIdControl.Guid.ToString(), ExpressionType.Any));
      expFunctionConcat1.Parameters.Add(RuleHelper.StringValueExpression("&SurveyUniqueRef="));
      expFunctionConcat1.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, listView.FieldDefinitionIds["ApplicationReference"].ToString(), ExpressionType.Any));
      expFunctionConcat1.Parameters.Add(RuleHelper.StringValueExpression("\">Survey Response</a>"));
      ControlExpression expBuildInviteLink = new ControlExpression("Build Invite Link", expFunctionConcat1);
      ViewDefinition.Expressions.Add(expBuildInviteLink);
      // The expression is linked both on the control object and by Guid in its ControlExpression
      // property.
      newLinkControl.Expression = expBuildInviteLink;
      newLinkControl.Properties.Add("ControlExpression", expBuildInviteLink.Guid);

      // Builds the invite body. With Description "Please reply", Title "Q1" and reference "S-7" it
      // yields "Please reply<br><br>", then the submit link text, then the invite link label's
      // value, then "<br><br>For reference and queries:<br>Survey Name: <i>Q1</i><br>Survey Unique
      // Reference: <i>S-7</i><br>".
      FunctionExpression expFunctionConcat3 = new FunctionExpression("Concatenate");
      FunctionExpression exIfDescHasValue = new FunctionExpression("If");
      expFunctionConcat3.Parameters.Add(exIfDescHasValue);
      exIfDescHasValue.Parameters.Add(new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.SmartObject, listView.FieldDefinitionIds["Description"].ToString(), ExpressionType.Any)));
      ValueExpression valueExpDescHasValueThen = new ValueExpression();
      valueExpDescHasValueThen.Items.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, listView.FieldDefinitionIds["Description"].ToString(), ExpressionType.Any));
      valueExpDescHasValueThen.Items.Add(RuleHelper.StringValueExpression("<br><br>"));
      exIfDescHasValue.Parameters.Add(RuleHelper.ReflectValueExpression(valueExpDescHasValueThen));
      // The If's else branch is a null string, so a blank Description adds nothing and the text
      // starts with the link text.
      exIfDescHasValue.Parameters.Add(RuleHelper.StringValueExpression(null));

      expFunctionConcat3.Parameters.Add(RuleHelper.StringValueExpression(Messages.Form_Submit_LinkText));
      expFunctionConcat3.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.InfoPath, newLinkControl.Guid.ToString(), ExpressionType.Any));

      expFunctionConcat3.Parameters.Add(RuleHelper.StringValueExpression("<br><br>For reference and queries:<br>"));
      ValueExpression expRIs = new ValueExpression();
      expRIs.Items.Add(RuleHelper.StringValueExpression("Survey Name: <i>"));
      expRIs.Items.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, listView.FieldDefinitionIds["Title"].ToString(), ExpressionType.Any));
      expRIs.Items.Add(RuleHelper.StringValueExpression("</i><br>"));
      expFunctionConcat3.Parameters.Add(RuleHelper.ReflectValueExpression(expRIs));
      ValueExpression valueSurveyUniqueRef = new ValueExpression();
      valueSurveyUniqueRef.Items.Add(RuleHelper.StringValueExpression("Survey Unique Reference: <i>"));
      valueSurveyUniqueRef.Items.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, listView.FieldDefinitionIds["ApplicationReference"].ToString(), ExpressionType.Any));
      valueSurveyUniqueRef.Items.Add(RuleHelper.StringValueExpression("</i><br>"));
      expFunctionConcat3.Parameters.Add(RuleHelper.ReflectValueExpression(valueSurveyUniqueRef));
      ControlExpression expInviteDetail = new ControlExpression("Invite Detail", expFunctionConcat3);
      ViewDefinition.Expressions.Add(expInviteDetail);

      // Adds two calculated columns: "Reference" shows the read-only detail hyperlink, and "View
      // Flow" shows the raw open-view-flow link rather than the conditional one.
      AddColumn("Reference", expFullViewFields, true, ViewDefinition);
      AddColumn("View Flow", expOpenViewFlowLink, true, ViewDefinition);

      GridLayout bodyGrid = GetBodyGridLayout(ViewDefinition.Canvas);
      MoveColumn(2, 0, ViewDefinition.Canvas);
      MoveColumn(RuleHelper.GetFieldID(ViewDefinition.Sources, appStatus.PrimaryColumn), 1, ViewDefinition.Canvas);
      // Only the header label's text changes; the column still shows the Stage field.
      RuleHelper.OverwriteProperty("Text", "Status", RuleHelper.GetControl("Stage Label", ViewDefinition.Controls).Properties);
      // Every size is cleared first, then the first four are set to 15, 50, 25 and 10 percent, a
      // total of 100. The grid must have at least four columns.
      foreach (GridColumn gc in bodyGrid.Columns)
        gc.Size = string.Empty;
      bodyGrid.Columns[0].Size = "15%";
      bodyGrid.Columns[1].Size = "50%";
      bodyGrid.Columns[2].Size = "25%";
      bodyGrid.Columns[3].Size = "10%";

      // Removes the default GetList from init, so the filtered GetList in OnLoad, set up below, is
      // the one that loads the rows.
      RemoveDefaultGetListFromInit(ViewDefinition);
      // Two rules are made for the same View and Invite buttons, one with false and one with true.
      // Each is stored in EventDefinitionIds under its RuleName property.
      Event whenAnyColumnClicked_LoadSubmitted = AddEnableOrDisableItems(false, new List<Guid> { landingViewButton.Guid, landingInviteButton.Guid }, ViewDefinition.Name, ViewDefinition.Guid);
      ViewDefinition.Events.Add(whenAnyColumnClicked_LoadSubmitted);
      listView.EventDefinitionIds.Add(whenAnyColumnClicked_LoadSubmitted.Properties["RuleName"], whenAnyColumnClicked_LoadSubmitted.DefinitionGuid);
      Event whenAnyColumnClicked_LoadUnSubmitted = AddEnableOrDisableItems(true, new List<Guid> { landingViewButton.Guid, landingInviteButton.Guid }, ViewDefinition.Name, ViewDefinition.Guid);
      ViewDefinition.Events.Add(whenAnyColumnClicked_LoadUnSubmitted);
      listView.EventDefinitionIds.Add(whenAnyColumnClicked_LoadUnSubmitted.Properties["RuleName"], whenAnyColumnClicked_LoadUnSubmitted.DefinitionGuid);
      
      // The OnLoad rule is chained into the first handler of the view's init event. When init has
      // no handlers, nothing calls OnLoad from here.
      Event OnLoad = AddStandardListViewLoadRule(listView, appOwner.AppComponentType);
      ViewDefinition.Events.Add(OnLoad);
      HandlerParent initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
      if (initEvent != null && initEvent.Handlers.Count > 0)
        RuleHelper.ExecuteAnotherRule(RuleType.View, OnLoad.DefinitionGuid, initEvent.Handlers[0]);

      // The refresh rule is tied to the hidden ID label and recorded under its rule name.
      Event refreshEvent = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events, new List<Guid> { landingViewPrimaryIdControl.Guid });
      listView.EventDefinitionIds.Add(refreshEvent.Properties["RuleName"], refreshEvent.DefinitionGuid);

      // This rule name must match the string "viewrule Open Read Only Detail" used for the View
      // toolbar button below, or the button binds to nothing.
      Event openReadOnlyDetailRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Read Only Detail", listView.SystemName, listView.Guid);
      ViewDefinition.Events.Add(openReadOnlyDetailRule);
      listView.EventDefinitionIds.Add(openReadOnlyDetailRule.Properties["RuleName"], openReadOnlyDetailRule.DefinitionGuid);
      int ifHandlerOpenReadOnly = openReadOnlyDetailRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

      //add open form rule
      IntermediateForm formAppOverview = _iApp.GetFormsByType(FormType.AppOverview).FirstOrDefault();
      // InstanceID comes from the hidden ID label. AppHost, ApplicationID and SN are passed from
      // contextual info under the same names.
      List<Mapping> mappings = new List<Mapping>
      { 
        RuleHelper.CreateBasicMapping(MappingTargetType.InfoPath, "InstanceID", MappingSourceType.InfoPath, landingViewPrimaryIdControl.Guid.ToString(),  Guid.Empty)
      };
      foreach (string s in new List<string> { "AppHost", "ApplicationID", "SN" })
        mappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.InfoPath, s, MappingSourceType.ContextualInfo, s, Guid.Empty));
      openReadOnlyDetailRule.Handlers[ifHandlerOpenReadOnly].Actions.Add(RuleHelper.OpenSubform(RuleType.View, RuleHelper.RemoveArtifactModifiers(formAppOverview.FriendlyName), "800", "308", formAppOverview.Guid, mappings));

      // The ID-label change rule and the button rules are added after the rules they call by name
      // exist.
      ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(listView));

      ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(listView, "Refresh ToolBar Button", "viewrule Refresh"));
      ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(listView, "View ToolBar Button", "viewrule Open Read Only Detail"));

      // This holds the field Guid of the view's ID column, which the click rule uses.
      Guid surveyUniqueRefFieldName = RuleHelper.GetFieldID(ViewDefinition.Sources, listView.IDColumnName);
      ViewDefinition.Events.Add(AddWhenViewIsClicked(listView, surveyUniqueRefFieldName));
      ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When View ToolBar Button is Clicked", listView));
      ViewDefinition.Events.Add(AddListViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Canvas, OnLoad));

      //add get data method
      Action action = RuleHelper.GetActionWithSpecificProperty("Method", "GetList", OnLoad);
      action.ActionType = ActionType.UseSmartObject;
      // Only rows whose CompletedOn is blank are listed, newest CreatedOn first.
      RuleHelper.SetListMethodFilterProperty(action.Properties, true, new IsBlank(new PropertyExpression(PropertyExpressionSourceType.SmartObject, RuleHelper.GetFieldID(ViewDefinition.Sources, "CompletedOn").ToString(), ExpressionType.DateTime)));
      RuleHelper.SortBy(action.Properties, PropertyExpressionSourceType.Static, "CreatedOn", SortDirection.Descending);

      // Inputs limit the list to rows with IsSubmitted "Yes" created by the current user.
      // IsDeleted is only forced to false when the app does not delete physically.
      action.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "IsSubmitted", "Yes"));
      action.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SmartObject, "CreatedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString(), Guid.Empty));
      if (!_iApp.IsDeletePhysical)
        action.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));

      IntermediateSmartObject settingObj = _iApp.GetSmartObjectByType(AppComponentType.AppSetting);
      // Loads the app setting titled "Response Form Link" and copies its Value into the hidden
      // response-form label, so the invite link has a base. If no setting has that title,
      // FirstOrDefault returns null and the Guid access throws.
      OnLoad.Handlers[0].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Load", settingObj.Guid, new List<Mapping>
      {
        RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, settingObj.IDColumn, _iApp.AppSettings.FirstOrDefault(s => s.Title == "Response Form Link").Guid.ToString()),
      }, new List<Mapping>
      {
        RuleHelper.CreateBasicMapping(MappingTargetType.Control, newResponseFormLinkControl.Guid.ToString(), MappingSourceType.Result, "Value", Guid.Empty)
      }));

      #region invite users

      // The rule is unbound; only the Invite button's click rule below runs it.
      Event saveAuthSetRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Invite Users", ViewDefinition.Name, ViewDefinition.Guid);
      ViewDefinition.Events.Add(saveAuthSetRule);
      saveAuthSetRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

      // Both values are raw source-mapping XML. The second refers to the "Invite Detail"
      // expression result, not to the reference field alone.
      string title = RuleHelper.SourceMappingToXml(MappingSourceType.SmartObject, RuleHelper.GetFieldID(ViewDefinition.Sources, "Title").ToString(), Guid.Empty);
      string surveyUniqueReference = RuleHelper.SourceMappingToXml(MappingSourceType.ControlExpression, expInviteDetail.Guid.ToString(), Guid.Empty);
      Action subform = RuleHelper.OpenSubform(RuleType.View, "Survey Invite", _iApp.GetFrameworkObject(FrameworkType.NotificationMessageDetail).Guid);
      subform.Parameters.Add(RuleHelper.CreateRawValueMapping(MappingTargetType.InfoPath, "NotificationSubject", title));
      subform.Parameters.Add(RuleHelper.CreateRawValueMapping(MappingTargetType.InfoPath, "NotificationDetail", surveyUniqueReference));
      subform.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.InfoPath, "FormTitle", "Invite Participants"));
      subform.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.InfoPath, "ReturnToForm", _iApp.GetForm(typeof(AppForm.Landing)).SystemName));
      subform.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.InfoPath, "RegisteredAppID", _iApp.RegisteredAppId.ToString()));
      // Every mapping is pointed at this subform. This loop must follow the last Parameters.Add,
      // or later mappings would lack the target.
      foreach (Mapping m in subform.Parameters)
        m.TargetSubFormGuid = subform.SubFormGuid;

      saveAuthSetRule.Handlers[0].Actions.Add(subform);

      // The click rule is stored as "When <button name> is Clicked". Its conditionless handler
      // runs the Invite Users rule by DefinitionGuid.
      Event onInviteUserClickRule = RuleHelper.WhenControlClicked(RuleType.View, ViewDefinition.Guid, ViewDefinition.Name, landingInviteButton);
      ViewDefinition.Events.Add(onInviteUserClickRule);
      listView.EventDefinitionIds.Add("When " + landingInviteButton.Name + " is Clicked", onInviteUserClickRule.DefinitionGuid);
      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, onInviteUserClickRule).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, saveAuthSetRule.DefinitionGuid));

      #endregion

      // Runs after every control and event above has been added. The category is set on _iView,
      // not on listView.
      ApplyStandards(false, true, ViewDefinition, listView);
      RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
      _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
    }

    /// <summary>
    /// Builds Hyperlink("Open", URL). For workspace URL W and ProcessInstanceID 123, the URL is
    /// W/ViewFlow/ViewFlow.aspx?ProcessID=123.
    /// </summary>
    protected ControlExpression ExpressionGenerateOpenViewFlowLink(SourceCollection sources)
    {
      FunctionExpression expFunctionHyperlink1 = new FunctionExpression("Hyperlink");
      expFunctionHyperlink1.Parameters.Add(RuleHelper.StringValueExpression("Open"));

      FunctionExpression expFunctionConcat1 = new FunctionExpression("Concatenate");
      expFunctionHyperlink1.Parameters.Add(expFunctionConcat1);
      expFunctionConcat1.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Environment, _appCreator.GetEnvironmentField(Constants.workspaceUrlTypeId).FieldId.ToString(), ExpressionType.Any));
      expFunctionConcat1.Parameters.Add(RuleHelper.StringValueExpression("/ViewFlow/ViewFlow.aspx?ProcessID="));
      expFunctionConcat1.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, RuleHelper.GetFieldID(sources, "ProcessInstanceID").ToString(), ExpressionType.Any));

      return new ControlExpression("Generate Open View Flow Link", expFunctionHyperlink1);
    }

    /// <summary>
    /// The link text is the row's ApplicationReference. For runtime URL R, form system name F, ID
    /// 42 and AppHost H, the URL is
    /// R/Form.aspx?_name=F&amp;InstanceID=42&amp;OpenedAs=NewWindow&amp;AppHost=H. Create passes
    /// appStatus.IDColumn as the field name.
    /// </summary>
    protected ControlExpression ExpressionLoadFullDetailReadOnly(SourceCollection sources, string primaryViewFieldName)
    {
      FunctionExpression expFunctionHyperlink2 = new FunctionExpression("Hyperlink");
      expFunctionHyperlink2.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, RuleHelper.GetFieldID(sources, "ApplicationReference").ToString(), ExpressionType.Any));
      FunctionExpression expFunctionConcat3 = new FunctionExpression("Concatenate");
      expFunctionHyperlink2.Parameters.Add(expFunctionConcat3);
      expFunctionConcat3.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Environment, _appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).FieldId.ToString(), ExpressionType.Any));
      expFunctionConcat3.Parameters.Add(RuleHelper.StringValueExpression("/Form.aspx?_name=" + _iApp.GetForm(FormType.AppOverview, "AppOverview").SystemName + "&InstanceID="));
      expFunctionConcat3.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, RuleHelper.GetFieldID(sources, primaryViewFieldName).ToString(), ExpressionType.Any));
      expFunctionConcat3.Parameters.Add(RuleHelper.StringValueExpression("&OpenedAs=NewWindow"));
      expFunctionConcat3.Parameters.Add(RuleHelper.StringValueExpression("&AppHost="));
      expFunctionConcat3.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.ContextData, "AppHost", ExpressionType.Any));
      return new ControlExpression("Load Full Detail ReadOnly", expFunctionHyperlink2);
    }

    /// <summary>
    /// Returns If(Length(ProcessInstanceID) &gt; "0", the open-view-flow link, ""). A row without a
    /// process instance shows an empty string. The method is static because it reads only its
    /// arguments.
    /// </summary>
    protected static ControlExpression ExpressionShowViewFlowLink(SourceCollection sources, Guid expOpenViewFlowLinkId)
    {
      FunctionExpression expFunctionIf = new FunctionExpression("If");
      FunctionExpression expFunctionGreaterThan = new FunctionExpression("GreaterThan");
      expFunctionIf.Parameters.Add(expFunctionGreaterThan);
      FunctionExpression expFunctionLength = new FunctionExpression("Length");
      expFunctionGreaterThan.Parameters.Add(expFunctionLength);
      expFunctionLength.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.SmartObject, RuleHelper.GetFieldID(sources, "ProcessInstanceID").ToString(), ExpressionType.Any));
      expFunctionGreaterThan.Parameters.Add(RuleHelper.StringValueExpression("0"));
      expFunctionIf.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.ControlExpression, expOpenViewFlowLinkId.ToString(), ExpressionType.Any));

      expFunctionIf.Parameters.Add(RuleHelper.StringValueExpression(""));

      return new ControlExpression("Show View Flow Link", expFunctionIf);
    }
  }
}
