/*
 * Builds a read-only participant item view that loads a survey's Header record and decides whether
 * the survey is open. Four hidden data labels receive the Header's ActiveFrom, CloseOn, Extended
 * and CompletedOn values, and two visible labels show a title and a detail message. A load rule
 * first runs the SmartObject Load. Three conditional handlers then each set the "Valid" view
 * parameter to "No" and fill the messages when the survey is closed or not yet active. The view's
 * init event calls that load rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.AppWizard.Metadata;


namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    class IsSurveyActive : ItemViewBase
    {
        #region Constructors

        internal IsSurveyActive(AppCreator appCreator)
            : base(appCreator)
        {
        }

        #endregion

        #region Methods

        public override void Create()
        {
            const string viewName = "IsSurveyActive";
            const string viewDisplayName = "Is Survey Active";
            // The app's display name is prefixed only when it differs from the view's own display
            // name. For example, "Feedback" gives "Feedback Is Survey Active View", while "Is
            // Survey Active" gives "Is Survey Active View".
            string viewDefinitionDisplayName = string.Format("{0} {1} View", _iApp.DisplayName != viewDisplayName ? _iApp.DisplayName + " " : "", viewDisplayName);
            // For example, namespace "NS" and system name "Sys" give
            // "NS.Sys.ItemView.IsSurveyActive".
            string viewDefinitionFullName = string.Format("{0}.{1}.ItemView.{2}", _iApp.NameSpace, _iApp.SystemName, viewName);

            ViewDefinition = new View(viewDefinitionFullName, viewDisplayName);
            ViewDefinition.DisplayName = viewDefinitionDisplayName;

            Control rootControl = ControlCreator.CreateViewControl(viewDefinitionFullName, viewDefinitionDisplayName);
            // The root view control takes the view's Guid so that the control and the view
            // definition share one identity.
            rootControl.SetGuid(ViewDefinition.Guid);
            ViewDefinition.Controls.Add(rootControl);

            ViewDefinition.Canvas.Layout = new SectionLayout();
            Section bodySection = ((SectionLayout)ViewDefinition.Canvas.Layout).Sections.Add(SectionType.Body);
            bodySection.Layout = new FlowLayout();
            Control section1 = new Control("Body Section", "Section");
            section1.Properties.Add("Type", "Body");
            section1.Properties.Add("ControlName", section1.Name);
            // The section control takes the body section's Guid, which ties the control entry to
            // the layout section added just above.
            section1.SetGuid(bodySection.Guid);
            ViewDefinition.Controls.Add(section1);

            // add grid control to the flow layout.
            GridLayout bodyGrid = ControlCreator.CreateGridControl(viewName, 1, 3, ViewDefinition.Controls, ((SectionLayout)ViewDefinition.Canvas.Layout).Body.Items);

            // The four hidden labels below hold the Header values used by the rule conditions, and
            // they are all placed at grid coordinates (0, 0).
            Control householdF = ControlCreator.CreateDataLabel("hidden ActiveFrom Data Label", false);
            ViewDefinition.Controls.Add(householdF);
            ControlCreator.AddControlToGrid(0, 0, householdF, bodyGrid);

            Control phoneNumberF = ControlCreator.CreateDataLabel("hidden CloseOn Data Label", false);
            ViewDefinition.Controls.Add(phoneNumberF);
            ControlCreator.AddControlToGrid(0, 0, phoneNumberF, bodyGrid);

            Control surveyF = ControlCreator.CreateDataLabel("hidden Extended Data Label", false);
            ViewDefinition.Controls.Add(surveyF);
            ControlCreator.AddControlToGrid(0, 0, surveyF, bodyGrid);

            Control surveyInF = ControlCreator.CreateDataLabel("hidden CompletedOn Data Label", false);
            ViewDefinition.Controls.Add(surveyInF);
            ControlCreator.AddControlToGrid(0, 0, surveyInF, bodyGrid);

            // No load mapping below writes to this label.
            Control surveyL = ControlCreator.CreateDataLabel("hidden CloseOnFuture Data Label", false);
            ViewDefinition.Controls.Add(surveyL);
            ControlCreator.AddControlToGrid(0, 0, surveyL, bodyGrid);

            // Title label: bold, full width and wrapping, and filled by the handlers with a short
            // status such as "The Survey Is Closed".
            Control Assignments1 = ControlCreator.CreateDataLabel("hidden validationTitle Data Label", true);
            Assignments1.Styles.Add(new Style() { FontWeight = FontWeight.Bold, FontStyle = FontStyle.Normal });
            Assignments1.Properties.Add("Width", "100%");
            Assignments1.Properties.Add("WrapText", "true");
            ViewDefinition.Controls.Add(Assignments1);
            ControlCreator.AddControlToGrid(0, 1, Assignments1, bodyGrid);

            // Detail label at coordinates (0, 2), which receives the longer explanation text from
            // the handlers.
            Control Assignments2 = ControlCreator.CreateDataLabel("hidden ValidationDetail Data Label", true);
            Assignments2.Properties.Add("Width", "100%");
            Assignments2.Properties.Add("WrapText", "true");
            ViewDefinition.Controls.Add(Assignments2);
            ControlCreator.AddControlToGrid(0, 2, Assignments2, bodyGrid);

            AppComponentType forParticipantType = AppComponentType.AppSurveyParticipant;

            IntermediateView pv = CreateIntermediateView(ViewDefinition, forParticipantType);
            // Creates an Object-typed "Valid" view parameter with an empty default and records its
            // Guid in the intermediate view under the same name. The handlers below write "No" to
            // this parameter by name.
            pv.ParameterDefinitionIds.Add("Valid", ViewDefinition.Parameters.Add("Valid", ParameterDataType.Object, "").Guid);

            StoreDetailsNoSmartObject(ViewDefinition, pv, forParticipantType, ViewType.ItemReadonly, ViewSubType.ItemStandardReadOnly, viewDefinitionDisplayName, viewDefinitionFullName, viewName, new List<string>());

            // add/append Q* controls to the intermediate view definition.
            foreach (Control c in ViewDefinition.Controls.Cast<Control>().Where(c => c.Name.Contains("Q Data Label")))
            {
                pv.ControlDefinitionIds.Add(c.Name, c.Guid);
            }
            // rule
            Event viewOnLoadRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(viewOnLoadRule);


            // No condition is added to this handler, and its only action is the Header Load that
            // fills the hidden labels.
            Handler ifHandlerGetSurveyIsActive = RuleHelper.NewIfHandler(RuleType.View);
            viewOnLoadRule.Handlers.Add(ifHandlerGetSurveyIsActive);

            #region ifHandlerGetSurveyIsActive
            #region Load SmartObject
            // The Load takes the Header's ID column from the "InstanceID" intermediate parameter.
            // It maps the ActiveFrom, CloseOn, Extended and CompletedOn properties onto the
            // matching hidden labels by Guid.
            IntermediateSmartObject headerParticipantIntermediateSO = _iApp.GetSmartObjectByObjectName("Header");

            ifHandlerGetSurveyIsActive.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Load", headerParticipantIntermediateSO.Guid, new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Property, headerParticipantIntermediateSO.IDColumn, MappingSourceType.IntermediateParameter, "InstanceID") },
                new List<Mapping> {
                    RuleHelper.CreateBasicMapping(MappingTargetType.Data, householdF.Guid.ToString(), MappingSourceType.Property, "ActiveFrom"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.Data, phoneNumberF.Guid.ToString(), MappingSourceType.Property, "CloseOn"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.Data, surveyF.Guid.ToString(), MappingSourceType.Property, "Extended"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.Data, surveyInF.Guid.ToString(), MappingSourceType.Property, "CompletedOn")
                }));
            #endregion

            Handler ifHandler1 = RuleHelper.NewIfHandler(RuleType.View);
            viewOnLoadRule.Handlers.Add(ifHandler1);
            #region ifSurveyIsNotOpen
            // Fires when the CompletedOn label holds a value, so a completed survey is reported as
            // closed whatever its dates are.
            ifHandler1.Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, surveyInF.Guid));
            ifHandler1.Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, new List<Mapping>() { RuleHelper.CreateValueMapping(MappingTargetType.IntermediateParameter, "Valid", "No"), RuleHelper.CreateValueMapping(MappingTargetType.Data, Assignments1.Guid.ToString(), "The Survey Is Closed"), RuleHelper.CreateValueMapping(MappingTargetType.Data, Assignments2.Guid.ToString(), "This Customer Satisfaction Survey has completed and not more responses may be submitted.") }));
            #endregion
            Handler ifHandler2 = RuleHelper.NewIfHandler(RuleType.View);
            viewOnLoadRule.Handlers.Add(ifHandler2);
            #region Not HH Active
            // Fires when the current date is earlier than the ActiveFrom label. For example, a
            // survey active from the 10th that is opened on the 5th gets "The Survey Is Not Active
            // Yet".
            ifHandler2.Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new LessThan(new PropertyExpression(PropertyExpressionSourceType.Property, "CurrentDate", ExpressionType.DateTimeValue), new PropertyExpression(PropertyExpressionSourceType.DataLabel, householdF.Guid.ToString(), ExpressionType.ObjectValue))));
            // The detail text is an XML SourceValue that joins a literal sentence with the
            // ActiveFrom label's value. xml:space="preserve" keeps the whitespace between the two
            // parts.
            ifHandler2.Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, new List<Mapping>() { RuleHelper.CreateValueMapping(MappingTargetType.IntermediateParameter, "Valid", "No"), RuleHelper.CreateValueMapping(MappingTargetType.Data, Assignments1.Guid.ToString(), "The Survey Is Not Active Yet"), RuleHelper.CreateValueMapping(MappingTargetType.Data, Assignments2.Guid.ToString(), string.Concat("<SourceValue xml:space=\"preserve\">", RuleHelper.SourceMappingToXml("The Customer Satisfaction survey will be active from:"), RuleHelper.SourceMappingToXml(RuleHelper.CreateBasicSourceMapping(MappingSourceType.DataLabel, householdF.Guid.ToString(), Guid.Empty)), "</SourceValue>")) }));
            #endregion
            Handler ifHandler3 = RuleHelper.NewIfHandler(RuleType.View);
            viewOnLoadRule.Handlers.Add(ifHandler3);
            #region Not HH Still open
            // This is closed only when all three hold: the current date is past ActiveFrom, it is
            // past the CloseOn label, and Extended equals the string "false".
            LogicalExpression advancedExpression = new And(
                new Expression[]
                {
                    new And(
                        new Expression[]
                        {
                            new GreaterThan(new PropertyExpression(PropertyExpressionSourceType.Property, "CurrentDate", ExpressionType.DateTimeValue), new PropertyExpression(PropertyExpressionSourceType.DataLabel, householdF.Guid.ToString(), ExpressionType.ObjectValue)),
                            new GreaterThan(new PropertyExpression(PropertyExpressionSourceType.Property, "CurrentDate", ExpressionType.DateTimeValue), new PropertyExpression(PropertyExpressionSourceType.DataLabel, phoneNumberF.Guid.ToString(), ExpressionType.ObjectValue))
                        }),
                    new Equals(new PropertyExpression(PropertyExpressionSourceType.DataLabel, surveyF.Guid.ToString(), ExpressionType.ObjectValue), RuleHelper.StringValueExpression("false"))
                });

            // Wraps the nested And expression as a condition, so the handler fires only when the
            // date checks and the Extended check all hold.
            Condition advancedCondition = RuleHelper.IfAdvancedCondition(RuleType.View, advancedExpression);
            ifHandler3.Conditions.Add(advancedCondition);
            // Uses the same "Valid" = "No" value and the same closed messages as the CompletedOn
            // handler.
            ifHandler3.Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, new List<Mapping>() { RuleHelper.CreateValueMapping(MappingTargetType.IntermediateParameter, "Valid", "No"), RuleHelper.CreateValueMapping(MappingTargetType.Data, Assignments1.Guid.ToString(), "The Survey Is Closed"), RuleHelper.CreateValueMapping(MappingTargetType.Data, Assignments2.Guid.ToString(), "This Customer Satisfaction Survey has completed and not more responses may be submitted.") }));
            #endregion
            #endregion


            // Reuses the view's existing init event if there is one, so the load rule is attached
            // next to any init actions that were already defined.
            Event initHandler = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);

            // Appends the call to the load rule onto the last handler that has no condition, or
            // onto a new one, so the checks run when the view initialises.
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, initHandler).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewOnLoadRule.DefinitionGuid));

            // Adds any system on-change events that are still missing for the controls collected
            // in ViewDefinition.Controls.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // Folder
            _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Participant);
        }
        #endregion
    }
}
