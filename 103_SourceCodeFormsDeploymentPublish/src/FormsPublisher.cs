using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Deployment.Publish
{
	/// <summary>
	/// Handles deploying resources related to Forms
	/// </summary>
	public abstract class FormsPublisher
	{
		private StringBuilder _message;
		private FormInfo _formInfo;
		private Dictionary<string, object> _formResources;
		private List<Dictionary<string, object>> _resourceList;
		/// <summary>
		/// Static, so the lookup is shared by every publisher instance in the process and keeps the
		/// first server modified date recorded per form name across Publish calls.
		/// </summary>
		private static Dictionary<string, DateTime> _deploymentLookup = new Dictionary<string, DateTime>();
		/// <summary>
		/// Keyed by the server form Guid, so forms requested only by name do not share an entry.
		/// </summary>
		private Dictionary<Guid, FormInfo> _formInfoCache = new Dictionary<Guid, FormInfo>();
		/// <summary>
		/// Keyed by the server form Guid; the same Form object is edited by every resource that
		/// targets that form and is deployed once at the end.
		/// </summary>
		private Dictionary<Guid, Form> _formDefinitionCache = new Dictionary<Guid, Form>();

		#region Properties

		#region Protected

		protected WizardVersion Version { get; private set; }

		protected static Dictionary<string, DateTime> DeploymentLookup
		{
			get
			{
				if (_deploymentLookup == null)
				{
					_deploymentLookup = new Dictionary<string, DateTime>();
				}

				return _deploymentLookup;
			}
		}

		protected Form ServerDefinition { get; set; }

		/// <summary>
		/// Returns the value of 'Make Default State' option selected in the wizard
		/// </summary>
		protected virtual bool MakeDefault
		{
			get { return false; }
		}

		/// <summary>
		/// Modified Date of the Form on the server
		/// </summary>
		protected DateTime ServerModifiedDate { get; set; }

		#endregion

		#region Public

		/// <summary>
		/// Returns whether the current resource is valid
		/// </summary>
		protected bool IsValid { get; set; }
		/// <summary>
		/// Returns general message string
		/// </summary>
		public StringBuilder Message
		{
			get
			{
				if (_message == null)
				{
					_message = new StringBuilder();
				}

				return _message;
			}
			private set
			{
				_message = value;
			}
		}

		#endregion

		#region Private

		/// <summary>
		/// Modified Date of the resource
		/// </summary>
		protected DateTime ModifiedDate { get; private set; }
		/// <summary>
		/// GUID of the selected Form
		/// </summary>
		protected Guid FormID { get; private set; }
		/// <summary>
		/// Name of the selected Form
		/// </summary>
		protected string FormName { get; private set; }
		/// <summary>
		/// GUID of the selected Form State
		/// </summary>
		protected Guid StateID { get; private set; }
		/// <summary>
		/// Name of the selected Form State
		/// </summary>
		protected string StateName { get; private set; }
		/// <summary>
		/// Instance of the selected Form State
		/// </summary>
		protected State State { get; private set; }
		/// <summary>
		/// Flag to indicate if update to Form should be skipped
		/// </summary>
		protected bool SkipFormUpdate { get; private set; }
		/// <summary>
		/// Flag to indicate if publish should be stopped and manaual developer configuration is required
		/// </summary>
		protected bool SelfConfigured { get; private set; }

		#endregion

		/// <summary>
		/// Returns list of resources
		/// </summary>
		public List<Dictionary<string, object>> ResourceList
		{
			get
			{
				if (_resourceList == null)
				{
					_resourceList = new List<Dictionary<string, object>>();
				}

				return _resourceList;
			}
		}
		/// <summary>
		/// Returns a boolean value indicating whether this is for test mode or not.
		/// In test mode the forms are not deployed to the server.
		/// </summary>
		public bool TestingMode { get; set; }
		/// <summary>
		/// Returns connection string of the server
		/// </summary>
		public string SmartObjectConnectionString { get; set; }
		/// <summary>
		/// Returns user filter string for Impersonation
		/// </summary>
		public string UserFqn { get; set; }
		#endregion Properties

		#region Methods

		#region Protected

		/// <summary>
		/// versionConflict is always false here. In TestingMode nothing is sent to the server.
		/// </summary>
		protected void Deploy(FormsManager formsManager, string formXml)
		{
			bool versionConflict = false;

			if (!TestingMode)
			{
				formsManager.DeployForms(formXml, versionConflict);
			}
		}
		protected virtual void CheckSharepointDeployment(BaseAPIConnection connection)
		{
		}

		#endregion

		#region Internal

		internal string GetStringResource(string name)
		{
			if (_formResources.ContainsKey(name))
			{
				if (_formResources[name] != null)
				{
					return _formResources[name].ToString();
				}

				return string.Empty;
			}

			return string.Empty;
		}

		internal object GetObjectResource(string name)
		{
			if (_formResources.ContainsKey(name))
			{
				return _formResources[name];
			}

			return null;
		}

		#endregion Internal

		#region Public

		/// <summary>
		/// Runs once per resource dictionary. It clears the per-resource state first so that values
		/// from the previous resource do not carry over.
		/// </summary>
		public virtual void GetResources()
		{
			_formInfo = null;
			State = null;
			ServerModifiedDate = DateTime.MinValue;
			ServerDefinition = null;
			SkipFormUpdate = false;
			SelfConfigured = false;

			string versionString = GetStringResource("Version");

			// A missing or unknown Version string leaves Version at its previous value, or at the
			// enum default on the first resource.
			if (!string.IsNullOrEmpty(versionString) && Enum.IsDefined(typeof(WizardVersion), versionString))
			{
				Version = (WizardVersion)Enum.Parse(typeof(WizardVersion), GetStringResource("Version"));
			}

			// These casts throw if the key is missing or holds the wrong type. ModifiedDate,
			// FormID and StateID must always be present, but they may be Guid.Empty.
			ModifiedDate = (DateTime)(GetObjectResource("ModifiedDate"));
			FormID = (Guid)(GetObjectResource("FormID"));
			FormName = GetStringResource("FormName");
			StateID = (Guid)(GetObjectResource("StateID"));
			StateName = GetStringResource("StateName");

			// A form can be identified by either id or name, and the same goes for a state; it is
			// invalid only when both are empty.
			if (FormID == Guid.Empty && string.IsNullOrEmpty(FormName))
			{
				IsValid = false;
				Message.AppendLine(Properties.Resources.FormNotSet);
			}
			else if (StateID == Guid.Empty && string.IsNullOrEmpty(StateName))
			{
				IsValid = false;
				Message.AppendLine(Properties.Resources.selectedStateNotSet);
			}
			else
			{
				// SkipFormUpdate and SelfConfigured are read only for valid resources, and they
				// stay false when the key is absent.
				object skipFormUpdateObject = GetObjectResource("SkipFormUpdate");

				if (skipFormUpdateObject != null)
				{
					SkipFormUpdate = (bool)skipFormUpdateObject;
				}

				object selfConfiguredObject = GetObjectResource("SelfConfigured");

				if (selfConfiguredObject != null)
				{
					SelfConfigured = (bool)selfConfiguredObject;
				}
			}
		}

		protected virtual void SelectForm(FormsManager formsManager)
		{
			_formInfo = null;

			// The cache is checked first so that repeated resources for one form do not query the
			// server again.
			if (_formInfoCache.ContainsKey(FormID))
			{
				_formInfo = _formInfoCache[FormID];
			}
			else
			{
				if (FormID != Guid.Empty)
				{
					_formInfo = formsManager.GetForm(FormID);
				}

				// Falls back to lookup by name when the id is empty or the server returned nothing
				// for it.
				if (_formInfo == null && !string.IsNullOrEmpty(FormName))
				{
					_formInfo = formsManager.GetForm(FormName);
				}
			}

			if (_formInfo == null)
			{
				// The form exists but could not be fetched, so it is reported as checked out
				// rather than missing.
				if (formsManager.CheckFormExists(FormName) || formsManager.CheckFormExists(FormID))
				{
					Message.AppendLine(string.Format(Properties.Resources.formCheckedOut, FormName));
				}
				else
				{
					Message.AppendLine(string.Format(Properties.Resources.formDoesNotExist, FormName));
				}

				IsValid = false;

				return;
			}

			if (!_formInfoCache.ContainsKey(_formInfo.Guid))
			{
				_formInfoCache.Add(_formInfo.Guid, _formInfo);
			}

			if (string.IsNullOrEmpty(FormName))
			{
				FormName = _formInfo.Name;
			}

			// A form already deployed in this process uses the date recorded at that time, not the
			// date now on the server.
			if (DeploymentLookup.ContainsKey(FormName))
			{
				ServerModifiedDate = DeploymentLookup[FormName];
			}
			else
			{
				ServerModifiedDate = _formInfo.ModifiedDate;
			}

			if (!_formDefinitionCache.ContainsKey(_formInfo.Guid))
			{
				_formDefinitionCache.Add(_formInfo.Guid, new Form(formsManager.GetFormDefinition(_formInfo.Guid)));
			}

			ServerDefinition = _formDefinitionCache[_formInfo.Guid];
		}

		protected virtual void UpdateForm()
		{
			// Self-configured resources only get their state updated; rules, actions and mappings
			// are left to the developer.
			if (SkipFormUpdate && SelfConfigured && SelectState(false))
			{
				UpdateState();

				return;
			}
			else if (!SkipFormUpdate && SelectState(false))
			{
				UpdateState();

				// Rule and action selection must both succeed before positions, properties,
				// mappings and overrides are touched, because these all use the selected Rule and
				// Action.
				if (SelectRules(false) && SelectActions(false))
				{
					PositionActions();
					UpdateActionProperties();
					UpdateMappings();
					ApplyOverrides();

					return;
				}
				else
				{ // wasn't able to update the Form, return
					return;
				}
			} // everything else, just continue 
		}

		/// <summary>
		/// Updates the State property with the selected state from the Form definition file.
		/// This must be called prior to calling the version specific SelectRules() method.
		/// </summary>
		protected virtual bool SelectState(bool validateOnly)
		{
			// Lookup by id comes first, then by name. With validateOnly false, a missing state is
			// created as a sub-state of the base state rather than reported.
			if (ServerDefinition.States.Contains(StateID))
			{
				State = ServerDefinition.States[StateID];
			}
			else if (ServerDefinition.States.Contains(StateName))
			{
				State = ServerDefinition.States[StateName];
			}
			else if (validateOnly)
			{
				IsValid = false;
				Message.AppendLine(string.Format(Properties.Resources.selectedStateNotExistOnServer, StateName));
			}
			else
			{
				State = ServerDefinition.BaseState.CreateSubState(StateName);
			}

			// Returns the accumulated IsValid, so an earlier failure on the same resource makes
			// this false even when the state was found.
			return IsValid;
		}

		/// <summary>
		/// Virtual method to be overridden by versious specific Publishers to update the server Form State with the User selection
		/// </summary>
		protected virtual void UpdateState()
		{
		}

		/// <summary>
		/// Abstract method to be implemented by versious specific Publishers to update the server Form Rule with the User selection
		/// </summary>
		internal abstract bool SelectRules(bool onlyValidate);

		/// <summary>
		/// Abstract method to be implemented by versious specific Publishers to update the server Form Action with the User selection
		/// </summary>
		protected abstract bool SelectActions(bool onlyValidate);

		/// <summary>
		/// Abstract method to be implemented by versious specific Publishers to update the server Form Mappings with the User selection
		/// </summary>
		protected abstract void UpdateMappings();

		/// <summary>
		/// Abstract method to be implemented by versious specific Publishers to update the server Form Action Positions with the User selection
		/// </summary>
		protected abstract void PositionActions();

		/// <summary>
		/// Abstract method to be implemented by versious specific Publishers to update the server Form Mappings with the server validation
		/// </summary>
		protected abstract void ApplyOverrides();

		/// <summary>
		/// Abstract method to be implemented by versious specific Publishers to compose Deployment message
		/// </summary>
		protected abstract void AppendMessage();

		protected virtual void ValidateForm()
		{
			// Same branching as UpdateForm, but only checks that the target exists and never
			// changes the definition.
			if (SkipFormUpdate && SelfConfigured && SelectState(true))
			{
				return;
			}
			else if (!SkipFormUpdate && SelectState(true) && SelectRules(true))
			{
				SelectActions(true);

				return;
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// Abstract method to be implemented by versious specific Publishers to update custom properties
		/// </summary>
		protected abstract void UpdateActionProperties();

		/// <summary>
		/// Deploy all Form and Resource changes to the server
		/// </summary>
		public bool Publish()
		{
			Message = new StringBuilder();

			//Used to keep track of all the forms that have been updated
			List<Guid> formIds = new List<Guid>();
			bool allValid = true;

			using (FormsManager formsManager = new FormsManager())
			{
				try
				{
					foreach (Dictionary<string, object> resource in ResourceList)
					{
						_formResources = resource;

						// IsValid is reset for each resource; any failure is kept in allValid for
						// the check after the loop.
						IsValid = true;
						GetResources();

						if (IsValid && !SkipFormUpdate)
						{
							// The connection is opened lazily, only once a resource actually needs
							// the server.
							if (formsManager.Connection == null)
							{
								formsManager.Open(SmartObjectConnectionString);
								ImpersonateUser(formsManager);
							}

							SelectForm(formsManager);

							if (IsValid)
							{
								// The local copy is applied when it is at least as new as either
								// server date; otherwise it is only validated and conflicts are
								// reported.
								if (ModifiedDate >= _formInfo.ModifiedDate || ModifiedDate >= ServerModifiedDate)
								{
									UpdateForm();

									if (IsValid)
									{
										if (!DeploymentLookup.ContainsKey(FormName))
										{
											DeploymentLookup.Add(FormName, ServerModifiedDate);
										}

										formIds.Add(ServerDefinition.Guid);
									}
								}
								else if (ModifiedDate < ServerModifiedDate)
								{
									ValidateForm();
								}

								CheckSharepointDeployment(formsManager.Connection);
							}
						}

						if (!IsValid)
						{
							allValid = false;
						}
					}

					if (!allValid)
					{
						AppendMessage();

						return false;
					}
					else
					{
						if (formsManager.Connection == null)
						{
							formsManager.Open(SmartObjectConnectionString);
							ImpersonateUser(formsManager);
						}

						FormCollection forms = new FormCollection();
						// Several resources may target one form, so each form is checked out and
						// deployed once.
						foreach (Guid id in (formIds.Distinct()))
						{
							// _formInfoCache is keyed by server Guid, matching the ids collected
							// here.
							if (!_formInfoCache[id].IsCheckedOut)
							{
								formsManager.CheckOutForm(id);
							}

							forms.Add(_formDefinitionCache[id]);
						}

						if (forms.Count > 0)
						{
							Deploy(formsManager, forms.ToXml());
						}
					}
				}
				finally
				{
					// The connection is disposed even on exceptions, and Connection is cleared so
					// it is not reused.
					if (formsManager.Connection != null)
					{
						formsManager.Connection.Dispose();
						formsManager.Connection = null;
					}
				}
			}

			return true;
		}

		#endregion Public

		private void ImpersonateUser(FormsManager formsManager)
		{
			// Impersonation is skipped when no user is given or when the current identity is a
			// ClaimsIdentity.
			if (!string.IsNullOrEmpty(UserFqn) && !System.Threading.Thread.CurrentPrincipal.Identity.GetType().Name.Equals("ClaimsIdentity", StringComparison.Ordinal))
			{
				formsManager.ImpersonateUser(UserFqn);
			}
		}
	}

	#endregion Methods
}
