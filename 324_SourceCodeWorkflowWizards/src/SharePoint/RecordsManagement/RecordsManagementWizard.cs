using System;
using System.Collections.Generic;
using System.Drawing;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
	/// <summary>
	/// Represents a <see cref="Wizard"/> that configures a <see cref="RecordsManagementEvent"/> object.
	/// </summary>
	[ConfigurationName("C06DC399-3B5B-42c9-9ECE-6087C632BC1F")]
	[DisplayName("SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource", "RecordsManagementWizardDisplayName", typeof(RecordsManagementWizard))]
	[Description("SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource", "RecordsManagementWizardDescription", typeof(RecordsManagementWizard))]
	[ToolboxBitmap(typeof(RecordsManagementWizard), "Resources.sharepoint_recordsmagement_event_wizard.ico")]
	public class RecordsManagementWizard : Wizard
	{
		#region Pages

		/// <summary>
		/// The page fields are static, so all instances of this wizard share one set of pages, and
		/// each Initialize call replaces them.
		/// </summary>
		private static WelcomePage _WelcomePage = null;
		private static ActionSelectPage _ActionPage = null;
		private static DocumentConnectionPage _DocumentConnectionPage = null;
		private static RecordsConnectionPage _RecordsConnectionPage = null;
		private static MultipleRecordsPage _MultipleRecordsPage = null;
		private static MultipleDocumentsPage _MultipleDocumentsPage = null;
		private static MultipleHoldsPage _MultipleHoldsPage = null;
		private static HoldMetaDataPage _HoldMetaDataPage = null;
		private static SummaryPage _SummaryPage = null;
		private static SPOfficialFiles _OfficialFile = new SPOfficialFiles();
		private static PropertyBag _eventproperties = null;

		#endregion Pages
		public static string ResourcePath = "SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource";
		public static int lastselection = -1;
		private RecordsManagementEvent _RecordsManagementEvent;
		private System.Net.CredentialCache _CredentialCache = new System.Net.CredentialCache();

		#region Public Properties
		public System.Net.CredentialCache CredentialCache
		{
			get { return _CredentialCache; }
			set { _CredentialCache = value; }
		}

		/// <summary>
		/// Gets and sets the RecordsManagementEvent that this wizard will configure
		/// </summary>
		public RecordsManagementEvent RecordsManagementEvent
		{
			get { return _RecordsManagementEvent; }
			set { _RecordsManagementEvent = value; }
		}

		/// <summary>
		/// Gets and sets the property bag of the event
		/// </summary>
		public PropertyBag EventProperties
		{
			get { return _eventproperties; }
			set
			{
				_eventproperties = value;
			}
		}

		public static IWizardHostService wizardHost;
		/// <summary>
		/// Gets and sets the current activity
		/// </summary>
		public Activity CurrentActivity
		{
			get { return _currentActivity; }
			set { _currentActivity = value; }
		}
		/// <summary>
		/// The current activity is static, so it is shared across instances, unlike the current
		/// process.
		/// </summary>
		private static Activity _currentActivity = null;
		private Process _currentProcess;

		/// <summary>
		/// Gets and sets the current process
		/// </summary>
		public Process CurrentProcess
		{
			get { return _currentProcess; }
			set { _currentProcess = value; }
		}
		/// <summary>
		/// Maps to CALRELIO Event DefRecordsCenterURL
		/// </summary>
		public K2Field DefRecordsCenterURL
		{
			// The mapped properties below read through the event, so they throw until an
			// initialize method has assigned it.
			get { return _RecordsManagementEvent.EventItem.DefRecordsCenterURL; }
			set { _RecordsManagementEvent.EventItem.DefRecordsCenterURL = value; }
		}
		/// <summary>
		/// Maps to CALRELIO Event DefRecordsCenterLibrary
		/// </summary>
		public K2Field DefRecordsCenterLibrary
		{
			get { return _RecordsManagementEvent.EventItem.DefRecordsCenterLibrary; }
			set { _RecordsManagementEvent.EventItem.DefRecordsCenterLibrary = value; }
		}

		/// <summary>
		/// Maps to CALRELIO Event DefSiteURL
		/// </summary>
		public K2Field DefSiteURL
		{
			get { return _RecordsManagementEvent.EventItem.DefSiteURL; }
			set { _RecordsManagementEvent.EventItem.DefSiteURL = value; }
		}
		/// <summary>
		/// Maps to CALRELIO Event DefSiteLibrary
		/// </summary>
		public K2Field DefSiteLibrary
		{
			get { return _RecordsManagementEvent.EventItem.DefSiteLibrary; }
			set { _RecordsManagementEvent.EventItem.DefSiteLibrary = value; }
		}
		private bool _IsProcessField = false;
		/// <summary>
		/// Maps to CALRELIO Event RunAdvancedMode
		/// </summary>
		public bool RunAdvancedMode
		{
			get { return _RecordsManagementEvent.EventItem.RunAdvancedMode; }

			set { _RecordsManagementEvent.EventItem.RunAdvancedMode = value; }
		}
		public bool IsProcessField
		{
			get { return _IsProcessField; }
			set
			{
				_IsProcessField = value;
			}
		}
		#endregion Public Properties

		#region CTOR

		/// <summary>
		/// Initializes a new instance of the <see cref="RecordsManagementWizard"/> class.
		/// </summary>
		public RecordsManagementWizard() : base()
		{
			Definition = new RecordsManagementWizardDefinition();

			// Register for mode change
			WizardModeChanged += new EventHandler(Wizard_WizardModeChanged);
		}

		#endregion CTOR

		#region Wizard Overrides

		/// <summary>
		/// Determines whether this wizard can configure the object instance.
		/// </summary>
		/// <param name="parent">The specified instance.</param>
		/// <returns>Return <c>true</c> if the this wizard can configure the object instance; otherwise <c>false</c>.</returns>
		protected override bool OnCanConfigureInstance(object parent)
		{
			// This wizard can only configure Activity and Process objects
			if (parent is Activity || parent is Process) return true;

			return false;
		}

		/// <summary>
		/// Initializes for new execution.
		/// </summary>
		/// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			try
			{
				// The new event is only created and inserted when an activity is found. Otherwise
				// nothing is initialized and the wizard is left unconfigured.
				_currentActivity = WizardHelper.GetEventActivity(e.Parent);
				if (_currentActivity != null)
				{
					base.InitializeForNewExecution(e);
					_RecordsManagementEvent = new RecordsManagementEvent();
					_RecordsManagementEvent.WizardDefinition = Definition;
					// The event is inserted at the position the host requested within the
					// activity's events.
					_currentActivity.Events.Insert(e.InsertIndex, _RecordsManagementEvent);
					Initialize(e);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Initializes for new delayed execution.
		/// </summary>
		/// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
		public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			//  Call the base class.
			base.InitializeForNewDelayedExecution(e);

			// create child event, add it to the parent
			_currentActivity = WizardHelper.GetEventActivity(e.Parent);

			_RecordsManagementEvent = new RecordsManagementEvent();
			// This path does not check the activity, so a parent without an event activity fails
			// here.
			_currentActivity.Events.Insert(e.InsertIndex, _RecordsManagementEvent);
			_RecordsManagementEvent.WizardDefinition = Definition;


			Initialize(e);
		}

		/// <summary>
		/// Initializes for existing delayed execution.
		/// </summary>
		/// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
		public override void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			//  Call the base class.
			base.InitializeForDelayedExecution(e);

			// If the parent is not a RecordsManagementEvent, the previously assigned event is
			// kept, and Initialize then requires that it is not null.
			if (e.Parent is RecordsManagementEvent)
			{
				_RecordsManagementEvent = e.Parent as RecordsManagementEvent;
			}

			Initialize(e);
		}

		/// <summary>
		/// Initializes for re-execution.
		/// </summary>
		/// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
		public override void InitializeForReExecution(WizardInitializeArgs e)
		{
			//  Call the base class.
			base.InitializeForReExecution(e);

			if (e.Parent is RecordsManagementEvent)
			{
				_RecordsManagementEvent = e.Parent as RecordsManagementEvent;
			}

			Initialize(e);
		}

		/// <summary>
		/// Called when the wizard has finished collecting valid configuration data.
		/// </summary>
		/// <param name="host"></param>
		/// <returns>Return <c>true</c> if all configuration data is valid; otherwise <c>false</c>.</returns>
		protected override bool OnFinish(IWizardHostService host)
		{
			//  Before finishing verify that all pages are valid
			// DO this by looping through all pages checking that their
			// IsValid property is true

			WizardPage firstErrorPage = WizardHelper.GetErrorPage(Host, this.Pages);

			// All pages are VALID
			if (firstErrorPage == null)
			{
				// The wizard's property bag is copied onto the event before Execute, so that
				// Execute works with the values edited in the pages.
				_RecordsManagementEvent.EventItem.Properties = this.EventProperties;
				// This only runs when no page reports an error. Otherwise the user is sent to the
				// first invalid page and the wizard stays open.
				_RecordsManagementEvent.EventItem.Execute(_currentProcess, _currentActivity);
				return true;
			}

			// One of the pages was not VALID
			OnNavigateToPage(firstErrorPage, Direction.Next);

			//  Return false so that the wizard remains visible.
			return false;
		}

		/// <summary>
		/// Called when the wizard user clicked the next button or when the wizard is navigating
		/// to the next page.
		/// </summary>
		/// <param name="host"></param>
		/// <returns>Return <c>true</c> if showing the next page is allowed; otherwise <c>false</c>.</returns>
		protected override bool OnNext(IWizardHostService host)
		{
			return base.OnNext(host);
		}

		/// <summary>
		/// Called when the wizard user clicked the previous button or when the wizard is navigating
		/// to the previous page.
		/// </summary>
		/// <param name="host"></param>
		/// <returns>Return <c>true</c> if showing the previous page is allowed; otherwise <c>false</c>.</returns>
		protected override bool OnBack(IWizardHostService host)
		{

			return base.OnBack(host);
		}

		/// <summary>
		/// Called when skipping from one page straight to the next page.  If we are finishing then the
		/// destination page will be null.
		/// </summary>
		/// <param name="destinationPage">The destination page.</param>
		/// <param name="direction">The direction of travel.</param>
		/// <returns>
		/// Return <c>true</c> if the destination page is valid; otherwise <c>false</c>.
		/// </returns>
		protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
		{
			WizardPage _destinationPage = destinationPage;
			//go straight to summary page if not a process field in (single holds, records)
			if (this.CurrentPage is ActionSelectPage && direction == Direction.Next)
			{
				_destinationPage = _SummaryPage;
			}
			else
			{
				_destinationPage = destinationPage;
			}
			return base.OnNavigateToPage(destinationPage, direction);

		}

		/// <summary>
		/// Called when the wizard has to begin execution.
		/// </summary>
		/// <param name="host"></param>

		public override void Execute(IWizardHostService host)
		{
			//get host
			if (host != null)
			{
				// The host is kept in a static field shared by all instances, and a null host does
				// not overwrite an earlier one.
				wizardHost = host;
			}
			base.Execute(host);


		}

		/// <summary>
		/// Called when the wizard is being closed.. Perform cleanup.
		/// </summary>
		/// <param name="disposing">true to release managed resources</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Each page is disposed only if it was created, because the pages are only built
				// in Initialize.
				if (_WelcomePage != null) _WelcomePage.Dispose();
				if (_DocumentConnectionPage != null) _DocumentConnectionPage.Dispose();
				if (_RecordsConnectionPage != null) _RecordsConnectionPage.Dispose();
				if (_MultipleDocumentsPage != null) _MultipleDocumentsPage.Dispose();
				if (_MultipleRecordsPage != null) _MultipleRecordsPage.Dispose();
				if (_MultipleHoldsPage != null) _MultipleHoldsPage.Dispose();
				if (_HoldMetaDataPage != null) _HoldMetaDataPage.Dispose();
				if (_SummaryPage != null) _SummaryPage.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Wizard Overrides

		#region Event Handlers

		/// <summary>
		/// Handles the wizard mode changing
		/// </summary>
		/// <param name="sender">Sending object</param>
		/// <param name="e">EventArgs</param>
		private void Wizard_WizardModeChanged(object sender, EventArgs e)
		{
			// The event's flag is updated before the pages are toggled, so the page setup sees the
			// new mode.
			_RecordsManagementEvent.EventItem.RunAdvancedMode = (WizardMode == WizardModes.Advanced);
			ToggleCorrectPages();
		}

		#endregion Event Handlers

		/// <summary>
		/// Populates the type of holds an official hold
		/// </summary>
		/// <param name="RepositoryURL">Repository url</param>
		/// <returns>true if able to populate holds</returns>
		public bool PopulateHoldList(string RepositoryURL)
		{
			return true;
		}

		/// <summary>
		/// Initializes this instance with default objects
		/// </summary>
		public void Initialize(WizardInitializeArgs e)
		{

			// These checks run in order, so an Activity or RecordsManagementEvent parent overrides
			// the process set earlier. A RecordsManagementEvent parent also takes its activity.
			if (e.Parent is Process) _currentProcess = e.Parent as Process;
			if (e.Parent is Activity)
			{
				_currentProcess = (e.Parent as Activity).Process;
				_currentActivity = e.Parent as Activity;
			}
			if (e.Parent is RecordsManagementEvent)
			{
				_currentProcess = (e.Parent as RecordsManagementEvent).Activity.Process;
				_currentActivity = (e.Parent as RecordsManagementEvent).Activity;
			}
			// The event's own property bag is taken first so that ReInitPropBag fills defaults
			// into that same bag, which OnFinish later writes back to the event.
			_eventproperties = _RecordsManagementEvent.EventItem.Properties;
			// This must run before the pages are built, because the page constructors and the
			// action switch below read element 0 of the collections it fills.
			this.ReInitPropBag();

			// _WelcomePage only exists after this call, so the ConfigurePageView call on the next
			// line has to come after it.
			IninitalizeAddWizardPages();

			_WelcomePage.ConfigurePageView(_RecordsManagementEvent.EventItem.RunAdvancedMode);

			switch (EventProperties.Action)
			{
				case ActionTypes.CreateHolds:
					if (WizardMode == WizardModes.Standard)
					{
						// Standard mode shows a single hold, so only the first hold of the first
						// entry is bound. Initialize has already ensured that it exists.
						_RecordsConnectionPage.OfficialHold = EventProperties.HoldsToBeCreated[0].Holds[0];
					}
					break;

				case ActionTypes.ReleaseHolds:
					if (WizardMode == WizardModes.Standard)
					{
						_RecordsConnectionPage.OfficialHold = EventProperties.HoldsToBeReleased[0].Holds[0];
					}
					break;

				case ActionTypes.SendDocument:
					// The process-field flag is read from the first entry only.
					if (EventProperties.DocumentsToSendFromSharePoint.Count > 0)
					{
						IsProcessField = EventProperties.DocumentsToSendFromSharePoint[0].Document.PartOfProcess;
					}
					break;

				case ActionTypes.DeleteRecord:
					if (EventProperties.RecordsToDelete.Count > 0)
					{
						IsProcessField = EventProperties.RecordsToDelete[0].Record.PartOfProcess;
					}
					break;

				case ActionTypes.PlaceRecordOnHold:
					if (EventProperties.RecordsToPlaceOnHold.Count > 0)
					{
						IsProcessField = EventProperties.RecordsToPlaceOnHold[0].Record.PartOfProcess;
					}
					break;

				case ActionTypes.RemoveRecordFromHold:
					if (EventProperties.RecordsToRemoveFromHold.Count > 0)
					{
						IsProcessField = EventProperties.RecordsToRemoveFromHold[0].Record.PartOfProcess;
					}
					break;
			}
			ToggleCorrectPages();
		}

		/// <summary>
		/// Returns the index needed to display the correct base page 
		/// </summary>
		/// <param name="sPage">Human readable string name of page to display</param>
		/// <returns></returns>
		private int ReturnRequiredBasePageID(string sPage)
		{
			// If no page name matches, 0 is returned, so an unknown name resolves to the first
			// page rather than failing.
			int x = 0;
			// find the base page
			for (int i = 0; i < Pages.Count; i++)
			{
				// The comparison ignores case, for example "summarypage" matches "SummaryPage". It
				// relies on the page's ToString output.
				if (Pages[i].ToString().ToUpper() == sPage.ToUpper())
				{
					x = i;
					break;
				}
			}
			return x;
		}

		/// <summary>
		/// Creates all pages of the wizard and puts them inside the BasePages collection
		/// </summary>
		private void IninitalizeAddWizardPages()
		{
			// Each page built here receives element 0 of this collection, so the collection must
			// be non-null and non-empty when this runs.
			var ospCollection = GetCollectionToUse();

			_WelcomePage = new WelcomePage(this);
			this.Pages.Add(_WelcomePage);

			_ActionPage = new ActionSelectPage(this);
			this.Pages.Add(_ActionPage);

			_DocumentConnectionPage = new DocumentConnectionPage(this, ospCollection[0]);
			this.Pages.Add(_DocumentConnectionPage);

			_RecordsConnectionPage = new RecordsConnectionPage(this, ospCollection[0]);
			this.Pages.Add(_RecordsConnectionPage);

			_HoldMetaDataPage = new HoldMetaDataPage(this);
			this.Pages.Add(_HoldMetaDataPage);

			_MultipleHoldsPage = new MultipleHoldsPage(this, ospCollection[0]);
			this.Pages.Add(_MultipleHoldsPage);

			_MultipleDocumentsPage = new MultipleDocumentsPage(this);
			this.Pages.Add(_MultipleDocumentsPage);

			_MultipleRecordsPage = new MultipleRecordsPage(this);
			this.Pages.Add(_MultipleRecordsPage);

			_SummaryPage = new SummaryPage(this);
			this.Pages.Add(_SummaryPage);
		}

		/// <summary>
		/// Hides all pages from the Pages collection except the first and the last page
		/// </summary>
		private void HideAllPages()
		{
			// make all pages hidden by default
			for (int i = 1; i < Pages.Count - 1; i++)
			{
				Pages[i].Visible = false;
			}
		}

		/// <summary>
		/// Checks if the current Wirzard mode is correct based of the current action
		/// </summary>
		/// <returns></returns>
		public bool CanWizardChangeModes()
		{
			try
			{
				var ospCollection = GetCollectionToUse();

				// Once the event is in advanced mode, this always reports that the mode cannot
				// change.
				if (_RecordsManagementEvent.EventItem.RunAdvancedMode) return false;

				if (EventProperties.Action == ActionTypes.ReleaseHolds || EventProperties.Action == ActionTypes.CreateHolds)
				{
					// For hold actions, the mode depends on the number of holds in the first
					// entry. For example, 2 or more holds needs the grid, while 1 hold fits the
					// simple page.
					if (ospCollection[0].Holds.Count >= 2)
					{
						return false;  // we must stay in advanced mode since we need to display a grid with all holds to release and date treatments
					}
					else
					{
						return true;  // we can go to basic mode
					}
				}
				else
				{
					// For the other actions, the mode depends on the number of entries. This
					// branch also switches the mode as a side effect, not just reporting it.
					if (ospCollection.Count >= 2)
					{
						SetWizardMode(WizardModes.Advanced);
						return false; // we must stay in advanced mode since we need to display a grid with all holds to release and date treatments
					}
					else
					{
						SetWizardMode(WizardModes.Standard);
						return true;  // we can go to basic mode
					}
				}
			}
			catch { return true; }
		}

		/// <summary>
		/// Forces the correct page to be visible, creates the necessary public properties and handles the background data
		/// bagging where required
		/// </summary>
		public void ToggleCorrectPages()
		{
			this.ToggleCorrectPages(false);
		}

		/// <summary>
		/// Forces the correct page to be visible, creates the necessary public properties and handles the background data
		/// bagging where required
		/// </summary>
		/// <param name="isActionPage">true if function is called from the action page</param>
		public void ToggleCorrectPages(bool isActionPage)
		{
			// sets all pages visibility to false
			this.HideAllPages();

			// Intro and action pages are always visible
			_WelcomePage.Visible = true;
			_ActionPage.Visible = true;

			// The flag flows in one direction per call. When called from the action page, the
			// page's value is taken here. Otherwise the wizard's value is pushed to the page at
			// the end of this method.
			if (isActionPage) { IsProcessField = _ActionPage.IsProcessField; } //Set the IsProcessField state

			switch (EventProperties.Action)
			{
				// for each action, we create the required wizardPages for the specified wizardMode
				case ActionTypes.CreateHolds:
					// if It is empty, generate the item based on the base activity defaults
					if (EventProperties.HoldsToBeCreated.Count == 0 || EventProperties.HoldsToBeCreated[0].Holds.Count == 0) ReInitPropBag();

					switch (WizardMode)
					{
						case WizardModes.Standard:
							_RecordsConnectionPage.Visible = true;
							// Standard mode edits only the first entry and its first hold. Further
							// entries are shown only by the advanced-mode grid.
							_RecordsConnectionPage.OfficialFile = EventProperties.HoldsToBeCreated[0];
							_RecordsConnectionPage.OfficialHold = this.EventProperties.HoldsToBeCreated[0].Holds[0];
							_RecordsConnectionPage.ConfigurePageView();

							_HoldMetaDataPage.Visible = true;
							_HoldMetaDataPage.CredCache = this.CredentialCache;
							_HoldMetaDataPage.OfficialFile = EventProperties.HoldsToBeCreated[0];
							_HoldMetaDataPage.CurrentProcess = this.CurrentProcess;
							_HoldMetaDataPage.OfficialHold = this.EventProperties.HoldsToBeCreated[0].Holds[0];
							// The hold metadata page is given a list field made of the single
							// literal part "Holds", passed as a clone.
							K2Field field = new K2Field();
							field.Parts.Add(new ValueTypePart("Holds"));
							_HoldMetaDataPage.List = field.Clone<K2Field>();
							_HoldMetaDataPage.ConfigurePageView();
							break;

						case WizardModes.Advanced:
							_MultipleHoldsPage.Visible = true;
							_MultipleHoldsPage.OfficialFile = EventProperties.HoldsToBeCreated[0];
							break;
					}
					break;

				case ActionTypes.ReleaseHolds:
					// if It is empty, generate the item based on the base activity defaults
					if (EventProperties.HoldsToBeReleased.Count == 0 || EventProperties.HoldsToBeReleased[0].Holds.Count == 0) ReInitPropBag();

					switch (WizardMode)
					{
						case WizardModes.Standard:
							_RecordsConnectionPage.Visible = true;
							_RecordsConnectionPage.OfficialFile = EventProperties.HoldsToBeReleased[0];
							_RecordsConnectionPage.OfficialHold = this.EventProperties.HoldsToBeReleased[0].Holds[0];
							_RecordsConnectionPage.ConfigurePageView();
							break;

						case WizardModes.Advanced:
							_MultipleHoldsPage.Visible = true;
							_MultipleHoldsPage.OfficialFile = EventProperties.HoldsToBeReleased[0];
							break;
					}

					break;

				case ActionTypes.SendDocument:
					// One default entry is ensured before element 0 is read by the standard pages.
					if (EventProperties.DocumentsToSendFromSharePoint.Count == 0) this.ReInitPropBag();

					switch (WizardMode)
					{
						case WizardModes.Standard:
							_DocumentConnectionPage.Visible = true;
							_DocumentConnectionPage.OfficialFile = EventProperties.DocumentsToSendFromSharePoint[0];
							_DocumentConnectionPage.ConfigurePageView();

							_RecordsConnectionPage.Visible = true;
							_RecordsConnectionPage.OfficialFile = EventProperties.DocumentsToSendFromSharePoint[0];
							_RecordsConnectionPage.ConfigurePageView();
							break;

						case WizardModes.Advanced:
							_MultipleDocumentsPage.Visible = true;
							_MultipleDocumentsPage.ConfigurePageView();
							break;
					}

					break;

				case ActionTypes.DeleteRecord:
					if (EventProperties.RecordsToDelete.Count == 0) this.ReInitPropBag();

					switch (WizardMode)
					{
						case WizardModes.Standard:
							_RecordsConnectionPage.Visible = true;
							_RecordsConnectionPage.OfficialFile = EventProperties.RecordsToDelete[0];
							_RecordsConnectionPage.ConfigurePageView();
							break;

						case WizardModes.Advanced:
							_MultipleRecordsPage.Visible = true;
							break;
					}

					break;

				case ActionTypes.PlaceRecordOnHold:
					if (EventProperties.RecordsToPlaceOnHold.Count == 0) this.ReInitPropBag();

					switch (WizardMode)
					{
						case WizardModes.Standard:
							_RecordsConnectionPage.Visible = true;
							_RecordsConnectionPage.OfficialFile = EventProperties.RecordsToPlaceOnHold[0];
							_RecordsConnectionPage.ConfigurePageView();

							_MultipleHoldsPage.Visible = true;
							_MultipleHoldsPage.OfficialFile = EventProperties.RecordsToPlaceOnHold[0];
							_MultipleHoldsPage.ConfigurePageView();
							break;

						case WizardModes.Advanced:
							_MultipleRecordsPage.Visible = true;
							break;
					}

					break;

				case ActionTypes.RemoveRecordFromHold:
					if (EventProperties.RecordsToRemoveFromHold.Count == 0) this.ReInitPropBag();

					switch (WizardMode)
					{
						case WizardModes.Standard:
							_RecordsConnectionPage.Visible = true;
							_RecordsConnectionPage.OfficialFile = EventProperties.RecordsToRemoveFromHold[0];
							_RecordsConnectionPage.ConfigurePageView();

							_MultipleHoldsPage.Visible = true;
							_MultipleHoldsPage.OfficialFile = EventProperties.RecordsToRemoveFromHold[0];
							break;

						case WizardModes.Advanced:
							_MultipleRecordsPage.Visible = true;
							break;
					}
					break;
			}

			// When the call comes from the action page, the page already holds the flag, so it is
			// not configured again here.
			if (!isActionPage) _ActionPage.ConfigurePageView(IsProcessField);
			// The summary page is always made visible last, because HideAllPages leaves it out of
			// the hidden set.
			_SummaryPage.Visible = true;
		}

		/// <summary>
		/// Provides you with the collection that you are modifying
		/// </summary>
		/// <returns></returns>
		public SPOfficialFilesCollection GetCollectionToUse()
		{
			switch (EventProperties.Action)
			{
				case ActionTypes.SendDocument:
					return EventProperties.DocumentsToSendFromSharePoint;

				case ActionTypes.CreateHolds:
					return EventProperties.HoldsToBeCreated;

				case ActionTypes.ReleaseHolds:
					return EventProperties.HoldsToBeReleased;

				case ActionTypes.CancelHolds:
					return EventProperties.HoldsToBeDeleted;

				case ActionTypes.PlaceRecordOnHold:
					return this.EventProperties.RecordsToPlaceOnHold;

				case ActionTypes.RemoveRecordFromHold:
					return EventProperties.RecordsToRemoveFromHold;

				case ActionTypes.DeleteRecord:
					return EventProperties.RecordsToDelete;
			}
			return null;
		}

		/// <summary>
		/// Reinitializes the Event_Properties object to inherit from the default object.
		/// </summary>
		private void ReInitPropBag()
		{
			// defaults the record to the default object
			_OfficialFile = new SPOfficialFiles();

			// Defaults are only added to collections that are empty, so entries that are already
			// configured are never replaced.
			if (EventProperties.DocumentsToSendFromSharePoint.Count == 0) EventProperties.DocumentsToSendFromSharePoint.Add(_OfficialFile.Clone<SPOfficialFiles>());
			if (EventProperties.RecordsToDelete.Count == 0) EventProperties.RecordsToDelete.Add(_OfficialFile.Clone<SPOfficialFiles>());
			if (EventProperties.RecordsToPlaceOnHold.Count == 0) EventProperties.RecordsToPlaceOnHold.Add(new SPOfficialFiles());
			if (EventProperties.RecordsToRemoveFromHold.Count == 0) EventProperties.RecordsToRemoveFromHold.Add(_OfficialFile.Clone<SPOfficialFiles>());
			if (EventProperties.HoldsToBeCreated.Count == 0) EventProperties.HoldsToBeCreated.Add(_OfficialFile.Clone<SPOfficialFiles>());
			// Only the first entry receives a default hold, and only when it has none.
			if (EventProperties.HoldsToBeCreated[0].Holds.Count == 0) EventProperties.HoldsToBeCreated[0].Holds.Add(new SPRecordHold());

			if (EventProperties.HoldsToBeReleased.Count == 0) EventProperties.HoldsToBeReleased.Add(_OfficialFile.Clone<SPOfficialFiles>());
			if (EventProperties.HoldsToBeReleased[0].Holds.Count == 0) EventProperties.HoldsToBeReleased[0].Holds.Add(new SPRecordHold());
		}
	}
}
