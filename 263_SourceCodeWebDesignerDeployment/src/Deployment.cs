/*
 * Turns process JSON into a compiled, deployed workflow and moves process definitions between the
 * designer's JSON form and stored kprx data. Deploy compiles the JSON into a temporary project
 * while, in parallel, it builds a deployment package from environment settings. It then deploys
 * the package, reads back the new process id and version, and registers any event-platform
 * subscriptions. SaveKprx can deploy first through DeployOnSave and then stores the JSON through
 * the designer client. LoadKprx and CheckProcessKprx go the other way: they load stored kprx bytes
 * into a process and convert it to JSON. Every public entry point creates its own
 * ComponentController, which is loaded with the inline function lookup file, and disposes it when
 * done.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static SourceCode.Categories.Client.CategoryServer;
using SourceCode.EnvironmentSettings.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Globalization;
using SourceCode.Configuration;
using System.Configuration;
using SourceCode.Logging;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using K2Process = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process;
using SourceCode.Forms.Utilities;
using System.Runtime.Versioning;
using System.Reflection;
using SourceCode.Designer.Client;
using SourceCode.Designer.Client.Exceptions.Deployment;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Management;
using SourceCode.ProjectSystem;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;
using SourceCode.Designer.Client.EventPlatform.EventBus;

namespace SourceCode.WebDesigner.Deployment
{
  /// <summary>
  /// Holds the JSON serializer settings and an optional logger. Every failure is reported through a
  /// DeploymentResult with Success false rather than thrown, except argument validation and a few
  /// CheckProcessKprx paths.
  /// </summary>
  [RequireServices(typeof(ILogger))]
  public class Deployment
  {
    private const string MessageSource = "SourceCode.WebDesigner.Deployment.Deployment";//Used for Logging
    private const string DefaultProcessViewName = "ProcessView";
    /// <summary>
    /// Set by each Deploy call and read whenever a failure result is built. Because it is per
    /// instance, later failures on the same instance use the value from the most recent Deploy
    /// call.
    /// </summary>
    private bool _includeExceptionDetail = false;
    /// <summary>
    /// Static, so it is shared by all instances: only one DeployInternal body runs at a time in the
    /// process, whichever instance called it.
    /// </summary>
    private static readonly object _deploymentSyncLock = new object();
    /// <summary>
    /// Resolved against the configuration folder, so the lookup file must sit in "Host Server\Bin"
    /// beside that folder.
    /// </summary>
    private const string InlineFunctionLookupRelativeLocation = @"..\Host Server\Bin\InlineFunctionLookup.json";
    private ILogger _logger;
    /// <summary>
    /// JsonSerializerSettings to be used to get the JSON version of the process.
    /// </summary>
    public JsonSerializerSettings JsonSerializerSettings { get; private set; }
    
    /// <summary>
    /// One name is used both to add the environment and to select it, so the two always match.
    /// </summary>
    private readonly string Default = "Default";

    /// <summary>
    /// Initializes a new instance of the Deployment class.
    /// </summary>
    public Deployment()
    {
      Initialize();
    }

    /// <summary>
    /// Initializes a new instance of the Deployment class with a logger instance to be used for logging.
    /// </summary>
    public Deployment(ILogger logger)
    {
      // The parameterless constructor leaves _logger null, which is why every logging call is
      // null-guarded.
      if (logger == null)
      {
        throw new ArgumentNullException("logger");
      }
      _logger = logger;
      Initialize();
    }

    private void Initialize()
    {
      // Default and null members are left out of the serialized output, which keeps the JSON that
      // LoadKprx produces compact.
      JsonSerializerSettings = new JsonSerializerSettings
      {
        DefaultValueHandling = DefaultValueHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore
      };
      JsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
    }

    /// <summary>
    /// Creates a new instance of the ComponentController class.
    /// </summary>
    /// <returns></returns>
    private ComponentController CreateComponentController()
    {
      // A new service provider is created per controller, and the lookup file is read on every
      // creation. A missing file therefore makes each entry point that creates a controller fail
      // before doing any other work.
      ComponentController controller = new ComponentController(new DeploymentServiceProvider());
      var path = Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, InlineFunctionLookupRelativeLocation);
      AddInlineFunctionLookupFieldSessionVariable(controller, path);
      return controller;
    }

    /// <summary>
    /// Reads the inline function lookup file and adds it to the session variables of the controller.
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="path"></param>
    internal void AddInlineFunctionLookupFieldSessionVariable(ComponentController controller, string path)
    {
      if (controller == null)
      {
        throw new ArgumentNullException("controller");
      }

      // Reported as a configuration error rather than a file-not-found error, so callers see it as
      // a setup problem.
      if (!File.Exists(path))
      {
        throw new ConfigurationErrorsException(Resources.ex_ConfigurationException_inlineFunctionDetails_notfound);
      }

      // The whole file is read as one string-keyed dictionary; Json.NET leaves nested objects and
      // arrays as JObject or JArray values inside it.
      Dictionary<string, object> inlineFunctionLookup = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));

      // Stored under a fixed key, once for each newly created controller.
      controller.SessionVariables.Add("InlineFunctionLookup", inlineFunctionLookup);
    }

    /// <summary>
    /// Deploys K2 objects (processes) from a JSON representation.
    /// </summary>
    /// <param name="json"></param>
    /// <param name="processName"></param>
    /// <param name="host"></param>
    /// <param name="categoryId"></param>
    /// <param name="includeExceptionDetails"></param>
    /// <returns></returns>
    public IDeploymentResult Deploy(string json, string processName, string host, string categoryId, bool includeExceptionDetails = false)
    {
      // Whitespace-only values count as missing and raise ArgumentNullException even though they
      // are not null.
      if (string.IsNullOrWhiteSpace(json))
      {
        throw new ArgumentNullException("json");
      }
      if (string.IsNullOrWhiteSpace(processName))
      {
        throw new ArgumentNullException("processName");
      }
      if (string.IsNullOrWhiteSpace(host))
      {
        throw new ArgumentNullException("host");
      }
      if (string.IsNullOrWhiteSpace(categoryId))
      {
        throw new ArgumentNullException("categoryId");
      }
      // Stored on the instance so that the catch blocks inside DeployInternal can read it.
      _includeExceptionDetail = includeExceptionDetails;
      return DeployInternal(json, processName, host, categoryId);
    }

    private IDeploymentResult DeployInternal(string json, string processName, string host, string categoryId)
    {
      if (string.IsNullOrWhiteSpace(json))
      {
        throw new ArgumentNullException("json");
      }
      if (string.IsNullOrWhiteSpace(processName))
      {
        throw new ArgumentNullException("processName");
      }
      if (string.IsNullOrWhiteSpace(host))
      {
        throw new ArgumentNullException("host");
      }
      
      IProject project = null;
      // The lock covers compile, package, deploy, subscription setup and temp-folder cleanup, so
      // concurrent calls run one after another.
      lock (_deploymentSyncLock)
      {
        try
        {
          // Compilation and environment collection run as two parallel tasks on the same
          // controller. WaitAll rethrows any task failure wrapped in an AggregateException, which
          // is handled below.
          List<Task> deployTasks = new List<Task>();
          using (var controller = CreateComponentController())
          {
            controller.Host = host;
            // These locals are assigned inside the task lambdas and are read only after WaitAll
            // returns.
            DeploymentResult result = null;
            DeploymentPackage package = null;
            K2Process process = null;

            //create project and compile it.
            deployTasks.Add(Task.Factory.StartNew(() => result = CompileProject(json, controller, processName, categoryId, out project, out process)));
            //Collect Environment Data
            deployTasks.Add(Task.Factory.StartNew(() => package = CollectEnvironmentData(controller)));

            //Wait for all the above tasks to complete;
            Task.WaitAll(deployTasks.ToArray());

            // On a failed compile, the compile-stage result (Success false, with the compiler
            // results) is returned as is; no package is created or deployed and DeploymentResults
            // stays unset.
            if (result.CompilationResults.Successful)
            {
              // Set before CreateDeploymentPackage and Deploy so that both steps see it.
              project.SetProperty("PublishWorkflowService", "false");
              //Create DeploymentPackage
              project.CreateDeploymentPackage(package);

              //Do the deployment
              DeploymentResults deploymentResults = project.Deploy(package);

              // Only a successful deployment replaces the result with a Success true one that
              // carries over the compile results and process object. A failed deployment keeps the
              // compile-stage result, which has Success false, and attaches the deployment results
              // to it below.
              if (deploymentResults.Successful)
              {
                var buildResult = result.CompilationResults;
                var processObj = result.ProcessObject;
                result = new DeploymentResult(true)
                {
                  CompilationResults = buildResult,
                  ProcessObject = processObj
                };
                //Get the ID of the newly deployed Process
                IProcessInfo latetestProcess = GetLatestProcess(controller, processName);
                
                // Null when no management client is available; ProcID and VersionNumber then keep
                // their defaults.
                if(latetestProcess != null)
                {
                  result.ProcID = latetestProcess.ProcessID;
                  result.VersionNumber = latetestProcess.VersionNumber;
                }
                //Configure Event Platform
                if (process.configuration != null && process.configuration.eventPlatformConfiguration != null && process.configuration.eventPlatformConfiguration.subscriptions != null)
                {
                  // Runs only after a successful deployment, because each subscription is keyed to
                  // the deployed process's FullName.
                  ExecuteSubscriptions(result, process.configuration.eventPlatformConfiguration.subscriptions, controller);
                }
              }
              result.DeploymentResults = deploymentResults;
              return result;
            }
            return result;
          }
        }
        catch (AggregateException aex)
        {
          // Flatten unwraps nested aggregates, so each underlying failure yields one exception and
          // one DeploymentError; if both tasks fail, there are two of each.
          var exceptions = new List<Exception>();
          var errors = new List<DeploymentError>();
          foreach (var ex in aex.Flatten().InnerExceptions)
          {
            exceptions.Add(ex);
            errors.Add(new DeploymentError(ex));
          }
          return new DeploymentResult(false, exceptions, errors, _includeExceptionDetail);
        }
        catch (Exception ex)
        {
          // Catches failures outside the tasks, such as those from CreateDeploymentPackage, Deploy
          // or the process lookup.
          return new DeploymentResult(false, new List<Exception> { ex }, new List<DeploymentError> { new DeploymentError(ex) }, _includeExceptionDetail);
        }
        finally
        {
          // Runs after both returns and both catches, so the temporary project folder is removed
          // whether or not deployment succeeded. The project is null if compilation failed before
          // it was created.
          if (project != null && !string.IsNullOrWhiteSpace(project.FolderPath))
          {
            CleanupProjectLocation(project.FolderPath);
          }
        }
      }
    }

    private void ExecuteSubscriptions(DeploymentResult deploymentResult, VariantListCollection<Subscription> subscriptions, ComponentController controller)
    {
      // ProcessObject was set by CompileProject and is cast back to Process to read its FullName.
      Process process = (Process)deploymentResult.ProcessObject;
      //Handle the ON ERROR EVENTS
      EventBusManager EventBusManager = new EventBusManager(_logger, controller);
      // Each subscription is tried on its own. A failure is logged and recorded and the loop
      // continues, so some subscriptions can be registered while the overall result turns to
      // Success false.
      foreach (Subscription subscription in subscriptions)
      {
        try
        {
          subscription.mapping.data.id = process.FullName;
          // The identifier is prefixed with the Base64 of the SHA1 hash of the process full name.
          // SHA1 gives 20 bytes, which Base64 encodes as 28 characters ending in one '='; trimming
          // it leaves a 27-character prefix.
          subscription.identifier = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(subscription.mapping.data.id))).Trim('=') + subscription.identifier;
          EventBusManager.ManageOnErrorEvent(subscription);
        }
        catch (Exception eventPlatformException)
        {
          // Concatenating a null InnerException adds nothing, so such a failure logs only the
          // method name.
          _logger?.LogErrorMessage(MessageSource, eventPlatformException.GetType().ToString(), "ExecuteSubscriptions" + " " + eventPlatformException.InnerException);
          deploymentResult.Exceptions.Add(eventPlatformException);
          deploymentResult.Success = false;
        }
      }
    }


    /// <summary>
    /// When the inner exception is a WebException, its message and status are appended to the log
    /// text. The result gets a wrapped exception with the resource message and is marked as failed.
    /// </summary>
    private void HandleHttpRequestException(HttpRequestException httpReqEx, DeploymentResult result)
    {
      string logMessage = httpReqEx.Message;
      if (httpReqEx.InnerException is System.Net.WebException)
      {
        var webEx = (System.Net.WebException)httpReqEx.InnerException;
        logMessage = string.Format("{0}, WebException: {1} {2}", logMessage, webEx.Message, webEx.Status.ToString());
      }
      _logger?.LogErrorMessage(MessageSource, httpReqEx.GetType().ToString(), "ExecuteSubscriptions" + " " + logMessage);
      var ex = new Exception(string.Format(Resources.ErrorEventMicroUnreachable, httpReqEx.Message));
      result.Exceptions.Add(ex);
      result.Success = false;
    }
    /// <summary>
    /// Walks the InnerException chain from outermost to innermost and writes type, message and
    /// stack trace for each level. The do-while ensures the outer exception is always written.
    /// </summary>
    private string ResolveInnerExceptionsMessage(Exception ex)
    {
      StringBuilder errExceptionMessage = new StringBuilder();
      Exception tempEx = ex;
      do
      {
        errExceptionMessage.AppendLine("\t").AppendLine("Type:").AppendLine(tempEx.GetType().FullName).AppendLine();
        errExceptionMessage.Append("\t").AppendLine("Message:").AppendLine(tempEx.Message).AppendLine();
        errExceptionMessage.Append("\t").AppendLine("Stack Trace:").AppendLine(tempEx.StackTrace).AppendLine();
        tempEx = tempEx.InnerException;
      }
      while (tempEx != null);
      return errExceptionMessage.ToString();
    }

    /// <summary>
    /// Cleanup the project location.
    /// </summary>
    /// <param name="path"></param>
    internal void CleanupProjectLocation(string path)
    {
      // A missing directory is ignored and the delete is recursive. A failed delete is only
      // logged, so cleanup never changes the deployment outcome.
      if (Directory.Exists(path))
      {
        try
        {
          Directory.Delete(path, true);
        }
        catch (Exception ex)
        {
          if (_logger != null)
          {
            _logger.LogErrorMessage(MessageSource, ex.GetType().ToString(), ex.Message);
          }
        }
      }
    }

    /// <summary>
    /// Gets the ProcessInfo of the process that was deployed
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="processFullName"></param>
    /// <returns>Process instance that is the process just deployed.</returns>
    private IProcessInfo GetLatestProcess(ComponentController controller, string processFullName)
    {
      // The management client is reached through the base API provider and is disposed after a
      // single lookup.
      IProvideBaseAPI baseAPIProvider = (IProvideBaseAPI)controller.ServiceProvider.GetService(typeof(IProvideBaseAPI));
      using (IWorkflowManagementClient managementClient = (IWorkflowManagementClient)baseAPIProvider.GetService(typeof(IWorkflowManagementClient)))
      {
        if (managementClient == null)
        {
          return null;
        }
        return managementClient.GetLatestProcess(processFullName);
      }
    }

    /// <summary>
    /// Converts a JSON representation of a K2 object into a K2 object. At the moment only a Process object can be created from the JSON.
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="json"></param>
    /// <returns>the K2 Process object</returns>
    private Process ExportJsonToProcess(ComponentController controller, string json, out K2Process jsonProcess)
    {
      // The title is checked right after the JSON loads, so an invalid name throws before any
      // export work begins.
      jsonProcess = controller.LoadFromJson<K2Process>(json);
      ValidateWorkflowName(jsonProcess.title);
      var exporter = controller.GetExporter<IDeploy>(jsonProcess, controller);
      controller.SessionVariable<bool>("BlockNewExceptions");
      return exporter.DeployWithErrorContext<Process>(jsonProcess);
    }

    /// <summary>
    /// Gets the full category path from a category ID
    /// </summary>
    /// <param name="categoryId">categoryId as a string</param>
    /// <returns>returns the full category path</returns>
    private string GetCategoryPath(string categoryId)
    {
      // Blank, non-numeric and unknown ids all yield an empty path rather than an error; for
      // example, "abc" gives "".
      if (string.IsNullOrWhiteSpace(categoryId))
      {
        return string.Empty;
      }
      //normalize the categoryId.
      int catId;
      if (Int32.TryParse(categoryId, out catId))
      {
        // Opens a host server connection for each lookup and disposes it afterwards.
        using (CategoryHelper helper = new CategoryHelper(ConnectionClass.GetHostServerConnectionString()))
        {
          var category = helper.GetCategory(catId);
          return category == null ? string.Empty : category.Path;
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// compiles the project.
    /// </summary>
    /// <param name="json">K2 process as JSON</param>
    /// <param name="controller"></param>
    /// <param name="processName"></param>
    /// <param name="categoryId"></param>
    /// <param name="project"></param>
    internal DeploymentResult CompileProject(string json, ComponentController controller, string processName, string categoryId, out IProject project, out K2Process clientProcess)
    {
      if (string.IsNullOrWhiteSpace(json))
      {
        throw new ArgumentNullException("json");
      }
      if (controller == null)
      {
        throw new ArgumentNullException("controller");
      }
      if (string.IsNullOrWhiteSpace(processName))
      {
        throw new ArgumentNullException("processName");
      }
      if (string.IsNullOrWhiteSpace(categoryId))
      {
        throw new ArgumentNullException("categoryId");
      }

      // Resolved before impersonation begins, so the category lookup runs under the caller's
      // identity.
      string path = GetCategoryPath(categoryId);
      // Saved so the finally block can restore it after the export and compile, even if they
      // throw.
      IPrincipal oldPrincipal = Thread.CurrentPrincipal;
      //We do impersonate the SK account here, because this is the only way that certain decisions as Dynamic FormView and also Display page, work.
      using (WindowsIdentity.Impersonate(IntPtr.Zero))
      {
        try
        {
          // Impersonate(IntPtr.Zero) reverts the thread to the process identity; the thread
          // principal is switched to match for the rest of the block.
          Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
          K2Process jsonProcess = null;
          Process process = ExportJsonToProcess(controller, json, out jsonProcess);
          clientProcess = jsonProcess;
          process.CategoryPath = path;

          // The first shapes view, if there is one, stores the full incoming JSON and the current
          // version; CheckProcessKprx later reads that Version back.
          ShapesView shapesView = process.Views.Cast<View>().OfType<ShapesView>().FirstOrDefault();
          if (shapesView != null)
          {
            shapesView.ViewLayout = json;
            shapesView.Version = VersionManager.GetCurrentVersion();
          }

          // Keeps the text before the first backslash: "Folder\Proc" gives "Folder", and a name
          // without a backslash is kept whole.
          string fname = processName.Split('\\')[0];
          string dotNetVersion = GetDotNetFrameworkVersionNumber();

          // The project name is a GUID in "N" format (32 hex digits, no hyphens) inside a new
          // random temp folder, which is deleted after deployment.
          Project newProject = new Project($"{Guid.NewGuid():N}", CreateTempFolderLocation());
          newProject.SetTargetFrameworkVersion(dotNetVersion);
          project = newProject;

          project.SaveAll();
          IProjectFile file = project.CreateNewFile();

          // For example, a process named "Proc" is written as "Proc.kprx".
          file.FileName = $"{process.Name}.kprx";
          file.Content = process;

          project.Files.Add(file);
          file.Save();

          // The project file and the process set folder both use fname, for example
          // "Folder.k2proj" and folder "Folder".
          project.LongFileName = $"{fname}.k2proj";
          process.ProcSetFolderName = fname;

          // Always Success false at this stage; DeployInternal replaces it with a success result
          // only after deployment succeeds.
          return new DeploymentResult(false) { CompilationResults = project.Compile(), ProcessObject = process };
        }
        finally
        {
          Thread.CurrentPrincipal = oldPrincipal;
        }
      }
    }

    private static string GetDotNetFrameworkVersionNumber()
    {
      // Takes the text after the last '=' in the framework name, so ".NETFramework,Version=v4.8"
      // gives "v4.8".
      var framework = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(TargetFrameworkAttribute), false).FirstOrDefault() as TargetFrameworkAttribute;
      string frameworkName = framework.FrameworkName;
      return frameworkName.Substring(frameworkName.LastIndexOf("=") + 1);
    }

    /// <summary>
    /// Collects all the environment data that is to be added to the DeploymentPackage.
    /// </summary>
    /// <returns></returns>
    private DeploymentPackage CollectEnvironmentData(ComponentController controller)
    {
      // The package has a single selected environment named by Default.
      DeploymentPackage deploymentPackage = new DeploymentPackage();

      deploymentPackage.AddEnvironment(Default);
      deploymentPackage.SelectedEnvironment = Default;
      // Both connection strings come from the same host server connection string.
      deploymentPackage.WorkflowManagementConnectionString = ServerConnectionClass.GetHostServerConnectionString();
      deploymentPackage.SmartObjectConnectionString = ServerConnectionClass.GetHostServerConnectionString();
      deploymentPackage.DeploymentLabelDescription = "";
      deploymentPackage.Environments[deploymentPackage.SelectedEnvironment].Properties["ImpersonateUser"] = "";
      deploymentPackage.Environments[deploymentPackage.SelectedEnvironment].Properties["ProcessId"] = "";
      // Fields from the environment manager's default environment are copied onto the environment
      // returned by this second AddEnvironment call. If no manager is registered, only the blank
      // properties set above are present.
      DeploymentEnvironment defaultEnvironment = deploymentPackage.AddEnvironment(Default);
      IEnvironmentSettingsManager environmentManager = (IEnvironmentSettingsManager)controller.ServiceProvider.GetService(typeof(IEnvironmentSettingsManager));
      if (environmentManager != null)
      {
        foreach (var environmentField in environmentManager.GetEnvironmentFields(environmentManager.DefaultEnvironment))
        {
          defaultEnvironment.Properties[environmentField.FieldName] = environmentField.Value;
        }
      }
      return deploymentPackage;
    }


    /// <summary>
    /// Validates that the workflow name contains none of the disallowed characters.
    /// </summary>
    /// <param name="name"></param>
    private void ValidateWorkflowName(string name)
    {
      //The following characters are not allowed
      if (!string.IsNullOrEmpty(name))
      {
        // A null or empty name passes. "My:Flow" is rejected because ':' is in this set.
        string invalidChars = "\\/:*?\"<>,|()';";
        if (name.IndexOfAny(invalidChars.ToCharArray()) != -1)
        {
          throw new Exception(Resources.Invalid_Workflow_Name);
        }
      }
    }

    /// <summary>
    /// Creates a temporary location on the current machine.
    /// </summary>
    /// <returns></returns>
    private string CreateTempFolderLocation()
    {
      // A random name under the temp path; the folder is created only if it does not already
      // exist.
      string tempFolderName = Path.GetRandomFileName();
      string fullPath = Path.Combine(Path.GetTempPath(), tempFolderName);
      if (!Directory.Exists(fullPath))
      {
        Directory.CreateDirectory(fullPath);
      }
      return fullPath;
    }

    /// <summary>
    /// Deploys the objects then saves the KPRX file to the Host Server.
    /// </summary>
    /// <param name="designerClient"></param>
    /// <param name="host"></param>
    /// <param name="processId"></param>
    /// <param name="processName"></param>
    /// <param name="json"></param>
    /// <param name="categoryId"></param>
    /// <param name="includeExceptionDetails"></param>
    /// <returns>an instance of DeploymentResult - where Success is true EXCEPT in the event of an exception being thrown.</returns>
    internal IDeploymentResult DeployOnSave(IDesignerClient designerClient,
                                            string host,
                                            int processId,
                                            string processName,
                                            string json,
                                            string categoryId,
                                            bool includeExceptionDetails = false)
    {
      // categoryId is not checked here: a blank value may be resolved below or is rejected later
      // by Deploy.
      if (designerClient == null)
      {
        throw new ArgumentNullException("designerClient");
      }
      if (string.IsNullOrWhiteSpace(host))
      {
        throw new ArgumentNullException("host");
      }
      if (string.IsNullOrWhiteSpace(processName))
      {
        throw new ArgumentNullException("processName");
      }
      if (string.IsNullOrWhiteSpace(json))
      {
        throw new ArgumentNullException("json");
      }
      IDeploymentResult deploymentResult = null;
      try
      {
        int category = -1;
        // A category is looked up only when categoryId is not an integer and processId is
        // positive; for example, "" with id 12 uses the category stored for that process.
        // Otherwise categoryId is passed on unchanged.
        if (!int.TryParse(categoryId, out category) && processId > 0)
        {
          category = designerClient.GetCategoryIdByDataId(processId.ToString(), dataType.kprx);
          categoryId = category.ToString();
        }

        deploymentResult = Deploy(json, processName, host, categoryId, includeExceptionDetails);
      }
      catch (Exception ex)
      {
        // Argument errors from Deploy end up here and are returned as a failure result instead of
        // being thrown.
        deploymentResult = new DeploymentResult(false, new List<Exception> { ex }, new List<DeploymentError> { new DeploymentError(ex) }, _includeExceptionDetail);
      }
      return deploymentResult;
    }

    /// <summary>
    /// This is the method used by K2 on save call to deploy the process and also store the JSON/Kprx of the process to the Host Server
    /// </summary>
    /// <param name="host"></param>
    /// <param name="userName"></param>
    /// <param name="processId"></param>
    /// <param name="jsonId"></param>
    /// <param name="processName"></param>
    /// <param name="json"></param>
    /// <param name="categoryId"></param>
    /// <param name="includeExceptionDetails"></param>
    /// <param name="comment"></param>
    /// <param name="deploy"></param>
    /// <param name="isHardSave"></param>
    /// <param name="shouldSaveSnapshot"></param>
    public dynamic SaveKprx(string host, string userName, int processId, string jsonId, string processName, string json, string categoryId, bool includeExceptionDetails = false, string comment = null, bool deploy = false, bool close = true, Guid clientIdentifier = default(Guid), bool isHardSave = false, bool shouldSaveSnapshot = false)
    {
      if (string.IsNullOrWhiteSpace(host))
      {
        throw new ArgumentNullException("host");
      }
      if (string.IsNullOrWhiteSpace(userName))
      {
        throw new ArgumentNullException("userName");
      }
      if (string.IsNullOrWhiteSpace(processName))
      {
        throw new ArgumentNullException("processName");
      }
      if (string.IsNullOrWhiteSpace(json))
      {
        throw new ArgumentNullException("json");
      }
      IDeploymentResult deploymentResult = null;
      try
      {
        int newProcessId;
        using (var componentController = CreateComponentController())
        {
          // The designer client comes from the base API provider and is disposed before the
          // controller.
          using (var client = (IDesignerClient)((IProvideBaseAPI)componentController.ServiceProvider.GetService(typeof(IProvideBaseAPI))).GetService(typeof(IDesignerClient)))
          {
            if (deploy)
            {
              deploymentResult = DeployOnSave(client, host, processId, processName, json, categoryId, includeExceptionDetails);
            }
            int deployedId = 0, deployedVersion = 0;
            // A failed deployment returns at once, so nothing is saved. ProcessObject is cleared
            // so the returned result does not carry the process.
            if (deploy && deploymentResult != null)
            {
              if (deploymentResult.Success)
              {
                deployedId = deploymentResult.ProcID;
                deployedVersion = deploymentResult.VersionNumber;
              }
              else
              {
                deploymentResult.ProcessObject = null;
                return deploymentResult;
              }
            }
            if (deploymentResult == null)
            {
              // Reached when deploy is false: saving goes ahead with a fresh success result.
              deploymentResult = new DeploymentResult(true);
            }
            // The version argument is always 1 here.
            int version = 1;
            // False only when deploy, close, isHardSave and shouldSaveSnapshot are all false.
            bool serializeToRedis = deploy || close || isHardSave || shouldSaveSnapshot;
            // When no deployment ran, deployedId and deployedVersion are passed as 0.
            newProcessId = client.SaveProcessData(host, userName, processId, jsonId, processName, json, version, VersionManager.GetCurrentVersion(), deployedId, deployedVersion, comment, close, clientIdentifier, serializeToRedis, shouldSaveSnapshot);

            deploymentResult.SavedId = newProcessId.ToString();
            // Cleared so the returned result never carries the Process object.
            deploymentResult.ProcessObject = null;
          }
        }
      }
      catch (Exception ex)
      {
        // If a result already exists, for example after a successful deploy whose save then
        // failed, it is changed to a failure. Success can therefore be false even though a
        // deployment happened.
        if (deploymentResult == null)
        {
          deploymentResult = new DeploymentResult(false, new List<Exception> { ex }, new List<DeploymentError> { new DeploymentError(ex) }, _includeExceptionDetail);
        }
        else
        {
          deploymentResult.Success = false;
          deploymentResult.Exceptions.Add(ex);
          deploymentResult.Errors.Add(new DeploymentError(ex));
        }
      }
      return deploymentResult;
    }

    private T ExtractView<T>(DefaultProcess process, string viewName)
    {
      if (process == null)
      {
        throw new ArgumentNullException("process");
      }
      if (string.IsNullOrWhiteSpace(viewName))
      {
        throw new ArgumentNullException("viewName");
      }
      // A missing view returns default(T), which is null for view classes. The cast goes through
      // object because the compiler cannot convert a view directly to an unconstrained T.
      if (process.Views.Contains(viewName))
      {
        return (T)(object)process.Views[viewName];
      }
      return default(T);
    }

    /// <summary>
    /// Loads a Kprx json string from the host server.
    /// </summary>
    /// <returns>judt the Json string representation of the Kprx file, NOT a formatted json string</returns>
    public dynamic LoadKprx(string host, int processId, string userName)
    {
      if (host == null)
      {
        throw new ArgumentNullException("host");
      }
      // Zero and negative ids are rejected, though the exception type used is
      // ArgumentNullException.
      if (processId <= 0)
      {
        throw new ArgumentNullException("processId");
      }
      if (String.IsNullOrEmpty(userName))
      {
        throw new ArgumentNullException("userName");
      }
      using (ComponentController componentController = CreateComponentController())
      {
        using (var dynamicClient = (IDesignerClient)((IProvideBaseAPI)componentController.ServiceProvider.GetService(typeof(IProvideBaseAPI))).GetService(typeof(IDesignerClient)))
        {
          // The response is parsed into a dynamic object that must expose Kprx bytes and a JsonId;
          // these conversions are bound at run time.
          dynamic jObj = BeltaTiaManagementClient.ParseJSON(dynamicClient.GetUserProcessKprx(host, processId, userName));
          byte[] kprx = jObj.Kprx;
          string jsonId = jObj.JsonId;
          // The bytes are parsed into a process, which is then converted to JSON tagged with the
          // stored JsonId.
          return LoadKprx(componentController, GetKprxProcess(kprx), jsonId);
        }
      }
    }

    /// <summary>
    /// Parses a DefaultProcess from KPRX data.
    /// </summary>
    /// <param name="krpx"></param>
    internal DefaultProcess GetKprxProcess(byte[] krpx)
    {
      // Null and empty arrays are both rejected.
      if (krpx == null || krpx.Length == 0)
      {
        throw new ArgumentNullException("krpx");
      }
      using (var provider = new SerializationInfoProvider())
      {
        using (var stream = new MemoryStream(krpx))
        {
          // Data that loads as some other type yields null rather than an exception.
          return provider.Load(stream) as DefaultProcess;
        }
      }
    }

    /// <summary>
    /// Converts a process into its JSON representation, tagged with the given object id.
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="process"></param>
    /// <param name="jsonId"></param>
    internal string LoadKprx(ComponentController controller, DefaultProcess process, string jsonId)
    {
      if (controller == null)
      {
        throw new ArgumentNullException("controller");
      }
      if (process == null)
      {
        throw new ArgumentNullException("process");
      }
      if (string.IsNullOrWhiteSpace(jsonId))
      {
        throw new ArgumentNullException("jsonId");
      }
      // Either view can be null when the process lacks it; both are passed to the importer
      // unchanged.
      ShapesView shapesView = this.ExtractView<ShapesView>(process, ShapesView.ViewName);
      ProcessView processView = this.ExtractView<ProcessView>(process, Deployment.DefaultProcessViewName);

      var loaded = controller.GetImporter<ILoad>(process, controller, shapesView, processView).Load<K2Process>(process);

      // The result is serialized with the instance settings and parsed again so an "objectId"
      // property can be added. Formatting.None then returns it as a single compact line.
      dynamic loadedTransformedObject = BeltaTiaManagementClient.ParseJSON(JsonConvert.SerializeObject(loaded, JsonSerializerSettings));
      loadedTransformedObject.Add("objectId", jsonId);

      return loadedTransformedObject.ToString(Formatting.None);
    }

    /// <summary>
    /// Returns the saved process id, or null when nothing is saved. A missing clientIdentifier is
    /// replaced with a new GUID.
    /// </summary>
    public int? CheckProcessKprx(string host, string username, int? existingId, string systemName, Guid? clientIdentifier)
    {
      if (string.IsNullOrEmpty(host))
      {
        throw new ArgumentNullException("host");
      }
      else if (string.IsNullOrEmpty(username))
      {
        throw new ArgumentNullException("username");
      }
      else if (existingId == null && string.IsNullOrEmpty(systemName))
      {
        throw new ArgumentException("At least one of existingId or systemName must be specified.");
      }

      var clientId = clientIdentifier ?? Guid.NewGuid();

      using (var componentController = CreateComponentController())
      {
        return CheckProcessKprxInternal(componentController, host, username, existingId, systemName, clientId);
      }
    }

    internal int? CheckProcessKprxInternal(ComponentController controller, string host, string username, int? existingId, string systemName, Guid clientIdentifier)
    {
      if (string.IsNullOrEmpty(host))
      {
        throw new ArgumentNullException("host");
      }
      else if (string.IsNullOrEmpty(username))
      {
        throw new ArgumentNullException("username");
      }
      else if (existingId == null && string.IsNullOrEmpty(systemName))
      {
        throw new ArgumentException("At least one of existingId or systemName must be specified.");
      }
      // The base API provider supplies both the designer client and the management client used
      // below.
      IServiceProvider provider = (IServiceProvider)controller.ServiceProvider.GetService(typeof(IProvideBaseAPI));
      using (var client = (IDesignerClient)provider.GetService(typeof(IDesignerClient)))
      {
        using (var managementClient = (IWorkflowManagementClient)provider.GetService(typeof(IWorkflowManagementClient)))
        {
          //Work out what to do with the process
          var kprxResult = client.CheckKprx(host, existingId, systemName);
          // A denied create ends the check with null and nothing saved.
          if (kprxResult == EventPlatformAssetPermission.CreateDenied)
          {
            return null;
          }
          // Read-only access returns an id without saving: the given id, or the id found by system
          // name.
          if (kprxResult == EventPlatformAssetPermission.ReadOnly)
          {
            if (existingId != null)
            {
              return existingId;
            }
            else
            {
              return client.GetProcessId(host, systemName);
            }
          }
          // Fills in whichever side is missing: the name from the id, or the id from the name when
          // the id is null or 0. An id that resolves to no name ends with null.
          if (string.IsNullOrEmpty(systemName))
          {
            systemName = client.GetProcessNameById(host, existingId.Value);
            if (string.IsNullOrEmpty(systemName))
            {
              return null;
            }
          }
          else if (existingId == null || existingId == 0)
          {
            existingId = client.GetProcessId(host, systemName);
          }

          string jsonId = string.Empty;
          // Zero when no id is known; a name match below may replace it.
          int processId = existingId == null ? 0 : existingId.Value;
          if (existingId != null)
          {
            // With a known id, the JsonId is taken from the user's stored kprx record.
            dynamic jObj = BeltaTiaManagementClient.ParseJSON(client.GetUserProcessKprx(host, existingId.Value, username));
            jsonId = jObj.JsonId;
          }
          else
          {
            //Get the Json Id from the latest version of the process.
            var processInfo = client.FindProcessesByName(systemName).FirstOrDefault();
            // Only the first process found by name is considered, and it is accepted only if its
            // full name matches case-insensitively. When none matches, a new GUID becomes the
            // JsonId.
            if (processInfo != null)
            {
              var processInfoObj = client.GetProcessInfo(processInfo.Id);
              if (processInfoObj != null && systemName.Equals(processInfoObj.FullName, StringComparison.OrdinalIgnoreCase))
              {
                jsonId = processInfoObj.JsonId.ToString();
                processId = processInfoObj.ProcessID;
              }
            }
            if (string.IsNullOrWhiteSpace(jsonId))//No process with the name was found.
            {
              jsonId = Guid.NewGuid().ToString();
            }
          }
          // The latest stored kprx for the name is loaded; if it is missing or does not parse as a
          // process, the method returns null.
          var krpx = managementClient.GetLatestKprx(systemName);
          if (krpx == null)
          {
            return null;
          }
          var existingProcess = GetKprxProcess(krpx);
          if (existingProcess == null)
          {
            return null;
          }

          // Reads the Version that CompileProject stored on the shapes view.
          var version = ExtractView<ShapesView>(existingProcess, ShapesView.ViewName).Version;

          string kprxAsJson = LoadKprx(controller, existingProcess, jsonId);
          if (string.IsNullOrWhiteSpace(kprxAsJson))
          {
            return null;
          }

          // Passed in the position where SaveKprx passes its version value of 1.
          int deploymentId = 1;
          // Unlike the other failures here, a missing latest process throws instead of returning
          // null.
          var latestProcessInfo = managementClient.GetLatestProcess(systemName);
          if (latestProcessInfo == null)
          {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.GetLatestProcess_ProcessInfo_Invalid, systemName));
          }
          // Saved with close true, the serialize flag false and snapshot false; the deployed id
          // and version come from the latest process info.
          processId = client.SaveProcessData(host, username, processId, jsonId, systemName, kprxAsJson, deploymentId, version, latestProcessInfo.ProcessID, latestProcessInfo.VersionNumber, string.Empty, true, clientIdentifier, false, false);

          // A non-positive saved id is treated as a failed save and yields null.
          if (processId <= 0)
          {
            return null;
          }
          if (!string.IsNullOrWhiteSpace(systemName))
          {
            // The category is found by system name, and the newly saved id is linked to it.
            var processCategoryId = client.GetCategoryIdByDataId(systemName, dataType.Processes);
            client.LinkProcessToCategory(host, processCategoryId.ToString(), processId.ToString(), systemName);
          }
          return processId;

        }
      }
    }
  }
}
