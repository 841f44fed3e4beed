/*
 * Wires a workflow start-process action into one rule of a form state, as the version-specific
 * step of the base Publish loop. For each resource, GetResources clears the previous matches and
 * reads the rule, action, handler and neighbour Guids. UpdateForm or ValidateForm then calls
 * SelectRules to find the rule's Event and SelectActions to find or create the action. During an
 * update, PositionActions, UpdateMappings and ApplyOverrides change that action in the shared
 * server definition. Afterwards, CheckSharepointDeployment scans the form's items for a primary
 * SmartObject backed by the SharePoint service and, if it finds one, saves the workflow's status
 * through the SharePoint integration SmartObjects.
 */
using System;
using System.Globalization;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using FormsResources = SourceCode.Forms.Deployment.Publish.Properties.Resources;

namespace SourceCode.Forms.Deployment.Publish
{
	/// <summary>
	/// Handles deploying source data from the Studio Environment to target Form Service on Server.
	/// </summary>
	public sealed class ProcessPublisher : FormsPublisher
	{
		/// <summary>
		/// System name passed to GetSmartObject in SaveSharePointWorkflowStatus, whose SaveStatus
		/// method records the workflow.
		/// </summary>
		private const string SharePointIntegrationWorkflowSmartObjectId = @"SharePoint_Integration_Workflow";
		/// <summary>
		/// System name passed to GetSmartObject in UpdateSharePointWorkflowInfo to load the
		/// integration setting for the form's category.
		/// </summary>
		private const string SharePointIntegrationSettingSmartObjectId = @"SharePointIntegrationSetting_SharePoint_Integration";
		/// <summary>
		/// SelectRules matches RuleID, RuleInstanceID and RuleSubformID against an event's
		/// DefinitionGuid, InstanceGuid and SubFormGuid; for Pre_102 only RuleID is compared.
		/// </summary>
		private Guid RuleID { get; set; }
		private Guid RuleInstanceID { get; set; }
		private Guid RuleSubformID { get; set; }
		private Guid ActionID { get; set; }
		private bool MakeDefaultState { get; set; }
		private string FolioXml { get; set; }
		private string OverridesXml { get; set; }
		/// <summary>
		/// HandlerID, PrecedingActionID and FollowingActionID are matched in FindAction to fill
		/// Handler, PrecedingAction and FollowingAction; a Guid that matches nothing leaves its
		/// property null.
		/// </summary>
		private Guid HandlerID { get; set; }
		private Guid PrecedingActionID { get; set; }
		private Guid FollowingActionID { get; set; }
		private string ParametersXml { get; set; }
		/// <summary>
		/// Set only by SelectRules and reset to null for each resource, so a failed lookup cannot
		/// reuse the previous resource's rule.
		/// </summary>
		private Event Rule { get; set; }
		private Handler Handler { get; set; }
		/// <summary>
		/// Set by FindActionInForm, FindAction or SelectActions; non-null whenever SelectActions
		/// returns true.
		/// </summary>
		private SourceCode.Forms.Authoring.Eventing.Action _action;
		private SourceCode.Forms.Authoring.Eventing.Action Action
		{
			get
			{
				return _action;
			}
			set
			{
				_action = value;
			}
		}
		private SourceCode.Forms.Authoring.Eventing.Action PrecedingAction { get; set; }
		private SourceCode.Forms.Authoring.Eventing.Action FollowingAction { get; set; }
		private string ProcessName { get; set; }
		/// <summary>
		/// When true, the action is searched across every state of the form, and FindAction stops
		/// matching ActionID and existing StartProcess actions.
		/// </summary>
		private bool MoveAction { get; set; }

		protected override void AppendMessage()
		{
			Message.AppendLine(string.Format(FormsResources.processEvent_ConflictsFound));
		}

