/*
 * A wizard page that lets the user pick a start rule for a client-side event through the embedded
 * ruleControl, with a checkbox for workflow allocation. The constructor wires ruleControl's events
 * and calls Init, which copies a ConstructorInfo into private fields and can first wipe the rule
 * selection saved on ruleControl. PopulateRules pushes the saved selection from the start rule
 * settings XML into ruleControl and starts a rule load only while the state-changed flag is set.
 * When the load completes, CanFinish becomes true. Rule and action events add or remove reused
 * Change objects in the list exposed by Changes. GetResultXml returns ruleControl's result with
 * the checkbox value appended.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Extentions;
using SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;
using SourceCode.WebDesigner.DesignerPlugin.General;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
	public partial class RuleSettings : UserControl, IWizardControl, IDragDrop, IChanges
	{
		#region Constructor

		/// <summary>
		/// Settings handed to the constructor or to Init(ConstructorInfo). Init copies every value
		/// into a private field and resets ClearRules to false after clearing, so one object
		/// triggers the clear only once.
		/// </summary>
		public class ConstructorInfo
		{
			public bool ClearRules { get; set; }
			public string Heading { get; set; }
			public Forms.FormPlugins.HelperClasses.ClientEventWizardActivity ActivityDetails { get; set; }
			public XElement StartRuleSettingsElement { get; set; }
			public bool StateChanged { get; set; }
			public bool NewState { get; set; }
			public bool WorkflowAllocate { get; set; }
			public bool CanConfigureRules { get; set; }
			public string FormId { get; set; }
			public string FormName { get; set; }
			public bool IsFirstRun { get; set; }
			public string StateId { get; set; }
			public string StateName { get; set; }
			public DateTime ModifiedDate { get; set; }
			public WizardContainer WizardContainer { get; set; }
			public object UserState { get; set; }

			public ConstructorInfo()
			{
			}
		};

		/// <summary>
		/// Kept so that Init() can re-read it. Init(ConstructorInfo) replaces it only when given a
		/// non-null argument.
		/// </summary>
		public RuleSettings.ConstructorInfo ConstructorProperties { get; private set; }

		/// <summary>
		/// The getter reads the checkbox, not the field, and an indeterminate (null) IsChecked
		/// reads as false. The setter only stores the field, which reaches the checkbox when
		/// PopulateRules runs.
		/// </summary>
		public bool WorkflowAllocate
		{
			get
			{
				if (chkAllocate.IsChecked != null) return (bool)chkAllocate.IsChecked;
				return false;
			}
			set { _workflowAllocate = value; }
		}

		/// <summary>
		/// Built by plain string concatenation, so the address is well formed only if RootURL ends
		/// with a slash.
		/// </summary>
		public string FormsWebServiceEndpointAddress { get { return MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx"; } }

		/// <summary>
		/// Set from ConstructorInfo in Init and reset to false by PopulateRules when it starts a
		/// load, so each true value causes one load.
		/// </summary>
		public bool StateChanged
		{
			get { return _stateChanged; }
			set { _stateChanged = value; }
		}

		#endregion

		#region private attributes

		private string _heading = string.Empty;
		private bool _allocateLoaded = false;
		private bool _isActivated = false;
		private bool _isDisposed = false;
		private bool _isFirstRun = false;
		private bool _isRulesLoaded = false;
		private bool _newState = false;
		private bool _stateChanged = false;
		private bool _workflowAllocate = false;
		private bool _canConfigureRules = false;
		private String _formId = null;
		private String _formName = null;
		private String _stateId = null;
		private String _stateName = null;
		private object _userState = null;
		private object[] _allPages;
		private Forms.FormPlugins.HelperClasses.ClientEventWizardActivity _activityDetails = null;
		private DateTime _modifiedDate;
		private WizardContainer _wizardContainer;
		private XElement _startRuleSettingsElement;
		private FormsWebServiceSoapClient _soapClient;
		/// <summary>
		/// Each Change is created once in the constructor and reused, so the same object is added
		/// to and removed from _changes every time its condition flips.
		/// </summary>
		private Change _changeActionsEnabledDisabled;
		private Change _changeStartActionDisabled;
		private Change _changeStartRulePosition;
		private Change _changeRuleChange;
		private Change _changeRuleDisabled;
		private List<Change> _changes;

		#endregion

		#region Constructor

		public RuleSettings(RuleSettings.ConstructorInfo constructorInfo)
		{
			// Must run first so that ruleControl and chkAllocate exist before they are configured
			// below.
			InitializeComponent();

			ConstructorProperties = constructorInfo;

			this._heading = string.Empty;
			this._changes = new List<Change>();
			this._changeActionsEnabledDisabled = new Change(ChangeType.ActionsEnabledDisabled, null);
			this._changeRuleChange = new Change(ChangeType.StartRuleChanged, null);
			this._changeStartRulePosition = new Change(ChangeType.StartActionPositionChanged, null);
			this._changeRuleDisabled = new Change(ChangeType.StartActionRuleDisabled, null);
			this._changeStartActionDisabled = new Change(ChangeType.StartActionDisabled, null);

			this.ruleControl.frameHeader.Text = Forms.FormPlugins.Resources.StartRule_UserTaskHeader;
			this.ruleControl.ExecutingContext = RuleContext.Client;
			// The handlers are attached before Init, so no event raised by a later load goes
			// unobserved.
			this.ruleControl.GetRulesCompleted += new EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs>(ruleControl_GetRulesCompleted);
			this.ruleControl.RuleChanged += new EventHandler<StateChangedArgs>(ruleControl_RuleChanged);
			this.ruleControl.ActionChanged += new EventHandler<StateChangedArgs>(ruleControl_ActionChanged);

			this.chkAllocate.Content = Forms.FormPlugins.Resources.WorkflowAllocate;
			// This default is overwritten with _workflowAllocate when PopulateRules runs.
			this.chkAllocate.IsChecked = true;

			// Init reads ConstructorProperties, so it has to follow the assignment above.
			Init();
		}

		#endregion

		#region IWizardControl Members

		public void ApplyToActivity(Designer.ObjectModel.Activity activity)
		{
		}

		public bool BeforeBack()
		{
			// Clearing the flag makes IsComplete report false until OnActivated runs again.
			_isActivated = false;

			return true;
		}

		public bool BeforeNext()
		{
			return true;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public string ContextBrowserHeading
		{
			get { return string.Empty; }
		}

		public string ContextBrowserType
		{
			get { return string.Empty; }
		}

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return false; }
		}

		public bool ForceAllowBackButton()
		{
			return false;
		}

		public bool ForceAllowNextButton()
		{
			return false;
		}

		public int HelpId
		{
			get { return 10306; }
		}

		/// <summary>
		/// True only between OnActivated and BeforeBack or OnClose. It does not depend on the rules
		/// being loaded; that is what CanFinish reports.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			return _isActivated;
		}

		public bool IsMinMaxButtonEnabled { set; get; }

		public Point Location
		{
			get { return new Point(); }
			set { }
		}

		/// <summary>
		/// Reports initialization at once and synchronously, because the page needs no asynchronous
		/// setup.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted((IWizardControl)this);
		}
		/// <summary>
		///		- Sets the _isActivated to true
		/// </summary>
		public void OnActivated()
		{
			// User state is cleared on both this page and ruleControl, and the container's current
			// pages are copied into _allPages.
			_userState = null;
			this.ruleControl.UserState = null;

			if (_wizardContainer != null)
				this._allPages = _wizardContainer.Pages.ToArray();

			_isActivated = true;
		}

		/// <summary>
		/// Returns true only when a rule load was started on ruleControl.
		/// </summary>
		public bool PopulateRules()
		{
			bool retVal = false;

			this.ruleControl.Top = true;

			// The six SelectedRule/Rule children and PreviousActionGuid must be present, because
			// their Value is read without a null check. Only PreviousHandlerGuid, HandlerGuid and
			// the definitionGuid attribute are optional.
			if (_startRuleSettingsElement != null && _startRuleSettingsElement.HasElements)
			{
				this.ruleControl.SavedSourceID = (string)_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/SourceID").Value;
				this.ruleControl.SavedSourceType = (string)_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/SourceType").Value;
				this.ruleControl.SavedType = (string)_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/Type").Value;
				this.ruleControl.SavedInstanceGuid = (string)_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/InstanceGuid").Value;
				this.ruleControl.SavedSubFormGuid = (string)_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/SubFormGuid").Value;
				this.ruleControl.SavedName = (string)_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/Name").Value;
				this.ruleControl.PreviousActionGuid = (string)_startRuleSettingsElement.XPathSelectElement("PreviousActionGuid").Value;

				XElement previousHandlerGuidElement = _startRuleSettingsElement.XPathSelectElement("PreviousHandlerGuid");
				if (previousHandlerGuidElement != null)
					this.ruleControl.PreviousHandlerGuid = previousHandlerGuidElement.Value;
				if (_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule").Attribute("definitionGuid") != null)
				{
					this.ruleControl.SavedRuleDefinitionGuid = (string)_startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule").Attribute("definitionGuid").Value;
				}
				if (_startRuleSettingsElement.XPathSelectElement("HandlerGuid") != null)
					this.ruleControl.SavedHandlerGuid = (string)_startRuleSettingsElement.XPathSelectElement("HandlerGuid").Value;
				// These receive the elements themselves, which are null when absent, rather than
				// their text.
				this.ruleControl.DisabledHandlers = _startRuleSettingsElement.XPathSelectElement("DisabledHandlers");
				this.ruleControl.Disabled = _startRuleSettingsElement.XPathSelectElement("Disabled");
			}

			// This is where a value given through the WorkflowAllocate setter or through
			// ConstructorInfo reaches the checkbox.
			this.chkAllocate.IsChecked = this._workflowAllocate;

			if (this._stateChanged == true)
			{
				this._stateChanged = false;
				if (_wizardContainer != null)
				{
					// Next stays disabled during the load. ruleControl_GetRulesCompleted calls
					// ResetButtonStates to restore the buttons.
					this._wizardContainer.DisableNext();
					ruleControl.SetWizardContainer(_wizardContainer);
				}

				// _activityDetails must be non-null here, because its DisplayName, FQN and
				// EventName are all read.
				string _activityActionHeading = String.Format(Forms.FormPlugins.Resources.OpenWorkItem, this._activityDetails.DisplayName);

				retVal = true;

				// The user state is handed over before the load starts.
				this.ruleControl.UserState = this._userState;
				this.ruleControl.PopulateRules(_formId, _formName, _stateId, _stateName, _activityActionHeading, _activityDetails.FQN, false, _activityDetails.EventName, _activityDetails.DisplayName, _modifiedDate, false);
			}

			return retVal;
		}

		public void OnClose()
		{
			_isActivated = false;
		}

		public void OnDeactivated()
		{
		}

		public void OnPageSizeMaximized(Size newSize) { }

		public void OnPageSizeRestored() { }

		public string PageHeading
		{
			get { return _heading; }
		}

		public string PageTitle
		{
			get { return _heading; }
		}

		public double RequiredHeight
		{
			get { return this.Height; }
		}

		public double RequiredWidth
		{
			// Adds a 10-unit margin, e.g. a Width of 600 reports 610.
			get { return this.Width + 10; }
		}

		public bool RequiresContextBrowser
		{
			get { return false; }
		}

		public bool RequiresIcon
		{
			get { return true; }
		}

		public bool RequiresUsersSearch
		{
			get { return false; }
		}

		public void SetDragPanel(Panel panel)
		{
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer; 
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return false; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return false; }
		}

		public bool TryFinish()
		{
			return true;
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			_isDisposed = true;
		}

		public bool IsDisposed { get { return _isDisposed; } }

		#endregion

		#region IDragDrop Members

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
		}

		public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			return null;
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}

		#endregion

		#region New Methods

		/// <summary>
		/// When ClearRules is set, every saved selection value on ruleControl is reset to empty or
		/// null. A later PopulateRules then restores values only if the settings XML supplies them.
		/// </summary>
		public void Init()
		{
			if (ConstructorProperties.ClearRules == true)
			{
				this.ruleControl.ClearRuleItems();

				this.ruleControl.DisabledHandlers = null;
				this.ruleControl.Disabled = null;
				this.ruleControl.SavedSourceID = string.Empty;
				this.ruleControl.SavedSourceType = string.Empty;
				this.ruleControl.SavedType = string.Empty;
				this.ruleControl.SavedInstanceGuid = string.Empty;
				this.ruleControl.SavedSubFormGuid = string.Empty;
				this.ruleControl.SavedName = string.Empty;
				this.ruleControl.PreviousActionGuid = string.Empty;
				this.ruleControl.PreviousHandlerGuid = string.Empty;
				this.ruleControl.HandlerGuid = string.Empty;
				this.ruleControl.SavedHandlerGuid = string.Empty;
				this.ruleControl.SavedRuleDefinitionGuid = string.Empty;

				ConstructorProperties.ClearRules = false;
			}

			_heading = ConstructorProperties.Heading;
			_canConfigureRules = ConstructorProperties.CanConfigureRules;
			_startRuleSettingsElement = ConstructorProperties.StartRuleSettingsElement;
			_stateChanged = ConstructorProperties.StateChanged;
			_newState = ConstructorProperties.NewState;
			_formId = ConstructorProperties.FormId;
			_formName = ConstructorProperties.FormName;
			_isFirstRun = ConstructorProperties.IsFirstRun;
			_stateId = ConstructorProperties.StateId;
			_stateName = ConstructorProperties.StateName;
			_activityDetails = ConstructorProperties.ActivityDetails;
			_modifiedDate = ConstructorProperties.ModifiedDate;
			_workflowAllocate = ConstructorProperties.WorkflowAllocate;
			// This overwrites any container given earlier through SetWizardContainer, even with
			// null.
			_wizardContainer = ConstructorProperties.WizardContainer;
			_userState = ConstructorProperties.UserState;
			this.ruleControl.UserState = _userState;
		}

		public void Init(RuleSettings.ConstructorInfo constructorInfo)
		{
			// A null argument is ignored and the previous settings stay in effect.
			if (constructorInfo != null)
			{
				ConstructorProperties = constructorInfo;

				Init();
			}
		}

		public bool CanFinish(bool showMessage)
		{
			// False until ruleControl raises GetRulesCompleted after a load.
			return _isRulesLoaded;
		}

		public XElement GetResultXml()
		{
			XElement element = ruleControl.GetResultXml();

			// An indeterminate checkbox adds null content, which XElement ignores, so the
			// WorkflowAllocate element is then empty instead of holding true or false.
			element.Add(new XElement("WorkflowAllocate", this.chkAllocate.IsChecked));

			return element;
		}

		/// <summary>
		/// Runs when ruleControl finishes loading rules. It marks the page finishable, lets the
		/// container re-enable its buttons, and records a rule change whenever ruleControl reports
		/// a new action.
		/// </summary>
		private void ruleControl_GetRulesCompleted(object sender, EventArgs e)
		{
			_isRulesLoaded = true;
			if (_wizardContainer != null)
				_wizardContainer.ResetButtonStates();

			if (this.ruleControl.HasNewAction())
			{
				this._changes.AddChangeItem(this._changeRuleChange);
			}
			else
			{
				this._changes.RemoveChangeItem(this._changeRuleChange);
			}
			this.ruleControl.DetectDisabledRuleOrAction();
			// The rule drop-down is editable only when ConstructorInfo allowed configuring rules.
			this.ruleControl.cboRules.IsEnabled = _canConfigureRules;
		}

		/// <summary>
		/// e.Value is cast to bool in both cases. For StartActionRuleDisabled the sense is
		/// inverted: true removes the change and false adds it.
		/// </summary>
		void ruleControl_RuleChanged(object sender, StateChangedArgs e)
		{
			switch (e.Type)
			{
				case ChangeType.StartRuleChanged:
					if ((bool)e.Value)
						this._changes.AddChangeItem(this._changeRuleChange);
					else
						this._changes.RemoveChangeItem(this._changeRuleChange);

					break;
				case ChangeType.StartActionRuleDisabled:
					if ((bool)e.Value)
						this._changes.RemoveChangeItem(this._changeRuleDisabled);
					else
						this._changes.AddChangeItem(this._changeRuleDisabled);
					break;
			}
		}

		/// <summary>
		/// The runtime type of e.Value depends on e.Type: a RuleItemControl for
		/// StartActionDisabled, a bool for StartActionPositionChanged, and a
		/// List&lt;RuleItemControl&gt; for ActionsEnabledDisabled.
		/// </summary>
		void ruleControl_ActionChanged(object sender, StateChangedArgs e)
		{
			List<RuleItemControl> items = null;
			switch (e.Type)
			{
				case ChangeType.StartActionDisabled:
					if (((RuleItemControl)e.Value).Enable == false)
					{
						// The Contains check keeps this Change from appearing twice in the list.
						if (!this._changes.Contains(this._changeStartActionDisabled)) this._changes.Add(this._changeStartActionDisabled);
					}
					else
					{
						this._changes.Remove(this._changeStartActionDisabled); ;
					}
					break;

				case ChangeType.StartActionPositionChanged:
					if ((bool)e.Value)
						this._changes.AddChangeItem(this._changeStartRulePosition);
					else
						this._changes.RemoveChangeItem(this._changeStartRulePosition);
					break;

				case ChangeType.ActionsEnabledDisabled:
					items = (List<RuleItemControl>)e.Value;
					// Any affected item counts as a change, and an empty list clears it.
					if (items.Count > 0)
					{
						this._changes.AddChangeItem(this._changeActionsEnabledDisabled);
					}
					else
					{
						this._changes.RemoveChangeItem(this._changeActionsEnabledDisabled);
					}
					// The list is stored even when empty, so ExtraData always holds the latest
					// items.
					this._changeActionsEnabledDisabled.ExtraData = items;
					break;
			}
		}

		#region IChanges Members

		public List<Change> Changes
		{
			// Returns the live list, so callers see later additions and removals.
			get { return this._changes; }
		}

		#endregion

		#endregion
	}
}
