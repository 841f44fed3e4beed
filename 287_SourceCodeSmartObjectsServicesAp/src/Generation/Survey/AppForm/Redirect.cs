/*
 * Builds the survey's participant response form, a page whose rules decide where a participant
 * should be sent. Create defines the form and its parameters, places hidden data labels for header
 * and participant dates, and assembles a URL expression from environment and parameter values. It
 * then builds three unbound rules (participant lookup, survey validation, redirect) and wires them
 * into the framework load rule: loading message, header load, lookup, validation, then the
 * redirect only while Valid is still Yes. The hidden labels and the Valid parameter are the state
 * these rules share, so the order of calls in the load rule matters.
 */
#region using statements

using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;                  // Rule Events
using SourceCode.Forms.Authoring.Filters;                   // Filtering (If)
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm.DataModel;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Common.AppForm;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm;

#endregion

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    /// <summary>
    /// Generates a single form through the FormBase helpers; all of its work is in Create, which
    /// fills FormDefinition and finally registers it through StoreDetails.
    /// </summary>
    class Redirect : FormBase
    {
        #region CTOR

        /// <summary>
        /// Adds no state of its own; everything Create uses, such as _iApp, _appCreator and
        /// FormDefinition, comes from FormBase.
        /// </summary>
        internal Redirect(AppCreator appCreator)
            : base(appCreator)
        {
        }
        #endregion

        /// <summary>
        /// This method will create the redirect form for the particpant response form.
        /// </summary>
        public override void Create()
        {
            // The same form type goes to FormruleLoadWithFramework and to StoreDetails, so the
            // load rule and the stored details describe this form consistently.
            FormType formType = FormType.Redirect;
            // Only the display name carries the app's display name; the generated form name is
            // built from itemName instead.
            string displayName = _iApp.DisplayName + " Participant Response Form";
            // itemName feeds the generated name suffix ".Form.ParticipantResponse",
            // StoreFormTitleDetail and StoreDetails, so changing it changes all three together.
            string itemName = "ParticipantResponse";

            #region Define Form
            //Add the form 

            FormDefinition = this.Generate(".Form." + itemName, displayName);

            #endregion Define Form

            #region Add Parameters

            // No default is given here; the participant lookup fills it from LastFormSaved, and
            // the redirect rule turns a blank or "0" value into "1".
            AddParameter(FormDefinition, "LastPageNum"); // keeps track of the serial number of the last survey question slides the participant has answered
            // When this arrives empty, the lookup rule searches by the current user, and the
            // redirect rule creates a participant record if none was found.
            AddParameter(FormDefinition, "ParticipantID");
            // Starts as "Yes"; each failed validation check sets it to "No", which both blocks the
            // later checks and stops the load rule from running the redirect.
            AddParameter(FormDefinition, "Valid", ParameterDataType.Text, "Yes"); // a check to see if the survey is valid

            #endregion Add Parameters

            #region Form Layout

            Int32 tabIndex = 1;
            // Adds the framework Form Info view as the first tab; the returned Guid identifies the
            // view whose ContentHeading and ContentDetail data labels receive every status message
            // below.
            System.Guid sourceFormHeaderTabDefID = AddViewToFormTab("Form Info", false, true,
                tabIndex++, _iApp.GetFrameworkObject(FrameworkType.FormInfo).Guid, FormDefinition.Panels[0],
                FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            // The grid only houses hidden data labels that act as holders: the header Load and
            // participant lookup write into them, and the validation conditions read them back.
            GridLayout tableLayout4x1 = ControlCreator.CreateGridControl("Completed", 4, 1, FormDefinition.Controls, FormDefinition.Panels[0].Areas);

            // First row

            Control headerActiveFromDataLabel = ControlCreator.CreateDataLabel("hidden HeaderActiveFrom Data Label");
            // Each label is both added to the form's Controls and placed in the grid; rules later
            // address it only through its Guid.
            FormDefinition.Controls.Add(headerActiveFromDataLabel);
            ControlCreator.AddControlToGrid(0, 0, headerActiveFromDataLabel, tableLayout4x1);

            // Second row

            Control headerCompletedOnDataLabel = ControlCreator.CreateDataLabel("hidden HeaderCompletedOn Data Label");
            // Receives the header's CompletedOn, so a value here means the survey as a whole has
            // been completed.
            FormDefinition.Controls.Add(headerCompletedOnDataLabel);
            ControlCreator.AddControlToGrid(1, 0, headerCompletedOnDataLabel, tableLayout4x1);

            // Unlike the header labels, this one is filled only by the lookup that runs when
            // ParticipantID is specified, from that participant's CompletedOn.
            Control participantCompletedOnDataLabel = ControlCreator.CreateDataLabel("hidden ParticipantCompletedOn Data Label");
            FormDefinition.Controls.Add(participantCompletedOnDataLabel);
            ControlCreator.AddControlToGrid(1, 0, participantCompletedOnDataLabel, tableLayout4x1);

            // Third row

            Control headerCloseOnDataLabel = ControlCreator.CreateDataLabel("hidden HeaderCloseOn Data Label");
            // Receives the header's CloseOn, compared as a DateTime against the current date in
            // the closing check.
            FormDefinition.Controls.Add(headerCloseOnDataLabel);
            ControlCreator.AddControlToGrid(2, 0, headerCloseOnDataLabel, tableLayout4x1);

            // Receives the header's Extended value, which the closing check compares as the text
            // "true".
            Control headerExtendedDataLabel = ControlCreator.CreateDataLabel("hidden HeaderExtended Data Label");
            FormDefinition.Controls.Add(headerExtendedDataLabel);
            ControlCreator.AddControlToGrid(2, 0, headerExtendedDataLabel, tableLayout4x1);

            #region Rule - Redirect to the appropriate form

            // NOTE: The source form name will always remain the same since this is a single application switching which form to redirect to
            FunctionExpression fill = new FunctionExpression("Concatenate");
            // The URL starts with the environment field found through the runtime SSL type
            // constant, so the base address comes from the environment rather than being fixed
            // here.
            fill.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Environment, _appCreator.GetEnvironmentField((Constants.smartFormsRuntimeSSLTypeId)).FieldId.ToString()));
            // After this path come, in order, LastPageNum and then the InstanceID, ParticipantID,
            // OpenedAs and AppHost query pairs; with InstanceID 10 and ParticipantID 42 that tail
            // reads "&InstanceID=10&ParticipantID=42&OpenedAs=...".
            fill.Parameters.Add(RuleHelper.StringValueExpression("/Form.aspx?_name=" + FormDefinition.Name));
            fill.Parameters.Add((new PropertyExpression(PropertyExpressionSourceType.CurrentParameter, "LastPageNum")));
            fill.Parameters.Add((RuleHelper.StringValueExpression("&InstanceID=")));
            fill.Parameters.Add((new PropertyExpression(PropertyExpressionSourceType.CurrentParameter, "InstanceID")));
            fill.Parameters.Add((RuleHelper.StringValueExpression("&ParticipantID=")));
            fill.Parameters.Add((new PropertyExpression(PropertyExpressionSourceType.CurrentParameter, "ParticipantID")));
            fill.Parameters.Add((RuleHelper.StringValueExpression("&OpenedAs=")));
            fill.Parameters.Add((new PropertyExpression(PropertyExpressionSourceType.CurrentParameter, "OpenedAs")));
            fill.Parameters.Add((RuleHelper.StringValueExpression("&AppHost=")));
            fill.Parameters.Add((new PropertyExpression(PropertyExpressionSourceType.CurrentParameter, "AppHost")));

            // Stored as a named form expression so the redirect rule can navigate to it by Guid
            // and Name; it reads the parameters when used, so values set by earlier rules end up
            // in the URL.
            ControlExpression redirectFormLink = new ControlExpression("Survey Form To Load", fill);
            FormDefinition.Expressions.Add(redirectFormLink);

            #endregion Rule - Redirect to the appropriate form

            #endregion Form Layout

            #region Rule - Load

            // SmartObjects
            IntermediateSmartObject participantSO = _iApp.GetSmartObjectByObjectName("Participant");


            // The framework load rule is returned so that handlers can be added to it further
            // down.
            Event formRuleLoad = FormruleLoadWithFramework(formType, true, FormDefinition);
            // Passes the app display name, the title "Access a Survey", the item name and the form
            // name together with the load rule.
            StoreFormTitleDetail(_iApp.DisplayName, "Access a Survey", itemName, FormDefinition.Name, formRuleLoad);


            #region - Grab participant details if the PARTICIPANTID is specified in the URL

            // An unbound rule is not tied to a form event of its own; here it runs only when the
            // load rule calls it after the header has been loaded.
            Event formRuleLoadParticipant = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Load Participant", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(formRuleLoadParticipant);

            // If PARTICIPANTID is NOT specified, then look up an existing response of the current user
            Int32 conditionalActionHandlerIndex = formRuleLoadParticipant.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // Without a ParticipantID, the record is found by HeaderID equal to InstanceID and
            // UniqueName equal to the current user's FQN, and only its ParticipantID is copied
            // back into the parameter.
            formRuleLoadParticipant.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.Form, "ParticipantID"));
            ActionCollection conditionalActionHandlerIndexActions = formRuleLoadParticipant.Handlers[conditionalActionHandlerIndex].Actions;

            conditionalActionHandlerIndexActions.Add(RuleHelper.ExecuteSmartObjectMethod(
                        (Int32)RuleType.Form,
                        "GetList",
                        participantSO.Guid,
                        new List<Mapping>() {
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.CurrentParameter, "InstanceID"),
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "UniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString())
                        },
                        new List<Mapping>() {
                            RuleHelper.CreateBasicMapping(MappingTargetType.CurrentParameter, "ParticipantID", MappingSourceType.Property, "ParticipantID")
                        }));
            
            // If PARTICIPANTID has been specified, then load that survey
            conditionalActionHandlerIndex = formRuleLoadParticipant.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // If handlers run in the order added, this check sees a ParticipantID set by the
            // current-user lookup above, so a found record also gets the fuller read below.
            formRuleLoadParticipant.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.Form, "ParticipantID"));
            // This branch copies the participant's LastFormSaved into LastPageNum, refreshes
            // ParticipantID and writes the participant's CompletedOn into its hidden label.
            conditionalActionHandlerIndexActions = formRuleLoadParticipant.Handlers[conditionalActionHandlerIndex].Actions;

            // Retrieve the participant details, and see if there is a LastPageNum
            conditionalActionHandlerIndexActions.Add(RuleHelper.ExecuteSmartObjectMethod(
                        (Int32)RuleType.Form,
                        "GetList",
                        participantSO.Guid,
                        new List<Mapping>() {
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.CurrentParameter, "InstanceID"),
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "ParticipantID", MappingSourceType.CurrentParameter, "ParticipantID")
                        },
                        new List<Mapping>() {
                            RuleHelper.CreateBasicMapping(MappingTargetType.CurrentParameter, "LastPageNum", MappingSourceType.Property, "LastFormSaved"),
                            RuleHelper.CreateBasicMapping(MappingTargetType.CurrentParameter, "ParticipantID", MappingSourceType.Property, "ParticipantID"),
                            RuleHelper.CreateBasicMapping(MappingTargetType.Control, participantCompletedOnDataLabel.Guid.ToString(), MappingSourceType.Property, "CompletedOn")
                        }));
            
            #endregion - Grab Participant Details

            #region - Evaluate the conditions and if survey is NOT valid then let the user know in the content heading and detail
            // Each handler in this rule also requires Valid to be "Yes" and sets it to "No", so
            // when handlers run in order only the first failing check writes its heading and
            // detail.
            Event formRuleValidateSurvey = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate Survey", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(formRuleValidateSurvey);

            // If Active From time is in the future, then show this form
            conditionalActionHandlerIndex = formRuleValidateSurvey.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            ConditionCollection conditionCollection = formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions;
            // Passes when ActiveFrom is later than the current date, meaning the survey has not
            // started yet.
            conditionCollection.Add(RuleHelper.IfAdvancedCondition(
                    (Int32)RuleType.Form,
                    new GreaterThan(
                            new PropertyExpression(PropertyExpressionSourceType.Control, headerActiveFromDataLabel.Guid.ToString(), ExpressionType.DateTime), 
                            new PropertyExpression(PropertyExpressionSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), ExpressionType.DateTime))));

            // Prompt user with a message that the survey is not yet active
            conditionCollection = formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions;
            // This adds a second condition to the same handler, so the not-yet-active message
            // needs both a future ActiveFrom and Valid still "Yes".
            conditionCollection.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "Yes"));
            conditionalActionHandlerIndexActions = formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Actions;
            conditionalActionHandlerIndexActions.Add(
                    RuleHelper.TransferData(
                                RuleType.Form,
                                FormDefinition.Guid,
                                new List<Mapping> {
                                        RuleHelper.CreateValueMapping(MappingTargetType.CurrentParameter, "Valid", "No"), // needed by redirect form
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentHeading", sourceFormHeaderTabDefID, "Survey Inactive"),
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentDetail", sourceFormHeaderTabDefID, "This survey is not yet active.")
                                    }
                        )
                    );

            // If the survey's CompletedOn exists, then show message that the survey has concluded
            conditionalActionHandlerIndex = formRuleValidateSurvey.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // Any value in the header CompletedOn label counts as concluded, whatever the date.
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.Form, headerCompletedOnDataLabel.Guid));
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "Yes"));
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Actions.Add(
                    RuleHelper.TransferData(
                                RuleType.Form,
                                FormDefinition.Guid,
                                new List<Mapping> {
                                        RuleHelper.CreateValueMapping(MappingTargetType.CurrentParameter, "Valid", "No"), // needed by redirect form
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentHeading", sourceFormHeaderTabDefID, "Survey Concluded"),
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentDetail", sourceFormHeaderTabDefID, "Thank you for your interest.  This survey has concluded.")
                                    }
                        )
                    );

            // If the participant's CompletedOn exists, then show message that the survey has already been completed
            conditionalActionHandlerIndex = formRuleValidateSurvey.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // Checked after the header checks, so a survey that is both concluded and already
            // answered by this participant shows the concluded message.
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.Form, participantCompletedOnDataLabel.Guid));
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "Yes"));
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Actions.Add(
                    RuleHelper.TransferData(
                                RuleType.Form,
                                FormDefinition.Guid,
                                new List<Mapping> {
                                        RuleHelper.CreateValueMapping(MappingTargetType.CurrentParameter, "Valid", "No"), // needed by redirect form
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentHeading", sourceFormHeaderTabDefID, "Survey Completed"),
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentDetail", sourceFormHeaderTabDefID, "Thank you for completing this survey.  Your answers have been recorded.")
                                    }
                        )
                    );

            // If CloseOn exists and it's behind today's date, then show that the survey is closed
            conditionalActionHandlerIndex = formRuleValidateSurvey.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            conditionCollection = formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions;
            // Passes when CloseOn is earlier than the current date; with CloseOn yesterday and
            // Extended "false" the closed message appears, but with Extended "true" the next
            // condition fails and the survey stays valid.
            conditionCollection.Add(RuleHelper.IfAdvancedCondition(
                    (Int32)RuleType.Form,
                    new LessThan(
                            new PropertyExpression(PropertyExpressionSourceType.Control, headerCloseOnDataLabel.Guid.ToString(), ExpressionType.DateTime),
                            new PropertyExpression(PropertyExpressionSourceType.SystemVariable, SystemVariable.CurrentDate.ToString(), ExpressionType.DateTime))));

            // but only if the header extended is not set to true.
            conditionCollection.Add(RuleHelper.IfControlNotSpecificValue(RuleType.Form, RuleType.Form, headerExtendedDataLabel.Guid, "true"));

            // The Valid check comes last here, so a survey already marked invalid by an earlier
            // handler keeps its earlier message.
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "Yes"));
            formRuleValidateSurvey.Handlers[conditionalActionHandlerIndex].Actions.Add(
                    RuleHelper.TransferData(
                                RuleType.Form,
                                FormDefinition.Guid,
                                new List<Mapping> {
                                        RuleHelper.CreateValueMapping(MappingTargetType.CurrentParameter, "Valid", "No"), // needed by redirect form
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentHeading", sourceFormHeaderTabDefID, "Survey Concluded"),
                                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentDetail", sourceFormHeaderTabDefID, "Thank you for your interest.  This survey is no longer active.")
                                    }
                        )
                    );
            #endregion - Evaluate the conditions and if survey is NOT valid then let the user know in the content heading and detail

            #endregion - Rule Load

            #region Add Handler to Redirect
            // Handlers are added in order: create a participant if still missing, default the page
            // number, then navigate; each step feeds parameters that the redirect URL reads.
            Event redirectFormRuleLoad = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Redirect", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(redirectFormRuleLoad);

            // Start a new participant response 
            conditionalActionHandlerIndex = redirectFormRuleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // Reached only when neither lookup produced a ParticipantID; the new record starts
            // with LastFormSaved "1", and its generated ParticipantID is copied back so it appears
            // in the URL.
            redirectFormRuleLoad.Handlers[conditionalActionHandlerIndex].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.Form, "ParticipantID"));
            conditionalActionHandlerIndexActions = redirectFormRuleLoad.Handlers[conditionalActionHandlerIndex].Actions;
            conditionalActionHandlerIndexActions.Add(RuleHelper.ExecuteSmartObjectMethod(
                        (Int32)RuleType.Form,
                        "Create",
                        participantSO.Guid,
                        new List<Mapping>() {
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.CurrentParameter, "InstanceID"),
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "UniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString()),
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "DisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString()),
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "Email", MappingSourceType.SystemVariable, SystemVariable.CurrentUserEmail.ToString()),
                                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "FirstAccessedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString()),
                                RuleHelper.CreateValueMapping(MappingTargetType.Property, "LastFormSaved", "1")

                        },
                        new List<Mapping>() {
                            RuleHelper.CreateBasicMapping(MappingTargetType.CurrentParameter, "ParticipantID", MappingSourceType.Property, "ParticipantID")
                        }));

            // But by default redirect the user to the first survey
            conditionalActionHandlerIndex = redirectFormRuleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            conditionCollection = redirectFormRuleLoad.Handlers[conditionalActionHandlerIndex].Conditions;
            // After a Create, LastPageNum is still blank because Create does not return it, so
            // this handler sets it to "1"; a stored "0" is treated the same way.
            conditionCollection.Add(RuleHelper.IfAdvancedCondition(
                RuleType.Form,
                    new Or(
                        new Equals(new PropertyExpression(PropertyExpressionSourceType.CurrentParameter, "LastPageNum"), RuleHelper.StringValueExpression("0")),
                        new IsBlank(new PropertyExpression(PropertyExpressionSourceType.CurrentParameter, "LastPageNum"))
                    )
                )
            );

            // Default the page number to the first page
            redirectFormRuleLoad.Handlers[conditionalActionHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.CurrentParameter, "LastPageNum", "1")));

            // Redirect to the page of the latest survey question that the participant has answered
            conditionalActionHandlerIndex = redirectFormRuleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // No condition is added to this handler, unlike the two above it, so navigation to the
            // built URL does not depend on a check here.
            redirectFormRuleLoad.Handlers[conditionalActionHandlerIndex].Actions.Add(RuleHelper.NavigateToExpression(RuleType.Form, redirectFormLink.Guid, redirectFormLink.Name));

            #endregion Add Handler to Redirect

            #region Add Redirect Form Launch Rule in after Load Form (not moved into load form rule as this seems to mess up Copy functionality of forms)
            // The header is loaded by its ID column using the InstanceID parameter, so the survey
            // being accessed is chosen by that parameter.
            IntermediateSmartObject headerSO = _iApp.GetSmartObjectByObjectName("Header");

            // The first conditionless handler of the load rule is used so that the loading message
            // is written before any lookup or validation work.
            Handler handlerLoad = RuleHelper.GetOrAddFirstConditionlessHandler(RuleType.Form, formRuleLoad);

            #region Message

            // This message stays on screen only until the redirect or until a validation failure
            // replaces it with its own heading and detail.
            ActionCollection loadRuleActions = handlerLoad.Actions; 
            loadRuleActions.Add(RuleHelper.TransferData(
                RuleType.Form,
                FormDefinition.Guid,
                new List<Mapping> {
                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentHeading", sourceFormHeaderTabDefID, "Loading Your Survey Detail"),
                        RuleHelper.CreateValueMapping(MappingTargetType.DataLabel, "ContentDetail", sourceFormHeaderTabDefID, "The application is initializing your survey questions. You will be redirected to to the relevant page shortly.")
                    }
                )
        );

            #endregion Message

            #region Execute Load Participant

            // Load Participant Detail
            Handler handlerLoadFinal = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, formRuleLoad);
            // The order here matters: the header Load fills the hidden labels, Load Participant
            // sets ParticipantID, LastPageNum and the participant label, and Validate Survey reads
            // all of them to set Valid.
            ActionCollection handlerLoadFinalActions = handlerLoadFinal.Actions;
            handlerLoadFinalActions.Add(RuleHelper.ExecuteSmartObjectMethod(
                (Int32)RuleType.Form,
                "Load",
                headerSO.Guid,
                new List<Mapping>() {
                    RuleHelper.CreateBasicMapping(MappingTargetType.Property, headerSO.IDColumn, MappingSourceType.CurrentParameter, "InstanceID")
                },
                new List<Mapping>() {
                    RuleHelper.CreateBasicMapping(MappingTargetType.Control, headerActiveFromDataLabel.Guid.ToString(), MappingSourceType.Property, "ActiveFrom"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.Control, headerCompletedOnDataLabel.Guid.ToString(), MappingSourceType.Property, "CompletedOn"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.Control, headerCloseOnDataLabel.Guid.ToString(), MappingSourceType.Property, "CloseOn"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.Control, headerExtendedDataLabel.Guid.ToString(), MappingSourceType.Property, "Extended"),
                }));

            // Execute Form Rule: Load Participant
            handlerLoadFinal.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formRuleLoadParticipant.DefinitionGuid));

            // Execute Form Rule: Validate Survey
            handlerLoadFinal.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formRuleValidateSurvey.DefinitionGuid));

            #endregion Execute Load Participant

            #endregion Add Redirect Form Launch Rule in after Form Rule Load

            #region Redirect if form is open
            // Added after the last conditionless handler was fetched above, so this check follows
            // validation and reads Valid after the checks have had their chance to set it to "No".
            Int32 handlerIndexRedirect = formRuleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            formRuleLoad.Handlers[handlerIndexRedirect].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "Yes"));
            formRuleLoad.Handlers[handlerIndexRedirect].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, redirectFormRuleLoad.DefinitionGuid));

            #endregion Redirect if form is open

            // Registers the finished form with its type, item name, the participant forms category
            // and the survey participant app component.
            StoreDetails(formType, itemName, _iApp.FormatCategory(CategoryType.Forms, CategoryType.Participant), _iApp.GetAppComponent(AppComponentType.AppSurveyParticipant));
        }
    }
}