		public override void GetResources()
		{
			// Runs before base.GetResources so that stale matches are cleared even when the base
			// marks the resource invalid and the lookups are skipped.
			InitalizeProperties();
			base.GetResources();

			// These unboxing casts throw NullReferenceException for an absent or null value and
			// InvalidCastException for a value of another type.
			RuleID = (Guid)(GetObjectResource("RuleID"));
			RuleInstanceID = (Guid)(GetObjectResource("RuleInstanceID"));
			RuleSubformID = (Guid)(GetObjectResource("RuleSubformID"));
			ActionID = (Guid)(GetObjectResource("ActionID"));
			// MakeDefaultState, like the Guid keys, must be present; MoveAction is optional and
			// is false when absent.
			MakeDefaultState = (bool)(GetObjectResource("MakeDefaultState"));
			// GetStringResource returns an empty string for a missing or null value, so these
			// strings are never null when UpdateMappings and ApplyOverrides use them.
			FolioXml = GetStringResource("Folio");
			OverridesXml = GetStringResource("ItemOverrides");
			HandlerID = (Guid)(GetObjectResource("HandlerID"));
			PrecedingActionID = (Guid)(GetObjectResource("PrecedingActionID"));
			FollowingActionID = (Guid)(GetObjectResource("FollowingActionID"));
			ParametersXml = GetStringResource("ActionParameters");
			// Used as the new action's ProcessName property, as the case-insensitive match key in
			// FindAction and as the workflow name saved for SharePoint; it is never null, so the
			// Equals call in FindAction cannot throw on it.
			ProcessName = GetStringResource("ProcessName");
			object moveActionObject = GetObjectResource("MoveAction");

			if (moveActionObject != null)
			{
				MoveAction = (bool)moveActionObject;
			}
		}

		private void InitalizeProperties()
		{
			Rule = null;
			PrecedingAction = null;
			Handler = null;
			FollowingAction = null;
			Action = null;
			MoveAction = false;
		}

		/// <summary>
		/// Sets the selected state as the default
		/// </summary>
		protected override void UpdateState()
		{
			// Only ever sets the flag to true, never clears it on other states; State may be a sub
			// state that SelectState(false) has just created.
			if (!State.IsDefault && MakeDefaultState)
			{ // set the default state if it's not already
				State.IsDefault = true;
			}
		}

		/// <summary>
		/// Updates the Rule property with the selected rule from the selected Form State.
		/// </summary>
		/// <returns>Returns true if the server definition contains the rule... otherwise false</returns>
		internal override bool SelectRules(bool onlyValidate)
		{
			// For Pre_102 the first event with a matching definition Guid wins; for any other
			// Version, all three Guids must match.
			foreach (Event @event in State.Events)
			{
				if (Version == WizardVersion.Pre_102 && @event.DefinitionGuid == RuleID)
				{
					Rule = @event;

					break;
				}
				else if (@event.DefinitionGuid == RuleID && @event.InstanceGuid == RuleInstanceID && @event.SubFormGuid == RuleSubformID)
				{
					Rule = @event;

					break;
				}
				else
				{ // didn't find it so keep looking through other rules
					continue;
				}
			}

			// Rule was cleared in InitalizeProperties, so null here means that no event in this
			// state matched; the return value may already be false from an earlier step.
			if (Rule == null)
			{ // validate this is the intended rule to deploy from, might as well set the Rule accordingly
				IsValid = false;
				Message.AppendLine(FormsResources.processEvent_SelectedStartRuleNotFound);
			} // everything else, just continue

			return IsValid;
		}

		/// <summary>
		/// Attempts to find an existing action
		/// </summary>
		/// <returns>action instance</returns>
		private Authoring.Eventing.Action FindActionInForm()
		{
			// State stays null until SelectState has run for this resource.
			if (State == null)
			{
				return null;
			}

			// Searches every state of the form, not only the selected one, and returns the first
			// action whose DefinitionGuid equals ActionID.
			foreach (State state in State.Form.States)
			{
				foreach (Event @event in state.Events)
				{
					foreach (Handler handler in @event.Handlers)
					{
						foreach (Authoring.Eventing.Action action in handler.Actions)
						{
							if (action.DefinitionGuid == ActionID)
							{
								Action = action;
								return action;
							}
						}
					}
				}
			}

			return null;
		}

