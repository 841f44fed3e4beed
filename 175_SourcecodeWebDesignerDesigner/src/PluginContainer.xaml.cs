/*
 * Hosts one or two plugin controls as a wizard page, placing them in the top and bottom rows of a
 * grid and answering the wizard's questions for them. Most members pass a call on to whichever of
 * the two plugins exist and merge the results, either by OR, by AND, or by letting one plugin take
 * precedence. The host is expected to call SetWizardContainer before OnActivated or PageHeading
 * are used, since both read the wizard container. NotifyHostWhenInitialized reports initialization
 * once, after both slots have signaled completion. Dispose disposes both plugins and clears every
 * reference, after which IsDisposed reports true.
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
using SourceCode.WebDesigner.DesignerPlugin;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Main container for a plugin dll
    /// </summary>
    public partial class PluginContainer : UserControl, IWizardControl, IDisposable, IDragDrop, IContextMenu
    {
        #region Variables
        /// <summary>
        /// Plugin shown in the upper grid row; when it is a PluginControlBase, its title, heading
        /// and icon settings take precedence over the container's own values.
        /// </summary>
        private IPlugin _topPlugin;
        private IPlugin _bottomPlugin;
        /// <summary>
        /// Width to report when a plugin declares one, stored as the plugin width plus 12 for
        /// padding; NaN means no constructor found a width, so RequiredWidth falls back to 430.
        /// </summary>
        private double _pluginWidth = double.NaN;
        private bool _requiresIcon = true;
        /// <summary>
        /// Explicit title set through PageTitle; used only when the top plugin is not a
        /// PluginControlBase.
        /// </summary>
        private string _pageTitle = string.Empty;
        private string _pageHeading = string.Empty;
        private string _contextBrowserType;
        /// <summary>
        /// Text passed in through SetHeading; the second fallback for PageTitle after _pageTitle.
        /// </summary>
        private string _heading = string.Empty;
        private Activity _activity = null;
        /// <summary>
        /// Wizard hosting this page; null until SetWizardContainer is called and again after
        /// Dispose.
        /// </summary>
        public WizardContainer _wizardContainer = null;
        private bool _isDisposed = false;
        private bool _isDesignTimeValueOptional = true;
        private bool _isMinMaxButtonEnabled = false;
        private bool _showPluginContainer = true;
        /// <summary>
        /// Host callback waiting for both plugins to finish initializing; a plugin callback clears
        /// it after invoking it.
        /// </summary>
        private WizardContainer.PageInitializationCompleted _onInitializationCompleted;
        /// <summary>
        /// Set when the top plugin reports initialization, or at once when there is no top plugin;
        /// nothing in this class resets it.
        /// </summary>
        private bool _topInit = false;
        private bool _bottomInit = false;
        #endregion
        #region Init
        /// <summary>
        /// Creates a plugincontainer with no plugin controls
        /// </summary>
        private PluginContainer(string contextBrowserType)
        {
            // ContextBrowserType returns this value only when neither plugin names a type of its
            // own.
            _contextBrowserType = contextBrowserType;
            InitializeComponent();
        }

        /// <summary>
        /// Create a container with a plugin
        /// </summary>
        public PluginContainer(string contextBrowserType, IPlugin plugin)
            : this(contextBrowserType)
        {
            // The plugin must be a UserControl: its Height and Width are read through the cast
            // below, which yields null for any other type.
            _topPlugin = plugin;
            TopContent.Content = plugin as UserControl;

            // A NaN height means the plugin set none, so row 0 keeps whatever height the layout
            // already gives it.
            if (!double.IsNaN((plugin as UserControl).Height))
                LayoutRoot.RowDefinitions[0].Height = new GridLength((plugin as UserControl).Height);
            // The extra 12 is padding between the wizard edge and the plugin; a plugin 400 wide
            // makes _pluginWidth 412.
            if (!double.IsNaN((plugin as UserControl).Width))
                _pluginWidth = (plugin as UserControl).Width + 12;
            _requiresIcon = true;
        }

        /// <summary>
        /// Create a containger with a plugin
        /// </summary>
        public PluginContainer(string contextBrowserType, IPlugin plugin, Activity activity)
            : this(contextBrowserType, plugin)
        {
            // Stored before the calls below so that extended plugins receive the activity through
            // Initialize.
            _activity = activity;

            // Runs after the chained constructor has already placed the plugin in TopContent.
            if (_topPlugin != null && _topPlugin is IExtendedPlugin)
                (_topPlugin as IExtendedPlugin).Initialize(_activity);
            if (_bottomPlugin != null && _bottomPlugin is IExtendedPlugin)
                (_bottomPlugin as IExtendedPlugin).Initialize(_activity);

        }
        /// <summary>
        /// Creates a panel with 2 plugins plus ability to preview step
        /// </summary>
        /// <param name="topContentPluginName"></param>
        /// <param name="bottomContentPluginName"></param>
        public PluginContainer(string contextBrowserType, IPlugin topContentPluginName, IPlugin bottomContentPluginName)
            : this(contextBrowserType)
        {
            // The top plugin gets the same sizing as in the single-plugin constructor, and the
            // bottom plugin then fills row 1 the same way.
            _topPlugin = topContentPluginName;
            TopContent.Content = topContentPluginName as UserControl;

            if (!double.IsNaN((topContentPluginName as UserControl).Height))
                LayoutRoot.RowDefinitions[0].Height = new GridLength((topContentPluginName as UserControl).Height);
            if (!double.IsNaN((topContentPluginName as UserControl).Width))
                _pluginWidth = (topContentPluginName as UserControl).Width + 12;

            _bottomPlugin = bottomContentPluginName;
            BottomContent.Content = bottomContentPluginName as UserControl;

            if (!double.IsNaN((bottomContentPluginName as UserControl).Height))
                LayoutRoot.RowDefinitions[1].Height = new GridLength((bottomContentPluginName as UserControl).Height);
            // When both plugins give a width, the bottom one wins: top 300 and bottom 400 leave
            // _pluginWidth at 412, while a top of 300 alone leaves it at 312.
            if (!double.IsNaN((bottomContentPluginName as UserControl).Width))
                _pluginWidth = (bottomContentPluginName as UserControl).Width + 12;
        }
        #endregion Init

        #region Properties
        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                // A missing plugin counts as false, so the container shows data fields when either
                // plugin asks for them.
                bool topValue = _topPlugin != null ? _topPlugin.ShowDataFieldsInContextBrowser : false;
                bool bottomValue = _bottomPlugin != null ? _bottomPlugin.ShowDataFieldsInContextBrowser : false;
                return topValue || bottomValue;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                bool topValue = _topPlugin != null ? _topPlugin.ShowReferenceFieldsInContextBrowser : false;
                bool bottomValue = _bottomPlugin != null ? _bottomPlugin.ShowReferenceFieldsInContextBrowser : false;
                return topValue || bottomValue;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reinits the heights for the rows
        /// </summary>
        public void RefreshHeight()
        {
            // Reapplies each content element's current Height to its row, so size changes a plugin
            // makes after construction reach the grid; the resize handlers call this after passing
            // the resize to the plugins.
            if (TopContent.Content != null)
                LayoutRoot.RowDefinitions[0].Height = new GridLength((TopContent.Content as FrameworkElement).Height);
            if (BottomContent.Content != null)
                LayoutRoot.RowDefinitions[1].Height = new GridLength((BottomContent.Content as FrameworkElement).Height);
        }

        /// <summary>
        /// Both plugins are asked even after one fails, because &amp;= does not short-circuit, so
        /// each can show its own messages when showMessages is true.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            bool returnValue = true;
            if (_topPlugin != null)
                returnValue &= _topPlugin.CanFinish(showMessages);
            if (_bottomPlugin != null)
                returnValue &= _bottomPlugin.CanFinish(showMessages);
            return returnValue;
        }

        public void ApplyToProcess(Process process)
        {
        }

        public void ApplyToActivity(Activity activity)
        {
        }

        /// <summary>
        /// Gets the top plugin for this object
        /// </summary>
        public IPlugin TopPlugin
        {
            get { return _topPlugin; }
        }

        /// <summary>
        /// Gets the bottom plugin for this object
        /// </summary>
        public IPlugin BottomPlugin
        {
            get { return _bottomPlugin; }
        }

        /// <summary>
        /// Must run before OnActivated and the PageHeading fallback, which read the wizard
        /// container.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
            _wizardContainer.CanInvokeClose();
            // Each plugin gets the wizard through the first interface it matches, checked in the
            // order IPopupHeadingManager, IWizardControl, IExtendedPlugin; a plugin implementing
            // several receives a single call.
            if (_topPlugin != null)
            {
                if (_topPlugin is IPopupHeadingManager)
                    (_topPlugin as IPopupHeadingManager).SetWizardContainer(_wizardContainer);
                else if (_topPlugin is IWizardControl)
                    (_topPlugin as IWizardControl).SetWizardContainer(_wizardContainer);
                else if (_topPlugin is IExtendedPlugin)
                    (_topPlugin as IExtendedPlugin).SetWizardContainer(_wizardContainer);
            }
            if (_bottomPlugin != null)
            {
                if (_bottomPlugin is IPopupHeadingManager)
                    (_bottomPlugin as IPopupHeadingManager).SetWizardContainer(_wizardContainer);
                else if (_bottomPlugin is IWizardControl)
                    (_bottomPlugin as IWizardControl).SetWizardContainer(_wizardContainer);
                else if (_bottomPlugin is IExtendedPlugin)
                    (_bottomPlugin as IExtendedPlugin).SetWizardContainer(_wizardContainer);
            }
        }

        /// <summary>
        /// Collects the plugins of every wizard page, not only this one, and hands the list to
        /// DoFocus after a delay of 200 through the main application.
        /// </summary>
        public void OnActivated()
        {
            List<object> plugins = new List<object>();

            // Must build a list since some plugins are contained within normal plugincontrols
            foreach (object page in _wizardContainer.Pages)
            {
                // Containers are flattened into their top and bottom plugins, so the list holds
                // plugins rather than their wrappers.
                if (page is PluginContainer)
                {
                    PluginContainer container = (page as PluginContainer);

                    if (container.TopPlugin != null)
                        plugins.Add(container.TopPlugin);
                    if (container.BottomPlugin != null)
                        plugins.Add(container.BottomPlugin);
                }
                else if (page is SaveProcessControl)
                {
                    // A SaveProcessControl is listed itself and, when present, together with its
                    // MainScreenSettingsPlugin, which is not a page of its own.
                    plugins.Add(page);
                    SaveProcessControl saveControl = (page as SaveProcessControl);

                    if (saveControl.MainScreenSettingsPlugin != null)
                        plugins.Add(saveControl.MainScreenSettingsPlugin);
                }
                else
                    plugins.Add(page);
            }

            // The list is the only parameter, and DoFocus reads it back as parameters[0].
            MainApplication.MainApplicationControl.CallMethodWithDelay(200, new MainApplication.CallMethodWithDelayCallback(DoFocus), new object[] { plugins });
        }

        /// <summary>
        /// Focuses the wizard, then activates each plugin: IWizardControl plugins get their own
        /// OnActivated, and all others get OnActivate with the wizard, this container and an array
        /// of every plugin collected by OnActivated.
        /// </summary>
        private void DoFocus(params object[] parameters)
        {
            if (_wizardContainer != null)
                _wizardContainer.Focus();

            if (_topPlugin != null)
            {
                // IWizardControl takes precedence over the plain OnActivate call, so such a plugin
                // never receives the collected plugin list.
                if (_topPlugin is IWizardControl)
                    (_topPlugin as IWizardControl).OnActivated();
                else if (_topPlugin != null)
                    _topPlugin.OnActivate(_wizardContainer, this, (parameters[0] as List<object>).ToArray());
            }

            if (_bottomPlugin != null)
            {
                if (_bottomPlugin is IWizardControl)
                    (_bottomPlugin as IWizardControl).OnActivated();
                else if (_bottomPlugin != null)
                    _bottomPlugin.OnActivate(_wizardContainer, this, (parameters[0] as List<object>).ToArray());
            }
        }

        public void OnDeactivated()
        {
        }

        public string ContextBrowserHeading
        {
            get
            {
                // The container supplies no heading of its own to the context browser.
                return string.Empty;
            }
        }

        public string PageTitle
        {
            get
            {
                // Precedence: a PluginControlBase top plugin supplies the title; otherwise the
                // value set here, then the SetHeading text, then the Plugin_PageTitle resource.
                // With nothing set and SetHeading("Approve"), the title is "Approve".
                return _topPlugin != null && _topPlugin is PluginControlBase 
                    ? (_topPlugin as PluginControlBase).PageTitle
                    : string.IsNullOrEmpty(_pageTitle) ? string.IsNullOrEmpty(_heading) ? Sourcecode.WebDesigner.Designer.Resources.Plugin_PageTitle : _heading : _pageTitle;
            }
            set
            {
                _pageTitle = value;
            }
        }

        public string PageHeading
        {
            get
            {
                // A PluginControlBase top plugin supplies the heading; otherwise the value set
                // here, and when that is empty, the wizard's step name, which needs
                // SetWizardContainer to have run.
                return _topPlugin != null && _topPlugin is PluginControlBase 
                    ? (_topPlugin as PluginControlBase).PageHeading
                    : string.IsNullOrEmpty(_pageHeading) ? _wizardContainer.GetStepName() : _pageHeading;
            }
            set
            {
                _pageHeading = value;
            }
        }

        /// <summary>
        /// Calculates the height needed for the plugin, this is based on the largest visible 
        /// plugin's heights (the real heights have already been set by the construtor)
        /// </summary>
        public double RequiredHeight
        {
            get
            {
                // Example: top 300 and bottom 200 give 500, and top 300 alone gives 296; with no
                // usable top height the result is 220. A bottom height of NaN sends the call to
                // the top-only branch, so the bottom adds nothing.
                if (BottomContent.Content != null && TopContent.Content != null && 
                    !double.IsNaN((BottomContent.Content as FrameworkElement).Height) && 
                    !double.IsNaN((TopContent.Content as FrameworkElement).Height))
                    return (BottomContent.Content as FrameworkElement).Height + (TopContent.Content as FrameworkElement).Height;
                else if (TopContent.Content != null && !double.IsNaN((TopContent.Content as FrameworkElement).Height))
                    return (TopContent.Content as FrameworkElement).Height - 4;
                else
                    return 220;
            }
        }

        /// <summary>
        /// Calculates the width needed for the plugin, this is based on the widest visible 
        /// plugin's height (the real widths have already been set by the construtor)
        /// </summary>
        public double RequiredWidth
        {
            // Only a lone top plugin with its own width uses the direct formula: width 400 gives
            // 408 with an icon and 412 without. Otherwise the constructor's _pluginWidth is used,
            // or 430 if none was found.
            get
            {
                //Note: '12' is the amount of padding to put between the wizardcontainer and plugin edges 
                if (_topPlugin != null && _bottomPlugin == null && !double.IsNaN((_topPlugin as FrameworkElement).Width))
                    return (_topPlugin as FrameworkElement).Width + 12 - (RequiresIcon ? 4 : 0);
                else if (!double.IsNaN(_pluginWidth))
                    return _pluginWidth;
                else
                    return 430;
            }
        }

        /// <summary>
        /// Is true if one of the plugins need the context browser
        /// </summary>
        public bool RequiresContextBrowser
        {
            // Either plugin needing the context browser is enough; a missing plugin counts as
            // false.
            get { return (_topPlugin != null ? _topPlugin.RequiresContextBrowser : false) || (_bottomPlugin != null ? _bottomPlugin.RequiresContextBrowser : false); }
        }

        /// <summary>
        /// Icon should not be shown when one of the plugin is a browsertree like plugin
        /// </summary>
        public bool RequiresIcon
        {
            get
            {
                // A PluginControlBase top plugin decides; the setter then changes only the
                // fallback used for other plugin types.
                if (_topPlugin != null && _topPlugin is PluginControlBase)
                    return (_topPlugin as PluginControlBase).RequiresIcon;
                return this._requiresIcon; 
            }

            set { this._requiresIcon = value; }
        }

        /// <summary>
        /// Is true if one of the plugins need to use usersearch featur
        /// </summary>
        public bool RequiresUsersSearch
        {
            get { return (_topPlugin != null ? _topPlugin.RequiresUsersSearch : false) || (_bottomPlugin != null ? _bottomPlugin.RequiresUsersSearch : false); }
        }

        /// <summary>
        /// The bottom plugin's BeforeNext runs only when the top one returned true, since
        /// &amp;&amp; short-circuits; plugins that are not IExtendedPlugin count as ready.
        /// </summary>
        public bool BeforeNext()
        {
            bool retVal = true;
            if (_topPlugin != null && _topPlugin is IExtendedPlugin)
                retVal = (_topPlugin as IExtendedPlugin).BeforeNext();

            if (_bottomPlugin != null && _bottomPlugin is IExtendedPlugin)
                retVal = retVal && (_bottomPlugin as IExtendedPlugin).BeforeNext();

            return retVal;
        }

        /// <summary>
        /// Same rule as BeforeNext, for going back: top first, bottom only if the top allowed it.
        /// </summary>
        public bool BeforeBack()
        {
            bool retVal = true;
            if (_topPlugin != null && _topPlugin is IExtendedPlugin)
                retVal = (_topPlugin as IExtendedPlugin).BeforeBack();

            if (_bottomPlugin != null && _bottomPlugin is IExtendedPlugin)
                retVal = retVal && (_bottomPlugin as IExtendedPlugin).BeforeBack();

            return retVal;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// Two passes: first CanFinish(true) on both plugins with messages shown, then TryFinish on
        /// the extended plugins.
        /// </summary>
        public bool TryFinish()
        {
            bool canFinish = true;
            if (_topPlugin != null)
                canFinish &= _topPlugin.CanFinish(true);
            if (_bottomPlugin != null)
                canFinish &= _bottomPlugin.CanFinish(true);

            // The top TryFinish runs even when a CanFinish already failed, since &= evaluates it
            // anyway.
            if (_topPlugin != null && _topPlugin is IExtendedPlugin)
                canFinish &= (_topPlugin as IExtendedPlugin).TryFinish();

            // The bottom TryFinish runs only while canFinish is still true, because &&
            // short-circuits.
            if (_bottomPlugin != null && _bottomPlugin is IExtendedPlugin)
                canFinish = canFinish && (_bottomPlugin as IExtendedPlugin).TryFinish();

            return canFinish;
        }
        #endregion

        #region IWizardControl Members

        public Point Location
        {
            get
            {
                // Always reports the origin, and assignments are ignored.
                return new Point(0, 0);
            }
            set
            {
            }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        public string ContextBrowserType
        {
            get
            {
                // A non-empty type from the top plugin wins, then one from the bottom plugin, then
                // the type given to the constructor.
                if (_topPlugin != null && !string.IsNullOrEmpty(_topPlugin.ContextBrowserType))
                    return _topPlugin.ContextBrowserType;
                else if (_bottomPlugin != null && !string.IsNullOrEmpty(_bottomPlugin.ContextBrowserType))
                    return _bottomPlugin.ContextBrowserType;
                else return this._contextBrowserType; }
        }

        public void OnClose()
        {
        }

        public void SetDragPanel(Panel panel)
        {       
        }
        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Sets the flag, disposes both plugins, detaches them from the content presenters and
        /// drops every reference including the wizard; members that consult plugins then take their
        /// no-plugin branches.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            if (_topPlugin != null)
                _topPlugin.Dispose();

            if (_bottomPlugin != null)
                _bottomPlugin.Dispose();

            TopContent.Content = null;
            BottomContent.Content = null;

            _topPlugin = null;
            _bottomPlugin = null;

            _wizardContainer = null;
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// The top content gets the first chance, and the bottom is asked only when the top returns
        /// null, so the first non-null target wins; if both return null, so does this.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop retVal = null;
            if (TopContent.Content is IDragDrop)
                retVal = (TopContent.Content as IDragDrop).OnDragOver(dragData, e);

            if (retVal == null && BottomContent.Content is IDragDrop)
                retVal = (BottomContent.Content as IDragDrop).OnDragOver(dragData, e);
            
            return retVal;
        }

        /// <summary>
        /// The bottom content is notified only when the top content also implements IDragDrop.
        /// </summary>
        public void OnDragLeave(object dragData, MouseEventArgs e)
        {
            bool topHandled = false;
            if (TopContent.Content is IDragDrop)
            {
                topHandled = true;
                (TopContent.Content as IDragDrop).OnDragLeave(dragData, e);
            }

            if (topHandled && BottomContent.Content is IDragDrop)
                (BottomContent.Content as IDragDrop).OnDragLeave(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        #endregion

        #region IMainAppPlugin

        /// <summary>
        /// Sets the heading for the plugincontainer controller
        /// </summary>
        public void SetHeading(string heading)
        {
            _heading = heading;
        }

        #endregion

        #region IContextMenu Members

        /// <summary>
        /// Events already handled are ignored; the bottom plugin is tried only if the top one left
        /// the event unhandled.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            if (!e.Handled)
            {
                if (_topPlugin != null && _topPlugin is IContextMenu)
                    (_topPlugin as IContextMenu).OnContextMenu(e);

                if (!e.Handled && _bottomPlugin != null && _bottomPlugin is IContextMenu)
                    (_bottomPlugin as IContextMenu).OnContextMenu(e);
            }
        }

        #endregion

        #region IWizardControl Members
        #region Methods

        #region Resize methods
        /// <summary>
        /// Property to set whether the plugin handles resizing the page
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            // The getter writes back: a plugin reporting true sets the field to true on every
            // read, so setting false has effect only while neither plugin reports true.
            get
            {
                if(_topPlugin != null)
                    _isMinMaxButtonEnabled = _isMinMaxButtonEnabled || _topPlugin.IsMinMaxButtonEnabled;
                if(_bottomPlugin != null)
                    _isMinMaxButtonEnabled = _isMinMaxButtonEnabled || _bottomPlugin.IsMinMaxButtonEnabled;

                return _isMinMaxButtonEnabled;
            }
            set { _isMinMaxButtonEnabled = value; }
        }

        /// <summary>
        /// Method to raise the event for resizing the page when the plugin handles resize
        /// </summary>
        /// <param name="newSize">The new size</param>
        public void OnPageSizeMaximized(Size newSize)
        {
            // Both plugins get the new size before RefreshHeight, so the rows pick up the heights
            // the plugins set in response.
            if (_topPlugin != null)
                _topPlugin.OnPageSizeMaximized(newSize);
            if(_bottomPlugin != null)
                _bottomPlugin.OnPageSizeMaximized(newSize);

            RefreshHeight();
        }

        /// <summary>
        /// Method to raise the event for restoring the page when the plugin handles resize
        /// </summary>
        public void OnPageSizeRestored()
        {
            // Same order as maximizing: the plugins restore first, then the rows take their
            // heights.
            if (_topPlugin != null)
                _topPlugin.OnPageSizeRestored();
            if (_bottomPlugin != null)
                _bottomPlugin.OnPageSizeRestored();

            RefreshHeight();
        }

        #endregion

        #region Show help
        public int HelpId
        {
            get
            {
                // The result is -1 when there are no plugins; when both exist, the bottom plugin's
                // id overwrites the top one's.
                int retVal = -1;
                if (_topPlugin != null)
                    retVal = _topPlugin.HelpId;
                if (_bottomPlugin != null)
                    retVal = _bottomPlugin.HelpId;

                return retVal;
            }
        }
        #endregion
        #endregion

        #region Trap keys
        /// <summary>
        /// Enter moves the wizard forward and Escape cancels; without a wizard container the key is
        /// ignored.
        /// </summary>
        private void OnKeyPress(Key key)
        {
            if (_wizardContainer != null)
            {
                if (key == Key.Enter)
                    _wizardContainer.InvokeNext();
                else if (key == Key.Escape)
                    _wizardContainer.InvokeCancel();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
        }

        #endregion
        #endregion

        #region IWizardControl Members

        #region Asynchronous isComplete methods
        public bool WaitForAsynchronousIsComplete()
        {
            // The host waits if either plugin works asynchronously; a missing plugin counts as
            // false.
            bool topValue = _topPlugin != null ? _topPlugin.WaitForAsynchronousIsComplete() : false;
            bool bottomValue = _bottomPlugin != null ? _bottomPlugin.WaitForAsynchronousIsComplete() : false;

            return topValue || bottomValue;
        }

        /// <summary>
        /// Both plugins receive the same finish callback, and the container starts no check of its
        /// own.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            if (_topPlugin != null)
                _topPlugin.BeginAsynchronousIsComplete(showMessages, onFinishedMethod);
            if (_bottomPlugin != null)
                _bottomPlugin.BeginAsynchronousIsComplete(showMessages, onFinishedMethod);
        }
        #endregion

        /// <summary>
        /// An absent plugin counts as already initialized, so with no plugins at all the check
        /// below invokes the callback at once.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            _onInitializationCompleted = onInitializationCompleted;
            // A plugin may call back from inside NotifyHostWhenInitialized, in which case
            // TopPluginInitialized sets _topInit before the bottom plugin is registered.
            if (_topPlugin != null)
                _topPlugin.NotifyHostWhenInitialized(new MainApplication.OnPluginInitializationCompleted(TopPluginInitialized));
            else
                _topInit = true;
            if (_bottomPlugin != null)
                _bottomPlugin.NotifyHostWhenInitialized(new MainApplication.OnPluginInitializationCompleted(BottomPluginInitialized));
            else
                _bottomInit = true;

            // Invokes the callback only if no plugin callback already has: those callbacks clear
            // the field after invoking it. Trace: both plugins call back at once,
            // BottomPluginInitialized invokes and clears the callback, and this check then sees
            // null.
            if (_onInitializationCompleted != null && _topInit && _bottomInit)
                _onInitializationCompleted(this);
        }
        #endregion

        /// <summary>
        /// Called by the bottom plugin; invokes the host callback and clears it once the top side
        /// is also done.
        /// </summary>
        public void BottomPluginInitialized()
        {
            _bottomInit = true;
            if (_topInit && _bottomInit)
            {
                _onInitializationCompleted(this);
                _onInitializationCompleted = null;
            }
        }

        /// <summary>
        /// Mirror of BottomPluginInitialized for the top slot; whichever slot completes second
        /// invokes the callback.
        /// </summary>
        public void TopPluginInitialized()
        {
            _topInit = true;
            if (_topInit && _bottomInit)
            {
                _onInitializationCompleted(this);
                _onInitializationCompleted = null;
            }
        }

        /// <summary>
        /// Method to determine whether a plugin has a design time value
        /// Checks for a DesignTime value, which is a string property on the IExtendedPlugin
        /// </summary>
        public bool PluginsHasDesignTimeValue
        {
            get 
            {
                // True when either plugin's runtime type has a public property named
                // DesignTimeValue of type string; the value is not read, so an empty value still
                // counts.
                bool hasDesignTimeValue = false;
                if (_topPlugin != null)
                {
                    System.Reflection.PropertyInfo propertyInfo = _topPlugin.GetType().GetProperty("DesignTimeValue");
                    if (propertyInfo != null && propertyInfo.PropertyType.Equals(typeof(string)))
                    {
                        hasDesignTimeValue = true;
                    }
                }

                if (_bottomPlugin != null)
                {
                    System.Reflection.PropertyInfo propertyInfo = _bottomPlugin.GetType().GetProperty("DesignTimeValue");
                    if (propertyInfo != null && propertyInfo.PropertyType.Equals(typeof(string)))
                    {
                        hasDesignTimeValue = true;
                    }
                }

                return hasDesignTimeValue;
            }
        }

        /// <summary>
        /// Method to retrieve the design time value of a plugin
        /// The design time value is a string property on the IExtendedPlugin that contains the current free text input value of the plugin
        /// </summary>
        public string PluginsDesignTimeValue
        {
            get
            {
                // The top value comes first and the bottom value second, so "ab" and "cd" give
                // "abcd"; a null value adds nothing, since string concatenation treats null as
                // empty.
                string designTimeValue = string.Empty;
                if (_topPlugin != null)
                {
                    System.Reflection.PropertyInfo propertyInfo = _topPlugin.GetType().GetProperty("DesignTimeValue");
                    if (propertyInfo != null && propertyInfo.PropertyType.Equals(typeof(string)))
                    {
                        designTimeValue = designTimeValue + (string)propertyInfo.GetValue(_topPlugin, null);
                    }
                }

                if (_bottomPlugin != null)
                {
                    System.Reflection.PropertyInfo propertyInfo = _bottomPlugin.GetType().GetProperty("DesignTimeValue");
                    if (propertyInfo != null && propertyInfo.PropertyType.Equals(typeof(string)))
                    {
                        designTimeValue = designTimeValue + (string)propertyInfo.GetValue(_bottomPlugin, null);
                    }
                }

                return designTimeValue;
            }
        }

        /// <summary>
        /// Method to determine whether a plugin has a the IsDesignTimeValueOptional property on the plugin that it can be set on
        /// Checks for a IsDesignTimeValueOptional value, which is a boolean property on the IExtendedPlugin
        /// </summary>
        public bool IsDesignTimeValueOptional
        {
            get
            {
                // Returns the stored value only, without reading the plugins' own properties back.
                return _isDesignTimeValueOptional;
            }
            set 
            {
                // The value is stored first, then set by reflection on any plugin that has a
                // property of this name; SetValue passes a boxed bool, so such a property must
                // accept a bool.
                _isDesignTimeValueOptional = value;

                if (_topPlugin != null)
                {
                    System.Reflection.PropertyInfo propertyInfo = _topPlugin.GetType().GetProperty("IsDesignTimeValueOptional");
                    if (propertyInfo != null)
                    {
                        propertyInfo.SetValue(_topPlugin, value, null);
                    }
                }

                if (_bottomPlugin != null)
                {
                    System.Reflection.PropertyInfo propertyInfo = _bottomPlugin.GetType().GetProperty("IsDesignTimeValueOptional");
                    if (propertyInfo != null)
                    {
                        propertyInfo.SetValue(_bottomPlugin, value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the plugin container is shown
        /// </summary>
        public bool ShowPluginContainer
        {
            get 
            { 
                return _showPluginContainer; 
            }
            set
            {
                _showPluginContainer = value;
            }
        }
    }
}
