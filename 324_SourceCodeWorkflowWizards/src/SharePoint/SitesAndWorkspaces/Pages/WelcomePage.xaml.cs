using System;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ServiceModel;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Binding;
using SourceCode.Workflow.WizardFramework.Commands;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region Fields

        private SitesPropertyWizardDefinition _propWizDefinition;
        private ResManager _resMngr;

        #endregion Fields

        #region Properties

        public SitesPropertyWizardDefinition PropWizDefinition
        {
            get { return _propWizDefinition; }
        }

        /// <summary>
        ///  the data object of this page.
        /// </summary>
        private SitesEventItem EventItem
        {
            get { return this.DataObject as SitesEventItem; }
        }

        /// <summary>
        /// Gets the Resource Manager 
        /// </summary>
        /// <value>The Resource Manager.</value>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources");
                }

                return _resMngr;
            }
        }

        /// <summary>
        /// Gets the Current UI Culture Info from CurrentUICulture
        /// </summary>
        /// <value>The Current UI Culture Info.</value>
        public CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePage"/> class.
        /// </summary>
        /// <param name="sitesEventItem">The sites event item.</param>
        /// <param name="propWizDefinition">The property wizard definition.</param>
        public WelcomePage(SitesEventItem sitesEventItem, SitesPropertyWizardDefinition propWizDefinition)
            : base(sitesEventItem)
        {
            this.PageHelpIndex = "13001";
            this._propWizDefinition = propWizDefinition;

            this.InitializeComponent();
            // Click rather than Checked is hooked so that both checking and unchecking switch the
            // wizard mode; Checked alone would miss the uncheck.
            this.chkRunAdvancedMode.Click += new RoutedEventHandler(chkRunAdvancedMode_Checked);
        }

        #region Internal Methods

        /// <summary>
        /// Loads the data.
        /// </summary>
        internal void LoadData()
        {
            // The check box reflects the saved definition, and the wizard mode is set from it at
            // once so the page set matches before the user touches anything.
            this.chkRunAdvancedMode.IsChecked = this.PropWizDefinition.RunAdvancedMode;

            this.SetWizardMode();
        }

        #endregion Internal Methods

        #region Protected Methods

        /// <summary>
        /// On the page becoming active.
        /// </summary>
        protected override bool OnActivate()
        {
            return true;
        }

        /// <summary>
        /// On the page becoming inactive.
        /// </summary>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// On validating the page.
        /// </summary>
        protected override bool OnValidate()
        {
            // Validation is where the check box state is written back, so leaving the page by any
            // route that validates persists the advanced-mode choice.
            this.SaveData();

            return true;
        }

        /// <summary>
        /// Raises the <see cref="WizardPage.Initialized"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// This method is called by the framework to pass the context the plug-in.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            this.InitializeResources();

            // Resources must be initialized before loading data, and both wait for the plug-in
            // context rather than the constructor, since the wizard and definition are only usable
            // once the context is set.
            this.LoadData();
        }

        /// <summary>
        /// Allows to do run disposal tasks associated with this instance.
        /// </summary>
        /// <param name="disposing"><c>True</c> to dispose managed resources too, <c>False</c> to only dispose unmanaged ones.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources.
                if (this._resMngr != null)
                    this._resMngr.Dispose();
            }

            // Dispose unmanaged resources.
            this._resMngr = null;
            // The definition is shared with the wizard, so it is only dropped here, never
            // disposed.
            this._propWizDefinition = null;

            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Saves the data.
        /// </summary>
        private void SaveData()
        {
            // IsChecked is a nullable bool; .Value throws if the check box is ever put in the
            // indeterminate state, which this page never enables.
            this.PropWizDefinition.RunAdvancedMode = this.chkRunAdvancedMode.IsChecked.Value;
        }

        /// <summary>
        /// Initializes the resources for this page
        /// </summary>
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);

            this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(Properties.Resources.SharePointSitesandWizardImage,
                        System.Drawing.Imaging.ImageFormat.Gif));
        }

        /// <summary>
        /// Sets the state of the wizard.
        /// </summary>
        private void SetWizardMode()
        {

            // The page can exist before it is attached to a wizard; the mode is only applied once
            // a wizard is present.
            if (this.Wizard != null)
            {
                bool showAdvancedPages = this.chkRunAdvancedMode.IsChecked.Value;

                // Checked maps to the advanced mode that exposes the advanced pages; unchecked
                // restricts the wizard to designer-only pages.
                if (showAdvancedPages)
                    this.Wizard.SetWizardMode(SourceCode.Framework.WizardModes.Advanced);
                else
                    this.Wizard.SetWizardMode(SourceCode.Framework.WizardModes.DesignerOnly);
            }
        }

        #endregion Private Methods

        #region Event Handlers

        private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
        {
            this.SetWizardMode();
        }

        #endregion
    }
}