		protected override bool SelectActions(bool onlyValidate)
		{
			Authoring.Eventing.Action existingActionFromForm = null;
			// FindActionInForm may set Action directly; FindAction then runs in moving mode and
			// only collects the handler and neighbour actions.
			if (MoveAction)
			{
				existingActionFromForm = FindActionInForm();
			}

			// When not moving, the result is the last StartProcess action for ProcessName under
			// Rule's handlers, or null.
			Authoring.Eventing.Action existingAction = FindAction(existingActionFromForm, Rule.Handlers, MoveAction);

			// After this, existingActionFromForm holds the action to move if one was found,
			// otherwise any existing StartProcess action for this process.
			if (existingActionFromForm == null)
			{
				existingActionFromForm = existingAction;
			}

			//No action was selected, so a start process action is created.
			if (ActionID == Guid.Empty)
			{
				// Deploying refuses a second start action: if Rule already starts process
				// "Invoice" (matched case-insensitively), IsValid becomes false and the existing
				// action is kept. Validation only records what exists.
				if (!onlyValidate)
				{
					if (existingActionFromForm == null)
					{
						Action = Extensions.CreateAction("StartProcess", "ProcessName", ProcessName, Guid.Empty, null, false);
					}
					else
					{
						IsValid = false;
						Message.AppendLine(FormsResources.processEvent_StartProcessActionAlreadyExists);
						Action = existingActionFromForm;
					}
				}
				else
				{
					Action = existingActionFromForm;
				}
			}
			// When ActionID is set, Action must have come from FindActionInForm or FindAction; for
			// an empty ActionID in validate mode, null means that no start action exists yet.
			if (Action == null)
			{
				IsValid = false;
				Message.AppendLine(FormsResources.processEvent_StartProcessActionNotFound);
			}

			return IsValid;
		}

		/// <summary>
		/// Checks to see if the process that we are hooking up to regardless if it's hooked up to a different event 
		/// in the form or if the action to move is a Processes event.
		/// </summary>
		/// <returns>action instance</returns>
		private Authoring.Eventing.Action FindAction(Authoring.Eventing.Action existingAction, HandlerCollection handlers, bool moveAction)
		{
			// Matches found in nested handlers set the properties and also update existingAction.
			foreach (Handler handler in handlers)
			{
				// No loop breaks, so later matches overwrite earlier ones, including matches found
				// in nested handlers.
				if (handler.DefinitionGuid == HandlerID)
				{
					Handler = handler;
				}

				foreach (Authoring.Eventing.Action action in handler.Actions)
				{
					if (!moveAction && action.DefinitionGuid == ActionID)
					{
						Action = action;
					}
					if (action.DefinitionGuid == PrecedingActionID)
					{
						PrecedingAction = action;
					}
					if (action.DefinitionGuid == FollowingActionID)
					{
						FollowingAction = action;
					}
					// ActionType.Workflow with method StartProcess marks a start-process action;
					// the ProcessName property is compared with InvariantCultureIgnoreCase.
					if (!moveAction && action.ActionType == ActionType.Workflow && action.Method == "StartProcess"
					   && ProcessName.Equals(action.Properties["ProcessName"], StringComparison.InvariantCultureIgnoreCase))
					{
						existingAction = action;
					}

					if (action.ActionType == ActionType.Handler)
					{ // handle child actions within child handlers recursively
						// The current match is passed down, so it survives when the nested
						// handlers contain none.
						existingAction = FindAction(existingAction, action.Handlers, moveAction);
					}
				}
			}

			return existingAction;
		}

		/// <summary>
		/// There's no Action properties to update for Process events
		/// </summary>
		protected override void UpdateActionProperties()
		{
		}

		/// <summary>
		/// Updates the mappings with the mappings from the wizard. It will update or add these mappings on the action
		/// and will not remove any existing mappings not in the definition.
		/// </summary>
		protected override void UpdateMappings()
		{
			// Action is non-null here because UpdateForm calls this only after SelectActions
			// returned true.
			Action.Parameters.Merge(ParametersXml);
			Action.Parameters.UpdateFolio(FolioXml);
		}

