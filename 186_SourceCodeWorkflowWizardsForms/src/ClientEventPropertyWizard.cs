/*
 * Configures a client event on an activity by running a page sequence over the event's
 * ClientEventItem. Initialize must run first: it captures the parent event, moves settings from a
 * beta item's wizard definition onto the item, and builds the pages. OnActivated then reads the
 * current form part, runtime URL, state name and parameters into properties that the pages share
 * and edit. The lazily created collections hold view-model data for those pages. OnFinish
 * validates, writes a cloned form part back into the item's Form, and resets the forms context to
 * Client, as Cancel also does.
 */
using System;
using System.Collections.ObjectModel;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.Plugins.Forms.Environment;
using FormsPages = SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Forms
{
	[ConfigurationName("Forms Client Event Property Wizard")]
	[DisplayName("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ClientEventDisplayName", typeof(ClientEventPropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.Forms.Resources.Strings", "ClientEventDescription", typeof(ClientEventPropertyWizard))]
	public sealed class ClientEventPropertyWizard : PropertyWizard, IFormsClientEventWizard, IFormsWizard
	{
		/// <summary>
		/// Page references are kept so the visibility properties and OnFinish can reach them; they
		/// are assigned in Initialize and are null before it.
		/// </summary>
		FormsPages.AdvancedSettingsPage _advancedPage;
		/// <summary>
		/// Set in Initialize with an as-cast on the parent, so it is null for a parent that is not
		/// a ClientEvent; nearly every member dereferences it without a check.
		/// </summary>
		ClientEvent _clientEvent;
		FormsPages.SetRuleWorkflowActionPage _setRulePage;
		FormsPages.TransferFormDataToProcessPage _setRuleParametersPage;
		/// <summary>
		/// Backing fields for the collections and helpers below, each created on its first read.
		/// </summary>
		ObservableCollection<StateModel> _states;
		ObservableCollection<FormParameterModel> _formParameters;
		ObservableCollection<RuleModel> _loadRules;
		ObservableCollection<RuleModel> _submitRules;
		ObservableCollection<RuleModel> _afterSubmitRules;
		HandlerItemCollection _loadActions;
		ObservableCollection<MappingModel> _loadResults;
		HandlerItemCollection _submitActions;
		ObservableCollection<MappingModel> _submitParameters;
		ViewSourceLookup _viewSourceLookup;
		ObservableCollection<ItemReferenceModel> _itemReferences;
		ObservableCollection<ViewInstanceModel> _viewInstances;
		/// <summary>
		/// Filled by InitializeTreePath on its first read unless a caller has set it first.
		/// </summary>
		string[] _initialTreePath;
		FormsServerField _formsServerField;

		public ClientEventPropertyWizard()
		{
			this.Definition = new Design.Forms.ClientEventPropertyWizardDefinition();
		}

		protected override bool OnCanConfigureInstance(object parent)
		{
			// Only activity parents can host this wizard; any other parent object is refused.
			if ((parent is Activity) == true)
				return true;

			return false;
		}

		protected override bool OnCancel(IWizardHostService host)
		{
			// Clears the forms context back to Client with a null value, matching what a
			// successful finish does.
			WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.Client, null);
			return base.OnCancel(host);
		}

		protected override void OnActivated()
		{
			// The form is loaded only when it has exactly one part and that part is a FormPart. In
			// any other case FormPart, RuntimeUrl and StateName keep their earlier values.
			if (_clientEvent.ClientEventItem.Form != null && _clientEvent.ClientEventItem.Form.Parts.Count == 1 && _clientEvent.ClientEventItem.Form.Parts[0] is FormPart)
			{
				FormPart = (FormPart)_clientEvent.ClientEventItem.Form.Parts[0];
				if (FormPart.RuntimeUrl != null && FormPart.RuntimeUrl.Parts.Count == 1)
				{
					// A runtime URL made of several parts, or of a non-library part, leaves
					// RuntimeUrl unset, so OnFinish falls back to the advanced page's default
					// field.
					if (FormPart.RuntimeUrl.Parts[0] is ArtifactLibraryFieldPart)
						RuntimeUrl = (ArtifactLibraryFieldPart)FormPart.RuntimeUrl.Parts[0];
				}

				StateName = FormPart.StateName;
				FormParameters.Init(this);
			}

			base.OnActivated();
		}

		protected override bool OnFinish(IWizardHostService host)
		{
			if (base.OnFinish(host))
			{
				// Changes are committed only when no page reports an error. Otherwise the wizard
				// navigates to the first failing page and returns false.
				WizardPage errorPage = Wizards.WizardHelper.GetErrorPage(base.Host, base.Pages);
				if (errorPage == null)
				{
					WizardData.ModifiedDate = DateTime.Now;
					if (RuntimeUrl == null)
					{
						// Asks the advanced page's runtime URL box for its default field and uses
						// it only when that field is a single ArtifactLibraryFieldPart.
						_advancedPage.txtRuntimeUrl.GetDefaultField();
						if (_advancedPage.txtRuntimeUrl.K2Field.Parts.Count == 1 && _advancedPage.txtRuntimeUrl.K2Field.Parts[0] is ArtifactLibraryFieldPart)
							RuntimeUrl = (ArtifactLibraryFieldPart)_advancedPage.txtRuntimeUrl.K2Field.Parts[0];
					}

					// The form part is edited as a clone, so the item's existing form is untouched
					// until the new field is assigned below.
					FormPart formPart = FormPart.Clone<FormPart>();
					formPart.StateName = StateName;
					formPart.RuntimeUrl = new K2Field(new K2FieldPart[] { RuntimeUrl });
					// Parameters are rebuilt from scratch, and any parameter whose value field has
					// no parts is dropped. For example, three parameters where one is left empty
					// yield two entries.
					formPart.FormParameters.Clear();
					foreach (var item in FormParameters)
					{
						if (item.Value.K2Field.Parts.Count > 0)
							formPart.FormParameters.Add(item.Name, item.Value.K2Field);
					}

					// Replaces the item's form with a single-part field holding the edited clone.
					WizardData.Form = new K2Field(new K2FieldPart[] { formPart });
					WizardHelper.SetContext(host.ServiceProvider, FormsContextEnum.Client, null);
					return true;
				}

				OnNavigateToPage(errorPage, Direction.Finish);
			}

			return false;
		}

		public bool IsSetRulePageVisible
		{
			// Valid only after Initialize, which creates the page behind this property.
			get { return _setRulePage.Visible; }
			set { _setRulePage.Visible = value; }
		}

		public bool IsSetRuleParametersPageVisible
		{
			get { return _setRuleParametersPage.Visible; }
			set { _setRuleParametersPage.Visible = value; }
		}

		public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);
			_clientEvent = e.Parent as ClientEvent;
			// Migration runs only for items still flagged as beta.
			if (_clientEvent != null && _clientEvent.ClientEventItem != null && _clientEvent.ClientEventItem.IsBeta)
			{
				ClientEventPropertyWizardDefinition clientEventDef = null;
				if (_clientEvent.WizardDefinition != null && _clientEvent.WizardDefinition.PropertyWizardDefinitions != null)
				{
					// The first ClientEventPropertyWizardDefinition found is used, and any later
					// ones are ignored.
					foreach (PropertyWizardDefinition propWizDef in _clientEvent.WizardDefinition.PropertyWizardDefinitions)
					{
						if ((propWizDef is ClientEventPropertyWizardDefinition) == true)
						{
							clientEventDef = (ClientEventPropertyWizardDefinition)propWizDef;
							break;
						}
					}
				}

				if (clientEventDef != null)
				{
					_clientEvent.ClientEventItem.StateID = clientEventDef.StateID;
					if (clientEventDef.FormPart != null)
					{
						// An existing single FormPart is updated in place with the definition's
						// ID, name and state, keeping its other settings. Otherwise the whole form
						// is replaced by a clone of the definition's part.
						if (_clientEvent.ClientEventItem.Form != null && _clientEvent.ClientEventItem.Form.Parts.Count == 1 && _clientEvent.ClientEventItem.Form.Parts[0] is FormPart)
						{
							FormPart part = _clientEvent.ClientEventItem.Form.Parts[0] as FormPart;
							part.ID = clientEventDef.FormPart.Guid;
							part.Name = clientEventDef.FormPart.Name;
							part.StateName = clientEventDef.FormPart.StateName;
							_clientEvent.ClientEventItem.Form = new K2Field(new K2FieldPart[] { part });
						}
						else
						{
							_clientEvent.ClientEventItem.Form = new K2Field(new K2FieldPart[] { clientEventDef.FormPart.Clone<FormPart>() });
						}
					}

					if (clientEventDef.LoadRule != null)
					{
						_clientEvent.ClientEventItem.LoadRule = clientEventDef.LoadRule.Clone<WorkflowRule>();
					}

					if (clientEventDef.SubmitRule != null)
					{
						_clientEvent.ClientEventItem.SubmitRule = clientEventDef.SubmitRule.Clone<WorkflowRule>();
					}

					// Strip settings are copied only when a location is set. The message,
					// after-submit ID and navigate URL are alternatives, tried in that order, and
					// only the first one present is copied. A definition with both a message and a
					// URL transfers just the message.
					if (clientEventDef.WorkflowStripLocation.HasValue)
					{
						_clientEvent.ClientEventItem.WorkflowStripLocation = clientEventDef.WorkflowStripLocation;
						if (!String.IsNullOrEmpty(clientEventDef.WorkflowMessage))
						{
							_clientEvent.ClientEventItem.WorkflowMessage = new K2Field(new K2FieldPart[] { new ValueTypePart(clientEventDef.WorkflowMessage) });
						}
						else if (clientEventDef.WorkflowAfterSubmitID != Guid.Empty)
						{
							_clientEvent.ClientEventItem.WorkflowAfterSubmitID = clientEventDef.WorkflowAfterSubmitID;
						}
						else if (!String.IsNullOrEmpty(clientEventDef.WorkflowNavigateUrl))
						{
							_clientEvent.ClientEventItem.WorkflowNavigateUrl = new K2Field(new K2FieldPart[] { new ValueTypePart(clientEventDef.WorkflowNavigateUrl) });
						}
					}

					// Clearing the definition's form part and the beta flag makes a later
					// Initialize skip this migration block.
					clientEventDef.FormPart = null;
					_clientEvent.ClientEventItem.IsBeta = false;
				}
			}

			// Pages are added in navigation order. The two set-rule pages and the advanced page
			// are also stored in fields for later access.
			base.Pages.Add(new FormsPages.SelectFormStatePage((ClientEventItem)_clientEvent.EventItem, this));
			base.Pages.Add(new FormsPages.ClientEventItemReferencePage(_clientEvent.ClientEventItem, this));
			base.Pages.Add(new FormsPages.ConfigureFormParametersPage(_clientEvent.ClientEventItem, this));
			base.Pages.Add(new FormsPages.ConfigureWorkflowLoadRulePage(_clientEvent.ClientEventItem, this));
			base.Pages.Add(new FormsPages.TransferProcessDataToFormPage(_clientEvent.ClientEventItem, this));
			base.Pages.Add(new FormsPages.ConfigureActionsDisplayPage(_clientEvent.ClientEventItem, this));
			base.Pages.Add(_setRulePage = new FormsPages.SetRuleWorkflowActionPage(_clientEvent.ClientEventItem, this));
			base.Pages.Add(_setRuleParametersPage = new FormsPages.TransferFormDataToProcessPage(_clientEvent.ClientEventItem, this));
			base.Pages.Add(new Notification.EventHeaderPage(_clientEvent.EventItem));
			base.Pages.Add(new Notification.EventNotificationPage463(_clientEvent));
			base.Pages.Add(_advancedPage = new FormsPages.AdvancedSettingsPage(_clientEvent.ClientEventItem, this));
		}

		public IWizardData WizardData
		{
			// The wizard data is the event's own item, so OnFinish writes directly onto the client
			// event.
			get { return _clientEvent.ClientEventItem; }
		}

		/// <summary>
		/// Filled by OnActivated and read by OnFinish to build the saved form part.
		/// </summary>
		public FormPart FormPart { get; set; }
		public ArtifactLibraryFieldPart RuntimeUrl { get; set; }
		public bool IsLatest { get; set; }
		public SourceCode.Forms.Authoring.Form ServerForm { get; set; }
		public string StateName { get; set; }
		public ObservableCollection<StateModel> States
		{
			// Each collection getter creates an empty collection on its first read and returns
			// that same instance on every later read.
			get
			{
				if (_states == null )
					_states = new ObservableCollection<StateModel>();

				return _states;
			}
		}

		public ObservableCollection<FormParameterModel> FormParameters
		{
			get
			{
				if (_formParameters == null)
					_formParameters = new ObservableCollection<FormParameterModel>();

				return _formParameters;
			}
		}

		public ObservableCollection<RuleModel> LoadRules
		{
			get
			{
				if (_loadRules == null)
					_loadRules = new ObservableCollection<RuleModel>();

				return _loadRules;
			}
		}

		public ObservableCollection<RuleModel> SubmitRules
		{
			get
			{
				if (_submitRules == null)
					_submitRules = new ObservableCollection<RuleModel>();

				return _submitRules;
			}
		}

		public ObservableCollection<RuleModel> AfterSubmitRules
		{
			get
			{
				if (_afterSubmitRules == null)
					_afterSubmitRules = new ObservableCollection<RuleModel>();

				return _afterSubmitRules;
			}
		}

		public HandlerItemCollection LoadActions
		{
			get
			{
				if (_loadActions == null)
					_loadActions = new HandlerItemCollection(this);

				return _loadActions;
			}
		}

		public ActionModel LoadAction { get; set; }

		public ObservableCollection<MappingModel> LoadActionResults
		{
			get
			{
				if (_loadResults == null)
					_loadResults = new ObservableCollection<MappingModel>();

				return _loadResults;
			}
		}

		public HandlerItemCollection SubmitActions
		{
			get
			{
				if (_submitActions == null)
					_submitActions = new HandlerItemCollection(this);

				return _submitActions;
			}
		}

		public ActionModel SubmitAction { get; set; }

		public ObservableCollection<MappingModel> SubmitActionParameters
		{
			get
			{
				if (_submitParameters == null)
					_submitParameters = new ObservableCollection<MappingModel>();

				return _submitParameters;
			}
		}

		public ViewSourceLookup ViewSourceLookup
		{
			get
			{
				if (_viewSourceLookup == null)
					_viewSourceLookup = new ViewSourceLookup(this);

				return _viewSourceLookup;
			}
		}

		public ObservableCollection<ItemReferenceModel> ItemReferences
		{
			get
			{
				if (_itemReferences == null)
					_itemReferences = new ObservableCollection<ItemReferenceModel>();

				return _itemReferences;
			}
		}

		public ObservableCollection<ViewInstanceModel> ViewInstances
		{
			get
			{
				if (_viewInstances == null)
					_viewInstances = new ObservableCollection<ViewInstanceModel>();

				return _viewInstances;
			}
		}

		public string[] InitialTreePath
		{
			get
			{
				if (_initialTreePath == null)
					_initialTreePath = this.InitializeTreePath();

				return _initialTreePath;
			}
			set { _initialTreePath = value; }
		}

		public FormsServerField FormsServerField
		{
			get
			{
				// Built from FormPart on its first read and cached, so a later change to FormPart
				// does not rebuild it.
				if (_formsServerField == null)
					_formsServerField = WizardExtensions.InitializeFormsServerField(FormPart);

				return _formsServerField;
			}
		}

		/// <summary>
		/// Resets the item's rules, serial-number parameter, actions control and all after-submit
		/// settings, while leaving Form and StateID unchanged.
		/// </summary>
		public void ClearStateConfiguration()
		{
			_clientEvent.ClientEventItem.LoadRule = null;
			_clientEvent.ClientEventItem.SerialNumberParameter = null;
			_clientEvent.ClientEventItem.SubmitRule = null;
			_clientEvent.ClientEventItem.WorkflowActionsControl = null;
			_clientEvent.ClientEventItem.WorkflowAfterSubmitID = Guid.Empty;
			_clientEvent.ClientEventItem.WorkflowMessage = null;
			_clientEvent.ClientEventItem.WorkflowNavigateUrl = null;
			_clientEvent.ClientEventItem.WorkflowStripLocation = null;
		}

		/// <summary>
		/// Explicit implementation that exposes the base wizard host through IFormsWizard.
		/// </summary>
		IWizardHostService IFormsWizard.Host
		{
			get { return this.Host; }
		}
	}
}
