/*
 * Provides one wizard page for a process step (a client step, or a server step when isServer is
 * set). The page edits the step's display name, system name, description, action list and two
 * options, then writes them onto an Activity in ApplyToActivity. The constructors fill the
 * controls and change the layout for server steps or when client instructions are hidden. While
 * the system name is unlocked it follows the display name as the user types; it becomes locked on
 * Enter or on focus loss once the two names differ. BeforeNext runs the validation chain, and
 * OnDeactivated normalises the actions and synchronises them with the outcomes page.
 * SetWizardContainer must be called before the name handlers, key handlers or OnDeactivated run,
 * because they all use the container.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ClientWizardControl : UserControl, IWizardControl
    {
        #region Member Variables

        private Process _process;
        private string _activityDisplayName;
        private string _activitySystemName;
        private string _activityGuid;
        private string _formPluginData;
        private IKeyboardReceiver _keyboardHandler;
        private bool _userWarnedIfSmartFormsUserTask;
        private string _oldActions;
        private bool _isServer;
        private bool _isSystemNameLocked;
        private bool _isFirstRun;
        private bool _overrideManualButtons;
        private WizardContainer _wizardContainer;

        #endregion

        #region Properties

        /// <summary>
        /// Backing store for IsMinMaxButtonEnabled. The page only holds this value and never reads
        /// it itself.
        /// </summary>
        private bool _isMinMaxButtonEnabled;

        public string ActivitySystemName
        {
            get { return SystemNameText.Text; }
        }

      public String ActivityGuid
      {
        get { return _activityGuid; }
      }

      public string ActivityDisplayName
        {
            get { return NameText.Text; }
        }

        public bool BatchProcessed
        {
            get { return AllowUserToActionWithoutForm.IsChecked.Value; }
            set { AllowUserToActionWithoutForm.IsChecked = value; }
        }

        public bool OverrideManualButtons
        {
            get { return _overrideManualButtons; }
            set {_overrideManualButtons = value; }
        }

        /// <summary>
        /// set to true to hide the actions grid
        /// </summary>
        public bool? HideActionsGrid { get; set; }

        /// <summary>
        /// While true, every edit of NameText is copied into SystemNameText and Text9. It starts
        /// true, and LockSystemName or a locked step in the second constructor clears it.
        /// </summary>
        private bool _syncSystemName = true;

        #endregion

        #region Constructor
      /// <summary>
      /// Fields are stored before InitializeComponent so that they are already set when the named
      /// controls are created and filled below. The server flag picks which resource strings the
      /// frame and instruction texts use.
      /// </summary>
      public ClientWizardControl(Process process, IKeyboardReceiver keyboardHandler, String name, String description, string actions, bool isServer, bool batchProcessed, bool firstRun, string formPluginData)
      {
        _formPluginData = formPluginData;
        _isServer = isServer;
        _oldActions = actions;
        _keyboardHandler = keyboardHandler;
        _process = process;
        _isFirstRun = firstRun;
        _activityDisplayName = name;
        FirstRun = firstRun;

        InitializeComponent();

        TopFrame.Text = isServer ? Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text7 : Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text1;
        Text2.Text = Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text2;
        Text8.Text = Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text8;
        Text3.Text = isServer ? Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text6 : Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text3;
        BottomFrame.Text = Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text4;
        AutoGenOutcomesCheck.Content = Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text5;
        AllowUserToActionWithoutForm.Content = Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_AllowActionWithoutOpening;

        NameText.Text = name;
        DescriptionText.Text = description;
        ActionsText.Text = actions;
        AllowUserToActionWithoutForm.IsChecked = batchProcessed;


        // The batch and auto-generate-outcomes checkboxes are made visible when an existing step
        // is edited (firstRun false).
        if (!firstRun || HideActionsGrid == true)
        {
          AllowUserToActionWithoutForm.Visibility = Visibility.Visible;
          AutoGenOutcomesCheck.Visibility = Visibility.Visible;
        }
        // Server steps have no actions, so the grid is collapsed. The early return also skips the
        // instruction-hiding layout change below.
        if (_isServer || HideActionsGrid == true)
        {
          ActionsGrid.Visibility = Visibility.Collapsed;
          return;
        }
       
        // With client instructions turned off, the description and instruction text are collapsed.
        // The actions grid moves up 51 units and the top frame shrinks by 51, the same 51 that
        // RequiredHeight subtracts.
        if (MainApplication.MainApplicationControl.ShowInstructionOnClientSteps == false)
        {
          TopFrame.Text = Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Text7;
          ActionsGrid.Margin = new Thickness(ActionsGrid.Margin.Left, ActionsGrid.Margin.Top - 51, ActionsGrid.Margin.Right, ActionsGrid.Margin.Bottom);
          DescriptionText.Visibility = Visibility.Collapsed;
          Text3.Visibility = Visibility.Collapsed;
          TopFrame.Height -= 51;
        }
      }


        /// <summary>
        /// Extends the base constructor with the system-name state. The outcomes checkbox is
        /// restored only for existing steps. Example: display "Approve" with system "Approve Step"
        /// and no lock differ ignoring case, so the name is locked. Display "approve" with system
        /// "Approve" are equal ignoring case, so syncing stays on and the editable textbox is
        /// shown.
        /// </summary>
        public ClientWizardControl(Process process, IKeyboardReceiver keyboardHandler, string name, String description, string actions, bool isServer, bool batchProcessed, bool firstRun, string formPluginData, bool autoGenerateOutcomes, string systemName, string guid, bool systemNameLocked)
            : this(process, keyboardHandler, name, description, actions, isServer, batchProcessed, firstRun, formPluginData)
        {
            if (!firstRun)
                AutoGenOutcomesCheck.IsChecked = autoGenerateOutcomes;
            
            _isSystemNameLocked = systemNameLocked;
            _activitySystemName = systemName;
            _activityGuid = guid;

            SystemNameText.Text = systemName;
            SystemNameText.Visibility = Visibility.Collapsed;
            Text9.Text = systemName;
            // set sync system name for new steps
            if (_isSystemNameLocked)
            {
              _syncSystemName = false;
              ToggleButtonSystemName.ShowExpression = false;
            }

            else if (!_isSystemNameLocked && !String.Equals(_activityDisplayName, _activitySystemName, StringComparison.CurrentCultureIgnoreCase))
            {
              LockSystemName();
            }
            else
            {
              _syncSystemName = true;
              ToggleButtonSystemName.ShowExpression = true;
              SystemNameEditableControls(true);
            }            
        }

        /// <summary>
        /// The action text as it stood at the last PersistOldActions call. CheckAutoActions
        /// compares it with the current text to work out which outcomes to sync.
        /// </summary>
        public string OldActions
        {
            get
            {
                return _oldActions;
            }
        }

        /// <summary>
        /// Makes the current actions the new baseline. CheckAutoActions calls this between
        /// SynchWithActions and UpdateActions.
        /// </summary>
        public void PersistOldActions()
        {
            _oldActions = ActionsText.Text;
        }
      #endregion

        /// <summary>
        /// Switches between the editable SystemNameText and the read-only Text9 label, so that
        /// exactly one of them is visible.
        /// </summary>
        private void SystemNameEditableControls(bool show)
      {
        if (show)
        {
          SystemNameText.Visibility = Visibility.Visible;
          Text9.Visibility = Visibility.Collapsed;
        }
        else
        {
          SystemNameText.Visibility = Visibility.Collapsed;
          Text9.Visibility = Visibility.Visible;
        }
      }



        #region Event Handlers

        private void ActionsText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void DescriptionText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every keystroke and refreshes the wizard heading and button states, so
        /// _wizardContainer must already be set.
        /// </summary>
        private void NameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_syncSystemName)
                CopyDisplayNameToSystemName();
            _wizardContainer.UpdateHeading();
            _wizardContainer.CheckButtons();
        }
        /// <summary>
        /// Called a the wizard end (Finish) to apply the process data to the activity object
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            // Actions are written only for client steps; for server steps the activity keeps its
            // existing Actions. The lock flag is written as IsLocked so the locked state is
            // restored on the next edit.
            if (!_isServer)
                activity.Actions = ActionsText.Text;

            activity.Description = DescriptionText.Text;
            activity.DisplayName = NameText.Text;

            activity.Name = SystemNameText.Text;
            activity.IsLocked = _isSystemNameLocked;
            activity.BatchProcessed = AllowUserToActionWithoutForm.IsChecked.Value;
            activity.AutoGenerateOutcomes = AutoGenOutcomesCheck.IsChecked.Value;
        }

        /// <summary>
        /// Drops the page's references to the handler, process and container. Event subscriptions
        /// are not touched.
        /// </summary>
        public void Dispose()
        {
            _keyboardHandler = null;
            _process = null;
            _wizardContainer = null;
        }
        internal void OnFinish()
        {          
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            NameText.Focus();
        }

        /// <summary>
        /// Enter is kept out of the keyboard handler so it stays in the description box. All other
        /// keys are forwarded.
        /// </summary>
        private void DescriptionText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                _keyboardHandler.OnKeyDown(e.Key);
            else
            if (e.Key == Key.Tab && _isServer)
                _wizardContainer.FocusOnNext();
        }

        private void ActionsText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                _keyboardHandler.OnKeyDown(e.Key);
        }

        /// <summary>
        /// Enter moves the wizard to the next page and Escape cancels it; other keys are left to
        /// the textbox.
        /// </summary>
        private void NameText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
            else
                if (e.Key == Key.Escape)
                    _wizardContainer.InvokeCancel();
        }

        /// <summary>
        /// Tab hands focus to the next wizard element through the container; any other key goes to
        /// the keyboard handler.
        /// </summary>
        private void AutoGenOutcomesCheck_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                _wizardContainer.FocusOnNext();
            else
                _keyboardHandler.OnKeyDown(e.Key);
        }

        #endregion

        #region IWizardPage Members

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// A name made only of spaces counts as empty. The method returns false at once without
        /// waiting for the message; when the message closes, focus returns to NameText and the
        /// handler detaches itself and disposes the box.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (string.IsNullOrEmpty(NameText.Text.Trim()))
            {
                if (showMessages)
                {
                  MessageBoxControl msg = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_InvalidActivityName, false);
                  EventHandler del = null;
                  del = (a, b) =>
                      {
                          NameText.Focus();
                          msg.Closed -= del;
                          msg.Dispose();
                          msg = null;
                          del = null;
                      };
                  msg.Closed += del;

                }
                return false;
            }
            _wizardContainer.UpdateHeading();
            return true;
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Clearing the warned flag means the SmartForms rename warning is shown again each time
        /// the page is reactivated.
        /// </summary>
        public void OnActivated()
        {
            // set wizard buttons back to the default state
            if (_overrideManualButtons && _wizardContainer != null)
                _wizardContainer.ResetButtonStates();

            _userWarnedIfSmartFormsUserTask = false;
            NameText.Focus();
        }

        public string PageTitle
        {
            get
            {
                return _isServer ? Sourcecode.WebDesigner.Designer.Resources.ServerWizardControl_Title : Sourcecode.WebDesigner.Designer.Resources.ClientWizardControl_Title; 
            }
        }

        public string PageHeading
        {
            get { return NameText.Text; }
        }



        public string GetDisplayName 
        {
            get { return NameText.Text; }
        }

        /// <summary>
        /// Builds Project\Process\SystemName from the application's current process, not from
        /// _process. For example, project "Sales", process "Leave" and system name "Approve" give
        /// "Sales\Leave\Approve".
        /// </summary>
        public string GetFQN 
        { 
            get
            {
                return MainApplication.MainApplicationControl.Process.Project + @"\" +
                                    MainApplication.MainApplicationControl.Process.Name + @"\" + SystemNameText.Text;
            }
        }

        public bool FirstRun { get; private set; }

        public bool RequiresContextBrowser
        {
            // never required
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            // never required
            get { return false; }
        }

        /// <summary>
        /// Worked values: a client step with instructions shown on first run gives 270 - 38 = 232,
        /// and with instructions hidden gives 270 - 51 - 38 = 181. A server step gives 123, or 85
        /// on first run.
        /// </summary>
        public double RequiredHeight
        {
            get
            {
              var finalHeight = 270.0;

              if (_isServer || HideActionsGrid == true)
              {
                // 123 being the height of top grid control.
                finalHeight = 123;
              }
              else
              {
                finalHeight = finalHeight - (MainApplication.MainApplicationControl.ShowInstructionOnClientSteps ? 0 : 51);
              }

              if (_isFirstRun)
              {
                finalHeight -= 38;
              }

              return finalHeight;
            }
        }

        /// <summary>
        /// Always returns true; all validation for this page happens in BeforeNext and IsComplete.
        /// </summary>
        public bool TryFinish()
        {
            // no further checks required
            return true;
        }

        public double RequiredWidth
        {
            get { return 430.0; }
        }

        /// <summary>
        /// Leaving the page normalises the actions and pushes them to the outcomes page, so outcome
        /// changes follow action edits even when navigating backwards.
        /// </summary>
        public void OnDeactivated()
        {
            CheckAutoActions();
        }

        /// <summary>
        /// The plugin data is wrapped in a root element so that several top-level elements still
        /// parse as one document. The result is true only when a direct FormSettings child exists.
        /// Null data concatenates as empty, so the check returns false; malformed XML makes Parse
        /// throw.
        /// </summary>
        private bool IsSmartFormsUserTask()
        {
            var x = XElement.Parse("<FormPlugin>" + _formPluginData + "</FormPlugin>");
            return (x != null && x.XPathSelectElement("FormSettings") != null);
        }
        /// <summary>
        /// The checks run in order and the first failure shows a message and returns false. The
        /// SmartForms warning applies only to an existing, locked step whose system name changed
        /// (compared case-sensitively). Yes continues through ContinueToNextPage; No restores both
        /// original names. The warned flag stops a repeat warning until OnActivated clears it.
        /// </summary>
        public bool BeforeNext()
        {
            if (!String.IsNullOrEmpty(_activitySystemName) &&
                IsSmartFormsUserTask() && !String.Equals(_activitySystemName, SystemNameText.Text) &&
                !_userWarnedIfSmartFormsUserTask &&
                _isSystemNameLocked)
            {
                MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.RenamingProcessStepCauseMissingReferences, true);
                _userWarnedIfSmartFormsUserTask = true;

                EventHandler yesDelegate = null;
                EventHandler noDelegate = null;
                yesDelegate = delegate
                {
                    _wizardContainer.ContinueToNextPage();
                    mc.YesClicked -= yesDelegate;
                    yesDelegate = null;
                    mc.Dispose();
                    mc = null;
                };
                noDelegate = delegate
                {
                    NameText.Text = _activityDisplayName;
                    SystemNameText.Text = _activitySystemName;
                    NameText.Focus();
                    mc.NoClicked -= noDelegate;
                    noDelegate = null;
                    mc.Dispose();
                    mc = null;
                };
                mc.YesClicked += yesDelegate;
                mc.NoClicked += noDelegate;
                return false;
            }

            // The activity whose display name equals the original name is skipped so that a step
            // does not collide with itself; a new step (empty original name) is compared against
            // every activity. Example: editing "Review" with another step "Approve", typing
            // "approve" is rejected but "REVIEW" passes.
            if (!String.IsNullOrEmpty(NameText.Text))
            {
                foreach (Activity activity in MainApplication.MainApplicationControl.Process.Activities)
                {
                    if (String.IsNullOrEmpty(_activityDisplayName) || !String.Equals(_activityDisplayName, activity.DisplayName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // make sure the activity name is case ins-sensitive unique against all other activities
                        if (String.Equals(NameText.Text, activity.DisplayName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.Message_ActivityNameAlreadyExists, NameText.Text), false).Closed += new EventHandler(delegate(object sender, EventArgs args) 
                            { 
                                NameText.Focus(); 
                            });
                            return false;
                        }
                    }
                }
            }
            else
            {
                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.Message_ActivityNameEmpty, NameText.Text), false).Closed += new EventHandler(delegate(object sender, EventArgs args)
                { 
                    NameText.Focus();
                });
                return false;
            }


            // System-name uniqueness is checked only after the display name has passed.
            if (!CheckSystemNameUnique()) return false;

            // The display name, system name and actions are checked against the extensive allowed
            // set, while the description uses the simple set. Each message refocuses the offending
            // field when it closes.
            var s = MVCBaseObject.GetInvalidChars(ValidationTypes.ExtensiveAllowedValuesOnly, NameText.Text);
            if (!String.IsNullOrEmpty(s))
            {
                var x = Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.ActivityName_InvalidChars, s,
                            MVCBaseObject.ExtensiveInvalidCharacters), false);
                EventHandler del = null;
                del = (a, b) =>
                    {
                        NameText.Focus();
                        x.Closed -= del;
                        del = null;
                        x.Dispose();
                        x = null;
                    };
                x.Closed += del;
                return false;
            }

            s = MVCBaseObject.GetInvalidChars(ValidationTypes.ExtensiveAllowedValuesOnly, SystemNameText.Text);
            if (!string.IsNullOrEmpty(s))
            {
                var x = Page.MainPage.ShowMessage(
                    String.Format(Sourcecode.WebDesigner.Designer.Resources.ActivityName_InvalidChars, s,
                                  MVCBaseObject.ExtensiveInvalidCharacters), false);
                EventHandler del = null;
                del = (a, b) =>
                    {
                        SystemNameText.Focus();
                        x.Closed -= del;
                        del = null;
                        x.Dispose();
                        x = null;
                    };
                x.Closed += del;
                return false;
            }


            s = MVCBaseObject.GetInvalidChars(ValidationTypes.SimpleAllowedValuesOnly, DescriptionText.Text);
            if (!String.IsNullOrEmpty(s))
            {
                var x = Page.MainPage.ShowMessage(
                    String.Format(Sourcecode.WebDesigner.Designer.Resources.ActivityDescription_InvalidChars, s,
                                  MVCBaseObject.SimpleInvalidCharacters), false);
                EventHandler del = null;
                del = (a, b) =>
                    {
                        DescriptionText.Focus();
                        x.Closed -= del;
                        del = null;
                        x.Dispose();
                        x = null;
                    };
                x.Closed += del;
                return false;
            }

            s = MVCBaseObject.GetInvalidChars(ValidationTypes.ExtensiveAllowedValuesOnly, ActionsText.Text);
            if (!String.IsNullOrEmpty(s))
            {
                var x = Page.MainPage.ShowMessage(
                    String.Format(Sourcecode.WebDesigner.Designer.Resources.ActivityActions_InvalidChars, s,
                                  MVCBaseObject.ExtensiveInvalidCharacters), false);
                EventHandler del = null;
                del = (a, b) =>
                    {
                        ActionsText.Focus();
                        x.Closed -= del;
                        del = null;
                        x.Dispose();
                        x = null;
                    };
                x.Closed += del;
                return false;
            }


            // remove blank lines and convert to a primitive array
            EnsureProperActionsString();
            // After normalisation each line break is \r\n, so splitting on \r leaves a leading \n
            // on later items. For example, "A\r\nB" becomes ["A", "\nB"]; the trims in the
            // comparison remove that \n.
            var actions = ActionsText.Text.Trim(new char[] { '\r', '\n', ' ' }).Split(new char[] { '\r' });

            // check for duplicates
            for (int i = 0; i < actions.Length; i++)
                for (int j = 0; j < actions.Length; j++)
                    if (i != j)
                    {
                        // Each pair is compared in both orders. Trimmed, case-insensitive matching
                        // treats "Approve" and " approve" as duplicates. Empty text yields a
                        // single empty item, so no duplicate is found.
                        if (String.Compare(
                          actions[i].Trim(new char[] { '\r', '\n', ' ' }),
                          actions[j].Trim(new char[] { '\r', '\n', ' ' }),
                          StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                          var x = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.ActivityActions_Duplicates, false);
                            EventHandler del = null;
                            del = (a, b) =>
                                {
                                    ActionsText.Focus();
                                    x.Closed -= del;
                                    del = null;
                                    x.Dispose();
                                    x = null;
                                };
                            x.Closed += del;
                            return false;
                        }
                    }


            return true;
        }

        /// <summary>
        /// Trims the ends and collapses runs of blank lines; each loop repeats until no doubled
        /// separator remains. Example: "A\r\n\r\n\r\nB" becomes "A\r\n\r\nB" and then "A\r\nB".
        /// Each replacement writes ActionsText.Text again.
        /// </summary>
        private void EnsureProperActionsString()
        {
            ActionsText.Text = ActionsText.Text.Trim(new char[] { '\r', '\n', ' ' });
            while (ActionsText.Text.Contains("\r\n\r\n"))
                ActionsText.Text = ActionsText.Text.Replace("\r\n\r\n", "\r\n");
            while (ActionsText.Text.Contains("\r\r"))
                ActionsText.Text = ActionsText.Text.Replace("\r\r", "\r");
            while (ActionsText.Text.Contains("\n\n"))
                ActionsText.Text = ActionsText.Text.Replace("\n\n", "\n");
        }

        /// <summary>
        /// Acts on the first NewOutcomesWizardControl in the container and then returns.
        /// SynchWithActions must run before PersistOldActions, while UpdateActions uses the
        /// captured old and new arrays afterwards. EnsureAllActions runs even when auto-generation
        /// is off. If there is no outcomes page, the old actions are not persisted.
        /// </summary>
        private void CheckAutoActions()
        {
            EnsureProperActionsString();

            foreach (IWizardControl page in _wizardContainer.Pages)
            {
                    if (page is NewOutcomesWizardControl)
                    {
                        var outcomePage = (page as NewOutcomesWizardControl);

                        // prepare the auto-check options
                        // remove blank lines and convert to a primitive array
                        var oldActions = OldActions.Trim(new char[] { '\r', '\n', ' ' }).Split(new char[] { '\r' });
                        // Both arrays are split the same way as in BeforeNext, so old and new
                        // entries line up for comparison.
                        var actions = ActionsText.Text.Trim(new char[] { '\r', '\n', ' ' }).Split(new char[] { '\r' });

                        if (AutoGenOutcomesCheck.IsChecked.Value)
                            outcomePage.SynchWithActions(oldActions, actions);

                        PersistOldActions();

                        if (AutoGenOutcomesCheck.IsChecked.Value)
                            outcomePage.UpdateActions(oldActions, actions);

                        // make sure the default "Completed" outcome exists
                        outcomePage.EnsureAllActions(actions);
                        return;
                    }
            }
        }

        public string ContextBrowserHeading
        {
            get { return String.Empty; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public Point Location
        {
            get
            {
                return new Point(0.0, 0.0);
            }
            set
            {
            }
        }

        public void OnClose()
        {
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }       

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return _isMinMaxButtonEnabled;
            }
            set
            {
                _isMinMaxButtonEnabled = value;
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        /// <summary>
        /// Returns one of two help topic ids depending on whether this is a server or a client
        /// step.
        /// </summary>
        public int HelpId
        {
            get { return _isServer ? 10167 : 10164;  }
        }
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
        }
        public bool WaitForAsynchronousIsComplete()
        {
            // processed syncronously
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            // not used as we process syncronously
        }

        #endregion
        #region INotifyHostOfInitializationCompleted Members

        /// <summary>
        /// The page is fully built by its constructor, so the host is told at once that it is
        /// ready.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #endregion

        /// <summary>
        /// Keeps the read-only label in step with the textbox, whether the text comes from typing
        /// or from code.
        /// </summary>
        private void SystemNameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text9.Text = SystemNameText.Text;
        }

        /// <summary>
        /// Writes both controls directly; the SystemNameText change also fires its own handler,
        /// which sets Text9 to the same value.
        /// </summary>
        private void CopyDisplayNameToSystemName()
        {
            SystemNameText.Text = NameText.Text;
            Text9.Text = NameText.Text;
        }

        /// <summary>
        /// Locking stops display-name syncing, sets the flag that ApplyToActivity saves, and shows
        /// the read-only label.
        /// </summary>
        private void LockSystemName()
        {
            _syncSystemName = false;
            _isSystemNameLocked = true;
            ToggleButtonSystemName.ShowExpression = false;
            SystemNameEditableControls(false);
        }

        /// <summary>
        /// A system name equal to the original (ignoring case) skips the existence check so the
        /// step does not collide with itself. On a conflict, closing the message unlocks the name
        /// and reopens the editor so the user can change it. An empty name fails.
        /// </summary>
        private bool CheckSystemNameUnique()
        {
            bool result = true;

            if (!String.IsNullOrEmpty(SystemNameText.Text))
            {
                if (!String.Equals(_activitySystemName, SystemNameText.Text, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (MainApplication.MainApplicationControl.CheckActivitySystemNameExists(SystemNameText.Text))
                    {
                        Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.Message_ActivityNameAlreadyExists, SystemNameText.Text), false).Closed += new EventHandler(delegate(object sender, EventArgs args)
                        {
                            ToggleButtonSystemName.ShowExpression = true;
                            SystemNameEditableControls(true);
                            _isSystemNameLocked = false;
                            SystemNameText.Focus();
                        });
                        return false;
                    }
                }
            }
            else
            {
                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.Message_ActivityNameEmpty, SystemNameText.Text), false).Closed += new EventHandler(delegate(object sender, EventArgs args)
                {
                    SystemNameText.Focus();
                });
                return false;
            }

            return result;
        }

        /// <summary>
        /// The toggle's ShowExpression state decides whether the editor is shown and focused or the
        /// read-only label is shown instead.
        /// </summary>
        private void ToggleButtonSystemName_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButtonControl)
            {
                if ((sender as ToggleButtonControl).ShowExpression)
                {
                    SystemNameEditableControls(true);
                    SystemNameText.Focus();
                }
                else
                {
                    SystemNameEditableControls(false);
                }
            }
        }

        /// <summary>
        /// On Enter, an already locked name is locked again, which hides the editor. An unlocked
        /// name is locked only if it differs from the display name ignoring case. For example,
        /// "Approve" and "approve" keep syncing, while "Approve" and "ApproveStep" lock.
        /// </summary>
        private void SystemNameText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
              if (_isSystemNameLocked)
              {
                LockSystemName();
              }
              if (!_isSystemNameLocked && !NameText.Text.Equals(SystemNameText.Text, StringComparison.CurrentCultureIgnoreCase))
              {
                LockSystemName();
              }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the newly focused element. If focus moved into a
        /// ToggleButtonControl, the method returns so that clicking the toggle does not lock the
        /// name first; otherwise the same locking rules as Enter apply.
        /// </summary>
        private void SystemNameText_LostFocus(object sender, RoutedEventArgs e)
        {
            DependencyObject d = null;
            try
            {
                d = (DependencyObject)FocusManager.GetFocusedElement();
                while (d != null)
                {
                    if (d.GetType() == typeof(ToggleButtonControl))
                    {
                        return;
                    }

                    d = VisualTreeHelper.GetParent(d);
                }
                d = null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                d = null;
            }

            if (_isSystemNameLocked)
            {
              LockSystemName();
            }
            if (!_isSystemNameLocked && !NameText.Text.Equals(SystemNameText.Text, StringComparison.CurrentCultureIgnoreCase))
            {
              LockSystemName();
            }
        }
    }
}