		/// <summary>
		/// Move the found action to specified ordinal location 
		/// </summary>
		protected override void PositionActions()
		{
			// Passes the handler and neighbour actions as FindAction left them, including nulls
			// for Guids that matched nothing.
			Action.Move(PrecedingAction, FollowingAction, Handler, Rule, MoveAction);
		}

		/// <summary>
		/// Updates the overrides with the overrides from the wizard.
		/// </summary>
		protected override void ApplyOverrides()
		{
			// Overrides are applied to the selected rule for the action chosen in SelectActions.
			Rule.ApplyOverrides(OverridesXml, Action);
		}

		/// <summary>
		/// Registers the workflow with the SharePoint integration when the Form uses a SharePoint SmartObject
		/// </summary>
		/// <param name="connection"></param>
		protected override void CheckSharepointDeployment(BaseAPIConnection connection)
		{
			// Publish calls this for each valid resource after SelectForm, whether the form was
			// updated or only validated, and also in testing mode.
			SmartObjects.Management.SmartObjectManagementServer smartObjectManagementServer = new SmartObjects.Management.SmartObjectManagementServer();
			smartObjectManagementServer.Connection = connection;

			using (smartObjectManagementServer.Connection)
			{
				FormsHelper formsHelper = new FormsHelper(connection, null);

				// Walks the form's server items, then each item's local items, and looks for
				// SmartObject items whose ContextType is Primary.
				ItemCollection servers = formsHelper.GetItems(TargetType.Item, ServerDefinition.Guid, ResultTypes.Overrides | ResultTypes.Separated);
				bool isSharepointForm = false;

				foreach (Item server in servers)
				{
					foreach (Item item in server.Items)
					{
						foreach (Item sourceItem in formsHelper.GetItems(TargetType.Server, item.Guid, ResultTypes.Local))
						{
							foreach (Item smartObjectItem in sourceItem.Items)
							{
								if (smartObjectItem.ItemType == ItemType.SmartObject)
								{
									if (smartObjectItem.Properties["ContextType"] != null
										&& smartObjectItem.Properties["ContextType"] == "Primary")
									{
										try
										{
											// Any failure while loading or reading a definition
											// skips just that SmartObject item.
											SmartObjectDefinition smartObjectDefinition = SmartObjectDefinition.Create(smartObjectManagementServer.GetSmartObjectDefinition(new Guid(smartObjectItem.Value)));
											bool found = false;

											foreach (SmartMethodDefinition smartMethodDefinition in smartObjectDefinition.Methods)
											{
												foreach (ExecutionBlock executionBlock in smartMethodDefinition.ExecutionBlocks)
												{
													// One execution block on the SharePoint service type
													// marks the form; each enclosing loop breaks in turn
													// once isSharepointForm is set.
													if (executionBlock.ServiceInstance.ServiceType == "SourceCode.SmartObjects.Services.SharePoint.SharePointService")
													{
														found = true;
														break;
													}
												}

												if (found)
												{
													break;
												}
											}

											if (found)
											{
												isSharepointForm = true;

												break;
											}
										}
										catch
										{
											continue;
										}
									}
								}
							}

							if (isSharepointForm)
							{
								break;
							}
						}

						if (isSharepointForm)
						{
							break;
						}
					}

					if (isSharepointForm)
					{
						break;
					}
				}

				if (isSharepointForm)
				{
					UpdateSharePointWorkflowInfo(connection, ProcessName);
				}
			}
		}

