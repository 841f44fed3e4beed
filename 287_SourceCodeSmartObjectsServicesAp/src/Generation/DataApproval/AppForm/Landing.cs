/*
 * Generates the app's landing form and registers it with the primary app component when it is
 * constructed. Create builds the form around the navigation bar and adds a worklist. It then adds
 * tabs for drafts (when enabled), pending items and completed items, followed by the worklist
 * rules, form rules and title detail. Update must run after Create and after the form is saved. It
 * reloads the definition and swaps the completed tab's list load for a filtered GetList call. It
 * also adds a hidden table and a refresh-lists rule.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewSchema;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
    internal class Landing : FormBase
    {
        /// <summary>
        /// Area item id of the "My Completed Items" tab, set in Create; Update uses it both to find
        /// that tab's load event and as the target of the new list call.
        /// </summary>
        private Guid _areaItemIdCompleted;

        public Landing(AppCreator appCreator) : base(appCreator)
        {
            _iForm.Guid = hm.LandingFormId;
            _iForm.FormType = FormType.Landing;
            _iForm.ObjectName = "Landing";
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            _iForm.ClassType = GetType();
            _iForm.RegisteredFormTypeId = Constants.FormTypeIdLanding;

            hm.GetAppComponent(AppComponentType.AppPrimary).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            IntermediateAppComponent iAppComponent = hm.GetAppComponent(AppComponentType.AppPrimary);
            IntermediateView iView = hm.GetViewsByType(ViewType.ListReadonly, ViewSubType.ListLanding).First();
            IntermediateObject viewNavigationBar = hm.GetFrameworkObject(FrameworkType.NavigationBar);

            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName,
                new[] { viewNavigationBar.Guid }, false);
            AddParameter(FormDefinition, "ApplicationTypeID", ParameterDataType.Text, "");

            Control controlWorklist = ControlCreator.CreateWorklist(2, hm.Workflow.SystemName,
                FormDefinition.Panels[0].Areas, FormDefinition.Controls);

            IntermediateView viewMyPendingItems;
            // Tab positions count up from 3, and every tab but the last takes the next value: with
            // drafts enabled, drafts is 3, pending 4 and completed 5; without drafts, pending is 3
            // and completed 4.
            int areaItemIndex = 3;

            if (hm.IsDraftEnabled)
            {
                // When drafts are enabled a ListLandingDraft view has to exist, because its Guid
                // is read directly from the FirstOrDefault result.
                IntermediateView viewMyDraftDocuments = hm.GetViewsByType(ViewSubType.ListLandingDraft).FirstOrDefault();
                AddViewToFormTab("My Draft Items", true, true, areaItemIndex++, viewMyDraftDocuments.Guid,
                    FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name,
                    FormDefinition.Controls, FormDefinition.Events);
            }

            viewMyPendingItems = hm.GetViewsByType(ViewSubType.ListLanding)[0];
            AddViewToFormTab("My Pending Items", true, true, areaItemIndex++, viewMyPendingItems.Guid,
                FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name,
                FormDefinition.Controls, FormDefinition.Events);

            // Completed items reuse the pending list view and only the area item id is kept,
            // because Update later replaces this tab's load call with one limited to completed
            // rows.
            _areaItemIdCompleted = AddViewToFormTab("My Completed Items", true, true, areaItemIndex,
                viewMyPendingItems.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name,
                FormDefinition.Controls, FormDefinition.Events);

            AddWorklistRules(controlWorklist.Guid, FormDefinition);
            AddFormRules(_iForm.FormType, FormDefinition);
            StoreFormTitleDetail(hm.DisplayName, string.Format(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.Resources.Messages.Form_Landing_Detail,
                hm.DisplayName), _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));
        }

        public override void Update()
        {
            IntermediateView iView = hm.GetViewsByType(ViewType.ListReadonly, ViewSubType.ListLanding).First();
            // Update works on the saved definition fetched by Guid, not the one built in Create,
            // so its edits start from what the server holds.
            FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));

            // Finds the completed tab's event that has an action with Method "GetList"; the lines
            // below then read the first action of that event's first handler.
            Event eventPendingList = FormDefinition.Events.Cast<Event>().FirstOrDefault(ev =>
                ev.InstanceGuid == _areaItemIdCompleted &&
                ev.Handlers.Cast<Handler>().Any(h =>
                    h.Actions.Cast<Action>().Any(a =>
                        a.Properties.Cast<Property>().Any(p =>
                            p.Name == "Method" && p.Value == "GetList"))));

            string method = eventPendingList.Handlers[0].Actions[0].Properties["Method"];
            Guid viewID = Guid.Parse(eventPendingList.Handlers[0].Actions[0].Properties["ViewID"]);
            Action actionCompletedList = RuleHelper.ExecuteInternalMethod(RuleType.Form, method, viewID, _areaItemIdCompleted);
            // Limits the new call to rows whose CompletedOn field, from the landing read-only list
            // view, is not blank, which separates completed items from pending ones sharing the
            // view.
            RuleHelper.SetListMethodFilterProperty(actionCompletedList.Properties, true, new IsNotBlank(
                RuleHelper.FormViewPropertyExpression(new PropertyExpression(
                    PropertyExpressionSourceType.View, iView.FieldDefinitionIds["CompletedOn"].ToString(),
                    ExpressionType.Date), _areaItemIdCompleted)));
            actionCompletedList.Properties.Add("Order", eventPendingList.Handlers[0].Actions[0].Properties["Order"]);
            actionCompletedList.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Method,
                "IsSubmitted", _areaItemIdCompleted, "Yes"));
            actionCompletedList.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method,
                "CreatedByUniqueName", _areaItemIdCompleted, MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString()));
            // IsDeleted "No" is mapped only when deletes are not physical, so flagged rows are
            // left out; physical deletes need no such filter.
            if (!hm.IsDeletePhysical)
            {
                actionCompletedList.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Method, "IsDeleted", _areaItemIdCompleted, "No"));
            }

            // The original action is disabled and no longer inherited, and the filtered one is
            // appended to the same handler, so the tab loads only through the new call.
            eventPendingList.Handlers[0].Actions[0].IsEnabled = false;
            eventPendingList.Handlers[0].Actions[0].IsInherited = false;
            eventPendingList.Handlers[0].Actions.Add(actionCompletedList);

            // A hidden 4 by 1 grid is added to the first panel and handed to FormruleRefreshLists,
            // whose event joins the form.
            SourceCode.Forms.Authoring.Control controlHiddenListRefreshTable = ControlCreator.CreateGridControl(
                            "Hidden Control Table", 4, 1,
                            FormDefinition.Controls, FormDefinition.Panels[0].Areas);

            Event eventFormruleRefreshLists = FormruleRefreshLists(controlHiddenListRefreshTable, hm, FormDefinition);
            FormDefinition.Events.Add(eventFormruleRefreshLists);
        }
    }
}
