/*
 * Maps three check boxes to the process, activity and event flags of a SmartObjectCreation. Two
 * advanced buttons open SmartObjectCreationItemsToBeCreatedPage in a modal window to choose which
 * activities or events to exclude. LoadData copies the flags to the boxes once Wizard is set, and
 * SaveData copies them back; the exclusions go straight into
 * SmartObjectCreation.ExcludedDesignerItems through the items page. Ticking the activity or event
 * box builds a hidden items page and runs its SaveData. Only when everything turns out to be
 * excluded is the picker opened. SettingType picks help indexes and decides whether server events
 * can be chosen as well as client events. _toBeCreatedPage holds one items page at a time and is
 * disposed and cleared after each use.
 */
using System;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SmartObjectServices;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SmartObjectServices;

namespace SourceCode.Workflow.Wizards.SmartObjectServices
{
    /// <summary>
    /// Interaction logic for SmartObjectCreationSettingsPage.xaml
    /// </summary>
    public partial class SmartObjectCreationSettingsPage : WizardPage
    {
        /// <summary>
        /// Workflow lets only client events be chosen; WorkflowReporting lets every event be
        /// chosen.
        /// </summary>
        public enum SettingsType { Workflow, WorkflowReporting }
        private SmartObjectCreation _smartObjectCreation;
        private SettingsType _settingType;
        private SmartObjectCreationItemsToBeCreatedPage _toBeCreatedPage;

        public SmartObjectCreationSettingsPage(SmartObjectCreation smartObjectCreation, SettingsType settingType)
        {
            SmartObjectCreation = smartObjectCreation;
            SettingType = settingType;
            InitializeComponent();
            InitializeResources();
            LoadData();
            // The items page gets its own pair of help indexes per type in CreatePage.
            switch (SettingType)
            {
                case SettingsType.Workflow:
                    PageHelpIndex = "23006";
                    break;
                case SettingsType.WorkflowReporting:
                    PageHelpIndex = "23008";
                    break;
            }
        }

        public SmartObjectCreationSettingsPage(SmartObjectCreation smartObjectCreation, SettingsType settingType, PropertyWizard basewizard)
            : this(smartObjectCreation, settingType)
        {
            // Reloads because the chained constructor ran LoadData before Wizard was set, when it
            // did nothing.
            baseWizard = basewizard;
            LoadData();
        }

        public PropertyWizard baseWizard
        {
            set
            {
                Wizard = value;
            }
        }

        public SmartObjectCreation SmartObjectCreation
        {
            get { return _smartObjectCreation; }
            private set { _smartObjectCreation = value; }
        }

        public SettingsType SettingType
        {
            get{ return _settingType; }
            private set{ _settingType = value; }
        }

        /// <summary>
        /// Null until Wizard is set, and null when the host's service provider is not a Process.
        /// </summary>
        public Process Process
        {
            get 
            {
                if (Wizard != null)
                {
                    return Wizard.Host.ServiceProvider as Process;
                }
                return null;
            }
        }

        private void LoadData()
        {
            if (Wizard != null)
            {
                chkSmartObjectCreationSettingsPage_Process.IsChecked = SmartObjectCreation.CreateProcessSmartObjects;
                chkSmartObjectCreationSettingsPage_Activity.IsChecked = SmartObjectCreation.CreateActivitySmartObjects;
                chkSmartObjectCreationSettingsPage_Event.IsChecked = SmartObjectCreation.CreateEventSmartObjects;
                AdvancedButtonEnabledStatus();
            }
        }

        public void SaveData()
        {
            // Assumes each box holds true or false; a null IsChecked would make Value throw.
            // Exclusions are not saved here because the items page edits them directly.
            SmartObjectCreation.CreateProcessSmartObjects = chkSmartObjectCreationSettingsPage_Process.IsChecked.Value;
            SmartObjectCreation.CreateActivitySmartObjects = chkSmartObjectCreationSettingsPage_Activity.IsChecked.Value;
            SmartObjectCreation.CreateEventSmartObjects = chkSmartObjectCreationSettingsPage_Event.IsChecked.Value;
        }

