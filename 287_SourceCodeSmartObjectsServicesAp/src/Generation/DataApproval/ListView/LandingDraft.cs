/*
 * Builds the read-only landing draft list view over the app's primary smart object. It generates
 * the view from a few opted-in fields and records it as an intermediate view. It then adds
 * parameters, hidden labels, a toolbar and a Reference hyperlink column. Finally it sets the Load
 * rule's GetList to return only the current user's unsubmitted, uncompleted records, newest first.
 * The hyperlink reads the app's Submit form, so that form must already be registered when Create
 * runs.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ListView
{
    class LandingDraft : ListViewBase
    {
        internal LandingDraft(AppCreator appCreator)
            : base(appCreator)
        { }

        public override void Create()
        {
            IntermediateAppComponent iAppComponent = _iApp.GetAppComponent(AppComponentType.AppPrimary);
            // Only the first smart object of the AppPrimary component is used; FirstOrDefault
            // gives null if that component has none.
            IntermediateSmartObject iSmartObject = iAppComponent.IntermediateSmartObjects.FirstOrDefault();

            //Set variables to be used.
            string viewDisplayName = ((_iApp.DisplayName != iSmartObject.FriendlyName) ? _iApp.DisplayName + " " : "") + iSmartObject.FriendlyName + " Landing Draft List";
            // The display name drops the app name when it equals the friendly name: app "Expenses"
            // with object "Claim" gives "Expenses Claim Landing Draft List", while both "Claim"
            // gives "Claim Landing Draft List". The system name joins the namespace, the app
            // system name and "ListView.LandingDraft" with dots.
            string viewName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView.LandingDraft";

            //Generate the view, passing in the datasource, and initial fields to view.
            ViewGenerator vGen = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.List, ViewCreationOption.None, null);
            // Only the primary column, CreatedByDisplayName and CreatedOn are opted in as the
            // initial fields.
            OptInProperties(vGen, iSmartObject, iSmartObject.PrimaryColumn, "CreatedByDisplayName", "CreatedOn");
            ViewDefinition = GenerateView(vGen, viewDisplayName, viewName, iSmartObject.SystemName);

            //Create IntermediateView to store info. Must pass it our view definition, intermediate app and our app component.
            IntermediateView iView = CreateIntermediateView(ViewDefinition, iAppComponent);
            //Store the details.
            StoreDetails(ViewDefinition, iView, iAppComponent.AppComponentType, iSmartObject, ViewType.ListReadonly, ViewSubType.ListLandingDraft, viewName);

            //Add view parameters
            iView.ParameterDefinitionIds.Add("AppHost", ViewDefinition.Parameters.Add("AppHost", ParameterDataType.Text, "").Guid);
            // Both parameters default to empty text, and their GUIDs are stored in the
            // intermediate view under the same keys; AppHost is read again by the hyperlink below.
            iView.ParameterDefinitionIds.Add("ApplicationTypeID", ViewDefinition.Parameters.Add("ApplicationTypeID", ParameterDataType.Text, "").Guid);

            // Change standard properties
            SetStandardListViewProperties(ViewDefinition);

            //Add system controls
            SourceCode.Forms.Authoring.Control idDataLabel = ControlCreator.CreateDataLabel("hidden " + iSmartObject.IDColumn + "Data Label", false);
            iView.ControlDefinitionIds.Add("ID Data Label", idDataLabel.Guid);

            // The row count label is bound to the first list column, so the smart object needs at
            // least one list column.
            SourceCode.Forms.Authoring.Control controlCountLabel = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, iSmartObject.ListColumns[0]), ViewDefinition.Expressions);
            iView.ControlDefinitionIds.Add("hidden RowCount Data Label", controlCountLabel.Guid);

            //Add toolbar
            List<SourceCode.Forms.Authoring.Control> toolbarControls = new System.Collections.Generic.List<SourceCode.Forms.Authoring.Control>
                    {
						ControlCreator.CreateToolbarButton(iView, "Refresh", "refresh", true),
                        ControlCreator.CreateToolbarButton(iView, "Edit", "edit", false),
                        ControlCreator.CreateToolbarButton(iView, "Delete", "delete", false),
                        idDataLabel,
                        controlCountLabel
                    };
            // Refresh is created with true and Edit and Delete with false; the two hidden labels
            // go onto the toolbar with them.
            AddToolbarControls(ViewDefinition, toolbarControls);

            //Add the Reference column expression and display column
            FunctionExpression functionExpression = new FunctionExpression("Hyperlink");
            // The hyperlink's first parameter is the ApplicationReference field, and the
            // concatenation added next is its second.
            functionExpression.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Field, RuleHelper.GetFieldID(ViewDefinition.Sources, "ApplicationReference").ToString(), ExpressionType.String));
            FunctionExpression concatenateExpressionHyperlink = new FunctionExpression("Concatenate");
            functionExpression.Parameters.Add(concatenateExpressionHyperlink);
            // The URL is the runtime site setting, "/Form.aspx?_name=" plus the Submit form's
            // system name, the instance ID field, OpenedAs=NewWindow and the AppHost parameter;
            // for example, Submit form "NS.App.Submit" and ID 7 give
            // "<site>/Form.aspx?_name=NS.App.Submit&InstanceID=7&OpenedAs=NewWindow&AppHost=<AppHost>".
            concatenateExpressionHyperlink.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.SiteSettings, _appCreator.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId).FieldId.ToString(), ExpressionType.String));
            // GetAppFormByType(FormType.Submit) must find a Submit form at this point.
            concatenateExpressionHyperlink.Parameters.Add(RuleHelper.StringValueExpression("/Form.aspx?_name=" + _iApp.GetAppFormByType(FormType.Submit).SystemName));
            concatenateExpressionHyperlink.Parameters.Add(RuleHelper.StringValueExpression("&InstanceID="));
            concatenateExpressionHyperlink.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Field, RuleHelper.GetFieldID(ViewDefinition.Sources, iSmartObject.IDColumn).ToString(), ExpressionType.String));
            concatenateExpressionHyperlink.Parameters.Add(RuleHelper.StringValueExpression("&OpenedAs="));
            concatenateExpressionHyperlink.Parameters.Add(RuleHelper.StringValueExpression("NewWindow"));
            concatenateExpressionHyperlink.Parameters.Add(RuleHelper.StringValueExpression("&AppHost="));
            concatenateExpressionHyperlink.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Parameter, "AppHost", ExpressionType.String));
            ControlExpression linkExpressionHyperlink = new ControlExpression("Load Full Detail ReadOnly", functionExpression);
            ViewDefinition.Expressions.Add(linkExpressionHyperlink);
            // AddColumn appends the column last, and MoveLastColumn with index 0 then puts it
            // first.
            AddColumn("Reference", linkExpressionHyperlink, true, ViewDefinition);
            //Move it to front
            MoveLastColumn(0, ViewDefinition.Canvas);

            //Set up column widths
            SetColumnWidths(ViewDefinition);

            //Remove the GetList call from the init rule.
            RemoveDefaultGetListFromInit(ViewDefinition);
            //Add the ListViewRules
            AddListViewRules(iSmartObject.FriendlyName, ListViewType.Draft, iAppComponent, ViewDefinition, iView);

            //Set get list criteria
            Event loadEvent = RuleHelper.GetEventByRuleName("viewrule Load", ViewDefinition.Events);
            // The GetList action found in the "viewrule Load" rule gets the filter, sort and
            // mappings below, and its ActionType is set to Prototypes.
            Action getListAction = RuleHelper.GetActionWithSpecificProperty("Method", "GetList", loadEvent);
            getListAction.ActionType = ActionType.Prototypes;

            // The filter keeps only rows whose CompletedOn field is blank.
            RuleHelper.SetListMethodFilterProperty(getListAction.Properties, true, new IsBlank(new PropertyExpression(PropertyExpressionSourceType.Field, RuleHelper.GetFieldID(ViewDefinition.Sources, "CompletedOn").ToString(), ExpressionType.None)));

            //Sort by
            RuleHelper.SortBy(getListAction.Properties, PropertyExpressionSourceType.ObjectProperty, "CreatedOn", SortDirection.Desc);


            //Draft mappings
            getListAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "IsSubmitted", "No"));
            // IsSubmitted "No" together with the current user's FQN limits the list to that user's
            // own drafts.
            getListAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "CreatedByUniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString()));
            // With physical deletes no IsDeleted mapping is added; otherwise rows flagged as
            // deleted are excluded.
            if (!(_iApp.IsDeletePhysical))
            {
                getListAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
            }

            //Apply standards and custom
            ApplyStandards(false, true, ViewDefinition, iView);

            //Look for onchangeevent controls which do not exist in OnChange Event
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            // The category is the app category with a "Views" sub-folder.
            _iView.Category = _iApp.Category + "\\Views";
        }
    }
}
