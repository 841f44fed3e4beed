/*
 * Builds and runs the left-hand toolbox panel. The constructor creates a Krypton navigator, adds a
 * collapse arrow button and docks the navigator into the first panel of the supplied split
 * container. BuildToolbox keeps the first two pages and replaces the rest with pages that a
 * ToolboxFactory builds from the toolbox service. It wires each link label so that pressing the
 * mouse starts a drag of its serialized ToolboxItem, and it reselects the page stored in the user
 * profile. The toolbox, environment and exception services are fetched from ApplicationManager on
 * every access, so it must be set before those paths run.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.MelneLin.Resources;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// Used to contain the Krypton Navigator for the Left Panel Toolbox
    /// </summary>
    public class K2ToolBoxContainer : IToolBoxContainer, IDisposable
    {
        /// <summary>
        /// The navigator sits in this container's Panel1, and SetCollapsed writes its
        /// SplitterDistance to change how wide the toolbox is.
        /// </summary>
        private KryptonSplitContainer _kryptonSplitContainer;
        /// <summary>
        /// SetCollapsed swaps this button's arrow direction and edge alignment so the arrow shows
        /// which way the next click moves the panel.
        /// </summary>
        private ButtonSpecNavigator _btnCollapse;
        private K2ApplicationManager _applicationmanager;
        private KryptonNavigator _kryptonNavigator;
        private TreeView _teeView;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ApplicationManager"></param>
        /// <param name="KryptonSplitContainer"></param>
        public K2ToolBoxContainer(K2ApplicationManager ApplicationManager, KryptonSplitContainer KryptonSplitContainer)
        {
            _applicationmanager = ApplicationManager;
            _kryptonSplitContainer = KryptonSplitContainer;

            //
            // Initilise the Krypton Navigator
            //
            KryptonNavigator = new KryptonNavigator();
            // Configures the navigator before it is added to the split container.
            // ContextButtonDisplay is assigned twice below, and the later Logic value is the one
            // that takes effect.
            KryptonNavigator.AutoSize = true;
            KryptonNavigator.Dock = DockStyle.Fill;
            KryptonNavigator.Header.HeaderPositionBar = VisualOrientation.Left;
            KryptonNavigator.Header.HeaderStylePrimary = HeaderStyle.Secondary;
            KryptonNavigator.Location = new System.Drawing.Point(0, 0);
            KryptonNavigator.Name = "_navigatorLeft";
            KryptonNavigator.Outlook.Mini.MiniButtonStyle = ButtonStyle.Standalone;
            KryptonNavigator.Outlook.ShowDropDownButton = false;
            KryptonNavigator.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            KryptonNavigator.Button.CloseButtonDisplay = ButtonDisplay.Hide;
            KryptonNavigator.Button.ContextButtonDisplay = ButtonDisplay.Hide;
            KryptonNavigator.ToolTips.AllowButtonSpecToolTips = true;
            KryptonNavigator.ToolTips.AllowPageToolTips = true;
            KryptonNavigator.Button.ContextButtonDisplay = ButtonDisplay.Logic;

            //Add the Collapse button to the navigator
            _btnCollapse = new ButtonSpecNavigator();
            // The button starts at the far edge with a left arrow, which matches the expanded
            // state; SetCollapsed keeps these two properties in step with NavigatorMode.
            _btnCollapse.Edge = PaletteRelativeEdgeAlign.Far;
            _btnCollapse.TypeRestricted = PaletteNavButtonSpecStyle.ArrowLeft;
            KryptonNavigator.Button.ButtonSpecs.Add(_btnCollapse);
            KryptonNavigator.ToolTips.AllowPageToolTips = true;
            _btnCollapse.Click += btnCollapse_Click;

            // HeaderStackTabGroup is the expanded mode, and the Collapsed getter treats only Mini
            // as collapsed, so the toolbox starts expanded. Popup pages are always allowed, which
            // lets a page open as a popup while the navigator is in Mini mode.
            KryptonNavigator.NavigatorMode = NavigatorMode.HeaderStackTabGroup;
            KryptonNavigator.PopupPages.AllowPopupPages = PopupPageAllow.Always;
            // Dock Fill set earlier sizes the navigator to Panel1, so it follows the splitter as
            // SetCollapsed moves it.
            _kryptonSplitContainer.Panel1.Controls.Add(KryptonNavigator);
        }

        /// <summary>
        /// Gets or sets the Application Manager
        /// </summary>
        public K2ApplicationManager ApplicationManager
        {
            set { _applicationmanager = value; }
            get { return _applicationmanager; }
        }

        /// <summary>
        /// Gets or sets the Krypton Navigator
        /// </summary>
        public KryptonNavigator KryptonNavigator
        {
            get { return _kryptonNavigator; }
            set { _kryptonNavigator = value; }
        }

        /// <summary>
        /// Gets or sets the Tree View
        /// </summary>
        public TreeView TreeView
        {
            get { return _teeView; }
            set { _teeView = value; }
        }

        #region Properties

        private K2Environment K2Environment
        {
            // Each service property asks the application manager again on every access and casts
            // the result to the concrete type. A registered service of another type raises
            // InvalidCastException, while a null result passes through as null.
            get { return (K2Environment)ApplicationManager.GetService(typeof(IK2Environment)); }
        }

        private K2Toolbox K2Toolbox
        {
            get { return (K2Toolbox)ApplicationManager.GetService(typeof(IToolboxService)); }
        }

        private K2ExceptionManager K2ExceptionManager
        {
            get { return (K2ExceptionManager)ApplicationManager.GetService(typeof(IExceptionManager)); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Is the Tabbed Navigator Collapsed
        /// true: Collapsed
        /// false: Not Collapsed
        /// </summary>
        public bool Collapsed
        {
            set { SetCollapsed(value); }
            // Collapsed is derived from the navigator mode rather than stored, so any change to
            // NavigatorMode changes what this returns. The setter goes through SetCollapsed, the
            // same path the arrow button uses.
            get { return KryptonNavigator.NavigatorMode == NavigatorMode.Mini ? true : false; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Find the selected Page to be shown
        /// </summary>
        /// <returns></returns>
        private KryptonPage SelectedPage()
        {
            // Looks for the page whose lower-cased text exactly equals the profile's SelectedPage
            // string, so the stored value must itself be lower case; a page titled "General"
            // matches only "general". Returns null when no page matches or when anything in the
            // lookup throws, such as a missing application manager or profile.
            try
            {
                var selectedPage = default(KryptonPage);

                foreach (KryptonPage ribbonPage in KryptonNavigator.Pages)
                {
                    if (ribbonPage.Text.ToLower() == ApplicationManager.MelneLinProfileConfiguration.SelectedPage)
                    {
                        selectedPage = ribbonPage;
                        break;
                    }
                }
                return selectedPage;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Create the buttons for the Navigator
        /// </summary>
        public void BuildToolbox()
        {
            // Remove existing user controls
            for (int page = KryptonNavigator.Pages.Count; page > 2; page--)
            {
                // The loop runs Count - 2 times and always removes index 2, so it keeps the first
                // two pages and disposes the others. With 5 pages it runs for 5, 4 and 3 and
                // leaves 2; with two pages or fewer it removes nothing.
                var p = KryptonNavigator.Pages[2];
                KryptonNavigator.Pages.RemoveAt(2);
                p.Dispose();
            }

            // After this block the SelectedPageChanged handler is attached again on each call, and
            // that handler detaches itself on the first page change. Then the profile's page is
            // selected if SelectedPage finds one, and SelectedPage is evaluated twice for that.
            using (var toolboxFactory = new ToolboxFactory())
            {
                // Label_MouseDown is attached in two passes: first to link labels that are direct
                // children of each page, then to the buttons that each category panel lists.
                List<KryptonPage> pages = toolboxFactory.BuildToolBox(K2Toolbox);

                #region Add the mouse down Events
                foreach (KryptonPage page in pages)
                {
                    foreach (Control control in page.Controls)
                    {
                        if (control is KryptonLinkLabel)
                            ((KryptonLinkLabel)control).MouseDown += Label_MouseDown;
                    }
                }

                foreach (KeyValuePair<string, CategoryPanel> kvp in toolboxFactory.CategoryPanels)
                {
                    foreach (KryptonLinkLabel button in kvp.Value.Buttons)
                    {
                        button.MouseDown += Label_MouseDown;
                    }
                }
                #endregion

                //Add the pages to the K2 Toolbox
                foreach (KryptonPage item in pages)
                {
                    // The new pages are appended after the two kept pages, in the order the
                    // factory returned them.
                    KryptonNavigator.Pages.Add(item);
                }

                //Make the First Panel Maximised (Stops the user from having to maximise the first panel)
                toolboxFactory.CategoryPanels["General"].Maximized = true;
            }

            //Now that the navigator has been built, add an event for selected page changed
            KryptonNavigator.SelectedPageChanged += KryptonNavigator_SelectedPageChanged;

            //Show the selected Navigator
            if (SelectedPage() != null)
                KryptonNavigator.SelectedPage = SelectedPage();
        }

        /// <summary>
        /// A tool item has been selected, start the drag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseDown(object sender, MouseEventArgs e)
        {
            // The sender is expected to be a KryptonLinkLabel whose Tag holds its ToolboxItem. The
            // toolbox service from the environment's service provider serializes the item, which
            // is wrapped in a data object under the format name from the resources so a drop
            // target can read it back. DoDragDrop blocks until the drag ends.
            Control control = sender as KryptonLinkLabel;

            var item = control.Tag as ToolboxItem;
            var data = new System.Windows.DataObject(Resource2.String_Enviroment_ToolboxItem, ((IToolboxService)K2Environment.ServiceProvider.GetService(typeof(IToolboxService))).SerializeToolboxItem(item));
            control.DoDragDrop(data, DragDropEffects.All);
        }


        /// <summary>
        /// Set the tool tip based on the category
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        private string SetToolTip(string category)
        {
            // Maps the four wizard category names to their tooltip resource strings with a
            // case-sensitive comparison; any other category, null included, gives an empty string.
            string categorytooltip = string.Empty;
            switch (category)
            {
                case "Process Wizards":
                    categorytooltip = Resource2.String_K2_PageToolBodyProcessWiz;
                    break;
                case "Activity Wizards":
                    categorytooltip = Resource2.String_K2_PageToolBodyActivityWiz;
                    break;
                case "Event Wizards":
                    categorytooltip = Resource2.String_K2_PageToolBodyEventWiz;
                    break;
                case "Line Wizards":
                    categorytooltip = Resource2.String_K2_PageToolBodyLineWiz;
                    break;
            }
            return categorytooltip;
        }

        /// <summary>
        /// Try and find the Navigator by the provided name
        /// </summary>
        /// <param name="Name">Name of the Navigator</param>
        public void TogglePageInNavigationPanel(string Name)
        {
            // Selects the first page whose text equals Name, ignoring case under the invariant
            // culture; if no page matches, the current selection stays as it is.
            foreach (KryptonPage page in KryptonNavigator.Pages)
            {
                if (page.Text.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    KryptonNavigator.SelectedPage = page;
                    return;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The collapse button has been clicked, so set the appropriate collpased options
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCollapse_Click(object sender, EventArgs e)
        {
            // Toggles from the state read back from NavigatorMode, so the button and the Collapsed
            // setter always act on the same state.
            SetCollapsed(!Collapsed);
        }

        /// <summary>
        /// Set the Collapsed state of the Toolbox
        /// </summary>
        /// <param name="Collapsed">Collapsed or Not</param>
        private void SetCollapsed(bool Collapsed)
        {
            try
            {
                // Collapsing first scrolls each page back to the top, then switches to Mini, turns
                // the arrow to the right and narrows the splitter to 31 pixels. Expanding restores
                // HeaderStackTabGroup, puts the left arrow back at the far edge and sets the width
                // to 240.
                if (Collapsed)
                {
                    // Each page is looked up again in Pages by its text and cast to
                    // ScrollableControl before its vertical scroll is reset to 0.
                    foreach (KryptonPage page in KryptonNavigator.Pages)
                    {
                        ((ScrollableControl)KryptonNavigator.Pages[page.Text]).VerticalScroll.Value = 0;
                    }
                    KryptonNavigator.NavigatorMode = NavigatorMode.Mini;
                    _btnCollapse.TypeRestricted = PaletteNavButtonSpecStyle.ArrowRight;
                    _btnCollapse.Edge = PaletteRelativeEdgeAlign.Inherit;
                    _kryptonSplitContainer.SplitterDistance = 31;
                }
                else
                {
                    KryptonNavigator.NavigatorMode = NavigatorMode.HeaderStackTabGroup;
                    _btnCollapse.TypeRestricted = PaletteNavButtonSpecStyle.ArrowLeft;
                    _btnCollapse.Edge = PaletteRelativeEdgeAlign.Far;
                    _kryptonSplitContainer.SplitterDistance = 240;
                }
            }
            catch (Exception ex)
            {
                // Any failure is published, and the navigator is forced back to the expanded mode.
                // The button and splitter keep whatever values were set before the failure.
                K2ExceptionManager.PublishException(ex);
                KryptonNavigator.NavigatorMode = NavigatorMode.HeaderStackTabGroup;
            }
        }

        /// <summary>
        /// Find the selected Krypton Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void KryptonNavigator_SelectedPageChanged(object sender, EventArgs e)
        {
            // Fires on the first page change after BuildToolbox, turns off the application
            // manager's DoubleBuffer flag and unsubscribes itself. While ApplicationManager is
            // null, the handler stays attached and does nothing.
            if (ApplicationManager != null)
            {
                ApplicationManager.DoubleBuffer = false;
                KryptonNavigator.SelectedPageChanged -= KryptonNavigator_SelectedPageChanged;
            }
        }
        #endregion


        #region IDisposable Members

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }
        }

        #endregion
    };
}
