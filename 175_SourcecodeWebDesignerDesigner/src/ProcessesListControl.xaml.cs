/*
 * A dialog that lists processes fetched from the framework SOAP service and lets the user pick one
 * to open. Each fetch is asynchronous: the constructor or Load starts GetProcessesAsync, and
 * c_GetProcessesCompleted parses the XML reply into ProcessListItemControl rows in ProcessesStack.
 * The rows call back into SelectProcess, which keeps one row marked as selected. OK, Enter or a
 * row then go through InvokeLoad, which raises OKClicked only for an openable selection. The type
 * combo, the filter box and the History/Shared/Reuse columns all work on the rows currently in
 * ProcessesStack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using System.Xml.Linq;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ProcessesListControl : UserControl, IDisposable, IContextMenu
    {
        /// <summary>
        /// The designed width of the History column, read after InitializeComponent.
        /// ShowHistoryColumn uses it to restore the History, Shared and Reuse columns after
        /// HideHistoryColumn has set them to zero.
        /// </summary>
        private double _historyColumnWidth;
        public event EventHandler OKClicked;
        public event EventHandler CancelClicked;
        /// <summary>
        /// Which kind of list is fetched; its name is sent to the service as a string. All means
        /// the user may switch between the other three with the combo.
        /// </summary>
        public enum ProcessesTypes
        {
            All,
            Personal,
            Shared,
            Reusable
        }

        /// <summary>
        /// Used when the dialog is limited to one non-personal type: Copy keeps only reusable
        /// entries, Edit only shareable ones, and NotApplicable keeps every entry.
        /// </summary>
        public enum AllowedShareTypes
        {
            NotApplicable,
            Copy,
            Edit
        }

        private ProcessesTypes _selectedProcessType = ProcessesTypes.Personal;
        private AllowedShareTypes _allowedShareType;
        private ProcessesTypes _allowedProcessTypes;


        /// <summary>
        /// With All the dialog starts on Personal and shows the combo. With any single type it
        /// starts on that type and the combo is hidden, so the user cannot leave it. The first
        /// fetch starts here, before the control is loaded.
        /// </summary>
        public ProcessesListControl(ProcessesTypes processTypesToShow, AllowedShareTypes allowedShareType)
        {
            _allowedShareType = allowedShareType;
            _allowedProcessTypes = processTypesToShow;

            if (processTypesToShow == ProcessesTypes.All)
            {
                _selectedProcessType = ProcessesTypes.Personal;
            }
            else
            {
                _selectedProcessType = processTypesToShow;
            }
            InitializeComponent();
            _historyColumnWidth = HistoryColumn.Width.Value;
            Text1.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessesListControl_Text1;
            TextHide1.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessesListControl_Text2;
            TextHide2.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessesListControl_Text3;
            NameHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessesListControl_Text4;
            StatusHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessesListControl_Text5;
            OKButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_OK;
            CancelButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Cancel;

            // The numbers 1, 2 and 3 stored with each item are what ProcessTypeCombo_Selected maps
            // back to a process type.
            ProcessTypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.LoadProcesses_PersonalProcesses, 1);
            ProcessTypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.LoadProcesses_SharedProcesses, 2);
            ProcessTypeCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.LoadProcesses_ReusableProcesses, 3);
            // The combo always shows Personal at first; this matches the starting type only when
            // the dialog was opened with All.
            ProcessTypeCombo.SelectedItemText = Sourcecode.WebDesigner.Designer.Resources.LoadProcesses_PersonalProcesses;
            ProcessTypeCombo.Selected += ProcessTypeCombo_Selected;

            // A failure while creating the client or starting the call is sent to the completion
            // handler as a synthetic error result. That handler then clears the loader and
            // white-out, just as it does for a failed reply.
            try
            {
                var xmlService = Page.GetFrameworkInteropSoapClient();
                xmlService.GetProcessesCompleted += c_GetProcessesCompleted;
                xmlService.GetProcessesAsync(MainApplication.MainApplicationControl.InputData, _selectedProcessType.ToString(), MainApplication.MainApplicationControl.QueryString);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);
                c_GetProcessesCompleted(null, new GetProcessesCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
            if (processTypesToShow != ProcessesTypes.All)
            {
                this.TextHide1.Visibility = System.Windows.Visibility.Collapsed;
                this.ProcessTypeCombo.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Safari gets an extra KeyUp handler on the filter box; passing true means it runs
            // even for events already marked handled.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                this.FilterText1.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }

        public ProcessesTypes SelectedProcessType
        {
            get { return _selectedProcessType; }
        }

        public ProcessesTypes AllowedProcessType
        {
            get { return _allowedProcessTypes; }
        }

        /// <summary>
        /// Clears the rows and the selection and covers the list with the loader and white-out. It
        /// then starts a new fetch for _selectedProcessType, which c_GetProcessesCompleted
        /// finishes.
        /// </summary>
        private void Load()
        {
            ProcessesStack.Children.Clear();
            this._selectedProcess = null;
            this.LoaderAnimation.StartAnimation();
            this.WhiteOut.Visibility = System.Windows.Visibility.Visible;
            try
            {
                var xmlService = Page.GetFrameworkInteropSoapClient();
                xmlService.GetProcessesCompleted += c_GetProcessesCompleted;
                xmlService.GetProcessesAsync(MainApplication.MainApplicationControl.InputData, _selectedProcessType.ToString(), MainApplication.MainApplicationControl.QueryString);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);
                c_GetProcessesCompleted(null, new GetProcessesCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }

        private void ProcessTypeCombo_Selected(object sender, EventArgs e)
        {
            // Values other than 1 to 3 leave the type unchanged, but the list is still reloaded.
            switch ((int)ProcessTypeCombo.SelectedItemData)
            {
                case 1: _selectedProcessType = ProcessesTypes.Personal; break;
                case 2: _selectedProcessType = ProcessesTypes.Shared; break;
                case 3: _selectedProcessType = ProcessesTypes.Reusable; break;
            }

            Load();
        }

        /// <summary>
        /// Runs when a fetch ends, successfully or not. It always removes the loader and white-out
        /// and clears the filter, so every row starts visible. A transport error only shows a
        /// message and returns, which leaves the column layout unchanged.
        /// </summary>
        void c_GetProcessesCompleted(object sender, GetProcessesCompletedEventArgs e)
        {
            this.LoaderAnimation.StopAnimation();
            this.WhiteOut.Visibility = System.Windows.Visibility.Collapsed;

            FilterText1.Text = "";

            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);
                return;
            }
            // An empty or null result adds no rows but still updates the columns and moves focus
            // to the filter box.
            if (!string.IsNullOrEmpty(e.Result))
            {
                XDocument doc = XDocument.Parse(e.Result);
                // The service may report failure as a root element named error or Error instead of
                // a process list.
                if (doc.Root.Name == "error" || doc.Root.Name == "Error")
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadProcesses + "\r\r" + Page.GetErrorMessage(doc), false);
                }
                else
                {
                    foreach (var process in doc.Root.Elements().Where(tmp => tmp.Name == "Process"))
                    {
                        string Status = string.Empty;
                        // Single throws if a Process has no Status element or has more than one.
                        Status = process.Elements().Single(tmp => tmp.Name == "Status").Value;

                        string Name = process.Element("Name").Value;
                        string[] pnames;

                        // A name such as "Folder\Report" gives Folder "Folder" and Filename
                        // "Report". A name without a backslash gives an empty Folder and the whole
                        // name as Filename. For "A\B\C" only A and B are used.
                        if (Name.Contains('\\'))
                        {
                            pnames = Name.Split('\\');
                        }
                        else
                        {
                            pnames = new string[] { Name };
                        }
                        string Folder = pnames.Length > 1 ? pnames[0] : string.Empty;
                        string Filename = pnames.Length > 1 ? pnames[1] : Name;

                        string ShareType;
                        // Personal entries carry explicit Reuse and Share flags. Shared and
                        // reusable entries instead carry a ShareType string from which both flags
                        // are derived.
                        if (_selectedProcessType != ProcessesTypes.Personal)
                        {
                            ShareType = process.Element("ShareType").Value;
                        }
                        else
                        {
                            ShareType = string.Empty;
                        }
                        bool Reuse;
                        if (_selectedProcessType != ProcessesTypes.Personal)
                        {
                            // Example: ShareType "copy" or "reuse" gives Reuse true. ShareType
                            // "edit" or "share" gives Share true. Any other value leaves both
                            // false.
                            Reuse = ShareType == "copy" || ShareType == "reuse";
                        }
                        else
                        {
                            Reuse = bool.Parse(process.Element("Reuse").Value);
                        }
                        bool Share;
                        if (_selectedProcessType != ProcessesTypes.Personal)
                        {
                            Share = ShareType == "edit" || ShareType == "share";
                        }
                        else
                        {
                            Share = bool.Parse(process.Element("Share").Value);
                        }
                        bool History;
                        // History is optional in the XML and counts as false when it is missing.
                        if (process.Element("History") != null)
                        {
                            History = bool.Parse(process.Element("History").Value);
                        }
                        else
                        {
                            History = false;
                        }
                        // A row is added if the Personal list is shown, or if the dialog allows
                        // All, or if the entry fits _allowedShareType. Example: a dialog opened
                        // with Shared and Copy, given an entry with ShareType "edit", has Reuse
                        // false and Share true, so that entry is skipped.
                        if (_selectedProcessType == ProcessesTypes.Personal ||
                            _allowedProcessTypes == ProcessesTypes.All ||
                                (_allowedProcessTypes != ProcessesTypes.All && ((Reuse && _allowedShareType == AllowedShareTypes.Copy) ||
                                  (Share && _allowedShareType == AllowedShareTypes.Edit) ||
                                        (_allowedShareType == AllowedShareTypes.NotApplicable))
                                )
                            )
                        {
                            // Id must be present exactly once, and Shared, Locked, LockedBy and
                            // LockedByFullName must exist, or parsing throws. ShareContext is
                            // optional and defaults to empty.
                            var pli = new ProcessListItemControl(this,
                                int.Parse(process.Elements().Single(tmp => tmp.Name == "Id").Value),
                                Folder, Filename,
                                process.Element("Status").Value,
                                int.Parse(process.Element("Shared").Value),
                                bool.Parse(process.Element("Locked").Value),
                                process.Element("LockedBy").Value,
                                process.Element("LockedByFullName").Value,
                                Share, Reuse, History, process.Element("ShareContext") == null ? string.Empty : process.Element("ShareContext").Value);
                            // Entries pending approval are still listed but dimmed and disabled,
                            // so they cannot be chosen.
                            if (Status.Equals("Pending Approval", StringComparison.OrdinalIgnoreCase))
                            {
                                pli.IsEnabled = false;
                                pli.Opacity = 0.5;
                            }
                            this.ProcessesStack.Children.Add(pli);
                        }
                    }
                }
            }

            // The History, Shared and Reuse columns appear only for the Personal list.
            if (_selectedProcessType == ProcessesTypes.Personal)
            {
                ShowHistoryColumn();
            }
            else
            {
                HideHistoryColumn();
            }
            this.FilterText1.Focus();
        }

        /// <summary>
        /// All three columns get the stored History width. Rows are adjusted with
        /// FixHistoryColumnWidth only when there are more than 11 of them.
        /// </summary>
        private void ShowHistoryColumn()
        {
            HistoryColumn.Width = new GridLength(this._historyColumnWidth);
            this.HistoryRect1.Visibility = System.Windows.Visibility.Visible;
            this.HistoryRect2.Visibility = System.Windows.Visibility.Visible;
            this.HistoryHeading.Visibility = System.Windows.Visibility.Visible;

            SharedColumn.Width = new GridLength(this._historyColumnWidth);
            this.SharedRect1.Visibility = System.Windows.Visibility.Visible;
            this.SharedRect2.Visibility = System.Windows.Visibility.Visible;
            this.SharedHeading.Visibility = System.Windows.Visibility.Visible;

            ReuseColumn.Width = new GridLength(this._historyColumnWidth);
            this.ReuseRect1.Visibility = System.Windows.Visibility.Visible;
            this.ReuseRect2.Visibility = System.Windows.Visibility.Visible;
            this.ReuseHeading.Visibility = System.Windows.Visibility.Visible;

            if (this.ProcessesStack.Children.Count > 11)
            {
                foreach (var o in this.ProcessesStack.Children)
                {
                    ((ProcessListItemControl)o).FixHistoryColumnWidth();
                }
            }
        }

        /// <summary>
        /// Sets the three columns to zero width and hides their headers. Each row is told to hide
        /// its matching cells so the row matches the header.
        /// </summary>
        private void HideHistoryColumn()
        {
            HistoryColumn.Width = new GridLength(0);
            this.HistoryRect1.Visibility = System.Windows.Visibility.Collapsed;
            this.HistoryRect2.Visibility = System.Windows.Visibility.Collapsed;
            this.HistoryHeading.Visibility = System.Windows.Visibility.Collapsed;

            SharedColumn.Width = new GridLength(0);
            this.SharedRect1.Visibility = System.Windows.Visibility.Collapsed;
            this.SharedRect2.Visibility = System.Windows.Visibility.Collapsed;
            this.SharedHeading.Visibility = System.Windows.Visibility.Collapsed;

            ReuseColumn.Width = new GridLength(0);
            this.ReuseRect1.Visibility = System.Windows.Visibility.Collapsed;
            this.ReuseRect2.Visibility = System.Windows.Visibility.Collapsed;
            this.ReuseHeading.Visibility = System.Windows.Visibility.Collapsed;
            foreach (var o in this.ProcessesStack.Children)
            {
                ((ProcessListItemControl)o).HideinapplicableColumns();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            InvokeLoad();
        }

        public ProcessListItemControl SelectedProcess
        {
            get { return this._selectedProcess; }
        }

        private ProcessListItemControl _selectedProcess;
        /// <summary>
        /// Keeps a single selection: the given row is marked selected and every other row is
        /// cleared. Passing null clears them all.
        /// </summary>
        internal void SelectProcess(ProcessListItemControl process)
        {
            this._selectedProcess = process;
            foreach (var ctrl in this.ProcessesStack.Children)
            {
                var c = (ProcessListItemControl)ctrl;
                if (c == process)
                {
                    c.IsSelected = true;
                }
                else
                {
                    c.IsSelected = false;
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The constructor has already started the fetch; this only shows the busy state and gives
        /// focus to the filter box.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoaderAnimation.StartAnimation();
            this.WhiteOut.Visibility = System.Windows.Visibility.Visible;
            this.FilterText1.Focus();
        }

        /// <summary>
        /// Only the OK and Cancel buttons are disabled; the rows, combo and keyboard shortcuts stay
        /// active.
        /// </summary>
        internal void Disable()
        {
            OKButton.IsEnabled = false;
            CancelButton.IsEnabled = false;
        }

        /// <summary>
        /// Case-insensitive substring match on the shown name: "rep" matches "Monthly Report". An
        /// empty filter shows every row. Hidden rows stay in ProcessesStack and keep their
        /// selection.
        /// </summary>
        private void FilterText1_TextChanged(object sender, TextChangedEventArgs e)
        {
            foreach (var o in ProcessesStack.Children)
            {
                var b = (ProcessListItemControl)o;
                if (b.ProcessName.Text.ToLower().Contains(FilterText1.Text.ToLower()))
                {
                    b.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    b.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.LoadProcess));
        }

        /// <summary>
        /// The KeyDown handlers below all route here: Enter acts like OK and Escape like Cancel.
        /// Both are called with null sender and arguments.
        /// </summary>
        private void OnKeyPress(Key key)
        {

            if (key == Key.Enter)
            {
                this.OKButton_Click(null, null);
            }
            else if (key == Key.Escape)
            {
                this.CancelButton_Click(null, null);
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }

        private void ProcessTypeCombo_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }

        private void InfoButton_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }

        private void FilterText1_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }

        private void OKButton_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }

        private void CancelButton_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyPress(e.Key);
        }

        /// <summary>
        /// Passes the event to each row in order and stops at the first row that marks it handled.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            foreach (var o in this.ProcessesStack.Children)
            {
                ((ProcessListItemControl)o).OnContextMenu(e);
                if (e.Handled)
                {
                    return;
                }
            }
        }

        internal void ReloadProcessesList()
        {
            Load();
        }

        /// <summary>
        /// Does nothing when no row is selected or no one has subscribed to OKClicked. If the
        /// selected row cannot be opened, a message naming LockedBy is shown. Otherwise the list is
        /// whited out before OKClicked is raised; DoWhiteOut can remove it again.
        /// </summary>
        internal void InvokeLoad()
        {
            if (this._selectedProcess != null)
            {
                if (this._selectedProcess.AllowOpen)
                {
                    if (OKClicked != null)
                    {
                        this.WhiteOut.Visibility = System.Windows.Visibility.Visible;
                        OKClicked(this, EventArgs.Empty);
                    }
                }
                else
                {
                    Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadLockedProcesses, this._selectedProcess.LockedBy), false);
                }
            }
        }

        internal void DoWhiteOut(bool whiteout)
        {
            this.WhiteOut.Visibility = whiteout ? Visibility.Visible : Visibility.Collapsed;
        }
    }

}
