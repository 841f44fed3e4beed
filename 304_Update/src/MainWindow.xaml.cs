/*
 * Drives a WPF updater window. On load, a worker thread scans the package directory, checks which
 * components are already installed, flags them for update, and builds the package panels. Pressing
 * the main button checks backup history, database reachability, SQL server roles and compatibility
 * level. It then copies install variables from the host database into the variable store and runs
 * the patch sequence on a worker thread, which marshals each package's Execute back to the UI
 * thread. Static caches of install results and required variables, filled by the scan, feed the
 * lazy IsDbConnectionRequired flag, so Load clears that flag once the scan ends. After completion
 * the same button closes the window.
 */
namespace Update {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.Data.SqlClient;
  using System.Diagnostics;
  using System.Linq;
  using System.Security.Cryptography.X509Certificates;
  using System.Text.RegularExpressions;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Threading;

  using SourceCode.Install;
  using SourceCode.Install.IO;
  using SourceCode.Install.Logging;
  using SourceCode.Install.Package;
  using SourceCode.Install.Package.Components;
  using SourceCode.Install.Package.Factories;
  using SourceCode.Install.Package.Targets;
  using SourceCode.Install.Runtime;
  using SourceCode.Install.SQL;
  using SourceCode.Install.VariableStore;
  using SourceCode.Install.Windows;
  using SourceCode.Install.Windows.InstallChecking;