        /// <summary>
        /// Each advanced button is enabled only while its matching box is ticked.
        /// </summary>
        private void AdvancedButtonEnabledStatus()
        {
            btnSmartObjectCreationSettingsPage_AdvancedActivities.IsEnabled = chkSmartObjectCreationSettingsPage_Activity.IsChecked.Value;
            btnSmartObjectCreationSettingsPage_AdvancedEvents.IsEnabled = chkSmartObjectCreationSettingsPage_Event.IsChecked.Value;
        }

        /// <summary>
        /// Defaults to true, including when there is no process. It is false only when the process
        /// has at most one activity, that activity is a StartActivity, and the start activity is
        /// not counted. For example, a process with just a start activity gives false for
        /// includeStartActivity false and true for true.
        /// </summary>
        private bool HasActivities(bool includeStartActivity)
        {
            var hasActivities = true;
            if (Process != null)
            {
                if (Process.Activities.Count <= 1 && !includeStartActivity && Process.Activities[0] is StartActivity)
                {
                    hasActivities = false;
                }
            }
            return hasActivities;
        }

        /// <summary>
        /// Needs at least one non-start activity. In Workflow mode only client events count, so a
        /// process with only server events gives false there but true in WorkflowReporting. The
        /// outer loop stops at the first activity that yields a match.
        /// </summary>
        private bool HasEvents()
        {
            var hasEvents = false;
            if (Process != null && HasActivities(false))
            {
                foreach (Activity activity in Process.Activities)
                {
                    foreach (Event evnt in activity.Events)
                    {
                        switch (SettingType)
                        {
                            case SettingsType.Workflow:
                                if (evnt.Type == EventTypes.Client)
                                    hasEvents = true;
                                break;
                            case SettingsType.WorkflowReporting:
                                hasEvents = true;
                                break;
                        }
                    }
                    if (hasEvents)
                        break;
                }
            }
            return hasEvents;
        }

