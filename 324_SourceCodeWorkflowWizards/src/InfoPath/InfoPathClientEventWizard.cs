/*
 * Creates or reopens an InfoPath client event in a workflow process, either on its own or when
 * started from the process wizard. Each of the four initialize overrides funnels into
 * MainInitialization. It finds the process, activity and event parents, loads the process-level
 * InfoPath settings, then creates or picks up the client event according to the wizard status. It
 * also chooses normal or advanced mode and builds the page list. If the process has no InfoPath
 * process settings when the wizard is dropped, an InfoPath Process Wizard is inserted ahead of
 * this one. On finish the form-template state is written back and another client event wizard can
 * be queued. A non-null InitializationArgs marks a run started from the process wizard; such runs
 * get no welcome or summary page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.WizardFramework;
using K2 = SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.InfoPath
{
	/// <summary>
	/// InfoPath Client Event Wizard
	/// </summary>
	[ConfigurationName("InfoPath Client Event Wizard")]
	[DisplayName("SourceCode.Workflow.Wizards.InfoPath.Resources.Resource", "InfoPathClientEventWizardDisplayName", typeof(InfoPathClientEventWizard))]
	[Description("SourceCode.Workflow.Wizards.InfoPath.Resources.Resource", "InfoPathClientEventWizardDescription", typeof(InfoPathClientEventWizard))]
	[ToolboxBitmap(typeof(InfoPathProcessWizard), "Resources.infopath_client_event_wizard.ico")]
	public class InfoPathClientEventWizard : Wizard
	{
		#region Fields
		/// <summary>
		/// Split on commas in OnCanConfigureInstance, so several wizard names can be listed here;
		/// without a comma it yields one entry.
		/// </summary>
		private const string _processWizardsDenied = "Forms Process Property Wizard";
		/// <summary>
		/// Filled on the first OnCanConfigureInstance call that finds a process parent, and reused
		/// on later calls.
		/// </summary>
		List<String> wizardsDenied = new List<string>();

		/// <summary>
		/// True when the parent is a process or activity. While it is true, form template changes
		/// are not flagged in EventItem_PropertyChanged.
		/// </summary>
		bool _isNewEvent;
		bool _isNewActivity;
		/// <summary>
		/// Set by EventItem_PropertyChanged, then read and cleared by TogglePages.
		/// </summary>
		bool _formTemplateChanged;
		/// <summary>
		/// When false, OnWizardDroppedMustContinue inserts the process wizard before this one.
		/// </summary>
		bool _hasIpProcessSettings;
		InfoPathProcessPropertyWizardDefinition _ipProcessSettings;
		Design.DefaultActivity _newActivity;
		InfoPathClientEvent _ipClientEvent;
		InfoPathProcessWizard _ipProcessWizard;
		WelcomePage _welcomePage;
		SummaryPage _summaryPage;
		Process _process;
		Activity _activity;
		K2.Event _event;
		/// <summary>
		/// A new cache is created on every initialization and handed to the form templates and to
		/// the pages.
		/// </summary>
		CredentialCache _credentials; 
		#endregion

		#region Constructors
		public InfoPathClientEventWizard()
		{
			// InitializationArgs casts Definition with "as", so Definition must stay an
			// InfoPathWizardDefinition or those accessors throw on null.
			Definition = new InfoPathWizardDefinition();			
		} 
		#endregion

		#region Properties
		private bool HasClientEventFormTemplate 
		{
			get 
			{ 
				// The checks short-circuit from the event down to the template's own IsValid, so a
				// missing link yields false rather than an exception.
				return _ipClientEvent != null && _ipClientEvent.EventItem != null && _ipClientEvent.EventItem.FormTemplate != null && _ipClientEvent.EventItem.FormTemplate.IsValid(); 
			}
		}
		public InfoPathInitilzationArgs InitializationArgs
		{
			get { return (Definition as InfoPathWizardDefinition).InitArgs; }
			set { (Definition as InfoPathWizardDefinition).InitArgs = value; }
		}
		#endregion

		#region Overriden methods
		/// <summary>
		/// The base initializer runs first, then MainInitialization receives the current Status to
		/// choose the matching setup path.
		/// </summary>
		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewExecution(e);
			MainInitialization(e, this.Status);
		}

		public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewDelayedExecution(e);
			MainInitialization(e, this.Status);
		}

		public override void InitializeForReExecution(WizardInitializeArgs e)
		{
			base.InitializeForReExecution(e);
			MainInitialization(e, this.Status);
		}

		public override void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForDelayedExecution(e);
			MainInitialization(e, this.Status);
		}

		public override void Execute(IWizardHostService host)
		{
			try
			{
				base.Execute(host);
				// Aligns where the form is saved with where the template is deployed, but only
				// when the two differ. For example, SharePoint deployment with Embedded saving
				// becomes SharePoint saving. Network deployment with SharePoint saving becomes
				// Embedded, while a save location already set to Network stays unchanged.
				if (_ipClientEvent.EventItem.FormTemplate != null && _ipClientEvent.EventItem.FormTemplate.DeploymentLocation != _ipClientEvent.EventItem.SaveFormLocation)
				{
					if (_ipClientEvent.EventItem.FormTemplate.DeploymentLocation == FormTemplateLocations.Network)
					{
						_ipClientEvent.EventItem.SaveFormLocation = FormTemplateLocations.Embedded;
					}
					else
					{
						_ipClientEvent.EventItem.SaveFormLocation = _ipClientEvent.EventItem.FormTemplate.DeploymentLocation;
					}
				}
				// In a standalone run the summary option to configure a further client event is
				// hidden here.
				if (InitializationArgs == null && _summaryPage != null)
				{
					_summaryPage.ConfigureClientEventIsVisible = false;
				}
			}
			catch (Exception ex)
			{
				Common.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Exclamation, ex.Message);
			}
		}

		/// <summary>
		/// Returns false when a denied process wizard is registered. During a process-wizard run it
		/// depends on the process form template settings. Otherwise a process parent is accepted
		/// and an activity only if it has no client event yet.
		/// </summary>
		protected override bool OnCanConfigureInstance(object parent)
		{
			try
			{
				// If this is called from a process level wizard, don't allow this to configure if a process wizard is active.
				Process processParent = null;

				if (parent is Process)
				{
					processParent = parent as Process;
				}
				if (parent is Activity)
				{
					processParent = ((Activity)parent).Process;
				}

				if (processParent != null)
				{
					// Only create the list of denied wizards the first time.
					if (wizardsDenied.Count.Equals(0))
					{
						wizardsDenied.AddRange(_processWizardsDenied.Split(','));
					}

					// If the process already carries a denied wizard, this wizard may not
					// configure it.
					if (WizardHelper.RegisteredItemExists(processParent, wizardsDenied))
					{
						return false;
					}
				}

				// If this method has been called while the process settings wizard is still running, check the process form template settings.
				if (InitializationArgs != null)
				{
					if (parent is Process)
					{
						// Only the first InfoPath process definition with at least one template
						// decides. A SharePoint template needs a site URL and a Network template a
						// deployment path. Other locations move on to the next definition, and a
						// definition with no templates returns false.
						foreach (PropertyWizardDefinition wizardDefinition in ((Process)parent).WizardDefinition.PropertyWizardDefinitions)
						{
							InfoPathProcessPropertyWizardDefinition processDefinition = wizardDefinition as InfoPathProcessPropertyWizardDefinition;
							if (processDefinition != null)
							{
								if (processDefinition.FormTemplates.Count > 0)
								{
									FormTemplateItem item = processDefinition.FormTemplates[0];
									if (item.Location == FormTemplateLocations.SharePoint)
									{
										return (item.SPSiteUrl).DesignTimeValue != String.Empty;
									}
									else if (item.Location == FormTemplateLocations.Network)
									{
										return (item.DeploymentPath).DesignTimeValue != String.Empty;
									}
									continue;
								}
								return false;
							}
						}
					}
					else if (parent is Activity)
					{
						// During a process-wizard run an activity parent is never accepted.
						return false;
					}
				}

				if (parent is Process)
				{
					return true;
				}
				else if (parent is Activity)
				{
					// An activity may hold only one client event.
					return (!HasClientEvent(parent as Activity));
				}

				return false;
			}
			catch (Exception exception)
			{
				// The message is shown only when a host is attached; the method still returns
				// false.
				if (Host != null)
				{
					Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Exclamation, exception.Message);
				}
				return false;
			}
		}

		protected override bool OnWizardDroppedMustContinue(object parent, IWizardHostService wizardHost)
		{
			try
			{
				if (_hasIpProcessSettings)
				{
					return true;
				}

				// Creates the process wizard from configuration and tells it which client event it
				// serves. It is inserted at index 0 so it runs first, then the host jumps to it
				// and this wizard is disabled until the process settings exist.
				_ipProcessWizard = (ConfigurationManager.Wizards["InfoPath Process Wizard"] as TypeElementBase).CreateInstance() as InfoPathProcessWizard;
				_ipProcessWizard.HasBeenCalledFromClientEventWizard = true;
				_ipProcessWizard.ClientEventCalledFrom = _ipClientEvent;
				_ipProcessWizard.Initialize(new WizardInitializeArgs(_process, false, 0));
				wizardHost.InsertWizard(0, _ipProcessWizard, _process);
				wizardHost.FinishButtonBehaviour = WizardHostFinishBehaviour.Goto;
				wizardHost.GotoWizard(_ipProcessWizard);
				this.Enabled = false;
				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Exclamation, ex.Message);
				return false;
			}
		}

		protected override bool OnFinish(IWizardHostService host)
		{
			try
			{
				bool finished = base.OnFinish(host);
				if (finished)
				{
					// Stored so that MainInitialization reopens the wizard in the same mode on a
					// later run.
					_ipClientEvent.EventItem.RunWizardInAdvanced = (WizardMode == WizardModes.Advanced);
					SetMustUpdate();
					// Templates are enabled before DeleteFormTemplates runs on the same
					// collection.
					Common.K2EnableFormTemplates(_ipProcessSettings.FormTemplates);
					Common.DeleteFormTemplates(_ipProcessSettings.FormTemplates);
					if (_ipClientEvent != null)
					{
						_ipClientEvent.AddTaskFormsDataFields();
					}

					// Only a standalone run whose summary page asks for it queues a fresh client
					// event wizard on the same process.
					if (InitializationArgs == null && _summaryPage.ConfigureClientEvent)
					{
						InfoPathClientEventWizard wizard = (ConfigurationManager.Wizards["InfoPath Client Event Wizard"] as TypeElementBase).CreateInstance() as InfoPathClientEventWizard;
						wizard.Initialize(new WizardInitializeArgs(_process, false, 0));
						Host.AddWizard(wizard, _process);
						this.Host.FinishButtonBehaviour = WizardHostFinishBehaviour.Goto;
					}

					// If any page reports an error, the wizard navigates to it and returns false
					// so it stays open. InitializationArgs is cleared only on a clean finish.
					WizardPage errorPage = WizardHelper.GetErrorPage(Host, Pages);
					if (errorPage == null)
					{
						InitializationArgs = null;
						return true;
					}

					OnNavigateToPage(errorPage, Direction.Forward);
					return false;
				}
				return false;
			}
			catch (Exception exception)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Exclamation, exception.Message);
				return false;
			}
		}

		protected override bool OnCancel(IWizardHostService host)
		{
			try
			{
				bool canceled = base.OnCancel(host);
				// Form templates are deleted whatever base.OnCancel returned.
				Common.DeleteFormTemplates(_ipProcessSettings.FormTemplates);
				return canceled;
			}
			catch (Exception exception)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Exclamation, exception.Message);
				return false;
			}
		}

		protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
		{
			try
			{
				// Save form settings are refreshed before every page change, so a template change
				// made on one page shows on the next.
				TogglePages();
				return base.OnNavigateToPage(destinationPage, direction);
			}
			catch (Exception exception)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Exclamation, exception.Message);
				return false;
			}
		}
		#endregion

		#region EventHandling methods
		/// <summary>
		/// Called when a property has changed.
		/// </summary>
		/// <param name="sender">The object that sent the event</param>
		/// <param name="e">The event args containing information about the event.</param>
		void EventItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.CompareTo("FormTemplate") == 0)
			{
				// Only an existing event counts as changed, and only when the new template item
				// has a value; new events never set the flag.
				bool formTemplateChanged = (!_isNewEvent && e.NewValue != null && (e.NewValue as FormTemplateItem).HasValue);
				if (formTemplateChanged)
				{
					_formTemplateChanged = true;
				}
			}
		} 
		#endregion

		#region Methods
		/// <summary>
		/// Main wizard initialization.
		/// </summary>
		/// <param name="e">The properties needed to initialize this wizard.</param>
		private void MainInitialization(WizardInitializeArgs e, WizardStatus status)
		{
			// Parents must be resolved first, because the process settings and their credentials
			// are read from _process.
			_credentials = new CredentialCache();
			InitializeExistingK2Objects(e);
			_hasIpProcessSettings = InfoPathProcessPropertyWizardDefinition.Exists(_process);
			_ipProcessSettings = Common.InitializeProcessSettings(_process);
			Common.SetCredentials(_ipProcessSettings.FormTemplates, _credentials);

			switch (status)
			{
				case WizardStatus.New:
					NewInitialization(e);
					break;
				case WizardStatus.NewDelayed:
					NewDelayedInitialization(e);
					// A new delayed run returns here and skips the template reset, XSN setup, mode
					// selection, pages and handlers below.
					return;
				case WizardStatus.ReExecute:
					ReExecutionInitialization(e);
					break;
				case WizardStatus.Delayed:
					DelayedInitialization(e);
					break;
			}

			// Clears every template's MustUpdate flag; SetMustUpdate on finish sets it again for
			// the client event's template only.
			_ipProcessSettings.FormTemplates.ResetAllItemsMustUpdate();
			if (HasClientEventFormTemplate)
			{
				_ipClientEvent.EventItem.FormTemplate.InitializeXsn(false);
			}

			if (_ipClientEvent.EventItem.RunWizardInAdvanced)
			{
				SetWizardMode(WizardModes.Advanced);
			}
			else
			{
				SetWizardMode(WizardModes.Normal);
			}
			AddPages();
			// Only standalone runs apply pending save form changes right after the pages are
			// built.
			if (InitializationArgs == null)
			{
				TogglePages();
			}
			AddHandlers();
		}

		/// <summary>
		/// Checks to see if the K2 activity passed in has a client event.
		/// </summary>
		/// <param name="activity">The K2 activity to be checked.</param>
		/// <returns>True if the K2 activity has a client event, else false.</returns>
		private static bool HasClientEvent(Activity activity)
		{
			// Returns true at the first event whose type is Client.
			foreach (global::SourceCode.Workflow.Authoring.Event eventItem in activity.Events)
			{
				if (eventItem.Type == EventTypes.Client)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Initializes the 'K2 parents' if their exists any. (i.e. process, activity)
		/// </summary>
		/// <param name="e">The properties needed to initialize this wizard.</param>
		private void InitializeExistingK2Objects(WizardInitializeArgs e)
		{
			// A process parent means both activity and event are new, and an activity parent means
			// only the event is new. An event parent leaves both flags at their defaults and loads
			// the existing event, activity and process.
			if (e.Parent is Process)
			{
				_process = e.Parent as Process;
				_isNewActivity = true;
				_isNewEvent = true;
			}
			else if (e.Parent is Activity)
			{
				_activity = e.Parent as Activity;
				_process = _activity.Process;
				_isNewEvent = true;
			}
			else if (e.Parent is K2.Event)
			{
				_event = e.Parent as K2.Event;
				_activity = ((K2.Event)e.Parent).Activity;
				_process = _activity.Process;
			}
		}

		/// <summary>
		/// Is called when the wizard is created for a new execution.
		/// </summary>
		private void NewInitialization(WizardInitializeArgs e)
		{
			// With a process parent a default activity and its wizard definition are created
			// first; the event is then inserted at e.InsertIndex.
			if (e.Parent is K2.Process)
			{
				_newActivity = new Design.DefaultActivity();
				_process.Activities.Add(_newActivity);
				InfoPathClientEvent.AddDefaultActivityWizardDefinition(_newActivity);
				_ipClientEvent = new InfoPathClientEvent();
				_newActivity.Events.Insert(e.InsertIndex, _ipClientEvent);
				_ipClientEvent.AddWizardDefinition(Definition);
				_ipClientEvent.AddInfoPathSucceedingRule();
			}

			if (e.Parent is K2.Activity)
			{
				_ipClientEvent = new InfoPathClientEvent();
				_activity.Events.Insert(e.InsertIndex, _ipClientEvent);
				_ipClientEvent.AddWizardDefinition(Definition);
				_ipClientEvent.AddInfoPathSucceedingRule();
			}
		}

		/// <summary>
		/// Is called when a delayed wizard items is added to the wizardhost.
		/// </summary>
		private void NewDelayedInitialization(WizardInitializeArgs e)
		{
			// Same as NewInitialization, except the event is appended to the end of the activity's
			// events instead of inserted at an index.
			if (e.Parent is K2.Process)
			{
				_newActivity = new Design.DefaultActivity();
				_process.Activities.Add(_newActivity);
				InfoPathClientEvent.AddDefaultActivityWizardDefinition(_newActivity);
				_ipClientEvent = new InfoPathClientEvent();
				_newActivity.Events.Add(_ipClientEvent);
				_ipClientEvent.AddWizardDefinition(Definition);
				_ipClientEvent.AddInfoPathSucceedingRule();
			}

			if (e.Parent is K2.Activity)
			{
				_ipClientEvent = new InfoPathClientEvent();
				_activity.Events.Add(_ipClientEvent);
				_ipClientEvent.AddWizardDefinition(Definition);
				_ipClientEvent.AddInfoPathSucceedingRule();
			}
		}

		/// <summary>
		/// Is called when the wizard is has been executed before.
		/// </summary>
		private void ReExecutionInitialization(WizardInitializeArgs e)
		{
			// The existing event is picked up only when it is already an InfoPathClientEvent;
			// otherwise _ipClientEvent is left unchanged.
			if (e.Parent is global::SourceCode.Workflow.Authoring.Event && _event is InfoPathClientEvent)
			{
				_ipClientEvent = _event as InfoPathClientEvent;
				_ipClientEvent.AddInfoPathSucceedingRule();
			}
		}

		/// <summary>
		/// Is called when a delayed wizard has been added to the wizardhost.
		/// </summary>
		private void DelayedInitialization(WizardInitializeArgs e)
		{
			if (e.Parent is global::SourceCode.Workflow.Authoring.Event && _event is InfoPathClientEvent)
			{
				_ipClientEvent = _event as InfoPathClientEvent;
				_ipClientEvent.AddInfoPathSucceedingRule();
			}
		}

		/// <summary>
		/// Add wizardpages for the client event.
		/// </summary>
		private void AddPages()
		{
			// The welcome and summary pages surround the shared client event pages only in
			// standalone runs.
			if (InitializationArgs == null)
			{
				_welcomePage = new WelcomePage(WizardTypes.Client);
				Pages.Add(_welcomePage);
			}

			Common.AddInfoPathClientEventPages(Pages, _ipClientEvent, Host, _credentials, _isNewEvent, _isNewActivity, false, InitializationArgs);

			if (InitializationArgs == null)
			{
				_summaryPage = new SummaryPage(WizardTypes.Client);
				Pages.Add(_summaryPage);
			}
		}

		/// <summary>
		/// Updates the save form settings when the form template has changed.
		/// </summary>
		private void TogglePages()
		{
			// Acts only once per flagged change, since the flag is cleared right after the update.
			if (_formTemplateChanged)
			{
				Common.UpdateSaveFormSettings(_ipClientEvent, Host);
				_formTemplateChanged = false;
			}
		}

		/// <summary>
		/// Sets the MustUpdate flag on the client event form template.
		/// </summary>
		private void SetMustUpdate()
		{
			// Only a present and valid template is marked.
			if (HasClientEventFormTemplate)
			{
				_ipClientEvent.EventItem.FormTemplate.MustUpdate = true;
			}
		}

		/// <summary>
		/// Add event handlers.
		/// </summary>
		private void AddHandlers()
		{
			// The handler is attached after the pages are built, so changes made while they are
			// set up are not flagged.
			_ipClientEvent.EventItem.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(EventItem_PropertyChanged);
		} 
		#endregion
	}
}
