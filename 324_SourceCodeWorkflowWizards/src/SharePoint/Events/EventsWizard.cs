/*
 * Hosts a wizard that configures SharePoint event handling on a workflow process. Each initialize
 * path rebuilds the wizard data from the parent object, then reuses the first events property
 * definition already on the process or creates and registers a new one. That definition and the
 * wizard data are passed to EventsCommon, which builds the pages and handles navigation details.
 * On finish, once no page reports an error, the configured events and server settings are copied
 * into the definition and it is executed against the process. Cancelling removes the definition
 * from the process unless it has been executed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using SourceCode.Configuration;
using SourceCode.Design.SmartObjects;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Events.Pages;
using SourceCode.Workflow.Wizards.SharePoint.Events.Pages.ManageColumns;
using SourceCode.Workflow.Wizards.SharePoint.Events.Pages.ManageViews;
using SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages;
using SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages.ManageColumns;
using SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages.ManageViews;
using ModalWindow=SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow;
using SourceCode.Workflow.Management.Criteria;

namespace SourceCode.Workflow.Wizards.SharePoint.Events
{
	[ConfigurationName("AB09F08F-0287-4318-887B-5F5C9AC6A19C")]
	[DisplayName("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources", "labelProcessWizardDisplayName", typeof (EventsWizard))]
	[Description("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources", "labelProcessWizardDescription", typeof (EventsWizard))]
	[ToolboxBitmap(typeof (EventsWizard), "Resources.SharePointEventsWizard.ico")]
	public class EventsWizard : Wizard
	{
		public static bool ListChanged;
		public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources";
		/// <summary>
		/// Split on commas in OnCanConfigureInstance, so this value can name several wizards; here
		/// it names one.
		/// </summary>
		private const string _processWizardsDenied = "Forms Process Property Wizard";


		private WizardStatus _wizardStatus;
		private EventsCommon _eventsCommon;
		private ResManager _resMngr;
		/// <summary>
		/// Either found on the process by CheckForExistingWizardDefinition or created by
		/// InitializePropertyWizardDefinition, then passed to EventsCommon.
		/// </summary>
		private EventsPropertyWizardDefinition _propertyWizardDefinition;


		/// <summary>
		/// Replaced by InitWizardData on every initialize and every OnCanConfigureInstance call, so
		/// this first instance is only used until then.
		/// </summary>
		private WizardData _wizardData = new WizardData();
		/// <summary>
		/// Filled from _processWizardsDenied on the first check that has a process, and kept for
		/// later calls.
		/// </summary>
		private List<string> wizardsDenied = new List<string>();

		public EventsPropertyWizardDefinition PropertyWizardDefinition
		{
			get { return _propertyWizardDefinition; }
		}

		public ResManager ResMngr
		{
			get
			{
				// Created on first use and disposed in Dispose.
				if (_resMngr == null)
				{
					_resMngr = new ResManager(ResourceString);
				}
				return _resMngr;
			}
		}

		/// <summary>
		/// Culture passed to the resource lookups for the OnFinish error message.
		/// </summary>
		public System.Globalization.CultureInfo CI
		{
			get { return System.Globalization.CultureInfo.CurrentUICulture; }
		}

		#region Constructor

		public EventsWizard()
		{
			Definition = new EventsWizardDefinition();

			// Each mode change re-runs InitializePagesForDisplay on _eventsCommon, which
			// InitializeWizard creates.
			WizardModeChanged += EventsWizard_WizardModeChanged;
		}

		#endregion

		#region Wizard Types

		#region Common

		/// <summary>
		/// Shared by all four initialize overrides. The order matters: the wizard data must exist
		/// before CheckForExistingWizardDefinition reads its CurrentProcess, and the definition
		/// must be set before EventsCommon is built from it.
		/// </summary>
		public void InitializeWizard(WizardInitializeArgs e)
		{
			try
			{
				InitWizardData(e.Parent);

				if (CheckForExistingWizardDefinition(_wizardData.CurrentProcess))
				{
					// The first saved event is cloned into CurrentItem, so edits work on a copy
					// that reaches the saved list only in OnFinish. With no saved events, an
					// existing CurrentItem is kept and a new one is made only when it is null.
					if (_propertyWizardDefinition.SharePointEvents.Count > 0)
					{
						_propertyWizardDefinition.CurrentItem = _propertyWizardDefinition.SharePointEvents[0].Clone<SPEventItem>();
					}
					else
					{
						if (_propertyWizardDefinition.CurrentItem == null)
						{
							_propertyWizardDefinition.CurrentItem = new SPEventItem(this);
						}
					}
				}
				else
				{
					InitializePropertyWizardDefinition();
				}

				_eventsCommon = new EventsCommon(_propertyWizardDefinition, _wizardData, this);
				_eventsCommon.InitializePages(false);
				_wizardData.InitializeWizardMode(this,Status, _propertyWizardDefinition.RunAdvancedMode);
				// Called directly, so the pages are prepared for the starting mode whether or not
				// InitializeWizardMode raised a mode change.
				EventsWizard_WizardModeChanged(this, new EventArgs());
			}
			catch (Exception ex)
			{
				// Any exception during setup is shown in an error window instead of being
				// rethrown.
				ModalWindow.ShowMessage(ModalWindowIconTypes.Error,
                                        EventsResources.errorWindowTitle, ex.Message,
                                        ModalWindowButtonTypes.Ok);
			}
		}

		#endregion

		#region Types Executed

		/// <summary>
		/// Called when the wizard is initialized, if a new asyncronous execution has started.
		/// </summary>
		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Called when the wizard is initialized and there is an asyncronous execution.
		/// </summary>
		public override void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForDelayedExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Called when the wizard is initialized and there has not been an asyncronous execution prior.
		/// </summary>
		public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewDelayedExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Called when the wizard is being executed after it was initialized.
		/// </summary>
		public override void InitializeForReExecution(WizardInitializeArgs e)
		{
			base.InitializeForReExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Executes the wizard.
		/// </summary>
		public override void Execute(IWizardHostService host)
		{
			base.Execute(host);
		}

		#endregion
		#endregion

		#region Events

		#region On

		#region Overrides

		/// <summary>
		/// The parent may be a Process or an Activity; for an Activity its owning process is
		/// checked. Returns false only when the process already has a registered item named in the
		/// deny list, and true otherwise, including when the parent is neither type. It also
		/// rebuilds _wizardData as a side effect.
		/// </summary>
		protected override bool OnCanConfigureInstance(Object parent)
		{
			InitWizardData(parent);

			Process process = null;
			if(parent is Process)
			{
				process = parent as Process;
			}
			if (parent is Activity)
			{
				process = (parent as Activity).Process;
			}

			if (process != null)
			{
				if (wizardsDenied.Count.Equals(0))
				{
					wizardsDenied.AddRange(_processWizardsDenied.Split(new char[] { ',' }));
				}
				if (WizardHelper.RegisteredItemExists(process, wizardsDenied))
				{
					return false;
				}
			}

			return true;
		}

		protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
		{
			WizardPage destination = destinationPage;
			if (direction == Direction.Next)
			{
				_eventsCommon.GetNextPage(destinationPage, destination);
			}

			// Going back in basic mode, a metadata page is re-initialized, while returning to the
			// selection page first stores the current metadata settings.
			if (_wizardData.CurrentWizardMode == WizardModes.Basic && direction == Direction.Back)
			{
				if(destination is MetaDataSettingsPage)
				{
					_eventsCommon.InitializeMetaDataPage(destination as MetaDataSettingsPage);
				}
				else if (destination is EventsSelectionPage)
				{
					_eventsCommon.HoldMetadataSettings();
				}
			}

			// Runs on every navigation, in both directions and both modes.
			_eventsCommon.ToggleMetadataView();
			return base.OnNavigateToPage(destination, direction);
		}

		protected override bool OnFinish(IWizardHostService host)
		{
			try
			{
				// A null result means no page is in error, so the configuration can be saved.
				WizardPage page = WizardHelper.GetErrorPage(Host, Pages);
				if (page == null)
				{
					if (WizardMode == WizardModes.Basic)
					{
						// Basic mode keeps a single event at index 0. With an empty list the clone
						// is added; otherwise it overwrites the first entry and leaves any later
						// entries as they are.
						if (_propertyWizardDefinition.SharePointEvents.Count == 0)
						{
							_propertyWizardDefinition.SharePointEvents.Add(_propertyWizardDefinition.CurrentItem.Clone<SPEventItem>());
						}
						else
						{
							_propertyWizardDefinition.SharePointEvents[0] = _propertyWizardDefinition.CurrentItem.Clone<SPEventItem>();
						}
					}
					else
					{
						// Advanced mode reads only the first EventsSelectionSettings page. Its
						// temporary events replace the saved list only when there is at least one,
						// so an empty selection leaves the saved events unchanged.
						foreach (WizardPage wizardPage in Pages)
						{
							if (wizardPage is EventsSelectionSettings)
							{
								if (((EventsSelectionSettings)wizardPage).TempEvents.Count > 0)
								{
									_propertyWizardDefinition.SharePointEvents.Clear();
									foreach (SPEventItem item in ((EventsSelectionSettings)wizardPage).TempEvents)
									{
										_propertyWizardDefinition.SharePointEvents.Add(item.Clone<SPEventItem>());
									}
								}
								break;
							}
						}
					}
					//These are persisted objects, to be executed.
					_propertyWizardDefinition.K2ServerName = _eventsCommon.ManageAdvanceSettings.Page.RequiredSettings[typeof (WorkflowServerField)].Clone<K2Field>();
					_propertyWizardDefinition.K2ManagementServerName = _eventsCommon.ManageAdvanceSettings.Page.RequiredSettings[typeof (WorkflowManagementServerField)].Clone<K2Field>();

					// Set before Execute, so the flag stays true even if Execute throws, and
					// OnCancel then keeps the definition on the process.
					_propertyWizardDefinition.WizardHasExecuted = true;

					//Need to set auth server variables before executing
					_propertyWizardDefinition.Execute(_wizardData.CurrentProcess, _wizardData.GlobalCredentialCache);
					return true;
				}

				// Moves back to the page in error and returns false, so finishing does not
				// complete.
				OnNavigateToPage(page, Direction.Back);
				return false;
			}
			catch (Exception ex)
			{
				string strTitle = ResMngr.GetString("errorMessageBoxTitle", CI);
				string strErrorMessage = ResMngr.GetString("errorCouldNotCompleteConfiguration", CI);
				// The exception message is appended under the localized error text.
				strErrorMessage += Environment.NewLine + ex.Message;
				ModalWindow.ShowMessage(ModalWindowIconTypes.Error,
										strTitle, strErrorMessage,
										ModalWindowButtonTypes.Ok);
				return false;
			}
		}

		protected override bool OnCancel(IWizardHostService host)
		{
			// A definition that was never executed is taken off the process, undoing the
			// registration made when a new one was created.
			if (!_propertyWizardDefinition.WizardHasExecuted)
			{
				_wizardData.CurrentProcess.WizardDefinition.PropertyWizardDefinitions.Remove(_propertyWizardDefinition);
			}
			return base.OnCancel(host);
		}

		#endregion

		#endregion

		#region Private Properties
		private int GetActionSelected()
		{
			return 0; //DEFAULT ACTION
		}
		#endregion

		#endregion
		#region Methods

		#region Private

		/// <summary>
		/// CurrentProcess and GlobalCredentialCache, used by later steps, come from this rebuilt
		/// object.
		/// </summary>
		private void InitWizardData(Object parent)
		{
			_wizardData = new WizardData(parent);
		}

		private void InitializePropertyWizardDefinition()
		{
			// The new definition is registered on the process right away, before finishing, which
			// is why OnCancel has to remove it.
			PropertyWizardElement propertyWizardElement = ConfigurationManager.PropertyWizards["BBEB0643-3CEF-4f3b-BF99-AB6FCE83343F"];
			_wizardStatus = WizardStatus.Editing;
			if (propertyWizardElement != null)
			{
				_propertyWizardDefinition = new EventsPropertyWizardDefinition(propertyWizardElement);
				_wizardData.CurrentProcess.WizardDefinition.PropertyWizardDefinitions.Add(_propertyWizardDefinition);
				_propertyWizardDefinition.SharePointEvents = new SPEventItems(_propertyWizardDefinition);
				_propertyWizardDefinition.CurrentItem = new SPEventItem(_propertyWizardDefinition);
	      // The new item's event source type is derived from the definition's action type.
	      _propertyWizardDefinition.CurrentItem.EventSourceType = EventsCommon.GetEventSourceType(_propertyWizardDefinition.ActionType);
			}
			else
			{
				ModalWindow.ShowMessage(((PropertyWizard)Wizard).Host.WindowHandle, 
                                        EventsResources.errorWindowTitle, EventsResources.errorPropertyWizardNotFound,
                                        ModalWindowButtonTypes.Ok);
			}
		}

		/// <summary>
		/// Returns true for the first EventsPropertyWizardDefinition on the process and stores it
		/// in _propertyWizardDefinition; any later ones are ignored. A null process gives false.
		/// </summary>
		private bool CheckForExistingWizardDefinition(Process process)
		{
			if (process != null)
			{
				foreach (PropertyWizardDefinition propertyWizardDefinition in process.WizardDefinition.PropertyWizardDefinitions)
				{
					if (propertyWizardDefinition is EventsPropertyWizardDefinition)
					{
						_propertyWizardDefinition = propertyWizardDefinition as EventsPropertyWizardDefinition;
						return true;
					}
				}
			}

			return false;
		}
		#endregion

		#endregion
		#region Event Handling

		void EventsWizard_WizardModeChanged(object sender, EventArgs e)
		{
			_eventsCommon.InitializePagesForDisplay();
		}

		#endregion

		#region Dispose Wizard

		/// <summary>
		/// The fields are set to null even when disposing is false, while the owned objects are
		/// disposed only when it is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resMngr != null)
					_resMngr.Dispose();

				if (_wizardData != null)
                    _wizardData.Dispose();

				if (_eventsCommon != null)
					_eventsCommon.Dispose();
			}

			_eventsCommon = null;
			_wizardData = null;
			_resMngr = null;

			base.Dispose(disposing);
		}
		
		#endregion

	}
}
