/*
 * Extends the base deployment-configuration view generation with survey rules that seed Question
 * and QuestionOption records from the app's question definitions. AppSettingAppSpecificRules runs
 * the base rules first. It then builds each seeding rule, adds it to the published view and
 * appends an action to createHandler that executes it by definition GUID: questions always,
 * options only when the app reports question options. Each seeding method adds a hidden data label
 * to the body grid and turns every question, or every option, into one row of value mappings
 * passed to AppSettingCreateViewrule.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    class DeploymentConfiguration : Base.ItemView.DeploymentConfiguration
    {
        /// <summary>
        /// This holds the same app cast to SurveyApp, which exposes Questions and
        /// HasQuestionOptions; the cast throws InvalidCastException if IApp is not a SurveyApp.
        /// </summary>
        protected SurveyApp _iApp;
        internal DeploymentConfiguration(AppCreator appCreator)
            : base(appCreator)
        {
            _iApp = (SurveyApp)appCreator.IApp;
        }

        protected override void AppSettingAppSpecificRules(View publishedDeployConfig, Handler createHandler)
        {
            // Base rules run first; the survey actions are appended after anything the base adds
            // to createHandler.
            base.AppSettingAppSpecificRules(publishedDeployConfig, createHandler);

            Event addQuestions = AddAppSettingQuestions(publishedDeployConfig);
            publishedDeployConfig.Events.Add(addQuestions);

            // The event is already on the view, and the create handler triggers it by its
            // DefinitionGuid.
            createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, addQuestions.DefinitionGuid));

            // Option seeding is appended after question seeding, and only when HasQuestionOptions
            // is true.
            if (_iApp.HasQuestionOptions)
            {
                Event addQuestionOptions = AddAppSettingQuestionOptions(publishedDeployConfig);
                publishedDeployConfig.Events.Add(addQuestionOptions);

                createHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, addQuestionOptions.DefinitionGuid));
            }
        }

        protected Event AddAppSettingQuestions(View view)
        {
            // Create the helper label
            Control detailsList = ControlCreator.CreateDataLabel("hidden ExistQuestions Data Label", false);
            view.Controls.Add(detailsList);
            // The hidden label goes to cell (0, 0) of the body grid; its GUID is passed to the
            // rule built at the end.
            ControlCreator.AddControlToGrid(0, 0, detailsList, ViewBase.GetBodyGridLayout(view.Canvas));

            IntermediateSmartObject IQuestion = _iApp.GetSmartObjectByObjectName("Question");

            List<List<SourceCode.Forms.Authoring.Eventing.Mapping>> multiLineMappings = new List<List<Mapping>>();

            // Each question becomes one mapping row; with no questions the row list stays empty.
            foreach (IntermediateSurveyQuestion q in _iApp.Questions)
            {
                List<SourceCode.Forms.Authoring.Eventing.Mapping> oneLineMappings = new List<Mapping>();
                multiLineMappings.Add(oneLineMappings);

                oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, IQuestion.IDColumn, q.id.ToString()));
                // Headings are typed by the description of their k2Type, and all other questions
                // by the description of their subType.
                oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "QuestionType", q.subType == SurveyControlType.Heading ? RuleHelper.GetDescription(q.k2Type) : RuleHelper.GetDescription(q.subType)));
                oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "Detail", q.title));
                oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "Description", q.description));
                oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "SortBy", q.index.ToString()));
                // HasOptions is "Yes" when the question has at least one option; e.g. two options
                // give "Yes" and none gives "No".
                oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "HasOptions", q.options.Count > 0 ? "Yes" : "No"));
            }

            return AppSettingCreateViewrule("viewrule Add Question Detail", detailsList.Guid, IQuestion, multiLineMappings, view.Guid, view.Name);
        }

        protected Event AddAppSettingQuestionOptions(View view)
        {
            // Create the helper label
            Control detailsList = ControlCreator.CreateDataLabel("hidden ExistQuestionOptions Data Label", false);
            view.Controls.Add(detailsList);
            ControlCreator.AddControlToGrid(0, 0, detailsList, ViewBase.GetBodyGridLayout(view.Canvas));

            IntermediateSmartObject IQuestionOption = _iApp.GetSmartObjectByObjectName("QuestionOption");
            IntermediateSmartObject IQuestion = _iApp.GetSmartObjectByObjectName("Question");

            List<List<SourceCode.Forms.Authoring.Eventing.Mapping>> multiLineMappings = new List<List<Mapping>>();

            foreach (IntermediateSurveyQuestion q in _iApp.Questions)
            {
                // Each option becomes one row, keyed by its owning question's ID so the option
                // links back to that question.
                foreach (XmlValue op in q.options)
                {
                    List<SourceCode.Forms.Authoring.Eventing.Mapping> oneLineMappings = new List<Mapping>();
                    multiLineMappings.Add(oneLineMappings);

                    oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, IQuestion.IDColumn, q.id.ToString()));
                    oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "IsDeleted", "No"));
                    // SortBy is the option's position from IndexOf; e.g. the third option gets
                    // "2".
                    oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "SortBy", q.options.IndexOf(op).ToString()));
                    oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "Title", op.text));
                    // Only options named "System" are flagged as the system Other option.
                    oneLineMappings.Add(RuleHelper.CreateValueMapping(MappingTargetType.SmartObject, "IsSystemOther", op.name == "System" ? "Yes" : "No"));
                }
            }

            return AppSettingCreateViewrule("viewrule Add Question Option Detail", detailsList.Guid, IQuestionOption, multiLineMappings, view.Guid, view.Name);
        }
    }
}
