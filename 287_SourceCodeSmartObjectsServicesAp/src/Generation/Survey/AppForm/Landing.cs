/*
 * Builds the survey owner's landing form: the constructor describes the form and registers it with
 * the owner app component. Create then generates the form with the navigation bar as ownership
 * view and lays out an active list, a worklist control and a completed list, followed by the
 * worklist and load rules. Update reloads the stored definition, finds the completed list's
 * GetList load action, and swaps it for a filtered copy. It then adds a refresh-lists rule. Update
 * relies on _areaItemIdCompleted, which only Create sets, so Create must run first on the same
 * instance.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Resources = SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Resources;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
	internal class Landing : FormBase
	{
		/// <summary>
		/// Area item id of the completed-surveys list, returned by AddViewToFormTab in Create;
		/// Update uses it both to locate that list's load event and as the target of the new filter
		/// and mappings.
		/// </summary>
		private Guid _areaItemIdCompleted;

		internal Landing (AppCreator appCreator) : base (appCreator)
		{
			// ObjectName must be set before SystemName and FriendlyName, since both are formatted
			// from it and the app.
			_iForm.Guid          = _iApp.LandingFormId;
			_iForm.FormType      = FormType.Landing;
			_iForm.ObjectName    = "Landing";
			_iForm.SystemName    = IntermediateForm.FormatSystemName (_iApp, _iForm.ObjectName);
			_iForm.FriendlyName  = IntermediateForm.FormatDisplayName (_iApp, _iForm.FriendlyObjectName);
			_iForm.Category      = _iApp.FormatCategory (CategoryType.Forms, CategoryType.Owner);
			_iForm.ClassType     = GetType ();
			_iForm.RegisteredFormTypeId = Constants.FormTypeIdLanding;
			_iApp.GetAppComponent(AppComponentType.AppSurveyOwner).IntermediateForms.Add (_iForm);
		}

		public override void Create ()
		{
			#region Prepare

			IntermediateAppComponent iComponent = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);
			IntermediateObject       iView      = _iApp.GetFrameworkObject (FrameworkType.NavigationBar);
			FormDefinition                      = Generate (_iForm.SystemName, _iForm.FriendlyName, new Guid[] {iView.Guid}, false); // Ownership view = [NavigationBar]

			// Parameters
			AddParameter (FormDefinition, "ApplicationTypeID", ParameterDataType.String, "");
					
			#endregion

			#region Worklist Section

			// Area ids are taken with post-increment starting at 2, so the active list gets 2, the
			// worklist 3 and the completed list 4.
			int areaId = 2;
			IntermediateView comp_sView = _iApp.GetView (ViewSubType.ListLanding, _iForm.ObjectName);
			// Both lists use the same ListLanding view and differ only by title and area item id;
			// activeViewAreaId is used later to show the btnInvite control on that instance.
			Guid activeViewAreaId = AddViewToFormTab (Resources.Messages.Form_Landing_ActiveLandingListTitle, DisplayNote.True, true, areaId++, comp_sView.Guid, FormDefinition.Panels [0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
			
			// Control - [Worklist]
			Control worklist = ControlCreator.CreateWorklist (areaId++, _iApp.Workflow.SystemName, FormDefinition.Panels [0].Areas, FormDefinition.Controls);

			_areaItemIdCompleted = AddViewToFormTab (Resources.Messages.Form_Landing_CompletedLandingListTitle, DisplayNote.True, true, areaId++, comp_sView.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

			// Worklist Rules
			AddWorklistRules (worklist.Guid, FormDefinition);

			// Load Rule
			Event formLoadWithFramework = FormruleLoadWithFramework(FormType.Landing, true, FormDefinition);
			// The detail text is the Form_Landing_Detail resource with the app display name
			// formatted in, attached to the framework load rule.
			StoreFormTitleDetail(_iApp.DisplayName, string.Format(Base.Resources.Messages.Form_Landing_Detail, _iApp.DisplayName), _iForm.ObjectName, FormDefinition.Name, formLoadWithFramework);

			// Active Landing Form - Show/Hide Invite button
			RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, formLoadWithFramework).Actions.Add(RuleHelper.ShowOrHideControl(comp_sView.Guid, true, comp_sView.ControlDefinitionIds["btnInvite"], activeViewAreaId));

			#endregion
		}

		public override void Update()
		{
			IntermediateView comp_sView = _iApp.GetView(ViewSubType.ListLanding, _iForm.ObjectName);

			// Replaces the in-memory definition with the one stored by the forms manager under the
			// same Guid, so the changes below are made on the saved form.
			FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));

			// Matches the event bound to the completed list area that has an action whose Method
			// property is "GetList".
			Event wlLoad = FormDefinition.Events.Cast<Event>().FirstOrDefault(ev => ev.InstanceGuid == _areaItemIdCompleted && ev.Handlers.Cast<Handler> ().Any(h => h.Actions.Cast<Action>().Any(a => a.Properties.Cast<Property> ().Any(p => p.Name == "Method" && p.Value == "GetList"))));

			// The method name and view id are read from the first action of the first handler,
			// which is taken to be the GetList action.
			string method = wlLoad.Handlers [0].Actions [0].Properties ["Method"];
			Guid viewId = Guid.Parse(wlLoad.Handlers [0].Actions [0].Properties ["ViewID"]);
			Action getFilteredList = RuleHelper.ExecuteInternalMethod (RuleType.Form, method, viewId, _areaItemIdCompleted);

			// Filter View
			RuleHelper.SetListMethodFilterProperty(getFilteredList.Properties, true, new IsNotBlank (RuleHelper.FormViewPropertyExpression(new PropertyExpression (PropertyExpressionSourceType.View, comp_sView.FieldDefinitionIds ["CompletedOn"].ToString (), ExpressionType.Field), _areaItemIdCompleted)));
			// Copies the original Order property so the filtered list keeps the same sort.
			getFilteredList.Properties.Add("Order", wlLoad.Handlers [0].Actions [0].Properties["Order"]);

			// Mappings
			getFilteredList.Parameters.Add(RuleHelper.CreateValueMapping (MappingTargetType.View, "IsSubmitted", _areaItemIdCompleted, "Yes"));
			// Passes the current user's fully qualified name as CreatedByUniqueName, alongside
			// IsSubmitted = "Yes", to the filtered list call.
			getFilteredList.Parameters.Add(RuleHelper.CreateBasicMapping (MappingTargetType.View, "CreatedByUniqueName", _areaItemIdCompleted, MappingSourceType.SystemVariable, SystemVariable.CurrentUserFQN.ToString ()));
			// The IsDeleted = "No" mapping is added only when IsDeletePhysical is false.
			if (!_iApp.IsDeletePhysical)
			{
				getFilteredList.Parameters.Add(RuleHelper.CreateValueMapping (MappingTargetType.View, "IsDeleted", _areaItemIdCompleted, "No"));
			}
			
			// Replace the original list load action with the filtered one
			wlLoad.Handlers [0].Actions [0].IsEnabled = false;
			// The original action is kept in the handler but disabled; the filtered action is
			// appended after it in the same handler.
			wlLoad.Handlers [0].Actions [0].IsInherited = false;
			wlLoad.Handlers [0].Actions.Add(getFilteredList);

			// Refresh lists rule on a hidden grid control
			Event refreshLists = FormruleRefreshLists (ControlCreator.CreateGridControl ("Hidden Control Table", 4,1 ,FormDefinition.Controls, FormDefinition.Panels [0].Areas), _iApp, FormDefinition);
			FormDefinition.Events.Add(refreshLists);
		}
	}
}
