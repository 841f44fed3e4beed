/*
 * Opening page of the list item wizard, where a check box chooses between simple and advanced
 * mode. The choice lives in the definition's RunAdvancedMode. Toggling the box updates that flag,
 * switches the PropertyWizard mode and asks ListItemsCommon to re-initialise the pages to display.
 * On activation, the box is forced to advanced and locked when the event item reports simple mode
 * unavailable, and the other hooks all return true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region declarations

        private PropertyWizard _propertyWizard;
        private ResManager _resMngr;
        private WizardData _wizardData;
        private ListItemsCommon _listItemsCommon;
        /// <summary>
        /// Read from the event's WizardDefinition in the constructor. It holds the RunAdvancedMode
        /// flag this page edits.
        /// </summary>
        private ListItemWizardDefinition _listItemWizadDefinition;
        #endregion

        #region constructors

        public WelcomePage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            // Requires DataObject to be a ListItemEvent, or this line throws
            // NullReferenceException.
            _listItemWizadDefinition = Event.WizardDefinition as ListItemWizardDefinition;
            PageHelpIndex = "15001";

        }

        #endregion

        #region Properties
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (_propertyWizard == null && Wizard == null)
                {
                    throw (new NullReferenceException("PropertyWizard cannot be null."));
                }
                else if (Wizard != null)
                {
                    _propertyWizard = Wizard;
                }
                return _propertyWizard;
            }
            set
            {
                _propertyWizard = value;
            }
        }

        public ListItemEvent Event
        {
            get
            { return DataObject as ListItemEvent; }
        }

        public ListItemEventItem EventItem
        {
            get { return (DataObject as ListItemEvent).EventItem; }
        }

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                }
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        public WizardData WizardData
        {
            get
            {
                return _wizardData;
            }
            set
            {
                _wizardData = value;
            }
        }

        /// <summary>
        /// Must be set before the check box changes state, since both handlers call
        /// InitPagesForDisplay on it.
        /// </summary>
        public ListItemsCommon ListItemsCommon
        {
            get { return _listItemsCommon; }
            set { _listItemsCommon = value; }
        }
        #endregion

        #region Methods

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            ResManager resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
            resMngr.InitializeResources(this);

            this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.SharePointListItemWizardImage, System.Drawing.Imaging.ImageFormat.Gif));


            // Attached before IsChecked is set below, so if that assignment changes the box, the
            // matching handler runs. For example, an unchecked box with RunAdvancedMode true
            // raises Checked, which sets advanced mode again and calls InitPagesForDisplay.
            chkRunAdvancedMode.Checked += new RoutedEventHandler(chkRunAdvancedMode_Checked);
            chkRunAdvancedMode.Unchecked += new RoutedEventHandler(chkRunAdvancedMode_Unchecked);

            // Sets the wizard mode directly as well, since a check box whose state does not change
            // raises no event.
            PropertyWizard.SetWizardMode(_listItemWizadDefinition.RunAdvancedMode ? WizardModes.Advanced : WizardModes.Simple);
            chkRunAdvancedMode.IsChecked = _listItemWizadDefinition.RunAdvancedMode;
        }

        protected override bool OnActivate()
        {
            // If simple mode is available, the user may choose either mode. Otherwise checking the
            // box raises Checked when it was unchecked, which forces RunAdvancedMode to true, and
            // disabling it keeps the user from switching back.
            if (EventItem.IsSimpleModeAvaliable())
                chkRunAdvancedMode.IsEnabled = true;
            else
            {
                chkRunAdvancedMode.IsChecked = true;
                chkRunAdvancedMode.IsEnabled = false;
            }

            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }
        
        protected override bool OnValidate()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches both handlers; new delegates with the same target and method remove the
                // ones attached in OnSetPluginContext.
                if (chkRunAdvancedMode != null)
                {
                    chkRunAdvancedMode.Checked -= new RoutedEventHandler(chkRunAdvancedMode_Checked);
                    chkRunAdvancedMode.Unchecked -= new RoutedEventHandler(chkRunAdvancedMode_Unchecked);
                }

                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false.
            _resMngr = null;
            base.Dispose(disposing);
        }

        #endregion

        private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
        {
            // Each toggle updates the flag, the wizard mode and the displayed pages together; the
            // unchecked handler mirrors this with simple mode.
            _listItemWizadDefinition.RunAdvancedMode = true;

            PropertyWizard.SetWizardMode(WizardModes.Advanced);
            _listItemsCommon.InitPagesForDisplay();
        }

        private void chkRunAdvancedMode_Unchecked(object sender, RoutedEventArgs e)
        {
            _listItemWizadDefinition.RunAdvancedMode = false;

            PropertyWizard.SetWizardMode(WizardModes.Simple);
            _listItemsCommon.InitPagesForDisplay();
        }
    }
}
