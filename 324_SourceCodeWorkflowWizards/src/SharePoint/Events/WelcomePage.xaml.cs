/*
 * Shows the SharePoint events wizard's welcome page. Its one input, chkRunAdvancedMode, switches
 * the host wizard between Normal and Advanced modes. Each activation copies the definition's
 * RunAdvancedMode flag into the box and forces advanced mode when more than one event is stored.
 * Validation writes the box back into the definition and sets the matching mode. Checking or
 * unchecking the box also changes the mode at once, through handlers that are attached when the
 * plugin context is set and detached on disposal.
 */
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using resx = SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources;
using Res = SourceCode.Workflow.Wizards.SharePoint.Events.Resources;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.Events
{   
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region Class vars
        private ResManager _resMngr;

        /// <summary>
        /// The as-cast yields null when DataObject is another type. LoadData and SaveData then fail
        /// on the first member access.
        /// </summary>
        private EventsPropertyWizardDefinition PropWizDefinition
        {
            get { return this.DataObject as EventsPropertyWizardDefinition; }
        }

        public ResManager ResMngr
        {
            get
            {
                // Created on first access only, so Dispose releases it only when it was used.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// The culture info.
        /// </summary>
        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        #endregion

        #region ConStructor

        /// <summary>
        /// Initializes a new instance of the WelcomePage class.
        /// </summary>
        public WelcomePage(PersistableContainerObject obj):
            base(obj)
        {
            this.InitializeComponent();
            PageHelpIndex = "03001";
        }
        #endregion

        #region WizardPage Overrides

        protected override void OnSetPluginContext( )
        {
            InitializeResources();
            // Attached each time the plugin context is set. Dispose detaches them.
            this.chkRunAdvancedMode.Checked += new RoutedEventHandler(chkRunAdvancedMode_Checked);
            this.chkRunAdvancedMode.Unchecked += new RoutedEventHandler(chkRunAdvancedMode_Unchecked);
        }

        protected override bool OnActivate( )
        {
            // Reloads on every visit, so the box reflects both the saved flag and the current
            // event count.
            LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            this.SaveData();
            return true;
        }
        #endregion

        #region Methods
        internal void LoadData()
        {
            this.chkRunAdvancedMode.IsChecked = PropWizDefinition.RunAdvancedMode;
            // Normal mode only ever edits the first stored event, so several events force the box
            // on and lock it. Example: two stored events give a checked, disabled box even when
            // RunAdvancedMode is false. With zero or one event, the saved flag is shown and the
            // box stays editable.
            if( this.PropWizDefinition.SharePointEvents.Count > 1 )
            {
                this.chkRunAdvancedMode.IsEnabled = false;
                this.chkRunAdvancedMode.IsChecked = true;
            }
            else
            {
                this.chkRunAdvancedMode.IsEnabled = true;
            }
        }

        private void SaveData()
        {
            // This is where the flag is saved to the definition. The mode is set again here even
            // though the Checked and Unchecked handlers already set it when the box changed.
            PropWizDefinition.RunAdvancedMode = (bool)this.chkRunAdvancedMode.IsChecked;
            if( PropWizDefinition.RunAdvancedMode == true )
            {
                this.Wizard.SetWizardMode(WizardModes.Advanced);
            }
            else
            {
                this.Wizard.SetWizardMode(WizardModes.Normal);
            }
        }

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
            // The bitmap resource is converted to a PNG-based image source and wrapped in an
            // ImageBrush, the same brush SummaryPage uses.
            this.Background = (System.Windows.Media.Brush)
                new System.Windows.Media.ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource((System.Drawing.Bitmap)Res.SharePointEventIntegrWizardImage, ImageFormat.Png));             
        }
        #endregion

        /// <summary>
        /// Changes mode as soon as the box changes. This includes LoadData setting IsChecked in
        /// code, because WPF raises Checked and Unchecked on any change of IsChecked.
        /// </summary>
        private void chkRunAdvancedMode_Checked( object sender, RoutedEventArgs e )
        {
            this.Wizard.SetWizardMode(WizardModes.Advanced);
        }

        private void chkRunAdvancedMode_Unchecked( object sender, RoutedEventArgs e )
        {
            this.Wizard.SetWizardMode(WizardModes.Normal);
        }

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                // Handlers are detached before the checkbox reference is cleared. Removing them
                // with new delegate instances works because delegates to the same method and
                // target compare equal.
                if( this.chkRunAdvancedMode != null )
                {
                    this.chkRunAdvancedMode.Checked -= new RoutedEventHandler( this.chkRunAdvancedMode_Checked );
                    this.chkRunAdvancedMode.Unchecked -= new RoutedEventHandler( this.chkRunAdvancedMode_Unchecked );
                    this.chkRunAdvancedMode = null;
                }
                if (_resMngr != null)
                    _resMngr.Dispose();
                grdMain = null;
                pageWelcome = null;
                txbWelcomDescriptionMessage = null;                
            }
            _resMngr = null;
            base.Dispose(disposing);
        }
    }
}
