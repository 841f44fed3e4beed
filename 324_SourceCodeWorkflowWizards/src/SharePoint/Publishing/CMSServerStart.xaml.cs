/*
 * Provides the opening page of the publishing server event wizard, a reusable grid row for field
 * entry and a holder for the resource base name. CMSServerStart keeps one setting, the wizard
 * display mode, in step with a check box. LoadData copies the mode from the event's wizard
 * definition into the box when the page is set up or activated, and Save writes the box back on
 * deactivation and validation. Toggling the box also switches the running wizard's mode at once.
 * K2PageFieldProperty lays out a label, text box, context button and an optional trailing element
 * in a fixed three-row grid, and disposes its K2TextBox children when it is disposed.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Publishing
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Drawing.Imaging;
    using System.Globalization;
    using SourceCode.Framework;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.Design.SharePoint.Publishing;
    using SourceCode.Workflow.Wizards.SharePoint.Common;

    #endregion

    /// <summary>
    /// Interaction logic for CMSServerStart.xaml
    /// </summary>
    public partial class CMSServerStart : WizardPage
    {
        #region Private Members

        /// <summary>
        /// Created on first read of ResourceManager and disposed together with the page.
        /// </summary>
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;
        /// <summary>
        /// Built lazily by the SharePointValidation getter once a wizard host is set, and can also
        /// be replaced through the setter.
        /// </summary>
        private SharePointValidation _sharePointValidation;

        #endregion

        #region Constructors

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataObj"></param>
        public CMSServerStart(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            // Child controls such as CHKWizardMode exist only after InitializeComponent runs, so
            // the handlers are attached after it.
            InitializeComponent();
            // These handlers switch the live wizard mode, and Dispose detaches them again.
            CHKWizardMode.Checked += new RoutedEventHandler(CHKWizardMode_Checked);
            CHKWizardMode.Unchecked += new RoutedEventHandler(CHKWizardMode_Unchecked);
        }

        #endregion

        #region Exposed Properties

        /// <summary>
        /// 
        /// </summary>
        private PublishingServerEventItem EventItem
        {
            // Assumes DataObject is a PublishingServerEvent; for any other type the as-cast yields
            // null and reading EventItem throws a NullReferenceException.
            get { return (DataObject as PublishingServerEvent).EventItem; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            // Casts the same event to Authoring.Event to reach its WizardDefinition, and returns
            // null when that definition is not a PublishingServerEventWizardDefinition.
            get { return ((Authoring.Event)(DataObject as PublishingServerEvent)).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

        /// <summary>
        /// 
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Without a host no validator is made and null is returned. Once built, the same
                // instance is reused until it is replaced or disposed, and it keeps the EventItem
                // and CredentialCache it was created with.
                if (WizardHost != null && _sharePointValidation == null)
                {
                    _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }

                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // Resources are looked up under the base name held in Shared.ResourceString.
                    _resourceManager = new ResManager(Shared.ResourceString);
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public CultureInfo CultureInfo
        {
            // Resource lookups follow the UI culture current at each call, not a value fixed at
            // construction.
            get { return CultureInfo.CurrentUICulture; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // Reloading on each activation makes the check box show the stored mode again, even if
            // the mode changed while the page was away.
            LoadData();
            return base.OnActivate();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            // Save runs both before leaving and before validating, so the definition holds the
            // check box state whichever way the user exits the page. Its result is ignored, and
            // the base result is returned.
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            Save();
            return base.OnValidate();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        virtual protected internal string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // Page setup waits until the base class has received its plugin context, rather than
            // running in the constructor.
            base.OnSetPluginContext();
            InitializePage();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        override protected void Dispose(bool disposing)
        {
            // Managed objects are disposed only on an explicit dispose. The handlers are removed
            // using new delegates with the same target and method as in the constructor, which
            // delegate equality treats as matching.
            if (disposing)
            {
                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }

                if (_sharePointValidation != null)
                {
                    _sharePointValidation.Dispose();
                }

                if (_modalWindow != null)
                {
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }

                // Unsubscribe
                CHKWizardMode.Checked -= new RoutedEventHandler(CHKWizardMode_Checked);
                CHKWizardMode.Unchecked -= new RoutedEventHandler(CHKWizardMode_Unchecked);
            }

            // These references are cleared on both the disposing and finalizing paths, before the
            // base class finishes disposal.
            _resourceManager = null;
            _wizardHostService = null;
            txbCMSServerStartTitleHeader = null;
            txbCMSServerStartTitleHeaderBottom = null;
            txbCMSServerStartTitleHeaderMiddle = null;
            txbCMSServerStartTitleHeaderTop = null;
            _sharePointValidation = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// CHKWizardMode Unchecked Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CHKWizardMode_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecked restores the plain Wizard mode and Checked selects HeadersAndSteps. Both
            // change the running wizard immediately, while Save is what records the choice in the
            // definition.
            Wizard.SetWizardMode(WizardModes.Wizard);
        }

        /// <summary>
        /// CHKWizardMode Checked Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CHKWizardMode_Checked(object sender, RoutedEventArgs e)
        {
            Wizard.SetWizardMode(WizardModes.HeadersAndSteps);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method is used to initialize
        /// the controls on the wizard page
        /// with the appropriate data.
        /// </summary>
        private void InitializePage()
        {
            #region Set InfoTip Help Index

            // Sets the help index used for this page's infotip.
            PageHelpIndex = "20001";

            #endregion

            // Load wizard data
            LoadData();

            // Set resource values
            InitializeResources();
        }

        /// <summary>
        /// Load the wizard data.
        /// This method is different from InitializePage in
        /// that it only has to do with setting up
        /// EventItem values.
        /// </summary>
        private void LoadData()
        {
            // Only HeadersAndSteps checks the box; any other mode clears it. Changing IsChecked
            // raises Checked or Unchecked, so loading a different value also pushes the stored
            // mode to the running wizard.
            if ((EventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).WizardMode == WizardModes.HeadersAndSteps)
            {
                CHKWizardMode.IsChecked = true;
            }
            else
            {
                CHKWizardMode.IsChecked = false;
            }
        }

        /// <summary>
        /// Sets the resource values
        /// in for the designer
        /// </summary>
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
            // The page background is an image brush built from an embedded GIF resource.
            Background = new ImageBrush(WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Wizards.Resources.SharePointPublishingWizardImage, ImageFormat.Gif));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private bool Save()
        {
            // IsChecked is a nullable bool, and reading .Value throws when it is null. Checked
            // maps to HeadersAndSteps and unchecked to Wizard, so after a load and save any other
            // stored mode becomes Wizard.
            if (CHKWizardMode.IsChecked.Value)
            {
                (EventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).WizardMode = WizardModes.HeadersAndSteps;
            }
            else
            {
                (EventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).WizardMode = WizardModes.Wizard;
            }

            // Reports success unconditionally, and the callers shown ignore the result.
            return true;
        }

        #endregion
    }

    /// <summary>
    /// A grid that puts a caption above an input row. Its columns are a stretching field, a 5 px
    /// gap, a 30 px button column, a 5 px gap, an auto column, a 4 px gap and a final auto column.
    /// Its rows are 15 px, a 4 px gap and 25 px.
    /// </summary>
    public class K2PageFieldProperty : Grid, IDisposable
    {
        /// <summary>
        /// Set by both Dispose and the finalizer, so repeated Dispose calls do nothing.
        /// </summary>
        private bool _isDisposed;

        #region Constructor

        public K2PageFieldProperty(string MyName)
        {
            Name = MyName;
            // A NaN width lets the grid size to its container. The height 44 is the sum of the
            // three rows: 15 + 4 + 25.
            Width = Double.NaN;
            Height = 44;
            Margin = new Thickness(2, 2, 2, 2);
            AllowDrop = true;
            //0 Column = K2TextBlock, 2 Column = Button, 4 Column = Image

            //Grid Columns

            ColumnDefinition MyColumn = new ColumnDefinition();
            MyColumn.Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinitions.Add(MyColumn);

            MyColumn = new ColumnDefinition();
            MyColumn.Width = new GridLength(5);
            ColumnDefinitions.Add(MyColumn);

            MyColumn = new ColumnDefinition();
            MyColumn.Width = new GridLength(30);
            ColumnDefinitions.Add(MyColumn);

            MyColumn = new ColumnDefinition();
            MyColumn.Width = new GridLength(5);
            ColumnDefinitions.Add(MyColumn);

            MyColumn = new ColumnDefinition();
            MyColumn.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinitions.Add(MyColumn);

            MyColumn = new ColumnDefinition();
            MyColumn.Width = new GridLength(4);
            ColumnDefinitions.Add(MyColumn);

            MyColumn = new ColumnDefinition();
            MyColumn.Width = new GridLength(0, GridUnitType.Auto);
            ColumnDefinitions.Add(MyColumn);

            //Grid Rows

            RowDefinition MyRow = new RowDefinition();
            MyRow.Height = new GridLength(15);
            RowDefinitions.Add(MyRow);

            MyRow = new RowDefinition();
            MyRow.Height = new GridLength(4);
            RowDefinitions.Add(MyRow);

            MyRow = new RowDefinition();
            MyRow.Height = new GridLength(25);
            RowDefinitions.Add(MyRow);

        }

        public K2PageFieldProperty(string MyName, TextBlock MyLabel, K2TextBox MyK2TextBox, Button MyK2CTX)
            : this(MyName)
        {
            // The label sits in column 0, row 0, above the text box in column 0, row 2. The
            // context button sits in column 2 beside the text box, top-aligned within the 25 px
            // row.
            Children.Add(MyLabel);
            Children.Add(MyK2TextBox);
            Children.Add(MyK2CTX);

            MyK2CTX.VerticalAlignment = VerticalAlignment.Top;

            SetColumn(MyLabel, 0);
            SetRow(MyLabel, 0);

            SetColumn(MyK2TextBox, 0);
            SetRow(MyK2TextBox, 2);

            SetColumn(MyK2CTX, 2);
            SetRow(MyK2CTX, 2);

        }

        public K2PageFieldProperty(string MyName, TextBlock MyLabel, K2TextBox MyK2TextBox, Button MyK2CTX, Button MyButton)
            : this(MyName)
        {
            Children.Add(MyLabel);
            Children.Add(MyK2TextBox);
            Children.Add(MyK2CTX);

            MyK2CTX.VerticalAlignment = VerticalAlignment.Top;

            SetColumn(MyLabel, 0);
            SetRow(MyLabel, 0);

            SetColumn(MyK2TextBox, 0);
            SetRow(MyK2TextBox, 2);

            SetColumn(MyK2CTX, 2);
            SetRow(MyK2CTX, 2);


            // When no button is given, a 52 px transparent border fills column 4. The auto column
            // then measures 52, so the text box is laid out as if a button of that width were
            // present.
            if (MyButton != null)
            {
                Children.Add(MyButton);
                SetColumn(MyButton, 4);
                SetRow(MyButton, 2);
            }
            else
            {
                Border border = new Border();
                border.Width = 52;
                border.Background = Brushes.Transparent;
                Children.Add(border);
                SetColumn(border, 4);
                SetRow(border, 2);

            }

            // A 4 px transparent border in the last auto column gives the row a trailing margin.
            Border MyBorder = new Border();
            MyBorder.Width = 4;
            MyBorder.Background = Brushes.Transparent;
            Children.Add(MyBorder);
            SetColumn(MyBorder, 6);
            SetRow(MyBorder, 2);

        }

        public K2PageFieldProperty(string MyName, TextBlock MyLabel, K2TextBox MyK2TextBox, Button MyK2CTX, int Height, Image MyImage)
            : this(MyName)
        {
            // The input row takes the given height and the grid grows with it. For example, with a
            // Height of 100, row 2 becomes 100 and the grid is 125 high.
            this.Height = Height + 25;
            Children.Add(MyLabel);
            Children.Add(MyK2TextBox);
            Children.Add(MyK2CTX);
            MyK2CTX.VerticalAlignment = VerticalAlignment.Top;
            // The image takes column 4, the auto column that the button uses in the other
            // overload.
            Children.Add(MyImage);


            SetColumn(MyLabel, 0);
            SetRow(MyLabel, 0);

            RowDefinitions[2].Height = new GridLength(Height);


            SetColumn(MyK2TextBox, 0);
            SetRow(MyK2TextBox, 2);

            SetColumn(MyK2CTX, 2);
            SetRow(MyK2CTX, 2);

            SetColumn(MyImage, 4);
            SetRow(MyImage, 2);

        }

        #endregion

        #region Dispose

        ~K2PageFieldProperty()
        {
            // The finalizer passes false, so child text boxes are left untouched during
            // finalization.
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // A second call returns at once. SuppressFinalize keeps the finalizer from running
            // after an explicit dispose.
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only direct children of type K2TextBox are disposed; labels, buttons, images and
                // borders are left as they are.
                foreach (var item in Children)
                {
                    if (item is K2TextBox)
                    {
                        (item as K2TextBox).Dispose();
                    }
                }

            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }

    public class Shared
    {
        /// <summary>
        /// Base name of the embedded resources that CMSServerStart loads through ResManager.
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources";

        public Shared()
        {
            GetType();
        }

        ~Shared()
        {

        }
    }
}
