/*
 * Shows a wizard page that lists process start rights as rows under localized column headings, and
 * keeps track of which rows are added, changed or deleted. Initialize stores the saved rights XML
 * and, on its first call, starts the loader and asks the server for the current rights.
 * syncServerRights merges the server rights with the locally pending changes and deletions,
 * rebuilds the sorted rows and then invokes the host callback set through
 * NotifyHostWhenInitialized. Rows are added or removed by drag and drop, using flags shared by
 * OnStartDragging, OnDragOver, OnDragLeave and OnDrop, or removed with the remove buttons.
 * GetResultXml emits every row followed by the queued deletions that no current row cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.ActivityPopupIcons;
using System.Text;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer.Loaders;

namespace SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights
{
    public partial class ProcessRightsControl : UserControl,IDisposable, IDragDrop, IWizardControl, IPlugin
    {
        #region Variables
        /// <summary>
        /// Set to true at the start of each OnDragOver and cleared only when the hovered
        /// destination duplicates an existing row; OnDragLeave swaps in the delete icon only while
        /// it is true.
        /// </summary>
        bool _replaceDragIcon = true;
        // A pointer to the wizard container the process rights wizard is inside. 
        WizardContainer _wizardContainer;
        /// <summary>
        /// Backing field for IsMinMaxButtonEnabled; it is read and written only through that
        /// property.
        /// </summary>
        bool _isMinMaxButtonEnabled;
        public bool IsMinMaxButtonEnabled
        {
            get { return _isMinMaxButtonEnabled; }
            set { _isMinMaxButtonEnabled = value; }
        }
        /// <summary>
        /// Set by OnStartDragging when one of this list's rows starts being dragged, and cleared by
        /// OnDrop; while it is set, hovering outside the scroll viewer turns the drag into a
        /// removal.
        /// </summary>
        bool _tryingToDelete;
        /// <summary>
        /// Rebuilt on every server sync from _objectData, holding the locally saved start rights
        /// together with their action attributes.
        /// </summary>
        XDocument _xDocRightsLocal = null;

        /// <summary>
        /// Row being dragged out of the list; while it is non-null, OnDragOver keeps accepting the
        /// drop outside the scroll viewer so that OnDrop can delete the row.
        /// </summary>
        UserSearchResultControl _currentDragItem = null;

        /// <summary>
        /// Drag icon that was showing before the delete icon replaced it; OnDragOver restores it
        /// when the pointer comes back over the list.
        /// </summary>
        UserControl _oldDragUserControl = null;
        /// <summary>
        /// True once the delete icon has been swapped in, telling the next OnDragOver inside the
        /// list to put back _oldDragUserControl.
        /// </summary>
        bool _mustUpdateDragIcon = false;
        string processName = string.Empty;
        string _xmlData = string.Empty;
        /// <summary>
        /// XML with a StartRights root that syncServerRights parses when the server answers; it is
        /// read at that moment, so the value set by the latest Initialize call wins.
        /// </summary>
        string _objectData = string.Empty;

        /// <summary>
        /// Set when a row of this list is dragged outside the viewer, so the next OnDrop removes
        /// the matching row instead of adding the dragged destination.
        /// </summary>
        bool _deleteOnDrop = false;
        /// <summary>
        /// Guards Initialize so that only one server fetch runs at a time; syncServerRights clears
        /// it when the answer arrives.
        /// </summary>
        bool loaded = false;
        /// <summary>
        /// Lower-cased destination keys already queued in sbDeletedRights, used by the sync and the
        /// remove buttons to avoid queuing the same key twice.
        /// </summary>
        List<string> DeletedItems = new List<string>();
        #endregion

        /// <summary>
        /// Applies localized texts to the buttons and headings, then sizes the control from the
        /// required size, e.g. 290 + 4 = 294 high and 534 - 8 = 526 wide.
        /// </summary>
        public ProcessRightsControl()
        {
            InitializeComponent();
            RemoveButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DeleteIcon14(), General.Resources.Button_Remove);
            RemoveAllButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DeleteAllIcon14(), General.Resources.Button_RemoveAll);
            MainFrame.Text = General.Resources.ProcessStartRights_Text1;
            Name.Text = General.Resources.ProcessStartRights_Text2;
            Type.Text = General.Resources.ProcessStartRights_Text3;
            Start.Text = General.Resources.ProcessStartRights_Text4;
            View.Text = General.Resources.ProcessStartRights_Text5;
            ViewParticipate.Text = General.Resources.ProcessStartRights_Text6;
            Admin.Text = General.Resources.ProcessStartRights_Text7;
            this.Height = this.RequiredHeight + 4;
            this.Width = this.RequiredWidth - 8;
        }
        #region IDisposable
        private bool _isDisposed;
        public bool IsDisposed { get { return _isDisposed; } }
        /// <summary>
        /// Only marks the control as disposed and drops the wizard container and drag panel
        /// references; the rows and the pending deletions are left as they are.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _wizardContainer = null;
            _dragDropPanel = null;
        }
        #endregion

        #region Dragging

        /// <summary>
        /// Called when a row begins to be dragged; resets the icon-restore flag so that a fresh
        /// drag starts with the original icon.
        /// </summary>
        internal void OnStartDragging(UserSearchResultControl item)
        {
            _tryingToDelete = true;
            _mustUpdateDragIcon = false;
            _currentDragItem = item;
        }
        #endregion

        #region IDragDrop members
        /// <summary>
        /// Returning this makes the control the drop target, and returning null rejects the drop.
        /// Inside the scroll viewer a DestinationTemplate is accepted unless it duplicates a row.
        /// Outside the viewer, a drag of one of this list's rows switches to the delete icon and is
        /// still accepted, so the drop lands here and deletes the row.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            _replaceDragIcon = true;
            if (dragData is DestinationTemplate)
            {
                // The position is taken relative to the scroll viewer and tested with strict
                // bounds, so a point exactly on an edge counts as outside.
                Point currentPosition = e.GetPosition(this.ScrollViewer);
                if (currentPosition.X > 0 && currentPosition.X < this.ScrollViewer.ActualWidth && currentPosition.Y > 0 && currentPosition.Y < this.ScrollViewer.ActualHeight)
                {
                    // On the first hover the current icon is remembered; on a later hover after
                    // the delete icon was shown, the remembered icon is put back and forgotten.
                    if (_oldDragUserControl == null)
                    {
                        _oldDragUserControl = MainPage.CurrentDragIcon;
                    }
                    else
                    {
                        if (_mustUpdateDragIcon)
                        {
                            MainPage.ReplaceDragDropIcon(_oldDragUserControl, true);
                            _oldDragUserControl = null;
                        }
                    }
                    _mustUpdateDragIcon = false;
                    if (dragData is DestinationTemplate)
                    {
                        DestinationTemplate destinationTemplate = dragData as DestinationTemplate;
                        foreach (ProcessRightsItemControl child in ItemsStack.Children)
                        {
                            // Duplicates are compared case-insensitively on Name, Type and Label
                            // only; e.g. dragging Name "Sales", Type "Group" onto a row holding
                            // "sales", "group" with the same label is rejected.
                            if (child.DestinationTemplate.Name.ToLower() == destinationTemplate.Name.ToLower() && child.DestinationTemplate.Type.ToLower() == destinationTemplate.Type.ToLower() && child.DestinationTemplate.Label.ToLower() == destinationTemplate.Label.ToLower())
                            {
                                _replaceDragIcon = false;
                                return null; // dont accept the drop if all values are same
                            }
                        }
                        return this;
                    }
                }
                else
                {
                    if (dragData is DestinationTemplate)
                    {
                        if (_tryingToDelete)
                        {
                            // The check keeps the remembered icon from being overwritten by a
                            // delete icon that is already showing.
                            if (!(MainPage.CurrentDragIcon is DeleteActivityIcon))
                            {
                                _deleteOnDrop = true;
                                _oldDragUserControl = MainPage.CurrentDragIcon;
                                MainPage.ReplaceDragDropIcon(new DeleteActivityIcon(), true);
                                _mustUpdateDragIcon = true;
                            }
                        }
                        // Outside the list, a destination dragged in from the user search is
                        // rejected; only a row from this list being dragged out is accepted.
                        if (_currentDragItem != null)
                        {
                            return this;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Leaving the control while one of its own rows is dragged shows the delete icon, unless
        /// the last hover was rejected as a duplicate; this does not set _deleteOnDrop.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            if (_replaceDragIcon)
            {
                if (_tryingToDelete)
                {

                    MainPage.ReplaceDragDropIcon(new DeleteActivityIcon(), true);
                    _mustUpdateDragIcon = true;
                }
            }
        }
        /// <summary>
        /// Both drag flags are cleared first, whichever branch runs. In delete mode the first row
        /// whose Name, Resolver, Label, Email and Type match exactly, with case respected unlike
        /// OnDragOver, is removed and queued with action="deleted". This path does not add the key
        /// to DeletedItems.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            _tryingToDelete = false;
            _currentDragItem = null;
            if (_deleteOnDrop)
            {
                if (dragData is DestinationTemplate)
                {
                    DestinationTemplate destinationTemplate = dragData as DestinationTemplate;
                    foreach (ProcessRightsItemControl item in ItemsStack.Children)
                    {
                        if (item.DestinationTemplate.Name == destinationTemplate.Name && item.DestinationTemplate.Resolver == destinationTemplate.Resolver && item.DestinationTemplate.Label == destinationTemplate.Label && item.DestinationTemplate.Email == destinationTemplate.Email && item.DestinationTemplate.Type == destinationTemplate.Type)
                        {
                            if (sbDeletedRights == null)
                            {
                                sbDeletedRights = new StringBuilder();
                            }
                            // The row's XML is parsed into a new element, so setting the action
                            // attribute does not touch the row's own data.
                            XElement elm = System.Xml.Linq.XElement.Parse(item.GetProcessStartRight().GetXml());
                            if (elm.Attribute("action") == null)
                                elm.Add(new XAttribute("action", "deleted"));
                            else
                                elm.Attribute("action").Value = "deleted";
                            sbDeletedRights.Append(elm.ToString());
                            ItemsStack.Children.Remove(item);
                            // The loop stops at the first match, which is also needed because
                            // Children was just changed during the enumeration.
                            break;
                        }
                    }
                }
                _deleteOnDrop = false;
            }
            else
            {
                if (dragData is DestinationTemplate)
                {
                    // Destinations whose Type is "<RUNTIME>" are ignored, a context rule is
                    // wrapped in a DestinationTemplate, and any other drag data adds nothing.
                    if (!((dragData as DestinationTemplate).Type == "<RUNTIME>"))
                    {
                        AddDestination(dragData as DestinationTemplate);
                    }
                    else
                    {
                        return;
                    }
                }
                else if (dragData is ContextRuleTemplate)
                {
                    AddDestination(new DestinationTemplate(dragData as ContextRuleTemplate));
                }
            }
        }
        /// <summary>
        /// New rows are appended at the end; only a server sync sorts the list by display name.
        /// </summary>
        void AddDestination(DestinationTemplate destinationTemplate)
        {
            ProcessRightsItemControl processRight = new ProcessRightsItemControl(this, destinationTemplate);
            ItemsStack.Children.Add(processRight);
        }
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        #endregion
        #region IWizardControl members
        /// <summary>
        /// This page never blocks completion; its output is collected only through GetResultXml.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }
        public void ApplyToActivity(Activity activity)
        {
            return;
        }
        /// <summary>
        /// Turns all four user search defaults off and applies the deploy destination search
        /// options; PageHeading depends on this having run first.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
            _wizardContainer.SetUserSearchDefaults(false, false, false, false);
            _wizardContainer.SetUserSearchOptions(MainApplicationControl.DeployDestinationSearchOptions);
        }
        public void OnActivated()
        {
        }
        /// <summary>
        /// Builds the endpoint from the service URL and picks transport security when the URL
        /// starts with https, compared case-insensitively. syncServerRights is subscribed before
        /// the async call so the completion is handled. An exception raised while setting up the
        /// call is shown as a message.
        /// </summary>
        private void getRightFromServer()
        {
            string serviceURL = MainApplicationControl.ServiceURL;
            EndpointAddress address = null;
            try
            {
                address = new EndpointAddress(serviceURL);
                FrameworkInteropSoapClient client2 = new FrameworkInteropSoapClient(GetWebServiceBinding(((address.Uri.AbsoluteUri.ToLower().StartsWith("https")) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)), address);
                client2.GetProcessRightsFromServerCompleted += new EventHandler<GetProcessRightsFromServerCompletedEventArgs>(syncServerRights);
                // Sends the process name, project, query string, input data and whether the
                // process is not imported.
                client2.GetProcessRightsFromServerAsync(MainApplicationControl.Process.Name, MainApplicationControl.Process.Project, MainApplicationControl.QueryString, MainApplicationControl.InputData, !MainApplicationControl.Process.IsImported);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false); return;
            }
            finally
            {
                address = null;
            }
        }
        OnPluginInitializationCompleted _onInitializationCompleted;
        /// <summary>
        /// Local entries marked "change" are kept, the first per key, and local entries marked
        /// "deleted" are queued. Server entries are then added only when their key is neither kept
        /// nor deleted, and get action="server" if they have no action. For example, local a=change
        /// and b=deleted with server a, b, c give rows a (local) and c (server), with b queued.
        /// </summary>
        private void syncServerRights(object sender, GetProcessRightsFromServerCompletedEventArgs e)
        {
            XDocument processRightsFromServer = null;
            XElement processRightsLocal = null;
            XDocument processRightsMerged = null;
            List<string> users = null;
            ProcessStartRight processStartRight = null;
            ProcessStartRight psr = null;
            ProcessRightsItemControl item = null;
            ProcessRightsItemControl i1 = null;
            try
            {
                // Because of the short-circuit, Result is read only when there is no transport
                // error; a result starting with "<Error>" is a server error whose text content is
                // shown.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string message = string.Empty;
                    if (e.Error != null)
                    {
                        message = e.Error.Message;
                    }
                    else
                    {
                        message = XElement.Parse(e.Result).Value;
                    }
                    MainPage.ShowMessage(message, false);
                }
                else
                {
                    processRightsFromServer = XDocument.Parse(e.Result);
                    processRightsMerged = new XDocument();
                    XElement mergedStartRights = new XElement("StartRights");
                    processRightsMerged.Add(mergedStartRights);
                    _xDocRightsLocal = new XDocument();
                    // Deletions queued before the sync are discarded and rebuilt from the local
                    // entries marked "deleted".
                    sbDeletedRights = new StringBuilder();
                    // Any parse failure here or below is caught by the outer handler and shown as
                    // a message, leaving the list cleared or partly built.
                    processRightsLocal = XElement.Parse(_objectData);
                    _xDocRightsLocal.Add(processRightsLocal);

                    if (this.ItemsStack.Children.Count > 0)
                        this.ItemsStack.Children.Clear();

                    users = new List<string>();
                    DeletedItems = new List<string>();
                    if (_xDocRightsLocal.Element("StartRights") != null && _xDocRightsLocal.Element("StartRights").Elements().Count() > 0)
                    {
                        foreach (XElement startRightLocal in _xDocRightsLocal.Element("StartRights").Elements())
                        {
                            psr = new ProcessStartRight(startRightLocal);
                            // Local entries without an action default to "server", which neither
                            // branch keeps, so the server's copy of those rights is used instead.
                            string action = "server";
                            if (startRightLocal.Attribute("action") != null)
                            {
                                action = startRightLocal.Attribute("action").Value;
                            }
                            if (!users.Contains(psr.Destination.Key.ToLower()) && action == "change")
                            {
                                item = new ProcessRightsItemControl(this, psr);
                                mergedStartRights.Add(startRightLocal);
                                users.Add(psr.Destination.Key.ToLower());

                            }
                            else if (!DeletedItems.Contains(psr.Destination.Key.ToLower()) && action == "deleted")
                            {
                                DeletedItems.Add(psr.Destination.Key.ToLower());
                                if (startRightLocal.Attribute("action") == null)
                                    startRightLocal.Add(new XAttribute("action", "deleted"));
                                else
                                    startRightLocal.Attribute("action").Value = "deleted";
                                sbDeletedRights.Append(startRightLocal.ToString());
                            }
                        }

                    }
                    // The server XML must have a StartRights root; otherwise the resulting
                    // exception is caught and shown.
                    foreach (XElement startRightServer in processRightsFromServer.Element("StartRights").Elements())
                    {
                        processStartRight = new ProcessStartRight(startRightServer);
    
                        if (!DeletedItems.Contains(processStartRight.Destination.Key.ToLower()) && !users.Contains(processStartRight.Destination.Key.ToLower()))
                        {
                            mergedStartRights.Add(startRightServer);
                            users.Add(processStartRight.Destination.Key.ToLower());
                            if (startRightServer.Attribute("action") == null)
                                startRightServer.Add(new XAttribute("action", "server"));
                        }
                    }
                    // Rows are rebuilt sorted by the Destination displayname attribute; a merged
                    // entry without that attribute makes the sort throw into the catch.
                    foreach (XElement el in processRightsMerged.Element("StartRights").Elements().OrderBy(c => c.Element("Destination").Attribute("displayname").Value))
                    {
                        processStartRight = new ProcessStartRight(el);
                        i1 = new ProcessRightsItemControl(this, processStartRight);
                        this.ItemsStack.Children.Add(i1);
                    }
                }
            }
            catch (Exception ex) { MainPage.ShowMessage(ex.Message, false); }
            finally
            {
                if (i1 != null)
                    i1 = null;
                if (processStartRight != null)
                    processStartRight = null;
                if (item != null)
                    item = null;
                if (psr != null)
                    psr = null;
                if (users != null)
                    users = null;
                if (processRightsLocal != null)
                    processRightsLocal = null;
                if (processRightsFromServer != null)
                    processRightsFromServer = null;
                if (processRightsMerged != null)
                    processRightsMerged = null;
                // Make Sure that the system knows that if the process has been imported from another environment
                // that the process start rights has been thoroghly checked and  should not make
                // checks on the server for sure that they are incorrect.
                loaded = false;
                this.loader.StopAnimation();
                MainApplicationControl.Process.IsImportedProcessRightsValidated = true;
                }
            // The host callback runs at most once per registration, after the finally block,
            // whether or not the sync succeeded.
            if (_onInitializationCompleted != null)
            {
                _onInitializationCompleted();
                _onInitializationCompleted = null;
            }
        }

        /// <summary>
        /// Creates a binding with the message and buffer limits at int.MaxValue and timeouts given
        /// in minutes; Security.Mode is set to the value the constructor already received.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding basicHttpBinding = null;
            basicHttpBinding = new BasicHttpBinding(securityMode);
            try
            {
                basicHttpBinding.MaxBufferSize = int.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = 2147483647L;
                basicHttpBinding.CloseTimeout = new TimeSpan(0, 0x3b, 0);
                basicHttpBinding.OpenTimeout = new TimeSpan(0, 0x35, 0);
                basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                basicHttpBinding.SendTimeout = new TimeSpan(0, 0x15, 0);
                basicHttpBinding.Security.Mode = securityMode;
                return basicHttpBinding;
            }
            finally
            {
                basicHttpBinding = null;
            }
        }

        public void OnDeactivated() { }
        public string PageTitle { get { return General.Resources.ProcessRights_PageTitle; } }
        /// <summary>
        /// Reads from _wizardContainer, so SetWizardContainer has to be called before this.
        /// </summary>
        public string PageHeading { get { return _wizardContainer.GetStepName(); } }
        /// <summary>
        /// Also used by the constructor to size the control.
        /// </summary>
        public double RequiredHeight { get { return 290; } }
        public double RequiredWidth { get { return 534; } }
        public bool RequiresContextBrowser { get { return false; } }
        public bool RequiresIcon { get { return true; } }
        public bool RequiresUsersSearch { get { return true; } }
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
            return false;
        }
        public bool ForceAllowBackButton()
        {
            return false;
        }
        public bool TryFinish()
        {
            return true;
        }
        public Point Location { get { return new Point(0, 0); } set { } }
        public void OnClose() { }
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
        Panel _dragDropPanel;
        public void SetDragPanel(Panel panel)
        {
            _dragDropPanel = panel;
        }
        /// <summary>
        /// Concatenated XML fragments of deleted rights with no enclosing root; GetResultXml wraps
        /// them in Root before parsing. It is created lazily by the remove paths and reset by each
        /// sync.
        /// </summary>
        StringBuilder sbDeletedRights;
        /// <summary>
        /// Process name captured by Initialize and compared in GetResultXml to detect a rename.
        /// </summary>
        string _oldProcessName = string.Empty;
        bool _processNameChanged = false;
        #endregion
        #region events
        /// <summary>
        /// Queues every row as deleted, skipping keys already queued (lower-cased), then empties
        /// the list. DeletedItems is reset by the server sync.
        /// </summary>
        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (sbDeletedRights == null)
            {
                sbDeletedRights = new StringBuilder();
            }
            foreach (ProcessRightsItemControl item in ItemsStack.Children)
            {
                XElement elm = System.Xml.Linq.XElement.Parse(item.GetProcessStartRight().GetXml());
                if (elm.Attribute("action") == null)
                    elm.Add(new XAttribute("action", "deleted"));
                else
                    elm.Attribute("action").Value = "deleted";
                ProcessStartRight psr = new ProcessStartRight(elm);
                if (!DeletedItems.Contains(psr.Destination.Key.ToLower()))
                {
                    sbDeletedRights.Append(elm.ToString());
                    DeletedItems.Add(psr.Destination.Key.ToLower());
                }
            }
            // The list is cleared only after the loop, because the loop enumerates Children.
            this.ItemsStack.Children.Clear();
        }
        /// <summary>
        /// Removes only the first selected row, which Select keeps to at most one, and queues it
        /// unless its lower-cased key is already queued. The return right after the removal also
        /// ends the enumeration of the changed collection.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (sbDeletedRights == null)
            {
                sbDeletedRights = new StringBuilder();
            }
            foreach (ProcessRightsItemControl item in ItemsStack.Children)
            {
                if (item.IsSelected)
                {
                    XElement elm = System.Xml.Linq.XElement.Parse(item.GetProcessStartRight().GetXml());
                    if (elm.Attribute("action") == null)
                        elm.Add(new XAttribute("action", "deleted"));
                    else
                        elm.Attribute("action").Value = "deleted";
                    ProcessStartRight psr = new ProcessStartRight(elm);
                    if (!DeletedItems.Contains(psr.Destination.Key.ToLower()))
                    {
                        sbDeletedRights.Append(elm.ToString());
                        DeletedItems.Add(psr.Destination.Key.ToLower());
                    }
                    this.ItemsStack.Children.Remove(item);
                    return;
                }
            }
        }
        #endregion
        /// <summary>
        /// While the list can scroll, column 5 is switched once from Auto to a fixed width 20
        /// pixels wider than its current actual width (e.g. 60 becomes 80), and every row refreshes
        /// its columns. When it cannot scroll, the column goes back to Auto. Returns the actual
        /// width of the requested column after layout, so columnIndex must name an existing column
        /// and the grid needs at least six.
        /// </summary>
        internal double GetColumnWidth(int columnIndex)
        {
            GridLength columnWidthParent;
            if (ScrollViewer.ScrollableHeight > 0)
            {
                columnWidthParent = this.ColumnsGrid.ColumnDefinitions[5].Width;
                if (columnWidthParent.IsAuto)
                {
                    this.ColumnsGrid.ColumnDefinitions[5].Width = new GridLength(this.ColumnsGrid.ColumnDefinitions[5].ActualWidth + 20, GridUnitType.Pixel);
                    this.UpdateLayout();
                    foreach (ProcessRightsItemControl item in ItemsStack.Children)
                    {
                        item.UpdateColumns();
                    }
                }
            }
            else
            {
                columnWidthParent = this.ColumnsGrid.ColumnDefinitions[5].Width;
                if (!columnWidthParent.IsAuto)
                {
                    this.ColumnsGrid.ColumnDefinitions[5].Width = new GridLength(0, GridUnitType.Auto);
                    this.UpdateLayout();
                    foreach (ProcessRightsItemControl item in ItemsStack.Children)
                    {
                        item.UpdateColumns();
                    }
                }
            }
            this.UpdateLayout();
            return this.ColumnsGrid.ColumnDefinitions[columnIndex].ActualWidth;
        }
        /// <summary>
        /// Keeps a single selection: the given row is selected and every other row is deselected.
        /// </summary>
        internal void Select(ProcessRightsItemControl processRightsItemControl)
        {
            foreach (ProcessRightsItemControl item in ItemsStack.Children)
            {
                if (item == processRightsItemControl)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }
        #region New 3.0.0.0
        public void OnPageSizeMaximized(Size newSize)
        {
        }
        public void OnPageSizeRestored()
        {
        }
        /// <summary>
        /// Each call stores the data and the current process name, but only a call made while no
        /// fetch is pending starts the loader and a new server fetch.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            _xmlData = xmlData;
            _objectData = objectData;
            _oldProcessName = MainApplicationControl.Process.Name;
            if (!loaded)
            {
                loaded = true;
                this.loader.StartAnimation();
                getRightFromServer();
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Stops the loader when no fetch is pending, i.e. Initialize has not started one or
            // the sync has already finished.
            if (!loaded)
                this.loader.StopAnimation();
        }
        #endregion
        public event EventHandler<System.Windows.Input.KeyEventArgs> KeyDown;
        #region IWizardControl Members

        public bool CanFinish(bool showMessage)
        {
            return true;
        }

        /// <summary>
        /// Returns concatenated start right fragments with no root element. A row is marked
        /// "change" when its rights changed or the process was renamed since Initialize. Each row
        /// also cancels the first queued deletion with the same destination value, so a destination
        /// that was removed and then added again is not sent as deleted.
        /// </summary>
        public string GetResultXml()
        {
            // With no captured name the flag keeps its previous value.
            if (!string.IsNullOrEmpty(_oldProcessName))
                _processNameChanged = MainApplicationControl.Process.Name != _oldProcessName;
            StringBuilder sb = new StringBuilder();
            // The deletion list is parsed from the builder once, and each row removes its match
            // from it.
            XDocument root = null;
            if (sbDeletedRights != null && sbDeletedRights.Length > 0)
                root = XDocument.Parse("<Root>" + sbDeletedRights.ToString() + "</Root>");
            foreach (ProcessRightsItemControl item in ItemsStack.Children)
            {
                XElement el = System.Xml.Linq.XElement.Parse(item.GetProcessStartRight().GetXml());
                if (item.RightsChanged() || _processNameChanged)
                {
                    if (el.Attribute("action") == null)
                        el.Add(new XAttribute("action", "change"));
                    else
                        el.Attribute("action").Value = "change";
                }
                sb.Append(el.ToString());
                if (root != null)
                {
                    string itemValue = el.Element("Destination").Element("Value").Value;
                    string deletedValue = string.Empty;
                    foreach (XElement item1 in root.Root.Elements())
                    {
                        
                        // Values containing a colon are compared by the part after the first
                        // colon, case-insensitively; e.g. a deleted "L:abc" matches a row "ABC".
                        if (item1.Element("Destination").Element("Value").Value.ToString().Split(':').GetUpperBound(0) > 0)
                        {
                            deletedValue = item1.Element("Destination").Element("Value").Value.ToString().Split(':')[1].ToString();
                        }
                        else
                        {
                            deletedValue = item1.Element("Destination").Element("Value").Value.ToString();
                        }
                        if (itemValue.Split(':').GetUpperBound(0) > 0)
                        {
                            itemValue = itemValue.Split(':')[1].ToString();
                        }
                        if (deletedValue.ToLower() == itemValue.ToLower())
                        {
                            item1.Remove();
                            break;
                        }
                    }
                }
            }
            // Deletions that no current row cancelled are appended after all rows.
            if (root != null)
            {
                foreach (XElement item in root.Root.Elements())
                {
                    sb.Append(item.ToString());
                }
            }

            return sb.ToString();
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get { return 10157; }
        }

        public string ContextType
        {
            get { return string.Empty; }
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            (wizardContainer as WizardContainer).Focus();
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        /// <summary>
        /// Casts the argument to OnPluginInitializationCompleted, which syncServerRights invokes
        /// once it finishes; the typed overload below stores nothing.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            _onInitializationCompleted = (OnPluginInitializationCompleted)onInitializationCompleted;
        }
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
        }
        #endregion
    }
}
