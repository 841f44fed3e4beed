/*
 * Wizard page for two site options of a SitesEventItem: unique versus inherited permissions, and
 * whether navigation is inherited, each edited through a pair of radio buttons. LoadData copies
 * both flags into the radios when the plugin context is set and on each activation. SaveData
 * copies the radio state back on deactivation and on validation. Credentials and WizardData are
 * taken from whichever of SitesWizard or SitesPropertyWizard hosts the page, with null for any
 * other host.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;

using System.Net;
using System.Globalization;

using SourceCode.Framework;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Wizards;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.WizardFramework.Configuration;

using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WorkflowObjects;
using SourceCode.SmartObjectsAPI;

using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Common.SharePoint.Helper;

using SourceCode.Workflow.SharePoint.Common;

using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;

using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using ModalWindow = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow;
#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages
{
    /// <summary>
    /// Interaction logic for ExtendedSettingsPage.xaml
    /// </summary>
    public partial class ExtendedSiteSettingsPage : WizardPage
    {
        // Required vars
        private SitesEventItem EventItem { get { return this.DataObject as SitesEventItem; } }
        /// <summary>
        /// Created on first use by ResMngr and disposed and cleared in Dispose.
        /// </summary>
        private ResManager _resMngr;

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources");

                return _resMngr;
            }
        }
        /// <summary>
        /// Read fresh on each access, so it follows any change to the UI culture.
        /// </summary>
        public CultureInfo CI { get { return CultureInfo.CurrentUICulture; } }

        // Credentials Cache
        private CredentialCache CredCache
        {
            // Returns the hosting sites wizard's credential cache, or null for any other host
            // type.
            get
            {
                if (this.Wizard is SitesWizard)
                    return (this.Wizard as SitesWizard).WizardCredentials;

                if (this.Wizard is SitesPropertyWizard)
                    return (this.Wizard as SitesPropertyWizard).WizardCredentials;

                return null;
            }
            // With a host of any other type the assignment is dropped.
            set
            {
                if (this.Wizard is SitesWizard)
                    (this.Wizard as SitesWizard).WizardCredentials = value;

                if (this.Wizard is SitesPropertyWizard)
                    (this.Wizard as SitesPropertyWizard).WizardCredentials = value;
            }
        }

        /// <summary>
        /// Null unless the page runs inside one of the two sites wizards.
        /// </summary>
        public SourceCode.Workflow.Wizards.SharePoint.Common.WizardData WizardData
        {
            get
            {
                if (this.Wizard is SitesWizard)
                    return (this.Wizard as SitesWizard).WizardData;

                if (this.Wizard is SitesPropertyWizard)
                    return (this.Wizard as SitesPropertyWizard).WizardData;

                return null;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        /// <param name="sitesEventItem"></param>
        public ExtendedSiteSettingsPage(SitesEventItem sitesEventItem)
            : base(sitesEventItem)
        {
            // Help index for this page, set before the XAML is loaded.
            this.PageHelpIndex = "13005";
            this.InitializeComponent();
        }

        /// <summary>
        /// Raises the Initialized event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Raises the SetPluginContext event.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // Resources are loaded before LoadData so that the radio labels are localised.
            base.OnSetPluginContext();
            this.InitializeResources();
            this.LoadData();
        }

        /// <summary>
        /// Raises the Activate event.
        /// </summary>
        protected override bool OnActivate()
        {
            // Reloads from the item each time the page is shown, replacing any radio state that
            // was not saved.
            this.LoadData();
            return true;
        }

        /// <summary>
        /// Raises the Deactivate event.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // Leaving the page always saves the radio state back and lets the wizard move on.
            this.SaveData();
            return true;
        }

        /// <summary>
        /// Raises the ValidatePage event.
        /// </summary>
        protected override bool OnValidate()
        {
            // No check sets the flag, so validation saves and returns true.
            bool blnFoundError = false;

            if (blnFoundError)
                return false;
            else
            {
                this.SaveData();
                return true;
            }
        }

        #region Override Base Methods

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Remove Managed Resources
            if (disposing)
            {
                // The resource manager is the only resource this page releases.
                if (this._resMngr != null)
                    this._resMngr.Dispose();
            }

            // Nullify Members
            this._resMngr = null;

            // Implement IDisposable
            base.Dispose(disposing);
        }
        #endregion

        #region Load/Initialize Controls and Fields

        /// <summary>
        /// Populates the Controls with values from the Data Object
        /// </summary>	
        internal void LoadData()
        {
            // Wait cursor for the load; the finally block restores it on every path.
            this.Wizard.Host.ChangeMouseCursorToWaiting();

            try
            {
                // Gives the inherit option focus before the selections are set.
                this.radInherit.Focus();

                // Each flag checks exactly one radio of its pair, so the pair's other radio is
                // left unchanged by code.
                if (EventItem.UseUniquePermissions)
                {
                    this.radUnique.IsChecked = true;
                }
                else
                {
                    this.radInherit.IsChecked = true;
                }

                if (EventItem.UseNavigationInheritance)
                {
                    this.radYes.IsChecked = true;
                }
                else
                {
                    this.radNo.IsChecked = true;
                }
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException, for example from a missing event item, shows a message
                // and closes the wizard host.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle,
                    SitesResources.errorSeriousErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction),
                    ModalWindowButtonTypes.OK
                    );

                this.Wizard.Host.Close(false);
            }
            catch
            {
                // Any other exception only shows a message; the page stays open.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle,
                    SitesResources.errorUnknownErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction),
                    ModalWindowButtonTypes.OK
                    );
            }
            finally
            {
                this.Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Section - Populates the Data Object from the Controls
        /// </summary>	
        private void SaveData()
        {
            // Wait cursor for the save; the finally block restores it on every path.
            this.Wizard.Host.ChangeMouseCursorToWaiting();

            try
            {
                // IsChecked is nullable, so comparing with true treats an unset radio as false; if
                // neither radio of a pair is checked, the flag is saved as false.
                if (this.radUnique.IsChecked == true)
                {
                    EventItem.UseUniquePermissions = true;
                }
                else
                {
                    EventItem.UseUniquePermissions = false;
                }

                // Navigation inheritance is true only while the Yes radio is checked.
                if (this.radYes.IsChecked == true)
                {
                    EventItem.UseNavigationInheritance = true;
                }
                else
                {
                    EventItem.UseNavigationInheritance = false;
                }
            }
            catch (NullReferenceException)
            {
                // Uses the loading-error text with the save action substituted for {0}, then
                // closes the wizard host.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle,
                    SitesResources.errorSeriousErrorLoadingData.Replace("{0}", SitesResources.errorSaveAction),
                    ModalWindowButtonTypes.OK);

                this.Wizard.Host.Close(false);
            }
            catch
            {
                // Any other failure during saving only shows a message and leaves the page open.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle,
                    SitesResources.errorUnknownErrorLoadingData.Replace("{0}", SitesResources.errorSaveAction),
                    ModalWindowButtonTypes.OK);
            }
            finally { this.Wizard.Host.ResetMouseCursor(); }
        }
        /// <summary>
        /// Initialize Resources
        /// </summary>
        private void InitializeResources()
        {
            // Applies the localised resource strings to this page's controls.
            this.ResMngr.InitializeResources(this);
        }

        #endregion

        #region Events

        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected void btnWebTemplates_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion
    }
}
