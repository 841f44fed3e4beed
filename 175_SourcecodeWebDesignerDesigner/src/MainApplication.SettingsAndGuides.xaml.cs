/*
 * Drives the process-settings wizard and the process-guide side panel, and seeds the user's stored
 * preferences. ShowProcessSettings does one of three things: it auto-configures a new process
 * silently, hands off to ShowFirstRunProcessSettings, or builds a WizardContainer whose pages
 * depend on the requested page number. The pages' results are written back into _process only
 * inside the container's Closed handler, and only when Finished is set. Both wizard methods and
 * their close handlers share _isShowingProcessSettings and _currentProcessSettingsWizardContainer.
 * Each guide handler ends in UpdateGuidesVisuals, which reserves room on the right of the content
 * scroller, and LoadEverything resets cached lists and reloads them in a fixed order.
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
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin;
using System.Diagnostics;
using Sourcecode.WebDesigner.Designer.Ribbon;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Sourcecode.WebDesigner.Designer.ProcessNavigator;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using System.Windows.Browser;
using System.IO.IsolatedStorage;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        /// <summary>
        /// Subscribed by the wizard close handlers just before the popup is closed, so it runs
        /// after closing. It detaches itself so it fires once per subscription, then redraws the
        /// designer so settings applied in the close handler become visible.
        /// </summary>
        private void popup_Closed(object sender, EventArgs e)
        {
            (sender as Popup).Closed -= popup_Closed;
            _designerControl.Refresh();
        }

        /// <summary>
        /// One-shot handler added right before SaveProcess in the settings close handler. Detaching
        /// it first keeps later saves from hiding the loader through this handler again.
        /// </summary>
        void MainApplication_ProcessSaved(object sender, EventArgs e)
        {
            ProcessSaved -= MainApplication_ProcessSaved;
            HideLoaderAnimation();
        }

        /// <summary>
        /// page picks the pages that are built. 0 builds all of them. 1 shows the save page, and 2
        /// shows the plugin settings pages with the first one flagged. 3 shows outcomes, 4 data
        /// fields, and 5 process rights. save starts a save after a finished wizard, and
        /// fromWelcomeScreen returns to the welcome screen on cancel.
        /// </summary>
        internal void ShowProcessSettings(bool save, int page, bool fromWelcomeScreen)
        {
            try
            {
                // Re-entry guard. The flag is cleared inside the Closed handlers below, after the
                // silent auto-configure path and when setup fails, so a second request while a
                // settings wizard is open is ignored.
                if (_isShowingProcessSettings) //can happen when opened simultaneously from the wecome screen and the MainApplication_Loaded
                {
                    return;
                }
                // Set before any popup exists; cleared by the close handler, by the silent
                // auto-configure branch, or by the catch at the end.
                _isShowingProcessSettings = true;

                // First-run path, taken only for a process whose ID is negative. It gathers the
                // plugin auto-config defaults and reads the WorkflowName property value from
                // InputData.
                if (_firstTimeAutoConfigure && MainApplicationControl.Process.ID < 0)
                {
                    List<AutoConfigPluginData> listAutoConfigDefault = getAutoConfigureDefaultData();
                    XElement worfklowNameXElement = XElement.Parse(MainApplicationControl.InputData).XPathSelectElement("Property[Name='WorkflowName']/Value");
                    // A failed default, or a WorkflowName that is missing or empty, means the user
                    // must supply input, so the first-run wizard opens. Otherwise the defaults are
                    // applied silently.
                    if (listAutoConfigDefault.Count(x => !x.Succesful) > 0 || worfklowNameXElement == null || ((worfklowNameXElement != null) && String.IsNullOrEmpty(worfklowNameXElement.Value)))  //process a window into screen for user			
                    {
                        ShowFirstRunProcessSettings(listAutoConfigDefault);
                        // _isShowingProcessSettings stays true here; the first-run wizard's close
                        // handler or its catch clears it.
                        return;
                    }
                    else
                    {
                        AutoConfigure(listAutoConfigDefault);
                        _firstTimeAutoConfigure = false;
                        // No popup is opened on this branch, so nothing else would clear the
                        // re-entry flag.
                        _isShowingProcessSettings = false;
                        return;
                    }
                }


                WizardContainer popContainer = new WizardContainer();
                // Must be set before the CreatePlugin calls below, which receive it as the
                // plugins' container.
                _currentProcessSettingsWizardContainer = popContainer;
                popContainer.SetIcon(new SaveProcessIcon());


                List<UserControl> mainScreenSettingsPlugins = null;
                SaveProcessControl saveProcessControl = null;
                // For pages 0, 1 and 2 the save control is always built, even for page 2 where it
                // is not added. Its main-screen plugin result is therefore still read on close.
                if (page == 1 || page == 2 || page == 0)
                {
                    if (MainApplicationControl.Plugins.ContainsKey("MAINSCREENSETTINGS"))
                    {
                        try
                        {
                            mainScreenSettingsPlugins = MainApplicationControl.Plugins["MAINSCREENSETTINGS"].CreatePlugin(DesignerPluginTypes.Class, _process.SettingsData, _currentProcessSettingsWizardContainer);
                            // Only the first element is handed to SaveProcessControl. Any other
                            // count is thrown and caught just below, so the wizard continues
                            // without that plugin.
                            if (mainScreenSettingsPlugins.Count != 1)
                            {
                                throw new Exception("MAINSCREENSETTINGS plugin must contain exactly one page - " + mainScreenSettingsPlugins.Count + " pages were found.");
                            }
                            
                            
                        }
                        catch (Exception ex)
                        {
                            // With a null plugin the close handler keeps the existing SettingsData
                            // instead of replacing it.
                            mainScreenSettingsPlugins = null;
                            Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplicationControl.Plugins["MAINSCREENSETTINGS"].GetClass()) + "\r" + ex.Message);
                        }
                    }
                    saveProcessControl = new SaveProcessControl(mainScreenSettingsPlugins != null ? mainScreenSettingsPlugins[0] : null);
                    if (page != 2)
                    {
                        popContainer.AddPage(saveProcessControl);
                    }
                }

                DataFieldsControl dfc = null;
                if (page == 4 || page == 0)
                {
                    dfc = new DataFieldsControl();
                    dfc.Load(_process.DataFields);
                    // The second AddPage argument is true only when this page was the one
                    // requested, as with the other AddPage calls below.
                    popContainer.AddPage(dfc, page == 4);
                }

                List<UserControl> pluginsScreens = null;
                
                if ((page == 2 || page == 0 || page == 1))
                {
                    if (MainApplicationControl.Plugins.ContainsKey(MainApplication.SettingsFileName))
                    {
                        try
                        {
                            // The plugin receives the current settings XML with a ProcessSettings
                            // element appended. That marker is not written back into _process
                            // here.
                            pluginsScreens = MainApplicationControl.Plugins[MainApplication.SettingsFileName].CreatePlugin(DesignerPluginTypes.Class, _process.SettingsData + "<ProcessSettings>True</ProcessSettings>", _currentProcessSettingsWizardContainer);
                            // Ensures that, for page 2, only the first plugin page gets the true
                            // flag in AddPage.
                            bool firstPage = true;
                            foreach (UserControl plugin in pluginsScreens)
                            {
                                // A failure wrapping one plugin shows a message and moves on. The
                                // plugin stays in pluginsScreens, so its result is still collected
                                // on close.
                                try
                                {
                                    PluginContainer pc = new PluginContainer("UserForm", plugin as IPlugin);
                                    pc.PageTitle = Sourcecode.WebDesigner.Designer.Resources.Plugin_StartFormPageTitle;
                                    // For page 1 the plugin controls are created but not shown,
                                    // yet their results are still appended to SettingsData when
                                    // the wizard finishes.
                                    if (page != 1)
                                    {
                                        popContainer.AddPage(pc, (page == 2 && firstPage));
                                    }
                                    firstPage = false;
                                }
                                catch (Exception ex)
                                {
                                    Page.MainPage.ShowMessage(ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Page.MainPage.ShowMessage(ex.Message);
                        }
                    }
                }

                NewOutcomesWizardControl newOutcomesWizardControl = null;
                if (page == 3 || page == 0)
                {
                    // Built on the start activity's lines; its result reaches
                    // Process.StartActivity through ApplyToActivity in the close handler.
                    newOutcomesWizardControl = new NewOutcomesWizardControl(
                        string.Empty,
                        string.Empty,
                        MainApplicationControl.Process,
                        0,
                        true,
                        MainApplicationControl.Process.StartActivity.Lines,
                        null,
                        string.Empty,
                        true,
                        double.NaN);
                    newOutcomesWizardControl.PageTitle = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizard_ProcessSettingsPageTitle;

                    popContainer.AddPage(newOutcomesWizardControl, page == 3);
                }
                List<UserControl> processRightss = null;
                
                // The rights page needs this flag as well as page 5 or 0. With page 5 and the flag
                // off, the wizard is opened with no pages added.
                if (MainApplicationControl.ShowAdvancedDeployscreen)
                {
                    if (page == 5 || page == 0)
                    {
                        if (MainApplicationControl.Plugins.ContainsKey("PROCESSRIGHTS"))
                        {
                            try
                            {
                                // This plugin receives the current start rights as XML and, unlike
                                // the other plugins, no container argument.
                                processRightss = MainApplicationControl.Plugins["PROCESSRIGHTS"].CreatePlugin(DesignerPluginTypes.Class, _process.GetStartRightsXml());
                                foreach (UserControl plugin in processRightss)
                                {
                                    try
                                    {
                                        PluginContainer pc = new PluginContainer(string.Empty, plugin as IPlugin);
                                        pc.SetHeading(Sourcecode.WebDesigner.Designer.Resources.ProcessRights_PageTitle);
                                        popContainer.AddPage(pc, page == 5);

                                        // Runs after every rights page is added, each time turning
                                        // all four search defaults off.
                                        popContainer.SetUserSearchDefaults(false, false, false, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Page.MainPage.ShowMessage(ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Page.MainPage.ShowMessage(ex.Message);
                            }
                        }
                    }
                }

                // The popup is shown before buttons are checked and pages initialised, and the
                // drag panel can only be fetched once the popup exists.
                Popup popup = Page.MainPage.ShowPopup(popContainer, null, true, false);
                popContainer.CheckButtons();
                popContainer.WaitForPagesToInitialize();

                Panel panel = Page.MainPage.GetPopupDragPanel(popup);
                popContainer.SetDragPanel(panel as Panel);

                // Declared null first so the anonymous method can refer to itself when it
                // unsubscribes.
                EventHandler closed = null;
                closed = delegate(object a, EventArgs b)
                {

                    // Cleared whether the wizard finished or was cancelled, so settings can be
                    // opened again.
                    _isShowingProcessSettings = false;
                    if (popContainer.Finished)
                    {
                        if (saveProcessControl != null && saveProcessControl.MainScreenSettingsPlugin != null)
                        {
                            // The order matters: SettingsData is replaced by the main-screen
                            // result and then the other plugins' results are appended. For
                            // example, "<A/>" followed by plugin results "<B/>" and "<C/>" gives
                            // "<A/><B/><C/>". Without a main-screen plugin, the results are
                            // appended to the old SettingsData.
                            _process.SettingsData = saveProcessControl.MainScreenSettingsPlugin.GetResultXml();
                        }

                        if (dfc != null)
                        {
                            // Data fields are replaced wholesale by the page's result, not merged.
                            _process.DataFields.Clear();
                            foreach (DataField field in dfc.GetResult())
                            {
                                _process.DataFields.Add(field);
                            }
                        }

                        if (pluginsScreens != null && pluginsScreens.Count > 0)
                        {
                            string resultXml = string.Empty;
                            foreach (UserControl plugin in pluginsScreens)
                            {
                                resultXml += (plugin as IPlugin).GetResultXml();
                            }
                            _process.SettingsData += resultXml;
                        }
                        if (newOutcomesWizardControl != null)
                        {
                           
                            newOutcomesWizardControl.ApplyToActivity(Process.StartActivity);
                        }


                      
                        if (processRightss != null && processRightss.Count > 0)
                        {
                            string resultXml = string.Empty;
                            // Existing start rights are discarded. The fragments are concatenated
                            // and wrapped in a startRights root so several fragments parse as one
                            // document, and each child element becomes one ProcessStartRight.
                            _process.StartRights.Clear();
                            _process.StartRightsSaved = true;
                            foreach (UserControl plugin in processRightss)
                            {
                                resultXml += (plugin as IPlugin).GetResultXml();
                            }
                            XDocument xd = XDocument.Parse("<startRights>" + resultXml + "</startRights>");
                            foreach (XElement elmnt in xd.Root.Elements())
                            {
                                _process.StartRights.Add(new ProcessStartRight(elmnt));
                            }
                        }
                       

                        // Runs after the outcomes page has been applied to the start activity.
                        _process.EnsureStartOutcome();

                        if (save)
                        {
                            ShowLoaderAnimation();
                            // Subscribed before SaveProcess so the loader shown just above is
                            // hidden when ProcessSaved is raised.
                            ProcessSaved += MainApplication_ProcessSaved;
                            SaveProcess();
                        }
                    }
                    else
                    {
                        if (fromWelcomeScreen)
                        {
                            // On cancel nothing in _process is changed; only the welcome screen is
                            // reopened.
                            ShowWelcomeScreen(true);
                        }
                    }

                    // The property reads null again from here on, marking that no settings wizard
                    // is open.
                    _currentProcessSettingsWizardContainer = null;
                    popContainer.Dispose();


                    // Subscribed before IsOpen is set to false so the designer refresh happens
                    // once the popup has closed.
                    popup.Closed += new EventHandler(popup_Closed);
                    popup.IsOpen = false;
                    popup.Child = null;

                    // Unsubscribes and nulls the captured locals so the closure stops holding the
                    // popup and container.
                    popContainer.Closed -= closed;
                    closed = null;
                    popContainer = null;
                    popup = null;
                };
                popContainer.Closed += closed;
            }
            catch (Exception ex)
            {
                // Resets the re-entry guard so a failed build does not block later attempts.
                _isShowingProcessSettings = false;
                Page.MainPage.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// First-run variant. It always adds the save page and the plugin settings pages, and never
        /// adds data-field or rights pages. Start rights come from the PROCESSRIGHTS auto-config
        /// default rather than a page. The outcomes control is built but never added, yet it is
        /// still applied on finish.
        /// </summary>
        internal void ShowFirstRunProcessSettings(List<AutoConfigPluginData> listAutoConfigDefault)
        {
            try
            {
                WizardContainer popContainer = new WizardContainer();
                _currentProcessSettingsWizardContainer = popContainer;
                popContainer.SetIcon(new SaveProcessIcon());

                List<UserControl> mainScreenSettingsPlugins = null;
                SaveProcessControl saveProcessControl = null;
                if (MainApplicationControl.Plugins.ContainsKey("MAINSCREENSETTINGS"))
                {
                    try
                    {
                        mainScreenSettingsPlugins = MainApplicationControl.Plugins["MAINSCREENSETTINGS"].CreatePlugin(DesignerPluginTypes.Class, _process.SettingsData, _currentProcessSettingsWizardContainer);
                        if (mainScreenSettingsPlugins.Count != 1)
                        {
                            throw new Exception(string.Format(Sourcecode.WebDesigner.Designer.Resources.OnlyOnePage, mainScreenSettingsPlugins.Count.ToString()));
                        }
                    }
                    catch (Exception ex)
                    {
                        mainScreenSettingsPlugins = null;
                        Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError, MainApplicationControl.Plugins["MAINSCREENSETTINGS"].GetClass()) + "\r" + ex.Message);
                    }
                }
                saveProcessControl = new SaveProcessControl(mainScreenSettingsPlugins != null ? mainScreenSettingsPlugins[0] : null);
                popContainer.AddPage(saveProcessControl);

                List<UserControl> pluginsScreens = null;
                // Unlike ShowProcessSettings, there is no page filter here; visibility is decided
                // per plugin below.
                if (MainApplicationControl.Plugins.ContainsKey(MainApplication.SettingsFileName))
                {
                    try
                    {
                        pluginsScreens = MainApplicationControl.Plugins[MainApplication.SettingsFileName].CreatePlugin(DesignerPluginTypes.Class, _process.SettingsData + "<ProcessSettings>True</ProcessSettings>", _currentProcessSettingsWizardContainer);
                        foreach (UserControl plugin in pluginsScreens)
                        {
                            try
                            {
                                PluginContainer pc = new PluginContainer("UserForm", plugin as IPlugin);
                                pc.PageTitle = Sourcecode.WebDesigner.Designer.Resources.Plugin_StartFormPageTitle;
                                // A plugin implementing IPluginHideOnFirstRun is skipped when
                                // HidePageOnFirstLoad is true, unless the default for the settings
                                // plugin failed. For example, true with a successful default means
                                // no page. The plugin stays in pluginsScreens, so its result is
                                // still appended on finish.
                                if (plugin is IPluginHideOnFirstRun)
                                {
                                    if (!(plugin as IPluginHideOnFirstRun).HidePageOnFirstLoad || listAutoConfigDefault.Count(x => !x.Succesful && x.Name == MainApplication.SettingsFileName) > 0)
                                    {
                                        popContainer.AddPage(pc, false);
                                    }
                                }
                                else
                                {
                                    popContainer.AddPage(pc, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                Page.MainPage.ShowMessage(ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Page.MainPage.ShowMessage(ex.Message);
                    }
                }

                // Not passed to AddPage; only its ApplyToActivity call in the close handler takes
                // effect.
                NewOutcomesWizardControl newOutcomesWizardControl = new NewOutcomesWizardControl(
                    string.Empty,
                    string.Empty,
                    MainApplicationControl.Process,
                    0,
                    true,
                    MainApplicationControl.Process.StartActivity.Lines,
                    null,
                    string.Empty,
                    true,
                    double.NaN);

                Popup popup = Page.MainPage.ShowPopup(popContainer, null, true, false);
                popContainer.CheckButtons();
                popContainer.WaitForPagesToInitialize();

                Panel panel = Page.MainPage.GetPopupDragPanel(popup);
                popContainer.SetDragPanel(panel);

                EventHandler closed = null;
                closed = delegate(object a, EventArgs b)
                {
                    // Both flags are cleared even on cancel, so later calls go through the normal
                    // wizard instead of the first-run path.
                    _firstTimeAutoConfigure = false;
                    _isShowingProcessSettings = false;
                    if (popContainer.Finished)
                    {
                        if (saveProcessControl != null && saveProcessControl.MainScreenSettingsPlugin != null)
                        {
                            _process.SettingsData = saveProcessControl.MainScreenSettingsPlugin.GetResultXml();
                        }

                        if (pluginsScreens != null && pluginsScreens.Count > 0)
                        {
                            string resultXml = string.Empty;
                            foreach (UserControl plugin in pluginsScreens)
                            {
                                resultXml += (plugin as IPlugin).GetResultXml();
                            }
                            _process.SettingsData += resultXml;
                        }
                        if (newOutcomesWizardControl != null)
                        {
                            newOutcomesWizardControl.ApplyToActivity(Process.StartActivity);
                        }

                        // Start rights are built from the DefaultData of the PROCESSRIGHTS entry.
                        // Each child element replaces what was there, and StartRightsSaved is set.
                        XElement startRightsElement = listAutoConfigDefault.SingleOrDefault(x => x.Name == "PROCESSRIGHTS").DefaultData;
                        if (startRightsElement != null)
                        {
                            _process.StartRights.Clear();
                            _process.StartRightsSaved = true;
                            foreach (XElement elmnt in startRightsElement.Elements())
                            {
                                _process.StartRights.Add(new ProcessStartRight(elmnt));
                            }
                        }

                        _process.EnsureStartOutcome();
                    }

                    _currentProcessSettingsWizardContainer = null;
                    // Same teardown order as the full wizard: the container is disposed, the
                    // refresh is hooked, then the popup is closed and emptied.
                    popContainer.Dispose();

                    popup.Closed += new EventHandler(popup_Closed);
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
                // Clears only the re-entry guard; _firstTimeAutoConfigure stays true, so the next
                // call tries the first-run path again.
                _isShowingProcessSettings = false;
                Page.MainPage.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Drag visual used when an item is dragged from the outcomes tab.
        /// </summary>
        private UserControl GetOutcomesDragIcon()
        {
            return new OutcomeIcons.AccDecIcon();
        }

        /// <summary>
        /// Only an Activity drop opens the save-outcome wizard; other drag data is ignored. The
        /// close handler only tears the popup down and reads no result here.
        /// </summary>
        private void OnOutcomesTopTabDataDropped(object dragData, MouseEventArgs e)
        {
            if (dragData is Activity)
            {
                SaveOutcomeControl content = new SaveOutcomeControl();
                WizardContainer popContainer = new WizardContainer();
                popContainer.AddPage(content);

                Popup popup = Page.MainPage.ShowPopup(popContainer, null, true);
                EventHandler closedDel = null;
                closedDel = delegate(object a, EventArgs b)
                {
                    popContainer.Dispose();

                    popup.IsOpen = false;
                    popup.Child = null;

                    popContainer.Closed -= closedDel;
                    closedDel = null;
                    popContainer = null;
                    popup = null;
                };
                popContainer.Closed += closedDel;
            }
        }

        /// <summary>
        /// Any popup about to be shown first hides a visible guide panel.
        /// </summary>
        void MainPage_BeforePopupShowed(object sender, EventArgs e)
        {
            if (ProcessGuideContent.Visibility == System.Windows.Visibility.Visible)
            {
                ProcessGuideContent.Hide();
            }
        }

        void ProcessGuideContent_WidthChanged(object sender, EventArgs e)
        {
            UpdateGuidesVisuals();
        }

        /// <summary>
        /// The scroller's right margin leaves room for the guide panel. It is the panel's width
        /// when expanded, 20 when collapsed, and 0 when hidden; for example, an expanded width of
        /// 300 gives a right margin of 300. The top margin works out to 2 - 2 = 0.
        /// </summary>
        void UpdateGuidesVisuals()
        {
            double top = 2;
            double right = 0;
            if (ProcessGuideContent.Visibility == Visibility.Visible)
            {
                if (ProcessGuideContent.IsExpanded)
                {
                    right = ProcessGuideContent.Width;
                }
                else
                {
                    right = 20;
                }
            }

            ContentScroller.Margin = new Thickness(0, top-2, right, 0);

            // The navigator is updated after the margin change so it reflects the new viewport.
            _navigator.Update();
        }

        void ProcessGuideContent_VisibilityChanged(object sender, EventArgs e)
        {
            UpdateGuidesVisuals();
        }


        internal void HideGuides(bool updateAppSettings)
        {

            // Persisting false keeps the hidden state across sessions; callers pass false to hide
            // the guides only for now.
            if (updateAppSettings)
            {
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"] = false;
            }

            // Content is hidden, the panel collapsed and the ribbon tab removed before the margin
            // is recalculated.
            ProcessGuideContent.HideContent();
            ProcessGuideContent.Visibility = Visibility.Collapsed;
            TopRibbon.ChangeGuidesTabVisibility(false);
            UpdateGuidesVisuals();
        }

        /// <summary>
        /// Does not touch the stored ShowProcessGuides setting. The ribbon tab is always shown, but
        /// the panel itself becomes visible only when it has content.
        /// </summary>
        internal void ShowGuides()
        {
            TopRibbon.ChangeGuidesTabVisibility(true);
            ProcessGuideContent.Hide();
            if (ProcessGuideContent.HasContent)
            {
                ProcessGuideContent.Visibility = Visibility.Visible;
            }

            UpdateGuidesVisuals();
        }

        void ProcessGuideContent_ExpandedChanged(object sender, EventArgs e)
        {
            UpdateGuidesVisuals();
        }     

        void ProcessGuideToolbar_ExpandedChanged(object sender, EventArgs e)
        {
            UpdateGuidesVisuals();
        }

        internal EventWizardAssemblyList LoadEventWizard(XElement assembliesElement, XDocument document, WizardContainer wizardContainer, Activity activity, Popup wizardPopup)
        {
            // Forwards to the event wizard manager, which LoadEverything creates or clears.
            return _eventWizardsManager.AddEventWizard(assembliesElement, document, wizardContainer, activity, wizardPopup);
        }
       

        /// <summary>
        /// Null while no settings wizard is open; set when one is built and cleared in its close
        /// handler.
        /// </summary>
        public WizardContainer CurrentProcessSettingsWizardContainer
        {
            get 
            {
                return _currentProcessSettingsWizardContainer;
            }
        }

        

        /// <summary>
        /// Reuses the existing event wizard manager after clearing it, or creates one on the first
        /// call.
        /// </summary>
        internal void LoadEverything()
        {
            if (_eventWizardsManager != null)
            {
                _eventWizardsManager.Clear();
            }
            else
            {
                _eventWizardsManager = new MVC.EventWizardManager();
            }
            
            // Clears the cached lists so a reload does not add duplicates.
            _recentProcesses.Clear();
            _plugins.Clear();
            _classes.Clear();

            

            // Settings defaults are written before the other loaders run.
            LoadApplicationSettings();

           

            LoadContextDataOptions();

            LoadRecentProcesses();

            LoadPlugins();

            LoadDataFields();

            LoadTemplate();
        }

        /// <summary>
        /// Each default is written only when its key is missing, so values the user already changed
        /// are kept. If isolated storage throws, IsolatedStorageEnabled is turned off and the
        /// remaining defaults are skipped.
        /// </summary>
        private void LoadApplicationSettings()
        {
            try
            {
                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ShowWelcomeScreen"))
                {
                    IsolatedStorageSettings.ApplicationSettings["ShowWelcomeScreen"] = true;
                }
                if (!IsolatedStorageSettings.ApplicationSettings.Contains("CenteredLayout"))
                {
                    IsolatedStorageSettings.ApplicationSettings["CenteredLayout"] = false;
                }

                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ShowProcessGuides"))
                {
                    IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"] = true;
                }

                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ShowProcessNavigator"))
                {
                    IsolatedStorageSettings.ApplicationSettings["ShowProcessNavigator"] = true;
                }

                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ShowLineLabels"))
                {
                    IsolatedStorageSettings.ApplicationSettings["ShowLineLabels"] = true;
                }

                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ShowActivityName"))
                {
                    IsolatedStorageSettings.ApplicationSettings["ShowActivityName"] = true;
                }

                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ShowActivityDestinations"))
                {
                    IsolatedStorageSettings.ApplicationSettings["ShowActivityDestinations"] = true;
                }

                if (!IsolatedStorageSettings.ApplicationSettings.Contains("UseHoverTransparency"))
                {
                    IsolatedStorageSettings.ApplicationSettings["UseHoverTransparency"] = true;
                }
            }
            catch (IsolatedStorageException)
            {
                IsolatedStorageEnabled = false;
            }
        }

        /// <summary>
        /// plnenie zoznamu recent procesov
        /// </summary>
        private void LoadRecentProcesses()
        {
            _recentProcesses.Clear();
            try
            {
                // Recent processes are stored per user and context type. Each child of the root is
                // kept as its own XML string.
                string recentsXml = Page.LoadIsolatedStorageFile("RECENTPROCESSES_" + UserName + "_" + ContextType);
                if (!string.IsNullOrEmpty(recentsXml))
                {
                    XDocument xd = XDocument.Parse(recentsXml);
                    foreach (XElement item in xd.Root.Elements())
                    {
                        _recentProcesses.Add(item.ToString());
                    }
                }
            }
            catch
            {

            }
            CheckRecentProcessesList();
        }

        /// <summary>
        /// Finds the first stored entry whose Id attribute equals id. It saves the list and reloads
        /// it from storage, and saves even when no entry matched.
        /// </summary>
        internal void RemoveRecentProcess(int id)
        {
            foreach (string recentProcessXml in _recentProcesses)
            {
                if (int.Parse(XDocument.Parse(recentProcessXml).Root.Attribute("Id").Value) == id)
                {
                    _recentProcesses.Remove(recentProcessXml);
                    // Breaking right after Remove keeps the foreach from continuing over a
                    // modified list.
                    break;
                }
            }
            SaveRecentProcesses();
            LoadRecentProcesses();
        }
    }
}