		private void UpdateSharePointWorkflowInfo(BaseAPIConnection connection, string workflowName)
		{
			SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
			// The connection created here is replaced by the caller's connection on the next line.
			smartObjectClientServer.CreateConnection();
			smartObjectClientServer.Connection = connection;

			// The form's category Id is the key that LoadWithoutId uses to find the integration
			// setting.
			CategoryHelper.Category category = new CategoryHelper(smartObjectClientServer.Connection).GetFormCategory(ServerDefinition.Guid);

			SmartObject smartObject = smartObjectClientServer.GetSmartObject(SharePointIntegrationSettingSmartObjectId);
			smartObject.MethodToExecute = @"LoadWithoutId";
			smartObject.Properties["CategoryId"].Value = category.Id.ToString();

			SmartObject retrievedSmartObject = smartObjectClientServer.ExecuteScalar(smartObject);

			// ExecuteScalar yields null when no setting exists for the category, and then nothing
			// is saved.
			if (retrievedSmartObject != null)
			{
				string siteURL = retrievedSmartObject.Properties["SiteURL"].Value;
				Guid listId = new Guid(retrievedSmartObject.Properties["ListID"].Value);
				string smartObjectName = retrievedSmartObject.Properties["SmartObjectName"].Value;
				bool documentLibrary = Boolean.Parse(retrievedSmartObject.Properties["DocumentLibrary"].Value);
				string editFormURL = retrievedSmartObject.Properties["EditFormURL"].Value;
				Guid workflowSettingId = new Guid(retrievedSmartObject.Properties["Id"].Value);

				// Passes 1 for both status and start type; any start type other than 1 would throw
				// in SaveSharePointWorkflowStatus. The folio is empty.
				SaveSharePointWorkflowStatus(smartObjectClientServer, workflowName, workflowSettingId, 1, 1, siteURL, listId, smartObjectName, documentLibrary, editFormURL, string.Empty);
			}
		}

		public Guid SaveSharePointWorkflowStatus(SmartObjectClientServer smartObjectManagementServer, string workflowName, Guid settingId,
			int workflowStatus, int workflowStartType, string siteURL, Guid listId, string smartObjectName, bool isDocumentLibrary, string editFormURL, string folio)
		{
			string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
			Guid executionId = Guid.Empty;

			// A null server skips every step and returns Guid.Empty.
			if (smartObjectManagementServer != null)
			{
				try
				{
					// Checks run in order and the first failing argument throws; folio is not
					// checked, and isDocumentLibrary is written as "True" or "False".
					if (String.IsNullOrEmpty(workflowName)) { throw new ArgumentNullException("workflowName"); }
					if (settingId.Equals(Guid.Empty)) { throw new ArgumentNullException("settingId"); }
					if (workflowStatus.Equals(0)) { throw new ArgumentOutOfRangeException("workflowStatus"); }
					if (!workflowStartType.Equals(1)) { throw new ArgumentOutOfRangeException("workflowStartType"); }
					if (String.IsNullOrEmpty(siteURL)) { throw new ArgumentOutOfRangeException("siteURL"); }
					if (Guid.Empty.Equals(listId)) { throw new ArgumentOutOfRangeException("listId"); }
					if (String.IsNullOrEmpty(smartObjectName)) { throw new ArgumentOutOfRangeException("smartObjectName"); }
					if (String.IsNullOrEmpty(editFormURL)) { throw new ArgumentOutOfRangeException("editFormURL"); }

					SmartObject smartObject = smartObjectManagementServer.GetSmartObject(SharePointIntegrationWorkflowSmartObjectId);
					smartObject.MethodToExecute = "SaveStatus";
					smartObject.Properties["SettingId"].Value = settingId.ToString();
					smartObject.Properties["WorkflowName"].Value = workflowName;
					smartObject.Properties["Status"].Value = workflowStatus.ToString(CultureInfo.InvariantCulture);
					smartObject.Properties["StartType"].Value = workflowStartType.ToString(CultureInfo.InvariantCulture);
					smartObject.Properties["SiteURL"].Value = siteURL.ToString();
					smartObject.Properties["ListId"].Value = listId.ToString();
					smartObject.Properties["SmartObjectName"].Value = smartObjectName.ToString();
					smartObject.Properties["DocumentLibrary"].Value = isDocumentLibrary.ToString();
					smartObject.Properties["EditFormURL"].Value = editFormURL;
					smartObject.Properties["Folio"].Value = folio;

					SmartObject retrievedObject = smartObjectManagementServer.ExecuteScalar(smartObject);
					// The Id returned by SaveStatus is parsed into a Guid; a value that is not a
					// Guid throws from the Guid constructor.
					executionId = new Guid(retrievedObject.Properties["Id"].Value);
				}
				catch
				{
					throw;
				}
			}

			return executionId;
		}
	}
}
