/*
 * Generates the read-only survey question view over the Response SmartObject. Create builds the
 * view definition, registers it as an intermediate view with a numeric ParticipantID parameter,
 * and lays out one control set per survey question. It then wires two rules. Load Questions fills
 * each question's text, description and option list from the Question and QuestionOption
 * SmartObjects. Load Participant finds or creates the current user's Participant record. The
 * view's load rule runs both, questions first, and standards and change events are applied only
 * after every control and rule exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.NewTask;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.TaskReport;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.TaskView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ViewList;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using SourceCode.SmartObjects.Services.AppWizard.Generation;
using SourceCode.SmartObjects.Services.AppWizard.Generation.CustomFilter.ItemView;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    /// <summary>
    /// Works through the ViewDefinition, _iApp and _iView members it inherits; Create does all the
    /// work.
    /// </summary>
    class QuestionReadOnly : ItemViewBase
    {
        internal QuestionReadOnly(AppCreator appCreator) : base(appCreator) { }

        public override void Create()
        {
            //Create the View
            IntermediateSmartObject lSourceObject = _iApp.GetSmartObjectByObjectName("Response");
            // The app display name is prefixed only when it differs from the Response object's
            // friendly name; otherwise the name is just the literal text, leading space included.
            string viewName = (_iApp.DisplayName != lSourceObject.FriendlyName ? _iApp.DisplayName + " " : "") + " Read Only Question View";
            // Built from the app's namespace and system name only, so each run for the same app
            // yields the same full name.
            string viewFullName = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView.QuestionReadonly";
            ViewGenerator viewGen = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Capture, ViewCreationOption.CreateCustom);
            // Only the Response ID column is opted in as a view property; the per-question
            // controls are added later by SetUpSurveyQuestions.
            Generation.Base.ViewBase.OptInProperties(viewGen, lSourceObject, new[] { lSourceObject.IDColumn });
            ViewDefinition = GenerateView(viewGen, viewName, viewFullName, lSourceObject.SystemName);

            AppComponentType appComponentType = AppComponentType.AppSurveyOwner;

            IntermediateView lView = CreateIntermediateView(ViewDefinition, appComponentType);
            // ParticipantID is a number parameter with an empty default, and its Guid is recorded
            // in the intermediate view's parameter map under the same name.
            lView.ParameterDefinitionIds.Add("ParticipantID", ((PersistableObject) ViewDefinition.Parameters.Add("ParticipantID", ParameterDataType.Number, "")).Guid);
            StoreDetails(ViewDefinition, lView, appComponentType, lSourceObject, ViewType.ItemReadonly, ViewSubType.ItemStandardReadOnly, viewFullName);
            lView.ObjectName = "QuestionReadonly";

            //Task Rule
            lView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), lView.RequiredControlIds);

            //Set Up Questions
            SetUpSurveyQuestions(1, _iApp.Questions.ToArray().Count(), true
                , ViewDefinition.Controls, ViewDefinition.Events, ViewDefinition.Canvas, ViewDefinition.Sources);

            // These three objects supply the option lists, the question text and the participant
            // records used by the rules below.
            IntermediateSmartObject opSO = _iApp.GetSmartObjectByObjectName("QuestionOption");
            IntermediateSmartObject questionSO = _iApp.GetSmartObjectByObjectName("Question");
            IntermediateSmartObject participantSO = _iApp.GetSmartObjectByObjectName("Participant");

            //Viewrule OnLoad
            Event ruleOnLoadQuestions = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load Questions", ViewDefinition.Name, ViewDefinition.Guid);
            // Both rules are created unbound, with no trigger of their own; they run only when the
            // view load rule built at the end executes them.
            ViewDefinition.Events.Add(ruleOnLoadQuestions);

            Event ruleOnLoadParticipant = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load Participant", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(ruleOnLoadParticipant);
            // First handler: when no ParticipantID was passed in, GetList looks up the participant
            // for this survey instance (InstanceID) and the current user's fully qualified name,
            // and writes its ID into the parameter.
            int hIndex = ruleOnLoadParticipant.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            ruleOnLoadParticipant.Handlers[hIndex].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, "ParticipantID"));
            Forms.Authoring.Eventing.ActionCollection loadParticipantActions = ruleOnLoadParticipant.Handlers[hIndex].Actions;
            loadParticipantActions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View,
                "GetList",
                participantSO.Guid, new List<Forms.Authoring.Eventing.Mapping>()
                {
                    RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "HeaderID", Forms.Authoring.Eventing.MappingSourceType.ViewParameter, "InstanceID")
                                , RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "UniqueName", Forms.Authoring.Eventing.MappingSourceType.HostVariable, SystemVariable.CurrentUserFQN.ToString())
                }, new List<Forms.Authoring.Eventing.Mapping>()
                {
                    RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.ViewParameter, "ParticipantID", Forms.Authoring.Eventing.MappingSourceType.Property, "ParticipantID")
                }));

            // The second handler repeats the same check after the lookup, so a Participant is
            // created only when GetList left ParticipantID unset. The new record gets the user's
            // name, display name, email and the current date, with LastFormSaved set to 0, and its
            // ID is written back.
            hIndex = ruleOnLoadParticipant.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            ruleOnLoadParticipant.Handlers[hIndex].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, "ParticipantID"));
            Forms.Authoring.Eventing.ActionCollection createParticipantActions = ruleOnLoadParticipant.Handlers[hIndex].Actions;
            createParticipantActions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View,
                "Create",
                participantSO.Guid, new List<Forms.Authoring.Eventing.Mapping>()
                {
                    RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "HeaderID", Forms.Authoring.Eventing.MappingSourceType.ViewParameter, "InstanceID")
                                , RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "UniqueName", Forms.Authoring.Eventing.MappingSourceType.HostVariable, SystemVariable.CurrentUserFQN.ToString())
                    , RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "DisplayName", Forms.Authoring.Eventing.MappingSourceType.HostVariable, SystemVariable.CurrentUserDisplayName.ToString())
                    , RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "Email", Forms.Authoring.Eventing.MappingSourceType.HostVariable, SystemVariable.CurrentUserEmail.ToString())
                    , RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "FirstAccessedOn", Forms.Authoring.Eventing.MappingSourceType.HostVariable, SystemVariable.CurrentDate.ToString())
                    , RuleHelper.CreateValueMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "LastFormSaved", "0")
                },
                new List<Forms.Authoring.Eventing.Mapping>()
                {
                    RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.ViewParameter, "ParticipantID", Forms.Authoring.Eventing.MappingSourceType.Property, "ParticipantID")
                }));

            RuleHelper.NewUnboundRule(RuleType.View, "viewrule Set Other Visibility", ViewDefinition.Name, ViewDefinition.Guid);
            // Questions are matched by their index value, not list position: with three questions
            // the loop asks for index 1, 2 and 3, and FirstOrDefault yields null if one is
            // missing. Names such as "Q2Q Data Label" for i = 2 must already exist from the
            // SetUpSurveyQuestions call above.
            for (int i = 1; i <= _iApp.Questions.ToArray().Count(); i++)
            {
                IntermediateSurveyQuestion RuntimeQuestion = _iApp.Questions.FirstOrDefault(q => q.index == i);
                Control qIDHiddenLabel = RuleHelper.GetControl(string.Format("hidden Q{0}ID Data Label", i), ViewDefinition.Controls);

                Control questionDataLabel = RuleHelper.GetControl(string.Format("Q{0}Q Data Label", i), ViewDefinition.Controls);
                // Only the question text label is recorded in the intermediate view's control map.
                lView.ControlDefinitionIds.Add(questionDataLabel.Name, ((PersistableObject)questionDataLabel).Guid);
                
                //Response Data Label
                Control rDataLabel = Enumerable.FirstOrDefault(ViewDefinition.Controls.Cast<Control>()
                                        , c => c.Name.Contains(string.Format("Q{0}R", i)) && !c.Name.Contains("Other Text Area")
                                        );

                Control detailDataLabel = RuleHelper.GetControl(string.Format("Q{0}D Data Label", i), ViewDefinition.Controls);
                
                // Looked up again for each question because the if-handler appended below becomes
                // the rule's last handler, so the earlier index no longer points at a
                // conditionless one.
                int hIndex1 = ruleOnLoadQuestions.Handlers.IndexOf(RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, ruleOnLoadQuestions));
                Forms.Authoring.Eventing.ActionCollection onLoadActions1 = ruleOnLoadQuestions.Handlers[hIndex1].Actions;
                    // Loads the Question whose ID is held in the hidden label, writing Detail to
                    // the question label and Description to the detail label.
                    onLoadActions1.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View,
                        "Load",
                        questionSO.Guid, new List<Forms.Authoring.Eventing.Mapping>()
                        {
                            RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, questionSO.IDColumn, Forms.Authoring.Eventing.MappingSourceType.Control, qIDHiddenLabel.Guid.ToString()),
                        },
                        new List<Forms.Authoring.Eventing.Mapping>()
                        {
                            RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Control, questionDataLabel.Guid.ToString(), Forms.Authoring.Eventing.MappingSourceType.Property, "Detail"),
                            RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Control, detailDataLabel.Guid.ToString(), Forms.Authoring.Eventing.MappingSourceType.Property, "Description"),
                        }));

                    // A separate if-handler shows the description label only when the Load left it
                    // with a value.
                    hIndex1 = ruleOnLoadQuestions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                    ruleOnLoadQuestions.Handlers[hIndex1].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, detailDataLabel.Guid));
                    ruleOnLoadQuestions.Handlers[hIndex1].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, detailDataLabel.Guid));

                    // The response control is the first whose name contains "Q{i}R" but not "Other
                    // Text Area", so an Other free-text box is never picked. Each question needs
                    // such a control, since reading Type on null throws.
                    switch (rDataLabel.Type)
                    {
                        case "DropDown":
                        case "MultiSelectCheckBox" :
                        case "RadioButtonList" :
                            // List controls are filled from QuestionOption only when the
                            // question's entry option is not Text, and RuntimeQuestion must be
                            // non-null to get here. Any other control type adds no action.
                            if (RuntimeQuestion.subType != Constants.EntryOption.Text)
                            {
                            // Options are filtered by the question's ID from the hidden label and
                            // by not being deleted, and the option object is bound to the response
                            // control.
                            Action act11 = RuleHelper.PopulateListControl(RuleType.View,
                                rDataLabel.Guid,
                                "GetList",
                                opSO.Guid,
                                ViewDefinition.Guid,
                                new List<Forms.Authoring.Eventing.Mapping>()
                                {
                                    RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Parameter, "QuestionID", Forms.Authoring.Eventing.MappingSourceType.Control, qIDHiddenLabel.Guid.ToString()),
                                    RuleHelper.CreateIsDeletedMapping(false),
                                },
                                new List<Forms.Authoring.Eventing.Mapping>()
                                {
                                    RuleHelper.CreateBasicMapping(Forms.Authoring.Eventing.MappingTargetType.Control, rDataLabel.Guid.ToString(), Forms.Authoring.Eventing.MappingSourceType.Object, opSO.Guid.ToString())
                                });

                            // Orders the options ascending by their SortBy property.
                            RuleHelper.SortBy(act11.Properties, SourceCode.Forms.Authoring.Filters.PropertyExpressionSourceType.ControlProperty, "SortBy", Forms.Authoring.Filters.SortDirection.Asc);

                            // Fetched again so the populate action goes into a conditionless
                            // handler after the show-description if-handler rather than inside it.
                            hIndex1 = ruleOnLoadQuestions.Handlers.IndexOf(RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, ruleOnLoadQuestions));
                            ruleOnLoadQuestions.Handlers[hIndex1].Actions.Add(act11);

                            break;
                            }
                            break;
                    }
            }

            // The load rule runs Load Questions before Load Participant, in the order the two
            // actions are added to its first handler.
            Event viewOnLoad = Generation.Base.ViewBase.AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            viewOnLoad.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, ruleOnLoadQuestions.DefinitionGuid));
            viewOnLoad.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, ruleOnLoadParticipant.DefinitionGuid));
            // Built from the finished load event and the controls, so it must come after both are
            // complete.
            ViewDefinition.Events.Add(Generation.Base.ItemViewBase.AddItemViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Controls, viewOnLoad));

            // Applied last so that standards and missing change events cover every control and
            // rule added above.
            this.ApplyStandards(true, true, this.ViewDefinition, lView);
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, this.ViewDefinition.Guid, this.ViewDefinition.Controls, this.ViewDefinition.Events);


            // Files the view under the Views category for the owner.
            _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);
        }
    }
}
