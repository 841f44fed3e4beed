using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring;
using Panel = SourceCode.Forms.Authoring.Panel;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval
{
	class FormBase : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase
	{
		public FormBase(AppCreator appCreator)
			: base(appCreator)
		{
		}

		protected void AddFormRules(FormType formType, Form FormDefinition)
		{
			// Only Submit, ReviewQuery, Update, ReviewApproval and Lookup count as non-system
			// forms. Every other form type, Report included, takes the system branch and gets only
			// load rules.
			bool isSystem = formType != FormType.Submit &&
				formType != FormType.ReviewQuery &&
				formType != FormType.Update &&
				formType != FormType.ReviewApproval &&
				formType != FormType.Lookup;

			// All lookups below assume the form has at least one panel and that the generated
			// layout lives in its first panel.
			IntermediateView actionBarView = GetActionBar(FormDefinition.Panels[0].Areas);
			// The area item of every framework object below is dereferenced directly, so the
			// header, behaviour and footer views must be present in panel 0.
			Guid actionBarAreaGuid = actionBarView == null ? Guid.Empty : GetAreaItem(FormDefinition.Panels[0].Areas, actionBarView.Guid).Guid;
			Guid primaryViewAreaGuid = GetAreaItem(FormDefinition.Panels[0].Areas, hm.GetFrameworkObject(FrameworkType.FormBehaviour).Guid).Guid;
			Guid lastHeaderViewAreaGuid = GetAreaItem(FormDefinition.Panels[0].Areas, hm.GetFrameworkObject(FrameworkType.FormHeaderFull).Guid).Guid;
			Guid formFooterAreaGuid = GetAreaItem(FormDefinition.Panels[0].Areas, hm.GetFrameworkObject(FrameworkType.FormFooter).Guid).Guid;

			// Used for form type = Submit normally, but for caseactionupdate, the view control becomes the priamry validity control
			IntermediateView primaryView = hm.GetView(ViewSubType.ItemPrimary, hm.FamilyTree.Name);
			AreaItem primaryViewAreaItem = GetAreaItem(FormDefinition.Panels[0].Areas, primaryView.Guid);
			Guid primaryViewAreaItemGuid = primaryViewAreaItem == null ? Guid.Empty : primaryViewAreaItem.Guid;
			// The hidden save-state label is located by its ControlName property. The Submit
			// branch reads its Guid unconditionally, so Submit forms must contain this label.
			Control saveStateControl = FormDefinition.Controls.Cast<Control>().FirstOrDefault(ctrl => ctrl.Properties.Cast<Property>().Any(prop => prop.Name == "ControlName" && prop.Value == "hidden SaveState Data Label"));

			Panel CommentsTab = GetCommentsTab(FormDefinition.Panels);
			Event onFormLoadRule = FormruleLoadWithFramework(formType, isSystem, FormDefinition);

			Event formruleClose = RuleHelper.GetEventByRuleName("formrule Close", FormDefinition.Events);
			if (formType == FormType.Submit)
			{
				if (hm.IsDraftEnabled)
				{
					Mapping buttonMapping = RuleHelper.CreateValuePathMapping(MappingTargetType.ControlProperty, "Text", "Button", actionBarView.ControlDefinitionIds["Save Button"].ToString(), "Save As Draft");
					buttonMapping.TargetInstanceGuid = actionBarAreaGuid;
					RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, onFormLoadRule).Actions.Add(RuleHelper.SetControlProperties(actionBarView.Guid, actionBarView.ControlDefinitionIds["Save Button"], new List<Mapping>() { buttonMapping }, actionBarAreaGuid));
				}
				// This If handler is inserted at index 0 so it runs ahead of any handler already
				// on the load rule.
				int handlerIndex = 0;
				onFormLoadRule.Handlers.Insert(handlerIndex, RuleHelper.NewIfHandler(RuleType.Form));
				// With no InstanceID parameter the form is a new entry. The save state is set to
				// "temporary", which later tells cancel that the draft records may need deleting.
				onFormLoadRule.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.Form, "InstanceID"));
				onFormLoadRule.Handlers[handlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.ControlData, saveStateControl.Guid.ToString(), "temporary"))); // This data is used to determine if the refresh tab actions are to be executed
				if (CommentsTab != null)
				{
					// The Else handler goes at index 1, right after the If. When an InstanceID is
					// supplied, the comments tab is shown.
					onFormLoadRule.Handlers.Insert(handlerIndex + 1, RuleHelper.NewElseHandler(RuleType.Form));
					onFormLoadRule.Handlers[handlerIndex + 1].Actions.Add(RuleHelper.ShowOrHideTab(true, CommentsTab.Properties["Title"], CommentsTab.Guid));
				}
			}

			// Since this will be transfered, it must be done before the check for save
			if (actionBarView != null && actionBarView.FrameworkType == FrameworkType.ActionBarReview)
			{
				// The action bar's InstanceID view parameter is copied to the form parameter and
				// to every view on every panel. Area items without a view are skipped.
				Handler formLoadHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, onFormLoadRule);
				List<Mapping> guidMappings = new List<Mapping>{
					RuleHelper.CreateBasicMapping(MappingTargetType.FormParameter, "InstanceID", MappingSourceType.ViewParameter, "InstanceID", actionBarAreaGuid)
				};
				foreach (Panel panel in FormDefinition.Panels)
				{
					foreach (Area area in panel.Areas)
					{
						foreach (AreaItem item in area.Items)
						{
							if (item.ViewGuid != Guid.Empty)
							{
								guidMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.ViewParameter, "InstanceID", item.Guid, MappingSourceType.ViewParameter, "InstanceID", actionBarAreaGuid));
							}
						}
					}
				}
				// This mapping must run before the save-state check, because that check relies on
				// the instance id being in place.
				formLoadHandler.Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, guidMappings));
			}

			if (formType == FormType.Report)
			{
				// Load the report title
				Handler formLoadHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, onFormLoadRule);
				// The two app settings are looked up by title and their Guid is read straight
				// away, so both settings must exist or generation throws.
				IntermediateSmartObject appSettingSmartObject = hm.GetSmartObjectByType(AppComponentType.AppSetting);
				formLoadHandler.Actions.Add(RuleHelper.ExecuteSmartObjectLoad(
							RuleType.Form,
							appSettingSmartObject.Guid,
							appSettingSmartObject.IDColumn,
							hm.AppSettings.FirstOrDefault(s => s.Title == "Workflow Report Title Text").Guid.ToString(),
							"ReportTitle",
							MappingTargetType.FormParameter
						));

				formLoadHandler.Actions.Add(RuleHelper.ExecuteSmartObjectLoad(
							RuleType.Form,
							appSettingSmartObject.Guid,
							appSettingSmartObject.IDColumn,
							hm.AppSettings.FirstOrDefault(s => s.Title == "Primary Workflow").Guid.ToString(),
							"WorkflowName",
							MappingTargetType.FormParameter
						));
			}

			if (isSystem)
			{
				if (actionBarView != null && actionBarView.FrameworkType == FrameworkType.ActionBarSubmit)
				{
					// System forms with a submit action bar only get Cancel renamed to Close.
					RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, onFormLoadRule).Actions.Add(RuleHelper.ChangeCancelToClose(actionBarView, actionBarAreaGuid));
				}
			}
			else
			{
				// These are the item-type views on the first panel. Their count decides the review
				// save behaviour and which views get validation groups.
				Dictionary<AreaItem, IntermediateView> repeatingItems = GetAreaViews(ViewType.Item, FormDefinition.Panels[0].Areas);

				if (formType == FormType.Submit || formType == FormType.Update)
				{
					Handler customizableHandler = RuleHelper.NewIfHandler(RuleType.Form);
					onFormLoadRule.Handlers.Add(customizableHandler);
					// Submit without drafts has no save button, so Guid.Empty means "do not show
					// it".
					Guid saveButtonControlGuid = formType == FormType.Submit && hm.IsDraftEnabled == false ? Guid.Empty : actionBarView.ControlDefinitionIds["Save Button"]; // Submit does not always have a save button
					if (saveButtonControlGuid != Guid.Empty)
					{
						customizableHandler.Actions.Add(RuleHelper.ShowOrHideControl(actionBarView.Guid, true, saveButtonControlGuid, actionBarAreaGuid));
					}
					if (formType != FormType.Update) // Update does not use submit
					{
						customizableHandler.Actions.Add(RuleHelper.ShowOrHideControl(actionBarView.Guid, true, actionBarView.ControlDefinitionIds["Submit Button"], actionBarAreaGuid));
					}
				}
				else if (formType == FormType.ReviewApproval)
				{
					if (actionBarView != null && actionBarView.FrameworkType == FrameworkType.ActionBarReview)
					{
						// A review form with no item views has nothing to save, so the save button
						// is hidden.
						if (repeatingItems.Count() == 0)
						{
							Handler customizableHandler = RuleHelper.NewIfHandler(RuleType.Form);
							onFormLoadRule.Handlers.Add(customizableHandler);
							customizableHandler.Actions.Add(RuleHelper.ShowOrHideControl(actionBarView.Guid, false, actionBarView.ControlDefinitionIds["Save Button"], actionBarAreaGuid));
						}
					}
				}

				// Validate instance is loaded before saving
				Event saveStateCheck = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, formFooterAreaGuid);

				// The && binds tighter than the ||, so ReviewApproval needs at least one item
				// view. ReviewQuery, Update and draft-enabled Submit get a save rule regardless.
				if (repeatingItems.Count() > 0 && formType == FormType.ReviewApproval || (formType == FormType.ReviewQuery || formType == FormType.Update || (formType == FormType.Submit && hm.IsDraftEnabled)))
				{
					// The save-state check is only added to the form here. In other cases it is
					// still built, and validation actions are appended to it, but it never becomes
					// part of the form.
					FormDefinition.Events.Add(saveStateCheck);

					Event formruleSave = AddFormruleWithFooterValidation("formrule Save", "Save", FormDefinition.Guid, FormDefinition.Name, formFooterAreaGuid, saveStateCheck.DefinitionGuid);
					FormDefinition.Events.Add(formruleSave);

					// Default actionbar rules for save
					DisableDefaultActionBarRules("When Save Button is Clicked", FormDefinition.Events, actionBarView.Guid)
						.Handlers[0].Actions
							.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleSave.DefinitionGuid));
					if (formType == FormType.Submit)
					{
						Dictionary<string, string> statusFields = new Dictionary<string, string>();
						statusFields.Add("Stage", "Draft");
						statusFields.Add("State", "Draft");
						statusFields.Add("IsSubmitted", "No");
						statusFields.Add("IsDeleted", "No");
						// Handler 1 of a footer-validated rule is where work happens once
						// validation passes. Actions run in the order they are added, so the
						// status fields are mapped before any view save.
						formruleSave.Handlers[1].Actions.Add(MapPrimaryStatusFields(statusFields, FormDefinition.Guid, primaryViewAreaItemGuid, primaryView.FieldDefinitionIds));

						// Only the first item view is saved here. The instance ids it produces are
						// then pushed to the other views before they save, and the break stops
						// after that first view.
						foreach (KeyValuePair<AreaItem, IntermediateView> curView in repeatingItems)
						{
							if (curView.Value.ViewType == ViewType.Item)
							{
								formruleSave.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, curView.Value.EventDefinitionIds["viewrule Save"], curView.Key.Guid));
								formruleSave.Handlers[1].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, PostSaveInstanceIDMappings(FormDefinition.Panels, curView.Key.Guid)));
								break;
							}
						}
						if (hm.IsCommentEnabled)
						{
							AddCommentStatusTransfer(formruleSave.Handlers[1]);
						}
						// Every item view is saved in turn, the first one again included, now that
						// each view holds the parent instance id.
						foreach (KeyValuePair<AreaItem, IntermediateView> curView in repeatingItems)
						{
							if (curView.Value.ViewType == ViewType.Item)
							{
								formruleSave.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, curView.Value.EventDefinitionIds["viewrule Save"], curView.Key.Guid));
							}
						}
						// Clearing the _SaveState label is needed to alert the parent control that an item is being added i.e. not be to cancelled
						// Once set, when cancel is pressed it will be will determined that a delete check on the instance it is not needed. Save state is checked to determine if an add is cancelled.
						Action disableCancel = RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.ControlData, saveStateControl.Guid.ToString(), string.Empty));
						// This note is stored as a property of the rule action.
						disableCancel.Properties.Add("Comments", "Clearing the save state control is needed to avoid a deletion of the records if cancel is clicked.  Once Save has been clicked, the draft items must be deleted from the draft list on the landing form.");
						formruleSave.Handlers[1].Actions.Add(disableCancel);

					}
					else
					{
						if (hm.IsCommentEnabled)
						{
							AddCommentStatusTransfer(formruleSave.Handlers[1]);
						}
						foreach (KeyValuePair<AreaItem, IntermediateView> curView in repeatingItems)
						{
							formruleSave.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, curView.Value.EventDefinitionIds["viewrule Save"], curView.Key.Guid));
						}
					}

					if (CommentsTab != null)
					{
						IntermediateView intermediateView = hm.GetView(typeof(Base.ListView.Comment));
						if (intermediateView != null)
						{
							AreaItem comentView;
							if ((comentView = GetAreaItem(CommentsTab.Areas, intermediateView.Guid)) != null)
							{
								// After saving, the comments list is refreshed, but only if the
								// comment list view is actually placed on the comments tab.
								formruleSave.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, intermediateView.EventDefinitionIds["viewrule Refresh"], comentView.Guid));
							}
						}
					}
				}

				// Validation event that must be done after other events are defined.  First one is to validate data is up to date
				Event formruleValidate = AddFormruleValidateForSave(FormDefinition.Guid, FormDefinition.Name, formFooterAreaGuid);
				RuleHelper.OverwriteProperty("RuleName", "formrule Validate For Submit", formruleValidate.Properties);
				RuleHelper.OverwriteProperty("RuleFriendlyName", "formrule Validate For Submit", formruleValidate.Properties);
				if (formType != FormType.Update)
				{	// Update has no submit button and hence no need for all this validation
					FormDefinition.Events.Add(formruleValidate);
				}

				// Validations specific to this app type

				// Index at which to add validations specific to this App Type.
				int secondarySubmitEventIndex = formruleValidate.Handlers.Count - 1;
				// Add validation for review form
				if (actionBarView != null && actionBarView.FrameworkType == FrameworkType.ActionBarReview)
				{
					// Handlers.Add returns the new index. On review forms the remaining
					// validations sit under this If, so they run only when the decision is Approve
					// or Resubmit; Reject and other decisions skip them.
					secondarySubmitEventIndex = formruleValidate.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
					formruleValidate.Handlers[secondarySubmitEventIndex].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new Or(new LogicalExpression[] {
							new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.Control, actionBarView.ControlDefinitionIds["Decision Drop-Down List"].ToString(), ExpressionType.String), actionBarAreaGuid), RuleHelper.StringValueExpression("Approve")),
							new Equals(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.Control, actionBarView.ControlDefinitionIds["Decision Drop-Down List"].ToString(), ExpressionType.String), actionBarAreaGuid), RuleHelper.StringValueExpression("Resubmit"))
						})));
				}

				// Two separate validation groups are derived per view. The one from true is for
				// required fields and the one from false is for type checks.
				foreach (KeyValuePair<AreaItem, IntermediateView> curView in repeatingItems)  // Each view needs it's own validation group since they use instance ids that are saved as they go, using one validation group would cause duplication of records
				{
					ValidationGroup PrimaryValidationGroup = curView.Value.GetValidationGroup(curView.Key.Guid, true);
					FormDefinition.ValidationGroups.Add(PrimaryValidationGroup);

					Event formruleGroupValidate = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate " + curView.Value.FriendlyName + " Required", FormDefinition.Name, FormDefinition.Guid);
					FormDefinition.Events.Add(formruleGroupValidate);
					CreateValidationGroupActionHandlers(formruleGroupValidate.Handlers, FormDefinition.Guid, curView.Value.FriendlyName, curView.Value.GetValidationGroup(curView.Key.Guid, true), FormDefinition.ValidationGroups, formFooterAreaGuid);
					formruleValidate.Handlers[secondarySubmitEventIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleGroupValidate.DefinitionGuid));

					// On Update, the required check runs as part of the save-state check. Other
					// forms run the type check there and leave the required check to submit
					// validation.
					if (formType == FormType.Update)
					{
						//Update validation is done in the viewrule on the load button
						RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, saveStateCheck).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleGroupValidate.DefinitionGuid));
					}
					else
					{
						Event formruleGroupValidateDataType = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate " + curView.Value.FriendlyName + " Types", FormDefinition.Name, FormDefinition.Guid);
						FormDefinition.Events.Add(formruleGroupValidateDataType);
						CreateValidationGroupActionHandlers(formruleGroupValidateDataType.Handlers, FormDefinition.Guid, curView.Value.FriendlyName, curView.Value.GetValidationGroup(curView.Key.Guid, false), FormDefinition.ValidationGroups, formFooterAreaGuid);
						RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, saveStateCheck).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleGroupValidateDataType.DefinitionGuid));
					}
				}

				// Validate Secondary Repeating items
				foreach (KeyValuePair<AreaItem, IntermediateView> curView in GetAreaViews(ViewType.ListEditable, FormDefinition.Panels[0].Areas))
				{
					// Only editable lists whose object name matches a direct child of the family
					// tree get a row-count check.
					foreach (ChildNode curNode in hm.FamilyTree.Children)
					{
						if (curView.Value.ObjectName == curNode.Name)
						{
							Event formruleValidateSecondaryRequired = ValidateSecondaryRowRequired(FormDefinition.Guid, FormDefinition.Name, FormDefinition.Events, FormDefinition.Panels[0].Areas, formFooterAreaGuid, curView.Value);
							formruleValidate.Handlers[secondarySubmitEventIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleValidateSecondaryRequired.DefinitionGuid));
						}
					}
				}

				if (actionBarView != null && actionBarView.FrameworkType == FrameworkType.ActionBarReview)
				{
					Event formruleValidateDecision = AddFormruleValidateDecision(FormDefinition.Guid, FormDefinition.Name, formFooterAreaGuid, actionBarAreaGuid, actionBarView.ControlDefinitionIds["Decision Drop-Down List"]);
					FormDefinition.Events.Add(formruleValidateDecision);
					formruleValidate.Handlers[secondarySubmitEventIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleValidateDecision.DefinitionGuid));
				}
				// Update forms stop here because they have no submit button.
				if (formType != FormType.Update)
				{
					// For Submit, a 'save instance' rule is needed that occurs before the 'validate' of each view.  
					// Therefore, the 'save' of the primary form item view is still executed as a rule but executed within the onclick event with a number of delayed executes
					// The ordering is as follows (messages to assoicate with thier executed actions)
					// 1. The Finish/Submit button is clicked, onclick rule is executed.
					// 2. Onclick rule executes the 'submit instance button clicked' rule which then executes this 'save instance' rule.  This 'save instance' rule ends when it is confirmed that the save was successful.
					// 3. Once the save is complete, the 'submit instance button clicked' action continues with the 'validate' views, which populate validation groups with false use validation/
					// 4. Finally the 'submit instance button clicked' action continues with executing the 'validate submit' rule.  This rule executes the subsequent validation rules within each subview.
					// 5. Execution continues using delayed executions with how the validation rules within the views are also created.  Depending what validation exists within the subviews, and how many children rules are spawned 
					// to complete the validation, new validation rules are also delyaed executed in a pseudo random order.  Examples include checking all mandatory fields are entered and any external counts on values.

					if (formType == FormType.Submit)
					{	//Only need to do the modify button for the secondary view if this is a submit form type
						// On Submit forms, the Add button of each child list first saves the
						// primary item, so that child rows have a parent instance id.
						ModifyAddButtonForSecondarySave(FormDefinition.Guid, primaryViewAreaItemGuid, FormDefinition.Events, FormDefinition.Panels);
					}
					Event formruleSubmit = AddFormruleWithFooterValidation("formrule Submit", "Submit", FormDefinition.Guid, FormDefinition.Name, formFooterAreaGuid, formruleValidate.DefinitionGuid);
					FormDefinition.Events.Add(formruleSubmit);
					DisableDefaultActionBarRules("When Submit Button is Clicked", FormDefinition.Events, actionBarView.Guid)
						.Handlers[0].Actions
						.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleSubmit.DefinitionGuid));

					if (actionBarView != null && actionBarView.FrameworkType == FrameworkType.ActionBarReview)
					{	//Review - Disable drop down, approve/reject button, and comment buttons
						// These fixed control identifiers are the action bar controls that are
						// disabled once submit succeeds.
						formruleSubmit.Handlers[1].Actions.Add(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase.AddGenericDisableControl(actionBarAreaGuid, actionBarView.Guid, new Guid("00bc8d6f-27dd-40d4-a283-0acc7d27c512")));
						formruleSubmit.Handlers[1].Actions.Add(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase.AddGenericDisableControl(actionBarAreaGuid, actionBarView.Guid, new Guid("643db62d-fac3-4822-b7b7-b4679170f394")));
						formruleSubmit.Handlers[1].Actions.Add(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase.AddGenericDisableControl(actionBarAreaGuid, actionBarView.Guid, new Guid("7724723b-71e7-4697-ba38-a702021a3032")));
					}
					else
					{   // Apply buttons are all view specific, similar to Save
						formruleSubmit.Handlers[1].Actions.Add(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase.AddGenericDisableControl(actionBarAreaGuid, actionBarView.Guid, new Guid("6c172900-300b-44c9-848e-1e65cdba226f")));
						formruleSubmit.Handlers[1].Actions.Add(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase.AddGenericDisableControl(actionBarAreaGuid, actionBarView.Guid, new Guid("e75fb07b-8db2-4b4f-a126-820faa8c8664")));
						formruleSubmit.Handlers[1].Actions.Add(SourceCode.SmartObjects.Services.AppWizard.Generation.Base.FormBase.AddGenericDisableControl(actionBarAreaGuid, actionBarView.Guid, new Guid("c9e6be9c-c693-b99a-12cd-5526ff80e06c")));
					}
					if (formType == FormType.Submit)
					{
						Dictionary<string, string> statusFields = new Dictionary<string, string>();
						statusFields.Add("Stage", "New Submission");
						statusFields.Add("State", "Open");
						statusFields.Add("IsSubmitted", "Yes");
						// With physical deletes the IsDeleted flag is not mapped on submit.
						if (!hm.IsDeletePhysical)
						{
							statusFields.Add("IsDeleted", "No");
						}
						// List apps with a workflow mark a new record as awaiting approval of an
						// add.
						if (hm.AppType == AppType.List && hm.Workflow != null)
						{
							statusFields.Add("ApprovalStatus", "Add");
							statusFields.Add("PendingApproval", "true");
						}
						formruleSubmit.Handlers[1].Actions.Add(MapPrimaryStatusFields(statusFields, FormDefinition.Guid, primaryViewAreaItemGuid, primaryView.FieldDefinitionIds));
					}

					if (hm.IsCommentEnabled)
					{ // Update the primary event status though a transfer data action so that it occurs after any comment has been created
						AddCommentStatusTransfer(formruleSubmit.Handlers[1]);
					}

					foreach (KeyValuePair<AreaItem, IntermediateView> curView in repeatingItems)
					{
						if (curView.Value.ViewType == ViewType.Item)
						{
							formruleSubmit.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, curView.Value.EventDefinitionIds["viewrule Save"], curView.Key.Guid));
							formruleSubmit.Handlers[1].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, PostSaveInstanceIDMappings(FormDefinition.Panels, curView.Key.Guid)));
							break;
						}
					}

					foreach (KeyValuePair<AreaItem, IntermediateView> curView in repeatingItems)
					{
						if (curView.Value.ViewType == ViewType.Item)
						{
							formruleSubmit.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, curView.Value.EventDefinitionIds["viewrule Save"], curView.Key.Guid));
						}
					}
					// The workflow is started with the primary view's formatted reference id label
					// as its reference. This only happens on Submit and only when a workflow is
					// defined.
					if (formType == FormType.Submit && hm.Workflow != null)
					{
						formruleSubmit.Handlers[1].Actions.Add(RuleHelper.StartWorkflow(RuleType.Form, hm.Workflow.ProcessName,
							primaryView.ControlDefinitionIds["hidden formatted referenceid Data Label"],
							primaryViewAreaItemGuid
						));
					}
					else if (actionBarView != null && actionBarView.FrameworkType == FrameworkType.ActionBarReview)
					{
						// The review decision rule is found by its friendly name. If no such rule
						// exists, this step is silently skipped.
						Event reviewValidationRule = FormDefinition.Events.Cast<Event>().FirstOrDefault(ev => ev.Properties.Cast<Property>().Any(p => p.Name == "RuleFriendlyName" && p.Value == "viewrule Action Task Decision"));
						if (reviewValidationRule != null)
						{
							formruleSubmit.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, reviewValidationRule.DefinitionGuid, actionBarAreaGuid));
						}
					}
					// Closing the form is always the last action of the submit rule, after all
					// saves and workflow actions.
					formruleSubmit.Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, formruleClose.DefinitionGuid));
				}
			}

			// This runs for every form type, system forms included.
			RuleHelper.AddMissingFormDetail(_appCreator.DebugOutput, FormDefinition);
		}

		protected void ModifyAddButtonForSecondarySave(Guid formId, Guid primaryViewAreaItemId, EventCollection events, PanelCollection panels)
		{
			IntermediateView primaryView = hm.GetView(ViewSubType.ItemPrimary, hm.FamilyTree.Name);
			foreach (ChildNode child in hm.FamilyTree.Children)
			{
				IntermediateView secondaryListView = hm.GetView(ViewSubType.ListStandard, child.Name);
				foreach (Event ev in events)
				{
					// This matches the OnClick event raised by the child list's Add toolbar
					// button.
					if (ev.Name == "OnClick" && ev.SourceGuid == secondaryListView.ControlDefinitionIds["Add ToolBar Button"])
					{
						int handlerIndex = 0;
						Handler customizableAdd = RuleHelper.NewIfHandler(RuleType.Form);
						// The handler is inserted at position 0 so it runs before the button's
						// existing add behaviour. It applies only when no InstanceID was passed
						// in, which means a new record.
						ev.Handlers.Insert(handlerIndex++, customizableAdd);
						customizableAdd.Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.Form, "InstanceID"));
						Dictionary<string, string> statusFields = new Dictionary<string, string>();
						statusFields.Add("Stage", "Draft");
						statusFields.Add("State", "Draft");
						statusFields.Add("IsSubmitted", "No");
						if (!hm.IsDeletePhysical)
						{
							statusFields.Add("IsDeleted", "No");
						}
						// The sequence is draft status, then saving the primary item, then
						// spreading its new instance id. That order gives child rows a parent to
						// attach to.
						customizableAdd.Actions.Add(MapPrimaryStatusFields(statusFields, formId, primaryViewAreaItemId, primaryView.FieldDefinitionIds));
						customizableAdd.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, primaryView.EventDefinitionIds["viewrule Save"], primaryViewAreaItemId));
						customizableAdd.Actions.Add(RuleHelper.TransferData(RuleType.Form, formId, PostSaveInstanceIDMappings(panels, primaryViewAreaItemId)));
						// Only the first matching OnClick event per child is changed.
						break;
					}
				}
			}
		}

		protected Event ValidateSecondaryRowRequired(Guid formId, string formName, EventCollection events, AreaCollection areas, Guid formFooterAreaGuid, IntermediateView iView)
		{
			Event formruleValidateSecondaryRequired = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Validate " + iView.ObjectName + " Required", formName, formId);
			events.Add(formruleValidateSecondaryRequired);
			Handler customizableRequiredCheck = RuleHelper.NewIfHandler(RuleType.Form);
			formruleValidateSecondaryRequired.Handlers.Add(customizableRequiredCheck);

			// The comparison is between the hidden row-count label and the SmartObject's
			// RowsRequired value, compared as numbers.
			customizableRequiredCheck.Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.Form, new LessThan(RuleHelper.FormViewPropertyExpression(new PropertyExpression(PropertyExpressionSourceType.Control, iView.ControlDefinitionIds["hidden RowCount Data Label"].ToString(), ExpressionType.Number), GetAreaItem(areas, iView.Guid).Guid), RuleHelper.StringValueExpression(iView.ISmartObject.RowsRequired.ToString()))));

			SourceMapping errorMessageMapping = RuleHelper.CreateValueSourceMapping(string.Format("<b>Minimum Record Count For {1}</b><br><i>{1} Items - </i>This view requires at least one {1} item.<br><br>", formFooterAreaGuid, iView.ISmartObject.FriendlyName));
			customizableRequiredCheck.Actions.Add(RuleHelper.TransferData(RuleType.Form, formId, CreateValidationMapping(formFooterAreaGuid, errorMessageMapping)));
			return formruleValidateSecondaryRequired;
		}

		protected List<IntermediateView> AddPrimaryAndSecondaryViews(ViewSubType primaryType, ViewSubType secondaryType, int index, Form generatedForm)
		{
			List<IntermediateView> parentViews = new List<IntermediateView>();
			parentViews.Add(hm.GetView(primaryType, hm.FamilyTree.Name));
			foreach (ChildNode curChild in hm.FamilyTree.Children)
			{
				parentViews.Add(hm.GetView(secondaryType, curChild.Name));
			}
			// Tab positions run in sequence from index, with the primary view first and then one
			// view per child. For example, index 2 with two children places the views at 2, 3 and
			// 4.
			int viewCount = index;
			foreach (IntermediateView curView in parentViews)
			{
				AddViewToFormTab(curView.FriendlyName + " Detail", true, true, viewCount++, curView.Guid, generatedForm.Panels[0], generatedForm.Guid, generatedForm.Name, generatedForm.Controls, generatedForm.Events);
			}
			return parentViews;
		}
	}
}
