/*
 * Decides which setup scenario runs and then either builds console text or opens the main window;
 * the scenarios are fresh install, maintenance, upgrade, patch, configure, remove, or a
 * console-only command. ShowMainForm is the entry point. It may first repair machine.config and
 * relaunch. It then compares this setup's version with the installed one, adjusts component
 * selections and upgrade flags, and branches on whether arguments were passed and whether the
 * product's install type is SILENT. Silent commands load variables from an XML data file into the
 * shared Config store through LoadInstallationVariables and LoadXmlFileVariables. RunUnattended
 * chains an InstallerWorker into a ConfigurationWorker and sends notifications when the second one
 * finishes. Most state is shared through static Global, Global_Setup and Config members, so the
 * order of initialize, variable loading and route assignment matters.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.Versions;


namespace SourceCode.SetupManager {
  /// <summary>
  /// Main worker class for controlling install/uninstall/repair/add or remove features
  /// </summary>
  public class ExecScenarioHandler {

    #region Vars
    /// <summary>
    /// Created by RunUnattended; its finished event is what starts the configuration phase held in
    /// _cfgworker.
    /// </summary>
    private InstallerWorker _worker;
    /// <summary>
    /// Stays null until the installer worker raises WorkerProcessFinishedEvent; it is then rebuilt
    /// on each such event.
    /// </summary>
    private ConfigurationWorker _cfgworker = null;

    /// <summary>
    /// Page the main window starts on; set only by the ShowMainForm branches and otherwise left at
    /// Unknown, for example after a console-only command.
    /// </summary>
    private MainUIStartPaths _mainUIStartPath = MainUIStartPaths.Unknown;
    /// <summary>
    /// Backing field for ExecutionPath; ShowMainForm often writes it directly, which bypasses the
    /// trace in the property setter.
    /// </summary>
    private ExecutionPaths _executionPath = ExecutionPaths.Unknown;

    /// <summary>
    /// Stays null when the program gets no arguments, and ShowMainForm treats null as the
    /// interactive no-arguments start.
    /// </summary>
    private ApplicationArgs _appArgs;
    #endregion

    #region Public properties
    public MainUIStartPaths MainUIStartPath {
      get { return _mainUIStartPath; }
      set { _mainUIStartPath = value; }
    }

    public ExecutionPaths ExecutionPath {
      get { return _executionPath; }
      set {
        // Logs the old and new value before storing, so only changes made through this property
        // appear in the trace.
        SC_Trace.Write("ExecutionPaths changed from: {0} to {1}", _executionPath, value);

        _executionPath = value;
      }
    }

    public ApplicationArgs AppArgs {
      get { return _appArgs; }
      set { _appArgs = value; }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// An empty argument array leaves _appArgs null; any non-empty array is parsed by
    /// ApplicationArgs.
    /// </summary>
    public ExecScenarioHandler(string[] sArgs) {
      if (sArgs.Length > 0) {
        _appArgs = new ApplicationArgs(sArgs);
      }
    }
    #endregion

    #region Public method
    /// <summary>
    /// Returns the inner text of the host server connection string variable from the data file, or
    /// an empty string when the file does not exist or has no such entry; LoadInstallationVariables
    /// uses a non-empty result to pull variables from that database first.
    /// </summary>
    public string GetConnectionString(string sDataFile) {
      string tmp = string.Empty;

      //if we do not have an datafile do nothing
      if (System.IO.File.Exists(sDataFile)) {
        // Reads the whole file into memory; malformed XML makes LoadXml throw, and that exception
        // reaches the caller.
        string sData = new System.IO.StreamReader(sDataFile).ReadToEnd();
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, external entities and DTDs referenced by the file are not fetched
        // while parsing.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(sData);

        // The XPath is relative to the root element and matches an add element under VARIABLES
        // whose key attribute is literally "[HOSTSERVERCONNECTIONSTRING]", brackets included; only
        // the first match is used.
        XmlElement np = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("VARIABLES/add[@key='[HOSTSERVERCONNECTIONSTRING]']");
        if (np != null) tmp = np.InnerText;
      }

      return tmp;
    }

    /// <summary>
    /// Applies a silent-install data file to the run: it checks the file's version, sets component
    /// selections, stores every VARIABLES entry in Config, sets a few global flags, and finally
    /// refreshes the executable parameters. A missing file makes the whole method do nothing.
    /// </summary>
    public void LoadXmlFileVariables(string inputXml) {
      if (System.IO.File.Exists(inputXml)) {
        string sData = new System.IO.StreamReader(inputXml).ReadToEnd();
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;

        xmlDoc.LoadXml(sData);

        // The version is checked only when the product config names a required version. A root
        // element with no attributes fails, and a Version attribute that differs ignoring case
        // fails (required "5.0" against Version="5.1"). A root element that has other attributes
        // but no Version attribute leaves versionValid true.
        bool versionValid = true;

        if (!String.IsNullOrEmpty(Global.ProductConfig.RequiredSilentXmlVersion)) {
          // Check if silent xml has version attribute
          if (xmlDoc.DocumentElement.Attributes.Count == 0) {
            versionValid = false;
          } else if (xmlDoc.DocumentElement.HasAttribute("Version")) {
            // Check if version matches expectation
            if (!xmlDoc.DocumentElement.Attributes["Version"].Value.Equals(Global.ProductConfig.RequiredSilentXmlVersion, StringComparison.InvariantCultureIgnoreCase)) {
              versionValid = false;
            }
          }
        }

        if (!versionValid) {
          // The message template is filled with the required version; after the box is shown the
          // error is traced and Program.Exit(false) is called.
          string msg = String.Format(Global.GetString("INCOMPATIBLE_SILENT_XML"), Global.ProductConfig.RequiredSilentXmlVersion);
          _ = Global.MsgBox(null, "Invalid input file", msg, MessageBoxButtons.OK, MsgBoxType.Failure);

          SC_Trace.WriteError(msg);
          Program.Exit(false);
        }

        SC_Trace.Write("Load variables from: {0}", inputXml);

        XmlNode components = xmlDoc.DocumentElement.SelectSingleNode("COMPONENTS");

        // On an Upgrade command the selection comes from what is already installed, and the
        // COMPONENTS section of the file is not read.
        bool isUpgrading = AppArgs.Command == CommandSwitch.Upgrade;

        // Clears the remove and repair flags, then selects each component that is both installed
        // and installable and deselects all others.
        if (isUpgrading) {
          Global.bRemove = false;
          Global_Setup.bRepair = false;

          foreach (SC_Component co in Global.ProductConfig.Components) {
            if (co.ComponentInstalled && co.CanInstall) {
              co.ComponentSelected = true;
            }
            else {
              co.ComponentSelected = false;
            }
          }
        }
        else {
          // Every component is deselected first, so only the components listed in COMPONENTS end
          // up selected.
          foreach (SC_Component co in Global.ProductConfig.Components) {
            co.ComponentSelected = false;
          }

          //load Components
          foreach (XmlNode nComp in components) {
            // Each child element name is matched against ComponentType. Unknown names are traced
            // and skipped. A known component that can neither be installed nor is installed
            // throws, and the catch below rethrows it as "Error parsing data file" with the
            // original as the inner exception, which stops the whole load.
            try {
              //if the checkbox is not enabled show a meaningfull message.
              if (Global.ProductConfig.Components.Any(c => c.ComponentType == nComp.Name)) {
                SC_Component sccomp = Global.ProductConfig.GetComponent(nComp.Name);
                if (sccomp.CanInstall || sccomp.ComponentInstalled) {
                  sccomp.ComponentSelected = true;
                }
                else {
                  throw new Exception(nComp.Name + " does not meet the prerequsites");
                }

              }
              else {
                SC_Trace.Write(string.Format("Component load skipped for {0} component does not exist.", nComp.Name));
              }
            }
            catch (Exception ex) {
              throw new Exception("Error parsing data file", ex);
            }
          }
        }

        //try first to load a [HOSTSERVERCONNECTIONSTRING] variable if there is one.
        try {
          // The connection string is stored before the general variable loop runs. Any failure
          // here is only traced, so the rest of the load continues.
          SC_Trace.Write("Load [HOSTSERVERCONNECTIONSTRING] variable first if it exists ");

          XmlNode HostServerConnectionString = xmlDoc.DocumentElement.SelectSingleNode("VARIABLES/add[@key='[HOSTSERVERCONNECTIONSTRING]']");

          if (HostServerConnectionString != null) {
            SC_Trace.Write("Found [HOSTSERVERCONNECTIONSTRING]");
            Config.SetVariable("[HOSTSERVERCONNECTIONSTRING]", HostServerConnectionString.InnerText);
          }
          else {
            SC_Trace.Write("No [HOSTSERVERCONNECTIONSTRING] variable found");
          }
        }
        catch (Exception ex) {
          SC_Trace.Write("Could not load [HOSTSERVERCONNECTIONSTRING] variable: {0}", ex.ToString());
        }

        //load Variables
        foreach (XmlElement key in xmlDoc.DocumentElement.SelectNodes("VARIABLES/add")) {
          // Walks every VARIABLES/add element in document order. A key starting with "[XML_"
          // stores its raw inner text with the extra true argument; every other key goes through
          // the value lookup below.
          string sVar = key.GetAttribute("key");
          string sVal = String.Empty;

          if (sVar.StartsWith("[XML_")) {
            sVal = key.InnerText;
            Config.SetVariable(sVar, sVal, true);
          }
          else {
            #region Getting the value from the XML file 
            try {
              // GetAttribute returns an empty string when the attribute is absent, which sends the
              // code to the inner-text fallback.
              sVal = key.GetAttribute("value");
            }
            catch {
              sVal = String.Empty;
            }

            //if not valid get the value from node inner text
            if (String.IsNullOrEmpty(sVal)) {
              try {
                // Uses the element's text, or its inner markup as a string when the text is empty
                // (for example when it holds only empty child elements). Any literal "&quot;"
                // sequence left in the result becomes a double quote.
                sVal = String.IsNullOrEmpty(key.InnerText) ? key.InnerXml.Replace("&quot;", "\"") : key.InnerText.Replace("&quot;", "\"");
              }
              catch {
                sVal = String.Empty;
              }
            }
            #endregion

            // The user manager type is applied only when the machine is not in a domain. Three
            // known values each set Global.UType and an [INST_Label] variable; any other value
            // changes nothing. The resulting UType is traced either way.
            if (sVar == "[USRMGRTYPE]") {//change the SUM type?
              if (!Network.IsInDomain()) {
                switch (sVal) {
                  case "UMTYPE_SQLUM":
                    Global.UType = Network.UserManagerType.Umtype_Sqlum;
                    Config.SetVariable("[INST_Label]", "K2SQL");
                    break;
                  case "UMTYPE_ADUM":
                    Global.UType = Network.UserManagerType.Umtype_Adum;
                    Config.SetVariable("[INST_Label]", "CALRELIO");
                    break;
                  case "UMTYPE_NONE":
                    Global.UType = Network.UserManagerType.Umtype_K2;
                    Config.SetVariable("[INST_Label]", "CALRELIO");
                    break;
                }
              }
              SC_Trace.Write("UType: {0}", Global.UType.ToString());
            }

            // The two SPN keys are parsed into global flags, and an empty value counts as "false".
            // bool.Parse accepts only "true" or "false", ignoring case, so other text throws a
            // FormatException that is not caught in this method. After this switch the value,
            // including the "false" substitution, is also stored in Config.
            switch (sVar) {
              case "[SETSPN]":
                if (String.IsNullOrEmpty(sVal)) {//if we have no value, switch the flag off.
                  sVal = "false";
                }
                Global.bSetSPN = bool.Parse(sVal);
                break;

              case "[SETSITESPN]":
                if (String.IsNullOrEmpty(sVal)) {//if we have no value, switch the flag off.
                  sVal = "false";
                }
                Global.bSetSiteSPN = bool.Parse(sVal);
                break;

              default:
                //add the variable to the config
                Config.SetVariable(sVar, sVal);
                break;
            }// End of switch


            //add the variable to the config
            Config.SetVariable(sVar, sVal);
          }// End of node check 
        }//End of foreach

        // Only a non-upgrade run takes its install directory from the file's [INSTALLDIR]; an
        // upgrade keeps the existing DefaultPath and InstallDir.
        if (!isUpgrading) {
          Global.ProductConfig.DefaultPath = Config.GetVariable("[INSTALLDIR]");
          Global.ProductConfig.InstallDir = Global.ProductConfig.DefaultPath;
        }

        //############  Get down all the variables needed for the run  #########
        try {
          // Runs after all variables are stored so that the parameters are rebuilt from the file's
          // values; a failure is wrapped with the method name.
          Config.GetExeParams();
        }
        catch (Exception ex) {
          throw new Exception("Error in Config.GetExeParams():", ex);
        }
      }
    }

    /// <summary>
    /// Runs a silent install in two phases. It sets the silent flag, creates the installer worker
    /// on the current execution path, wires the handlers and starts it. The progress handlers below
    /// are empty, so nothing is shown while it runs; the finished handler starts the configuration
    /// worker.
    /// </summary>
    public void RunUnattended() {
      Global.bSilentInstall = true;
      _worker = new InstallerWorker(Global.ScenarioHandler.ExecutionPath);
      _worker.ComponentProcessingStarted += new ComponentEventHandler(_worker_ComponentProcessingStarted);
      _worker.ComponentProcessingFinished += new ComponentEventHandler(_worker_ComponentProcessingFinished);
      _worker.TotalProgressUpdateEvent += new ProgressUpdateEventHandler(_worker_TotalProgressUpdateEvent);
      _worker.TotalProgressSetEvent += new ProgressSetEventHandler(_worker_TotalProgressSetEvent);
      _worker.UpdateComponentProgressEvent += new UpdateComponentProgressEventHandler(_worker_UpdateComponentProgressEvent);
      _worker.ProgressMessageUpdateEvent += new ProgressMessageUpdateEventHandler(_worker_ProgressMessageUpdateEvent);
      _worker.HeaderUpdateEvent += new HeaderUpdateEventHandler(_worker_HeaderUpdateEvent);
      _worker.RunningProcsDelegate = new RunningProcsDelegate(RunningProcsDelegate);
      _worker.WorkerProcessFinishedEvent += new WorkerProcessFinishedEventHandler(_worker_WorkerProcessFinishedEvent);
      _worker.EexecPath = ExecutionPaths.Install; // This should never be anything other than 'Install' - when upgrading we need to call the installicator and not visa versa.
      _worker.DoWork(false);
    }

    /// <summary>
    /// Retrieves the running processes if you call the delegate (klToolRunningProcs).
    /// Used in the silent installation to write to the console
    /// </summary>
    /// <param name="sMessage">The message.</param>
    public void RunningProcsDelegate(string sMessage) {
    }
    #endregion

    #region Events
    /// <summary>
    /// This handler and the other _worker_ handlers down to _worker_ComponentProcessingStarted are
    /// empty, so header, message, progress and per-component events raised during an unattended run
    /// have no visible effect.
    /// </summary>
    private void _worker_HeaderUpdateEvent(string message) {
    }

    private void _worker_ProgressMessageUpdateEvent(string message) {
    }

    private void _worker_UpdateComponentProgressEvent(int iProg, int iTotal, int iTick) {
    }

    private void _worker_TotalProgressSetEvent(int max) {
    }

    private void _worker_TotalProgressUpdateEvent(ProgressUpdateEventHandlerArgs args) {
    }

    private void _worker_ComponentProcessingFinished(ComponentEventHandlerArgs args) {
    }

    private void _worker_ComponentProcessingStarted(ComponentEventHandlerArgs args) {
    }

    /// <summary>
    /// Starts the second phase once the installer worker finishes. The configuration worker is
    /// built from the execution path read through Global.ScenarioHandler rather than this instance,
    /// and it reuses the installer's empty progress handlers.
    /// </summary>
    private void _worker_WorkerProcessFinishedEvent() {

      _cfgworker = new ConfigurationWorker(Global.ScenarioHandler.ExecutionPath);
      _cfgworker.ComponentProcessingStarted += new ConfigComponentEventHandler(_cfgworker_ComponentProcessingStarted);
      _cfgworker.ComponentProcessingFinished += new ConfigComponentEventHandler(_cfgworker_ComponentProcessingFinished);
      _cfgworker.AddComponentEvent += new AddComponentEventHandler(_cfgworker_AddComponentEvent);
      _cfgworker.WorkerProcessFinishedEvent += new WorkerProcessFinishedEventHandler(_cfgworker_WorkerProcessFinishedEvent);
      _cfgworker.UpdateComponentProgressEvent += new UpdateComponentProgressEventHandler(_worker_UpdateComponentProgressEvent);
      _cfgworker.TotalProgressSetEvent += new ProgressSetEventHandler(_worker_TotalProgressSetEvent);
      _cfgworker.TotalProgressUpdateEvent += new ProgressUpdateEventHandler(_worker_TotalProgressUpdateEvent);
      _cfgworker.ProgressMessageUpdateEvent += new ProgressMessageUpdateEventHandler(_worker_ProgressMessageUpdateEvent);
      _cfgworker.WorkerProcessFinishedEvent += new WorkerProcessFinishedEventHandler(_cfgworker_WorkerProcessFinishedEvent);
      _cfgworker.DoWork(false);
    }


    /// <summary>
    /// Notifications name the log file. A message box appears when MessageboxNotification is set,
    /// and mail is sent when EmailNotification is set.
    /// </summary>
    private void _cfgworker_WorkerProcessFinishedEvent() {
      //do we have send a notification?
      if (Global.ProductConfig.MessageboxNotification) {
        MessageBox.Show("Install complete. Log: \"" + SourceCodeLog.LogFileName + "\"");
      }

      if (Global.ProductConfig.EmailNotification) {
        // Addresses are split on ';', so "a@x;b@y" gives two recipients; the pieces are not
        // trimmed or filtered before they reach sendMail.
        string[] email = Global.ProductConfig.EmailAddresses.Split(';');
        sendMail(email, "Install complete. Log: \"" + SourceCodeLog.LogFileName + "\"");
      }

      if (Global.ProductConfig.MessageboxNotification) {
        MessageBox.Show("Install complete. Log: \"" + SourceCodeLog.LogFileName + "\"");
      }
    }

   

    private void _cfgworker_AddComponentEvent(string sName, string sValue, int iRef) {
    }

    private void _cfgworker_ComponentProcessingFinished(ConfigComponentEventHandlerArgs args) {
    }

    private void _cfgworker_ComponentProcessingStarted(ConfigComponentEventHandlerArgs args) {
    }
    #endregion

    #region Private Helper methods
    private void sendMail(string[] sEmail, string sMessage) {
      System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();

      message.From = new System.Net.Mail.MailAddress("Install@" + Environment.MachineName + "." + Environment.UserDomainName);
      foreach (string sTo in sEmail) {
        message.To.Add(sTo);
      }
      message.Subject = "Installation";
      message.Body = sMessage;
      System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient(Global.ProductConfig.MailServer);
      smtpClient.Send(message);
    }

    /// <summary>
    /// The Analyze command does nothing beyond the variable loading its caller has already done.
    /// </summary>
    private static void CommandSwitchAnalyze(ExecScenarioHandler obj) {
    }

    /// <summary>
    /// Switches to the Configure path through the traced property, builds the console text from the
    /// data file name, and selects exactly the installed components.
    /// </summary>
    private static void CommandSwitchConfigure(ExecScenarioHandler obj) {
      Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;

      Global.sConsoleText = obj.AppArgs.printCommandLineConfigure(Global.ScenarioHandler.AppArgs.DataFile);

      foreach (SC_Component co in Global.ProductConfig.Components) {
        co.ComponentSelected = co.ComponentInstalled;
      }
    }

    /// <summary>
    /// The *Error handlers all follow this pattern: they turn the command into ShowError and put
    /// the matching error text into Global.sConsoleText.
    /// </summary>
    private static void CommandSwitchConfigureError(ExecScenarioHandler obj) {
      Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
      Global.sConsoleText = obj.AppArgs.printCommandLineConfigureError(Global.ScenarioHandler.AppArgs.DataFile);
    }

    /// <summary>
    /// The key is computed for the folder passed with the Path switch and then formatted for the
    /// console.
    /// </summary>
    private static void CommandSwitchGenerateMachineKey(ExecScenarioHandler obj) {
      string machineKey = Global.ScenarioHandler.GenerateMachineKey(Global.ScenarioHandler.AppArgs.Switches[AdditionalSwitch.Path]);
      Global.sConsoleText = obj.AppArgs.printCommandLineMachineKey(machineKey);
    }

    /// <summary>
    /// Generating a silent XML forces both the install type and the route to FULL; the variables
    /// were loaded by the caller without the database lookup.
    /// </summary>
    private static void CommandSwitchGenerateSilentXML(ExecScenarioHandler obj) {
      Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.FULL;
      Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.FULL;
    }

    private static void CommandSwitchHelp(ExecScenarioHandler obj) {
      Global.sConsoleText = obj.AppArgs.printCommandLineHelp();
    }

    /// <summary>
    /// The install text is produced only when CheckDiskSpace reports enough space; otherwise the
    /// command becomes ShowError with text built from the DiskSpace result.
    /// </summary>
    private static void CommandSwitchInstall(ExecScenarioHandler obj) {
      DiskSpace sNeeded = Config.CheckDiskSpace();
      if (sNeeded.SpaceAvailable) {
        Global.sConsoleText = obj.AppArgs.printCommandLineInstall(Global.ScenarioHandler.AppArgs.DataFile);
      }
      else {
        Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
        Global.sConsoleText = obj.AppArgs.printCommandLineInstallDiskSpaceError(Global.ScenarioHandler.AppArgs.DataFile, sNeeded);
      }

    }

    private static void CommandSwitchInstallError(ExecScenarioHandler obj) {
      Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
      Global.sConsoleText = obj.AppArgs.printCommandLineInstallError(Global.ScenarioHandler.AppArgs.DataFile);
    }

    /// <summary>
    /// Removal targets exactly the installed components, so the selection mirrors
    /// ComponentInstalled before the console text is built.
    /// </summary>
    private static void CommandSwitchRemove(ExecScenarioHandler obj) {
      Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Remove;

      foreach (SC_Component co in Global.ProductConfig.Components) {
        co.ComponentSelected = co.ComponentInstalled;
      }

      Global.sConsoleText = obj.AppArgs.printCommandLineRemove();
    }

    private static void CommandSwitchRemoveError(ExecScenarioHandler obj) {
      Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
      Global.sConsoleText = obj.AppArgs.printCommandLineRemoveError();
    }

    /// <summary>
    /// Upgrade uses the same disk space gate as install, including the install disk-space error
    /// text.
    /// </summary>
    private static void CommandSwitchUpgrade(ExecScenarioHandler obj) {
      DiskSpace sNeeded = Config.CheckDiskSpace();
      if (sNeeded.SpaceAvailable) {
        Global.sConsoleText = obj.AppArgs.printCommandLineUpgrade(Global.ScenarioHandler.AppArgs.DataFile);
      }
      else {
        Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
        Global.sConsoleText = obj.AppArgs.printCommandLineInstallDiskSpaceError(Global.ScenarioHandler.AppArgs.DataFile, sNeeded);
      }

    }

    private static void CommandSwitchUpgradeError(ExecScenarioHandler obj) {
      Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
      Global.sConsoleText = obj.AppArgs.printCommandLineUpgradeError(Global.ScenarioHandler.AppArgs.DataFile);
    }

    private static void CommandSwitchUpgradeOldVersionError(ExecScenarioHandler obj) {
      Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
      Global.sConsoleText = obj.AppArgs.printCommandLineUpgradeOldVersionError(Global.ScenarioHandler.AppArgs.DataFile);
    }

    private static void CommandSwitchNotInstalledError(ExecScenarioHandler obj) {
      Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
      Global.sConsoleText = obj.AppArgs.printCommandLineNotInstalledError(Global.ScenarioHandler.AppArgs.DataFile);
    }

    /// <summary>
    /// Looks for machine.config under the Windows directory. When its root element has an empty
    /// sourcecode.configuration child, the method removes that child, saves the file, launches the
    /// current executable again with the argument "^" and returns true so ShowMainForm exits. A
    /// missing file, no empty element, or any exception gives false.
    /// </summary>
    private static bool FixMachineConfig() {
      string sConfig = System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"),
                                              "Microsoft.NET\\Framework\\v2.0.50727\\CONFIG\\Machine.config");
      XmlDocument doc = null;

      if (System.IO.File.Exists(sConfig)) {
        try {
          doc = new XmlDocument();
          doc.Load(sConfig);

          XmlNode rootNode = doc.DocumentElement;

          // Only a child with no child nodes is removed; an element that has content is left as it
          // is.
          XmlNode xNode = rootNode.SelectSingleNode("sourcecode.configuration");
          if (xNode != null && !xNode.HasChildNodes) {
            rootNode.RemoveChild(xNode);
            try {
              doc.Save(sConfig);
            }
            catch {
              SourceCodeLog.LogMsg("FixMachineConfig", "Could not write changes to the machine.config. Retrying in 5 seconds.",
                                   SourceCodeLog.MSG_ID.INFO);
              // One retry after five seconds; if the second save also throws, the outer catch
              // returns false and no relaunch happens.
              System.Threading.Thread.Sleep(5000);
              doc.Save(sConfig);
            }

            // Filling StartInfo on the current process object and calling Start launches a new
            // process of this executable rather than touching the running one.
            System.Diagnostics.Process prog = System.Diagnostics.Process.GetCurrentProcess();
            string sProgam = Application.ExecutablePath;

            prog.StartInfo.FileName = sProgam;
            prog.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(sProgam);
            prog.StartInfo.Arguments = "^";
            prog.Start();
            return true;
          }
        }
        catch {
          return false;
        }
        finally {
          doc = null;
        }
      }
      return false;
    }

    /// <summary>
    /// Stores the new Main form in Config.MainForm before the message loop starts so other code can
    /// reach it; Application.Run blocks until that form closes.
    /// </summary>
    private void showMainForm() {
      SC_Trace.WriteIndent("showMainForm() in ExecScenarioHandler");

      SC_Trace.Write("Instantiating mainFrom.");
      Main mainForm = new Main();
      Config.MainForm = mainForm;
      SC_Trace.Write("Done Instantiating mainFrom.");

      SC_Trace.Write("Showing the main form with Application.Run(mainForm)");
      Application.Run(mainForm);

      SC_Trace.WriteUnindent("Out of Application.Run(mainForm)");
    }

    /// <summary>
    /// Prepares shared state in a fixed order: 64-bit flag (pointer size 8), OS flag, help file
    /// path, executable parameters, host server arguments, database variables, product paths, then
    /// a background system-info scan. Any failure is rethrown wrapped as "Initialization error:".
    /// </summary>
    private void initialize() {
      try {
        Global.bK264bit = IntPtr.Size == 8;
        Global.bOS_WIN2008 = Dependency.GetOSVersion().CompareTo("2.6.0.0") > 0;
        Global.sHelpFile = Global.GetString("HELP");

        // When the help file name from the string resources is not found as given, it is resolved
        // under the install directory, so "x.chm" with InstallDir "C:\App\" becomes
        // "C:\App\Help\x.chm".
        if (!System.IO.File.Exists(Global.sHelpFile)) {
          Global.sHelpFile = System.IO.Path.Combine(Global.ProductConfig.InstallDir, "Help\\" + Global.sHelpFile);
        }

        SC_Trace.WriteIndent("Calling Config.GetExeParams()...");
        Config.GetExeParams();
        SC_Trace.WriteUnindent("Finished calling Config.GetExeParams().");

        SC_Trace.WriteIndent("Calling setHostServerArgs()...");
        setHostServerArgs();
        SC_Trace.WriteUnindent("Finished calling setHostServerArgs().");

        SC_Trace.WriteIndent("Calling GetVarsFromDb()...");
        Config.GetVarsFromDb();
        SC_Trace.WriteUnindent("Finished calling GetVarsFromDb().");

        SC_Trace.WriteIndent("Calling getProductInfo()...");
        getProductInfo();
        SC_Trace.WriteUnindent("Finished calling getProductInfo().");

        SC_Trace.WriteIndent("Calling startGetSystemInfoThread()...");
        startGetSystemInfoThread();
        SC_Trace.WriteUnindent("Finished calling startGetSystemInfoThread().");
      }
      catch (Exception ex) {
        throw new Exception("Initialization error:", ex);
      }
    }

    /// <summary>
    /// For every license type except the one compared here, stores host server arguments in the
    /// [HOSTSERVERARGS] variable; for that type nothing is set.
    /// </summary>
    private void setHostServerArgs() {
      if (!Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Citrix))) {
        try {
          // If reading the SERVER component's arguments throws, a built-in template is used
          // instead, with its bracketed placeholders kept as literal text.
          Global.sHostServerArgs = Global.ProductConfig.GetComponent("SERVER").HostServerArgs;
        }
        catch (Exception ex) {
          SC_Trace.Write("Could not set hostserver arguments, exception: {0}", ex.ToString());

          Global.sHostServerArgs = "-i -ServiceName:\"[SERVICE_NAME]\" -displayName:\"[SERVICE_NAME]\" -BinaryPath:\"[INSTALLDIR]Host Server\\Bin\\K2HostServer.exe\" -User:[USERSNAME] -Password:[USERSPASS] -Description:\"[SERVICE_NAME]\"";
        }
        Config.SetVariable("[HOSTSERVERARGS]", Global.sHostServerArgs);
      }
    }

    /// <summary>
    /// Queues the scan and returns at once, so Global_Setup.SystemInfo may not be set yet when
    /// later code runs.
    /// </summary>
    private static void startGetSystemInfoThread() {
      System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(getSystemInfo));
    }

    /// <summary>
    /// Runs on a thread-pool thread and stores a freshly built SysInfo in the shared Global_Setup
    /// field.
    /// </summary>
    private static void getSystemInfo(Object data) {
      Global_Setup.SystemInfo = new SysInfo();
    }

    /// <summary>
    /// Copies the product config paths and flags into Global_Setup. sPath always ends in a
    /// backslash, so "C:\Apps" becomes "C:\Apps\". Afterwards the database connection string is
    /// fetched.
    /// </summary>
    private static void getProductInfo() {
      Global_Setup.sPath = Global.ProductConfig.DefaultPath;
      Global_Setup.bShowPath = Global.ProductConfig.ShowPath;
      if (!Global_Setup.sPath.EndsWith("\\")) Global_Setup.sPath += "\\";
      Global_Setup.sUsers = Global.ProductConfig.AllUsers;
      Global_Setup.sConfig = Global.ProductConfig.ConfigApp;
      Global_Setup.sConfigFolder = Global.ProductConfig.ConfigDirectory;
      Global_Setup.sPathToConfigFile = Global.ProductConfig.ConfigAppPath;

      Global_Setup.bRestart = Global.ProductConfig.Restart;
      Global_Setup.bFixMachineConfig = Global.ProductConfig.FixMachineConfig;

      //get the DB string
      Config.GetDbConnectionString();
    }
    #endregion

    #region Public Configuration Methods

    /// <summary>
    /// Creates a Licensing object for the given host path and returns the machine key it exposes.
    /// </summary>
    public string GenerateMachineKey(string sHostPath) {
      SourceCode.Install.Licensing.Licensing l = new SourceCode.Install.Licensing.Licensing(sHostPath);
      return l.MachineKey;
    }

    /// <summary>
    /// Load all the variables from the XML - this is mainly used to install a server silently
    /// This method shall not touch the GUI
    /// </summary>
    private void LoadInstallationVariables(bool GetDBVariables) {

      // When asked to, and when the data file holds a connection string, variables are first read
      // from that database; the file's own variables are stored afterwards, followed by the
      // machine-specific ones.
      if (GetDBVariables) {
        string sConnDatabase = Global.ScenarioHandler.GetConnectionString(Global.ScenarioHandler.AppArgs.DataFile);
        if (!String.IsNullOrEmpty(sConnDatabase)) {
          Config.GetVarsFromDb(sConnDatabase);
        }
      }

      Global.ScenarioHandler.LoadXmlFileVariables(Global.ScenarioHandler.AppArgs.DataFile);
      Config.setMachineSpecificVariables();
    }

    /// <summary>
    /// Entry point that picks the scenario and usually ends in showMainForm. Several branches
    /// return or exit earlier without opening the form.
    /// </summary>
    public void ShowMainForm() {

      SC_Trace.WriteIndent("Starting ExecScenarioHandler ShowMainForm");

      //fix the machine config file
      SC_Trace.Write("Starting ExecScenarioHandler.FixMachineConfig()");
      // True means a new instance has already been launched, so this one asks the message loop to
      // exit and stops here.
      if (FixMachineConfig()) {
        SC_Trace.WriteUnindent("Exiting application...");

        Application.Exit();
        return;
      }
      SC_Trace.Write("Done ExecScenarioHandler.FixMachineConfig()");

      string installedVs = Global.ProductConfig.InstalledVersion;
      string thisVs = Global.ProductConfig.Version;

      SC_Trace.Write("installedVs: {0}", installedVs);
      SC_Trace.Write("thisVs: {0}", thisVs);

      // Results are read as 0 = same version, 1 = this setup can upgrade, -1 = conflict, going by
      // how the branches below treat them.
      int compareResult = Global.CheckVersion(thisVs, installedVs);

      bool HasSitecoreComponent = false;
      bool bCanAllowUpgrade = false;
      bool allowUpdateOnly = false;

      // Only an installed product gets these adjustments; otherwise the three flags stay false and
      // the selections are untouched here.
      if (Global.ProductConfig.ProductInstalled) {
        // A conflict is rechecked against the base MSI version of the CONFIGURATION component if
        // that is installed. Otherwise the first installed component whose base MSI version
        // differs from this version supplies the new result.
        if (compareResult == -1) {//VERSION_CONFLICT
          if (Global.ProductConfig.GetComponent("CONFIGURATION").ComponentInstalled) {
            compareResult = Global.CheckVersion(thisVs, InstallChecker.GetBaseMsiVersion(Global.ProductConfig.GetComponent("CONFIGURATION").Guid));
          }
          else {
            foreach (SC_Component co in Global.ProductConfig.Components) {
              if (Global.CheckVersion(thisVs, InstallChecker.GetBaseMsiVersion(co.Guid)) != 0) {
                if (co.ComponentInstalled) {
                  compareResult = Global.CheckVersion(thisVs, InstallChecker.GetBaseMsiVersion(co.Guid));
                  break;
                }
              }

            }
          }
        }

        // Does this system already have Sitecore installed?
        foreach (SC_Component co in Global.ProductConfig.Components) {
          // An installed component of the SITECORE custom level, whose GUID reports an installed
          // version below the product version while the versions compare equal, forces an upgrade
          // result and sets HasSitecoreComponent. Only the first match counts.
          if (co.ComponentInstalled && co.CustomType == CustomInstallLevel.SITECORE && compareResult == 0 && Global.CheckVersion(InstallChecker.GetInstallVersionByGUID(co.Guid), Global.ProductConfig.Version) < 0) {
            compareResult = 1;  // GUID is different, but version is the same.  Modify should not fix this
            HasSitecoreComponent = true;

            break;
          }
        }

        // For an upgrade, each component is reselected and checked to see whether a full upgrade
        // (bCanAllowUpgrade) or only patches (allowUpdateOnly) are possible.
        if (compareResult == 1) {//Can Upgrade
          foreach (SC_Component co in Global.ProductConfig.Components) {
            // A component that is installed (by flag or GUID), has updates, is not MANDATORY, and
            // is either of a custom level or has an older installed GUID version is selected and
            // enables patch-only mode. Otherwise only installable, not-installed components whose
            // MSI file exists are selected.
            if ((co.ComponentInstalled || (InstallChecker.IsProductInstalledByGUID(co.Guid)))
              && (co.Updates.Count > 0 && !UIDecisionMaker.AinB(SetupTypes.MANDATORY, co.SetupType))
              && (co.CustomType != CustomInstallLevel.NONE || (Global.CheckVersion(InstallChecker.GetInstallVersionByGUID(co.CurrentInstalledGUID), Global.ProductConfig.Version) < 0))) {
              allowUpdateOnly = true;
              co.ComponentSelected = true;
            }
            else {
              if (co.CanInstall && !co.ComponentInstalled && File.Exists(co.Msi)) {
                co.ComponentSelected = true;
              }
              else {
                co.ComponentSelected = false;
              }
            }

            // These checks are traced for each component and decide whether it allows a full
            // upgrade.
            bool fileExists = File.Exists(co.Msi);
            bool msiVersion = Global.CheckVersion(co.MsiVersion, co.CurrentInstalledVersion) > 0;
            bool notMandatory = !UIDecisionMaker.AinB(SetupTypes.MANDATORY, co.SetupType);
            bool notUnknown = co.CustomType > CustomInstallLevel.NONE;
            bool upgradeItems = Global.ProductConfig.UpgradeItems.Count > 0;
            bool guidVersion = Global.CheckVersion(InstallChecker.GetInstallVersionByGUID(co.CurrentInstalledGUID), Global.ProductConfig.Version) < 0;

            SC_Trace.Write("co.Name: {0}", co.Name);
            SC_Trace.Write("fileExists: {0}", fileExists);
            SC_Trace.Write("msiVersion: {0}", msiVersion);
            SC_Trace.Write("notMandatory: {0}", notMandatory);
            SC_Trace.Write("notUnknown: {0}", notUnknown);
            SC_Trace.Write("upgradeItems: {0}", upgradeItems);
            SC_Trace.Write("guidVersion: {0}", guidVersion);

            // An installed component with its MSI present allows the upgrade when its MSI is
            // newer, it is not mandatory, it has a custom level and the product has upgrade items,
            // or when its GUID version is older. A later component can still reset the flag.
            if (co.ComponentInstalled && fileExists && ((msiVersion && notMandatory && notUnknown && upgradeItems) || guidVersion)) {
              bCanAllowUpgrade = true;
              continue;
            }
            else if (co.ComponentInstalled && !File.Exists(co.Msi) && !HasSitecoreComponent) {
              // An installed component whose MSI is missing, when HasSitecoreComponent is false,
              // is handled here. A HELP component is dropped and marked not installed, and the
              // loop goes on. Any other component blocks the full upgrade and ends the loop.
              // Patch-only mode is cleared when the component has no updates or its GUID version
              // is older.
              bool isHelpComponent = false;

              if (co.ComponentType.Equals("HELP", StringComparison.OrdinalIgnoreCase)) {
                isHelpComponent = true;
                co.ComponentSelected = false;
                co.ComponentInstalled = false;
              }
              else {
                bCanAllowUpgrade = false;
                SC_Trace.Write("Do not allow upgrade");
              }
              if (co.Updates.Count == 0 || Global.CheckVersion(InstallChecker.GetInstallVersionByGUID(co.CurrentInstalledGUID), Global.ProductConfig.Version) < 0) {
                allowUpdateOnly = false;
              }

              if (!isHelpComponent) {
                break;
              }
            }

          }//End of foreach
        }//if ComareResult
      }//End of Product installed

      // Arguments present leads either to a silent console command or to a GUI run shaped by the
      // arguments; no arguments leads to the interactive start further down.
      if (_appArgs != null) { //if there are arguments

        
        // In silent mode initialize must run before the dialogs are loaded and before any command
        // reads Config.
        if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.SILENT) {

          SC_Trace.WriteIndent("Calling initialize()...");
          initialize();
          SC_Trace.WriteUnindent("Finished calling initialize().");
          

          // Default to true for us to hide install page.
          Global.bSilentInstall = true;

          SC_Trace.WriteIndent("Calling Config.GetDialogs()...");
          Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
          SC_Trace.WriteUnindent("Finished calling Config.GetDialogs().");

          // Most commands load the data file variables, with the database lookup for all but
          // GenerateSilentXML, and then a handler sets console text or ShowError.
          // GenerateMachineKey and Help load nothing.
          switch (AppArgs.Command) {
            case CommandSwitch.Analyze:
              LoadInstallationVariables(true);
              CommandSwitchAnalyze(this);
              break;

            case CommandSwitch.Configure:
              LoadInstallationVariables(true);
              if (Global.ProductConfig.ProductInstalled) {
                CommandSwitchConfigure(this);
              }
              else {
                CommandSwitchConfigureError(this);
              }

              break;

            case CommandSwitch.GenerateMachineKey:
              CommandSwitchGenerateMachineKey(this);
              break;

            case CommandSwitch.GenerateSilentXML:
              LoadInstallationVariables(false);
              CommandSwitchGenerateSilentXML(this);

              break;

            case CommandSwitch.Help:
              CommandSwitchHelp(this);

              break;

            case CommandSwitch.Install:
              LoadInstallationVariables(true);

              // A subscription license that fails the license count check shows a message and
              // returns, which skips showMainForm and the final trace unindent.
              if (Config.GetVariable("[LICENSETYPE]") == "SUBSCRIPTION"
                && !SourceCode.Install.Licensing.Licensing.ValidNumberOfSubscriptionLicenses(Global.SubscriptionLicenseLimit, Global.LicenseFolderPath, Global.sProductType, Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"))) {
                _ = Global.MsgBox(null, Global.Language.GetVariable("LIC_SUBSCRIPTION_INVALID_CAPTION"), Global.Language.GetVariable("LIC_SUBSCRIPTION_INVALID"), MessageBoxButtons.OK);
                return;
              }

              if (!Global.ProductConfig.ProductInstalled) {
                CommandSwitchInstall(this);
              }
              else {
                CommandSwitchInstallError(this);
              }
              break;

            case CommandSwitch.Remove:
              LoadInstallationVariables(true);
              if (Global.ProductConfig.ProductInstalled) {
                CommandSwitchRemove(this);
              }
              else {
                CommandSwitchRemoveError(this);
              }
              break;

            case CommandSwitch.Upgrade:
              LoadInstallationVariables(true);
              if (Global.ProductConfig.ProductInstalled) {

                //if compareResult == -1 let's look at the assemble version
                if (compareResult == -1) {
                  // For Upgrade a conflict is always rechecked against the CONFIGURATION
                  // component's base MSI version, so that component must exist in the product
                  // config.
                  compareResult = Global.CheckVersion(thisVs, InstallChecker.GetBaseMsiVersion(Global.ProductConfig.GetComponent("CONFIGURATION").Guid));
                }

                // Case 1 sets the UPDATE route when a full upgrade is allowed, or the PATCH route
                // when only patches are; if neither holds, the route is left as it was. Results
                // other than 0, 1 and -1 match no case.
                switch (compareResult) {
                  //Version conflict
                  case 0:

                    CommandSwitchUpgradeError(this);

                    break;
                  //alright for upgrade
                  case 1:
                    if (bCanAllowUpgrade && !HasSitecoreComponent) {
                      _mainUIStartPath = MainUIStartPaths.Upgrade;
                      _executionPath = ExecutionPaths.Upgrade;
                      Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.UPDATE;
                      Global.bPatchInstaller = false;
                      Global_Setup.bAlowUpdate = true; //allow mandatory componens to be updated
                    }
                    else if (allowUpdateOnly) {
                      _executionPath = ExecutionPaths.Patch;
                      _mainUIStartPath = MainUIStartPaths.Patch;
                      Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.PATCH; //update patches directly without uninstalling anything
                      Global.bPatchInstaller = true;
                      Global_Setup.bAlowUpdate = false; //we will only allow patches for none mandatory components (silent and limited)
                    }
                    break;

                  //global.product.xml is newer than installed version, possible downgrade?
                  case -1:
                    CommandSwitchUpgradeOldVersionError(this);

                    break;
                }

                // The license flags are tested in order and the first one set picks which
                // product's installed state is checked; the second branch also requires the
                // product name to differ from the listed string.
                bool bToolMelt = false;
                if (Global.ProductConfig.BelberaLicense) {
                  bToolMelt = SourceCode.Install.Release.VersionData.K2_469.Products[SourceCode.Install.Release.ProductType.Belbera].Installed(SourceCode.Install.Release.VersionData.K2_469.InstallStateCheck);
                  SC_Trace.Write("469 bp: {0}", bToolMelt);
                }
                else if (Global.ProductConfig.SmartFormsLicense && Global.ProductConfig.Name != "CALRELIO Control Pack") {
                  bToolMelt = SourceCode.Install.Release.VersionData.K2_469.Products[SourceCode.Install.Release.ProductType.SmartForms].Installed(SourceCode.Install.Release.VersionData.K2_469.InstallStateCheck);
                  SC_Trace.Write("469 sf: {0}", bToolMelt);
                }
                else if (Global.ProductConfig.SP2013License) {
                  bToolMelt = SourceCode.Install.Release.VersionData.K2_469.Products[SourceCode.Install.Release.ProductType.Sp2013].Installed(SourceCode.Install.Release.VersionData.K2_469.InstallStateCheck);
                  SC_Trace.Write("469 sp: {0}", bToolMelt);
                }

                // Force people to use /noui when toolmelting (silent mode)
                if (Program.InputArgs.Any(arg => arg.ToLower().StartsWith("/upgrade"))
                  && !Program.InputArgs.Any(arg => arg.ToLower().StartsWith("/noui"))
                  && bToolMelt) {
                  // When the raw arguments include /upgrade but no /noui (prefix match, ignoring
                  // case) and bToolMelt is set, the run becomes ShowError with usage text instead
                  // of upgrading.
                  Global.ScenarioHandler.AppArgs.Command = CommandSwitch.ShowError;
                  Global.sConsoleText = Global.GetString("COMMANDLINE_PATCHING_INVALIDARGS") + Environment.NewLine + Environment.NewLine + Global.GetString("COMMANDLINE_FIRST") + Environment.NewLine + Environment.NewLine + Global.GetString("COMMANDLINE_HELP_EXAMPLES") + Environment.NewLine + Environment.NewLine + Global.GetString("COMMANDLINE_HELP_OPTIONS");
                }
                else if (Global.ProductConfig.InstallRoute == SC_Product.INSTALLTYPE.UPDATE || Global.ProductConfig.InstallRoute == SC_Product.INSTALLTYPE.PATCH) {
                  // Reached only with an UPDATE or PATCH route, such as case 1 sets; any other
                  // route gets the upgrade error text.
                  SC_Trace.Write("Update.");
                  CommandSwitchUpgrade(this);
                }
                else {
                  CommandSwitchUpgradeError(this);
                }
              }
              else {
                CommandSwitchNotInstalledError(this);
              }
              break;

            default:
              break;
          }//End of Swich
        }
        else {
          // GUI run with arguments: the default route follows the installed state, the Limited or
          // Full switches override it, then the data file is applied and the command picks the
          // execution path.
          Global.bSilentInstall = false;

          _mainUIStartPath = MainUIStartPaths.Install;
          _executionPath = ExecutionPaths.Install;
          if (Global.ProductConfig.ProductInstalled) {
            //Maintenance will let the user to modify existing server
            Global.ProductConfig.UItype = UITYPE.UPGRADE;
            Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.MAINTENANCE;
          }
          else {
            //No product, clean install
            Global.ProductConfig.UItype = UITYPE.FRESHINSTALL;
            Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.FULL;
          }

          // Limited is tested first, so when both switches are given the Limited choice wins.
          if (Global.ScenarioHandler.AppArgs.Switches.ContainsKey(AdditionalSwitch.Limited)) {

            Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.LIMITED;
            Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.LIMITED;
          }
          else if (Global.ScenarioHandler.AppArgs.Switches.ContainsKey(AdditionalSwitch.Full)) {

            Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.FULL;
            Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.FULL;
          }

          SC_Trace.WriteIndent("Calling initialize()...");
          initialize();
          SC_Trace.WriteUnindent("Finished calling initialize().");

          // Runs after initialize so the file's values go into an already prepared Config; a
          // missing data file leaves the variables unchanged.
          LoadXmlFileVariables(_appArgs.DataFile);

          switch (Global.ScenarioHandler.AppArgs.Command) {
            case CommandSwitch.ComponentConfigure:
              Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
              break;
            case CommandSwitch.LimitedUI:
              Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
              Global.ProductConfig.InstallRoute = SC_Product.INSTALLTYPE.LIMITED;
              break;
            case CommandSwitch.Configure:
              Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
              break;
            case CommandSwitch.Install:
              Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Install;
              break;
            case CommandSwitch.Remove:
              Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Remove;
              break;
            case CommandSwitch.Help:
              Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Unknown;
              break;
          }//End of Swich

          // The install type is taken from the final route, so a LimitedUI command also ends with
          // type LIMITED.
          Global.ProductConfig.InstallType = Global.ProductConfig.InstallRoute;

        }//End of Silent/UNattended if
        // Both argument branches reach this point, so silent commands also open the main form
        // after setting their console text or ShowError.
        showMainForm();

        SC_Trace.Write("Out of ExecScenarioHandler.showMainForm()");

      }//End of  _appArgs != null
      else {//Null = no args passed, starting up now
        // With no arguments the product is initialized first, and a disallowed database version
        // stops the start before any form is shown.
        SC_Trace.WriteIndent("Calling initialize() for the \"No Arguments Passed\" region...");
        initialize();
        SC_Trace.WriteUnindent("Finished calling initialize() for the \"No Arguments Passed\" region");

        // The loading screen is hidden first so the message box is visible, then the method
        // returns without opening the main form.
        if (!Global.IsDBVersionAllowed(Config.GetInstalledConnectionStr())) {

          Program.LoadingScreen.Hide();
          _ = Global.MsgBox(null, Global.GetString("BP_RC_UPGRADE_HEADER"), Global.GetString("BP_RC_WRONG_UPGRADE"), MessageBoxButtons.OK);
          return;
        }

        if (Global.ProductConfig.ProductInstalled) {
          Global.ProductConfig.UItype = UITYPE.UPGRADE;

          SC_Trace.Write("UItype: {0}", UITYPE.UPGRADE);
          SC_Trace.Write("compareResult: {0}", compareResult);

          // Same version opens maintenance, an allowed upgrade opens the update UI, patch-only
          // opens a limited patch UI, and a conflict or a blocked upgrade only shows a message.
          switch (compareResult) {
            case 0:

              _mainUIStartPath = MainUIStartPaths.Maintenance;
              //Version is the same, we are good to go with maintenance
              Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.MAINTENANCE;
              _executionPath = ExecutionPaths.Configure;
              showMainForm();
              SC_Trace.Write("Out of ExecScenarioHandler.showMainForm()");
              break;

            case 1:

              if (bCanAllowUpgrade && !HasSitecoreComponent) {

                _mainUIStartPath = MainUIStartPaths.Upgrade;
                _executionPath = ExecutionPaths.Upgrade;
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.UPDATE;
                showMainForm();
                SC_Trace.Write("Out of ExecScenarioHandler.showMainForm()");

              }
              else if (allowUpdateOnly) {

                Global.bLimitedUI = true;
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.PATCH;
                Global.ProductConfig.UItype = UITYPE.FRESHINSTALL;
                Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Patch;
                showMainForm();
                SC_Trace.Write("Out of ExecScenarioHandler.showMainForm()");

              }
              else {

                // Neither a full upgrade nor patching is possible, so only the installer name and
                // the installed version are reported and no form opens.
                _ = Global.MsgBox(null, Global.Language.GetVariable("VERSION_CONFLICT_TITLE"), string.Format(Global.Language.GetVariable("VERSION_UPGRADE_WITH_PATCH_ERROR"), Global.ProductConfig.InstallerName, Global.ProductConfig.InstalledVersion), MessageBoxButtons.OK);

              }

              break;

            case -1:

              // A conflict result shows a message and ends the method without opening the main
              // form.
              _ = Global.MsgBox(null, Global.Language.GetVariable("VERSION_CONFLICT_TITLE"), Global.Language.GetVariable("VERSION_CONFLICT_MSG"), MessageBoxButtons.OK);
              break;
          }
        }
        else {//Not installed

          // Components whose MSI exists, or that need no MSI, are selected. count tallies the
          // rest, and total_components tallies those among them whose setup type includes SILENT
          // and FULL but not LIMITED.
          int total_components = 0;
          int count = 0;
          foreach (SC_Component co in Global.ProductConfig.Components) {
            if (File.Exists(co.Msi) || co.NoMsiComponent) {
              co.ComponentSelected = true;
            }
            else {
              count++;
              co.ComponentSelected = false;
              if (UIDecisionMaker.AinB(SetupTypes.SILENT, co.SetupType) && !UIDecisionMaker.AinB(SetupTypes.LIMITED, co.SetupType) && UIDecisionMaker.AinB(SetupTypes.FULL, co.SetupType)) {
                total_components++;
              }
            }
          }

          SC_Trace.Write("Found {0} MSI's Expected: {1}", count, Global.ProductConfig.Components.Count);

          // Exits when every component lacks its MSI, for example 4 of 4. A product with no
          // components also matches, since 0 equals 0, while any NoMsiComponent entry keeps count
          // below the total.
          if (count.Equals(Global.ProductConfig.Components.Count)) {
            SC_Trace.Write(Global.Language.GetVariable("VERSION_NO_PRODUCT"));
            _ = Global.MsgBox(null, Global.Language.GetVariable("WELCOME_TITLE_UPDATE"), Global.Language.GetVariable("VERSION_NO_PRODUCT"), MessageBoxButtons.OK);
            Program.Exit(false);
          }

          _mainUIStartPath = MainUIStartPaths.Install;
          _executionPath = ExecutionPaths.Install;
          // A SILENT install type is kept. Otherwise the type becomes FULL when a counted
          // component exists or the license type is one of the two listed, and takes the install
          // route in all other cases.
          if (Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.SILENT) {
            if (total_components > 0 || Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Standard)) || Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Citrix))) {
              Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.FULL;    // default to full instead of silent - so install wont hang forever without hotfixes
            }
            else {
              Global.ProductConfig.InstallType = Global.ProductConfig.InstallRoute; // install route created to allow silent program install and limited database
            }
          }
          showMainForm();
          SC_Trace.Write("Out of ExecScenarioHandler.showMainForm()");
        }
      }

      // Pairs with the indent written at the start; the early returns above leave this unindent
      // out.
      SC_Trace.WriteUnindent("Done in ShowMainForm() of ExecScenarioHandler");
    }

    #endregion

  }
}
