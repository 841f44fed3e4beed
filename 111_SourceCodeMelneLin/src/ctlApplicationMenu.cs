/*
 * Implements an application menu as a user control with a column of buttons on the left and a
 * panel on the right that hosts three child views: the new form, the options form and the recent
 * items control. New, Recent and Options are check buttons that work like tabs. PrepMenu unchecks
 * the other buttons and hides every child view, then the handler shows its own view and checks its
 * button. Save, Open, Deploy, Print and Close hide the menu through the application menu service
 * and hand the action to the application manager. The constructor must run InitializeComponent,
 * then InitializeControls, then BuildControls before the first Recent click, because the buttons,
 * the child views and the _buttons list only exist after those steps. Reset saves the profile
 * configuration, resets each child view and returns to the Recent view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SourceCode.MelneLin
{
    ///<summary>
    /// Application menu, manages items in the menu
    ///</summary>
    public class ctlApplicationMenu : UserControl
    {

        /// <summary>
        /// Embedded as a non-top-level form in pnlParentMenuRight. Its OnFormCompleted event hides
        /// the menu and resets it.
        /// </summary>
        private frmNew _frmNew;
        private frmK2Options _frmOptions;
        private ctlRecentItems _ctlRecentItems;
        /// <summary>
        /// The cast in the constructor throws InvalidCastException if MainForm is not a
        /// frmStudioBaseForm, so construction fails for any other main form type.
        /// </summary>
        private Common.frmStudioBaseForm _kryptonBaseForm;
        /// <summary>
        /// Holds all ten menu buttons and is filled by BuildControls. UncheckAllButtons iterates
        /// it, so PrepMenu cannot run before BuildControls.
        /// </summary>
        private List<ComponentFactory.Krypton.Toolkit.KryptonButton> _buttons;
        private Panel _k2ApplicationMenuPanel = null;
        private K2ApplicationManager _applicationmanager;

        ///<summary>
        ///Constructor
        ///</summary>
        /// <param name="ApplicationManager"></param>
        public ctlApplicationMenu(K2ApplicationManager ApplicationManager)
        {

            _applicationmanager = ApplicationManager;
            // A direct cast, not "as", so a mismatched main form fails here rather than later.
            _kryptonBaseForm = (Common.frmStudioBaseForm)ApplicationManager.MainForm;

            // Designer controls must exist before InitializeControls sets their text and before
            // BuildControls adds them to _buttons and wires their events.
            InitializeComponent();
            InitializeControls();
            BuildControls();
            // Opens the menu on the Recent view. This must follow BuildControls, because PrepMenu
            // walks _buttons and shows _ctlRecentItems.
            btnRecent_Click(btnRecent, null);
        }

        /// <summary>
        /// Panel the control resides in
        /// </summary>
        public Panel K2ApplicationMenuPanel
        {
            get { return _k2ApplicationMenuPanel; }
            set { _k2ApplicationMenuPanel = value; }
        }

        /// <summary>
        /// K2 Application manager
        /// </summary>
        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationmanager; }
            set { _applicationmanager = value; }
        }

        /// <summary>
        /// K2 Host service
        /// </summary>
        public K2Host K2Host
        {
            // Resolved from the manager on every read rather than cached. If GetService returns
            // null, the cast yields null; if it returns another type, the cast throws.
            get { return ((K2Host)ApplicationManager.GetService(typeof(Common.IPanelHost))); }
        }

        /// <summary>
        /// Get the recenta files place
        /// </summary>
        public ComponentFactory.Krypton.Toolkit.KryptonPanel PanellMenuRecent
        {
            // This is the same panel that BuildControls assigns to the recent items control as
            // QAPanel.
            get { return pnlQuickAccess; }
        }

        /// <summary>
        /// K2 ribbon service
        /// </summary>
        public K2Ribbon K2RibbonService
        {
            // Like K2Host, this is looked up on each access, and a service of another type makes
            // the cast throw.
            get { return (K2Ribbon)ApplicationManager.GetService(typeof(Common.IRibbon)); }
        }

        /// <summary>
        /// K2 Application File Menu Service
        /// </summary>
        public K2ApplicationMenu K2ApplicationMenuService
        {
            get { return (K2ApplicationMenu)ApplicationManager.GetService(typeof(Common.IAppicationFileMenu)); }
        }

        /// <summary>
        /// Recent item control
        /// </summary>
        public ctlRecentItems RecentItemsControl
        {
            get { return _ctlRecentItems; }
            set { _ctlRecentItems = value; }
        }

        /// <summary>
        /// Hide all "Child" Forms 
        /// </summary>
        private void HideForms()
        {
            // The null checks let HideForms run even before BuildControls has created the child
            // views.
            if (_frmNew != null)
                _frmNew.Hide();

            if (_frmOptions != null)
                _frmOptions.Hide();

            if (_ctlRecentItems != null)
                _ctlRecentItems.Hide();

        }

        /// <summary>
        /// Prepare the menu, hiding the forms and unchecking buttons
        /// </summary>
        /// <param name="button"></param>
        private void PrepMenu(object button, bool hideForms)
        {
            // The sender is cast to KryptonButton, so any handler calling this must pass one of
            // the menu buttons; a different sender throws.
            UncheckAllButtons((ComponentFactory.Krypton.Toolkit.KryptonButton)button);
            // Action buttons pass false, so whichever child view is showing stays visible behind
            // them.
            if (hideForms)
                HideForms();
        }

        /// <summary>
        /// Will uncheck all the buttons
        /// </summary>
        private void UncheckAllButtons(ComponentFactory.Krypton.Toolkit.KryptonButton button)
        {
            foreach (ComponentFactory.Krypton.Toolkit.KryptonButton ButtonItem in _buttons)
            {
                // Only btnNew, btnRecent and btnOptions are check buttons, so plain buttons are
                // skipped.
                if (ButtonItem is ComponentFactory.Krypton.Toolkit.KryptonCheckButton)
                {
                    // The clicked button is left alone. For example, clicking Options unchecks New
                    // and Recent, and btnOptions_Click then sets its own Checked to true.
                    if (button != ButtonItem)
                        ((ComponentFactory.Krypton.Toolkit.KryptonCheckButton)ButtonItem).Checked = false;
                }
            }
        }

        #region "Controls"

        /// <summary>
        /// Initialize the controls
        /// </summary>
        private void InitializeControls()
        {
            //Set control labels using resource files
            btnSave.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Save;
            // Each Text assignment replaces the designer's braced placeholder, such as "{Open}",
            // with the resource string. btnSave above is set the same way.
            btnOpen.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Open;
            btnDeploy.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Deploy;
            btnPrint.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Print;
            btnClose.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Close;
            btnRecent.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Recent;
            btnNew.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_New;
            btnOptions.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Options;
            btnHelp.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Help;
            btnExit.Text = SourceCode.MelneLin.Resources.Resource2.String_ApplicationMenu_Exit;

        }

        /// <summary>
        /// Build the controls
        /// </summary>
        private void BuildControls()
        {

            pnlParentMenuRight.Dock = DockStyle.Fill;

            _frmNew = new frmNew(ApplicationManager);
            // A Form has to stop being top level before it can be added to another control's
            // Controls collection; WinForms throws ArgumentException otherwise.
            _frmNew.TopLevel = false;
            this.pnlParentMenuRight.Controls.Add(_frmNew);
            _frmNew.Dock = DockStyle.Fill;
            // This is the only child view whose completion is handled here. The options and recent
            // views have no completion hook in this class.
            _frmNew.OnFormCompleted += _frmNew_OnFormCompleted;

            _frmOptions = new frmK2Options(ApplicationManager);
            _frmOptions.TopLevel = false;
            this.pnlParentMenuRight.Controls.Add(_frmOptions);
            _frmOptions.Dock = DockStyle.Fill;

            _ctlRecentItems = new ctlRecentItems();
            this.pnlParentMenuRight.Controls.Add(_ctlRecentItems);
            _ctlRecentItems.Dock = DockStyle.Fill;
            // Hands the left column's quick access panel to the recent items control.
            _ctlRecentItems.QAPanel = pnlQuickAccess;
            _ctlRecentItems.ApplicationManager = ApplicationManager;
            // Runs after QAPanel and ApplicationManager are assigned, so the recent items control
            // has both when it builds its list.
            BuildRecentItems();

            // A button left out of this list would never be unchecked by PrepMenu.
            _buttons = new List<ComponentFactory.Krypton.Toolkit.KryptonButton>();
            _buttons.Add(btnSave);
            // Click handlers are wired here instead of in InitializeComponent, so calling
            // BuildControls a second time would attach each handler twice.
            btnSave.Click += new EventHandler(btnSave_Click);

            _buttons.Add(btnOpen);
            btnOpen.Click += new EventHandler(btnOpen_Click);

            _buttons.Add(btnDeploy);
            btnDeploy.Click += new EventHandler(btnDeploy_Click);

            _buttons.Add(btnPrint);
            btnPrint.Click += new EventHandler(btnPrint_Click);

            _buttons.Add(btnClose);
            btnClose.Click += new EventHandler(btnClose_Click);

            _buttons.Add(btnRecent);
            btnRecent.Click += new EventHandler(btnRecent_Click);

            _buttons.Add(btnNew);
            btnNew.Click += new EventHandler(btnNew_Click);

            _buttons.Add(btnOptions);
            btnOptions.Click += new EventHandler(btnOptions_Click);

            _buttons.Add(btnHelp);
            btnHelp.Click += new EventHandler(btnHelp_Click);

            _buttons.Add(btnExit);
            btnExit.Click += new EventHandler(btnExit_Click);

        }

        /// <summary>
        /// Build the recent items
        /// </summary>
        public void BuildRecentItems()
        {
            // Delegates to the recent items control with a null argument. Reset rebuilds through
            // _ctlRecentItems.Reset instead.
            _ctlRecentItems.BuildRecentItemsAndPlaces(null);
        }

        /// <summary>
        /// Reset the menu
        /// </summary>
        public void Reset()
        {
            //Save the config file
            Shared.SaveConfig(ApplicationManager.MelneLinProfileConfiguration);
            // The configuration is saved before the child views reset, and the menu then returns
            // to the Recent view as it does at construction.
            _ctlRecentItems.Reset();
            _frmNew.Reset();
            _frmOptions.Reset();
            btnRecent_Click(btnRecent, null);
        }


        #endregion

        #region "Events"

        /// <summary>
        /// Click event for Saving current project
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            PrepMenu(sender, false);
            K2ApplicationMenuService.Hide();
            // PrepMenu runs with false, so the menu is hidden without changing the visible view or
            // unchecking the active tab.
            ApplicationManager.Save();
        }

        /// <summary>
        /// Click event button for opening file/prj/wfprj
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {

            PrepMenu(sender, false);

            // The using block disposes the dialog after it closes, whether or not a file was
            // chosen.
            using (OpenFileDialog fileDialog = new OpenFileDialog
            {
                //Set initial filter
                Filter = SourceCode.MelneLin.Resources.Resource2.String_RibbonFile_OpenFilter,
                //Set Default directory
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                //Set Title of dialog
                Title = SourceCode.MelneLin.Resources.Resource2.String_RibbonFile_OpenFileTitel

            })
            {
                // Passing MainForm as the owner makes the dialog modal to the main window.
                if (fileDialog.ShowDialog(_applicationmanager.MainForm) == DialogResult.OK)
                {
                    K2ApplicationMenuService.Hide();

                    // Refresh repaints the main form at once, so the hidden menu is cleared from
                    // the screen before Open runs.
                    _applicationmanager.MainForm.Refresh();
                    // Only reached on OK; a cancelled dialog skips the hide and the open.
                    ApplicationManager.Open(fileDialog.FileName);
                }
            }
            //Set the forms back!
            Reset();
        }

        /// <summary>
        /// Click event button for deploying current project
        /// </summary>
        private void btnDeploy_Click(object sender, EventArgs e)
        {
            PrepMenu(sender, false);
            K2ApplicationMenuService.Hide();
            ApplicationManager.Deploy();
        }

        // <summary>
        // Click event button for printing current project
        // </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            PrepMenu(sender, false);
            K2ApplicationMenuService.Hide();
            // Printing goes out as a standard command to the environment, not as a call on the
            // application manager.
            Shared.SendCommand(SourceCode.Framework.StandardCommandIdentifiers.PrintCommand, ApplicationManager.K2Environment);
        }

        // <summary>
        // Click event button for closing project
        // </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            PrepMenu(sender, false);
            K2ApplicationMenuService.Hide();
            ApplicationManager.CloseProject();
        }

        /// <summary>
        /// Click event of creating a new prj/wfprj
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e)
        {
            PrepMenu(sender, true);
            // Calls the frmNew overload of Show that takes a bool.
            _frmNew.Show(true);
            // PrepMenu unchecked only the other buttons, so this marks New as the active view.
            btnNew.Checked = true;
        }

        /// <summary>
        /// Click event of Oppions control and dialog
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            PrepMenu(sender, true);
            // Shown after PrepMenu hid every child view, so only the options form is visible.
            _frmOptions.Show();
            btnOptions.Checked = true;
        }

        /// <summary>
        /// Click event of showing the recent items and places
        /// </summary>
        private void btnRecent_Click(object sender, EventArgs e)
        {
            PrepMenu(sender, true);
            _ctlRecentItems.Show();
            // Also called directly from the constructor and from Reset with btnRecent as sender,
            // so it acts as the default view.
            btnRecent.Checked = true;
        }

        /// <summary>
        /// Click event to show the online help
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Help skips PrepMenu, so the active tab and its visible view stay as they were.
            K2RibbonService.ShowOnlineHelp(Resources.Resource2.String_Enviroment_HelpLocationOnline, String.Empty);
        }

        /// <summary>
        /// Click event to close down MelneLin
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            // Exits directly, without calling Save or Reset first.
            Application.Exit();
        }

        /// <summary>
        /// Event when the new form is completed
        /// </summary>
        private void _frmNew_OnFormCompleted(object sender, EventArgs e)
        {

            // Hides the menu first, then lets the manager handle completion with null arguments,
            // and finally resets the menu to the Recent view.
            K2ApplicationMenuService.Hide();
            ApplicationManager.NewForm_OnFormCompleted(null, null);
            Reset();
        }
        #endregion

        #region IDisposable Members

        private bool _disposed;

        /// <summary>
        /// Implments the dispose pattern 
        /// </summary>
        public void Dispose()
        {
            // Passing true marks this as an explicit call rather than one from a finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual method for disposing the objects in a class
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }
        }

        #endregion

        #region Designer Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctlApplicationMenu));
            pnlParentManuLeft = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            pnlMenuPane3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            btnExit = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            btnHelp = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            pnlMenuPane2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            btnOptions = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
            btnRecent = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
            btnNew = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
            pnlQuickAccess = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            pnlMenuPane1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            btnPrint = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            btnDeploy = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            btnOpen = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            btnSave = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            pnlParentMenuRight = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            ((System.ComponentModel.ISupportInitialize)pnlParentManuLeft).BeginInit();
            pnlParentManuLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pnlMenuPane3).BeginInit();
            pnlMenuPane3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pnlMenuPane2).BeginInit();
            pnlMenuPane2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pnlQuickAccess).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pnlMenuPane1).BeginInit();
            pnlMenuPane1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pnlParentMenuRight).BeginInit();
            SuspendLayout();
            // 
            // pnlParentManuLeft
            // 
            pnlParentManuLeft.Controls.Add(pnlMenuPane3);
            pnlParentManuLeft.Controls.Add(pnlMenuPane2);
            pnlParentManuLeft.Controls.Add(pnlQuickAccess);
            pnlParentManuLeft.Controls.Add(pnlMenuPane1);
            pnlParentManuLeft.Dock = DockStyle.Left;
            pnlParentManuLeft.Location = new Point(0, 0);
            pnlParentManuLeft.Name = "pnlParentManuLeft";
            pnlParentManuLeft.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            pnlParentManuLeft.Size = new Size(150, 962);
            pnlParentManuLeft.StateCommon.Color2 = Color.White;
            pnlParentManuLeft.StateCommon.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.GlassLight;
            pnlParentManuLeft.TabIndex = 0;
            // 
            // pnlMenuPane3
            // 
            pnlMenuPane3.Controls.Add(btnExit);
            pnlMenuPane3.Controls.Add(btnHelp);
            pnlMenuPane3.Dock = DockStyle.Top;
            pnlMenuPane3.Location = new Point(0, 289);
            pnlMenuPane3.Name = "pnlMenuPane3";
            pnlMenuPane3.Size = new Size(150, 71);
            pnlMenuPane3.StateCommon.Color1 = Color.Transparent;
            pnlMenuPane3.StateCommon.Color2 = Color.Transparent;
            pnlMenuPane3.TabIndex = 3;
            // 
            // btnExit
            // 
            btnExit.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnExit.Location = new Point(6, 38);
            btnExit.Name = "btnExit";
            btnExit.Size = new Size(138, 26);
            btnExit.StateCommon.Border.Color1 = Color.RoyalBlue;
            btnExit.StateCommon.Border.Color2 = Color.RoyalBlue;
            btnExit.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnExit.StateCommon.Border.Rounding = 2;
            btnExit.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnExit.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnExit.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnExit.TabIndex = 5;
            btnExit.Values.Image = (Image)resources.GetObject("btnExit.Values.Image");
            btnExit.Values.Text = "{Exit}";
            // 
            // btnHelp
            // 
            btnHelp.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnHelp.Location = new Point(6, 6);
            btnHelp.Name = "btnHelp";
            btnHelp.Size = new Size(138, 26);
            btnHelp.StateCommon.Border.Color1 = Color.RoyalBlue;
            btnHelp.StateCommon.Border.Color2 = Color.RoyalBlue;
            btnHelp.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnHelp.StateCommon.Border.Rounding = 2;
            btnHelp.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnHelp.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnHelp.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnHelp.TabIndex = 4;
            btnHelp.Values.Image = (Image)resources.GetObject("btnHelp.Values.Image");
            btnHelp.Values.Text = "{Help}";
            // 
            // pnlMenuPane2
            // 
            pnlMenuPane2.Controls.Add(btnOptions);
            pnlMenuPane2.Controls.Add(btnRecent);
            pnlMenuPane2.Controls.Add(btnNew);
            pnlMenuPane2.Dock = DockStyle.Top;
            pnlMenuPane2.Location = new Point(0, 178);
            pnlMenuPane2.Name = "pnlMenuPane2";
            pnlMenuPane2.Size = new Size(150, 111);
            pnlMenuPane2.StateCommon.Color1 = Color.Transparent;
            pnlMenuPane2.StateCommon.Color2 = Color.Transparent;
            pnlMenuPane2.TabIndex = 2;
            // 
            // btnOptions
            // 
            btnOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            btnOptions.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnOptions.Checked = true;
            btnOptions.Location = new Point(-25, 72);
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new Size(181, 36);
            btnOptions.StateCheckedNormal.Back.Color1 = Color.FromArgb(20, 93, 194);
            btnOptions.StateCheckedNormal.Back.Color2 = Color.FromArgb(95, 163, 246);
            btnOptions.StateCheckedNormal.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnOptions.StateCheckedNormal.Content.ShortText.Color1 = Color.White;
            btnOptions.StateCheckedNormal.Content.ShortText.Color2 = Color.White;
            btnOptions.StateCheckedNormal.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnOptions.StateCheckedPressed.Content.LongText.Color1 = Color.White;
            btnOptions.StateCheckedPressed.Content.LongText.Color2 = Color.White;
            btnOptions.StateCheckedPressed.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnOptions.StateCheckedPressed.Content.ShortText.Color1 = Color.White;
            btnOptions.StateCheckedPressed.Content.ShortText.Color2 = Color.White;
            btnOptions.StateCheckedPressed.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnOptions.StateCheckedTracking.Back.Color1 = Color.FromArgb(20, 93, 194);
            btnOptions.StateCheckedTracking.Back.Color2 = Color.FromArgb(95, 163, 246);
            btnOptions.StateCheckedTracking.Content.LongText.Color1 = Color.White;
            btnOptions.StateCheckedTracking.Content.LongText.Color2 = Color.White;
            btnOptions.StateCheckedTracking.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnOptions.StateCheckedTracking.Content.ShortText.Color1 = Color.White;
            btnOptions.StateCheckedTracking.Content.ShortText.Color2 = Color.White;
            btnOptions.StateCheckedTracking.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnOptions.StateCommon.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnOptions.StateCommon.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnOptions.StateCommon.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOptions.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnOptions.StateCommon.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnOptions.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 10F);
            btnOptions.StateNormal.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnOptions.StateNormal.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnOptions.StateNormal.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnOptions.StateNormal.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnOptions.StateNormal.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnOptions.StateNormal.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnOptions.StatePressed.Content.LongText.Color1 = Color.White;
            btnOptions.StatePressed.Content.LongText.Color2 = Color.White;
            btnOptions.StatePressed.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOptions.StatePressed.Content.ShortText.Color1 = Color.White;
            btnOptions.StatePressed.Content.ShortText.Color2 = Color.White;
            btnOptions.StatePressed.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOptions.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnOptions.StateTracking.Border.Color1 = Color.RoyalBlue;
            btnOptions.StateTracking.Border.Color2 = Color.RoyalBlue;
            btnOptions.StateTracking.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnOptions.StateTracking.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnOptions.StateTracking.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnOptions.StateTracking.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOptions.StateTracking.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnOptions.StateTracking.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnOptions.StateTracking.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOptions.TabIndex = 3;
            btnOptions.Values.Image = (Image)resources.GetObject("btnOptions.Values.Image");
            btnOptions.Values.Text = "{Options}";
            // 
            // btnRecent
            // 
            btnRecent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            btnRecent.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnRecent.Checked = true;
            btnRecent.Location = new Point(-25, 0);
            btnRecent.Name = "btnRecent";
            btnRecent.Size = new Size(181, 36);
            btnRecent.StateCheckedNormal.Back.Color1 = Color.FromArgb(20, 93, 194);
            btnRecent.StateCheckedNormal.Back.Color2 = Color.FromArgb(95, 163, 246);
            btnRecent.StateCheckedNormal.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnRecent.StateCheckedNormal.Content.ShortText.Color1 = Color.White;
            btnRecent.StateCheckedNormal.Content.ShortText.Color2 = Color.White;
            btnRecent.StateCheckedNormal.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnRecent.StateCheckedPressed.Content.LongText.Color1 = Color.White;
            btnRecent.StateCheckedPressed.Content.LongText.Color2 = Color.White;
            btnRecent.StateCheckedPressed.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnRecent.StateCheckedPressed.Content.ShortText.Color1 = Color.White;
            btnRecent.StateCheckedPressed.Content.ShortText.Color2 = Color.White;
            btnRecent.StateCheckedPressed.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnRecent.StateCheckedTracking.Back.Color1 = Color.FromArgb(20, 93, 194);
            btnRecent.StateCheckedTracking.Back.Color2 = Color.FromArgb(95, 163, 246);
            btnRecent.StateCheckedTracking.Content.LongText.Color1 = Color.White;
            btnRecent.StateCheckedTracking.Content.LongText.Color2 = Color.White;
            btnRecent.StateCheckedTracking.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnRecent.StateCheckedTracking.Content.ShortText.Color1 = Color.White;
            btnRecent.StateCheckedTracking.Content.ShortText.Color2 = Color.White;
            btnRecent.StateCheckedTracking.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnRecent.StateCommon.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnRecent.StateCommon.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnRecent.StateCommon.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnRecent.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnRecent.StateCommon.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnRecent.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 10F);
            btnRecent.StateNormal.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnRecent.StateNormal.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnRecent.StateNormal.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnRecent.StateNormal.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnRecent.StateNormal.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnRecent.StateNormal.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnRecent.StatePressed.Content.LongText.Color1 = Color.White;
            btnRecent.StatePressed.Content.LongText.Color2 = Color.White;
            btnRecent.StatePressed.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnRecent.StatePressed.Content.ShortText.Color1 = Color.White;
            btnRecent.StatePressed.Content.ShortText.Color2 = Color.White;
            btnRecent.StatePressed.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnRecent.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnRecent.StateTracking.Border.Color1 = Color.RoyalBlue;
            btnRecent.StateTracking.Border.Color2 = Color.RoyalBlue;
            btnRecent.StateTracking.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnRecent.StateTracking.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnRecent.StateTracking.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnRecent.StateTracking.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnRecent.StateTracking.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnRecent.StateTracking.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnRecent.StateTracking.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnRecent.TabIndex = 2;
            btnRecent.Values.Image = (Image)resources.GetObject("btnRecent.Values.Image");
            btnRecent.Values.Text = "{Recent}";
            // 
            // btnNew
            // 
            btnNew.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            btnNew.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnNew.Checked = true;
            btnNew.Location = new Point(-25, 36);
            btnNew.Name = "btnNew";
            btnNew.Size = new Size(181, 36);
            btnNew.StateCheckedNormal.Back.Color1 = Color.FromArgb(20, 93, 194);
            btnNew.StateCheckedNormal.Back.Color2 = Color.FromArgb(95, 163, 246);
            btnNew.StateCheckedNormal.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnNew.StateCheckedNormal.Content.ShortText.Color1 = Color.White;
            btnNew.StateCheckedNormal.Content.ShortText.Color2 = Color.White;
            btnNew.StateCheckedNormal.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnNew.StateCheckedPressed.Content.LongText.Color1 = Color.White;
            btnNew.StateCheckedPressed.Content.LongText.Color2 = Color.White;
            btnNew.StateCheckedPressed.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnNew.StateCheckedPressed.Content.ShortText.Color1 = Color.White;
            btnNew.StateCheckedPressed.Content.ShortText.Color2 = Color.White;
            btnNew.StateCheckedPressed.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnNew.StateCheckedTracking.Back.Color1 = Color.FromArgb(20, 93, 194);
            btnNew.StateCheckedTracking.Back.Color2 = Color.FromArgb(95, 163, 246);
            btnNew.StateCheckedTracking.Content.LongText.Color1 = Color.White;
            btnNew.StateCheckedTracking.Content.LongText.Color2 = Color.White;
            btnNew.StateCheckedTracking.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnNew.StateCheckedTracking.Content.ShortText.Color1 = Color.White;
            btnNew.StateCheckedTracking.Content.ShortText.Color2 = Color.White;
            btnNew.StateCheckedTracking.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnNew.StateCommon.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnNew.StateCommon.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnNew.StateCommon.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnNew.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnNew.StateCommon.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnNew.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 10F);
            btnNew.StateNormal.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnNew.StateNormal.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnNew.StateNormal.Content.LongText.Font = new Font("Segoe UI", 8F);
            btnNew.StateNormal.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnNew.StateNormal.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnNew.StateNormal.Content.ShortText.Font = new Font("Segoe UI", 8F);
            btnNew.StatePressed.Content.LongText.Color1 = Color.White;
            btnNew.StatePressed.Content.LongText.Color2 = Color.White;
            btnNew.StatePressed.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnNew.StatePressed.Content.ShortText.Color1 = Color.White;
            btnNew.StatePressed.Content.ShortText.Color2 = Color.White;
            btnNew.StatePressed.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnNew.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnNew.StateTracking.Border.Color1 = Color.RoyalBlue;
            btnNew.StateTracking.Border.Color2 = Color.RoyalBlue;
            btnNew.StateTracking.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnNew.StateTracking.Content.LongText.Color1 = Color.FromArgb(52, 52, 52);
            btnNew.StateTracking.Content.LongText.Color2 = Color.FromArgb(52, 52, 52);
            btnNew.StateTracking.Content.LongText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnNew.StateTracking.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnNew.StateTracking.Content.ShortText.Color2 = Color.FromArgb(52, 52, 52);
            btnNew.StateTracking.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnNew.TabIndex = 1;
            btnNew.Values.Image = (Image)resources.GetObject("btnNew.Values.Image");
            btnNew.Values.Text = "{New}";
            // 
            // pnlQuickAccess
            // 
            pnlQuickAccess.Dock = DockStyle.Top;
            pnlQuickAccess.Location = new Point(0, 168);
            pnlQuickAccess.Name = "pnlQuickAccess";
            pnlQuickAccess.Size = new Size(150, 10);
            pnlQuickAccess.StateCommon.Color1 = Color.Transparent;
            pnlQuickAccess.StateCommon.Color2 = Color.Transparent;
            pnlQuickAccess.TabIndex = 1;
            // 
            // pnlMenuPane1
            // 
            pnlMenuPane1.Controls.Add(btnClose);
            pnlMenuPane1.Controls.Add(btnPrint);
            pnlMenuPane1.Controls.Add(btnDeploy);
            pnlMenuPane1.Controls.Add(btnOpen);
            pnlMenuPane1.Controls.Add(btnSave);
            pnlMenuPane1.Dock = DockStyle.Top;
            pnlMenuPane1.Location = new Point(0, 0);
            pnlMenuPane1.Name = "pnlMenuPane1";
            pnlMenuPane1.Size = new Size(150, 168);
            pnlMenuPane1.StateCommon.Color1 = Color.Transparent;
            pnlMenuPane1.StateCommon.Color2 = Color.Transparent;
            pnlMenuPane1.TabIndex = 0;
            // 
            // btnClose
            // 
            btnClose.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnClose.Location = new Point(6, 135);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(138, 26);
            btnClose.StateCommon.Border.Color1 = Color.RoyalBlue;
            btnClose.StateCommon.Border.Color2 = Color.RoyalBlue;
            btnClose.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnClose.StateCommon.Border.Rounding = 2;
            btnClose.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnClose.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnClose.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnClose.TabIndex = 7;
            btnClose.Values.Image = (Image)resources.GetObject("btnClose.Values.Image");
            btnClose.Values.Text = "{Close}";
            // 
            // btnPrint
            // 
            btnPrint.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnPrint.Location = new Point(6, 103);
            btnPrint.Name = "btnPrint";
            btnPrint.Size = new Size(138, 26);
            btnPrint.StateCommon.Border.Color1 = Color.RoyalBlue;
            btnPrint.StateCommon.Border.Color2 = Color.RoyalBlue;
            btnPrint.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnPrint.StateCommon.Border.Rounding = 2;
            btnPrint.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnPrint.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnPrint.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnPrint.TabIndex = 6;
            btnPrint.Values.Image = (Image)resources.GetObject("btnPrint.Values.Image");
            btnPrint.Values.Text = "{Print}";
            // 
            // btnDeploy
            // 
            btnDeploy.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnDeploy.Location = new Point(6, 71);
            btnDeploy.Name = "btnDeploy";
            btnDeploy.Size = new Size(138, 26);
            btnDeploy.StateCommon.Border.Color1 = Color.RoyalBlue;
            btnDeploy.StateCommon.Border.Color2 = Color.RoyalBlue;
            btnDeploy.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnDeploy.StateCommon.Border.Rounding = 2;
            btnDeploy.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnDeploy.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnDeploy.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnDeploy.TabIndex = 5;
            btnDeploy.Values.Image = (Image)resources.GetObject("btnDeploy.Values.Image");
            btnDeploy.Values.Text = "{Deploy}";
            // 
            // btnOpen
            // 
            btnOpen.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnOpen.Location = new Point(6, 39);
            btnOpen.Name = "btnOpen";
            btnOpen.Size = new Size(138, 26);
            btnOpen.StateCommon.Border.Color1 = Color.RoyalBlue;
            btnOpen.StateCommon.Border.Color2 = Color.RoyalBlue;
            btnOpen.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnOpen.StateCommon.Border.Rounding = 2;
            btnOpen.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnOpen.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOpen.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnOpen.TabIndex = 4;
            btnOpen.Values.Image = (Image)resources.GetObject("btnOpen.Values.Image");
            btnOpen.Values.Text = "{Open}";
            // 
            // btnSave
            // 
            btnSave.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CheckButtonForm;
            btnSave.Location = new Point(6, 7);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(138, 26);
            btnSave.StateCommon.Border.Color1 = Color.RoyalBlue;
            btnSave.StateCommon.Border.Color2 = Color.RoyalBlue;
            btnSave.StateCommon.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom;
            btnSave.StateCommon.Border.Rounding = 2;
            btnSave.StateCommon.Content.ShortText.Color1 = Color.FromArgb(52, 52, 52);
            btnSave.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnSave.StateTracking.Back.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.Linear;
            btnSave.TabIndex = 3;
            btnSave.Values.Image = (Image)resources.GetObject("btnSave.Values.Image");
            btnSave.Values.Text = "{Save}";
            // 
            // pnlParentMenuRight
            // 
            pnlParentMenuRight.Dock = DockStyle.Fill;
            pnlParentMenuRight.Location = new Point(150, 0);
            pnlParentMenuRight.Name = "pnlParentMenuRight";
            pnlParentMenuRight.Size = new Size(1051, 962);
            pnlParentMenuRight.StateNormal.Color1 = Color.White;
            pnlParentMenuRight.StateNormal.Color2 = Color.White;
            pnlParentMenuRight.TabIndex = 1;
            // 
            // ctlApplicationMenu
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(pnlParentMenuRight);
            Controls.Add(pnlParentManuLeft);
            Name = "ctlApplicationMenu";
            Size = new Size(1201, 962);
            ((System.ComponentModel.ISupportInitialize)pnlParentManuLeft).EndInit();
            pnlParentManuLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pnlMenuPane3).EndInit();
            pnlMenuPane3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pnlMenuPane2).EndInit();
            pnlMenuPane2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pnlQuickAccess).EndInit();
            ((System.ComponentModel.ISupportInitialize)pnlMenuPane1).EndInit();
            pnlMenuPane1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pnlParentMenuRight).EndInit();
            ResumeLayout(false);

        }

        /// <summary>
        /// The left column is 150 pixels wide and docked left. It stacks pnlMenuPane1 (actions),
        /// pnlQuickAccess, pnlMenuPane2 (tabs) and pnlMenuPane3 (help and exit) from the top.
        /// </summary>
        protected ComponentFactory.Krypton.Toolkit.KryptonPanel pnlParentManuLeft;
        /// <summary>
        /// Fills the space to the right of the left column and hosts the three child views, each
        /// docked to fill.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlParentMenuRight;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlMenuPane1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSave;
        /// <summary>
        /// Only 10 pixels tall in the designer, sitting between the action buttons and the tab
        /// buttons.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlQuickAccess;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnDeploy;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnPrint;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlMenuPane2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlMenuPane3;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnHelp;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnExit;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOpen;
        /// <summary>
        /// Declared as KryptonCheckButton, so UncheckAllButtons treats this as a tab. The same
        /// holds for btnOptions and btnRecent.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnNew;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnRecent;
        #endregion
    }
}
