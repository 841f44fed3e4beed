/*
 * Generates a collaborative list app. It reads three settings from the app's XML details, creates
 * the app's SmartObjects and seeds the AuthorizationLevel SmartObject with one default row per
 * access level. It then deploys the app's forms and views in a fixed dependency order. Several
 * artifacts are deployed new early and only updated and redeployed near the end, once the views
 * they link to exist. The two rule builders load the list's default level and the current user's
 * level into hidden labels at run time, then use those values to show buttons, set "Yes" for
 * adding, or mark the view Denied. DefaultAccessLevel links parsing to seeding, because it decides
 * which level row is flagged as the list default that those rules fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.AppForm;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.ListView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm;
using SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ListView;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration
{
	/// <summary>
	/// AddCollaborationAuthorization looks up the UserAuthorization and AuthorizationLevel
	/// SmartObjects by name, so both must already exist in this app's SmartObjects by the time it
	/// runs.
	/// </summary>
	class CollaborationApp : IntermediateApp
	{
		/// <summary>
		/// Set from the startWorkflowOn detail; nothing else in this class reads it.
		/// </summary>
		public StartWorkflowOn StartWorkflowOn;
		/// <summary>
		/// Set from the showPendingRecords detail; nothing else in this class reads it.
		/// </summary>
		public PendingRecords ShowPendingRecords;
		/// <summary>
		/// Guid of the AccessRight level that CreateSmartObjects marks with IsListDefault = "Yes";
		/// it is set from the accessRights detail.
		/// </summary>
		public Guid DefaultAccessLevel;

		/// <summary>
		/// Only the inherited type identity is set here, so the three fields keep their default
		/// values until ParseAppSpecificDetails runs.
		/// </summary>
		public CollaborationApp()
		{
			AppTypeDisplayName = "Create and Edit Lists";
			ApplicationTypeId = Constants.DataListAppTypeID;
		}

		/// <summary>
		/// Walks every detail of the loaded xmlApp and matches it by name. Names other than the
		/// three handled below are ignored. If a name repeats, the last match wins because each
		/// match overwrites the field.
		/// </summary>
		public override void ParseAppSpecificDetails(XmlAppObject xmlAppObject)
		{
			//get details specific to this app
			foreach (var detail in xmlApp.detail.details)
			{
				switch (detail.name)
				{
					case "startWorkflowOn":
						// Enum.Parse is case-sensitive here and accepts a member name or a number.
						// Any other text throws ArgumentException, which stops the rest of the
						// details from being read.
						StartWorkflowOn = (StartWorkflowOn)Enum.Parse(typeof(StartWorkflowOn), detail.text);
						break;
					case "showPendingRecords":
						ShowPendingRecords = (PendingRecords)Enum.Parse(typeof(PendingRecords), detail.text);
						break;
					case "accessRights":
						// Guid.Parse throws FormatException when the text is not a GUID; the
						// parsed value is later compared with each AccessRight level's Guid.
						DefaultAccessLevel = Guid.Parse(detail.text);
						break;
				}
			}
		}

		/// <summary>
		/// The order matters. Schema and app-specific SmartObjects are created first, so the
		/// primary component's SmartObject can be picked as HeaderSmartObject before the base pass.
		/// Standard SmartObjects come next, and the AuthorizationLevel lookup runs only after all
		/// creation calls and the dispose.
		/// </summary>
		public override void CreateSmartObjects(AppCreator appCreator)
		{
			// One creator serves all three creation calls and is disposed right after the last
			// one, before the default rows are built.
			var soCreator = new SmartObjectCreator(appCreator);
			soCreator.CreateSchemaIntermediateSmartObjects(this, xmlApp);
			soCreator.CreateAppSpecificSmartObjects(this);

			// HeaderSmartObject is assigned before base.CreateSmartObjects runs, so it is already
			// set during the base pass.
			HeaderSmartObject = GetSmartObjectByType(AppComponentType.AppPrimary);
			base.CreateSmartObjects(appCreator);

			soCreator.CreateStandardSmartObjects(this);
			soCreator.Dispose();

			//Setup default values:
			var authSO = GetSmartObjectByObjectName("AuthorizationLevel");
			// Adds one default row per level in AccessRight.Levels. Worked case: with three levels
			// A, B and C and DefaultAccessLevel equal to B's Guid, the rows get IsListDefault No,
			// Yes, No. Both rule builders later fetch the row with IsListDefault = Yes to learn
			// the list's default level.
			foreach (AccessRight ar in AccessRight.Levels)
			{
				var defaultValue = new List<XmlValue>();
				// Each row is keyed by the level's Guid in string form. The hidden-label checks in
				// the rule builders compare against these same AccessRight Guid strings.
				defaultValue.Add(new XmlValue { name = authSO.IDColumn, text = ar.Guid.ToString() });
				defaultValue.Add(new XmlValue { name = "Title", text = ar.Title });
				defaultValue.Add(new XmlValue { name = "SortBy", text = ar.SortBy.ToString() });
				defaultValue.Add(new XmlValue { name = "Description", text = ar.Description });
				defaultValue.Add(new XmlValue { name = "IsListDefault", text = DefaultAccessLevel == ar.Guid ? "Yes" : "No" });
				// ValidForUser is "No" only for the UserSpecific level and "Yes" for every other
				// level.
				defaultValue.Add(new XmlValue { name = "ValidForUser", text = ar.Guid == AccessRight.UserSpecific.Guid ? "No" : "Yes" });
				authSO.DefaultValues.Add(defaultValue);
			}

			PopulateLookupDefaultValues();
		}

		/// <summary>
		/// Artifacts that others link to are deployed first. The landing form, submit form, app
		/// update form and item view navigation bar are built early but only finalized, by
		/// DeployWithUpdate or by Update plus Deploy, once what they reference exists.
		/// Workflow-only artifacts are skipped when Workflow is null.
		/// </summary>
		public override void CreateFormsAndViews(AppCreator appCreator)
		{
			// Constructed here but deployed only further down, after the Landing, LandingDraft and
			// LandingPending list views that may be created.
			var landingForm = new AppForm.Landing(appCreator);
			//landing form and workitemview are deployed without update so that we dont lose any customisations after each new deployment. Both have to be deployed before updated as they link to each other.
			var itemViewForm = new Base.ItemView.FormBehaviour(appCreator);
			itemViewForm.DeployNew();

			// Deployed new now and updated and redeployed as the very last step of this method.
			var itemViewNavBar = new ItemView.NavigationBar(appCreator);
			itemViewNavBar.DeployNew();

			// These access and settings views come before anything that references them. The later
			// Update calls on submitForm and appUpdateForm rely on them being in place.
			new ListView.AuthorizationLevel(appCreator).DeployNew();
			new ListView.UserAuthorization(appCreator).DeployNew();
			new Base.ListView.Administrator(appCreator).DeployNew();
			new Base.ListView.AppSetting(appCreator).DeployNew();

			CreateLookupEditableListViews(appCreator);

			// The status bar, the design-time step list views and the runtime step item views
			// exist only for apps with a workflow.
			if (Workflow != null)
			{
				new Base.ItemView.StatusBar(appCreator).DeployNew();
				
				CreateWorkflowStepEditableListViews(appCreator);
				CreateRuntimeWorkflowStepItemViews(appCreator);
			}

			// The primary component gets editable and read-only item views and read-only forms,
			// but no update forms, delete views or list views.
			var iAppComponent = GetAppComponent(AppComponentType.AppPrimary);
			CreateItemViews(appCreator, iAppComponent);
			CreateReadOnlyItemViews(appCreator, iAppComponent);
			CreateReadOnlyForms(appCreator, iAppComponent);

			// The secondary component gets the full set. CreateDeleteItemViews fetches the
			// secondary component itself, and the single Delete form is deployed right after those
			// delete views.
			var iAppComponent1 = GetAppComponent(AppComponentType.AppSecondary);
			CreateItemViews(appCreator, iAppComponent1);
			CreateDeleteItemViews(appCreator);
			new DataApproval.AppForm.Delete(appCreator).DeployNew();
			// Update forms are built only for views of subtype ItemStandard or ItemPrimary.
			CreateUpdateForms(appCreator, iAppComponent1);
			CreateReadOnlyItemViews(appCreator, iAppComponent1);
			CreateReadOnlyForms(appCreator, iAppComponent1);
			CreateListViews(appCreator, iAppComponent1);
			CreateReadOnlyListViews(appCreator, iAppComponent1);

			new DataApproval.AppForm.AppOverview(appCreator).DeployNew();

			// Deployed new here; its Update and Deploy come later, after the landing form and the
			// Administration form are deployed.
			var submitForm = new AppForm.Submit(appCreator);
			submitForm.DeployNew();

			var appUpdateForm = new AppForm.AppUpdate(appCreator);
			appUpdateForm.DeployNew();
			
			new AppForm.AccessError(appCreator).DeployNew();
			new ListView.Landing(appCreator).DeployNew();
			// The draft landing list view is deployed only when drafts are enabled, and the
			// pending one only when there is a workflow.
			if (IsDraftEnabled)
			{
				new ListView.LandingDraft(appCreator).DeployNew();
			}	

			if (Workflow != null)
			{
				new ListView.LandingPending(appCreator).DeployNew();
			}

			// DeployWithUpdate runs only here, after every landing list view this app gets has
			// been deployed.
			landingForm.DeployWithUpdate();
			new AppForm.Administration(appCreator).DeployNew();

			//submit and appUpdate forms depend on views making dependent primary and secondary UserAuth SOs and UserAuthorization list view
			//The Landing form needs the Appsetting.
			submitForm.Update();
			submitForm.Deploy();

			appUpdateForm.Update();
			appUpdateForm.Deploy();

			if (Workflow != null)
			{
				// Builds one review form per workflow step.
				CreateReviewForms(appCreator);
				// Worked case: OneStepRework always gets a ReviewQuery form. TwoStepRework gets
				// one only when Workflow.Steps has at least one entry. A TwoStepRework with 0
				// steps, or any other workflow type, gets none.
				if (Workflow.WorkflowType == WorkflowType.OneStepRework || (Workflow.WorkflowType == WorkflowType.TwoStepRework && Workflow.Steps.Count > 0))
				{
					new DataApproval.AppForm.ReviewQuery(appCreator).DeployNew();
				}
				new Base.AppForm.ProcessOverview(appCreator).DeployNew();
			}

			// The report dashboard item view is built with an empty list of string arrays.
			new Base.ItemView.ReportDashboard(appCreator, new List<string[]>()).DeployNew();
			new Base.AppForm.ReportDashboard(appCreator).DeployNew();

			// Unlike most artifacts in this method, the deployment configuration item view is
			// deployed with update.
			new ItemView.DeploymentConfiguration(appCreator).DeployWithUpdate();
			new Base.AppForm.Registration(appCreator).DeployNew();

			// Runs last, so every form and view is already deployed when the bar is refreshed.
			itemViewNavBar.Update();
			itemViewNavBar.Deploy();
		}

		/// <summary>
		/// Builds one read-only form per view of subtype ItemStandardReadOnly in the given
		/// component; a component with no such view gets no form.
		/// </summary>
		protected void CreateReadOnlyForms(AppCreator appCreator, IntermediateAppComponent iAppComponent)
		{
			foreach (var view in iAppComponent.IntermediateViews.Where(view => view.ViewSubType == ViewSubType.ItemStandardReadOnly))
			{
				new DataApproval.AppForm.ReadOnly(appCreator, iAppComponent, view).DeployNew();
			}
		}

		/// <summary>
		/// Builds one update form per ItemStandard or ItemPrimary view; read-only views are handled
		/// by CreateReadOnlyForms.
		/// </summary>
		protected void CreateUpdateForms(AppCreator appCreator, IntermediateAppComponent iAppComponent)
		{
			foreach (var view in iAppComponent.IntermediateViews.Where(view => view.ViewSubType == ViewSubType.ItemStandard || view.ViewSubType == ViewSubType.ItemPrimary))
			{
				new DataApproval.AppForm.Update(appCreator, iAppComponent, view).DeployNew();
			}
		}

		/// <summary>
		/// Stage is the zero-based step index, so 2 steps give Review forms for stages 0 and 1.
		/// Workflow is read without a null check, so CreateFormsAndViews calls this only inside its
		/// Workflow != null block.
		/// </summary>
		protected void CreateReviewForms(AppCreator appCreator)
		{
			for (var stage = 0; stage < Workflow.Steps.Count; stage++)
			{
				new AppForm.Review(appCreator, stage).DeployNew();
			}
		}

		/// <summary>
		/// Builds one editable DataApproval item view per intermediate SmartObject of the given
		/// component.
		/// </summary>
		public void CreateItemViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
		{
			foreach (var soIntermediateSmartObject in iAppComponent.IntermediateSmartObjects)
			{
				new DataApproval.ItemView.PrimarySecondary(appCreator, iAppComponent, soIntermediateSmartObject).DeployNew();
			}
		}

		/// <summary>
		/// Read-only counterpart of CreateItemViews, again one view per intermediate SmartObject.
		/// </summary>
		public void CreateReadOnlyItemViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
		{
			foreach (var soIntermediateSmartObject in iAppComponent.IntermediateSmartObjects)
			{
				new DataApproval.ItemView.ReadOnlyPrimarySecondary(appCreator, iAppComponent, soIntermediateSmartObject).DeployNew();
			}
		}

		/// <summary>
		/// Always uses the secondary component, so the primary component gets no delete views.
		/// </summary>
		public void CreateDeleteItemViews(AppCreator appCreator)
		{
			var iAppComponent = GetAppComponent(AppComponentType.AppSecondary);
			foreach (var soIntermediateSmartObject in iAppComponent.IntermediateSmartObjects)
			{
				new DataApproval.ItemView.Delete(appCreator, soIntermediateSmartObject).DeployNew();
			}
		}

		/// <summary>
		/// Takes the first AppWorkflow component, or null if there is none, and passes it on
		/// unchanged. Only steps of type Runtime get an item view. Workflow is dereferenced
		/// directly, so it must be non-null.
		/// </summary>
		public void CreateRuntimeWorkflowStepItemViews(AppCreator appCreator)
		{
			var iAppComponent = AppComponents.FirstOrDefault(iac => iac.AppComponentType == AppComponentType.AppWorkflow);
			foreach (var runtimeStep in Workflow.Steps.Where(s => s.Type == WorkflowStepType.Runtime))
			{
				new Base.ItemView.RuntimeWorkflowStep(appCreator, iAppComponent, runtimeStep).DeployNew();
			}
		}

		/// <summary>
		/// Builds one editable DataApproval list view per intermediate SmartObject of the given
		/// component.
		/// </summary>
		public void CreateListViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
		{
			foreach (var soIntermediateSmartObject in iAppComponent.IntermediateSmartObjects)
			{
				new DataApproval.ListView.PrimarySecondary(appCreator, iAppComponent, soIntermediateSmartObject).DeployNew();
			}
		}

		/// <summary>
		/// Read-only counterpart of CreateListViews, one list view per intermediate SmartObject.
		/// </summary>
		public void CreateReadOnlyListViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
		{
			foreach (var soIntermediateSmartObject in iAppComponent.IntermediateSmartObjects)
			{
				new DataApproval.ListView.ReadOnlyPrimarySecondary(appCreator, iAppComponent, soIntermediateSmartObject).DeployNew();
			}
		}

		/// <summary>
		/// Unlike the runtime method, this one guards against a null workflow and an empty step
		/// list; only DesignTime steps get a list view. The component is fetched before the guard
		/// is checked.
		/// </summary>
		public void CreateWorkflowStepEditableListViews(AppCreator appCreator)
		{
			var iAppComponent = GetAppComponent(AppComponentType.AppWorkflow);
			if ((Workflow != null) && (Workflow.Steps.Count > 0))
			{
				foreach (var designStep in Workflow.Steps.Where(s => s.Type == WorkflowStepType.DesignTime))
				{
					new Base.ListView.WorkflowStep(appCreator, iAppComponent, designStep).DeployNew();
				}
			}
		}

		/// <summary>
		/// Builds one editable lookup list view per SmartObject of the AppLookup component.
		/// </summary>
		public void CreateLookupEditableListViews(AppCreator appCreator)
		{
			var iAppComponent = GetAppComponent(AppComponentType.AppLookup);
			foreach (var soIntermediateSmartObject in iAppComponent.IntermediateSmartObjects)
			{
				new Base.ListView.Lookup(appCreator, iAppComponent, soIntermediateSmartObject).DeployNew();
			}
		}

		/// <summary>
		/// Builds a rule that leaves "No" or writes "Yes" into dlblHiddenUserMayAdd, but does not
		/// attach it to anything. The first handler loads the user's level and the list default
		/// level into two hidden labels, and the second handler compares them. The rule name is the
		/// lower-cased RuleType name plus "rule May User Add", so RuleType.View gives "viewrule May
		/// User Add".
		/// </summary>
		internal Event RuleMayUserAdd(RuleType ruleType, string artifactName, Guid artifactId, IntermediateSmartObject smoUserAuth, IntermediateSmartObject smoAuthLevel, Control dlblHiddenUserAuth, Control dlblHiddenListDefaultAuth, Control dlblHiddenUserMayAdd)
		{
			var ruleName = Enum.GetName(typeof(RuleType), ruleType);
			Event rule = RuleHelper.NewUnboundRule(ruleType, ruleName.ToLower() + "rule May User Add", artifactName, artifactId);

			// Handlers.Add returns the new handler's index, which is how the handler is reached
			// below. No condition is added to this first handler.
			var ifHandler = rule.Handlers.Add(RuleHelper.NewIfHandler(ruleType));

			#region Execute GetList of UserAuth based on username
			var thenUserActions = rule.Handlers[ifHandler].Actions;

			// Filters UserAuthorization records by UniqueName, matched against the current user's
			// fully qualified name.
			var mappingToUserColumnUsingCurrentUserFQN = new List<Mapping>();
			mappingToUserColumnUsingCurrentUserFQN.Add(RuleHelper.CreateBasicMapping(
				MappingTargetType.SmartObjectGetListUsingInputs,
				"UniqueName",
				MappingSourceType.CommonData,
				SystemVariable.CurrentUserFQN.ToString()
				));

			// The level ID on the user's record is read through the AuthorizationLevel ID column
			// name and written into the hidden user-auth label.
			var outputSOToUserAuthIDAfterSelectingUserRecord = new List<Mapping>();
			outputSOToUserAuthIDAfterSelectingUserRecord.Add(RuleHelper.CreateBasicMapping(
					MappingTargetType.HiddenDataLabel,
					dlblHiddenUserAuth.Guid.ToString(),
					MappingSourceType.SmartObjectProperty,
					smoAuthLevel.IDColumn
			));

			thenUserActions.Add(RuleHelper.ExecuteSmartObjectMethod(ruleType, "GetList", smoUserAuth.Guid,
				mappingToUserColumnUsingCurrentUserFQN, outputSOToUserAuthIDAfterSelectingUserRecord
				));
			#endregion

			#region Execute GetList of ListDefault to get ListDefaultAuth
			// Selects the AuthorizationLevel row that CreateSmartObjects seeded with IsListDefault
			// = Yes, which is the level matching DefaultAccessLevel.
			var inputsoListDefault = new List<Mapping>();
			inputsoListDefault.Add(RuleHelper.CreateValueMapping(
				MappingTargetType.SmartObjectGetListUsingInputs,
				"IsListDefault",
				"Yes"
			));

			var outputsoListDefaultAuthID = new List<Mapping>();
			outputsoListDefaultAuthID.Add(RuleHelper.CreateBasicMapping(
					MappingTargetType.HiddenDataLabel,
					dlblHiddenListDefaultAuth.Guid.ToString(),
					MappingSourceType.SmartObjectProperty,
					smoAuthLevel.IDColumn 
			));

			thenUserActions.Add(RuleHelper.ExecuteSmartObjectMethod(ruleType, "GetList", smoAuthLevel.Guid,
				inputsoListDefault,
				outputsoListDefaultAuthID
				));
			#endregion

			#region Rule Else nothing because we Define the value as
			// Sets the hidden label's Text property to "No" when the rule is built. That value
			// stands whenever the second handler's condition fails, because no else branch writes
			// to the label.
			RuleHelper.OverwriteProperty(
			  "Text",
			  "No",
			  dlblHiddenUserMayAdd.Properties
		  );

			#endregion

			#region Connect If: Label Value > INPUT && INPUT is not empty
			// The second handler's index is stored in the same ifHandler variable.
			ifHandler = rule.Handlers.Add(RuleHelper.NewIfHandler(ruleType));

			var ifClCompareUserAuthAndDefaultLevel = rule.Handlers[ifHandler].Conditions;

			// The condition is Filter[0] AND Filter[1]. Filter[0] requires that neither label
			// holds Denied and the user level is not View. It also requires either a user level to
			// be present or a list default that is neither View nor UserSpecific. Filter[1]
			// requires at least one label to hold a value. All checks compare label text with
			// AccessRight Guid strings.
			var Filter = new Expression[2];
			Filter[0] = new And(
				  new Expression[2] 
				   { 
					   new And(
						  new Expression[2]
						  {
							  new And(
								  new Expression[2]
								  {
									  new NotEquals(
										  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.Guid.ToString()),
										  RuleHelper.StringValueExpression(AccessRight.Denied.Guid.ToString())),
									  new NotEquals(
										  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.Guid.ToString()),
										  RuleHelper.StringValueExpression(AccessRight.Denied.Guid.ToString()))
								  }),
							  new NotEquals(
								  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.Guid.ToString()),
								  RuleHelper.StringValueExpression(AccessRight.View.Guid.ToString()))
						  }),
					  new Bracket(new Or(
						  new LogicalExpression[2]
						  {
							  new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.Guid.ToString())),
							  new And(
								  new Expression[2]
								  {
									  new NotEquals(
										  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.Guid.ToString()),
										  RuleHelper.StringValueExpression(AccessRight.View.Guid.ToString())
									  ),
									  new NotEquals(
										  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.Guid.ToString()),
										  RuleHelper.StringValueExpression(AccessRight.UserSpecific.Guid.ToString())
									  )
								  })
						  }
						)
					  )
				   });
			// Worked case: user label blank and list default Create. Filter[0] passes its Denied
			// and View checks, and passes its bracket through the list default branch; Filter[1]
			// passes through the list default, so the label becomes Yes. If the user level is
			// View, or the user is blank and the list default is UserSpecific, the condition fails
			// and No stays.
			Filter[1] = new Bracket(
				  //Controls only return empty string unless there is a value in them
					  new Or(
						  new LogicalExpression[2]
						  {
								new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.Guid.ToString())),
								new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.Guid.ToString()))
						  }
					  )
				  );

			// Both filters are wrapped in one And and added as a single advanced condition.
			ifClCompareUserAuthAndDefaultLevel.Add(RuleHelper.IfAdvancedCondition(ruleType, new And(Filter)));

			var setUserMayAddToTrue = rule.Handlers[ifHandler].Actions;
			// TransferData writes "Yes" into the hidden may-add label of the artifact given by
			// artifactId.
			setUserMayAddToTrue.Add(
				RuleHelper.TransferData(
				ruleType,
				artifactId,
				RuleHelper.CreateValueMapping(
					MappingTargetType.HiddenDataLabel,
					dlblHiddenUserMayAdd.Guid.ToString(),
					"Yes")
				));
			#endregion

			// Returned without being added to any Events collection.
			return rule;
		}

		/// <summary>
		/// Adds access control to generatedView. It attaches two sub-rules to the view: one shows
		/// buttons by the list's default level and the other by the user's own level. It then
		/// extends viewruleLoad to fill the two hidden labels and run whichever sub-rule applies.
		/// The Guid arguments are control ids, and a button id equal to Guid.Empty is left out of
		/// every show action.
		/// </summary>
		internal void AddCollaborationAuthorization(View generatedView, Event viewruleLoad, Guid dlblHiddenListDefaultAuth, Guid dlblHiddenUserAuth, Guid btnView, Guid btnEdit, Guid btnAdd, Guid btnDelete)
		{
			#region //define SubRules
			// Created and added to the view's events first, so its DefinitionGuid exists when the
			// load rule's ExecuteAnotherRule actions refer to it further down.
			var rule_View_SetDefaultActions = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Set View Default Actions", generatedView.Name, generatedView.Guid);
			generatedView.Events.Add(rule_View_SetDefaultActions);

			// Looked up by display name; when the view has no such control, every IsEditable
			// transfer below is skipped.
			var ctlBaseHiddenIsEditable = RuleHelper.GetControl("hidden IsEditable Data Label", generatedView.Controls);

			//if ListDefaultAuthID == Full control
			int handlerToCheckDefaultAccessLevelOfList = rule_View_SetDefaultActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// The FullControl handler is always added, even when none of the four buttons exist.
			// It is the only level that shows the delete button.
			rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenListDefaultAuth, AccessRight.FullControl.Guid.ToString()));
			#region Set default values on Full Control List

			// Attaches a Comments property, naming the level being tested, to the condition just
			// added.
			rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
				"Comments",
				"Full Control"
			);

			if (btnAdd != Guid.Empty)
			{
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnAdd));
			}

			if (btnDelete != Guid.Empty)
			{
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnDelete));
			}

			if (btnView != Guid.Empty)
			{
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
			}

			if (btnEdit != Guid.Empty)
			{
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
						RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnEdit));


				// With an edit button present, FullControl also sets the hidden IsEditable label
				// to the string "true".
				if (ctlBaseHiddenIsEditable != null)
				{
					rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.TransferData(
					   RuleType.View,
					   generatedView.Guid,
					   RuleHelper.CreateValueMapping(
					   MappingTargetType.HiddenDataLabel,
					  ctlBaseHiddenIsEditable.Guid.ToString(),
					  "true")
					));
				}
			}

			#endregion

			//if ListDefaultAuthID == View
			if (btnView != Guid.Empty)
			{
				// The View handler exists only when there is a view button, and it shows just that
				// button.
				handlerToCheckDefaultAccessLevelOfList = rule_View_SetDefaultActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenListDefaultAuth, AccessRight.View.Guid.ToString()));
				#region Set default values on View List

				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
					"Comments",
					"View"
				);

				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
				#endregion

			}

			//if ListDefaultAuthID == Create
			if ((btnAdd != Guid.Empty) || (btnView != Guid.Empty))
			{
				// The Create handler exists when either the add or the view button exists. It
				// shows whichever of the two is present, never edit or delete.
				handlerToCheckDefaultAccessLevelOfList = rule_View_SetDefaultActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenListDefaultAuth, AccessRight.Create.Guid.ToString()));
				#region Set default values on Create List

				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
					"Comments",
					"Add / Create"
				);

				if (btnView != Guid.Empty)
				{
					rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
				}

				if (btnAdd != Guid.Empty)
				{
					rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnAdd));
				}
				#endregion

			}

			//if ListDefaultAuthID == Update/Edit
			handlerToCheckDefaultAccessLevelOfList = rule_View_SetDefaultActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// The Update handler is always added. It shows add, view and edit and sets IsEditable,
			// but never delete.
			rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenListDefaultAuth, AccessRight.Update.Guid.ToString()));
			#region Set default values on Update List

			rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
				"Comments",
				"Update / Edit"
			);

			if (btnAdd != Guid.Empty)
			{
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
				RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnAdd));
			}

			if (btnView != Guid.Empty)
			{
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
			}

			if (btnEdit != Guid.Empty)
			{
				rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
						RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnEdit));


				if (ctlBaseHiddenIsEditable != null)
				{
					rule_View_SetDefaultActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.TransferData(
					   RuleType.View,
					   generatedView.Guid,
					   RuleHelper.CreateValueMapping(
					   MappingTargetType.HiddenDataLabel,
					  ctlBaseHiddenIsEditable.Guid.ToString(),
					  "true")
					));
				}
			}

			#endregion

			// Repeats the same four level handlers, tested against the user's label instead of the
			// list default. It then adds two more handlers that mark the view Denied.
			var rule_View_SetUserSpecificActions = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Set User Specific Actions", generatedView.Name, generatedView.Guid);
			generatedView.Events.Add(rule_View_SetUserSpecificActions);

			//if User sdefinedAuthID == Full control
			handlerToCheckDefaultAccessLevelOfList = rule_View_SetUserSpecificActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenUserAuth, AccessRight.FullControl.Guid.ToString()));
			#region Set default values on Full Control List

			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
				"Comments",
				"Full Control"
			);

			if (btnAdd != Guid.Empty)
			{
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnAdd));
			}

			if (btnDelete != Guid.Empty)
			{
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnDelete));
			}

			if (btnView != Guid.Empty)
			{
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
			}
			// With an edit button present, the user's FullControl also sets the hidden IsEditable
			// label to "true".
			if (btnEdit != Guid.Empty)
			{
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
						RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnEdit));


				if (ctlBaseHiddenIsEditable != null)
				{
					rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.TransferData(
					   RuleType.View,
					   generatedView.Guid,
					   RuleHelper.CreateValueMapping(
					   MappingTargetType.HiddenDataLabel,
					  ctlBaseHiddenIsEditable.Guid.ToString(),
					  "true")
					));
				}
			}

			#endregion

			//if User defined AuthID == View
			if (btnView != Guid.Empty)
			{
				handlerToCheckDefaultAccessLevelOfList = rule_View_SetUserSpecificActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenUserAuth, AccessRight.View.Guid.ToString()));
				#region Set default values on View List
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
					"Comments",
					"View / List"
				);

				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
				#endregion

			}

			//if User defined AuthID == Create
			if ((btnAdd != Guid.Empty) || (btnView != Guid.Empty))
			{
				handlerToCheckDefaultAccessLevelOfList = rule_View_SetUserSpecificActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenUserAuth, AccessRight.Create.Guid.ToString()));
				#region Set default values on Create List

				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
					"Comments",
					"Add / Create"
				);

				if (btnAdd != Guid.Empty)
				{
					rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnAdd));
				}

				if (btnView != Guid.Empty)
				{
					rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
				}
				#endregion

			}

			//if User defined AuthID == Update/Edit
			handlerToCheckDefaultAccessLevelOfList = rule_View_SetUserSpecificActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// Same rule as the default Update handler: add, view and edit, plus IsEditable, but no
			// delete.
			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenUserAuth, AccessRight.Update.Guid.ToString()));
			#region Set default values on ClosedUpdate

			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
				"Comments",
				"Update / Edit"
			);

			if (btnAdd != Guid.Empty)
			{
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
				RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnAdd));
			}

			if (btnView != Guid.Empty)
			{
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnView));
			}

			if (btnEdit != Guid.Empty)
			{
				rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
						RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, generatedView.Guid, true, btnEdit));


				if (ctlBaseHiddenIsEditable != null)
				{
					rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
					RuleHelper.TransferData(
					   RuleType.View,
					   generatedView.Guid,
					   RuleHelper.CreateValueMapping(
					   MappingTargetType.HiddenDataLabel,
					  ctlBaseHiddenIsEditable.Guid.ToString(),
					  "true")
					));
				}
			}

			#endregion

			//if User defined AuthID == Denied Access
			handlerToCheckDefaultAccessLevelOfList = rule_View_SetUserSpecificActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// A user whose own level is Denied gets view validation Valid set to "Denied".
			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.View, dlblHiddenUserAuth, AccessRight.Denied.Guid.ToString()));
			#region Set default values on Denied List

			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions[0].Properties.Add(
				"Comments",
				"Denied Access"
			);

			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
				RuleHelper.TransferData(
					RuleType.View, generatedView.Guid,
					RuleHelper.CreateValueMapping(MappingTargetType.ViewValidation, "Valid", "Denied") //Set Validation Result in Data Form UI Designer Ex
				)
			);
			#endregion

			// A user label that is blank or equals the string "0" also sets validation to Denied.
			// When this rule runs because the list default is UserSpecific, a user without a
			// record therefore ends up Denied.
			handlerToCheckDefaultAccessLevelOfList = rule_View_SetUserSpecificActions.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
				new Or(
				  new LogicalExpression[2] 
				   { 
					   new Equals(
						  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.ToString()),
						  RuleHelper.StringValueExpression("0"))  ,
					   new IsBlank(new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.ToString()))
				   }
			)));
			#region Set Validation SO failed on Deny Access (Unrestricted List is different compare to the one above.
			rule_View_SetUserSpecificActions.Handlers[handlerToCheckDefaultAccessLevelOfList].Actions.Add(
				RuleHelper.TransferData(
					RuleType.View, generatedView.Guid,
					RuleHelper.CreateValueMapping(MappingTargetType.ViewValidation, "Valid", "Denied") //Set Validation Result in Data Form UI Designer Ex
				)
			);
			#endregion
			#endregion

			#region //Setup SO Master rule
			// Looked up by object name, so both SmartObjects have to be present in this app
			// already.
			var smoUserAuthorization = GetSmartObjectByObjectName("UserAuthorization");
			var smoAuthLevel = GetSmartObjectByObjectName("AuthorizationLevel");

			// Same current-user lookup as in RuleMayUserAdd, writing the user's level into
			// dlblHiddenUserAuth.
			var inputSOUsingCurrentUserFQN = new List<Mapping>();
			inputSOUsingCurrentUserFQN.Add(RuleHelper.CreateBasicMapping(
					MappingTargetType.SmartObjectGetListUsingInputs,
					"UniqueName",
					MappingSourceType.CommonData,
					SystemVariable.CurrentUserFQN.ToString()
			));
			var outputSOtoUserAuth = new List<Mapping>();
			outputSOtoUserAuth.Add(RuleHelper.CreateBasicMapping(
					MappingTargetType.HiddenDataLabel,
					dlblHiddenUserAuth.ToString(),
					MappingSourceType.SmartObjectProperty,
					smoAuthLevel.IDColumn
			));

			// Appended to the load rule's first handler, so viewruleLoad must already have a
			// handler at index 0. These lookups sit ahead of the if handlers added below, which
			// read the labels they fill.
			viewruleLoad.Handlers[0].Actions.Add(
				RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", smoUserAuthorization.Guid,
				inputSOUsingCurrentUserFQN,
				outputSOtoUserAuth
				)
			);

			// Same IsListDefault = Yes lookup as in RuleMayUserAdd, writing the list's default
			// level into dlblHiddenListDefaultAuth.
			var inputSOUsingListDefault = new List<Mapping>();
			inputSOUsingListDefault.Add(RuleHelper.CreateValueMapping(
						MappingTargetType.SmartObjectGetListUsingInputs,
						"IsListDefault",
						"Yes"
				 ));
			var outputSOUsingDefaultListAuth = new List<Mapping>();
			outputSOUsingDefaultListAuth.Add(RuleHelper.CreateBasicMapping(
						MappingTargetType.HiddenDataLabel,
						dlblHiddenListDefaultAuth.ToString(),
						MappingSourceType.SmartObjectProperty,
						smoAuthLevel.IDColumn
				  ));

			viewruleLoad.Handlers[0].Actions.Add(
				RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", smoAuthLevel.Guid,
				inputSOUsingListDefault,
				outputSOUsingDefaultListAuth
				)
			);
			#endregion

			#region userrule_load_ListIsClosed
			// The load rule gets five if handlers, in this order: list Denied; list UserSpecific;
			// user unset and list open; user set and list not Denied; neither label Denied.
			// Several conditions can hold at once. Worked case: list default Update and user blank
			// make both the third handler (run the default rule) and the fifth handler (load the
			// list) match.
			var handlerToStartStructure = viewruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			viewruleLoad.Handlers[handlerToStartStructure].Conditions.Add(
				RuleHelper.IfControlHasSpecificValue(
					RuleType.View,
					dlblHiddenListDefaultAuth,
					AccessRight.Denied.Guid.ToString()
				)
			);

			viewruleLoad.Handlers[handlerToStartStructure].Conditions[0].Properties.Add(
						"Comments",
						"This is a Closed list. It is set to Deny access to all."
			);

			// A closed list marks the view's validation as Denied.
			viewruleLoad.Handlers[handlerToStartStructure].Actions.Add(
				RuleHelper.TransferData(
					RuleType.View, generatedView.Guid,
					RuleHelper.CreateValueMapping(MappingTargetType.ViewValidation, "Valid", "Denied") //Set Validation Result in Data Form UI Designer Ex
				)
			);

			handlerToStartStructure = viewruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			viewruleLoad.Handlers[handlerToStartStructure].Conditions.Add(
				RuleHelper.IfControlHasSpecificValue(
					RuleType.View,
					dlblHiddenListDefaultAuth,
					AccessRight.UserSpecific.Guid.ToString()
				)
			);

			viewruleLoad.Handlers[handlerToStartStructure].Conditions[0].Properties.Add(
						"Comments",
						"This is a restricted list, people have to have explicit permissions to access this list."
			);

			// For a restricted list, the buttons come only from the user's own level through the
			// user-specific rule.
			viewruleLoad.Handlers[handlerToStartStructure].Actions.Add(
				  RuleHelper.ExecuteAnotherRule(
					RuleType.View,
					rule_View_SetUserSpecificActions.DefinitionGuid
					)
			);

			handlerToStartStructure = viewruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

			viewruleLoad.Handlers[handlerToStartStructure].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
			new Or(
				  new LogicalExpression[2] 
				   { 
					   new Equals(
						  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.ToString()),
						  RuleHelper.StringValueExpression("0"))  ,
					   new IsBlank(new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.ToString()))
				   }
			)));

			viewruleLoad.Handlers[handlerToStartStructure].Conditions[0].Properties.Add(
						"Comments",
						"User is not set."
			);

			// The same handler's second condition requires the list default to be neither
			// UserSpecific nor Denied; its comment is therefore set on Conditions[1].
			viewruleLoad.Handlers[handlerToStartStructure].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
				new And(
					  new LogicalExpression[2] 
					   { 
						   new NotEquals(
							  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.ToString()),
							  RuleHelper.StringValueExpression(AccessRight.UserSpecific.Guid.ToString()))  ,
						   new NotEquals(
							  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.ToString()),
							  RuleHelper.StringValueExpression(AccessRight.Denied.Guid.ToString()))
					   }
						)));

			viewruleLoad.Handlers[handlerToStartStructure].Conditions[1].Properties.Add(
						"Comments",
						"Not Restricted and not Denied."
			);

			viewruleLoad.Handlers[handlerToStartStructure].Actions.Add(
				  RuleHelper.ExecuteAnotherRule(
					RuleType.View,
					rule_View_SetDefaultActions.DefinitionGuid
					)
			);

			handlerToStartStructure = viewruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// Worked case: user level Create and list default View. This handler runs the
			// user-specific rule, while the third handler does not, because the user label is set.
			viewruleLoad.Handlers[handlerToStartStructure].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
			new And(
				  new Expression[2] 
				   { 
					   new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.ToString()))  ,
						   new NotEquals(
							  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.ToString()),
							  RuleHelper.StringValueExpression(AccessRight.Denied.Guid.ToString()))
					   }
						)));

			viewruleLoad.Handlers[handlerToStartStructure].Conditions[0].Properties.Add(
						"Comments",
						"User has specific permissions and the list is not denied."
			);

			viewruleLoad.Handlers[handlerToStartStructure].Actions.Add(
				RuleHelper.ExecuteAnotherRule(
					RuleType.View,
					rule_View_SetUserSpecificActions.DefinitionGuid
					)
			);

			handlerToStartStructure = viewruleLoad.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
			// The view's own GetList is called only when neither label holds the Denied Guid; a
			// blank label still passes.
			viewruleLoad.Handlers[handlerToStartStructure].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
				new And(
					  new LogicalExpression[2] 
					   { 
						   new NotEquals(
							  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenListDefaultAuth.ToString()),
							  RuleHelper.StringValueExpression(AccessRight.Denied.Guid.ToString()))  ,
						   new NotEquals(
							  new PropertyExpression(PropertyExpressionSourceType.ExpressionLabel, dlblHiddenUserAuth.ToString()),
							  RuleHelper.StringValueExpression(AccessRight.Denied.Guid.ToString()))
					   }
						)));

			viewruleLoad.Handlers[handlerToStartStructure].Conditions[0].Properties.Add(
						"Comments",
						"Perform List load if the list and user are not restricted (Denied)."
			);

			viewruleLoad.Handlers[handlerToStartStructure].Actions.Add(
				  RuleHelper.ExecuteInternalMethod(
					RuleType.View,
					"GetList",
					generatedView.Guid)
			);


			#endregion
		}
	}
}
