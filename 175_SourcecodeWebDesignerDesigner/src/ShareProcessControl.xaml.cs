/*
 * Lets the user edit the list of people and groups a process is shared with, as one page of a
 * wizard in a Silverlight host. The constructor reads the host's InputData to decide whether the
 * reuse option is allowed. For a positive process id it disables the page and asks the web service
 * for the current sharing, and the reply becomes rows in SelectionStack. Rows are added by
 * dragging DestinationTemplate items in and removed by dragging them back out or through the
 * context menu, while the bulk buttons set or clear each row's two flags. When the wizard asks for
 * asynchronous completion, the rows are written to sharing XML, sent to the service, and the
 * outcome is passed to the wizard's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.ActivityPopupIcons;
using SourceCode.WebDesigner.Designer.ObjectModel;

using Sourcecode.WebDesigner.Designer.MVC;


using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using Sourcecode.WebDesigner.Designer.DragDrop;

using System.Xml.Linq;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ShareProcessControl : UserControl, IDisposable, IDragDrop, IWizardControl, IContextMenu
    {

        /// <summary>
        /// Handed to each new row at creation, so rows built before SetDragPanel is called keep
        /// whatever value this held then.
        /// </summary>
        private Panel _dragPanel;
        /// <summary>
        /// Opaque context string passed unchanged to both the load and the save service calls.
        /// </summary>
        private string _shareContext;
        private int _processId;

        /// <summary>
        /// True while the initial GetProcessShare request is outstanding; SetWizardContainer reads
        /// it to keep the wizard buttons disabled if the container is attached mid-load.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Icon that was swapped out for the delete icon when a drag left the drop area; it is
        /// restored when the drag comes back in.
        /// </summary>
        private UserControl _oldDragIcon;
        /// <summary>
        /// Whether the previous OnDragOver was inside DragDropArea; only the inside-to-outside
        /// transition turns on delete mode.
        /// </summary>
        private bool _wasInside;
        /// <summary>
        /// Set when the delete icon is shown, so re-entering the area refreshes the drag icon even
        /// if no old icon was saved.
        /// </summary>
        private bool _mustUpdateIcon;

        private bool _isDisposed;

        /// <summary>
        /// Once set, OnDrop removes the dragged row instead of adding a destination; it stays set
        /// until a drop or the end of a drag.
        /// </summary>
        private bool _tryingToDelete;

        /// <summary>
        /// Row being dragged out of this list; OnDragOver keeps accepting the drag while this is
        /// set, even outside the area.
        /// </summary>
        private UserSearchResultControl _currentDragItem;

        /// <summary>
        /// Null until SetWizardContainer; the load handler checks for null, but
        /// BeginAsynchronousIsComplete and c_ShareProcessCompleted require it to be set.
        /// </summary>
        private WizardContainer _wizardContainer;

        private bool _isMinMaxButtonEnabled;

        /// <summary>
        /// Callback and message flag saved by BeginAsynchronousIsComplete for use when the
        /// ShareProcess reply arrives.
        /// </summary>
        private WizardContainer.AsynchronousIsCompleteFinished _isCompleteFinishedMethod;
        private bool _isCompleteShowMessages;

        /// <summary>
        /// Cleared when the context type is FormsSP; each row's copy flag and the ReuseAll button
        /// are then disabled.
        /// </summary>
        bool _isReuseEnabled = true;

        // below value is to keep track of button enabled states - should only be set from ChangeButtonStates method
        bool _isEnabled = true;

        public ShareProcessControl(int processId, string shareContext)
        {
            _processId = processId;

            InitializeComponent();

            _shareContext = shareContext;

            MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.ShareProcess_MainHeading;

            NameHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ShareProcess_NameHeading;
            ShareHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ShareProcess_ShareHeading;
            ReuseHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ShareProcess_ReuseHeading;

            RemoveAllButton.Content = new IconTextContentControlSmall(new RemoveAllSharingIcon14(), Sourcecode.WebDesigner.Designer.Resources.ShareProcess_RemoveAll);
            ClearAllButton.Content = new IconTextContentControlSmall(new ClearAllSharingIcon14(), Sourcecode.WebDesigner.Designer.Resources.ShareProcess_ClearAll);
            ShareAllButton.Content = new IconTextContentControlSmall(new ShareAllSharingIcon14(), Sourcecode.WebDesigner.Designer.Resources.ShareProcess_ShareAll);
            ReuseAllButton.Content = new IconTextContentControlSmall(new ReuseAllSharingIcon14(), Sourcecode.WebDesigner.Designer.Resources.ShareProcess_ReuseAll);

            // Looks for the Property element whose Name child is ContextType; if there is none,
            // reuse stays enabled. The value comparison ignores case.
            XElement XSmartForm = XDocument.Parse(MainApplication.MainApplicationControl.InputData).XPathSelectElement("InputData/Property[Name='ContextType']");

            if (XSmartForm != null)
            {
                if (String.Equals(XSmartForm.Element("Value").Value, "FormsSP", StringComparison.OrdinalIgnoreCase))
                {
                    _isReuseEnabled = false;
                }
            }


            // Only a positive id loads existing sharing; otherwise the list starts empty and the
            // page stays enabled, because _isEnabled starts true.
            if (_processId > 0)
            {
                ChangeButtonStates(false);

                _isLoading = true;
                LoaderAnimation.StartAnimation();

                var getProcessShareClient = Page.GetFrameworkInteropSoapClient();
                // The handler is subscribed before the async call is started, so the completion
                // cannot be missed.
                getProcessShareClient.GetProcessShareCompleted += c_GetProcessShareCompleted;
                getProcessShareClient.GetProcessShareAsync(_processId, MainApplication.MainApplicationControl.QueryString, MainApplication.MainApplicationControl.InputData, _shareContext);
            }

            // Outside MSIE, right-button presses on LayoutRoot are marked handled, so they go no
            // further up the visual tree.
            var isMouseRight = HtmlPage.BrowserInformation.ProductName != "MSIE";

            if (isMouseRight)
            {
                LayoutRoot.MouseRightButtonDown += delegate(object s, MouseButtonEventArgs e) { e.Handled = true; };
            }

        }

        /// <summary>
        /// Runs when the initial load finishes, whether it succeeded or failed; it re-enables the
        /// page before checking for an error.
        /// </summary>
        void c_GetProcessShareCompleted(object sender, GetProcessShareCompletedEventArgs e)
        {

            ChangeButtonStates(true);

            // ChangeButtonStates(true) has just enabled all four bulk buttons, so ReuseAll must be
            // disabled again afterwards.
            if (!_isReuseEnabled)
            {
                ReuseAllButton.IsEnabled = false;
            }

            _isLoading = false;

            // Replaces the all-false override applied by SetWizardContainer while loading, if the
            // container was attached first.
            if (_wizardContainer != null)
                _wizardContainer.OverrideButtonStates(false, false, true, true);

            LoaderAnimation.StopAnimation();
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);
            }
            else
            {
                if (!string.IsNullOrEmpty(e.Result))
                {
                    var doc = XDocument.Parse(e.Result);
                    var rootElement = doc.Root;

                    // Each child of the root is one destination: a name child, a fullname child
                    // and a type attribute.
                    foreach (var item in rootElement.Elements())
                    {
                        var resolvedName = item.Element("name").Value;
                        var label = string.Empty;

                        // The label is the text before the first colon, e.g. "LBL:alice" gives
                        // label "LBL" while the name stays "LBL:alice"; names without a colon get
                        // an empty label.
                        if (resolvedName.Contains(":"))
                            label = resolvedName.Split(':')[0];

                        var fullName = item.Element("fullname").Value;
                        // Loaded rows are typed only as EVERYONE (name matched case-insensitively)
                        // or USER, so they never get role or group icons.
                        var peopleType = (resolvedName.ToLower() == "everyone") ? "EVERYONE" : "USER";

                        var dest = new DestinationTemplate(-1, resolvedName, fullName, peopleType, string.Empty, string.Empty, label, string.Empty, string.Empty, null, string.Empty);

                        // "both" sets both flags, "share" or "edit" sets only share, "reuse" or
                        // "copy" sets only copy, and any other value leaves both false.
                        bool share = item.Attribute("type").Value == "both" || item.Attribute("type").Value == "share" || item.Attribute("type").Value == "edit";
                        bool copy = item.Attribute("type").Value == "both" || item.Attribute("type").Value == "reuse" || item.Attribute("type").Value == "copy";

                        AddDestination(dest, share, copy);

                    }

                }
            }
        }

        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        /// <summary>
        /// Removes the row from the list and disposes it; used for drag-out deletion and for the
        /// context menu's Delete.
        /// </summary>
        internal void RemoveUser(UserSearchResultControl awr)
        {
            SelectionStack.Children.Remove(awr);
            awr.Dispose();
        }


        internal void AddUser(UserSearchResultControl rc)
        {
            SelectionStack.Children.Add(rc);

        }


        /// <summary>
        /// Returning this makes the page the drop target; returning null rejects the drag. Nothing
        /// is accepted while the page is disabled or when the dragged data is not a
        /// DestinationTemplate.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (!_isEnabled)
                return null;

            if (dragData is DestinationTemplate)
            {


                Point p = e.GetPosition(DragDropArea);

                // Bounds are inclusive and measured in DragDropArea's own coordinates.
                if (p.X >= 0 && p.X <= DragDropArea.ActualWidth && p.Y >= 0 && p.Y <= DragDropArea.ActualHeight)
                {
                    _tryingToDelete = false;

                    // On re-entry, the icon saved at exit is put back; if no icon was saved but
                    // the delete icon was shown, the current icon is set again.
                    if (_oldDragIcon != null)
                    {
                        Page.MainPage.ReplaceDragDropIcon(_oldDragIcon, true);
                        _oldDragIcon = null;
                    }
                    else if (_mustUpdateIcon)
                    {
                        Page.MainPage.ReplaceDragDropIcon(Page.MainPage.CurrentDragIcon, true);
                        _mustUpdateIcon = false;
                    }

                    _wasInside = true;
                    return this;

                }
                else
                {

                    // Delete mode begins only when the drag was inside on the previous call, so a
                    // drag that never entered does not turn it on here.
                    if (_wasInside)
                    {
                        _tryingToDelete = true;
                    }
                    _wasInside = false;
                    // The icon is swapped at most once per exit, because the check skips it while
                    // the delete icon is already shown.
                    if (_tryingToDelete && (!(Page.MainPage.CurrentDragIcon is DeleteActivityIcon)))
                    {
                        _oldDragIcon = Page.MainPage.CurrentDragIcon;
                        _mustUpdateIcon = true;
                        Page.MainPage.ReplaceDragDropIcon(new DeleteActivityIcon(), true);
                    }

                }

                // Outside the area only a drag that began in this list is still accepted, so its
                // drop arrives here and removes it; other drags get null.
                if (_currentDragItem != null)
                {
                    return this;
                }
            }
            return null;
        }

        /// <summary>
        /// The type is compared in upper case, and any unmatched type falls through to the
        /// originator icon.
        /// </summary>
        public void AddDestination(DestinationTemplate destination, bool editShare, bool copyShare)
        {
            UserControl src1, src2;

            switch (destination.Type.ToUpper())
            {
                case "RUNTIME":
                    src1 = new Sourcecode.WebDesigner.Designer.PeopleIcons.RuntimeUserIcon();
                    src2 = new Sourcecode.WebDesigner.Designer.PeopleIcons.RuntimeUserIcon();
                    break;
                case "ROLE":
                    src1 = new Sourcecode.WebDesigner.Designer.PeopleIcons.RoleIcon();
                    src2 = new Sourcecode.WebDesigner.Designer.PeopleIcons.RoleIcon();
                    break;
                case "GROUP":
                    src1 = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserGroupIcon();
                    src2 = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserGroupIcon();
                    break;
                case "USER":
                    src1 = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIcon();
                    src2 = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIcon();
                    break;
                case "ORIGINATORMANAGER":
                    src1 = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorManagerIcon();
                    src2 = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorManagerIcon();
                    break;
                case "EVERYONE":
                    src1 = new Sourcecode.WebDesigner.Designer.PeopleIcons.EveryoneIcon();
                    src2 = new Sourcecode.WebDesigner.Designer.PeopleIcons.EveryoneIcon();
                    break;
                default:
                    src1 = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorIcon();
                    src2 = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorIcon();
                    break;
            }

            // Two controls are built, each with its own icon instance. The first has no drag panel
            // and is passed into the second, and only the second is added to SelectionStack.
            var XRC = new UserSearchResultControl(this, src2, null, destination, null, editShare, copyShare);

            UserSearchResultControl URC = new UserSearchResultControl(this, src1, XRC, destination, _dragPanel, false, editShare, copyShare);

            // Rows cannot be marked for reuse when reuse is disabled for this context.
            if (!_isReuseEnabled) URC.EnableFlag(UserSearchResultControl.ITEM_COPY_POS, false);

            AddUser(URC);

            ToolTipService.SetToolTip(URC, destination.Name);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            if (dragData is DestinationTemplate)
            {
                // A drop with delete mode off adds a row unless the template is already listed,
                // either as the same object or by IsTheSameAs; new rows start with both flags
                // false.
                if (!_tryingToDelete)
                {
                    //previously check for duplicates
                    bool dup = false;
                    foreach (UserSearchResultControl U in SelectionStack.Children)
                    {
                        if (U.DestinationTemplate == (dragData as DestinationTemplate) || U.DestinationTemplate.IsTheSameAs(dragData as DestinationTemplate))
                        {
                            dup = true;
                            break;
                        }
                    }
                    if (!dup)
                    {
                        AddDestination(dragData as DestinationTemplate, false, false);
                    }
                }
                else if (_tryingToDelete && _currentDragItem != null)
                {
                    RemoveUser(_currentDragItem);
                }
            }

            // All drag state is reset after every drop, so the next drag starts out of delete
            // mode.
            _tryingToDelete = false;
            _currentDragItem = null;
            _wasInside = false;
            _oldDragIcon = null;
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Each row is disposed first and the collection is cleared after the loop, so Children is
        /// not changed while it is being enumerated; used by Dispose and RemoveAll.
        /// </summary>
        private void DisposeList()
        {
            if (SelectionStack != null)
            {
                foreach (UserSearchResultControl U in SelectionStack.Children)
                {
                    U.Dispose();
                }

                SelectionStack.Children.Clear();
            }
        }

        /// <summary>
        /// Disposes every row and drops references to the host objects; IsDisposed reports the
        /// result.
        /// </summary>
        public void Dispose()
        {
            DisposeList();

            _isDisposed = true;
            _dragPanel = null;
            _wizardContainer = null;
            _currentDragItem = null;
            _oldDragIcon = null;
        }

        #endregion



        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        #endregion

        #region Drag and Drop delegates

        /// <summary>
        /// Only rows whose parent is this SelectionStack are tracked, so drags starting elsewhere
        /// can never be deleted by dropping them outside the area.
        /// </summary>
        internal void OnStartDragging(UserSearchResultControl item)
        {
            if (item.Parent is StackPanel && ((StackPanel)item.Parent) == this.SelectionStack)
            {
                _currentDragItem = item;
            }
        }

        /// <summary>
        /// Clears delete mode when a drag ends, including a drag that did not end in OnDrop.
        /// </summary>
        internal void OnFinishDragging(UserSearchResultControl item)
        {
            _currentDragItem = null;
            _tryingToDelete = false;
            _oldDragIcon = null;
        }

        #endregion


        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.ShareProcess));
        }


        #region IWizardControl Members

        /// <summary>
        /// A row with two flags both false is invalid. False is returned only when showMessages is
        /// true; with showMessages false the loop completes and true is returned.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            foreach (UserSearchResultControl U in SelectionStack.Children)
            {
                List<bool> flags = U.GetFlags();
                if (flags.Count == 2 && flags[UserSearchResultControl.ITEM_EDIT_POS] == false && flags[UserSearchResultControl.ITEM_COPY_POS] == false)
                {
                    if (showMessages)
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.ShareProcess_InvalidItems, false);
                        return false;
                    }
                }
            }

            return true;
        }


        public void ApplyToActivity(Activity activity)
        {

        }
        /// <summary>
        /// While the initial load is pending, all four wizard buttons are forced off until
        /// c_GetProcessShareCompleted overrides them again.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
            _wizardContainer.SetUserSearchDefaults(false, false, false, true);

            if (_isLoading)
            {
                _wizardContainer.OverrideButtonStates(false, false, false, false);
            }

            // User-specific search options are used when the application has them; otherwise the
            // general destination options are used.
            if (MainApplication.MainApplicationControl.SearchDestinationSearchOptions != null)
            {
                _wizardContainer.SetUserSearchOptions(MainApplication.MainApplicationControl.SearchDestinationSearchOptions);
            }
            else
            {
                _wizardContainer.SetSearchOptions(MainApplication.MainApplicationControl.DestinationSearchOptions);
            }
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get { return Sourcecode.WebDesigner.Designer.Resources.ShareProcessControl_Title; }
        }

        public string PageHeading
        {
            get { return ""; }
        }

        public double RequiredHeight
        {
            get { return 358; }
        }

        public double RequiredWidth
        {
            get { return 512; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return true; }
        }

        /// <summary>
        /// Navigation and finishing are never blocked here; saving happens through the asynchronous
        /// completion pair below.
        /// </summary>
        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return true;
        }

        public bool ForceAllowBackButton()
        {
            return true;
        }

        public bool TryFinish()
        {
            return true;
        }

        /// <summary>
        /// Always reports the origin; assigned values are ignored.
        /// </summary>
        public Point Location
        {
            get { return new Point(0, 0); }
            set { }
        }

        public void OnClose()
        {
        }


        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public string ContextBrowserHeading
        {
            get { return "Context Browser Heading"; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return _isMinMaxButtonEnabled;
            }
            set
            {
                _isMinMaxButtonEnabled = value;
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public int HelpId
        {
            get
            {
                return 10123;
            }
        }

        /// <summary>
        /// Hit-tests each row by subtracting the offset of its transform to the main page from the
        /// click. E.g. a row at offset (100,40) and a click at (130,55) give (30,15), which is a
        /// hit if the row is wider than 30 and taller than 15; bounds are exclusive.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            foreach (UserSearchResultControl item in SelectionStack.Children)
            {
                MatrixTransform tr = item.TransformToVisual(Page.MainPage) as MatrixTransform;
                Point p = new Point(e.Location.X - tr.Matrix.OffsetX, e.Location.Y - tr.Matrix.OffsetY);
                if (p.X > 0 && p.X < item.ActualWidth && p.Y > 0 && p.Y < item.ActualHeight)
                {
                    item.EnsureSelected();
                    RightClickControl cm = new RightClickControl();
                    cm.SetDeleteEditOnly(false);
                    Popup pop = Page.MainPage.ShowPopup(cm, null, false, e.Location);
                    EventHandler del = null;
                    // Runs once when the menu closes: it unselects the row, closes the popup,
                    // removes the row on Delete, then detaches itself and drops its references.
                    del = delegate
                    {
                        // unsel..
                        item.ResetSelected();
                        pop.IsOpen = false;
                        if (cm.Result == RightClickMenuResults.Delete)
                        {
                            RemoveUser(item);
                            _currentDragItem = null;
                        }
                        cm.Dispose();
                        cm.Closed -= del;
                        cm = null;
                        pop = null;
                        del = null;
                    };
                    cm.Closed += del;
                    // Only the first row that is hit gets a menu.
                    break;
                }
            }
        }

        /// <summary>
        /// Enter moves the wizard forward and Escape cancels it, but only once a container has been
        /// attached.
        /// </summary>
        private void OnKeyPress(Key key)
        {
            if (_wizardContainer != null)
            {
                if (key == Key.Enter)
                {
                    _wizardContainer.InvokeNext();
                }
                else if (key == Key.Escape)
                {
                    _wizardContainer.InvokeCancel();
                }
            }
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }


        #endregion

        /// <summary>
        /// Writes one user element per row, with a name child and a type attribute, under a sharing
        /// root; e.g. label "LBL", name "alice" and both flags give &lt;user
        /// type="both"&gt;&lt;name&gt;LBL:alice&lt;/name&gt;&lt;/user&gt;.
        /// </summary>
        private string GetResultXml()
        {
            var doc = XDocument.Parse("<sharing/>");
            foreach (var control in SelectionStack.Children)
            {
                var container = control as UserSearchResultControl;

                var userElement = new XElement("user");

                userElement.Add(new XElement("name", GetUser(container)));
                userElement.Add(new XAttribute("type", GetShareType(container)));

                doc.Root.Add(userElement);                
            }
            return doc.Root.ToString();            
        }

        /// <summary>
        /// The label is added only when the name has no colon yet, so names loaded as "LBL:alice"
        /// are not prefixed a second time.
        /// </summary>
        private string GetUser(UserSearchResultControl item)
        {
            if (item.DestinationTemplate.Label != string.Empty && !item.DestinationTemplate.Name.Contains(":"))
            {
                return item.DestinationTemplate.Label + ":" + item.DestinationTemplate.Name;
            }
            else
            {
                return item.DestinationTemplate.Name;
            }
        }

        /// <summary>
        /// Reads positions 0 and 1 of the flags directly. It writes "share" and "reuse", never
        /// "edit" or "copy", and an empty string when neither flag is set or the list does not hold
        /// exactly two flags.
        /// </summary>
        private string GetShareType(UserSearchResultControl item)
        {
            var shareType = string.Empty;

            var flags = item.GetFlags();

            if (flags.Count == 2)
            {
                if (flags[0] && flags[1])
                {
                    shareType = "both";                    
                }
                else if (flags[0])
                {
                    shareType = "share";
                }
                else if (flags[1])
                {
                    shareType = "reuse";
                }
            }

            return shareType;
        }

        #region IWizardControl Members

        public bool WaitForAsynchronousIsComplete()
        {
            return true;
        }

        /// <summary>
        /// Disables the page and the wizard buttons, stores the callback for the reply, and sends
        /// the rows as built by GetResultXml.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            ChangeButtonStates(false);
            _wizardContainer.OverrideButtonStates(false, false, false, false);

            _isCompleteFinishedMethod = onFinishedMethod;
            _isCompleteShowMessages = showMessages;

            LoaderAnimation.StartAnimation();

            var shareProcessClient = Page.GetFrameworkInteropSoapClient();
            shareProcessClient.ShareProcessCompleted += c_ShareProcessCompleted;
            shareProcessClient.ShareProcessAsync(_processId, GetResultXml(), MainApplication.MainApplicationControl.QueryString, _shareContext, MainApplication.MainApplicationControl.UserName);
        }

        /// <summary>
        /// Restores the page and wizard buttons before reporting. Errors are shown only if messages
        /// were requested, and the callback gets false on error and true otherwise.
        /// </summary>
        void c_ShareProcessCompleted(object sender, ShareProcessCompletedEventArgs e)
        {
            ChangeButtonStates(true);
            _wizardContainer.ResetButtonStates();
            LoaderAnimation.StopAnimation();
            if (e.Error != null)
            {
                if (_isCompleteShowMessages)
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);

                _isCompleteFinishedMethod(false);

            }
            else
            {
                _isCompleteFinishedMethod(true);
            }
           
        }
        #endregion

        /// <summary>
        /// Sets _isEnabled, which OnDragOver checks; while disabled, DisableRect covers the page
        /// and DragDropArea is drawn at half opacity.
        /// </summary>
        private void ChangeButtonStates(bool isEnabled)
        {

            _isEnabled = isEnabled;

            if (isEnabled)
            {
                DisableRect.Visibility = System.Windows.Visibility.Collapsed;
                DragDropArea.Opacity = 1;
            }
            else
            {
                DisableRect.Visibility = System.Windows.Visibility.Visible;
                DragDropArea.Opacity = .5;

            }

            var okButton = ShareAllButton;
            var cancelButton = ClearAllButton;


            // okButton and cancelButton are only local names for ShareAll and ClearAll; all four
            // bulk buttons get the same state.
            RemoveAllButton.IsEnabled = cancelButton.IsEnabled = okButton.IsEnabled = ReuseAllButton.IsEnabled = isEnabled;

        }

        /// <summary>
        /// Reports the page as ready at once, even while the initial load may still be running.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Clears both flags but keeps the rows, so IsComplete with messages will then fail until
        /// each row has a flag again.
        /// </summary>
        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (UserSearchResultControl item in this.SelectionStack.Children)
            {
                item.SetFlag(UserSearchResultControl.ITEM_EDIT_POS, false);
                item.SetFlag(UserSearchResultControl.ITEM_COPY_POS, false);
            }

        }

        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            DisposeList();

        }

        /// <summary>
        /// Sets only the share flag, leaving each row's copy flag as it was.
        /// </summary>
        private void ShareAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (UserSearchResultControl item in SelectionStack.Children)
            {
                item.SetFlag(UserSearchResultControl.ITEM_EDIT_POS, true);                
            }
        }

        /// <summary>
        /// Sets only the copy flag; after loading, this button is disabled when reuse is not
        /// allowed.
        /// </summary>
        private void ReuseAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (UserSearchResultControl item in SelectionStack.Children)
            {
                item.SetFlag(UserSearchResultControl.ITEM_COPY_POS, true);
            }

        }

        /// <summary>
        /// True when any row with two flags has its copy flag set; an empty list gives false.
        /// </summary>
        public bool IsCopyShared
        {
            get {

                foreach (UserSearchResultControl item in SelectionStack.Children)
                {
                    List<bool> flags = item.GetFlags();
                    if (flags.Count == 2 && flags[UserSearchResultControl.ITEM_COPY_POS] == true)
                    {
                        return true;
                    }
                }                
                
                return false; 
            
            }
        }
        /// <summary>
        /// True when any row with two flags has its edit flag set; an empty list gives false.
        /// </summary>
        public bool IsEditShared
        {
            get
            {

                foreach (UserSearchResultControl item in SelectionStack.Children)
                {
                    List<bool> flags = item.GetFlags();
                    if (flags.Count == 2 && flags[UserSearchResultControl.ITEM_EDIT_POS] == true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

    }
}
