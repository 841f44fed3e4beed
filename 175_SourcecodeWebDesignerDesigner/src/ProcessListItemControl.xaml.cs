/*
 * Shows one process as a selectable row inside a ProcessesListControl, which owns selection,
 * reloading, loading and the white-out overlay. The constructor fixes, from the lock, status and
 * share flags passed in, whether the process may be opened, what status text is shown and which
 * share and detail icons appear. A left click selects the row, and a second click within 300 ms
 * asks the parent to load it. A right click inside the row's bounds opens a context menu popup.
 * The History link opens a wizard whose result sets HistoryId before a load, and the share labels
 * open a sharing wizard that updates them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Browser;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Controls.Primitives;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ProcessListItemControl : UserControl, IDisposable, IContextMenu
    {
        private int _id;
        /// <summary>
        /// Raw share value from the caller, exposed unchanged through Shared and not used by the
        /// icon or share-type logic here.
        /// </summary>
        private int _shared;
        private bool _allowOpen;
        private ProcessesListControl _parentControl;
        private string _lockedBy;
        private bool _isLocked;
        private string _project;
        private bool _copyShared;
        private bool _editShared;
        private string _shareContext;
        private bool _isSelected;
        /// <summary>
        /// TickCount of the previous left press, used to detect a double click; it starts at 0 so
        /// the first press is compared against system start.
        /// </summary>
        private int _previousMouseLeftDownStamp = 0;
        private Popup _rightClickPopup;
        private RightClickControl _rightClickControl;

        #region HistoryStuff
        private Popup _historyPopup;
        private WizardContainer _historyWizard;
        private ProcessHistoryControl _historyControl;
        /// <summary>
        /// Version chosen in the history dialog; null means the current version.
        /// </summary>
        private int? _selectedHistoryId;
        #endregion
        private ShareProcessControl _shareProcessControl;
        #region Constructors
        /// <summary>
        /// Everything the row shows is fixed here from the arguments and the parent's selected and
        /// allowed process types; only the share labels change later, through ShowSharing.
        /// </summary>
        public ProcessListItemControl(ProcessesListControl parent, int id, string project, string name, string status, int shared, bool isLocked, string lockedBy, string lockedByFullName, bool editShared, bool copyShared, bool hasHistory, string shareContext)
        {
            _shareContext = shareContext;
            _project = project;
            _isLocked = isLocked;
            _copyShared = copyShared;
            _editShared = editShared;
            _lockedBy = lockedBy;
            _parentControl = parent;
            _id = id;
            _shared = shared;
            // The row may be opened when it is unlocked or locked by the signed-in user. The name
            // comparison ignores case, and it runs only when isLocked is true, so lockedBy is read
            // only for locked processes.
            _allowOpen = !isLocked || lockedBy.Equals(MainApplication.MainApplicationControl.UserName, StringComparison.OrdinalIgnoreCase);
            InitializeComponent();
            History.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessListItem_History;
            if (!hasHistory)
            {
                History.Visibility = Visibility.Collapsed;
            }
            ProcessName.Text = name;
            // Saved and Deployed become the locked text when isLocked is true; see GetStatus.
            ProcessStatus.Text = GetStatus(status, isLocked);
            // default settings for all process types
            Reuse.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessListItem_IsSharedYes;
            IsShared.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessListItem_IsSharedYes;
            IsShared.Visibility = Visibility.Collapsed;
            Reuse.Visibility = Visibility.Collapsed;
            // PERSONAL PROCESS TYPE With OPTIONS
            if (_parentControl.SelectedProcessType == ProcessesListControl.ProcessesTypes.Personal)
            {
                // CHECK SETTINGS
                if (_parentControl.AllowedProcessType == ProcessesListControl.ProcessesTypes.Personal)
                {
                    // ALLOWED TYPE = PERSONAL -> we show only editable icon 
                    ShareIcon.Content = new Designer.ProcessStatusIcons.PersonalIcon();
                }
                else
                {
                    // ALLOWED = SHARED OR REUSABLE -> we show both
                    ShareIcon.Content = new Designer.ProcessStatusIcons.CopyShareIcon();
                }
                // Within the Personal view, each label appears only for the flag that is set, so a
                // process with both flags shows both labels.
                if (_editShared)
                {
                    IsShared.Visibility = Visibility.Visible;
                }
                if (_copyShared)
                {
                    Reuse.Visibility = Visibility.Visible;
                }
            }
            #region not personal process type
            // NOT PERSONAL PROCESS TYPE
            else if (_copyShared)
            {
                // Outside the Personal view copy-sharing takes priority: a process with both flags
                // gets the copy-share icon, and one with neither flag keeps the icon from the
                // XAML.
                ShareIcon.Content = new Designer.ProcessStatusIcons.CopyShareIcon();
            }
            else if (_editShared)
            {
                ShareIcon.Content = new Designer.ProcessStatusIcons.PersonalIcon();
            }
            #endregion

            #region if is locked
            if (isLocked)
            {
                // For example, a locked Saved process shows the locked status text followed by the
                // lock-details text formatted with the holder's full name.
                ProcessStatus.Text += " " + string.Format(Sourcecode.WebDesigner.Designer.Resources.ProcessListControl_LockDetails, lockedByFullName);
                DetailsIcon.Content = new Sourcecode.WebDesigner.Designer.ProcessStatusIcons.LockedIcon();
            }
            else
            {
                // Any status other than these three leaves DetailsIcon as the XAML defines it.
                switch (status)
                {
                    case "Saved":
                        DetailsIcon.Content = new Sourcecode.WebDesigner.Designer.ProcessStatusIcons.SavedIcon();
                        break;
                    case "Deployed":
                        DetailsIcon.Content = new Sourcecode.WebDesigner.Designer.ProcessStatusIcons.DeployedIcon();
                        break;
                    case "Pending Approval":
                        DetailsIcon.Content = new Sourcecode.WebDesigner.Designer.ProcessStatusIcons.ApprovalIcon();
                        break;
                }
            } 
            #endregion

            // The tooltip uses the same project\name path that the history dialog receives.
            ToolTipService.SetToolTip(this, project + "\\" + name);

            // Right click on Safari is not possible due to particular
            // implementation of right click in SilverLight.
            // In order to disable default context menu, we listen to
            // the RightMouseDown event and set EventArgs.Handled to true.
            // When the context menu AppendChild tries to show the MVC menu,
            // the flag will be checked (e.Handled) and no default menu will be shown.
            if (HtmlPage.BrowserInformation.ProductName != "MSIE")
            {
                // Marking right-button presses handled outside MSIE lets OnContextMenu run without
                // the browser's default menu appearing.
                LayoutRoot.MouseRightButtonDown += (s, e) => e.Handled = true;
            }
        } 
        #endregion

        internal bool AllowOpen { get { return _allowOpen; } }
        internal string LockedBy { get { return _lockedBy; } }

        /// <summary>
        /// Saved and Deployed map to the locked text when locked, and Pending Approval ignores the
        /// lock. Any other status, including one not in the resources, is shown exactly as
        /// received.
        /// </summary>
        private string GetStatus(string status, bool isLocked)
        {
            switch (status)
            {
                case "Saved":
                    if (isLocked)
                        return Sourcecode.WebDesigner.Designer.Resources.ProcessState_Locked;
                    return Sourcecode.WebDesigner.Designer.Resources.ProcessState_Saved;
                case "Deployed":
                    if (isLocked)
                    return Sourcecode.WebDesigner.Designer.Resources.ProcessState_Locked;
                    return Sourcecode.WebDesigner.Designer.Resources.ProcessState_Deployed;
                case "Pending Approval":
                    return Sourcecode.WebDesigner.Designer.Resources.ProcessState_PendingApproval;
                default:
                    return status;
            }
        }


        #region Mouse effects
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // A selected row keeps its selection look, so hover animations are skipped while it is
            // selected.
            if (!_isSelected)
            {
                MouseEnterAnimation.Begin();
            }
        } 
        #endregion

        public int Shared { get { return _shared; } }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                // Skipped while selected for the same reason as the enter animation.
                MouseLeaveAnimation.Begin();
            }
        } 


        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting the value it already has does nothing, so no animation replays on
                // repeated selection.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    SelectionRectangle.Visibility = _isSelected ? Visibility.Visible : Visibility.Collapsed;
                    if (!_isSelected)
                    {
                        // On deselection the leave animation clears any hover highlight that was
                        // suppressed while the row was selected.
                        MouseLeaveAnimation.Begin();
                    }
                }
            }
        }


        public int ID { get { return _id; } }

        /// <summary>
        /// Read after the history dialog's InvokeLoad to decide which version to open; null asks
        /// for the current one.
        /// </summary>
        public int? HistoryId { get { return _selectedHistoryId; } }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selection happens before the load check, so the parent loads the row that was just
            // clicked.
            _parentControl.SelectProcess(this);
            // The unchecked uint cast keeps the difference correct when TickCount wraps around.
            // For example, a previous stamp of 1000 and a current count of 1250 give 250, which is
            // below 300, so the row loads. A negative difference becomes a very large unsigned
            // value and is never treated as a double click.
            if (unchecked((uint)(Environment.TickCount - _previousMouseLeftDownStamp)) < 300)
            {
                _parentControl.InvokeLoad();
            }
            // The stamp is updated on every press, so a third quick press also counts as a double
            // click with the second and loads again.
            _previousMouseLeftDownStamp = Environment.TickCount;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Decides which sharing modes apply to this process. In the Personal view the result
        /// depends on the share flags and the parent's allowed type; in other views only the flags
        /// matter, and copy wins over editable.
        /// </summary>
        internal ProcessShareTypes GetShareType()
        {
            // in personal we have allowed process type
            if (_parentControl.SelectedProcessType == ProcessesListControl.ProcessesTypes.Personal)
            {
                if (_copyShared && _editShared)
                {
                    if (_parentControl.AllowedProcessType == ProcessesListControl.ProcessesTypes.Personal)
                    {
                        // This branch runs only when the selected type is Personal, so the switch
                        // reaches the Personal case and returns Both.
                        switch (_parentControl.SelectedProcessType)
                        {
                            case ProcessesListControl.ProcessesTypes.All: // All processes
                                return ProcessShareTypes.Both;
                            case ProcessesListControl.ProcessesTypes.Personal:
                                return ProcessShareTypes.Both;
                            case ProcessesListControl.ProcessesTypes.Shared: // -> Allow editable-shared (2)
                                return ProcessShareTypes.Editable;
                            case ProcessesListControl.ProcessesTypes.Reusable: // -> Allow copy-shared (1)
                                return ProcessShareTypes.Copy;
                        }
                    }
                    else
                    {
                        // With both flags set but an allowed type other than Personal, only
                        // copy-sharing is reported.
                        return ProcessShareTypes.Copy;
                    }
                }
                else if (_copyShared)
                {
                    return ProcessShareTypes.Copy;
                }
                else if (_editShared)
                {
                    return ProcessShareTypes.Editable;
                }
            }
            // in shared to reusable we don't have dependency
            else
            {
                if (_copyShared)
                {
                    return ProcessShareTypes.Copy;
                }
                else if (_editShared)
                {
                    return ProcessShareTypes.Editable;
                }
                else
                {
                    return ProcessShareTypes.None;
                }

            }
            // Reached in the Personal view when neither share flag is set.
            return ProcessShareTypes.None;
        }


        internal bool AllowUnlock
        {
            get
            {
                // Because && binds tighter than ||, this reads as two alternatives. In the
                // Personal view, any locked process that is not the one open in the main
                // application can be unlocked, whoever holds the lock. In other views the lock
                // must also be held by the current user, compared without regard to case.
                if (_parentControl.SelectedProcessType == ProcessesListControl.ProcessesTypes.Personal && _isLocked && MainApplication.MainApplicationControl.Process.ID != this.ID ||
                    (_parentControl.SelectedProcessType != ProcessesListControl.ProcessesTypes.Personal && _isLocked && MainApplication.MainApplicationControl.Process.ID != this.ID && _lockedBy.Equals(MainApplication.MainApplicationControl.UserName, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Receives every context-menu request and reacts only when the click point lies inside
        /// this row. The row's top-left corner in page coordinates comes from the transform's
        /// offsets. For example, with offset (10, 200), height 30 and a click at Y 215, the
        /// vertical test passes.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            try
            {
                // Get the top left corner of the control within the entire page area.
                var transform = this.TransformToVisual(Page.MainPage) as System.Windows.Media.MatrixTransform;
                if (transform.Matrix.OffsetY < e.Location.Y)
                { // Controlling the vertical offset
                    if (transform.Matrix.OffsetY + this.Height > e.Location.Y)
                    {
                        if (transform.Matrix.OffsetX < e.Location.X)
                        { // Controlling the horizontal offset
                            if (transform.Matrix.OffsetX + this.ActualWidth > e.Location.X)
                            {
                                // Now the cursor is inside of the borders of the current process item
                                e.Handled = true;
                                _parentControl.SelectProcess(this);
                                _rightClickControl = new RightClickControl();
                                _rightClickControl.Closed += rcc_Closed;
                                _rightClickControl.SetProcessListMenu(this);
                                // Setting Handled and selecting the row before showing the menu
                                // means the menu always acts on this process.
                                _rightClickPopup = Page.MainPage.ShowPopup(_rightClickControl, null, false, e.Location);
                            }
                        }
                    }
                }
            }
            catch
            {
                // continue
            }
        }

        private void rcc_Closed(object sender, EventArgs e)
        {
            // The handler is removed before the popup closes, so a later menu instance does not
            // call it again.
            _rightClickControl.Closed -= rcc_Closed;
            _rightClickPopup.IsOpen = false;
        }

        #region ProcessList handling stuff
        /// <summary>
        /// Reloads the processes list.
        /// </summary>
        internal void ReloadProcessesList()
        {
            _parentControl.ReloadProcessesList();
        }
        #endregion

        #region History stuff
        private void History_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The list is whited out while the modal history wizard is open, and the closed
            // handler turns it back off.
            _parentControl.DoWhiteOut(true);
            _historyWizard = new WizardContainer();
            _historyControl = new ProcessHistoryControl(_project + "\\" + ProcessName.Text, _id);
            _historyWizard.AddPage(_historyControl);
            // Waiting for the page to initialize before ShowPopup means the wizard is displayed
            // with its page ready.
            _historyWizard.WaitForPagesToInitialize();
            _historyPopup = Page.MainPage.ShowPopup(_historyWizard, null, true);
            _historyWizard.Closed += _historyWizard_Closed;
        }

        void _historyWizard_Closed(object sender, EventArgs e)
        {
            _historyWizard.Closed -= _historyWizard_Closed;
            _parentControl.DoWhiteOut(false);
            _historyPopup.IsOpen = false;
            // Only a finished wizard changes the chosen version and triggers a load; a cancelled
            // one leaves HistoryId as it was.
            if (_historyWizard.Finished)
            {
                if (_historyControl.SelectedItemIsCurrent)
                {
                    _selectedHistoryId = null;
                }
                else
                {
                    _selectedHistoryId = _historyControl.SelectedHistoryId;
                }
                // InvokeLoad runs after _selectedHistoryId is set, so the load reads the new
                // HistoryId.
                _parentControl.InvokeLoad();
            }
            // The references are cleared so that the next click on History builds a new wizard.
            _historyPopup = null;
            _historyWizard = null;
            _historyControl = null;
        } 
        #endregion
        // Because all different screen resolutions we have to mofiy the width of the columns according to the browser size.
        internal void FixHistoryColumnWidth()
        {
            // Each call subtracts another 19 from the current width, for example 100 becomes 81
            // and then 62, so it should run once per row.
            HistoryColumn.Width = new System.Windows.GridLength(HistoryColumn.Width.Value - 19);
        }

        /// <summary>
        /// Zero-width columns take no space, and collapsing the matching elements also stops their
        /// click handlers from being reached.
        /// </summary>
        internal void HideinapplicableColumns()
        {
            // Hide or remove all columns that are inapplicable for specific process types.
            HistoryColumn.Width = new System.Windows.GridLength(0);
            History.Visibility = Visibility.Collapsed;
            SharedColumn.Width = new System.Windows.GridLength(0);
            IsShared.Visibility = Visibility.Collapsed;
            ReuseColumn.Width = new System.Windows.GridLength(0);
            Reuse.Visibility = Visibility.Collapsed;
        }

        #region sharing
        private void ShowSharing()
        {
            // show pop up wizard
            WizardContainer popContainer = new WizardContainer();

            // The sharing wizard reuses the save-process icon.
            popContainer.SetIcon(new SaveProcessIcon());

            // The dialog receives this process's id and the share context given to the
            // constructor.
            _shareProcessControl = new ShareProcessControl(this._id, _shareContext);
            popContainer.AddPage(_shareProcessControl);
            var popup = Page.MainPage.ShowPopup(popContainer, null, true, false);
            popContainer.CheckButtons();
            // The wizard is given the popup's drag panel so the dialog can be moved.
            var dragPanel = Page.MainPage.GetPopupDragPanel(popup);
            popContainer.SetDragPanel(dragPanel);

            // The variable is set to null before the lambda is assigned so the lambda can refer to
            // itself and unsubscribe when it runs.
            EventHandler closedDel = null;
            closedDel = (a, b) =>
            {
                if (popContainer.Finished)
                {
                    // On a finished dialog both labels are hidden first and then shown again from
                    // the dialog's result, so a flag the user cleared disappears.
                    IsShared.Visibility = Visibility.Collapsed;
                    Reuse.Visibility = Visibility.Collapsed;
                    if (_shareProcessControl.IsEditShared)
                    {
                        IsShared.Visibility = Visibility.Visible;
                    }
                    if (_shareProcessControl.IsCopyShared)
                    {
                        Reuse.Visibility = Visibility.Visible;
                    }
                }
                // SharePopup_Closed is attached before IsOpen is set to false, so it catches this
                // close and detaches itself.
                popup.Closed += SharePopup_Closed;
                popContainer.Dispose();
                popup.IsOpen = false;
                // Clearing Child releases the disposed wizard from the popup.
                popup.Child = null;
                popContainer.Closed -= closedDel;
                closedDel = null;
                popContainer = null;
                popup = null;
            };
            popContainer.Closed += closedDel;
        }

        /// <summary>
        /// Only unsubscribes itself, so the popup keeps no handler after it closes.
        /// </summary>
        void SharePopup_Closed(object sender, EventArgs e)
        {
            (sender as Popup).Closed -= SharePopup_Closed;
        }
        #endregion


        private void IsShared_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both share labels open the same sharing dialog; see Reuse_MouseLeftButtonUp.
            ShowSharing();
        }

        private void Reuse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowSharing();
        }
    }
}
