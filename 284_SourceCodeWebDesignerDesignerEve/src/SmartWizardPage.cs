/*
 * A user control that serves as one page of a multi-page event wizard run by a WizardContainer,
 * and writes its settings into an activity's WizardEventXml. The container drives it through
 * activation, deactivation, next/back and finish calls, and the _isComplete, _lastPageActivated
 * and _pages fields decide which page counts as the last one and whether the results are saved.
 * When the wizard finishes, ApplyToActivity rewrites the event XML and, for a for-each event, adds
 * "Next Item" and "No More Items" outcome lines based on a result data field. Setting Visible
 * inserts or removes the page in the container and shares one hide/show list across every
 * SmartWizardPage. Drag events are sent on to whichever child control the pointer is over.
 */
namespace SourceCode.WebDesigner.Designer.Events.SmartWizard
{
    using SourceCode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService;
    using Sourcecode.WebDesigner.Designer.Loaders;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using Sourcecode.WebDesigner.Designer.MVC;
    using static Sourcecode.WebDesigner.Designer.Page;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public partial class SmartWizardPage : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDynamicWizardPage, IDragDrop
    {
        /// <summary>
        /// Source of the WizardEventXml string that ApplyToActivity and OnDeactivated parse, and of
        /// the DisplayName shown as PageHeading.
        /// </summary>
        private Activity _activity;
        /// <summary>
        /// OnActivated stops the loading animation only when this is at least 4, so with its
        /// starting value the first activation always clears the loader.
        /// </summary>
        private int _methodsCompleted = 4;
        private string _wizardHeading = string.Empty;
        private const string _requiredName = "_required";
        private const double _mappingGridAddHeight = 90d;
        private const double _mappingGridRemoveHeight = 20d;
        /// <summary>
        /// Parsed again from _activity on every save, so each save starts from the activity's
        /// current XML and not from an earlier copy.
        /// </summary>
        private XElement _wizardEventXml;
        private XElement _eventItemXml;
        private XElement _myFieldsXml;
        private XElement _myGridXml;
        private XElement _myFilterXml;
        private string _returnControl = string.Empty;
        /// <summary>
        /// Wizard page list from SetPages or the container. Its last entry decides whether this
        /// page is treated as the final one.
        /// </summary>
        private List<IWizardControl> _pages = new List<IWizardControl>();
        private List<string> _referenceProperties = new List<string>();
        private DataField _resultDataField;
        private bool _isLoadReference;
        private string _oldReferenceName = string.Empty;
        private bool _loadValueSet;
        private bool _controlNameMatched;
        /// <summary>
        /// Set elsewhere and handled on the next OnActivated, which cancels the wizard, shows
        /// _errorMessage and clears the flag.
        /// </summary>
        private bool _errorOccured;
        private int _dataMappingsToExecute;
        private bool _allowAutoComplete;
        private bool _dragDropped;
        /// <summary>
        /// Lets ApplyToActivity save even when this page is not the last, complete and activated
        /// page.
        /// </summary>
        private bool _finishedInvoked;
        private bool _errorSet;
        private string _helpUrl = string.Empty;
        private bool _removeSpaces;
        private bool _isForEach;
        private bool _resultDataFieldRenamed;
        private string _errorMessage = string.Empty;
        private string _serviceObjectType = string.Empty;
        private ServiceSoapClient _soapClient;
        private int _pageIndex;
        /// <summary>
        /// Set once this page was activated as the last page, or forced through IsComplete(bool,
        /// bool). TryFinish only validates and builds results while it is set.
        /// </summary>
        private bool _lastPageActivated;
        private string _expectedValueControl = string.Empty;
        private string _expectedValue = string.Empty;
        private string _failedState = string.Empty;
        private string _failMessage = string.Empty;
        private string _referenceLoadMethod = string.Empty;
        private string _referenceSmartObject = string.Empty;
        private ArrayOfString _inputValues = new ArrayOfString();
        private List<XElement> _synchronousMappingsToExecute = new List<XElement>();
        private bool windowClosed;
        private WizardContainer _wizContainer;
        private bool _isDisposed;
        private string _pageName = string.Empty;
        private bool _visible = true;
        private bool _controlFound = true;
        /// <summary>
        /// One list instance that the Visible setter hands to every SmartWizardPage in the
        /// container, so all pages share the same pending hide/show entries.
        /// </summary>
        private List<IWizardControl> _pagesToHideOrShow = new List<IWizardControl>();
        /// <summary>
        /// Starts true and is reset by OnActivated, BeforeBack, BeforeNext and the Visible setter.
        /// ApplyToActivity only saves while it is true.
        /// </summary>
        private bool _isComplete = true;
        public bool _textBoxValueSet;
        private bool _resultTypeIsServiceInstance;
        /// <summary>
        /// When false, the Visible setter changes pages without asking the container to recompute
        /// its button states.
        /// </summary>
        private bool _canResetButtons = true;
        /// <summary>
        /// Set to null by Dispose.
        /// </summary>
        private Dictionary<string, PageControl> _frameWorkElementCache = new Dictionary<string, PageControl>();
        private string _staticReferencePropertyName = string.Empty;
        private string _staticReferencePropertyType = string.Empty;
        private int index;
        private int _dataFieldCounter;
        private string _tempDataFieldName = string.Empty;
        private string _originalDataFieldName = string.Empty;

        internal Grid LayoutRoot;
        internal ContentPanel Layer_2Top;
        internal TextBlock txtHeader;
        internal Grid GridTop;
        internal Canvas Controls;
        internal System.Windows.Shapes.Rectangle disablePanel;
        internal Loader24 LoaderAnimation;

        public SmartWizardPage()
        {
            InitializeComponent();
        }

        public string PageName
        {
            get
            {
                return _pageName;
            }
            set
            {
                _pageName = value;
            }
        }

        /// <summary>
        /// Shows or hides the page by adding it to or removing it from the container's page list,
        /// then updates completion state across the remaining pages.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
                int count = 0;
                SmartWizardPage existingPage = null;

                if (_visible)
                {
                    // Position of this page among the pages waiting to be shown. It is used to
                    // move the insertion index back to the start of that group.
                    int curIndex = PagesToHideOrShow.IndexOf(this);
                    int wizardCurIndex = PageIndex;

                    // Worked example: PageIndex 3 and curIndex 1 give 2. If the first
                    // SmartWizardPage in the container is at index 2, the page is inserted at 4,
                    // and PageIndex is then restored to 3.
                    if (curIndex != 0)
                    {
                        PageIndex = PageIndex - curIndex;
                    }

                    // Only the first SmartWizardPage found supplies the offset, which shifts the
                    // index past any non-smart pages that come before the smart pages.
                    foreach (var page in _wizContainer.Pages)
                    {
                        if (page is SmartWizardPage)
                        {
                            PageIndex = PageIndex + _wizContainer.Pages.IndexOf(page);
                            break;
                        }
                    }

                    _wizContainer.AddPage(this, false, true, PageIndex);
                    // The shifted value only served as the insertion position. The stored index
                    // goes back to its earlier value.
                    PageIndex = wizardCurIndex;
                    PagesToHideOrShow.Remove(this);
                }
                else
                {
                    _wizContainer.RemovePage(this);
                }

                // Counts the smart pages that remain, keeps the last one found and points each at
                // this page's shared hide/show list.
                foreach (var page in _wizContainer.Pages)
                {
                    if (page is SmartWizardPage)
                    {
                        existingPage = page as SmartWizardPage;
                        count++;
                        (page as SmartWizardPage).PagesToHideOrShow = PagesToHideOrShow;
                    }
                }

                // With one page overall or one smart page, that page is marked complete and
                // treated as the last one. Returning here skips the button reset below.
                if (_wizContainer.Pages.Count == 1 || count == 1)
                {
                    if (existingPage != null)
                    {
                        existingPage.IsComplete(false, true);
                    }

                    return;
                }
                else
                {
                    if (_wizContainer.CurrentPage != null)
                    {
                        // Only the current page that is also the last smart page is marked
                        // complete. Otherwise this page is marked incomplete, so the wizard cannot
                        // finish from it yet.
                        if (existingPage != null && existingPage.Equals(_wizContainer.CurrentPage))
                        {
                            existingPage.IsComplete(false, true);
                        }
                        else
                        {
                            _isComplete = false;
                        }
                    }
                    else
                    {
                        _isComplete = false;
                    }
                }

                if (_canResetButtons)
                {
                    _wizContainer.ResetButtonStates();
                }
            }
        }

        /// <summary>
        /// Position used when this page is inserted into the container. SetPages sets it to the
        /// page's index in the page list.
        /// </summary>
        public int PageIndex
        {
            get
            {
                return _pageIndex;
            }

            set
            {
                _pageIndex = value;
            }
        }

        public List<IWizardControl> PagesToHideOrShow
        {
            get
            {
                return _pagesToHideOrShow;
            }

            set
            {
                _pagesToHideOrShow = value;
            }
        }

        #region IEventWizardControl Members

        /// <summary>
        /// Saves the wizard's results into the activity while showing the loader, disabling the
        /// buttons through OverrideButtonStates and covering the page with disablePanel. The
        /// finally block always calls StopLoading.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            LoaderAnimation.StartAnimation();

            if (_wizContainer != null)
            {
                _wizContainer.OverrideButtonStates(false, false, false, true);
            }

            disablePanel.Visibility = System.Windows.Visibility.Visible;

            try
            {
                // Saves only from the last page once it is complete and was activated as last, or
                // when finishing was invoked. Calls on any other page only show and then stop the
                // loader.
                if ((this == _pages.Last() && _isComplete && _lastPageActivated) || _finishedInvoked)
                {
                    // The XML is read from the stored _activity and written back to the activity
                    // argument.
                    _wizardEventXml = XElement.Parse(_activity.WizardEventXml);
                    _eventItemXml = _wizardEventXml.Element("EventItemProperties");

                    // Each of the myfields, gridfields and filterfields properties is kept in a
                    // field and then detached. That keeps them out of the XML that
                    // saveSmartWizardValues works on and that is written back.
                    _myFieldsXml = _eventItemXml.XPathSelectElement("Property[Name='myfields']");

                    if (_myFieldsXml != null)
                    {
                        _eventItemXml.XPathSelectElement("Property[Name='myfields']").Remove();
                    }

                    _myGridXml = _eventItemXml.XPathSelectElement("Property[Name='gridfields']");

                    if (_myGridXml != null)
                    {
                        _eventItemXml.XPathSelectElement("Property[Name='gridfields']").Remove();
                    }

                    _myFilterXml = _eventItemXml.XPathSelectElement("Property[Name='filterfields']");

                    if (_myFilterXml != null)
                    {
                        _eventItemXml.XPathSelectElement("Property[Name='filterfields']").Remove();
                    }

                    saveSmartWizardValues();
                    activity.WizardEventXml = _wizardEventXml.ToTrimmedString();

                    // For-each events get their two outcome lines only when the activity has no
                    // lines yet. Later saves only refresh the rule templates after the result
                    // field is renamed.
                    if (_isForEach)
                    {
                        if (activity.Lines.Count == 0)
                        {
                            // The level is turned into an int through its string form, so
                            // int.Parse throws if it is not numeric, and the catch below shows
                            // that message.
                            NewOutcomeWizardLineControl nextItem = new NewOutcomeWizardLineControl(
                            activity.Guid.ToString(),
                                new NewOutcomesWizardControl(),
                            MainApplicationControl.Process,
                            int.Parse(activity.Level.ToString()),
                            "Next Item",
                            "",
                            new EventedList<Rule>(),
                            null,
                            null, true);

                            if (_resultDataField != null)
                            {
                                // The "Next Item" outcome fires when the result data field equals
                                // "true". It gets no rule if there is no result field.
                                ContextRule contextItem = new ContextRule(0);
                                contextItem.Operator = "Equal";
                                contextItem.FieldTemplate = new ContextRuleTemplate("DataFieldContext", "DataField16.png", _resultDataField.GetXmlForContextBrowser());
                                contextItem.Value = "true";
                                nextItem.Rules.Add(contextItem);
                            }

                            nextItem.Name = "Next Item";
                            AddOutcomes(activity, nextItem, MainApplicationControl.Process);

                            NewOutcomeWizardLineControl noMoreItems = new NewOutcomeWizardLineControl(
                            activity.Guid.ToString(),
                                new NewOutcomesWizardControl(),
                            MainApplicationControl.Process,
                            int.Parse(activity.Level.ToString()),
                            "No More Items",
                            "",
                            new EventedList<Rule>(),
                            null,
                            null, true);

                            if (_resultDataField != null)
                            {
                                // Mirror of the rule above: "No More Items" fires when the same
                                // field equals "false".
                                ContextRule contextItem = new ContextRule(1);
                                contextItem.Operator = "Equal";
                                contextItem.FieldTemplate = new ContextRuleTemplate("DataFieldContext", "DataField16.png", _resultDataField.GetXmlForContextBrowser());
                                contextItem.Value = "false";
                                noMoreItems.Rules.Add(contextItem);
                            }

                            noMoreItems.Name = "No More Items";
                            AddOutcomes(activity, noMoreItems, MainApplicationControl.Process);
                            // Redraws the designer so the two new lines appear.
                            MainApplicationControl.Designer.Refresh();
                        }
                        else if (_resultDataFieldRenamed)
                        {
                            // Every rule on every line is cast to ContextRule and pointed at the
                            // renamed field. A rule of another type throws InvalidCastException,
                            // which the catch reports as a message.
                            foreach (Line line in activity.Lines)
                            {
                                foreach (Rule rule in line.Rules)
                                {
                                    ((ContextRule)rule).FieldTemplate = new ContextRuleTemplate("DataFieldContext", "DataField16.png", _resultDataField.GetXmlForContextBrowser());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MainPage.ShowMessage(exception.Message, false);
            }
            finally
            {
                StopLoading();
            }
        }

        /// <summary>
        /// Going back always succeeds but marks the page incomplete, so it must pass BeforeNext
        /// again.
        /// </summary>
        public bool BeforeBack()
        {
            _isComplete = false;
            return true;
        }

        /// <summary>
        /// Next is allowed only when isPageValid passes, and that also marks the page complete.
        /// </summary>
        public bool BeforeNext()
        {
            if (isPageValid())
            {
                _isComplete = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing and never calls onFinishedMethod. WaitForAsynchronousIsComplete returns
        /// false to match.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get { return -1; }
        }

        string IDynamicWizardPage.HelpUrl
        {
            get { return _helpUrl; }
        }

        /// <summary>
        /// Returns the stored flag. showMessages is ignored and no validation runs here.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return _isComplete;
        }

        /// <summary>
        /// Forces the completion flag and also marks the page as last-activated. The Visible setter
        /// uses this to make a remaining smart page finishable.
        /// </summary>
        public bool IsComplete(bool showMessaged, bool value)
        {
            _lastPageActivated = true;
            _isComplete = value;
            return _isComplete;
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
            }
        }

        /// <summary>
        /// Reports initialization at once, on the caller's thread.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Runs each time the container shows this page: it restores the popup, refreshes the page
        /// list, handles a pending error and sets the completion state.
        /// </summary>
        public void OnActivated()
        {
            // Shows a collapsed popup unless a drag-drop has happened and auto-complete is
            // allowed; only both together keep it hidden. SetWizardContainer applies the same
            // rule.
            if (((!_dragDropped || !_allowAutoComplete) && _wizContainer.GetPopup() != null) && (_wizContainer.GetPopup().Visibility == Visibility.Collapsed))
            {
                _wizContainer.GetPopup().Visibility = Visibility.Visible;
            }

            if (_wizContainer.Pages != null)
            {
                // Uses the container's current list, so the last-page test below sees pages added
                // or removed through Visible.
                _pages = _wizContainer.Pages;
            }

            if (_errorOccured)
            {
                // Cancels first and then shows the stored message. Clearing the flag stops the
                // cancel from repeating on the next activation.
                _wizContainer.InvokeCancel();
                MainPage.ShowMessage(_errorMessage, false);
                _errorOccured = false;
            }

            // Only the last page starts out complete and last-activated. Other pages stay
            // incomplete until BeforeNext validates them.
            if (_pages.Last().Equals(this))
            {
                _lastPageActivated = true;
                _isComplete = true;
            }
            else
            {
                _isComplete = false;
            }

            if (_methodsCompleted >= 4)
            {
                StopLoading();
            }
        }

        public void OnClose()
        {
            windowClosed = true;
        }

        /// <summary>
        /// Saves the page's values into a freshly parsed copy of the activity XML each time the
        /// page is left. Errors are shown as messages and the loader is always stopped.
        /// </summary>
        public void OnDeactivated()
        {
            try
            {
                _wizardEventXml = XElement.Parse(_activity.WizardEventXml);
                _eventItemXml = _wizardEventXml.Element("EventItemProperties");

                saveSmartWizardValues();
            }
            catch (Exception exception)
            {
                MainPage.ShowMessage(exception.Message, false);
            }
            finally
            {
                StopLoading();
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public string PageHeading
        {
            get { return _activity.DisplayName; }
        }

        public string PageTitle
        {
            get { return _wizardHeading; }
        }

        /// <summary>
        /// Reading this also resizes Layer_2Top to the control's Height, so the top layer follows
        /// any change made before the container asks for the height.
        /// </summary>
        public double RequiredHeight
        {
            get
            {
                Layer_2Top.Height = Height;
                return Height;
            }
        }

        public double RequiredWidth
        {
            get { return 575; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;

            if (((!_dragDropped || !_allowAutoComplete) && _wizContainer.GetPopup() != null) && (_wizContainer.GetPopup().Visibility == Visibility.Collapsed))
            {
                _wizContainer.GetPopup().Visibility = Visibility.Visible;
            }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true without checking anything unless the last page was activated and this is
        /// that page. In that case the page must validate, then the item reference XML is built
        /// before the data field is created.
        /// </summary>
        public bool TryFinish()
        {
            if (_lastPageActivated)
            {
                if (this == _pages.Last())
                {
                    if (isPageValid())
                    {
                        try
                        {
                            CreateItemReferenceXml();
                            createDataField();
                        }
                        catch (Exception exception)
                        {
                            // A failure in either step is shown and blocks finishing by returning
                            // false.
                            MainPage.ShowMessage(exception.Message, false);
                            return false;
                        }

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        #endregion

        #region IWizardControl Members

        public void Initialize(Process process, Activity activity)
        {
        }

        /// <summary>
        /// Stores the list and gives each SmartWizardPage its position in it. For example, a list
        /// of [other, smart, smart] gives PageIndex 1 and 2.
        /// </summary>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            _pages = eventWizardPages;

            foreach (IWizardControl page in _pages)
            {
                if (page is SmartWizardPage)
                {
                    (page as SmartWizardPage).PageIndex = _pages.IndexOf(page);
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The _isDisposed check keeps the cache release and Dispose(true) from running twice once
        /// that flag is set. GC.SuppressFinalize skips finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _frameWorkElementCache = null;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Forwards drag-leave to an expression builder only when the pointer is strictly inside
        /// its bounds, edges excluded. List boxes and filter controls receive it wherever the
        /// pointer is.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            foreach (FrameworkElement element in Controls.Children)
            {
                FrameworkElement control = (FrameworkElement)element;

                if (control is WatermarkExpressionBuilder)
                {
                    WatermarkExpressionBuilder textControl = control as WatermarkExpressionBuilder;
                    Point currentPoint = new Point();
                    currentPoint = e.GetPosition(textControl);

                    if (currentPoint.X > 0 && currentPoint.X < textControl.ActualWidth)
                    {
                        if (currentPoint.Y > 0 && currentPoint.Y < textControl.ActualHeight)
                        {
                            textControl.OnDragLeave(dragdata, e);
                        }
                    }
                }
                else if (control is ObjectListBox)
                {
                    (control as ObjectListBox).OnDragLeave(dragdata, e);
                }
                else if (control is FilterControl)
                {
                    (control as FilterControl).OnDragLeave(dragdata, e);
                }
            }
        }

        /// <summary>
        /// Returns the drop target from the first child, in Controls.Children order, that accepts
        /// the drag. It returns null when none does.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop output = null;

            foreach (FrameworkElement element in Controls.Children)
            {
                FrameworkElement control = (FrameworkElement)element;

                if (control is WatermarkExpressionBuilder)
                {
                    WatermarkExpressionBuilder textControl = control as WatermarkExpressionBuilder;

                    // Expression builders that do not allow drops are skipped, so a later child
                    // can still take the drag.
                    if (!textControl.AllowDrop)
                    {
                        continue;
                    }

                    Point currentPoint = new Point();
                    currentPoint = e.GetPosition(textControl);

                    if (currentPoint.X > 0 && currentPoint.X < textControl.ActualWidth)
                    {
                        if (currentPoint.Y > 0 && currentPoint.Y < textControl.ActualHeight)
                        {
                            XElement expressionXml = XElement.Parse(textControl.Tag.ToString());

                            // Marks the expression as set from a drag, adding the attribute if it
                            // is missing or overwriting it if present.
                            if (expressionXml.Attribute("TextBoxValueSet") == null)
                            {
                                expressionXml.Add(new XAttribute("TextBoxValueSet", "True"));
                            }
                            else
                            {
                                expressionXml.Attribute("TextBoxValueSet").Value = "True";
                            }

                            textControl.Tag = expressionXml;
                            output = textControl.OnDragOver(dragData, e);
                            return output;
                        }
                    }
                }
                else if (control is ObjectListBox)
                {
                    ObjectListBox listControl = control as ObjectListBox;

                    Point currentPoint = new Point();
                    currentPoint = e.GetPosition(listControl);

                    if (currentPoint.X > 0 && currentPoint.X < listControl.ActualWidth)
                    {
                        if (currentPoint.Y > 0 && currentPoint.Y < listControl.ActualHeight)
                        {
                            output = listControl.OnDragOver(dragData, e);
                            return output;
                        }
                    }
                }
                else if (control is FilterControl)
                {
                    // Filter and modal dialog controls take the drag wherever the pointer is, so
                    // any such child ends the search as soon as the loop reaches it.
                    output = (control as FilterControl).OnDragOver(dragData, e);
                    return output;
                }
                else if (control is ModalDialogControl)
                {
                    return output = (control as ModalDialogControl).OnDragOver(dragData, e);
                }
            }

            return output;
        }

        /// <summary>
        /// Drops are not handled here. The target returned from OnDragOver receives the drop.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion
    }
}
