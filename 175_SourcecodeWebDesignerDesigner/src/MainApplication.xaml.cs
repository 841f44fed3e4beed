/*
 * Part of the designer's main control: its constructor attaches the process guide panel, clears
 * and loads the designer state, hides the designer and navigator, and starts a background thread.
 * Every 30 seconds that thread asks the SOAP service for the status of the current locked process.
 * When a reply shows the process has left "Pending Approval", the designer unlocks, reloads that
 * process and shows the designer again once ProcessLoaded fires. The auto-configure part collects
 * default data from flagged plugins and writes it into the current process, adding outcomes and a
 * name and category taken from the InputData XML. Static helpers build versioned assembly file
 * names from InputData or the page's FileVersion element.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Linq;
using System.Windows.Browser;
using System.ComponentModel;
using System.Xml.Linq;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Xml.XPath;
using System.Text;
using System.ServiceModel;


using Sourcecode.WebDesigner.Designer.ProcessNavigator;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;

using Sourcecode.WebDesigner.Designer.Ribbon;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;

#endregion
namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        Navigator _navigator;
        #region Public Methods

        /// <summary>
        /// Starts empty in the constructor.
        /// </summary>
        List<string> _recentProcesses;
        public bool _isOnline = true;
        public bool IsolatedStorageEnabled = true;
        public const string SettingsFileName = "SETTINGS";
        public const string RecentProcessesFileName = "RECENTPROCESSES";
        public const string ProcessGuidesFileName = "PROCESSGUIDES";     
        public const int MaximumFavouriteTemplates = 10;
        private string _returnUrl = string.Empty;
        private DesignerControl _designerControl;       

        /// <summary>
        /// Set by the constructor to the instance being built, so static helpers such as
        /// GetExceptionVersion read InputData through whichever instance was constructed last.
        /// </summary>
        public static MainApplication MainApplicationControl;

        private Dictionary<string, DesignerClass> _classes = new Dictionary<string, DesignerClass>();
        private Dictionary<string, MVC.DesignerPlugin> _plugins = new Dictionary<string, MVC.DesignerPlugin>();
        public MVC.EventWizardManager _eventWizardsManager;
        bool _showInstructionOnClientSteps = true;


        internal ProcessGuideContentControl ProcessGuideContent;

        /// <summary>
        /// Background thread running CheckProcessLockedStatus for the life of the control; its loop
        /// never exits.
        /// </summary>
        Thread _processUnlocker;

        /// <summary>
        /// OnProcessLoadedAfterUnlock subscribes here for one reload and removes itself when it
        /// runs.
        /// </summary>
        internal event EventHandler ProcessLoaded;
        internal event EventHandler ProcessSaved;

        /// <summary>
        /// This overload and the two below pass page 0 and fromWelcomeScreen false when those
        /// arguments are not given.
        /// </summary>
        internal void ShowProcessSettings(bool save, bool fromWelcomeScreen)
        {
            ShowProcessSettings(save, 0, fromWelcomeScreen);
        }

        internal void ShowProcessSettings(bool save)
        {
            ShowProcessSettings(save, 0, false);
        }

        internal void ShowProcessSettings(bool save, int page)
        {
            ShowProcessSettings(save, page, false);
        }

        internal string ContextType = string.Empty;

        bool _isShowingProcessSettings;
        bool _firstTimeAutoConfigure;
        WizardContainer _currentProcessSettingsWizardContainer;
        internal List<string> ClientEventChecks = new List<string>();
        internal int _pluginToLoadCount;
        internal int _dependenciesLoadedCount;
        internal int _dependencyCount;
        bool _tempShowWelcome = true;
        internal Dictionary<string, MenuItemState> MenuItems = new Dictionary<string, MenuItemState>();
        public IEnumerable<XElement> DestinationSearchOptions, EscalationUserSearchOptions;
        public IEnumerable<XElement> DeployDestinationSearchOptions, SearchDestinationSearchOptions;
        internal bool DisplayRuntimeUsers;
        bool _isFirstRun = true;
        private string _securityLabel = string.Empty;
        bool _processIsReadonly = false;
        bool _processApprovalEnabled = false;
        ProcessShareTypes _processSharedType = ProcessShareTypes.System;
        bool _processIdProvided;
        public MenuItemState RecentProcessesState;
        bool _loadProcess;
        private bool _showAdvancedDeployScreen;
        internal bool IsEscalationsOpen;
        int _dynamicPagesCount;
        Activity _activity;
        MVC.DesignerPlugin _plugin;
        bool _isClient = false;
        bool _goToEventPage;
        bool _isShowingSilverlightEventsWithPages;
        MVC.EventWizardAssemblyList _assembly;
        PluginContainer _pluginsScreen;
        List<PluginContainer> _userFormScreens = new List<PluginContainer>();
        List<PluginContainer> _clientEmailScreens = new List<PluginContainer>();

        List<PluginContent> _pluginContents = new List<PluginContent>();
        bool _deleteOnCancel;
        WizardContainer _currentWizardContainer;
        bool _initWizardForServerEvents;

        bool _isShowingActivityWizard;
        ClientWizardControl _clientWizardControl;

        string _shareContext = string.Empty;
        bool _popUpHidden = true;
        WelcomeScreenControl _welcomeScrenControl;
        string _defaultCategory = string.Empty;
        bool _showWelcomeAfterPluginsLoaded = false;
        bool _foundMainScrollViewerScrollbars;

        ScrollBar _mainVerticalScrollBar;
        ScrollBar _mainHorizontalScrollBar;

        bool forceNotDisplayWelcome;
        ModalLoaderControl _modalLoader;
        Popup _modalPopup;
        Dictionary<object, HighlightedObject> _unhighlightObjects;
        OnValidateExpressionFinished _validateExpressionCallback;
        bool _isDisposed;
        SaveObjectForLaterUseData _saveObjectForLaterUseStateDF;
        SaveObjectForLaterUseData _saveObjectForLaterUseStateOb;
        bool _hasDisplayedHttpXmlException;
        /// <summary>
        /// The status poller sends a request only while this is true.
        /// </summary>
        bool _isLocked;
        Grid _lockGrid;


        List<CallMethodWithDelayParameter> _delayedMethodCallbacks = new List<CallMethodWithDelayParameter>();

        public MainApplication()
        {
            InitializeComponent();
            // Assigned before the rest of startup so that code reaching the static field during
            // setup finds this instance.
            MainApplicationControl = this;

            // Exposes this control to the hosting page's script under the name
            // "webDesignerObject".
            HtmlPage.RegisterScriptableObject("webDesignerObject", this);
            try
            {
                // Focusing the plugin can throw depending on the host; the exception is swallowed
                // so construction still completes.
                HtmlPage.Plugin.Focus();
            }
            catch
            {
                //silent error
            }

            ProcessGuideContent = new ProcessGuideContentControl();
            ProcessGuideGrid.Children.Add(ProcessGuideContent);
            _unhighlightObjects = new Dictionary<object, HighlightedObject>();
            ProcessGuideContent.ExpandedChanged += ProcessGuideContent_ExpandedChanged;
            ProcessGuideContent.VisibilityChanged += ProcessGuideContent_VisibilityChanged;
            ProcessGuideContent.WidthChanged += ProcessGuideContent_WidthChanged;

            //Initialize the recent Process List
            _recentProcesses = new List<string>();

            // Clear the process.
            ClearProcess(false, false, true);
            // Runs after ClearProcess, so loading starts from an empty process.
            LoadEverything();

            // Both stay collapsed until a process is shown; OnProcessLoadedAfterUnlock is one
            // place that makes them visible again.
            _designerControl.Visibility = Visibility.Collapsed;
            _navigator.Visibility = Visibility.Collapsed;
            // With no close URL in the input data there is nowhere to return to, so the close
            // button is hidden.
            _returnUrl = LoadCloseURLFromInputData();
            if (String.IsNullOrEmpty(_returnUrl))
            {
                btnCloseDesigner.Visibility = Visibility.Collapsed;
            }

            HideGuides(false);

            Page.MainPage.BeforePopupShowed += new EventHandler(MainPage_BeforePopupShowed);

            // Kick off the process locked checker.
            StartProcessUnlockerChecker();
        }

        private bool _isLoadingPlugin;

        /// <summary>
        /// IsBackground is set so this endless polling thread does not keep the application alive
        /// on exit.
        /// </summary>
        private void StartProcessUnlockerChecker()
        {
            _processUnlocker = new Thread(CheckProcessLockedStatus);
            _processUnlocker.IsBackground = true;
            _processUnlocker.Start();
        }

        /// <summary>
        /// Runs on the worker thread. The SOAP client is created on the UI thread through the
        /// Dispatcher. Both it and each later status request are queued to that same Dispatcher, so
        /// the request lambdas run after client has been assigned.
        /// </summary>
        private void CheckProcessLockedStatus()
        {
            FrameworkInteropSoapClient client = null;

            Dispatcher.BeginInvoke(() =>
            {
                client = Page.GetFrameworkInteropSoapClient();
                client.GetProcessStatusCompleted += c_GetProcessStatusCompleted;
            });

            while (true)
            {
                // A status request is sent only when a designer exists, the process is locked and
                // it has been saved (ID above 0). An unsaved process with ID 0 is never polled.
                if (Designer != null && _isLocked && _process != null && _process.ID > 0)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        // The process ID is passed again as user state, so the completion handler
                        // knows which process the reply belongs to even if another process has
                        // been loaded since.
                        client.GetProcessStatusAsync(new ArrayOfInt { (int)_process.ID }, QueryString, _process.ID);
                    });
                }

                // Waits 30 seconds between checks whether or not a request was sent.
                Thread.Sleep(TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// Runs on the service's callback thread and marshals all work to the UI thread. A
        /// transport error is wrapped in an &lt;Error&gt; XML string, so both failed calls and
        /// service-side errors go through the same parse-and-check path below.
        /// </summary>
        private void c_GetProcessStatusCompleted(object sender, GetProcessStatusCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                string result = "";

                if (e.Error != null)
                {
                    result = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message + "</Error>";
                }
                else
                {
                    result = e.Result;
                }

                var v = XDocument.Parse(result);

                // The service may return either "error" or "Error" as the root name; both are
                // treated as a failure. The user is told and polling simply continues.
                if (v.Root.Name == "error" || v.Root.Name == "Error")
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToCheckProcessStatus + " - " + Page.GetErrorMessage(v), false);
                    return;
                }

                // The cast to long matches the boxed _process.ID passed as user state when the
                // request was sent.
                var id = (long)e.UserState;
                // The status comes from the first P element under the root, matching the single ID
                // sent in the request.
                var status = v.Root.Element("P").Attribute("Status").Value;
                // Any status other than "Pending Approval" ends the lock. A "Deployed" status and
                // any other status differ only in which message is shown.
                if (status != "Pending Approval")
                {
                    if (Designer != null)
                    {
                        Unlock();
                    }

                    // The reload happens only if the reply is still about the open process. A
                    // reply for a process that was replaced in the meantime only unlocks.
                    if (_process != null && _process.ID == id)
                    {
                        if (status == "Deployed")
                        {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ProcessUnlocked_Deployed, false);
                        }
                        else
                        {
                            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ProcessUnlocked_NotDeployed, false);
                        }
                        // Reloads by ID with the current share type. The handler subscribed on the
                        // next line makes the designer and navigator visible once loading
                        // finishes.
                        LoadProcess((int)_process.ID, null, _process.ShareType);
                        ProcessLoaded += OnProcessLoadedAfterUnlock;
                    }
                }
            });
        }

        private void OnProcessLoadedAfterUnlock(object sender, EventArgs e)
        {
            // Unsubscribes first so later process loads do not re-run this.
            ProcessLoaded -= OnProcessLoadedAfterUnlock;
            _designerControl.Visibility = Visibility.Visible;
            _navigator.Visibility = Visibility.Visible;
        }
        #endregion

        #region Internal

        internal EventWizardManager EventWizardsManager
        {
            get { return _eventWizardsManager; }
        }

        #endregion

        #region AutoConfigure

        /// <summary>
        /// Inserts a version before ".bin" in every occurrence. For example, "Plugin.bin" with
        /// version 1.2 becomes "Plugin.1.2.bin". A per-assembly version from InputData's
        /// VersionException property wins; otherwise the value attribute of the page's FileVersion
        /// element is used.
        /// </summary>
        public static string GetAssemblyNameWithVersion(string assemblyName)
        {
            string exceptionVersion = GetExceptionVersion(assemblyName);
            if (!string.IsNullOrEmpty(exceptionVersion))
                return assemblyName.Replace(".bin", "." + exceptionVersion + ".bin");
            else
            {
                string currentAssemblyVersion = HtmlPage.Document.GetElementById("FileVersion").GetAttribute("value");
                return assemblyName.Replace(".bin", "." + currentAssemblyVersion + ".bin");
            }
        }

        /// <summary>
        /// Looks in InputData for a Property whose Name child is "VersionException".
        /// SingleOrDefault and Single throw if more than one matches. That property's Value is
        /// itself an XML document. Each of its children whose Name equals assemblyName, ignoring
        /// case and including the ".bin" suffix, sets the result, so the last match wins. Returns
        /// an empty string when nothing matches, which makes the caller fall back to FileVersion.
        /// </summary>
        private static string GetExceptionVersion(string assemblyName)
        {
            string assemblyVersion = string.Empty;
            XDocument doc = XDocument.Parse(MainApplicationControl.InputData);
            if (doc.Root.Elements("Property").Elements().SingleOrDefault(tmp => tmp.Name == "Name" && tmp.Value == "VersionException") != null)
            {
                string value = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "VersionException").Parent.Element("Value").Value;
                if (!string.IsNullOrEmpty(value))
                {
                    XDocument valueDoc = XDocument.Parse(value);
                    var valueList = valueDoc.Root.Elements();
                    foreach (XElement assemblyItem in valueList)
                    {
                        if (assemblyName.ToLower() == assemblyItem.Element("Name").Value.ToLower())
                            assemblyVersion = assemblyItem.Element("Version").Value;
                    }
                }
            }
            return assemblyVersion;
        }

        /// <summary>
        /// Collects default data from plugins marked AutConfigure, in the order MAINSCREENSETTINGS,
        /// SETTINGS, PROCESSRIGHTS. Each entry records whether that plugin's auto-configure
        /// succeeded and what its DefaultData holds. The first two are looked up only after
        /// checking that the key exists; PROCESSRIGHTS is indexed directly.
        /// </summary>
        private List<AutoConfigPluginData> getAutoConfigureDefaultData()
        {
            List<AutoConfigPluginData> autoConfigData = new List<AutoConfigPluginData>();

            //Gets the Plugin MAINSCREENSETTINGS
            if (MainApplicationControl.Plugins.Where(x => x.Key == "MAINSCREENSETTINGS").Count() > 0)
            {
                MVC.DesignerPlugin mainScreenSettingsPlugin = MainApplicationControl.Plugins["MAINSCREENSETTINGS"];
                if (mainScreenSettingsPlugin != null && mainScreenSettingsPlugin.AutConfigure)
                {
                    AutoConfigPluginData autoConfigPlugin = new AutoConfigPluginData();
                    autoConfigPlugin.Succesful = mainScreenSettingsPlugin.AutoConfigureSuccess;
                    autoConfigPlugin.DefaultData = mainScreenSettingsPlugin.DefaultData;
                    autoConfigPlugin.Name = "MAINSCREENSETTINGS";
                    autoConfigData.Add(autoConfigPlugin);
                }
            }

            //Gets the plugin named SETTINGS
            if (MainApplicationControl.Plugins.Where(x => x.Key == SettingsFileName).Count() > 0)            
            {
                MVC.DesignerPlugin settingsPlugin = MainApplicationControl.Plugins[SettingsFileName];
                if (settingsPlugin != null && settingsPlugin.AutConfigure)
                {
                    AutoConfigPluginData autoConfigPlugin = new AutoConfigPluginData();
                    autoConfigPlugin.Succesful = settingsPlugin.AutoConfigureSuccess;
                    autoConfigPlugin.DefaultData = settingsPlugin.DefaultData;
                    autoConfigPlugin.Name = SettingsFileName;
                    autoConfigData.Add(autoConfigPlugin);
                }
            }
            //Gets the plugin named PROCESSRIGHTS
            MVC.DesignerPlugin processRightsPlugin = MainApplicationControl.Plugins["PROCESSRIGHTS"];
            if (processRightsPlugin != null && processRightsPlugin.AutConfigure)
            {
                AutoConfigPluginData autoConfigPlugin = new AutoConfigPluginData();
                autoConfigPlugin.Succesful = processRightsPlugin.AutoConfigureSuccess;
                autoConfigPlugin.DefaultData = processRightsPlugin.DefaultData;
                autoConfigPlugin.Name = "PROCESSRIGHTS";
                autoConfigData.Add(autoConfigPlugin);
            }
            return autoConfigData;
        }

        /// <summary>
        /// Applies collected plugin defaults to the current process. It returns true on success.
        /// Any exception shows its message and returns false, and changes already made to the
        /// process are kept.
        /// </summary>
        internal bool AutoConfigure(List<AutoConfigPluginData> autoConfigDataList)
        {
            try
            {
                // Every entry except PROCESSRIGHTS counts as settings. Their DefaultData child
                // elements are serialised and appended to the existing SettingsData, not replacing
                // it.
                IEnumerable<AutoConfigPluginData> listAutoConfig = autoConfigDataList.Where(x => x.Name != "PROCESSRIGHTS");

                if (listAutoConfig != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (AutoConfigPluginData autoConfigData in listAutoConfig)
                    {
                        foreach (XElement xData in autoConfigData.DefaultData.Elements())
                        {
                            sb.Append(xData.ToString());
                        }
                    }
                    _process.SettingsData += sb.ToString();
                }
                //Setting the Process permissions
                AutoConfigPluginData autoConfigProcessRights = autoConfigDataList.SingleOrDefault(x => x.Name == "PROCESSRIGHTS");
                if (autoConfigProcessRights != null)
                {
                    // Start rights are replaced rather than merged and marked as saved. When
                    // DefaultData is null this leaves the process with no start rights.
                    _process.StartRights.Clear();
                    _process.StartRightsSaved = true;
                    if (autoConfigProcessRights.DefaultData != null)
                    {
                        foreach (XElement pData in autoConfigProcessRights.DefaultData.Elements())
                        {
                            _process.StartRights.Add(new ProcessStartRight(pData));
                        }
                    }
                }
                //Add Outcomes to start activity
                NewOutcomesWizardControl outcomesWizardControl = new NewOutcomesWizardControl(string.Empty, string.Empty, MainApplicationControl.Process, 0, true, MainApplicationControl.Process.StartActivity.Lines, null, string.Empty, true, double.NaN);
                outcomesWizardControl.PageTitle = Sourcecode.WebDesigner.Designer.Resources.OutcomesWizard_ProcessSettingsPageTitle;

                if (outcomesWizardControl != null)
                {
                    outcomesWizardControl.ApplyToActivity(this.Process.StartActivity);
                }
                _process.EnsureStartOutcome();
                //Get the Prefix and the Category from input data
                XDocument doc = XDocument.Parse(InputData);
                // WorkflowName from InputData overrides the process name only when present.
                XElement name = doc.XPathSelectElement("InputData/Property[Name='WorkflowName']/Value");
                if (name != null)
                {
                    _process.Name = name.Value;
                }
                XElement prefix = doc.XPathSelectElement("InputData/Property[Name='ProjectPrefix']/Value");
                // Stays empty when ProjectPrefix is absent. The project then becomes " " plus the
                // category, with a leading space.
                string projectPrefix = string.Empty;
                if(prefix != null)
                {
                    projectPrefix = prefix.Value;
                }
                // Category values from InputData are applied only when the process has no category
                // yet (CategoryId -1).
                if (MainApplicationControl.Process.CategoryId == -1)
                {
                    XElement category = doc.XPathSelectElement("InputData/Property[Name='CategoryName']/Value");
                    XElement categoryFullPath = doc.XPathSelectElement("InputData/Property[Name='CategoryFullPath']/Value");
                    XElement categoryId = doc.XPathSelectElement("InputData/Property[Name='CategoryId']/Value");

                    if (category != null && !string.IsNullOrEmpty(category.Value))
                    {

                        string projectFolderCharList = SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.GetInvalidChars(ValidationTypes.FileFolderNames, category.Value);
                        string categoryValue = category.Value;
                        // The project is "prefix category". With prefix "HR" and category
                        // "Leave/Sick", and GetInvalidChars returning "/", the category name
                        // becomes "Leave Sick", the display name keeps "Leave/Sick" and the
                        // project becomes "HR Leave Sick".
                        string processProject = projectPrefix + " " + category.Value;
                        if (!string.IsNullOrEmpty(projectFolderCharList))
                        {
                            categoryValue = GetCleanName(projectFolderCharList, category.Value);
                            _process.CategoryDisplayName = category.Value;                            
                        }
                        projectFolderCharList = SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.GetInvalidChars(ValidationTypes.FileFolderNames, processProject);
                        if(!string.IsNullOrEmpty(projectFolderCharList))
                        {
                            processProject = GetCleanName(projectFolderCharList,processProject);
                        }
                        _process.Project = processProject;
                        _process.CategoryName = categoryValue;
                    }
                    if (categoryFullPath != null && !string.IsNullOrEmpty(categoryFullPath.Value))
                    {
                        _process.CategoryFullPath = categoryFullPath.Value;
                    }
                    if (categoryId != null && !string.IsNullOrEmpty(categoryId.Value))
                    {
                        // int.Parse throws on a non-numeric CategoryId; the catch reports it and
                        // returns false. The name, project and category fields set above stay
                        // changed.
                        _process.CategoryId = int.Parse(categoryId.Value);
                    }
                }
                // Refreshes the displayed name after WorkflowName and the category may have
                // changed it.
                UpdateProcessName();

                _isShowingProcessSettings = false;
                return true;
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(ex.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Replaces each character listed in Invalid with a space, keeping length. For example,
        /// "a:b" with Invalid ":" gives "a b". Spaces are not trimmed or collapsed.
        /// </summary>
        private string GetCleanName(string Invalid, string CategoryName)
        {
            string tempCategoryName = CategoryName;
            char[] charArray = Invalid.ToCharArray();

            if (charArray.Length > 0)
            {
                for (int i = 0; i < charArray.Length; i++)
                {
                    tempCategoryName = tempCategoryName.Replace(charArray[i], ' ');
                }
            }
            return tempCategoryName;
        }

        #endregion
    }
}
