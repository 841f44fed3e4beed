/*
 * Fetches the designer's drag-and-drop palette content from a SOAP framework service and builds
 * RibbonTabItem rows in one stack panel per tab. The content is wizard categories, SmartObject
 * categories (a static set from the service and a dynamic set from a plugin), outcome templates,
 * process templates, favourites and process guides. Load empties every panel, disables the ribbon
 * and starts each fetch. Each fetch sets its own loading flag, and its processing method clears
 * that flag and calls CheckLoading, which re-enables the ribbon once all flags are false. Replies
 * are XML strings; failures are rewritten as an Error root so one parse path handles both
 * outcomes. The control also builds the main application menu popup, scrolls the active tab, saves
 * activities dropped on it as favourites, and shifts margins when switching between tabs with and
 * without a category dropdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Windows.Resources;
using System.IO;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Controls.Primitives;
using System.IO.IsolatedStorage;
using System.Xml.XPath;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonControl : UserControl, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {
        /// <summary>
        /// Tells DoShowItems and SelectCategory which dropdown button, stack panel, category
        /// dictionary and current-category field to use: Wizard uses WorkflowStepsStack and
        /// _categories, SmartObjects uses SmartObjectsStack and _soCategories.
        /// </summary>
        internal enum CategoryTypes { Wizard, SmartObjects };
        /// <summary>
        /// One palette category with its id, display name, image, description and templates.
        /// Templates is typed List&lt;object&gt;, but DoShowItems casts each entry to
        /// IRibbonDragDropItem, so anything added to it must implement that interface.
        /// </summary>
        public class WizardCategory
        {
            private string _id;
            private string _name;
            private string _imageName;
            private string _description;
            private Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes _templateType;
            private List<object> _templates;
            /// <summary>
            /// Builds a category without XML, so TemplateType keeps the enum's default value and
            /// the template list starts empty. Load uses it for the outcomes category, whose list
            /// ProcessLoadedOutcomeTemplates fills later.
            /// </summary>
            public WizardCategory(string id, string name, string imageName, string description)
            {
                _id = id;
                _name = name;
                _imageName = imageName;
                _description = description;
                _templates = new List<object>();
            }
            /// <summary>
            /// Reads the categoryid, categoryname and categoryimage attributes and the
            /// CategoryDescr child with Single, so a missing or repeated entry throws
            /// InvalidOperationException. Both callers catch any exception and drop that category,
            /// so one malformed category does not stop the rest from loading.
            /// </summary>
            public WizardCategory(XElement element, Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes type)
            {
                _id = element.Attributes().Single(tmp => tmp.Name == "categoryid").Value;
                _name = element.Attributes().Single(tmp => tmp.Name == "categoryname").Value;
                _imageName = element.Attributes().Single(tmp => tmp.Name == "categoryimage").Value;
                _description = element.Elements().Single(tmp => tmp.Name == "CategoryDescr").Value;
                _templateType = type;
                _templates = new List<object>();
                // Only children named Event become templates. CategoryDescr and any other sibling
                // elements are skipped by the where clause.
                foreach (var e in from tmp in element.Elements() where tmp.Name == "Event" select tmp)
                {
                    Sourcecode.WebDesigner.Designer.MVC.WizardTemplate template = null;
                    // Dynamic SmartObject templates are built with their Parameters element and
                    // take no hide flag. General and static SmartObject templates take a hide flag
                    // instead of parameters.
                    if (type == Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes.DynamicSmartObjectWizard)
                    {
                        template = new Sourcecode.WebDesigner.Designer.MVC.WizardTemplate(
                                    int.Parse(e.Attributes().Single(tmp => tmp.Name == "id").Value),
                                    e.Attributes().Single(tmp => tmp.Name == "name").Value,
                                    e.Elements().Single(tmp => tmp.Name == "EventDescr").Value,
                                    e.Attributes().Single(tmp => tmp.Name == "image").Value,
                                    e.Attributes().Single(tmp => tmp.Name == "tooltipimage").Value,
                                    type,
                                    e.Elements().Single(tmp => tmp.Name == "Parameters")
                                );
                    }
                    else
                    {
                        // hide stays false for SmartObjectsWizard categories, so only
                        // GeneralWizard events must carry a CustomClient child. bool.Parse accepts
                        // only true or false in any letter case; any other value throws and the
                        // whole category is dropped by the caller's catch.
                        bool hide = false;
                        if (type == Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes.GeneralWizard) //ECT-574 (Only show general wizards by default, not custom client steps)
                        {
                            hide = bool.Parse(e.Elements().Single(tmp => tmp.Name == "CustomClient").Value);
                        }
                        template = new Sourcecode.WebDesigner.Designer.MVC.WizardTemplate(
                                int.Parse(e.Attributes().Single(tmp => tmp.Name == "id").Value),
                                e.Attributes().Single(tmp => tmp.Name == "name").Value,
                                e.Elements().Single(tmp => tmp.Name == "EventDescr").Value,
                                e.Attributes().Single(tmp => tmp.Name == "image").Value,
                                e.Attributes().Single(tmp => tmp.Name == "tooltipimage").Value,
                                type,
                                hide
                            );
                    }
                    // Both branches assign template, so every Event element adds exactly one
                    // entry. Templates flagged as hidden are still stored here; the flag is only
                    // handed to the template.
                    _templates.Add(template);
                }
            }
            public string Id { get { return _id; } }
            public string Name { get { return _name; } }
            public string ImageName { get { return _imageName; } }
            public string Description { get { return _description; } }
            /// <summary>
            /// Returns the live list rather than a copy, which lets ProcessLoadedOutcomeTemplates
            /// clear and refill the outcomes category in place while the category object itself
            /// stays registered in _categories.
            /// </summary>
            public List<object> Templates { get { return _templates; } }
            public Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes TemplateType { get { return _templateType; } }
        }
        /// <summary>
        /// Creates the dictionaries and lists up front so ClearEverything and the loaders can use
        /// them before any data arrives. The loader is shown immediately and tab headers come from
        /// resources. The SmartObjects dropdown button and the process templates tab start
        /// collapsed; MainTab_SelectionChanged and ShowOrHideProcessTemplatesTab reveal them later.
        /// </summary>
        public RibbonControl()
        {
            InitializeComponent();
            _categories = new Dictionary<string, WizardCategory>();
            _soCategories = new Dictionary<string, WizardCategory>();
            OutcomeTemplates = new List<Sourcecode.WebDesigner.Designer.MVC.OutcomeTemplate>();
            ProcessTemplates = new List<Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate>();
            LoaderAnimation.Visibility = Visibility.Visible;
            WorkflowStepsTab.Header = Sourcecode.WebDesigner.Designer.Resources.TabButton_Wizards;
            SmartObjectsTab.Header = Sourcecode.WebDesigner.Designer.Resources.TabButton_SmartObjects;
            ProcessTemplatesTab.Header = Sourcecode.WebDesigner.Designer.Resources.TabButton_WorkflowTemplates;
            FavoritesTab.Header = Sourcecode.WebDesigner.Designer.Resources.TabButton_Favorites;
            ProcessGuidesTab.Header = Sourcecode.WebDesigner.Designer.Resources.TabButton_ProcessGuides;
            SmartObjectsDropdownButton.Visibility = Visibility.Collapsed;
            ProcessTemplatesTab.Visibility = Visibility.Collapsed;
            FavoritesWatermark.Text = Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_Favorites_Watermark_Text;
        }
        internal void Load()
        {
            // Recreated on every Load with the key "-100". ProcessLoadedWizardTemplates adds it
            // after the server categories, so it is the last entry in the wizard dropdown. Because
            // it is a new object each time, the reference comparison in
            // ProcessLoadedOutcomeTemplates only matches once the wizard load has made it current.
            _outcomesCategory = new WizardCategory("-100", Sourcecode.WebDesigner.Designer.Resources.OutcomesTemplates, "OutcomeTemplate32Reflected.png", Sourcecode.WebDesigner.Designer.Resources.OutcomeTemplatesDescription);
            LoaderAnimation.StartAnimation();
            // ClearEverything has to run before LoadGuides because it resets _hasLoadedGuides;
            // otherwise LoadGuides would return without refetching after a second Load.
            ClearEverything();
            // Disabling before the fetches start keeps the user from dragging stale or half-built
            // content. The ribbon comes back only through CheckLoading, after every started fetch
            // has been processed.
            DisableRibbon();
            // Each loader returns as soon as its request is sent, so these calls only start the
            // work, and the replies may be processed in any order. Outcomes may land before or
            // after wizards; both orders end with the outcomes category populated.
            LoadWizards();
            LoadSmartObjects();
            // Shares _isLoadingSmartObjects with LoadSmartObjects, and whichever SmartObject reply
            // is processed first clears it. It does nothing when no TOPBARPLUGIN class is
            // registered.
            LoadDynamicSmartObjects();
            LoadOutcomes();
            LoadProcessTemplates();
            LoadFavourites();
            LoadGuides();
        }

        /// <summary>
        /// Disposes each RibbonTabItem before removing it. The foreach casts every child to
        /// RibbonTabItem, so these panels must hold nothing else. _categories and _soCategories are
        /// not cleared here; their own processing methods clear them when new data arrives.
        /// </summary>
        private void ClearEverything()
        {
            _currentCategory = null;
            foreach (RibbonTabItem item in WorkflowStepsStack.Children)
            {
                item.Dispose();
            }
            WorkflowStepsStack.Children.Clear();
            foreach (RibbonTabItem item in SmartObjectsStack.Children)
            {
                item.Dispose();
            }
            SmartObjectsStack.Children.Clear();
            foreach (RibbonTabItem item in ProcessTemplatesStack.Children)
            {
                item.Dispose();
            }
           
            ProcessTemplatesStack.Children.Clear();
            // Passing false collapses the now-empty process templates tab without changing which
            // tab is selected.
            ShowOrHideProcessTemplatesTab(false);
            ProcessTemplates.Clear();
            OutcomeTemplates.Clear();
            foreach (RibbonTabItem item in FavoritesStack.Children)
            {
                item.Dispose();
            }
            FavoritesStack.Children.Clear();
            foreach (RibbonTabItem item in ProcessGuidesStack.Children)
            {
                item.Dispose();
            }
            ProcessGuidesStack.Children.Clear();
            // Allows the next LoadGuides call to fetch again.
            _hasLoadedGuides = false;
        }
        /// <summary>
        /// Collapsing the stacks hides content while it is being rebuilt. EnableRibbon sets exactly
        /// the same controls back, so any control added here must also be added there.
        /// </summary>
        private void DisableRibbon()
        {
            MenuButton.IsEnabled = false;
            ScrollLeftButton.IsEnabled = ScrollRightButton.IsEnabled = ScrollLeftMaxButton.IsEnabled = ScrollRightMaxButton.IsEnabled = false;
            WizardsDropdownButton.IsEnabled = false;
            SmartObjectsDropdownButton.IsEnabled = false;
            WorkflowStepsTab.IsEnabled = SmartObjectsTab.IsEnabled = ProcessTemplatesTab.IsEnabled = FavoritesTab.IsEnabled = ProcessGuidesTab.IsEnabled = false;
            WorkflowStepsStack.Visibility = SmartObjectsStack.Visibility = ProcessTemplatesStack.Visibility = FavoritesStack.Visibility = ProcessGuidesStack.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Only CheckLoading calls this, once every loading flag is false.
        /// </summary>
        private void EnableRibbon()
        {
            MenuButton.IsEnabled = true;
            ScrollLeftButton.IsEnabled = ScrollRightButton.IsEnabled = ScrollLeftMaxButton.IsEnabled = ScrollRightMaxButton.IsEnabled = true;
            WizardsDropdownButton.IsEnabled = true;
            SmartObjectsDropdownButton.IsEnabled = true;
            WorkflowStepsTab.IsEnabled = SmartObjectsTab.IsEnabled = ProcessTemplatesTab.IsEnabled = FavoritesTab.IsEnabled = ProcessGuidesTab.IsEnabled = true;
            WorkflowStepsStack.Visibility = SmartObjectsStack.Visibility = ProcessTemplatesStack.Visibility = FavoritesStack.Visibility = ProcessGuidesStack.Visibility = Visibility.Visible;
        }

        #region Process Guides

        /// <summary>
        /// Adds or removes ProcessGuidesTab from MainTab's items rather than collapsing it. When
        /// the tab is added and guides have not been fetched since the last Load, the tab is
        /// selected and the ribbon disabled, and LoadGuides' reply ends in CheckLoading to turn it
        /// back on.
        /// </summary>
        internal void ChangeGuidesTabVisibility(bool showTab)
        {
            if (MainTab != null && ProcessGuidesTab != null)
            {
                if (showTab)
                {
                    //Show tab and load guide info if not already shown
                    if (!MainTab.Items.Contains(ProcessGuidesTab))
                    {
                        MainTab.Items.Add(ProcessGuidesTab);
                        if (!_hasLoadedGuides)
                        {
                            MainTab.SelectedItem = ProcessGuidesTab;
                            DisableRibbon();
                            LoadGuides();
                        }
                    }
                }
                else
                {
                    //Hide tab if not already hidden
                    MainTab.Items.Remove(ProcessGuidesTab);
                }
            }
        }

        /// <summary>
        /// Set to true before the request goes out, not after a successful reply, so a failed fetch
        /// is not retried until ClearEverything resets it.
        /// </summary>
        private bool _hasLoadedGuides = false;
        /// <summary>
        /// Returns early when the ShowProcessGuides application setting is off or guides were
        /// already requested; in both cases _isLoadingGuides is left as it was, so CheckLoading
        /// does not wait for guides.
        /// </summary>
        private void LoadGuides()
        {
            // This reads the setting through MainApplicationControl, while
            // c_GetProcessGuidesCompleted reads the same key straight from isolated storage.
            bool isGuideShowing = MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowProcessGuides");
            if (!isGuideShowing)
            {
                return; // don't show loader
            }
            if (_hasLoadedGuides)
            {
                return; // don't reload
            }
            _isLoadingGuides = true;
            try
            {
                _hasLoadedGuides = true;
                // A fresh client comes from Page on every call. The completion handler is attached
                // before the async call starts, so the reply cannot be raised before anyone
                // listens.
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                service.GetProcessGuidesCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessGuidesCompletedEventArgs>(c_GetProcessGuidesCompleted);
                service.GetProcessGuidesAsync(MainApplication.MainApplicationControl.ContextType, MainApplication.MainApplicationControl.RootURL);
            }
            catch (Exception ex)
            {
                // A synchronous failure, such as building the client or starting the call, lands
                // here. The user is told, and then the completion handler is called directly with
                // the exception so _isLoadingGuides is cleared and CheckLoading still runs.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                // The handler sees e.Error is set and builds its own error string, so the Error
                // text placed in the result array is not read. The user therefore gets a second
                // message from the handler.
                c_GetProcessGuidesCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessGuidesCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }
        /// <summary>
        /// Turns the reply into a string: on failure an Error element carrying the connection
        /// message and endpoint, otherwise the service result. Both go through one XDocument.Parse,
        /// so the error branch below covers transport and server errors alike.
        /// </summary>
        private void c_GetProcessGuidesCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessGuidesCompletedEventArgs e)
        {
            _isLoadingGuides = false;
            //Load data whether or not guides are 'enabled'
            string result = "";
            if (e.Error != null)
            {
                result = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>";
            }
            else
            {
                result = e.Result;
            }
            XDocument input = XDocument.Parse(result);
            // XML names are case-sensitive, so both spellings of the error root are checked; the
            // same test appears in every reply handler.
            if (input.Root.Name == "error" || input.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NoProcessGuidesLoaded + "\r\r" + Page.GetErrorMessage(input), false);
            }
            else
            {
                bool found = false;
                //Add the first guide and show the tab with appropriate data
                foreach (var source in input.Root.Elements())
                {
                    foreach (var process in source.Elements())
                    {
                        foreach (var group in process.Elements())
                        {
                            foreach (var section in group.Elements())
                            {
                                foreach (var step in section.Elements())
                                {
                                    // The icon path is the resource attribute of the step's first
                                    // child element; First throws when a step has no children. The
                                    // path is appended directly to RootURL, so the resource value
                                    // must already carry any separator.
                                    var val = step.Elements().First().Attributes().Single(tmp => tmp.Name == "resource").Value;
                                    // The heading comes from name1, and tooltipheader and tooltip
                                    // fill the tooltip; no drag icon is given. GuideData pairs the
                                    // commandid with size parsed by double.Parse, which uses the
                                    // current culture's decimal separator.
                                    RibbonTabItem item = new RibbonTabItem(step.Attributes().Single(tmp => tmp.Name == "name1").Value,
                                        new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(MainApplication.MainApplicationControl.RootURL + val, false, 1.0, ServerWizardIconSizes.s32),
                                        null, step.Attributes().Single(tmp => tmp.Name == "tooltipheader").Value, step.Attributes().Single(tmp => tmp.Name == "tooltip").Value, false,
                                        new Sourcecode.WebDesigner.Designer.MVC.GuideData(step.Attributes().Single(tmp => tmp.Name == "commandid").Value, double.Parse(step.Attributes().Single(tmp => tmp.Name == "size").Value)), null);
                                    // Guide items are picked by clicking; ProcessGuideItemSelected
                                    // reads the GuideData back from DragData.
                                    item.EnableSelection();
                                    item.ItemSelected += new EventHandler(ProcessGuideItemSelected);
                                    ProcessGuidesStack.Children.Add(item);
                                    found = true;
                                }
                            }
                        }
                    }
                }
                if (found)
                {
                    // found is true once any step produced an item. The key must already exist in
                    // isolated storage, because the settings indexer throws on a missing key. A
                    // stored true opens the guides panel; false only shows the guide icon.
                    if ((bool)IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"])
                    {
                        MainApplication.MainApplicationControl.ShowGuides(); // show guides based on preference
                    }
                    else
                    {
                        MainApplication.MainApplicationControl.HideGuides(false); // show guide icon only
                    }
                }
            }
            // Runs on both the error and success paths, after _isLoadingGuides was cleared at the
            // top.
            CheckLoading();
        }

        /// <summary>
        /// sender is the clicked RibbonTabItem, and its DragData is the GuideData built when guides
        /// loaded. The content is always replaced first. The panel is made visible and its
        /// visibility change raised only when it is collapsed or its div is hidden, so an open
        /// panel just swaps content.
        /// </summary>
        private void ProcessGuideItemSelected(object sender, EventArgs e)
        {
            Sourcecode.WebDesigner.Designer.MVC.GuideData guideData = (sender as RibbonTabItem).DragData as Sourcecode.WebDesigner.Designer.MVC.GuideData;
            MainApplication.MainApplicationControl.ProcessGuideContent.ShowContent(guideData);
            if (MainApplication.MainApplicationControl.ProcessGuideContent.Visibility == Visibility.Collapsed || !MainApplication.MainApplicationControl.ProcessGuideContent.IsDivVisible)
            {
                MainApplication.MainApplicationControl.ProcessGuideContent.MakeVisible();
                MainApplication.MainApplicationControl.ProcessGuideContent.OnVisiblityChanged();
            }

        }

        #endregion

        #region Favourites

        /// <summary>
        /// Same request pattern as LoadGuides, sending the context type and query string, with a
        /// synchronous failure fed back into the completion handler so _isLoadingFavorites is still
        /// cleared.
        /// </summary>
        private void LoadFavourites()
        {
            _isLoadingFavorites = true;
            try
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                service.GetFavouriteUsersCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetFavouriteUsersCompletedEventArgs>(c_GetFavouriteUsersCompleted);
                service.GetFavouriteUsersAsync(MainApplication.MainApplicationControl.ContextType, MainApplication.MainApplicationControl.QueryString);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                c_GetFavouriteUsersCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetFavouriteUsersCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }
        /// <summary>
        /// Reduces the event args to one string so ProcessLoadedFavouriteUsers handles a failed
        /// call and a server reply the same way.
        /// </summary>
        private void c_GetFavouriteUsersCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetFavouriteUsersCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ProcessLoadedFavouriteUsers("<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>");
            }
            else
            {
                ProcessLoadedFavouriteUsers(e.Result);
            }
        }
        /// <summary>
        /// Each root child is one favourite whose first child element decides its kind: Event makes
        /// a wizard favourite, Destination makes a people favourite, and anything else is skipped.
        /// First throws when a favourite has no child elements.
        /// </summary>
        private void ProcessLoadedFavouriteUsers(string data)
        {
            _isLoadingFavorites = false;
            XDocument input = XDocument.Parse(data);
            if (input.Root.Name == "error" || input.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NoFavoriteUsersLoaded + "\r\r" + Page.GetErrorMessage(input), false);
            }
            else
            {
                foreach (XElement wizardEl in input.Root.Elements())
                {
                    if (wizardEl.Elements().First().Name == "Event")
                    {
                        var attributes = wizardEl.Attributes();
                        // The image URL comes from Event/EventPageDetails/DropImage. Separate icon
                        // instances are made for the ribbon and the drag image because a UI
                        // element can only have one parent.
                        string url = wizardEl.Elements().First().Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements().Single(tmp => tmp.Name == "DropImage").Value;
                        UserControl icon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(url, ServerWizardIconSizes.s32);
                        (icon as Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon).SetSize(24);
                        UserControl dragIcon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(url, ServerWizardIconSizes.s32);
                        // Keeps the whole Event element as a string, so dropping the favourite can
                        // recreate the configured step; the id is what DoDeleteFavorite sends to
                        // delete it.
                        Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate favoriteWizard = new Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate(
                            int.Parse(attributes.Single(tmp => tmp.Name == "id").Value),
                            attributes.Single(tmp => tmp.Name == "name").Value,
                            wizardEl.Elements().First().ToString());
                        // The heading doubles as the tooltip header. The item gets a delete
                        // handler, so the user can remove it through TryDeleteFavoriteItem.
                        RibbonTabItem newItem = new RibbonTabItem(favoriteWizard.Heading, icon, dragIcon, favoriteWizard.Heading, string.Empty, true, favoriteWizard, null);
                        FavoritesStack.Children.Add(newItem);
                        newItem.DeleteClicked += new EventHandler(TryDeleteFavoriteItem);
                    }
                    else if (wizardEl.Elements().First().Name == "Destination")
                    {
                        var attributes = wizardEl.Attributes();
                        if (wizardEl.Elements().Count(tmp => tmp.Name == "plugin") > 0)
                        {
                            Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin contextPlugin = new Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin(wizardEl.Elements().Single(tmp => tmp.Name == "plugin"));
                        }
                        // Parsing the Destination element supplies the type, display type, email,
                        // label, resolver, data, plugin data and image name copied into the
                        // template below.
                        Destination tmpNewDest = new Destination(wizardEl.Elements().First());
                        // The name is the Destination's Value child; the display name is the
                        // displayname attribute when present, otherwise name. A plugin is built
                        // only when PluginData is non-empty. The last argument keeps the
                        // destination XML, which SaveFavourite(Destination) parses to detect
                        // duplicates.
                        Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate template = new Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate(int.Parse(attributes.Single(tmp => tmp.Name == "id").Value),
                                wizardEl.Elements().First().Element("Value").Value,
                                attributes.Count(tmp => tmp.Name == "displayname") > 0 ? attributes.Single(tmp => tmp.Name == "displayname").Value : attributes.Single(tmp => tmp.Name == "name").Value,
                                tmpNewDest.Type, tmpNewDest.DisplayType, tmpNewDest.DestinationType, tmpNewDest.Email, tmpNewDest.Label, tmpNewDest.Resolver, tmpNewDest.Data, string.IsNullOrEmpty(tmpNewDest.PluginData) ? null : new Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin(tmpNewDest.PluginData), tmpNewDest.ImageName, wizardEl.Elements().First().ToString());
                        UserControl icon = null;
                        UserControl dragIcon = null;
                        // A stored image name wins. Otherwise the icon follows the type in upper
                        // case, so "Group" and "GROUP" both pick UserGroupIcon, and any type not
                        // listed falls back to OriginatorIcon.
                        if (!string.IsNullOrEmpty(template.ImageName))
                        {
                            icon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(template.ImageName, ServerWizardIconSizes.s32);
                            dragIcon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(template.ImageName, ServerWizardIconSizes.s32);
                        }
                        else switch (template.Type.ToUpper())
                            {
                                case "ROLE": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.RoleIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.RoleIcon(); break;
                                case "GROUP": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserGroupIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserGroupIcon(); break;
                                case "USER": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIcon(); break;
                                case "ORIGINATORMANAGER": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorManagerIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorManagerIcon(); break;
                                case "EVERYONE": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.EveryoneIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.EveryoneIcon(); break;
                                default: icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorIcon(); break;
                            }
                        // The display name is used for both the heading and the tooltip header;
                        // the description is left empty, unlike favourites added after a save.
                        RibbonTabItem newItem = new RibbonTabItem(template.DisplayName, icon, dragIcon, template.DisplayName, string.Empty, true, template, null);
                        FavoritesStack.Children.Add(newItem);
                        newItem.DeleteClicked += new EventHandler(TryDeleteFavoriteItem);
                    }
                }
            }
            // Runs after both branches so the watermark matches the final item count.
            ShowOrHideFavoritesWatermark();
            CheckLoading();
        }
        /// <summary>
        /// Shared by favourite and process-template deletion. The completion handlers compare
        /// against whatever item this holds when the reply arrives, so it must still point at the
        /// item the request was sent for.
        /// </summary>
        private RibbonTabItem _deletingItem;
        /// <summary>
        /// Only records the item and asks for confirmation; nothing is deleted unless the user
        /// clicks Yes, which calls DoDeleteFavorite.
        /// </summary>
        private void TryDeleteFavoriteItem(object sender, EventArgs e)
        {
            _deletingItem = sender as RibbonTabItem;
            MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_DeleteUserFromFavorites, true);
            mc.YesClicked += new EventHandler(DoDeleteFavorite);
        }
        private void DoDeleteFavorite(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).YesClicked -= new EventHandler(DoDeleteProcessTemplate);
            // Stays -1 when DragData is neither a DestinationTemplate nor a
            // FavoriteWizardTemplate, and that value is still sent.
            int favoriteId = -1;
            if (_deletingItem.DragData is Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate)
            {
                favoriteId = (_deletingItem.DragData as Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate).Id;
            }
            else if (_deletingItem.DragData is Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate)
            {
                favoriteId = (_deletingItem.DragData as Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate).Id;
            }
            // The message box is disposed only after the request has been started.
            Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
            service.DeleteFavoriteUserCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteFavoriteUserCompletedEventArgs>(c_DeleteFavoriteUserCompleted);
            service.DeleteFavoriteUserAsync(favoriteId, MainApplication.MainApplicationControl.QueryString);
            (sender as MessageBoxControl).Dispose();
        }
        /// <summary>
        /// An empty result means the server deleted the favourite; a non-empty result leaves the
        /// item in place and shows nothing. Items are matched by reference to _deletingItem's
        /// DragData.
        /// </summary>
        private void c_DeleteFavoriteUserCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteFavoriteUserCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
            }
            else if (string.IsNullOrEmpty(e.Result))
            {
                foreach (RibbonTabItem item in FavoritesStack.Children)
                {
                    if (item.DragData == _deletingItem.DragData)
                    {
                        FavoritesStack.Children.Remove(item);
                        // Stopping at once is required: removing from Children and then continuing
                        // the foreach would invalidate the enumerator.
                        break;
                    }
                }
            }
            ShowOrHideFavoritesWatermark();
        }
        /// <summary>
        /// Unlike the Destination overload, nothing checks for an existing copy here. The loader
        /// shown now is hidden in c_SaveFavouriteUsersCompleted, and the FavoritesWrapper travels
        /// as user state so that handler can build the new item.
        /// </summary>
        internal void SaveFavourite(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            MainApplication.MainApplicationControl.ShowLoaderAnimation();
            Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
            service.SaveFavouritesCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveFavouritesCompletedEventArgs>(c_SaveFavouriteUsersCompleted);
            service.SaveFavouritesAsync(activity.WizardEventXml, activity.WizardEventName, MainApplication.MainApplicationControl.ContextType, MainApplication.MainApplicationControl.QueryString, new Sourcecode.WebDesigner.Designer.MVC.FavoritesWrapper(activity));
        }
        /// <summary>
        /// Destinations whose name equals the originator resource text, compared ignoring case, are
        /// never saved. For the rest, an existing favourite with the same email, label, name,
        /// resolver and type blocks the request.
        /// </summary>
        internal void SaveFavourite(SourceCode.WebDesigner.Designer.ObjectModel.Destination dest)
        {

            if (string.Compare(dest.Name, Sourcecode.WebDesigner.Designer.Resources.Destination_Originator, StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                bool alreadyExists = false;
                foreach (RibbonTabItem item in FavoritesStack.Children)
                {
                    if (item.DragData is Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate)
                    {
                        Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate destTemplate = item.DragData as Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate;
                        // Only favourites carrying destination XML can be compared, so favourites
                        // without it never block a save.
                        if (!string.IsNullOrEmpty(destTemplate.DestinationXml))
                        {
                            Destination checkAgainst = new Destination(XDocument.Parse(destTemplate.DestinationXml).Root);
                            // Email and label are compared first; only on a match is the name
                            // compared, after removing the "Label:" text. For example, label
                            // "Domain" and name "Domain:user1" give "user1". Replace removes every
                            // occurrence of that text, not only a leading one.
                            if (string.Compare(checkAgainst.Email, dest.Email, StringComparison.CurrentCultureIgnoreCase) == 0 && string.Compare(checkAgainst.Label, dest.Label, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                String name = dest.Name;
                                if (dest.Name.Contains(":"))
                                {
                                    name = dest.Name.Replace(dest.Label + ":", string.Empty);
                                }
                                // The name uses an ordinal ignore-case comparison while the other
                                // fields use the current culture, ignoring case.
                                if (string.Compare(checkAgainst.Name, name, StringComparison.OrdinalIgnoreCase) == 0 &&
                                    string.Compare(checkAgainst.Resolver, dest.Resolver, StringComparison.CurrentCultureIgnoreCase) == 0 &&
                                    string.Compare(checkAgainst.Type, dest.Type, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    alreadyExists = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!alreadyExists)
                {
                    MainApplication.MainApplicationControl.ShowLoaderAnimation();
                    Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                    service.SaveFavouritesCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveFavouritesCompletedEventArgs>(c_SaveFavouriteUsersCompleted);
                    service.SaveFavouritesAsync(dest.GetXml(), dest.DisplayName, MainApplication.MainApplicationControl.ContextType, MainApplication.MainApplicationControl.QueryString, new Sourcecode.WebDesigner.Designer.MVC.FavoritesWrapper(dest));
                }
            }
        }
        /// <summary>
        /// Hides the loader first so it disappears on every path. A successful reply is XML whose
        /// root's first attribute holds the saved favourite's id.
        /// </summary>
        private void c_SaveFavouriteUsersCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveFavouritesCompletedEventArgs e)
        {
            MainApplication.MainApplicationControl.HideLoaderAnimation();

            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
            }
            else if (!string.IsNullOrEmpty(e.Result))
            {
                XDocument input = XDocument.Parse(e.Result);
                if (input.Root.Name == "error" || input.Root.Name == "Error")
                {
                    Page.MainPage.ShowMessage(Page.GetErrorMessage(input), false);
                }
                else
                {
                    int id = 0;
                    // The id may belong to a favourite already listed, for example a wizard
                    // favourite saved again, so an item is added only when no listed favourite has
                    // that id.
                    if (int.TryParse(input.Root.Attributes().First().Value, out id))
                    {
                        bool found = false;
                        foreach (RibbonTabItem item in FavoritesStack.Children)
                        {
                            if (item.DragData is Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate)
                            {
                                if ((item.DragData as Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate).Id == id)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            else if (item.DragData is Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate)
                            {
                                if ((item.DragData as Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate).Id == id)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            // UserState is the FavoritesWrapper passed by SaveFavourite; Activity
                            // is checked before Destination, so only one item is made per reply.
                            Sourcecode.WebDesigner.Designer.MVC.FavoritesWrapper favoritesWrapper = e.UserState as Sourcecode.WebDesigner.Designer.MVC.FavoritesWrapper;
                            UserControl icon = null;
                            UserControl dragIcon = null;
                            if (favoritesWrapper.Activity != null)
                            {
                                icon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(favoritesWrapper.Activity.WizardDropImage, ServerWizardIconSizes.s32);
                                (icon as Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon).SetSize(24);
                                dragIcon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(favoritesWrapper.Activity.WizardDropImage, ServerWizardIconSizes.s32);
                                Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate favoriteWizard = new Sourcecode.WebDesigner.Designer.MVC.FavoriteWizardTemplate(id, favoritesWrapper.Activity.WizardEventName, favoritesWrapper.Activity.WizardEventXml);

                                // The heading is the activity's wizard event name, and the
                                // template keeps the event XML so dropping it recreates the step.
                                RibbonTabItem newItem = new RibbonTabItem(favoritesWrapper.Activity.WizardEventName, icon, dragIcon, favoriteWizard.Heading, string.Empty, true, favoriteWizard, null);
                                FavoritesStack.Children.Add(newItem);
                                newItem.DeleteClicked += new EventHandler(TryDeleteFavoriteItem);
                            }
                            else if (favoritesWrapper.Destination != null)
                            {
                                Destination tmpNewDest = favoritesWrapper.Destination;
                                if (!string.IsNullOrEmpty(tmpNewDest.ImageName))
                                {
                                    icon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(tmpNewDest.ImageName, ServerWizardIconSizes.s32);
                                    dragIcon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(tmpNewDest.ImageName, ServerWizardIconSizes.s32);
                                }
                                else switch (tmpNewDest.Type.ToUpper())
                                    {
                                        case "ROLE": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.RoleIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.RoleIcon(); break;
                                        case "GROUP": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserGroupIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserGroupIcon(); break;
                                        case "USER": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIcon(); break;
                                        case "ORIGINATORMANAGER": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorManagerIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorManagerIcon(); break;
                                        case "EVERYONE": icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.EveryoneIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.EveryoneIcon(); break;
                                        default: icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorIcon(); dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.OriginatorIcon(); break;
                                    }
                                // Name and display name come from the Destination object, and
                                // GetXml supplies the XML used by later duplicate checks.
                                Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate template = new Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate(id,
                                        tmpNewDest.Name,
                                        tmpNewDest.DisplayName,
                                        tmpNewDest.Type, tmpNewDest.DisplayType, tmpNewDest.DestinationType, tmpNewDest.Email, tmpNewDest.Label, tmpNewDest.Resolver, tmpNewDest.Data, string.IsNullOrEmpty(tmpNewDest.PluginData) ? null : new Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin(tmpNewDest.PluginData), tmpNewDest.ImageName, tmpNewDest.GetXml());
                                // Unlike favourites loaded from the server, the tooltip here shows
                                // the destination name and email.
                                RibbonTabItem newItem = new RibbonTabItem(tmpNewDest.DisplayName, icon, dragIcon, tmpNewDest.Name, tmpNewDest.Email, true, template, null);
                                FavoritesStack.Children.Add(newItem);
                                newItem.DeleteClicked += new EventHandler(TryDeleteFavoriteItem);
                            }
                        }
                    }
                    else
                    {
                        // An id that does not parse means the new item cannot be built, so the
                        // list is emptied and reloaded from the server; children are removed
                        // without being disposed.
                        FavoritesStack.Children.Clear();
                        LoadFavourites();
                    }
                }
            }
            else
            {
                // An empty reply is handled the same way, by reloading every favourite;
                // LoadFavourites sets _isLoadingFavorites again and its reply ends in
                // CheckLoading.
                FavoritesStack.Children.Clear();
                LoadFavourites();
            }
            ShowOrHideFavoritesWatermark();
        }

        #endregion

        #region Process Templates
        #region Loading
        /// <summary>
        /// Same request pattern as the other loaders, sending context type and query string; a
        /// synchronous failure is routed through the completion handler so
        /// _isLoadingProcessTemplates is cleared.
        /// </summary>
        private void LoadProcessTemplates()
        {
            _isLoadingProcessTemplates = true;
            try
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                service.GetProcessTemplatesCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessTemplatesCompletedEventArgs>(c_GetProcessTemplatesCompleted);
                service.GetProcessTemplatesAsync(MainApplication.MainApplicationControl.ContextType, MainApplication.MainApplicationControl.QueryString);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                c_GetProcessTemplatesCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessTemplatesCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }
        private void c_GetProcessTemplatesCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessTemplatesCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ProcessLoadedProcessTemplates("<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>");
            }
            else
            {
                ProcessLoadedProcessTemplates(e.Result);
            }
        }
        /// <summary>
        /// Each root child becomes a ProcessTemplate from its id, name and description attributes,
        /// with DateTime.MinValue as the first argument and the whole element as a string. Nothing
        /// is cleared here; it relies on ClearEverything having emptied the stack and list
        /// beforehand.
        /// </summary>
        private void ProcessLoadedProcessTemplates(string data)
        {
            _isLoadingProcessTemplates = false;
            XDocument input = XDocument.Parse(data);
            if (input.Root.Name == "error" || input.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NoProcessTemplatesLoaded + "\r\r" + Page.GetErrorMessage(input), false);
            }
            else
            {
                foreach (XElement ptEl in input.Root.Elements())
                {
                    var attributes = ptEl.Attributes();
                    Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate processTemplate = new Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate(DateTime.MinValue,
                        int.Parse(attributes.Single(tmp => tmp.Name == "id").Value),
                        attributes.Single(tmp => tmp.Name == "name").Value,
                        attributes.Single(tmp => tmp.Name == "description").Value,
                            ptEl.ToString());
                    AddProcessTemplate(processTemplate);
                }
            }
            // false keeps the current tab selected even when no templates arrived.
            ShowOrHideProcessTemplatesTab(false);
            CheckLoading();
        }
        #endregion
        #region Add
        /// <summary>
        /// Also used from outside the ribbon, so templates created later in the session appear
        /// without a reload. The template is passed both as drag data and as the last constructor
        /// argument, and is added to both the stack and ProcessTemplates.
        /// </summary>
        internal void AddProcessTemplate(Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate processTemplate)
        {
            RibbonTabItem newItem = new RibbonTabItem(processTemplate.Name, new MenuIcons.ProcessTemplateIcon(), new MenuIcons.ProcessTemplateIcon(), processTemplate.Name, processTemplate.Description, true, processTemplate, processTemplate);
            newItem.DeleteClicked += new EventHandler(TryDeleteProcessTemplate);
            ProcessTemplatesStack.Children.Add(newItem);
            EventHandler del = null;
            // Keeps the item's heading and description in step with later edits to the template.
            // RemoveProcessTemplate does not detach this handler.
            del = ((a, b) =>
            {
                newItem.Update(processTemplate.Name, processTemplate.Name, processTemplate.Description, processTemplate);
            });
            processTemplate.Updated += del;
            ProcessTemplates.Add(processTemplate);
            ShowOrHideProcessTemplatesTab(false);
        }
        #endregion
        #region Remove
        /// <summary>
        /// Records the item and asks for confirmation; DoDeleteProcessTemplate runs only on Yes.
        /// </summary>
        private void TryDeleteProcessTemplate(object sender, EventArgs e)
        {
            _deletingItem = sender as RibbonTabItem;
            MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_DeleteWorkflowTemplate, true);
            mc.YesClicked += new EventHandler(DoDeleteProcessTemplate);
        }
        /// <summary>
        /// Detaches itself so the message box cannot call it twice, then sends the template id
        /// taken from the remembered item.
        /// </summary>
        private void DoDeleteProcessTemplate(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).YesClicked -= new EventHandler(DoDeleteProcessTemplate);
            Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate processTemplate = _deletingItem.DragData as Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate;
            Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
            service.DeleteProcessTemplateCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteProcessTemplateCompletedEventArgs>(c_DeleteProcessTemplateCompleted);
            service.DeleteProcessTemplateAsync(processTemplate.Id, MainApplication.MainApplicationControl.QueryString);
            (sender as MessageBoxControl).Dispose();
        }
        /// <summary>
        /// An empty result means success. The matching template is found by reference to the
        /// remembered item's DragData.
        /// </summary>
        private void c_DeleteProcessTemplateCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteProcessTemplateCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
            }
            else if (string.IsNullOrEmpty(e.Result))
            {
                foreach (Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate processTemplate in ProcessTemplates)
                {
                    if (processTemplate == _deletingItem.DragData as Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate)
                    {
                        RemoveProcessTemplate(processTemplate);
                        // Stopping here is required because RemoveProcessTemplate removes from
                        // ProcessTemplates, the list being enumerated.
                        break;
                    }
                }
            }
            // Passing true moves the selection to the first tab when the last template is gone, so
            // the user is not left on a collapsed tab.
            ShowOrHideProcessTemplatesTab(true);
        }
        /// <summary>
        /// Removes the template from the list and the first stack item whose DragData is the same
        /// object. That item is removed without being disposed.
        /// </summary>
        internal void RemoveProcessTemplate(Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate processTemplate)
        {
            ProcessTemplates.Remove(processTemplate);
            foreach (RibbonTabItem item in ProcessTemplatesStack.Children)
            {
                if (item.DragData == processTemplate)
                {
                    ProcessTemplatesStack.Children.Remove(item);
                    break;
                }
            }
        }
        #endregion
        #endregion

        #region Outcomes
        /// <summary>
        /// Raised only after a successful outcome load, once OutcomeTemplates has been refilled; it
        /// is not raised when the reply is an error.
        /// </summary>
        internal event EventHandler OutcomeTemplatesLoaded;
        /// <summary>
        /// Sends only the query string; a synchronous failure is fed back through
        /// c_GetOutcomesCompleted so _isLoadingOutcomes is cleared.
        /// </summary>
        private void LoadOutcomes()
        {
            _isLoadingOutcomes = true;
            try
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                service.GetOutcomesCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOutcomesCompletedEventArgs>(c_GetOutcomesCompleted);
                service.GetOutcomesAsync(MainApplication.MainApplicationControl.QueryString);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                c_GetOutcomesCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOutcomesCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }
        /// <summary>
        /// Clears both the outcomes category and OutcomeTemplates before refilling, so a repeated
        /// load does not duplicate entries. Both lists end up holding the same template objects.
        /// </summary>
        private void ProcessLoadedOutcomeTemplates(string data)
        {
            _isLoadingOutcomes = false;
            XDocument input = XDocument.Parse(data);
            if (input.Root.Name == "error" || input.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NoOutcomesLoaded + "\r\r" + Page.GetErrorMessage(input), false);
            }
            else
            {
                _outcomesCategory.Templates.Clear();
                OutcomeTemplates.Clear();
                foreach (XElement element in input.Root.Elements())
                {
                    var attributes = element.Attributes();
                    // wizardaction is optional and becomes an empty string when absent; every
                    // other attribute must be present exactly once. The image name is lowercased
                    // so the switch below matches whatever case the server sends.
                    Sourcecode.WebDesigner.Designer.MVC.OutcomeTemplate template = new Sourcecode.WebDesigner.Designer.MVC.OutcomeTemplate(
                        int.Parse(attributes.Single(tmp => tmp.Name == "id").Value),
                        attributes.Single(tmp => tmp.Name == "name").Value,
                        attributes.Single(tmp => tmp.Name == "description").Value,
                        attributes.Single(tmp => tmp.Name == "type").Value,
                        attributes.Single(tmp => tmp.Name == "droptype").Value,
                        false,
                        attributes.Count(tmp => tmp.Name == "wizardaction") > 0 ? attributes.Single(tmp => tmp.Name == "wizardaction").Value : string.Empty,
                        attributes.Single(tmp => tmp.Name == "image").Value.ToLower());
                    _outcomesCategory.Templates.Add(template);
                    OutcomeTemplates.Add(template);
                    UserControl icon = null;
                    // Picks the icon from the image name and marks some outcomes as able to go
                    // back. For example "Retry.GIF" becomes "retry.gif", giving RetCloseIcon with
                    // CanGoBack true. Every image name sent must be one of these cases, because
                    // the icon's type is read right after the switch.
                    switch (template.Image)
                    {
                        case "approve_reject.gif":
                            {
                                if (template.Id == 9 || template.Id == 8)// Approved with information, rejected with information
                                {
                                    icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.AccDecInfIcon();
                                }
                                else
                                {
                                    icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.AccDecIcon();
                                }
                                break;
                            }
                        case "approve_reject_rework.gif": icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.AccDecRewIcon(); template.CanGoBack = true; break;
                        case "retry.gif": icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.RetCloseIcon(); template.CanGoBack = true; break;
                        case "default_no_rule.gif":
                            {
                                // Only id 7 gets BackIcon without CanGoBack; other templates with
                                // this image also set CanGoBack.
                                if (template.Id == 7)
                                {
                                    icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.BackIcon();
                                }
                                else
                                {
                                    icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.BackIcon(); template.CanGoBack = true;
                                }
                                break;
                            }
                        case "no_outcome.gif": icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.NoOutIcon(); break;
                        case "approve_retry.gif": icon = new Sourcecode.WebDesigner.Designer.OutcomeIcons.RetCloseIcon(); template.CanGoBack = true; break;
                    }
                    // Stores the icon's type name instead of the instance, because DoShowItems
                    // rebuilds the stack many times and GetRibbonItemIcon needs two new instances
                    // each time, made from this name.
                    template.MainIconTypeDefinition = icon.GetType().AssemblyQualifiedName;
                }
                if (OutcomeTemplatesLoaded != null)
                {
                    OutcomeTemplatesLoaded(this, EventArgs.Empty);
                }
            }
            // When the user is viewing the outcomes category, its stack is rebuilt so the new
            // templates replace the old items.
            if (_currentCategory == _outcomesCategory)
            {
                DoShowItems(_currentCategory, CategoryTypes.Wizard);
            }
            CheckLoading();
        }
        private void c_GetOutcomesCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetOutcomesCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ProcessLoadedOutcomeTemplates("<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>");
            }
            else
            {
                ProcessLoadedOutcomeTemplates(e.Result);
            }
        }
        #endregion

        #region Wizards
        /// <summary>
        /// Can also be called on its own. It sets _isLoadingWizards but does not disable the
        /// ribbon; that is done by Load and ChangeGuidesTabVisibility.
        /// </summary>
        internal void LoadWizards()
        {
            _isLoadingWizards = true;
            try
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                service.GetWizardsCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetWizardsCompletedEventArgs>(c_GetWizardsCompleted);
                service.GetWizardsAsync(MainApplication.MainApplicationControl.ContextType, MainApplication.MainApplicationControl.QueryString);

            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                c_GetWizardsCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetWizardsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }
        private void c_GetWizardsCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetWizardsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ProcessLoadedWizardTemplates("<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>");
            }
            else
            {
                ProcessLoadedWizardTemplates(e.Result);
            }
        }
        /// <summary>
        /// Clears _categories before parsing, so an error reply leaves only an empty wizard
        /// dropdown. Each root child becomes a GeneralWizard category; one that fails to parse or
        /// repeats an id is skipped by the catch.
        /// </summary>
        private void ProcessLoadedWizardTemplates(string data)
        {
            _isLoadingWizards = false;
            _categories.Clear();
            XDocument input = XDocument.Parse(data);
            if (input.Root.Name == "error" || input.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NoWizardsLoaded + "\r\r" + Page.GetErrorMessage(input), false);
            }
            else
            {
                foreach (XElement categoryElement in input.Root.Elements())
                {
                    try
                    {
                        WizardCategory cat = new WizardCategory(categoryElement, Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes.GeneralWizard);
                        // After Load, _currentCategory is null, so the first parsed category
                        // becomes both default and current. When LoadWizards runs alone, the
                        // previous current object is kept even though the new dictionary no longer
                        // holds it.
                        if (_currentCategory == null)
                        {
                            _defaultCategory = cat;
                            _currentCategory = cat;
                        }
                        // Dictionary.Add throws ArgumentException for a repeated id; the catch
                        // skips that category.
                        _categories.Add(cat.Id, cat);
                    }
                    catch
                    {
                        // don't add it if it's the dynamic smo category element
                    }


                }
                // Added after every server category, so the outcomes entry is always last in the
                // dropdown.
                _categories.Add(_outcomesCategory.Id, _outcomesCategory);
                if (_currentCategory == null)
                {
                    // Reached only when no server category parsed; the outcomes category is then
                    // the only entry and becomes current.
                    _currentCategory = _categories.ElementAt(0).Value;
                }
                if (_defaultCategory == null)
                {
                    _defaultCategory = _currentCategory;
                }
                // Rebuilds WorkflowStepsStack; the default category also gets the client step
                // item.
                DoShowItems(_currentCategory, CategoryTypes.Wizard);
            }
            CheckLoading();
        }
        #endregion
        #region SmartObjects
        /// <summary>
        /// Runs only when a class keyed TOPBARPLUGIN is registered. The text of its initialization
        /// XML names a ribbon parameter. When that parameter exists, the plugin is asked for
        /// category XML built from its value; when it does not, dynamic categories are dropped and
        /// the SmartObjects tab removed if nothing remains.
        /// </summary>
        public void LoadDynamicSmartObjects()
        {
            if (MainApplication.MainApplicationControl.Classes.ContainsKey("TOPBARPLUGIN"))
            {
                // The delegate is kept in a field so repeated calls subscribe only once;
                // afterwards any change to the ribbon parameters reruns this method.
                if (ribbonChangedEventArgs == null)
                {
                    ribbonChangedEventArgs = new EventHandler<EventedDictionaryKeyValueChangedEventArgs<string, string>>(RibbonParameters_KeyValueChanged);
                    MainApplication.MainApplicationControl.Process.RibbonBarParameters.KeyValueChanged += ribbonChangedEventArgs;
                }
                //get the value of the top bar control.
                XElement intialData = XElement.Parse(MainApplication.MainApplicationControl.Classes["TOPBARPLUGIN"].InitializationData);
                string sKey = intialData.Value;
                if (MainApplication.MainApplicationControl.Process.RibbonBarParameters.ContainsKey(sKey))
                {
                    var dynSmoDef = MainApplication.MainApplicationControl.Classes["TOPBARPLUGIN"].CreateClass();
                    if (dynSmoDef != null)
                    {
                        // The plugin's reply goes through ribbon_GetXmlCompleted into
                        // ProcessLoadeSmartObjectTemplates, which clears this flag and calls
                        // CheckLoading.
                        this._isLoadingSmartObjects = true;
                        dynSmoDef.GetXmlCompleted += this.ribbon_GetXmlCompleted;
                        dynSmoDef.GetXml(MainApplication.MainApplicationControl.Process.RibbonBarParameters[sKey]);
                    }
                }
                else
                {
                    //remove all the existing ribbons with the dynamic type because we do not have
                    //a valid context anymore.
                    if (this._soCategories.Count(x => x.Value.TemplateType == MVC.WizardTemplate.WizardTemplateTypes.DynamicSmartObjectWizard) > 0)
                    {
                        // SingleOrDefault expects at most one dynamic category; with two or more
                        // it throws. The preceding count check guarantees at least one, so Key is
                        // never read from a default pair.
                        this._soCategories.Remove(this._soCategories.Where(x => x.Value.TemplateType == MVC.WizardTemplate.WizardTemplateTypes.DynamicSmartObjectWizard).SingleOrDefault().Key);
                        if (this._soCategories.Count > 0)
                        {
                            // The first remaining static category becomes current and is shown;
                            // _defaultSOCategory is left unchanged.
                            this._currentSOCategory = this._soCategories.First().Value;

                            this.DoShowItems(_currentSOCategory, CategoryTypes.SmartObjects);
                        }
                    }
                    //remove the whole smo tab
                    if (this._soCategories.Count == 0)
                    {
                        // With no categories left the tab is removed and the first tab selected,
                        // so the user is not left on a tab that is gone.
                        this.MainTab.Items.Remove(this.SmartObjectsTab);
                        this.MainTab.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The XML is taken from sender.ToString(), so the plugin must raise the event with a
        /// sender whose string form is the category XML; the event args are not read.
        /// </summary>
        private void ribbon_GetXmlCompleted(object sender, EventArgs e)
        {
           
            ProcessLoadeSmartObjectTemplates( sender.ToString());
        
        }
        #region SmartObjects
        /// <summary>
        /// Finds the Scope value in InputData: the single root child that has a Name child equal to
        /// "Scope", then its Value child. No match or more than one makes Single throw, which lands
        /// in the catch and is reported like a connection failure.
        /// </summary>
        internal void LoadSmartObjects()
        {
            _isLoadingSmartObjects = true;
            try {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                service.GetExtendedWizardsCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetExtendedWizardsCompletedEventArgs>(c_GetExtendedWizardsCompleted);
                var scope=
                         XDocument.Parse(MainApplication.MainApplicationControl.InputData).Root.Elements().Single(tmp=>tmp.Elements().Where(tmp2=>tmp2.Name=="Name" && tmp2.Value=="Scope").Count()>0).Elements().Single(tmp => tmp.Name == "Value").Value;
                service.GetExtendedWizardsAsync(scope, MainApplication.MainApplicationControl.QueryString);

            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                c_GetExtendedWizardsCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetExtendedWizardsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }

        /// <summary>
        /// Any key change, including keys other than the one named by the plugin, triggers a full
        /// reload of the dynamic categories.
        /// </summary>
        private void RibbonParameters_KeyValueChanged(object sender, EventedDictionaryKeyValueChangedEventArgs<string, string> e)
        {
            LoadDynamicSmartObjects();
        }
        private void c_GetExtendedWizardsCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetExtendedWizardsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ProcessLoadeSmartObjectTemplates("<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>");
            }
            else
            {
                ProcessLoadeSmartObjectTemplates(e.Result);
            }
        }
        /// <summary>
        /// Handles both the service's static reply and the plugin's dynamic reply. A root attribute
        /// isDynamicSmo set to true marks a dynamic reply, which keeps the static categories, drops
        /// earlier dynamic ones and resets current and default. A static reply clears every
        /// SmartObject category.
        /// </summary>
        private void ProcessLoadeSmartObjectTemplates(string data)
        {
            _isLoadingSmartObjects = false;
            XDocument input = XDocument.Parse(data);
            if (input.Root.Name == "error" || input.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NoSmartObjectsLoaded + "\r\r" + Page.GetErrorMessage(input), false);
            }
            else
            {
                // A missing attribute means a static reply; a present one must be true or false.
                bool isDynamicSMO = input.Root.Attribute("isDynamicSmo") != null && bool.Parse(input.Root.Attribute("isDynamicSmo").Value);
                if (isDynamicSMO)
                {
                    this._defaultSOCategory = null;
                    this._currentSOCategory = null;
                }
                else
                {
                    _soCategories.Clear();
                }
                if (isDynamicSMO)
                {
                    // Keys are gathered first because removing from a Dictionary while enumerating
                    // its Values throws.
                    List<string> removeKeys = new List<string>();
                    foreach (WizardCategory itemOfWrong in this._soCategories.Values)
                    {
                        if (itemOfWrong.TemplateType == MVC.WizardTemplate.WizardTemplateTypes.DynamicSmartObjectWizard)
                        {
                            removeKeys.Add(itemOfWrong.Id);
                        }
                    }
                    foreach (string key in removeKeys)
                    {
                        this._soCategories.Remove(key);
                    }
                }
                foreach (XElement categoryElement in input.Root.Elements())
                {
                    try
                    {
                        WizardCategory cat = null;
                        if (input.Root.Attribute("isDynamicSmo") != null && isDynamicSMO)
                        {
                            cat = new WizardCategory(categoryElement, Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes.DynamicSmartObjectWizard);
                        }
                        else
                        {
                            cat = new WizardCategory(categoryElement, Sourcecode.WebDesigner.Designer.MVC.WizardTemplate.WizardTemplateTypes.SmartObjectsWizard);
                        }
                        // After a dynamic reply current is null, so the first new dynamic category
                        // becomes current and default; after a static reply the previous current
                        // category is kept.
                        if (_currentSOCategory == null)
                        {
                            _defaultSOCategory = cat;
                            _currentSOCategory = cat;
                        }
                        // A repeated id throws in Add and is skipped by the catch, like a
                        // malformed category.
                        _soCategories.Add(cat.Id, cat);
                    }
                    catch
                    {
                        // don't add it if it's the dynamic smo category element
                    }
                }
                if (_soCategories.Count > 0)
                {
                    if (_currentSOCategory == null)
                    {
                        _currentSOCategory = _soCategories.ElementAt(0).Value;
                    }
                    if (_defaultSOCategory == null)
                    {
                        _defaultSOCategory = _currentSOCategory;
                    }
                    // The tab is inserted at position 1, directly after the first tab, only when
                    // an earlier reply or LoadDynamicSmartObjects had removed it.
                    if (!this.MainTab.Items.Contains(this.SmartObjectsTab))
                    {
                        MainTab.Items.Insert(1, SmartObjectsTab);
                    }
                    DoShowItems(_currentSOCategory, CategoryTypes.SmartObjects);
                }
                else
                {
                    // An empty category list removes the SmartObjects tab entirely rather than
                    // showing an empty panel.
                    this.MainTab.Items.Remove(this.SmartObjectsTab);
                }
            }
            CheckLoading();
        }
        #endregion
        #endregion

        #region Ribbon Menu
        /// <summary>
        /// Rebuilds the whole menu tree on each click, so item states always reflect current
        /// settings. Each item's state comes from GetMenuState and a short key, and submenus hang
        /// off their parent item. The popup is kept in _mainMenuPopup so every item handler can
        /// close it through CloseMenu.
        /// </summary>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            RibbonMenu menu1 = new RibbonMenu();
            RibbonMenu menu2 = null;
            RibbonMenuItem newItem = menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_New, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_NewDescription, new MenuIcons.CreateNewProcessIcon(), GetMenuState("new"));
            RibbonMenu newMenu = new RibbonMenu();
            newMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_CreateNewProcess, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_CreateNewProcessDescription, new MenuIcons.CreateNewProcessNewIcon(), GetMenuState("new")).ItemClicked += createNewProcess_ItemClicked;
            newMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_NewProcessPersonal, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_NewProcessPersonalDescription, new MenuIcons.CreateNewProcessReusePersonalIcon(), GetMenuState("newpersonal")).ItemClicked += newProcessReusePersonal_ItemClicked;
            newMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_NewProcessShared, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_NewProcessSharedDescription, new MenuIcons.CreateNewProcessReuseAvailableIcon(), GetMenuState("newshared")).ItemClicked += newProcessReuseShared_ItemClicked;
            newItem.SetSubMenu(newMenu);
            RibbonMenuItem openItem = menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OpenProcess, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OpenProcessDescription, new MenuIcons.OpenProcessIcon(), GetMenuState("open"));
            RibbonMenu openMenu = new RibbonMenu();
            openMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OpenProcessFromLibrary, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OpenProcessFromLibraryDescription, new MenuIcons.OpenProcessFromLibraryIcon(), GetMenuState("loadprocess")).ItemClicked += openProcessFromLibrary_ItemClicked;
            openMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OpenProcessFromFile, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OpenProcessFromFileDescription, new MenuIcons.OpenProcessFromFileIcon(), GetMenuState("loadkprx")).ItemClicked += openProcessFromFile_ItemClicked;
            openItem.SetSubMenu(openMenu);
            // The recent processes section appears only when there is at least one recent entry
            // and isolated storage is enabled.
            if (MainApplication.MainApplicationControl.RecentProcesses.Count > 0 && MainApplication.MainApplicationControl.IsolatedStorageEnabled)
            {
                // Recreated on every menu build, so c_GetProcessStatusCompleted updates the items
                // of the menu just opened.
                _recentProcessesList = new List<RibbonMenuItem>();
                openMenu.AddSeparator();
                openMenu.AddHeading(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OpenRecentProcess, MainApplication.MainApplicationControl.RecentProcessesState);
                GetRecentProcesses(openMenu);
            }
            menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcess, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessDescription, new MenuIcons.SaveProcessIcon(), GetMenuState("save")).ItemClicked += saveProcess_ItemClicked;
            RibbonMenuItem saveItem = menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAs, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAsDescription, new MenuIcons.SaveProcessAsIcon(), GetMenuState("saveas"));
            RibbonMenu saveMenu = new RibbonMenu();
            saveMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAsFile, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAsFileDescription, new MenuIcons.SaveProcessAsFileIcon(), GetMenuState("savekprx")).ItemClicked += saveProcessAsFile_ItemClicked;
            saveMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAsExport, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAsExportDescription, new MenuIcons.SaveProcessAsExportIcon(), GetMenuState("export")).ItemClicked += saveProcessAsExport_ItemClicked;
            saveMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAsTemplate, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_SaveProcessAsTemplateDescription, new MenuIcons.SaveProcessAsTemplateIcon(), GetMenuState("savetemplate")).ItemClicked += saveProcessAsTemplate_ItemClicked;
            saveItem.SetSubMenu(saveMenu);
            RibbonMenuItem deleteItem = menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_DeleteProcess, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_DeleteProcessDescription, new MenuIcons.DeleteProcessIcon(), GetMenuState("delete"));
            deleteItem.ItemClicked += deleteProcess_ItemClicked;
            // A process ID of zero or less disables and dims Delete, and the same test disables
            // Share below.
            if (MainApplication.MainApplicationControl.Process.ID <= 0)
            {
                deleteItem.IsEnabled = false;
                deleteItem.Opacity = 0.5;
            }

            if (menu1.ItemsStack.Children.Count > 0)
            {
                menu1.AddSeparator();
            }
            menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_DeployProcess, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_DeployProcessDescription, new MenuIcons.DeployProcessIcon(), GetMenuState("publish")).ItemClicked += deployProcess_ItemClicked;
            RibbonMenuItem shareItem = menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ShareProcess, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ShareProcessDescription, new MenuIcons.ShareProcessIcon(), GetMenuState("share"));
            shareItem.ItemClicked += shareProcess_ItemClicked;
            if (MainApplication.MainApplicationControl.Process.ID <= 0)
            {
                shareItem.IsEnabled = false;
                shareItem.Opacity = 0.5;
            }
            RibbonMenuItem processItem = menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettings, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsDescription, new MenuIcons.ProcessSettingsIcon(), GetMenuState("settings"));
            RibbonMenu processMenu = new RibbonMenu();

            XElement doc = XElement.Parse(MainApplication.MainApplicationControl.InputData);
            // Each settings page is shown unless InputData holds its element under the Property
            // whose Name is Menu. When the element is present it must carry a visible attribute of
            // true or false; false hides that page. The same rule is applied to all five pages.
            if (doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/GeneralSettings") == null || bool.Parse(doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/GeneralSettings").Attribute("visible").Value))
            {
                processMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsGeneral, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsGeneralDescription, new MenuIcons.ProcessSettingsGeneralIcon(), GetMenuState("generalsettings")).ItemClicked += processSettingsGeneral_ItemClicked;
            }
            if (doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/DataFields") == null || bool.Parse(doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/DataFields").Attribute("visible").Value))
            {
                processMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsDataFields, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsDataFieldsDescription, new MenuIcons.ProcessSettingsDataFieldsIcon(), GetMenuState("datafieldssettings")).ItemClicked += processSettingsDataFields_ItemClicked;
            }
            if (doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/StartForm") == null || bool.Parse(doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/StartForm").Attribute("visible").Value))
            {
                processMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsStartForm, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsStartFormDescription, new MenuIcons.ProcessSettingsStartFormIcon(), GetMenuState("startformsettings")).ItemClicked += processSettingsStartForm_ItemClicked;
            }
            if (doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/StartOutcomes") == null || bool.Parse(doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/StartOutcomes").Attribute("visible").Value))
            {
                processMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsStartOutcomes, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsStartOutcomesDescription, new MenuIcons.ProcessSettingsStartOutcomesIcon(), GetMenuState("startoutcomessettings")).ItemClicked += processSettingsStartOutcomes_ItemClicked;
            }
            if (doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/WorkflowRights") == null || bool.Parse(doc.XPathSelectElement("Property[Name='Menu']/Value/Menu/WorkflowRights").Attribute("visible").Value))
            {
                processMenu.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsProcessRights, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ProcessSettingsProcessRightsDescription, new MenuIcons.ProcessSettingsProcessRightsIcon(), GetMenuState("processrightssettings")).ItemClicked += processSettingsProcessRights_ItemClicked;
            }
            processItem.SetSubMenu(processMenu);
            menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ClearDesigner, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ClearDesignerDescription, new MenuIcons.ClearDesignerIcon(), GetMenuState("clear")).ItemClicked += clearDesigner_ItemClicked;
            // Options depends on isolated storage, the same condition as the recent processes
            // list.
            if (MainApplication.MainApplicationControl.IsolatedStorageEnabled)
            {
                menu1.AddSeparator();
                menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_Options, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_OptionsDescription, new MenuIcons.OptionsIcon(), MenuItemState.Enable).ItemClicked += options_ItemClicked;
            }
            // Re-read each time the menu opens; Exit is added only when a close URL exists, and
            // the delete handler also uses it.
            _returnURL = MainApplication.MainApplicationControl.LoadCloseURLFromInputData();
            if (!string.IsNullOrEmpty(_returnURL))
            {
                menu1.AddSeparator();
                menu1.AddItem(Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_Exit, Sourcecode.WebDesigner.Designer.Resources.RibbonMenu_ExitDescription, new MenuIcons.ExitIcon(), MenuItemState.Enable).ItemClicked += close_ItemClicked;
            }
            RibbonMenuContainer container = new RibbonMenuContainer();
            container.AddMenu(menu1);
            if (menu2 != null)
            {
                container.AddMenu(menu2);
            }         
            // The offset is container width minus button width, horizontally, and -1 vertically;
            // for a 300 wide container and a 50 wide button the point is (250, -1).
            _mainMenuPopup = Page.MainPage.ShowPopup(container, MenuButton, false, new Point(container.Width - MenuButton.Width, -1), PopupAnimations.None);
            // OnMainMenuClosed detaches this handler and resets the dropdown toggles.
            _mainMenuPopup.Closed += new EventHandler(OnMainMenuClosed);
        }

        /// <summary>
        /// Each stored entry is XML whose root carries Name and Id attributes; entries without Name
        /// are skipped. Items are numbered from 1, start disabled, and keep their XML in Tag for
        /// recentItem_ItemClicked. Ids are inserted at the front, so the request lists them in
        /// reverse order.
        /// </summary>
        private void GetRecentProcesses(RibbonMenu subMenu)
        {
            int subDisplayId = 0;
            var ids = new FrameworkInterop.ArrayOfInt();
            foreach (var process in MainApplication.MainApplicationControl.RecentProcesses)
            {
                XDocument processInformation = XDocument.Parse(process);
                if (processInformation.Root.Attributes().Where(tmp => tmp.Name == "Name").Count() > 0)
                {
                    subDisplayId = subDisplayId + 1;
                    RibbonMenuItem item = subMenu.AddNoIconItem(subDisplayId, processInformation.Root.Attribute("Name").Value, MenuItemState.Disable);
                    item.Tag = process;
                    item.ItemClicked += new EventHandler(recentItem_ItemClicked);
                    item.SetTooltip(processInformation.Root.Attribute("Name").Value);
                    _recentProcessesList.Add(item);
                    ids.Insert(0, int.Parse(processInformation.Root.Attribute("Id").Value));
                }
            }
            // Status is requested only when there are ids and the recent list state is Enable;
            // otherwise the items stay disabled.
            if (ids.Count > 0 && MainApplication.MainApplicationControl.RecentProcessesState == MenuItemState.Enable)
            {
                Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient service = Page.GetFrameworkInteropSoapClient();
                service.GetProcessStatusCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessStatusCompletedEventArgs>(c_GetProcessStatusCompleted);
                service.GetProcessStatusAsync(ids, MainApplication.MainApplicationControl.QueryString);
            }
        }
        /// <summary>
        /// For each recent item, the server's status decides whether it can be opened, and the
        /// share type it reports is appended to the item's XML so opening the process later knows
        /// how it was shared.
        /// </summary>
        private void c_GetProcessStatusCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessStatusCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
            }
            else if (!string.IsNullOrEmpty(e.Result))
            {
                XDocument resultDoc = XDocument.Parse(e.Result);
                if (resultDoc.Root.Name == "error" || resultDoc.Root.Name == "Error")
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToGetProcessStates + " - " + Page.GetErrorMessage(resultDoc), false);
                }
                else
                {
                    foreach (var item in _recentProcessesList)
                    {
                        XDocument processInformation = XDocument.Parse(item.Tag as string);
                        // The stored XML's root must be a Process element carrying an Id
                        // attribute.
                        string processIdString = processInformation.Element("Process").Attribute("Id").Value;

                        var status = from element in resultDoc.Root.Elements("Process")
                                     where element.Attribute("Id") != null && element.Attribute("Id").Value == processIdString
                                     select element.Attribute("Status").Value;

                        // With no status for the process the item is enabled. A Pending Approval
                        // status disables it and adds the pending label; any other status enables
                        // it.
                        if (status.Count() > 0)
                        {
                            foreach (var item2 in status)
                            {
                                if (!item2.Equals("Pending Approval", StringComparison.OrdinalIgnoreCase))
                                {
                                    item.IsEnabled = true;
                                    item.Opacity = 1.0;
                                }
                                if (item2.Equals("Pending Approval", StringComparison.OrdinalIgnoreCase))
                                {
                                    item.IsEnabled = false;
                                    item.SetHeading(item.GetHeading() + " (" + Sourcecode.WebDesigner.Designer.Resources.ProcessState_PendingApproval + ")");
                                    item.Opacity = 0.5;
                                }
                            }
                        }
                        else
                        {
                            item.IsEnabled = true;
                            item.Opacity = 1.0;
                        }

                        #region Is Locked
                        SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes shareType = SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.None;
                        // Every root child must carry an Id attribute, and at most one may match,
                        // or SingleOrDefault throws.
                        XElement checkLocked = resultDoc.Root.Elements().SingleOrDefault(tmp => tmp.Attribute("Id").Value == processIdString);
                        if (checkLocked != null)
                        {
                            // A process locked by a different user, compared ignoring case, is
                            // disabled and labelled Locked; a lock held by the current user leaves
                            // it available.
                            if (int.Parse(checkLocked.Attribute("Locked").Value) == 1 && !checkLocked.Attribute("LockedBy").Value.Equals(MainApplication.MainApplicationControl.UserName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                item.IsEnabled = false;
                                item.SetHeading(item.GetHeading() + " (" + Sourcecode.WebDesigner.Designer.Resources.ProcessState_Locked + ")");
                                item.Opacity = 0.5;
                            }
                            // edit or share map to Share, copy or reuse to Reuse, both to Both;
                            // any other value, or a missing lock element, leaves None.
                            string share = checkLocked.Attribute("ShareType").Value;
                            if (share == "edit" || share == "share") {
                                shareType = SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.Share;
                            } else if (share == "copy" || share == "reuse") {
                                shareType = SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.Reuse;
                            } else if (share == "both") {
                                shareType = SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.Both;
                            }
                        }
                        #endregion
                        // Written as the enum name, for example Reuse gives a ShareType element
                        // with text Reuse, which recentItem_ItemClicked reads back with a
                        // case-insensitive Enum.Parse.
                        XElement shareEl = XElement.Parse("<ShareType>" + shareType.ToString() + "</ShareType>");
                        processInformation.Root.Add(shareEl);
                        item.Tag = processInformation.Root.ToString();
                    }
                }
            }
            else
            {
                // An empty reply updates no items, so they stay disabled.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToGetProcessStates + " - An unspecified error has occurred, no result.", false);
            }
        }

        #region Start
        /// <summary>
        /// Keys missing from MenuItems default to Enable, so a menu item only changes state when
        /// the application lists it.
        /// </summary>
        private MenuItemState GetMenuState(string key)
        {
            if (MainApplication.MainApplicationControl.MenuItems.ContainsKey(key))
            {
                return MainApplication.MainApplicationControl.MenuItems[key];
            }
            else
            {
                return MenuItemState.Enable;
            }
        }
        #endregion
        #region New
        /// <summary>
        /// Opens the process dialog restricted to reusable processes with the copy share type.
        /// </summary>
        private void newProcessReuseShared_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowOpenProcessDialog(false, ProcessesListControl.ProcessesTypes.Reusable, false, ProcessesListControl.AllowedShareTypes.Copy);
        }
        /// <summary>
        /// Opens the process dialog restricted to personal processes, where share types do not
        /// apply.
        /// </summary>
        private void newProcessReusePersonal_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowOpenProcessDialog(false, ProcessesListControl.ProcessesTypes.Personal, false, ProcessesListControl.AllowedShareTypes.NotApplicable);
        }
        #endregion
        #region Options
        /// <summary>
        /// Shows the options control in a popup. On close the handler disposes the control, closes
        /// the popup, detaches itself and nulls the captured locals so the closure no longer holds
        /// them; the same pattern recurs in the handlers below.
        /// </summary>
        private void options_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            OptionsControl oc = new OptionsControl();
            Popup popup = Page.MainPage.ShowPopup(oc, null, true);
            EventHandler del = null;
            del = ((a, b) =>
            {
                oc.Dispose();
                popup.IsOpen = false;
                oc.Closed -= del;
                oc = null;
                popup = null;
                del = null;
            });
            oc.Closed += del;
        }
        #endregion
        #region ClearDesigner
        /// <summary>
        /// The process is cleared only after Yes. Menu button states are reloaded from InputData
        /// first so the cleared designer starts from the configured menu.
        /// </summary>
        private void clearDesigner_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ClearProcess, true);
            EventHandler del = null;
            del = ((a, b) =>
            {
                MainApplication.MainApplicationControl.LoadMenuButtonStatesFromInputData();
                MainApplication.MainApplicationControl.ClearProcess(true, true, true);
                mc.YesClicked -= del;
                del = null;
                mc.Dispose();
                mc = null;
            });
            mc.YesClicked += del;
        }
        #endregion
        #region Process Settings

        /// <summary>
        /// Each settings handler closes the menu and opens process settings on one page, chosen by
        /// casting a ProcessSettingsTypes value to int.
        /// </summary>
        private void processSettingsProcessRights_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowProcessSettings(false, (int)ProcessSettingsTypes.ProcessRights);
        }
        private void processSettingsStartOutcomes_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowProcessSettings(false, (int)ProcessSettingsTypes.Outcomes);
        }
        private void processSettingsStartForm_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowProcessSettings(false, (int)ProcessSettingsTypes.StartForm);
        }
        private void processSettingsDataFields_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowProcessSettings(false, (int)ProcessSettingsTypes.ProcessData);
        }
        private void processSettingsGeneral_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowProcessSettings(false, (int)ProcessSettingsTypes.General);
        }
        #endregion
        #region ShareProcess
        /// <summary>
        /// Shows ShareProcessControl for the current process in a draggable WizardContainer popup.
        /// On close the designer is refreshed, then refreshed again by SharePopup_Closed once the
        /// popup reports closing.
        /// </summary>
        private void shareProcess_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            WizardContainer popContainer = new WizardContainer();
            popContainer.SetIcon(new SaveProcessIcon());
            ShareProcessControl spc = null;
            spc = new ShareProcessControl((int)MainApplication.MainApplicationControl.Process.ID, MainApplication.MainApplicationControl.ShareContext);
            popContainer.AddPage(spc);
            Popup popup = Page.MainPage.ShowPopup(popContainer, null, true, false);
            popContainer.CheckButtons();
            Panel dragPanel = Page.MainPage.GetPopupDragPanel(popup);
            popContainer.SetDragPanel(dragPanel);
            EventHandler closedDel = null;
            closedDel = ((a, b) =>
            {
                MainApplication.MainApplicationControl.Designer.Refresh();//#47 This control has a problem where it uses Document.Root rather than the Document.Root.Element("Obects") for deserializing,
                // Subscribed before IsOpen is set to false so the Closed event raised by that
                // assignment is caught.
                popup.Closed += SharePopup_Closed;
                popContainer.Dispose();
                popup.IsOpen = false;
                popup.Child = null;
                popContainer.Closed -= closedDel;
                closedDel = null;
                popContainer = null;
                popup = null;
            });
            popContainer.Closed += closedDel;
        }
        /// <summary>
        /// Detaches itself so each share popup refreshes the designer only once.
        /// </summary>
        private void SharePopup_Closed(object sender, EventArgs e)
        {
            (sender as Popup).Closed -= SharePopup_Closed;
            MainApplication.MainApplicationControl.Designer.Refresh();
        }
        #endregion
        #region DeployProcess
        /// <summary>
        /// Opens the deploy wizard; passing false here and true in the export handler selects the
        /// mode, and Initialize receives the hosting popup.
        /// </summary>
        private void deployProcess_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            DeployWizardControl sp = new DeployWizardControl(false);
            Popup popup = Page.MainPage.ShowPopup(sp, null, true);
            sp.Initialize(popup);
            EventHandler del = null;
            del = ((a, b) =>
            {
                sp.Dispose();
                popup.IsOpen = false;
                sp.Closed -= del;
                sp = null;
                popup = null;
                del = null;
            });
            sp.Closed += del;
        }
        #endregion
        #region DeleteProcess
        /// <summary>
        /// On Yes, deletes the current process by ID, then navigates back when a return URL was
        /// found when the menu opened.
        /// </summary>
        private void deleteProcess_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_DeleteProcess, true);
            EventHandler del = null;
            del = ((a, b) =>
            {
                MainApplication.MainApplicationControl.DeleteProcess(MainApplication.MainApplicationControl.Process.ID);
                mc.YesClicked -= del;
                del = null;
                if (!string.IsNullOrEmpty(_returnURL))
                {
                    MainApplication.MainApplicationControl.ReturnToSource(_returnURL);
                }
            });
            mc.YesClicked += del;
        }
        #endregion
        #region SaveProcess
        #region SaveProcessAsTemplate
        /// <summary>
        /// Exactly one activity shows the no-activities message instead of the dialog; any other
        /// count opens the save-as-template popup.
        /// </summary>
        private void saveProcessAsTemplate_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            if (MainApplication.MainApplicationControl.Process.Activities.Count == 1)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_CantSaveTemplateNoActivities, false);
            }
            else
            {
                SaveProcessTemplateControl spt = new SaveProcessTemplateControl();
                Popup popup = Page.MainPage.ShowPopup(spt, null, true);
                EventHandler del = null;
                del = ((a, b) =>
                {
                    spt.Dispose();
                    popup.IsOpen = false;
                    spt.Closed -= del;
                    del = null;
                    spt.Dispose();
                    spt = null;
                    popup = null;
                });
                spt.Closed += del;
            }
        }
        #endregion
        #region SaveProcessAsExport
        private void saveProcessAsExport_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            DeployWizardControl sp = new DeployWizardControl(true);
            Popup popup = Page.MainPage.ShowPopup(sp, null, true);
            sp.Initialize(popup);
            EventHandler del = null;
            del = ((a, b) =>
            {
                sp.Dispose();
                popup.IsOpen = false;
                sp.Closed -= del;
                sp = null;
                del = null;
                popup = null;
            });
            sp.Closed += del;
        }
        #endregion
        #region SaveProcessAsFile
        /// <summary>
        /// Writes Process.GetXml(true) as UTF-16 without a byte order mark; openProcessFromFile
        /// decodes with the same encoding, so the two must change together.
        /// </summary>
        private void saveProcessAsFile_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Web Designer Projects (*.wkprx)|*.wkprx|All Files (*.*)|*.*";
            if (save.ShowDialog().Value)
            {
                Stream writer = save.OpenFile();
                string data = MainApplication.MainApplicationControl.Process.GetXml(true);
                byte[] buf = System.Text.Encoding.Unicode.GetBytes(data);
                writer.Write(buf, 0, buf.Length);
                writer.Close();
            }
        }
        #endregion
        #region SaveProcess
        /// <summary>
        /// A named process is saved straight away with the loader shown; an unnamed one opens
        /// process settings with true so a name can be entered first.
        /// </summary>
        private void saveProcess_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.Name))
            {
                MainApplication.MainApplicationControl.ShowLoaderAnimation();
                MainApplication.MainApplicationControl.ProcessSaved += new EventHandler(ManuSave_ProcessSaved);
                MainApplication.MainApplicationControl.SaveProcess();
            }
            else
            {
                MainApplication.MainApplicationControl.ShowProcessSettings(true);
            }
        }
        /// <summary>
        /// Detaches itself so the loader is hidden once per manual save.
        /// </summary>
        void ManuSave_ProcessSaved(object sender, EventArgs e)
        {
            MainApplication.MainApplicationControl.ProcessSaved -= ManuSave_ProcessSaved;
            MainApplication.MainApplicationControl.HideLoaderAnimation();
        }
        #endregion
        #endregion
        #region OpenProcess
        #region OpenRecentProcess
        /// <summary>
        /// Asks for confirmation with the process name. On Yes, the stored XML, including the
        /// ShareType appended after the status check, gives the id and share type. ProcessLoaded is
        /// subscribed once to hide the loader.
        /// </summary>
        private void recentItem_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            RibbonMenuItem item = sender as RibbonMenuItem;
            MessageBoxControl mc = Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_LoadProcess, item.Heading.Text), true);
            EventHandler del = null;
            del = ((a, b) =>
            {
                XDocument processInformation = XDocument.Parse(item.Tag as string);
                MainApplication.MainApplicationControl.LoadMenuButtonStatesFromInputData();
                MainApplication.MainApplicationControl.ShowLoaderAnimation();
                MainApplication.MainApplicationControl.ProcessLoaded += new EventHandler(RecentItem_ProcessLoaded);

                // Case-insensitive parse of the text written by c_GetProcessStatusCompleted.
                SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes shareType = (SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes)Enum.Parse(typeof(SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes), processInformation.Root.Element("ShareType").Value, true);

                MainApplication.MainApplicationControl.LoadProcess(int.Parse(processInformation.Root.Attributes().Single(tmp => tmp.Name == "Id").Value), null, shareType);
                mc.YesClicked -= del;
                mc.Dispose();
                mc = null;
                del = null;
            });
            mc.YesClicked += del;
        }
        /// <summary>
        /// Detaches itself, then shows the designer and hides the loader.
        /// </summary>
        private void RecentItem_ProcessLoaded(object sender, EventArgs e)
        {
            MainApplication.MainApplicationControl.ProcessLoaded -= RecentItem_ProcessLoaded;
            MainApplication.MainApplicationControl.Designer.Visibility = Visibility.Visible;
            MainApplication.MainApplicationControl.HideLoaderAnimation();
        }
        #endregion
        #region OpenProcessFromLibrary
        /// <summary>
        /// Opens the dialog with every process type listed.
        /// </summary>
        private void openProcessFromLibrary_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MainApplication.MainApplicationControl.ShowOpenProcessDialog(true, ProcessesListControl.ProcessesTypes.All);
        }
        #endregion
        #region OpenProcessFromFile
        /// <summary>
        /// Reads the whole file into a buffer sized to its length and decodes it as UTF-16, the
        /// same encoding saveProcessAsFile writes. Menu button states are reloaded before the
        /// process is loaded.
        /// </summary>
        private void openProcessFromFile_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "Web Designer Projects (*.wkprx)|*.wkprx";
            open.Multiselect = false;
            if (open.ShowDialog().Value)
            {
                byte[] buf = new byte[open.File.Length];
                Stream reader = open.File.OpenRead();
                reader.Read(buf, 0, (int)open.File.Length);
                reader.Close();
                MainApplication.MainApplicationControl.LoadMenuButtonStatesFromInputData();
                MainApplication.MainApplicationControl.LoadProcess(System.Text.Encoding.Unicode.GetString(buf, 0, buf.Length), true);
            }
        }
        #endregion
        #endregion
        #region NewProcess
        /// <summary>
        /// On Yes, clears the process with false as the second argument, where Clear Designer
        /// passes true, and then opens the process settings.
        /// </summary>
        private void createNewProcess_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NewProcess, true);
            EventHandler del = null;
            del = ((a, b) =>
            {
                MainApplication.MainApplicationControl.LoadMenuButtonStatesFromInputData();
                MainApplication.MainApplicationControl.ClearProcess(true, false, true);
                mc.YesClicked -= del;
                mc.Dispose();
                MainApplication.MainApplicationControl.ShowProcessSettings(false);
            });
            mc.YesClicked += del;
        }
        #endregion
        #region Close
        /// <summary>
        /// Navigates back only when a return URL exists; the Exit item is only added when it does.
        /// </summary>
        private void close_ItemClicked(object sender, EventArgs e)
        {
            CloseMenu();
            MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_Exit, true);
            EventHandler del = null;
            del = ((a, b) =>
            {
                if (_returnURL != "")
                {
                    MainApplication.MainApplicationControl.ReturnToSource(_returnURL);
                }
                mc.YesClicked -= del;
                mc.Dispose();
            });
            mc.YesClicked += del;
        }
        #endregion
        /// <summary>
        /// Every menu item handler calls this first; _mainMenuPopup is set by MenuButton_Click.
        /// </summary>
        private void CloseMenu()
        {
            _mainMenuPopup.IsOpen = false;
        }
        /// <summary>
        /// Resets both dropdown toggles and drops the reference once the main menu closes.
        /// </summary>
        private void OnMainMenuClosed(object sender, EventArgs e)
        {
            _mainMenuPopup.Closed -= OnMainMenuClosed;
            WizardsDropdownButton.IsChecked = false;
            SmartObjectsDropdownButton.IsChecked = false;
            _mainMenuPopup = null;
        }
        #endregion

        #region Scrolling
        /// <summary>
        /// Picks the scroller of the selected tab and sets either an absolute offset or one
        /// relative to the current position. From 40, ScrollLeft gives 24; ScrollRightMax passes
        /// Double.MaxValue as absolute and relies on the scroll viewer limiting the offset to its
        /// extent.
        /// </summary>
        private void Scroll(double offset, bool useBaseOffset)
        {
            ScrollViewer scroller = null;
            if (MainTab.SelectedItem == WorkflowStepsTab)
            {
                scroller = WorkflowStepsScroller;
            }
            else if (MainTab.SelectedItem == ProcessTemplatesTab)
            {
                scroller = ProcessTemplatesScroller;
            }
            else if (MainTab.SelectedItem == FavoritesTab)
            {
                scroller = FavoritesScroller;
            }
            else if (MainTab.SelectedItem == ProcessGuidesTab)
            {
                scroller = ProcessGuidesScroller;
            }
            else if (MainTab.SelectedItem == SmartObjectsTab)
            {
                scroller = SmatObjectsScroller;
            }
            if (scroller != null)
            {
                scroller.ScrollToHorizontalOffset((useBaseOffset ? scroller.HorizontalOffset : 0) + offset);
            }
        }
        private void ScrollLeftMaxButton_Click(object sender, RoutedEventArgs e)
        {
            Scroll(0, false);
        }
        private void ScrollLeftButton_Click(object sender, RoutedEventArgs e)
        {
            Scroll(-16, true);
        }
        private void ScrollRightButton_Click(object sender, RoutedEventArgs e)
        {
            Scroll(16, true);
        }
        private void ScrollRightMaxButton_Click(object sender, RoutedEventArgs e)
        {
            Scroll(Double.MaxValue, false);
        }
        #endregion

        #region Wizard Category Selection

        /// <summary>
        /// Lists every SmartObject category with its server icon; the menu receives this control so
        /// a pick comes back through SelectCategory. UpdateLayout runs before UpdateHeight so the
        /// menu's size is measured against the application height.
        /// </summary>
        private void SmartObjectsDropdownButton_Click(object sender, RoutedEventArgs e)
        {
            RibbonDropdownMenu menu = new RibbonDropdownMenu(CategoryTypes.SmartObjects);
            foreach (WizardCategory category in _soCategories.Values)
            {
                menu.AddItem(this, category.Id, category.Name, category.Description, new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(category.ImageName, ServerWizardIconSizes.s32));
            }
            _soCategorySelectionPopup = Page.MainPage.ShowPopup(menu, SmartObjectsDropdownButton, false, new Point(menu.Width - SmartObjectsDropdownButton.Width, -3), PopupAnimations.None);            
            this.UpdateLayout();
            menu.UpdateHeight(MainApplication.MainApplicationControl.ActualHeight);
            _soCategorySelectionPopup.Closed += new EventHandler(OnSOCategoryDropdownMenuClosed);
        }
        /// <summary>
        /// Detaches itself and unchecks the dropdown button once the category popup closes.
        /// </summary>
        private void OnSOCategoryDropdownMenuClosed(object sender, EventArgs e)
        {
            _soCategorySelectionPopup.Closed -= OnSOCategoryDropdownMenuClosed;
            SmartObjectsDropdownButton.IsChecked = false;
            _soCategorySelectionPopup = null;
        }
        /// <summary>
        /// Same as the SmartObjects dropdown, listing wizard categories, with the outcomes category
        /// last.
        /// </summary>
        private void WizardsDropdownButton_Click(object sender, RoutedEventArgs e)
        {
            RibbonDropdownMenu menu = new RibbonDropdownMenu(CategoryTypes.Wizard);
            foreach (WizardCategory category in _categories.Values)
            {
                menu.AddItem(this, category.Id, category.Name, category.Description, new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(category.ImageName, ServerWizardIconSizes.s32));
            }
            _categorySelectionPopup = Page.MainPage.ShowPopup(menu, WizardsDropdownButton, false, new Point(menu.Width - WizardsDropdownButton.Width, -3), PopupAnimations.None);            
            this.UpdateLayout();            
            menu.UpdateHeight(MainApplication.MainApplicationControl.ActualHeight);
            _categorySelectionPopup.Closed += new EventHandler(OnCategoryDropdownMenuClosed);
        }
        private void OnCategoryDropdownMenuClosed(object sender, EventArgs e)
        {
            _categorySelectionPopup.Closed -= OnCategoryDropdownMenuClosed;
            WizardsDropdownButton.IsChecked = false;
            _categorySelectionPopup = null;
        }
        #endregion
        #region Event Handling
        /// <summary>
        /// The tab shown before the current selection; decides whether moving onto a dropdown tab
        /// must shift the layout right.
        /// </summary>
        private object _previousTabItem = null;
        /// <summary>
        /// Tabs with a category dropdown need room on the left. Moving onto one from a plain tab
        /// adds the dropdown width to four margins, and moving onto a plain tab while room is
        /// reserved subtracts it. With a margin of 100 and a width of 40, switching to Favorites
        /// gives 60 and back to workflow steps gives 100 again.
        /// </summary>
        private void MainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MainTab != null)
            {
                // Template parts are found through the tab control's first visual child, so its
                // template must already be applied.
                Grid leftArrowGrid = ((Grid)VisualTreeHelper.GetChild(MainTab, 0)).FindName("LeftArrowsGrid") as Grid;
                Grid leftHideLinesGrid = ((Grid)VisualTreeHelper.GetChild(MainTab, 0)).FindName("LeftHideLinesGrid") as Grid;
                ContentPresenter mainContentPresenter = ((Grid)VisualTreeHelper.GetChild(MainTab, 0)).FindName("ContentTop") as ContentPresenter;
                bool condition = true;
                // Moving between the two dropdown tabs, or the first selection, keeps the margins
                // unchanged.
                if (_previousTabItem == WorkflowStepsTab || _previousTabItem == SmartObjectsTab || _previousTabItem == null)
                {
                    condition = false;
                }
                if (MainTab.SelectedItem == WorkflowStepsTab)
                {
                    _mustChangedLayout = true;
                    leftHideLinesGrid.Visibility = Visibility.Visible;
                    WizardsDropdownButton.Visibility = Visibility.Visible;
                    SmartObjectsDropdownButton.Visibility = Visibility.Collapsed;                    
                    if (condition)
                    {
                        leftArrowGrid.Margin = new Thickness(
                            leftArrowGrid.Margin.Left + WizardsDropdownButton.Width,
                            leftArrowGrid.Margin.Top,
                            leftArrowGrid.Margin.Right,
                            leftArrowGrid.Margin.Bottom);
                        mainContentPresenter.Margin = new Thickness(
                            mainContentPresenter.Margin.Left + WizardsDropdownButton.Width,
                            mainContentPresenter.Margin.Top,
                            mainContentPresenter.Margin.Right,
                            mainContentPresenter.Margin.Bottom);
                        ScrollLeftButton.Margin = new Thickness(
                            ScrollLeftButton.Margin.Left + WizardsDropdownButton.Width,
                            ScrollLeftButton.Margin.Top,
                            ScrollLeftButton.Margin.Right,
                            ScrollLeftButton.Margin.Bottom);
                        ScrollLeftMaxButton.Margin = new Thickness(
                            ScrollLeftMaxButton.Margin.Left + WizardsDropdownButton.Width,
                            ScrollLeftMaxButton.Margin.Top,
                            ScrollLeftMaxButton.Margin.Right,
                            ScrollLeftMaxButton.Margin.Bottom);
                    }
                }
                else if (MainTab.SelectedItem == SmartObjectsTab)
                {          
                    _mustChangedLayout = true;
                    leftHideLinesGrid.Visibility = Visibility.Visible;
                    WizardsDropdownButton.Visibility = Visibility.Collapsed;
                    SmartObjectsDropdownButton.Visibility = Visibility.Visible;                    
                    if (condition)
                    {
                        leftArrowGrid.Margin = new Thickness(
                            leftArrowGrid.Margin.Left + SmartObjectsDropdownButton.Width,
                            leftArrowGrid.Margin.Top,
                            leftArrowGrid.Margin.Right,
                            leftArrowGrid.Margin.Bottom);
                        mainContentPresenter.Margin = new Thickness(
                            mainContentPresenter.Margin.Left + SmartObjectsDropdownButton.Width,
                            mainContentPresenter.Margin.Top,
                            mainContentPresenter.Margin.Right,
                            mainContentPresenter.Margin.Bottom);
                        ScrollLeftButton.Margin = new Thickness(
                            ScrollLeftButton.Margin.Left + SmartObjectsDropdownButton.Width,
                            ScrollLeftButton.Margin.Top,
                            ScrollLeftButton.Margin.Right,
                            ScrollLeftButton.Margin.Bottom);
                        ScrollLeftMaxButton.Margin = new Thickness(
                            ScrollLeftMaxButton.Margin.Left + SmartObjectsDropdownButton.Width,
                            ScrollLeftMaxButton.Margin.Top,
                            ScrollLeftMaxButton.Margin.Right,
                            ScrollLeftMaxButton.Margin.Bottom);
                    }
                }
                else
                {
                    // The flag starts true because the initial layout already reserves room for
                    // the dropdown; it ensures the width is taken away only once.
                    if (_mustChangedLayout)
                    {
                        _mustChangedLayout = false;
                        leftHideLinesGrid.Visibility = Visibility.Collapsed;
                        WizardsDropdownButton.Visibility = Visibility.Collapsed;
                        SmartObjectsDropdownButton.Visibility = Visibility.Collapsed;                        
                        leftArrowGrid.Margin = new Thickness(
                            leftArrowGrid.Margin.Left - WizardsDropdownButton.Width,
                            leftArrowGrid.Margin.Top,
                            leftArrowGrid.Margin.Right,
                            leftArrowGrid.Margin.Bottom);
                        mainContentPresenter.Margin = new Thickness(
                            mainContentPresenter.Margin.Left - WizardsDropdownButton.Width,
                            mainContentPresenter.Margin.Top,
                            mainContentPresenter.Margin.Right,
                            mainContentPresenter.Margin.Bottom);
                        ScrollLeftButton.Margin = new Thickness(
                            ScrollLeftButton.Margin.Left - WizardsDropdownButton.Width,
                            ScrollLeftButton.Margin.Top,
                            ScrollLeftButton.Margin.Right,
                            ScrollLeftButton.Margin.Bottom);
                        ScrollLeftMaxButton.Margin = new Thickness(
                            ScrollLeftMaxButton.Margin.Left - WizardsDropdownButton.Width,
                            ScrollLeftMaxButton.Margin.Top,
                            ScrollLeftMaxButton.Margin.Right,
                            ScrollLeftMaxButton.Margin.Bottom);
                    }
                }
                this.UpdateLayout();
                // Scroller widths depend on which tab is selected, so they are recomputed after
                // every switch.
                OnSizeChanged();
                _previousTabItem = MainTab.SelectedItem;
            }
        }
        /// <summary>
        /// Called from a dropdown menu item; closes the matching popup and shows the category.
        /// categoryId must be a key of the chosen dictionary.
        /// </summary>
        internal void SelectCategory(string categoryId, CategoryTypes categoryType)
        {
            switch (categoryType)
            {
                case CategoryTypes.Wizard:
                    {
                        _categorySelectionPopup.IsOpen = false;
                        DoShowItems(_categories[categoryId], categoryType);
                        break;
                    }
                case CategoryTypes.SmartObjects:
                    {
                        _soCategorySelectionPopup.IsOpen = false;
                        DoShowItems(_soCategories[categoryId], categoryType);
                        break;
                    }
            }

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Makes the category current for its type, disposes and clears that stack, and shows the
        /// category name and image on the dropdown button. The default wizard category also gets a
        /// client step item first, followed by one item per template.
        /// </summary>
        private void DoShowItems(WizardCategory category, CategoryTypes categoryType)
        {
            ToggleButton button = null;
            StackPanel stack = null;
            switch (categoryType)
            {
                case CategoryTypes.Wizard:
                    {
                        button = WizardsDropdownButton;
                        stack = WorkflowStepsStack;
                        _currentCategory = category;
                        break;
                    }
                case CategoryTypes.SmartObjects:
                    {
                        button = SmartObjectsDropdownButton;
                        stack = SmartObjectsStack;
                        _currentSOCategory = category;
                        break;
                    }
            }
            foreach (RibbonTabItem item in stack.Children)
            {
                item.Dispose();
            }
            stack.Children.Clear();
            UserControl dropImage = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(category.ImageName, ServerWizardIconSizes.s32);
            RibbonDropdownContent content = new RibbonDropdownContent(category.Name, dropImage);
            button.Content = content;
            var plugins = XElement.Parse(MainApplication.MainApplicationControl.DesignerPlugins);
            Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin contextPlugin = null;
            string displayName = Sourcecode.WebDesigner.Designer.Resources.Destination_ClientStep;
            string description = Sourcecode.WebDesigner.Designer.Resources.UserStep_Description;
            if (plugins != null)
            {
                var el = plugins.Element("FormPlugin");
                if (el != null)
                {
                    // Assigned only when a FormPlugin element exists; otherwise the value from an
                    // earlier call is kept. GetRibbonItemIcon reads it to choose the client step
                    // icon.
                    formPluginDataImagesEl = el.Element("Images");
                    if (formPluginDataImagesEl != null)
                    {
                        displayName = el.Element("Name").Value;
                        description = el.Element("Description").Value;
                        // Builds the context plugin as a Plugins element holding InitData,
                        // UserData, the Default image name and a copy of the whole FormPlugin
                        // element, in that order.
                        XElement contextPluginEl = new XElement("Plugins");
                        XElement pluginEl = new XElement("Plugin", el);
                        XElement initDataEl = new XElement("InitData", el.Element("InitData"));
                        XElement userDataEl = new XElement("UserData", el.Element("UserData"));
                        XElement imageNameEl = new XElement("ImageName", formPluginDataImagesEl.Element("Default").Value);
                        contextPluginEl.Add(initDataEl);
                        contextPluginEl.Add(userDataEl);
                        contextPluginEl.Add(imageNameEl);
                        contextPluginEl.Add(pluginEl);
                        contextPlugin = new Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin(contextPluginEl);
                    }
                }
            }
            // Only the default wizard category gets the client step, always placed first in
            // WorkflowStepsStack.
            if (categoryType == CategoryTypes.Wizard && _defaultCategory == category)
            {
                // A fixed id of -1 and fixed type markers, carrying the form plugin when one was
                // found.
                Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate template = new Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate(-1, displayName, displayName, "<CLIENTSTEP>", "CLIENTSTEP", "", "", "", "", string.Empty, contextPlugin, string.Empty);
                UserControl icon = null;
                UserControl dragIcon = null;
                GetRibbonItemIcon(template, out icon, out dragIcon);
                RibbonTabItem newItem = new RibbonTabItem(template.Name, icon, dragIcon, template.Name, description, false, template, null);
                WorkflowStepsStack.Children.Add(newItem);
            }
            // Each template must implement IRibbonDragDropItem, which supplies name, description
            // and image.
            foreach (Sourcecode.WebDesigner.Designer.MVC.IRibbonDragDropItem dragableItem in category.Templates)
            {
                UserControl icon = null;
                UserControl dragIcon = null;
                GetRibbonItemIcon(dragableItem, out icon, out dragIcon);
                RibbonTabItem item = new RibbonTabItem(dragableItem.Name, icon, dragIcon, dragableItem.Name, dragableItem.Description, false, dragableItem, null);
                stack.Children.Add(item);
            }
        }
        /// <summary>
        /// Two new icon instances per item: server images for wizard templates, instances recreated
        /// from the stored type name for outcomes, and for destinations the plugin's Default image
        /// or UserIconBig. Any other item type throws.
        /// </summary>
        private void GetRibbonItemIcon(Sourcecode.WebDesigner.Designer.MVC.IRibbonDragDropItem ribbonItem, out UserControl icon, out UserControl dragIcon)
        {
            icon = null;
            dragIcon = null;
            if (ribbonItem is Sourcecode.WebDesigner.Designer.MVC.WizardTemplate)
            {
                icon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(ribbonItem.Image, ServerWizardIconSizes.s32);
                dragIcon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(ribbonItem.Image, ServerWizardIconSizes.s32);
            }
            else if (ribbonItem is Sourcecode.WebDesigner.Designer.MVC.OutcomeTemplate)
            {
                Sourcecode.WebDesigner.Designer.MVC.OutcomeTemplate template = ribbonItem as Sourcecode.WebDesigner.Designer.MVC.OutcomeTemplate;
                icon = System.Activator.CreateInstance(Type.GetType(template.MainIconTypeDefinition)) as UserControl;
                dragIcon = System.Activator.CreateInstance(Type.GetType(template.MainIconTypeDefinition)) as UserControl;
            }
            else if (ribbonItem is Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate)
            {
                if (formPluginDataImagesEl == null)
                {
                    icon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIconBig();
                    dragIcon = new Sourcecode.WebDesigner.Designer.PeopleIcons.UserIconBig();
                }
                else
                {
                    icon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(formPluginDataImagesEl.Element("Default").Value, ServerWizardIconSizes.s32);
                    dragIcon = new Sourcecode.WebDesigner.Designer.WizardIcons.ServerWizardIcon(formPluginDataImagesEl.Element("Default").Value, ServerWizardIconSizes.s32);
                }
            }
            else
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Each processing method clears its own flag before calling this, so the loader stops and
        /// the ribbon is enabled only once all six are false.
        /// </summary>
        private void CheckLoading()
        {
            if (!_isLoadingWizards && !_isLoadingOutcomes && !_isLoadingProcessTemplates && !_isLoadingFavorites && !_isLoadingGuides && !_isLoadingSmartObjects)
            {
                LoaderAnimation.StopAnimation();
                EnableRibbon();
            }
        }

        /// <summary>
        /// Width is the control's width minus 173, plus the dropdown width on tabs without a
        /// dropdown. With a width of 1000 and a 40 wide dropdown, the workflow steps tab gets 827
        /// and Favorites gets 867. All five scrollers get the same width.
        /// </summary>
        internal void OnSizeChanged()
        {
            //ECT 624 -Hide the favorites tab scrollbar once resized.
            var stepsScroller = this.WorkflowStepsScroller;
            var smartObjectsScroller = this.SmatObjectsScroller;
            var templatesScroller = this.ProcessTemplatesScroller;
            FavoritesScroller.Width = ProcessGuidesScroller.Width = this.ActualWidth - 173 + (MainTab.SelectedItem == WorkflowStepsTab || MainTab.SelectedItem == SmartObjectsTab ? 0 : WizardsDropdownButton.Width);// ECT 638 removed 56 because we are reserving the space in the active designer.
            //ECT 624 -Hide the favorites tab scrollbar once resized.
            templatesScroller.Width = ProcessGuidesScroller.Width;
            //ECT 624 -Hide the favorites tab scrollbar once resized.
            smartObjectsScroller.Width = templatesScroller.Width;
            //ECT 624 -Hide the favorites tab scrollbar once resized.
            stepsScroller.Width = smartObjectsScroller.Width;
        }

        /// <summary>
        /// Accepts only Activity drags. While the pointer is inside the ribbon, the Favorites tab
        /// is selected; the ribbon becomes the drop target only over the favourites scroller. The
        /// drag icon is swapped once and the previous icon kept for OnDragLeave.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (dragData is Activity)
            {
                Point loc = e.GetPosition(this);
                if (loc.X >= 0 && loc.X <= this.ActualWidth && loc.Y >= 0 && loc.Y <= this.ActualHeight)
                {
                    MainTab.SelectedItem = FavoritesTab;
                    loc = e.GetPosition(FavoritesScroller);
                    if (loc.X >= 0 && loc.X <= FavoritesScroller.Width && loc.Y >= 0 && loc.Y <= FavoritesScroller.ActualHeight)
                    {
                        if (_dragIcon == null)
                        {
                            _dragIcon = new Sourcecode.WebDesigner.Designer.DragDrop.AddFavoritesIcon();
                            _previousDragIcon = Page.MainPage.CurrentDragIcon;
                            Page.MainPage.ReplaceDragDropIcon(_dragIcon);
                        }
                        return this;
                    }
                }
            }
            return null;
        }
        private UserControl _dragIcon;
        private UserControl _previousDragIcon;
        /// <summary>
        /// Puts back the drag icon that was replaced on entry and forgets both icons.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            Page.MainPage.ReplaceDragDropIcon(_previousDragIcon);
            _previousDragIcon = null;
            _dragIcon = null;
        }


        /// <summary>
        /// Clears the icon fields, then saves the activity. One without wizard event XML saves each
        /// destination of each destination set separately, and each goes through the duplicate
        /// check; otherwise the activity is saved as one favourite.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            _dragIcon = _previousDragIcon = null;
            if (dragData is Activity)
            {
                Activity activity = dragData as Activity;
                if (string.IsNullOrEmpty(activity.WizardEventXml))
                {
                    foreach (DestinationSet ds in activity.DestinationSets)
                    {
                        foreach (Destination dest in ds.Destinations)
                        {
                            SaveFavourite(dest);
                        }
                    }
                }
                else
                {
                    SaveFavourite(activity);
                }

            }
        }

        /// <summary>
        /// The tab is visible exactly when the stack has items. When it empties, true moves the
        /// selection to the first tab, as after a delete.
        /// </summary>
        private void ShowOrHideProcessTemplatesTab(bool selectFirstTabIfEmpty)
        {
            if (ProcessTemplatesStack.Children.Count > 0)
            {
                ProcessTemplatesTab.Visibility = Visibility.Visible;
            }
            else
            {
                ProcessTemplatesTab.Visibility = Visibility.Collapsed;
                if (selectFirstTabIfEmpty)
                {
                    if (MainTab.Items.Count > 0)
                    {
                        MainTab.SelectedItem = MainTab.Items[0];
                    }
                }
            }
        }

        /// <summary>
        /// The watermark shows only when there are no favourites.
        /// </summary>
        private void ShowOrHideFavoritesWatermark()
        {
            if (FavoritesStack.Children.Count == 0)
            {
                FavoritesWatermark.Visibility = Visibility.Visible;
            }
            else
            {
                FavoritesWatermark.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public bool IsDisposed
        {
            get { return false; }
        }

        #endregion
        /// <summary>
        /// Set from InputData each time the main menu opens and read by the delete and exit
        /// handlers; empty means no return navigation.
        /// </summary>
        private string _returnURL = "";
        /// <summary>
        /// True while the layout reserves room for a category dropdown; MainTab_SelectionChanged
        /// clears it when that room is taken away.
        /// </summary>
        private bool _mustChangedLayout = true;
        /// <summary>
        /// One flag per fetch, set by its loader and cleared by its processing method before
        /// CheckLoading; the SmartObjects flag is shared by the static and dynamic loads.
        /// </summary>
        private bool _isLoadingWizards;
        private bool _isLoadingSmartObjects;
        private bool _isLoadingOutcomes;
        private bool _isLoadingProcessTemplates;
        private bool _isLoadingFavorites;
        private bool _isLoadingGuides;
        private List<Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate> _allProcessTemplates;
        /// <summary>
        /// Holds the same objects as the outcomes category's Templates and is refilled with it.
        /// </summary>
        internal List<Sourcecode.WebDesigner.Designer.MVC.OutcomeTemplate> OutcomeTemplates;
        /// <summary>
        /// Parallel to the items in ProcessTemplatesStack; AddProcessTemplate and
        /// RemoveProcessTemplate keep the two in step.
        /// </summary>
        internal List<Sourcecode.WebDesigner.Designer.MVC.ProcessTemplate> ProcessTemplates;

        /// <summary>
        /// The category whose templates fill WorkflowStepsStack, compared by reference;
        /// _currentSOCategory does the same for SmartObjectsStack.
        /// </summary>
        private WizardCategory _currentCategory;
        private WizardCategory _currentSOCategory;
        /// <summary>
        /// Keyed by category id, so a repeated id throws in Add and is skipped by the loaders.
        /// </summary>
        private Dictionary<string, WizardCategory> _categories;
        private Dictionary<string, WizardCategory> _soCategories;
        private WizardCategory _outcomesCategory;
        /// <summary>
        /// The only wizard category that gets the client step item in DoShowItems.
        /// </summary>
        private WizardCategory _defaultCategory;
        private WizardCategory _defaultSOCategory;

        /// <summary>
        /// Kept so LoadDynamicSmartObjects subscribes to the parameter changes once only.
        /// </summary>
        public EventHandler<EventedDictionaryKeyValueChangedEventArgs<string, string>> ribbonChangedEventArgs;
        private XElement elStaticSmo;
        private Popup _mainMenuPopup;
        private MenuItemState RecentProcessesState;
        /// <summary>
        /// Items of the last menu built with recent processes, updated by the status reply.
        /// </summary>
        private List<RibbonMenuItem> _recentProcessesList;
        private Popup _soCategorySelectionPopup;
        private Popup _categorySelectionPopup;
        /// <summary>
        /// The FormPlugin Images element last found by DoShowItems, read by GetRibbonItemIcon for
        /// destination icons.
        /// </summary>
        private XElement formPluginDataImagesEl;

    
    }
}
