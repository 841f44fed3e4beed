/*
 * WPF wizard page that lets the user turn an exception rule on or off for a process, activity,
 * event or line, and choose whether the rule logs to the server and to the error log. The Rule
 * property finds the ExceptionDefault on whichever of those four item types the page's DataObject
 * is, and CreateExceptionRule and ClearExceptionRule assign or remove it the same way. On
 * activation, LoadData copies the rule into the checkboxes, makes sure a rule exists and sets
 * ribbon visibility. On deactivation, SaveData writes the checkboxes back and removes the rule
 * when the main box is unchecked. The view-code ribbon button opens the rule's code window, saves
 * and closes the wizard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.ServiceModel;
using SourceCode.HostClientAPI;

using k2Wizards = SourceCode.Workflow.Wizards.Resources;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using VisualDesigners = SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework.Localization;
using WizardFramework = SourceCode.Workflow.WizardFramework;

using SourceCode.Workflow.Design.Exceptions;

namespace SourceCode.Workflow.Wizards.Exceptions
{
    /// <summary>
    /// Interaction logic for ExceptionsActivity.xaml
    /// </summary>
    public partial class ExceptionsActivity : SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region Private Variables
        /// <summary>
        /// Created lazily by ResourceManager, and disposed and reset to null in Dispose, so a later
        /// read would create a new one.
        /// </summary>
        private ResManager _resourceManager;
        #endregion Private Variables

        #region Constructor
        /// <summary>
        /// ExceptionsActivity Constructor
        /// </summary>
        /// <param name="exceptionObject"></param> 
        public ExceptionsActivity(PersistableContainerObject exceptionObject)
            : base(exceptionObject)
        {
            this.PageHelpIndex = "47000";
            // Must run before the Click subscription below, because chkException is created by
            // InitializeComponent.
            InitializeComponent();
            //Subscribe to Events
            chkException.Click += chkException_Click;
        }
        #endregion Constructor

        #region Public Properties
        /// <summary>
        /// Gets ResourceManager.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.Exceptions.Resources.Resource");
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// Gets CultureInfo.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }
        #endregion Public Properties

        #region Override Methods
        protected override bool OnActivate()
        {
            // Activation never fails; the checkboxes are refreshed from the current rule each time
            // the page is shown.
            LoadData();
            return true;
        }
        protected override bool OnDeactivate()
        {
            // Leaving the page writes the checkbox state back to the item's rule, and any
            // exception from SaveData propagates from here.
            return SaveData();
        }
        protected override bool OnValidate()
        {
            return true;
        }
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //Unsubscribe to Events
            if (disposing && chkException != null)
            {
                chkException.Click -= chkException_Click;
            }

            #region Dispose Resource Manager
            // The resource manager is released whether or not disposing is true, unlike the event
            // unsubscription above.
            if (_resourceManager != null)
            {
                _resourceManager.Dispose();
                _resourceManager = null;
            }
            #endregion Dispose Resource Manager

            base.Dispose(disposing);
        }
        #endregion Override Methods

        #region Private Methods
        /// <summary>
        /// Initialize the resources for this page.
        /// </summary>
		private void InitializeResources()
        {
            this.TitleBarContent = Wizards.Exceptions.Resources.Resource.labelExceptionTitle;
            this.InfoBarContent = Wizards.Exceptions.Resources.Resource.labelExceptionDescription;

            //Ribbon Item
            viewCodeRibbonItem.Header = Wizards.Exceptions.Resources.Resource.viewCodeRibbonItem;

            // Hands the whole page to the lazily created ResManager once the title, info text and
            // ribbon header are set.
            ResourceManager.InitializeResources(this);
        }

        private void viewCodeRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing rule is created first so that there is an Extender to open.
                if (this.Rule != null)
                {
                    ((ExecutableItem)this.Rule).Extender.OpenWindow();
                }
                else
                {
                    CreateExceptionRule();
                    ((ExecutableItem)this.Rule).Extender.OpenWindow();
                }
                
                // After the code window opens, the rule is marked enabled and saved so it is kept,
                // and then the host is closed; setting IsChecked in code does not raise Click, so
                // the logging boxes' enabled state is not updated.
                chkException.IsChecked = true;
                SaveData();
                this.Wizard.Host.Close(true);
            }
            catch(Exception ex)
            {
                // Any failure, including one from SaveData or the casts, is shown as an error
                // message box with the exception text instead of propagating.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, k2Wizards.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        private void chkException_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only an explicit true enables the logging options; false or an indeterminate null
            // disables them, and their checked state is left as it was.
            if (chkException.IsChecked == true)
            {
                chkLogToServer.IsEnabled = true;
                chkLogToErrorLog.IsEnabled = true;
            }
            else
            {
                chkLogToServer.IsEnabled = false;
                chkLogToErrorLog.IsEnabled = false;

            }
        }

        /// <summary>
        /// Populates the wizard with exception events configuration.
        /// </summary>
        private void LoadData()
        {
            if (this.Rule != null)
            {
                if (this.Rule != null)
                {
                    // An existing rule means exceptions are on; each logging box is only ever set
                    // to checked here, never cleared.
                    chkException.IsChecked = true;
                    chkLogToServer.IsEnabled = true;
                    chkLogToErrorLog.IsEnabled = true;

                    if (this.Rule.IsServerLog)
                    {
                        chkLogToServer.IsChecked = true;
                    }

                    if (this.Rule.IsErrorLog)
                    {
                        chkLogToErrorLog.IsChecked = true;
                    }
                }
            }
            else
            {
                chkLogToServer.IsEnabled = false;
                chkLogToErrorLog.IsEnabled = false;
            }

            // A rule is created even when none existed, so while the page is open the item carries
            // a default rule; SaveData removes it again if the main box is still unchecked on
            // deactivation.
            if (this.Rule == null)
            {
                CreateExceptionRule();
            }
            CheckForDocumentService();

            // This runs after CheckForDocumentService, so the license check decides the ribbon's
            // final visibility, while the view-code item stays hidden when no document service was
            // found.
            if (K2LicenseProvider.IsFeatureEnabled("Allow Code Editing") == true)
            {
                (this.pageRibbon as K2Ribbon).Visibility = Visibility.Visible;
            }
            else
            {
                (this.pageRibbon as K2Ribbon).Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Saves the data of the exception events.
        /// </summary>
        public bool SaveData()
        {
            bool result = true;
            try
            {               
                // With no rule yet, one is created only when the main box is checked, and then
                // both logging flags are copied from their boxes.
                if (this.Rule == null)
                {
                    if (chkException.IsChecked == true)
                    {
                        CreateExceptionRule();

                        if (chkLogToServer.IsChecked == true)
                        {
                            Rule.IsServerLog = true;
                        }
                        else
                        {
                            Rule.IsServerLog = false;
                        }

                        if (chkLogToErrorLog.IsChecked == true)
                        {
                            Rule.IsErrorLog = true;
                        }
                        else
                        {
                            Rule.IsErrorLog = false;
                        }
                    }
                }

                // Runs for an existing rule or for the one just created above; with the main box
                // checked, each flag becomes true only when its box is exactly true.
                if (this.Rule != null)
                {
                    if (chkException.IsChecked == true)
                    {
                        if (chkLogToServer.IsChecked == true)
                        {
                            Rule.IsServerLog = true;
                        }
                        else
                        {
                            Rule.IsServerLog = false;
                        }

                        if (chkLogToErrorLog.IsChecked == true)
                        {
                            Rule.IsErrorLog = true;
                        }
                        else
                        {
                            Rule.IsErrorLog = false;
                        }
                    }
                }

                if (this.Rule != null)
                {
                    // Uses == false, so an indeterminate main box neither writes flags nor removes
                    // the rule. An unchecked box removes it, for example after LoadData created a
                    // default rule that the user never enabled.
                    if (chkException.IsChecked == false)
                    {
                        ClearExceptionRule();
                    }
                }              
            }
            catch (Exception exception)
            {
                result = false;
                // Errors are not swallowed; they are rethrown to OnDeactivate or to the view-code
                // handler.
                throw exception;
            }
            return result;
        }
        #endregion Private Methods

        private ExceptionDefault Rule
        {
            get
            {
                // Checks the four supported item types in order; any other DataObject, or an
                // Exception that is not an ExceptionDefault, yields null.
                if (this.DataObject is Process)
                {
                    return (this.DataObject as Process).Exception as ExceptionDefault;
                }
                else if (this.DataObject is Activity)
                {
                    return (this.DataObject as Activity).Exception as ExceptionDefault;
                }
                else if (this.DataObject is Event)
                {
                    return (this.DataObject as Event).Exception as ExceptionDefault;
                }
                else if (this.DataObject is Line)
                {
                    return (this.DataObject as Line).Exception as ExceptionDefault;
                }
                return null;
            }
        }

        private void CheckForDocumentService()
        {
            try
            {
                Process process = null;
                // The owning process is reached directly for processes, activities and lines, and
                // through the event's activity for events.
                if (this.DataObject is Process)
                {
                    process = this.DataObject as Process;
                }
                else if (this.DataObject is Activity)
                {
                    process = (this.DataObject as Activity).Process;
                }
                else if (this.DataObject is Event)
                {
                    process = (this.DataObject as Event).Activity.Process;
                }
                else if (this.DataObject is Line)
                {
                    process = (this.DataObject as Line).Process;
                }

                // If DataObject is none of the four types, process stays null and this call
                // throws, which lands in the catch below with the same hiding result.
                if (process.GetService(typeof(IDocumentService)) == null)
                {
                    this.viewCodeRibbonItem.Visibility = Visibility.Hidden;
                    this.pageRibbon.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                this.viewCodeRibbonItem.Visibility = Visibility.Hidden;
                this.pageRibbon.Visibility = Visibility.Collapsed;
            }
        }

        private void CreateExceptionRule()
        {
            // Replaces any existing Exception on the item with a new ExceptionDefault; other
            // DataObject types are left untouched.
            if (this.DataObject is Process)
            {
                (this.DataObject as Process).Exception = new ExceptionDefault();
            }
            else if (this.DataObject is Activity)
            {
                (this.DataObject as Activity).Exception = new ExceptionDefault();
            }
            else if (this.DataObject is Event)
            {
                (this.DataObject as Event).Exception = new ExceptionDefault();
            }
            else if (this.DataObject is Line)
            {
                (this.DataObject as Line).Exception = new ExceptionDefault();
            }
        }

        private void ClearExceptionRule()
        {
            // Setting Exception to null is how the rule is turned off; the type checks mirror
            // CreateExceptionRule.
            if (this.DataObject is Process)
            {
                (this.DataObject as Process).Exception = null;
            }
            else if (this.DataObject is Activity)
            {
                (this.DataObject as Activity).Exception = null;
            }
            else if (this.DataObject is Event)
            {
                (this.DataObject as Event).Exception = null;
            }
            else if (this.DataObject is Line)
            {
                (this.DataObject as Line).Exception = null;
            }
        }
    }
}
