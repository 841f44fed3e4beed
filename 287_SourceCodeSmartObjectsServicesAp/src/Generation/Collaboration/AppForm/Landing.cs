/*
 * Builds and later extends the landing form of a generated app. The constructor fills the shared
 * intermediate form record and registers it with the primary app component. Create generates a
 * themed landing page, forces its id to the intermediate form's Guid, and then lays out a main
 * detail tab holding the landing list view. When a workflow or drafts are enabled, Create also
 * adds an info message view, a second tab and a "formrule Check Draft Task" rule that writes count
 * messages through the footer's validation label. The form's init handler runs that rule and then
 * an authorization rule. Update reloads the form by FormDefinition.Guid and adds a list refresh
 * rule, so a FormDefinition with a Guid must already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using Control = SourceCode.Forms.Authoring.Control;
using Resources = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.Resources;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.AppForm
{
    /// <summary>
    /// Landing form generator; the whole layout and rule set is built by Create, and Update only
    /// adds to a form that has already been created.
    /// </summary>
    internal class Landing : FormBase
    {
        #region constructor

        /// <summary>
        /// Fills _iForm before any generation runs, because Create reads its Guid, ObjectName,
        /// SystemName and FriendlyName.
        /// </summary>
        internal Landing(AppCreator appCreator) : base(appCreator)
        {
            // !! internal to prevent creation of a default BaseForm by the AppCreator !!

            _iForm.Guid          = hm.LandingFormId;
            // ObjectName does more than naming: Create uses it to look up the ListLanding view and
            // to store the title detail, so the landing view must be registered under the same
            // name.
            _iForm.ObjectName    = "Landing";
            _iForm.FormType      = FormType.Landing;
            _iForm.Category      = hm.FormatCategory(CategoryType.Forms);
            // System and display names are derived through hm from ObjectName and
            // FriendlyObjectName, so they follow the app's naming format rather than being
            // literals.
            _iForm.SystemName    = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            _iForm.FriendlyName  = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
            _iForm.ClassType     = GetType();

            _iForm.RegisteredFormTypeId = Constants.FormTypeIdLanding;

            // Adding _iForm to the primary component's IntermediateForms list is the step that
            // makes this form part of the generated app.
            hm.GetAppComponent(AppComponentType.AppPrimary).IntermediateForms.Add(_iForm);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the form in a fixed order: generate and re-key the definition, style it, add tabs
        /// and views, wire the draft/task rules, then add load, authorization and init rules that
        /// reference the views and rules created earlier.
        /// </summary>
        public override void Create()
        {
            // Requests a landing page layout in the app's form theme, with the option that keeps
            // comments out of form-related text.
            FormGenerator formGenerator = new FormGenerator(
                FormGenerationOption.LandingPage,
                FormBehaviorOption.AvoidCommentsWhenCreatingFormRelatedText,
                hm.AppStyle.FormTheme,
                null
            );

            AutoGenerator autoGenerator = new AutoGenerator(
                ConnectionSettings.CategoryServer.Connection,
                null
            );

            // An empty string array is passed to the generator, so the generated form starts from
            // the landing page template alone and takes _iForm.SystemName as its name.
            FormDefinition = autoGenerator.Generate(
                formGenerator,
                new string[] {},
                _iForm.SystemName
            );

            // Serialises the definition to XML, replaces every textual occurrence of the generated
            // Guid with _iForm.Guid and reloads it. For example, if the generator chose id A and
            // hm.LandingFormId is B, each reference to A inside the XML becomes B, so the form and
            // its internal references agree with the id other components expect.
            FormDefinition.FromXml(
                FormDefinition.ToXml().Replace(
                    FormDefinition.Guid.ToString(),
                    _iForm.Guid.ToString()
                )
            );
            // Set after the XML round trip so the friendly name is the one the form ends up with.
            FormDefinition.DisplayName = _iForm.FriendlyName;

            StyleFormStandards(FormDefinition, false);
            SetFormParameters(FormDefinition);

            // Create Views
            hm.GetViewsByType(ViewType.ListEditable, ViewSubType.Lookup);
            hm.GetViewsByType(ViewType.ListEditable, ViewSubType.WorkflowStep);

            // 1) MAIN DETAIL TAB

            int tabOrder = 0;
            // tabOrder++ passes 0 for this tab and leaves tabOrder at 1; the check before the
            // layout is chosen relies on it reaching 2 only when a second tab is added.
            Panel detailsTab = CreateNewTab("Main Detail", tabOrder++, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            FormDefinition.Panels.Add(detailsTab);

            // Finds the area on the first panel that holds the framework form footer view. This
            // area id is the instance used by every validation mapping below, so the footer's
            // hidden validation label serves as the buffer for the task and draft messages.
            Guid footerAreaId = GetAreaItem(FormDefinition.Panels[0].Areas, hm.GetFrameworkObject(FrameworkType.FormFooter).Guid).Guid;

            // Stays null unless a workflow exists; it is the signal for adding worklist rules
            // after the layout is built.
            Control worklistPlaceholder = null;
            int viewOrder = 1;

            // Reused for each handler added below; it always holds the index returned by the
            // latest Handlers.Add, so each Conditions/Actions call targets the handler just added.
            int worklistHandlerIndex = 0;

            // a) Messages Tab
            if (hm.Workflow != null || hm.IsDraftEnabled) // if WF not being used, hide this tab
            {
                // The info message view is placed first on the detail tab (viewOrder 1, then 2).
                // It is made collapsible and collapsed by default; its title is overwritten once
                // the heading text is known.
                IntermediateView     InfoMessage = (IntermediateView) hm.GetFrameworkObject(FrameworkType.FormInfo);
                Guid                 InfoMessageId = AddViewToFormTab("You have pending tasks and/or drafts", true, false, viewOrder++, InfoMessage.Guid, detailsTab, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                Control              InfoMessageControl = RuleHelper.GetControl(InfoMessageId, FormDefinition.Controls);
                RuleHelper.OverwriteProperty("IsCollapsible", "override", InfoMessageControl.Properties);
                RuleHelper.OverwriteProperty("DefaultCollapsed", "true", InfoMessageControl.Properties);

                // Second tab; tabOrder becomes 2 here, which makes the form tabbed later.
                Panel tasksAndDraftsTab = CreateNewTab("Tasks and Drafts", tabOrder++, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                FormDefinition.Panels.Add(tasksAndDraftsTab);

                // Separate position counter for views on the tasks and drafts tab, starting at 1
                // for the navigation bar.
                int tabPartOrder = 1;

                // first, Processes / Workflows navigation
                IntermediateObject NavBar = hm.GetFrameworkObject(FrameworkType.NavigationBar);
                AddViewToFormTab("Navigation", false, true, tabPartOrder++, NavBar.Guid, tasksAndDraftsTab, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

                // create underlying rule that will assist the Worklists and Drafts on this form.
                Event checkDraftTaskEvent = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Check Draft Task", FormDefinition.Name, FormDefinition.Guid);
                // The rule has no trigger of its own; it runs when the init handler calls it and,
                // with drafts enabled, when the draft count changes.
                FormDefinition.Events.Add(checkDraftTaskEvent);

                // The first handler has no condition and clears the footer validation mapping, so
                // each run starts from an empty message before the conditional handlers below
                // write into it.
                worklistHandlerIndex = checkDraftTaskEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                checkDraftTaskEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, ClearValidationMapping(footerAreaId)));

                // Worklist Control
                String DraftsAndTasksHeadingMessage = "";

                if (hm.Workflow != null)
                {
                    // The heading is built up as "Tasks", "Drafts" or "Tasks and Drafts",
                    // depending on which features are on.
                    DraftsAndTasksHeadingMessage += "Tasks";

                    // The worklist control is bound to the workflow's system name; its Guid is
                    // kept for the worklist rules added after layout.
                    worklistPlaceholder = ControlCreator.CreateWorklist(tabPartOrder++, hm.Workflow.SystemName, tasksAndDraftsTab.Areas, FormDefinition.Controls);

                    IntermediateView pendingView = hm.GetView(ViewSubType.ListLanding, "LandingPending");
                    Guid PendingNavTabId = AddViewToFormTab("Item Actions Pending Approval", true, true, tabPartOrder++, pendingView.Guid, tasksAndDraftsTab, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                    worklistHandlerIndex = checkDraftTaskEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));

                    // Reads the pending view's hidden row count label on this tab's instance; the
                    // handler only acts when that count is greater than "0".
                    PropertyExpression NumItems = new PropertyExpression(PropertyExpressionSourceType.ControlPropertyValue, pendingView.ControlDefinitionIds["hidden RowCount Data Label"].ToString(), ExpressionType.Text_Is) {SourceInstanceGuid = PendingNavTabId};
                    checkDraftTaskEvent.Handlers[worklistHandlerIndex].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new GreaterThan(NumItems, RuleHelper.StringValueExpression("0"))));

                    // Message pieces are concatenated in order. With a count of 3 the text is
                    // "<i>Actions Pending Approval:</i> 3 item(s) pending approval.<br><br>".
                    SourceMappingCollection ApprovalTMap = new SourceMappingCollection(new Mapping());
                        ApprovalTMap.Add(RuleHelper.CreateValueSourceMapping("<i>Actions Pending Approval:</i> "));
                        ApprovalTMap.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.ControlPropertyValue, pendingView.ControlDefinitionIds["hidden RowCount Data Label"].ToString(), PendingNavTabId));
                        ApprovalTMap.Add(RuleHelper.CreateValueSourceMapping(" item(s) pending approval.<br><br>"));

                    checkDraftTaskEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, CreateValidationMapping(footerAreaId, ApprovalTMap)));
                }

                if (hm.IsDraftEnabled)
                {
                    // Adds the joiner only when "Tasks" is already in the heading, giving "Tasks
                    // and Drafts".
                    if (hm.Workflow != null) DraftsAndTasksHeadingMessage += " and ";

                    DraftsAndTasksHeadingMessage += "Drafts";

                    // Takes the first ListLandingDraft view registered for the app.
                    IntermediateView draftView = hm.GetViewsByType(ViewSubType.ListLandingDraft).FirstOrDefault();
                    Guid DraftNavTabId = AddViewToFormTab("Draft Items", true, true, tabPartOrder++, draftView.Guid, tasksAndDraftsTab, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                    worklistHandlerIndex = checkDraftTaskEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));

                    PropertyExpression NumItems = new PropertyExpression(PropertyExpressionSourceType.ControlPropertyValue, draftView.ControlDefinitionIds["hidden RowCount Data Label"].ToString(), ExpressionType.Text_Is) {SourceInstanceGuid = DraftNavTabId};
                    checkDraftTaskEvent.Handlers[worklistHandlerIndex].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new GreaterThan(NumItems, RuleHelper.StringValueExpression("0"))));

                    // With a count of 2 this yields "<i>Draft Items: </i>You have 2 item(s) saved
                    // as 'Draft'.<br><br>".
                    SourceMappingCollection DraftTMap = new SourceMappingCollection(new Mapping());
                        DraftTMap.Add(RuleHelper.CreateValueSourceMapping("<i>Draft Items: </i>You have "));
                        DraftTMap.Add(RuleHelper.CreateBasicSourceMapping(MappingSourceType.ControlPropertyValue, draftView.ControlDefinitionIds["hidden RowCount Data Label"].ToString(), DraftNavTabId));
                        DraftTMap.Add(RuleHelper.CreateValueSourceMapping(" item(s) saved as 'Draft'.<br><br>"));

                    checkDraftTaskEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, CreateValidationMapping(footerAreaId, DraftTMap)));

                    // There is a scenario where the page is loaded and another user deletes a draft made by the current user.
                    // In this case the count changes after loading... So watch for this and re-run the draft/task logic.
                    Event WhenNumDraftsChanged = RuleHelper.WhenXIsChanged(RuleType.Form, "On " + draftView.FriendlyName + ", when hidden RowCount Data Label is Changed", RuleType.View, draftView.SystemName, EventSourceType.ControlEvent, draftView.ControlDefinitionIds["hidden RowCount Data Label"], DraftNavTabId);
                    FormDefinition.Events.Add(WhenNumDraftsChanged);
                    worklistHandlerIndex = WhenNumDraftsChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                    // The change rule simply re-executes the whole draft/task rule, so the
                    // messages and info view visibility are rebuilt from the new count.
                    WhenNumDraftsChanged.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, checkDraftTaskEvent.DefinitionGuid));
                }

                // The info view title is "You have pending " plus the lowercased heading, e.g.
                // "You have pending drafts" when only drafts are enabled.
                RuleHelper.OverwriteProperty("Title", "You have pending " + DraftsAndTasksHeadingMessage.Replace("And", "and/or").ToLower(), InfoMessageControl.Properties);
                // In the drafts-only case the tab title is renamed after the info title has been
                // set, so the info title keeps "drafts" while the tab and the click hint use
                // "Reporting and Draft Items".
                if (DraftsAndTasksHeadingMessage == "Drafts")
                {
                    DraftsAndTasksHeadingMessage = "Reporting and Draft Items";
                }
                RuleHelper.OverwriteProperty("Title", DraftsAndTasksHeadingMessage, tasksAndDraftsTab.Properties);

                IntermediateView footerView = (IntermediateView) hm.GetFrameworkObject(FrameworkType.FormFooter);
                // This handler runs only when the message handlers above left text in the footer's
                // validation label. It appends a hint naming the tab, copies the heading and the
                // accumulated message into the info view, and shows that view.
                worklistHandlerIndex = checkDraftTaskEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                checkDraftTaskEvent.Handlers[worklistHandlerIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.Form, RuleType.View, footerView.ControlDefinitionIds["hidden ValidationMessage Data Label"], footerAreaId));
                SourceMapping ClickTabMapping = RuleHelper.CreateValueSourceMapping("Click on the '" + DraftsAndTasksHeadingMessage + "' tab at the top of the form to view your items.");
                checkDraftTaskEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, CreateValidationMapping(footerAreaId, ClickTabMapping)));
                checkDraftTaskEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>
                {
                    RuleHelper.CreateValueMapping(MappingTargetType.ControlPropertyValue, InfoMessage.ControlDefinitionIds["Content Heading Data Label"].ToString(), InfoMessageId, DraftsAndTasksHeadingMessage),
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlPropertyValue, InfoMessage.ControlDefinitionIds["Content Detail Data Label"].ToString(), InfoMessageId, MappingSourceType.ControlPropertyValue, footerView.ControlDefinitionIds["hidden ValidationMessage Data Label"].ToString(), footerAreaId)
                }));
                checkDraftTaskEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.ShowOrHideView(true, hm.GetFrameworkObject(FrameworkType.FormInfo).Guid, InfoMessageId));

                // Opposite case: with no message in the footer label, the info view is hidden, so
                // it appears only when there are pending tasks or drafts.
                worklistHandlerIndex = checkDraftTaskEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
                checkDraftTaskEvent.Handlers[worklistHandlerIndex].Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.Form, RuleType.View, footerView.ControlDefinitionIds["hidden ValidationMessage Data Label"], footerAreaId));
                checkDraftTaskEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.ShowOrHideView(false, hm.GetFrameworkObject(FrameworkType.FormInfo).Guid, InfoMessageId));
            }
            else
            {
                //  NAVIGATION BAR
                IntermediateObject NavBar = hm.GetFrameworkObject(FrameworkType.NavigationBar);
                // Without workflow or drafts there is no second tab, so the navigation bar goes on
                // the main detail tab in the slot the info view would otherwise take.
                AddViewToFormTab("Navigation", false, true, viewOrder++, NavBar.Guid, detailsTab, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            }

            // b) Grid Tab
            IntermediateView landingView = hm.GetView(ViewSubType.ListLanding, _iForm.ObjectName);
            // The returned instance id is needed by the authorization rule, which reads the
            // landing view's "Valid" parameter.
            Guid landingViewId = AddViewToFormTab(landingView.ISmartObject.FriendlyName, true, true, viewOrder++, landingView.Guid, detailsTab, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            // Only switch to a tabbed layout when the tasks and drafts tab was added.
            if (tabOrder > 1)
                FormDefinition.Layout = FormLayout.Tabbed;

            if (worklistPlaceholder != null)
            {
                AddWorklistRules(worklistPlaceholder.Guid, FormDefinition);
            }

            // FORM RULES

            Event loadFormEvent = FormruleLoadWithFramework(_iForm.FormType, true, FormDefinition);
            // Stores the app display name as the title and the formatted landing detail resource
            // text against the load rule returned just above.
            StoreFormTitleDetail(hm.DisplayName, string.Format(Resources.Messages.Form_Landing_Detail, hm.DisplayName), _iForm.ObjectName, FormDefinition.Name, loadFormEvent);

            // verify the viewer's authorization, and send denied viewers to the access error form
            Event checkAuthorizationEvent = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Check Authorization", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(checkAuthorizationEvent);
            // Reuses the handler index variable; it now refers to this rule's first handler.
            worklistHandlerIndex = checkAuthorizationEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // When the landing view instance reports "Valid" equal to "Denied", the form navigates
            // to the read-only "AccessError" form.
            checkAuthorizationEvent.Handlers[worklistHandlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.Form, RuleType.View, "Valid", "Denied", landingViewId));
            checkAuthorizationEvent.Handlers[worklistHandlerIndex].Actions.Add(RuleHelper.NavigateToForm(RuleType.Form, hm.GetForm(FormType.ReadOnly, "AccessError").Guid));

            // run the draft/task and authorization rules when the form is initialized
            Event initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.Form, FormDefinition.Name, FormDefinition.Guid, FormDefinition.Events);
            // Actions go on the last handler without conditions, so they run on every init.
            Handler initHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, initEvent);

            Event draftTaskRule = RuleHelper.GetEventByRuleName("formrule Check Draft Task", FormDefinition.Events);
            // The lookup is by rule name, so it finds the draft/task rule only when the workflow
            // or draft branch created it.
            if (draftTaskRule != null)
                initHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, draftTaskRule.DefinitionGuid));

            // Added after the draft/task call, so on init the messages are built first and the
            // authorization check runs second.
            initHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, checkAuthorizationEvent.DefinitionGuid));
        }

        /// <summary>
        /// Adds list refresh behaviour to an already saved landing form.
        /// </summary>
        public override void Update()
        {
            // Replaces the in-memory definition with the one fetched by Guid, so the form must
            // already be stored under that Guid, and any unsaved in-memory changes are dropped.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));

            // Create the grid dedicated to hold the hidden controls
            var HiddenControlTable = ControlCreator.CreateGridControl("Hidden Control Table", 4, 1, FormDefinition.Controls, FormDefinition.Panels[0].Areas);

            // The refresh rule is built around the one-column, four-row hidden control grid
            // created on the first panel just above.
            Event LandingformRefreshLists = FormruleRefreshLists(HiddenControlTable, hm, FormDefinition);
            FormDefinition.Events.Add(LandingformRefreshLists);
        }

        #endregion
    }
}
