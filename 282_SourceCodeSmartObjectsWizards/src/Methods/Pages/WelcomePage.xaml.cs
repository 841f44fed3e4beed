/*
 * Shows the welcome page of a SmartObject method wizard, filling its text and background from
 * resources, and lets the user switch the wizard between normal and advanced mode with a checkbox.
 * On each activation the checkbox is set to match the wizard's current mode. It is disabled when
 * the method already has more than one execution block. In advanced mode the "SvcJoins" page is
 * shown only for list-type methods. Checking or unchecking the box asks the host wizard to change
 * its mode.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;
using SourceCode.SmartObjects.Wizards.Associations;
using SourceCode.SmartObjects.Wizards.Methods.Resources;
using SourceCode.SmartObjects.Wizards.Methods;
using SourceCode.SmartObjects.Wizards.XmlHelpers;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.SmartObjects.Authoring;
#endregion

namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
    #region WelcomePage

    public partial class WelcomePage : WizardPage
    {
        #region Member Variable

        /// <summary>
        /// Method being edited; may be null, in which case OnActivate leaves the checkbox enabled
        /// and does not touch the SvcJoins page. Dispose clears it.
        /// </summary>
        SmartMethodDefinition _method;

        #endregion Member Variable

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the Welcome Page.
        /// </summary>
        public WelcomePage(SmartMethodDefinition method)
        {

            _method = method;
            InitializeComponent();
            this.PageHelpIndex = "42001";
            this.TitleBarContent = Resource.WelcomeContentTitle;
            this.InfoBarContent = Resource.WelcomeContentInfo;
            this.welcome1Txt.Text = Resource.Welcome1Txt;
            this.welcome2Txt.Text = Resource.Welcome2Txt;
            this.welcome3Txt.Text = Resource.Welcome3Txt;
            this.chkAdvanced.Content = Resource.chkAdvanced;
            this.Background = new System.Windows.Media.ImageBrush(CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.SmartObjectMethodWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
        }
        #endregion Constructor

        #region WizardPage Overrides
        /// <summary>
        /// Called on this page, when it's displayed by the parent wizard host.
        /// </summary>
        protected override bool OnActivate()
        {
            if (this.Wizard.WizardMode == WizardModes.Advanced)
            {
                chkAdvanced.IsChecked = true;
            }
            else
            {
                chkAdvanced.IsChecked = false;
            }
            // With two or more execution blocks the checkbox is disabled, so the mode cannot be
            // changed from this page.
            if (_method != null && _method.ExecutionBlocks.Count > 1)
            {
                chkAdvanced.IsEnabled = false;
            }
            else
            {
                chkAdvanced.IsEnabled = true;
            }
            // In normal mode the SvcJoins page keeps whatever visibility it had. The cast means
            // the host must be an SOMethodDefaultWizard, or an InvalidCastException is thrown.
            if (_method != null && this.Wizard.WizardMode == WizardModes.Advanced)
            {
                if (_method.Type == MethodDefinitionType.list)
                {
                    ((SOMethodDefaultWizard)this.Wizard).Pages["SvcJoins"].Visible = true;
                }
                else
                {
                    ((SOMethodDefaultWizard)this.Wizard).Pages["SvcJoins"].Visible = false;
                }
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            _method = null;
            base.Dispose(disposing);
        }
        #endregion

        #region Methods

        private void SetAdvancedMode(WizardModes mode)
        {
            // Returns without changing anything when the page has no wizard host.
            if (this.Wizard == null)
            {
                return;
            }

            this.Wizard.SetWizardMode(mode);
        }
        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Checked maps to Advanced mode and unchecked maps to Normal mode, both through
        /// SetAdvancedMode.
        /// </summary>
        private void chkAdvanced_Checked(object sender, RoutedEventArgs e)
        {
            SetAdvancedMode(WizardModes.Advanced);
        }
        private void chkAdvanced_UnChecked(object sender, RoutedEventArgs e)
        {
            SetAdvancedMode(WizardModes.Normal);
        }
        #endregion Event Handlers
    }
    #endregion WelcomePage
}