  using Component = SourceCode.Install.Package.Components.Component;
  using VariableHelper = SourceCode.Install.Package.VariableHelper;

  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, INotifyPropertyChanged {
    /// <summary>
    /// Default target is the local server with Windows authentication; Load replaces it when a host
    /// server connection string is discovered, and the connection editor replaces it after a
    /// successful test.
    /// </summary>
    private string _connectionString = "Data Source=localhost;Initial Catalog=CALRELIO;Integrated Security=True";
    /// <summary>
    /// Set to true at the end of RunPatches; from then on the main button closes the window instead
    /// of starting another run.
    /// </summary>
    private bool _complete = false;
    /// <summary>
    /// Filled by HasBackup and read by Button_Click, which is why HasBackup is evaluated before the
    /// message box in the same condition.
    /// </summary>
    private string _backupMessage;

    /// <summary>
    /// Set by Load on the worker thread and later read by Button_Click to ask whether a service
    /// account password is needed.
    /// </summary>
    private List<InstallPackage> _packages;

    public MainWindow() {
      // The count includes this process, so more than one match means another copy of the
      // executable is running.
      if (Process.GetProcessesByName("update").Length > 1) {
        _ = MessageBox.Show(
            "Another instance of Update.exe is already running.",
            "Launch terminated",
            MessageBoxButton.OK, MessageBoxImage.Exclamation);

        // Close is called before InitializeComponent, so a duplicate instance never builds its
        // visual tree.
        this.Close();
        return;
      }

      this.InitializeComponent();
      this.VersionLabel.Content = VersionData.ThisRelease.DisplayName;
    }

    /// <summary>
    /// Setting this raises change notifications for DatabaseText and DbIcon, so bound controls
    /// re-read them and re-test the new connection.
    /// </summary>
    private string ConnectionString {
      get => _connectionString;
      set {
        _connectionString = value;
        OnPropertyChanged("DatabaseText");
        OnPropertyChanged("DbIcon");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string StatusText { get; set; }

    /// <summary>
    /// Each read calls TestDbConnection, which queries the database, so every binding refresh costs
    /// a round trip. The Info icon means no database is needed rather than an error.
    /// </summary>
    public string DbIcon {
      get {
        if (IsDbConnectionRequired is false) {
          return Status.GetIconForStatus(Status.Flag.Info);
        }
        return TestDbConnection(ConnectionString)
            ? Status.GetIconForStatus(Status.Flag.Success)
            : Status.GetIconForStatus(Status.Flag.Error);
      }
    }

    /// <summary>
    /// Produces "server:catalog" when the connection works. Underscores in the catalog are doubled
    /// because WPF content controls treat a single underscore as an access-key marker. For example,
    /// catalog MY_DB on server SQL1 gives "SQL1:MY__DB", which displays as "SQL1:MY_DB".
    /// </summary>
    public string DatabaseText {
      get {
        if (IsDbConnectionRequired is false) {
          return "Not required.";
        }

        if (TestDbConnection(ConnectionString)) {
          var connection = DBQuery.GetConnectionStringBuilder(ConnectionString);
          connection.InitialCatalog =
            connection.InitialCatalog.Contains("_")
              ? connection.InitialCatalog.Replace("_", "__")
              : connection.InitialCatalog;

          return $"{connection.DataSource}:{connection.InitialCatalog}";
        }
        return "Unable to discover";
      }
    }

    /// <summary>
    /// Lazily computed from InstalledCache and RequiredVariables and then cached in a static
    /// nullable. A read before the component scan finishes would cache a result from incomplete
    /// data, so Load sets the backing field back to null afterwards.
    /// </summary>
    internal static bool IsDbConnectionRequired {
      get {
        if (_dbConnectionRequired.HasValue) {
          return _dbConnectionRequired.GetValueOrDefault();
        }

        _dbConnectionRequired = DetermineIfDbConnectionIsRequired();
        return _dbConnectionRequired.Value;
      }
    }

    /// <summary>
    /// Reports the most recently finished target, taken as the last entry of
    /// ProgressCounter.InstalledTargets.
    /// </summary>
    private void TargetCompleted(object obj, EventArgs e) {
      this.UpdateStatus(
          "Processed: " + GetTargetDisplayName(
              ProgressCounter.InstalledTargets.Last().ID));
    }

    private void TargetStarted(object obj, EventArgs e) {
      this.UpdateStatus(
              "Processing: " + GetTargetDisplayName(
                      ProgressCounter.CurrentTarget.ID));
    }

    /// <summary>
    /// The message argument arrives in the sender slot and is appended after the target's display
    /// name.
    /// </summary>
    private void TargetProgress(object message, EventArgs e) {
      this.UpdateStatus(GetTargetDisplayName(ProgressCounter.CurrentTarget.ID) + ":" + message);
    }

    /// <summary>
    /// Reads the host server database name from the stored variables and asks sys.databases for its
    /// compatibility level. The update is blocked only when a name was found and the level is
    /// non-zero and below 120. Level 110 stops the run, while 120 or 130 pass. A null query result
    /// converts to 0 and is let through.
    /// </summary>
    private bool CheckCompatibility() {
      if (IsDbConnectionRequired is false) {
        return true;
      }

      var hostServerDbName = VariableHelper.GetVariableFromDb("[HOSTSERVERDBNAME]", this.ConnectionString);
      var sqlLevel = Convert.ToInt32(DBQuery.RunQuery(
              "SELECT compatibility_level FROM sys.databases WHERE name=@name",
              this.ConnectionString, 5, true, CommandType.Text,
              new SqlParameter("@name", hostServerDbName ?? string.Empty)).FirstResult);
      Log.Write("Detected SQL compatibility level: {0}", sqlLevel);
      if (!string.IsNullOrEmpty(hostServerDbName) && sqlLevel != 0 && sqlLevel < 120) {
        _ = MessageBox.Show(
                $"The database {hostServerDbName} is running in compatibility mode with an unsupported level {sqlLevel}. "
                + "You must change the compatibility level to at least SQL Server 2012 (110) before proceeding.",
                "Compatibility mode",
                MessageBoxButton.OK,
                MessageBoxImage.Hand);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Formats a target ID for the status line. Names ending in .sql are returned unchanged. A
    /// .kspx path is reduced to its last backslash segment, so "Forms\\Main.kspx" gives
    /// "Main.kspx". A name with no backslash and no underscore is split before each capital that is
    /// not the first character: "ConfigureService" becomes "Configure Service", and "SQLServer"
    /// becomes "S Q L Server". Anything else is returned as is.
    /// </summary>
    private static string GetTargetDisplayName(string targetName) {
      if (targetName.EndsWith(".sql")) {
        return targetName;
      }

      var message = string.Empty;
      if (targetName.Contains(".kspx")) {
        message = targetName.Split('\\').Last();
      } else if (!targetName.Contains("\\") && !targetName.Contains("_")) {
        foreach (string part in Regex.Split(targetName, @"(?<!^)(?=[A-Z])")) {
          message += part;
          if (!part.EndsWith(" ")) {
            message += " ";
          }
        }
      } else {
        message = targetName;
      }

      // Trim removes the space appended after the last camel-case part.
      return message.Trim();
    }

    /// <summary>
    /// Runs an empty action synchronously at Background priority. Every queued item of higher
    /// priority, including input, rendering and other threads' Dispatcher.Invoke calls, is
    /// processed first, which keeps the window responsive inside busy-wait loops.
    /// </summary>
    public static void DoEvents() =>
      Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));

    /// <summary>
    /// The backup prompt appears only while the button reads "Update". Answering No aborts before
    /// any check runs. Later steps run in a fixed order: reachability, server roles, variable
    /// loading, then the optional service account password. Each can stop the run before the UI is
    /// locked.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e) {
      if (!HasBackup() && GoButton.Content.Equals("Update") &&
        MessageBox.Show(this, this._backupMessage, "CALRELIO Database backup", MessageBoxButton.YesNo,
          MessageBoxImage.Exclamation) == MessageBoxResult.No) {
        return;
      }

      if (this._complete is false) {
        if (IsDbConnectionRequired) {
          if (TestDbConnection(this.ConnectionString) is false) {
            _ = MessageBox.Show(
                    this,
                    "Unable to connect to database",
                    "No database connection",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

            return;
          }

          if (SqlPermissionsMet() is false) {
            _ = MessageBox.Show(this, $"The user '{SqlHelper.GetSqlUserFromConnection(this.ConnectionString)}' is not a member of the"
              + " 'dbcreator' and 'securityadmin' SQL server roles.",
                "Server Role Required",
                MessageBoxButton.OK,
                MessageBoxImage.Hand);

            return;
          }
        }

        // Variables must be in the store before the password check and before RunPatches, because
        // the password check takes this._packages and the patches draw on the store.
        Application.Current.Dispatcher.Invoke(new Action(() => {
          this.UpdateStatus("Get install variables...");
          GetVariables(this.ConnectionString);
          this.UpdateStatus("Variables retrieved.");
        }));

        if (Helper.ServiceAccountPasswordRequired(this._packages)
          && !Helper.GetServiceAccountPassword(this, true)) {
          return;
        }

        // These blocks stay disabled until ReactivateUi runs after the worker thread ends.
        DbBlock.IsEnabled = false;
        BottomBlock.IsEnabled = false;
        CloseLabel.IsEnabled = false;

        // The UI thread stays in this loop, pumping the dispatcher, so the worker's
        // Dispatcher.Invoke calls and status updates still run while the click handler has not
        // returned.
        Thread doStuff = new(this.RunPatches);
        doStuff.Start();
        while (doStuff.IsAlive) {
          DoEvents();
        }
        this.ReactivateUi();
      } else {
        this.Close();
      }
    }

    /// <summary>
    /// Both roles are required; the second query is skipped when the first fails.
    /// </summary>
    private bool SqlPermissionsMet() => SqlHelper.UserInServerRole(this.ConnectionString, "dbcreator")
      && SqlHelper.UserInServerRole(this.ConnectionString, "securityadmin");

    /// <summary>
    /// Callers may be the UI thread or a worker. DoEvents pumps the dispatcher so the new text is
    /// rendered before the caller continues.
    /// </summary>
    private void UpdateStatus(string message) {
      Log.Write($"STATUS: {message}");
      this.StatusText = message;
      this.OnPropertyChanged("StatusText");
      DoEvents();
    }

    /// <summary>
    /// Runs on a worker thread. If the compatibility check fails, it returns before any pre-patch
    /// action, and the caller's loop then reactivates the UI with _complete still false.
    /// </summary>
    private void RunPatches() {
      DoEvents();

      if (!this.CheckCompatibility()) {
        return;
      }

      App.DoPrePatchStartActions();

      // Package execution, history update, status summary and button relabelling all run on the UI
      // thread because they touch package controls and window elements.
      Application.Current.Dispatcher.Invoke(new Action(() => {
        foreach (PackageControl package in this.PackagesPanel.Children.OfType<PackageControl>()) {
          this.UpdateStatus("Execute package");
          package.Execute();
        }

        Executor.UpdateHistory(string.Empty);

        // Error wins and ends the scan at once, and Warning is kept unless an Error follows.
        // Statuses Success, Warning, Error give Error; Warning, Success give Warning.
        Status.Flag finalStatus = Status.Flag.Success;
        foreach (PackageControl package in this.PackagesPanel.Children.OfType<PackageControl>()) {
          if (package.PackageStatus is Status.Flag.Error) {
            finalStatus = Status.Flag.Error;
            break;
          }
          if (package.PackageStatus is Status.Flag.Warning) {
            finalStatus = Status.Flag.Warning;
          }
        }

        string exitMessage;
        switch (finalStatus) {
          case Status.Flag.Warning:
            exitMessage = "Update completed with warnings. ";
            break;
          case Status.Flag.Error:
            exitMessage = "Update completed with errors. ";
            break;
          default:
            exitMessage = "Update completed successfully. ";
            break;
        }

        this.AddLogLinkToStatusMessage(exitMessage);

        this.GoButton.Content = "Finish";
        this._complete = true;

        PerformanceMonitor.LogPerformanceReport();
      }));
    }

    /// <summary>
    /// When a database is needed, every stored variable is loaded from it, the connection string
    /// variable is overwritten with the one in use, and the version variables are written both to
    /// the store and back to the host database and its settings. The install directory, execution
    /// type and product version are set on both paths. Execution type is stored as immutable.
    /// </summary>
    internal static void GetVariables(string connectionString = "") {
      if (IsDbConnectionRequired) {
        VariableCollection variables = VariableHelper.GetAllVariablesFromDatabase(connectionString);

        // The indexer assumes the database returned an entry for this key.
        variables["[HOSTSERVERCONNECTIONSTRING]"].Value = connectionString;
        Store.Update(variables);


        Store.SetVariable("[PRODUCTVERSION]", VersionData.ThisRelease.DisplayVersion);
        VariableHelper.UpdateVariableInHostServerDb("[PRODUCTVERSION]", VersionData.ThisRelease.DisplayVersion, connectionString);

        Store.SetVariable("[BP_DB_VERSION]", VersionData.ThisRelease.DatabaseVersion);
        VariableHelper.UpdateVariableInHostServerDb("[BP_DB_VERSION]", VersionData.ThisRelease.DatabaseVersion, connectionString);

        Store.SetVariable("[SF_DB_VERSION]", VersionData.ThisRelease.DatabaseVersion);
        VariableHelper.UpdateVariableInHostServerDb("[SF_DB_VERSION]", VersionData.ThisRelease.DatabaseVersion, connectionString);

        VariableHelper.SetK2Setting("VERSION", VersionData.ThisRelease.DatabaseVersion, connectionString);
        VariableHelper.SetK2Setting("SF_VERSION", VersionData.ThisRelease.DatabaseVersion, connectionString);
      }

      if (!string.IsNullOrEmpty(DefaultFolderPaths.InstallDir)) {
        Store.SetVariable("[INSTALLDIR]", DefaultFolderPaths.InstallDir);
      }

      Store.SetVariable("[EXECUTION_TYPE]", "Update", VariableType.Immutable);
      Store.SetVariable("[PRODUCTVERSION]", VersionData.ThisRelease.DisplayVersion);
      VariableHelper.UpdateVariableInHostServerDb("[PRODUCTVERSION]", VersionData.ThisRelease.DisplayVersion, connectionString);
    }

    /// <summary>
    /// Replaces the status block's inlines with the final message plus a clickable "here" link that
    /// opens the log file.
    /// </summary>
    private void AddLogLinkToStatusMessage(string statusMessage) {
      Hyperlink terlink = new(new Run("here"));
      terlink.Click += this.LaunchLogs;
      this.StatusBlock.Inlines.Clear();
      this.StatusBlock.Inlines.Add(new Run(statusMessage));
      this.StatusBlock.Inlines.Add(new Run("Click "));
      this.StatusBlock.Inlines.Add(terlink);
      this.StatusBlock.Inlines.Add(new Run(" to view logs."));
    }

    /// <summary>
    /// Hands the log file path to explorer, which opens it with the associated application.
    /// Failures are logged and swallowed, so the updater keeps running.
    /// </summary>
    private void LaunchLogs(object sender, RoutedEventArgs e) {
      Log.Write("Show trace");
      try {
        ProcessStartInfo info = new() { FileName = "explorer", Arguments = Log.LogFile };
        _ = new Process() { StartInfo = info }.Start();
      } catch (Exception) {
        Log.Write("Unable to show current trace");
      }
    }

    /// <summary>
    /// Ends the process at once with exit code 0, without running the window's close sequence.
    /// </summary>
    private void Label_MouseDown(object sender, MouseButtonEventArgs e) => Environment.Exit(0);

    private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e) {
      // DragMove is restricted to the left button because WPF throws if it is called while that
      // button is not pressed.
      if (e.ChangedButton == MouseButton.Left) {
        this.DragMove();
      }
    }

    private void OnPropertyChanged(string propertyName) {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Same pattern as Button_Click: the load runs on a worker thread while the UI thread pumps the
    /// dispatcher, then the UI is re-enabled according to the scan results.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e) {
      Thread doStuff = new(this.Load);
      doStuff.Start();
      while (doStuff.IsAlive) {
        DoEvents();
      }

      this.ReactivateUi();
    }

    /// <summary>
    /// Runs on a worker thread and touches UI elements only through Dispatcher.Invoke. The appended
    /// dots in the title serve as a progress indicator until the final title is set.
    /// </summary>
    private void Load() {
      ProgressCounter.Completed += this.TargetCompleted;
      ProgressCounter.Started += this.TargetStarted;

      Log.Write("Start Update");

      this._packages = Load(DefaultFolderPaths.CurrentAssemblyDirectory);

      // Every component of every package goes into one group keyed by the release display name, so
      // exactly one PackageControl is created.
      Dictionary<string, List<Component>> displayGroups = new();

      List<Component> tempList = new();
      this._packages.ForEach(p => tempList.AddRange(p.Components));
      displayGroups.Add(VersionData.ThisRelease.DisplayName, ComponentManager.SortComponents(tempList));

      foreach (KeyValuePair<string, List<Component>> group in displayGroups) {
        Application.Current.Dispatcher.Invoke(new Action(() => {
          this.TitleLabel.Content += ".";
          var panel = new PackageControl(group.Value, group.Key);
          // A panel holding a component that cannot be installed is toggled with true, so the
          // problem is shown without user action.
          if (panel.ComponentsPanel.Children.OfType<ComponentControl>()
            .Any(c => c.ComponentStatus is Status.Flag.UnableToInstall)) {
            panel.Toggle(true);
          }

          this.PackagesPanel.Children.Add(panel);
          this.TitleLabel.Content += ".";
        }));
      }

      // Reset the lazy load.
      _dbConnectionRequired = null;

      // Assigning through the property raises the notifications that make DatabaseText and DbIcon
      // re-evaluate with the fresh IsDbConnectionRequired value.
      string dsn = DefaultFolderPaths.GetHostServerConnectionString();

      if (!string.IsNullOrEmpty(dsn)) {
        this.ConnectionString = dsn;
      }

      Application.Current.Dispatcher.Invoke(new Action(() => this.TitleLabel.Content = "Cytemex Automation Update"));
    }

    /// <summary>
    /// Loads every package in the directory and marks each component for install when it is found
    /// installed under its name or, failing that, under its display name. For example, with name
    /// "Svc" and display name "Service", "Svc" is checked first, and "Service" only if that check
    /// fails.
    /// </summary>
    public static List<InstallPackage> Load(string packagePath) {
      List<InstallPackage> packages = PackageFactory.LoadDirectory(packagePath);

      foreach (InstallPackage package in packages) {
        foreach (Component component in package.Components) {
          string requiredName = component.Name;
          string requiredDisplayName = component.DisplayName;

          Log.Write($"Check if component is installed as {requiredName} or as {requiredDisplayName}");
          if (AddComponentToCache(requiredName, component)) {
            continue;
          }

          if (requiredName != requiredDisplayName) {
            _ = AddComponentToCache(requiredDisplayName, component);
          }
        }
      }

      // If a valid parent was flagged, flag the child to be updated, if it exists
      LinkComponentStateToParentState(packages);

      return packages;
    }

    /// <summary>
    /// Components with no action that have a parent copy the parent's action. Parents "KDB" and
    /// "CFG" are remapped to "BPS" first, and the remap is written to the component itself. The
    /// component sequence is a deferred query over the packages, so each FirstOrDefault walks all
    /// components again.
    /// </summary>
    private static void LinkComponentStateToParentState(List<InstallPackage> packages) {
      IEnumerable<Component> components = packages.SelectMany(p => p.Components);

      foreach (Component component in components.Where(c => c.ComponentAction == ComponentAction.None &&
                                                            c.HasParent)) {
        if (component.Parent == "KDB" || component.Parent == "CFG") {
          component.Parent = "BPS";
        }

        Component parentComponent = components.FirstOrDefault(c => c.ID == component.Parent);
        component.ComponentAction = parentComponent.ComponentAction;
      }
    }

    /// <summary>
    /// Install check results keyed by the name that was checked. They persist for the process
    /// lifetime, so a name is probed at most once.
    /// </summary>
    private static readonly Dictionary<string, bool> InstalledCache = new();

    /// <summary>
    /// For each component ID found installed, the union of variable names its targets use. It is
    /// read only by DetermineIfDbConnectionIsRequired.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> RequiredVariables = new();

    /// <summary>
    /// Returns whether the name is installed. On a hit, the component is flagged for install and
    /// its targets' variables are merged into RequiredVariables, so a component matched twice never
    /// duplicates entries, since HashSet ignores repeats.
    /// </summary>
    private static bool AddComponentToCache(string name, Component component) {
      if (!InstalledCache.ContainsKey(name)) {
        InstalledCache.Add(name,
            InstallCheckingService.IsProductInstalledfromNamePart(new[] { name }, false, true));

        Log.Write("Added component to install cache.");
      }

      if (InstalledCache[name]) {
        Log.Write($"Component '{name}' is installed, flagging");
        component.ComponentAction = ComponentAction.Install;
        if (!RequiredVariables.TryGetValue(component.ID, out HashSet<string> variables)) {
          variables = new HashSet<string>();
          RequiredVariables.Add(component.ID, variables);
        }

        foreach (Target target in component.Targets) {
          List<string> targetVariables = target.GetVariables();
          variables.UnionWith(targetVariables);
        }

        return true;
      }

      Log.Write($"Component '{name}' is not installed");

      return false;
    }

    /// <summary>
    /// Everything is marshalled to the UI thread because the callers run after worker threads
    /// finish. The database block and the change-connection button follow IsDbConnectionRequired,
    /// and the bottom block follows BottomBlockCanEnable.
    /// </summary>
    private void ReactivateUi() {
      Application.Current.Dispatcher.Invoke(new Action(() => {
        this.MidBlock.IsEnabled = true;
        this.DbBlock.IsEnabled = IsDbConnectionRequired;
        this.ChangeConnectionButton.Visibility = IsDbConnectionRequired ? Visibility.Visible : Visibility.Hidden;
        this.BottomBlock.IsEnabled = this.BottomBlockCanEnable;
        this.CloseLabel.IsEnabled = true;
        this.Activate();
      }));
    }

    /// <summary>
    /// Null means not yet computed; see IsDbConnectionRequired.
    /// </summary>
    private static bool? _dbConnectionRequired;

    /// <summary>
    /// Missing cache entries read as false. Either server product found installed forces a
    /// connection. Otherwise a single variable needed by any non-BPS component, apart from the two
    /// directory and execution-type variables, is enough. For example, a component needing only
    /// [INSTALLDIR] does not count, but one also needing [HOSTSERVERNAME] does.
    /// </summary>
    private static bool DetermineIfDbConnectionIsRequired() {
      _ = InstalledCache.TryGetValue("CALRELIO Server", out bool server);

      _ = InstalledCache.TryGetValue("CALRELIO belbera Server", out bool belberaServer);

      if (server | belberaServer) {
        Log.Write("Server is installed, requires DB connection");
        return true;
      }

      // Any component other than BPS that needs a variable besides [INSTALLDIR] or [EXECUTION_TYPE]
      // requires a DB connection.
      foreach (KeyValuePair<string, HashSet<string>> variableSet in RequiredVariables
                                       .Where(kvp => kvp.Key != "BPS")) {
        foreach (string variable in variableSet.Value.Where(variable => variable != "[INSTALLDIR]" &&
                                                                         variable != "[EXECUTION_TYPE]")) {
          Log.Write($"'{variableSet.Key}' requires variable '{variable}', " +
                    "therefore a DB connection is required.");
          return true;
        }
      }

      Log.Write("No DB connection required, since all components only require " +
                $"{"[INSTALLDIR]"} variable.");
      return false;
    }

    /// <summary>
    /// False when any package panel, or any component within one, has the UnableToInstall status.
    /// </summary>
    private bool BottomBlockCanEnable =>
      !this.PackagesPanel.Children.OfType<PackageControl>()
        .Any(p => p.PackageStatus is Status.Flag.UnableToInstall ||
                  p.ComponentsPanel.Children.OfType<ComponentControl>().Any(
                    c => c.ComponentStatus is Status.Flag.UnableToInstall));

    /// <summary>
    /// The button toggles between edit and accept. In accept mode the connection string is built
    /// from the text boxes, using SQL authentication when the user name box is visible and
    /// integrated security otherwise, and it is applied only if the test succeeds. In edit mode the
    /// bottom block is disabled and the fields are prefilled from the current connection string.
    /// </summary>
    private void ChangeButtonClick(object sender, RoutedEventArgs e) {
      if (this.ConnectionGrid.Visibility == Visibility.Visible) {
        SqlConnectionStringBuilder connectionString = new() {
          DataSource = this.DataSourceTextbox.Text,
          InitialCatalog = this.CatalogTextbox.Text
        };

        if (this.UserNameTextBox.Visibility == Visibility.Visible) {
          connectionString.UserID = this.UserNameTextBox.Text;
          connectionString.Password = this.PasswordTextbox.Password;
        } else {
          connectionString.IntegratedSecurity = true;
        }

        if (TestDbConnection(connectionString.ToString())) {
          this.ConnectionString = connectionString.ToString();
          this.ConnectionGrid.Visibility = Visibility.Collapsed;
          this.ChangeConnectionButton.Content = "Change";

          // The bottom block is re-enabled only if no component is marked as unable to install,
          // matching ReactivateUi.
          if (this.BottomBlockCanEnable) {
            this.BottomBlock.IsEnabled = true;
          }
        } else {
          _ = MessageBox.Show(this,
                  $"Unable to connect to database using connection string: {connectionString}",
                  "Unable to connect", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      } else {
        if (this.BottomBlockCanEnable) {
          this.BottomBlock.IsEnabled = false;
        }

        this.ChangeConnectionButton.Content = "Accept";
        this.ConnectionGrid.Visibility = Visibility.Visible;

        var builder = DBQuery.GetConnectionStringBuilder(this.ConnectionString);

        this.DataSourceTextbox.Text = builder.DataSource;
        this.CatalogTextbox.Text = builder.InitialCatalog;

        if (builder.IntegratedSecurity is false) {
          // Item 1 is paired with SQL credentials and item 0 with integrated security. Changing
          // the selection shows or hides the credential fields, which the accept branch then uses
          // to pick the authentication mode.
          this.AuthCombobox.SelectedItem = this.AuthCombobox.Items[1];
          this.UserNameTextBox.Text = builder.UserID;
          this.PasswordTextbox.Password = builder.Password;
        } else {
          this.AuthCombobox.SelectedItem = this.AuthCombobox.Items[0];
        }
      }
    }

    /// <summary>
    /// A connection counts as working only when the host server name variable can be read through
    /// it and is non-empty, so a reachable database without that variable fails the test.
    /// </summary>
    private static bool TestDbConnection(string connection) =>
      !string.IsNullOrEmpty(VariableHelper.GetVariableFromDb("[HOSTSERVERNAME]", connection));

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
      // Only the first added item is read, and it is cast to ListBoxItem, so the combo box items
      // must be ListBoxItem instances whose content is text.
      if (((ListBoxItem)e.AddedItems[0]).Content.ToString() == "SQL") {
        this.UserNameLabel.Visibility = Visibility.Visible;
        this.UserNameTextBox.Visibility = Visibility.Visible;
        this.PasswordLabel.Visibility = Visibility.Visible;
        this.PasswordTextbox.Visibility = Visibility.Visible;
      } else {
        this.UserNameLabel.Visibility = Visibility.Collapsed;
        this.UserNameTextBox.Visibility = Visibility.Collapsed;
        this.PasswordLabel.Visibility = Visibility.Collapsed;
        this.PasswordTextbox.Visibility = Visibility.Collapsed;
      }
    }

    private void Label_MouseEnter(object sender, MouseEventArgs e) => ((Label)sender).FontWeight = FontWeights.ExtraBold;

    private void Label_MouseLeave(object sender, MouseEventArgs e) => ((Label)sender).FontWeight = FontWeights.Bold;

    /// <summary>
    /// F6 toggles diagnostic mode and switches the title background to white while it is on. F8
    /// opens the log. F12 sets ReleaseLocks, and nothing here clears it again.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e) {
      switch (e.Key) {
        case Key.F6:
          Settings.DiagnosticMode = !Settings.DiagnosticMode;
          this.TitleBlock.Background = new SolidColorBrush(Settings.DiagnosticMode
                                     ? Colors.White
                                     : Color.FromRgb(232, 239, 229));
          Log.Write($"Diagnostic mode enabled: {Settings.DiagnosticMode}");
          break;
        case Key.F8:
          this.LaunchLogs(this, null);
          break;
        case Key.F12:
          Settings.ReleaseLocks = true;
          Log.Write("Locks released");
          break;
      }
    }

    /// <summary>
    /// Returns true without querying when no database is needed. Otherwise it reads up to 100
    /// backup history rows for the current catalog from msdb and keeps the latest finish date, then
    /// builds the prompt text shown by Button_Click. Any failure in the query or date parsing leads
    /// to the generic message.
    /// </summary>
    private bool HasBackup() {
      if (IsDbConnectionRequired is false) {
        return true;
      }

      bool backupExists = true;
      var database = DBQuery.GetConnectionStringBuilder(this.ConnectionString).InitialCatalog;
      try {
        var users = DBQuery.RunQuery(
            "SELECT TOP 100 s.database_name, s.backup_finish_date, CASE s.[type] WHEN 'D' THEN " +
            "'Full' WHEN 'I' THEN 'Differential' WHEN 'L' THEN 'Transaction Log' END AS " +
            "BackupType FROM msdb.dbo.backupset s INNER JOIN msdb.dbo.backupmediafamily m " +
            "ON s.media_set_id = m.media_set_id WHERE s.database_name = @database " +
            "ORDER BY backup_start_date DESC, backup_finish_date",
            this.ConnectionString, 5, true, CommandType.Text,
            new SqlParameter("@database", database ?? string.Empty));

        // DateTime(0) is the sentinel for "no backup found"; any parsed date is later than it, so
        // it remains only when no rows came back.
        var theDate = new DateTime(0);
        foreach (var result in users) {
          var doi = DateTime.Parse(result["backup_finish_date"]);
          if (doi > theDate) {
            theDate = doi;
          }
        }
        if (theDate == new DateTime(0)) {
          this._backupMessage =
              "CALRELIO recommends backing up the database before updating. This database has never been " +
              "backed up. Do you want to continue the update?";
          backupExists = false;
        } else {
          this._backupMessage =
              $"CALRELIO recommends backing up the database before updating. The last time any CALRELIO database" +
              $" was backed up was: " +
              $"{TimeZoneInfo.ConvertTime(theDate, TimeZoneInfo.Local)}. Do you want to continue the " +
              $"update?";
          backupExists = false;
        }
      } catch {
        this._backupMessage =
            "CALRELIO recommends backing up the database before updating. This database has never been " +
            "backed up.";
        backupExists = false;
      }
      return backupExists;
    }
  }
}
