/*
 * Runs a wizard page that edits the check-in settings of a SharePoint document event item: version
 * radio buttons, a keep-checked-out check box and a comment box that is built in code. On each
 * activation InitScreen loads resources, attaches the context service, puts the comment box and
 * its browse button into the grid, resets the controls to defaults and then fills them from the
 * definition's current CheckInItem. On deactivation the control state is written back to that same
 * item. Validation allows at most 1023 comment characters.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Interaction logic for CheckInDetailPage.xaml
    /// </summary>
    public partial class CheckInDetailPage : WizardPage
    {
        /// <summary>
        /// Holds a value set through the property; the getter replaces it with Wizard whenever
        /// Wizard is not null.
        /// </summary>
        private PropertyWizard _propertyWizard;
        private Window _controlParentWindow;
        private ResManager _resMngr;
        private WizardData _wizardData;
        private DocumentWizardDefinition _documentWizardDefinition;
        private CheckInItem _currentCheckInItem;
        /// <summary>
        /// The comment box and its context-browser button are created once per page and re-added to
        /// grdMain on every activation.
        /// </summary>
        private K2TextBox _k2TxtCheckInComment = new K2TextBox();
        private Button _btnCheckInComment = new Button();
        #region Constructor
        public CheckInDetailPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            // The constructor needs the event item's parent to be a DocumentEvent whose
            // WizardDefinition is a DocumentWizardDefinition; otherwise the SubActionType check
            // below throws.
            _documentWizardDefinition = ((EventItem.Parent as DocumentEvent).WizardDefinition as DocumentWizardDefinition);
            _wizardData = wizardData;

            // CheckIn sub-actions get one help index and every other sub-action gets the other.
            if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.CheckIn))
            {
                this.PageHelpIndex = "16033";
            }
            else
            {
                this.PageHelpIndex = "16031";
            }
            this.Loaded += DocumentCheckStatusPage_Loaded;
        }


        #endregion

        #region Properties

        public PropertyWizard PropertyWizard
        {
            get
            {
                // Throws only when no value was cached and Wizard is null.
                if ((_propertyWizard == null) && (this.Wizard == null))
                    throw new NullReferenceException("PropertyWizard cannot be null.");

                if (this.Wizard != null)
                    _propertyWizard = this.Wizard;
                return _propertyWizard;
            }
            set { _propertyWizard = value; }
        }

        public Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }

        public DocumentEvent Event
        {
            get
            {
                // Returns null when DataObject is not a DocumentEvent, whereas EventItem would
                // throw a NullReferenceException in that case.
                return (DataObject as DocumentEvent);
            }
        }

        public DocumentEventItem EventItem
        {
            get
            {
                return (DataObject as DocumentEvent).EventItem;
            }
        }

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    // Created lazily; Dispose clears the field, so a later access builds a new
                    // manager.
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                }

                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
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



        #endregion

        #region Methods

        /// <summary>
        /// InitScreen repeats these two steps on every activation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            InitializeResources();
            SetControlsPluginContext();
        }

        protected override bool OnActivate()
        {
            InitScreen();

            return true;
        }

        protected override bool OnDeactivate()
        {
            // The page keeps no "no version" flag; that choice is stored as CheckInMinor,
            // OverwriteMinor and CheckInMajor all being false.
            _currentCheckInItem = (_documentWizardDefinition.CurrentItem as CheckInItem);
            _currentCheckInItem.CheckInMinor = radMinorVersion.IsChecked.Value;
            _currentCheckInItem.OverwriteMinor = radOverwriteMinor.IsChecked.Value;
            _currentCheckInItem.CheckInMajor = radMajorVersion.IsChecked.Value;
            _currentCheckInItem.KeepCheckedOut = chkKeepCheckedOut.IsChecked.Value;
            // Stores a clone rather than the text box's own field instance.
            _currentCheckInItem.Comment = _k2TxtCheckInComment.K2Field.Clone<K2Field>();

            return true;
        }


        protected override bool OnValidate()
        {
            // On failure the error is shown on the comment box and the page stays invalid; on
            // success any earlier error is hidden.
            if( !StandardValidation.IsValidCharCount( _k2TxtCheckInComment, 1023 ) )
            {
                ShowK2Error( _k2TxtCheckInComment, SPSharedResources.errorInvalidCharCount );
                return false;
            }
            else
            {
                HideK2Error( _k2TxtCheckInComment );
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Undoes the Loaded subscription made in the constructor.
                this.Loaded -= DocumentCheckStatusPage_Loaded;

                if (_k2TxtCheckInComment != null)
                {
                    _k2TxtCheckInComment.Dispose();
                    _k2TxtCheckInComment = null;
                }

                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }

            //set references to null
            _resMngr = null;
            _currentCheckInItem = null;

            base.Dispose(disposing);
        }
        #endregion


        #region Functions

        void DocumentCheckStatusPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets focus to the first option and numbers the tab order 0 to 5 down the page.
            this.radNoVersion.Focus();
            this.radNoVersion.TabIndex = 0;
            this.radMinorVersion.TabIndex = 1;
            this.radOverwriteMinor.TabIndex = 2;
            this.radMajorVersion.TabIndex = 3;
            this.chkKeepCheckedOut.TabIndex = 4;
            this._k2TxtCheckInComment.TabIndex = 5;
        }

        internal void InitScreenLayout()
        {
            // InitScreen runs on every activation, so the controls are removed first. WPF refuses
            // to add an element that is already a child of the grid.
            if (grdMain.Children.Contains(_k2TxtCheckInComment))
                grdMain.Children.Remove(_k2TxtCheckInComment);
            if (grdMain.Children.Contains(_btnCheckInComment))
                grdMain.Children.Remove(_btnCheckInComment);
            
            Grid.SetColumn(_k2TxtCheckInComment, 1);
            // The comment box goes in column 1 and its browse button in column 3, both in row 14.
            Grid.SetRow(_k2TxtCheckInComment, 14);
            grdMain.Children.Add(_k2TxtCheckInComment);

            Grid.SetColumn(_btnCheckInComment, 3);
            Grid.SetRow(_btnCheckInComment, 14);
            grdMain.Children.Add(_btnCheckInComment);
            
        }

        /// <summary>
        /// Resets the page to its defaults: an empty K2Field bound to EventItem and the no-version
        /// option checked. PopulatePage then overwrites these with saved values.
        /// </summary>
        internal new void InitControls()
        {
            _k2TxtCheckInComment.EnableFormatting = false;

            _k2TxtCheckInComment.AcceptsReturn = true;
            // NaN lets the box size its height to its content as lines are added.
            _k2TxtCheckInComment.Height = double.NaN;

            _k2TxtCheckInComment.K2Field = new K2Field(EventItem);
            _k2TxtCheckInComment.ContextBrowserButton = _btnCheckInComment;

            radNoVersion.IsChecked = true;

            _btnCheckInComment.Style = ((Style) FindResource("K2ContextBrowserButtonStyle"));
            _btnCheckInComment.VerticalAlignment = VerticalAlignment.Top;

            
            
        }

        private void PopulatePage()
        {
            _currentCheckInItem = (_documentWizardDefinition.CurrentItem as CheckInItem);
            if (_currentCheckInItem != null)
            {
                // Only one radio button is set, with minor winning over major and major over
                // overwrite. For example, minor false, major false and overwrite true selects
                // overwrite. If all three are false, overwrite is set to false and the no-version
                // default stays.
                if (_currentCheckInItem.CheckInMinor) radMinorVersion.IsChecked = _currentCheckInItem.CheckInMinor;
                else if (_currentCheckInItem.CheckInMajor) radMajorVersion.IsChecked = _currentCheckInItem.CheckInMajor;
                else radOverwriteMinor.IsChecked = _currentCheckInItem.OverwriteMinor;

                chkKeepCheckedOut.IsChecked = _currentCheckInItem.KeepCheckedOut;

                // Binds the stored comment field to the box directly, without cloning it.
                _k2TxtCheckInComment.K2Field = _currentCheckInItem.Comment;
            }
        }

        /// <summary>
        /// PopulatePage must run after InitControls, or the defaults would replace the saved
        /// settings.
        /// </summary>
        internal void InitScreen()
        {
            InitializeResources();
            SetControlsPluginContext();

            InitScreenLayout();
            InitControls();
            PopulatePage();
        }

        internal void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        private void SetControlsPluginContext()
        {
            // The PropertyWizard getter throws rather than returning null when nothing is cached
            // and Wizard is null.
            if (this.PropertyWizard != null)
            {
                Shared.AddContextService(_k2TxtCheckInComment, this.PropertyWizard);
            }
        }

        private void SetK2TextBoxHandles()
        {
            // Prefers an explicit parent window; otherwise it uses the host's window handle, if a
            // host exists.
            if (this.ControlParentWindow != null)
            {
                _k2TxtCheckInComment.ParentWindow = this.ControlParentWindow;
                _k2TxtCheckInComment.ParentWindow = this.ControlParentWindow;
            }
            else
            {
                if (this.PropertyWizard.Host != null)
                {
                    IntPtr handle = this.PropertyWizard.Host.WindowHandle;
                    _k2TxtCheckInComment.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2TxtCheckInComment.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                }
            }
        }

        #endregion
    }
}