        private void InitializeResources()
        {
            try
            {
                using (var rm = new ResManager("SourceCode.Workflow.Wizards.SmartObjectServices.Resources.Resource"))
                {
                    rm.InitializeResources(this);
                }
            }
            catch(Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General.ToString(), ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// Assigning IsChecked raises the box's Checked or Unchecked handler when the value
        /// changes. The box ends unticked if the user excluded every activity or the dialog failed.
        /// </summary>
        private void btnActivities_Click(object sender, RoutedEventArgs e)
        {
            chkSmartObjectCreationSettingsPage_Activity.IsChecked = ShowToBeCreated(btnSmartObjectCreationSettingsPage_AdvancedActivities.Content.ToString(), true, false, false);
        }

        private void btnEvents_Click(object sender, RoutedEventArgs e)
        {
            bool result = false;
            switch (SettingType)
            {
                case SettingsType.Workflow:
                    result = ShowToBeCreated(btnSmartObjectCreationSettingsPage_AdvancedEvents.Content.ToString(), false, false, true);
                    break;
                case SettingsType.WorkflowReporting:
                    result = ShowToBeCreated(btnSmartObjectCreationSettingsPage_AdvancedEvents.Content.ToString(), false, true, true);
                    break;
            }
            // Without eligible events the dialog result is discarded and the box keeps its state.
            if (HasEvents())
                chkSmartObjectCreationSettingsPage_Event.IsChecked = result;
        }

        /// <summary>
        /// OK is wired to the items page's SaveData, and the handler is detached once Show returns.
        /// If the user cancels, SaveData never runs, so AllExcluded keeps its default of false and
        /// the method returns true.
        /// </summary>
        private bool ShowToBeCreated(string title, bool activityCheckBoxEnabled, bool serverEventCheckBoxEnabled, bool clientEventCheckBoxEnabled)
        {
            bool checkForExlusions = false;
            IModalWindow IMW = null;
            try
            {
                CreatePage(activityCheckBoxEnabled, serverEventCheckBoxEnabled, clientEventCheckBoxEnabled);
                IMW = Wizard.Host.ShowModalWindow(new IWizardPage[] { _toBeCreatedPage }, new System.Drawing.Size((int)_toBeCreatedPage.Width, (int)_toBeCreatedPage.Height), false);
                IMW.SetTitle(title);
                IMW.OKClicked += toBeCreatedPage_OKClicked;
                IMW.Show();
                IMW.OKClicked -= toBeCreatedPage_OKClicked;
                checkForExlusions = _toBeCreatedPage.AllExcluded ? false : true;
            }

            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General.ToString(), ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
            finally
            {
                if (IMW != null) 
                {
                    IMW.Dispose();
                    IMW = null;
                }
                if (_toBeCreatedPage != null) 
                {
                    _toBeCreatedPage.Dispose();
                    _toBeCreatedPage = null;
                }
            }
            return checkForExlusions;
        }

        /// <summary>
        /// Only valid while ShowToBeCreated holds _toBeCreatedPage.
        /// </summary>
        private void toBeCreatedPage_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _toBeCreatedPage.SaveData();
        }

        private void CreatePage(bool activityCheckBoxEnabled, bool serverEventCheckBoxEnabled, bool clientEventCheckBoxEnabled)
        {
            // Passes the shared ExcludedDesignerItems list, so the items page edits
            // SmartObjectCreation's exclusions in place.
            _toBeCreatedPage = new SmartObjectCreationItemsToBeCreatedPage(SmartObjectCreation.ExcludedDesignerItems, activityCheckBoxEnabled, serverEventCheckBoxEnabled, clientEventCheckBoxEnabled, Wizard);
            switch (SettingType)
            {
                case SettingsType.Workflow:
                    _toBeCreatedPage.PageHelpIndex = "23007";
                    break;
                case SettingsType.WorkflowReporting:
                    _toBeCreatedPage.PageHelpIndex = "23009";
                    break;
            }
        }

        private void chkSmartObjectCreationSettingsPage_ActivityUnChecked(object sender, RoutedEventArgs e)
        {
            AdvancedButtonEnabledStatus();
        }

        /// <summary>
        /// Builds the items page without showing it and saves its default tick states to find out
        /// whether every activity is already excluded. For example, if every activity Guid is in
        /// the list, AllExcluded is true and the picker opens so the user can include something.
        /// </summary>
        private void chkSmartObjectCreationSettingsPage_ActivityChecked(object sender, RoutedEventArgs e)
        {
            AdvancedButtonEnabledStatus();
            if (HasActivities(true))
            {
                CreatePage(true, false, false);
                _toBeCreatedPage.SaveData();
                // Read before disposal because Dispose clears the page's reference to the list.
                var allExcluded = _toBeCreatedPage.AllExcluded;
                if (_toBeCreatedPage != null)
                {
                    _toBeCreatedPage.Dispose();
                    _toBeCreatedPage = null;
                }
                if (allExcluded)
                {
                    btnActivities_Click(null, null);
                }
            }
        }

        private void chkSmartObjectCreationSettingsPage_EventUnChecked(object sender, RoutedEventArgs e)
        {
            AdvancedButtonEnabledStatus();
        }

        /// <summary>
        /// Same hidden check as for activities, using the event flags that match SettingType; the
        /// picker opens only when every eligible event is excluded.
        /// </summary>
        private void chkSmartObjectCreationSettingsPage_EventChecked(object sender, RoutedEventArgs e)
        {
            AdvancedButtonEnabledStatus();
            if (HasEvents())
            {
                switch (SettingType)
                {
                    case SettingsType.Workflow:
                        CreatePage(false, false, true);
                        break;
                    case SettingsType.WorkflowReporting:
                        CreatePage(false, true, true);
                        break;
                }
                _toBeCreatedPage.SaveData();
                var allExcluded = _toBeCreatedPage.AllExcluded;
                if (_toBeCreatedPage != null)
                {
                    _toBeCreatedPage.Dispose();
                    _toBeCreatedPage = null;
                }
                if (allExcluded)
                {
                    btnEvents_Click(null, null);
                }
            }
        }

        /// <summary>
        /// The items page is disposed only on explicit disposal. SmartObjectCreation is released
        /// but not disposed because the caller supplied it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _toBeCreatedPage != null)
            {
                _toBeCreatedPage.Dispose();
            }
            _toBeCreatedPage = null;

            _smartObjectCreation = null;
            base.Dispose(disposing);
        }
    }
}
