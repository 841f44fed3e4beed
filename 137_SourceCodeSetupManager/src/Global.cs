namespace SourceCode.SetupManager
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Configuration;
   using System.Data;
   using System.Data.SqlClient;
   using System.Diagnostics;
   using System.DirectoryServices;
   using System.Drawing;
   using System.IO;
   using System.Linq;
   using System.Net;
   using System.Reflection;
   using System.Resources;
   using System.Security.Cryptography;
   using System.Security.Principal;
   using System.Text;
   using System.Text.RegularExpressions;
   using System.Threading;
   using System.Web.Services.Protocols;
   using System.Windows.Forms;
   using System.Xml;
   using Configs;
   using Files;
   using SourceCode.Install.Common;
   using SourceCode.Install.Common.Classes;
   using SourceCode.Install.Common.Classes.ProductConfig;
   using SourceCode.Install.Licensing;
   using SourceCode.Install.Package;
   using SourceCode.Install.Package.Components;
   using SourceCode.Install.Release;
   using SourceCode.Install.Windows;
   using Microsoft.Win32;
   using Panels;
   using ReportService2005;
   using SourceCode.Install.VariableStore;
   using UI.Panels;
   using Crypto = SourceCode.Install.Common.Encryption;

   public static class Global
   {
      /// <summary>
      /// Components chosen for installation from packages.
      /// GetHostServerConfigConnectionStringsToPreserve looks for the host server among them by
      /// display name. UpdateComponentVariables walks them to merge each product's package
      /// variables once.
      /// </summary>
      public static List<Component> InstallPackageComponents = new List<Component>();

      public static string AutoKey { get; set; }

      public static string AutoPass { get; set; }

      /// <summary>
      /// When true, ShowRestartMessage skips the pending-restart warning even if reboot operations
      /// are queued.
      /// </summary>
      public static bool AutoUI { get; set; }

      /// <summary>
      /// Filled by loadConfigurationFiles from Configuration.Config. It is assigned a new
      /// XmlDocument before Load, so if loading fails it stays an empty document rather than null.
      /// </summary>
      public static XmlDocument configDoc = null;

      /// <summary>
      /// Created by Initialize from the command-line arguments. Until then ScenarioHandler returns
      /// null, and members that read ScenarioHandler.AppArgs throw.
      /// </summary>
      private static ExecScenarioHandler _execScenarioHandler = null;

      #region Variables

      /// <summary>
      /// Gets whether patching flow is active or not
      /// </summary>
      public static bool Patching { get; private set; }

      /// <summary>
      /// Gets the product that is being patched
      /// </summary>
      public static ProductType PatchingProduct { get; private set; }

      public static Dictionary<string, Panels.BasePanel> HiddenDialogList = new Dictionary<string, Panels.BasePanel>();
      /// <summary>
      /// Panel cache keyed by panel name, for example "WELCOME". GetPanel adds to it and may
      /// dispose and replace an entry; SetUILevel changes the level of an entry already cached.
      /// </summary>
      public static Dictionary<string, Panels.BasePanel> DialogList = new Dictionary<string, Panels.BasePanel>();
      /// <summary>
      /// Null until the static constructor loads the chosen product config file. Nearly every
      /// helper here dereferences it, so it is usable only after type initialization succeeds.
      /// </summary>
      public static SourceCode.Install.Common.SC_Product ProductConfig = null;
      /// <summary>
      /// Built from ProductConfig.ResourceString against the entry assembly. GetString looks up
      /// text here first, before falling back to the shared GlobalResource table.
      /// </summary>
      public static Language Language = null;

      public static bool bK264bit = false;
      public static bool bVarsFromDBExist = false;
      public static bool bLoadedVarsFromDB = false;
      /// <summary>
      /// Set by GetLicenseKey once the license query has run, even when it returned no rows. It
      /// stays false when the connection or the query fails.
      /// </summary>
      public static bool bLoadedLicenseKeyFromDB = false;
      public static bool bOS_WIN2008 = false;

      /// <summary>
      /// Defaults to Evaluation and is changed only through SetLicenseType; unrecognized type
      /// strings leave it unchanged.
      /// </summary>
      public static LICENSETYPE liccenseType = LICENSETYPE.Evaluation;
      /// <summary>
      /// Values are numbered from 0 in declaration order. Cast to int, Evaluation is 0, Standard 1,
      /// Team 2, Enterprise 3 and Partner 4.
      /// </summary>
      public enum LICENSETYPE
      {
         Evaluation = 0,
         Standard,
         Team,
         Enterprise,
         Partner
      } ;

      public static DatabaseFunctions.DBConnection dbCurrentConnection;

      public static string FolderCleanupFile = "";
      public static bool bUpdatesilentXmlDictionary = false;
      public static Dictionary<string, string> aSilentVariables = new Dictionary<string, string>();

      private static bool _skipValidation = false;
      /// <summary>
      /// Set to true when the running process is the app-deployment executable, at the same moment
      /// the app-deployment product config is chosen.
      /// </summary>
      public static bool SkipPanels = false;
      public static bool SkipFlag = false;
      /// <summary>
      /// Holds the Subscription License value
      /// </summary>
      private static int _subscriptionLicenseLimit = 2;

      // these were tispically used in only one place
      public static string sProductType = string.Empty;
      /// <summary>
      /// sProductTag is set to the first entry of ProductConfig.OldNames when that list is not
      /// empty, otherwise it stays empty. sProductType above takes the license type or, failing
      /// that, the product name.
      /// </summary>
      public static string sProductTag = string.Empty;
      /// <summary>
      /// Cached help file path. ShowHelp fills it from the "HELP" resource when it is empty, and
      /// rewrites it to a path under the install directory's Help folder when the file is not
      /// found.
      /// </summary>
      public static string sHelpFile = string.Empty;
      public static string sAdminUser = string.Empty;
      public static string sAdminPass = string.Empty;
      public static string sServUser = string.Empty;
      public static string sServPass = string.Empty;
      public static string sSQLUser = string.Empty;
      public static string sSQLPass = string.Empty;
      public static string sHostServer = string.Empty;
      public static string sHostServerArgs = string.Empty;
      public static string sLBHostServer = string.Empty;
      public static string sSqlServer = string.Empty;
      public static string sSmtp = string.Empty;
      public static bool sDesign = false;
      public static string sElevationKey = string.Empty;
      public static string sCurrentConfig = string.Empty;
      public static string sProcessOut = string.Empty;
      public static string sArgs = string.Empty;
      public static string sProcess = string.Empty;
      public static string sLanguage = string.Empty;
      public static string sOldLisenceKey = string.Empty;
      /// <summary>
      /// Static field initializers run in textual order before the static constructor body. This
      /// IIS 7 management tools probe therefore runs once at type initialization, ahead of loading
      /// the product config.
      /// </summary>
      public static bool bIIS7 = SC_WindowsFunctions.IsIIS7ManagementToolsInstalled();
      public static bool bSetSPN = false;
      public static bool bActivateFeatures = false;
      public static bool bActivateFeaturesOnSubSites = false;
      public static bool bXML_SHAREPOOLUserChanged = false;
      public static bool bFeaturePackComponentInstalled = false;
      public static bool bFeaturePackInstaller = false;
      public static bool bConfigChekPass = true;
      public static bool bDistributed = false;
      public static bool bSetSiteSPN = false;
      public static bool bSetReportSPN = false;
      public static bool bWinAuth = true;
      public static bool bLog = true;
      public static bool bReconfigure = false;
      public static bool bProcessRunning = false;
      public static bool bConfigurationOnly = false;
      public static bool bNewSite = true;
      public static bool bLimitedUI = false;
      public static bool bReconfigureConfigFiles = true;
      public static bool bShowingWait = false;
      public static bool bRemoveShortcuts = false;
      public static bool ServerLicense = true;
      public static bool FormsLicense = false;
      public static bool bFirstNode = false;
      public static bool bServerFarm = false; // do not change this line
      public static bool bLicenseUpdate = false;
      public static bool bConfigureFarm = false;
      public static bool bClientExisting = true;
      public static bool bClientConfigure = false;
      public static bool bRemove = false;
      public static bool bSPNShown = false;
      public static bool bRegisterService = true;
      public static Form fParent = null;
      public static bool bShowBusyStop = false;
      public static string sHostServerDbConnectionString = string.Empty;
      public static string sDbConnectionString = string.Empty;
      public static Dictionary<string, string> ConfigVariables = new Dictionary<string, string>();
      public static XmlNode nPreserveClaims = null;
      public static XmlNode nPreserveMelneLin = null;
      public static string sBatchFile = "Configure.Bat";
      public static ArrayList aSummary = new ArrayList();
      /// <summary>
      /// Each entry is a string[] with the item's GUID at element 1, its description at element 2
      /// and its name at element 3. GetItemGuid(string), GetItemDescFromName and
      /// GetItemNameFromDesc read these columns.
      /// </summary>
      public static ArrayList aInstallItems = new ArrayList();
      /// <summary>
      /// Each entry is an ArrayList whose element 0 is a bool (selected) and element 1 the item
      /// description. IsSelectedComponent matches entries on that description.
      /// </summary>
      public static ArrayList aSelectedItems = new ArrayList();
      public static ArrayList aConfigList = new ArrayList();
      /// <summary>
      /// Each entry is an ArrayList whose element 0 is a string[]. syncDbs reads the connection
      /// string from the variable named in element 5 and writes the database name to the variable
      /// named in element 3. It stores the name, connection string and master connection string in
      /// elements 0 to 2.
      /// </summary>
      public static ArrayList aDBs = new ArrayList();
      /// <summary>
      /// When this list or aDialogs is empty, the navigation methods reload the dialog list through
      /// Config.GetDialogs and Config.SetDialogs before searching.
      /// </summary>
      public static ArrayList aAssemblies = new ArrayList();
      public static ArrayList aOldConfigs = new ArrayList();
      public static Dictionary<string, string> aOldConfigVariables = new Dictionary<string, string>();
      public static ArrayList aComponentConfigFiles = new ArrayList();
      public static Dictionary<string, ComponentConfigFiles> cfgFilesSettings = new Dictionary<string, ComponentConfigFiles>();

      public static List<string> claimskeys = new List<string>
      {
         "configSections",
         "location",
         "system.web/authorization",
         "system.web/authentication",
         "system.webServer/modules",
         "system.web/httpModules",
         "microsoft.identityModel"
      };

      public static Dictionary<string, XmlNode> DesignerClaimsNodes;
      public static Dictionary<string, XmlNode> RuntimeClaimsNodes;
      public static Dictionary<string, XmlNode> WebDesignerClaimsNodes;

      public static List<string> preserveElements = new List<string>();
      public static List<XmlNode> preserveElementsNodes = new List<XmlNode>();

      public static ArrayList aSmartConfigure = new ArrayList();
      public static ArrayList aSmartUnconfigure = new ArrayList();
      public static bool bUnconfigureAll = false;
      public static bool bUnconfigureSilently = false;
      /// <summary>
      /// Domain names cached by EnsureDomain on the first call that needs them. Null means the list
      /// has not been fetched yet; once fetched, the list is reused by later calls.
      /// </summary>
      public static List<string> lDomains = null;
      public static bool bWebsitePanelLoaded;
      public static int iUILevel = 3;
      public static bool bUsePreDefinedVariables = false;
      public static bool bSilentInstall;
      public static bool bSimpleInstall;
      public static bool bSimpleInstallFull;
      public static string sApplicationArgs = string.Empty;
      public static bool LaunchedFromPatch = false;

      public static bool bPatchInstaller = false;
      /// <summary>
      /// Holds the Backup Path explicitly set by the user via Command-Line switches
      /// </summary>
      public static string sBackupPath = string.Empty;
      /// <summary>
      /// Indicates whether the installation has changed from **patch** mode to **modify** mode.
      /// This is necessary since we need to update <code>Patching</code> in case the flow has changed
      /// </summary>
      public static bool bIsPatchChangedtoModify = false;

      /// <summary>
      /// Generic User Options.  These Options are available per Product.Config.
      /// </summary>
      public static Network.UserManagerType UType = Network.UserManagerType.Standard;

      public static string sConsoleText = "";
      public static string OverrideVariables = "";

      // these are project properties moved from the designer mumbo jumbo
      public static bool bAdminUserChanged = false;
      public static bool bServiceUserChanged = false;
      public static bool bRecreateSSOKey = false;
      public static bool bDBInfoChanged = false;
      public static bool bHostServerPortChanged = false;
      public static bool bWorkFlowServerPortChanged = false;
      public static bool bDiscoveryServicePortChanged = false;
      public static bool bHostServerNameChanged = false;
      public static bool bLicenseKeyChanged = false;
      public static bool bLicensedUserChanged = false;
      public static bool bReportSiteURLChanged = false;
      public static bool bSMTPServerChanged = false;
      public static bool bWorkspaceURLChanged = false;
      public static bool bWorkspaceSiteChanged = false;
      public static bool bAppPoolUserChanged = false;
      public static bool bAppPoolChanged = false;
      public static bool bSharepointUserChanged = false;
      public static bool bLBHostServerNameChanged = false;
      /// <summary>
      /// Backing value of CurrentInstallType. It starts at the INSTALLTYPE.belbera member until
      /// something assigns the property.
      /// </summary>
      private static SC_Product.INSTALLTYPE _currentInstallType = SC_Product.INSTALLTYPE.belbera;
      /// <summary>
      /// Filled on the first read of CurrentWindowsPrincipal and reused afterwards.
      /// </summary>
      private static WindowsPrincipal _currentWindowsPrincipal = null;
      public static bool ShowSPConfigWizardForPatch { get; set; }
      /// <summary>
      /// Today's date with the time at midnight, taken once when the type is initialized. It does
      /// not advance if the process runs past midnight.
      /// </summary>
      public static System.DateTime dtLastUpdate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
      public static bool bSetClientUpdateFlag = false;
      public static bool bRunConfigFileUpdates = false;
      public static bool bRunDBscripts = false;
      /// <summary>
      /// Same shape as the list GetHostServerConfigConnectionStringsToPreserve returns: each
      /// dictionary holds "name", "connectionString" and "providerName" keys.
      /// </summary>
      public static List<Dictionary<string, string>> PreservedConnectionstrings { get; set; }

      #endregion Variables

      public static bool NoDependency { get; set; }

      public static bool MultiTenant { get; set; }

      public static ArrayList aComponents = new ArrayList();
      /// <summary>
      /// Each entry is an ArrayList whose element 0 is a header string[] (GUID at 1, description at
      /// 2, name at 3) and element 2 an ArrayList of assemblies. GetItemGuid(int), GetItemName,
      /// GetItemDesc and aComponentAssemblies read these.
      /// </summary>
      public static ArrayList aconfigs = new ArrayList();
      /// <summary>
      /// Ordered wizard steps; each entry is an ArrayList whose element 1 is the Form or BasePanel
      /// instance. GetNextDialog and GetPrevDialog walk this order.
      /// </summary>
      public static ArrayList aDialogs = new ArrayList();
      public static bool SkipLicense = false;

      /// <summary>
      /// Runs once, on the first access to any Global member. The product config must load first,
      /// because the package check reads ProductConfig.PackageManager. An exception thrown here
      /// surfaces as TypeInitializationException, and the type stays unusable for the rest of the
      /// process.
      /// </summary>
      static Global()
      {
         loadConfigurationFiles();

         if (ProductConfig.PackageManager)
         {
            LoadPackages();
         }
      }

      /// <summary>
      /// Stays null unless ProductConfig.PackageManager is true. In that case LoadPackages replaces
      /// it with one entry per package file found.
      /// </summary>
      public static List<InstallPackage> LoadedPackageMangerPackages { get; set; }

      /// <summary>
      /// Loads every *.kifx file at the top level of the current working directory; subfolders are
      /// not searched. Each package's data is read and every component is given an action before
      /// the package is added to LoadedPackageMangerPackages. A component whose Name or DisplayName
      /// is in PatchHelper.AllComponents becomes Upgrade when PatchHelper.IsInstalled reports its
      /// DisplayName installed, otherwise Install; any other component is always marked Upgrade.
      /// Load failures are not caught here, so they escape through the static constructor.
      /// </summary>
      private static void LoadPackages()
      {
         LoadedPackageMangerPackages = new List<InstallPackage>();
         foreach (var packageFile in Directory.GetFiles(Environment.CurrentDirectory, "*.kifx", SearchOption.TopDirectoryOnly))
         {
            var package = SourceCode.Install.Package.Factories.PackageFactory.Load(packageFile);
            package.LoadData(true);

            foreach (IComponent c in package.Components)
            {
               // Membership is tested by either name, but the installed check that follows uses
               // only DisplayName. A component listed by Name alone is therefore judged by whether
               // its DisplayName is installed.
               if (PatchHelper.AllComponents.Contains(c.Name) || PatchHelper.AllComponents.Contains(c.DisplayName))
               {
                  // Need to set patch action for components we support an update to
                  c.ComponentAction = PatchHelper.IsInstalled(c.DisplayName) ? ComponentAction.Upgrade : ComponentAction.Install;
               }
               else
               {
                  c.ComponentAction = ComponentAction.Upgrade;
               }
            }

            LoadedPackageMangerPackages.Add(package);
         }
      }

      /// <summary>
      /// Chooses which product config file to load, loads it into ProductConfig and derives startup
      /// state from it. Order matters: the file choice must be fixed before SC_Product is built.
      /// ProductConfig must exist before the version limits, variables and Language are set.
      /// Configuration.Config is then located through ProductConfig.InstallDir and ConfigDirectory.
      /// </summary>
      private static void loadConfigurationFiles()
      {
         string productConfigPath = "Product.Config";
         // The executable's file name without extension decides the config file, so renaming the
         // executable changes which file is loaded.
         string procName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
         SC_Trace.Write("ProcName: {0}", procName);

         // The comparison ignores case, so any casing of the executable name selects the
         // app-deployment config.
         if (procName.Equals("SourceCode.AppDeployment", System.StringComparison.OrdinalIgnoreCase))
         {
            productConfigPath = "AppDeployment.Product.config";
            SkipPanels = true;
         }

         const string WRONG_CONFIG_FILE_NAME = "Product.Config";
         // True only when the app-deployment branch above did not run, so patch detection is never
         // attempted for that process.
         if (productConfigPath == WRONG_CONFIG_FILE_NAME)
         {
            //check for a command line switch to silent xml mode, we dont want to switch in this case..
            if (Program.InputArgs.Any(arg => (arg.ToLower().StartsWith("/output") || arg.ToLower().StartsWith("/upgrade"))))
            {
               if (!Program.InputArgs.Any(arg => arg.ToLower().StartsWith("/noui")))
               {
                  // if not in NoUI mode will create an issue. PPD-506
                  SC_Trace.Write("Silent xml mode.  Skip switch to update.");
                  // Jumps to outOfModify, leaving productConfigPath as Product.Config and Patching
                  // false.
                  goto outOfModify;
               }
            }

            // Detection reads the default Product.Config file itself and sets PatchingProduct as a
            // side effect.
            if (IsPatching(productConfigPath))
            {
               IIS7WebFunctions.StopWarmup = true;
               // The patch file is looked up relative to the working directory. When it is
               // missing, loading continues with Product.Config and Patching stays false, though
               // StopWarmup has already been set.
               if (File.Exists("Patch.Product.config"))
               {
                  productConfigPath = "Patch.Product.config";
                  SC_Trace.Write("Request IIS warmup stop");
                  IIS7WebFunctions.StopWarmup = true;
                  Patching = true;
               }
               else
               {
                  SC_Trace.Write("No Patch.Product.config found to load.");
               }
            }
            else
            {
               SC_Trace.Write("Not patching, load normal product.config");
            }
         }
         outOfModify:

         try
         {
            // Builds the product model from the chosen file; every later step in this method
            // assumes it succeeded.
            ProductConfig = new SourceCode.Install.Common.SC_Product(productConfigPath);
            // For legacy reasons, during patching we keep tracking of the minimum patchable version.
            SourceCode.Install.PatchChecker.Instace.SetMinimumPatchableVersions(ProductConfig.MinimumBPVersionForPatch, ProductConfig.MinimumSFVersionForPatch, ProductConfig.MinimumCPVersionForPatch, ProductConfig.MinimumSPVersionForPatch);
            Config.SetVariable("[APP_ID]", ProductConfig.AppId);
            // Prefers ProductConfig.LicenseType and falls back to the product name when that is
            // null or empty. This value later feeds license validation in GetLicenseKey and the
            // service names checked in CheckRunningProcesses.
            sProductType = string.IsNullOrEmpty(ProductConfig.LicenseType) ? ProductConfig.Name : ProductConfig.LicenseType; // OM-844
            if (ProductConfig.OldNames.Count > 0)
            {
               sProductTag = ProductConfig.OldNames[0];
            }
         }
         catch (SourceCode.Install.Common.Classes.InstallerApiException)
         {
            //just rethrow if we have an exception incrashing the installer here
            throw;
         }
         catch (Exception eX)
         {
            // InstallerApiException is handled by the earlier catch and rethrown as is, so the
            // order of the two catches matters. Every other failure is wrapped with the file name,
            // logged and thrown; from the static constructor, that ends type initialization.
            Exception ex = new Exception("Exception occurred while trying to load the product model from file " + productConfigPath + ". Make sure the file exists and the xml is well formed and valid.", eX);
            SourceCode.Install.Common.SourceCodeLog.LogMsg(ex, true);
            throw ex;
         }

         // Fills [SERVICE_NAME] only when it has no value yet, so a value already supplied, for
         // example from silent input, is kept.
         Config.SetVariableIfEmpty("[SERVICE_NAME]", "CALRELIO belbera Server");
         // [INSTALLTYPE] is derived only when no value was supplied: an Azure host server
         // connection gives "APPIT", anything else "belbera".
         if (Config.VariableEmpty("[INSTALLTYPE]"))
         {
            if (SourceCode.Install.Common.DatabaseFunctions.IsAzure("[HOSTSERVERCONNECTIONSTRING]", false))
            {
               Config.SetVariable("[INSTALLTYPE]", "APPIT");
            }
            else
            {
               Config.SetVariable("[INSTALLTYPE]", "belbera");
            }
         }

         //'-------------------------------
         //' Language
         //'-------------------------------

         Language = new Language(new ResourceManager(ProductConfig.ResourceString, Assembly.GetEntryAssembly()));

         // Looks first for Configuration.Config under InstallDir\ConfigDirectory and falls back to
         // a file of that name relative to the working directory.
         string strconfigurationCfgPath = Path.Combine(Path.Combine(ProductConfig.InstallDir, ProductConfig.ConfigDirectory), "Configuration.Config");
         if (!File.Exists(strconfigurationCfgPath))
         {
            strconfigurationCfgPath = "Configuration.Config";
         }

         try
         {
            configDoc = new XmlDocument();
            configDoc.Load(strconfigurationCfgPath);
         }
         catch (System.Exception)
         {
            // A missing or malformed file is only traced; startup continues with configDoc empty.
            SC_Trace.Write("Could not load file: {0}", strconfigurationCfgPath);
         }
      }

      /// <summary>
      /// Uses attribute values provided in the product config to determine if the installer should be running in patch mode
      /// </summary>
      /// <param name="productConfig">The name of the product config file to load</param>
      private static bool IsPatching(string productConfig)
      {
         // The result starts false and stays false unless the installed product's version lies in
         // the patchable range. Any exception, including a missing settings node or folder
         // attribute, is caught and also yields false.
         bool IsPatching = false;

         SC_Trace.Write("Determine if installer will be running in patch mode.");
         // Check Product and Version
         try
         {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(productConfig);
            string folder = xmldoc.DocumentElement.SelectSingleNode("settings/setting[@key='config']").Attributes["folder"].Value;
            SC_Trace.Write("Folder from Product.config (settings/setting[@key='config']): {0}", folder);
            // The folder attribute picks the product to check. An unlisted folder leaves
            // PatchingProduct at its current value (its default on first call) and still goes on
            // to the version check.
            switch (folder)
            {
               case "Setup":
                  PatchingProduct = ProductType.belbera;
                  break;
               case "CALRELIO smartforms Setup":
                  PatchingProduct = ProductType.smartforms;
                  break;
               case "CALRELIO for SharePoint 2013 Setup":
                  PatchingProduct = ProductType.sharepoint;
                  break;
               case "CALRELIO Language Pack Setup":
                  // The language pack setup is never treated as a patch, and PatchingProduct is
                  // not set for it.
                  return false;
               case "Patch":
                  PatchingProduct = ProductType.patch;
                  // A config whose folder is "Patch" is always patch mode, without consulting
                  // installed versions.
                  return true;
            }
            // With no latest release data the method returns false.
            if (VersionData.LatestRelease != null)
            {
               if ((VersionData.InstalledRelease.Products[PatchingProduct].Installed(VersionData.K2_469.InstallStateCheck)))
               {
                  string productVersion = VersionData.GetInstalledProduct(PatchingProduct).ReleaseVersion.ToString();
                  // Both bounds must hold: the installed version must be at or above the version
                  // of the release used as the minimum, and strictly below the latest release's
                  // version for that product. Example: a product installed exactly at the latest
                  // version fails the second test and gives false. One installed at the minimum
                  // passes both, provided the minimum is older than the latest.
                  IsPatching = VersionChecker.IsValidUpgradePath(productVersion, VersionChecker.VersionCompare.GreaterThanOrEqualTo, VersionData.Releases[Release.ReleaseId.K2_461].Products[PatchingProduct].ReleaseVersion.ToString()) && // Needs to be greater than or equal to minimum 4.6.1 version.
                               VersionChecker.IsValidUpgradePath(productVersion, VersionChecker.VersionCompare.LessThan, VersionData.LatestRelease.Products[PatchingProduct].ReleaseVersion.ToString());
               } // If not installed the InstalledProduct is a theoretic object
            }
         }
         catch (Exception ex)
         {
            SC_Trace.WriteWarning("Could not determine if the installer should be in patch mode: {0}", ex.ToString());
         }

         SC_Trace.Write("Is Patching: {0}", IsPatching);

         return IsPatching;
      }

      public static void Initialize(string[] sArgs)
      {
         // Replaces any earlier handler. When the arguments carry the Components switch, the
         // dialog list is loaded immediately for the product's InstallType and UItype rather than
         // lazily by the navigation methods.
         _execScenarioHandler = new ExecScenarioHandler(sArgs);
         //For OEM Patch when Just Need to Support only MSI packages we need the following lines of code
         if (_execScenarioHandler.AppArgs != null && _execScenarioHandler.AppArgs.Switches.ContainsKey(AdditionalSwitch.Components))
            Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
      }

      public static ExecScenarioHandler ScenarioHandler
      {
         get
         {
            return _execScenarioHandler;
         }
      }

      public static bool GeneratingSilentFile
      {
         // True only when arguments were parsed and the command is GenerateSilentXML; Initialize
         // must have run first.
         get { return ScenarioHandler.AppArgs != null && ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML; }
      }

      /// <summary>
      /// Subscription License Limit
      /// </summary>
      public static int SubscriptionLicenseLimit
      {
         get
         {
            return _subscriptionLicenseLimit;
         }
         set
         {
            _subscriptionLicenseLimit = value;
         }
      }

      /// <summary>
      /// Starts from the [INSTALLDIR] variable, adds "host server\bin" unless
      /// ProductConfig.SmartFormsLicense is set, and trims trailing backslashes. Example:
      /// "C:\Install\" gives "C:\Install\host server\bin" normally and "C:\Install" with
      /// SmartFormsLicense. An empty [INSTALLDIR] gives "host server\bin".
      /// </summary>
      public static string LicenseFolderPath
      {
         get
         {
            string _licenseFolder = Config.GetVariable("[INSTALLDIR]");
            if (!Global.ProductConfig.SmartFormsLicense)
            {
               _licenseFolder = Path.Combine(_licenseFolder, @"host server\bin");
            }
            return _licenseFolder.TrimEnd(new char[] { '\\' });
         }
      }

      public static bool SkipValidation
      {
         get { return _skipValidation; }
         set { _skipValidation = value; }
      }

      /// <summary>
      /// Gets the installation type of the current running process
      /// </summary>
      public static SC_Product.INSTALLTYPE CurrentInstallType
      {
         get { return _currentInstallType; }
         set { _currentInstallType = value; }
      }

      /// <summary>
      /// Computed once on first read and cached, so later changes to the thread principal are not
      /// picked up.
      /// </summary>
      public static WindowsPrincipal CurrentWindowsPrincipal
      {
         get
         {
            if (_currentWindowsPrincipal == null)
            {
               _currentWindowsPrincipal = GetCurrentWindowsPrincipal();
            }

            return _currentWindowsPrincipal;
         }
      }

      /// <summary>
      /// Sets the app domain's principal policy so that Thread.CurrentPrincipal resolves to a
      /// Windows principal, then casts it. If that throws, for example because the current
      /// principal is of another type, it builds one from WindowsIdentity.GetCurrent instead. The
      /// outer handler only rethrows.
      /// </summary>
      private static WindowsPrincipal GetCurrentWindowsPrincipal()
      {
         try
         {
            try
            {
               Thread.GetDomain().SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
               return (WindowsPrincipal)(Thread.CurrentPrincipal);
            }
            catch
            {
               return new WindowsPrincipal(WindowsIdentity.GetCurrent());
            }
         }
         catch (Exception ex)
         {
            throw ex;
         }
      }

      /// <summary>
      /// The shorter overloads all funnel into the full one. This one passes through the
      /// bool/string link overload, so it shows an OK box with an empty title and a Warning icon.
      /// </summary>
      public static DialogResult MsgBox(Form fParent, string sMessage)
      {
         return MsgBox(fParent, string.Empty, sMessage, MessageBoxButtons.OK);
      }
      /// <summary>
      /// Reaches the full overload with an empty title, OK only, normal width and the given icon
      /// type.
      /// </summary>
      public static DialogResult MsgBox(Form fParent, string sMessage, MsgBoxType type)
      {
         return MsgBox(fParent, sMessage, type, false);
      }
      public static DialogResult MsgBox(Form fParent, string sTitle, string sMessage, MessageBoxButtons mOpts)
      {
         return MsgBox(fParent, sTitle, sMessage, mOpts, false);
      }
      /// <summary>
      /// Resolves to the bool/string link overload, which picks the icon from the buttons: Warning
      /// for OK, Question for any other set.
      /// </summary>
      public static DialogResult MsgBox(Form fParent, string sTitle, string sMessage, MessageBoxButtons mOpts, bool bWide)
      {
         return MsgBox(fParent, sTitle, sMessage, mOpts, bWide, string.Empty);
      }
      public static DialogResult MsgBox(Form fParent, string sMessage, MsgBoxType type, bool bWide)
      {
         return MsgBox(fParent, string.Empty, sMessage, MessageBoxButtons.OK, type, bWide, string.Empty);
      }


      /// <summary>
      /// Fixed defaults for this overload: normal width and no link text.
      /// </summary>
      public static DialogResult MsgBox(Form fParent, string sTitle, string sMessage, MessageBoxButtons mOpts, MsgBoxType mType)
      {
         return MsgBox(fParent, sTitle, sMessage, mOpts, mType, false, string.Empty);
      }

      /// <summary>
      /// Full version that every overload ends in. If a parent form is given and the busy popup is
      /// up, the popup is stopped first and restarted after the dialog closes, so it does not sit
      /// over the modal box. The message is logged, then the dialog is placed and given an icon,
      /// buttons, text, an optional link and an optional image. It is shown modally with fParent as
      /// owner, and the chosen result is logged and returned.
      /// </summary>
      public static DialogResult MsgBox(Form fParent, string sTitle, string sMessage, MessageBoxButtons mOpts, MsgBoxType mType, bool bWide, string linkText, LinkLabel.Link linkData = null, Image img = null)
      {
         bool NeedToRestartBusyPopup = false;
         if (fParent != null)
         {
            // Without a parent form the busy popup is left alone, even if it is showing.
            if (Global_Setup.BusyPopupShowing)
            {
               NeedToRestartBusyPopup = true;
               Global_Setup.StopBusy(fParent);
            }
         }

         SourceCodeLog.LogMsg("Messagebox Shown", sMessage);
         MsgBox dialog = new MsgBox();
         dialog.Wide = bWide;
         dialog.TopMost = true;
         if (fParent != null)
         {
            // Centres the dialog on the parent using integer division. Example: parent Top 100 and
            // Height 600 with a dialog 200 high gives Top 100 + (600 - 200) / 2 = 300.
            dialog.Top = fParent.Top + (fParent.Height - dialog.Height) / 2;
            dialog.Left = fParent.Left + (fParent.Width - dialog.Width) / 2;
         }
         else
         {
            dialog.StartPosition = FormStartPosition.CenterScreen;
         }

         // A type not listed keeps the dialog's designer default image.
         switch (mType)
         {
            case MsgBoxType.Info:
            case MsgBoxType.Question:
               dialog.pbImage.Image = global::SourceCode.SetupManager.Properties.Resources.InfoQuestion64;
               break;
            case MsgBoxType.Warning:
               dialog.pbImage.Image = global::SourceCode.SetupManager.Properties.Resources.Warning64x64;
               break;
            case MsgBoxType.Failure:
               dialog.pbImage.Image = global::SourceCode.SetupManager.Properties.Resources.decline48x48;
               break;
            case MsgBoxType.Success:
               dialog.pbImage.Image = global::SourceCode.SetupManager.Properties.Resources.Approve64;
               break;
         }

         // OK shows only the OK button. Every other MessageBoxButtons value, including OKCancel
         // and YesNoCancel, shows just Yes and No.
         if (mOpts == MessageBoxButtons.OK)
         {
            dialog.btnYes.Visible = false;
            dialog.btnNo.Visible = false;
         }
         else
         {
            dialog.btnOKl.Visible = false;
         }
         dialog.lblMessage.Text = sMessage;
         dialog.lblTitle.Text = sTitle;

         // With link data, the text is shown and the link target is added. Without it, a non-empty
         // linkText is still shown but carries no Link entry.
         if (linkData != null)
         {
            dialog.lnklblLink.Text = linkText;
            dialog.lnklblLink.Links.Add(linkData);
            dialog.lnklblLink.Visible = true;
            dialog.AlignLinkLabel();
         }
         else
         {
            if (!string.IsNullOrEmpty(linkText))
            {
               dialog.lnklblLink.Text = linkText;
               dialog.lnklblLink.Visible = true;
               dialog.AlignLinkLabel();
            }

         }

         // A supplied image replaces the type icon. It is moved to the top-left and brought to the
         // front, and the whole dialog is resized to the image size.
         if (img != null)
         {
            dialog.pbImage.Image = img;
            dialog.pbImage.Location = new Point(0, 0);
            dialog.pbImage.Size = img.Size;
            dialog.pbImage.BringToFront();
            dialog.Size = img.Size;
         }

         DialogResult d = dialog.ShowDialog(fParent);
         SourceCodeLog.LogMsg("Messagebox", d.ToString() + " selected");

         if (NeedToRestartBusyPopup)
         {
            Global_Setup.ShowBusy(fParent, true);
         }

         return d;
      }
      /// <summary>
      /// The icon type comes from the buttons: MessageBoxButtons.OK gives Warning, anything else
      /// Question.
      /// </summary>
      public static DialogResult MsgBox(Form fParent, string sTitle, string sMessage, MessageBoxButtons mOpts, bool bWide, string link)
      {
         return MsgBox(fParent, sTitle, sMessage, mOpts, mOpts == MessageBoxButtons.OK ? MsgBoxType.Warning : MsgBoxType.Question, bWide, link);
      }

      /// <summary>
      /// Returns the caller's title unless it is empty or only whitespace; then the localized
      /// default heading for the type is returned. Example: a blank title with Failure gives
      /// GetString("MSGBOX_FAILURE"). A blank title with an unlisted type is returned unchanged.
      /// </summary>
      public static string GetHeading(string title, MsgBoxType msgBoxType)
      {
         if (title.Trim().Equals(string.Empty))
         {
            switch (msgBoxType)
            {
               case MsgBoxType.Failure:
                  return GetString("MSGBOX_FAILURE");
               case MsgBoxType.Question:
                  return GetString("MSGBOX_QUESTION");
               case MsgBoxType.Success:
                  return GetString("MSGBOX_SUCCESS");
               case MsgBoxType.Warning:
                  return GetString("MSGBOX_WARNING");
               case MsgBoxType.Info:
                  return GetString("MSGBOX_INFO");
            }
         }
         else
         {
            return title;
         }
         return title;
      }

      /// <summary>
      /// Resolves the help file in this order: the cached sHelpFile, the "HELP" resource name, then
      /// that name under InstallDir\Help. The file's existence only gates the launch. The page
      /// opened is a fixed online address with sIndex appended as the context id, started through
      /// the browser executable; when no file is found, only a trace is written.
      /// </summary>
      public static void ShowHelp(Control c, string sIndex, string sSearchItem)
      {
         if (string.IsNullOrEmpty(sHelpFile))
         {
            sHelpFile = GetString("HELP");
         }
         if (!File.Exists(sHelpFile))
         {
            sHelpFile = GetString("HELP");
            sHelpFile = System.IO.Path.Combine(ProductConfig.InstallDir, @"Help\" + sHelpFile);
         }
         if (File.Exists(sHelpFile))
         {
            string HelpPath = Path.GetDirectoryName(sHelpFile);
            HelpPath = string.IsNullOrEmpty(HelpPath) ? Environment.CurrentDirectory : HelpPath;
            SC_Trace.Write("ShowHelp: Located the help file " + GetString("HELP") + " in " + HelpPath);
            string sHelpIndex = HelpPath.Replace("\\", "/");
            Process p = new Process();
            SC_Trace.Write("Directory: " + sHelpIndex);
            SC_Trace.Write("Index: " + sIndex);
            p.StartInfo.FileName = "iexplore.exe";
            p.StartInfo.Arguments = @"http://help.example/onlinehelp/icg/current/default.htm#cshid=" + sIndex;
            p.Start();
            SC_Trace.Write(p.StartInfo.Arguments.ToString());
         }
         else
         {
            SC_Trace.Write("ShowHelp", "Could not locate the help file " + GetString("HELP"));
         }
      }

      public static void ResetDialogs()
      {
      }

      // Use this to get the Guid of an item to be installed
      public static string GetItemGuid(int iItem)
      {
         // Reads aconfigs[iItem], takes the header string[] at its element 0 and returns element
         // 1. An index out of range throws ArgumentOutOfRangeException.
         return (((string[])(((ArrayList)aconfigs[iItem])[0]))[1]);
      }
      /// <summary>
      /// Compares the argument with element 2 of each aInstallItems entry, the same column
      /// GetItemDescFromName returns. It returns element 1 of the first match, or an empty string
      /// when nothing matches.
      /// </summary>
      public static string GetItemGuid(string sName)
      {
         for (int i = 0; i < aInstallItems.Count; i++)
         {
            string[] s = (string[])aInstallItems[i];
            if (s[2] == sName)
            {
               return (s[1]);
            }
         }
         return ("");
      }

      /// <summary>
      /// Matches element 3 and returns element 2 of the first match; an empty string means no entry
      /// matched.
      /// </summary>
      public static string GetItemDescFromName(string sName)
      {
         for (int i = 0; i < aInstallItems.Count; i++)
         {
            string[] s = (string[])aInstallItems[i];
            if (s[3] == sName)
            {
               return (s[2]);
            }
         }
         return ("");
      }

      /// <summary>
      /// Inverse of GetItemDescFromName: matches element 2 and returns element 3, or an empty
      /// string.
      /// </summary>
      public static string GetItemNameFromDesc(string sDesc)
      {
         for (int i = 0; i < aInstallItems.Count; i++)
         {
            string[] s = (string[])aInstallItems[i];
            if (s[2] == sDesc)
            {
               return (s[3]);
            }
         }
         return ("");
      }

      /// <summary>
      /// Same header array as GetItemGuid(int); element 3 holds the name.
      /// </summary>
      public static string GetItemName(int iItem)
      {
         return (((string[])(((ArrayList)aconfigs[iItem])[0]))[3]);
      }

      /// <summary>
      /// Element 2 of the same header array holds the description.
      /// </summary>
      public static string GetItemDesc(int iItem)
      {
         return (((string[])(((ArrayList)aconfigs[iItem])[0]))[2]);
      }

      /// <summary>
      /// Converts the name to a description through aInstallItems, then returns the bool of the
      /// first aSelectedItems entry with that description. An unknown name yields an empty
      /// description, which matches only an entry whose description is also empty; otherwise the
      /// result is false.
      /// </summary>
      public static bool IsSelectedComponent(string sName)
      {
         for (int i = 0; i < aSelectedItems.Count; i++)
         {
            ArrayList l = (ArrayList)aSelectedItems[i];
            if ((string)l[1] == GetItemDescFromName(sName))
            {
               return ((bool)l[0]);
            }
         }
         return (false);
      }

      /// <summary>
      /// Searches the current user's domain with no name filter and shows the large-result message
      /// when needed.
      /// </summary>
      public static System.Collections.ArrayList GetNetworkComputers()
      {
         return GetNetworkComputers(string.Empty, true);
      }

      public static System.Collections.ArrayList GetNetworkComputers(string sNamePart)
      {
         return GetNetworkComputers(sNamePart, Environment.UserDomainName, true);
      }

      public static System.Collections.ArrayList GetNetworkComputers(string sNamePart, bool bShowLargeListError)
      {
         return GetNetworkComputers(sNamePart, Environment.UserDomainName, bShowLargeListError);
      }

      /// <summary>
      /// The LDAP filter narrows by "*namePart*" only when the fragment has at least two
      /// characters; every result is then checked again on the client, ignoring case. Example: "a"
      /// searches all computers and keeps those whose cn contains "a" or "A"; an empty string keeps
      /// them all. Count includes results the client check dropped; above 999 the message is shown
      /// after the list is built, and the list is still returned. Failures are wrapped and
      /// rethrown.
      /// </summary>
      public static System.Collections.ArrayList GetNetworkComputers(string sNamePart, string sDomain, bool bShowLargeListError)
      {
         ArrayList computerList = new ArrayList();
         try
         {
            DirectoryEntry root = new DirectoryEntry("LDAP://" + sDomain);
            DirectorySearcher search = new DirectorySearcher(root);
            if (sNamePart.Length > 1)
            {
               search.Filter = "(&(objectClass=Computer)(cn=*" + sNamePart + "*))";
            }
            else
            {
               search.Filter = "(&(objectClass=Computer))";
            }
            SearchResultCollection results = search.FindAll();
            int Count = 0;
            foreach (SearchResult result in results)
            {
               Count++;
               string cname = result.Properties["cn"][0].ToString();
               if (cname.ToLower().Contains(sNamePart.ToLower()))
               {
                  computerList.Add(cname);
               }
            }
            if (Count > 999)
            {
               if (bShowLargeListError)
               {
                  MsgBox(null, GetString("LARGESEARCH"));
               }
            }
         }
         catch (Exception ex)
         {
            throw new Exception("GetNetworkComputers threw and exception", ex);
         }
         return computerList;
      }

      // Gets the SID of a user without domain authentication
      public static string GetUserSID(string sUsername, string sPassword)
      {
         string[] sUser = System.Text.RegularExpressions.Regex.Split(sUsername, @"\\");
         string sPass = (Crypto.Decrypt(sPassword)).Substring(8);
         if (sUser.Length == 2)
         {
            return (GetUserSID(sUser[1], sPass, sUser[0]));
         }
         if (sUser.Length == 1)
         {
            return (GetUserSID(sUsername, sPass, Environment.UserDomainName));
         }
         return ("");
      }
      private static string GetUserSID(string sUsername, string sPassword, string sDomain)
      {
         try
         {
            DirectoryEntry oDE = new DirectoryEntry("LDAP://" + sDomain, sUsername, sPassword);
            return ConvertByteToStringSid((byte[])oDE.Properties["objectSid"].Value);
         }
         catch
         {
            return "";
         }
      }

      /// <summary>
      /// Follows the binary SID layout. Byte 0 is the revision, byte 1 the sub-authority count and
      /// bytes 2 to 7 a big-endian identifier authority; each sub-authority is a little-endian
      /// 32-bit value starting at offset 8. Example: 01 01 00 00 00 00 00 05 12 00 00 00 gives
      /// S-1-5-18. A short array throws inside the try and yields an empty string.
      /// </summary>
      private static string ConvertByteToStringSid(byte[] sidBytes)
      {
         short subAuthorityCount = 0;
         StringBuilder sid = new StringBuilder();
         sid.Append("S-");
         try
         {
            sid.Append(sidBytes[0].ToString());
            subAuthorityCount = Convert.ToInt16(sidBytes[1]);
            if (sidBytes[2] != 0 || sidBytes[3] != 0)
            {
               string authority = string.Format("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}", (short)sidBytes[2], (short)sidBytes[3], (short)sidBytes[4], (short)sidBytes[5], (short)sidBytes[6], (short)sidBytes[7]);
               sid.Append("-");
               sid.Append(authority);
            }
            else
            {
               // The usual case, where the two high authority bytes are zero, so the value fits in
               // bytes 4 to 7.
               long authority = sidBytes[7] + (sidBytes[6] << 8) + (sidBytes[5] << 16) + (sidBytes[4] << 24);
               sid.Append("-");
               sid.Append(authority.ToString());
            }
            for (int i = 0; i < subAuthorityCount; i++)
            {
               int offset = 8 + i * 4;
               uint subAuthority = BitConverter.ToUInt32(sidBytes, offset);
               sid.Append("-");
               sid.Append(subAuthority.ToString());
            }
         }
         catch
         {
            return "";
         }
         return sid.ToString();
      }

      /// <summary>
      /// Only the part after the last backslash is used, so "OTHER\jo" and "jo" search alike, and
      /// results are always prefixed with sDomain. Example: sDomain "CORP" with "OTHER\jo" returns
      /// entries such as "CORP\joe". The server filter applies only to fragments of two or more
      /// characters. Accounts without a SAMAccountName, or whose name contains "$", are dropped.
      /// More than 999 results shows a message; on error the partly filled list is logged and
      /// returned.
      /// </summary>
      public static System.Collections.ArrayList GetUsers(string sDomain, string sUsername)
      {
         ArrayList userList = new ArrayList();
         try
         {
            DirectoryEntry root = new DirectoryEntry("LDAP://" + sDomain);
            var usernameParts = sUsername.Split('\\');
            DirectorySearcher search = new DirectorySearcher(root);
            if (usernameParts[usernameParts.Length - 1].Length > 1)
            {
               search.Filter = @"(&(objectClass=user)(objectCategory=person)(cn=*" + usernameParts[usernameParts.Length - 1] + "*))";
            }
            else
            {
               search.Filter = @"(&(objectClass=user)(objectCategory=person))";
            }
            search.PropertiesToLoad.Add("SAMAccountName");
            SearchResultCollection results = search.FindAll();
            int Count = 0;
            foreach (SearchResult result in results)
            {
               Count++;

               if (result.Properties["SAMAccountName"].Count > 0)
               {
                  string pname = result.Properties["SAMAccountName"][0].ToString();
                  if (pname.ToLower().Contains((usernameParts[usernameParts.Length - 1]).ToLower()) && !pname.Contains("$"))
                  {
                     userList.Add(sDomain + "\\" + pname);
                  }
               }
            }

            SourceCodeLog.LogMsg("Global.cs", Count + " users found containing " + usernameParts[usernameParts.Length - 1]);
            if (Count > 999)
            {
               MsgBox(null, GetString("LARGESEARCH"));
            }
            return userList;
         }
         catch (Exception ex)
         {
            SourceCodeLog.LogMsg("Global.cs", "Error getting user list containing " + sUsername + "[" + ex.Message + "]");
            return userList;
         }
      }

      /// <summary>
      /// Looks in the product language resources when they have a base name, then in
      /// GlobalResource, and returns an empty string when neither has the key. Found text has
      /// [FULL_VERSION] and [SHORT_VERSION] replaced by ProductConfig.FullVersion and ShortVersion;
      /// missing keys skip that step.
      /// </summary>
      public static string GetString(string sLanguageVariable)
      {
         string sLocalizedValue = null;

         if (Global.Language.Resource.BaseName != "")
         {
            sLocalizedValue = Global.Language.Resource.GetString(sLanguageVariable);
         }
         if (sLocalizedValue == null)
         {
            sLocalizedValue = GlobalResource.ResourceManager.GetString(sLanguageVariable);
         }
         if (sLocalizedValue == null)
         {
            sLocalizedValue = string.Empty;
         }
         else
         {
            sLocalizedValue = sLocalizedValue.Replace("[FULL_VERSION]", ProductConfig.FullVersion).Replace("[SHORT_VERSION]", ProductConfig.ShortVersion);
         }
         return sLocalizedValue;
      }

      /// <summary>
      /// Finds the aconfigs entry whose header element 3 equals the component name and returns its
      /// element 2; null when none matches.
      /// </summary>
      public static ArrayList aComponentAssemblies(string sComponentName)
      {
         for (int i = 0; i < aconfigs.Count; i++)
         {
            ArrayList l = (ArrayList)aconfigs[i];
            if (((string[])l[0])[3] == sComponentName)
            {
               return ((ArrayList)l[2]);
            }
         }
         return null;
      }

      public static bool Net4
      {
         get { return SourceCode.Install.Common.SysInfo.Net4; }
      }

      /// <summary>
      /// Loads the dialog order if either list is empty, then returns the entry after the one whose
      /// type equals the current dialog's type. Reaching the last index exits the application and
      /// returns null before that entry is compared, so the last dialog, or a dialog not in the
      /// list, ends the run. Example: with order A, B, C, A gives B, B gives C, and C exits.
      /// Matching by type means the first entry of a repeated type is the one found.
      /// </summary>
      public static Form GetNextDialog(Form fCurrentDialog)
      {
         if (aDialogs.Count == 0 || aAssemblies.Count == 0)
         {
            Config.GetDialogs();
            Config.SetDialogs();
         }

         for (int i = 0; i < aDialogs.Count; i++)
         {
            if (i == aDialogs.Count - 1)
            {
               Application.Exit();
               return null;
            }
            ArrayList aCurrent = (ArrayList)aDialogs[i];
            ArrayList aNext = (ArrayList)aDialogs[i + 1];
            Form fCurDialog = (Form)aCurrent[1];
            Form fNextDialog = (Form)aNext[1];

            if (fCurrentDialog.GetType() == fCurDialog.GetType())
            {
               return fNextDialog;
            }
         }
         return null;
      }

      /// <summary>
      /// Panel version of the same walk. Matching is by type, so two list entries of the same panel
      /// class resolve to the first one. GetPanel, for instance, builds DestinationPanel for both
      /// DESTINATION and DESTINATIONONLY.
      /// </summary>
      public static Panels.BasePanel GetNextDialog(Panels.BasePanel fCurrentPanel)
      {
         if (aDialogs.Count == 0 || aAssemblies.Count == 0)
         {
            Config.GetDialogs();
            Config.SetDialogs();
         }

         for (int i = 0; i < aDialogs.Count; i++)
         {
            if (i == aDialogs.Count - 1)
            {
               Application.Exit();
               return null;
            }
             ArrayList aCurrent = (ArrayList)aDialogs[i];
            ArrayList aNext = (ArrayList)aDialogs[i + 1];
            Panels.BasePanel fCurDialog= (Panels.BasePanel)aCurrent[1];
            Panels.BasePanel fNextDialog = (Panels.BasePanel)aNext[1];

            if (fCurrentPanel.GetType() == fCurDialog.GetType())
            {
                return fNextDialog;
            }
         }
         return null;
      }

      /// <summary>
      /// Starts at index 1 because the first entry has no predecessor. It returns null for the
      /// first dialog or one not in the list and, unlike GetNextDialog, never exits the
      /// application.
      /// </summary>
      public static Form GetPrevDialog(Form fCurrentDialog)
      {
         if (aDialogs.Count == 0 || aAssemblies.Count == 0)
         {
            Config.GetDialogs();
            Config.SetDialogs();
         }

         for (int i = 1; i < aDialogs.Count; i++)
         {
            ArrayList aCurrent = (ArrayList)aDialogs[i];
            ArrayList aPrev = (ArrayList)aDialogs[i - 1];
            Form fCurDialog = (Form)aCurrent[1];
            Form fPrevDialog = new Form();
            fPrevDialog = (Form)aPrev[1];

            if (fCurrentDialog.GetType() == fCurDialog.GetType())
            {
               return fPrevDialog;
            }
         }
         return null;
      }

      /// <summary>
      /// Same backward search for panels, with the same first-match-by-type rule.
      /// </summary>
      public static Panels.BasePanel GetPrevDialog(Panels.BasePanel fCurrentPanel)
      {
         if (aDialogs.Count == 0 || aAssemblies.Count == 0)
         {
            Config.GetDialogs();
            Config.SetDialogs();
         }

         for (int i = 1; i < aDialogs.Count; i++)
         {
            ArrayList aCurrent = (ArrayList)aDialogs[i];
            ArrayList aPrev = (ArrayList)aDialogs[i - 1];
            Panels.BasePanel fCurDialog = (Panels.BasePanel)aCurrent[1];
            Panels.BasePanel fPrevDialog = (Panels.BasePanel)aPrev[1];

            if (fCurrentPanel.GetType() == fCurDialog.GetType())
            {
               return fPrevDialog;
            }
         }
         return null;
      }

      /// <summary>
      /// Autosizes a Button/Label based on text length
      /// </summary>
      /// <param name="c"></param>
      /// <param name="iPadding"></param>
      /// <param name="iMinWidth"></param>
      /// <returns></returns>
      public static int ReSizeControl(Control c, int iPadding, int iMinWidth)
      {
         // Measures the text on a Graphics made from the control's background image and adds the
         // padding; if that fails, as with no background image, the current width is kept. The
         // result is raised to iMinWidth and then capped at 150, so 150 wins when iMinWidth is
         // larger. Example: measured 90 with padding 10 and minimum 75 gives 100; measured 200
         // gives 150.
         int iWidth = 23;
         try
         {
            iWidth = Convert.ToInt32(Graphics.FromImage(c.BackgroundImage).MeasureString(c.Text, c.Font).Width) + iPadding;
         }
         catch
         {
            iWidth = c.Width;
         }
         if (iWidth < iMinWidth)
         {
            iWidth = iMinWidth;
         }
         if (iWidth > 150)
         {
            iWidth = 150;
         }
         return iWidth;
      }

      /// <summary>
      /// Sets the UI Level of a panel that has yet to be shown
      /// </summary>
      /// <param name="sPanelName">The Name of the Panel</param>
      /// <param name="iDialogLevelIndex">The UILevel</param>
      public static void SetUILevel(string sPanelName, UILEVEL iDialogLevelIndex)
      {
         // Changes only a panel already in DialogList; unknown or not yet created panels are
         // ignored. GetPanel sets the level when it creates a panel.
         Panels.BasePanel panel;
         if (DialogList.TryGetValue(sPanelName, out panel))
         {
            panel.DialogLevel = iDialogLevelIndex;
         }
      }

      /// <summary>
      /// Lookup only: returns null when the panel is not cached and never creates one.
      /// </summary>
      public static SourceCode.SetupManager.Panels.BasePanel GetPanel(string sPanelName)
      {
         Panels.BasePanel _panel;
         DialogList.TryGetValue(sPanelName, out _panel);
         return _panel;
      }

      /// <summary>
      /// Returns a Panel from the cached List, or generates a new one if not yet instantiated
      /// </summary>
      /// <param name="sPanelName">The Name of the Panel to Load</param>
      /// <param name="iDialogLevelIndex">Indicates the UI Level of the Panel</param>
      /// <returns>A Panel</returns>
      public static SourceCode.SetupManager.Panels.BasePanel GetPanel(string sPanelName, UILEVEL iDialogLevelIndex)
      {
         // A cached panel is reused as is, with DialogLevel and DialogShown untouched. It is
         // disposed and rebuilt only when the main form's active index is below the panel's
         // CurrentIndex and the requested level differs. Example: active index 3, panel index 5
         // and a new level rebuilds it; active index 6 returns the cached panel even with a
         // different level.
         Panels.BasePanel _panel;
         if (DialogList.TryGetValue(sPanelName, out _panel))
         {
            if (Config.MainForm != null && (Config.MainForm as Main)._activePanelIndex < _panel.CurrentIndex && _panel.DialogLevel != iDialogLevelIndex)
            {
               _panel.Dispose();
               DialogList.Remove(sPanelName);
            }
            else
            {
               return _panel;
            }
         }

         SourceCode.Install.Common.Classes.SC_Trace.Write("Getting panel " + sPanelName);

         // Each name maps to a panel class. Several names share a class but get separate instances
         // under their own keys. A name not listed adds nothing and ends in the exception below.
         switch (sPanelName)
         {
            case ("WELCOME"):
               DialogList.Add(sPanelName, new Panels.WelcomePanel());
               break;
            case ("MAINTENANCE"):
               DialogList.Add(sPanelName, new Panels.MaintenancePanel());
               break;
            case ("VERSIONCHECK"):
               DialogList.Add(sPanelName, new UI.Panels.VersionPanel());
               break;
            case ("EULA"):
               DialogList.Add(sPanelName, new Panels.AgreementPanel());
               break;
            case ("DESTINATIONONLY"):
               DialogList.Add(sPanelName, new Panels.DestinationPanel());
               break;
            case ("DESTINATION"):
               DialogList.Add(sPanelName, new Panels.DestinationPanel());
               break;
            case ("POINTLICENSE"):
               DialogList.Add(sPanelName, new UI.Panels.LicensePanel());
               break;
            case ("PTA"):
               DialogList.Add(sPanelName, new Panels.PTA());
               break;
            case ("UPGRADES"):
               DialogList.Add(sPanelName, new Panels.ConfigListPanel());
               break;
            case ("COMPONENTS"):
               DialogList.Add(sPanelName, new Panels.ComponentsPanel());
               break;
            case ("CLIENT"):
               DialogList.Add(sPanelName, new Panels.ClientComponentPanel());
               break;
            case ("FARM"):
               DialogList.Add(sPanelName, new Panels.ConfigFarmPanel());
               break;
            case ("HOSTSERVERDATABASE"):
               DialogList.Add(sPanelName, new UI.Panels.ConfigDbPanel());
               break;
            // Exchange Server Panels
            case ("EXCHANGE"):
               DialogList.Add(sPanelName, new UI.Panels.Exchange());
               break;
            case ("EXCHANGECONFIG"):
               DialogList.Add(sPanelName, new UI.Panels.ExchangeServerConfiguration());
               break;
            case ("CRM"):
               DialogList.Add(sPanelName, new UI.Panels.CRM());
               break;
            case ("INCOMINGMAIL"):
               DialogList.Add(sPanelName, new UI.Panels.IncomingMailPanel());
               break;
            case ("HOSTSERVERPORTS"):
               DialogList.Add(sPanelName, new UI.Panels.HostServerPanel());
               break;
            case ("HOSTSERVER"):
               DialogList.Add(sPanelName, new UI.Panels.HostServerPanel());
               break;
            case ("SERVERRWS"):
               DialogList.Add(sPanelName, new UI.Panels.WebsitePanel());
               break;
            case ("RWS"):
               DialogList.Add(sPanelName, new UI.Panels.WebsitePanel());
               break;
            case ("APPPOOL"):
               DialogList.Add(sPanelName, new Panels.AppPool());
               break;
            case ("SERVERWORKSPACE"):
               DialogList.Add(sPanelName, new UI.Panels.WebsitePanel());
               break;
            case ("WORKSPACE"):
               DialogList.Add(sPanelName, new UI.Panels.WebsitePanel());
               break;
            case ("MAILSERVER"):
               DialogList.Add(sPanelName, new UI.Panels.SmtpServer());
               break;
            case ("REPORTS"):
               DialogList.Add(sPanelName, new Panels.ReportSvcPanel());
               break;
            case ("DATABASECONFIG"):
               DialogList.Add(sPanelName, new UI.Panels.AdvancedSqlPanel());
               break;
            case ("ADUSER"):
               DialogList.Add(sPanelName, new Panels.UserPanel());
               break;
            case ("SQLSCREEN"):
               DialogList.Add(sPanelName, new UI.Panels.SQLSvrPanel());
               break;
            case ("REPORTSITE"):
               DialogList.Add(sPanelName, new Panels.ReportSvcPanel());
               break;
            case ("MOSSREPORTS"):
               DialogList.Add(sPanelName, new Panels.ReportSvcPanel());
               break;
            case ("SUMMARY"):
               DialogList.Add(sPanelName, new UI.Panels.SummaryPanel());
               break;
            case ("ACTION"):
               DialogList.Add(sPanelName, new Panels.Actions());
               break;
            case ("SETUPPROGRESS"):
               DialogList.Add(sPanelName, new Panels.InstallProgressPanel());
               break;
            case ("CONFIGPROGRESS"):
               DialogList.Add(sPanelName, new UI.Panels.ConfigProgressPanel());
               break;
            case ("SF_APPPOOL"):
               DialogList.Add(sPanelName, new Panels.SmartFormsAppPool());
               break;
            case ("SF_WEBSITE"):
               DialogList.Add(sPanelName, new UI.Panels.SmartFormsWebsitePanel());
               break;
            case ("SF_RUNTIMESITE"):
               DialogList.Add(sPanelName, new UI.Panels.FormsRuntimeWebsite());
               break;
            case ("SF_RUNTIMEAPPPOOL"):
               DialogList.Add(sPanelName, new Panels.FormsRuntimeAppPool());
               break;
            case ("SPINTEGRATION"):
               DialogList.Add(sPanelName, new UI.Panels.SPIntegration());
               break;
            case ("SPAPPDEPLOYMENT"):
               DialogList.Add(sPanelName, new UI.Panels.SPAppDeployment());
               break;
            case ("FINISH"):
               DialogList.Add(sPanelName, new UI.Panels.FinishedPanel());
               break;
            case ("CMD"):
               DialogList.Add(sPanelName, new Panels.CommandConsole());
               break;
            case ("METADATADOCURL"):
               DialogList.Add(sPanelName, new UI.Panels.MetaDataDocUrlPanel());
               break;
            case ("PATCH"):
               DialogList.Add(sPanelName, new UI.Panels.PatchPanel());
               break;
            case ("FIRSTPANEL"):
               DialogList.Add(sPanelName, new UI.Panels.Simple.FirstPanel());
               break;
            case ("WORKERPANEL"):
               DialogList.Add(sPanelName, new UI.Panels.Simple.WorkerPanel());
               break;
            case ("LASTPANEL"):
               DialogList.Add(sPanelName, new UI.Panels.Simple.LastPanel());
               break;
            case ("PACKAGEMANGERPANEL"):
               DialogList.Add(sPanelName, new UI.Panels.PackageManagerPanel());
               break;

         }
         // Newly built panels get the requested level and are marked as not yet shown.
         Panels.BasePanel p;
         if (DialogList.TryGetValue(sPanelName, out p))
         {
            p.DialogLevel = iDialogLevelIndex;
            p.DialogShown = false;
            return p;
         }
         throw new Exception("Error retrieving dialog: " + sPanelName);
      }

      /// <summary>
      /// Keeps an existing value's registry kind when overwriting it. If the value does not exist,
      /// GetValueKind throws and the value is written as a plain string. If the subkey is missing,
      /// OpenSubKey returns null, the write fails, and the outer handler creates the key and
      /// writes; errors from that last attempt propagate.
      /// </summary>
      public static void WriteLocalMachine(string strPath, string sKey, string sValue)
      {
         try
         {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(strPath, true);
            try
            {
               registryKey.SetValue(sKey, sValue, registryKey.GetValueKind(sKey));
            }
            catch
            {
               registryKey.SetValue(sKey, sValue);
            }
         }
         catch
         {
            Registry.LocalMachine.CreateSubKey(strPath).SetValue(sKey, sValue);
         }
      }

      /// <summary>
      /// Returns the value's ToString text, or an empty string when the key or value is missing or
      /// reading fails. Failures are logged, not thrown.
      /// </summary>
      public static string ReadLocalMachine(string strPath, string sKey)
      {
         try
         {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(strPath);
            if (registryKey != null)
            {
               object value = registryKey.GetValue(sKey);
               if (value != null)
               {
                  return value.ToString();
               }
            }
         }
         catch (Exception ex)
         {
            SourceCodeLog.LogMsg("ReadLocalMachine()", "HKLM read error: " + ex.Message);
         }
         return string.Empty;
      }

      /// <summary>
      /// CreateSubKey opens or creates the whole path, so missing parent keys are created; failures
      /// are rethrown wrapped.
      /// </summary>
      public static void WriteClassesRoot(string strPath, string sKey, string sValue)
      {
         try
         {
            Registry.ClassesRoot.CreateSubKey(strPath).SetValue(sKey, sValue);
         }
         catch (Exception ex)
         {
            throw new Exception("HKCR write error:", ex);
         }
      }

      /// <summary>
      /// Deletes the key and all its subkeys only when it exists, so a missing key is not an error;
      /// other failures are wrapped and rethrown.
      /// </summary>
      public static void DeleteClassesRoot(string strPath)
      {
         try
         {
            if (Registry.ClassesRoot.OpenSubKey(strPath) != null)
            {
               Registry.ClassesRoot.DeleteSubKeyTree(strPath);
            }
         }
         catch (Exception ex)
         {
            throw new Exception("HKCR delete error:", ex);
         }
      }

      /// <summary>
      /// Same existence check and wrapping as DeleteClassesRoot, applied under HKLM.
      /// </summary>
      public static void DeleteLocalMachineTree(string strPath)
      {
         try
         {
            if (Registry.LocalMachine.OpenSubKey(strPath) != null)
            {
               Registry.LocalMachine.DeleteSubKeyTree(strPath);
            }
         }
         catch (Exception ex)
         {
            throw new Exception("HKLM delete tree error:", ex);
         }
      }

      /// <summary>
      /// Removes one value. A missing key or value is logged and swallowed rather than thrown.
      /// </summary>
      public static void DeleteLocalMachine(string strPath, string strValue)
      {
         try
         {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(strPath, true);
            registryKey.DeleteValue(strValue);
         }
         catch (Exception ex)
         {
            SourceCodeLog.LogMsg("ReadLocalMachine()", "HKLM delete error: " + ex.Message);
         }
      }

      /// <summary>
      /// Deletes every subkey whose name is not an exact, case-sensitive match in excludeKeys. If
      /// nothing was excluded, the key itself is then removed. Otherwise the key and the excluded
      /// subkeys remain, and all values directly on the key are deleted. Example: subkeys A, B, C
      /// with excludeKeys {B} leave the key and B, with no values on the key; excludeKeys {D}
      /// removes the whole key. A missing key does nothing; other errors are wrapped.
      /// </summary>
      public static void DeleteLocalMachine(string strPath, string[] excludeKeys)
      {
         try
         {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(strPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (registryKey != null)
            {
               bool skipped = false;
               string[] names = registryKey.GetSubKeyNames();
               foreach (string name in names)
               {
                  bool skip = false;
                  foreach (string excludeKey in excludeKeys)
                  {
                     if (name.Equals(excludeKey))
                     {
                        skip = true;
                        break;
                     }
                  }
                  if (!skip)
                  {
                     registryKey.DeleteSubKeyTree(name);
                  }
                  else
                  {
                     skipped = true;
                  }
               }
               if (!skipped)
               {
                  Registry.LocalMachine.DeleteSubKeyTree(strPath);
               }
               else
               {
                  foreach (string valueName in registryKey.GetValueNames())
                  {
                     registryKey.DeleteValue(valueName);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            throw new Exception("HKCR delete error:", ex);
         }
      }

      /// <summary>
      /// Sends a request with the current process credentials and returns true only for status 200.
      /// Error statuses, which HttpWebRequest reports as WebException, connection failures and
      /// malformed URLs all return false.
      /// </summary>
      public static bool validateURL(string sUrl)
      {
         StringBuilder sbResponse = new StringBuilder();
         try
         {
            HttpWebRequest objRequest = WebRequest.Create(sUrl) as HttpWebRequest;
            objRequest.UseDefaultCredentials = true;
            HttpWebResponse objResponse = null;
            try
            {
               objResponse = objRequest.GetResponse() as HttpWebResponse;
            }
            catch (WebException)
            {
               return false;
            }
            if (objResponse.StatusCode == HttpStatusCode.OK)
            {
               return true;
            }
            else
            {
               return false;
            }
         }
         catch
         {
            return false;
         }
      }

      /// <summary>
      /// Runs all three groups of checks: server processes, server services and the devenv process.
      /// </summary>
      public static string CheckRunningProcesses()
      {
         return CheckRunningProcesses(true, true, true);
      }

      /// <summary>
      /// Returns text listing running items: two line breaks before the first entry and one before
      /// each later entry, so it can be appended to a message. An empty string means nothing was
      /// found. bConsole gates the process checks and bServer the service checks, while
      /// bFoundServer keeps the product server to one entry across them. Example: a running server
      /// process plus a running devenv gives two line breaks, "&lt;type&gt; Server", one line
      /// break, then the devenv entry. Each check swallows its own errors.
      /// </summary>
      public static string CheckRunningProcesses(bool bStudio, bool bServer, bool bConsole)
      {
         if (!(bStudio || bServer || bConsole))
         {
            return "";
         }

         string sProcesses = string.Empty;
         bool bFoundServer = false;

         if (bConsole)
         {
            try
            {
               // Either of the two server process names counts; the second is skipped once the
               // first matched.
               if (Process.GetProcessesByName("K2BelbeRaServer", Environment.MachineName).Length != 0 && !bFoundServer)
               {
                  if (string.IsNullOrEmpty(sProcesses))
                  {
                     sProcesses += Environment.NewLine + Environment.NewLine + sProductType + " Server";
                  }
                  else
                  {
                     sProcesses += Environment.NewLine + sProductType + " Server";
                  }
                  bFoundServer = true;
               }
            }
            catch { }

            try
            {
               if (Process.GetProcessesByName("K2HostServer", Environment.MachineName).Length != 0 && !bFoundServer)
               {
                  if (string.IsNullOrEmpty(sProcesses))
                  {
                     sProcesses += Environment.NewLine + Environment.NewLine + sProductType + " Server";
                  }
                  else
                  {
                     sProcesses += Environment.NewLine + sProductType + " Server";
                  }
                  bFoundServer = true;
               }
            }
            catch { }
         }

         if (bServer)
         {
            try
            {
               if (!bFoundServer)
               {
                  if (Services.IsServiceRunning(Environment.MachineName, "K2HostServer"))
                  {
                     if (string.IsNullOrEmpty(sProcesses))
                     {
                        sProcesses += Environment.NewLine + Environment.NewLine + sProductType + " Server";
                     }
                     else
                     {
                        sProcesses += Environment.NewLine + sProductType + " Server";
                     }
                     bFoundServer = true;
                  }
                  else
                  {
                     if (Services.IsServiceRunning(Environment.MachineName, sProductType + " Server"))
                     {
                        if (string.IsNullOrEmpty(sProcesses))
                        {
                           sProcesses += Environment.NewLine + Environment.NewLine + sProductType + " Server";
                        }
                        else
                        {
                           sProcesses += Environment.NewLine + sProductType + " Server";
                        }
                        bFoundServer = true;
                     }
                     else
                     {
                        // Services named after old product names are checked only when no current
                        // one is running. Every running old-name service is listed, since
                        // bFoundServer is not tested inside this loop.
                        foreach (string oldname in ProductConfig.OldNames)
                        {
                           if (Services.IsServiceRunning(Environment.MachineName, oldname + " Server"))
                           {
                              if (string.IsNullOrEmpty(sProcesses))
                              {
                                 sProcesses += Environment.NewLine + Environment.NewLine + oldname + " Server";
                              }
                              else
                              {
                                 sProcesses += Environment.NewLine + oldname + " Server";
                              }
                              bFoundServer = true;
                           }
                        }
                     }
                  }
               }
            }
            catch { }
         }

         if (bStudio)
         {
            // devenv is checked only when that component is selected for installation.
            if (IsSelectedComponent("CALRELIO Studio Designer"))
            {
               try
               {
                  if (Process.GetProcessesByName("devenv", Environment.MachineName).Length != 0)
                  {
                     if (string.IsNullOrEmpty(sProcesses))
                     {
                        sProcesses += Environment.NewLine + Environment.NewLine + "Microsoft Visual Studio";
                     }
                     else
                     {
                        sProcesses += Environment.NewLine + "Microsoft Visual Studio";
                     }
                  }
               }
               catch { }
            }
         }
         return sProcesses;
      }

      /// <summary>
      /// Shows the busy popup unless it is already up, adds a domain through EnsureDomain, and
      /// tests the name and password. A valid pair returns true at once, after an optional success
      /// message. For an invalid pair, an empty or malformed user name gets the invalid-user
      /// message and anything else the invalid-password message; false is returned.
      /// </summary>
      public static bool userIsValid(Form parentForm, bool showSuccess, string sUser, string sPass)
      {
         bool bBusy = false;
         if (Global_Setup.BusyPopupShowing)
            bBusy = true;
         else
            Global_Setup.ShowBusy(parentForm, false);


         sUser = EnsureDomain(parentForm, sUser);

         bool bUserIsValid = true;

         if (!Install.Common.Classes.UserAccounts.IsValidPassword(sUser.Trim(), sPass))
         {
            bUserIsValid = false;
         }
         else
         {
            if (showSuccess)
            {
               MsgBox(parentForm, GetString("WEBSITE_TEST_SUCCEEDED"), MsgBoxType.Success);
            }
            return bUserIsValid;
         }

         //If the user password pair is not valid determine the return value. Checks for both password and domain/user name
         if (string.IsNullOrEmpty(sUser) || !Install.Common.Classes.UserAccounts.IsValidUserName(sUser.Trim()))
         {
            MsgBox(parentForm, GetString("WEBSITE_INVALID_USER"), MsgBoxType.Failure);
         }
         else
         {
            MsgBox(parentForm, GetString("WEBSITE_INVALID_PASS"), MsgBoxType.Failure);
         }
         if (bBusy)
            Global_Setup.ShowBusy(parentForm, false);

         return bUserIsValid;

      }

      public static string EnsureDomain(Form parentForm, string sUser)
      {

         try
         {
            if (!userNameContainsDomainName(sUser.Trim()))
            {
               string domain = Environment.UserDomainName;
               try
               {
                  if(lDomains == null)
                  {
                     lDomains = Network.GetDomainList();
                  }

                  if (lDomains.Count > 1)
                  {
                     Domain selectDomain = new Domain(lDomains);
                     selectDomain.ShowDialog();
                     domain = selectDomain.SelectedDomain;
                  }
                  else
                  {
                     if (lDomains.Count == 1)
                     {
                        domain = lDomains[0];
                     }
                  }

               }
               catch (Exception ex)
               {
                  SourceCodeLog.LogMsg("WebsitePanel", "Could not display domain prompt due to a problem getting the list of domains: " + ex.Message, SourceCodeLog.MSG_ID.ErrorMsg, true);
               }

               sUser = sUser.Trim().Replace("\\", string.Empty);
               //This is required to prevent issues with validation where the AD user account is specified using an email address.
               sUser = sUser.Replace("@", string.Empty);
               sUser = domain + "\\" + sUser;
            }
         }
         catch (Exception ex)
         {
            SourceCodeLog.LogMsg("Global.cs", "Problem encountered when trying to load list of domains: " + ex.Message, SourceCodeLog.MSG_ID.ErrorMsg, true);
         }
         return sUser;
      }

      /// <summary>
      /// Determines if the Username contains the domain name
      /// </summary>
      /// <param name="username">The Username to determine if includes domain</param>
      /// <returns>True if containes, else False</returns>
      public static bool userNameContainsDomainName(string username)
      {
         string[] splitUserString;

         // Split using the @ and see if there is two parts
         if (username.Contains("@"))
         {
            splitUserString = username.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
            return splitUserString.Length == 2 ? true : false;
         }

         // Split using the \ and see if there is two parts
         if (username.Contains("\\"))
         {
            splitUserString = username.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
            return splitUserString.Length == 2 ? true : false;
         }

         // Else no there isnt no domain name
         return false;
      }

      public static bool ReportWebServicesRunning(string sUrl, string user, string pass, out bool bUserAuthorised, out Exception ReportingSvcException)
      {
         SourceCode.Install.Common.Classes.SC_Trace.WriteIndent("Start check Webservices Running");
         string[] userParts = user.Split(new char[] { '\\' });
         string domain = string.Empty;
         if (userParts.Length > 1)
         {
            user = userParts[1];
            domain = userParts[0];
         }

         SourceCode.Install.Common.Classes.SC_Trace.Write("URL: {0}", sUrl);
         SourceCode.Install.Common.Classes.SC_Trace.Write("User: {0}", user);
         SourceCode.Install.Common.Classes.SC_Trace.Write("Domain: {0}", domain);
         SourceCode.Install.Common.Classes.SC_Trace.Write("Current User: {0}", WindowsIdentity.GetCurrent().Name);

         SourceCode.Install.Common.ImpersonationUtil imputil = new SourceCode.Install.Common.ImpersonationUtil();
         bool didImpersonate = imputil.Impersonate(user, pass, domain);

         SourceCode.Install.Common.Classes.SC_Trace.Write("Can impersonate: {0}", didImpersonate);
         
         bool success = false;
         bUserAuthorised = true;
         ReportingSvcException = null;
         
         // Random failure: Try up to 3 times
         for (int i = 0; i < 3; i++)
         {
            SourceCode.Install.Common.Classes.SC_Trace.Write("Try {0}", i);
            try
            {
               SourceCodeLog.LogMsg("ReportWebServicesRunning", "Connecting to : " + sUrl);
               ReportingService2005Sub _svc = new ReportingService2005Sub();
               _svc.UseDefaultCredentials = true;
               SourceCode.Install.Common.Classes.SC_Trace.Write("Current User: {0}", WindowsIdentity.GetCurrent().Name);
               _svc.Url = sUrl;
               _svc.ListChildren("/", true);

               SourceCodeLog.LogMsg("ReportWebServicesRunning", "Connection successful");
               success = true;
            }
            catch (System.Security.Authentication.AuthenticationException ex)
            {
               // An AuthenticationException marks the user unauthorised. This catch has no
               // continue, so control falls through to the break below and the call is not
               // retried.
               SourceCode.Install.Common.Classes.SC_Trace.Write(ex.ToString());
               ReportingSvcException = ex;
               success = false;
               bUserAuthorised = false;
               SourceCodeLog.LogMsg("Report WebService connect error: ", ex.Message);
            }
            catch (Exception ex)
            {
               SourceCode.Install.Common.Classes.SC_Trace.Write(ex.ToString());
               ReportingSvcException = ex;
               // A message containing "401" or the user name marks the user unauthorised and stops
               // the loop; any other error is retried. Example: three timeouts return false with
               // bUserAuthorised still true and the third exception reported.
               if (ex.Message.Contains("401") ||
                  (ex.Message.ToLower().Contains(user.ToLower()) && !string.IsNullOrEmpty(user)))
               {
                  bUserAuthorised = false;
                  success = false;
                  SourceCodeLog.LogMsg("Report WebService connect error: ", ex.Message);
                  break;
               }
               else
               {
                  SourceCodeLog.LogMsg("Report WebService connect error: ", ex.Message);
                  // let the next loop try again
               }
               continue;
            }
            // Reached after a successful call or an AuthenticationException; it ends the retry
            // loop.
            break;
         }
         if(didImpersonate)
         {
            SourceCode.Install.Common.Classes.SC_Trace.Write("Unimpersonate user: {0}", user);
            imputil.UnImpersonate();
            SourceCode.Install.Common.Classes.SC_Trace.Write("Current User: {0}", WindowsIdentity.GetCurrent().Name);
         }
         SourceCode.Install.Common.Classes.SC_Trace.WriteUnindent("End check Webservices Running");

         return success;
      }

      /// <summary>
      /// Checks the version.
      /// </summary>
      /// <param name="leftVersion">The left version.</param>
      /// <param name="rightVersion">The right version.</param>
      public static int CheckVersion(string leftVersion, string rightVersion)
      {
         // Returns the result of Dependency.ValidateVersion unchanged.
         return Dependency.ValidateVersion(leftVersion, rightVersion);
      }

      /// <summary>
      /// Scans the database for all databases having the configured prefixes and synchronizes them with the names passed
      /// in the silent file, since the action plan builder uses the names passed in to it
      /// </summary>
      public static void syncDbs()
      {
         // Re-reads each aDBs entry's connection from the variable named in element 5. It
         // publishes the parsed database name to the variable named in element 3 and refreshes
         // elements 0 to 2 with the name, connection string and master connection string.
         for (int i = 0; i < aDBs.Count; i++)
         {
            ArrayList l = (ArrayList)aDBs[i];
            string[] sDBscripts = ((string[])l[0]);

            DatabaseFunctions.DBConnection conn = DatabaseFunctions.GetDBConnectionInfo(Config.GetVariable(sDBscripts[5]));
            Config.SetVariable(sDBscripts[3], conn.DatabaseName);
            sDBscripts[0] = conn.DatabaseName;
            sDBscripts[1] = conn.ConnectionString;
            sDBscripts[2] = conn.MasterConnectionString;
            l[0] = sDBscripts;
            aDBs[i] = l;
         }

         // For multi-database structures, each database's runtime connection details are copied
         // into its name, server and connection string tokens, and every alternative connection
         // receives the same main values.
         if (ProductConfig.DataStructureType != StructureType.SingleDb)
         {
            SC_Trace.Write("Set alternative connection strings");
            foreach (CfgDatabaseInfo dbInfo in ProductConfig.DataModel.DataStructures[ProductConfig.DataStructureType].Databases)
            {
               SC_Trace.Write("Setting: {0}", dbInfo.Name);

               Config.SetVariable(dbInfo.MainConnection.DbNameToken, dbInfo.MainConnection.RuntimeDbInfo.DatabaseName);
               Config.SetVariable(dbInfo.MainConnection.ServerToken, dbInfo.MainConnection.RuntimeDbInfo.Server);
               Config.SetVariable(dbInfo.MainConnection.ConnectionStringToken, dbInfo.MainConnection.RuntimeDbInfo.ConnectionString);

               foreach (string altKey in dbInfo.AltConnections.Keys)
               {
                  // Because we actually use the real database we need to use the main connection string as well
                  CfgAltConnectionInfo info = dbInfo.AltConnections[altKey];
                  Config.SetVariable(info.DbNameToken, dbInfo.MainConnection.RuntimeDbInfo.DatabaseName);
                  Config.SetVariable(info.ServerToken, dbInfo.MainConnection.RuntimeDbInfo.Server);
                  Config.SetVariable(info.ConnectionStringToken, dbInfo.MainConnection.RuntimeDbInfo.ConnectionString);
               }
            }
         }
      }

      /// <summary>
      /// Since the Upgrade List no longer bootilegs silent input for the DB names,
      /// this function is necessary to initialize the DB names from the Database
      /// </summary>
      public static void SetALLDBs()
      {
         // Builds the database list first when it is empty. For each database, a connection is
         // derived by replacing "master" in the structure's connection string with the runtime
         // database name. That name then gets the configured prefix and postfix applied, and the
         // result is written back into the runtime info and its tokens. sDbConnectionString ends
         // up holding the master connection string of the last database processed.
         if (aDBs.Count == 0)
         {
            Config.GetDbListEx();
         }

         CfgDataStructure dataStructure = ProductConfig.DataModel.DataStructures[ProductConfig.DataStructureType];
         foreach (CfgDatabaseInfo dbInfo in dataStructure.Databases)
         {
            DatabaseFunctions.DBConnection conn = DatabaseFunctions.GetDBConnectionInfo(dataStructure.ConnectionString.Replace("master", dbInfo.MainConnection.RuntimeDbInfo.DatabaseName));

            string sPrefix = Config.GetVariable("[DBPREFIX]");
            // [SETPREFIX] becomes "false" only when both it and [DBPREFIX] are empty; otherwise it
            // is set to "true".
            if (Config.GetVariable("[SETPREFIX]").Equals(string.Empty) && sPrefix.Equals(string.Empty))
            {
               Config.SetVariable("[SETPREFIX]", "false");
            }
            else
            {
               Config.SetVariable("[SETPREFIX]", "true");
            }
            // Now set the db name

            if (Convert.ToBoolean(Config.GetVariable("[SETPREFIX]")) && !conn.DatabaseName.ToLower().StartsWith(sPrefix.ToLower()))
            {
               // The prefix test ignores case. Example: prefix "Dev_" turns "HostServer" into
               // "Dev_HostServer" and leaves "dev_HostServer" as is; with the flag off, a leading
               // prefix is cut off instead.
               conn.DatabaseName = sPrefix + conn.DatabaseName;
            }
            else
            {
               if (!Convert.ToBoolean(Config.GetVariable("[SETPREFIX]")) && conn.DatabaseName.ToLower().StartsWith(sPrefix.ToLower()))
               {
                  conn.DatabaseName = conn.DatabaseName.Substring(sPrefix.Length);
               }
            }
            string sPostfix = Config.GetVariable("[DBPOSTFIX]");
            if (Config.GetVariable("[SETPREFIX]").Equals(string.Empty) && sPrefix.Equals(string.Empty))
            {
               Config.SetVariable("[SETPOSTFIX]", "false");
            }
            else
            {
               Config.SetVariable("[SETPOSTFIX]", "true");
            }
            // The postfix follows the same rule at the end of the name. Example: postfix "_Test"
            // turns "HostServer" into "HostServer_Test", and with the flag off "HostServer_Test"
            // becomes "HostServer".
            if (Convert.ToBoolean(Config.GetVariable("[SETPOSTFIX]")) && !conn.DatabaseName.ToLower().EndsWith(sPostfix.ToLower()))
            {
               conn.DatabaseName = conn.DatabaseName + sPostfix;
            }
            else
            {
               if (!Convert.ToBoolean(Config.GetVariable("[SETPOSTFIX]")) && conn.DatabaseName.ToLower().EndsWith(sPostfix.ToLower()))
               {
                  conn.DatabaseName = conn.DatabaseName.Substring(0, conn.DatabaseName.Length - sPostfix.Length);
               }
            }

            // Rebuilds the connection from the final name, so the connection string, master
            // connection string and server all agree with it.
            conn = DatabaseFunctions.GetDBConnectionInfo(dataStructure.ConnectionString.Replace("master", conn.DatabaseName));
            sDbConnectionString = conn.MasterConnectionString;
            dbInfo.MainConnection.RuntimeDbInfo = conn;
            Config.SetVariable(dbInfo.MainConnection.DbNameToken, conn.DatabaseName);
            Config.SetVariable(dbInfo.MainConnection.ConnectionStringToken, conn.ConnectionString);
            Config.SetVariable(dbInfo.MainConnection.ServerToken, conn.Server);
         }
      }

      /// <summary>
      /// Passes straight through, with caching chosen by the caller and without the silent-mode
      /// check of the overload below.
      /// </summary>
      public static void LogMsg(string sSource, string sMsg, SourceCodeLog.MSG_ID iType, bool bCached)
      {
         SourceCodeLog.LogMsg(sSource, sMsg, iType, bCached);
      }

      /// <summary>
      /// Initialize must have run first, because ScenarioHandler is dereferenced here.
      /// </summary>
      public static void LogMsg(string sSource, string sMsg, SourceCodeLog.MSG_ID iType)
      {
         // In silent mode with error level 0, these messages are suppressed.
         if (ScenarioHandler.AppArgs != null && ScenarioHandler.AppArgs.Switches.ContainsKey(AdditionalSwitch.Silent))
         {
            if (SourceCodeLog.iErrorLevel == 0)
            {
               return;
            }
         }
         SourceCodeLog.LogMsg(sSource, sMsg, iType);
      }

      /// <summary>
      /// Matching is exact and case-sensitive. "11" and "ENTERPRISE" both select Enterprise; any
      /// other string, including lower-case names, leaves liccenseType unchanged.
      /// </summary>
      public static void SetLicenseType(string sProdType)
      {
         switch (sProdType)
         {
            case ("11"):
            case ("ENTERPRISE"):
               Global.liccenseType = Global.LICENSETYPE.Enterprise; break;
            case ("TEAM"):
               Global.liccenseType = Global.LICENSETYPE.Team; break;
            case ("STANDARD"):
               Global.liccenseType = Global.LICENSETYPE.Standard; break;
            case ("EVALUATION"):
               Global.liccenseType = Global.LICENSETYPE.Evaluation; break;
            case ("PARTNER"):
               Global.liccenseType = Global.LICENSETYPE.Partner; break;
         }
      }

      /// <summary>
      /// Reads the license keys stored for this machine from the database and sets the license variables
      /// </summary>
      public static void GetLicenseKey()
      {
         // Queries LicenseKeys rows whose MachineCode matches this machine's key, ignoring case,
         // from the [HOSTSERVERCONNECTIONSTRING] database through a parameter. Connection and
         // query failures are swallowed, leaving the list empty and no variable set. Rows are then
         // validated in order and the first valid one wins. A row with empty license data is
         // checked as a key for sProductType; other rows are checked as a saved license, with text
         // and data as user and password.
         SC_Trace.WriteIndent("Retrieving license key...");
         try
         {
            string machineKey = new Install.Licensing.Licensing(LicenseFolderPath).MachineKey;
            string query = "SELECT [LicenseID], [LicenseKey], [LicenseText], [MachineCode], [LicenseData]  FROM [LicenseKeys] WHERE UPPER([MachineCode]) = UPPER(@MachineCode)";
            string connectionString = Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            string licenseId;
            string licenseKey = string.Empty;
            string licenseText;
            string machineCode = string.Empty;
            string licenseData;
            List<string[]> licenses = new List<string[]>();
            SC_Trace.Write("Querying license key from database.");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
               try
               {
                  connection.Open();
                  SqlCommand command = connection.CreateCommand();
                  command.Connection = connection;
                  try
                  {
                     command.CommandText = query;
                     // AddWithValue with a null value leaves the parameter unsupplied, so a null
                     // machine key is sent as an empty string, which matches only empty machine
                     // codes.
                     command.Parameters.AddWithValue("@MachineCode", (object)machineKey ?? string.Empty);
                     SqlDataReader reader = command.ExecuteReader();
                     int count = 0;
                     while (reader.Read())
                     {
                        licenseId = reader[0].ToString();
                        licenseKey = reader[1].ToString();
                        licenseText = reader[2].ToString();
                        machineCode = reader[3].ToString();
                        licenseData = reader[4].ToString();
                        licenses.Add(new string[] { licenseId, licenseKey, licenseText, machineCode, licenseData });
                        count++;
                     }
                     if (count > 0)
                     {
                        SourceCodeLog.LogMsg("GetLicenseKey", "License Keys found: " + count);
                     }
                     else
                     {
                        licenseKey = string.Empty;
                        SourceCodeLog.LogMsg("GetLicenseKey", "No License Keys found ");
                     }
                     bLoadedLicenseKeyFromDB = true;
                  }
                  catch (Exception ex)
                  {
                     SourceCodeLog.LogMsg("GetLicenseKey", "Unable to retrieve LicenseKey: " + ex.Message);
                  }
                  finally
                  {
                     command.Dispose();
                     connection.Close();
                     // Waits half a second after closing the connection before the rows are
                     // validated.
                     Thread.Sleep(500);
                  }
               }
               catch
               {
               }
            }
            SC_Trace.Write("Finished querying license key from database.");

            Install.Licensing.Licensing licensing = new Install.Licensing.Licensing(LicenseFolderPath);
            bool licenseFound = false;
            foreach (string[] license in licenses)
            {
               licenseId = license[0];
               licenseKey = license[1];
               licenseText = license[2];
               machineCode = license[3];
               licenseData = license[4];
               SC_Trace.Write("License ID: " + licenseId);
               SC_Trace.Write("sLisenceText: " + licenseText);
               SC_Trace.Write("sMacnineCode: " + machineCode);
               // Cleared for every row examined, so when rows exist but none is valid, [LICENSEID]
               // ends up empty.
               Config.SetVariable("[LICENSEID]", string.Empty);
               // Rows without license data carry only a key, which must validate for sProductType.
               // On success the ID goes to [FORMS_LICENSEID] and [RUNTIME_LICENSEID] when
               // SmartFormsLicense is set, or to [LICENSEID] otherwise.
               if (string.IsNullOrEmpty(licenseData.Trim()))
               {
                  licensing.LicenseKey = licenseKey;
                  if (!licensing.ValidPearlLicense(sProductType))
                  {
                     continue;
                  }
                  SC_Trace.Write("License Key valid");
                  if (ProductConfig.SmartFormsLicense)
                  {
                     Config.SetVariable("[FORMS_LICENSEID]", licenseId);
                     Config.SetVariable("[RUNTIME_LICENSEID]", licenseId);
                  }
                  else
                  {
                     Config.SetVariable("[LICENSEID]", licenseId);
                  }
                  licenseFound = true;
                  break;
               }
               // Rows with data are checked as a saved license, using the text as user and the
               // data as password. A valid one sets [LICENSEDATA], [LICENSEUSER] and [LICENSEID]
               // whatever the license kind.
               licensing.User = licenseText;
               licensing.Password = licenseData;
               licensing.LicenseKey = licenseKey;
               if (licensing.ValidSavedPointLicense())
               {
                  Config.SetVariable("[LICENSEDATA]", licenseData);
                  Config.SetVariable("[LICENSEUSER]", licenseText);
                  Config.SetVariable("[LICENSEID]", licenseId);
                  licenseFound = true;
                  break;
               }
            }
            // licenseKey and machineCode still hold the winning row's values, because the loop
            // breaks on that row. They go to the forms variables or the main ones depending on
            // ProductConfig.SmartFormsLicense.
            if (licenseFound)
            {
               if (ProductConfig.SmartFormsLicense)
               {
                  Config.SetVariable("[FORMS_LICENSEKEY]", licenseKey);
                  Config.SetVariable("[FORMS_MACHINEKEY]", machineCode);
               }
               else
               {
                  Config.SetVariable("[LICENSEKEY]", licenseKey);
                  Config.SetVariable("[MACHINEKEY]", machineCode);
               }
            }
         }
         catch
         {
         }
         SC_Trace.WriteUnindent("Finished retrieving license key.");
      }

      /// <summary>
      /// Only warns, and only when reboot operations are pending, unless the product config skips
      /// the check or AutoUI is set. Setup continues either way.
      /// </summary>
      public static void ShowRestartMessage()
      {
         Install.Common.Classes.SC_Trace.WriteIndent("Start ShowRestartMessage");
         if (SystemConfiguration.pendingRebootOperations.Count > 0)
         {
            Install.Common.Classes.SC_Trace.Write("System reboot required");
            if (!ProductConfig.SkipRebootCheck && !AutoUI)
            {
               Global.MsgBox(null, "Restart Pending", "Warning: This computer is scheduled to restart soon. It is strongly recommended to restart the computer before proceeding with this installation.", MessageBoxButtons.OK, MsgBoxType.Warning);

            }
         }
      }

      /// <summary>
      /// Returns false only when Setup\DisallowedVersion.xml under InstallDir contains a Version
      /// element, at any depth, whose text equals ProductConfig.Version exactly. A missing file or
      /// any read error allows the version.
      /// </summary>
      public static bool IsVersionAllowed()
      {
         try
         {
            string filename = Path.Combine(Global.ProductConfig.InstallDir, @"Setup\DisallowedVersion.xml");
            SC_Trace.Write("Looking for file at: {0}", filename);
            if (File.Exists(filename))
            {
               XmlDocument doc = new XmlDocument();
               doc.Load(filename);
               foreach (XmlNode node in doc.SelectNodes("//Version"))
               {
                  if (node.InnerText.Equals(ProductConfig.Version))
                  {
                     SC_Trace.Write("Found current version on");
                     return false;
                  }
               }
            }
            else
            {
               SC_Trace.Write("File does not exist.");
            }
         }
         catch (Exception ex)
         {
            SC_Trace.Write("Could not determine allowed version from file: {0}", ex.ToString());
         }
         return true;
      }

      /// <summary>
      /// Reads the stored version with a query suited to whether the database is schematized, then
      /// compares it exactly with each entry of ProductConfig.DisallowedDBVersionNode. A match sets
      /// the result to false and nothing resets it. An empty version never matches, and any
      /// exception yields true.
      /// </summary>
      public static bool IsDBVersionAllowed(string connectionString)
      {
         SC_Trace.Write("Determining if current version can upgrade from 4.6.7 RC");
         bool isAllowed = true;
         try
         {
            foreach (CfgDatabaseInfo dbInfo in ProductConfig.DataModel.DataStructures[ProductConfig.DataStructureType].Databases)
            {
               string SQLCommand = "SELECT Value FROM [HostServer].[HostServerSetting] WHERE Name='Version'";

               if (!Config.Schematized(connectionString))
               {
                  SQLCommand = "SELECT [Value] FROM [_Setting] WHERE Name='Version'";
               }

               string version = DBQuery.RunQuery(SQLCommand, connectionString, true).FirstResult;

               foreach (string str in ProductConfig.DisallowedDBVersionNode)
               {
                  if (!string.IsNullOrEmpty(version) && version.Equals(str))
                  {
                     SC_Trace.Write("The detected version " + version + "can not upgrade from 4.6.7 RC");
                     isAllowed = false;
                  }
               }
            }

         }
         catch (Exception ex)
         {
            SC_Trace.Write("The following error occurred when attempting to determine if the current installation can upgrade from 4.6.7 RC: " + ex);
            isAllowed = true;
         }
         return isAllowed;
      }

      /// <summary>
      /// Determine which hosts need to be preserved by searching to see if the two hosts exist in the same host server folder.
      /// Any host that expected the Host Server to be in the same folder will match any other host that is expected to be in the same folder
      /// 
      /// Host Servers that are to be upgraded in place are added to the list without checks.
      /// </summary>
      public static List<Dictionary<string, string>> GetHostServerConfigConnectionStringsToPreserve()
      {
         // Collects host server connection strings to carry over. This happens only when the
         // SERVER component is present or a package component's display name matches the installed
         // host server component, ignoring case. Names in a block list are skipped so they get
         // written fresh. Each kept entry is a dictionary with "name", "connectionString" and
         // "providerName"; on error, the entries gathered so far are returned.
         SC_Trace.WriteIndent("Start GetPreservedConnectionStrings");
         List<Dictionary<string, string>> lookup = new List<Dictionary<string, string>>();

         // KSP-2728 skip check for install cause preserve, manaully configured connection strings that are in an ok place can also get pushed out by Installer.
         if (Global.ProductConfig.GetComponent("SERVER").ComponentPresent || 
            (InstallPackageComponents != null && InstallPackageComponents.Any(comp => comp.DisplayName.EqualsIgnoreCase(VersionData.InstalledRelease.Products[ProductType.belbera].Components[ComponentType.HostServer].Name))))
         {
            SC_Trace.WriteIndent("Preserving....");

            // Connection names listed here are always left out of the preserved set; later steps
            // add more names according to which settings changed.
            List<string> alwaysReplaceConnectionStringNames = new List<string>
            {
               "LocalSqlServer",
               "CategoryDB",
               "DependencyDB",
               "EnvironmentDB",
               "EventBusDB",
               "EventBusSchedulerDB",
               "HostserverDB"
               ,"WorkflowServerDB"
               ,"LogServerDB"
               ,"SmartBoxDB"
               ,"SmartBrokerDB"
               ,"SQLUMDB"
               ,"WebDesignerDB"
               ,"WebWorkflowDB"
               ,"WorkspaceDB"
            };

            //HostServer and WorkflowServer connection strings need to be fixed
            // If the lB HostServerName value is changed, replace the HostServer and WorkflowServer cob connection strings
            if (bLBHostServerNameChanged)
            {
               SC_Trace.Write("LBHOSTSERVERNAME variable changed, do not preserve HostServer and WorkflowServer connection strings.");
               alwaysReplaceConnectionStringNames.Add("HostServer");
               alwaysReplaceConnectionStringNames.Add("WorkflowServer");
            }

            // Mail connection names are keyed by the notification address, so a change in the
            // smart actions or SMTP settings blocks both the keyed and the unkeyed names.
            string notfiyUser = Config.GetVariable("[NOTIFYEMAIL]");
            if (Config.GetBoolVariable("[SMARTACTIONSCHANGED]"))
            {
               alwaysReplaceConnectionStringNames.Add("SourceCode.MessageBus.Ews.ExchangeWebServicesDestination:" + notfiyUser);
               alwaysReplaceConnectionStringNames.Add("SourceCode.MessageBus.Ews.ExchangeWebServicesDestination");
               alwaysReplaceConnectionStringNames.Add("SourceCode.MessageBus.Ews.ExchangeWebServicesConnection:" + notfiyUser);
            }

            if (Config.GetBoolVariable("[SMTPCHANGED]"))
            {
               alwaysReplaceConnectionStringNames.Add("SourceCode.Net.Mail.SmtpConnection:" + notfiyUser);
               alwaysReplaceConnectionStringNames.Add("SourceCode.Net.Mail.SmtpConnection");

            }

            if (!Config.VariableEmpty("[OLDNOTIFYEMAIL]"))
            {
               string oldnotfiyUser = Config.GetVariable("[OLDNOTIFYEMAIL]");
               SC_Trace.Write("Potential old connection found to update.");
               // When the address changed, each blocked name containing the new address is added
               // again with the old address. Example: new "a@x", old "b@x" and [SMTPCHANGED] set
               // add "SourceCode.Net.Mail.SmtpConnection:b@x" alongside the ":a@x" name.
               if (!Config.VariableEquals("[OLDNOTIFYEMAIL]", notfiyUser))
               {
                  SC_Trace.Write("ID does not match, replacing connections for {0} with {1}", oldnotfiyUser, notfiyUser);
                  List<string> newStrings = new List<string>();
                  foreach (string str in alwaysReplaceConnectionStringNames)
                  { 
                     if(str.Contains(notfiyUser))
                     {
                        newStrings.Add(str.Replace(notfiyUser, oldnotfiyUser));
                     }
                  }
                  alwaysReplaceConnectionStringNames.AddRange(newStrings);
               }
               else
               {
                  SC_Trace.Write("ID match, updating");
               }
            }
            else
            {
               SC_Trace.Write("No old connection found to update.");
            }


            SC_Trace.Write("There are {0} blocked connection names", alwaysReplaceConnectionStringNames.Count);
            try
            {
               // The host server config is looked for under the product's install directory first,
               // then under the default install directory. If neither has one, nothing is
               // preserved.
               string hostServerConfigFile = DefaultFolderPaths.GetHostServerConfig(Global.ProductConfig.InstallDir);
               if(string.IsNullOrEmpty(hostServerConfigFile))
               {
                  // look if there is a host server installed somewhere
                  hostServerConfigFile = DefaultFolderPaths.GetHostServerConfig(DefaultFolderPaths.InstallDir);
               }
               if (!string.IsNullOrEmpty(hostServerConfigFile))
               {
                  ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                  map.ExeConfigFilename = hostServerConfigFile;
                  // Opens the file as an executable's configuration, so the connectionStrings
                  // section can be read through the standard configuration API.
                  Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                  
                  ConnectionStringsSection connectionStrings = config.GetSection(@"connectionStrings") as ConnectionStringsSection;
                  foreach (ConnectionStringSettings connectionStr in connectionStrings.ConnectionStrings)
                  {
                     // Contains is exact and case-sensitive, so a name that differs only in case
                     // is preserved.
                     if (alwaysReplaceConnectionStringNames.Contains(connectionStr.Name))
                     {
                        SC_Trace.Write("Skipping connection: {0}, connection string name flagged to always overwrite", connectionStr.Name);
                        continue;
                     }
                     Dictionary<string, string> dictionary = new Dictionary<string, string>();
                     dictionary.Add("name", connectionStr.Name);
                     dictionary.Add("connectionString", connectionStr.ConnectionString);
                     dictionary.Add("providerName", connectionStr.ProviderName);
                     lookup.Add(dictionary);
                     SC_Trace.Write("Preserve connection: {0}", connectionStr.Name);
                  }
               }
            }
            catch (Exception ex)
            {
               SC_Trace.Write("Excption trying to preserve connection string: {0}", ex.ToString());
            }
         }
         else
         {
            SC_Trace.Write("Connection Strings will not be preserved.");
         }
         SC_Trace.WriteUnindent("End GetPreservedConnectionStrings");
         return lookup;
      }

      /// <summary>
      /// Determines if any of the provided components is present on the system
      /// </summary>
      /// <param name="componentNames">The component names (GUIDs) to check for. Multiple allowed</param>
      /// <returns>True if at least one of the components is present on this system, else false</returns>
      public static bool AnyComponentPresent(params string[] componentNames)
      {
         // Checks the given components in order and stops at the first one present; with no
         // arguments it returns false.
         SC_Trace.Write("Check if any of multiple components is present");
         foreach (string component in componentNames)
         {
            SC_Trace.Write("Check {0}", component);
            if (ProductConfig.GetComponent(component).ComponentPresent)
            {
               SC_Trace.Write("Component found.");
               return true;
            }
         }
         SC_Trace.Write("None of the supplied components are present on the system");
         return false;
      }

      /// <summary>
      /// Updates the global configuration variable collection based on the materials to be installed
      /// </summary>
      internal static void UpdateComponentVariables(VariableCollection variableCollection)
      {
         // Merges package variables once per distinct product. The first component seen for a
         // product decides which package's variables are applied, and later packages of the same
         // product are skipped. Example: components from packages P1 and P2, both for product X,
         // apply only P1's variables.
         List<string> products = new List<string>();
         foreach (Component comp in InstallPackageComponents)
         {
            if(!products.Contains(comp.Package.Product))
            {
               SC_Trace.Write("Update package variables: {0}", comp.Package.Name);
               products.Add(comp.Package.Product);
               comp.Package.UpdateVariables(variableCollection);
            }
         }
         SC_Trace.Write("Updated variables.");
      }
   }
}
