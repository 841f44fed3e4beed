/*
 * Builds and shows the popup wizard that edits a process activity, and also cleans the
 * recent-process list and requests process XML from a SOAP web service. ShowWizard takes a client
 * path (no event XML, or a custom client) or a server path, and fills a WizardContainer with
 * built-in pages, plugin pages and event-wizard assemblies. It then hands off to
 * ConfigureCallBackAndOutcomes, which may add a merge page and opens the popup. That method also
 * attaches a Closed handler that writes the results to the activity, or reverts or deletes it.
 * These steps share state through instance fields: the current container, the plugin screen lists,
 * the first-run flag and the re-entrancy flag. The custom-client path stores its arguments in
 * fields and returns early, so a plugin-loaded callback can finish the work. LoadProcess picks one
 * of three asynchronous service calls, and its connection failures are passed to a completion
 * handler as well.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, Sourcecode.WebDesigner.Designer.MVC.IContent, Sourcecode.WebDesigner.Designer.MVC.IContextMenu
    {
        #region local members

        /// <summary>
        /// Process being designed, read-only through Process. ShowWizard scans its Activities to
        /// keep display names unique, and it is passed to the wizard page controls.
        /// </summary>
        private SourceCode.WebDesigner.Designer.ObjectModel.Process _process;

        /// <summary>
        /// Read when the wizard opens: if it is true and the container holds exactly
        /// _dynamicPagesCount pages, the popup is collapsed instead of shown. The Closed handler
        /// sets it back to false along with the count.
        /// </summary>
        private bool _isDynamicPage;

        #endregion

        #region public properties

        /// <summary>
        /// Exposes the backing field without a setter, so callers cannot swap the process through
        /// this property.
        /// </summary>
        public SourceCode.WebDesigner.Designer.ObjectModel.Process Process  { get { return _process; } }

        #endregion

        #region Activity interaction
        /// <summary>
        /// Called by the Activity class to pop up its wizard.
        /// </summary>
        /// <param name="activity">New (default) or existing activity to go through eventwizard for.</param>
        /// <param name="isNew">Is it a new activity or not.</param>
        /// <param name="deleteOnCancel">Should the activity be deleted upon cancel or not.</param>
        /// <param name="createName">Create a new unique name or not for the activity.</param>
        internal void ShowWizard(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity, bool isNew, bool deleteOnCancel, bool createName)
        {
            // Any exception from page setup, XML parsing or plugin creation lands in the outer
            // catch. That catch clears the re-entrancy flag and shows the message, so a failed
            // attempt does not block later ones.
            try
            {
                // Re-entrancy guard: a second request while a wizard is open is ignored. The flag
                // is cleared when the wizard closes, when no popup ends up being shown, or when
                // setup fails.
                if (this._isShowingActivityWizard)
                {
                    return;
                }

                // Set before any work so that calls arriving during setup, or while the popup is
                // open, return at the guard above.
                this._isShowingActivityWizard = true;
                // Cleared here and set back to true only after an event-wizard assembly finishes
                // Load, so callbacks fired during loading can tell that the server wizard is not
                // yet initialised.
                this._initWizardForServerEvents = false;

                // New activities start on the event pages. The naming branch below also forces
                // this, so on the server path an activity that was just named skips the general
                // and outcomes pages.
                bool goToEventPage = isNew;
                bool isClient = false;

                // Read in two places: the form-plugin filter, which hides pages on first load, and
                // the finish handler, which generates outcomes only on a first run.
                this._isFirstRun = isNew;

                // An activity takes the client path when it has no event-wizard XML or is flagged
                // as a custom client. Every other activity takes the server path.
                if (string.IsNullOrEmpty(activity.WizardEventXml) || activity.CustomClient)
                    isClient = true;

                // Naming needs event XML. The default name comes from the root's description
                // attribute, or "Activity" if that attribute is missing. Illegal characters are
                // stripped, and a number is appended until no other activity has the same display
                // name.
                if (createName && !string.IsNullOrEmpty(activity.WizardEventXml))
                {
                    XDocument doc = XDocument.Parse(activity.WizardEventXml);
                    string activityName = "Activity";
                    if (doc.Root.Attributes().Count(tmp => tmp.Name == "description") > 0)
                        activityName = doc.Root.Attributes().Single(tmp => tmp.Name == "description").Value;

                    activityName = StripIllegalCharacters(activityName);
                    string activityOrgName = activityName;
                    int cnt = 0;
                    bool renamed = true;

                    // The scan restarts after each rename, so a new candidate is checked against
                    // every activity again. Example: with "Approve" and "Approve1" present,
                    // "Approve" becomes "Approve1", is rechecked, and ends as "Approve2".
                    while (renamed)
                    {
                        renamed = false;
                        foreach (SourceCode.WebDesigner.Designer.ObjectModel.Activity act in _process.Activities)
                        {
                            // Skips the activity being named, so it never clashes with itself. The
                            // comparison uses the current culture and ignores case, so "approve"
                            // clashes with "Approve".
                            if (!object.ReferenceEquals(act, activity))
                                if (string.Compare(act.DisplayName, activityName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    cnt++;
                                    activityName = activityOrgName + cnt.ToString();
                                    renamed = true;
                                    break;
                                }
                        }
                    }

                    activity.DisplayName = activityName;
                    // Receives the name without a suffix. The system name is made unique
                    // separately from the display name chosen above.
                    EnsureUniqueActivitySystemName(ref activity, activityOrgName);

                    goToEventPage = true;
                }

                _currentWizardContainer = new WizardContainer();

                bool isShowingSilverlightEventsWithPages = false;
                Sourcecode.WebDesigner.Designer.MVC.EventWizardAssemblyList assembly = null;

                if (isClient)
                {
                    _currentWizardContainer.SetIcon(new WizardIcons.ClientWizardIcon());

                    // DesignerPlugins is parsed as XML. If it has a FormPlugin/Images element, the
                    // Wizard child's value gives a server-style icon that replaces the client icon
                    // set just above.
                    XElement root = XElement.Parse(MainApplication.MainApplicationControl.DesignerPlugins);
                    if (root != null)
                    {
                        XElement formPlugin = root.Element("FormPlugin");
                        if (formPlugin != null)
                            if (formPlugin.Element("Images") != null)
                                _currentWizardContainer.SetIcon(new WizardIcons.ServerWizardIcon((formPlugin.Element("Images").Element("Wizard").Value), ServerWizardIconSizes.s40));
                    }

                    _clientWizardControl = new ClientWizardControl(this._process, _currentWizardContainer, activity.DisplayName, activity.Description, activity.Actions, false, activity.BatchProcessed, isNew, activity.FormPluginData, activity.AutoGenerateOutcomes, activity.Name, activity.Guid.ToString("B"), activity.IsLocked);
                    _currentWizardContainer.AddPage(_clientWizardControl);

                    // The activity control's offset from the designer's render root is taken here.
                    // Its vertical component is passed to the outcomes page.
                    MatrixTransform transform = (MatrixTransform)_designerControl.GetActivityControl(activity).TransformToVisual(_designerControl.RenderRoot);

                    // Built in every case, but added only for existing activities. The activity's
                    // Actions text is split on carriage returns, so each line becomes one action.
                    NewOutcomesWizardControl newOutcomesControl = new NewOutcomesWizardControl(activity == null ? string.Empty : activity.Guid.ToString("B"), activity.FromLines[0].Guid.ToString("B"), this._process, (int)activity.Level, false, activity.Lines, activity.Actions.Split('\r'), string.Empty, false, transform.Matrix.OffsetY);

                    if (!isNew)
                    {
                        _currentWizardContainer.AddPage(newOutcomesControl);
                    }

                    // A custom client with plugin XML gets its icon from Images/Wizard. Its
                    // arguments are stored in fields and the method returns before
                    // ConfigureCallBackAndOutcomes, so plugin_ClientPluginLoaded has to finish the
                    // setup. If this block throws, the message is shown and the normal client
                    // pages are built instead.
                    if (activity.CustomClient)
                    {
                        if (!string.IsNullOrEmpty(activity.Plugin))
                            try
                            {
                                _currentWizardContainer.SetIcon(this.GetImage(XElement.Parse(activity.Plugin).XPathSelectElement("Images/Wizard").Value));

                                _activity = activity;
                                this._isClient = isClient;
                                _goToEventPage = goToEventPage;
                                _isShowingSilverlightEventsWithPages = isShowingSilverlightEventsWithPages;
                                _assembly = assembly;
                                _deleteOnCancel = deleteOnCancel;

                                // The FormPlugin root element of the activity's plugin XML is
                                // wrapped. Single throws if there is no such root, and the catch
                                // below handles that.
                                Sourcecode.WebDesigner.Designer.MVC.DesignerPlugin plugin = new Sourcecode.WebDesigner.Designer.MVC.DesignerPlugin(XDocument.Parse(activity.Plugin).Elements().Single(tmp => tmp.Name == "FormPlugin"));
                                _plugin = plugin;
                                plugin.PluginLoaded += new EventHandler(plugin_ClientPluginLoaded);
                                return;
                            }
                            catch (Exception ex)
                            {
                                Page.MainPage.ShowMessage(ex.Message, false);
                            }
                    }
                    else
                    {
                        // The WHAT and WHERE plugins must each return exactly one page. Otherwise
                        // the exception is caught, its message shown, and no plugin page is added.
                        // When both plugins exist, they share one container: WHAT on top, WHERE
                        // below.
                        if (MainApplicationControl.Plugins.ContainsKey("WHAT") || (MainApplicationControl.Plugins.ContainsKey("WHERE")))
                            try
                            {
                                // first (or only) page is WHAT plugin.
                                if (MainApplicationControl.Plugins.ContainsKey("WHAT") && MainApplicationControl.Plugins.ContainsKey("WHERE"))
                                {
                                    List<System.Windows.Controls.UserControl> whatScreens = MainApplicationControl.Plugins["WHAT"].CreatePlugin(Sourcecode.WebDesigner.Designer.MVC.DesignerPluginTypes.Class, activity == null ? string.Empty : activity.WhatData);
                                    List<System.Windows.Controls.UserControl> whereScreens = MainApplicationControl.Plugins["WHERE"].CreatePlugin(Sourcecode.WebDesigner.Designer.MVC.DesignerPluginTypes.Class, activity == null ? string.Empty : activity.WhereData);
                                    if (whatScreens.Count != 1)
                                        throw new Exception("WHAT-plugin must have exactly one page.");
                                    if (whereScreens.Count != 1)
                                        throw new Exception("WHERE-plugin must have exactly one page.");

                                    _pluginsScreen = new PluginContainer("UserForm", whatScreens[0] as SourceCode.WebDesigner.DesignerPlugin.IPlugin, whereScreens[0] as SourceCode.WebDesigner.DesignerPlugin.IPlugin);
                                }
                                else if (MainApplicationControl.Plugins.ContainsKey("WHAT"))
                                {
                                    List<System.Windows.Controls.UserControl> whatScreens = MainApplicationControl.Plugins["WHAT"].CreatePlugin(Sourcecode.WebDesigner.Designer.MVC.DesignerPluginTypes.Class, activity == null ? string.Empty : activity.WhatData);
                                    if (whatScreens.Count != 1)
                                        throw new Exception("WHAT-plugin must have exactly one page.");
                                    // With only WHAT present, the activity itself is passed to the
                                    // container as its third argument.
                                    _pluginsScreen = new PluginContainer("UserForm", whatScreens[0] as SourceCode.WebDesigner.DesignerPlugin.IPlugin, activity);
                                }
                                else if (MainApplicationControl.Plugins.ContainsKey("WHERE"))
                                {
                                    List<System.Windows.Controls.UserControl> whereScreens = MainApplicationControl.Plugins["WHERE"].CreatePlugin(Sourcecode.WebDesigner.Designer.MVC.DesignerPluginTypes.Class, activity == null ? string.Empty : activity.WhereData);
                                    if (whereScreens.Count != 1)
                                        throw new Exception("WHERE-plugin must have exactly one page.");
                                    _pluginsScreen = new PluginContainer("UserForm", whereScreens[0] as SourceCode.WebDesigner.DesignerPlugin.IPlugin);
                                }

                                _currentWizardContainer.AddPage(_pluginsScreen);
                            }
                            catch (Exception ex)
                            {
                                Page.MainPage.ShowMessage(ex.Message, false);
                            }

                        // add extra pages from the form plugin
                        if (MainApplicationControl.Plugins.ContainsKey("FORMPLUGIN"))
                            try
                            {
                                if (MainApplicationControl.Plugins.ContainsKey("FORMPLUGIN"))
                                {
                                    _userFormScreens = new List<PluginContainer>();
                                    // The form plugin receives isNew as "True" or "False", plus
                                    // the activity's saved form data and the container. It can
                                    // return any number of pages, and each page is handled in its
                                    // own try, so a bad page does not stop the rest.
                                    foreach (System.Windows.Controls.UserControl screen in MainApplicationControl.Plugins["FORMPLUGIN"].CreatePlugin(Sourcecode.WebDesigner.Designer.MVC.DesignerPluginTypes.Class, isNew.ToString(), activity.FormPluginData, _currentWizardContainer))
                                    {
                                        try
                                        {
                                            // A page is added unless three things all hold: it
                                            // implements IPluginHideOnFirstRun, it asks to be
                                            // hidden on first load, and this is a first run. Only
                                            // added pages are kept in _userFormScreens, so only
                                            // they contribute data when the wizard finishes.
                                            if (screen is Sourcecode.WebDesigner.Designer.MVC.IPluginHideOnFirstRun && !(screen as Sourcecode.WebDesigner.Designer.MVC.IPluginHideOnFirstRun).HidePageOnFirstLoad || !(screen is Sourcecode.WebDesigner.Designer.MVC.IPluginHideOnFirstRun) || screen is Sourcecode.WebDesigner.Designer.MVC.IPluginHideOnFirstRun && !_isFirstRun)
                                            {
                                                PluginContainer ndc = new PluginContainer("UserForm", screen as SourceCode.WebDesigner.DesignerPlugin.IPlugin);
                                                _currentWizardContainer.AddPage(ndc);
                                                _userFormScreens.Add(ndc);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Page.MainPage.ShowMessage(ex.Message, false);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Page.MainPage.ShowMessage(ex.Message, false);
                            }
                    }

                    // The people page and any client-email plugin pages come after the form-plugin
                    // pages, so they appear later in the wizard.
                    CreateClientControlContent(activity);
                }
                else
                {
                    // The server path starts from the event XML. The container receives the
                    // prerequired event data and the default help id, and its icon is loaded by
                    // file name from the server's images folder.
                    _currentWizardContainer.ProcessPrerequiredEventData(activity.WizardEventXml);

                    _currentWizardContainer.SetDefaultHelpId(activity.WizardEventHelpId);
                    _currentWizardContainer.SetIcon(this.GetImage(activity.WizardWizardImage));

                    // Existing, unrenamed activities first show the general page and the outcomes
                    // page. New or freshly named activities go straight to the event pages.
                    if (!goToEventPage)
                    {
                        _clientWizardControl = new ClientWizardControl(this._process, this._currentWizardContainer, activity.DisplayName, activity.Description, string.Empty, true, activity.BatchProcessed, isNew, activity.FormPluginData, activity.AutoGenerateOutcomes, activity.Name, activity.Guid.ToString("B"), activity.IsLocked);
                        _currentWizardContainer.AddPage(_clientWizardControl);

                        //show new outcomes page.
                        MatrixTransform transform = (MatrixTransform)_designerControl.GetActivityControl(activity).TransformToVisual(_designerControl.RenderRoot);
                        NewOutcomesWizardControl newOutcomesControl = new NewOutcomesWizardControl(activity == null ? string.Empty : activity.Guid.ToString("B"), activity.FromLines[0].Guid.ToString("B"), this._process, (int)activity.Level, true, activity.Lines, activity.Actions.Split('\r'), activity.WizardWizardImage, false, transform.Matrix.OffsetY);

                        _currentWizardContainer.AddPage(newOutcomesControl);
                    }

                    // Server-rendered event pages are used only when the activity reports pages
                    // and has no Silverlight wizard XML. In that case dragging is turned off for
                    // the whole wizard.
                    if (activity.WizardPageCount > 0)
                        if (string.IsNullOrEmpty(activity.SilverlightWizardXml))
                        {
                            ServerWizardContainer workWizardStep = new ServerWizardContainer(activity, goToEventPage, "EventData");
                            _currentWizardContainer.AddPage(workWizardStep);

                            // disable dragging for server eventpages
                            _currentWizardContainer.DisableWizardDrag();
                        }

                    // The Silverlight path shows a loading state, records whether the single Pages
                    // element has any children, and starts loading the event-wizard assemblies.
                    // Single throws if Pages is missing or repeated, which is handled by the outer
                    // catch.
                    if (!string.IsNullOrEmpty(activity.SilverlightWizardXml))
                    {
                        _currentWizardContainer.ShowLoading();

                        XDocument doc = XDocument.Parse(activity.SilverlightWizardXml);
                        isShowingSilverlightEventsWithPages = doc.Root.Elements().Single(tmp => tmp.Name == "Pages").Elements().Count() > 0;
                        assembly = MainApplicationControl.LoadEventWizard(doc.Root, doc, _currentWizardContainer, activity, null);
                        // Attached before Load is called, so assemblies that finish loading right
                        // away still raise the handler.
                        assembly.AllAssembliesLoaded += new EventHandler(assembly_EventWizardAssemblyLoaded);

                        // server-based eventwizards are not initialized while the assemblies load.
                        _initWizardForServerEvents = false;
                        assembly.Load(doc, _currentWizardContainer, activity);
                        _initWizardForServerEvents = true;
                    }
                }

                // Custom-client activities whose plugin is loading returned above and are finished
                // by the plugin-loaded callback.
                ConfigureCallBackAndOutcomes(activity, isClient, goToEventPage, isShowingSilverlightEventsWithPages, assembly, deleteOnCancel);
            }
            catch (Exception ex)
            {
                // Frees the guard so that a later ShowWizard call can open a wizard again.
                this._isShowingActivityWizard = false;
                Page.MainPage.ShowMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// Builds an Image whose address is RootURL followed by "/images/" and the name. If the
        /// image fails to load, the current container's icon becomes the default icon. The image is
        /// drawn at 80% size, scaled from its top centre.
        /// </summary>
        private Image GetImage(string imageName)
        {
            Image workImage = new Image();
            BitmapImage bi = new BitmapImage(new Uri(MainApplication.MainApplicationControl.RootURL + "/images/" + imageName));
            workImage.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(img_ImageFailed);
            workImage.Source = bi;
            ScaleTransform ScaleTx = new ScaleTransform();
            ScaleTx.ScaleX = ScaleTx.ScaleY = 0.8;
            workImage.RenderTransformOrigin = new Point(0.5, 0);
            workImage.RenderTransform = ScaleTx;
            
            return workImage;
        }

        /// <summary>
        /// Resets the values that ShowWizard stores for the custom-client plugin path. The
        /// re-entrancy flag, the current container and the client wizard control are left
        /// unchanged.
        /// </summary>
        private void ClearLocalValues()
        {
            _activity = null;
            _plugin = null;
            _isClient = false;
            _goToEventPage = false;
            _isShowingSilverlightEventsWithPages = false;
            _assembly = null;
            _pluginsScreen = null;
            _userFormScreens = null;
            _clientEmailScreens = null;
            _deleteOnCancel = false;
        }

        /// <summary>
        /// Finishes the wizard begun by ShowWizard and is called with the same arguments. It may
        /// add a merge page, shows the popup when there are pages, and sets the Closed handler that
        /// commits or undoes the changes.
        /// </summary>
        private void ConfigureCallBackAndOutcomes(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity, bool isClient, bool goToEventPage, bool isShowingSilverlightEventsWithPages, Sourcecode.WebDesigner.Designer.MVC.EventWizardAssemblyList assembly, bool deleteOnCancel)
        {
            // merge rule page
            if (activity.FromLines.Count > 1)
                if (isClient || (!isClient && !goToEventPage))
                {
                    int cnt = 0;
                    foreach (SourceCode.WebDesigner.Designer.ObjectModel.Line l in activity.FromLines)
                    {
                        if (l.From.Level < activity.Level)
                            cnt++;
                    }
                    if (cnt > 1)
                    {
                        MergeRuleControl merge = new MergeRuleControl(activity.FromLines, activity.MergeLineNames);
                        _currentWizardContainer.AddPage(merge);
                    }
                }

            // The popup is needed if the container has pages now, or if a Silverlight wizard will
            // supply pages after loading.
            if (_currentWizardContainer != null && (_currentWizardContainer.Pages.Count > 0 || (isShowingSilverlightEventsWithPages)))
            {
                bool startLoading = true;
                // Disables this control while the wizard is open. The Closed handler turns it back
                // on.
                this.IsEnabled = false;

                _currentWizardContainer.CanInvokeClose();
                Popup wizPopup = Page.MainPage.ShowPopup(_currentWizardContainer, null, true);

                // When the container has no pages, or matches the dynamic page count, the popup
                // exists but is collapsed. The loading state is then left alone, because nothing
                // visible is waiting on it.
                if ((_isDynamicPage && _currentWizardContainer.Pages.Count == _dynamicPagesCount) || _currentWizardContainer.Pages.Count == 0)
                {
                    _popUpHidden = true;
                    startLoading = false;
                    wizPopup.Visibility = Visibility.Collapsed;
                }
                _currentWizardContainer.SetPopup(wizPopup);

                // With an event-wizard assembly, the popup is handed to it, the container is sized
                // to its first page, and the loading state is hidden when the popup is visible.
                if (assembly != null)
                {
                    assembly.SetWizardPopup(wizPopup);
                    if (_currentWizardContainer.Pages.Count > 0)
                    {
                        _currentWizardContainer.DoResize(_currentWizardContainer.Pages[0]);
                        if (startLoading)
                            _currentWizardContainer.HideLoading();
                    }
                }


                Panel popupDragPanel = Page.MainPage.GetPopupDragPanel(wizPopup);

                _currentWizardContainer.SetDragPanel(popupDragPanel);
                _currentWizardContainer.WaitForPagesToInitialize();

                // Declared before it is assigned so the lambda can refer to itself and unsubscribe
                // from Closed when it runs.
                EventHandler wizardClosedDelegate = null;
                wizardClosedDelegate = (a, b) =>
                {
                    _designerControl.DisableRefresh();

                    // On finish the page values are applied to the activity, and a system name is
                    // created if only a display name is set. The plugin results are then stored:
                    // WHAT/WHERE separately, form-plugin XML joined in page order, and
                    // client-email XML joined the same way.
                    if (_currentWizardContainer.Finished)
                    {
                        _currentWizardContainer.ApplyToActivity(activity);
                        if (!string.IsNullOrEmpty(activity.DisplayName) && string.IsNullOrEmpty(activity.Name))
                            EnsureUniqueActivitySystemName(ref activity, activity.DisplayName);

                        if (_pluginsScreen != null)
                        {
                            activity.WhatData = _pluginsScreen.TopPlugin != null ? _pluginsScreen.TopPlugin.GetResultXml() : string.Empty;
                            activity.WhereData = _pluginsScreen.BottomPlugin != null ? _pluginsScreen.BottomPlugin.GetResultXml() : string.Empty;
                        }
                        if (_userFormScreens != null)
                            if (_userFormScreens.Count > 0)
                            {
                                System.Text.StringBuilder sbFormPluginData = new System.Text.StringBuilder();
                                foreach (PluginContainer ndc in _userFormScreens)
                                    sbFormPluginData.Append(ndc.TopPlugin != null ? ndc.TopPlugin.GetResultXml() : string.Empty);
                                activity.FormPluginData = sbFormPluginData.ToString();
                            }

                        // Outcomes are created automatically only on a first client run where the
                        // activity still has no outgoing lines.
                        if (_clientWizardControl != null && _isFirstRun)
                            if (activity.Lines.Count == 0)
                                AutoGenerateOutcomes(activity);

                        if (_clientEmailScreens != null)
                            if (_clientEmailScreens.Count > 0)
                            {
                                string clientEmailData = string.Empty;
                                foreach (PluginContainer ndc in _clientEmailScreens)
                                    clientEmailData += ndc.TopPlugin != null ? ndc.TopPlugin.GetResultXml() : string.Empty;
                                activity.ClientEmailData = clientEmailData;
                            }

                        activity.CancelRevertState();
                    }
                    else
                    {
                        // remove the activity if the wizard was cancelled and this was a new "drag 'n drop" activity OR drag 'n drop existing...
                        if (deleteOnCancel)
                            activity.Delete(false, false);
                        else
                            activity.RevertToBackedupDropState();
                    }

                    this._isDynamicPage = false;
                    this._dynamicPagesCount = 0;

                    this.IsEnabled = true;
                    _currentWizardContainer.Dispose();

                    _pluginsScreen = null;
                    _clientEmailScreens = null;
                    // Subscribed before IsOpen is set to false, so the designer refreshes once the
                    // popup has actually closed.
                    wizPopup.Closed += new EventHandler(wizPopup_Closed);
                    wizPopup.IsOpen = false;
                    wizPopup.Child = null;

                    _currentWizardContainer.Closed -= wizardClosedDelegate;
                    _currentWizardContainer = null;
                    _clientWizardControl = null;
                    _userFormScreens = null;
                    wizardClosedDelegate = null;
                    wizPopup = null;

                    // Cleared last, after the container and the screen fields are released, so a
                    // new wizard cannot start while this one is being torn down.
                    _isShowingActivityWizard = false;
                    _designerControl.EnableRefresh();
                };

                _currentWizardContainer.Closed += wizardClosedDelegate;
                // If finish or cancel was already invoked while pages were being set up, it is
                // invoked again now that the Closed handler is attached, so the result is still
                // committed or undone.
                _currentWizardContainer.CanInvokeClose();

                if (_currentWizardContainer.FinishInvoked)
                    _currentWizardContainer.InvokeFinish();
                else if (_currentWizardContainer.CancelInvoked)
                    _currentWizardContainer.InvokeCancel();
            }
            else
            {
                // Without pages nothing is shown. Unless Silverlight pages are still on their way,
                // the container is disposed, the guard is released and the activity's drop backup
                // is discarded.
                if (assembly != null)
                    assembly.SetWizardPopup(null);

                if (!isShowingSilverlightEventsWithPages && _currentWizardContainer != null)
                {
                    _currentWizardContainer.Dispose();
                    _currentWizardContainer = null;

                    _isShowingActivityWizard = false;
                    activity.CancelBackupedDropState();
                }
            }
        }

        /// <summary>
        /// Each carriage-return-separated entry in the client page's actions text becomes a new
        /// line on the process, with one ActionRule naming the action. Processing stops at the
        /// first empty entry, so "Approve\r\rReject" yields only "Approve". The designer is
        /// refreshed after each line.
        /// </summary>
        private void AutoGenerateOutcomes(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            string[] actions = _clientWizardControl.ActionsText.Text.Split('\r');

            foreach (string action in actions)
            {
                if (string.IsNullOrEmpty(action))
                    break;

                SourceCode.WebDesigner.Designer.ObjectModel.Line line = new SourceCode.WebDesigner.Designer.ObjectModel.Line(activity, null);
                ActionRule actionRule = new ActionRule(0);
                actionRule.SelectedAction = action;
                line.Rules.Add(actionRule);

                line.DisplayName = action;
                MainApplicationControl.Process.Lines.Add(line);
                MainApplicationControl.Designer.Refresh();
            }
        }

        /// <summary>
        /// Starts a new client-email screen list, adds the people page, then adds one page for each
        /// screen from the CLIENTEMAIL plugin. A failing screen shows its message and is skipped.
        /// </summary>
        private void CreateClientControlContent(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            _clientEmailScreens = new List<PluginContainer>();

            ClientPeopleControl clientPeople = new ClientPeopleControl(activity.SerialActivity, activity.SpecifyUsersAtRuntime, activity.Notification, activity.DestinationSets, !activity.CustomClient);
            _currentWizardContainer.AddPage(clientPeople);

            // add extra pages from the client email plugin
            if (MainApplicationControl.Plugins.ContainsKey("CLIENTEMAIL"))
                try
                {
                    foreach (System.Windows.Controls.UserControl screen in MainApplicationControl.Plugins["CLIENTEMAIL"].CreatePlugin(Sourcecode.WebDesigner.Designer.MVC.DesignerPluginTypes.Class, activity.ClientEmailData))
                    {
                        try
                        {
                            PluginContainer ndc = new PluginContainer(string.Empty, screen as SourceCode.WebDesigner.DesignerPlugin.IPlugin);
                            _clientEmailScreens.Add(ndc);
                            _currentWizardContainer.AddPage(ndc);
                        }
                        catch (Exception ex)
                        {
                            Page.MainPage.ShowMessage(ex.Message, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
        }

        /// <summary>
        /// Removes every occurrence of each character in ExtensiveInvalidCharacters. If every
        /// character in the name is in that set, the result is an empty string.
        /// </summary>
        private string StripIllegalCharacters(string name)
        {
            foreach (char s in MVCBaseObject.ExtensiveInvalidCharacters)
            {
                if (name.Contains(s))
                    name = name.Replace(s.ToString(), string.Empty);
            }

            return name;
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Unsubscribes itself because a handler is attached each time a wizard closes. Without
        /// this, refreshes would pile up on any popup that gets reused.
        /// </summary>
        void wizPopup_Closed(object sender, EventArgs e)
        {
            (sender as Popup).Closed -= new EventHandler(wizPopup_Closed);
            this._designerControl.Refresh();
        }

        /// <summary>
        /// Puts the default icon on whichever wizard container is current when the failure is
        /// reported.
        /// </summary>
        private void img_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            WizardIcons.DefaultWizardIcon32 defaultWizardIcon = new WizardIcons.DefaultWizardIcon32();
            _currentWizardContainer.SetIcon(defaultWizardIcon);
        }

        #endregion

        #region ProcessPopups
        /// <summary>
        /// Removes recent process entries that have no valid numeric Id.
        /// </summary>
        internal void CheckRecentProcessesList()
        {
            // Each entry is parsed as XML, and its root Id attribute must parse as an Int32. Any
            // failure removes the entry: bad XML, a missing or repeated Id, or a non-numeric
            // value. After each removal the foreach restarts instead of continuing over the
            // changed list.
            bool hadToRecreate = false;
            bool removed = true;

            while (removed)
            {
                removed = false;
                foreach (string currentProcess in this._recentProcesses)
                {
                    try
                    {
                        int test = Int32.Parse((XDocument.Parse(currentProcess).Root.Attributes().Single(tmp => tmp.Name == "Id").Value));
                    }
                    catch
                    {
                        hadToRecreate = true;
                        this._recentProcesses.Remove(currentProcess);
                        removed = true;
                        break;
                    }
                }
            }

            // After any removal, the cleaned list is saved and then reloaded, so the list in
            // memory matches what was saved.
            if (hadToRecreate)
            {
                //should clear and recreate the list if removals had to be made.                         
                SaveRecentProcesses();
                this._recentProcesses.Clear();

                LoadRecentProcesses();
            }
        }
        #endregion ProcessPopups

        #region Web service interaction
        /// <summary>
        /// Requests the XML of a process from the web service.
        /// </summary>
        /// <param name="processId">Id of the process.</param>
        /// <param name="processHistoryId">Id of the history version, if any.</param>
        /// <param name="shareType">How the process is shared.</param>
        internal void LoadProcess(int processId, int? processHistoryId, SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes shareType)
        {
            // Clears the current process before the asynchronous request is made, so the designer
            // is empty while the reply is pending.
            this.ClearProcess(false, false, false);
            try
            {
                // Approval mode with a read-only process and a supplied id loads by id only, and
                // passes no history id in the arguments even if one was given. Otherwise a history
                // id selects the history call, and the plain call sends the share type as a
                // string.
                if (_processApprovalEnabled && _processIsReadonly && _processIdProvided)
                {
                    Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                    client.GetProcessXMLByIdCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessXMLByIdCompletedEventArgs>(c_GetProcessXMLByIdCompleted);
                    client.GetProcessXMLByIdAsync(processId, MainApplicationControl.QueryString, new LoadProcessArguments(processId, null, shareType));
                }
                else if (processHistoryId.HasValue)
                {
                    Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                    client.GetProcessXMLHistoryXMLCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessXMLHistoryXMLCompletedEventArgs>(c_GetProcessXMLHistoryXMLCompleted);
                    client.GetProcessXMLHistoryXMLAsync(processId, (int)processHistoryId, MainApplicationControl.QueryString, new LoadProcessArguments(processId, processHistoryId, shareType));
                }
                else
                {
                    Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                    client.GetProcessXMLCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessXMLCompletedEventArgs>(c_GetProcessXMLCompleted);
                    client.GetProcessXMLAsync(processId, MainApplicationControl.QueryString, GetShareTypeString(shareType), new LoadProcessArguments(processId, null, shareType));
                }
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                // The error is also passed to the normal completion handler with a synthetic
                // result, "<Error>" plus the message, and the exception. A connection failure
                // therefore takes the same completion path as a service reply.
                c_GetProcessXMLCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessXMLCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }

        /// <summary>
        /// When a PROCESSLOADPREPROCESSOR plugin exists, its pages are built from the process
        /// settings data and shown in a popup. A page-creation error names the plugin class, but
        /// the popup still opens. The close handler only disposes the popup and detaches itself.
        /// </summary>
        internal void PreprocessAfterLoad()
        {
            if (MainApplicationControl.Plugins.ContainsKey("PROCESSLOADPREPROCESSOR"))
                try
                {
                    WizardContainer popContainer = new WizardContainer();
                    popContainer.SetIcon(new SaveProcessIcon());

                    try
                    {
                        foreach (System.Windows.Controls.UserControl screen in MainApplicationControl.Plugins["PROCESSLOADPREPROCESSOR"].CreatePlugin(Sourcecode.WebDesigner.Designer.MVC.DesignerPluginTypes.Class, _process.SettingsData))
                        {
                            popContainer.AddPage(new PluginContainer(string.Empty, screen as SourceCode.WebDesigner.DesignerPlugin.IPlugin));
                        }
                    }
                    catch (Exception ex)
                    {
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplicationControl.Plugins["PROCESSLOADPREPROCESSOR"].GetClass()) + "\r" + ex.Message, false);
                    }

                    Popup popup = Page.MainPage.ShowPopup(popContainer, null, true, false);
                    popContainer.CheckButtons();
                    popContainer.WaitForPagesToInitialize();

                    Panel popupDragPanel = Page.MainPage.GetPopupDragPanel(popup);

                    popContainer.SetDragPanel(popupDragPanel);

                    EventHandler closed = null;
                    closed = (a, b) =>
                    {
                        popContainer.Dispose();
                        popup.IsOpen = false;
                        popup.Child = null;

                        popContainer.Closed -= closed;
                        closed = null;
                        popContainer = null;
                        popup = null;
                    };

                    popContainer.Closed += closed;
                }
                catch (Exception ex)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
        }

        /// <summary>
        /// Maps share types to the strings the service expects. Any other value gives an empty
        /// string.
        /// </summary>
        private string GetShareTypeString(SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes shareType)
        {
            if (shareType == SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.Share)
                return "share";
            else if (shareType == SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.Reuse)
                return "reuse";
            else if (shareType == SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.Both)
                return "both";

            return string.Empty;
        }

        /// <summary>
        /// On error the message is shown, the loader is hidden, the process is cleared and
        /// ProcessLoaded is still raised, so listeners hear about the failure. On success the
        /// LoadProcessArguments that LoadProcess passed as user state go to OnProcessXmlLoaded
        /// together with the XML.
        /// </summary>
        private void c_GetProcessXMLHistoryXMLCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessXMLHistoryXMLCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);

                this.HideLoaderAnimation();
                this.ClearProcess(true, true, true);

                if (this.ProcessLoaded != null)
                    this.ProcessLoaded(this, EventArgs.Empty);
            }
            else
                this.OnProcessXmlLoaded((LoadProcessArguments)e.UserState, e.Result);
        }
        #endregion
    }
}
