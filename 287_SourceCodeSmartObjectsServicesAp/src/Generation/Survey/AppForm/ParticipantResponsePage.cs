/*
 * Generates one page of a multi-page survey response form, either editable or read-only, and
 * registers it with the app's participant component. The constructor fixes the form's names,
 * category and type. Create() then lays out the form in order: the tabs, the page-specific load
 * rule, and the Save, Submit and Next rules with their validation. Update() must run afterwards on
 * the saved form. It reloads the definition and rewires the navigation view's Previous, Save,
 * Submit and Next button rules so that they call the form rules built in Create(). Sibling pages
 * are found by the page number embedded in each form's object name.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

#endregion

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    using Utilities;

    // ReSharper disable once InconsistentNaming
    internal class ParticipantResponsePage : FormBase
    {
        /// <summary>
        /// When true, the form is a view-type form: no Valid parameter, no IsSurveyActive tab, no
        /// Save or Submit rules, and "Readonly" is appended to its names.
        /// </summary>
        protected bool                              _isReadOnly;
        /// <summary>
        /// One-based position of this page among _pageViews. It must lie between 1 and the number
        /// of page views, or the ElementAt lookup in Create() throws.
        /// </summary>
        protected int                               _page;
        /// <summary>
        /// Question-block views for every page in order. Their count is the total number of pages,
        /// so it decides which page is the last and which buttons and indicators appear.
        /// </summary>
        protected IEnumerable<IntermediateView> _pageViews;
        /// <summary>
        /// Either "Readonly" or empty. It is appended to object names so that editable and
        /// read-only pages never collide, and so that sibling pages of the same mode can be found
        /// by name.
        /// </summary>
        protected string                            _readOnlySuffix;

        internal ParticipantResponsePage(AppCreator appCreator, bool isReadOnly, int page, IEnumerable<IntermediateView> pageViews)
            : base(appCreator)
        {
            // Store the mode first, because the suffix and the form type below are both derived
            // from it.
            _isReadOnly = isReadOnly;

            _readOnlySuffix = _isReadOnly ? "Readonly" : "";
            _page = page;
            _pageViews = pageViews;
            _iForm.Category = _iApp.FormatCategory(CategoryType.Forms, CategoryType.Participant);
            _iForm.FormType = _isReadOnly ? FormType.View : FormType.Normal;
            // For example, page 2 in read-only mode gives "ParticipantResponse2Readonly". Update()
            // rebuilds this same pattern with page ± 1 to find the neighbouring pages, so the two
            // formats must stay in step.
            _iForm.ObjectName = string.Concat("ParticipantResponse", _page, _readOnlySuffix);
            _iForm.SystemName = IntermediateForm.FormatSystemName(_iApp, _iForm.ObjectName);
            // For example, an app named "Feedback" and read-only page 2 gives "Feedback Read Only
            // Participant Response 2 Form".
            _iForm.FriendlyName = string.Concat(
                _iApp.DisplayName,
                " ",
                _isReadOnly ? "Read Only " : "",
                "Participant Response ",
                _page,
                " Form"
            );

            // Adding the form to the participant component here, in the constructor, makes it
            // visible to _iApp lookups before Create() or Update() run on any page. Update()
            // relies on this when it navigates to adjacent pages.
            _iApp.GetAppComponent(AppComponentType.AppSurveyParticipant).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            // Selects the editable or read-only variant of this page's response view. The
            // IsSurveyActive lookup always uses the read-only subtype, and the navigation lookup
            // always uses the standard subtype.
            ViewSubType viewSubType = _isReadOnly ? ViewSubType.ItemStandardReadOnly : ViewSubType.ItemStandard;

            // An empty Guid array is passed, so the form starts without pre-attached views; every
            // view is added explicitly below.
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new Guid[] {});

            // ParticipantID is needed in both modes, because the Previous and Next navigation in
            // Update() forwards it to the adjacent page.
            AddParameter(FormDefinition, "ParticipantID", ParameterDataType.String);
            if (!_isReadOnly)
            {
                // Valid carries the server-side validation outcome ("Yes" or "No"). The
                // button-click rules wired in Update() test it to decide whether navigation should
                // proceed.
                AddParameter(FormDefinition, "Valid", ParameterDataType.String);
            }

            IntermediateView viewIsSurveyActive = _iApp.GetView(ViewSubType.ItemStandardReadOnly, "IsSurveyActive");
            IntermediateView viewPageNavigation = _iApp.GetView(ViewSubType.ItemStandard, "ResponsePageNavigation");

            // Tab order depends on which tabs are present. On editable page 1 the order is Form
            // Info 1, response 2, IsSurveyActive 3, navigation 4. On read-only page 2 it is
            // response 1, navigation 2, because skipped tabs do not consume an index.
            int tabIndex = 1;

            if (_page == 1)
            {
                // The Form Info tab is placed only on the first page. It is visible only when the
                // app has a description, since its heading and detail are filled from that
                // description in the load rule below.
                AddViewToFormTab("Form Info", false, !string.IsNullOrEmpty(_iApp.Description), tabIndex++, _iApp.GetFrameworkObject(FrameworkType.FormInfo).Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            }


            // The response view is located by the same name pattern as the form itself, with this
            // page's number and suffix.
            AddViewToFormTab(
                "Participant Response",
                false,
                true,
                tabIndex++,
                _iApp.GetView(viewSubType, string.Concat("ParticipantResponse", _page, _readOnlySuffix)).Guid,
                FormDefinition.Panels[0],
                FormDefinition.Guid,
                FormDefinition.Name,
                FormDefinition.Controls,
                FormDefinition.Events
            );


            // The IsSurveyActive tab is added hidden and only in editable mode. Read-only mode
            // yields Guid.Empty, and that value is used only inside other !_isReadOnly blocks.
            Guid viewIsSurveyActiveControlDefinitionId = !_isReadOnly
                ? AddViewToFormTab(
                    "IsSurveyActive",
                    false,
                    false,
                    tabIndex++,
                    viewIsSurveyActive.Guid,
                    FormDefinition.Panels[0],
                    FormDefinition.Guid,
                    FormDefinition.Name,
                    FormDefinition.Controls,
                    FormDefinition.Events
                )
                : Guid.Empty;


            // The returned control-definition id addresses the navigation view instance. The
            // show/hide, enable/disable and HTML-property mappings below all need it.
            Guid viewPageNavigationControlDefinitionId = AddViewToFormTab(
                "ResponsePageNavigation",
                false,
                true,
                tabIndex++,
                viewPageNavigation.Guid,
                FormDefinition.Panels[0],
                FormDefinition.Guid,
                FormDefinition.Name,
                FormDefinition.Controls,
                FormDefinition.Events
            );


            // Cancel always leaves to the post-submit framework form with ReviewAction
            // "SurveyCancel". Update() later routes the page-1 Previous button to this same rule.
            Action cancel = RuleHelper.NavigateToForm(RuleType.Form, _iApp.GetFrameworkObject(FrameworkType.PostSubmit).Guid);
            cancel.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "ReviewAction", "SurveyCancel"));
            Event cancelEvent = AddFormruleClose(cancel, FormDefinition);

            // This load rule receives all page-specific initialisation below.
            Event viewLoadEvent = FormruleLoadWithFramework((FormType) _iForm.FormType, _isReadOnly, FormDefinition);

            string cancelFriendlyName = "formrule Cancel";

            // The name is overwritten so that later lookups by "formrule Cancel", such as the one
            // in Update(), can find the rule.
            RuleHelper.OverwriteProperty("RuleName", cancelFriendlyName, cancelEvent.Properties);
            RuleHelper.OverwriteProperty("RuleFriendlyName", cancelFriendlyName, cancelEvent.Properties);

            StoreFormTitleDetail(_iApp.DisplayName, "Add Survey Question Responses", _iForm.ObjectName, FormDefinition.Name,
                viewLoadEvent);

            // The index is reused after this line. In read-only mode it keeps pointing at this
            // condition-less If handler. In editable mode it is reassigned at the Else handler, so
            // the Next-button and data-transfer actions below land in the branch where
            // ParticipantID is present.
            int viewLoadIfHandlerIndex = viewLoadEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));


            if (!_isReadOnly)
            {
                // In editable mode, opening the form without a ParticipantID redirects to the form
                // of type Redirect and passes InstanceID along.
                viewLoadEvent.Handlers[viewLoadIfHandlerIndex].Conditions
                              .Add(RuleHelper.IfParameterNotSpecified(RuleType.Form, "ParticipantID"));

                Action redirectToSurveyList = RuleHelper.NavigateToForm(RuleType.Form, _iApp.GetFormsByType(FormType.Redirect).FirstOrDefault().Guid);
                redirectToSurveyList.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", MappingSourceType.Parameter, "InstanceID"));
                viewLoadEvent.Handlers[viewLoadIfHandlerIndex].Actions
                              .Add(redirectToSurveyList);


                // The Else branch runs when ParticipantID is given. Save is shown on every
                // editable page, and Submit only on the last one.
                viewLoadIfHandlerIndex = viewLoadEvent.Handlers.Add(RuleHelper.NewElseHandler(RuleType.Form));
                viewLoadEvent.Handlers[viewLoadIfHandlerIndex].Actions
                              .Add(
                                  RuleHelper.ShowOrHideControl(
                                                viewPageNavigation.Guid,
                                                true,
                                                viewPageNavigation.ControlDefinitionIds["Save Button"],
                                                viewPageNavigationControlDefinitionId
                                            )
                              );

                if (_page == _pageViews.Count())
                {
                    viewLoadEvent.Handlers[viewLoadIfHandlerIndex].Actions
                                  .Add(
                                      RuleHelper.ShowOrHideControl(
                                                    viewPageNavigation.Guid,
                                                    true,
                                                    viewPageNavigation.ControlDefinitionIds["Submit Button"],
                                                    viewPageNavigationControlDefinitionId
                                                )
                                  );
                }
            }

            // Next is shown on every page except the last, in both modes. For example, with 3
            // pages, pages 1 and 2 show Next and page 3 does not.
            if (_page < _pageViews.Count())
            {
                viewLoadEvent.Handlers[viewLoadIfHandlerIndex].Actions
                              .Add(
                                  RuleHelper.ShowOrHideControl(
                                                viewPageNavigation.Guid,
                                                true,
                                                viewPageNavigation.ControlDefinitionIds["Next Button"],
                                                viewPageNavigationControlDefinitionId
                                            )
                              );
            }

            // The navigation view receives this page's number through its CurrentPageNumber HTML
            // property. This action belongs to the same handler as the button visibility actions.
            Action transferDataAction =
                RuleHelper.TransferData(
                    RuleType.Form,
                    FormDefinition.Guid,
                    RuleHelper.CreateValueMapping(MappingTargetType.HtmlProperty, "CurrentPageNumber", viewPageNavigationControlDefinitionId, _page.ToString())
                );

            viewLoadEvent.Handlers[viewLoadIfHandlerIndex].Actions
                          .Add(transferDataAction);

            transferDataAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HtmlProperty, "CurrentPageNumber", viewPageNavigationControlDefinitionId,
                _page.ToString()));

            // Page indicator choice: a single page gives "Only", the last page "Last", and page 1
            // "First". Middle pages get no indicator. With 3 pages, page 1 is First, page 2 gets
            // none, and page 3 is Last.
            if (_page == 1 && _page == _pageViews.Count())
            {
                transferDataAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HtmlProperty, "PageIndicator", viewPageNavigationControlDefinitionId,
                    "Only"));
            }
            else
                if (_page == _pageViews.Count())
                {
                    transferDataAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HtmlProperty, "PageIndicator", viewPageNavigationControlDefinitionId,
                        "Last"));
                }
                else
                    if (_page == 1)
                    {
                        transferDataAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HtmlProperty, "PageIndicator",
                            viewPageNavigationControlDefinitionId, "First"));
                    }

            // Only page 1 carries the Form Info tab, so only there are its heading and the app
            // description pushed into the info view.
            if (_page == 1)
            {
                Guid viewInfoAreaItemId = GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormInfo).Guid).Guid;

                transferDataAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HtmlProperty, "ContentHeading", viewInfoAreaItemId, "Survey Detail"));
                transferDataAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HtmlProperty, "ContentDetail", viewInfoAreaItemId, _iApp.Description));
            }


            // "formrule Check State" is looked up by name among the rules already on the form. The
            // IsSurveyActive handler below reruns it.
            Event viewRuleCheckState = RuleHelper.GetEventByRuleName("formrule Check State", FormDefinition.Events);

            if (!_isReadOnly)
            {
                // When the IsSurveyActive view's Valid parameter changes to "No", the form's Check
                // State rule runs again.
                Event validateAnswerValidRule = RuleHelper.WhenXIsChanged(
                    RuleType.Form,
                    string.Format("On {0} View, when Valid parameter is Changed", viewIsSurveyActive.SystemName),
                    RuleType.View,
                    viewIsSurveyActive.SystemName,
                    EventSourceType.Parameter,
                    viewIsSurveyActive.ParameterDefinitionIds["Valid"]
                );
                // Binding the rule to the IsSurveyActive instance added above makes it fire only
                // for that view on this form.
                validateAnswerValidRule.InstanceGuid = viewIsSurveyActiveControlDefinitionId;
                FormDefinition.Events.Add(validateAnswerValidRule);


                int validateAnswerValidRuleIfHandlerIndex = validateAnswerValidRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));

                Condition validateAnswerValidCondition = RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "No");
                validateAnswerValidRule.Handlers[validateAnswerValidRuleIfHandlerIndex].Conditions.Add(validateAnswerValidCondition);


                validateAnswerValidRule.Handlers[validateAnswerValidRuleIfHandlerIndex].Actions.Add(
                    RuleHelper.ExecuteAnotherRule(RuleType.Form, viewRuleCheckState.DefinitionGuid)
                );
            }

            // Validation messages are written to the footer view's area item, so every validation
            // action below targets this id.
            Guid viewFooterAreaItemId = GetAreaItem(FormDefinition.Panels[0].Areas, _iApp.GetFrameworkObject(FrameworkType.FormFooter).Guid).Guid;

            // The page number is one-based while ElementAt is zero-based, so page 1 uses the first
            // question block.
            IntermediateView questionBlock = _pageViews.ElementAt(_page - 1);

            // This id is the question block's area item on the form. Control conditions and source
            // mappings use it to address controls inside that view instance.
            Guid viewHiddenAreaItemIdPage = GetAreaItem(FormDefinition.Panels[0].Areas, questionBlock.Guid).Guid;


            if (!_isReadOnly)
            {
                // Despite the helper's name, this rule is renamed to "Validate For Next" or
                // "Validate For Submit". The Next rule built later finds it by the "Validate For
                // Next" name, so the rename must happen first.
                Event saveValidationRule = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, viewFooterAreaItemId);

                string saveButtonName = (_page < _pageViews.Count()) ? "Next" : "Submit";

                RuleHelper.OverwriteProperty("RuleName", "formrule Validate For " + saveButtonName, saveValidationRule.Properties);
                RuleHelper.OverwriteProperty("RuleFriendlyName", "formrule Validate For " + saveButtonName, saveValidationRule.Properties);

                FormDefinition.Events.Add(saveValidationRule);

                // Add the server side validation rules for the required list controls of the question block
                foreach (KeyValuePair<string, Guid> vp in questionBlock.RequiredControlIds)
                {
                    // The prefix is the text before the first uppercase 'R'. For a key such as
                    // "Q3R Choice List" it yields "Q3", which makes the label key "Q3Q Data
                    // Label". If no label matches that key, FirstOrDefault gives Guid.Empty.
                    string questionKeyPrefix = vp.Key.Split('R')[0];
                    string questionLabelKey = questionKeyPrefix + "Q Data Label";
                    Guid questionControlDefinitionId = questionBlock.ControlDefinitionIds.FirstOrDefault(c => c.Key == questionLabelKey).Value;

                    // Only required controls whose key contains "List" get a rule here. Each such
                    // control gets an If handler that, when the control is empty, writes
                    // "Question: <label> - Requires a value to be specified." into the footer.
                    if (vp.Key.Contains("List"))
                    {
                        int ifHandlerIndex = saveValidationRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                        saveValidationRule.Handlers[ifHandlerIndex].Conditions.Add(RuleHelper.IfControlNotSpecified(vp.Value, viewHiddenAreaItemIdPage));

                        SourceMappingCollection sourceMappingCollection = new SourceMappingCollection(new Mapping());
                        sourceMappingCollection.Add(RuleHelper.CreateValueSourceMapping("<i>Question:</i><br><b>"));
                        sourceMappingCollection.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.ControlHtmlProperty, questionControlDefinitionId.ToString(), viewHiddenAreaItemIdPage));
                        sourceMappingCollection.Add(RuleHelper.CreateValueSourceMapping("</b><br>- Requires a value to be specified.<br><br>"));

                        saveValidationRule.Handlers[ifHandlerIndex].Actions.Add(
                            RuleHelper.TransferData(
                                RuleType.Form,
                                FormDefinition.Guid,
                                CreateValidationMapping(viewFooterAreaItemId, sourceMappingCollection)
                            )
                        );
                    }
                }

                // Add validation for Other (when Other is selected and its text area is empty)
                foreach (KeyValuePair<string, Guid> vp in questionBlock.ControlDefinitionIds)
                {
                    // Other-answer checks use the same prefix scheme. A handler is added only when
                    // the exact key "<prefix>R Other Text Area" exists.
                    if (vp.Key.Contains("Other Text Area"))
                    {
                        string questionKeyPrefix = vp.Key.Split('R')[0];
                        string questionLabelKey = questionKeyPrefix + "Q Data Label";
                        Guid questionControlDefinitionId = questionBlock.ControlDefinitionIds.FirstOrDefault(c => c.Key == questionLabelKey).Value;

                        string otherTextAreaKey = questionKeyPrefix + "R Other Text Area";
                        if (questionBlock.ControlDefinitionIds.Keys.Contains(otherTextAreaKey))
                        {
                            int ifHandlerIndex = saveValidationRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

                            string dlblIsOtherSelected = "hidden " + questionKeyPrefix + " Is Other Selected Data Label";
                            // When the hidden "Is Other Selected" label exists, the handler also
                            // requires it to read "Yes". Without it, the check fires whenever the
                            // Other text area is empty.
                            if (questionBlock.ControlDefinitionIds.Keys.Contains(dlblIsOtherSelected))
                            {
                                Guid questionIsOtherSelectedControlDefinitionId = questionBlock.ControlDefinitionIds.FirstOrDefault(
                                            c => c.Key == dlblIsOtherSelected
                                        ).Value;
                                saveValidationRule.Handlers[ifHandlerIndex].Conditions.Add(
                                    RuleHelper.IfControlHasSpecificValue(
                                        RuleType.Form,
                                        RuleType.View,
                                        questionIsOtherSelectedControlDefinitionId,
                                        "Yes",
                                        viewHiddenAreaItemIdPage
                                    )
                                );
                            }

                            saveValidationRule.Handlers[ifHandlerIndex].Conditions.Add(
                                RuleHelper.IfControlNotSpecified(vp.Value, viewHiddenAreaItemIdPage)
                            );

                            SourceMappingCollection sourceMappingCollection = new SourceMappingCollection(new Mapping());
                            sourceMappingCollection.Add(RuleHelper.CreateValueSourceMapping("<i>Question:</i><br><b>"));
                            sourceMappingCollection.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.ControlHtmlProperty, questionControlDefinitionId.ToString(), viewHiddenAreaItemIdPage));
                            sourceMappingCollection.Add(RuleHelper.CreateValueSourceMapping("</b><br>- Requires a value to be specified.<br><br>"));

                            saveValidationRule.Handlers[ifHandlerIndex].Actions.Add(
                                RuleHelper.TransferData(
                                    RuleType.Form,
                                    FormDefinition.Guid,
                                    CreateValidationMapping(viewFooterAreaItemId, sourceMappingCollection)
                                )
                            );
                        }
                    }
                }

                // Adds the question block's own validation-group handlers to the Validate For
                // Next/Submit rule. The true flag is passed here, and false is passed for the
                // plain save rule below.
                CreateValidationGroupActionHandlers(
                    saveValidationRule.Handlers,
                    FormDefinition.Guid,
                    "",
                    questionBlock.GetValidationGroup(viewHiddenAreaItemIdPage, true),
                    FormDefinition.ValidationGroups,
                    viewFooterAreaItemId
                );

                // A second validation rule is kept under its default name. The Save button rule
                // below runs it as its validation step.
                Event saveRule = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, viewFooterAreaItemId);
                FormDefinition.Events.Add(saveRule);

                CreateValidationGroupActionHandlers(
                    saveRule.Handlers,
                    FormDefinition.Guid,
                    "",
                    questionBlock.GetValidationGroup(viewHiddenAreaItemIdPage, false),
                    FormDefinition.ValidationGroups,
                    viewFooterAreaItemId
                );

                // Handlers[1] of the rule returned here is the handler that receives the save
                // actions. The code assumes the helper creates at least three handlers.
                Event saveButtonRule = AddFormruleWithFooterValidation("formrule Save", "Save", FormDefinition.Guid, FormDefinition.Name, viewFooterAreaItemId, saveRule.DefinitionGuid);
                FormDefinition.Events.Add(saveButtonRule);
                // Save the Pane2 view
                saveButtonRule.Handlers[1].Actions.Add(
                    RuleHelper.ExecuteAnotherRule(
                        RuleType.Form,
                        questionBlock.EventDefinitionIds["viewrule Save"],
                        viewHiddenAreaItemIdPage
                    )
                );


                // Submit exists only on the last editable page. It validates through the renamed
                // "Validate For Submit" rule and not through the plain save rule.
                if (_page == _pageViews.Count())
                {
                    Event submitButtonRule = AddFormruleWithFooterValidation("formrule Submit", "Submit", FormDefinition.Guid, FormDefinition.Name, viewFooterAreaItemId, saveValidationRule.DefinitionGuid);

                    FormDefinition.Events.Add(submitButtonRule);

                    // All four navigation buttons are disabled as part of the submit actions,
                    // before the response is saved and the participant is stamped.
                    submitButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.EnableDisableControl(
                            viewPageNavigation.Guid,
                            viewPageNavigation.ControlDefinitionIds["Previous Button"],
                            false,
                            viewPageNavigationControlDefinitionId
                        )
                    );
                    submitButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.EnableDisableControl(
                            viewPageNavigation.Guid,
                            viewPageNavigation.ControlDefinitionIds["Next Button"],
                            false,
                            viewPageNavigationControlDefinitionId
                        )
                    );
                    submitButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.EnableDisableControl(
                            viewPageNavigation.Guid,
                            viewPageNavigation.ControlDefinitionIds["Submit Button"],
                            false,
                            viewPageNavigationControlDefinitionId
                        )
                    );
                    submitButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.EnableDisableControl(
                            viewPageNavigation.Guid,
                            viewPageNavigation.ControlDefinitionIds["Save Button"],
                            false,
                            viewPageNavigationControlDefinitionId
                        )
                    );
                    // Save the Pane2 view
                    submitButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.ExecuteAnotherRule(
                            RuleType.Form,
                            questionBlock.EventDefinitionIds["viewrule Save"],
                            viewHiddenAreaItemIdPage
                        )
                    );

                    // Run the logic to save a response to the participant

                    IntermediateSmartObject participantSmartObject = _iApp.GetSmartObjectByObjectName("Participant");

                    // The participant record is saved with its id taken from the form parameter of
                    // the same name, and CompletedOn set to the current date.
                    submitButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.ExecuteSmartObjectMethod(
                            RuleType.Form,
                            "Save",
                            participantSmartObject.Guid,
                            new List<Mapping>
                            {
                                RuleHelper.CreateBasicMapping(MappingTargetType.SoInputProperty, participantSmartObject.IDColumn,
                                    MappingSourceType.Parameter, participantSmartObject.IDColumn),
                                RuleHelper.CreateBasicMapping(MappingTargetType.SoInputProperty, "CompletedOn", MappingSourceType.SystemVariable,
                                    SystemVariable.CurrentDate.ToString())
                            },
                            new List<Mapping>()
                        )
                    );

                    // Valid="Yes" is set last in the handler. Update() conditions the post-submit
                    // navigation on this value.
                    submitButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.TransferData(
                            RuleType.Form,
                            FormDefinition.Guid,
                            RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Valid", "Yes")
                        )
                    );

                    // Valid="No" is inserted at position 0 of Handlers[2], so it runs before that
                    // handler's existing actions.
                    submitButtonRule.Handlers[2].Actions.Insert(
                        0,
                        RuleHelper.TransferData(
                            RuleType.Form,
                            FormDefinition.Guid,
                            RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Valid", "No")
                        )
                    );

                }
            }

            // Next exists on every page but the last. Update() looks it up by the name "formrule
            // Next" in both modes.
            if (_page < _pageViews.Count())
            {
                Event nextButtonRule;

                if (!_isReadOnly)
                {
                    // This lookup finds the rule renamed at the start of the editable branch.
                    // Since _page is less than the page count here, that rule was named "Validate
                    // For Next".
                    Event validateNextRule = RuleHelper.GetEventByRuleName("formrule Validate For Next", FormDefinition.Events);

                    // Like Save, Next saves the question block. It also runs the navigation view's
                    // own save rule, then sets Valid to "Yes".
                    nextButtonRule = AddFormruleWithFooterValidation("formrule Next", "Save", FormDefinition.Guid, FormDefinition.Name, viewFooterAreaItemId, validateNextRule.DefinitionGuid);

                    // Save the Pane2 view
                    nextButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.ExecuteAnotherRule(
                            RuleType.Form,
                            questionBlock.EventDefinitionIds["viewrule Save"],
                            viewHiddenAreaItemIdPage
                        )
                    );

                    nextButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.ExecuteAnotherRule(
                            RuleType.Form,
                            viewPageNavigation.EventDefinitionIds["viewrule Save"],
                            viewPageNavigationControlDefinitionId
                        )
                    );

                    nextButtonRule.Handlers[1].Actions.Add(
                        RuleHelper.TransferData(
                            RuleType.Form,
                            FormDefinition.Guid,
                            RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Valid", "Yes")
                        )
                    );

                    // As with Submit, "No" is placed first in Handlers[2] so that Valid reflects
                    // the failed branch.
                    nextButtonRule.Handlers[2].Actions.Insert(
                        0,
                        RuleHelper.TransferData(
                            RuleType.Form,
                            FormDefinition.Guid,
                            RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "Valid", "No")
                        )
                    );
                }
                else
                {
                    // Read-only pages get an empty placeholder rule with one If handler, so the
                    // name lookup in Update() still succeeds.
                    nextButtonRule = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Next", FormDefinition.Name, FormDefinition.Guid);
                    nextButtonRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                }

                FormDefinition.Events.Add(nextButtonRule);
            }
        }

        public override void Update()
        {
            // The definition is reloaded from the forms manager by Guid, so Update() works on the
            // stored form, including any rules the platform added for the views. Create() and
            // saving must therefore have happened first.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));

            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_Form, FormDefinition.ToXml(), DebugOutput.GetCurrentMethod(), FormDefinition.Name, DebugOutput.GetLineNumber());

            IntermediateView viewPageNavigation = _iApp.GetView(ViewSubType.ItemStandard, "ResponsePageNavigation");
            // Page Navigation
            Guid viewPageNavigationAreaItemId = GetAreaItem(FormDefinition.Panels[0].Areas, viewPageNavigation.Guid).Guid;


            // The navigation view's generated button rules are found through two tests: the rule
            // must be bound to the navigation area item, and its friendly name must contain the
            // button text. The first action of the matching handler is then disabled and marked
            // not inherited, and replacement actions are appended.
            Event viewPageNavigationRuleLoadAction = FormDefinition.Events.Cast<Event>().FirstOrDefault(
                (ev) => ev.InstanceGuid == viewPageNavigationAreaItemId
                        && ev.Properties.Cast<Property>().Any(
                            (p) => p.Name == "RuleFriendlyName"
                                   && p.Value.Contains("Previous Button is Clicked")
                        )
            );

            viewPageNavigationRuleLoadAction.Handlers[0].Actions[0].IsEnabled = false;
            viewPageNavigationRuleLoadAction.Handlers[0].Actions[0].IsInherited = false;

            // On page 1, Previous runs "formrule Cancel". On later pages it opens the previous
            // page of the same mode and form type, passing InstanceID, AppHost, OpenedAs and
            // ParticipantID.
            if (_page <= 1)
            {
                viewPageNavigationRuleLoadAction.Handlers[0].Actions
                                                .Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, RuleHelper.GetEventByRuleName("formrule Cancel", FormDefinition.Events).DefinitionGuid));
            }
            else
            {
                Guid formGuid = _iApp.GetForm(_iForm.FormType, string.Concat("ParticipantResponse", _page - 1, _readOnlySuffix)).Guid;
                Action viewPageNavigationRulePreviousButton = RuleHelper.NavigateToForm(RuleType.Form, formGuid);

                viewPageNavigationRulePreviousButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", MappingSourceType.Parameter, "InstanceID"));
                viewPageNavigationRulePreviousButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "AppHost", MappingSourceType.Parameter, "AppHost"));
                viewPageNavigationRulePreviousButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "OpenedAs", MappingSourceType.Parameter, "OpenedAs"));
                viewPageNavigationRulePreviousButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ParticipantID", MappingSourceType.Parameter, "ParticipantID"));


                viewPageNavigationRuleLoadAction.Handlers[0].Actions.Add(viewPageNavigationRulePreviousButton);
            }

            if (!_isReadOnly)
            {
                // Save Button
                Event viewPageNavigationRuleSaveButtonAction =
                    FormDefinition.Events.Cast<Event>().FirstOrDefault(
                        (ev) => ev.InstanceGuid == viewPageNavigationAreaItemId
                                && ev.Properties.Cast<Property>().Any(
                                    (p) => p.Name == "RuleFriendlyName"
                                           && p.Value.Contains("Save Button is Clicked")
                                )
                    );

                // Every existing Save-button action is switched off and replaced by a single call
                // to "formrule Save".
                foreach (Action rule in viewPageNavigationRuleSaveButtonAction.Handlers[0].Actions)
                {
                    rule.IsEnabled = false;
                    rule.IsInherited = false;
                }

                viewPageNavigationRuleSaveButtonAction.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, RuleHelper.GetEventByRuleName("formrule Save", FormDefinition.Events).DefinitionGuid));
            }

            if (!_isReadOnly && _page == _pageViews.Count())
            {
                Event viewPageNavigationRuleSubmitButtonAction =
                    FormDefinition.Events.Cast<Event>().FirstOrDefault(
                        (ev) => ev.InstanceGuid == viewPageNavigationAreaItemId
                                && ev.Properties.Cast<Property>().Any(
                                    (p) => p.Name == "RuleFriendlyName"
                                           && p.Value.Contains("Submit Button is Clicked")
                                )
                    );

                // This is necessary to occur "after" the server side rule
                viewPageNavigationRuleSubmitButtonAction.Handlers[0].Actions[0].IsEnabled = false;
                viewPageNavigationRuleSubmitButtonAction.Handlers[0].Actions[0].IsInherited = false;

                // The existing handler is made conditional on Valid="Yes" and gains the
                // post-submit navigation with ReviewAction "SurveySubmit".
                viewPageNavigationRuleSubmitButtonAction.Handlers[0].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "Yes"));
                Action postSubmitAction = RuleHelper.NavigateToForm(RuleType.Form, _iApp.GetFrameworkObject(FrameworkType.PostSubmit).Guid);
                postSubmitAction.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Parameter, "ReviewAction", "SurveySubmit"));
                viewPageNavigationRuleSubmitButtonAction.Handlers[0].Actions.Add(postSubmitAction);

                // A new unconditional handler is inserted at position 0 and runs "formrule
                // Submit". Handler order therefore ensures Valid is set before the conditional
                // navigation handler is checked.
                viewPageNavigationRuleSubmitButtonAction.Handlers.Insert(0, RuleHelper.NewIfHandler(RuleType.Form));
                viewPageNavigationRuleSubmitButtonAction.Handlers[0].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, RuleHelper.GetEventByRuleName("formrule Submit", FormDefinition.Events).DefinitionGuid));
            }
            else if (_page < _pageViews.Count())
            {
                Event viewPageNavigationRuleNextButtonAction =
                    FormDefinition.Events.Cast<Event>().FirstOrDefault(
                        (ev) => ev.InstanceGuid == viewPageNavigationAreaItemId
                                && ev.Properties.Cast<Property>().Any(
                                    (p) => p.Name == "RuleFriendlyName"
                                           && p.Value.Contains("Next Button is Clicked")
                                )
                    );

                // This is necessary to occur "after" the server side rule
                viewPageNavigationRuleNextButtonAction.Handlers[0].Actions[0].IsEnabled = false;
                viewPageNavigationRuleNextButtonAction.Handlers[0].Actions[0].IsInherited = false;

                // Only editable pages gate Next on Valid and insert a separate leading handler. In
                // read-only mode, both the Next rule and the navigation land in the single
                // existing handler.
                if (!_isReadOnly)
                {
                    viewPageNavigationRuleNextButtonAction.Handlers[0].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, "Valid", "Yes"));
                    viewPageNavigationRuleNextButtonAction.Handlers.Insert(0, RuleHelper.NewIfHandler(RuleType.Form));
                }

                // Inserting at index 0 makes "formrule Next" the first action of whichever handler
                // is now first.
                viewPageNavigationRuleNextButtonAction.Handlers[0].Actions.Insert(
                    0,
                    RuleHelper.ExecuteAnotherRule(RuleType.Form, RuleHelper.GetEventByRuleName("formrule Next", FormDefinition.Events).DefinitionGuid)
                );

                // The next page is resolved by name, such as "ParticipantResponse3Readonly" from
                // read-only page 2. It therefore has to be registered in the app, which its
                // constructor does.
                Guid formGuid = _iApp.GetForm(_iForm.FormType, string.Concat("ParticipantResponse", _page + 1, _readOnlySuffix)).Guid;
                Action viewPageNavigationRuleNextButton = RuleHelper.NavigateToForm(RuleType.Form, formGuid);

                viewPageNavigationRuleNextButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "InstanceID", MappingSourceType.Parameter, "InstanceID"));
                viewPageNavigationRuleNextButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "AppHost", MappingSourceType.Parameter, "AppHost"));
                viewPageNavigationRuleNextButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "OpenedAs", MappingSourceType.Parameter, "OpenedAs"));
                viewPageNavigationRuleNextButton.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ParticipantID", MappingSourceType.Parameter, "ParticipantID"));

                // The navigation goes to the last handler. When the event began with one handler,
                // that is the original handler: on editable pages it is the one conditioned on
                // Valid="Yes", and on read-only pages it is the only handler.
                viewPageNavigationRuleNextButtonAction.Handlers[viewPageNavigationRuleNextButtonAction.Handlers.Count - 1].Actions.Add(viewPageNavigationRuleNextButton);
            }
        }
    }
}
