/*
 * Generates the definition of a single survey page on which a participant answers questions, in
 * either an editable or a read-only form, built over the Response SmartObject. Create first builds
 * the base view, then adds the question controls for this page's slice of questions. It then adds
 * view rules for each question that load the question text, fill option lists, toggle the "Other"
 * text area and read or write the participant's response. Finally it chains these rules under one
 * Load rule that the Init event runs, and in editable mode under one Save rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
	class ParticipantResponse : ItemViewBase
	{
		/// <summary>
		/// Selects the read-only variant: it changes the names and view type, and it leaves out
		/// participant creation, required-border styling and every save rule.
		/// </summary>
		protected bool _isReadOnly;
		/// <summary>
		/// Page number used only to make the display and system names of each generated page
		/// unique.
		/// </summary>
		protected int _pageNumber;
		/// <summary>
		/// Index of the first question shown on this page; it is matched against question.index and
		/// used in every per-question control name.
		/// </summary>
		protected int _questionIndex;

		internal ParticipantResponse(AppCreator appCreator, bool isReadonly, int pageNumber, int questionIndex)
			: base(appCreator)
		{
			_isReadOnly = isReadonly;
			_pageNumber = pageNumber;
			_questionIndex = questionIndex;
		}

		/// <summary>
		/// Builds ViewDefinition and the intermediate view record step by step; the rules added
		/// here refer to each other by DefinitionGuid, so a rule must exist before another rule
		/// executes it.
		/// </summary>
		public override void Create()
		{
			var iResponse = _iApp.GetSmartObjectByObjectName("Response");
			// Prefixes the app's display name only when it differs from the Response SmartObject's
			// friendly name. For example, "Staff Survey" over a Response object named "Response"
			// gives "Staff Survey Read Only Participant Response 2 View" for read-only page 2.
			var context = _iApp.DisplayName != iResponse.FriendlyName ? _iApp.DisplayName + " " : "";
			var displayName = context + (_isReadOnly ? "Read Only " : "") + "Participant Response " + _pageNumber + " View";
			// For page 2 this yields "ParticipantResponse2" or "ParticipantResponse2Readonly", so
			// the two variants of one page get distinct system and grouped names.
			var systemName = "ParticipantResponse" + _pageNumber + (_isReadOnly ? "Readonly" : "");
			var groupedName = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView." + systemName;

			#region Create View - base
			var viewGenerator = new ViewGenerator();
			OptInProperties(viewGenerator, iResponse, new[] { iResponse.IDColumn });
			ViewDefinition = GenerateView(viewGenerator, displayName, groupedName, iResponse.SystemName);
			var viewType = AppComponentType.AppSurveyParticipant;

			var iView = CreateIntermediateView(ViewDefinition, viewType);
			// The ParticipantID view parameter is the key that later rules read and write: the
			// participant lookup fills it, and the response GetList and Create mappings consume
			// it.
			iView.ParameterDefinitionIds.Add("ParticipantID", ViewDefinition.Parameters.Add("ParticipantID", ParameterDataType.Integer, "").Guid);
			StoreDetails(ViewDefinition, iView, viewType, iResponse, !_isReadOnly ? ViewType.TableDetailEdit : ViewType.Table, !_isReadOnly ? ViewSubType.Edit : ViewSubType.View, groupedName);
			iView.ObjectName = systemName;
			#endregion

			var iOption = _iApp.GetSmartObjectByObjectName("QuestionOption");
			// Caps the page at QuestionsPerPage or at the questions remaining, whichever is
			// smaller. For example, with 10 questions, 5 per page and _questionIndex 9, Min(5, 10
			// - 9 + 1) gives 2, so questions 9 and 10 are rendered.
			var pageItems = Math.Min(_iApp.QuestionsPerPage, _iApp.Questions.Count - _questionIndex + 1);
			SetUpSurveyQuestions(_questionIndex, pageItems, _isReadOnly, ViewDefinition.Controls, ViewDefinition.Events, ViewDefinition.Canvas, ViewDefinition.Sources);

			var iQuestion = _iApp.GetSmartObjectByObjectName("Question");
			var iParticipant = _iApp.GetSmartObjectByObjectName("Participant");
			var loadQuestionsEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load Questions", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(loadQuestionsEvent);
			var loadQuestionsIndex = 0;
			var loadParticipantEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load Participant", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(loadParticipantEvent);
			// When no ParticipantID was passed in, the rule first looks up an existing participant
			// for this survey instance (InstanceID) and the current user, and copies its
			// ParticipantID into the parameter.
			var ifParticpantIdNotSpecified = loadParticipantEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			loadParticipantEvent.Handlers[ifParticpantIdNotSpecified].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, "ParticipantID"));
			loadParticipantEvent.Handlers[ifParticpantIdNotSpecified].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", iParticipant.Guid, new List<Mapping>{
				RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.Parameter, "InstanceID"),
				RuleHelper.CreateBasicMapping(MappingTargetType.Property, "UniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString())
			}, new List<Mapping>
			{
				RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ParticipantID", MappingSourceType.Property, "ParticipantID")
			}));
			// The second handler repeats the same "not specified" test, so a new participant is
			// created only if the lookup above found none; this order prevents a duplicate
			// participant record per user and instance. Read-only views never create one.
			if (!_isReadOnly)
			{
				ifParticpantIdNotSpecified = loadParticipantEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
				loadParticipantEvent.Handlers[ifParticpantIdNotSpecified].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, "ParticipantID"));
				loadParticipantEvent.Handlers[ifParticpantIdNotSpecified].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Create", iParticipant.Guid, new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.Parameter, "InstanceID"),
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "UniqueName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString()),
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "DisplayName", MappingSourceType.SystemVariable, SystemVariable.CurrentUserDisplayName.ToString()),
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "Email", MappingSourceType.SystemVariable, SystemVariable.CurrentUserEmail.ToString()),
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "FirstAccessedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString()),
					RuleHelper.CreateValueMapping(MappingTargetType.Property, "LastFormSaved", "0")
				}, new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, "ParticipantID", MappingSourceType.Property, "ParticipantID")
				}));
			}

			// This rule is only added to the view at the end of Create, and only if some question
			// on the page has an "Other" text area.
			var setOtherVisibilityEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Set Other Visibility", ViewDefinition.Name, ViewDefinition.Guid);
			var viewResponsesEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load Participant Responses", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(viewResponsesEvent);
			// One conditionless handler collects a response GetList for every question, so a
			// single rule loads all answers on the page.
			var viewResponsesIndex = viewResponsesEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// Collects the DefinitionGuid of each per-question save rule so that the combined Save
			// rule can run them in question order.
			var saveHandlerIds = new List<Guid>();
			for (var i = 0; i < pageItems; i++)
			{
				var rqIndex = _questionIndex + i;
				var question = _iApp.Questions.FirstOrDefault(q => q.index == rqIndex);
				// These hidden labels hold the question's ID (Q..ID) and, once an answer exists,
				// the response's ID (RQ..ID); the save rules below choose between updating and
				// creating based on the RQ label.
				var rqGuid = RuleHelper.GetControl("hidden Q" + rqIndex + "ID Data Label", ViewDefinition.Controls);
				var rqrGuid = RuleHelper.GetControl("hidden RQ" + rqIndex + "ID Data Label", ViewDefinition.Controls);
				var displayQuestion = RuleHelper.GetControl("Q" + rqIndex + "Q Data Label", ViewDefinition.Controls);
				iView.ControlDefinitionIds.Add(displayQuestion.Name, displayQuestion.Guid);
				var otherTextArea = RuleHelper.GetControl("Q" + rqIndex + "R Other Text Area", ViewDefinition.Controls);
				if (otherTextArea != null)
					iView.ControlDefinitionIds.Add(otherTextArea.Name, otherTextArea.Guid);
				// The answer input is the first control whose name contains "Q{n}R" but that is
				// not the Other text area; its type drives the list-population switch, and its
				// DataType drives the response property.
				var question1 = ViewDefinition.Controls.Cast<Control>().FirstOrDefault(c => c.Name.Contains("Q" + rqIndex + "R") && !c.Name.Contains("Other Text Area"));
				var hint = RuleHelper.GetControl("Q" + rqIndex + "D Data Label", ViewDefinition.Controls);
				if (question.isRequired)
					iView.RequiredControlIds.Add(question1.Name, question1.Guid);
				// Attachment-type answers (File or Image) are read and saved through the
				// "Attachment" property, and all other answers through "QuestionResponse"; ct is
				// reused in the load, save and create mappings.
				var ct = question1.Properties.Contains("DataType") && ((question1.Properties["DataType"] == "File") || (question1.Properties["DataType"] == "Image")) ? "Attachment" : "QuestionResponse";

				var hd = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, loadQuestionsEvent);
				loadQuestionsIndex = loadQuestionsEvent.Handlers.IndexOf(hd);
				// Loads the question by its ID from the hidden label and writes its Detail text
				// into the question label and its Description into the hint label.
				loadQuestionsEvent.Handlers[loadQuestionsIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Load", iQuestion.Guid, new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, iQuestion.IDColumn, MappingSourceType.ControlValue, rqGuid.Guid.ToString()),
				}, new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Control, displayQuestion.Guid.ToString(), MappingSourceType.Property, "Detail"),
					RuleHelper.CreateBasicMapping(MappingTargetType.Control, hint.Guid.ToString(), MappingSourceType.Property, "Description")
				}));
				// A separate conditional handler shows the hint only when the Load filled a
				// description, so questions without a description show no empty hint.
				loadQuestionsIndex = loadQuestionsEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
				loadQuestionsEvent.Handlers[loadQuestionsIndex].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, hint.Guid));
				loadQuestionsEvent.Handlers[loadQuestionsIndex].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, hint.Guid));

				switch (question1.Type)
				{
					case "DropDown":
					case "MultiSelectCheckBox":
					case "RadioButtonList":
						// Options are populated only when subType is not False. The filter uses
						// the question ID plus the IsDeleted mapping, and options are ordered by
						// SortBy ascending.
						if (question.subType != QuestionSubType.False)
						{
							var populateAction = RuleHelper.PopulateListControl(RuleType.View, question1.Guid, "GetList", iOption.Guid, ViewDefinition.Guid, new List<Mapping>
							{
								RuleHelper.CreateBasicMapping(MappingTargetType.Property, "QuestionID", MappingSourceType.ControlValue, rqGuid.Guid.ToString()),
								RuleHelper.CreateIsDeletedMapping()
							}, new List<Mapping>
							{
								RuleHelper.CreateBasicMapping(MappingTargetType.Control, question1.Guid.ToString(), MappingSourceType.SmartObjectProperty, iOption.Guid.ToString())
							});
							RuleHelper.SortBy(populateAction.Properties, PropertyExpressionSourceType.Parameter, "SortBy", SortDirection.Ascending);
							// The index is looked up again because a conditional hint handler was
							// just appended; the option population is placed in the last handler
							// that has no condition rather than inside the hint's condition.
							loadQuestionsIndex = loadQuestionsEvent.Handlers.IndexOf(RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, loadQuestionsEvent));
							loadQuestionsEvent.Handlers[loadQuestionsIndex].Actions.Add(populateAction);
						}

						break;

				}

				// By default the Other text area is shown when the answer control itself has the
				// value "Other"; if a hidden "Is Other Selected" label exists, the test switches
				// to that label equalling "Yes".
				var control = question1;
				var value = "Other";
				if (otherTextArea != null)
				{
					if (!_isReadOnly)
						ViewBase.StyleRequiredBorder(RuleHelper.GetDefaultStyle(otherTextArea.Styles));
					var isOtherId = RuleHelper.GetControl("hidden Q" + rqIndex + " Is Other Selected Data Label", ViewDefinition.Controls);
					var handler = 0;
					if (isOtherId != null)
					{
						iView.ControlDefinitionIds.Add(isOtherId.Name, isOtherId.Guid);
						// The visibility rule first resets the label to "No", then loops over each
						// checked item of the answer control and sets "Yes" when that item's
						// IsSystemOther field is "Yes". This covers multi-select answers, where
						// one value cannot be compared directly.
						handler = setOtherVisibilityEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
						setOtherVisibilityEvent.Handlers[handler].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Control, isOtherId.Guid.ToString(), "No")));
						handler = setOtherVisibilityEvent.Handlers.Add(RuleHelper.NewForEachHandler(RuleType.View, ViewDefinition.Guid, question1.Guid, "Checked"));
						setOtherVisibilityEvent.Handlers[handler].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new Equals(new PropertyExpression(PropertyExpressionSourceType.Control, RuleHelper.GetField("IsSystemOther", question1.Guid, ViewDefinition.Sources).Guid.ToString()), RuleHelper.StringValueExpression("Yes"))));
						setOtherVisibilityEvent.Handlers[handler].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Control, isOtherId.Guid.ToString(), "Yes")));
						control = isOtherId;
						value = "Yes";
					}

					// The show and hide handlers use opposite conditions on the same control and
					// value, so exactly one of them applies each time the rule runs.
					handler = setOtherVisibilityEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
					setOtherVisibilityEvent.Handlers[handler].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, control.Guid, value));
					setOtherVisibilityEvent.Handlers[handler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, otherTextArea.Guid));
					handler = setOtherVisibilityEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
					setOtherVisibilityEvent.Handlers[handler].Conditions.Add(RuleHelper.IfControlNotSpecificValue(RuleType.View, RuleType.View, control.Guid, value));
					setOtherVisibilityEvent.Handlers[handler].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, otherTextArea.Guid));
					// Changing the answer control re-runs the shared visibility rule, so the text
					// area follows the selection while the user edits.
					var whenXEvent = RuleHelper.WhenXIsChanged(RuleType.View, "When " + question1.Name + " is Changed", RuleType.View, ViewDefinition.Name, EventSourceType.Control, question1.Guid);
					ViewDefinition.Events.Add(whenXEvent);
					var otherHandlerId = whenXEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
					whenXEvent.Handlers[otherHandlerId].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, setOtherVisibilityEvent.DefinitionGuid));
				}

				// The response load writes the stored answer back into the input control and the
				// response ID into the hidden RQ label, along with AdditionalDetail when the
				// question has an Other text area.
				var responseResults = new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Control, question1.Guid.ToString(), MappingSourceType.Property, ct),
					RuleHelper.CreateBasicMapping(MappingTargetType.Control, rqrGuid.Guid.ToString(), MappingSourceType.Property, "ResponseID")
				};
				if (otherTextArea != null)
				{
					responseResults.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Control, otherTextArea.Guid.ToString(), MappingSourceType.Property, "AdditionalDetail"));
				}

				viewResponsesEvent.Handlers[viewResponsesIndex].Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", iResponse.Guid, new List<Mapping>
				{
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "QuestionID", MappingSourceType.ControlValue, rqGuid.Guid.ToString()),
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "ParticipantID", MappingSourceType.Parameter, "ParticipantID"),
					RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.Parameter, "InstanceID")
				}, responseResults));
				if (!_isReadOnly)
				{
					// Each question gets its own save rule, named "viewrule Save Q{n}", which is
					// run later from the combined Save rule.
					var @event = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save Q" + rqIndex, ViewDefinition.Name, ViewDefinition.Guid);
					ViewDefinition.Events.Add(@event);
					saveHandlerIds.Add(@event.DefinitionGuid);
					var index = 0;
					// Clears the Other text when Other is not selected, so stale detail text is
					// not saved with a different answer.
					if (otherTextArea != null)
					{
						index = @event.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
						@event.Handlers[index].Conditions.Add(RuleHelper.IfControlNotSpecificValue(RuleType.View, RuleType.View, control.Guid, value));
						@event.Handlers[index].Actions.Add(RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid, RuleHelper.CreateValueMapping(MappingTargetType.Control, otherTextArea.Guid.ToString(), string.Empty)));
					}

					// An existing response (RQ label filled) is updated through the view's Save
					// method, keyed on the Response ID column.
					index = @event.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
					@event.Handlers[index].Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, rqrGuid.Guid));
					var executeSave = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save", ViewDefinition.Guid);
					executeSave.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, iResponse.IDColumn, MappingSourceType.ControlValue, rqrGuid.Guid.ToString()));
					executeSave.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, ct, MappingSourceType.ControlValue, question1.Guid.ToString()));
					if (otherTextArea != null)
					{
						executeSave.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "AdditionalDetail", MappingSourceType.ControlValue, otherTextArea.Guid.ToString()));
					}

					@event.Handlers[index].Actions.Add(executeSave);
					// With no response ID yet, a new Response is created for this question,
					// participant and instance.
					index = @event.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
					@event.Handlers[index].Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View, rqrGuid.Guid));
					var executeCreate = RuleHelper.ExecuteInternalMethod(RuleType.View, "Create", ViewDefinition.Guid);
					executeCreate.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "QuestionID", MappingSourceType.ControlValue, rqGuid.Guid.ToString()));
					executeCreate.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "ParticipantID", MappingSourceType.Parameter, "ParticipantID"));
					executeCreate.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.Parameter, "InstanceID"));
					executeCreate.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, ct, MappingSourceType.ControlValue, question1.Guid.ToString()));
					if (otherTextArea != null)
					{
						executeCreate.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, "AdditionalDetail", MappingSourceType.ControlValue, otherTextArea.Guid.ToString()));
					}

					@event.Handlers[index].Actions.Add(executeCreate);
					// The new Response ID is written back into the RQ label, so a second save on
					// the same page updates this record instead of creating another one.
					executeCreate.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Control, rqrGuid.Guid.ToString(), MappingSourceType.Property, iResponse.IDColumn));
				}
			}
			// The visibility rule is registered only when at least one handler exists, and it also
			// runs after responses load, so the text areas match the saved answers.
			if (setOtherVisibilityEvent.Handlers.Count > 0)
			{
				ViewDefinition.Events.Add(setOtherVisibilityEvent);
				viewResponsesEvent.Handlers[viewResponsesIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, setOtherVisibilityEvent.DefinitionGuid));
			}

			if (!_isReadOnly)
			{
				var saveEvent1 = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);
				ViewDefinition.Events.Add(saveEvent1);
				// The combined Save rule is registered on the intermediate view under "viewrule
				// Save", and its single handler runs every per-question save rule in order.
				iView.EventDefinitionIds.Add("viewrule Save", saveEvent1.DefinitionGuid);
				var saveHandlerId = saveEvent1.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
				foreach (var saveHandlerId1 in saveHandlerIds)
				{
					saveEvent1.Handlers[saveHandlerId].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, saveHandlerId1));
				}
			}

			// The Load rule runs questions, then participant, then responses; the response GetList
			// needs the ParticipantID that the participant rule sets, so this order matters.
			var loadEvent1 = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
			ViewDefinition.Events.Add(loadEvent1);
			var loadEventHandler = loadEvent1.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			loadEvent1.Handlers[loadEventHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadQuestionsEvent.DefinitionGuid));
			loadEvent1.Handlers[loadEventHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadParticipantEvent.DefinitionGuid));
			loadEvent1.Handlers[loadEventHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewResponsesEvent.DefinitionGuid));
			var initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
			// Existing Init handlers are cleared, so Init does nothing but run the Load rule.
			initEvent.Handlers.Clear();
			var initHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, initEvent);
			initHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadEvent1.DefinitionGuid));


			ViewDefinition.Events.Add(ItemViewBase.AddItemViewruleCheckState(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Controls, loadEvent1));
			// The validation group is built from the view's validation controls and the answer
			// controls collected for required questions.
			iView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), iView.RequiredControlIds);
			if (_isReadOnly)
				ApplyStandards(true, _isReadOnly, ViewDefinition, iView);
			// Adjusts control properties by type: text areas get 6 rows, visible data labels wrap
			// at full width, and text boxes are capped at 100 characters. Hidden data labels and
			// all other control types are left untouched.
			foreach (Control control1 in ViewDefinition.Controls)
			{
				var controlType = control1.Type;
				switch (controlType)
				{
					case "TextArea":
						RuleHelper.OverwriteProperty("Rows", "6", control1.Properties);
						break;
					case "DataLabel":
						if (control1.Properties.Cast<Property>().Any(prop => prop.Name == "IsVisible") && control1.Properties["IsVisible"] == "false") continue;
						RuleHelper.OverwriteProperty("WrapText", "true", control1.Properties);
						RuleHelper.OverwriteProperty("Width", "100%", control1.Properties);
						break;
					case "TextBox":
						RuleHelper.OverwriteProperty("MaxLength", "100", control1.Properties);
						break;
					default:
						continue;
				}
			}
			// Runs after all rules are built, so that controls still lacking an on-change event
			// receive one.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
			_iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Participant);
		}
	}
}
